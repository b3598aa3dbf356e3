/*
 * Keeps a mail session's view state in step with its settings, the license configuration and the
 * file system, and checks each user-editable field before the session can run. The Update methods
 * read the license's ConfigDictionary and set Show flags and the target folder path format on the
 * shared _sessionSettings object. The dictionary's keys are dotted paths with the dots stripped.
 * Renaming goes through the Name setter, which moves the session folder and settings file,
 * recomputes every derived file path, then saves the project file. Each CheckIf...AndShowErrors
 * method fills an error description, shows it, opens the matching settings expander and sets
 * Status to Error on failure, but never resets Status on success. Status-derived text properties
 * are computed on read, which is why the Status setter raises change notifications for all of
 * them.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MVVM;
using SyviZa.Model;
using SyviZa.Tools;

namespace SyviZa.ViewModel
{
    public partial class Session : Base_VM
    {
        /// <summary>
        /// Rebuilds only the target IMAP log path from the current _name, using the same formula as
        /// UpdateSessionPaths. The "&lt;SessionName&gt;" placeholder in App.LogsFolderPath is
        /// replaced by the name, a separator is appended, and the IMAP file name's extension is
        /// swapped for ".log". For example, session "S1" with target IMAP file "acct.x" gives the
        /// S1 logs folder plus "acct.log".
        /// </summary>
        public void UpdateTargetImapLogFilePath()
        {
            string sessionSettingsName = _name;
            string logsFolderPath = App.LogsFolderPath.Replace("<SessionName>", sessionSettingsName);
            // The separator is appended by hand because the next step joins with string
            // concatenation rather than Path.Combine; without it the folder name and the file name
            // would run together.
            logsFolderPath = logsFolderPath + Path.DirectorySeparatorChar;
            TargetImapLogFilePath = Path.ChangeExtension(logsFolderPath +
                        this.SessionSettings.TargetImapFullFileName, ".log");
        }

        /// <summary>
        /// Delegates to the settings object; unlike its neighbours it passes no license dictionary.
        /// </summary>
        public void Update_ShowTargetFolderPathFormat()
        {
            _sessionSettings.Update_ShowTargetFolderPathFormat();
        }

        /// <summary>
        /// Replaces the current target folder path format with the license's default when the
        /// license marks the current format as unavailable; otherwise the setting is left alone.
        /// </summary>
        public void UpdateTargetFolderPathFormat()
        {
            try
            {
                // If any step throws, for instance because the license or its dictionary is null,
                // the empty catch at the end swallows it. The only assignments come last in each
                // branch, so the setting is then unchanged.
                Dictionary<string, string> dict = _mainWindow_VM.A4MLicense.ConfigDictionary;

                TargetFolderPathFormat targetFolderPathFormat;
                // Stripping the dots turns the dotted path into the flat key form the dictionary
                // uses, here "ResultsectionsModifysettingsTargetFolderPathFormatdefault".
                string targetFolderPathFormatDefaultKey = "Result.sections.Modify.settings.Target.FolderPathFormat.default".Replace(".", "");
                string defaultFolderPathFormat;
                // A missing key leaves defaultFolderPathFormat null, and a switch on a null string
                // falls to the default branch, so MirrorSource is the fallback for a missing or
                // unrecognized value.
                dict.TryGetValue(targetFolderPathFormatDefaultKey, out defaultFolderPathFormat);
                switch (defaultFolderPathFormat)
                {
                    case "FirstLevel":
                        targetFolderPathFormat = TargetFolderPathFormat.FirstLevel;
                        break;
                    case "Flat":
                        targetFolderPathFormat = TargetFolderPathFormat.Flat;
                        break;
                    case "XFolder":
                        targetFolderPathFormat = TargetFolderPathFormat.XFolder;
                        break;
                    case "Template":
                        targetFolderPathFormat = TargetFolderPathFormat.Template;
                        break;
                    case "MirrorSource":
                    default:
                        targetFolderPathFormat = TargetFolderPathFormat.MirrorSource;
                        break;
                }

                // The four availability checks are chained with else, so at most one assignment
                // runs; the current format has a single value, so only the branch naming it can
                // match anyway.
                var firstLevelAvailabilityKey = "Result.sections.Modify.settings.TargetFolderPathFormat.values.FirstLevel.available".Replace(".", "");
                string isFirstLevelAvailable;
                dict.TryGetValue(firstLevelAvailabilityKey, out isFirstLevelAvailable);
                // Only the exact string "false" counts as unavailable: a missing key (null),
                // "False" or any other text keeps the format. Example: current format FirstLevel
                // with the key's value "false" sets the format to the default read above, say
                // Flat.
                if (isFirstLevelAvailable == "false" && _sessionSettings.TargetFolderPathFormat == TargetFolderPathFormat.FirstLevel)
                {
                    _sessionSettings.TargetFolderPathFormat = targetFolderPathFormat;
                }
                else
                {
                    var flatAvailabilityKey = "Result.sections.Modify.settings.TargetFolderPathFormat.values.Flat.available".Replace(".", "");
                    string isFlatAvailable;
                    dict.TryGetValue(flatAvailabilityKey, out isFlatAvailable);
                    if (isFlatAvailable == "false" && _sessionSettings.TargetFolderPathFormat == TargetFolderPathFormat.Flat)
                    {
                        _sessionSettings.TargetFolderPathFormat = targetFolderPathFormat;
                    }
                    else
                    {
                        var xFolderAvailabilityKey = "Result.sections.Modify.settings.TargetFolderPathFormat.values.XFolder.available".Replace(".", "");
                        string isXFolderAvailable;
                        dict.TryGetValue(xFolderAvailabilityKey, out isXFolderAvailable);
                        if (isXFolderAvailable == "false" && _sessionSettings.TargetFolderPathFormat == TargetFolderPathFormat.XFolder)
                        {
                            _sessionSettings.TargetFolderPathFormat = targetFolderPathFormat;
                        }
                        else
                        {
                            // Template is the last format checked. MirrorSource has no
                            // availability check here, so a session set to MirrorSource is never
                            // changed by this method.
                            var templateAvailabilityKey = "Result.sections.Modify.settings.TargetFolderPathFormat.values.Template.available".Replace(".", "");
                            string isTemplateAvailable;
                            dict.TryGetValue(templateAvailabilityKey, out isTemplateAvailable);
                            if (isTemplateAvailable == "false" && _sessionSettings.TargetFolderPathFormat == TargetFolderPathFormat.Template)
                            {
                                _sessionSettings.TargetFolderPathFormat = targetFolderPathFormat;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Both file-name-format updates hand the license's ConfigDictionary to the settings
        /// object, which reads the keys itself.
        /// </summary>
        public void UpdateTargetFileNameFormatDictionary()
        {
            _sessionSettings.UpdateTargetFileNameFormatDictionary(_mainWindow_VM.A4MLicense.ConfigDictionary);
        }

        public void UpdateTargetFileNameFormat()
        {
            _sessionSettings.UpdateTargetFileNameFormat(_mainWindow_VM.A4MLicense.ConfigDictionary);
        }

        /// <summary>
        /// Sets the Show flags that decide which optional settings sections appear, combining what
        /// the source mail format supports with what the license allows.
        /// </summary>
        public void UpdateVisibleSections()
        {
            try
            {
                // The dictionary indexer throws KeyNotFoundException on a missing key, and the
                // catch below swallows it. Flags after the failing lookup in this block then keep
                // their previous values, while the cloud-attachment and skip-unpurged steps after
                // the catch still run.
                Dictionary<string, string> dict = _mainWindow_VM.A4MLicense.ConfigDictionary;

                _sessionSettings.ShowFolderSearchQuery = _mainWindow_VM.A4MLicense.CanShowFolderSearchQuery;

                // The native search-query flag is evaluated only when the format accepts the
                // native filter section at all. Otherwise both native flags are forced off, so
                // neither section stays visible after switching to a format that lacks it.
                if (MailFormatHelper.AcceptsNativeFilterSection(this.SessionSettings.SourceMailFormat,
                                                                this.SessionSettings.SourceHasOutlookOption))
                {
                    _sessionSettings.ShowNativeFilterSection = _mainWindow_VM.A4MLicense.CanShowNativeFilterSection;
                    _sessionSettings.ShowNativeSearchQuery = MailFormatHelper.
                                        AcceptsNativeSearchQuery(this.SessionSettings.SourceMailFormat,
                                                                 this.SessionSettings.SourceHasOutlookOption);
                }
                else
                {
                    _sessionSettings.ShowNativeFilterSection = false;
                    _sessionSettings.ShowNativeSearchQuery = false;
                }

                var acceptsHiddenFolders = MailFormatHelper.AcceptsIncludeHiddenFoldersOption(
                                                                    this.SessionSettings.SourceMailFormat);
                var ssIncludeHiddenFolders = "Result.sections.Filter.settings.IncludeHiddenFolders.available";
                // Both conditions must hold: the format must support hidden folders, and the
                // license key must hold exactly "true". Example: a supporting format with the key
                // set to "false" hides the option.
                _sessionSettings.ShowIncludeHiddenFolders = acceptsHiddenFolders &&
                                                    "true" == dict[ssIncludeHiddenFolders.Replace(".", "")];

                var acceptsUnpurgedFolder = MailFormatHelper.AcceptsIncludeUnpurgedFolderOption(
                                                                this.SessionSettings.SourceMailFormat,
                                                                this.SessionSettings.SourceHasOutlookOption);
                var ssIncludeUnpurgedFolder = "Result.sections.Filter.settings.IncludeUnpurgedFolder.available";
                _sessionSettings.ShowIncludeUnpurgedFolder = acceptsUnpurgedFolder &&
                                                    "true" == dict[ssIncludeUnpurgedFolder.Replace(".", "")];
            }
            catch (Exception) { }

            // The cloud attachment location is hidden when there is no source format. For
            // GoogleVault it is shown whenever the license allows collecting cloud attachments.
            // For all other formats it is shown only when the user has also turned
            // CollectCloudAttachments on.
            if (MailFormat.None == _sessionSettings.SourceMailFormat)
            {
                _sessionSettings.ShowTargetCloudAttachmentLocation = false;
            }
            else if (_sessionSettings.SourceMailFormat == MailFormat.GoogleVault)
            {
                _sessionSettings.ShowTargetCloudAttachmentLocation = _mainWindow_VM.A4MLicense.CanUseCollectCloudAttachments;
            }
            else
            {
                _sessionSettings.ShowTargetCloudAttachmentLocation = _mainWindow_VM.A4MLicense.CanUseCollectCloudAttachments &&
                                                    _sessionSettings.CollectCloudAttachments;
            }

            // ShowSkipUnpurged is written only for PST sources with Outlook installed; in every
            // other case it keeps whatever value it had before.
            if (MailFormatHelper.IsPstFormat(_sessionSettings.SourceMailFormat) && App.IsOutlookInstalled)
            {
                _sessionSettings.ShowSkipUnpurged = !_sessionSettings.SourceHasOutlookOption;
            }

            // Runs last, so the V6 notices reflect the source format and token names as they stand
            // after the updates above.
            _UpdateVisibleCloudAttachmentSections();
        }

        /// <summary>
        /// Only a cleared source format resets the source folder tree; any other format leaves the
        /// tree as it is.
        /// </summary>
        public void UpdateFolderTreeState()
        {
            if (_sessionSettings.SourceMailFormat == MailFormat.None)
            {
                ResetSourceFolderTree(false);
            }
        }

        /// <summary>
        /// Decides whether the Google and Microsoft V6 notices show for the selected source token.
        /// Both start visible, so any format not listed in the switch leaves both shown.
        /// </summary>
        void _UpdateVisibleCloudAttachmentSections()
        {
            ShowSourceMicrosoftV6 = true;
            ShowSourceGoogleV6 = true;
            string fullPath;
            bool result;
            switch (_sessionSettings.SourceMailFormat)
            {
                case MailFormat.Gmail:
                    // "(None)" is the placeholder for no chosen token; that placeholder or an
                    // empty name hides the Google notice.
                    if (!String.IsNullOrEmpty(_sessionSettings.SourceOAuthTokenFullFileName) &&
                        _sessionSettings.SourceOAuthTokenFullFileName != "(None)")
                    {
                        // Token names are relative to App.OAuthTokensFolderPath. The notice shows
                        // only when the file fails IsValidGoogleOAuthTokenV6, which sets
                        // ShowSourceGoogleV6 to true.
                        fullPath = Path.Combine(App.OAuthTokensFolderPath, _sessionSettings.SourceOAuthTokenFullFileName);
                        result = _sessionSettings.SourceOAuthTokenFullFileName != "(None)" && A4MFileManager.IsValidGoogleOAuthTokenV6(fullPath);
                        ShowSourceGoogleV6 = !result;
                    }
                    else
                    {
                        ShowSourceGoogleV6 = false;
                    }
                    break;
                case MailFormat.IMAP:
                    if (!String.IsNullOrEmpty(_sessionSettings.SourceOAuthTokenFullFileName) &&
                        _sessionSettings.SourceImapFullFileName != "(None)")
                    {
                        // The IMAP token file name is derived from the IMAP settings file name by
                        // replacing App.ImapIniExt with the token extension, so each IMAP file
                        // maps to one token file name.
                        string imapOAuthTokenFullFileName = _sessionSettings.SourceImapFullFileName.Replace(App.ImapIniExt, A4MFileManager.IMAPOAuthTokenFileExt);
                        fullPath = Path.Combine(App.OAuthTokensFolderPath, imapOAuthTokenFullFileName);
                        // When the derived token file does not exist, ShowSourceGoogleV6 keeps its
                        // initial true.
                        if (File.Exists(fullPath))
                        {
                            result = _sessionSettings.SourceImapFullFileName != "(None)" && A4MFileManager.IsValidGoogleOAuthTokenV6(fullPath);
                            ShowSourceGoogleV6 = !result;
                        }
                    }
                    break;
                case MailFormat.Microsoft365:
                    if (!String.IsNullOrEmpty(_sessionSettings.SourceOAuthTokenFullFileName) &&
                        _sessionSettings.SourceOAuthTokenFullFileName != "(None)")
                    {
                        // The Microsoft branch follows the Gmail pattern, except for the app-only
                        // case handled next.
                        fullPath = Path.Combine(App.OAuthTokensFolderPath, _sessionSettings.SourceOAuthTokenFullFileName);
                        // the fake token created in appOnly mode should not be visible
                        if (SyviZaSettings_VM.Get().Microsoft365_AppOnlyMode && A4MFileManager.IsFakeOAuthTokenV6(fullPath))
                        {
                            // Only in app-only mode is a fake token hidden; outside that mode the
                            // same file goes through the normal validity check below.
                            ShowSourceMicrosoftV6 = false;
                        }
                        else
                        {
                            result = _sessionSettings.SourceOAuthTokenFullFileName != "(None)" && A4MFileManager.IsValidMicrosoftOAuthTokenV6(fullPath);
                            ShowSourceMicrosoftV6 = !result;
                        }
                    }
                    else
                    {
                        ShowSourceMicrosoftV6 = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Renaming a session moves its folder and settings file on disk, so this setter does more
        /// than store the value.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // Leading and trailing spaces are dropped before comparing, so renaming " A " to
                // "A" counts as no change and touches nothing on disk. A null value throws here.
                value = value.Trim();
                if (_name != value)
                {
                    // Rename the session folder just before the name gets changed
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        // RenameSessionFolder reads the old name from _name to find the existing
                        // folder, which is why this runs before _name is reassigned. Invoke blocks
                        // until the work finishes on the UI thread. If Application.Current is
                        // null, the whole block is skipped and neither files nor paths change.
                        RenameSessionFolder(value);
                        UpdateSessionPaths(value);
                    });

                    _name = value;
                    // Runs after _name changes, so anything the save reads from this session
                    // already sees the new name.
                    _mainWindow_VM.Project.SaveProjectIniFile(true, -1);
                    NotifyPropertyChanged("Name");

                    // set new validated text name
                    ValidatedName = _name;
                }
            }
        }

        /// <summary>
        /// Held apart from Name and set by the Name setter after a rename; it raises a notification
        /// only when the value really changes.
        /// </summary>
        public string ValidatedName
        {
            get { return _validatedName; }
            set
            {
                if (_validatedName != value)
                {
                    _validatedName = value;
                    NotifyPropertyChanged("ValidatedName");
                }
            }
        }

        public string UID
        {
            get { return _UID; }
            set
            {
                if (_UID != value)
                {
                    _UID = value;
                    NotifyPropertyChanged("UID");
                }
            }
        }

        /// <summary>
        /// Moves the session folder and settings file from the current _name to sessionName under
        /// _projectFolderPath. It must run before _name and SettingsFilePath are updated, since
        /// both are read here as the old location. Example: project folder P, renaming "A" to "B"
        /// moves P\A to P\B.
        /// </summary>
        public void RenameSessionFolder(string sessionName)
        {
            string existingSession = _projectFolderPath + Path.DirectorySeparatorChar + _name;
            string sessionFolderPath = _projectFolderPath + Path.DirectorySeparatorChar + sessionName;

            if (Directory.Exists(existingSession))
            {
                // A failed move, such as when the target folder already exists, is swallowed, and
                // the settings file step still runs.
                try
                {
                    // Rename existing session folder
                    Directory.Move(existingSession, sessionFolderPath);
                }
                catch (Exception) { }
            }
            try
            {
                // The stored path may contain "*", which is replaced by App.SpecialDuplicateChar
                // to get the name used on disk. The destination name gets the same replacement so
                // both sides agree.
                string settingsFilePath = SettingsFilePath.Replace("*", App.SpecialDuplicateChar);
                if (File.Exists(settingsFilePath))
                {
                    File.Move(settingsFilePath, _projectFolderPath + 
                        Path.DirectorySeparatorChar + sessionName.Replace("*", App.SpecialDuplicateChar) + App.SettingsIniExt);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Recomputes every file path that contains the session name. It moves nothing, so
        /// RenameSessionFolder has to run first when files already exist.
        /// </summary>
        public void UpdateSessionPaths(string sessionName)
        {
            // Change session file paths
            SettingsFilePath = Path.Combine(_projectFolderPath, sessionName + App.SettingsIniExt);
            // The progress file lives in a Logs subfolder of the project folder; for session "B"
            // that is P\Logs\B followed by App.ProgressIniExt.
            ProgressFilePath = Path.Combine(_projectFolderPath, Path.Combine("Logs", sessionName + App.ProgressIniExt));

            // Same placeholder substitution as UpdateTargetImapLogFilePath. Both IMAP log paths
            // below use ChangeExtension, so an IMAP file name with no extension just gets ".log"
            // appended.
            string logsFolderPath = App.LogsFolderPath.Replace("<SessionName>", sessionName);
            logsFolderPath = logsFolderPath + Path.DirectorySeparatorChar;

            ProgressLogFilePath = logsFolderPath + App.ProgressLogName;
            ErrorLogFilePath = logsFolderPath + App.ErrorLogName;
            SourceImapLogFilePath = Path.ChangeExtension(logsFolderPath +
                this.SessionSettings.SourceImapFullFileName, ".log");
            TargetImapLogFilePath = Path.ChangeExtension(logsFolderPath +
                this.SessionSettings.TargetImapFullFileName, ".log");
        }

        /// <summary>
        /// The setter is private, so outside code changes fields on the settings object rather than
        /// replacing it.
        /// </summary>
        public SessionSettings SessionSettings
        {
            get { return _sessionSettings; }
            private set
            {
                if (_sessionSettings != value)
                {
                    _sessionSettings = value;
                    NotifyPropertyChanged("SessionSettings");
                }
            }
        }


        public Progress Progress
        {
            get { return _progress; }
            private set
            {
                if (_progress != value)
                {
                    _progress = value;
                    NotifyPropertyChanged("Progress");                    
                }
            }
        }

        /// <summary>
        /// Change notifications fire only on a real change, so setting the same value twice raises
        /// one event.
        /// </summary>
        public bool NewProgressLogDataAvailable
        {
            get { return _newProgressLogDataAvailable; }
            set
            {
                if (_newProgressLogDataAvailable != value)
                {
                    _newProgressLogDataAvailable = value;
                    NotifyPropertyChanged("NewProgressLogDataAvailable");
                }
            }
        }

        /// <summary>
        /// Besides its own notification, a change refreshes DisplayErrorLogFilePath and the
        /// error-log hyperlink state, since both depend on whether new error log data exists.
        /// </summary>
        public bool NewErrorLogDataAvailable
        {
            get { return _newErrorLogDataAvailable; }
            set
            {
                if (_newErrorLogDataAvailable != value)
                {
                    _newErrorLogDataAvailable = value;
                    NotifyPropertyChanged("NewErrorLogDataAvailable");
                    NotifyPropertyChanged("DisplayErrorLogFilePath");
                    Update_ShowHyperlinkErrorLogFilePath();
                }
            }
        }

        /// <summary>
        /// Every name notified below is a property whose value is worked out from Status on read,
        /// so each must be raised here or bound views would keep showing stale text.
        /// </summary>
        public SessionStatus Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    NotifyPropertyChanged("Status");
                    NotifyPropertyChanged("IsNotReady");
                    NotifyPropertyChanged("HasError");
                    NotifyPropertyChanged("IsUnsaved");
                    NotifyPropertyChanged("IsInitializing");
                    NotifyPropertyChanged("IsProcessing");
                    NotifyPropertyChanged("IsPaused");
                    NotifyPropertyChanged("IsWaiting");
                    NotifyPropertyChanged("IsRunning");
                    NotifyPropertyChanged("IsActive");
                    NotifyPropertyChanged("IsStopping");
                    NotifyPropertyChanged("IsStopped");
                    NotifyPropertyChanged("IsAborted");
                    NotifyPropertyChanged("IsSuccessful");
                    NotifyPropertyChanged("HasCompletedWithIssues");
                    NotifyPropertyChanged("HasFailed");
                    NotifyPropertyChanged("ShortStatus");
                    NotifyPropertyChanged("FullStatus");
                    NotifyPropertyChanged("SessionSettingsPageLink");
                    NotifyPropertyChanged("ErrorLogPageLink");
                    NotifyPropertyChanged("ShowProgressCurrentFolder");
                }
            }
        }

        /// <summary>
        /// A change raises only IsConsoleRunning; no notification is raised under the ConsoleStatus
        /// name itself.
        /// </summary>
        public ConsoleStatus ConsoleStatus
        {
            get { return _consoleStatus; }
            set
            {
                if (_consoleStatus != value)
                {
                    _consoleStatus = value;
                    NotifyPropertyChanged("IsConsoleRunning");
                }
            }
        }

        /// <summary>
        /// Several statuses share wording here: FailedAtStart and Failed both read "Failed", and
        /// CompletedWithIssues reads "Completed".
        /// </summary>
        public string ShortStatus
        {
            get
            {
                switch (Status)
                {
                    case SessionStatus.Ready:
                        return "Ready";
                    case SessionStatus.Waiting:
                        return "Waiting";
                    case SessionStatus.Initializing:
                        // Formats with size information show "Initializing"; the others show
                        // "Collecting".
                        return this.SessionSettings.MailFormatHasSizeInfo ? "Initializing" : "Collecting";
                    case SessionStatus.Processing:
                        return "Processing";
                    case SessionStatus.Paused:
                        return "Paused";
                    case SessionStatus.Stopping:
                        return "Stopping";
                    case SessionStatus.Stopped:
                        return "Stopped";
                    case SessionStatus.Successful:
                        return "Successful";
                    case SessionStatus.FailedAtStart:
                        return "Failed";
                    case SessionStatus.Failed:
                        return "Failed";
                    case SessionStatus.Aborted:
                        return "Aborted";
                    case SessionStatus.CompletedWithIssues:
                        return "Completed";
                    case SessionStatus.Error:
                        return "Error";
                    case SessionStatus.Unsaved:
                        return "Unsaved";
                    case SessionStatus.NotReady:
                    // NotReady and any unlisted status share this default label.
                    default:
                        return "Editing";
                }
            }
        }

        /// <summary>
        /// Unlike ShortStatus, this text tells FailedAtStart apart and shows Error as an editing
        /// state. For example, Error gives "Editing (some settings are missing or incorrect)" here
        /// but "Error" in ShortStatus.
        /// </summary>
        public string FullStatus
        {
            get
            {
                switch (Status)
                {
                    case SessionStatus.Ready:
                        return "Ready";
                    case SessionStatus.Waiting:
                        return "Waiting";
                    case SessionStatus.Initializing:
                        return this.SessionSettings.MailFormatHasSizeInfo ? "Initializing mail…" : "Collecting data…";
                    case SessionStatus.Processing:
                        return "Processing";
                    case SessionStatus.Paused:
                        return "Paused";
                    case SessionStatus.Stopping:
                        return "Stopping";
                    case SessionStatus.Stopped:
                        return "Stopped";
                    case SessionStatus.Successful:
                        return "Successful";
                    case SessionStatus.FailedAtStart:
                        return "Failed at start";
                    case SessionStatus.Failed:
                        return "Failed";
                    case SessionStatus.Aborted:
                        return "Aborted";
                    case SessionStatus.CompletedWithIssues:
                        return "Completed";
                    case SessionStatus.Error:
                        return "Editing (some settings are missing or incorrect)";
                    case SessionStatus.Unsaved:
                        return "Unsaved";
                    case SessionStatus.NotReady:
                    default:
                        return "Editing (required settings missing)";
                }
            }
        }

        /// <summary>
        /// Suffix shown after the status text; only Unsaved points to the Settings page.
        /// </summary>
        public string SessionSettingsPageLink
        {
            get
            {
                if (Status == SessionStatus.Unsaved)
                {
                    return " (see Settings Page)";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Only Aborted, CompletedWithIssues and Failed can point to the error log, and only while
        /// ShowHyperlinkErrorLogFilePath is true; FailedAtStart gets no suffix.
        /// </summary>
        public string ErrorLogPageLink
        {
            get
            {
                switch (Status)
                {
                    case SessionStatus.Aborted:
                    case SessionStatus.CompletedWithIssues:
                    case SessionStatus.Failed:
                        return ShowHyperlinkErrorLogFilePath ? " (see Error Log)" : "";

                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Rejects any name containing "*", the character swapped for App.SpecialDuplicateChar in
        /// file names. Unlike the other checks, it opens no expander.
        /// </summary>
        public bool CheckIfSessionNameIsValidAndShowErrors()
        {
            bool isValidResult = false;

            if (this.Name.Contains("*"))
            {
                SessionNameErrorDescription = App.Localized["msgAsteriskInvalidSessionName"] ?? "";
                // Visibility is set even when the localized message is missing and the description
                // is empty.
                SessionNameErrorVisibility = Visibility.Visible;
            }
            else
            {
                RemoveSessionNameErrorDescription();
                isValidResult = true;
            }

            // A failure sets Status to Error. Success leaves Status unchanged, as in every check
            // below, so the caller decides the status once all checks pass.
            if (!isValidResult)
                Status = SessionStatus.Error;

            return isValidResult;
        }

        public void ShowSessionNameErrorDescription(string sessionNameErrorDescription)
        {
            SessionNameErrorDescription = sessionNameErrorDescription;
            SessionNameErrorVisibility = Visibility.Visible;
        }

        public void RemoveSessionNameErrorDescription()
        {
            SessionNameErrorDescription = "";
            SessionNameErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fails when no source format is chosen, or when Gmail is chosen without usable API
        /// credentials.
        /// </summary>
        public bool CheckIfSourceMailFormatIsValidAndShowErrors()
        {
            bool isValidResult = false;

            if (_sessionSettings.SourceMailFormat == MailFormat.None)
            {
                SourceMailFormatErrorDescription = App.Localized["msgThisFieldCannotBeEmpty"] ?? "";
            }
            else
            if (_sessionSettings.SourceMailFormat == MailFormat.Gmail &&
                !SyviZaSettings_VM.Get().GoogleCredentials &&
                (string.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientID) ||
                 string.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientSecret)))
            {
                // Gmail needs either the GoogleCredentials setting or both a client ID and a
                // client secret that are not blank. For example, an ID with a whitespace-only
                // secret fails unless GoogleCredentials is on.
                SourceMailFormatErrorDescription = App.Localized["msgGoogleAPICredentialsMissing"] ?? "";
            }
            else
            {
                RemoveSourceMailFormatErrorDescription();
                isValidResult = true;
            }

            // The error panel and source expander open only when the description is non-empty; a
            // missing localized message still fails the check but shows nothing.
            if (!string.IsNullOrEmpty(SourceMailFormatErrorDescription))
            {
                SourceMailFormatErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenSourceExpander(false);
            }

            if (!isValidResult)
                Status = SessionStatus.Error;

            return isValidResult;
        }

        public void RemoveSourceMailFormatErrorDescription()
        {
            SourceMailFormatErrorDescription = "";
            SourceMailFormatErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Validates the source location text, allowing a wildcard file name by checking its folder
        /// instead.
        /// </summary>
        public bool CheckIfSourceMailLocationIsValidAndShowErrors(string sourceMailLocation)
        {
            bool isValidResult = false;

            // ignore wildcards in path provided as input
            string txtToMatch = sourceMailLocation;
            string directory = null;
            string fileName = null;
            // If path parsing throws, txtToMatch keeps the raw input and fileName stays null,
            // which the first check below treats as an empty file name.
            try
            {
                // Example: "C:\Mail\*.pst" gives directory "C:\Mail" and file name "*.pst", so
                // txtToMatch becomes "C:\Mail", while "C:\Mail\a.pst" is checked whole. A wildcard
                // with no directory part, such as "*.pst", keeps the full text.
                directory = Path.GetDirectoryName(sourceMailLocation);
                fileName = Path.GetFileName(sourceMailLocation);
                if (fileName.Contains("*") || fileName.Contains("?"))
                {
                    if (!string.IsNullOrEmpty(directory))
                    {
                        txtToMatch = directory;
                    }
                }
                else txtToMatch = sourceMailLocation;
            }
            catch (Exception) { }

            // Formats that accept only a file name need a real file name with no wildcards, so
            // "C:\Mail\" and "C:\Mail\*.pst" both fail for them.
            if (MailFormatHelper.AcceptsOnlyFileName(_sessionSettings.SourceMailFormat) &&
                             string.IsNullOrEmpty(fileName))
            {
                SourceMailLocationErrorDescription = App.Localized["msgSpecifiedLocationIsNotValid"] ?? "";
            }
            else
            // Checking to see if suspicious wildcards are used
            if (MailFormatHelper.AcceptsOnlyFileName(_sessionSettings.SourceMailFormat) &&
                 (fileName.Contains("*") || fileName.Contains("?")))
            {
                SourceMailLocationErrorDescription = App.Localized["msgSpecifiedLocationIsNotValid"] ?? "";
            }
            else
            // Should not be empty at this point
            if (txtToMatch == "")
            {
                SourceMailLocationErrorDescription = App.Localized["msgThisFieldCannotBeEmpty"] ?? "";
            }
            // Path syntax is checked if something is provided
            else if (txtToMatch != "" && !Validator.IsValidFullPath(txtToMatch, false))
            {
                // Syntax is checked before existence, so a malformed path gets the "not valid"
                // message rather than "does not exist". PST formats use their own message in both
                // cases.
                if (MailFormatHelper.IsPstFormat(_sessionSettings.SourceMailFormat))
                {
                    SourceMailLocationErrorDescription = App.Localized["msgSpecifiedPstFileDoesNotExist"] ?? "";
                }
                else
                {
                    SourceMailLocationErrorDescription = App.Localized["msgSpecifiedLocationIsNotValid"] ?? "";
                }
            }
            // At this point, at least the syntax is valid. Checking if it exists.
            else if (txtToMatch != "" && !File.Exists(txtToMatch) && !Directory.Exists(txtToMatch))
            {
                // Either an existing file or an existing folder passes; which of the two the
                // format expects is not checked here.
                if (MailFormatHelper.IsPstFormat(_sessionSettings.SourceMailFormat))
                {
                    SourceMailLocationErrorDescription = App.Localized["msgSpecifiedPstFileDoesNotExist"] ?? "";
                }
                else
                {
                    SourceMailLocationErrorDescription = App.Localized["msgSpecifiedLocationDoesNotExist"] ?? "";
                }
            }
            // At this point, everything is fine for any formats.
            else
            {
                RemoveSourceMailLocationErrorDescription();
                isValidResult = true;
            }

            if (!string.IsNullOrEmpty(SourceMailLocationErrorDescription))
            {
                SourceMailLocationErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenSourceExpander(false);
            }

            if (!isValidResult)
                Status = SessionStatus.Error;

            return isValidResult;
        }

        public void RemoveSourceMailLocationErrorDescription()
        {
            SourceMailLocationErrorDescription = "";
            SourceMailLocationErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Checks the start date against three accepted layouts, which "2021", "2021-07" and
        /// "2021-07-15" fit in turn. The message is a fixed English string rather than a localized
        /// one, and a failure opens the filter expander.
        /// </summary>
        public bool CheckIfDateIsValidAndShowErrors()
        {
            bool isValidResult = false;

            string[] formats = new string[] { "yyyy", "yyyy-MM", "yyyy-MM-dd" };

            if (!Validator.IsValidDate(_sessionSettings.DateFrom, formats, true))
            {
                DateErrorDescription = "Invalid date format";
            }
            else
            {
                RemoveDateErrorDescription();
                isValidResult = true;
            }

            if (!string.IsNullOrEmpty(DateErrorDescription))
            {
                DateErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenFilterExpander(false);
            }

            if (!isValidResult)
                Status = SessionStatus.Error;

            return isValidResult;
        }

        public void RemoveDateErrorDescription()
        {
            DateErrorDescription = "";
            DateErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Same check for the end date, with its own description and visibility fields, so the two
        /// date errors show independently.
        /// </summary>
        public bool CheckIfDateToIsValidAndShowErrors()
        {
            bool isValidResult = false;

            string[] formats = new string[] { "yyyy", "yyyy-MM", "yyyy-MM-dd" };

            if (!Validator.IsValidDate(_sessionSettings.DateTo, formats, true))
            {
                DateToErrorDescription = "Invalid date or format";
            }
            else
            {
                RemoveDateToErrorDescription();
                isValidResult = true;
            }

            if (!string.IsNullOrEmpty(DateToErrorDescription))
            {
                DateToErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenFilterExpander(false);
            }

            if (!isValidResult)
                Status = SessionStatus.Error;

            return isValidResult;
        }

        public void RemoveDateToErrorDescription()
        {
            DateToErrorDescription = "";
            DateToErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only the exact placeholder "(None)" fails; an empty or null token name passes this
        /// check.
        /// </summary>
        public bool CheckIfSourceOAuthTokenFileIsValidAndShowErrors()
        {
            bool isValidResult = false;

            if (_sessionSettings.SourceOAuthTokenFullFileName == "(None)")
            {
                SourceOAuthTokenFileErrorDescription = App.Localized["msgThisFieldCannotBeEmpty"] ?? "";
            }
            else
            {
                RemoveSourceOAuthTokenFileErrorDescription();
                isValidResult = true;
            }

            if (!String.IsNullOrEmpty(SourceOAuthTokenFileErrorDescription))
            {
                SourceOAuthTokenFileErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenSourceExpander(false);
            }

            if (!isValidResult)
                Status = SessionStatus.Error;

            return isValidResult;
        }

        public void RemoveSourceOAuthTokenFileErrorDescription()
        {
            SourceOAuthTokenFileErrorDescription = "";
            SourceOAuthTokenFileErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Same rule for the source IMAP settings file name: only "(None)" fails.
        /// </summary>
        public bool CheckIfSourceIMAPFileIsValidAndShowErrors()
        {
            bool isValidResult = false;

            if (_sessionSettings.SourceImapFullFileName == "(None)")
            {
                SourceImapFileErrorDescription = App.Localized["msgThisFieldCannotBeEmpty"] ?? "";
            }
            else
            {
                RemoveSourceImapFileErrorDescription();
                isValidResult = true;
            }

            if (!String.IsNullOrEmpty(SourceImapFileErrorDescription))
            {
                SourceImapFileErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenSourceExpander(false);
            }

            if (!isValidResult)
                Status = SessionStatus.Error;

            return isValidResult;
        }

        public void RemoveSourceImapFileErrorDescription()
        {
            SourceImapFileErrorDescription = "";
            SourceImapFileErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Applies only the Gmail-source rule. It returns nothing and never sets Status, so it can
        /// show the message without changing the session status.
        /// </summary>
        public void CheckTargetMailFormatCompatibilityAndShowErrors()
        {
            var sourceMailFormat = _sessionSettings.SourceMailFormat;
            // IsGoogleFormat receives the IMAP file's full path under App.ImapFilesFolderPath
            // alongside the source format.
            var imapFullFileName = Path.Combine
                (App.ImapFilesFolderPath, _sessionSettings.SourceImapFullFileName);
            bool isGmail = MailFormatHelper.IsGoogleFormat(sourceMailFormat, imapFullFileName);

            if (isGmail && !MailFormatHelper.IsGoogleCompatibleTargetFormat(_sessionSettings.TargetMailFormat))
            {
                TargetMailFormatErrorDescription = "This target format is not permitted when the source is a Gmail account";
            }
            else
            {
                RemoveTargetMailFormatErrorDescription();
            }

            if (!string.IsNullOrEmpty(TargetMailFormatErrorDescription))
            {
                TargetMailFormatErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenTargetExpander(false);
            }
        }

        /// <summary>
        /// Checks in order that a target is chosen, that it is allowed for a Gmail source, and that
        /// a Gmail target has API credentials; the first failing rule sets the message.
        /// </summary>
        public bool CheckIfTargetMailFormatIsValidAndShowErrors()
        {
            bool isValidResult = false;
            var sourceMailFormat = _sessionSettings.SourceMailFormat;
            var imapFullFileName = Path.Combine
                (App.ImapFilesFolderPath, _sessionSettings.SourceImapFullFileName);
            bool isGmail = MailFormatHelper.IsGoogleFormat(sourceMailFormat, imapFullFileName);

            // The empty-target check comes first, so a missing target gets the empty-field message
            // even when the source is Gmail.
            if (_sessionSettings.TargetMailFormat == MailFormat.None)
            {
                TargetMailFormatErrorDescription = App.Localized["msgThisFieldCannotBeEmpty"] ?? "";
            }
            else if (isGmail && !MailFormatHelper.IsGoogleCompatibleTargetFormat(_sessionSettings.TargetMailFormat))
            {
                TargetMailFormatErrorDescription = "This target format is not permitted when the source is a Gmail account";
            }
            else
            if (_sessionSettings.TargetMailFormat == MailFormat.Gmail &&
                !SyviZaSettings_VM.Get().GoogleCredentials &&
                (string.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientID) ||
                 string.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientSecret)))
            {
                TargetMailFormatErrorDescription = App.Localized["msgGoogleAPICredentialsMissing"] ?? "";
            }
            else
            {
                RemoveTargetMailFormatErrorDescription();
                isValidResult = true;
            }          

            if (!string.IsNullOrEmpty(TargetMailFormatErrorDescription))
            {
                TargetMailFormatErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenTargetExpander(false);
            }

            if (!isValidResult)
                Status = SessionStatus.Error;

            return isValidResult;
        }

        public void RemoveTargetMailFormatErrorDescription()
        {
            TargetMailFormatErrorDescription = "";
            TargetMailFormatErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Target locations need not exist. Only emptiness, path syntax and, for formats with the
        /// single-file option, the file-name shape are checked.
        /// </summary>
        public bool CheckIfTargetMailLocationIsValidAndShowErrors(string targetMailLocation)
        {
            bool isValidResult = false;
            
            string txtToMatch = targetMailLocation;

            // Only the exact empty string counts as empty here; a null location goes on to
            // Validator.IsValidFullPath.
            if (txtToMatch == "")
            {
                TargetMailLocationErrorDescription = App.Localized["msgThisFieldCannotBeEmpty"] ?? "";
            }
            else if (txtToMatch != "" && !Validator.IsValidFullPath(txtToMatch, false))
            {
                TargetMailLocationErrorDescription = App.Localized["msgSpecifiedLocationIsNotValid"] ?? "";
            }
            // is a path provided for a header that could be real or considered as 1 file ?
            else if (txtToMatch != "" && MailFormatHelper.AcceptsExportToASingleFileOption(_sessionSettings.TargetMailFormat))
            {
                // PDF with export single option selected
                if (_sessionSettings.TargetMailFormat == MailFormat.PDF)
                {
                    // str is considered a file type, so it should not be empty or just a directory
                    if (_sessionSettings.ExportAllToASingleFile &&
                        (txtToMatch.EndsWith(@"\") || Directory.Exists(txtToMatch)))
                    {
                        TargetMailLocationErrorDescription = "The file name is missing";
                    }
                    // if file type, it should end with pdf
                    else if (_sessionSettings.ExportAllToASingleFile && !txtToMatch.ToLower().EndsWith(".pdf"))
                    {
                        // With single-file export on, a PDF path must name a ".pdf" file, compared
                        // case-insensitively. "D:\Out\all.PDF" passes. "D:\Out\" or an existing
                        // folder fails with the missing-name message, and "D:\Out\all.txt" fails
                        // as not valid.
                        TargetMailLocationErrorDescription = App.Localized["msgSpecifiedLocationIsNotValid"] ?? "";
                    }
                    else
                    {
                        RemoveTargetMailLocationErrorDescription();
                        isValidResult = true;
                    }
                }
                else
                {
                    // Not PDF, for other file format with export single option 
                    if (_sessionSettings.ExportAllToASingleFile)
                    {
                        // str is considered a file type, so it should not be empty or just a directory
                        if (txtToMatch.EndsWith(@"\") || Directory.Exists(txtToMatch))
                        {
                            // Non-PDF single-file targets only need a file name, with no extension
                            // check, so "D:\Out\all" passes.
                            TargetMailLocationErrorDescription = "The file name is missing";
                        }
                        else
                        {
                            RemoveTargetMailLocationErrorDescription();
                            isValidResult = true;
                        }
                    }
                    // Not PDF + Not single file means precise file name is not required, default is OK
                    else
                    {
                        RemoveTargetMailLocationErrorDescription();
                        isValidResult = true;
                    }
                }
            }
            else
            {
                // Formats without the single-file option pass once the path syntax is valid.
                RemoveTargetMailLocationErrorDescription();
                isValidResult = true;
            }
            // Check Error description and set visibility
            if (!string.IsNullOrEmpty(TargetMailLocationErrorDescription))
            {
                TargetMailLocationErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenTargetExpander(false);
            }

            if (!isValidResult)
                Status = SessionStatus.Error;

            return isValidResult;
        }

        public void RemoveTargetMailLocationErrorDescription()
        {
            TargetMailLocationErrorDescription = "";
            TargetMailLocationErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns true when the pattern finds no match anywhere in the text, so the pattern
        /// describes what is forbidden; null always fails.
        /// </summary>
        public bool ValidateText(string text, string invalidCharPattern)
        {
            if (text == null)
                return false;

            return !Regex.Match(text, invalidCharPattern).Success;
        }

        public bool CheckIfTargetCloudAttachmentLocationIsValidAndShowErrors(string targetCloudAttachmentLocation)
        {
            bool isValidResult = false;

            string txtToMatch = targetCloudAttachmentLocation;

            // Empty or null locations are valid, so this field is optional; only non-empty text is
            // tested against _invalidCharPatternInCloudAttachmentLocation.
            if (!string.IsNullOrEmpty(txtToMatch) && !ValidateText(txtToMatch, _invalidCharPatternInCloudAttachmentLocation))
            {
                TargetCloudAttachmentLocationErrorDescription = App.Localized["msgSpecifiedLocationIsNotValid"] ?? "";
            }
            else
            {
                RemoveTargetCloudAttachmentLocationErrorDescription();
                isValidResult = true;
            }

            if (!string.IsNullOrEmpty(TargetCloudAttachmentLocationErrorDescription))
            {
                TargetCloudAttachmentLocationErrorVisibility = Visibility.Visible;
                _mainWindow_VM.SessionSettingsPage.OpenTargetExpander(false);
            }

            if (!isValidResult)
                Status = SessionStatus.Error;

            return isValidResult;
        }
    }
}
