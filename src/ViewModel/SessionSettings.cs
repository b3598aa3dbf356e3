/*
 * Holds the settings of one mail conversion session for a view to bind to: source and target
 * formats, locations, account and token files, MAPI and namespace details, passwords and the
 * output file-naming choice. Each property setter stores a value only when it differs from the
 * current one and raises a change notification. Most setters also set IsModified, and many source
 * and target setters ask the owning Session to recheck whether it can start. IsModified is gated:
 * it changes only while CanChange_IsModified_Flag is true and App.IsInitialized is true, so code
 * that runs with the gate closed, such as the constructor's Reset call, leaves it as it was. The
 * file-name options come from a flattened configuration dictionary and from what the chosen
 * formats accept. UpdateTargetFileNameFormatDictionary builds the offered list, and
 * UpdateTargetFileNameFormat moves the current choice off an option the configuration disables.
 */
using System;
using System.Collections.Generic;

namespace SyviZa.ViewModel
{
    public partial class SessionSettings : MVVM.Base_VM
    {
        /// <summary>
        /// The owning session. Many setters below call its CheckIfReadyToStart or its
        /// Notify_ShowOpen methods, so it has to be set before any of those setters run.
        /// </summary>
        private readonly Session _session;

        /// <summary>
        /// Assigns the session first, so any setter that Reset goes through finds it already set.
        /// It then closes the modified gate and calls Reset.
        /// </summary>
        public SessionSettings(Session session)
        {
            _session = session;
            // With the gate closed, every IsModified = true inside a setter is ignored until some
            // caller sets the flag to true again.
            CanChange_IsModified_Flag = false;
            // The gate was just closed, so this assignment is itself ignored. IsModified stays
            // false only because the backing field starts at false.
            IsModified = false;

            // Runs with the gate closed, so values it sets do not mark the settings as modified.
            Reset();
        }

        // Source mail locations from previous sessions for each source mail format.
        public string LastSourceMailLocation_DiskImage { get; set; } = null;
        /// <summary>
        /// Each of these last-used source locations, one per format, is a plain auto-property. It
        /// starts null, raises no change notification and does not touch IsModified.
        /// </summary>
        public string LastSourceMailLocation_EML { get; set; } = null;
        public string LastSourceMailLocation_EMLX { get; set; } = null;
        public string LastSourceMailLocation_GoogleVault { get; set; } = null;
        public string LastSourceMailLocation_Maildir { get; set; } = null;
        public string LastSourceMailLocation_Mbox { get; set; } = null;
        public string LastSourceMailLocation_Mimecast { get; set; } = null;
        public string LastSourceMailLocation_Msg { get; set; } = null;
        public string LastSourceMailLocation_OLM { get; set; } = null;
        public string LastSourceMailLocation_OST { get; set; } = null;
        public string LastSourceMailLocation_OtherFormat { get; set; } = null;
        public string LastSourceMailLocation_PST { get; set; } = null;
        public string LastSourceMailLocation_Proofpoint { get; set; } = null;
        public string LastSourceMailLocation_SeaMonkey { get; set; } = null;
        public string LastSourceMailLocation_Takeout { get; set; } = null;
        public string LastSourceMailLocation_Thunderbird { get; set; } = null;

        // Target mail locations from previous sessions for each target mail format.
        public string LastTargetMailLocation_CSV { get; set; } = null;
        /// <summary>
        /// The last-used target locations, one per target format, follow the same plain pattern as
        /// the source ones: null until assigned, with no notification and no IsModified effect.
        /// </summary>
        public string LastTargetMailLocation_EML { get; set; } = null;
        public string LastTargetMailLocation_HTML { get; set; } = null;
        public string LastTargetMailLocation_IMAP { get; set; } = null;
        public string LastTargetMailLocation_JSON { get; set; } = null;
        public string LastTargetMailLocation_MAPI { get; set; } = null;
        public string LastTargetMailLocation_Mbox { get; set; } = null;
        public string LastTargetMailLocation_Msg { get; set; } = null;
        public string LastTargetMailLocation_PDF { get; set; } = null;
        public string LastTargetMailLocation_PlainText { get; set; } = null;
        public string LastTargetMailLocation_PST { get; set; } = null;
        public string LastTargetMailLocation_SeaMonkey { get; set; } = null;
        public string LastTargetMailLocation_TSV { get; set; } = null;
        public string LastTargetMailLocation_Thunderbird { get; set; } = null;
        public string LastTargetMailLocation_XML { get; set; } = null;

        /// <summary>
        /// Maps each file-name format offered to the user to its localized label. It stays null
        /// until UpdateTargetFileNameFormatDictionary first runs.
        /// </summary>
        public Dictionary<TargetFileNameFormat, string> TargetFileNameFormatDictionary { get; set; } = null;

