/*
 * Defines one static class of public string constants, grouped under comment headings that run
 * from app, editor and filter settings through project, case, session and AI options to source and
 * target modes and progress fields. Most values spell out their own member name, so nameof(CC.X)
 * and CC.X give the same text. A few values differ from their names, and several values recur
 * across groups, so a value alone does not always identify its member. Because the members are
 * const, each caller gets the literal copied in at compile time, and a changed value reaches
 * another assembly only after that assembly is rebuilt.
 */
namespace SyviZa.ViewModel {
    /// <summary>
    /// Being static, CC cannot be instantiated and holds no state, so each member is read as
    /// CC.Name. C# forbids two members with one name, so every member name here is unique even
    /// where the values repeat.
    /// </summary>
    public static class CC {
        // INI
        public const string INI = "INI";

        // App
        public const string App = "App";
        /// <summary>
        /// In this group each value equals its member name, so renaming a member while keeping its
        /// value leaves the string itself unchanged, while editing the value changes it for every
        /// caller.
        /// </summary>
        public const string CheckAppUpdate = "CheckAppUpdate";
        public const string ReopenLastProjectOnStartup = "ReopenLastProjectOnStartup";
        public const string ShowSessionListByDefault = "ShowSessionListByDefault";
        public const string LicenseValidityWarning = "LicenseValidityWarning";
        public const string VersionLatest = "VersionLatest";
        public const string ProjectsFolderPath = "ProjectsFolderPath";
        public const string AlternateProjectsFolderPath = "AlternateProjectsFolderPath";
        public const string DisplayDate = "DisplayDate";
        public const string LogSilentExceptions = "LogSilentExceptions";
        public const string CacheFolder = "CacheFolder";
        public const string TempFolder = "TempFolder";
        public const string Use64BitMode = "Use64BitMode";
        /// <summary>
        /// EmailHashValue is also the name of an enum in this namespace. Inside CC the bare name
        /// binds to this constant, while elsewhere in the namespace it binds to the enum, so the
        /// string has to be reached as CC.EmailHashValue.
        /// </summary>
        public const string EmailHashValue = "EmailHashValue";
        public const string AbortOnBadError = "AbortOnBadError";
        public const string UseFolderMapping = "UseFolderMapping";
        public const string UseStrictAccountOrigin = "UseStrictAccountOrigin";
        public const string CreateBackupOnFailure = "CreateBackupOnFailure";
        public const string HideModelsWithoutApiKey = "HideModelsWithoutApiKey";
        /// <summary>
        /// DarkMode and ThemeMode are two distinct strings, so a lookup by one never finds an entry
        /// made under the other.
        /// </summary>
        public const string DarkMode = "DarkMode";
        public const string ThemeMode = "ThemeMode";
        public const string LastImportSessionsFolder = "LastImportSessionsFolder";
        public const string LastImportKeyFolder = "LastImportKeyFolder";
        public const string LastAddFromTemplateFolder = "LastAddFromTemplateFolder";

        // Application settings
        public const string Bates = "Bates";
        /// <summary>
        /// BatesNumberingScope and StartNumber come after the Bates group name, and their values
        /// are separate from ProjectCounterStart and SessionCounterStart under Options.
        /// </summary>
        public const string BatesNumberingScope = "BatesNumberingScope";
        public const string StartNumber = "StartNumber";

        // Application editor settings
        public const string Editor = "Editor";
        /// <summary>
        /// FontName and FontSize share their spelling with enums in this namespace, and as with
        /// EmailHashValue, the bare name inside CC means the constant.
        /// </summary>
        public const string FontName = "FontName";
        public const string FontSize = "FontSize";
        public const string FormatWrap = "FormatWrap";

        // Application filter settings
        public const string Filter = "Filter";
        public const string Tokenization = "Tokenization";
        public const string SmartCaseDetection = "SmartCaseDetection";
        public const string IncludeEmptyFolders = "IncludeEmptyFolders";
        public const string IncludeHiddenFolders = "IncludeHiddenFolders";
        public const string IncludeUnpurgedFolder = "IncludeUnpurgedFolder";
        public const string ProcessOnlyEmails = "ProcessOnlyEmails";
        /// <summary>
        /// DateFrom and DateTo are two separate names, distinct from the single DateRange value
        /// under the session heading.
        /// </summary>
        public const string DateFrom = "DateFrom";
        public const string DateTo = "DateTo";
        /// <summary>
        /// Duplicates repeats the name of the Duplicates enum, whose members are Ignore,
        /// FlagInFolder and FlagAll; this constant is only the string and carries none of those
        /// values.
        /// </summary>
        public const string Duplicates = "Duplicates";
        public const string MaxSearchSize = "MaxSearchSize";
        public const string MinImageSize = "MinImageSize";

