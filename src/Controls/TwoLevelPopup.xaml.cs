/*
 * Code-behind for a WPF popup menu with two levels. The Grid of each first-level item has, as its
 * second visual child, a nested Popup that lists second-level TextBlocks. The nested popup opens
 * on mouse hover or on Return/Right. A click or Return on a second-level TextBlock stores its text
 * in SelectedItem, closes the outer popup and raises SelectionChanged. Opening the menu records
 * the previously focused element and moves focus to the first item; closing it restores that focus
 * only when nothing was selected. _currentSecondLevelPopup and its index are set when the keyboard
 * opens a nested popup and are read when Escape or Left leaves it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace SyviZa.Controls
{
    /// <summary>
    /// Interaction logic for TwoLevelPopup.xaml
    /// </summary>
    public partial class TwoLevelPopup
    {
        /// <summary>
        /// Element that had keyboard focus when the outer popup opened; cleared on every close.
        /// </summary>
        private IInputElement _focusedElementBeforeOpen;
        /// <summary>
        /// These two fields track only the nested popup opened from the keyboard, with -1 meaning
        /// none; popups opened by hover leave them unset.
        /// </summary>
        private Popup _currentSecondLevelPopup;
        private int _currentSecondLevelItemIndex = -1;

        public TwoLevelPopup()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(TwoLevelPopup), null);

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(Dictionary<string, List<string>>), typeof(TwoLevelPopup), null);

        public event System.EventHandler SelectionChanged;

        public UIElement PlacementTarget
        {
            get { return (UIElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }

        public Dictionary<string, List<string>> ItemsSource
        {
            get { return (Dictionary<string, List<string>>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public bool IsOpen
        {
            get { return FirstLevelPopup.IsOpen; }
            set { FirstLevelPopup.IsOpen = value; }
        }

        public PlacementMode Placement
        {
            get { return FirstLevelPopup.Placement; }
            set { FirstLevelPopup.Placement = value; }
        }

        public string SelectedItem { get; private set; }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var textblock = sender as TextBlock;

            // SelectedItem is set before closing so FirstLevelPopup_Closed sees a selection and
            // does not pull focus back to the earlier element.
            SelectedItem = textblock.Text;
            FirstLevelPopup.IsOpen = false;
            SelectionChanged?.Invoke(this, new System.EventArgs());
        }

        private void FirstLevelGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            var clickedGrid = sender as Grid;
            // Child index 1 of an item's Grid is taken to be its nested Popup, matching the lookup
            // in OpenSecondLevelForItem.
            var popup = VisualTreeHelper.GetChild(clickedGrid, 1) as Popup;

            // Closes the open nested popup of every other generated item, so that the hovered
            // item's popup is the one left open.
            foreach (var xitem in FirstLevelItemsControl.Items)
            {
                DependencyObject xpresenter = FirstLevelItemsControl.ItemContainerGenerator.ContainerFromItem(xitem);

                if (xpresenter != null)
                {
                    var xgrid = VisualTreeHelper.GetChild(xpresenter, 0) as Grid;
                    var xpopup = VisualTreeHelper.GetChild(xgrid, 1) as Popup;

                    if (xpopup != null && xpopup != popup)
                    {
                        if (xpopup.IsOpen)
                        {
                            xpopup.IsOpen = false;
                        }
                    }
                }
            }

            if (popup != null)
            {
                popup.IsOpen = true;
            }
        }

        private void FirstLevelPopup_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Any mouse wheel movement over the popup closes the whole menu.
            FirstLevelPopup.IsOpen = false;
        }

        private void FirstLevelPopup_Opened(object sender, System.EventArgs e)
        {
            // Clearing the previous selection lets Closed tell whether this opening ended in a
            // choice.
            SelectedItem = null;
            _focusedElementBeforeOpen = Keyboard.FocusedElement;
            // Focus is deferred to Loaded priority so that item containers have been generated;
            // before that, GetItemGrid returns null and nothing is focused.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Action(() =>
            {
                GetItemGrid(0)?.Focus();
            }));
        }

        private void FirstLevelPopup_Closed(object sender, System.EventArgs e)
        {
            // Escape, the mouse wheel or any other close without a choice leaves SelectedItem
            // null, so focus goes back to where it was; after a selection, this handler does not
            // move focus.
            if (SelectedItem == null)
            {
                _focusedElementBeforeOpen?.Focus();
            }
            _focusedElementBeforeOpen = null;
        }

        private Grid GetItemGrid(int index)
        {
            // Out-of-range indices yield null, so callers using ?. can step past either end with
            // no effect.
            if (index < 0 || index >= FirstLevelItemsControl.Items.Count)
            {
                return null;
            }
            var container = FirstLevelItemsControl.ItemContainerGenerator.ContainerFromIndex(index) as ContentPresenter;
            if (container == null)
            {
                return null;
            }
            return VisualTreeHelper.GetChild(container, 0) as Grid;
        }

        private int GetFocusedItemIndex()
        {
            // Returns the index of the first item whose Grid holds keyboard focus, or -1 if none
            // does.
            for (int i = 0; i < FirstLevelItemsControl.Items.Count; i++)
            {
                var grid = GetItemGrid(i);
                if (grid != null && grid.IsKeyboardFocusWithin)
                {
                    return i;
                }
            }
            return -1;
        }

        private void FirstLevelItem_KeyDown(object sender, KeyEventArgs e)
        {
            // With no focused item (-1), Down targets index 0 and Up targets -1, which GetItemGrid
            // rejects. With 4 items and index 3 focused, Down asks for index 4 and nothing
            // happens.
            int currentIndex = GetFocusedItemIndex();

            switch (e.Key)
            {
                case Key.Down:
                    GetItemGrid(currentIndex + 1)?.Focus();
                    e.Handled = true;
                    break;
                case Key.Up:
                    GetItemGrid(currentIndex - 1)?.Focus();
                    e.Handled = true;
                    break;
                case Key.Return:
                case Key.Right:
                    // Return and Right both open the nested popup; for index -1,
                    // OpenSecondLevelForItem returns without effect.
                    OpenSecondLevelForItem(currentIndex);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    FirstLevelPopup.IsOpen = false;
                    e.Handled = true;
                    break;
            }
        }

        private void OpenSecondLevelForItem(int index)
        {
            var grid = GetItemGrid(index);
            if (grid == null) return;

            var secondPopup = VisualTreeHelper.GetChild(grid, 1) as Popup;
            if (secondPopup == null) return;

            // Recorded so that Escape or Left in the second level can close this popup and refocus
            // this item.
            _currentSecondLevelPopup = secondPopup;
            _currentSecondLevelItemIndex = index;
            secondPopup.IsOpen = true;

            // Deferred like the first-level focus, because the nested popup's item containers
            // exist only after it has opened and been laid out.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Action(() =>
            {
                FocusSecondLevelItem(secondPopup, 0);
            }));
        }

        private void FocusSecondLevelItem(Popup popup, int index)
        {
            // Expects the nested content as Border, then ItemsControl, then per-item
            // ContentPresenter whose first child is a TextBlock; any other shape leaves focus
            // unchanged.
            var border = popup?.Child as System.Windows.Controls.Border;
            if (border == null) return;

            var itemsControl = border.Child as System.Windows.Controls.ItemsControl;
            if (itemsControl == null) return;

            if (itemsControl.ItemContainerGenerator.ContainerFromIndex(index) is ContentPresenter container)
            {
                var textblock = VisualTreeHelper.GetChild(container, 0) as TextBlock;
                textblock?.Focus();
            }
        }

        private void SecondLevelItem_KeyDown(object sender, KeyEventArgs e)
        {
            var textblock = sender as TextBlock;

            switch (e.Key)
            {
                case Key.Return:
                    if (textblock != null)
                    {
                        // Same order as TextBlock_MouseDown: set the selection, then close, then
                        // notify.
                        SelectedItem = textblock.Text;
                        FirstLevelPopup.IsOpen = false;
                        SelectionChanged?.Invoke(this, new System.EventArgs());
                    }
                    e.Handled = true;
                    break;
                case Key.Escape:
                case Key.Left:
                    if (_currentSecondLevelPopup != null)
                    {
                        _currentSecondLevelPopup.IsOpen = false;
                        // The index is copied before the fields are reset to null and -1, because
                        // refocusing needs it afterwards.
                        int savedIndex = _currentSecondLevelItemIndex;
                        _currentSecondLevelPopup = null;
                        _currentSecondLevelItemIndex = -1;
                        GetItemGrid(savedIndex)?.Focus();
                    }
                    else
                    {
                        // A nested popup opened by hover is not tracked, so Escape or Left inside
                        // it closes the whole menu.
                        FirstLevelPopup.IsOpen = false;
                    }
                    e.Handled = true;
                    break;
                case Key.Down:
                    NavigateSecondLevel(textblock, 1);
                    e.Handled = true;
                    break;
                case Key.Up:
                    NavigateSecondLevel(textblock, -1);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Finds the ItemsControl above the current TextBlock, locates that TextBlock by linear
        /// search and focuses its neighbour at index plus direction, without wrapping. With 3
        /// items, Down from index 2 gives 3 and focus stays put.
        /// </summary>
        private void NavigateSecondLevel(TextBlock current, int direction)
        {
            // Walk up from the TextBlock to find the parent ItemsControl
            DependencyObject parent = VisualTreeHelper.GetParent(current);
            while (parent != null && !(parent is System.Windows.Controls.ItemsControl))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            var itemsControl = parent as System.Windows.Controls.ItemsControl;
            if (itemsControl == null) return;

            for (int i = 0; i < itemsControl.Items.Count; i++)
            {
                var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
                if (container == null) continue;

                var tb = VisualTreeHelper.GetChild(container, 0) as TextBlock;
                if (tb == current)
                {
                    int targetIndex = i + direction;
                    if (targetIndex >= 0 && targetIndex < itemsControl.Items.Count)
                    {
                        var targetContainer = itemsControl.ItemContainerGenerator.ContainerFromIndex(targetIndex) as ContentPresenter;
                        if (targetContainer != null)
                        {
                            var targetTb = VisualTreeHelper.GetChild(targetContainer, 0) as TextBlock;
                            targetTb?.Focus();
                        }
                    }
                    break;
                }
            }
        }
    }
}
