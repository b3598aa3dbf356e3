/*
 * Holds one session's export settings as bindable properties that a WPF view reads and writes.
 * Most setters follow one pattern: compare with the backing field, store the new value, set
 * IsModified, and raise PropertyChanged, often also for the derived FilterIsOnText. The visibility
 * (Show*), enable, label and validation properties skip IsModified. Some setters also call back
 * into the owning session (_session) to recheck readiness (CheckIfReadyToStart) or default state
 * (CheckIfDefaultState), and several skip that call while the console is running or a project or
 * license is being set. Read-only flags such as CanAppendMail are computed from TargetMailFormat
 * through MailFormatHelper, and UpdateEnableAppendMail combines them with the file layout
 * settings.
 */
using System;
using System.Windows;
using Newtonsoft.Json;

namespace SyviZa.ViewModel
{
    public partial class SessionSettings : MVVM.Base_VM
    {
        /// <summary>
        /// Changing the single-file choice can change whether appending mail is possible for plain
        /// text, so the setter also refreshes EnableAppendMail and the session's folder-path-format
        /// state.
        /// </summary>
        public bool ExportAllToASingleFile
        {
            get => _exportAllToASingleFile;
            set
            {
                // The equality guard means writing the current value again does nothing:
                // IsModified stays as it was and no notification is raised.
                if (_exportAllToASingleFile != value)
                {
                    _exportAllToASingleFile = value;
                    IsModified = true;
                    // Both refresh calls run after the field is stored, so they see the new value
                    // rather than the old one.
                    _session.Update_ShowTargetFolderPathFormat();
                    UpdateEnableAppendMail();
                    NotifyPropertyChanged( "ExportAllToASingleFile" );
                }
            }
        }

        /// <summary>
        /// A view-state flag with no IsModified, so toggling it never marks the settings as
        /// changed.
        /// </summary>
        public bool ShowTargetFolderPathFormat
        {
            get => _showTargetFolderPathFormat;
            set
            {
                if (_showTargetFolderPathFormat != value)
                {
                    _showTargetFolderPathFormat = value;
                    NotifyPropertyChanged( "ShowTargetFolderPathFormat" );
                }
            }
        }

        public bool ShowAllowEmbeddedAttachments
        {
            get => _showAllowEmbeddedAttachments;
            set
            {
                if (_showAllowEmbeddedAttachments != value)
                {
                    _showAllowEmbeddedAttachments = value;
                    NotifyPropertyChanged( "ShowAllowEmbeddedAttachments" );
                }
            }
        }

        public bool AllowEmbeddedAttachments
        {
            get => _allowEmbeddedAttachments;
            set
            {
                if (_allowEmbeddedAttachments != value)
                {
                    _allowEmbeddedAttachments = value;
                    IsModified = true;
                    NotifyPropertyChanged( "AllowEmbeddedAttachments" );
                }
            }
        }

        /// <summary>
        /// No backing field: each read asks MailFormatHelper about the current TargetMailFormat, so
        /// the result follows the format at the moment of the read.
        /// </summary>
        public bool CanCreateIndex
        {
            get => MailFormatHelper.CanCreateIndex( TargetMailFormat );
        }

        public bool CanAppendMail
        {
            get => MailFormatHelper.CanAppendMail( TargetMailFormat );
        }

        public bool CreatesMultipleFiles
        {
            get => MailFormatHelper.CreatesMultipleFiles( TargetMailFormat );
        }