        /// <summary>
        /// Rebuilds the offered file-name formats from scratch. Each option is added only when its
        /// flattened "available" key holds exactly "true", and the MatchSource and TargetFolder
        /// options also need the current source or target format to accept them. Because the check
        /// uses SourceMailFormat and TargetMailFormat, call this again after either format changes.
        /// </summary>
        public void UpdateTargetFileNameFormatDictionary(Dictionary<string, string> ConfigDictionary)
        {
            // Clearing the old instance empties it for anything that still holds a reference to
            // it. Bindings pick up the new instance from the notification at the end.
            TargetFileNameFormatDictionary?.Clear();
            TargetFileNameFormatDictionary = null;
            TargetFileNameFormatDictionary = new Dictionary<TargetFileNameFormat, string>();
            // MatchSource is offered only when the current source format accepts it. When it does
            // not, the config key for MatchSource is not read at all.
            if (MailFormatHelper.AcceptsMatchSource(SourceMailFormat))
            {
                try
                {
                    string value;
                    // Replace removes every dot, so the dictionary is looked up with a flattened
                    // key. For example,
                    // "Result.sections.Modify.settings.TargetFileNameFormat.values.MD5.available"
                    // becomes
                    // "ResultsectionsModifysettingsTargetFileNameFormatvaluesMD5available".
                    string key = "Result.sections.Modify.settings.TargetFileNameFormat.values.MatchSource.available".Replace(".", "");
                    // Only the exact, case-sensitive string "true" adds the option. A missing key,
                    // "True" or any other value leaves it out. A null localized label is stored as
                    // "".
                    if (ConfigDictionary.TryGetValue(key, out value) && (value == "true"))
                        TargetFileNameFormatDictionary.Add(TargetFileNameFormat.MatchSource, App.Localized["lblTargetFileNameFormatMatchSource"] ?? "");
                }
                catch (Exception) { }
            }

            // Each option has its own try block, so an exception drops only that option and the
            // later ones are still tried. If ConfigDictionary is null, every TryGetValue throws,
            // all eight attempts are swallowed and the dictionary ends up empty but non-null.
            try
            {
                string value;
                // The options are added in a fixed sequence: MatchSource, MIH_Plus, MD5, SHA1,
                // FNV1a, NativeUID, TargetFolder, Template. Every key is distinct, so Add cannot
                // fail on a duplicate within one rebuild.
                string key = "Result.sections.Modify.settings.TargetFileNameFormat.values.MIH_Plus.available".Replace(".", "");
                if (ConfigDictionary.TryGetValue(key, out value) && (value == "true"))
                    TargetFileNameFormatDictionary.Add(TargetFileNameFormat.MIH_Plus, App.Localized["lblTargetFileNameFormatMIHPlus"] ?? "");
            }
            catch (Exception) { }

            try
            {
                string value;
                string key = "Result.sections.Modify.settings.TargetFileNameFormat.values.MD5.available".Replace(".", "");
                if (ConfigDictionary.TryGetValue(key, out value) && (value == "true"))
                    TargetFileNameFormatDictionary.Add(TargetFileNameFormat.MD5, App.Localized["lblTargetFileNameFormatMD5"] ?? "");
            }
            catch (Exception) { }

            try
            {
                string value;
                string key = "Result.sections.Modify.settings.TargetFileNameFormat.values.SHA1.available".Replace(".", "");
                if (ConfigDictionary.TryGetValue(key, out value) && (value == "true"))
                    TargetFileNameFormatDictionary.Add(TargetFileNameFormat.SHA1, App.Localized["lblTargetFileNameFormatSHA1"] ?? "");
            }
            catch (Exception) { }

            try
            {
                string value;
                string key = "Result.sections.Modify.settings.TargetFileNameFormat.values.FNV1a.available".Replace(".", "");
                if (ConfigDictionary.TryGetValue(key, out value) && (value == "true"))
                    TargetFileNameFormatDictionary.Add(TargetFileNameFormat.FNV1a, App.Localized["lblTargetFileNameFormatFNV1a"] ?? "");
            }
            catch (Exception) { }

            try
            {
                string value;
                string key = "Result.sections.Modify.settings.TargetFileNameFormat.values.NativeUID.available".Replace(".", "");
                if (ConfigDictionary.TryGetValue(key, out value) && (value == "true"))
                    TargetFileNameFormatDictionary.Add(TargetFileNameFormat.NativeUID, App.Localized["lblTargetFileNameFormatNativeUID"] ?? "");
            }
            catch (Exception) { }

            try
            {
                string value;
                string key = "Result.sections.Modify.settings.TargetFileNameFormat.values.TargetFolder.available".Replace(".", "");
                // TargetFolder needs both the config flag and a target format that accepts the
                // folder option. For example, with the key set to "true" but a target format that
                // does not accept the option, TargetFolder is not offered.
                if (ConfigDictionary.TryGetValue(key, out value) && (value == "true") && MailFormatHelper.AcceptsTargetFolderOption(TargetMailFormat))
                    TargetFileNameFormatDictionary.Add(TargetFileNameFormat.TargetFolder, App.Localized["lblTargetFileNameFormatFolder"] ?? "");
            }
            catch (Exception) { }

            try
            {
                string value;
                string key = "Result.sections.Modify.settings.TargetFileNameFormat.values.Template.available".Replace(".", "");
                if (ConfigDictionary.TryGetValue(key, out value) && (value == "true"))
                    TargetFileNameFormatDictionary.Add(TargetFileNameFormat.Template, App.Localized["lblTargetFileNameFormatTemplate"] ?? "");
            }
            catch (Exception) { }

            // A single notification after the whole rebuild, so bindings re-read the new instance
            // once it is complete.
            NotifyPropertyChanged("TargetFileNameFormatDictionary");
        }