        // Application options settings
        public const string Options = "Options";
        public const string MaxConcurrentSessions = "MaxConcurrentSessions";
        public const string ProjectNameTemplate = "ProjectNameTemplate";
        public const string ProjectCounterStart = "ProjectCounterStart";
        public const string SessionNameTemplate = "SessionNameTemplate";
        public const string ResetSessionCounter = "ResetSessionCounter";
        public const string SessionCounterStart = "SessionCounterStart";
        public const string OpenLastProject = "OpenLastProject";
        public const string PreserveSourcePst = "PreserveSourcePst";

        // Application output settings
        public const string MboxExt = "MboxExt";
        public const string PDF = "PDF";
        /// <summary>
        /// Compression and DisplayMode also match enum names in this namespace, so
        /// nameof(Compression) written outside CC gives the same text as CC.Compression.
        /// </summary>
        public const string Compression = "Compression";
        public const string DisplayMode = "DisplayMode";
        public const string PageOrientation = "PageOrientation";
        /// <summary>
        /// Here the value is Margins, not PageMargins, so nameof(CC.PageMargins) and CC.PageMargins
        /// give different strings and cannot be used in place of each other.
        /// </summary>
        public const string PageMargins = "Margins";
        public const string PaperSize = "PaperSize";

        // Application project settings
        public const string Project = "Project";
        public const string LastProjectPath = "LastProjectPath";

        // Application GUI settings
        public const string GUI = "GUI";
        public const string WindowLeft = "WindowLeft";
        public const string WindowTop = "WindowTop";
        public const string WindowWidth = "WindowWidth";
        public const string WindowHeight = "WindowHeight";
        public const string WindowState = "WindowState";
        public const string Zoom = "Zoom";
        public const string HasRestarted = "HasRestarted";
        public const string Splitter = "Splitter";
        public const string SessionsWidth = "SessionsWidth";
        public const string SettingsWidth = "SettingsWidth";

        // Application recent projects and files
        public const string RecentProjects = "RecentProjects";
        public const string RecentFiles = "RecentFiles";

        // File Version
        public const string FileVersion = "FileVersion";

        // Project
        public const string Description = "Description";
        /// <summary>
        /// Keywords here and PdfKeywords under the output heading are different strings, so the two
        /// never match each other.
        /// </summary>
        public const string Keywords = "Keywords";

        // Case
        public const string Case = "Case";
        public const string CaseName = "CaseName";
        public const string CaseId = "CaseId";
        public const string EvidenceId = "EvidenceId";
        public const string CaseDate = "CaseDate";
        public const string CaseLocation = "CaseLocation";
        public const string CaseDescription = "CaseDescription";
        public const string LabId = "LabId";
        public const string CustodianName = "CustodianName";
        public const string CustodianInitials = "CustodianInitials";
        public const string CustodianContact = "CustodianContact";
        public const string InvestigatorName = "InvestigatorName";
        public const string InvestigatorContact = "InvestigatorContact";
        public const string Notes = "Notes";

        // Bates
        public const string UseBatesNumbering = "UseBatesNumbering";
        /// <summary>
        /// The Bates heading adds its names to the Bates constant declared under application
        /// settings without redeclaring it, since a second member named Bates would not compile.
        /// </summary>
        public const string BatesNumber = "BatesNumber";
        public const string NumberOfDigits = "NumberOfDigits";
        public const string Prefix = "Prefix";
        public const string Suffix = "Suffix";

        // Filter
        public const string Stemming = "Stemming";
        public const string TokenizationFile = "TokenizationFile";
        public const string SearchList = "SearchList";

        // Session
        public const string SessionList = "SessionList";

