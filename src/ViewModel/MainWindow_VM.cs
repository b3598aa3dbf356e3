/*
 * Builds and wires up the main window's view-model, which is created once through the static Get
 * accessor and filled in by Init_MainWindow_VM. That method sets the state in a fixed order:
 * progress panel defaults, combobox label dictionaries, the app ini file, the license queried
 * through A4MQueryConsoleModel, proxy flags, status-bar timers, the project and its pages, AI
 * provider settings, and then either reopening the last project or creating a new one. The
 * status-bar timers form a chain: the show timer reveals a pending message, the message timer
 * hides it, and the resume timer brings back the background message. The license result from early
 * in startup is passed unchanged to _PrepareUIAccordingToLicense at the very end.
 */
using SyviZa.Interfaces;
using SyviZa.Model;
using SyviZa.View;
using SyviZa.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SyviZa.ViewModel
{
    using static App;

    public partial class MainWindow_VM : MVVM.Base_VM, INavigatorObserver
    {
        //***********************************************************************
        // Public members
        //***********************************************************************

        public bool _is64BitOS;
        public bool IsAppSettingsModified;
        public bool _isDuplicatingProcessRunning;
        /// <summary>
        /// Marked volatile so a cancel request set on one thread is seen at once by a duplicate
        /// copy loop reading it on another thread, instead of a cached value.
        /// </summary>
        private volatile bool _cancelDuplicateCopyRequested = false;
        private string _saveAsLastFolder;
        private A4MEdition _currentA4MEdition;
        private LogCollection _progressLogLines;
        private LogCollection _errorLogLines;
        /// <summary>
        /// Created empty in Init_MainWindow_VM, so it stays null until that method has run.
        /// </summary>
        private List<Session> _sessionsRunning;
        private List<Session> _sessionsWaiting;
        private int _runAllTotalCount;
        private int _runAllCompletedCount;
        private bool _runAllInProgress;
        private bool _hasQueryPauseAll;
        private bool _hasQueryStopAll;
        private bool _hasSessionReady;
        private bool _hasSessionRunnable;
        private bool _hasSessionActive;
        private bool _hasSessionWaiting;
        private bool _hasSessionRunning;
        private bool _hasConsoleRunning;
        private bool _hasConsoleStrictRunning;
        private bool _hasSessionStopping;
        private bool _hasSessionPaused;
        private bool _hasAllSessionsPaused;
        public int MaxConcurrentSessions;

        /// <summary>
        /// Set to -1 in Init_MainWindow_VM, the usual WPF selector value for no selection.
        /// </summary>
        private int _selectedSessionIndex;
        private bool _sessionListIsOpen;
        private string _showHideSessionListMenu;
        private bool _showPageCloseButton;
        private bool _isNewProjectMode;
        public bool SavSessionListIsOpen = false;

        /// <summary>
        /// Supplied once by Init_MainWindow_VM; its mnuRecentProjects element is used there to
        /// build the recent-projects menu.
        /// </summary>
        public SyviZa.View.MainWindow MainWindow { get; private set; }
        public SyviZa.View.MainPage MainPage { get; private set; }

        public A4MLicense A4MLicense { get; private set; }
        public Project Project { get; private set; }
        public A4MFileManager A4MFileManager { get; private set; }
        /// <summary>
        /// Expression-bodied, so each read calls SyviZaSettings_VM.Get() again rather than keeping
        /// its own field.
        /// </summary>
        public SyviZaSettings_VM SyviZaSettings_VM => SyviZaSettings_VM.Get();

        public Session SelectedSession { get; private set; }
        public System.Diagnostics.Process ProcessA4MAuthenticator { get; set; }
        public Gui Gui { get; set; }

        public bool IsMsgSourceOutlookOptionAvailable { get; set; }
        public bool IsPstSourceOutlookOptionAvailable { get; set; }
        public bool IsMsgTargetOutlookOptionAvailable { get; set; }
        public bool IsPstTargetOutlookOptionAvailable { get; set; }

        private string _topRightTitle;
        private bool _showRankSessionSection;
        private string _rankSession;
        public bool HasImapProxy;
        public bool HasHttpProxy;
        private bool _showProxySection;
        private string _proxySection;
        private double _zoom;
        private bool _showMainPageLogo;
        private bool _showProcessingProgressBar;
        private string _processingProgressMessage;
        private int _processingProgress;
        private bool _statusBarMessageIsHighlighted;
        private string _backgroundStatusBarMessage;
        private bool _backgroundStatusBarMessageIsHighlighted;
        private bool _backgroundStatusBarMessageIsPermanent;
        private double _backgroundStatusBarMessageRemainingMs;
        private DateTime _backgroundStatusBarMessageExpiry;
        private int _processingProgressPanelZIndex;
        private double _processingProgressPanelOpacity;
        private int _processingProgressPanelBorderThickness;
        private string _btn_ShowSessionList_Caption;
        private string _openCloseSearchBoxFolderAssistantText;
        private string _openCloseSearchBoxItemAssistantText;
        private bool _showTopMenuLink;
        private bool _showHorizontalStatView;
        private bool _showStartMenu;
        private bool _showStandardMenu;
        private bool _showCreateLicenseSignatureMenuItem;
        private bool _showSkipButton;
        private bool _showStatusSessionColumn;
        private bool _showSessionCheckboxes;
        private bool _showFilterButtons;
        private bool _compactSessionView;
        private HashSet<Session> _filteredSessions;
        private bool _activeFilterDynamicSubscribed;
        private bool _activeFilterRefreshPending;
        private bool _showTestEnterpriseTrial;
        private bool _checkTestEnterpriseTrial;
        private bool _showTestEnterprise;
        private bool _checkTestEnterprise;
        private bool _showTestInvestigatorTrial;
        private bool _checkTestInvestigatorTrial;
        private bool _showTestInvestigator;
        private bool _checkTestInvestigator;
        private bool _showTestInvestigatorLight;
        private bool _checkTestInvestigatorLight;
        private bool _showTestConverterTrial;
        private bool _checkTestConverterTrial;
        private bool _showTestConverter;
        private bool _checkTestConverter;
        private bool _showTestConverterLight;
        private bool _checkTestConverterLight;
        private bool _showProxySettings;
        private bool _showMSOutlookInfo;
        private bool _showFixRegistryForMapi;
        private bool _showAddButton;
        private bool _enableAddButton;
        private bool _showDuplicateButton;
        private bool _enableDuplicateButton;
        private bool _showDeleteButton;
        private bool _enableDeleteButton;
        private bool _showResetButton;
        private bool _enableResetButton;
        private bool _showRunSeparator;
        private bool _showRunAllSeparator;
        private bool _showRunAllButton;
        private bool _enableRunAllButton;
        private bool _showResumeAllButton;
        private bool _showPauseAllButton;
        private bool _showStopAllButton;
        private bool _enableStopAllButton;
        private bool _enableSessionsButton;
        private bool _enableProjectButton;
        private bool _enableOptionsButton;
        private bool _enableNewProjectMenu;
        private bool _enableOpenProjectMenu;
        private bool _enableProjectCopyMenu;
        private bool _canCloseProject;
        private bool _enableRecentProjectsMenu;
        private bool _enableSessionSettingsMenu;
        private bool _enableProjectSettingsMenu;
        private bool _enableSyviZaSettingsMenu;
        private bool _enableProxySettingsMenu;
        private bool _showAddMenu;
        private bool _showDuplicateMenu;
        private bool _showDeleteMenu;
        private bool _enableDeleteMenu;
        private bool _showResetMenu;
        private bool _enableResetMenu;
        private bool _showRunAllMenu;
        private bool _showResumeAllMenu;
        private bool _showPauseAllMenu;
        private bool _showStopAllMenu;
        private bool _enableStopAllMenu;
        private bool _showSelectSessionMenu;
        private bool _showSessionMoveMenu;
        private bool _isZoomOutEnabled;
        private bool _isZoomInEnabled;
        private bool _isBackwardNavEnabled;
        private bool _isForwardNavEnabled;
        private bool _isNavToPreviousSessionEnabled;
        private bool _isNavToNextSessionEnabled;
        private int _cleaningUpPanelZIndex;
        private bool _cleaningUpEnable;
        public IntroPage _introPage;
        public ActivationLicense_IntroPage _activationLicense_IntroPage;
        public ActivationLicensePage _activationLicensePage;
        public ProxySettings_IntroPage _proxySettings_IntroPage;
        private bool _isActivationLicense_IntroPageSelected;
        private bool _isActivationLicensePage_Selected;
        private bool _isProxySettingsHttpIntroPage_Selected;
        private bool _isProxySettingsHttpPage_Selected;
        private bool _isProxySettingsImapPage_Selected;
        private bool _isSyviZaSettingsPageSelected;
        private DispatcherOperation _pendingNavigationAdd;
        private bool _isProjectSettingsPageSelected;
        private bool _isSessionSettingsPageSelected;
        private bool _isSessionProgressPageSelected;
        private bool _isSessionProgressLogPageSelected;
        private bool _isSessionErrorLogPageSelected;
        private bool _isHomePageSelected;
        private bool _isNewsPageSelected;
        private bool _selectSessionSettingsPage;
        private List<string> _progressLogFile_Lines;
        private List<string> _errorLogFile_Lines;
        private string _startPageTitle;
        private string _startPageText;
        private string _buttonContinueTrialLabel;
        private string _homePageReadMoreTitle;
        private string _homePageReadMoreContent;
        private GetAppNewsArgs _getAppNewsArgs;
        private bool _hasProjectOpened;
        /// <summary>
        /// Page instances are created by the _CreateAppPages, _CreateProjectPages and
        /// _CreateSessionPages calls during Init_MainWindow_VM, after the Project exists.
        /// </summary>
        public IntroQuickLicenseSelectionPage IntroQuickLicenseSelectionPage { get; private set; }
        public IntroLicenseSelectionPage IntroLicenseSelectionPage { get; private set; }
        public SyviZaSettingsPage SyviZaSettingsPage { get; private set; }
        public ProjectSettingsPage ProjectSettingsPage { get; private set; }
        public SessionSettingsPage SessionSettingsPage { get; private set; }
        public SessionProgressPage SessionProgressPage { get; private set; }
        public SessionProgressLogPage SessionProgressLogPage { get; private set; }
        public SessionErrorLogPage SessionErrorLogPage { get; private set; }
        public ProxySettingsPage ProxySettingsHttpPage { get; private set; }
        public ProxySettingsImapPage ProxySettingsImapPage { get; private set; }
        public HomePage HomePage { get; private set; }
        public NewsPage NewsPage { get; private set; }

        public SettingsPageTabs LastSettingsPageTabs { get; set; }

        // Comboboxes
        public Dictionary<MailFormat, String> SourceMailFormatDictionary { get; private set; }
        public Dictionary<MailFormat, String> TargetMailFormatDictionary { get; private set; }

        public Dictionary<PdfFileStandard, string> PdfFileStandardDictionary { get; private set; }

        public Dictionary<LimitPstFileSize, String> LimitPstFileSizeDictionary { get; private set; }

        public Dictionary<MaxCloudFileSize, String> MaxCloudFileSizeDictionary { get; private set; }

        public List<String> ZoomList { get; private set; }

        public MenuItem_RecentProjects MenuItem_RecentProjects { get; set; }

        public string LastProjectPath { get; set; }

        public bool HasLastProjectPath { get; set; }

        /// <summary>
        /// Raises notifications only when the value really changes. It also raises them for
        /// EnableImportSessionMenu and EnableAddFromTemplateMenu, so bindings on those two
        /// properties are re-read whenever a project is opened or closed.
        /// </summary>
        public bool HasProjectOpened
        {
            get { return _hasProjectOpened; }
            set
            {
                if (_hasProjectOpened != value)
                {
                    _hasProjectOpened = value;
                    NotifyPropertyChanged("HasProjectOpened");
                    NotifyPropertyChanged("EnableImportSessionMenu");
                    NotifyPropertyChanged("EnableAddFromTemplateMenu");
                }
            }
        }

        public bool IsFirstDisplayUI { get; set; }
        private bool _isFirstA4MEditorOpening = true;

        /// <summary>
        /// Lazy singleton: the instance is created on the first call, and later calls return the
        /// same object. The constructor does nothing, so Init_MainWindow_VM must still be called
        /// with the window before the instance is usable.
        /// </summary>
        public static MainWindow_VM Get()
        {
            if (_MainWindow_VM == null)
            {
                _MainWindow_VM = new MainWindow_VM();
            }
            return _MainWindow_VM;
        }

        /// <summary>
        /// Alias for Get(), so it also creates the instance if none exists yet.
        /// </summary>
        public static MainWindow_VM Instance => Get();

        public bool Into_SelectedSessionIndex { get; set; }
        public bool DuplicateIncludeData { get; set; }
        /// <summary>
        /// Defaults to true; all other duplicate options start false.
        /// </summary>
        public bool DuplicateOpenAfterDuplicate { get; set; } = true;
        public string TmpOAuthTokenFilePath { get; set; }
        private string _lastDuplicateCopyFile = "";
        public bool _isInIntroPage = true;

        private string _mainWindowTitle = "";
        private string _statusBarMessage = "";
        private string _activeFilter = "";
        private string _savedActiveFilter = "";

        /// <summary>
        /// Readonly lock objects, so every lock statement on them uses the same monitor for the
        /// whole life of the view-model.
        /// </summary>
        public readonly object LockSaveAppIniFile = new object();
        public readonly object LockSelectedSessionIndex = new object();

        private int _f6PaneIndex = -1;

        /// <summary>
        /// Left empty on purpose. Until Init_MainWindow_VM runs, only the fields with initializers
        /// hold real values, such as _isFirstA4MEditorOpening, DuplicateOpenAfterDuplicate,
        /// _isInIntroPage, _f6PaneIndex and the lock objects.
        /// </summary>
        public MainWindow_VM()
        {
        }

        // Dispatcher timers that trigger update of source folder and target folder
        // tree views after delay. The timer will be reset during user delay.
        public DispatcherTimer _exDispatcherTimer_BuildSourceFolderTree;
        public DispatcherTimer _exDispatcherTimer_BuildTargetFolderTree;
        // Dispatcher timers that trigger saving of the current session after delay.
        // The timer will be reset during user delay.
        public DispatcherTimer _exDispatcherTimer_SaveSessionIniFile;
        /// <summary>
        /// Lock object kept beside the save-session timer; being readonly, it stays the same
        /// instance for every lock on it.
        /// </summary>
        public readonly object LockSessionSettingsSaveBeginSession = new object();

        /// <summary>
        /// Four timers created in Init_MainWindow_VM and chained there: the show timer starts the
        /// message timer, the message timer restarts the resume timer, and the background timer
        /// clears the background message on its own.
        /// </summary>
        private DispatcherTimer _dispatcherTimer_StatusBarMessage;
        private DispatcherTimer _dispatcherTimer_StatusBarBackground;
        private DispatcherTimer _dispatcherTimer_StatusBarBackgroundResume;
        private DispatcherTimer _dispatcherTimer_StatusBarMessageShow;

        // Pending values swapped in by the show timer after 800ms, which then
        // applies the display duration before hiding the message.
        private string _pendingStatusBarMessage;
        private bool _pendingStatusBarMessageIsHighlighted;
        private int _pendingStatusBarMessageDurationSeconds;

        private bool _runAllHintShowing = false;

        private DispatcherTimer _dispatcherTimer_F1Hint;
        public System.Windows.Threading.DispatcherTimer _dispatcherTimer_LoaderUIProperties;
        public System.Windows.Threading.DispatcherTimer _dispatcherTimer_CheckAppUpdate;

        // Background worker for cleaning up temporary folders
        private BackgroundWorker _BackgroundWorker_CleaningUp;
        private bool _showProcessingProgressCancel;
        private bool _hasEditingSessions;
        private bool _hasStoppedSessions;
        private bool _hasCompletedSessions;
        private bool _hasActiveSessions;
        private bool _hasReadySessions;

        /// <summary>
        /// Windows shell natural-order comparison, where digit runs compare as numbers, so
        /// "Session2" sorts before "Session10". It returns a negative, zero or positive value, like
        /// String.Compare.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);
        /// <summary>
        /// Must run once on the UI thread with the created window, since it builds DispatcherTimers
        /// on Dispatcher.CurrentDispatcher and reads menu elements from mainWindow. The order of
        /// its steps matters: Project must exist before the pages and log lines, and the license
        /// must be queried before its config-based settings are loaded.
        /// </summary>
        public void Init_MainWindow_VM(SyviZa.View.MainWindow mainWindow)
        {
            MainWindow = mainWindow;
            // Both FreshInstall and KeyFoundOnStartup take the result of one check, whether the
            // key file exists in the app config folder. KeyFoundOnStartup later decides whether a
            // new project is created at startup.
            FreshInstall = KeyFoundOnStartup = File.Exists(Path.Combine(AppConfigFolderPath, A4MKey));
            DefaultProjectFoundOnStartup = Directory.Exists(Path.Combine(CurrentProjectsFolderPath, A4MDefaultProjectName));

            // Stored through the Is64BitOS property using the .NET Environment check of the
            // operating system, not of the running process.
            Is64BitOS = Environment.Is64BitOperatingSystem;

            // Puts the progress panel into a hidden, zeroed state while startup runs. The opacity
            // and border values set here are replaced near the end of this method.
            IsLoadingProject = false;
            ProcessingProgressMessage = "Loading…";
            ShowProcessingProgressBar = false;
            ShowProcessingProgressCancel = false;
            ProcessingProgress = 0;
            ProcessingProgressPanelOpacity = 0.0;
            ProcessingProgressPanelBorderThickness = 0;
            _sessionsRunning = new List<Session>();
            _sessionsWaiting = new List<Session>();
            _selectSessionSettingsPage = false;
            _progressLogFile_Lines = new List<string>();
            _errorLogFile_Lines = new List<string>();
            _selectedSessionIndex = -1;

            // Assigned before any query console is used below.
            MaxConcurrentQueryConsoles = 1000;

            A4MFileManager = global::SyviZa.ViewModel.A4MFileManager.Get();

            ShowMsgInvalidLastProject = false;
            ShowMsgLastProjectNotFound = false;
            ShowMsgActivationSuccessful = false;
            ShowMsgTestEdition = false;
            ShowMsgNewProjectCreated = false;

            // Three PDF standard choices, with Full labeled as the recommended one.
            PdfFileStandardDictionary = new Dictionary<PdfFileStandard, String>
                {
                    {PdfFileStandard.Full, "Full (recommended)"},
                    {PdfFileStandard.PDF_A, "Archivable PDF/A"},
                    {PdfFileStandard.PDF_X, "Press-ready PDF/X"}
                };

            // NoLimit and BasedOnRegistry come first, then fixed sizes rising from 250 MB to 500
            // GB.
            LimitPstFileSizeDictionary = new Dictionary<LimitPstFileSize, String>
                {
                    {LimitPstFileSize.NoLimit, "No limit"},
                    {LimitPstFileSize.BasedOnRegistry, "Based on registry"},
                    {LimitPstFileSize._250M, "250 MB"},
                    {LimitPstFileSize._500M, "500 MB"},
                    {LimitPstFileSize._1G, "1 GB"},
                    {LimitPstFileSize._2G, "2 GB"},
                    {LimitPstFileSize._5G, "5 GB"},
                    {LimitPstFileSize._10G, "10 GB"},
                    {LimitPstFileSize._20G, "20 GB"},
                    {LimitPstFileSize._50G, "50 GB"},
                    {LimitPstFileSize._100G, "100 GB"},
                    {LimitPstFileSize._250G, "250 GB"},
                    {LimitPstFileSize._500G, "500 GB"},
                };

            // _0M is labeled "Only metadata"; every other entry except NoLimit is a size cap in
            // MB.
            MaxCloudFileSizeDictionary = new Dictionary<MaxCloudFileSize, String>
                {
                    {MaxCloudFileSize.NoLimit, "No limit"},
                    {MaxCloudFileSize._0M, "Only metadata"},
                    {MaxCloudFileSize._10M, "10 MB"},
                    {MaxCloudFileSize._25M, "25 MB"},
                    {MaxCloudFileSize._50M, "50 MB"},
                    {MaxCloudFileSize._100M, "100 MB"},
                    {MaxCloudFileSize._250M, "250 MB"},
                    {MaxCloudFileSize._500M, "500 MB"},
                };

            // Labels run from 100% to 150% in steps of 10; the numeric Zoom below starts at 1.0,
            // which matches the "100%" entry.
            ZoomList = new List<String> { "100%", "110%", "120%", "130%", "140%", "150%" };

            Gui = global::SyviZa.ViewModel.Gui.Get();

            // Pushes the app-level projects folder into the settings view-model before the ini
            // files are read.
            SyviZaSettings_VM.Get().ProjectsFolderPath = ProjectsFolderPath;

            // Defaults set before _ReadAppIniFile, so any value the ini read does not set stays
            // empty and false.
            HasLastProjectPath = false;
            LastProjectPath = "";
            Zoom = 1.0;
            // The app ini file is read first, then the GUI and OAuth ini files, so LastProjectPath
            // is known before the folder step below.
            _ReadAppIniFile();

            global::SyviZa.ViewModel.Gui.Get().ReadGuiIniFile();
            OAuth.Get().ReadAuthGoogleIniFile();
            OAuth.Get().ReadAuthMicrosoftIniFile();

            // Normalize last project info.
            if (LastProjectPath != "")
            {
                // Directory.GetParent gives the folder holding the project, so a LastProjectPath
                // of C:\Projects\Alpha makes C:\Projects the current projects folder. A root path
                // makes GetParent return null, and that exception, like an invalid-path exception,
                // is swallowed, leaving CurrentProjectsFolderPath as it was.
                try
                {
                    App.CurrentProjectsFolderPath = System.IO.Directory.GetParent(LastProjectPath).FullName;
                }
                catch (Exception)
                {
                }
            }

            // Get initial license.
            A4MLicense = new A4MLicense(this);
            // Reset to the type's default until a license result is applied.
            _currentA4MEdition = default(A4MEdition);
            ShowStartMenu = true;
            ShowMainPageLogo = true;
            // Stays null if the query console fails to run; whatever value it holds is handed to
            // _PrepareUIAccordingToLicense at the end.
            LicenseArgs licenseArgs = null;
            var queryConsole = A4MQueryConsoleModel.Get(false);
            if (queryConsole.Run())
            {
                licenseArgs = queryConsole.GetLicense();
                // License data is loaded only when ErrorCode is 0 and Result is nonzero. In every
                // other case the license object keeps the state its constructor gave it and no
                // dictionaries are loaded.
                if (licenseArgs != null && licenseArgs.ErrorCode == 0)
                {
                    if (licenseArgs.Result != 0)
                    {
                        A4MLicense.LoadLicenseInfo(licenseArgs);
                        // The config dictionary is requested for the contracted edition name that
                        // LoadLicenseInfo has just filled in, so these two calls must stay in this
                        // order.
                        A4MLicense.LoadConfigDictionary(queryConsole.GetConfigInfo(A4MLicense.EditionContractedName));
                        _LoadAllDictionaries();
                    }
                }
            }

            // If the app was closed while the license was being queried, the rest of the setup
            // stops here. That skips the proxies, timers, project, pages and the final license UI
            // step.
            if (App.IsClosed)
            {
                return;
            }

            _showProxySection = true;
            _proxySection = "";
            HasImapProxy = false;
            HasHttpProxy = false;
            // A proxy counts as present only when it is enabled and not taken from the registry; a
            // null result counts as no proxy.
            var imapProxyArgs = A4MQueryConsoleModel.Get(false).GetProxy("imap");
            if (imapProxyArgs != null && imapProxyArgs.Enabled && imapProxyArgs.UseRegistry == false)
            {
                HasImapProxy = true;
            }

            var httpProxyArgs = A4MQueryConsoleModel.Get(false).GetProxy("http");
            if (httpProxyArgs != null && httpProxyArgs.Enabled && httpProxyArgs.UseRegistry == false)
            {
                HasHttpProxy = true;
            }

            // Builds the proxy section text from the HasImapProxy and HasHttpProxy flags set just
            // above.
            Update_ProxySection();

            _showRankSessionSection = false;
            _rankSession = "";
            _topRightTitle = "";
            _mainWindowTitle = "";

            _openCloseSearchBoxFolderAssistantText = "Open assistant";
            _openCloseSearchBoxItemAssistantText = "Open assistant";

            _showTopMenuLink = true;
            _showStandardMenu = false;
            _showSkipButton = false;
            _showStatusSessionColumn = true;

            // Default texts.
            IntroLicenseSelectionPageReadMoreTitle = Localized["lblDefaultIntroLicenseSelectionPageReadMoreTitle"] ?? "";
            IntroLicenseSelectionPageReadMoreContent = Localized["txtDefaultIntroLicenseSelectionPageReadMoreContent"] ?? "";

            // Class handlers apply to every ListBoxItem in the application, not only the items in
            // this window. WPF cannot remove a class handler once it is registered.
            EventManager.RegisterClassHandler(typeof(ListBoxItem), UIElement.MouseLeftButtonDownEvent, new RoutedEventHandler(OnMouseLeftButtonDown));
            EventManager.RegisterClassHandler(typeof(ListBoxItem), UIElement.MouseLeftButtonDownEvent, new RoutedEventHandler(OnMouseLeftButtonUp));
            EventManager.RegisterClassHandler(typeof(ListBoxItem), UIElement.KeyUpEvent, new RoutedEventHandler(OnKeyUpEvent));

            // The recent-projects list is tied to the menu element and to the app ini path; a
            // click on an entry goes to RecentProjects_MenuItemClick.
            MenuItem_RecentProjects = new MenuItem_RecentProjects(MainWindow.mnuRecentProjects, A4MIniPath);
            MenuItem_RecentProjects.MenuItemClick += RecentProjects_MenuItemClick;

            // Each dark-mode switch re-raises these notifications so bindings that depend on the
            // palette update. The handlers are never detached.
            global::SyviZa.Tools.Palette.Instance.DarkModeChanged += (s, e) => NotifyPropertyChanged("ShowMainPageOpacityMask");
            global::SyviZa.Tools.Palette.Instance.DarkModeChanged += (s, e) =>
            {
                NotifyPropertyChanged("ShowDarkModeMenu");
                NotifyPropertyChanged("ShowDarkModeMenuSeparator");
            };

            // Debounce timers with a 200 ms interval. ContextIdle priority makes their ticks wait
            // until higher-priority dispatcher work, such as input and layout, is done.
            _exDispatcherTimer_BuildSourceFolderTree =
                    new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher.CurrentDispatcher)
                    { Interval = new TimeSpan(0, 0, 0, 0, 200) };
            _exDispatcherTimer_BuildTargetFolderTree =
                    new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher.CurrentDispatcher)
                    { Interval = new TimeSpan(0, 0, 0, 0, 200) };
            _exDispatcherTimer_SaveSessionIniFile =
                    new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher.CurrentDispatcher)
                    { Interval = new TimeSpan(0, 0, 0, 0, 200) };

            // The 4 s interval is only a default, because the show timer sets Interval to the
            // pending duration before each start. On tick it hides the message, then Stop followed
            // by Start restarts the resume countdown from zero.
            _dispatcherTimer_StatusBarMessage =
                new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher)
                { Interval = TimeSpan.FromSeconds(4) };
            _dispatcherTimer_StatusBarMessage.Tick += (s, e) =>
            {
                _dispatcherTimer_StatusBarMessage.Stop();
                _runAllHintShowing = false;          // clear Run All hint flag when message hides
                StatusBarMessage = "";
                StatusBarMessageIsHighlighted = false;
                _dispatcherTimer_StatusBarBackgroundResume.Stop();
                _dispatcherTimer_StatusBarBackgroundResume.Start();
            };

            // Clears the background message field directly, then blanks the visible message
            // through its property so the status bar updates.
            _dispatcherTimer_StatusBarBackground =
                new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher)
                { Interval = TimeSpan.FromSeconds(4) };
            _dispatcherTimer_StatusBarBackground.Tick += (s, e) =>
            {
                _dispatcherTimer_StatusBarBackground.Stop();
                _backgroundStatusBarMessage = null;
                StatusBarMessageIsHighlighted = false;
                StatusBarMessage = "";
            };

            _dispatcherTimer_StatusBarBackgroundResume =
                new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher)
                { Interval = TimeSpan.FromMilliseconds(UiConstants.StatusBarBackgroundResumeDelayMs) };
            _dispatcherTimer_StatusBarBackgroundResume.Tick += (s, e) =>
            {
                _dispatcherTimer_StatusBarBackgroundResume.Stop();
                _ResumeBackgroundStatusBarMessage();
            };

            // Gives the delayed display of a message. For example, with a pending duration of 6,
            // the message appears after StatusBarMessageShowDelayMs, hides 6 s later, and after
            // another StatusBarBackgroundResumeDelayMs the background message is resumed.
            _dispatcherTimer_StatusBarMessageShow =
                new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher)
                { Interval = TimeSpan.FromMilliseconds(UiConstants.StatusBarMessageShowDelayMs) };
            _dispatcherTimer_StatusBarMessageShow.Tick += (s, e) =>
            {
                _dispatcherTimer_StatusBarMessageShow.Stop();
                StatusBarMessageIsHighlighted = _pendingStatusBarMessageIsHighlighted;
                StatusBarMessage = _pendingStatusBarMessage;
                _dispatcherTimer_StatusBarMessage.Interval =
                    TimeSpan.FromSeconds(_pendingStatusBarMessageDurationSeconds);
                _dispatcherTimer_StatusBarMessage.Start();
            };

            // The Project must exist before the page-creation calls and the log-line lookups
            // below, which read from it.
            Project = new Project(this);
            ProjectSettings_VM.Get().SetProject(Project);

            _CreateAppPages();
            _CreateProjectPages();
            _CreateSessionPages();
            // Log collections come from the Project instance created just above.
            ProgressLogLines = Project.ProgressLogLines();
            ErrorLogLines = Project.ErrorLogLines();
            _ReadSplitterState();

            // Runs after the pages exist, and reads the config information that was loaded only
            // when the license query succeeded.
            A4MLicense.LoadSettingsFromConfigInfo();
            LoadAiModelsFromConsole();

            // Load API keys, endpoints, configurations, and context-length limits.
            try
            {
                // Every section is read from the same app ini file into the shared A4MAiData
                // dictionaries. An exception at any step ends all reading that follows, while
                // values already stored stay in place.
                var iniFileReader = new IniFileReader(App.A4MIniPath);
                iniFileReader.ReadAiApiKeysAndValues("AiApiKeys", A4MAiData.Get().ApiKeyDictionary);

                // From category "AiApiEndpoints" read raw entries where the
                // second element is the custom endpoint URL.  Only entries
                // that have a non-empty URL are applied — keys without an
                // endpoint keep their default value.
                var rawEndpoints = new Dictionary<string, (string, string)>();
                // Unlike the sections below, this dictionary starts empty rather than seeded from
                // ApiKeyDictionary.
                iniFileReader.ReadAiApiKeysAndValues("AiApiEndpoints", rawEndpoints);
                foreach (var kv in rawEndpoints)
                {
                    if (!string.IsNullOrEmpty(kv.Value.Item2))
                        A4MAiData.Get().EndpointDictionary[kv.Key] = kv.Value.Item2;
                }

                // The dictionary is seeded with every known API key entry and an empty second
                // item. After reading, any entry whose second item is still empty leaves
                // RegionDictionary untouched.
                var regionResults = new Dictionary<string, (string, string)>();
                foreach (var kv in A4MAiData.Get().ApiKeyDictionary)
                    regionResults[kv.Key] = (kv.Value.Item1, "");
                iniFileReader.ReadAiApiKeysAndValues("AiProviderRegions", regionResults);
                foreach (var kv in regionResults)
                {
                    if (!string.IsNullOrEmpty(kv.Value.Item2))
                        A4MAiData.Get().RegionDictionary[kv.Key] = kv.Value.Item2;
                }

                // Same seed, read and copy pattern as the regions, here for project IDs.
                var projectIdResults = new Dictionary<string, (string, string)>();
                foreach (var kv in A4MAiData.Get().ApiKeyDictionary)
                    projectIdResults[kv.Key] = (kv.Value.Item1, "");

                iniFileReader.ReadAiApiKeysAndValues("AiProviderProjectIDs", projectIdResults);
                foreach (var kv in projectIdResults)
                {
                    if (!string.IsNullOrEmpty(kv.Value.Item2))
                        A4MAiData.Get().ProjectIdDictionary[kv.Key] = kv.Value.Item2;
                }
                
                // Same pattern again, for resource names.
                var resourceResults = new Dictionary<string, (string, string)>();
                foreach (var kv in A4MAiData.Get().ApiKeyDictionary)
                    resourceResults[kv.Key] = (kv.Value.Item1, "");
                iniFileReader.ReadAiApiKeysAndValues("AiProviderResourceNames", resourceResults);
                foreach (var kv in resourceResults)
                {
                    if (!string.IsNullOrEmpty(kv.Value.Item2))
                        A4MAiData.Get().ResourceNameDictionary[kv.Key] = kv.Value.Item2;
                }

                // Same pattern again, for deployment names.
                var deploymentResults = new Dictionary<string, (string, string)>();
                foreach (var kv in A4MAiData.Get().ApiKeyDictionary)
                    deploymentResults[kv.Key] = (kv.Value.Item1, "");
                iniFileReader.ReadAiApiKeysAndValues("AiProviderDeploymentNames", deploymentResults);
                foreach (var kv in deploymentResults)
                {
                    if (!string.IsNullOrEmpty(kv.Value.Item2))
                        A4MAiData.Get().DeploymentNameDictionary[kv.Key] = kv.Value.Item2;
                }

                // Same pattern again, for key file paths.
                var keyFileResults = new Dictionary<string, (string, string)>();
                foreach (var kv in A4MAiData.Get().ApiKeyDictionary)
                    keyFileResults[kv.Key] = (kv.Value.Item1, "");
                iniFileReader.ReadAiApiKeysAndValues("AiKeyFiles", keyFileResults);
                foreach (var kv in keyFileResults)
                {
                    if (!string.IsNullOrEmpty(kv.Value.Item2))
                        A4MAiData.Get().KeyFileDictionary[kv.Key] = kv.Value.Item2;
                }

                // Context-length limits — read the raw string for each known
                // ApiKey, parse it as an integer, and store it in
                // ContextLengthDictionary.  Values outside the allowed range
                // are silently ignored (defaults are kept).
                var ctxLengthRaw = new Dictionary<string, (string, string)>();
                foreach (var kv in A4MAiData.Get().ApiKeyDictionary)
                    ctxLengthRaw[kv.Key] = (kv.Value.Item1, "");
                iniFileReader.ReadAiApiKeysAndValues("AiContextLength", ctxLengthRaw);
                foreach (var kv in ctxLengthRaw)
                {
                    // The bounds are inclusive. "8192" and "32768" are stored, while "4096",
                    // "300000" or a non-numeric value such as "abc" leave ContextLengthDictionary
                    // unchanged for that key.
                    if (!string.IsNullOrEmpty(kv.Value.Item2) &&
                        int.TryParse(kv.Value.Item2, out int ctxLen) &&
                        ctxLen >= 8192 && ctxLen <= 262144)
                    {
                        A4MAiData.Get().ContextLengthDictionary[kv.Key] = ctxLen;
                    }
                }
            }
            catch (Exception)
            {
                // Silently ignore parse errors — defaults will be used.
            }

            // Reopen the last project, or create one when no key was found
            if (SyviZaSettings_VM.Get().ReopenLastProjectOnStartup && HasLastProjectPath)
            {
                OpenProject(LastProjectPath, true);
            }
            else if (!KeyFoundOnStartup)
            {
                CreateProject(true, true);
            }

            // The main page is built only after the project has been opened or created, so it is
            // constructed against the loaded state.
            MainPage = new SyviZa.View.MainPage(this);

            // Applies the session-list open state that was read from the ini files.
            ShowSessionList(SessionListIsOpen, false, false);

            // A ZIndex of -1 places both panels behind their sibling elements until a later step
            // raises them.
            ProcessingProgressPanelZIndex = -1;
            CleaningUpPanelZIndex = -1;
            CleaningUpEnable = false;
            Palette = global::SyviZa.Tools.Palette.Instance;

            ProcessA4MAuthenticator = null;

            IsFirstDisplayUI = true;
            // A 10 ms ContextIdle timer; together with IsFirstDisplayUI it marks that the first UI
            // display is still pending.
            _dispatcherTimer_LoaderUIProperties =
                    new System.Windows.Threading.DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher.CurrentDispatcher)
                    { Interval = new TimeSpan(0, 0, 0, 0, 10) };

            // Left null here, so any later use must create it first.
            _dispatcherTimer_CheckAppUpdate = null;

            // Final panel look, set just before the license-based UI step now that startup has
            // passed the early zero-opacity phase.
            ProcessingProgressPanelOpacity = 0.5;
            ProcessingProgressPanelBorderThickness = 1; // border with thickness 1

            // Receives the raw result of the earlier license query, which may be null or carry an
            // error code, so it has to handle the unlicensed case as well.
            _PrepareUIAccordingToLicense(licenseArgs, true);
        }
    }
}
