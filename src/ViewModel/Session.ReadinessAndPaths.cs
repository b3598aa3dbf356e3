/*
 * Validates a session's source and target settings, works out whether the session is ready or in
 * its default state, and exposes status flags, log paths and display switches for data binding.
 * Each CheckIf…AndShowErrors method in this class tests one field, puts a localized message into
 * that field's error-description property, shows it, and sets Status to Error when the check
 * fails; the matching Remove… method clears the message and hides it again.
 * CheckIfSessionIsReadyToStartAndShowErrors first runs CheckIfReadyToStart, which sets Status to
 * Ready or NotReady, and then runs the applicable field checks so that any Error they set
 * overrides it. Most settable properties raise a change notification only when the value actually
 * changes. Several boolean flags are recomputed on every read from Status, SessionSettings or the
 * file system. Cleanup and Reset stop background work and return the session to NotReady.
 */
using System;
using MVVM;
using SyviZa.ViewModel;
using SyviZa.Model;
using System.IO;
using System.Windows;
using SyviZa.Tools;
using Newtonsoft.Json;

namespace SyviZa.ViewModel
{
    public partial class Session: Base_VM
    {
        /// <summary>
        /// Clears the message set by CheckIfTargetCloudAttachmentLocationIsValidAndShowErrors and
        /// collapses its display, so the message and its visibility are always reset together.
        /// </summary>
        public void RemoveTargetCloudAttachmentLocationErrorDescription()
        {
            TargetCloudAttachmentLocationErrorDescription = "";
            TargetCloudAttachmentLocationErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A target token file counts as valid when anything other than the "(None)" placeholder is
        /// chosen; the file itself is not looked up here. Success clears the error but leaves
        /// Status alone, so the Ready or NotReady value set earlier by CheckIfReadyToStart still
        /// holds.
        /// </summary>
        public bool CheckIfTargetOAuthTokenFileIsValidAndShowErrors()
        {
            bool isValid = false;

            if (SessionSettings.TargetOAuthTokenFullFileName == "(None)")
            {
                // If the localized text is missing, the description becomes empty and the
                // visibility block below does nothing. The method still returns false and still
                // sets Status to Error.
                TargetOAuthTokenFileErrorDescription = SyviZa.App.Localized["msgThisFieldCannotBeEmpty"] ?? "";
            }
            else
            {
                RemoveTargetOAuthTokenFileErrorDescription();
                isValid = true;
            }

            // This tests the description rather than isValid. Because the success branch empties
            // the description, the message is shown, and the target settings section opened, only
            // on failure.
            if (!string.IsNullOrEmpty(TargetOAuthTokenFileErrorDescription))
            {
                TargetOAuthTokenFileErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenTargetExpander(false);
            }

            if (!isValid)
            {
                Status = SessionStatus.Error;
            }

            return isValid;
        }

        public void RemoveTargetOAuthTokenFileErrorDescription()
        {
            TargetOAuthTokenFileErrorDescription = "";
            TargetOAuthTokenFileErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Uses the same placeholder test as the token-file check. Here the error is made visible
        /// inside the failing branch, and the target settings section is not opened.
        /// </summary>
        public bool CheckIfTargetImapFileIsValidAndShowErrors()
        {
            bool isValid = false;

            if (SessionSettings.TargetImapFullFileName == "(None)")
            {
                TargetImapFileErrorDescription = SyviZa.App.Localized["msgThisFieldCannotBeEmpty"] ?? "";
                TargetImapFileErrorVisibility = Visibility.Visible;
            }
            else
            {
                RemoveTargetImapFileErrorDescription();
                isValid = true;
            }

            if (!isValid)
            {
                Status = SessionStatus.Error;
            }

            return isValid;
        }

        public void RemoveTargetImapFileErrorDescription()
        {
            TargetImapFileErrorDescription = "";
            TargetImapFileErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The cases are tried from the top, and the first match wins: an empty value, then a value
        /// for which Validator.IsValidFullPath returns false, then a badly formed name. Examples on
        /// Windows: "C:\Mail\archive.pst" passes; "C:\Mail\archive" fails the third case because it
        /// lacks a .pst ending; "C:\Mail\.pst" also fails it, because only the extension follows
        /// the separator. The ending is lower-cased before the test, so "ARCHIVE.PST" is accepted.
        /// </summary>
        public bool CheckIfTargetPstFileIsValidAndShowErrors(string targetMapiPstFile)
        {
            bool isValid = false;

            switch(targetMapiPstFile)
            {
                case "":
                    TargetPstFileErrorDescription = SyviZa.App.Localized["msgThisFieldCannotBeEmpty"] ?? "";
                    break;

                case var x when x != "" && !Validator.IsValidFullPath(x, false):
                    TargetPstFileErrorDescription = SyviZa.App.Localized["msgSpecifiedValueIsIncorrect"] ?? "";
                    break;

                // Rejects a value with no .pst ending, and a value whose last part is a separator
                // followed directly by .pst, which is an extension with no file name.
                case var x when !x.ToLower().EndsWith(".pst") || x.ToLower().EndsWith(Path.DirectorySeparatorChar.ToString() + ".pst"):
                    TargetPstFileErrorDescription = SyviZa.App.Localized["msgSpecifiedValueIsIncorrect"] ?? "";
                    break;

                default:
                    RemoveTargetPstFileErrorDescription();
                    isValid = true;
                    break;

            }

            if (!string.IsNullOrEmpty(TargetPstFileErrorDescription))
            {
                TargetPstFileErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenTargetExpander(false);
            }

            if (!isValid)
            {
                Status = SessionStatus.Error;
            }

            return isValid;
        }

        public void RemoveTargetPstFileErrorDescription()
        {
            TargetPstFileErrorDescription = "";
            TargetPstFileErrorVisibility = Visibility.Collapsed;
        }

        public void RemoveTargetFieldsFileNameErrorDescription()
        {
            TargetFieldsFileNameErrorDescription = "";
            TargetFieldsFileNameErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only an empty template fails; whitespace or any other content is accepted. The message
        /// reuses the msgFileNameTemplateCannotBeEmpty key.
        /// </summary>
        public bool CheckIfTargetFolderNameTemplateIsValidAndShowErrors()
        {
            bool isValid = false;

            if (SessionSettings.TargetFolderPathTemplate == "")
            {
                TargetFolderPathTemplateErrorDescription = SyviZa.App.Localized["msgFileNameTemplateCannotBeEmpty"] ?? "";
            }
            else
            {
                RemoveTargetFolderPathTemplateErrorDescription();
                isValid = true;
            }

            if (!String.IsNullOrEmpty(TargetFolderPathTemplateErrorDescription))
            {
                TargetFolderPathTemplateErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenTargetExpander(false);
            }

            if (!isValid)
            {
                Status = SessionStatus.Error;
            }

            return isValid;
        }

        public void RemoveTargetFolderPathTemplateErrorDescription()
        {
            TargetFolderPathTemplateErrorDescription = "";
            TargetFolderPathTemplateErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Checks SessionSettings.FileNameTemplate with the same empty-only rule. The readiness
        /// check calls it only when the target format creates multiple files and a file name
        /// template is in use.
        /// </summary>
        public bool CheckIfTargetFileNameTemplateIsValidAndShowErrors()
        {
            bool isValid = false;

            if (SessionSettings.FileNameTemplate == "")
            {
                TargetFileNameTemplateErrorDescription = SyviZa.App.Localized["msgFileNameTemplateCannotBeEmpty"] ?? "";
            }
            else
            {
                RemoveTargetFileNameTemplateErrorDescription();
                isValid = true;
            }

            if (!String.IsNullOrEmpty(TargetFileNameTemplateErrorDescription))
            {
                TargetFileNameTemplateErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenTargetExpander(false);
            }

            if (!isValid)
            {
                Status = SessionStatus.Error;
            }

            return isValid;
        }

        public void RemoveTargetFileNameTemplateErrorDescription()
        {
            TargetFileNameTemplateErrorDescription = "";
            TargetFileNameTemplateErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Normalizes the target path before validation. It trims the path and, when the result is
        /// non-empty and ends neither in a directory separator nor in the extension, appends the
        /// extension. Example: " C:\Mail\archive " becomes "C:\Mail\archive.pst", while "C:\Mail\"
        /// is left unchanged for the PST check to reject. For PDF the extension is added only when
        /// everything is exported to a single file; otherwise the location is just trimmed.
        /// </summary>
        public void TryToFixIncorrectFields()
        {
            if (MailFormatHelper.IsPstFormat(SessionSettings.TargetMailFormat))
            {
                // Trim is called without a null check, so TargetPstFile must not be null whenever
                // the target format is PST.
                SessionSettings.TargetPstFile = SessionSettings.TargetPstFile.Trim();
                if (!String.IsNullOrEmpty(SessionSettings.TargetPstFile))
                {
                    if (!SessionSettings.TargetPstFile.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                        !SessionSettings.TargetPstFile.ToLower().EndsWith(".pst"))
                    {
                        SessionSettings.TargetPstFile += ".pst";
                    }
                }
            }
            else if (SessionSettings.TargetMailFormat == MailFormat.PDF)
            {
                // Same precondition: TargetMailLocation must not be null when the target format is
                // PDF.
                SessionSettings.TargetMailLocation = SessionSettings.TargetMailLocation.Trim();
                if (SessionSettings.ExportAllToASingleFile)
                {
                    if (!String.IsNullOrEmpty(SessionSettings.TargetMailLocation))
                    {
                        if (!SessionSettings.TargetMailLocation.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                            !SessionSettings.TargetMailLocation.ToLower().EndsWith(A4MFileManager.PdfFileExt))
                        {
                            SessionSettings.TargetMailLocation += A4MFileManager.PdfFileExt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every applicable check runs even after an earlier one fails, because each result is
        /// stored in validationSucceeded before it is combined. Writing isValid &amp;&amp; Check…()
        /// instead would short-circuit, skip the later checks and leave their errors unshown. A
        /// check that does not apply to the chosen format or options counts as true.
        /// </summary>
        public bool CheckIfSessionIsReadyToStartAndShowErrors()
        {
            // This must run first. It sets Status to Ready or NotReady, and only the Error
            // assignments made by the checks below can override that; running it last would wipe
            // out the Error status.
            CheckIfReadyToStart();

            bool isValid = true;

            // Check if the Name field is valid
            bool validationSucceeded = CheckIfSessionNameIsValidAndShowErrors();
            isValid = isValid && validationSucceeded;

            // Check if the source mail format is valid
            validationSucceeded = CheckIfSourceMailFormatIsValidAndShowErrors();
            isValid = isValid && validationSucceeded;

            // Check if the source location is valid
            validationSucceeded = true;
            // NeedsLocation is called with true for the source side and with false for the target
            // side.
            if (MailFormatHelper.NeedsLocation(SessionSettings.SourceMailFormat, true))
            {
                validationSucceeded = CheckIfSourceMailLocationIsValidAndShowErrors(SessionSettings.SourceMailLocation);
            }
            isValid = isValid && validationSucceeded;

            // Check if the source OAuth token file is valid
            validationSucceeded = true;
            if (MailFormatHelper.NeedsOAuthTokenFile(SessionSettings.SourceMailFormat))
            {
                validationSucceeded = CheckIfSourceOAuthTokenFileIsValidAndShowErrors();
            }
            isValid = isValid && validationSucceeded;

            // Check if the source IMAP file is valid
            validationSucceeded = true;
            if (MailFormatHelper.NeedsImapFile(SessionSettings.SourceMailFormat))
            {
                validationSucceeded = CheckIfSourceIMAPFileIsValidAndShowErrors();
            }
            isValid = isValid && validationSucceeded;

            // Check if the target mail format is valid
            validationSucceeded = CheckIfTargetMailFormatIsValidAndShowErrors();
            isValid = isValid && validationSucceeded;

            // Check if the target OAuth token file is valid
            validationSucceeded = true;
            if (MailFormatHelper.NeedsOAuthTokenFile(SessionSettings.TargetMailFormat))
            {
                validationSucceeded = CheckIfTargetOAuthTokenFileIsValidAndShowErrors();
            }
            isValid = isValid && validationSucceeded;

            // Check if the target IMAP file is valid
            validationSucceeded = true;
            if (MailFormatHelper.NeedsImapFile(SessionSettings.TargetMailFormat))
            {
                validationSucceeded = CheckIfTargetImapFileIsValidAndShowErrors();
            }
            isValid = isValid && validationSucceeded;

            // Check if the target location is valid
            validationSucceeded = true;
            // A format that needs a location is checked as a location. The PST file check applies
            // only when no location is needed, so a format that matches both gets only the
            // location check.
            if (MailFormatHelper.NeedsLocation(SessionSettings.TargetMailFormat, false))
            {
                validationSucceeded = CheckIfTargetMailLocationIsValidAndShowErrors(SessionSettings.TargetMailLocation);
            }
            else if (MailFormatHelper.IsPstFormat(SessionSettings.TargetMailFormat))
            {
                validationSucceeded = CheckIfTargetPstFileIsValidAndShowErrors(SessionSettings.TargetPstFile);
            }
            isValid = isValid && validationSucceeded;

            // Check cloud attachment location
            validationSucceeded = CheckIfTargetCloudAttachmentLocationIsValidAndShowErrors(SessionSettings.TargetCloudAttachmentLocation);
            isValid = isValid && validationSucceeded;

            validationSucceeded = true;
            if (SessionSettings.UseTargetFolderPathTemplate)
            {
                // Check if the target folder name template is valid
                validationSucceeded = CheckIfTargetFolderNameTemplateIsValidAndShowErrors();
            }
            isValid = isValid && validationSucceeded;


            // Check if the target file name template is valid
            validationSucceeded = true;
            if (MailFormatHelper.CreatesMultipleFiles(SessionSettings.TargetMailFormat))
            {
                if (SessionSettings.UseTargetFileNameTemplate)
                {
                    validationSucceeded = CheckIfTargetFileNameTemplateIsValidAndShowErrors();
                }
            }
            isValid = isValid && validationSucceeded;

            // Check if the date is valid
            validationSucceeded = true;
            // Both date checks apply only when basic search is on, and each one runs regardless of
            // the other's result.
            if (SessionSettings.IsChecked_BasicSearch)
            {
                validationSucceeded = CheckIfDateIsValidAndShowErrors();
            }
            isValid = isValid && validationSucceeded;

            // Check if the "date to" is valid
            validationSucceeded = true;
            if (SessionSettings.IsChecked_BasicSearch)
            {
                validationSucceeded = CheckIfDateToIsValidAndShowErrors();
            }
            isValid = isValid && validationSucceeded;

            return isValid;
        }

        /// <summary>
        /// Derives Ready or NotReady from the settings without showing any errors. The optional
        /// locations let a caller test a value that is not yet stored in SessionSettings; null
        /// means the stored value is used. An empty string passed in is used as it is, so it counts
        /// as a missing location. Whenever SessionSettings is set, any current status, including
        /// Error or a finished-run status, is overwritten.
        /// </summary>
        public void CheckIfReadyToStart(string sourceMailLocation = null, string targetMailLocation= null)
        {
            if (SessionSettings != null)
            {
                if (sourceMailLocation == null)
                {
                    sourceMailLocation = SessionSettings.SourceMailLocation;
                }

                if (targetMailLocation == null)
                {
                    targetMailLocation = SessionSettings.TargetMailLocation;
                }

                MailFormat format = SessionSettings.SourceMailFormat;
                // Built by plain concatenation of folder, separator and file name; IsGoogleFormat
                // receives this path together with the source format.
                String a4mImapPath = App.ImapFilesFolderPath + Path.DirectorySeparatorChar + SessionSettings.SourceImapFullFileName;

                bool isGoogleFormat = MailFormatHelper.IsGoogleFormat(format, a4mImapPath);

                // Any single true clause makes the session NotReady. "(None)" marks an unselected
                // token file, IMAP file or MAPI profile, and an empty string marks a missing
                // location, PST file or template. A Google source combined with a target that
                // IsGoogleCompatibleTargetFormat rejects also blocks the start. Templates are
                // tested here through TargetFolderPathFormat and TargetFileNameFormat, while the
                // error checks are chosen by the UseTarget… flags.
                if (SessionSettings.SourceMailFormat == MailFormat.None ||
                    (MailFormatHelper.NeedsOAuthTokenFile(SessionSettings.SourceMailFormat) && SessionSettings.SourceOAuthTokenFullFileName == "(None)") ||
                    (MailFormatHelper.NeedsImapFile(SessionSettings.SourceMailFormat) && SessionSettings.SourceImapFullFileName == "(None)") ||
                    (SessionSettings.SourceMailFormat == MailFormat.MAPI && SessionSettings.SourceMapiProfile == "(None)") ||
                    (MailFormatHelper.NeedsLocation(SessionSettings.SourceMailFormat, true) && sourceMailLocation == "") ||
                    SessionSettings.TargetMailFormat == MailFormat.None ||
                    (MailFormatHelper.NeedsOAuthTokenFile(SessionSettings.TargetMailFormat) && SessionSettings.TargetOAuthTokenFullFileName == "(None)") ||
                    (MailFormatHelper.NeedsImapFile(SessionSettings.TargetMailFormat) && SessionSettings.TargetImapFullFileName == "(None)") ||
                    (MailFormatHelper.NeedsLocation(SessionSettings.TargetMailFormat, false) && targetMailLocation == "") ||
                    (isGoogleFormat && !MailFormatHelper.IsGoogleCompatibleTargetFormat(SessionSettings.TargetMailFormat)) ||
                    (MailFormatHelper.IsPstFormat(SessionSettings.TargetMailFormat) && SessionSettings.TargetPstFile == "") ||
                    (SessionSettings.TargetFolderPathFormat == TargetFolderPathFormat.Template && SessionSettings.TargetFolderPathTemplate == "") ||
                    (MailFormatHelper.CreatesMultipleFiles(SessionSettings.TargetMailFormat) &&
                     SessionSettings.TargetFileNameFormat == TargetFileNameFormat.Template && SessionSettings.FileNameTemplate == ""))
                {
                    Status = SessionStatus.NotReady;
                }
                else
                {
                    Status = SessionStatus.Ready;
                }

                // "Reset" the Session
                ResetProgressInfo();

                // Progress is saved only after the application is initialized and never while a
                // project is loading, so loading sessions does not rewrite their progress files.
                if (App.IsInitialized && !_mainWindow_VM.IsLoadingProject)
                {
                    SaveProgressIniFile(true);
                }

                // These properties are computed from Status and the run state, so they are
                // announced here, where Status may have changed.
                NotifyPropertyChanged("IsNotReady");
                NotifyPropertyChanged("FullStatus");
                NotifyPropertyChanged("ErrorLogPageLink");
            }

            // Runs even when SessionSettings is null; that case counts as the default state.
            CheckIfDefaultState();
        }

        public bool IsNotReady
        {
            get
            {
                return (Status == SessionStatus.NotReady);
            }
        }

        /// <summary>
        /// Lists the statuses from which a run can be started: Ready, Paused and the finished or
        /// failed states. NotReady, Error, Unsaved, Waiting, Initializing, Processing and Stopping
        /// are not runnable.
        /// </summary>
        public bool IsRunnable
        {
            get
            {
                return (
                        Status == SessionStatus.Ready
                        || Status == SessionStatus.Paused
                        || Status == SessionStatus.Stopped
                        || Status == SessionStatus.Successful
                        || Status == SessionStatus.FailedAtStart
                        || Status == SessionStatus.Failed
                        || Status == SessionStatus.CompletedWithIssues
                        || Status == SessionStatus.Aborted
                        );
            }
        }

        /// <summary>
        /// The session counts as default only while both formats are None, all folders and items
        /// are selected, and no script is chosen. A null SessionSettings also counts as default.
        /// The session-item UI is refreshed in every case.
        /// </summary>
        public void CheckIfDefaultState()
        {
            if (SessionSettings != null)
            {
                if (SessionSettings.SourceMailFormat != MailFormat.None || SessionSettings.TargetMailFormat != MailFormat.None
                    || SessionSettings.IsChecked_ProcessAllFolders == false || SessionSettings.IsChecked_ProcessAllItems == false
                    || SessionSettings.ScriptFileFullName != "(None)")
                {
                    IsDefaultState = false;
                }
                else
                {
                    IsDefaultState = true;
                }
            }
            else
            {
                IsDefaultState = true;
            }

            UpdateUI_SessionItems();
        }

        /// <summary>
        /// Raises IsDefaultState only on an actual change, so repeated CheckIfDefaultState calls
        /// that give the same result do not rebind it. The session items are refreshed anyway.
        /// </summary>
        public bool IsDefaultState
        {
            get
            {
                return (_isDefaultState);
            }
            set
            {
                if (_isDefaultState != value)
                {
                    _isDefaultState = value;
                    NotifyPropertyChanged("IsDefaultState");
                }
            }
        }

        /// <summary>
        /// Tests only the source prerequisites, in the order location, token file, IMAP file, and
        /// returns false at the first one that is missing. Unlike CheckIfReadyToStart this has no
        /// null check, so SessionSettings must be set before calling.
        /// </summary>
        public bool CheckIfFolderTreeCanBeLoaded()
        {
            if (MailFormatHelper.NeedsLocation(SessionSettings.SourceMailFormat, true) && (SessionSettings.SourceMailLocation == ""))
            {
                return (false);
            }

            if (MailFormatHelper.NeedsOAuthTokenFile(SessionSettings.SourceMailFormat) && (SessionSettings.SourceOAuthTokenFullFileName == "(None)"))
            {
                return (false);
            }

            if (MailFormatHelper.NeedsImapFile(SessionSettings.SourceMailFormat) && (SessionSettings.SourceImapFullFileName == "(None)"))
            {
                return (false);
            }

            return (true);
        }

        public bool HasError
        {
            get
            {
                return (Status == SessionStatus.Error);
            }
        }

        public bool IsUnsaved
        {
            get
            {
                return (Status == SessionStatus.Unsaved);
            }
        }

        public bool IsReady
        {
            get
            {
                return (Status == SessionStatus.Ready);
            }
        }

        public bool IsWaiting
        {
            get
            {
                return (Status == SessionStatus.Waiting);
            }
        }

        public bool IsInitializing
        {
            get
            {
                return (Status == SessionStatus.Initializing);
            }
        }

        public bool IsProcessing
        {
            get
            {
                return (Status == SessionStatus.Processing);
            }
        }

        public bool IsPaused
        {
            get
            {
                return (Status == SessionStatus.Paused);
            }
        }

        public bool IsStopping
        {
            get
            {
                return (Status == SessionStatus.Stopping);
            }
        }

        public bool IsStopped
        {
            get
            {
                return (Status == SessionStatus.Stopped);
            }
        }

        public bool IsAborted
        {
            get
            {
                return (Status == SessionStatus.Aborted);
            }
        }

        public bool IsSuccessful
        {
            get
            {
                return (Status == SessionStatus.Successful);
            }
        }

        public bool HasCompletedWithIssues
        {
            get
            {
                return (Status == SessionStatus.CompletedWithIssues);
            }
        }
        
        /// <summary>
        /// Paused counts as running but not as active; IsActive covers only Initializing and
        /// Processing.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return (IsInitializing || IsProcessing || IsPaused);
            }
        }
        
        public bool IsActive
        {
            get
            {
                return (IsInitializing || IsProcessing);
            }
        }

        public bool HasFailed
        {
            get
            {
                return (Status == SessionStatus.FailedAtStart || Status == SessionStatus.Failed);
            }
        }

        public bool IsConsoleRunning
        {
            get
            {
                return (ConsoleStatus == ConsoleStatus.Running);
            }
        }

        /// <summary>
        /// True while the console run is on and Status is not Stopping.
        /// </summary>
        public bool IsStrictRunning
        {
            get
            {
                return (IsConsoleRunning && !IsStopping);
            }
        }

        /// <summary>
        /// This property and the other source and target folder-tree message, visibility and ZIndex
        /// properties below raise their notification only when the new value differs.
        /// </summary>
        public string SourceFolderTreeMessage
        {
            get
            {
                return _sourceFolderTreeMessage;
            }
            set
            {
                if (_sourceFolderTreeMessage != value)
                {
                    _sourceFolderTreeMessage = value;
                    NotifyPropertyChanged("SourceFolderTreeMessage");
                }
            }
        }

        public Visibility SourceFolderTreeMessageVisibility
        {
            get
            {
                return _sourceFolderTreeMessageVisibility;
            }
            set
            {
                if (_sourceFolderTreeMessageVisibility != value)
                {
                    _sourceFolderTreeMessageVisibility = value;
                    NotifyPropertyChanged("SourceFolderTreeMessageVisibility");
                }
            }
        }

        public int SourceFolderTreeMessageZIndex
        {
            get
            {
                return _sourceFolderTreeMessageZIndex;
            }
            set
            {
                if (_sourceFolderTreeMessageZIndex != value)
                {
                    _sourceFolderTreeMessageZIndex = value;
                    NotifyPropertyChanged("SourceFolderTreeMessageZIndex");
                }
            }
        }

        public Visibility DummySourceFolderTreeVisibility
        {
            get
            {
                return (_dummySourceFolderTreeVisibility);
            }
            set
            {
                if (_dummySourceFolderTreeVisibility != value)
                {
                    _dummySourceFolderTreeVisibility = value;
                    NotifyPropertyChanged("DummySourceFolderTreeVisibility");
                }
            }
        }

        public string TargetFolderTreeMessage
        {
            get
            {
                return _targetFolderTreeMessage;
            }
            set
            {
                if (_targetFolderTreeMessage != value)
                {
                    _targetFolderTreeMessage = value;
                    NotifyPropertyChanged("TargetFolderTreeMessage");
                }
            }
        }

        public Visibility TargetFolderTreeMessageVisibility
        {
            get
            {
                return _targetFolderTreeMessageVisibility;
            }
            set
            {
                if (_targetFolderTreeMessageVisibility != value)
                {
                    _targetFolderTreeMessageVisibility = value;
                    NotifyPropertyChanged("TargetFolderTreeMessageVisibility");
                }
            }
        }

        public int TargetFolderTreeMessageZIndex
        {
            get
            {
                return _targetFolderTreeMessageZIndex;
            }
            set
            {
                if (_targetFolderTreeMessageZIndex != value)
                {
                    _targetFolderTreeMessageZIndex = value;
                    NotifyPropertyChanged("TargetFolderTreeMessageZIndex");
                }
            }
        }

        public string SettingsFilePath
        {
            get
            {
                return _settingsFilePath;
            }
            set
            {
                if (_settingsFilePath != value)
                {
                    _settingsFilePath = value;
                    NotifyPropertyChanged("SettingsFilePath");
                }
            }
        }

        public string ProgressFilePath
        {
            get
            {
                return _progressFilePath;
            }
            set
            {
                if (_progressFilePath != value)
                {
                    _progressFilePath = value;
                    NotifyPropertyChanged("ProgressFilePath");
                }
            }
        }

        /// <summary>
        /// Backed by DisplayProgressLogFilePath, whose setter is private. A change raises both
        /// property names and recomputes whether the log hyperlink is shown.
        /// </summary>
        public string ProgressLogFilePath
        {
            get
            {
                return DisplayProgressLogFilePath;
            }
            set
            {
                if (DisplayProgressLogFilePath != value)
                {
                    DisplayProgressLogFilePath = value;
                    NotifyPropertyChanged("ProgressLogFilePath");
                    NotifyPropertyChanged("DisplayProgressLogFilePath");
                    Update_ShowHyperlinkProgressLogFilePath();
                }
            }
        }

        /// <summary>
        /// Also announces ShowSourceImapLogFileSection, because that getter checks this path on
        /// disk.
        /// </summary>
        public string SourceImapLogFilePath
        {
            get
            {
                return DisplaySourceImapLogFilePath;
            }
            set
            {
                if (DisplaySourceImapLogFilePath != value)
                {
                    DisplaySourceImapLogFilePath = value;
                    NotifyPropertyChanged("SourceImapLogFilePath");
                    NotifyPropertyChanged("DisplaySourceImapLogFilePath");
                    NotifyPropertyChanged("ShowSourceImapLogFileSection");
                }
            }
        }

        public string TargetImapLogFilePath
        {
            get
            {
                return DisplayTargetImapLogFilePath;
            }
            set
            {
                if (DisplayTargetImapLogFilePath != value)
                {
                    DisplayTargetImapLogFilePath = value;
                    NotifyPropertyChanged("TargetImapLogFilePath");
                    NotifyPropertyChanged("DisplayTargetImapLogFilePath");
                    NotifyPropertyChanged("ShowTargetImapLogFileSection");
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as ProgressLogFilePath, but refreshes the error-log hyperlink
        /// instead.
        /// </summary>
        public string ErrorLogFilePath
        {
            get
            {
                return DisplayErrorLogFilePath;
            }
            set
            {
                if (DisplayErrorLogFilePath != value)
                {
                    DisplayErrorLogFilePath = value;
                    NotifyPropertyChanged("ErrorLogFilePath");
                    NotifyPropertyChanged("DisplayErrorLogFilePath");
                    Update_ShowHyperlinkErrorLogFilePath();
                }
            }
        }


        /// <summary>
        /// Has a private setter; ProgressLogFilePath assigns it and raises its notification.
        /// </summary>
        public string DisplayProgressLogFilePath { get; private set; }

        public bool ShowHyperlinkProgressLogFilePath
        {
            get
            {
                return (_showHyperlinkProgressLogFilePath);
            }
            set
            {
                if (_showHyperlinkProgressLogFilePath != value)
                {
                    _showHyperlinkProgressLogFilePath = value;
                    NotifyPropertyChanged("ShowHyperlinkProgressLogFilePath");
                }
            }
        }

        /// <summary>
        /// The flag is stored, not recomputed on read, so this must be called whenever the progress
        /// log path changes or the log is deleted.
        /// </summary>
        public void Update_ShowHyperlinkProgressLogFilePath()
        {
            ShowHyperlinkProgressLogFilePath = IsProgressLogUpToDate();
        }

        /// <summary>
        /// The log counts as up to date when its last write time is equal to or later than the
        /// settings file's. Example: settings saved at 10:00 and log written at 10:05 gives true;
        /// saving the settings again at 10:10 makes it false until the log is rewritten. A missing
        /// log gives false. For a missing file, File.GetLastWriteTime returns a fixed early date,
        /// so if SettingsFilePath does not exist, an existing log counts as up to date.
        /// </summary>
        public bool IsProgressLogUpToDate()
        {
            bool upToDate = false;

            // The progress log should be newer than the settings file
            if (File.Exists(DisplayProgressLogFilePath))
            {
                DateTime settingsFileDateTime = File.GetLastWriteTime(SettingsFilePath);
                DateTime progressLogFileDateTime = File.GetLastWriteTime(ProgressLogFilePath);
                if (settingsFileDateTime <= progressLogFileDateTime)
                {
                    upToDate = true;
                }
            }

            return (upToDate);
        }


        public string DisplaySourceImapLogFilePath { get; private set; }
        /// <summary>
        /// Evaluated on every read against the file system; bindings re-read it through the
        /// notification raised by the SourceImapLogFilePath setter.
        /// </summary>
        public bool ShowSourceImapLogFileSection
        {
            get
            {
                return (SessionSettings.SourceMailFormat == MailFormat.IMAP && File.Exists(DisplaySourceImapLogFilePath));
            }
        }


        public string DisplayTargetImapLogFilePath { get; private set; }
        /// <summary>
        /// Uses TargetImapLogFilePath, which returns the same backing value as
        /// DisplayTargetImapLogFilePath.
        /// </summary>
        public bool ShowTargetImapLogFileSection
        {
            get
            {
                return (SessionSettings.TargetMailFormat == MailFormat.IMAP && File.Exists(TargetImapLogFilePath));
            }
        }


        /// <summary>
        /// Computed on every read from the settings and the file system. Nothing is raised when the
        /// file or folder appears, so callers use Notify_ShowOpenTargetSection to make bindings
        /// re-read it.
        /// </summary>
        public bool ShowOpenTargetSection
        {
            get
            {
                return (
                        MailFormatHelper.AcceptsLocalTargetLocation(SessionSettings.TargetMailFormat) &&
                        !String.IsNullOrEmpty(SessionSettings.TargetMailLocationLink) &&
                        (File.Exists(SessionSettings.TargetMailLocationLink) || Directory.Exists(SessionSettings.TargetMailLocationLink))
                       );
            }
        }

        public void Notify_ShowOpenTargetSection()
        {
            NotifyPropertyChanged("ShowOpenTargetSection");
        }


        /// <summary>
        /// Shown while the session is running (paused included) or stopped, and never for a Gmail
        /// source.
        /// </summary>
        public bool ShowProgressCurrentFolder
        {
            get
            {
                return ((IsRunning || IsStopped) && SessionSettings.SourceMailFormat != MailFormat.Gmail);
            }
        }


        public string DisplayErrorLogFilePath { get; private set; }

        public bool ShowHyperlinkErrorLogFilePath
        {
            get
            {
                return (_showHyperlinkErrorLogFilePath);
            }
            set
            {
                if (_showHyperlinkErrorLogFilePath != value)
                {
                    _showHyperlinkErrorLogFilePath = value;
                    NotifyPropertyChanged("ShowHyperlinkErrorLogFilePath");
                }
            }
        }

        public void Update_ShowHyperlinkErrorLogFilePath()
        {
            ShowHyperlinkErrorLogFilePath = IsErrorLogUpToDate();
        }

        /// <summary>
        /// During a run with instant activation enabled, once an error has occurred the log is
        /// treated as up to date without touching the disk. Otherwise it uses the same timestamp
        /// comparison as IsProgressLogUpToDate.
        /// </summary>
        public bool IsErrorLogUpToDate()
        {
            if (App.ErrorLogTabInstantActivationEnabled && _errorOccurredDuringRun)
            {
                // avoid calling File.Exists() during a run
                return (true);
            }

            bool upToDate = false;

            // The error log should be newer than the settings file
            if (File.Exists(DisplayErrorLogFilePath))
            {
                DateTime settingsFileDateTime = File.GetLastWriteTime(SettingsFilePath);
                DateTime errorLogFileDateTime = File.GetLastWriteTime(ErrorLogFilePath);
                if (settingsFileDateTime <= errorLogFileDateTime)
                {
                    upToDate = true;
                }
            }

            return (upToDate);
        }


        /// <summary>
        /// A stored flag, unlike ShowOpenTargetSection, which is computed on every read.
        /// </summary>
        public bool ShowOpenTargetLocation
        {
            get
            {
                return (_showOpenTargetLocation);
            }
            set
            {
                if (_showOpenTargetLocation != value)
                {
                    _showOpenTargetLocation = value;
                    NotifyPropertyChanged("ShowOpenTargetLocation");
                }
            }
        }

        public bool EnableOpenTargetLocation
        {
            get
            {
                return (_enableOpenTargetLocation);
            }
            set
            {
                if (_enableOpenTargetLocation != value)
                {
                    _enableOpenTargetLocation = value;
                    NotifyPropertyChanged("EnableOpenTargetLocation");
                }
            }
        }

        /// <summary>
        /// Raises the notification without changing _showOpenTargetLocation, so bindings re-read
        /// the current value.
        /// </summary>
        public void Notify_ShowOpenTargetLocation()
        {
            NotifyPropertyChanged("ShowOpenTargetLocation");
        }

        /// <summary>
        /// Detaches the session from the project-settings event, because the publisher's delegate
        /// holds a reference to this session and would otherwise keep calling its handler. Each
        /// background worker that exists is then only flagged to stop; the method does not wait for
        /// any of them to finish.
        /// </summary>
        public void Cleanup()
        {
            ProjectSettings_VM.Get().ProjectFolderPath_Updated -= ProjectSettings_ProjectFolderPath_Updated;

            if (_BackgroundWorker_SaveSessionIniFile != null)
            {
                _BackgroundWorker_SaveSessionIniFile.StopProcess = true;
            }

            if (_BackgroundWorker_BuildSourceFolderTree != null)
            {
                _BackgroundWorker_BuildSourceFolderTree.StopProcess = true;
            }

            if (_BackgroundWorker_BuildTargetFolderTree != null)
            {
                _BackgroundWorker_BuildTargetFolderTree.StopProcess = true;
            }

            if (_BackgroundWorker_BuildSourceNamespaceList != null)
            {
                _BackgroundWorker_BuildSourceNamespaceList.StopProcess = true;
            }

            if (_BackgroundWorker_BuildTargetNamespaceList != null)
            {
                _BackgroundWorker_BuildTargetNamespaceList.StopProcess = true;
            }
            
            if (_BackgroundWorker_BuildSourceMapiProfileList != null)
            {
                _BackgroundWorker_BuildSourceMapiProfileList.StopProcess = true;
            }

            if (_BackgroundWorker_BuildTargetMapiProfileList != null)
            {
                _BackgroundWorker_BuildTargetMapiProfileList.StopProcess = true;
            }

            if (_BackgroundWorker_BuildSourceMapiStoreList != null)
            {
                _BackgroundWorker_BuildSourceMapiStoreList.StopProcess = true;
            }

            if (_BackgroundWorker_BuildTargetMapiStoreList != null)
            {
                _BackgroundWorker_BuildTargetMapiStoreList.StopProcess = true;
            }
        }

        /// <summary>
        /// Does nothing while IsRunning is true, which includes initializing, processing and
        /// paused. Otherwise it deletes the logs, rebuilds the file paths from _projectFolderPath
        /// and _name, resets the settings and progress, and leaves Status at NotReady.
        /// </summary>
        public void Reset()
        {
            if (IsRunning == false)
            {
                #region Delete the logs
                // One try block covers both deletions. If deleting the progress log throws, the
                // error log is not deleted, its notifications are skipped, and the exception is
                // discarded.
                try
                {
                    if (!String.IsNullOrEmpty(ProgressLogFilePath))
                    {
                        File.Delete(ProgressLogFilePath);
                        // The path has not changed, so its setter would raise nothing. The
                        // notifications are raised directly instead, and the hyperlink flag is
                        // recomputed, which gives false now that the file is gone.
                        NotifyPropertyChanged("ProgressLogFilePath");
                        NotifyPropertyChanged("DisplayProgressLogFilePath");
                        Update_ShowHyperlinkProgressLogFilePath();
                    }

                    if (!String.IsNullOrEmpty(ErrorLogFilePath))
                    {
                        File.Delete(ErrorLogFilePath);
                        NotifyPropertyChanged("ErrorLogFilePath");
                        NotifyPropertyChanged("DisplayErrorLogFilePath");
                        Update_ShowHyperlinkErrorLogFilePath();
                    }
                }
                catch (Exception)
                {
                }
                #endregion

                if (_mainWindow_VM.IsSessionSettingsPageSelected == false)
                {
                    _mainWindow_VM.LoadSessionSettingsPage();
                }

                // "Reset" settings of the Session
                SettingsFilePath = Path.Combine(_projectFolderPath, _name + App.SettingsIniExt);
                // The progress file goes in a Logs subfolder of the project folder. The logs go
                // under App.LogsFolderPath with its <SessionName> placeholder replaced by the
                // session name; for example, the name Weekly turns a\<SessionName>\b into
                // a\Weekly\b.
                ProgressFilePath = Path.Combine(_projectFolderPath, "Logs", _name + App.ProgressIniExt); 
                String logsPath = App.LogsFolderPath.Replace("<SessionName>", _name);
                // Assigning through the public setters raises their notifications and refreshes
                // the hyperlink flags whenever the new path differs from the old one.
                ProgressLogFilePath = Path.Combine(logsPath, App.ProgressLogName);
                ErrorLogFilePath = Path.Combine(logsPath, App.ErrorLogName);
                SessionSettings.Reset();

                // "Reset" progress information of the Session
                ResetProgressInfo();
             
                // Set directly rather than through CheckIfReadyToStart, so the session stays
                // NotReady until readiness is checked again.
                Status = SessionStatus.NotReady;
            }
        }
    }
}