        // Session UI
        public const string UI = "UI";
        /// <summary>
        /// ShowSessionList differs from the app-level ShowSessionListByDefault only by its missing
        /// suffix, so an exact comparison keeps them apart, but a prefix check would match both.
        /// </summary>
        public const string ShowSessionList = "ShowSessionList";
        public const string ShowSessionCheckboxes = "ShowSessionCheckboxes";
        public const string ShowFilterButtons = "ShowFilterButtons";
        public const string CompactSessionView = "CompactSessionView";
        public const string DuplicateIncludeData = "DuplicateIncludeData";
        public const string DuplicateOpenAfterDuplicate = "DuplicateOpenAfterDuplicate";
        public const string F1HintDisplayCount = "F1HintDisplayCount";
        public const string IsChecked = "IsChecked";
        public const string SelectedSessionIndex = "SelectedSessionIndex";
        public const string IsSourceSettingsExpandedOnStart = "IsSourceSettingsExpandedOnStart";
        public const string IsTargetSettingsExpandedOnStart = "IsTargetSettingsExpandedOnStart";
        public const string IsFilterSettingsExpandedOnStart = "IsFilterSettingsExpandedOnStart";

        // Session General
        public const string AppVersion = "AppVersion";
        public const string BackupFolder = "BackupFolder";
        public const string CacheTempRoot = "CacheTempRoot";
        public const string CloneFileHandleSizeLimit = "CloneFileHandleSizeLimit";
        public const string DateRange = "DateRange";
        public const string LocalTimeZoneName = "LocalTimeZoneName";
        public const string LogPipe = "LogPipe";
        public const string NoProgress = "NoProgress";
        public const string Session = "Session";
        public const string SessionName = "SessionName";
        public const string SessionUID = "SessionUID";

        // Session Filter
        public const string FolderList = "FolderList";
        public const string FolderSearch = "FolderSearch";
        public const string FolderSearchCriteria = "FolderSearchCriteria";
        public const string GmailQueryLimit = "GmailQueryLimit";
        public const string IncludeSpamTrash = "IncludeSpamTrash";
        public const string IncrementalProcessing = "IncrementalProcessing";
        public const string ItemSearch = "ItemSearch";
        public const string ItemSearchCriteria = "ItemSearchCriteria";
        public const string NativeSearch = "NativeSearch";
        public const string NativeSearchCriteria = "NativeSearchCriteria";

        // Session mode Source
        public const string MapiOpenRemoteStore = "MapiOpenRemoteStore";

        // Session filter Source
        public const string CollectCloudAttachments = "CollectCloudAttachments";
        public const string CloudGoogle = "CloudGoogle";
        public const string CloudMicrosoft = "CloudMicrosoft";
        public const string MaxCloudFileSize = "MaxCloudFileSize";
        public const string MatchCloudFileVersion = "MatchCloudFileVersion";

        // Exchange source options
        public const string RemoveJournalingEnvelope = "RemoveJournalingEnvelope";

        // Script filter
        public const string Script = "Script";

        // Session filter options
        public const string SaveIncrementalData = "SaveIncrementalData";
        public const string SearchAttachments = "SearchAttachments";
        public const string SearchFileMetadata = "SearchFileMetadata";
        public const string SearchInContainers = "SearchInContainers";
        public const string Threading = "Threading";

        // Session filter modify
        public const string FilterFolderList = "FilterFolderList";
        public const string Modify = "Modify";

        // Session modify options
        public const string AddMetadataToHeader = "AddMetadataToHeader";

        // Mapi
        public const string MapiFixHeaderErrors = "MapiFixHeaderErrors";
        public const string MapiSaveTNEFasWinmail = "MapiSaveTNEFasWinmail";
        public const string MapiUseRFC1521Converter = "MapiUseRFC1521Converter";
        public const string MapiUseTNEFConverter = "MapiUseTNEFConverter";

        // Session modify images
        public const string ShrinkIfBiggerThan = "ShrinkIfBiggerThan";

        // Session modify email destinations
        public const string TargetFileNameFormat = "TargetFileNameFormat";
        /// <summary>
        /// TargetFileNameFormat, declared just above, has the same spelling as the type and name of
        /// the DefaultValuesList field; the constant is only the string, while the field holds a
        /// value of that type.
        /// </summary>
        public const string TargetFileNameTemplate = "TargetFileNameTemplate";
        public const string TargetFolderPathFormat = "TargetFolderPathFormat";
        public const string TargetFolderPathTemplate = "TargetFolderPathTemplate";

        // Session options
        public const string Monitor = "Monitor";
        public const string ErrorLog = "ErrorLog";
        public const string PrintToStdOut = "PrintToStdOut";
        public const string ProgressLog = "ProgressLog";

        // Session AI
        public const string AiOptions = "AiOptions";
        /// <summary>
        /// The AI option values drop the AiOptions prefix of their member names, so
        /// AiOptionsMaxRetries is the string MaxRetries, and for all five of them nameof and the
        /// value differ.
        /// </summary>
        public const string AiOptionsMaxRetries = "MaxRetries";
        public const string AiOptionsRateLimitInterval = "RateLimitInterval";
        public const string AiOptionsTemperature = "Temperature";
        public const string AiOptionsTimeout = "Timeout";
        public const string AiOptionsMaxFileTextSize = "MaxFileTextSize";

