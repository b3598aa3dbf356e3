using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using SyviZa.Tools;
using SyviZa.ViewModel;

namespace SyviZa.View
{
    /// <summary>
    /// The program's only top-level window: hosts the intro pages or the main page in MainFrame,
    /// the menus, and the panels the view model raises while it processes or closes.
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainWindow_VM _mainWindow_VM;

        /// <summary>
        /// The normal bounds the window started with; Gui saves them while the window is maximized
        /// or minimized, when its own bounds are not the ones to restore.
        /// </summary>
        public double WindowLeftAtStart { get; private set; }
        public double WindowTopAtStart { get; private set; }
        public double WindowWidthAtStart { get; private set; }
        public double WindowHeightAtStart { get; private set; }

        public MainWindow()
        {
            InitializeComponent();

            _mainWindow_VM = MainWindow_VM.Get();
            DataContext = _mainWindow_VM;

            // These menu captions are localized; the view model reuses them as dialog titles.
            mnuDuplicateProject.Header = App.Localized["mnuDuplicateProject"];
            mnuFixRegistryForMapi.Header = App.Localized["mnuFixRegistryForMapi"];

            // The bounds Gui saved to GUI.ini [GUI]; a size of 0 (or none) means they were not
            // saved, and the window is then centred at the starting size.
            IniFileReader iniFileReader = new IniFileReader(App.GuiIniPath);
            iniFileReader.ReadGuiIniFile();
            iniFileReader.Read("GUI", "WindowLeft", out double left);
            iniFileReader.Read("GUI", "WindowTop", out double top);
            iniFileReader.Read("GUI", "WindowWidth", out double width);
            iniFileReader.Read("GUI", "WindowHeight", out double height);
            if (width <= 0 || height <= 0)
            {
                width = App.StartingWidth;
                height = App.StartingHeight;
                left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - width) / 2;
                top = SystemParameters.WorkArea.Top + (SystemParameters.WorkArea.Height - height) / 2;
            }
            Left = WindowLeftAtStart = left;
            Top = WindowTopAtStart = top;
            Width = WindowWidthAtStart = width;
            Height = WindowHeightAtStart = height;

            // A window closed while maximized opens maximized; one closed while minimized opens
            // normal.
            if (iniFileReader.Read("GUI", "WindowState", typeof(WindowState), out System.Enum state) && (WindowState)state == WindowState.Maximized)
            {
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// The caption follows the theme, now and on each change; the main window lives as long
        /// as the palette, so the handler is not removed. The window's messages are hooked for the
        /// authenticator's reply.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            DarkModeHelper.InitCaptionDarkMode(this);
            Palette.Instance.DarkModeChanged += (s, args) => DarkModeHelper.InitCaptionDarkMode(this);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        private const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// The authenticator, started with this window's handle (-clientHandle), sends the path of
        /// the token file it saved as a UTF-16 string in WM_COPYDATA, while MainWindow_VM waits
        /// for it to exit.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                COPYDATASTRUCT copyData = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam);
                MainWindow_VM.Get().TmpOAuthTokenFilePath = Marshal.PtrToStringUni(copyData.lpData, copyData.cbData / 2).TrimEnd('\0');
                handled = true;
                return new IntPtr(1);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Called by App once the window is shown; the view model loads the settings, the licence,
        /// the pages and the project from here.
        /// </summary>
        public void InitMainWindow()
        {
            MainWindow_VM.Get().Init_MainWindow_VM(this);
        }

        /// <summary>
        /// Called on the dispatcher at startup and when a second instance signals this one.
        /// </summary>
        public void BringToForeground()
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            Activate();
            // Toggling Topmost raises the window above the others without keeping it there.
            Topmost = true;
            Topmost = false;
            Focus();
        }

        public void ShowUnhandledExceptionMessage(string message)
        {
            ShowMessage(message, App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error);
        }

        /// <summary>
        /// Shows MessageBoxDlg over this window and returns the button chosen. Callers on worker
        /// threads are passed to the UI thread, which owns the dialog.
        /// </summary>
        public MessageBoxDlgResult ShowMessage(string text, string caption,
                MessageBoxDlgButtons buttons = MessageBoxDlgButtons.OK, System.Drawing.Icon icon = null,
                MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1,
                bool isCheckboxVisible = false, string checkboxContent = null)
        {
            if (!CheckAccess())
            {
                return Dispatcher.Invoke(() => ShowMessage(text, caption, buttons, icon, defaultButton, isCheckboxVisible, checkboxContent));
            }

            MessageBoxDlg_VM messageBoxDlg_VM = new MessageBoxDlg_VM(MainWindow_VM.Get().Zoom, buttons, defaultButton, isCheckboxVisible)
            {
                Caption = caption,
                Icon = icon,
                Text = text,
                CheckboxContent = checkboxContent
            };
            new MessageBoxDlg(this, messageBoxDlg_VM).ShowDialog();
            return messageBoxDlg_VM.Result;
        }