        /// <summary>
        /// Fix up when export all to a single file is selected.
        /// </summary>
        public void Update_ShowTargetFolderPathFormat()
        {
            // ShowTargetFolderPathFormat is true only when output is not all in one file and the
            // target is not CSV, JSON or TSV. For example, PDF with ExportAllToASingleFile false
            // gives true, and TSV gives false whatever the single-file setting is.
            ShowTargetFolderPathFormat = !ExportAllToASingleFile &&
                                         TargetMailFormat != MailFormat.CSV &&
                                         TargetMailFormat != MailFormat.JSON &&
                                         TargetMailFormat != MailFormat.TSV;
        }
        /// <summary>
        /// Fix up TargetFileNameFormat.
        /// </summary>
        public void UpdateTargetFileNameFormat(Dictionary<string, string> ConfigDictionary)
        {
            // Keeps the current TargetFileNameFormat unless the configuration explicitly disables
            // it, a format no longer accepts it, or it is None; in those cases it falls back to
            // the configured default. Everything sits in one try block, so an exception stops the
            // checks but the notification at the end is still raised.
            try
            {
                TargetFileNameFormat SavedTargetFileNameFormat;
                string value;
                // The bool result is ignored. When the key is missing, value comes back null, the
                // switch takes its default branch and the fallback becomes None.
                ConfigDictionary.TryGetValue("Result.sections.Modify.settings.TargetFileNameFormat.default".Replace(".", ""), out value);
                // Maps the configured default name to the enum, case-sensitively. Unknown names,
                // including "None", a null value or a differently cased name, all map to
                // TargetFileNameFormat.None.
                switch (value)
                {
                    case "MatchSource":
                        SavedTargetFileNameFormat = TargetFileNameFormat.MatchSource;
                        break;
                    case "MD5":
                        SavedTargetFileNameFormat = TargetFileNameFormat.MD5;
                        break;
                    case "MIH_Plus":
                        SavedTargetFileNameFormat = TargetFileNameFormat.MIH_Plus;
                        break;
                    case "SHA1":
                        SavedTargetFileNameFormat = TargetFileNameFormat.SHA1;
                        break;
                    case "FNV1a":
                        SavedTargetFileNameFormat = TargetFileNameFormat.FNV1a;
                        break;
                    case "NativeUID":
                        SavedTargetFileNameFormat = TargetFileNameFormat.NativeUID;
                        break;
                    case "TargetFolder":
                        SavedTargetFileNameFormat = TargetFileNameFormat.TargetFolder;
                        break;
                    case "Template":
                        SavedTargetFileNameFormat = TargetFileNameFormat.Template;
                        break;
                    default:
                        SavedTargetFileNameFormat = TargetFileNameFormat.None;
                        break;
                }

                // Each test in this chain fires only when the current selection equals that
                // option, so at most one branch replaces it. Only the exact value "false" counts
                // as disabled; a missing key keeps the selection. Worked example: current SHA1,
                // SHA1 key "false", default "MD5" gives MD5. Current SHA1 with the SHA1 key
                // missing stays SHA1.
                string key;
                key = "Result.sections.Modify.settings.TargetFileNameFormat.values.FNV1a.available".Replace(".", "");
                // The TryGetValue calls in this chain reuse value, overwriting the default name
                // read earlier. The fallback value has already been captured in
                // SavedTargetFileNameFormat, so nothing is lost.
                if (ConfigDictionary.TryGetValue(key, out value) && (value == "false") && (TargetFileNameFormat == TargetFileNameFormat.FNV1a))
                    TargetFileNameFormat = SavedTargetFileNameFormat;
                else
                {
                    key = "Result.sections.Modify.settings.TargetFileNameFormat.values.MatchSource.available".Replace(".", "");
                    // MatchSource is also dropped when the source format does not accept it, even
                    // if its key is "true" or missing. The OR is grouped inside parentheses, so
                    // the equality test against MatchSource applies to both causes.
                    if (((ConfigDictionary.TryGetValue(key, out value) && (value == "false")) || (!MailFormatHelper.AcceptsMatchSource(SourceMailFormat))) && (TargetFileNameFormat == TargetFileNameFormat.MatchSource))
                        TargetFileNameFormat = SavedTargetFileNameFormat;
                    else
                    {
                        key = "Result.sections.Modify.settings.TargetFileNameFormat.values.SHA1.available".Replace(".", "");
                        if (ConfigDictionary.TryGetValue(key, out value) && (value == "false") && (TargetFileNameFormat == TargetFileNameFormat.SHA1))
                            TargetFileNameFormat = SavedTargetFileNameFormat;
                        else
                        {
                            key = "Result.sections.Modify.settings.TargetFileNameFormat.values.NativeUID.available".Replace(".", "");
                            if (ConfigDictionary.TryGetValue(key, out value) && (value == "false") && (TargetFileNameFormat == TargetFileNameFormat.NativeUID))
                                TargetFileNameFormat = SavedTargetFileNameFormat;
                            else
                            {
                                key = "Result.sections.Modify.settings.TargetFileNameFormat.values.TargetFolder.available".Replace(".", "");
                                // TargetFolder mirrors the MatchSource rule, using the target
                                // format instead. It is replaced when its key is "false" or when
                                // AcceptsTargetFolderOption rejects TargetMailFormat.
                                if (((ConfigDictionary.TryGetValue(key, out value) && (value == "false")) || (!MailFormatHelper.AcceptsTargetFolderOption(TargetMailFormat))) && (TargetFileNameFormat == TargetFileNameFormat.TargetFolder))
                                    TargetFileNameFormat = SavedTargetFileNameFormat;
                                else
                                {
                                    key = "Result.sections.Modify.settings.TargetFileNameFormat.values.Template.available".Replace(".", "");
                                    if (ConfigDictionary.TryGetValue(key, out value) && (value == "false") && (TargetFileNameFormat == TargetFileNameFormat.Template))
                                        TargetFileNameFormat = SavedTargetFileNameFormat;
                                    else
                                    {
                                        key = "Result.sections.Modify.settings.TargetFileNameFormat.values.MD5.available".Replace(".", "");
                                        if (ConfigDictionary.TryGetValue(key, out value) && (value == "false") && (TargetFileNameFormat == TargetFileNameFormat.MD5))
                                            TargetFileNameFormat = SavedTargetFileNameFormat;
                                        else
                                        {
                                            key = "Result.sections.Modify.settings.TargetFileNameFormat.values.MIH_Plus.available".Replace(".", "");
                                            if (ConfigDictionary.TryGetValue(key, out value) && (value == "false") && (TargetFileNameFormat == TargetFileNameFormat.MIH_Plus))
                                                TargetFileNameFormat = SavedTargetFileNameFormat;

                                            else if (TargetFileNameFormat == TargetFileNameFormat.None)
                                                TargetFileNameFormat = SavedTargetFileNameFormat;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            // Raised whether or not the value changed and whether or not an exception occurred, so
            // bindings always re-read the format.
            NotifyPropertyChanged("TargetFileNameFormat");
        }

        /// <summary>
        /// Changing the source format updates the derived short name, marks the settings as
        /// modified and raises notifications for the properties that depend on it. It then rechecks
        /// readiness to start.
        /// </summary>
        public MailFormat SourceMailFormat
        {
            get { return _sourceMailFormat; }
            set
            {
                if (_sourceMailFormat != value)
                {
                    _sourceMailFormat = value;
                    IsModified = true;
                    // Goes through the short-format setter, which notifies only on an actual
                    // change. The explicit notification below means one is raised even when two
                    // formats share a short name.
                    SourceMailShortFormat = MailFormatHelper.GetMailShortFormat(value);
                    NotifyPropertyChanged("SourceMailFormat");
                    NotifyPropertyChanged("SourceMailShortFormat");
                    // MailFormatHasMailStore and MailFormatHasSizeInfo are computed from
                    // SourceMailFormat and have no backing fields. This is their only change
                    // notification here.
                    NotifyPropertyChanged("MailFormatHasMailStore");
                    NotifyPropertyChanged("MailFormatHasSizeInfo");

                    // While a run is in progress the readiness check is skipped. The value and
                    // notifications still change.
                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                        _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        private MailFormat _sourceMailFormat;

        /// <summary>
        /// Derived from SourceMailFormat, so it does not touch IsModified. Assigning it directly
        /// would let it drift from the format until the format next changes.
        /// </summary>
        public string SourceMailShortFormat
        {
            get { return _sourceMailShortFormat; }
            set
            {
                if (_sourceMailShortFormat != value)
                {
                    _sourceMailShortFormat = value;
                    NotifyPropertyChanged("SourceMailShortFormat");
                }
            }
        }
        private string _sourceMailShortFormat;

        /// <summary>
        /// Stores "(None)" instead of null for the IMAP account file. A change marks the settings
        /// as modified and, when not running, rechecks readiness.
        /// </summary>
        public string SourceImapFullFileName
        {
            get { return _sourceImapFullFileName; }
            set
            {
                // Null is normalized before the comparison, so assigning null when the value is
                // already "(None)" is a no-op. Until the first assignment, the field itself is
                // still null.
                if (value == null)
                    value = "(None)";

                if (_sourceImapFullFileName != value)
                {
                    _sourceImapFullFileName = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceImapFullFileName");

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                        _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        /// <summary>
        /// Raises the change notification without changing the value or IsModified, so bound
        /// controls re-read the current value.
        /// </summary>
        public void Notify_SourceImapFullFileName()
        {
            NotifyPropertyChanged("SourceImapFullFileName");
        }

        private string _sourceImapFullFileName;

        /// <summary>
        /// Same "(None)" normalization and readiness behaviour as SourceImapFullFileName, applied
        /// to the OAuth token file.
        /// </summary>
        public string SourceOAuthTokenFullFileName
        {
            get { return _sourceOAuthTokenFullFileName; }
            set
            {
                if (value == null)
                    value = "(None)";

                if (_sourceOAuthTokenFullFileName != value)
                {
                    _sourceOAuthTokenFullFileName = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceOAuthTokenFullFileName");

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                        _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        private string _sourceOAuthTokenFullFileName;

        /// <summary>
        /// Uses the same "(None)" normalization as the IMAP and OAuth file names, but unlike them
        /// it does not recheck readiness.
        /// </summary>
        public string SourceMicrosoftV6FileName
        {
            get { return _sourceMicrosoftV6FileName; }
            set
            {
                if (value == null)
                    value = "(None)";

                if (_sourceMicrosoftV6FileName != value)
                {
                    _sourceMicrosoftV6FileName = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceMicrosoftV6FileName");
                }
            }
        }
        private string _sourceMicrosoftV6FileName;

        /// <summary>
        /// Identical to SourceMicrosoftV6FileName: "(None)" for null, marks as modified, no
        /// readiness check.
        /// </summary>
        public string SourceGoogleV6FileName
        {
            get { return _sourceGoogleV6FileName; }
            set
            {
                if (value == null)
                    value = "(None)";

                if (_sourceGoogleV6FileName != value)
                {
                    _sourceGoogleV6FileName = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceGoogleV6FileName");
                }
            }
        }
        private string _sourceGoogleV6FileName;

        /// <summary>
        /// This and the option properties that follow use the basic pattern: store on change, mark
        /// as modified and notify, with no readiness check.
        /// </summary>
        public MaxCloudFileSize MaxCloudFileSize
        {
            get { return _maxCloudFileSize; }
            set
            {
                if (_maxCloudFileSize != value)
                {
                    _maxCloudFileSize = value;
                    IsModified = true;
                    NotifyPropertyChanged("MaxCloudFileSize");
                }
            }
        }
        private MaxCloudFileSize _maxCloudFileSize;

        public bool MatchCloudFileVersion
        {
            get { return _matchCloudFileVersion; }
            set
            {
                if (_matchCloudFileVersion != value)
                {
                    _matchCloudFileVersion = value;
                    IsModified = true;
                    NotifyPropertyChanged("MatchCloudFileVersion");
                }
            }
        }
        private bool _matchCloudFileVersion;

        public bool SourceMimecastDownload
        {
            get { return _sourceMimecastDownload; }
            set
            {
                if (_sourceMimecastDownload != value)
                {
                    _sourceMimecastDownload = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceMimecastDownload");
                }
            }
        }
        private bool _sourceMimecastDownload;

        public bool SourceHasOutlookOption
        {
            get { return _sourceHasOutlookOption; }
            set
            {
                if (_sourceHasOutlookOption != value)
                {
                    _sourceHasOutlookOption = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceHasOutlookOption");
                }
            }
        }
        private bool _sourceHasOutlookOption;

        public bool SourceHasNamespace
        {
            get { return _sourceHasNamespace; }
            set
            {
                if (_sourceHasNamespace != value)
                {
                    _sourceHasNamespace = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceHasNamespace");
                }
            }
        }
        private bool _sourceHasNamespace;

        /// <summary>
        /// Unlike the Has-flags around it, the namespace text feeds the readiness check when not
        /// running.
        /// </summary>
        public string SourceNamespace
        {
            get { return _sourceNamespace; }
            set
            {
                if (_sourceNamespace != value)
                {
                    _sourceNamespace = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceNamespace");

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                        _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        private string _sourceNamespace;

        /// <summary>
        /// Re-raises the namespace notification without changing the value or IsModified.
        /// </summary>
        public void Notify_SourceNamespace()
        {
            NotifyPropertyChanged("SourceNamespace");
        }

        /// <summary>
        /// Plain auto-property. Assigning it raises no notification and does not mark anything as
        /// modified.
        /// </summary>
        public string DelayedSourceNamespace { get; set; } // set when data available.

        /// <summary>
        /// A profile change marks the settings as modified and, when not running, rechecks
        /// readiness.
        /// </summary>
        public string SourceMapiProfile
        {
            get { return _sourceMapiProfile; }
            set
            {
                if (_sourceMapiProfile != value)
                {
                    _sourceMapiProfile = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceMapiProfile");

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                        _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        private string _sourceMapiProfile;

        public void Notify_SourceMapiProfile()
        {
            NotifyPropertyChanged("SourceMapiProfile");
        }

        public string DelayedSourceMapiProfile { get; set; } // set when data available.

        /// <summary>
        /// Unlike the MAPI profile, a store change does not set IsModified. It still notifies and,
        /// when not running, rechecks readiness.
        /// </summary>
        public string SourceMapiStore
        {
            get { return _sourceMapiStore; }
            set
            {
                if (_sourceMapiStore != value)
                {
                    _sourceMapiStore = value;
                    NotifyPropertyChanged("SourceMapiStore");

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                        _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        private string _sourceMapiStore;

        public void Notify_SourceMapiStore()
        {
            NotifyPropertyChanged("SourceMapiStore");
        }

        /// <summary>
        /// Plain holder like the other Delayed values, with no notification or modified effect.
        /// </summary>
        public string DelayedSourceMapiStore { get; set; } // set when data available.

        public bool SourceHasDelegateAddress
        {
            get { return _sourceHasDelegateAddress; }
            set
            {
                if (_sourceHasDelegateAddress != value)
                {
                    _sourceHasDelegateAddress = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceHasDelegateAddress");
                }
            }
        }
        private bool _sourceHasDelegateAddress;

        /// <summary>
        /// The delegate address feeds the readiness check when not running. Its
        /// SourceHasDelegateAddress flag does not.
        /// </summary>
        public string SourceDelegateAddress
        {
            get { return _sourceDelegateAddress; }
            set
            {
                if (_sourceDelegateAddress != value)
                {
                    _sourceDelegateAddress = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceDelegateAddress");

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                        _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        private string _sourceDelegateAddress;

        /// <summary>
        /// The source location is one of the inputs that, when not running, triggers a readiness
        /// recheck on every change.
        /// </summary>
        public string SourceMailLocation
        {
            get { return _sourceMailLocation; }
            set
            {
                if (_sourceMailLocation != value)
                {
                    _sourceMailLocation = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceMailLocation");

                    if (_session.ConsoleStatus != ConsoleStatus.Running)
                        _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        private string _sourceMailLocation;

        /// <summary>
        /// Stored as a plain string. A change marks the settings as modified and notifies, with no
        /// readiness check.
        /// </summary>
        public string SourceZipPassword
        {
            get { return _sourceZipPassword; }
            set
            {
                if (_sourceZipPassword != value)
                {
                    _sourceZipPassword = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourceZipPassword");
                }
            }
        }
        private string _sourceZipPassword;

        public string SourcePstPassword
        {
            get { return _sourcePstPassword; }
            set
            {
                if (_sourcePstPassword != value)
                {
                    _sourcePstPassword = value;
                    IsModified = true;
                    NotifyPropertyChanged("SourcePstPassword");
                }
            }
        }
        private string _sourcePstPassword;

        /// <summary>
        /// Recomputed from SourceMailFormat on every read. The SourceMailFormat setter raises its
        /// notification.
        /// </summary>
        public bool MailFormatHasMailStore
        {
            get
            {
                return MailFormatHelper.HasMailStore(SourceMailFormat);
            }
        }
        public bool MailFormatHasSizeInfo
        {
            get
            {
                return MailFormatHelper.HasSizeInfo(SourceMailFormat);
            }
        }

        /// <summary>
        /// Changing the target format marks the settings as modified, recomputes the short name and
        /// notifies the properties that depend on the format. The readiness check here runs even
        /// while a run is in progress, unlike the source-side setters.
        /// </summary>
        public MailFormat TargetMailFormat
        {
            get { return _targetMailFormat; }
            set
            {
                if (_targetMailFormat != value)
                {
                    _targetMailFormat = value;
                    IsModified = true;
                    TargetMailShortFormat = MailFormatHelper.GetMailShortFormat(value);
                    NotifyPropertyChanged("TargetMailFormat");
                    NotifyPropertyChanged("TargetMailShortFormat");
                    NotifyPropertyChanged("CanCreateIndex");
                    NotifyPropertyChanged("CanAppendMail");
                    NotifyPropertyChanged("CreatesMultipleFiles");
                    // Runs after the format and its dependent notifications, so it sees the new
                    // target format.
                    UpdateEnableAppendMail();

                    _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        private MailFormat _targetMailFormat;

        /// <summary>
        /// Derived from TargetMailFormat and does not set IsModified, mirroring
        /// SourceMailShortFormat.
        /// </summary>
        public string TargetMailShortFormat
        {
            get { return _targetMailShortFormat; }
            set
            {
                if (_targetMailShortFormat != value)
                {
                    _targetMailShortFormat = value;
                    NotifyPropertyChanged("TargetMailShortFormat");
                }
            }
        }
        private string _targetMailShortFormat;

        public bool TargetHasExcelOption
        {
            get { return _targetHasExcelOption; }
            set
            {
                if (_targetHasExcelOption != value)
                {
                    _targetHasExcelOption = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetHasExcelOption");
                }
            }
        }
        private bool _targetHasExcelOption;

        /// <summary>
        /// Normalizes null to "(None)" like the source IMAP file. The readiness check is not
        /// skipped while running.
        /// </summary>
        public string TargetImapFullFileName
        {
            get { return _targetImapFullFileName; }
            set
            {
                if (value == null)
                    value = "(None)";

                if (_targetImapFullFileName != value)
                {
                    _targetImapFullFileName = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetImapFullFileName");

                    _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        public void Notify_TargetImapFullFileName()
        {
            NotifyPropertyChanged("TargetImapFullFileName");
        }

        private string _targetImapFullFileName;

        /// <summary>
        /// Same "(None)" normalization as the target IMAP file, with an unconditional readiness
        /// check.
        /// </summary>
        public string TargetOAuthTokenFullFileName
        {
            get { return _targetOAuthTokenFullFileName; }
            set
            {
                if (value == null)
                    value = "(None)";

                if (_targetOAuthTokenFullFileName != value)
                {
                    _targetOAuthTokenFullFileName = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetOAuthTokenFullFileName");

                    _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        private string _targetOAuthTokenFullFileName;

        public bool TargetHasOutlookOption
        {
            get { return _targetHasOutlookOption; }
            set
            {
                if (_targetHasOutlookOption != value)
                {
                    _targetHasOutlookOption = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetHasOutlookOption");
                }
            }
        }

        private bool _targetHasOutlookOption;

        public bool TargetHasNamespace
        {
            get { return _targetHasNamespace; }
            set
            {
                if (_targetHasNamespace != value)
                {
                    _targetHasNamespace = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetHasNamespace");
                }
            }
        }
        private bool _targetHasNamespace;

        /// <summary>
        /// Unlike SourceNamespace, a target namespace change marks the settings as modified and
        /// notifies but never rechecks readiness.
        /// </summary>
        public string TargetNamespace
        {
            get { return _targetNamespace; }
            set
            {
                if (_targetNamespace != value)
                {
                    _targetNamespace = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetNamespace");
                }
            }
        }
        private string _targetNamespace;

        public string DelayedTargetNamespace { get; set; } // set when data available.

        /// <summary>
        /// Marks as modified and notifies only. Unlike SourceMapiProfile, there is no readiness
        /// check.
        /// </summary>
        public string TargetMapiProfile
        {
            get { return _targetMapiProfile; }
            set
            {
                if (_targetMapiProfile != value)
                {
                    _targetMapiProfile = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetMapiProfile");
                }
            }
        }
        private string _targetMapiProfile;

        public string DelayedTargetMapiProfile { get; set; } // set when data available.

        public void Notify_TargetMapiProfile()
        {
            NotifyPropertyChanged("TargetMapiProfile");
        }

        /// <summary>
        /// Unlike SourceMapiStore, this target store setter does set IsModified. It does not
        /// recheck readiness.
        /// </summary>
        public string TargetMapiStore
        {
            get { return _targetMapiStore; }
            set
            {
                if (_targetMapiStore != value)
                {
                    _targetMapiStore = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetMapiStore");
                }
            }
        }
        private string _targetMapiStore;

        public string DelayedTargetMapiStore { get; set; } // set when data available.

        public void Notify_TargetMapiStore()
        {
            NotifyPropertyChanged("TargetMapiStore");
        }

        public bool TargetHasDelegateAddress
        {
            get { return _targetHasDelegateAddress; }
            set
            {
                if (_targetHasDelegateAddress != value)
                {
                    _targetHasDelegateAddress = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetHasDelegateAddress");
                }
            }
        }
        private bool _targetHasDelegateAddress;

        /// <summary>
        /// Marks as modified and notifies only. The source delegate address, by contrast, also
        /// rechecks readiness.
        /// </summary>
        public string TargetDelegateAddress
        {
            get { return _targetDelegateAddress; }
            set
            {
                if (_targetDelegateAddress != value)
                {
                    _targetDelegateAddress = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetDelegateAddress");
                }
            }
        }
        private string _targetDelegateAddress;

        /// <summary>
        /// A display link for the target. Changing it does not set IsModified; it notifies and asks
        /// the session to refresh its open-target-section state.
        /// </summary>
        public string TargetMailLocationLink
        {
            get { return _targetMailLocationLink; }
            set
            {
                if (_targetMailLocationLink != value)
                {
                    _targetMailLocationLink = value;
                    NotifyPropertyChanged("TargetMailLocationLink");

                    _session.Notify_ShowOpenTargetSection();
                }
            }
        }
        private string _targetMailLocationLink;

        /// <summary>
        /// After the notification, the session refreshes its open-target-location state and then
        /// rechecks readiness, even while running.
        /// </summary>
        public string TargetMailLocation
        {
            get { return _targetMailLocation; }
            set
            {
                if (_targetMailLocation != value)
                {
                    _targetMailLocation = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetMailLocation");
                    // Called before the readiness check, so both see the new location already
                    // stored.
                    _session.Notify_ShowOpenTargetLocation();

                    _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        private string _targetMailLocation;

        /// <summary>
        /// Marks as modified and rechecks readiness unconditionally. It does not refresh the
        /// open-target-location state.
        /// </summary>
        public string TargetCloudAttachmentLocation
        {
            get { return _targetCloudAttachmentLocation; }
            set
            {
                if (_targetCloudAttachmentLocation != value)
                {
                    _targetCloudAttachmentLocation = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetCloudAttachmentLocation");

                    _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        private string _targetCloudAttachmentLocation;

        /// <summary>
        /// Follows the same steps as TargetMailLocation: mark as modified, notify, refresh the
        /// open-target-location state, then recheck readiness.
        /// </summary>
        public string TargetPstFile
        {
            get { return _targetPstFile; }
            set
            {
                if (_targetPstFile != value)
                {
                    _targetPstFile = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetPstFile");
                    _session.Notify_ShowOpenTargetLocation();

                    _session.CheckIfReadyToStart(null, null);
                }
            }
        }
        private string _targetPstFile;

        /// <summary>
        /// Stored as a plain string. A change marks the settings as modified and notifies only.
        /// </summary>
        public string TargetPstPassword
        {
            get { return _targetPstPassword; }
            set
            {
                if (_targetPstPassword != value)
                {
                    _targetPstPassword = value;
                    IsModified = true;
                    NotifyPropertyChanged("TargetPstPassword");
                }
            }
        }
        private string _targetPstPassword;

        /// <summary>
        /// Backing fields for further settings. Each one starts at its type's default (null, false,
        /// 0 or the enum's zero value) unless it is initialized here.
        /// </summary>
        private string _date;
        private string _dateFrom;
        private string _dateTo;
        private string _nativeDate;
        private string _nativeDateFrom;
        private string _nativeDateTo;
        private PdfFileStandard _pdfFileStandard;
        private LimitPstFileSize _limitPstFileSize;
        private bool _exportAllToASingleFile;
        private bool _showTargetFolderPathFormat;
        private bool _showAllowEmbeddedAttachments;
        private bool _allowEmbeddedAttachments;
        private bool _createIndex;
        private bool _appendMail;
        private bool _enableAppendMail;
        private bool _addMetadataToHeader;
        private bool _includeHiddenFolders;
        private bool _includeUnpurgedFolder;
        private bool _showMapiOpenRemoteStore;
        private bool _mapiOpenRemoteStore;
        private bool _collectCloudAttachments;
        private bool _showTargetCloudAttachmentLocation;
        private bool _removeJournalingEnvelope;
        private TargetFolderPathFormat _targetFolderPathFormat;
        private TargetFileNameFormat _targetFileNameFormat;
        private string _targetFolderPathTemplate;
        private string _fileNameTemplate;
        private string _fieldsFileFullName;
        private string _modifierScriptFullName;
        private bool _searchAttachments;
        private bool _searchInContainers;
        private bool _searchFileMetadata;
        private bool _skipDuplicates;
        private bool _showSkipUnpurged;
        private bool _skipUnpurged;

        private bool _isChecked_NativeAnyDate;
        private bool _isChecked_NativeSpecificDate;
        private bool _isChecked_NativeDateRange;

        private bool _isChecked_AnyDate;
        private bool _isChecked_SpecificDate;
        private bool _isChecked_DateRange;

        private bool _tokenization;

        private string _tokenizationLabel;

        private bool _smartCaseDetection;

        private string _caseDetectionLabel;

        private string _searchListFile;
        private string _folderList;
        private string _folderSearch;
        private string _folderSearchCriteria;
        private string _nativeSearch;
        private string _nativeSearchCriteria;
        private string _itemSearch;
        private string _itemSearchCriteria;
        private string _scriptFileFullName;
        private bool _saveIncrementalData;
        private bool _incrementalProcessing;
        /// <summary>
        /// Nullable so that, besides true and false, they can hold null, which is the value they
        /// start with.
        /// </summary>
        private bool? _folderFilterIsValid = null;
        private bool? _itemFilterIsValid = null;
        private bool _enableAiFiltering;
        private bool _showIncludeHiddenFolders;
        private bool _showIncludeUnpurgedFolder;

        private bool _isChecked_ProcessAllFolders;
        private bool _isChecked_SelectInFolderTree;
        private bool _showFolderSearchQuery;
        private bool _isChecked_FolderSearchQuery;

        private bool _isChecked_ProcessAll;
        private bool _isChecked_NativeDateFilter;
        private bool _isChecked_NativeSearchQuery;

        private bool _isChecked_ProcessAllItems;
        private bool _isChecked_BasicSearch;
        private bool _isChecked_ItemSearchQuery;

        private bool _showNativeSearchQuery;
        private bool _showNativeFilterSection;
        private bool _showWarningNativeFilterSection;
        /// <summary>
        /// Both error locations start at 0, like any int field, until something assigns them.
        /// </summary>
        private int _folderFilterErrorLocation;
        private int _itemFilterErrorLocation;
        private string _folderFilterErrorMessage;
        private string _itemFilterErrorMessage;

        /// <summary>
        /// A public field, not a property, so changes to it raise no notification. It starts as an
        /// empty stack, and the last pushed entry comes off first.
        /// </summary>
        public Stack<string> FilterFolderList = new();

        /// <summary>
        /// Backing field for the IsModified gate. It starts false and the constructor sets it to
        /// false explicitly.
        /// </summary>
        private bool _canChange_IsModified_Flag;

        /// <summary>
        /// A hack to avoid changing the modified flag when not wanted.
        /// </summary>
        public bool CanChange_IsModified_Flag
        {
            // The setter only stores the new value. It raises no notification and does not itself
            // change IsModified.
            get { return _canChange_IsModified_Flag; }
            set
            {
                if (_canChange_IsModified_Flag != value)
                {
                    _canChange_IsModified_Flag = value;
                }
            }
        }

        private bool _isModified;

        /// <summary>
        /// The modified flag that almost every setter above writes to.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return _isModified;
            }
            set
            {
                // A write takes effect only when it is a real change, the gate is open and
                // App.IsInitialized is true. For example, with the gate open but the app not yet
                // initialized, IsModified = true is ignored and the flag stays as it was.
                if ((_isModified != value) && CanChange_IsModified_Flag && App.IsInitialized)
                {
                    _isModified = value;
                }
            }
        }

        private bool _canChange_IsSourceFolderTreeModified_Flag;

        /// <summary>
        /// Gate for IsSourceFolderTreeModified. Its setter only stores the value and raises no
        /// notification.
        /// </summary>
        public bool CanChange_IsSourceFolderTreeModified_Flag
        {
            get { return _canChange_IsSourceFolderTreeModified_Flag; }
            set
            {
                if (_canChange_IsSourceFolderTreeModified_Flag != value)
                {
                    _canChange_IsSourceFolderTreeModified_Flag = value;
                }
            }
        }

        private bool _isSourceFolderTreeModified;

        /// <summary>
        /// Kept separate from IsModified, so folder-tree changes and other setting changes are
        /// tracked apart.
        /// </summary>
        public bool IsSourceFolderTreeModified
        {
            get
            {
                return _isSourceFolderTreeModified;
            }
            set
            {
                // Unlike IsModified, this gate does not also require App.IsInitialized. A write
                // succeeds whenever it is a change and its own flag is open.
                if ((_isSourceFolderTreeModified != value) && CanChange_IsSourceFolderTreeModified_Flag)
                {
                    _isSourceFolderTreeModified = value;
                }
            }
        }
    }
}
