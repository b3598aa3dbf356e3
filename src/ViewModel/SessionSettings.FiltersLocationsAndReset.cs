/*
 * Summarizes which filters are active, validates the folder and item search criteria, remembers
 * the last source and target location for each mail format, builds a date-range script, resets the
 * settings to defaults and copies them into a new instance. Validation and script building both go
 * through the query console model returned by Model.A4MQueryConsoleModel.Get(false); when that
 * returns null, the results keep their neutral values. Saving a last location writes it to this
 * instance and then passes it to the application-wide SyviZaSettings_VM, while lookups read only
 * this instance. Reset puts the "(None)" placeholder into the file name fields, and FilterIsOnText
 * compares the script and search list names against it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SyviZa.ViewModel
{
    public partial class SessionSettings : MVVM.Base_VM
    {
        #region Properties

        #region Refresh Properties

        /// <summary>
        /// Builds the search-and-filter label: the localized "lblSearchAndFilter" text, then ": ",
        /// then the active filter kinds joined with "+". A kind is added only when its option is
        /// checked and its value is filled in. For example, a folder query plus an item date range
        /// gives ": Folder+Item", and nothing active gives ": None". The order Folder, Native,
        /// Item, Script comes from the order of the checks below.
        /// </summary>
        public string FilterIsOnText
        {
            get
            {
                // Starting at "None" lets each later section tell whether it adds the first tag,
                // which replaces "None", or a further tag, which is appended after "+".
                string caption = "None";

                bool hasUncheckedFolder = false;
                // Only the folder tree walk sets hasUncheckedFolder. Any exception thrown while
                // reading the tree is swallowed and leaves the flag false, so in that case tree
                // selection alone cannot add the Folder tag.
                try
                {
                    // The walk starts at the first root node only. It is skipped until the tree is
                    // loaded and has at least one node, and the flag is passed by ref so the
                    // recursive check can set it.
                    if (_session.IsSourceFolderTreeLoaded && _session.SourceFolderTreeView.Count > 0)
                        _session.ManageFolderTree.CheckHasUncheckedFolderInFolderTree(_session.SourceFolderTreeView[0], ref hasUncheckedFolder);
                }
                catch (Exception)
                {
                }

                // && binds tighter than ||, so either condition alone adds Folder. The first is
                // tree selection on with some folder unchecked. The second is the folder query on
                // with non-empty query text.
                if (IsChecked_SelectInFolderTree && hasUncheckedFolder || IsChecked_FolderSearchQuery && FolderSearchCriteria != "")
                    caption = "Folder";

                // Native filters count only while their section is shown, so values left in hidden
                // native fields do not change the caption.
                if (ShowNativeFilterSection)
                {
                    // The date part counts when the native date filter is on and either a specific
                    // date is set or at least one end of the range is set; a range with only From
                    // or only To is enough. A non-blank native query counts by itself, whether or
                    // not the date filter is on.
                    if (IsChecked_NativeDateFilter && (IsChecked_NativeSpecificDate && (!string.IsNullOrWhiteSpace(NativeDate)) ||
                        IsChecked_NativeDateRange && ((!string.IsNullOrWhiteSpace(NativeDateFrom)) || (!string.IsNullOrWhiteSpace(NativeDateTo)))) ||
                        IsChecked_NativeSearchQuery && (!string.IsNullOrWhiteSpace(NativeSearchCriteria)))
                    {
                        if (caption == "None")
                            caption = "Native";
                        else
                            caption += "+Native";
                    }
                }

                // Item is added when basic search is on and any of its options applies: skip
                // duplicates, skip unpurged, a non-blank specific date, either end of a date
                // range, or a search list file other than "(None)". It is also added,
                // independently, when the item query is on with non-empty text.
                if (IsChecked_BasicSearch && (SkipDuplicates || SkipUnpurged || IsChecked_SpecificDate && (!String.IsNullOrWhiteSpace(Date)) ||
                    IsChecked_DateRange && ((!string.IsNullOrWhiteSpace(DateFrom)) || (!string.IsNullOrWhiteSpace(DateTo))) ||
                    SearchListFile != "(None)") || IsChecked_ItemSearchQuery && ItemSearchCriteria != "")
                {
                    if (caption == "None")
                        caption = "Item";
                    else
                        caption += "+Item";
                }

                // Both the empty string and the "(None)" placeholder that Reset assigns mean no
                // script is chosen.
                if (ScriptFileFullName != "" && ScriptFileFullName != "(None)")
                {
                    if (caption == "None")
                        caption = "Script";
                    else
                        caption += "+Script";
                }

                return App.Localized["lblSearchAndFilter"] + ": " + caption;
            }
        }

        #endregion

        /// <summary>
        /// Runs the folder criteria through ValidateFilter and publishes validity, error location
        /// and message together. If the console model is missing or returns no result, the values
        /// are null, -1 and an empty string.
        /// </summary>
        public void ValidateFolderSearchCriteria()
        {
            FolderSearchCriteriaIsValid = ValidateFilter(FilterType.Folder, FolderSearchCriteria, out int errorLocation, out string errorMessage);
            FolderSearchCriteriaErrorLocation = errorLocation;
            FolderSearchCriteriaErrorMessage = errorMessage;
        }

        /// <summary>
        /// Same steps as the folder version, but for the item criteria, with FilterType.Item passed
        /// to the console model.
        /// </summary>
        public void ValidateItemSearchCriteria()
        {
            ItemSearchCriteriaIsValid = ValidateFilter(FilterType.Item, ItemSearchCriteria, out int errorLocation, out string errorMessage);
            ItemSearchCriteriaErrorLocation = errorLocation;
            ItemSearchCriteriaErrorMessage = errorMessage;
        }

        /// <summary>
        /// Sets the folder validation state back to the values ValidateFilter starts from: null
        /// validity, location -1 and an empty message.
        /// </summary>
        public void TurnOffFolderSearchCriteriaValidation()
        {
            FolderSearchCriteriaIsValid = null;
            FolderSearchCriteriaErrorLocation = -1;
            FolderSearchCriteriaErrorMessage = "";
        }

        /// <summary>
        /// Item counterpart of the folder reset, using the same neutral values.
        /// </summary>
        public void TurnOffItemSearchCriteriaValidation()
        {
            ItemSearchCriteriaIsValid = null;
            ItemSearchCriteriaErrorLocation = -1;
            ItemSearchCriteriaErrorMessage = "";
        }

        /// <summary>
        /// Returns one of three results. True comes with the console's Result text as the message.
        /// False comes with an error location and message. Null means there was no console model or
        /// no result object. The filter type is passed to the console as its enum name.
        /// </summary>
        bool? ValidateFilter(FilterType filterType, string filterString, out int errorLocation, out string errorMessage)
        {
            // These defaults are returned unchanged if any of the checks below stops processing.
            bool? isValid = null;
            errorLocation = -1;
            errorMessage = "";

            // If no console model is returned, validation does not run and the method gives back
            // null, -1 and an empty message.
            Model.A4MQueryConsoleModel A4MQueryConsoleModel = Model.A4MQueryConsoleModel.Get(false);
            if (A4MQueryConsoleModel != null)
            {
                Model.FilterScriptArgs filterScriptArgs = A4MQueryConsoleModel.ValidateFilter(filterType.ToString(), filterString);
                if (filterScriptArgs != null)
                {
                    // An ErrorCode of 0 means success; any other value counts as a failure.
                    if (filterScriptArgs.ErrorCode == 0)
                    {
                        isValid = true;
                        // On success the message carries the console's Result text instead of
                        // staying empty.
                        errorMessage = filterScriptArgs.Result;
                    }
                    else
                    {
                        isValid = false;
                        // The reported offset is reduced by one, so an offset of 5 becomes
                        // location 4. An offset of 0 would give -1, the same value used when there
                        // is no location.
                        errorLocation = filterScriptArgs.ErrorOffset - 1;
                        errorMessage = filterScriptArgs.ErrorMsg;
                    }
                }
            }

            return isValid;
        }
        #region Last Mail Locations

        /// <summary>
        /// Stores the location under the current SourceMailFormat rather than a format passed in,
        /// so the source format must be set before this is called. Formats without a case here,
        /// such as None or IMAP, change no field of this instance, but the location is still passed
        /// on to the application settings below.
        /// </summary>
        public void SaveLastSourceMailLocationFromFormat(string location)
        {
            switch (SourceMailFormat)
            {
                case MailFormat.DiskImage:
                    LastSourceMailLocation_DiskImage = location;
                    break;
                case MailFormat.EML:
                    LastSourceMailLocation_EML = location;
                    break;
                case MailFormat.EMLX:
                    LastSourceMailLocation_EMLX = location;
                    break;
                case MailFormat.GoogleVault:
                    LastSourceMailLocation_GoogleVault = location;
                    break;
                case MailFormat.Maildir:
                    LastSourceMailLocation_Maildir = location;
                    break;
                // MapiMsg and Msg share one remembered location, as do MapiPst and PST below, so
                // switching between the paired formats offers the same path.
                case MailFormat.MapiMsg:
                case MailFormat.Msg:
                    LastSourceMailLocation_Msg = location;
                    break;
                case MailFormat.MapiPst:
                case MailFormat.PST:
                    LastSourceMailLocation_PST = location;
                    break;
                case MailFormat.Mbox:
                    LastSourceMailLocation_Mbox = location;
                    break;
                case MailFormat.Mimecast:
                    LastSourceMailLocation_Mimecast = location;
                    break;
                case MailFormat.OLM:
                    LastSourceMailLocation_OLM = location;
                    break;
                case MailFormat.OST:
                    LastSourceMailLocation_OST = location;
                    break;
                case MailFormat.OtherFormat:
                    LastSourceMailLocation_OtherFormat = location;
                    break;
                case MailFormat.Proofpoint:
                    LastSourceMailLocation_Proofpoint = location;
                    break;
                case MailFormat.SeaMonkey:
                    LastSourceMailLocation_SeaMonkey = location;
                    break;
                case MailFormat.Takeout:
                    LastSourceMailLocation_Takeout = location;
                    break;
                case MailFormat.Thunderbird:
                    LastSourceMailLocation_Thunderbird = location;
                    break;
            }

            // Runs after the switch for every format, passing the format together with the
            // location, even when no local field matched.
            SyviZaSettings_VM.Get().SaveLastSourceMailLocationFromFormat(SourceMailFormat, location);
        }

        /// <summary>
        /// Reads the field that SaveLastSourceMailLocationFromFormat writes for the same format,
        /// with the same MapiMsg/Msg and MapiPst/PST pairing. Unlike the save, the format comes in
        /// as a parameter, so it can be queried for a format that is not the current one.
        /// </summary>
        public string GetLastSourceMailLocationFromFormat(MailFormat mailFormat)
        {
            switch (mailFormat)
            {
                case MailFormat.DiskImage:
                    return LastSourceMailLocation_DiskImage;
                case MailFormat.EML:
                    return LastSourceMailLocation_EML;
                case MailFormat.EMLX:
                    return LastSourceMailLocation_EMLX;
                case MailFormat.GoogleVault:
                    return LastSourceMailLocation_GoogleVault;
                case MailFormat.Maildir:
                    return LastSourceMailLocation_Maildir;
                case MailFormat.MapiMsg:
                case MailFormat.Msg:
                    return LastSourceMailLocation_Msg;
                case MailFormat.MapiPst:
                case MailFormat.PST:
                    return LastSourceMailLocation_PST;
                case MailFormat.Mbox:
                    return LastSourceMailLocation_Mbox;
                case MailFormat.Mimecast:
                    return LastSourceMailLocation_Mimecast;
                case MailFormat.OLM:
                    return LastSourceMailLocation_OLM;
                case MailFormat.OST:
                    return LastSourceMailLocation_OST;
                case MailFormat.OtherFormat:
                    return LastSourceMailLocation_OtherFormat;
                case MailFormat.Proofpoint:
                    return LastSourceMailLocation_Proofpoint;
                case MailFormat.SeaMonkey:
                    return LastSourceMailLocation_SeaMonkey;
                case MailFormat.Takeout:
                    return LastSourceMailLocation_Takeout;
                case MailFormat.Thunderbird:
                    return LastSourceMailLocation_Thunderbird;
                // Formats with no source field, such as None or IMAP, return an empty string
                // rather than null.
                default:
                    return "";
            }
        }
        /// <summary>
        /// Target counterpart of the source save, keyed by the current TargetMailFormat. Its format
        /// set differs from the source one: it covers outputs such as CSV, HTML, JSON, PDF and XML,
        /// and has no case for OLM or Takeout.
        /// </summary>
        public void SaveLastTargetMailLocationFromFormat(string location)
        {
            switch (TargetMailFormat)
            {
                case MailFormat.CSV:
                    LastTargetMailLocation_CSV = location;
                    break;
                case MailFormat.EML:
                    LastTargetMailLocation_EML = location;
                    break;
                case MailFormat.HTML:
                    LastTargetMailLocation_HTML = location;
                    break;
                case MailFormat.IMAP:
                    LastTargetMailLocation_IMAP = location;
                    break;
                case MailFormat.JSON:
                    LastTargetMailLocation_JSON = location;
                    break;
                case MailFormat.MAPI:
                    LastTargetMailLocation_MAPI = location;
                    break;
                case MailFormat.MapiMsg:
                case MailFormat.Msg:
                    LastTargetMailLocation_Msg = location;
                    break;
                case MailFormat.MapiPst:
                case MailFormat.PST:
                    LastTargetMailLocation_PST = location;
                    break;
                case MailFormat.Mbox:
                    LastTargetMailLocation_Mbox = location;
                    break;
                case MailFormat.PDF:
                    LastTargetMailLocation_PDF = location;
                    break;
                case MailFormat.PlainText:
                    LastTargetMailLocation_PlainText = location;
                    break;
                case MailFormat.SeaMonkey:
                    LastTargetMailLocation_SeaMonkey = location;
                    break;
                case MailFormat.TSV:
                    LastTargetMailLocation_TSV = location;
                    break;
                case MailFormat.Thunderbird:
                    LastTargetMailLocation_Thunderbird = location;
                    break;
                case MailFormat.XML:
                    LastTargetMailLocation_XML = location;
                    break;
            }

            // As with the source save, the application-wide settings receive the format and
            // location whatever the format is.
            SyviZaSettings_VM.Get().SaveLastTargetMailLocationFromFormat(TargetMailFormat, location);
        }

        /// <summary>
        /// Mirrors the target save, with the same paired formats; formats without a case, such as
        /// None, return an empty string.
        /// </summary>
        public string GetLastTargetMailLocationFromFormat(MailFormat mailFormat)
        {
            switch (mailFormat)
            {
                case MailFormat.CSV:
                    return LastTargetMailLocation_CSV;
                case MailFormat.EML:
                    return LastTargetMailLocation_EML;
                case MailFormat.HTML:
                    return LastTargetMailLocation_HTML;
                case MailFormat.IMAP:
                    return LastTargetMailLocation_IMAP;
                case MailFormat.JSON:
                    return LastTargetMailLocation_JSON;
                case MailFormat.MAPI:
                    return LastTargetMailLocation_MAPI;
                case MailFormat.MapiMsg:
                case MailFormat.Msg:
                    return LastTargetMailLocation_Msg;
                case MailFormat.MapiPst:
                case MailFormat.PST:
                    return LastTargetMailLocation_PST;
                case MailFormat.Mbox:
                    return LastTargetMailLocation_Mbox;
                case MailFormat.PDF:
                    return LastTargetMailLocation_PDF;
                case MailFormat.PlainText:
                    return LastTargetMailLocation_PlainText;
                case MailFormat.SeaMonkey:
                    return LastTargetMailLocation_SeaMonkey;
                case MailFormat.TSV:
                    return LastTargetMailLocation_TSV;
                case MailFormat.Thunderbird:
                    return LastTargetMailLocation_Thunderbird;
                case MailFormat.XML:
                    return LastTargetMailLocation_XML;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Asks the query console model for a date filter script, built from either the native or
        /// the item date settings as chosen by isNative. It returns true only when a date is given,
        /// the console model exists and Run succeeds, and the script call reports ErrorCode 0.
        /// Otherwise dateRangeScript stays empty and the result is false.
        /// </summary>
        public bool GetDateRangeScript(bool isNative, out string dateRangeScript)
        {
            bool success = false;
            dateRangeScript = "";

            // Copying the chosen set of fields into locals lets the rest of the method handle
            // native and item dates the same way.
            bool isChecked_SpecificDate = isNative ? IsChecked_NativeSpecificDate : IsChecked_SpecificDate;
            bool isChecked_DateRange = isNative ? IsChecked_NativeDateRange : IsChecked_DateRange;
            string date = isNative ? NativeDate : Date;
            string dateFrom = isNative ? NativeDateFrom : DateFrom;
            string dateTo = isNative ? NativeDateTo : DateTo;

            // Nothing is requested unless a specific date is checked and non-blank, or a range is
            // checked with at least one non-blank end. With "any date" selected the method returns
            // false and an empty script.
            if (isChecked_SpecificDate && (!string.IsNullOrWhiteSpace(date)) || isChecked_DateRange &&
                ((!string.IsNullOrWhiteSpace(dateFrom)) || (!string.IsNullOrWhiteSpace(dateTo))))
            {
                // An IMAP source is replaced by the sub-format that
                // MailFormatHelper.GetImapMailSubFormat returns for the IMAP file name; other
                // source formats are used as they are.
                MailFormat sourceMailSubFormat = SourceMailFormat;
                if (sourceMailSubFormat == MailFormat.IMAP)
                    sourceMailSubFormat = MailFormatHelper.GetImapMailSubFormat(SourceImapFullFileName);

                Model.A4MQueryConsoleModel A4MQueryConsoleModel = Model.A4MQueryConsoleModel.Get(false);
                // Run must return true before the script is requested, and the && keeps Run from
                // being called on a null model.
                if (A4MQueryConsoleModel != null && A4MQueryConsoleModel.Run())
                {
                    // A specific date is sent as a one-day range, so date D becomes From D and To
                    // D. If the specific-date and range flags are both set, the specific date
                    // wins.
                    if (isChecked_SpecificDate)
                    {
                        dateFrom = date;
                        dateTo = date;
                    }

                    // MailFormatHelper.FormatDateRangeScript turns the sub-format into the
                    // console's format argument. Either bound may be blank when only one end of a
                    // range was entered.
                    Model.GetDateRangeScriptArgs getDateRangeScriptArgs = A4MQueryConsoleModel.GetDateRangeScript(MailFormatHelper.FormatDateRangeScript(sourceMailSubFormat), dateFrom, dateTo);
                    // Any non-zero ErrorCode leaves the output empty and success false.
                    if (getDateRangeScriptArgs.ErrorCode == 0)
                    {
                        dateRangeScript = getDateRangeScriptArgs.Result;
                        success = true;
                    }
                }
            }

            return success;
        }

        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Returns the settings to their defaults. Mail formats go to None, file selections to
        /// "(None)", text fields to empty or localized defaults, and the "process all" choices are
        /// checked with the folder, native and item filter options unchecked. Some values come from
        /// the application-wide settings or the license defaults rather than fixed constants. The
        /// remembered last locations are cleared at the end.
        /// </summary>
        public void Reset()
        {
            SourceMailFormat = MailFormat.None;
            // The Outlook option is offered only when App.IsOutlookInstalled is true; the target
            // side below follows the same rule.
            SourceHasOutlookOption = App.IsOutlookInstalled;
            // ?? "" keeps the field a non-null string if the localized lookup returns null; the
            // other localized defaults below use the same guard.
            SourceMailShortFormat = App.Localized["strNone"] ?? "";
            SourceMailLocation = "";
            SourceZipPassword = "";
            SourcePstPassword = "";
            SourceImapFullFileName = "(None)";
            SourceOAuthTokenFullFileName = "(None)";
            CollectCloudAttachments = false;
            SourceMicrosoftV6FileName = "(None)";
            SourceGoogleV6FileName = "(None)";
            MaxCloudFileSize = MaxCloudFileSize.NoLimit;
            MatchCloudFileVersion = false;
            SourceMimecastDownload = false;
            SourceHasNamespace = false;
            SourceNamespace = App.Localized["strDefaultNamespace"] ?? "";
            SourceHasDelegateAddress = false;
            SourceDelegateAddress = "";

            TargetMailFormat = MailFormat.None;
            TargetHasOutlookOption = App.IsOutlookInstalled;
            TargetHasExcelOption = true;
            TargetMailShortFormat = App.Localized["strNone"] ?? "";
            TargetMailLocation = "";
            TargetCloudAttachmentLocation = "";
            TargetPstFile = "";
            TargetImapFullFileName = "(None)";
            TargetOAuthTokenFullFileName = "(None)";
            TargetHasNamespace = false;
            TargetNamespace = App.Localized["strDefaultNamespace"] ?? "";
            TargetHasDelegateAddress = false;
            TargetDelegateAddress = "";

            ExportAllToASingleFile = false;
            ShowAllowEmbeddedAttachments = false;
            // Embedded attachments, incremental data saving and smart case detection take their
            // defaults from SyviZaSettings_VM, so those application-wide values must be set up
            // before Reset runs.
            AllowEmbeddedAttachments = SyviZaSettings_VM.Get().AllowEmbeddedAttachments;
            CreateIndex = true;
            AppendMail = false;
            ShowMapiOpenRemoteStore = false;
            MapiOpenRemoteStore = true;
            ShowTargetCloudAttachmentLocation = false;
            RemoveJournalingEnvelope = false;
            TargetFolderPathFormat = TargetFolderPathFormat.MirrorSource;
            TargetFileNameFormat = TargetFileNameFormat.None;
            TargetFolderPathTemplate = "";
            FileNameTemplate = "";
            ModifierScriptFullName = "(None)";
            ScriptFileFullName = "(None)";
            FieldsFileFullName = "(None)";

            DelayedSourceMapiProfile = App.Localized["strDefaultMapiProfile"] ?? "";
            DelayedSourceMapiStore = App.Localized["strDefaultMapiStore"] ?? "";
            DelayedTargetMapiProfile = App.Localized["strDefaultMapiProfile"] ?? "";
            DelayedTargetMapiStore = App.Localized["strDefaultMapiStore"] ?? "";

            FolderList = "Skip";
            FolderSearch = "";
            FolderSearchCriteria = "";
            NativeSearchCriteria = "";
            ItemSearch = "";
            ItemSearchCriteria = "";

            ShowIncludeHiddenFolders = false;
            IncludeHiddenFolders = false;
            ShowIncludeUnpurgedFolder = false;
            IncludeUnpurgedFolder = false;
            ShowTargetFolderPathFormat = false;
            ShowFolderSearchQuery = false;
            ShowNativeSearchQuery = false;

            // Each of the three filter levels (folders, native, items) defaults to its "process
            // all" choice, with the specific choices below it unchecked.
            IsChecked_ProcessAllFolders = true;
            IsChecked_SelectInFolderTree = false;
            IsChecked_FolderSearchQuery = false;

            ShowNativeFilterSection = false;
            EnableAiFiltering = false;

            IsChecked_ProcessAll = true;
            IsChecked_NativeDateFilter = false;
            IsChecked_NativeSearchQuery = false;
            // Native and item dates both default to any date with empty date strings, which
            // GetDateRangeScript treats as no date filter.
            IsChecked_NativeAnyDate = true;
            IsChecked_NativeSpecificDate = false;
            IsChecked_NativeDateRange = false;
            NativeDate = "";
            NativeDateFrom = "";
            NativeDateTo = "";

            IsChecked_ProcessAllItems = true;
            IsChecked_BasicSearch = false;
            IsChecked_ItemSearchQuery = false;
            SaveIncrementalData = SyviZaSettings_VM.Get().SaveIncrementalData;
            // IncrementalProcessing, SkipDuplicates, SkipUnpurged and AddMetadataToHeader read the
            // license defaults through _session.MainWindow_VM, so the session and its main window
            // view model must exist when Reset is called.
            IncrementalProcessing = _session.MainWindow_VM.A4MLicense.DefaultValuesList.IncrementalProcessing;
            SearchAttachments = true;
            SearchInContainers = true;
            SearchFileMetadata = false;
            Tokenization = false;
            SmartCaseDetection = SyviZaSettings_VM.Get().SmartCaseDetection;
            SearchListFile = "(None)";
            IsChecked_AnyDate = true;
            IsChecked_SpecificDate = false;
            IsChecked_DateRange = false;
            Date = "";
            DateFrom = "";
            DateTo = "";
            ShowSkipUnpurged = true;
            SkipDuplicates = _session.MainWindow_VM.A4MLicense.DefaultValuesList.SkipDuplicates;
            SkipUnpurged = _session.MainWindow_VM.A4MLicense.DefaultValuesList.SkipUnpurged;
            AddMetadataToHeader = _session.MainWindow_VM.A4MLicense.DefaultValuesList.AddMetadataToHeader;

            //Misc
            FilterFolderList = new Stack<string>();
            // The filter folder stack above and this file name format map are replaced with new
            // empty collections, so nothing added before Reset remains in them.
            TargetFileNameFormatDictionary = new Dictionary<TargetFileNameFormat, string>();

            // Only this instance's remembered locations are cleared; the values passed to
            // SyviZaSettings_VM by the save methods are not touched here.
            LastSourceMailLocation_DiskImage = "";
            LastSourceMailLocation_EML = "";
            LastSourceMailLocation_EMLX = "";
            LastSourceMailLocation_GoogleVault = "";
            LastSourceMailLocation_Maildir = "";
            LastSourceMailLocation_Msg = "";
            LastSourceMailLocation_Mbox = "";
            LastSourceMailLocation_Mimecast = "";
            LastSourceMailLocation_OLM = "";
            LastSourceMailLocation_OST = "";
            LastSourceMailLocation_OtherFormat = "";
            LastSourceMailLocation_Proofpoint = "";
            LastSourceMailLocation_PST = "";
            LastSourceMailLocation_SeaMonkey = "";
            LastSourceMailLocation_Takeout = "";
            LastSourceMailLocation_Thunderbird = "";

            LastTargetMailLocation_CSV = "";
            LastTargetMailLocation_EML = "";
            LastTargetMailLocation_HTML = "";
            LastTargetMailLocation_IMAP = "";
            LastTargetMailLocation_MAPI = "";
            LastTargetMailLocation_Mbox = "";
            LastTargetMailLocation_Msg = "";
            LastTargetMailLocation_PDF = "";
            LastTargetMailLocation_PlainText = "";
            LastTargetMailLocation_PST = "";
            LastTargetMailLocation_SeaMonkey = "";
            LastTargetMailLocation_TSV = "";
            LastTargetMailLocation_Thunderbird = "";
            LastTargetMailLocation_XML = "";
        }

        /// <summary>
        /// Creates a new SessionSettings bound to the given session and fills it from this instance
        /// with an object initializer. Each listed property setter runs on the copy in the order
        /// written, after the constructor. The two CanChange flags are assigned first, before any
        /// other setter runs on the copy.
        /// </summary>
        public SessionSettings Duplicate(Session session)
        {
            // AddMetadataToHeader is taken from the backing field _addMetadataToHeader, not from
            // the property getter.
            SessionSettings _sessionSettingsCopy = new SessionSettings(session)
            {
                CanChange_IsModified_Flag = CanChange_IsModified_Flag,
                CanChange_IsSourceFolderTreeModified_Flag = CanChange_IsSourceFolderTreeModified_Flag,
                SourceMailFormat = SourceMailFormat,
                SourceHasOutlookOption = SourceHasOutlookOption,
                SourceMailLocation = SourceMailLocation,
                SourceZipPassword = SourceZipPassword,
                SourcePstPassword = SourcePstPassword,
                SourceImapFullFileName = SourceImapFullFileName,
                SourceOAuthTokenFullFileName = SourceOAuthTokenFullFileName,
                CollectCloudAttachments = CollectCloudAttachments,
                SourceMicrosoftV6FileName = SourceMicrosoftV6FileName,
                SourceGoogleV6FileName = SourceGoogleV6FileName,
                MaxCloudFileSize = MaxCloudFileSize,
                MatchCloudFileVersion = MatchCloudFileVersion,
                SourceMimecastDownload = SourceMimecastDownload,
                SourceHasNamespace = SourceHasNamespace,
                SourceNamespace = SourceNamespace,
                SourceHasDelegateAddress = SourceHasDelegateAddress,
                SourceDelegateAddress = SourceDelegateAddress,

                ExportAllToASingleFile = ExportAllToASingleFile,
                ShowAllowEmbeddedAttachments = ShowAllowEmbeddedAttachments,
                AllowEmbeddedAttachments = AllowEmbeddedAttachments,

                TargetMailFormat = TargetMailFormat,
                TargetHasOutlookOption = TargetHasOutlookOption,
                TargetHasExcelOption = TargetHasExcelOption,
                TargetMailLocation = TargetMailLocation,
                TargetCloudAttachmentLocation = TargetCloudAttachmentLocation,
                TargetPstFile = TargetPstFile,
                TargetPstPassword = TargetPstPassword,
                TargetImapFullFileName = TargetImapFullFileName,
                TargetOAuthTokenFullFileName = TargetOAuthTokenFullFileName,
                TargetHasNamespace = TargetHasNamespace,
                TargetNamespace = TargetNamespace,
                TargetHasDelegateAddress = TargetHasDelegateAddress,
                TargetDelegateAddress = TargetDelegateAddress,

                CreateIndex = CreateIndex,
                AppendMail = AppendMail,
                AddMetadataToHeader = _addMetadataToHeader,
                TargetFolderPathFormat = TargetFolderPathFormat,
                TargetFileNameFormat = TargetFileNameFormat,
                TargetFolderPathTemplate = TargetFolderPathTemplate,
                FileNameTemplate = FileNameTemplate,
                ShowIncludeHiddenFolders = ShowIncludeHiddenFolders,
                IncludeHiddenFolders = IncludeHiddenFolders,
                ShowIncludeUnpurgedFolder = ShowIncludeUnpurgedFolder,
                IncludeUnpurgedFolder = IncludeUnpurgedFolder,
                RemoveJournalingEnvelope = RemoveJournalingEnvelope,
                ModifierScriptFullName = ModifierScriptFullName,
                FieldsFileFullName = FieldsFileFullName,

                FilterFolderList = FilterFolderList,
                FolderSearch = FolderSearch,
                FolderList = FolderList,
                FolderSearchCriteria = FolderSearchCriteria,
                NativeSearchCriteria = NativeSearchCriteria,
                ItemSearch = ItemSearch,
                ItemSearchCriteria = ItemSearchCriteria,

                ShowMapiOpenRemoteStore = ShowMapiOpenRemoteStore,
                MapiOpenRemoteStore = MapiOpenRemoteStore,
                ShowTargetCloudAttachmentLocation = ShowTargetCloudAttachmentLocation,
                ShowTargetFolderPathFormat = ShowTargetFolderPathFormat,
                ShowFolderSearchQuery = ShowFolderSearchQuery,
                ShowNativeSearchQuery = ShowNativeSearchQuery,

                IsChecked_ProcessAllFolders = IsChecked_ProcessAllFolders,
                IsChecked_SelectInFolderTree = IsChecked_SelectInFolderTree,
                IsChecked_FolderSearchQuery = IsChecked_FolderSearchQuery,

                ShowNativeFilterSection = ShowNativeFilterSection,
                EnableAiFiltering = EnableAiFiltering,

                IsChecked_ProcessAll = IsChecked_ProcessAll,
                IsChecked_NativeDateFilter = IsChecked_NativeDateFilter,
                IsChecked_NativeSearchQuery = IsChecked_NativeSearchQuery,
                IsChecked_NativeAnyDate = IsChecked_NativeAnyDate,
                IsChecked_NativeSpecificDate = IsChecked_NativeSpecificDate,
                IsChecked_NativeDateRange = IsChecked_NativeDateRange,
                NativeDate = NativeDate,
                NativeDateFrom = NativeDateFrom,
                NativeDateTo = NativeDateTo,

                IsChecked_ProcessAllItems = IsChecked_ProcessAllItems,
                IsChecked_BasicSearch = IsChecked_BasicSearch,
                IsChecked_ItemSearchQuery = IsChecked_ItemSearchQuery,
                SkipDuplicates = SkipDuplicates,
                SkipUnpurged = SkipUnpurged,
                ShowSkipUnpurged = ShowSkipUnpurged,
                ScriptFileFullName = ScriptFileFullName,
                SaveIncrementalData = SaveIncrementalData,
                IncrementalProcessing = IncrementalProcessing,
                SearchAttachments = SearchAttachments,
                SearchInContainers = SearchInContainers,
                SearchFileMetadata = SearchFileMetadata,
                Tokenization = Tokenization,
                SmartCaseDetection = SmartCaseDetection,
                SearchListFile = SearchListFile,
                IsChecked_AnyDate = IsChecked_AnyDate,
                IsChecked_SpecificDate = IsChecked_SpecificDate,
                IsChecked_DateRange = IsChecked_DateRange,
                Date = Date,
                DateFrom = DateFrom,
                DateTo = DateTo,

                //Misc
                LastSourceMailLocation_DiskImage = LastSourceMailLocation_DiskImage,
                LastSourceMailLocation_EML = LastSourceMailLocation_EML,
                LastSourceMailLocation_GoogleVault = LastSourceMailLocation_GoogleVault,
                LastSourceMailLocation_Maildir = LastSourceMailLocation_Maildir,
                LastSourceMailLocation_Mbox = LastSourceMailLocation_Mbox,
                LastSourceMailLocation_Mimecast = LastSourceMailLocation_Mimecast,
                LastSourceMailLocation_Msg = LastSourceMailLocation_Msg,
                LastSourceMailLocation_OLM = LastSourceMailLocation_OLM,
                LastSourceMailLocation_OST = LastSourceMailLocation_OST,
                LastSourceMailLocation_OtherFormat = LastSourceMailLocation_OtherFormat,
                LastSourceMailLocation_Proofpoint = LastSourceMailLocation_Proofpoint,
                LastSourceMailLocation_PST = LastSourceMailLocation_PST,
                LastSourceMailLocation_Thunderbird = LastSourceMailLocation_Thunderbird,

                LastTargetMailLocation_CSV = LastTargetMailLocation_CSV,
                LastTargetMailLocation_EML = LastTargetMailLocation_EML,
                LastTargetMailLocation_HTML = LastTargetMailLocation_HTML,
                LastTargetMailLocation_IMAP = LastTargetMailLocation_IMAP,
                LastTargetMailLocation_MAPI = LastTargetMailLocation_MAPI,
                LastTargetMailLocation_Mbox = LastTargetMailLocation_Mbox,
                LastTargetMailLocation_Msg = LastTargetMailLocation_Msg,
                LastTargetMailLocation_PDF = LastTargetMailLocation_PDF,
                LastTargetMailLocation_PlainText = LastTargetMailLocation_PlainText,
                LastTargetMailLocation_PST = LastTargetMailLocation_PST,
                LastTargetMailLocation_TSV = LastTargetMailLocation_TSV,
                LastTargetMailLocation_Thunderbird = LastTargetMailLocation_Thunderbird,
                LastTargetMailLocation_XML = LastTargetMailLocation_XML,
            };

            return _sessionSettingsCopy;
        }
        #endregion
    }
}
