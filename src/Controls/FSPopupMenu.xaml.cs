/*
 * Hosts a button-triggered drop-down context menu whose entries come from a list of MenuItemModel
 * objects, and reports the chosen entry's key through SelectionChanged once the menu closes.
 * Opening the menu clears SelectedItem, scales it by the zoom from Gui.Get(), and refreshes the
 * enabled state of the Import, Remove and Revalidate entries by asking the matching Func<bool>
 * events. Mouse and keyboard handlers record a key in SelectedItem while the menu is open, and
 * ContextMenu_Closed raises SelectionChanged only when one was recorded. The static lists hold
 * single shared instances, so enabling an entry affects every menu bound to the same list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SyviZa.ViewModel;

namespace SyviZa.Controls
{
    public partial class FSPopupMenu : UserControl
    {
        /// <summary>
        /// Each callback is asked when the menu opens. With no subscriber the entry is enabled, and
        /// with several subscribers only the last handler's return value counts, as with any
        /// multicast delegate.
        /// </summary>
        public event Func<bool> OnDetermineImportEnabled;
        public event Func<bool> OnDetermineRemoveEnabled;
        public event Func<bool> OnDetermineRevalidateEnabled;
        public event EventHandler SelectionChanged;

        public UIElement PlacementTarget { get => (UIElement)GetValue(PlacementTargetProperty); set => SetValue(PlacementTargetProperty, value); }
        public ObservableCollection<MenuItemModel> ItemsSource { get => (ObservableCollection<MenuItemModel>)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        /// <summary>
        /// Setting this pushes the value onto the "Remove" entry at once, but ContextMenu_Opened
        /// overwrites it from OnDetermineRemoveEnabled, or true, each time the menu opens.
        /// </summary>
        public bool IsRemoveEnabled { get => (bool)GetValue(IsRemoveEnabledProperty); set => SetValue(IsRemoveEnabledProperty, value); }
        public bool IsRevalidateEnabled { get => (bool)GetValue(IsRevalidateEnabledProperty); set => SetValue(IsRevalidateEnabledProperty, value); }

        public static readonly DependencyProperty PlacementTargetProperty = DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(FSPopupMenu));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<MenuItemModel>), typeof(FSPopupMenu));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(FSPopupMenu));
        public static readonly DependencyProperty IsRemoveEnabledProperty = DependencyProperty.Register("IsRemoveEnabled", typeof(bool), typeof(FSPopupMenu), new PropertyMetadata(true));
        public static readonly DependencyProperty IsRevalidateEnabledProperty = DependencyProperty.Register("IsRevalidateEnabled", typeof(bool), typeof(FSPopupMenu), new PropertyMetadata(true));

        public FSPopupMenu()
        {
            InitializeComponent();
            Header = "More";
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only the first entry with a matching key is updated, and only in the list assigned
            // at the time of the change; a list assigned later does not receive the value.
            if (e.Property == IsRemoveEnabledProperty)
            {
                var menuItem = ItemsSource?.FirstOrDefault(item => item.Key == "Remove");
                if (menuItem != null)
                {
                    menuItem.IsEnabled = (bool)e.NewValue;
                }
            }
            if (e.Property == IsRevalidateEnabledProperty)
            {
                var menuItem = ItemsSource?.FirstOrDefault(item => item.Key == "Revalidate");
                if (menuItem != null)
                {
                    menuItem.IsEnabled = (bool)e.NewValue;
                }
            }
        }

        /// <summary>
        /// The menu is a resource rather than a child element, so it is looked up by key and
        /// anchored below the clicked button each time before opening.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var contextMenu = FindResource("ctxmDropDown") as ContextMenu;

            contextMenu.Placement = PlacementMode.Bottom;
            contextMenu.PlacementTarget = sender as Button;
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// These lists are static and their MenuItemModel objects are single instances, so
        /// IsEnabled set through one FSPopupMenu is seen by every other menu using the same list.
        /// MenuImportRemove and MenuImapAccount hold equal keys but separate objects.
        /// </summary>
        public static ObservableCollection<MenuItemModel> MenuFolderFile = new ObservableCollection<MenuItemModel> { new MenuItemModel { Key = "Folder…" }, new MenuItemModel { Key = "File…" } };
        public static ObservableCollection<MenuItemModel> MenuOnOff = new ObservableCollection<MenuItemModel> { new MenuItemModel { Key = "On" }, new MenuItemModel { Key = "Off" } };
        public static ObservableCollection<MenuItemModel> MenuAutoIgnore = new ObservableCollection<MenuItemModel> { new MenuItemModel { Key = "Auto" }, new MenuItemModel { Key = "Ignore" } };
        public static ObservableCollection<MenuItemModel> MenuImportRemove = new ObservableCollection<MenuItemModel> { new MenuItemModel { Key = "Import" }, new MenuItemModel { Key = "Remove" } };
        public static ObservableCollection<MenuItemModel> MenuAddImportRemove = new ObservableCollection<MenuItemModel> { new MenuItemModel { Key = "Add" }, new MenuItemModel { Key = "Import" }, new MenuItemModel { Key = "Remove" } };
        public static ObservableCollection<MenuItemModel> MenuAddImportRemoveChatGpt = new ObservableCollection<MenuItemModel> { new MenuItemModel { Key = "Add" }, new MenuItemModel { Key = "Import" }, new MenuItemModel { Key = "Remove" }, new MenuItemModel { IsSeparator = true },  new MenuItemModel { Key = "ChatGPT" } };
        public static ObservableCollection<MenuItemModel> MenuImapAccount = new ObservableCollection<MenuItemModel> { new MenuItemModel { Key = "Import" }, new MenuItemModel { Key = "Remove" } };
        public static ObservableCollection<MenuItemModel> MenuEmailAccount = new ObservableCollection<MenuItemModel> { new MenuItemModel { Key = "Import" }, new MenuItemModel { Key = "Remove" }, new MenuItemModel { Key = "Revalidate" } };

        /// <summary>
        /// Holds the key picked during the current opening; null means nothing was picked and
        /// suppresses SelectionChanged on close.
        /// </summary>
        public string SelectedItem { get; private set; }

        /// <summary>
        /// A click only records the text; the event is raised later by ContextMenu_Closed.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var tb = (sender as TextBlock);
            SelectedItem = tb.Text;
        }

        private void MenuItem_KeyUp(object sender, KeyEventArgs e)
        {
            var item = sender as MenuItem;
            if (e.Key == Key.Escape)
            {
                SelectedItem = null;
            }

            // Submenu entries carry a key/list pair as header rather than a MenuItemModel, so the
            // pair's key becomes the selection.
            if (item.Role == MenuItemRole.SubmenuItem)
            {
                if (item.Header is KeyValuePair<string, List<string>>)
                {
                    var kvp = (KeyValuePair<string, List<string>>)item.Header;
                    SelectedItem = kvp.Key;
                }
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Reset first so that a choice left from an earlier opening cannot raise
            // SelectionChanged again.
            SelectedItem = null;
            var contextMenu = sender as ContextMenu;
            if (contextMenu != null)
            {
                // The zoom value from Gui.Get() scales the menu's layout; for example, a zoom of
                // 1.5 draws it at one and a half times its normal size.
                double zoom = Gui.Get().Zoom;
                contextMenu.LayoutTransform = new ScaleTransform(zoom, zoom);
            }

            if (ItemsSource != null)
            {
                var menuItem = ItemsSource.FirstOrDefault(item => item.Key == "Import");
                if (menuItem != null)
                {
                    menuItem.IsEnabled = OnDetermineImportEnabled?.Invoke() ?? true;
                }
                menuItem = ItemsSource.FirstOrDefault(item => item.Key == "Remove");
                if (menuItem != null)
                {
                    menuItem.IsEnabled = OnDetermineRemoveEnabled?.Invoke() ?? true;
                }
                menuItem = ItemsSource.FirstOrDefault(item => item.Key == "Revalidate");
                if (menuItem != null)
                {
                    menuItem.IsEnabled = OnDetermineRevalidateEnabled?.Invoke() ?? true;
                }
            }
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Escape clears SelectedItem, so a menu dismissed with Escape, or closed without a
            // pick, raises nothing.
            if (SelectedItem != null)
            {
                SelectionChanged?.Invoke(this, new EventArgs());
            }
        }

        private void ContextMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                SelectedItem = null;
            }
            else if (e.Key == Key.Enter)
            {
                // Enter is read from the focused MenuItem. A disabled entry, or one whose header
                // is not a MenuItemModel, leaves SelectedItem as it was.
                var contextMenu = Keyboard.FocusedElement as MenuItem;
                if (contextMenu != null && contextMenu.IsEnabled)
                {
                    var menuModel = contextMenu.Header as MenuItemModel;
                    if (menuModel != null)
                    {
                        SelectedItem = menuModel.Key;
                        e.Handled = false; // Don't swallow the event
                    }
                }
            }
        }

        /// <summary>
        /// View model for one entry. Key is the value matched by the enable logic and reported as
        /// the selection, and IsSeparator marks a divider with no key. IsEnabled raises
        /// PropertyChanged so bound menu items update while open.
        /// </summary>
        public class MenuItemModel : INotifyPropertyChanged
        {
            public string Key { get; set; }
            public List<string> SubItems { get; set; } = new List<string>();
            private bool _isEnabled = true;
            public bool IsEnabled
            {
                get => _isEnabled;
                set
                {
                    // Notifying only on a real change avoids redundant PropertyChanged events when
                    // the refresh on opening sets the same value again.
                    if (_isEnabled != value)
                    {
                        _isEnabled = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
                    }
                }
            }

            public bool IsSeparator { get; set; } = false;

            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