        // AI Filter
        public const string AiFilter = "AiFilter";
        /// <summary>
        /// The filter, classify and analyze groups reuse the same short values: Provider, Model,
        /// Prompt, IncludePhotoMetadata, IncludePrimaryDocs and IncludeSecondaryDocs each appear
        /// three times. The value alone therefore cannot tell which group a name belongs to, and
        /// only pairing it with AiFilter, AiClassify or AiAnalyze separates them. Enabled appears
        /// in this group only.
        /// </summary>
        public const string AiFilterEnabled = "Enabled";
        public const string AiFilterProvider = "Provider";
        public const string AiFilterModel = "Model";
        public const string AiFilterPrompt = "Prompt";
        public const string AiFilterIncludePhotoMetadata = "IncludePhotoMetadata";
        public const string AiFilterIncludePrimaryDocs = "IncludePrimaryDocs";
        public const string AiFilterIncludeSecondaryDocs = "IncludeSecondaryDocs";

        // AI Classify
        public const string AiClassify = "AiClassify";
        /// <summary>
        /// Values is the one string found only in this group; the others repeat the AiFilter
        /// strings, so AiClassifyModel and AiFilterModel are both Model.
        /// </summary>
        public const string AiClassifyProvider = "Provider";
        public const string AiClassifyModel = "Model";
        public const string AiClassifyPrompt = "Prompt";
        public const string AiClassifyValues = "Values";
        public const string AiClassifyIncludePhotoMetadata = "IncludePhotoMetadata";
        public const string AiClassifyIncludePrimaryDocs = "IncludePrimaryDocs";
        public const string AiClassifyIncludeSecondaryDocs = "IncludeSecondaryDocs";

        // AI Analyze
        public const string AiAnalyze = "AiAnalyze";
        /// <summary>
        /// MaxTokens is the one value found only in the analyze group, while AiAnalyzePrompt equals
        /// AiFilterPrompt and AiClassifyPrompt, all three being Prompt.
        /// </summary>
        public const string AiAnalyzeProvider = "Provider";
        public const string AiAnalyzeModel = "Model";
        public const string AiAnalyzePrompt = "Prompt";
        public const string AiAnalyzeMaxTokens = "MaxTokens";
        public const string AiAnalyzeIncludePhotoMetadata = "IncludePhotoMetadata";
        public const string AiAnalyzeIncludePrimaryDocs = "IncludePrimaryDocs";
        public const string AiAnalyzeIncludeSecondaryDocs = "IncludeSecondaryDocs";

        // AI Options
        public const string AiApiKeys = "AiApiKeys";
        /// <summary>
        /// Unlike the AiOptions group, these names keep their full member name as their value, so
        /// nameof(CC.AiApiEndpoints) and CC.AiApiEndpoints agree.
        /// </summary>
        public const string AiApiEndpoints = "AiApiEndpoints";
        public const string AiProviderRegions = "AiProviderRegions";
        public const string AiProviderProjectIDs = "AiProviderProjectIDs";
        public const string AiProviderResourceNames = "AiProviderResourceNames";
        public const string AiProviderDeploymentNames = "AiProviderDeploymentNames";
        public const string AiKeyFiles = "AiKeyFiles";
        public const string AiContextLength = "AiContextLength";

        // MODE Output
        public const string FileStandard = "FileStandard";
        public const string PdfAuthor = "PdfAuthor";
        public const string PdfTitle = "PdfTitle";
        public const string PdfSubject = "PdfSubject";
        public const string PdfKeywords = "PdfKeywords";
        public const string HeaderTextLeft = "HeaderTextLeft";
        public const string HeaderTextRight = "HeaderTextRight";
        public const string FooterTextLeft = "FooterTextLeft";
        public const string FooterTextRight = "FooterTextRight";
        public const string AllowRemoteContent = "AllowRemoteContent";
        public const string AllowEmbeddedAttachments = "AllowEmbeddedAttachments";
        public const string AllowEmbeddedFonts = "AllowEmbeddedFonts";
        public const string AllowCopying = "AllowCopying";
        public const string AllowEditing = "AllowEditing";
        public const string AllowPrinting = "AllowPrinting";
        /// <summary>
        /// PasswordOwner and PasswordUser are two names, and Password under the Exchange365 heading
        /// is a third, separate value.
        /// </summary>
        public const string PasswordOwner = "PasswordOwner";
        public const string PasswordUser = "PasswordUser";

