/*
 * Holds the view-model state of one session and builds it from the session's settings INI file and
 * progress file. The constructor's order matters. It strips the settings extension from the name
 * and creates the settings and progress objects. It then reads the session INI file, and only
 * after that does it initialise MAPI lists from the values that read loaded, default the log
 * paths, collapse every validation message and restore a finished status from the progress file.
 * Two static helpers read and rewrite the Session/Description key of a settings file without
 * loading a whole session. Saving goes through SessionSettings, and a failed save marks the
 * session Unsaved so the next save is forced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SyviZa.Model;

namespace SyviZa.ViewModel
{
    public partial class Session : MVVM.Base_VM
    {
        #region Model Proxies
        /// <summary>
        /// Created anew by the constructor for every session and exposed as a public field, so
        /// callers share this one instance rather than a copy.
        /// </summary>
        public ManageFolderTree ManageFolderTree;

        /// <summary>
        /// Backing value for the empty-folders toggle label; the constructor starts it at "Hide
        /// empty folders" alongside HideEmptyFolders = false, so the two must be changed together.
        /// </summary>
        private string _showHideEmptyFoldersLabel;

        private string _selectedFoldersLabel;

        /// <summary>
        /// Starts false in the constructor, matching the initial "Hide empty folders" label.
        /// </summary>
        public bool HideEmptyFolders;
        public bool HasSpecialRoot;
        public int CounterFolderTreeItems;         // excluding virtual root folders
        public int CounterCheckedFolderTreeItems;  // excluding virtual root folders (i.e. excluding special root and/or true root)
        #endregion
        #region Properties
        private MainWindow_VM _mainWindow_VM;

        /// <summary>
        /// The constructor sets this to -1, so it stays negative until some other code assigns a
        /// display position.
        /// </summary>
        int _displayIndex; // this is the perceived index by the user in the UI.  It is not considered a permanent index or SessionIndex
        
        /// <summary>
        /// Session name after the constructor has stripped a trailing settings extension; the
        /// settings, progress and log paths are all built from it.
        /// </summary>
        private string _name;
        private string _validatedName;
        /// <summary>
        /// Passed unchanged to SessionSettings.ReadSessionIniFile in the constructor; it defaults
        /// to an empty string when the caller gives none.
        /// </summary>
        private string _UID;

        /// <summary>
        /// Auto-property with no change notification, so setting it does not by itself refresh any
        /// binding.
        /// </summary>
        public bool ForceReloadFolderTree { get; set; }

        private SessionSettings _sessionSettings;

        private Progress _progress;
        #endregion
        #region Status properties
        /// <summary>
        /// Initialised to default(SessionStatus) together with _savStatus, and replaced only when
        /// the progress file holds a finished status.
        /// </summary>
        private SessionStatus _status;
        
        public double ScrollViewerVerticalOffset { get; set; }

        /// <summary>
        /// Starts as ConsoleStatus.None in the constructor.
        /// </summary>
        private ConsoleStatus _consoleStatus;

        /// <summary>
        /// Starts equal to _status (both default(SessionStatus)) in the constructor.
        /// </summary>
        private SessionStatus _savStatus; // status saved while session is being started or stopped
        #endregion
        #region Folder tree properties

        // Set only by GUI thread.
        public bool ForceStop_Pending { get; set; }
        #endregion
        #region Properties for Binding
        #region General section
        private bool _isDragTarget;

        private bool _isInsertAbove;

        private bool _isDropAtEnd;
        #endregion
        #region Run section

        private bool _showRunButton;

        private bool _enableRunButton;

        private bool _showPauseButton;

        private bool _showStopButton;

        private bool _enableStopButton;

        private bool _showRunMenu;

        private bool _enableRunMenu;

        private bool _showPauseMenu;

        private bool _showStopMenu;

        private bool _enableStopMenu;

        /// <summary>
        /// Plain events with no arguments beyond EventArgs; subscribers are attached outside this
        /// part of the class.
        /// </summary>
        public event EventHandler Started;
        public event EventHandler Finished;
        public event EventHandler Finalized;
        #endregion
        #region Source section

        private bool _showSourceMicrosoftV6;

        private bool _showSourceGoogleV6;

        private bool _showSourceFolderOrFilePopup;

        private bool _enableExportSourceFolderTreeLink;

        private bool _enableReloadSourceFolderTreeLink;

        private bool _enableShowHideEmptyFoldersLink;

        private bool _enableFolderSearchClearLink;

        private bool _enableFolderSearchValidateLink;

        private bool _enableItemSearchClearLink;

        private bool _enableItemSearchValidateLink;

        private bool _enableEditSourceIMAPTokenFileLink;

        private bool _enableReloadSourceMapiProfileLink;

        private bool _enableReloadSourceMapiStoreLink;
        #endregion
        #region Target section

        private bool _showTargetFolderOrFilePopup;

        private bool _showOpenTargetLocation;

        private bool _enableOpenTargetLocation;

        private string _labelTargetMailLocationLink;

        private bool _showMenuOpenTarget;

        private bool _showMenuLocateTargetInExplorer;

        private bool _enableReloadTargetMapiProfileLink;

        private bool _enableReloadTargetMapiStoreLink;

        private bool _enableSelectTargetMailLocationLink;

        // TARGET CLOUD ATTACHMENT LOCATION
        public bool EnableSelectTargetCloudAttachmentLocationLink
        {
            get { return _enableSelectTargetCloudAttachmentLocationLink; }
            // Same guard as every notifying property here: PropertyChanged is raised only when the
            // value really changes, so repeated writes of the same value cost no binding update.
            set { if (_enableSelectTargetCloudAttachmentLocationLink != value) { _enableSelectTargetCloudAttachmentLocationLink = value; NotifyPropertyChanged("EnableSelectTargetCloudAttachmentLocationLink"); } }
        }
        /// <summary>
        /// Backing field for the property above; it is declared after the property that uses it,
        /// which C# allows.
        /// </summary>
        private bool _enableSelectTargetCloudAttachmentLocationLink;

        private bool _enableEditTargetIMAPTokenFileLink;

        private bool _enablePasswordSourcePstFileLink;

        private bool _enablePasswordTargetPstFileLink;
        #endregion
        #region Paths section

        private string _projectFolderPath;

        private string _settingsFilePath;

        private string _progressFilePath;
        #endregion
        #region Session messages

        /// <summary>
        /// Reset to 0 in the constructor.
        /// </summary>
        private int _savItemsProcessed;

        /// <summary>
        /// Both log-data flags start false in the constructor.
        /// </summary>
        private bool _newProgressLogDataAvailable;

        private bool _newErrorLogDataAvailable;

        private volatile bool _errorOccurredDuringRun; // Declared volatile since it can be accessed by another thread while the run started.
        #endregion
        #region Session validation messages
        private string _exitMessage;

        private string _IOMessage;

        private string _sessionNameErrorDescription;
        /// <summary>
        /// Each message below is a description/visibility pair; the constructor sets every
        /// visibility to Collapsed, so no message shows until a validation step sets it.
        /// </summary>
        public string SessionNameErrorDescription
        {
            get { return _sessionNameErrorDescription; }
            set { if (_sessionNameErrorDescription != value) { _sessionNameErrorDescription = value; NotifyPropertyChanged("SessionNameErrorDescription"); } }
        }
        private System.Windows.Visibility _sessionNameErrorVisibility;
        /// <summary>
        /// Uses System.Windows.Visibility rather than a bool, so the value can be bound straight to
        /// a control's Visibility.
        /// </summary>
        public System.Windows.Visibility SessionNameErrorVisibility
        {
            get { return _sessionNameErrorVisibility; }
            set { if (_sessionNameErrorVisibility != value) { _sessionNameErrorVisibility = value; NotifyPropertyChanged("SessionNameErrorVisibility"); } }
        }

        private string _sourcePasswordErrorDescription;
        public string SourcePasswordErrorDescription
        {
            get { return _sourcePasswordErrorDescription; }
            set { if (_sourcePasswordErrorDescription != value) { _sourcePasswordErrorDescription = value; NotifyPropertyChanged("SourcePasswordErrorDescription"); } }
        }
        private System.Windows.Visibility _sourcePasswordErrorVisibility;
        public System.Windows.Visibility SourcePasswordErrorVisibility
        {
            get { return _sourcePasswordErrorVisibility; }
            set { if (_sourcePasswordErrorVisibility != value) { _sourcePasswordErrorVisibility = value; NotifyPropertyChanged("SourcePasswordErrorVisibility"); } }
        }

        private string _sourceMailFormatErrorDescription;
        public string SourceMailFormatErrorDescription
        {
            get { return _sourceMailFormatErrorDescription; }
            set { if (_sourceMailFormatErrorDescription != value) { _sourceMailFormatErrorDescription = value; NotifyPropertyChanged("SourceMailFormatErrorDescription"); } }
        }
        private System.Windows.Visibility _sourceMailFormatErrorVisibility;
        public System.Windows.Visibility SourceMailFormatErrorVisibility
        {
            get { return _sourceMailFormatErrorVisibility; }
            set { if (_sourceMailFormatErrorVisibility != value) { _sourceMailFormatErrorVisibility = value; NotifyPropertyChanged("SourceMailFormatErrorVisibility"); } }
        }

        private string _sourceMailLocationErrorDescription;
        public string SourceMailLocationErrorDescription
        {
            get { return _sourceMailLocationErrorDescription; }
            set { if (_sourceMailLocationErrorDescription != value) { _sourceMailLocationErrorDescription = value; NotifyPropertyChanged("SourceMailLocationErrorDescription"); } }
        }
        private System.Windows.Visibility _sourceMailLocationErrorVisibility;
        public System.Windows.Visibility SourceMailLocationErrorVisibility
        {
            get { return _sourceMailLocationErrorVisibility; }
            set { if (_sourceMailLocationErrorVisibility != value) { _sourceMailLocationErrorVisibility = value; NotifyPropertyChanged("SourceMailLocationErrorVisibility"); } }
        }

        private string _sourceOAuthTokenFileErrorDescription;
        public string SourceOAuthTokenFileErrorDescription
        {
            get { return _sourceOAuthTokenFileErrorDescription; }
            set { if (_sourceOAuthTokenFileErrorDescription != value) { _sourceOAuthTokenFileErrorDescription = value; NotifyPropertyChanged("SourceOAuthTokenFileErrorDescription"); } }
        }
        private System.Windows.Visibility _sourceOAuthTokenFileErrorVisibility;
        public System.Windows.Visibility SourceOAuthTokenFileErrorVisibility
        {
            get { return _sourceOAuthTokenFileErrorVisibility; }
            set { if (_sourceOAuthTokenFileErrorVisibility != value) { _sourceOAuthTokenFileErrorVisibility = value; NotifyPropertyChanged("SourceOAuthTokenFileErrorVisibility"); } }
        }

        private string _sourceImapFileErrorDescription;
        public string SourceImapFileErrorDescription
        {
            get { return _sourceImapFileErrorDescription; }
            set { if (_sourceImapFileErrorDescription != value) { _sourceImapFileErrorDescription = value; NotifyPropertyChanged("SourceImapFileErrorDescription"); } }
        }
        private System.Windows.Visibility _sourceImapFileErrorVisibility;
        public System.Windows.Visibility SourceImapFileErrorVisibility
        {
            get { return _sourceImapFileErrorVisibility; }
            set { if (_sourceImapFileErrorVisibility != value) { _sourceImapFileErrorVisibility = value; NotifyPropertyChanged("SourceImapFileErrorVisibility"); } }
        }

        private string _targetMailFormatErrorDescription;
        public string TargetMailFormatErrorDescription
        {
            get { return _targetMailFormatErrorDescription; }
            set { if (_targetMailFormatErrorDescription != value) { _targetMailFormatErrorDescription = value; NotifyPropertyChanged("TargetMailFormatErrorDescription"); } }
        }
        private System.Windows.Visibility _targetMailFormatErrorVisibility;
        public System.Windows.Visibility TargetMailFormatErrorVisibility
        {
            get { return _targetMailFormatErrorVisibility; }
            set { if (_targetMailFormatErrorVisibility != value) { _targetMailFormatErrorVisibility = value; NotifyPropertyChanged("TargetMailFormatErrorVisibility"); } }
        }

        private string _targetMailLocationErrorDescription;
        public string TargetMailLocationErrorDescription
        {
            get { return _targetMailLocationErrorDescription; }
            set { if (_targetMailLocationErrorDescription != value) { _targetMailLocationErrorDescription = value; NotifyPropertyChanged("TargetMailLocationErrorDescription"); } }
        }
        private System.Windows.Visibility _targetMailLocationErrorVisibility;
        public System.Windows.Visibility TargetMailLocationErrorVisibility
        {
            get { return _targetMailLocationErrorVisibility; }
            set { if (_targetMailLocationErrorVisibility != value) { _targetMailLocationErrorVisibility = value; NotifyPropertyChanged("TargetMailLocationErrorVisibility"); } }
        }

        // TARGET CLOUD ATTACHMENT LOCATION
        private string _targetCloudAttachmentLocationErrorDescription;
        /// <summary>
        /// Pairs with EnableSelectTargetCloudAttachmentLocationLink in the target section and
        /// follows the same change-only notification rule.
        /// </summary>
        public string TargetCloudAttachmentLocationErrorDescription
        {
            get { return _targetCloudAttachmentLocationErrorDescription; }
            set { if (_targetCloudAttachmentLocationErrorDescription != value) { _targetCloudAttachmentLocationErrorDescription = value; NotifyPropertyChanged("TargetCloudAttachmentLocationErrorDescription"); } }
        }
        private System.Windows.Visibility _targetCloudAttachmentLocationErrorVisibility;
        public System.Windows.Visibility TargetCloudAttachmentLocationErrorVisibility
        {
            get { return _targetCloudAttachmentLocationErrorVisibility; }
            set { if (_targetCloudAttachmentLocationErrorVisibility != value) { _targetCloudAttachmentLocationErrorVisibility = value; NotifyPropertyChanged("TargetCloudAttachmentLocationErrorVisibility"); } }
        }

        private string _targetOAuthTokenFileErrorDescription;
        public string TargetOAuthTokenFileErrorDescription
        {
            get { return _targetOAuthTokenFileErrorDescription; }
            set { if (_targetOAuthTokenFileErrorDescription != value) { _targetOAuthTokenFileErrorDescription = value; NotifyPropertyChanged("TargetOAuthTokenFileErrorDescription"); } }
        }
        private System.Windows.Visibility _targetOAuthTokenFileErrorVisibility;
        public System.Windows.Visibility TargetOAuthTokenFileErrorVisibility
        {
            get { return _targetOAuthTokenFileErrorVisibility; }
            set { if (_targetOAuthTokenFileErrorVisibility != value) { _targetOAuthTokenFileErrorVisibility = value; NotifyPropertyChanged("TargetOAuthTokenFileErrorVisibility"); } }
        }

        private string _targetPstFileErrorDescription;
        public string TargetPstFileErrorDescription
        {
            get { return _targetPstFileErrorDescription; }
            set { if (_targetPstFileErrorDescription != value) { _targetPstFileErrorDescription = value; NotifyPropertyChanged("TargetPstFileErrorDescription"); } }
        }
        private System.Windows.Visibility _targetPstFileErrorVisibility;
        public System.Windows.Visibility TargetPstFileErrorVisibility
        {
            get { return _targetPstFileErrorVisibility; }
            set { if (_targetPstFileErrorVisibility != value) { _targetPstFileErrorVisibility = value; NotifyPropertyChanged("TargetPstFileErrorVisibility"); } }
        }

        private string _targetImapFileErrorDescription;
        public string TargetImapFileErrorDescription
        {
            get { return _targetImapFileErrorDescription; }
            set { if (_targetImapFileErrorDescription != value) { _targetImapFileErrorDescription = value; NotifyPropertyChanged("TargetImapFileErrorDescription"); } }
        }
        private System.Windows.Visibility _targetImapFileErrorVisibility;
        public System.Windows.Visibility TargetImapFileErrorVisibility
        {
            get { return _targetImapFileErrorVisibility; }
            set { if (_targetImapFileErrorVisibility != value) { _targetImapFileErrorVisibility = value; NotifyPropertyChanged("TargetImapFileErrorVisibility"); } }
        }

        /// <summary>
        /// These template, fields-file and date message fields have their visibility properties
        /// defined elsewhere in the class; the constructor still collapses each one through those
        /// properties.
        /// </summary>
        private string _targetFolderPathTemplateErrorDescription;
        private System.Windows.Visibility _targetFolderPathTemplateErrorVisibility;

        private string _targetFileNameTemplateErrorDescription;
        private System.Windows.Visibility _targetFileNameTemplateErrorVisibility;

        private string _targetFieldsFileNameErrorDescription;
        private System.Windows.Visibility _targetFieldsFileNameErrorVisibility;

        private string _nativeDateErrorDescription;

        private System.Windows.Visibility _nativeDateErrorVisibility;

        private string _nativeDateFromErrorDescription;

        private System.Windows.Visibility _nativeDateFromErrorVisibility;

        private string _nativeDateToErrorDescription;

        private System.Windows.Visibility _nativeDateToErrorVisibility;

        private string _dateErrorDescription;

        private System.Windows.Visibility _dateErrorVisibility;

        private string _dateFromErrorDescription;

        private System.Windows.Visibility _dateFromErrorVisibility;

        private string _dateToErrorDescription;

        private System.Windows.Visibility _dateToErrorVisibility;

        /// <summary>
        /// Readonly reference, created empty in the constructor; the list can change but the field
        /// is never replaced.
        /// </summary>
        private readonly List<string> _errorLogLines;
        #endregion
        #region Source folder tree

        /// <summary>
        /// Starts as Cursors.Arrow in the constructor.
        /// </summary>
        private Cursor _sourceFolderTreeViewCursor;

        /// <summary>
        /// Starts as an empty list, not null, so readers can enumerate it before any tree is built.
        /// </summary>
        private List<FolderTree_VM> _sourceFolderTreeView;

        /// <summary>
        /// The setter raises no PropertyChanged, unlike ShowSourceFolderTreeError, so a binding to
        /// this flag does not refresh when it changes.
        /// </summary>
        public bool IsSourceFolderTreeLoaded { get { return _isSourceFolderTreeLoaded; } set { if (_isSourceFolderTreeLoaded != value) { _isSourceFolderTreeLoaded = value; } } } // to track reset if source is changed
        public bool _isSourceFolderTreeLoaded;

        /// <summary>
        /// Same no-notification setter as IsSourceFolderTreeLoaded; the constructor starts it at
        /// false.
        /// </summary>
        public bool HasSourceFolderTreeError { get { return _hasSourceFolderTreeError; } set { if (_hasSourceFolderTreeError != value) { _hasSourceFolderTreeError = value; } } } // to track if BackgroundWorker exception occurred
        public bool _hasSourceFolderTreeError;

        /// <summary>
        /// Unlike the two flags above, this one notifies bindings when it changes.
        /// </summary>
        public bool ShowSourceFolderTreeError { get { return _showSourceFolderTreeError; } set { if (_showSourceFolderTreeError != value) { _showSourceFolderTreeError = value; NotifyPropertyChanged("ShowSourceFolderTreeError"); } } }
        public bool _showSourceFolderTreeError;

        private string _sourceFolderTreeMessage;

        private System.Windows.Visibility _sourceFolderTreeMessageVisibility;

        private int _sourceFolderTreeMessageZIndex;

        /// <summary>
        /// Starts Collapsed in the constructor.
        /// </summary>
        private System.Windows.Visibility _dummySourceFolderTreeVisibility;

        /// <summary>
        /// Reset to false by the constructor.
        /// </summary>
        public bool StopBuildSourceTree { get; set; }
        #endregion
        #region Target folder tree

        private Cursor _targetFolderTreeViewCursor;

        private List<FolderTree_VM> _targetFolderTreeView;
        /// <summary>
        /// Plain auto-property, not reset in the constructor, so it begins at false.
        /// </summary>
        public bool IsTargetFolderTreeLoaded { get; set; } // to track reset if target is changed

        public string TargetFolderTreeLocation { get; set; }

        /// <summary>
        /// Notifies bindings on change, the same as the source-side counterpart.
        /// </summary>
        public bool ShowTargetFolderTreeError { get { return _showTargetFolderTreeError; } set { if (_showTargetFolderTreeError != value) { _showTargetFolderTreeError = value; NotifyPropertyChanged("ShowTargetFolderTreeError"); } } }
        public bool _showTargetFolderTreeError;

        private string _targetFolderTreeMessage;

        private System.Windows.Visibility _targetFolderTreeMessageVisibility;

        private int _targetFolderTreeMessageZIndex;

        // Used for folder creation, since this folder is only used when a folder is created.
        // It has to be a subfolder of a virtual root folder.
        private string _dummySubfolder;

        public bool StopBuildTargetTree { get; set; }
        #endregion
        #region Source namespaces

        private Cursor _sourceNamespacesCursor;

        /// <summary>
        /// Filled through the SourceNamespaces property, which the constructor sets to an empty
        /// list.
        /// </summary>
        private List<string> _sourceNamespaces;

        public bool IsSourceNamespacesLoaded { get; set; } // to track reset if source is changed

        private Brush _sourceNamespacesMessageForeground;

        private string _sourceNamespacesMessage;

        private System.Windows.Visibility _sourceNamespacesMessageVisibility;

        private int _sourceNamespacesMessageZIndex;
        #endregion
        #region Target namespaces

        private Cursor _targetNamespacesCursor;

        /// <summary>
        /// The constructor assigns an empty list through TargetNamespaces.
        /// </summary>
        private List<string> _targetNamespaces;

        public bool IsTargetNamespacesLoaded { get; set; } // to track reset if target is changed

        private Brush _targetNamespacesMessageForeground;

        private string _targetNamespacesMessage;

        private System.Windows.Visibility _targetNamespacesMessageVisibility;

        private int _targetNamespacesMessageZIndex;
        #endregion
        #region Source MAPI profiles

        private Cursor _sourceMapiProfilesCursor;

        /// <summary>
        /// The constructor sets SourceMapiProfiles to an empty list and
        /// IsSourceMapiProfilesFirstLoading to true.
        /// </summary>
        private List<string> _sourceMapiProfiles;

        public bool IsSourceMapiProfilesLoaded { get; set; } // to track reset if source is changed

        public bool IsSourceMapiProfilesFirstLoading { get; set; } // to track reset if source is changed
        #endregion
        #region Target MAPI profiles

        private Cursor _targetMapiProfilesCursor;

        /// <summary>
        /// Unlike the source-side list, this one is not assigned in the constructor, though
        /// IsTargetMapiProfilesFirstLoading still starts true.
        /// </summary>
        private List<string> _targetMapiProfiles;

        public bool IsTargetMapiProfilesLoaded { get; set; } // to track reset if target is changed

        public bool IsTargetMapiProfilesFirstLoading { get; set; } // to track reset if target is changed
        #endregion
        #region Source MAPI stores

        private Cursor _sourceMapiStoresCursor;

        /// <summary>
        /// The constructor assigns an empty list through SourceMapiStores.
        /// </summary>
        private List<string> _sourceMapiStores;

        public bool IsSourceMapiStoresLoaded { get; set; } // to track reset if source is changed
        #endregion
        #region Target MAPI stores

        private Cursor _targetMapiStoresCursor;

        /// <summary>
        /// Not assigned in the constructor; only IsTargetMapiStoresLoaded is reset there.
        /// </summary>
        private List<string> _targetMapiStores;

        public bool IsTargetMapiStoresLoaded { get; set; } // to track reset if target is changed
        #endregion
        #endregion
        #region Console models
        /// <summary>
        /// Set only from inside the class (private set), and not assigned in the constructor.
        /// </summary>
        public A4MSessionConsoleModel A4MSessionConsoleModel { get; private set; }
        public A4MFolderTreeConsoleModel A4MSourceFolderTreeConsoleModel { get; private set; }
        public A4MFolderTreeConsoleModel A4MTargetFolderTreeConsoleModel { get; private set; }
        public A4MNamespaceConsoleModel A4MSourceNamespaceConsoleModel { get; private set; }
        public A4MNamespaceConsoleModel A4MTargetNamespaceConsoleModel { get; private set; }
        public A4MMapiProfileConsoleModel A4MSourceMapiProfileConsoleModel { get; private set; }
        public A4MMapiProfileConsoleModel A4MTargetMapiProfileConsoleModel { get; private set; }
        public A4MMapiStoreConsoleModel A4MSourceMapiStoreConsoleModel { get; private set; }
        public A4MMapiStoreConsoleModel A4MTargetMapiStoreConsoleModel { get; private set; }
        #endregion
        #region Controller variables
        /// <summary>
        /// volatile so that a thread polling this flag sees the latest write without locking.
        /// </summary>
        public volatile bool IsDeleted;
        #endregion
        #region Source Folder Tree BackgroundWorker variables
        /// <summary>
        /// Each list or tree has three matching parts: a worker field for this session, a static
        /// counter and a lock object for this session.
        /// </summary>
        private ExBackgroundWorker _BackgroundWorker_BuildSourceFolderTree;
        /// <summary>
        /// Static, so one counter is shared by every Session instance rather than kept per session.
        /// </summary>
        static private int _backgroundWorker_BuildSourceFolderTree_Counter = 0;
        /// <summary>
        /// Public readonly lock object, so other classes can lock on the same instance when they
        /// touch the source folder tree build.
        /// </summary>
        public readonly object LockBuildSourceFolderTree = new object();
        #endregion
        #region Target Folder Tree BackgroundWorker variables
        private ExBackgroundWorker _BackgroundWorker_BuildTargetFolderTree;
        static private int _backgroundWorker_BuildTargetFolderTree_Counter = 0;
        public readonly object LockBuildTargetFolderTree = new object();
        #endregion
        #region Source Namespaces BackgroundWorker variables
        private ExBackgroundWorker _BackgroundWorker_BuildSourceNamespaceList;
        static private int _backgroundWorker_BuildSourceNamespaceList_Counter = 0;
        public readonly object LockBuildSourceNamespaceList = new object();
        #endregion
        #region Target Namespaces BackgroundWorker variables
        private ExBackgroundWorker _BackgroundWorker_BuildTargetNamespaceList;
        static private int _backgroundWorker_BuildTargetNamespaceList_Counter = 0;
        public readonly object LockBuildTargetNamespaceList = new object();
        #endregion
        #region Source MAPI profiles BackgroundWorker variables
        private ExBackgroundWorker _BackgroundWorker_BuildSourceMapiProfileList;
        static private int _backgroundWorker_BuildSourceMapiProfileList_Counter = 0;
        public readonly object LockBuildSourceMapiProfileList = new object();
        #endregion
        #region Target MAPI profiles BackgroundWorker variables
        private ExBackgroundWorker _BackgroundWorker_BuildTargetMapiProfileList;
        static private int _backgroundWorker_BuildTargetMapiProfileList_Counter = 0;
        public readonly object LockBuildTargetMapiProfileList = new object();
        #endregion
        #region Source MAPI stores BackgroundWorker variables
        private ExBackgroundWorker _BackgroundWorker_BuildSourceMapiStoreList;
        static private int _backgroundWorker_BuildSourceMapiStoreList_Counter = 0;
        public readonly object LockBuildSourceMapiStoreList = new object();
        #endregion
        #region Target MAPI stores BackgroundWorker variables
        private ExBackgroundWorker _BackgroundWorker_BuildTargetMapiStoreList;
        static private int _backgroundWorker_BuildTargetMapiStoreList_Counter = 0;
        public readonly object LockBuildTargetMapiStoreList = new object();
        #endregion
        #region Save session INI file BackgroundWorker variables
        /// <summary>
        /// Has no counter, unlike the list and tree workers above; only a worker field and a lock.
        /// </summary>
        private ExBackgroundWorker _BackgroundWorker_SaveSessionIniFile;
        public readonly object LockSaveSessionIniFile = new object();
        #endregion
        #region Show/hide source folder tree messages BackgroundWorker variables
        public readonly object LockShowHideSourceFolderTreeMessage = new object();
        #endregion
        #region Folder Tree message TIMER
        /// <summary>
        /// Created in the constructor on the dispatcher of the constructing thread, with
        /// ContextIdle priority and a 200 ms interval; its Tick handlers run on that same thread.
        /// </summary>
        public DispatcherTimer _dispatcherTimer_ShowMessageLoadingFolderTree;
        #endregion

        // Reset by SyviZa when it needs to filter properly to get specific folder types.
        private bool _isDefaultState = true;
        /// <summary>
        /// Starts true, like _isDefaultState above.
        /// </summary>
        private bool _isChecked = true;
        /// <summary>
        /// Counted separately from CounterFolderTreeItems, which leaves out the virtual roots.
        /// </summary>
        public int CounterHiddenEmptyFolderTreeItems; // Including virtual root folders.
        #region Session summary
        private bool _showHyperlinkProgressLogFilePath;

        private bool _showHyperlinkErrorLogFilePath;
        #endregion

        /// <summary>
        /// Regular-expression character class matching any single one of / * ? " &lt; &gt; |.
        /// </summary>
        private string _invalidCharPatternInCloudAttachmentLocation = "[/*?\"<>|]";

        /// <summary>
        /// Order matters here. Paths need the stripped _name. ReadSessionIndexFile needs
        /// SessionSettings to exist. The MAPI Init calls, the log path defaults and
        /// Update_TargetMailLocationLink all depend on values loaded by the INI read. Exceptions
        /// from that read are swallowed, so construction carries on with the defaults.
        /// </summary>
        public Session(MainWindow_VM mainWindow_VM, string projectFolderPath, string sessionName, string UID = "")
        {
            _mainWindow_VM = mainWindow_VM;
            // The match ignores case, so "Alpha" followed by the settings extension in upper or
            // lower case becomes "Alpha"; a null name skips the check and stays null.
            if (sessionName != null && sessionName.EndsWith(App.SettingsIniExt, StringComparison.OrdinalIgnoreCase))
                sessionName = sessionName.Substring(0, sessionName.Length - App.SettingsIniExt.Length);
            _name = sessionName;
            // The validated name starts equal to the raw name, so a newly loaded session begins
            // with no pending rename.
            ValidatedName = _name;
            _projectFolderPath = projectFolderPath;
            _UID = UID;
            ForceStop_Pending = false;
            ScrollViewerVerticalOffset = 0d;
            _savItemsProcessed = 0;
            _displayIndex = -1;
            ManageFolderTree = new ManageFolderTree();
            // The flag is set in the object initializer, before the INI file is read below.
            SessionSettings = new SessionSettings(this) { CanChange_IsSourceFolderTreeModified_Flag = true };
            // Progress receives this session, like SessionSettings, and is read only near the end
            // of the constructor.
            _progress = new Progress(this);
            _consoleStatus = ConsoleStatus.None;
            _savStatus = _status = default(SessionStatus);
            // Both flags start false, so no log counts as having new data at startup.
            _newProgressLogDataAvailable = false;
            _newErrorLogDataAvailable = false;
            _errorLogLines = new List<string>();
            _dummySourceFolderTreeVisibility = System.Windows.Visibility.Collapsed;
            _sourceFolderTreeViewCursor = Cursors.Arrow;
            _sourceFolderTreeView = new List<FolderTree_VM>();
            IsSourceFolderTreeLoaded = false;
            HasSourceFolderTreeError = false;
            StopBuildSourceTree = false;
            // TimeSpan(0,0,0,0,200) is days, hours, minutes, seconds, milliseconds, giving 200 ms;
            // the timer is created here but not started.
            _dispatcherTimer_ShowMessageLoadingFolderTree = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher.CurrentDispatcher) { Interval = new TimeSpan(0, 0, 0, 0, 200) };
            SourceNamespaces = new List<string>();
            IsSourceNamespacesLoaded = false;
            TargetNamespaces = new List<string>();
            IsTargetNamespacesLoaded = false;
            SourceMapiProfiles = new List<string>();
            IsSourceMapiProfilesLoaded = false;
            IsSourceMapiProfilesFirstLoading = true;
            IsTargetMapiProfilesLoaded = false;
            IsTargetMapiProfilesFirstLoading = true;
            SourceMapiStores = new List<string>();
            IsSourceMapiStoresLoaded = false;
            IsTargetMapiStoresLoaded = false;
            // For project folder P and name "Alpha", this is P\Alpha plus the settings extension;
            // the progress file goes to P\Logs\Alpha plus the progress extension.
            SettingsFilePath = Path.Combine(_projectFolderPath, _name + App.SettingsIniExt);
            ProgressFilePath = Path.Combine(_projectFolderPath, "Logs", _name + App.ProgressIniExt);
            // The global tokenization value is copied in before the INI read, so a value read from
            // the file can still replace it.
            SessionSettings.Tokenization = SyviZaSettings_VM.Get().Tokenization;
            try
            {
                // When ReadSessionIniFile returns true, the project INI file is saved at once with
                // the arguments false and -1L; any exception from the read or the save is ignored.
                if (SessionSettings.ReadSessionIniFile(_UID))
                    _mainWindow_VM.Project.SaveProjectIniFile(false, -1L);
            }
            catch (Exception)
            {
            }
            // Uses the Delayed values just loaded from the INI file, so these four calls must stay
            // after ReadSessionIniFile.
            InitSourceMapiProfiles(_sessionSettings.DelayedSourceMapiProfile);
            InitSourceMapiStores(_sessionSettings.DelayedSourceMapiStore);
            InitTargetMapiProfiles(_sessionSettings.DelayedTargetMapiProfile);
            InitTargetMapiStores(_sessionSettings.DelayedTargetMapiStore);

            // The "<SessionName>" placeholder in App.LogsFolderPath is replaced by the name and a
            // separator is appended. For example, "Logs\<SessionName>" with name "Alpha" gives
            // "Logs\Alpha\".
            string logsFolderPath = App.LogsFolderPath.Replace("<SessionName>", _name) + Path.DirectorySeparatorChar;
            // Defaults apply only when the INI file left the path null, empty or whitespace, so a
            // path saved in the file is kept.
            if (string.IsNullOrWhiteSpace(ProgressLogFilePath))
                ProgressLogFilePath = logsFolderPath + App.ProgressLogName;
            if (string.IsNullOrWhiteSpace(ErrorLogFilePath))
                ErrorLogFilePath = logsFolderPath + App.ErrorLogName;

            // Runs after settings and log paths are in place, since the session items it updates
            // depend on them.
            UpdateUI_SessionItems();
            HideEmptyFolders = false;
            ShowHideEmptyFoldersLabel = "Hide empty folders";
            SelectedFoldersLabel = "";
            // Subscribes to the project settings singleton; the handler is
            // ProjectSettings_ProjectFolderPath_Updated.
            ProjectSettings_VM.Get().ProjectFolderPath_Updated += ProjectSettings_ProjectFolderPath_Updated;

            // Collapses every validation message through its property, so each change also reaches
            // the bindings.
            SessionNameErrorVisibility = System.Windows.Visibility.Collapsed;
            SourcePasswordErrorVisibility = System.Windows.Visibility.Collapsed;
            SourceMailFormatErrorVisibility = System.Windows.Visibility.Collapsed;
            SourceMailLocationErrorVisibility = System.Windows.Visibility.Collapsed;
            SourceOAuthTokenFileErrorVisibility = System.Windows.Visibility.Collapsed;
            SourceImapFileErrorVisibility = System.Windows.Visibility.Collapsed;
            TargetMailFormatErrorVisibility = System.Windows.Visibility.Collapsed;
            TargetImapFileErrorVisibility = System.Windows.Visibility.Collapsed;
            TargetOAuthTokenFileErrorVisibility = System.Windows.Visibility.Collapsed;
            TargetPstFileErrorVisibility = System.Windows.Visibility.Collapsed;
            TargetMailLocationErrorVisibility = System.Windows.Visibility.Collapsed;
            TargetCloudAttachmentLocationErrorVisibility = System.Windows.Visibility.Collapsed;
            TargetFolderPathTemplateErrorVisibility = System.Windows.Visibility.Collapsed;
            TargetFileNameTemplateErrorVisibility = System.Windows.Visibility.Collapsed;
            TargetFieldsFileNameErrorVisibility = System.Windows.Visibility.Collapsed;
            NativeDateErrorVisibility = System.Windows.Visibility.Collapsed;
            NativeDateFromErrorVisibility = System.Windows.Visibility.Collapsed;
            NativeDateToErrorVisibility = System.Windows.Visibility.Collapsed;
            DateErrorVisibility = System.Windows.Visibility.Collapsed;
            DateFromErrorVisibility = System.Windows.Visibility.Collapsed;
            DateToErrorVisibility = System.Windows.Visibility.Collapsed;

            // Only Successful, CompletedWithIssues, FailedAtStart, Failed, Error, Stopped and
            // Aborted are restored; any other saved status leaves Status at its default.
            // ExitCodeMessage is restored whenever the file reads successfully, whatever the
            // status.
            if (_progress.ReadProgressIniFile())
            {
                SessionStatus savedStatus = _progress.SessionStatus;
                if (savedStatus == SessionStatus.Successful
                    || savedStatus == SessionStatus.CompletedWithIssues
                    || savedStatus == SessionStatus.FailedAtStart
                    || savedStatus == SessionStatus.Failed
                    || savedStatus == SessionStatus.Error
                    || savedStatus == SessionStatus.Stopped
                    || savedStatus == SessionStatus.Aborted)
                    Status = savedStatus;
                ExitCodeMessage = _progress.ExitCodeMessage;
            }
            // Called last, after the settings and the restored status are in place.
            Update_TargetMailLocationLink();
        }

        /// <summary>
        /// Returns null when the Session/Description key is missing, when its value is empty, or
        /// when an IOException occurs; other exception types are not caught.
        /// </summary>
        public static string ReadSessionDescription(string sessionFilePath)
        {
            string value = null;
            try
            {
                IniFileReader reader = new IniFileReader(sessionFilePath);
                reader.ReadSettingsIniFile();
                // from now on after reader.ReadSettingsIniFile();
                // there is no need to use the sessionPath in other routines
                string description;
                if (reader.Read("Session", "Description", out description))
                    value = (description != "" ? description : null);
            }
            catch (IOException)
            {
            }
            return value;
        }

        public static bool WriteSessionDescription(string sessionFilePath, string description)
        {
            // Null becomes empty. "\r\n" is replaced before the single "\r" and "\n" so a CRLF
            // gives one space, not two. Then the ends are trimmed: "a\r\nb " becomes "a b".
            string desc = (description ?? "").Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Trim();
            try
            {
                IniFileReaderWriter reader = new IniFileReaderWriter(sessionFilePath);
                reader.ReadSettingsIniFile();
                // Sections and keys are looked up by lower-case full key; the description search
                // starts at the section's index.
                int sectionIndex = reader.FindFullKey("session");
                if (sectionIndex >= 0)
                {
                    int descIndex = reader.FindFullKey("session.description", sectionIndex);
                    // An existing key is overwritten in place; otherwise the new key goes on the
                    // line right after the [Session] header.
                    if (descIndex >= 0)
                        reader.ModifyValue(descIndex, desc, true);
                    else
                        reader.InsertLine(sectionIndex + 1, "session.description", "Description", desc);
                }
                else
                {
                    // Insert before blank line after [End].
                    int index;
                    // With no Session section, the code anchors on the section whose full key is
                    // "ini". It moves index to the last line of that section that is not blank, an
                    // end marker or another section header.
                    int endIndex = reader.FindFullKey("ini");
                    if (endIndex >= 0)
                    {
                        // Find blank line after [End].
                        index = endIndex;
                        for (int i = endIndex + 1; i < reader.Lines.Count && reader.Lines[i].lineType != LINE_TYPE.BLANK && reader.Lines[i].lineType != LINE_TYPE.END && reader.Lines[i].lineType != LINE_TYPE.SECTION; i++)
                            index = i;
                        reader.InsertBlankLine(++index);
                        reader.InsertSectionLine(++index, "Session");
                        reader.InsertLine(++index, "session.description", "Description", desc);
                    }
                    else
                    {
                        reader.InsertSectionLine(0, "Session");
                        reader.InsertLine(1, "session.description", "Description", desc);
                        reader.InsertBlankLine(2);
                    }
                }
                // Returns whatever WriteFile reports; any exception while reading or writing makes
                // the method return false instead.
                return reader.WriteFile(true);
            }
            catch (Exception)
            { }

            return false;
        }

        /// <summary>
        /// A session already marked Unsaved always forces the write. If the write fails, the status
        /// becomes Unsaved so the next call forces it again. If an Unsaved session then saves
        /// successfully, IOMessage is cleared and CheckIfReadyToStart runs again.
        /// </summary>
        public bool SaveSessionIniFile(bool force = false, bool resetFilterFolderList = false)
        {
            // Captured before the save, because a failed save overwrites Status with Unsaved.
            SessionStatus previousStatus = Status;
            if (Status == SessionStatus.Unsaved)
                force = true;
            bool result = _sessionSettings.SaveSessionIniFile(force, resetFilterFolderList);
            if (!result)
            {
                Status = SessionStatus.Unsaved;
                return result;
            }
            if (previousStatus == SessionStatus.Unsaved)
            {
                IOMessage = "";
                // Triggers validation after settings are saved from Ready to start.
                CheckIfReadyToStart(null, null);
            }
            return result;
        }

        /// <summary>
        /// Passes straight through to Progress, which owns the progress file format.
        /// </summary>
        public bool SaveProgressIniFile(bool force = false)
        {
            return _progress.SaveProgressIniFile(force);
        }

        /// <summary>
        /// Notifies bindings only when the text changes; SaveSessionIniFile clears it to "" after a
        /// recovered save.
        /// </summary>
        public string IOMessage
        {
            get { return _IOMessage; }
            set
            {
                if (_IOMessage != value)
                {
                    _IOMessage = value;
                    NotifyPropertyChanged("IOMessage");
                }
            }
        }

        /// <summary>
        /// Backed by _exitMessage; the constructor fills it from the progress file when that file
        /// reads successfully.
        /// </summary>
        public string ExitCodeMessage
        {
            get { return _exitMessage; }
            set
            {
                if (_exitMessage != value)
                {
                    _exitMessage = value;
                    NotifyPropertyChanged("ExitCodeMessage");
                }
            }
        }
    }
}
