/*
 * Shows the error log of the main window view model's SelectedSession, with that view model as the
 * DataContext. F5 or the refresh button reloads the log for the session, makes the last entry
 * current, scrolls it into view and focuses the list. On load the page marks itself selected, but
 * only when it is not already. In that case it also records the ErrorLog tab and adds a navigator
 * entry. It then refreshes the log for a running session or calls SetErrorLog for a stopped one.
 * Copy sends either the whole list or the inclusive range between SelStart and SelStop to the view
 * model. The file actions all use the session's DisplayErrorLogFilePath.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Drawing;
using SyviZa.ViewModel;
using SyviZa.Tools;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for SessionErrorLogPage.xaml
    /// </summary>
    public partial class SessionErrorLogPage : Page
    {
        MainWindow_VM _mainWindow_VM;
        /// <summary>
        /// Public range ends for copying. They may be in either order and are put in order only
        /// when copying.
        /// </summary>
        public int SelStart;
        public int SelStop;

        public SessionErrorLogPage(MainWindow_VM mainWindow_VM)
        {
            InitializeComponent();

            _mainWindow_VM = mainWindow_VM;
            DataContext = _mainWindow_VM;

            // With both at 0, copying a partial selection copies one item at index 0, because 0 -
            // 0 + 1 = 1.
            SelStart = SelStop = 0;
        }

        #region Page Level Event Handler
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                _RefreshErrorLog();
                e.Handled = true;
            }
        }

        private void RefreshErrorLog_Click(object sender, RoutedEventArgs e)
        {
            _RefreshErrorLog();
        }

        /// <summary>
        /// Auxiliary function called by the 2 Events above.
        /// </summary>
        private void _RefreshErrorLog()
        {
            _mainWindow_VM.RefreshErrorLog(_mainWindow_VM.SelectedSession);
            // Makes the last entry current and scrolls to it, so the end of the log is visible
            // after each refresh.
            ErrorLogListBox.Items.MoveCurrentToLast();
            ErrorLogListBox.ScrollIntoView(ErrorLogListBox.Items.CurrentItem);
            ErrorLogListBox.Focus();
        }
        #endregion

        private void ErrorLogFile_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.OpenErrorLogFile();
        }

        private void OpenErrorLogFile_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.OpenErrorLogFile();
        }

        private void CopyErrorLogListBox(object sender, RoutedEventArgs e)
        {
            // When everything is selected, the whole list is copied. An empty list also takes this
            // path, since 0 == 0 gives CopyAllErrorLog(0).
            if (ErrorLogListBox.SelectedItems.Count == ErrorLogListBox.Items.Count)
            {
                _mainWindow_VM.CopyAllErrorLog(ErrorLogListBox.Items.Count);
            }
            else
            {
                // Selections might be made from bottom up, thus ensure non-negative index
                if (SelStart > SelStop)
                {
                    // For example, SelStart=7 and SelStop=3 swap to 3 and 7, which gives
                    // CopyErrorLog(3, 5) for the five inclusive items.
                    int swap = SelStop;
                    SelStop = SelStart;
                    SelStart = swap;
                }
                _mainWindow_VM.CopyErrorLog(SelStart, SelStop - SelStart + 1);
            }
        }

        private void SelectAllErrorLogListBox_Click(object sender, RoutedEventArgs e)
        {
            ErrorLogListBox.SelectedItems.Clear();
            ErrorLogListBox.SelectAll();
            ErrorLogListBox.Focus();
        }

        private void SessionErrorLogPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Without this guard, every reload would re-register the page and add another
            // navigator entry.
            if (!_mainWindow_VM.IsSessionErrorLogPageSelected)
            {
                // Navigate to this page only if the page isn't already selected.
                _mainWindow_VM.SetSelectedPage("SessionErrorLogPage");
                _mainWindow_VM.LastSettingsPageTabs = SettingsPageTabs.ErrorLog;

                if (_mainWindow_VM.SelectedSession != null)
                    Navigator.Get().Add(this, _mainWindow_VM.SelectedSession, -1);

                _mainWindow_VM.MainPage.UpdateSettingsPageTabs(SettingsPageTabs.ErrorLog);
            }

            if (_mainWindow_VM.SelectedSession != null)
            {
                // A running session is reloaded and scrolled to its last entry, while a stopped
                // session is only handed to SetErrorLog.
                if (_mainWindow_VM.SelectedSession.IsRunning)
                {
                    _RefreshErrorLog();
                }
                else
                {
                    _mainWindow_VM.SetErrorLog();
                }
            }

            dpSessionErrorLogPage.Focus();
        }

        private void SessionErrorLogPage_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void CopyErrorLogFilePath_Click(object sender, RoutedEventArgs e)
        {
            // SetText returns null on success. Any other return value is shown as a warning
            // message.
            string str = ClipboardHandler.SetText(_mainWindow_VM.SelectedSession.DisplayErrorLogFilePath);
            if (str != null)
                _mainWindow_VM.MainWindow.ShowMessage(str, "Copy Error", MessageBoxDlgButtons.OK, SystemIcons.Warning,
                    MessageBoxDefaultButton.Button1, false, null);
        }

        // Disable Ctrl key from selecting multiple items in ListBox
        private void ErrorLogListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clearing the selection first stops a Left Ctrl click from adding to the current
            // selection.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
                ErrorLogListBox.SelectedItems.Clear();
        }

        private void LocateInExplorer_Click(object sender, RoutedEventArgs e)
        {
            // Failures while opening the explorer are shown as a warning instead of leaving the
            // handler.
            try
            {
                Helpers.LocateInExplorer(_mainWindow_VM.SelectedSession.DisplayErrorLogFilePath, true);
            }
            catch (Exception ex)
            {
                _mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning,
                    MessageBoxDefaultButton.Button1, false, null);
            }
        }
    }
}