        public string NativeDate
        {
            get => _nativeDate;
            set
            {
                // String != compares contents, so assigning an equal string from another source
                // does not mark the settings modified.
                if (_nativeDate != value)
                {
                    _nativeDate = value;
                    IsModified = true;
                    // The date strings are stored exactly as given, and nothing here parses them.
                    // FilterIsOnText is notified because it depends on the filter values.
                    NotifyPropertyChanged( "NativeDate" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public string NativeDateFrom
        {
            get => _nativeDateFrom;
            set
            {
                if (_nativeDateFrom != value)
                {
                    _nativeDateFrom = value;
                    IsModified = true;
                    NotifyPropertyChanged( "NativeDateFrom" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public string NativeDateTo
        {
            get => _nativeDateTo;
            set
            {
                if (_nativeDateTo != value)
                {
                    _nativeDateTo = value;
                    IsModified = true;
                    NotifyPropertyChanged( "NativeDateTo" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public string Date
        {
            get => _date;
            set
            {
                if (_date != value)
                {
                    _date = value;
                    IsModified = true;
                    NotifyPropertyChanged( "Date" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public string DateFrom
        {
            get => _dateFrom;
            set
            {
                if (_dateFrom != value)
                {
                    _dateFrom = value;
                    IsModified = true;
                    NotifyPropertyChanged( "DateFrom" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public string DateTo
        {
            get => _dateTo;
            set
            {
                if (_dateTo != value)
                {
                    _dateTo = value;
                    IsModified = true;
                    NotifyPropertyChanged( "DateTo" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        /// <summary>
        /// The property shares its name with its enum type, so PdfFileStandard inside this class
        /// refers to this member unless the type is qualified.
        /// </summary>
        public PdfFileStandard PdfFileStandard
        {
            get => _pdfFileStandard;
            set
            {
                if (_pdfFileStandard != value)
                {
                    _pdfFileStandard = value;
                    IsModified = true;
                    NotifyPropertyChanged( "PdfFileStandard" );
                }
            }
        }

        public LimitPstFileSize LimitPstFileSize
        {
            get => _limitPstFileSize;
            set
            {
                if (_limitPstFileSize != value)
                {
                    _limitPstFileSize = value;
                    IsModified = true;
                    NotifyPropertyChanged( "LimitPstFileSize" );
                }
            }
        }

        public bool CreateIndex
        {
            get => _createIndex;
            set
            {
                if (_createIndex != value)
                {
                    _createIndex = value;
                    IsModified = true;
                    NotifyPropertyChanged( "CreateIndex" );
                }
            }
        }

        public bool AppendMail
        {
            get => _appendMail;
            set
            {
                if (_appendMail != value)
                {
                    _appendMail = value;
                    IsModified = true;
                    NotifyPropertyChanged( "AppendMail" );
                }
            }
        }

        /// <summary>
        /// Not a persisted setting, so it does not set IsModified. UpdateEnableAppendMail sets it,
        /// and AppendMail itself is left untouched when it turns false.
        /// </summary>
        public bool EnableAppendMail
        {
            get => _enableAppendMail;
            set
            {
                if (_enableAppendMail != value)
                {
                    _enableAppendMail = value;
                    NotifyPropertyChanged( "EnableAppendMail" );
                }
            }
        }

        public bool AddMetadataToHeader
        {
            get => _addMetadataToHeader;
            set
            {
                if (_addMetadataToHeader != value)
                {
                    _addMetadataToHeader = value;
                    IsModified = true;
                    NotifyPropertyChanged( "AddMetadataToHeader" );
                }
            }
        }

        public bool IncludeHiddenFolders
        {
            get => _includeHiddenFolders;
            set
            {
                if (_includeHiddenFolders != value)
                {
                    _includeHiddenFolders = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IncludeHiddenFolders" );
                }
            }
        }

        public bool IncludeUnpurgedFolder
        {
            get => _includeUnpurgedFolder;
            set
            {
                if (_includeUnpurgedFolder != value)
                {
                    _includeUnpurgedFolder = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IncludeUnpurgedFolder" );
                }
            }
        }

        public TargetFolderPathFormat TargetFolderPathFormat
        {
            get => _targetFolderPathFormat;
            set
            {
                if (_targetFolderPathFormat != value)
                {
                    _targetFolderPathFormat = value;
                    IsModified = true;
                    NotifyPropertyChanged( "TargetFolderPathFormat" );
                    // UseTargetFolderPathTemplate is computed from this property, so its change is
                    // announced here instead of from a setter of its own.
                    NotifyPropertyChanged( "UseTargetFolderPathTemplate" );
                    // The readiness check is called directly with null for both arguments, after
                    // the new format is stored and announced.
                    _session.CheckIfReadyToStart( null, null );
                }
            }
        }

        public bool UseTargetFolderPathTemplate
        {
            // True only for the Template format. For example, any other TargetFolderPathFormat
            // value makes this false.
            get => TargetFolderPathFormat == TargetFolderPathFormat.Template;
        }

        public string TargetFolderPathTemplate
        {
            get => _targetFolderPathTemplate;
            set
            {
                if (_targetFolderPathTemplate != value)
                {
                    _targetFolderPathTemplate = value;
                    IsModified = true;
                    NotifyPropertyChanged( "TargetFolderPathTemplate" );
                    // A changed template may make the session ready or not ready to start, so
                    // readiness is rechecked on every real change.
                    _session.CheckIfReadyToStart( null, null );
                }
            }
        }

        public TargetFileNameFormat TargetFileNameFormat
        {
            get => _targetFileNameFormat;
            set
            {
                if (_targetFileNameFormat != value)
                {
                    _targetFileNameFormat = value;
                    IsModified = true;
                    NotifyPropertyChanged( "TargetFileNameFormat" );
                    // Like the folder variant, the template flag is derived and is announced
                    // together with its source.
                    NotifyPropertyChanged( "UseTargetFileNameTemplate" );

                    // For plain text, append availability depends on whether files go to the
                    // target folder, so it is recomputed here.
                    UpdateEnableAppendMail();

                    // The readiness check is skipped before the application has finished
                    // initializing and while a project is loading, so setting the format during
                    // those phases does not trigger it.
                    if (App.IsInitialized && !_session.MainWindow_VM.IsLoadingProject)
                    {
                        _session.CheckIfReadyToStart( null, null );
                    }
                }
            }
        }

        public void Update_Popups()
        {
            // The labels use enum member names. For example, Tokenization true gives
            // TokenizationMode.On.ToString(), the text "On".
            TokenizationLabel = Tokenization ? TokenizationMode.On.ToString() : TokenizationMode.Off.ToString();

            // SmartCaseDetection true maps to the Auto name, and false to Ignore.
            CaseDetectionLabel = SmartCaseDetection ? CaseDetection.Auto.ToString() : CaseDetection.Ignore.ToString();
        }

        /// <summary>
        /// Sets EnableAppendMail from the target format. When the format is None, nothing happens
        /// and the previous value stays.
        /// </summary>
        public void UpdateEnableAppendMail()
        {
            if (TargetMailFormat != MailFormat.None)
            {
                // Formats that cannot append always disable it. For formats that can, only plain
                // text adds further conditions.
                if (CanAppendMail)
                {
                    if (TargetMailFormat == MailFormat.PlainText)
                    {
                        // Example: with PlainText, ExportAllToASingleFile false and a Template
                        // file name format, this gives false. Setting ExportAllToASingleFile to
                        // true makes it true whatever the file name format is.
                        EnableAppendMail = ExportAllToASingleFile || TargetFileNameFormat == TargetFileNameFormat.TargetFolder;
                    }
                    else
                    {
                        EnableAppendMail = true;
                    }
                }
                else
                {
                    EnableAppendMail = false;
                }
            }
        }

        public bool UseTargetFileNameTemplate
        {
            // Read-only and derived, and announced from the TargetFileNameFormat setter.
            get => TargetFileNameFormat == TargetFileNameFormat.Template;
        }

        public string FileNameTemplate
        {
            get => _fileNameTemplate;
            set
            {
                if (_fileNameTemplate != value)
                {
                    _fileNameTemplate = value;
                    IsModified = true;
                    NotifyPropertyChanged( "FileNameTemplate" );
                    // The file name template can affect readiness, so it is rechecked without any
                    // guard.
                    _session.CheckIfReadyToStart( null, null );
                }
            }
        }

        public string ModifierScriptFullName
        {
            get => _modifierScriptFullName;
            set
            {
                if (_modifierScriptFullName != value)
                {
                    _modifierScriptFullName = value;
                    IsModified = true;
                    NotifyPropertyChanged( "ModifierScriptFullName" );

                    // The readiness check is skipped while a license is being set and while the
                    // console is running. The value is still stored and marked modified in those
                    // cases.
                    if (!_session.MainWindow_VM.IsIntoSetLicense && _session.ConsoleStatus != ConsoleStatus.Running)
                    {
                        _session.CheckIfReadyToStart( null, null );
                    }
                }
            }
        }

        public bool SearchAttachments
        {
            get => _searchAttachments;
            set
            {
                if (_searchAttachments != value)
                {
                    _searchAttachments = value;
                    IsModified = true;
                    NotifyPropertyChanged( "SearchAttachments" );
                    // The search scope flags feed FilterIsOnText, so each change announces it as
                    // well.
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public bool SearchInContainers
        {
            get => _searchInContainers;
            set
            {
                if (_searchInContainers != value)
                {
                    _searchInContainers = value;
                    IsModified = true;
                    NotifyPropertyChanged( "SearchInContainers" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public bool SearchFileMetadata
        {
            get => _searchFileMetadata;
            set
            {
                if (_searchFileMetadata != value)
                {
                    _searchFileMetadata = value;
                    IsModified = true;
                    NotifyPropertyChanged( "SearchFileMetadata" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public string FolderList
        {
            get => _folderList;
            set
            {
                if (_folderList != value)
                {
                    _folderList = value;
                    IsModified = true;
                    NotifyPropertyChanged( "FolderList" );
                }
            }
        }

        public string FolderSearch
        {
            get => _folderSearch;
            set
            {
                if (_folderSearch != value)
                {
                    _folderSearch = value;
                    IsModified = true;
                    NotifyPropertyChanged( "FolderSearch" );
                }
            }
        }

        public string FolderSearchCriteria
        {
            get => _folderSearchCriteria;
            set {
                // Line breaks are collapsed first, so a multi-line entry is stored and compared as
                // one line. On Windows, "a\r\nb" becomes "a b", but a lone "\n" is left unchanged.
                // The value must not be null because Replace is called on it.
                value = value.Replace( Environment.NewLine, " " );
                if (_folderSearchCriteria != value)
                {
                    _folderSearchCriteria = value;
                    IsModified = true;
                    NotifyPropertyChanged( "FolderSearchCriteria" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }

                // Runs outside the equality check, so any assignment, even of unchanged text,
                // turns off validation of the folder criteria.
                TurnOffFolderSearchCriteriaValidation();
            }
        }

        public string NativeSearch
        {
            get => _nativeSearch;
            set
            {
                if (_nativeSearch != value)
                {
                    _nativeSearch = value;
                    IsModified = true;
                    NotifyPropertyChanged( "NativeSearch" );
                }
            }
        }

        public string NativeSearchCriteria
        {
            get => _nativeSearchCriteria;
            set
            {
                // The same newline collapsing as for the folder criteria: the value must be
                // non-null and "\r\n" becomes a single space.
                value = value.Replace( Environment.NewLine, " " );
                if (_nativeSearchCriteria != value)
                {
                    _nativeSearchCriteria = value;
                    IsModified = true;
                    NotifyPropertyChanged( "FolderSearchCriteria" );
                    NotifyPropertyChanged( "NativeSearchCriteria" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }

                TurnOffFolderSearchCriteriaValidation();
            }
        }

        public string ItemSearch
        {
            get => _itemSearch;
            set
            {
                if (_itemSearch != value)
                {
                    _itemSearch = value;
                    IsModified = true;
                    NotifyPropertyChanged( "ItemSearch" );
                }
            }
        }

        public string ItemSearchCriteria
        {
            get => _itemSearchCriteria;
            set
            {
                // The same normalization applies to item criteria before they are compared with
                // the stored text.
                value = value.Replace( Environment.NewLine, " " );
                if (_itemSearchCriteria != value)
                {
                    _itemSearchCriteria = value;
                    IsModified = true;
                    NotifyPropertyChanged( "ItemSearchCriteria" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }

                // As with the folder criteria, item validation is turned off on every assignment,
                // whether or not the text changed.
                TurnOffItemSearchCriteriaValidation();
            }
        }

        /// <summary>
        /// A visibility flag only, so it is not marked as a setting change.
        /// </summary>
        public bool ShowMapiOpenRemoteStore
        {
            get => _showMapiOpenRemoteStore;
            set
            {
                if (_showMapiOpenRemoteStore != value)
                {
                    _showMapiOpenRemoteStore = value;
                    NotifyPropertyChanged( "ShowMapiOpenRemoteStore" );
                }
            }
        }

        public bool MapiOpenRemoteStore
        {
            get => _mapiOpenRemoteStore;
            set
            {
                if (_mapiOpenRemoteStore != value)
                {
                    _mapiOpenRemoteStore = value;
                    IsModified = true;
                    NotifyPropertyChanged( "MapiOpenRemoteStore" );
                }
            }
        }

        public bool CollectCloudAttachments
        {
            get => _collectCloudAttachments;
            set
            {
                if (_collectCloudAttachments != value)
                {
                    _collectCloudAttachments = value;
                    IsModified = true;
                    NotifyPropertyChanged( "CollectCloudAttachments" );
                }
            }
        }

        public bool ShowTargetCloudAttachmentLocation
        {
            get => _showTargetCloudAttachmentLocation;
            set
            {
                if (_showTargetCloudAttachmentLocation != value)
                {
                    _showTargetCloudAttachmentLocation = value;
                    NotifyPropertyChanged( "ShowTargetCloudAttachmentLocation" );
                }
            }
        }

        public bool RemoveJournalingEnvelope
        {
            get => _removeJournalingEnvelope;
            set
            {
                if (_removeJournalingEnvelope != value)
                {
                    _removeJournalingEnvelope = value;
                    IsModified = true;
                    NotifyPropertyChanged( "RemoveJournalingEnvelope" );
                }
            }
        }

        /// <summary>
        /// This flag and the other Show* properties here only raise their own notification and
        /// never touch IsModified or the session.
        /// </summary>
        public bool ShowIncludeHiddenFolders
        {
            get => _showIncludeHiddenFolders;
            set
            {
                if (_showIncludeHiddenFolders != value)
                {
                    _showIncludeHiddenFolders = value;
                    NotifyPropertyChanged( "ShowIncludeHiddenFolders" );
                }
            }
        }

        public bool ShowIncludeUnpurgedFolder
        {
            get => _showIncludeUnpurgedFolder;
            set
            {
                if (_showIncludeUnpurgedFolder != value)
                {
                    _showIncludeUnpurgedFolder = value;
                    NotifyPropertyChanged( "ShowIncludeUnpurgedFolder" );
                }
            }
        }

        public bool ShowFolderSearchQuery
        {
            get => _showFolderSearchQuery;
            set
            {
                if (_showFolderSearchQuery != value)
                {
                    _showFolderSearchQuery = value;
                    NotifyPropertyChanged( "ShowFolderSearchQuery" );
                }
            }
        }

        public bool ShowNativeSearchQuery
        {
            get => _showNativeSearchQuery;
            set
            {
                if (_showNativeSearchQuery != value)
                {
                    _showNativeSearchQuery = value;
                    NotifyPropertyChanged( "ShowNativeSearchQuery" );
                }
            }
        }

        public bool ShowNativeFilterSection
        {
            get => _showNativeFilterSection;
            set
            {
                if (_showNativeFilterSection != value)
                {
                    _showNativeFilterSection = value;
                    NotifyPropertyChanged( "ShowNativeFilterSection" );
                }
            }
        }
          
        /// <summary>
        /// Written by Update_ShowWarningNativeFilterSection rather than edited directly, and it is
        /// not persisted.
        /// </summary>
        public bool ShowWarningNativeFilterSection
        {
            get => _showWarningNativeFilterSection;
            set
            {
                if (_showWarningNativeFilterSection != value)
                {
                    _showWarningNativeFilterSection = value;
                    NotifyPropertyChanged( "ShowWarningNativeFilterSection" );
                }
            }
        }

        public bool IsChecked_ProcessAllFolders
        {
            get => _isChecked_ProcessAllFolders;
            set
            {
                if (_isChecked_ProcessAllFolders != value)
                {
                    _isChecked_ProcessAllFolders = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IsChecked_ProcessAllFolders" );
                    NotifyPropertyChanged( "FilterIsOnText" );

                    // The default-state check is skipped while the console is running, so changes
                    // made during a run do not trigger it.
                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                    {
                        _session.CheckIfDefaultState();
                    }
                }
            }
        }

        public bool IsChecked_SelectInFolderTree
        {
            get => _isChecked_SelectInFolderTree;
            set
            {
                if (_isChecked_SelectInFolderTree != value)
                {
                    _isChecked_SelectInFolderTree = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IsChecked_SelectInFolderTree" );
                    NotifyPropertyChanged( "FilterIsOnText" );

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                    {
                        _session.CheckIfDefaultState();
                    }
                }
            }
        }

        public bool IsChecked_FolderSearchQuery
        {
            get => _isChecked_FolderSearchQuery;
            set
            {
                if (_isChecked_FolderSearchQuery != value)
                {
                    _isChecked_FolderSearchQuery = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IsChecked_FolderSearchQuery" );
                    NotifyPropertyChanged( "FilterIsOnText" );

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                    {
                        _session.CheckIfDefaultState();
                    }
                }
            }
        }

        public bool IsChecked_ProcessAll
        {
            get => _isChecked_ProcessAll;
            set
            {
                if (_isChecked_ProcessAll != value)
                {
                    _isChecked_ProcessAll = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IsChecked_ProcessAll" );
                    NotifyPropertyChanged( "FilterIsOnText" );

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                    {
                        _session.CheckIfDefaultState();
                    }
                }
            }
        }

        public bool IsChecked_NativeDateFilter
        {
            get => _isChecked_NativeDateFilter;
            set
            {
                if (_isChecked_NativeDateFilter != value)
                {
                    _isChecked_NativeDateFilter = value;
                    IsModified = true;
                    // The warning is recomputed after the field is stored, because it reads
                    // IsChecked_NativeDateFilter.
                    Update_ShowWarningNativeFilterSection();
                    NotifyPropertyChanged( "IsChecked_NativeDateFilter" );
                    NotifyPropertyChanged( "FilterIsOnText" );

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                    {
                        _session.CheckIfDefaultState();
                    }
                }
            }
        }

        public bool IsChecked_NativeSearchQuery
        {
            get => _isChecked_NativeSearchQuery;
            set
            {
                if (_isChecked_NativeSearchQuery != value)
                {
                    _isChecked_NativeSearchQuery = value;
                    IsModified = true;
                    Update_ShowWarningNativeFilterSection();
                    NotifyPropertyChanged( "IsChecked_NativeSearchQuery" );
                    NotifyPropertyChanged( "FilterIsOnText" );

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                    {
                        _session.CheckIfDefaultState();
                    }
                }
            }
        }

        public void Update_ShowWarningNativeFilterSection()
        {
            // Example: with an IMAP source and either native filter checked, this is true. With an
            // IMAP source and neither checked, or with any non-IMAP source, it is false.
            ShowWarningNativeFilterSection = SourceMailFormat == MailFormat.IMAP && (IsChecked_NativeDateFilter || IsChecked_NativeSearchQuery);
        }

        public bool IsChecked_ProcessAllItems
        {
            get => _isChecked_ProcessAllItems;
            set
            {
                if (_isChecked_ProcessAllItems != value)
                {
                    _isChecked_ProcessAllItems = value;
                    IsModified = true;
                    // ItemSearch is only written when the option turns on. Turning it off leaves
                    // ItemSearch unchanged.
                    if (_isChecked_ProcessAllItems)
                    {
                        // This goes through the ItemSearch setter, so it raises its own
                        // notification and marks the settings modified before this property's
                        // notifications are raised.
                        ItemSearch = "processall";
                    }

                    NotifyPropertyChanged( "IsChecked_ProcessAllItems" );
                    NotifyPropertyChanged( "FilterIsOnText" );

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                    {
                        _session.CheckIfDefaultState();
                    }
                }
            }
        }

        public bool IsChecked_BasicSearch
        {
            get => _isChecked_BasicSearch;
            set
            {
                if (_isChecked_BasicSearch != value)
                {
                    _isChecked_BasicSearch = value;
                    IsModified = true;
                    if (_isChecked_BasicSearch)
                    {
                        // Each of the three item options writes its own fixed ItemSearch string
                        // when checked, so the last one checked decides the stored value.
                        ItemSearch = "itemskip";
                    }

                    NotifyPropertyChanged( "IsChecked_BasicSearch" );
                    NotifyPropertyChanged( "FilterIsOnText" );

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                    {
                        _session.CheckIfDefaultState();
                    }
                }
            }
        }

        public bool IsChecked_ItemSearchQuery
        {
            get => _isChecked_ItemSearchQuery;
            set
            {
                if (_isChecked_ItemSearchQuery != value)
                {
                    _isChecked_ItemSearchQuery = value;
                    IsModified = true;
                    if (_isChecked_ItemSearchQuery)
                    {
                        // As with the other item options, the string is written only on the
                        // transition to checked.
                        ItemSearch = "itemscript";
                    }

                    NotifyPropertyChanged( "IsChecked_ItemSearchQuery" );
                    NotifyPropertyChanged( "FilterIsOnText" );

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                    {
                        _session.CheckIfDefaultState();
                    }
                }
            }
        }

        public bool SkipDuplicates
        {
            get => _skipDuplicates;
            set
            {
                if (_skipDuplicates != value)
                {
                    _skipDuplicates = value;
                    IsModified = true;
                    NotifyPropertyChanged( "SkipDuplicates" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public bool ShowSkipUnpurged
        {
            get => _showSkipUnpurged;
            set
            {
                if (_showSkipUnpurged != value)
                {
                    _showSkipUnpurged = value;
                    NotifyPropertyChanged( "ShowSkipUnpurged" );
                }
            }
        }

        public bool SkipUnpurged
        {
            get => _skipUnpurged;
            set
            {
                if (_skipUnpurged != value)
                {
                    _skipUnpurged = value;
                    IsModified = true;
                    NotifyPropertyChanged( "SkipUnpurged" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public bool IsChecked_NativeAnyDate
        {
            get => _isChecked_NativeAnyDate;
            set
            {
                // While MainWindow_VM.Into_SelectedSessionIndex is true, any write is ignored: the
                // field keeps its value and nothing is notified.
                if (_isChecked_NativeAnyDate != value && !_session.MainWindow_VM.Into_SelectedSessionIndex)
                {
                    _isChecked_NativeAnyDate = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IsChecked_NativeAnyDate" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public bool IsChecked_NativeSpecificDate
        {
            get => _isChecked_NativeSpecificDate;
            set
            {
                if (_isChecked_NativeSpecificDate != value && !_session.MainWindow_VM.Into_SelectedSessionIndex)
                {
                    _isChecked_NativeSpecificDate = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IsChecked_NativeSpecificDate" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public bool IsChecked_NativeDateRange
        {
            get => _isChecked_NativeDateRange;
            set
            {
                if (_isChecked_NativeDateRange != value && !_session.MainWindow_VM.Into_SelectedSessionIndex)
                {
                    _isChecked_NativeDateRange = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IsChecked_NativeDateRange" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public bool IsChecked_AnyDate
        {
            get => _isChecked_AnyDate;
            set
            {
                // The same selection guard as the native date options, so writes are dropped while
                // that flag is set.
                if (_isChecked_AnyDate != value && !_session.MainWindow_VM.Into_SelectedSessionIndex)
                {
                    _isChecked_AnyDate = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IsChecked_AnyDate" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public bool IsChecked_SpecificDate
        {
            get => _isChecked_SpecificDate;
            set
            {
                if (_isChecked_SpecificDate != value && !_session.MainWindow_VM.Into_SelectedSessionIndex)
                {
                    _isChecked_SpecificDate = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IsChecked_SpecificDate" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public bool IsChecked_DateRange
        {
            get => _isChecked_DateRange;
            set
            {
                if (_isChecked_DateRange != value && !_session.MainWindow_VM.Into_SelectedSessionIndex)
                {
                    _isChecked_DateRange = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IsChecked_DateRange" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public bool Tokenization
        {
            get => _tokenization;
            set
            {
                if (_tokenization != value)
                {
                    _tokenization = value;
                    IsModified = true;
                    NotifyPropertyChanged( "Tokenization" );
                }
            }
        }

        /// <summary>
        /// The label is a display string set by Update_Popups and does not affect IsModified.
        /// </summary>
        public string TokenizationLabel
        {
            get => _tokenizationLabel;
            set
            {
                if (_tokenizationLabel != value)
                {
                    _tokenizationLabel = value;
                    NotifyPropertyChanged( "TokenizationLabel" );
                }
            }
        }

        public string SearchListFile
        {
            get => _searchListFile;
            set
            {
                if (_searchListFile != value)
                {
                    _searchListFile = value;
                    IsModified = true;
                    NotifyPropertyChanged( "SearchListFile" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public bool SmartCaseDetection
        {
            get => _smartCaseDetection;
            set
            {
                if (_smartCaseDetection != value)
                {
                    _smartCaseDetection = value;
                    IsModified = true;
                    NotifyPropertyChanged( "SmartCaseDetection" );
                }
            }
        }

        /// <summary>
        /// Like TokenizationLabel, this label is derived from its flag only when Update_Popups
        /// runs, not when SmartCaseDetection changes.
        /// </summary>
        public string CaseDetectionLabel
        {
            get => _caseDetectionLabel;
            set
            {
                if (_caseDetectionLabel != value)
                {
                    _caseDetectionLabel = value;
                    NotifyPropertyChanged( "CaseDetectionLabel" );
                }
            }
        }

        /// <summary>
        /// A nullable bool, so it holds three states: true, false and null. Only code in this class
        /// can set it.
        /// </summary>
        public bool? FolderSearchCriteriaIsValid
        {
            get => _folderFilterIsValid;
            private set
            {
                if (_folderFilterIsValid != value)
                {
                    _folderFilterIsValid = value;
                    NotifyPropertyChanged( "FolderSearchCriteriaIsValid" );
                }
            }
        }

        public bool? ItemSearchCriteriaIsValid
        {
            get => _itemFilterIsValid;
            private set
            {
                if (_itemFilterIsValid != value)
                {
                    _itemFilterIsValid = value;
                    NotifyPropertyChanged( "ItemSearchCriteriaIsValid" );
                }
            }
        }

        /// <summary>
        /// The folder error location has a private setter, while the item error location below it
        /// is publicly settable.
        /// </summary>
        public int FolderSearchCriteriaErrorLocation
        {
            get => _folderFilterErrorLocation;
            private set
            {
                if (_folderFilterErrorLocation != value)
                {
                    _folderFilterErrorLocation = value;
                    NotifyPropertyChanged( "FolderSearchCriteriaErrorLocation" );
                }
            }
        }

        public int ItemSearchCriteriaErrorLocation
        {
            get => _itemFilterErrorLocation;
            set
            {
                if (_itemFilterErrorLocation != value)
                {
                    _itemFilterErrorLocation = value;
                    NotifyPropertyChanged( "ItemSearchCriteriaErrorLocation" );
                }
            }
        }

        public string FolderSearchCriteriaErrorMessage
        {
            get => _folderFilterErrorMessage;
            set
            {
                if (_folderFilterErrorMessage != value)
                {
                    _folderFilterErrorMessage = value;
                    NotifyPropertyChanged( "FolderSearchCriteriaErrorMessage" );
                }
            }
        }

        public string ItemSearchCriteriaErrorMessage
        {
            get => _itemFilterErrorMessage;
            set
            {
                if (_itemFilterErrorMessage != value)
                {
                    _itemFilterErrorMessage = value;
                    NotifyPropertyChanged( "ItemSearchCriteriaErrorMessage" );
                }
            }
        }

        public string ScriptFileFullName
        {
            get => _scriptFileFullName;
            set
            {
                if (_scriptFileFullName != value)
                {
                    _scriptFileFullName = value;
                    IsModified = true;
                    NotifyPropertyChanged( "ScriptFileFullName" );
                    NotifyPropertyChanged( "FilterIsOnText" );

                    // The same guards as ModifierScriptFullName: no readiness check while a
                    // license is being set or the console is running.
                    if (!_session.MainWindow_VM.IsIntoSetLicense && _session.ConsoleStatus != ConsoleStatus.Running)
                    {
                        _session.CheckIfReadyToStart( null, null );
                    }
                }
            }
        }

        public string FieldsFileFullName
        {
            get => _fieldsFileFullName;
            set
            {
                if (_fieldsFileFullName != value)
                {
                    _fieldsFileFullName = value;
                    IsModified = true;
                    NotifyPropertyChanged( "FieldsFileFullName" );
                    // Unlike the script file names, this calls the readiness check on every real
                    // change, with no license or running-console guard.
                    _session.CheckIfReadyToStart( null, null );
                }
            }
        }

        /// <summary>
        /// A persisted setting that does not affect FilterIsOnText. IncrementalProcessing, by
        /// contrast, also announces FilterIsOnText.
        /// </summary>
        public bool SaveIncrementalData
        {
            get => _saveIncrementalData;
            set
            {
                if (_saveIncrementalData != value)
                {
                    _saveIncrementalData = value;
                    IsModified = true;
                    NotifyPropertyChanged( "SaveIncrementalData" );
                }
            }
        }

        public bool IncrementalProcessing
        {
            get => _incrementalProcessing;
            set
            {
                if (_incrementalProcessing != value)
                {
                    _incrementalProcessing = value;
                    IsModified = true;
                    NotifyPropertyChanged( "IncrementalProcessing" );
                    NotifyPropertyChanged( "FilterIsOnText" );
                }
            }
        }

        public bool EnableAiFiltering
        {
            get => _enableAiFiltering;
            set
            {
                if (_enableAiFiltering != value)
                {
                    _enableAiFiltering = value;
                    IsModified = true;
                    NotifyPropertyChanged("EnableAiFiltering");
                }
            }
        }

        /// <summary>
        /// Raises the FilterIsOnText notification without changing any setting or IsModified, for
        /// callers that change state it depends on by other means.
        /// </summary>
        public void Notify_FilterIsOnText()
        {
            NotifyPropertyChanged( "FilterIsOnText" );
        }

        public void PreFillTargetSection()
        {
            // Only an unset format (None) is replaced, so a format the user already chose is kept.
            if (TargetMailFormat == MailFormat.None)
            {
                TargetMailFormat = MailFormat.EML;
            }

            // Assigned unconditionally, so any other folder path format is replaced. If the format
            // actually changes, the setter marks the settings modified and rechecks readiness.
            TargetFolderPathFormat = TargetFolderPathFormat.Template;

            // IsNullOrWhiteSpace treats null, empty and all-blank templates alike. For example, "
            // " is replaced, while an existing "{Folder}" is kept.
            if (string.IsNullOrWhiteSpace( TargetFolderPathTemplate ))
            {
                TargetFolderPathTemplate = "{EmailAccount}";
            }

            // The header metadata option is always turned off here. This marks the settings
            // modified only if it was on.
            AddMetadataToHeader = false;
        }
    }
}
