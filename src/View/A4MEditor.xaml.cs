/*
 * Hosts a text editor window for A4M files: file actions go to the view model's File_VM, and edit
 * actions act directly on the tbxEditor TextBox. Keyboard shortcuts and menu items call the same
 * click handlers. Closing first asks File_VM to confirm discarding changes, then stores the window
 * bounds in the view model. In dark mode, submenu popups are repainted as they open, and the
 * painted elements are tracked so they can be reset when dark mode ends. In high contrast, the
 * editor's vertical scrollbar gets a template from the window resources, reapplied after rendering
 * and whenever the system setting changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using SyviZa.Tools;
using SyviZa.ViewModel;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for A4MEditor.xaml
    /// </summary>
    public partial class A4MEditor : Window
    {
        public A4MEditor(MainWindow_VM mainWindow_VM)
        {
            // _isInitialized stays false until InitializeComponent finishes, so TextChanged raised
            // while XAML sets up the editor does not mark the text as modified.
            _isInitialized = false;

            _mainWindow_VM = mainWindow_VM;
            _a4MEditor_VM = A4MEditor_VM.Get();
            DataContext = _a4MEditor_VM;

            // Add keyboard shortcuts
            RoutedCommand newCmd = new RoutedCommand();
            // Each shortcut runs the same handler as its menu item; Ctrl+Shift+S is told apart
            // from Ctrl+S because a KeyGesture matches only its exact modifier set.
            newCmd.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(newCmd, New_Click));

            RoutedCommand openCmd = new RoutedCommand();
            openCmd.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(openCmd, Open_Click));

            RoutedCommand saveCmd = new RoutedCommand();
            saveCmd.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(saveCmd, Save_Click));

            RoutedCommand saveAsCmd = new RoutedCommand();
            saveAsCmd.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));
            CommandBindings.Add(new CommandBinding(saveAsCmd, SaveAs_Click));

            InitializeComponent();
            // Owner keeps the editor above the main window, and with ShowInTaskbar false it gets
            // no taskbar entry of its own.
            Owner = _mainWindow_VM.MainWindow;
            ShowInTaskbar = false;

            _isInitialized = true;
        }

        /// <summary>
        /// Runs once the native window exists; the title-bar icon is then removed and the caption
        /// follows dark mode.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IconHelper.RemoveIcon(this);
            IconHelper.RemoveMinIcon(this);
            DarkModeHelper.InitCaptionDarkMode(this);
        }

        /// <summary>
        /// Borders and stripes changed by PaintMenuPopupDark; the sets hold each element once even
        /// when a submenu is opened many times, and RestoreMenuPopupBackgrounds empties them.
        /// </summary>
        private readonly HashSet<Border> _darkPaintedMenuBorders = new HashSet<Border>();
        private readonly HashSet<Rectangle> _darkPaintedMenuStripes = new HashSet<Rectangle>();
        /// <summary>
        /// Kept in a field so ApplyMenuDarkMode removes the same delegate it added.
        /// </summary>
        private RoutedEventHandler _onMenuSubmenuOpened;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribe to submenu opens so the Background property itself
            // can be set only when a popup actually becomes visible (and
            // reverted when it closes) — no app styles or Menu/MenuItem
            // templates are modified.
            _onMenuSubmenuOpened = (s, args) =>
            {
                object src = args.OriginalSource;
                // The handler sits on the window and catches SubmenuOpened bubbling from nested
                // items, so OriginalSource is the item whose submenu opened; painting is queued at
                // Render priority so it runs after the event rather than inside it.
                if (src is MenuItem mi)
                    Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => PaintMenuPopupDark(mi)));
            };
            // Applies the current mode at once, then again on every change; the Closed handlers
            // detach from Palette and SystemParameters, whose events would otherwise keep calling
            // into this closed window.
            ApplyMenuDarkMode(Palette.Instance.IsDarkMode);
            EventHandler onDarkModeChanged = (s, args) => ApplyMenuDarkMode(Palette.Instance.IsDarkMode);
            Palette.Instance.DarkModeChanged += onDarkModeChanged;
            Closed += (s, args) => Palette.Instance.DarkModeChanged -= onDarkModeChanged;

            // The scrollbar exists only after the TextBox template is applied, so the first pass
            // waits for ContentRendered.
            ContentRendered += (s, args) => ApplyEditorHCScrollBarTemplate();

            PropertyChangedEventHandler onHCChanged = (s, args) =>
            {
                // SystemParameters raises this static event for many properties; only a
                // HighContrast change reapplies the template, queued rather than run inside the
                // notification.
                if (args.PropertyName == "HighContrast")
                    Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(ApplyEditorHCScrollBarTemplate));
            };
            SystemParameters.StaticPropertyChanged += onHCChanged;
            Closed += (s, args) => SystemParameters.StaticPropertyChanged -= onHCChanged;

            tbxEditor.Focus();
            // Clears any application-wide cursor override so the normal cursor shows once the
            // editor is ready.
            Mouse.OverrideCursor = null;
        }

        private void ApplyMenuDarkMode(bool isDark)
        {
            // Turning dark mode on only subscribes, so popups are painted as they open; turning it
            // off unsubscribes and clears what was already painted, so the next open shows
            // template colors.
            if (isDark)
            {
                AddHandler(MenuItem.SubmenuOpenedEvent, _onMenuSubmenuOpened);
            }
            else
            {
                RemoveHandler(MenuItem.SubmenuOpenedEvent, _onMenuSubmenuOpened);
                RestoreMenuPopupBackgrounds();
            }
        }

        private void PaintMenuPopupDark(MenuItem menuItem)
        {
            // The popup is a named part of the menu item's template.
            var popup = menuItem.Template?.FindName("PART_Popup", menuItem) as Popup;
            // The popup may have closed before this queued call runs, in which case nothing is
            // painted.
            if (popup == null || !popup.IsOpen || popup.Child == null) return;
            Border popupBorder = GetMenuPopupBackgroundBorder(popup);
            if (popupBorder == null) return;

            // Recorded so RestoreMenuPopupBackgrounds can clear these local values later.
            _darkPaintedMenuBorders.Add(popupBorder);
            // Local values take precedence over the template's brushes; new brushes are created on
            // each open.
            popupBorder.Background = new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x2D));
            popupBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));

            Rectangle stripe = FindMenuStripeRectangle(popupBorder);
            if (stripe != null)
            {
                _darkPaintedMenuStripes.Add(stripe);
                // The stripe is collapsed rather than recolored; restoring clears the local
                // Visibility.
                stripe.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns the popup child itself when it is a Border, otherwise its first visual child if
        /// that is a Border, otherwise null.
        /// </summary>
        private static Border GetMenuPopupBackgroundBorder(Popup popup)
        {
            DependencyObject child = popup.Child;
            if (child == null) return null;
            if (child is Border direct) return direct;
            // Otherwise the border is expected as the first visual child.
            return VisualTreeHelper.GetChildrenCount(child) > 0
                ? VisualTreeHelper.GetChild(child, 0) as Border
                : null;
        }

        private static Rectangle FindMenuStripeRectangle(Border popupBorder)
        {
            // The stripe is the only 1px-wide rectangle with that left inset in the popup tree.
            return FindVisualDescendant<Rectangle>(popupBorder,
                r => Math.Abs(r.Width - 1d) < 0.1 && Math.Abs(r.Margin.Left - 29d) < 0.1);
        }

        /// <summary>
        /// Depth-first pre-order search: a child is tested before its descendants, and the first
        /// match in child order is returned, or null when nothing matches. Example: with children A
        /// (containing match X) and B (itself a match), X is returned because A's subtree is
        /// searched before B.
        /// </summary>
        private static T FindVisualDescendant<T>(DependencyObject parent, Func<T, bool> predicate)
            where T : DependencyObject
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typed && predicate(typed)) return typed;
                T result = FindVisualDescendant<T>(child, predicate);
                if (result != null) return result;
            }
            return null;
        }

        // Removes every local Background/BorderBrush/stripe Visibility the
        // code-behind set, so the controls fall back to their templated values.
        private void RestoreMenuPopupBackgrounds()
        {
            foreach (Border border in _darkPaintedMenuBorders)
            {
                border.ClearValue(Border.BackgroundProperty);
                border.ClearValue(Border.BorderBrushProperty);
            }
            // Emptying the sets drops the references to popup elements, so the next dark-mode
            // session starts fresh.
            _darkPaintedMenuBorders.Clear();

            foreach (Rectangle stripe in _darkPaintedMenuStripes)
            {
                stripe.ClearValue(Rectangle.VisibilityProperty);
            }
            _darkPaintedMenuStripes.Clear();
        }

        // The TextBox exposes the inner scrollbar as a named template
        // child of its PART_ContentHost ScrollViewer. Outside HC mode the
        // template is reset to its default.
        private void ApplyEditorHCScrollBarTemplate()
        {
            // Either lookup yields null when a template is not applied yet, and the
            // null-conditional operators pass that through to the fallback.
            var contentHost = tbxEditor.Template?.FindName("PART_ContentHost", tbxEditor) as ScrollViewer;
            ScrollBar vScrollBar = contentHost?.Template?.FindName("PART_VerticalScrollBar", contentHost) as ScrollBar;

            if (vScrollBar == null)
            {
                // Tree fallback in case the template part name isn't what we expect.
                vScrollBar = FindVisualDescendant<ScrollBar>(tbxEditor, sb => sb.Orientation == Orientation.Vertical);
            }
            // With no scrollbar found nothing changes; the next HighContrast change runs this
            // again.
            if (vScrollBar == null) return;

            if (HighContrastHelper.Instance.IsHighContrast)
            {
                // A missing resource leaves the current template in place.
                ControlTemplate template = Resources["A4MEditorHCScrollBarTemplateV"] as ControlTemplate;
                if (template == null) return;
                // OverridesDefaultStyle keeps the theme style's values off this scrollbar, and
                // UpdateLayout makes the new template take effect right away.
                vScrollBar.OverridesDefaultStyle = true;
                vScrollBar.SnapsToDevicePixels = true;
                vScrollBar.Template = template;
                vScrollBar.UpdateLayout();
            }
            else
            {
                // Clearing the local values lets the default style supply the template again.
                vScrollBar.ClearValue(Control.TemplateProperty);
                vScrollBar.ClearValue(FrameworkElement.OverridesDefaultStyleProperty);
            }
        }

        private MainWindow_VM _mainWindow_VM;

        private A4MEditor_VM _a4MEditor_VM;

        private bool _isInitialized;

        private void New_Click(object sender, RoutedEventArgs e)
        {
            _a4MEditor_VM.File_VM.NewFile();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            _a4MEditor_VM.File_VM.OpenFileDlg();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            _a4MEditor_VM.File_VM.SaveFile();
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            _a4MEditor_VM.File_VM.SaveFileAs();
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            // SelectionStart equals the caret position when nothing is selected, so the file goes
            // in at the caret.
            _a4MEditor_VM.File_VM.InsertFileDlg(tbxEditor.SelectionStart);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, so the save prompt also applies to this menu command.
            Close();
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            tbxEditor.Undo();
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            tbxEditor.Redo();
        }

        private void Cut_Click(object sender, RoutedEventArgs e)
        {
            tbxEditor.Cut();
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            tbxEditor.Copy();
        }

        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            tbxEditor.Paste();
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            tbxEditor.Focus();
            tbxEditor.SelectAll();
        }

        private void SelectAll_InsertEditor_Click(object sender, RoutedEventArgs e)
        {
            tbxInsertEditor.Focus();
            tbxInsertEditor.SelectAll();
        }

        private void BtnInsert_Click(object sender, RoutedEventArgs e)
        {
            // The selection travels through the clipboard, replacing its contents; Paste puts it
            // at the main editor's caret or over its selection, and focus stays in the main
            // editor.
            tbxInsertEditor.Copy();
            tbxEditor.Focus();
            tbxEditor.Paste();
        }

        private void Close_InsertEditor_Click(object sender, RoutedEventArgs e)
        {
            _a4MEditor_VM.ResetInsertEditor();
        }

        /// <summary>
        /// Delete removes the selected text directly, so the clipboard is left untouched.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            tbxEditor.SelectedText = string.Empty;
        }

        private void TbxEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens help for the current file type; the key is not marked handled, so the
            // TextBox still receives it.
            if (e.Key == Key.F1)
            {
                ShowHelp();
            }
            else if (e.Key == Key.F2)
            {
                // F2 inserts a '|' at the caret, queued on the dispatcher so it runs after the key
                // event. Example: Text "abc" with caret 1 becomes "a|bc", and the caret is set to
                // 2, just after the new character.
                tbxEditor.Dispatcher.BeginInvoke(new Action(() =>
                {
                    int idx = tbxEditor.CaretIndex;
                    tbxEditor.Text = tbxEditor.Text.Insert(idx, "|");
                    tbxEditor.CaretIndex = idx + 1;
                }));
            }
        }

        private void InsertEditor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The Insert button is usable only while some text is selected in the insert editor.
            btnInsert.IsEnabled = tbxInsertEditor.SelectionLength > 0;
        }

        private void WordWrap_Click(object sender, RoutedEventArgs e)
        {
            // Reads IsChecked after the checkable menu item has toggled: checked maps to Wrap,
            // unchecked to NoWrap.
            _a4MEditor_VM.Editor_VM.Format.Wrap = ((MenuItem)sender).IsChecked ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }

        private void Font_Click(object sender, RoutedEventArgs e)
        {
            Editor_VM editor_VM = _a4MEditor_VM.Editor_VM;
            // The modal dialog is seeded with the current family and size, and gets the editor
            // view model both as an argument and as its DataContext.
            new FontDialog(editor_VM, this, editor_VM.Format.Family, editor_VM.Format.Size) { DataContext = editor_VM }.ShowDialog();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        private void ShowHelp()
        {
            var fileType = _a4MEditor_VM.File_VM.A4MFileType;
            // Each listed file type opens its own help topic; any other type falls back to the
            // default topic.
            switch (fileType)
            {
                case A4MFileManager.A4MFileType.SearchListFile:
                    HelpProvider.ShowHelpTopicId("242");
                    break;
                case A4MFileManager.A4MFileType.TokenizationFile:
                    HelpProvider.ShowHelpTopicId("249");
                    break;
                case A4MFileManager.A4MFileType.ModifierScript:
                    HelpProvider.ShowHelpTopicId("167");
                    break;
                case A4MFileManager.A4MFileType.FilterScript:
                    HelpProvider.ShowHelpTopicId("166");
                    break;
                default:
                    HelpProvider.ShowHelpTopicId("119");
                    break;
            }
        }

        private void Edit_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Undo and redo availability is refreshed each time the Edit menu opens rather than
            // tracked continuously.
            mnuUndo.IsEnabled = tbxEditor.CanUndo;
            mnuRedo.IsEnabled = tbxEditor.CanRedo;
        }

        private void TbxEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first change after the flag is cleared sets it and refreshes the title, so
            // typing does not rebuild the title on every keystroke; changes made during
            // construction are ignored.
            if (_isInitialized && !_a4MEditor_VM.IsTextModified)
            {
                _a4MEditor_VM.IsTextModified = true;
                _a4MEditor_VM.UpdateTitle();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // If ConfirmSaveBeforeDiscard returns false, the close is cancelled and the bounds are
            // not stored.
            if (!_a4MEditor_VM.File_VM.ConfirmSaveBeforeDiscard())
            {
                e.Cancel = true;
                return;
            }

            // Bounds are copied to the view model only for a close that goes ahead.
            _a4MEditor_VM.Left = this.Left;
            _a4MEditor_VM.Top = this.Top;
            _a4MEditor_VM.Width = this.Width;
            _a4MEditor_VM.Height = this.Height;
        }
    }
}