        // MODE Source
        public const string Source = "Source";
        /// <summary>
        /// Source leads this group, and the names after it run in alphabetical order.
        /// </summary>
        public const string AltFileExt = "AltFileExt";
        public const string AuthTokenFile = "AuthTokenFile";
        public const string MapiPst = "MapiPst";

        // MODE Source - EML and MBOX
        public const string FileStore = "FileStore";

        // MODE Source - IMAP
        public const string Format = "Format";
        public const string ImapConfig = "ImapConfig";
        public const string IncludeSubfolders = "IncludeSubfolders";
        public const string MapiProfile = "MapiProfile";
        public const string MapiStore = "MapiStore";
        public const string Namespace = "Namespace";
        public const string PstPassword = "PstPassword";
        public const string ZipPassword = "ZipPassword";

        // MODE Source - IMAP - Exchange365
        public const string Password = "Password";
        public const string RootLocation = "RootLocation";
        public const string UserEmailAddress = "UserEmailAddress";

        // MODE Target
        public const string Target = "Target";
        /// <summary>
        /// Target leads the group, and AppendMail through Template follow in alphabetical order.
        /// </summary>
        public const string AppendMail = "AppendMail";
        public const string CreateIndex = "CreateIndex";
        public const string FieldsFileName = "FieldsFileName";
        public const string FileName = "FileName";
        public const string LimitPstFileSize = "LimitPstFileSize";
        public const string Template = "Template";

        // MODE Target - Cloud
        public const string CloudAttachmentLocation = "CloudAttachmentLocation";
        public const string MimecastDownload = "MimecastDownload";

        // MODE Target - IMAP - Microsoft365
        public const string HasDelegateAddress = "HasDelegateAddress";
        public const string HasNamespace = "HasNamespace";

        // MODE Filter
        public const string FolderScript = "FolderScript";
        public const string ItemScript = "ItemScript";
        public const string NativeScript = "NativeScript";
        /// <summary>
        /// ProcessAll, ItemSkip, Skip and Process are four separate whole strings; Skip and
        /// ItemSkip share letters, but an exact comparison treats them as unrelated.
        /// </summary>
        public const string ProcessAll = "ProcessAll";
        public const string ItemSkip = "ItemSkip";
        public const string SkipDuplicates = "SkipDuplicates";
        public const string SkipUnpurged = "SkipUnpurged";
        public const string Skip = "Skip";
        public const string Process = "Process";

        // MODE Mail
        public const string Python32 = "Python32";
        public const string Python64 = "Python64";

        // UI-Source
        public const string UISource = "UI-Source";
        /// <summary>
        /// The UISource value, UI-Source, contains a hyphen, which no C# identifier may hold, so
        /// its member name has to differ from its value. None leads the list that starts here, and
        /// the names after it run alphabetically. The text None also equals what ToString gives for
        /// the None members of the Compression, ConsoleStatus, DirectoryError and Edition enums.
        /// </summary>
        public const string None = "None";
        public const string DiskImage = "DiskImage";
        public const string EML = "EML";
        public const string EMLX = "EMLX";
        public const string Gmail = "Gmail";
        public const string IMAP = "IMAP";
        public const string Maildir = "Maildir";
        public const string MAPI = "MAPI";
        public const string MapiMsg = "MapiMsg";
        public const string Mbox = "Mbox";
        public const string Microsoft365 = "Microsoft365";
        public const string Msg = "Msg";
        public const string OLM = "OLM";
        public const string OST = "OST";
        public const string OtherFormat = "OtherFormat";
        public const string Outlook365 = "Outlook365";
        public const string PST = "PST";
        public const string SeaMonkey = "SeaMonkey";
        public const string Takeout = "Takeout";
        public const string Thunderbird = "Thunderbird";

        // UI-Target
        public const string UITarget = "UI-Target";
        /// <summary>
        /// UITarget above is likewise UI-Target with a hyphen, and so is UIPaths as UI-Paths. The
        /// target names that start here are in alphabetical order.
        /// </summary>
        public const string CSV = "CSV";
        public const string CsvExcel = "CsvExcel";
        public const string FreeForm = "FreeForm";
        public const string GoogleVault = "GoogleVault";
        public const string HTML = "HTML";
        public const string Mimecast = "Mimecast";
        public const string PlainText = "PlainText";
        public const string Proofpoint = "Proofpoint";
        public const string TSV = "TSV";
        public const string TsvExcel = "TsvExcel";
        public const string XML = "XML";