        /// <summary>
        /// Saves the INI files and quits the consoles. Exit() pumps messages while the cleaning-up
        /// panel is up: the cleanup worker, PrepareClosing itself before initialization, or the
        /// panel's Cancel button lowers it.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A second close while the first one waits for the consoles leaves it to the first.
            if (App.CloseRequested)
            {
                e.Cancel = true;
                return;
            }

            MainWindow_VM mainWindow_VM = MainWindow_VM.Get();
            mainWindow_VM.CleaningUpEnable = true;
            mainWindow_VM.CleaningUpPanelZIndex = 1;
            // As App's crash handler does, the pages' typed values are pushed before the save.
            if (App.IsInitialized)
            {
                try { mainWindow_VM.SyviZaSettingsPage?.UpdateBoundSources(); } catch { }
                try { mainWindow_VM.ProjectSettingsPage?.UpdateBoundSources(); } catch { }
                try { mainWindow_VM.SessionSettingsPage?.UpdateBoundSources(); } catch { }
            }
            mainWindow_VM.PrepareClosing(ClosingMode.Quit);
            mainWindow_VM.Exit();
        }

        /// <summary>
        /// The main page's keys: F6 / Shift+F6 cycle the panes, F1 opens the help file, Ctrl+S
        /// saves all, Ctrl +/- zoom.
        /// They do nothing on the intro pages, nor while the processing panel is up (the view
        /// model then takes every key).
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MainWindow_VM mainWindow_VM = MainWindow_VM.Get();
            if (!mainWindow_VM.ShowStandardMenu || mainWindow_VM.ProcessingProgressPanelZIndex > 0)
            {
                return;
            }

            if (e.Key == Key.F6)
            {
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                    mainWindow_VM.F6PaneCycleBackward();
                else
                    mainWindow_VM.F6PaneCycleForward();
                e.Handled = true;
            }
            else if (e.Key == Key.F1)
            {
                AppHelp.ShowChm(HelpProvider.HelpFilePath);
                e.Handled = true;
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.S && mainWindow_VM.ShowSaveAllMenu)
                {
                    mainWindow_VM.SaveAllIniFiles();
                    e.Handled = true;
                }
                else if ((e.Key == Key.OemPlus || e.Key == Key.Add) && mainWindow_VM.IsZoomInEnabled)
                {
                    mainWindow_VM.UpdateZoom(true);
                    e.Handled = true;
                }
                else if ((e.Key == Key.OemMinus || e.Key == Key.Subtract) && mainWindow_VM.IsZoomOutEnabled)
                {
                    mainWindow_VM.UpdateZoom(false);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The recent projects and the Close/Copy states are refreshed each time the File menu
        /// opens (not when its Recent projects submenu opens).
        /// </summary>
        private void MnuFile_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != sender)
                return;

            MainWindow_VM.Get().Update_EnableCloseProjectMenu();
            MainWindow_VM.Get().MenuItem_RecentProjects?.SetMenuItems();
        }

        #region File menu

        private void NewProject_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.CreateProject();
        }

        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ShowDlgOpenProject();
        }

        private void CloseProject_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.CloseProject();
        }

        private void DeleteProject_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ShowDlgDeleteProject();
        }

        private void DuplicateProject_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.DuplicateProject();
        }

        private void SaveProjectAs_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SaveProjectAs();
        }

        private void SaveAll_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SaveAllIniFiles();
        }

        private void AddFromTemplate_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ShowDlgAddFromTemplate();
        }

        private void SaveAsTemplate_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ShowDlgSaveAsTemplate();
        }

        private void DeleteTemplates_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ShowDlgDeleteTemplate();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The chosen session settings files are added after the last session, as a drop below the
        /// list does.
        /// </summary>
        private void ImportSessions_Click(object sender, RoutedEventArgs e)
        {
            MainWindow_VM mainWindow_VM = MainWindow_VM.Get();
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                Multiselect = true,
                Filter = "Session Settings (*" + App.SettingsIniExt + ")|*" + App.SettingsIniExt
            };

            Opacity = 0.5;
            bool? result = openFileDialog.ShowDialog(this);
            Opacity = 1;
            if (result == true)
            {
                mainWindow_VM.ImportSessionFiles(openFileDialog.FileNames, mainWindow_VM.Project.Sessions.Count - 1);
            }
        }

        #endregion

        #region Session menu

        private void AddSession_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.NewSession();
        }

        private void DuplicateSession_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.DuplicateSession();
        }

        private void DeleteSession_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.DeleteSelectedSession(e.Source.GetType().ToString());
        }

        private void ResetSession_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ResetSelectedSession();
        }

        private void PauseSession_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.PauseSelectedSession();
        }

        private void StopSession_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.StopSelectedSession();
        }

        private void RunAll_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.RunAllSessions();
        }

        private void ResumeAll_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ResumeAllSessions();
        }

        private void PauseAll_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.PauseAllSessions();
        }

        private void StopAll_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.StopAllSessions();
        }

        private void SelectSession_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectSession();
        }

        private void MoveSessionUp_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.MoveSelectedSessionUp();
        }

        private void MoveSessionDown_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.MoveSelectedSessionDown();
        }

        private void MoveSessionToTop_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.MoveSelectedSessionToTop();
        }

        private void MoveSessionToBottom_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.MoveSelectedSessionToBottom();
        }

        /// <summary>
        /// As MainPage's Run button: a typed but uncommitted source location is applied before the
        /// run.
        /// </summary>
        private void RunSession_Click(object sender, RoutedEventArgs e)
        {
            MainWindow_VM mainWindow_VM = MainWindow_VM.Get();
            mainWindow_VM.SessionSettingsPage.ChangeSourceMailLocation(mainWindow_VM.SessionSettingsPage.tbxSourceMailLocation.Text);
            mainWindow_VM.RunSelectedSession();
        }

        #endregion

        #region Settings and Tools menus

        private void SessionSettings_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SessionSettings_Click();
        }

        private void ProjectSettings_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ProjectSettings_Click();
        }

        private void Options_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.Options_Click();
        }

        private void HttpProxy_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.LoadMainProxySettingsHttpPage();
        }

        private void ImapProxy_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.LoadMainProxySettingsImapPage();
        }

        private void ClearCacheIndexData_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ClearCacheIndexData();
        }

        private void ClearCacheIncrementalData_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ClearCacheIncrementalData();
        }

        private void ClearCacheAllData_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ClearCacheAllData();
        }

        private void OutlookInfo_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.GetOutlookInfo();
        }

        private void FixRegistryForMapi_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.FixRegistryForMapi();
        }

        #endregion

        #region View menu

        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SetSessionFilter(((MenuItem)sender).Tag.ToString());
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.UpdateZoom(true);
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.UpdateZoom(false);
        }

        private void SessionList_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SwitchSessionListVisibility();
        }

        private void NextPane_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.F6PaneCycleForward();
        }

        private void PreviousPane_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.F6PaneCycleBackward();
        }

        private void SessionTabs_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.JumpToSessionTabs();
        }

        private void StatusBar_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.JumpToStatusBar();
        }

        #endregion

        #region Help menu

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            AppHelp.ShowChm(HelpProvider.HelpFilePath);
        }

        private void LatestNews_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.CheckLatestNews();
        }

        private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.CheckAppUpdate(true);
        }

        private void ActivateLicense_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ShowActivationLicensePage();
        }

        private void ImportKeyFile_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectImportKeyFile();
        }

        private void CreateLicenseSignature_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.CreateLicenseSignature();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.ShowAbout();
        }

        /// <summary>
        /// Each edition item switches the licence through the engine (SetLicense). As on the
        /// licence selection page, Converter, Converter Light and Investigator trials are refused
        /// on server editions of Windows.
        /// </summary>
        private void MnuTestEdition_Click(object sender, RoutedEventArgs e)
        {
            A4MEdition a4MEdition = ((MenuItem)sender).Name switch
            {
                nameof(mnuTestEnterpriseTrial) => new A4MEdition(Edition.Enterprise, true, false),
                nameof(mnuTestEnterprise) => new A4MEdition(Edition.Enterprise, false, false),
                nameof(mnuTestInvestigatorTrial) => new A4MEdition(Edition.Investigator, true, false),
                nameof(mnuTestInvestigator) => new A4MEdition(Edition.Investigator, false, false),
                nameof(mnuTestInvestigatorLight) => new A4MEdition(Edition.InvestigatorLight, false, true),
                nameof(mnuTestConverterTrial) => new A4MEdition(Edition.Converter, true, false),
                nameof(mnuTestConverter) => new A4MEdition(Edition.Converter, false, false),
                _ => new A4MEdition(Edition.ConverterLight, false, true)
            };

            if (App.IsServerEdition && ((a4MEdition.IsTrial && a4MEdition.Edition != Edition.Enterprise) || a4MEdition.Edition == Edition.ConverterLight))
            {
                ShowMessage(App.Localized["msgWindowsServer"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning);
                return;
            }

            MainWindow_VM.Get().SetLicense(a4MEdition, "", "");
        }

        #endregion

        #region Panels

        private void CancelProcessing_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.RequestCancelDuplicateCopy();
        }

        private void CancelCleaningUp_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.CancelCleaningUp();
        }

        #endregion
    }
}
