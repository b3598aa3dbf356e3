/*
 * Provides shared names and fixed value sets for the view model layer. LC holds lowercase string
 * constants, UiConstants holds integer delays, durations and counts, and the enums list the
 * choices for sizes, mail formats, dialogs, session states, page layout and naming. Nothing here
 * runs logic; what callers depend on is the exact string text and the exact enum order. Every
 * string and integer is a compile-time const, so its value is copied into each assembly that uses
 * it when that assembly is built, and an edit only takes effect once those assemblies are rebuilt.
 * Most enums take implicit ordinals starting at 0, so the first member is the default value and
 * inserting a member shifts every ordinal after it.
 */
using System;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// Every value is lowercase, and most equal the member name in lowercase. Some do not:
    /// PageMargins is "margins" and AltFileExt is "altfileextension". When tracing where a key is
    /// used, search for the value as well as the name. Editing a value changes the text at every
    /// use of the constant at once, because each use refers to the same const.
    /// </summary>
    public static class LC
    {
        /// <summary>
        /// Short words such as INI, App, Bates, Editor, Filter, Options, Project, GUI, Case, UI,
        /// Session, Modify, Monitor, PDF, Source, Target, OAuth and Progress are each followed by
        /// related constants. The class has no nesting, so this grouping exists only in the order
        /// of the declarations.
        /// </summary>
        public const string INI = "ini";
        public const string App = "app";
        public const string CheckAppUpdate = "checkappupdate";
        public const string ReopenLastProjectOnStartup = "reopenlastprojectonstartup";
        public const string ShowSessionListByDefault = "showsessionlistbydefault";
        public const string LicenseValidityWarning = "licensevaliditywarning";
        public const string VersionLatest = "versionlatest";
        public const string ProjectsFolderPath = "projectsfolderpath";
        public const string AlternateProjectsFolderPath = "alternateprojectsfolderpath";
        public const string DisplayDate = "displaydate";
        public const string LogSilentExceptions = "logsilentexceptions";
        public const string CacheFolder = "cachefolder";
        public const string TempFolder = "tempfolder";
        public const string Use64BitMode = "use64bitmode";
        public const string EmailHashValue = "emailhashvalue";
        public const string AbortOnBadError = "abortonbaderror";
        public const string UseFolderMapping = "usefoldermapping";
        public const string UseStrictAccountOrigin = "usestrictaccountorigin";
        public const string CreateBackupOnFailure = "createbackuponfailure";
        public const string HideModelsWithoutApiKey = "hidemodelswithoutapikey";
        public const string DarkMode = "darkmode";
        public const string ThemeMode = "thememode";
        public const string LastImportSessionsFolder = "lastimportsessionsfolder";
        public const string LastImportKeyFolder = "lastimportkeyfolder";
        public const string LastAddFromTemplateFolder = "lastaddfromtemplatefolder";
        public const string Bates = "bates";
        public const string BatesNumberingScope = "batesnumberingscope";
        public const string StartNumber = "startnumber";
        public const string Editor = "editor";
        public const string FontName = "fontname";
        public const string FontSize = "fontsize";
        public const string FormatWrap = "formatwrap";
        public const string Filter = "filter";
        public const string Tokenization = "tokenization";
        public const string SmartCaseDetection = "smartcasedetection";
        public const string IncludeEmptyFolders = "includeemptyfolders";
        public const string IncludeHiddenFolders = "includehiddenfolders";
        public const string IncludeUnpurgedFolder = "includeunpurgedfolder";
        public const string ProcessOnlyEmails = "processonlyemails";
        public const string DateFrom = "datefrom";
        public const string DateTo = "dateto";
        public const string Duplicates = "duplicates";
        /// <summary>
        /// MaxSearchSize, MinImageSize, PageOrientation, PageMargins, PaperSize, LimitPstFileSize,
        /// MaxCloudFileSize, TargetFileNameFormat, TargetFolderPathFormat and SessionStatus are
        /// both string constants here and enums in this namespace. Outside LC the bare name means
        /// the enum. Inside LC the bare name means the string constant, so code within LC needs a
        /// qualified name to reach the enum.
        /// </summary>
        public const string MaxSearchSize = "maxsearchsize";
        public const string MinImageSize = "minimagesize";
        public const string Options = "options";
        public const string MaxConcurrentSessions = "maxconcurrentsessions";
        public const string ProjectNameTemplate = "projectnametemplate";
        public const string ProjectCounterStart = "projectcounterstart";
        public const string SessionNameTemplate = "sessionnametemplate";
        public const string ResetSessionCounter = "resetsessioncounter";
        public const string SessionCounterStart = "sessioncounterstart";
        public const string OpenLastProject = "openlastproject";
        public const string PreserveSourcePst = "preservesourcepst";
        public const string MboxExt = "mboxext";
        public const string Compression = "compression";
        public const string DisplayMode = "displaymode";
        public const string PageOrientation = "pageorientation";
        /// <summary>
        /// The stored text is "margins", not "pagemargins", so a search for the longer form will
        /// not find this key.
        /// </summary>
        public const string PageMargins = "margins";
        public const string PaperSize = "papersize";
        public const string Project = "project";
        public const string LastProjectPath = "lastprojectpath";
        public const string GUI = "gui";
        public const string WindowLeft = "windowleft";
        public const string WindowTop = "windowtop";
        public const string WindowWidth = "windowwidth";
        public const string WindowHeight = "windowheight";
        public const string WindowState = "windowstate";
        public const string Zoom = "zoom";
        public const string HasRestarted = "hasrestarted";
        public const string Splitter = "splitter";
        public const string SessionsWidth = "sessionswidth";
        public const string SettingsWidth = "settingswidth";
        public const string RecentProjects = "recentprojects";
        public const string RecentFiles = "recentfiles";
        public const string FileVersion = "fileversion";
        public const string Description = "description";
        public const string Keywords = "keywords";
        public const string Case = "case";
        public const string CaseName = "casename";
        public const string CaseId = "caseid";
        public const string EvidenceId = "evidenceid";
        public const string CaseDate = "casedate";
        public const string CaseLocation = "caselocation";
        public const string CaseDescription = "casedescription";
        public const string LabId = "labid";
        public const string CustodianName = "custodianname";
        public const string CustodianInitials = "custodianinitials";
        public const string CustodianContact = "custodiancontact";
        public const string InvestigatorName = "investigatorname";
        public const string InvestigatorContact = "investigatorcontact";
        public const string Notes = "notes";
        public const string UseBatesNumbering = "usebatesnumbering";
        public const string BatesNumber = "batesnumber";
        public const string NumberOfDigits = "numberofdigits";
        public const string Prefix = "prefix";
        public const string Suffix = "suffix";
        public const string Stemming = "stemming";
        public const string TokenizationFile = "tokenizationfile";
        public const string SearchList = "searchlist";
        public const string SessionList = "sessionlist";
        public const string UI = "ui";
        public const string ShowSessionList = "showsessionlist";
        public const string ShowSessionCheckboxes = "showsessioncheckboxes";
        public const string ShowFilterButtons = "showfilterbuttons";
        public const string CompactSessionView = "compactsessionview";
        public const string DuplicateIncludeData = "duplicateincludedata";
        public const string DuplicateOpenAfterDuplicate = "duplicateopenafterduplicate";
        public const string F1HintDisplayCount = "f1hintdisplaycount";
        public const string IsChecked = "ischecked";
        public const string SelectedSessionIndex = "selectedsessionindex";
        public const string IsSourceSettingsExpandedOnStart = "issourcesettingsexpandedonstart";
        public const string IsTargetSettingsExpandedOnStart = "istargetsettingsexpandedonstart";
        public const string IsFilterSettingsExpandedOnStart = "isfiltersettingsexpandedonstart";
        public const string AppVersion = "appversion";
        public const string BackupFolder = "backupfolder";
        public const string CacheTempRoot = "cachetemproot";
        public const string CloneFileHandleSizeLimit = "clonefilehandlesizelimit";
        public const string DateRange = "daterange";
        public const string LocalTimeZoneName = "localtimezonename";
        public const string LogPipe = "logpipe";
        public const string NoProgress = "noprogress";
        public const string Session = "session";
        public const string SessionName = "sessionname";
        public const string SessionUID = "sessionuid";
        public const string Buffer = "buffer";
        public const string FolderList = "folderlist";
        public const string FolderSearch = "foldersearch";
        public const string FolderSearchCriteria = "foldersearchcriteria";
        public const string GmailQueryLimit = "gmailquerylimit";
        public const string IncludeSpamTrash = "includespamtrash";
        public const string IncrementalProcessing = "incrementalprocessing";
        public const string ItemSearch = "itemsearch";
        public const string ItemSearchCriteria = "itemsearchcriteria";
        public const string NativeSearch = "nativesearch";
        public const string NativeSearchCriteria = "nativesearchcriteria";
        public const string MapiOpenRemoteStore = "mapiopenremotestore";
        public const string CollectCloudAttachments = "collectcloudattachments";
        public const string CloudGoogle = "cloudgoogle";
        public const string CloudMicrosoft = "cloudmicrosoft";
        public const string MaxCloudFileSize = "maxcloudfilesize";
        public const string MatchCloudFileVersion = "matchcloudfileversion";
        public const string RemoveJournalingEnvelope = "removejournalingenvelope";
        public const string Script = "script";
        public const string SaveIncrementalData = "saveincrementaldata";
        public const string SearchAttachments = "searchattachments";
        public const string SearchFileMetadata = "searchfilemetadata";
        public const string SearchInContainers = "searchincontainers";
        public const string Threading = "threading";
        public const string FilterFolderList = "filterfolderlist";
        public const string Modify = "modify";
        public const string AddMetadataToHeader = "addmetadatatoheader";
        public const string MapiFixHeaderErrors = "mapifixheadererrors";
        public const string MapiSaveTNEFasWinmail = "mapisavetnefaswinmail";
        public const string MapiUseRFC1521Converter = "mapiuserfc1521converter";
        public const string MapiUseTNEFConverter = "mapiusetnefconverter";
        public const string ShrinkIfBiggerThan = "shrinkifbiggerthan";
        public const string TargetFileNameFormat = "targetfilenameformat";
        public const string TargetFileNameTemplate = "targetfilenametemplate";
        public const string TargetFolderPathFormat = "targetfolderpathformat";
        public const string TargetFolderPathTemplate = "targetfolderpathtemplate";
        public const string Monitor = "monitor";
        public const string ErrorLog = "errorlog";
        public const string PrintToStdOut = "printtostdout";
        public const string ProgressLog = "progresslog";
        public const string AiOptions = "aioptions";
        /// <summary>
        /// The AiOptions members store only the trailing word, so AiOptionsTimeout is just
        /// "timeout". The value alone does not show which group a key belongs to.
        /// </summary>
        public const string AiOptionsMaxRetries = "maxretries";
        public const string AiOptionsRateLimitInterval = "ratelimitinterval";
        public const string AiOptionsTemperature = "temperature";
        public const string AiOptionsTimeout = "timeout";
        public const string AiOptionsMaxFileTextSize = "maxfiletextsize";
        public const string AiFilter = "aifilter";
        public const string AiFilterEnabled = "enabled";
        /// <summary>
        /// AiFilter, AiClassify and AiAnalyze reuse the same strings: each has a provider, model
        /// and prompt, plus includephotometadata, includeprimarydocs and includesecondarydocs. For
        /// example, AiFilterModel, AiClassifyModel and AiAnalyzeModel all equal "model". A string
        /// comparison cannot tell them apart, so the reader must already know which group it is in.
        /// </summary>
        public const string AiFilterProvider = "provider";
        public const string AiFilterModel = "model";
        public const string AiFilterPrompt = "prompt";
        public const string AiFilterIncludePhotoMetadata = "includephotometadata";
        public const string AiFilterIncludePrimaryDocs = "includeprimarydocs";
        public const string AiFilterIncludeSecondaryDocs = "includesecondarydocs";
        public const string AiClassify = "aiclassify";
        /// <summary>
        /// These hold the same text as the matching AiFilter members but are separate constants, so
        /// changing one does not change the other.
        /// </summary>
        public const string AiClassifyProvider = "provider";
        public const string AiClassifyModel = "model";
        public const string AiClassifyPrompt = "prompt";
        public const string AiClassifyValues = "values";
        public const string AiClassifyIncludePhotoMetadata = "includephotometadata";
        public const string AiClassifyIncludePrimaryDocs = "includeprimarydocs";
        public const string AiClassifyIncludeSecondaryDocs = "includesecondarydocs";
        public const string AiAnalyze = "aianalyze";
        public const string AiAnalyzeProvider = "provider";
        public const string AiAnalyzeModel = "model";
        public const string AiAnalyzePrompt = "prompt";
        /// <summary>
        /// MaxTokens appears only in the AiAnalyze group. Values appears only in AiClassify, and
        /// Enabled only in AiFilter, so the three groups have different key sets apart from their
        /// shared words.
        /// </summary>
        public const string AiAnalyzeMaxTokens = "maxtokens";
        public const string AiAnalyzeIncludePhotoMetadata = "includephotometadata";
        public const string AiAnalyzeIncludePrimaryDocs = "includeprimarydocs";
        public const string AiAnalyzeIncludeSecondaryDocs = "includesecondarydocs";
        public const string AiApiKeys = "aiapikeys";
        public const string AiApiEndpoints = "aiapiendpoints";
        public const string AiProviderRegions = "aiproviderregions";
        public const string AiProviderProjectIDs = "aiproviderprojectids";
        public const string AiProviderResourceNames = "aiproviderresourcenames";
        public const string AiProviderDeploymentNames = "aiproviderdeploymentnames";
        public const string AiKeyFiles = "aikeyfiles";
        public const string AiContextLength = "aicontextlength";
        public const string PDF = "pdf";
        public const string FileStandard = "filestandard";
        public const string PdfAuthor = "pdfauthor";
        public const string PdfTitle = "pdftitle";
        public const string PdfSubject = "pdfsubject";
        public const string PdfKeywords = "pdfkeywords";
        public const string HeaderTextLeft = "headertextleft";
        public const string HeaderTextRight = "headertextright";
        public const string FooterTextLeft = "footertextleft";
        public const string FooterTextRight = "footertextright";
        public const string AllowRemoteContent = "allowremotecontent";
        public const string AllowEmbeddedAttachments = "allowembeddedattachments";
        public const string AllowEmbeddedFonts = "allowembeddedfonts";
        public const string AllowCopying = "allowcopying";
        public const string AllowEditing = "allowediting";
        public const string AllowPrinting = "allowprinting";
        public const string PasswordOwner = "passwordowner";
        public const string PasswordUser = "passworduser";
        public const string Source = "source";
        /// <summary>
        /// The value is "altfileextension", longer than the member name suggests.
        /// </summary>
        public const string AltFileExt = "altfileextension";
        public const string AuthTokenFile = "authtokenfile";
        public const string MapiPst = "mapipst";
        public const string FileStore = "filestore";
        public const string Format = "format";
        public const string ImapConfig = "imapconfig";
        public const string IncludeSubfolders = "includesubfolders";
        public const string MapiProfile = "mapiprofile";
        public const string MapiStore = "mapistore";
        public const string Namespace = "namespace";
        public const string PstPassword = "pstpassword";
        public const string ZipPassword = "zippassword";
        public const string Password = "password";
        public const string RootLocation = "rootlocation";
        public const string UserEmailAddress = "useremailaddress";
        public const string Target = "target";
        public const string AppendMail = "appendmail";
        public const string CreateIndex = "createindex";
        public const string FieldsFileName = "fieldsfilename";
        public const string FileName = "filename";
        public const string LimitPstFileSize = "limitpstfilesize";
        public const string Template = "template";
        public const string CloudAttachmentLocation = "cloudattachmentlocation";
        public const string MimecastDownload = "mimecastdownload";
        public const string HasDelegateAddress = "hasdelegateaddress";
        public const string HasNamespace = "hasnamespace";
        public const string FolderScript = "folderscript";
        public const string ItemScript = "itemscript";
        public const string NativeScript = "nativescript";
        public const string ProcessAll = "processall";
        public const string ItemSkip = "itemskip";
        public const string SkipDuplicates = "skipduplicates";
        public const string SkipUnpurged = "skipunpurged";
        public const string Skip = "skip";
        public const string Process = "process";
        public const string Python32 = "python32";
        public const string Python64 = "python64";
        /// <summary>
        /// The values "ui-source", "ui-target" and "ui-paths" are the only ones containing a
        /// hyphen. Each constant from None to Thunderbird, and from CSV to XML after UITarget,
        /// equals the lowercase name of a MailFormat member; for example, MapiMsg is "mapimsg" and
        /// MailFormat.MapiMsg exists. The two lists are separate declarations, so keeping them
        /// matched takes an edit in both places.
        /// </summary>
        public const string UISource = "ui-source";
        public const string None = "none";
        public const string DiskImage = "diskimage";
        public const string EML = "eml";
        public const string EMLX = "emlx";
        public const string Gmail = "gmail";
        public const string IMAP = "imap";
        public const string Maildir = "maildir";
        public const string MAPI = "mapi";
        public const string MapiMsg = "mapimsg";
        public const string Mbox = "mbox";
        public const string Microsoft365 = "microsoft365";
        public const string Msg = "msg";
        public const string OLM = "olm";
        public const string OST = "ost";
        public const string OtherFormat = "otherformat";
        public const string Outlook365 = "outlook365";
        public const string PST = "pst";
        public const string SeaMonkey = "seamonkey";
        public const string Takeout = "takeout";
        public const string Thunderbird = "thunderbird";
        public const string UITarget = "ui-target";
        public const string CSV = "csv";
        public const string CsvExcel = "csvexcel";
        public const string FreeForm = "freeform";
        public const string GoogleVault = "googlevault";
        public const string HTML = "html";
        public const string Mimecast = "mimecast";
        public const string PlainText = "plaintext";
        public const string Proofpoint = "proofpoint";
        public const string TSV = "tsv";
        public const string TsvExcel = "tsvexcel";
        public const string XML = "xml";
        public const string UIPaths = "ui-paths";
        public const string AIPrompts = "aiprompts";
        public const string OAuth = "oauth";
        public const string ClientID = "clientid";
        public const string ClientSecret = "clientsecret";
        public const string RedirectUrl = "redirecturl";
        public const string TenantID = "tenantid";
        public const string UserAgent = "useragent";
        public const string Progress = "progress";
        public const string TotalItems = "totalitems";
        public const string SourceSize = "sourcesize";
        public const string PercentProcessed = "percentprocessed";
        public const string BytesProcessed = "bytesprocessed";
        public const string ItemName = "itemname";
        public const string ItemsPerSecond = "itemspersecond";
        public const string ItemsProcessed = "itemsprocessed";
        public const string ItemsCompleted = "itemscompleted";
        public const string ItemsSkipped = "itemsskipped";
        public const string ItemsFailed = "itemsfailed";
        public const string FolderName = "foldername";
        public const string FolderSize = "folderiize";
        public const string FolderItems = "folderitems";
        public const string FolderProcessed = "folderprocessed";
        public const string FolderPercent = "folderpercent";
        public const string FolderBytesProcessed = "folderbytesprocessed";
        public const string FoldersProcessed = "foldersprocessed";
        public const string FoldersCompleted = "folderscompleted";
        public const string FoldersFailed = "foldersfailed";
        public const string FoldersSkipped = "foldersskipped";
        /// <summary>
        /// FoldersSkipped and ItemsSkipped each have four variants: Filter, Incremental, Invalid
        /// and Unprocessed. SkippedUnprocessed stands alone, with neither a Folders nor an Items
        /// prefix.
        /// </summary>
        public const string FoldersSkippedFilter = "foldersskippedfilter";
        public const string FoldersSkippedIncremental = "foldersskippedincremental";
        public const string FoldersSkippedInvalid = "foldersskippedinvalid";
        public const string FoldersSkippedUnprocessed = "foldersskippedunprocessed";
        public const string ItemsSkippedFilter = "itemsskippedfilter";
        public const string ItemsSkippedIncremental = "itemsskippedincremental";
        public const string ItemsSkippedInvalid = "itemsskippedinvalid";
        public const string ItemsSkippedUnprocessed = "itemsskippedunprocessed";
        public const string SkippedUnprocessed = "skippedunprocessed";
        public const string ErrorSource = "errorsource";
        public const string ErrorTarget = "errortarget";
        public const string ErrorOther = "errorother";
        public const string ElapsedTime = "elapsedtime";
        public const string SecondsRemaining = "secondsremaining";
        public const string BytesPerSecond = "bytespersecond";
        public const string MailStoreName = "mailstorename";
        public const string TotalTokensUsed = "totaltokensused";
        public const string SessionStatus = "sessionstatus";
        public const string ExitCodeMessage = "exitcodemessage";
        public const string TargetMailLocationLink = "targetmaillocationlink";

        public const string Info = "info";
        public const string Fields = "fields";
    }

    /// <summary>
    /// Ordinals run from NoLimit = 0 and BasedOnRegistry = 1 up to _500G = 12, so _250M is 2 and
    /// _1G is 4. The leading underscore is needed because a C# identifier cannot start with a
    /// digit. The suffixed members are listed in rising order of their suffix. Appending at the end
    /// keeps every existing ordinal, while inserting in the middle renumbers the members after it.
    /// </summary>
    public enum LimitPstFileSize
    {
        NoLimit,
        BasedOnRegistry,
        _250M,
        _500M,
        _1G,
        _2G,
        _5G,
        _10G,
        _20G,
        _50G,
        _100G,
        _250G,
        _500G
    }

    /// <summary>
    /// Members take implicit ordinals from None = 0. From AOL (2) to Yahoo (37) they are in
    /// alphabetical order, ignoring case. Keeping that order by inserting a new format
    /// alphabetically would renumber everything after it. For example, a member placed between EMLX
    /// and FreeForm would move FreeForm from 9 to 10 and RTF from 45 to 46. New members therefore
    /// go after RTF, which is why the tail is not alphabetical.
    /// </summary>
    public enum MailFormat
    {
        None,
        SyviZa,
        AOL,
        CSV,
        CsvExcel,
        DBX,
        DiskImage,
        EML,
        EMLX,
        FreeForm,
        Gmail,
        GoogleVault,
        HTML,
        IMAP,
        JSON,
        Maildir,
        MAPI,
        MapiMsg,
        MapiPst,
        Mbox,
        Microsoft365,
        Mimecast,
        Msg,
        OLM,
        OST,
        OtherFormat,
        Outlook365,
        PDF,
        PlainText,
        Proofpoint,
        PST,
        SeaMonkey,
        Takeout,
        Thunderbird,
        TSV,
        TsvExcel,
        XML,
        Yahoo,
        /// <summary>
        /// The HEADER_ entries sit after the first real formats, with ordinals 38 through 42.
        /// Formats added later follow them, so no stored ordinal moves.
        /// </summary>
        HEADER_1,
        HEADER_2,
        HEADER_3,
        HEADER_4,
        HEADER_5,
        /// <summary>
        /// ZimbraZCS is 43, CSV_Report 44 and RTF 45. CSV_Report is a separate member from CSV (3),
        /// so a switch over MailFormat needs its own case for it.
        /// </summary>
        ZimbraZCS,
        CSV_Report,
        RTF
    }

    /// <summary>
    /// NONE = 0 is the default and UNDEFINED (8) is a different member. A LINE_TYPE field that was
    /// never assigned therefore reads as NONE, not UNDEFINED.
    /// </summary>
    public enum LINE_TYPE
    {
        NONE,
        BLANK,
        COMMENT,
        END,
        KEY,
        PAIR,
        SECTION,
        SKIP,
        UNDEFINED,
        VALUE
    }

    /// <summary>
    /// NoLimit = 0 and _0M = 1 are separate members, so the default value is NoLimit and the zero
    /// suffix has its own ordinal. The remaining suffixes follow in rising order up to _500M = 7.
    /// </summary>
    public enum MaxCloudFileSize
    {
        NoLimit,
        _0M,
        _10M,
        _25M,
        _50M,
        _100M,
        _250M,
        _500M
    }

    /// <summary>
    /// Unlike LimitPstFileSize and MaxCloudFileSize, NoLimit comes last here (5) and _64K is 0, so
    /// default(MaxSearchSize) is _64K rather than NoLimit. The same integer therefore means
    /// different things across these size enums.
    /// </summary>
    public enum MaxSearchSize
    {
        _64K,
        _1M,
        _10M,
        _32M,
        _64M,
        NoLimit
    }

    /// <summary>
    /// The explicit values 0, 0x100 (256) and 0x200 (512) space the members 256 apart. Casting 256
    /// gives Button2, while casting 1 matches no named member. Button1 = 0 makes Button1 the
    /// default.
    /// </summary>
    public enum MessageBoxDefaultButton
    {
        Button1 = 0,
        Button2 = 0x100,
        Button3 = 0x200
    }

    /// <summary>
    /// OK = 0 is the default and SaveDiscardCancel is 6. SaveDiscardCancel is the only member whose
    /// words, Save and Discard, have no same-named member in MessageBoxDlgResult.
    /// </summary>
    public enum MessageBoxDlgButtons
    {
        OK,
        OKCancel,
        AbortRetryIgnore,
        YesNoCancel,
        YesNo,
        RetryCancel,
        SaveDiscardCancel
    }

    /// <summary>
    /// None = 0 is the default, so an unset result differs from every answer member: OK is 1 and No
    /// is 7.
    /// </summary>
    public enum MessageBoxDlgResult
    {
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No
    }

    /// <summary>
    /// _0K = 0 is the default and NoLimit is last (8). As with MaxSearchSize, NoLimit is not the
    /// zero value, which is the opposite of LimitPstFileSize and MaxCloudFileSize.
    /// </summary>
    public enum MinImageSize
    {
        _0K,
        _2K,
        _4K,
        _8K,
        _32K,
        _64K,
        _128K,
        _256K,
        NoLimit
    }

    /// <summary>
    /// None = 0 differs from the two error members, so a default-initialised value reads as None.
    /// </summary>
    public enum OpenProjectError
    {
        None,
        ProjectFileNotFound,
        InvalidProject
    }

    /// <summary>
    /// None = 0 is the default. The other four follow in declaration order, from Normal = 1 to Wide
    /// = 4.
    /// </summary>
    public enum PageMargins
    {
        None,
        Normal,
        Narrow,
        Moderate,
        Wide
    }

    /// <summary>
    /// Portrait = 0 is the default and Landscape is 1.
    /// </summary>
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    /// <summary>
    /// Specifies the PDF writer's PDF file standard levels: Full PDF, PDF/A and PDF/X.
    /// </summary>
    public enum PdfFileStandard
    {
        /// <summary>
        /// The default, a standard PDF file.
        /// </summary>
        Full,

        /// <summary>
        /// Creates a PDF file based on the PDF/A standard.
        /// </summary>
        PDF_A,

        /// <summary>
        /// Creates a PDF file based on the PDF/X standard.
        /// </summary>
        PDF_X
    }

    /// <summary>
    /// A4 = 0 is the default, and the four sizes are in alphabetical order. Adding a size
    /// alphabetically would renumber the sizes after it, so Letter would move from 3 to 4.
    /// </summary>
    public enum PaperSize
    {
        A4,
        Folio,
        Legal,
        Letter
    }

    /// <summary>
    /// HTTP = 0 is the default and IMAP is 1.
    /// </summary>
    public enum ProxyType
    {
        HTTP,
        IMAP
    }

    /// <summary>
    /// Settings is 0, Progress 1, ProgressLog 2 and ErrorLog 3, matching zero-based positions. If
    /// the ordinals are used as positions, reordering the members changes which position each name
    /// stands for.
    /// </summary>
    public enum SettingsPageTabs
    {
        Settings,
        Progress,
        ProgressLog,
        ErrorLog
    }

    /// <summary>
    /// NotReady is set to 0 explicitly and the rest count up from it, from Error = 1 to Unsaved =
    /// 14; for example, Successful is 9 and Failed is 11. Tests such as status &gt; Processing
    /// depend on this exact order, so new members belong after Unsaved.
    /// </summary>
    public enum SessionStatus
    {
        NotReady = 0,
        Error,
        Ready,
        Waiting,
        Initializing,
        Processing,
        Paused,
        Stopping,
        Stopped,
        Successful,
        FailedAtStart,
        Failed,
        CompletedWithIssues,
        Aborted,
        Unsaved
    }

    /// <summary>
    /// Each ordinal counts the steps up from Byte = 0, so MB is 2, GB is 3 and YB is 8. An ordinal
    /// can therefore serve as the exponent for a fixed base. The base itself is not set here.
    /// </summary>
    public enum SizeUnit
    {
        Byte,
        KB,
        MB,
        GB,
        TB,
        PB,
        EB,
        ZB,
        YB
    }

    /// <summary>
    /// None = 0 is the default. OAUTH2 (4) shares the list with the other four members. The enum
    /// has no flags, so one SSL value holds only one of them.
    /// </summary>
    public enum SSL
    {
        None,
        Auto,
        StartTLS,
        SSL_TLS,
        OAUTH2
    }

    /// <summary>
    /// Orderly = 0 is the default, followed by Fast = 1 and Immediate = 2.
    /// </summary>
    public enum StopMode
    {
        Orderly,
        Fast,
        Immediate
    }

    /// <summary>
    /// None = 0 is the default. MD5 (2), SHA1 (4) and FNV1a (5) name well-known hash functions, and
    /// Template is last at 8.
    /// </summary>
    public enum TargetFileNameFormat
    {
        None,
        MatchSource,
        MD5,
        MIH_Plus,
        SHA1,
        FNV1a,
        NativeUID,
        TargetFolder,
        Template
    }

    /// <summary>
    /// Flat = 0 is the default value, while the member named UseDefault is last at 6. An unassigned
    /// field therefore holds Flat, not UseDefault.
    /// </summary>
    public enum TargetFolderPathFormat
    {
        Flat,
        FirstLevel,
        MirrorSource,
        SingleFile,
        Template,
        XFolder,
        UseDefault
    }

    /// <summary>
    /// On is declared first, so On = 0 is the default. An unassigned TokenizationMode means On, not
    /// Off.
    /// </summary>
    public enum TokenizationMode
    {
        On,
        Off
    }

    /// <summary>
    /// Most member names end with their unit, Ms for milliseconds or Seconds.
    /// StatusBarLongMessageThreshold, F1HintMaxDisplays and F6PaneCount have no unit in their
    /// names. Keep a new value in the unit its name states.
    /// </summary>
    public static class UiConstants
    {
        /// <summary>
        /// 8 seconds is 8000 ms, ten times the 800 ms of StatusBarMessageShowDelayMs. Comparing the
        /// two takes a factor of 1000.
        /// </summary>
        public const int StatusBarInfoMessageDurationSeconds = 8;
        public const int StatusBarMessageShowDelayMs = 800;
        public const int StatusBarLongMessageThreshold = 40;
        public const int StatusBarBackgroundResumeDelayMs = 800;
        /// <summary>
        /// 500 ms equals five periods of the 100 ms DuplicateCopyUiPumpIntervalMs.
        /// </summary>
        public const int DuplicateProgressBarShowAfterMs = 500;
        public const int DuplicateCopyUiPumpIntervalMs = 100;
        /// <summary>
        /// F1HintDelayMs is in milliseconds (2000 = 2 s), while the two F1Hint durations are in
        /// seconds (90 and 60). Mixing them takes a factor of 1000, so 90 s is 90000 ms.
        /// </summary>
        public const int F1HintDelayMs = 2000;
        public const int F1HintTimedDurationSeconds = 90;
        public const int F1HintMaxDisplays = 6;
        public const int F1HintDurationSeconds = 60;
        public const int F6PaneCount = 5;
        /// <summary>
        /// DropLineWatchdogMs and SaveCursorMinVisibleMs are both 400 ms, half of the two 800 ms
        /// status bar delays.
        /// </summary>
        public const int DropLineWatchdogMs = 400;
        public const int SaveCursorMinVisibleMs = 400;
    }
}