        // UI-Paths
        public const string UIPaths = "UI-Paths";

        // AI-Prompts
        public const string AIPrompts = "AiPrompts";

        // App Options
        public const string OAuth = "OAuth";
        /// <summary>
        /// ClientID through UserAgent keep member name and value equal, whereas the nearby
        /// AIPrompts member has the value AiPrompts, which differs from its name in letter case.
        /// </summary>
        public const string ClientID = "ClientID";
        public const string ClientSecret = "ClientSecret";
        public const string RedirectUrl = "RedirectUrl";
        public const string TenantID = "TenantID";
        public const string UserAgent = "UserAgent";

        // CSN9010020 IMAP progress elements
        public const string Progress = "Progress";
        /// <summary>
        /// Progress leads the progress field names. The item counters split into processed,
        /// completed, skipped and failed, and the later headings add per-reason skip counts.
        /// </summary>
        public const string TotalItems = "TotalItems";
        public const string SourceSize = "SourceSize";
        public const string PercentProcessed = "PercentProcessed";
        public const string BytesProcessed = "BytesProcessed";
        public const string ItemName = "ItemName";
        public const string ItemsPerSecond = "ItemsPerSecond";
        public const string ItemsProcessed = "ItemsProcessed";
        public const string ItemsCompleted = "ItemsCompleted";
        public const string ItemsSkipped = "ItemsSkipped";
        public const string ItemsFailed = "ItemsFailed";

        // CSN9010022 Progress added elements
        public const string FolderName = "FolderName";
        /// <summary>
        /// The folder names mirror the item counters below them: FoldersSkippedFilter pairs with
        /// ItemsSkippedFilter, and so on for Incremental, Invalid and Unprocessed.
        /// </summary>
        public const string FolderSize = "FolderSize";
        public const string FolderItems = "FolderItems";
        public const string FolderProcessed = "FolderProcessed";
        public const string FolderPercent = "FolderPercent";
        public const string FolderBytesProcessed = "FolderBytesProcessed";
        public const string FoldersProcessed = "FoldersProcessed";
        public const string FoldersCompleted = "FoldersCompleted";
        public const string FoldersFailed = "FoldersFailed";
        public const string FoldersSkipped = "FoldersSkipped";
        public const string FoldersSkippedFilter = "FoldersSkippedFilter";
        public const string FoldersSkippedIncremental = "FoldersSkippedIncremental";
        public const string FoldersSkippedInvalid = "FoldersSkippedInvalid";
        public const string FoldersSkippedUnprocessed = "FoldersSkippedUnprocessed";
        public const string ItemsSkippedFilter = "ItemsSkippedFilter";
        public const string ItemsSkippedIncremental = "ItemsSkippedIncremental";
        public const string ItemsSkippedInvalid = "ItemsSkippedInvalid";
        public const string ItemsSkippedUnprocessed = "ItemsSkippedUnprocessed";
        /// <summary>
        /// SkippedUnprocessed has neither the Folders nor the Items prefix, so it is a value
        /// separate from both FoldersSkippedUnprocessed and ItemsSkippedUnprocessed.
        /// </summary>
        public const string SkippedUnprocessed = "SkippedUnprocessed";

        // CSN9010023 Additional progress elements
        public const string ErrorSource = "ErrorSource";
        /// <summary>
        /// ErrorSource, ErrorTarget and ErrorOther split error counts three ways, and none of them
        /// repeats the Items or Folders failure names.
        /// </summary>
        public const string ErrorTarget = "ErrorTarget";
        public const string ErrorOther = "ErrorOther";
        public const string ElapsedTime = "ElapsedTime";
        public const string SecondsRemaining = "SecondsRemaining";
        public const string BytesPerSecond = "BytesPerSecond";

        // CSN9010024 Additional progress elements
        public const string MailStoreName = "MailStoreName";
        public const string TotalTokensUsed = "TotalTokensUsed";
        public const string SessionStatus = "SessionStatus";
        public const string ExitCodeMessage = "ExitCodeMessage";

        // CSN9010025 Additional progress elements
        public const string TargetMailLocationLink = "TargetMailLocationLink";

        // CSN9010027 Additional progress elements
        public const string Info = "Info";

        // CSN9010051 Additional XML elements
        public const string Fields = "Fields";
    }
}
