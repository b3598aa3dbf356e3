/*
 * Drives the main window's lifecycle: applying a license result to the UI, moving between intro
 * pages and the main page, creating a project, and shutting down. _PrepareUIAccordingToLicense
 * reloads license data through the query console from A4MQueryConsoleModel.Get(), picks the intro
 * or main page, and leaves notices in the ShowMsg* flags for ShowMsgTestEdition2 to show.
 * LoadIntroSubPage fills the intro page's frame and LoadMainSubPage the main page's overview
 * frame. Shutdown is PrepareClosing, which saves ini files and kills or gracefully cleans up
 * helpers, followed by Exit, which waits for CleaningUpPanelZIndex to drop.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Input;
using System.Windows.Documents;
using SyviZa.Model;
using SyviZa.Tools;
using SyviZa.View;
using MVVM;
using SyviZa.Interfaces;
using System.Linq;
using System.ComponentModel;

using System.Windows.Threading;
using System.Text.RegularExpressions;


namespace SyviZa.ViewModel
{
    public partial class MainWindow_VM : Base_VM, INavigatorObserver
    {
        #region Methods

        /// <summary>
        /// Outcomes: null arguments or the ConverterLight key case lead back to license selection
        /// with an error; a nonzero ErrorCode shows a validation error; ErrorCode 0 with Result 0
        /// shows license selection; otherwise license, config and dictionaries are reloaded and the
        /// UI is rebuilt for trial/ConverterLight or full editions. onStartup changes the target
        /// page and suppresses the edition-change notices.
        /// </summary>
        private void _PrepareUIAccordingToLicense(LicenseArgs licenseArgs, bool onStartup = false)
        {
            // Session IsModified tracking is off for the whole refresh and switched on again at
            // the end; the method has no early return, so both calls run on every path.
            this.Project.SetSessions_CanChange_IsModified_Flag(false);

            bool bMissingKeyFlag = false;
            if (licenseArgs == null)
            {
                bMissingKeyFlag = true;
            }
            else
            {
                A4MLicense.LoadLicenseInfo(licenseArgs);

                // Even with arguments, a key file in the config folder while the loaded edition is
                // ConverterLight is treated like a missing key.
                if (File.Exists(App.AppConfigFolderPath + Path.DirectorySeparatorChar + App.A4MKey) && (A4MLicense.Edition == Edition.ConverterLight))
                    bMissingKeyFlag = true;
            }

            if (bMissingKeyFlag)
            {
                LoadIntroLicenseSelectionPage();
                MainWindow.ShowMessage(App.Localized["msgInvalidLicenseInfo"], App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Error);
            }
            else
            {
                // Do some housekeeping before we refresh the GUI
                if (App.IsInitialized)
                    SelectedSession?.SaveSessionIniFile();

                // The console must start before any result is evaluated; if Run fails, only the
                // edition menu items are refreshed below.
                var consoleModel = A4MQueryConsoleModel.Get();
                if (consoleModel.Run())
                {
                    // Do some processing according to the license validation result
                    if (licenseArgs.ErrorCode == 0)
                    {
                        // Only a paid edition, neither trial nor ConverterLight, deletes the trial
                        // ini file and resets the stored previous edition.
                        if (!A4MLicense.IsTrialVersion && !A4MLicense.IsConverterLightEdition)
                        {
                            // Delete .ini file for trial key
                            var trialIniFilePath = Path.Combine(App.AppConfigFolderPath, App.A4MKeyFull);
                            if (File.Exists(trialIniFilePath))
                                File.Delete(trialIniFilePath);

                            // Reset to prevent "Trial Version expired" generated the next time we run the program.
                            A4MLicense.ResetPreviousEdition();
                        }

                        // ErrorCode 0 with Result 0 sends the user back to license selection
                        // instead of loading the edition.
                        if (licenseArgs.Result == 0)
                        {
                            LoadIntroLicenseSelectionPage();
                        }
                        else
                        {
                            // Order matters: the previous key file is read before the license info
                            // is reloaded, the config is requested for the just-loaded
                            // EditionContractedName, and the config dictionary must be filled
                            // before LoadSettingsFromConfigInfo reads from it.
                            A4MLicense.ReadPreviousKeyFile();
                            A4MLicense.LoadLicenseInfo(licenseArgs);
                            A4MLicense.LoadConfigDictionary(consoleModel.GetConfigInfo(A4MLicense.EditionContractedName));
                            A4MLicense.LoadSettingsFromConfigInfo();

                            _LoadAllDictionaries();

                            // The sessions ini is only re-read once the app is initialized; the
                            // folder tree and visible sections are refreshed for all sessions
                            // either way.
                            if (App.IsInitialized)
                                this.Project.ReadSessionsIniFile();

                            this.Project.UpdateFolderTreeStateForAllSessions();
                            this.Project.UpdateVisibleSectionsForAllSessions();

                            UpdateUI_Pages();

                            if (A4MLicense.IsTrialVersion || A4MLicense.IsConverterLightEdition)
                            {
                                // A different edition after startup arms the edition-change
                                // notice, which ShowMsgTestEdition2 later shows and clears.
                                if (!onStartup && _currentA4MEdition.Edition != A4MLicense.Edition)
                                {
                                    ShowMsgTestEdition = true;
                                }

                                // The title is built from localized parts: part 1, app name,
                                // edition name, the trial word only for trial versions, then part
                                // 2 appended without a separating space.
                                IntroQuickLicenseSelectionPageTitle = App.Localized["msgSelectTrialVersion_1"] + " " + App.SyviZa + " " + A4MLicense.EditionName;
                                if (A4MLicense.IsTrialVersion)
                                    IntroQuickLicenseSelectionPageTitle = IntroQuickLicenseSelectionPageTitle + " " + App.Localized["strTrial"];
                                IntroQuickLicenseSelectionPageTitle = IntroQuickLicenseSelectionPageTitle + App.Localized["msgSelectTrialVersion_2"];

                                // At startup trial and ConverterLight editions stop at the quick
                                // license selection page after remembering the edition; later
                                // changes update the edition and UI in place.
                                if (onStartup)
                                {
                                    ButtonContinueTrialLabel = App.Localized["lblButtonContinueTrial"];
                                    _currentA4MEdition.Edition = A4MLicense.Edition;
                                    LoadIntroQuickLicenseSelectionPage();
                                }
                                else
                                {
                                    if (_currentA4MEdition.Edition != A4MLicense.Edition)
                                    {
                                        _currentA4MEdition.Edition = A4MLicense.Edition;
                                    }

                                    NotifyPropertyChanged("ShowButton_ShowSessionList");
                                    NotifyPropertyChanged("ShowFilterButtonsVisible");
                                    UpdateUI_SessionsItems();

                                    // From an intro page the main page opens with showHomePage
                                    // true for every edition except Converter; already on the main
                                    // page, pending notices are shown instead.
                                    if (_isInIntroPage)
                                    {
                                        var showSessionSettings = (!A4MLicense.IsConverterEdition);
                                        LoadMainPage(showSessionSettings);
                                    }
                                    else
                                    {
                                        ShowMsgTestEdition2();
                                    }
                                }
                            }
                            else
                            {
                                // A full edition arms the activation notice only when the edition
                                // changed after startup; _currentA4MEdition is then updated
                                // unconditionally so the next comparison uses this edition.
                                if (!onStartup)
                                {
                                    if (_currentA4MEdition.Edition != A4MLicense.Edition)
                                    {
                                        ShowMsgActivationSuccessful = true;
                                    }
                                }

                                _currentA4MEdition.Edition = A4MLicense.Edition;

                                NotifyPropertyChanged("ShowButton_ShowSessionList");
                                NotifyPropertyChanged("ShowFilterButtonsVisible");
                                NotifyPropertyChanged("Btn_ShowSessionList_Caption");
                                UpdateUI_SessionsItems();

                                if (_isInIntroPage)
                                {
                                    // Passed as LoadMainPage's showHomePage: true when the last
                                    // project is not reopened on startup and the edition is not
                                    // Converter, or when either last-project warning flag is set.
                                    // Example: reopen enabled and last project missing gives true,
                                    // so the home page opens and LoadMainPage then shows the
                                    // not-found warning.
                                    var showSessionSettings = (!SyviZaSettings_VM.Get().ReopenLastProjectOnStartup && !A4MLicense.IsConverterEdition)
                                        || ShowMsgLastProjectNotFound | ShowMsgInvalidLastProject;
                                    LoadMainPage(showSessionSettings);
                                }
                                else
                                {
                                    ShowMsgTestEdition2();
                                }
                            }
                        }
                    }
                    else
                    {
                        LoadIntroLicenseSelectionPage();
                        _ShowLicenseValidationErrorMessage(ref licenseArgs);
                    }
                }

                // Runs whether or not the console started, so the edition menu follows the current
                // A4MLicense state.
                UpdateUI_EditionMenuItems();
            }

            // Queued UI work runs via App.DoEvents before modification tracking is switched back
            // on.
            App.DoEvents();

            this.Project.SetSessions_CanChange_IsModified_Flag(true);
        }

        /// <summary>
        /// Picks the text by ErrorCode: 11 uses the expired-license text, adding the activation
        /// code on a new line when it is non-empty; 30 uses the invalid-key-file text; 10 a fixed
        /// deactivation text; any other code shows ErrorMsg as received. The ref parameter is only
        /// read.
        /// </summary>
        private void _ShowLicenseValidationErrorMessage(ref LicenseArgs licenseArgs)
        {
            var sMsg = "";
            if ((licenseArgs.ErrorCode == 11) | (licenseArgs.ErrorCode == 30))
            {
                if (licenseArgs.ErrorCode == 11)
                {
                    if (licenseArgs.ActivationCode != "")
                        sMsg = App.Localized["msgExpiredLicense_1"] + Environment.NewLine + licenseArgs.ActivationCode;
                    else
                        sMsg = App.Localized["msgExpiredLicense"];
                }
                else if (licenseArgs.ErrorCode == 30)
                    sMsg = App.Localized["msgInvalidKeyFile"];

                MainWindow.ShowMessage(sMsg, "License Validation", MessageBoxDlgButtons.OK, SystemIcons.Error);
            }
            else if (licenseArgs.ErrorCode == 10)
            {
                MainWindow.ShowMessage("Your license has been deactivated. Please contact the Elvario Software help desk if you think this is a mistake.", "License Validation", MessageBoxDlgButtons.OK, SystemIcons.Error);
            }
            else
            {
                MainWindow.ShowMessage(licenseArgs.ErrorMsg, "License Validation", MessageBoxDlgButtons.OK, SystemIcons.Error);
            }
        }

        /// <summary>
        /// Asks first unless showMessage is false; only an explicit No cancels. The query console
        /// then clears the index part of the cache in the configured cache folder, and full window
        /// opacity is restored.
        /// </summary>
        public void ClearCacheIndexData(bool showMessage = true)
        {
            if (showMessage)
            {
                if (MainWindow.ShowMessage(App.Localized["qstClearCacheIndexData"], App.SyviZa, MessageBoxDlgButtons.YesNo, SystemIcons.Question) == MessageBoxDlgResult.No)
                {
                    return;
                }
            }
            A4MQueryConsoleModel.Get().ClearCache(A4MCommandClearCache.Index, SyviZaSettings_VM.Get().CacheFolder);
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Same flow as ClearCacheIndexData with the Incremental cache command and its own prompt.
        /// </summary>
        public void ClearCacheIncrementalData(bool showMessage = true)
        {
            if (showMessage)
            {
                if (MainWindow.ShowMessage(App.Localized["qstClearCacheIncrementalData"], App.SyviZa, MessageBoxDlgButtons.YesNo, SystemIcons.Question) == MessageBoxDlgResult.No)
                {
                    return;
                }
            }
            A4MQueryConsoleModel.Get().ClearCache(A4MCommandClearCache.Incremental, SyviZaSettings_VM.Get().CacheFolder);
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Same flow as ClearCacheIndexData with the All cache command and its own prompt.
        /// </summary>
        public void ClearCacheAllData(bool showMessage = true)
        {
            if (showMessage)
            {
                if (MainWindow.ShowMessage(App.Localized["qstClearCacheAllData"], App.SyviZa, MessageBoxDlgButtons.YesNo, SystemIcons.Question) == MessageBoxDlgResult.No)
                {
                    return;
                }
            }
            A4MQueryConsoleModel.Get().ClearCache(A4MCommandClearCache.All, SyviZaSettings_VM.Get().CacheFolder);
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Requires the query console to start; an error code and an unavailable MAPI both show the
        /// same warning and stop. Otherwise the window is dimmed to half opacity while the modal
        /// dialog shows the reported location, version, bitness and PstMaxSize.
        /// </summary>
        public void GetOutlookInfo()
        {
            A4MQueryConsoleModel consoleModel = A4MQueryConsoleModel.Get();
            if (consoleModel.Run())
            {
                var args = consoleModel.GetOutlookInfo();
                if (args.ErrorCode != 0)
                {
                    MainWindow.ShowMessage("MAPI not accessible.", "MS Outlook Info", MessageBoxDlgButtons.OK, SystemIcons.Warning);
                    return;
                }

                if (!args.Available)
                {
                    MainWindow.ShowMessage("MAPI not accessible.", "MS Outlook Info", MessageBoxDlgButtons.OK, SystemIcons.Warning);
                    return;
                }

                MainWindow.Opacity = 0.5;
                MSOutlookInfoDlg dlg = new MSOutlookInfoDlg(new MSOutlookInfoDlg_VM(this)
                {
                    Location = args.Location,
                    Version = args.Version,
                    Bitness = args.Bitness,
                    PstMaxSize = args.PstMaxSize
                }, MainWindow, "MS Outlook Info");

                dlg.ShowDialog();
                MainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Launches FixMAPI.exe from the Utils subfolder beside the running executable without
        /// waiting for it. A launch failure shows the exception message under the menu caption
        /// stripped of underscores and ellipses, e.g. "_Abc…" becomes "Abc".
        /// </summary>
        public void FixRegistryForMapi()
        {
            var path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\Utils\\FixMAPI.exe";
            try
            {
                Process.Start(path);
            }
            catch (Exception ex)
            {
                MainWindow.ShowMessage(ex.Message, App.Localized["mnuFixRegistryForMapi"].Replace("_", "").Replace("…", ""), MessageBoxDlgButtons.OK, SystemIcons.Warning);
            }
        }

        /// <summary>
        /// Loads the "http" proxy configuration from the query console into the shared Proxy_VM,
        /// forces the HTTP type, and runs the check under a wait cursor. Success needs a non-null
        /// result with ErrorCode 0; otherwise the connection-error text is shown followed by
        /// ErrorMsg when present.
        /// </summary>
        public void CheckHttpProxy()
        {
            var args = A4MQueryConsoleModel.Get().GetProxy("http");
            var proxy = Proxy_VM.Get();
            proxy.Configure(args).SetProxyType(ProxyType.HTTP);
            WaitCursor();
            args = proxy.CheckProxySettings();
            ResetCursor();
            if ((args != null) && (args.ErrorCode == 0))
            {
                MainWindow.ShowMessage("Your HTTP proxy settings are valid.", "Test HTTP Settings", MessageBoxDlgButtons.OK, SystemIcons.Information);
            }
            else
            {
                MainWindow.ShowMessage(App.Localized["msgServerConnectionError_1"] + args?.ErrorMsg, "Test HTTP Settings", MessageBoxDlgButtons.OK, SystemIcons.Warning);
            }
        }

        /// <summary>
        /// Asks the query console on every call rather than using the Proxy_VM state.
        /// </summary>
        public bool IsHttpProxyEnabled()
        {
            var args = A4MQueryConsoleModel.Get().GetProxy("http");
            return (args.Enabled);
        }

        /// <summary>
        /// Shows at most one pending notice per call, in priority order: invalid last project, last
        /// project not found, activation successful, edition change. The flag of the shown notice
        /// is cleared so it appears once; the activation flag is cleared even for trial or
        /// ConverterLight editions, where nothing is shown. The window is fully transparent while
        /// the message is up.
        /// </summary>
        public void ShowMsgTestEdition2()
        {
            MainWindow.Opacity = 0;
            var sProjectPath = LastProjectPath;

            if (ShowMsgInvalidLastProject)
            {
                ShowMsgInvalidLastProject = false;
                MainWindow.ShowMessage(App.Localized["msgInvalidProject_1"] + sProjectPath, App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning);
            }
            else if (ShowMsgLastProjectNotFound)
            {
                ShowMsgLastProjectNotFound = false;
                MainWindow.ShowMessage(App.Localized["msgLastProjectNotFound_1"] + sProjectPath, App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning);
            }
            else if (ShowMsgActivationSuccessful)
            {
                ShowMsgActivationSuccessful = false;
                if (!A4MLicense.IsTrialVersion && !A4MLicense.IsConverterLightEdition)
                {
                    MainWindow.ShowMessage(App.Localized["msgActivationSuccessful_1"] + " " + App.SyviZa + " " + A4MLicense.EditionName + ".", App.Localized["dlgLicenseChange"], MessageBoxDlgButtons.OK);
                }
            }
            else if (ShowMsgTestEdition)
            {
                ShowMsgTestEdition = false;
                var s = App.Localized["msgTestEdition_1"] + " " + App.SyviZa + " " + A4MLicense.EditionName;
                if (A4MLicense.IsTrialVersion)
                    s = s + " " + App.Localized["strTrial"];
                s = s + ".";
                // The new-project line is only appended to the edition-change notice, and
                // ShowMsgNewProjectCreated is not cleared here.
                if (ShowMsgNewProjectCreated)
                    s = s + Environment.NewLine + App.Localized["msgNewProjectCreated"];
                MainWindow.ShowMessage(s, App.Localized["dlgEditionChange"], MessageBoxDlgButtons.OK);
            }
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Main pages use the zoom saved in Gui, whereas intro pages always use 1.0.
        /// </summary>
        public void LoadPage(Page page)
        {
            Zoom = Gui.Get().SavZoom;
            MainWindow.MainFrame.Content = page;
        }

        /// <summary>
        /// Sets the intro flag that _PrepareUIAccordingToLicense checks and raises the
        /// EnableDeleteProjectMenu change after the flag flips; the sub page goes into the intro
        /// frame before the intro page becomes the main frame content.
        /// </summary>
        public void LoadIntroSubPage(Page page)
        {
            Zoom = 1.0;
            _isInIntroPage = true;
            NotifyPropertyChanged("EnableDeleteProjectMenu");

            _introPage.IntroFrame.Content = page;
            MainWindow.MainFrame.Content = _introPage;
        }

        public void LoadIntroQuickLicenseSelectionPage()
        {
            LoadIntroSubPage(IntroQuickLicenseSelectionPage);
        }

        public void LoadIntroLicenseSelectionPage()
        {
            LoadIntroSubPage(IntroLicenseSelectionPage);
        }

        public void LoadProxySettings_IntroPage()
        {
            LoadIntroSubPage(_proxySettings_IntroPage);
        }

        public void LoadIntroActivationLicensePage()
        {
            LoadIntroSubPage(_activationLicense_IntroPage);
        }

        /// <summary>
        /// Leaves the intro pages, restores the main window's minimum size and makes this object
        /// the navigator observer again. With showHomePage true or no sessions, an opened project
        /// is reset to start number 1 and the home page shown; otherwise the session settings page
        /// is shown. Pending notices are displayed last.
        /// </summary>
        public void LoadMainPage(bool showHomePage = false)
        {
            _isInIntroPage = false;
            ShowSkipButton = false;
            NotifyPropertyChanged("EnableDeleteProjectMenu");

            MainWindow.MinWidth = App.MinWidth;
            MainWindow.MinHeight = App.MinHeight;

            // Restore internal navigator observer for
            // MainPage Back/Forward buttons
            Navigator.Get().SetNavigatorObserver(this);

            if (showHomePage || (this.Project.Sessions.Count < 1))
            {
                if (HasProjectOpened)
                {
                    // History is cleared, the pending navigation add aborted and its field
                    // emptied, and page adding switched off, so the reset project starts with no
                    // navigation.
                    this.Project.Reset(1);
                    HasProjectOpened = false;
                    Navigator.Get().Clear();
                    _pendingNavigationAdd?.Abort();
                    _pendingNavigationAdd = null;
                    Navigator.Get().AllowAddingPage = false;
                }

                UpdateMainWindowTitle();
                LoadHomePage();
            }
            else
            {
                LoadSessionSettingsPage();
            }

            LoadPage(MainPage);

            ShowMsgTestEdition2();
        }

        /// <summary>
        /// Sub pages go into the main page's overview frame; nothing happens while MainPage is
        /// null.
        /// </summary>
        public void LoadMainSubPage(Page page)
        {
            if (MainPage != null)
                MainPage.OverviewFrame.Content = page;
        }

        public void LoadHomePage()
        {
            LoadMainSubPage(HomePage);
        }

        public void LoadNewsPage()
        {
            LoadMainSubPage(NewsPage);
        }

        public void LoadSessionSettingsPage()
        {
            LoadMainSubPage(SessionSettingsPage);
        }

        public void LoadSessionProgressPage()
        {
            LoadMainSubPage(SessionProgressPage);
        }

        public void LoadSessionProgressLogPage()
        {
            LoadMainSubPage(SessionProgressLogPage);
        }

        public void LoadSessionErrorLogPage()
        {
            LoadMainSubPage(SessionErrorLogPage);
        }

        public void LoadMainProxySettingsHttpPage()
        {
            LoadMainSubPage(ProxySettingsHttpPage);
        }

        public void LoadMainProxySettingsImapPage()
        {
            LoadMainSubPage(ProxySettingsImapPage);
        }

        /// <summary>
        /// Creates a project with its first session: flush bindings, resolve and check the projects
        /// folder, build a unique name, optionally ask via dialog, save and reset the previous
        /// project, set paths and pages, create a session with a UID from the query console, then
        /// save the project ini, which decides whether the project counts as opened. onStartup
        /// skips the dialog, the saving of the old project and the folder prompt; resetProject
        /// false keeps the old project state unsaved and unreset.
        /// </summary>
        public void CreateProject(bool onStartup = false, bool resetProject = true)
        {
            // Pushes pending edits from the settings page, and from the Options page while it is
            // open, into their sources before anything is saved, reset or read.
            if (IsSyviZaSettingsPageSelected)
                SyviZaSettingsPage.UpdateBoundSources();
            SessionSettingsPage.UpdateBoundSources();
            // A running duplication blocks creation, as does the user declining to leave a project
            // whose sessions are running.
            if (_isDuplicatingProcessRunning)
            {
                return;
            }

            if (!TryLeaveRunningProject(App.Localized["qstSessionsRunning_NewProject"]))
            {
                return;
            }

            // An empty setting falls back to App.ProjectsFolderPath; a missing folder is created,
            // and a creation failure counts as inaccessible.
            var projectsFolderPath = SyviZaSettings_VM.Get().ProjectsFolderPath;
            if (string.IsNullOrEmpty(projectsFolderPath))
            {
                projectsFolderPath = App.ProjectsFolderPath;
            }

            var allow = true;
            if (!Directory.Exists(projectsFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(projectsFolderPath);
                }
                catch (Exception)
                {
                    allow = false;
                }
            }

            // Outside startup an inaccessible folder opens the settings page on its second tab
            // with the folder box focused and aborts; at startup App.ProjectsFolderPath is used
            // without another check.
            if (!allow || (Validator.CheckIfDirectoryIsFullyAccessible(projectsFolderPath) != 0))
            {
                if (!onStartup)
                {
                    SyviZaSettingsPage.tbcSyviZaSettingsPage.SelectedIndex = 1;
                    SyviZaSettingsPage.tbxProjectFolder.Focus();

                    LoadSyviZaSettingsPage();

                    var msg = "The following folder is not accessible:" + Environment.NewLine + projectsFolderPath + Environment.NewLine + Environment.NewLine + "Please fix the issue and try again.";
                    MainWindow.ShowMessage(msg, App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning);
                    return;
                }
                else
                {
                    projectsFolderPath = App.ProjectsFolderPath;
                }
            }

            string projectFolder;
            // Drops one trailing backslash, e.g. "D:\Projects\" becomes "D:\Projects", because a
            // separator is added when paths are joined below.
            if (!string.IsNullOrWhiteSpace(projectsFolderPath) && projectsFolderPath.EndsWith(@"\"))
                projectFolder = projectsFolderPath.Substring(0, projectsFolderPath.Length - 1);
            else
                projectFolder = projectsFolderPath;

            // Without a key found at startup the default name is used and the counter is left
            // unchanged.
            var projectName = App.A4MDefaultProjectName;
            if (KeyFoundOnStartup)
            {
                // Every ':' in the template becomes today's date as yyyy-MM-dd. With '*', each '*'
                // is replaced by the counter formatted by PadLeftIndex(3); without it, the
                // formatted counter is appended. The counter rises until no such folder exists,
                // e.g. start 5 with folders for 5 and 6 yields 7, and ProjectCounterStart is saved
                // as 8.
                var projectNameTemplate = SyviZaSettings_VM.Get().ProjectNameTemplate;
                var regexText = Regex.Escape(@":");
                projectNameTemplate = Regex.Replace(projectNameTemplate, regexText, DateTime.Now.ToString("yyyy-MM-dd"));
                var start = SyviZaSettings_VM.Get().ProjectCounterStart;
                if (projectNameTemplate.Contains("*"))
                {
                    regexText = Regex.Escape(@"*");
                    projectName = Regex.Replace(projectNameTemplate, regexText, start.PadLeftIndex(3));
                    while (Directory.Exists($@"{projectFolder}{Path.DirectorySeparatorChar}{projectName}"))
                    {
                        projectName = Regex.Replace(projectNameTemplate, regexText, (++start).PadLeftIndex(3));
                    }
                }
                else
                {
                    while (Directory.Exists($@"{projectFolder}{Path.DirectorySeparatorChar}{projectNameTemplate}{start.PadLeftIndex(3)}"))
                        start++;

                    projectName = projectNameTemplate + start.PadLeftIndex(3);
                }
                SyviZaSettings_VM.Get().ProjectCounterStart = ++start;
            }

            // The dialog only changes the name; a false result aborts before anything has been
            // reset, and the folder stays as computed.
            if (!onStartup && App.NewProjectDialogEnabled)
            {
                MainWindow.Opacity = 0.5;
                var dlg = new NewProjectDlg(projectName, projectFolder, MainWindow);

                var res = dlg.ShowDialog();
                MainWindow.Opacity = 1;
                if (!res.Value)
                {
                    return;
                }

                projectName = dlg.ProjectName;
            }

            // With a global Bates numbering scope numbering continues from the app ini; otherwise
            // each project starts at 1.
            var startNumber = SyviZaSettings_VM.Get().IsGlobalBatesNumberingScope ? ReadStartNumberFromAppIniFile() : 1;

            if (resetProject)
            {
                // Outside startup, runs are cancelled, live consoles of an opened project are
                // killed, and the old project, the selected session and app settings are saved
                // before the reset.
                if (!onStartup)
                {
                    CancelRunAll();
                    // Wait for consoles to die, if opened.
                    if (HasProjectOpened)
                    {
                        if (App.GetLiveConsoleCount() > 0)
                        {
                            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                            MainWindow.IsEnabled = false;

                            // After raising the exit signal and killing consoles, UI events are
                            // pumped up to five times with 100 ms pauses, about half a second at
                            // most, while the window is disabled under a wait cursor; the loop
                            // stops once no console is alive.
                            App.ExitSignal.Set();
                            this.Project.CloseAllConsoles(ClosingMode.Kill);
                            var tout = 0;
                            while (tout++ < 5)
                            {
                                App.DoEvents();
                                if (App.GetLiveConsoleCount() == 0)
                                {
                                    break;
                                }

                                Thread.Sleep(100);
                            }

                            MainWindow.IsEnabled = true;
                            System.Windows.Input.Mouse.OverrideCursor = null;
                        }
                    }

                    // Reset on every non-startup path, whether or not the signal was raised above.
                    App.ExitSignal.Reset();

                    if (!this.Project.SaveProjectIniFile())
                    {
                        MainWindow.ShowMessage(App.Localized["msgProjectCannotBeSaved_FixAndTry"], App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Error);
                    }

                    SelectedSession?.SaveSessionIniFile();
                    SaveAppIniFile();
                }

                // Can't filter from previous project
                if (_activeFilter != "")
                {
                    SetSessionFilter("", false);
                }
                _savedActiveFilter = "";

                // The project restarts at startNumber; page adding stays off until the new project
                // has been saved successfully below.
                this.Project.Reset(startNumber);
                _pendingNavigationAdd?.Abort();
                _pendingNavigationAdd = null;
                Navigator.Get().AllowAddingPage = false;
            }

            // The new project folder path is set before being passed to UpdateTemplatedFolders and
            // before the file dictionaries are loaded.
            App.CurrentProjectsFolderPath = projectFolder;
            ProjectSettings_VM.Get().ProjectFolderPath = Path.Combine(App.CurrentProjectsFolderPath, projectName);
            App.UpdateTemplatedFolders(ProjectSettings_VM.Get().ProjectFolderPath);

            // Load the Tokenization and SearchList file names.
            this.A4MFileManager.LoadTokenizationFileDictionary();
            this.A4MFileManager.LoadSearchListFileDictionary();
            ProjectSettings_VM.Get().Name = projectName;

            UpdateMainWindowTitle();

            _CreateProjectPages();
            LoadProjectSettingsPage();

            if (resetProject)
            {
                ShowSessionList(SyviZaSettings_VM.Get().ShowSessionListByDefault, true, false);
            }

            _CreateSessionPages();

            // The UID stays empty when the console does not start or reports an error, and
            // _CreateSession then receives the empty string.
            var sessionUID = "";
            var consoleModel = A4MQueryConsoleModel.Get();
            if (consoleModel.Run() == true)
            {
                var args = consoleModel.GetSessionUID();
                if (args.ErrorCode == 0)
                {
                    sessionUID = args.Result;
                }
            }

            // Modification tracking is enabled before the first session is created.
            this.Project.CanChange_IsModified_Flag = true;
            _CreateSession(ProjectSettings_VM.Get().ProjectFolderPath, false, onStartup, sessionUID);

            SelectFirstSession();

            App.DoEvents();

            if (resetProject)
            {
                if (!onStartup)
                {
                    SavSessionListIsOpen = SyviZaSettings_VM.Get().ShowSessionListByDefault;
                }
            }

            // The ini save decides the outcome: only on success is the path added to recent
            // projects (errors there are ignored), the project marked opened and navigation page
            // adding enabled. On failure the user is sent to the project folder setting.
            if (this.Project.SaveProjectIniFile(true))
            {
                try
                {
                    MenuItem_RecentProjects.Insert(ProjectSettings_VM.Get().ProjectFolderPath);
                }
                catch (Exception)
                { }

                if (SyviZaSettings_VM.Get().IsGlobalBatesNumberingScope)
                {
                    // When the project's StartNumber ends above the number it started from, it is
                    // written back to the app ini so the next globally numbered project continues
                    // from it.
                    if (ProjectSettings_VM.Get().StartNumber > startNumber)
                    {
                        SaveAppIniFile(null, ProjectSettings_VM.Get().StartNumber);
                    }
                }

                ProjectSettings_VM.Get().ShowContinueButton = true;
                // Cancellable new-project mode is used only when no new-project dialog was
                // offered.
                if (App.NewProjectCancelEnabled && !App.NewProjectDialogEnabled)
                {
                    IsNewProjectMode = true;
                }
                HasProjectOpened = true;

                Gui.InitExpanders();
                UpdateUI_SessionsItems();

                Navigator.Get().AllowAddingPage = true;
            }
            else
            {
                MainWindow.ShowMessage(App.Localized["msgProjectCannotBeSaved_FixAndTry"], App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Error);

                SyviZaSettingsPage.tbcSyviZaSettingsPage.SelectedIndex = 1;
                SyviZaSettingsPage.tbxProjectFolder.Focus();

                LoadSyviZaSettingsPage();
            }

        }

        public void ShowActivationLicensePage()
        {
            if (MainPage != null)
                MainPage.OverviewFrame.Content = _activationLicensePage;
        }

        public void ShowAbout()
        {
            MainWindow.Opacity = 0.5;
            AboutDlg dlg = new AboutDlg(this, MainWindow);
            dlg.ShowDialog();
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Kill mode, or a console that never initialized, kills the query console outright.
        /// Otherwise, when temporary resources need clearing, the 32- or 64-bit helper executable
        /// is started hidden with the clean-up argument and temp folder, without waiting and
        /// ignoring launch failures, before the console is asked to quit.
        /// </summary>
        private void _CloseQueryConsole(ClosingMode closingMode)
        {
            // This method may be called when the program is closing abruptly (App.Application_Exit)
            if (A4MQueryConsoleModel.Get() != null)
            {
                if ((closingMode == ClosingMode.Kill) || (A4MQueryConsoleModel.Get().IsInitialized == false))
                {
                    // May be called when the program is closing abruptly (App.Application_Exit)
                    A4MQueryConsoleModel.Get().Kill();
                }
                else
                {
                    if (App.NeedsToClearTempResources)
                    {
                        ProcessStartInfo ps = new ProcessStartInfo
                        {
                            CreateNoWindow = true,
                            FileName = App.IsOutlook64Installed ? App.A4M64ExeName : App.A4M32ExeName,
                            Arguments = "-CleanUp -App.TempFolder=\"" + SyviZaSettings_VM.Get().TempFolder + "\"",
                            UseShellExecute = false
                        };
                        try
                        {
                            Process.Start(ps);
                        }
                        catch (Exception)
                        { }
                    }
                    A4MQueryConsoleModel.Get().Quit();
                }
            }
        }

        /// <summary>
        /// First half of shutdown, before Exit. Sets CloseRequested and drops waiting sessions.
        /// Once initialized it saves project, session, app, GUI and OAuth ini files; Kill mode then
        /// kills every console and leftover process at once, while other modes hand the work to a
        /// background worker. Before initialization nothing is saved, everything is killed and
        /// CleaningUpPanelZIndex is set to -1 so Exit does not wait.
        /// </summary>
        public void PrepareClosing(ClosingMode closingMode)
        {
            App.CloseRequested = true;
            _sessionsWaiting.Clear();

            if (App.IsInitialized)
            {
                if (HasProjectOpened)
                {
                    this.Project.SaveProjectIniFile();
                }
                SelectedSession?.SaveSessionIniFile();

                // The splitter state is stored only while the session list is open.
                if (SessionListIsOpen)
                {
                    UpdateMementoSplitterState();
                }

                SaveAppIniFile();

                App.HasRestarted = false;
                Gui.Get().SaveGuiIniFile();
                OAuth.Get().SaveAuthGoogleIniFile();
                OAuth.Get().SaveAuthMicrosoftIniFile();

                if (closingMode == ClosingMode.Kill)
                {
                    this.Project.CloseAllConsoles(ClosingMode.Kill);

                    // May be called when the program is closing abruptly (App.Application_Exit)
                    A4MCheckAppUpdateConsoleModel.Get()?.Kill();
                    _CloseQueryConsole(ClosingMode.Kill);
                    _KillOrphanedProcesses();
                }
                else
                {
                    // Won't close right away, but the background worker will close it
                    // so as to not block the GUI, in case it's taking too long.
                    Run_BackgroundWorker_CleaningUp();
                }
            }
            // !App.IsInitialized
            else
            {
                this.Project?.CloseAllConsoles(ClosingMode.Kill);
                // May be called when the program is closing abruptly (App.Application_Exit)
                A4MCheckAppUpdateConsoleModel.Get()?.Kill();
                _CloseQueryConsole(ClosingMode.Kill);
                _KillOrphanedProcesses();
                CleaningUpPanelZIndex = -1;
            }
        }

        /// <summary>
        /// Pumps UI events every 10 ms while CleaningUpPanelZIndex is positive; the cleanup
        /// completion handler and CancelCleaningUp set it to -1, ending the wait, and only then is
        /// the app marked closed.
        /// </summary>
        public void Exit()
        {
            while (CleaningUpPanelZIndex > 0)
            {
                App.DoEvents();
                Thread.Sleep(10);
            }

            App.IsClosed = true;
        }

        /// <summary>
        /// A new worker is created on each call; DoWork closes consoles gracefully and the
        /// completion handler releases the wait in Exit.
        /// </summary>
        public void Run_BackgroundWorker_CleaningUp()
        {
            _BackgroundWorker_CleaningUp = new ExBackgroundWorker();

            _BackgroundWorker_CleaningUp.DoWork += _BackgroundWorker_CleaningUp_DoWork;
            _BackgroundWorker_CleaningUp.RunWorkerCompleted += _BackgroundWorker_CleaningUp_RunWorkerCompleted;

            _BackgroundWorker_CleaningUp.RunWorkerAsync();
        }

        /// <summary>
        /// Uses Quit rather than Kill for the consoles and update checker; leftover processes are
        /// still killed at the end.
        /// </summary>
        private void _BackgroundWorker_CleaningUp_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Project.CloseAllConsoles(ClosingMode.Quit);

            // May be called when the program is closing abruptly (App.Application_Exit)
            A4MCheckAppUpdateConsoleModel.Get()?.Quit();
            _CloseQueryConsole(ClosingMode.Quit);
            _KillOrphanedProcesses();
        }

        private void _BackgroundWorker_CleaningUp_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CleaningUpPanelZIndex = -1;
            App.DoEvents();
        }

        /// <summary>
        /// Aborts a slow graceful cleanup: the wait in Exit is released first, then everything is
        /// killed as in Kill mode.
        /// </summary>
        public void CancelCleaningUp()
        {
            CleaningUpPanelZIndex = -1;
            App.DoEvents();

            this.Project?.CloseAllConsoles(ClosingMode.Kill);
            // May be called when the program is closing abruptly (App.Application_Exit)
            A4MCheckAppUpdateConsoleModel.Get()?.Kill();
            _CloseQueryConsole(ClosingMode.Kill);
            _KillOrphanedProcesses();
        }

        /// <summary>
        /// Holds the App.RunningProcess lock and iterates a ToList snapshot. Each process still
        /// running is killed, and an exception for one process is swallowed so the rest are still
        /// handled.
        /// </summary>
        private static void _KillOrphanedProcesses()
        {
            lock (App.RunningProcess)
            {
                var items = App.RunningProcess.ToList();
                foreach (Process p in items)
                {
                    try
                    {
                        if (p.HasExited == false)
                        {
                            p.Kill();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion Methods
    }
}
