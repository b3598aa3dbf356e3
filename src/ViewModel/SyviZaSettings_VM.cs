/*
 * Holds the application-wide settings as one lazily created view-model instance that a settings
 * view binds to. The private constructor sets defaults through the property setters. It also fills
 * the enum-to-label dictionaries that the view's choice lists read. Most setters compare the new
 * value with the backing field and raise a notification only on a real change. A few setters
 * ripple further: TokenizationMode drives Tokenization, CaseDetection drives SmartCaseDetection,
 * ThemeMode pushes the mode to the shared palette, and HideModelsWithoutApiKey refreshes model
 * views in the project settings view model. The last-used source and target folders for each mail
 * format are read and written through switch-based helpers at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using System.ComponentModel;
using System.Net.Mail;

using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MVVM;
using SyviZa.Tools;


namespace SyviZa.ViewModel
{
  /// <summary>
  /// The setters follow one pattern: compare with the backing field, store the value, then call
  /// NotifyPropertyChanged from Base_VM. Because the store comes first, a handler of the
  /// notification always reads the new value.
  /// </summary>
  public class SyviZaSettings_VM : Base_VM
  {
    /// <summary>
    /// Holds the single shared instance. It stays null until the first Get() call and is assigned
    /// only after the constructor has returned.
    /// </summary>
    static SyviZaSettings_VM _SyviZaSettings_VM;
    /// <summary>
    /// Captured once in the constructor. Palette and Is64BitOS read through it on every access, so
    /// they follow the main window view model's current values rather than a snapshot.
    /// </summary>
    readonly MainWindow_VM _mainWindow_VM;

    bool _acceptsConcurrentSessions;
    bool _canUseBatesNumbering;
    bool _canUseAi;
    bool _canUsePdfFormat;
    /// <summary>
    /// Starts at 0 until the constructor sets 4. After that the setter keeps it positive, because
    /// it rejects zero and negative values.
    /// </summary>
    int _maxConcurrentSessions;
    bool _abortOnBadError;
    bool _canUseFolderMapping;
    bool _useFolderMapping;
    bool _canCreateBackupOnFailure;
    bool _createBackupOnFailure;
    string _mboxExt;
    bool _sentIsPreferredDate;
    string _cacheFolder;
    string _tempFolder;
    string _projectsFolderPath;
    string _alternateProjectsFolderPath;
    string _defaultProjectFolderErrorDescription;


    #region Python Section

    bool _showPythonSection;
    string _python32DllFolderPath;
    string _python64DllFolderPath;

    #endregion


    // API Credentials

    bool _googleCredentials;
    /// <summary>
    /// Show* flags are stored and notified like any other setting. Changing one never changes the
    /// setting of the same name; for example, setting ShowFilterDuplicates leaves Duplicates
    /// untouched.
    /// </summary>
    bool _showGoogleApiCredentialsSection;
    bool _googleApiEnabled;
    string _googleApiClientID;
    string _googleApiClientSecret;
    string _googleApiRedirectUrl;
    string _googleApiUserAgent;

    bool _microsoftCredentials;
    bool _showMicrosoftApiCredentialsSection;
    bool _microsoftApiEnabled;
    /// <summary>
    /// The constructor sets this to AppOnly. Its persisted string form comes from
    /// GetFSAccessTypeFromAccessType.
    /// </summary>
    AccessType _microsoftApiAccessType;
    string _microsoftApiTenantID;
    string _microsoftApiClientID;
    string _microsoftApiClientSecret;
    string _microsoftApiRedirectUrl;
    string _microsoftApiUserAgent;
    bool _use64BitMode;
    bool _tokenization;
    TokenizationMode _tokenizationMode;
    bool _canUseTokenization;
    CaseDetection _caseDetection;
    bool _smartCaseDetection;
    bool _showSmartCaseDetection;
    bool _preserveSourcePst;
    bool _showPreserveSourcePst;
    bool _logSilentExceptions;
    bool _processOnlyEmails;
    bool _showProcessOnlyEmails;
    bool _includeEmptyFolders;
    bool _saveIncrementalData;
    bool _showUseStrictAccountOrigin;
    bool _useStrictAccountOrigin;
    Duplicates _duplicates;
    bool _showFilterDuplicates;
    MaxSearchSize _maxSearchSize;
    bool _showFilterMaxSearchSize;
    MinImageSize _minImageSize;
    bool _showFilterMinImageSize;
    PageOrientation _pageOrientation;
    PaperSize _paperSize;
    PageMargins _pageMargins;
    Compression _compression;
    DisplayMode _displayMode;
    bool _allowEmbeddedAttachments;
    bool _allowEmbeddedFonts;
    FontName _fontName;
    FontSize _fontSize;
    /// <summary>
    /// Initialised to Auto, the same value the constructor assigns. That assignment therefore finds
    /// no change, so it neither notifies nor writes Palette.Instance.Mode.
    /// </summary>
    Tools.ThemeMode _themeMode = Tools.ThemeMode.Auto;
    EmailHashValue _emailHashValue;
    string _projectNameTemplate;
    int _projectCounterStart;
    string _sessionNameTemplate;
    int _sessionCounterStart;
    bool _resetSessionCounter;
    bool _checkAppUpdate;
    bool _reopenLastProjectOnStartup;
    bool _showSessionListByDefault;
    /// <summary>
    /// Null means no latest-version number has been stored. The setter treats null and any number
    /// as different values.
    /// </summary>
    int? _versionLatest;
    bool _licenseValidityWarning;
    bool _isGlobalBatesNumberingScope;
    bool _isProjectBatesNumberingScope;
    bool _isSessionBatesNumberingScope;
    bool _hideModelsWithoutApiKey;

    #region Properties Exposed to SettingsView

    /// <summary>
    /// Both password maps are created empty in the constructor. Their setters are private, so only
    /// this class can replace the map instances; callers can still change the entries.
    /// </summary>
    public ObservableDictionary<string, string> pendingProviderPasswords { get; private set; }
    public Dictionary<string, string> ProviderPasswords { get; private set; }
    /// <summary>
    /// Last-used source folders per mail format, normally reached through
    /// GetLastSourceMailLocationFromFormat and SaveLastSourceMailLocationFromFormat. These
    /// auto-properties raise no change notification. LastSourceMailLocation_DiskImage is the only
    /// one the constructor leaves unset, so it starts null.
    /// </summary>
    public string LastSourceMailLocation_DiskImage { get; set; }
    public string LastSourceMailLocation_EML { get; set; }
    public string LastSourceMailLocation_EMLX { get; set; }
    public string LastSourceMailLocation_GoogleVault { get; set; }
    public string LastSourceMailLocation_Maildir { get; set; }
    public string LastSourceMailLocation_Mbox { get; set; }
    public string LastSourceMailLocation_Mimecast { get; set; }
    public string LastSourceMailLocation_Msg { get; set; }
    public string LastSourceMailLocation_OLM { get; set; }
    public string LastSourceMailLocation_OST { get; set; }
    public string LastSourceMailLocation_OtherFormat { get; set; }
    public string LastSourceMailLocation_Proofpoint { get; set; }
    public string LastSourceMailLocation_PST { get; set; }
    public string LastSourceMailLocation_SeaMonkey { get; set; }
    public string LastSourceMailLocation_Takeout { get; set; }
    public string LastSourceMailLocation_Thunderbird { get; set; }
    /// <summary>
    /// These three are initialised to empty strings inline rather than in the constructor.
    /// </summary>
    public string LastImportSessionsFolder { get; set; } = "";
    public string LastImportKeyFolder { get; set; } = "";
    public string LastAddFromTemplateFolder { get; set; } = "";

    /// <summary>
    /// Last-used target folders per mail format. The constructor sets most of them to empty
    /// strings, but it does not set LastTargetMailLocation_JSON or
    /// LastTargetCloudAttachmentLocation, so those start null.
    /// </summary>
    public string LastTargetMailLocation_CSV { get; set; }
    public string LastTargetMailLocation_EML { get; set; }
    public string LastTargetMailLocation_HTML { get; set; }
    public string LastTargetMailLocation_IMAP { get; set; }
    public string LastTargetMailLocation_JSON { get; set; }
    public string LastTargetMailLocation_MAPI { get; set; }
    public string LastTargetMailLocation_Mbox { get; set; }
    public string LastTargetMailLocation_Msg { get; set; }
    public string LastTargetMailLocation_PDF { get; set; }
    public string LastTargetMailLocation_PlainText { get; set; }
    public string LastTargetMailLocation_PST { get; set; }
    public string LastTargetMailLocation_SeaMonkey { get; set; }
    public string LastTargetMailLocation_TSV { get; set; }
    public string LastTargetMailLocation_Thunderbird { get; set; }
    public string LastTargetMailLocation_XML { get; set; }
    public string LastTargetCloudAttachmentLocation { get; set; }

    /// <summary>
    /// Enum-to-label maps for the view's choice lists, built once in the constructor. The setters
    /// are private, so a binding sees the same dictionary instance for the whole life of the
    /// object.
    /// </summary>
    public Dictionary<MaxSearchSize, string> MaxSearchSizeDictionary { get; private set; }
    public Dictionary<MinImageSize, string> MinImageSizeDictionary { get; private set; }
    public Dictionary<TokenizationMode, string> TokenizationDictionary { get; private set; }
    public Dictionary<CaseDetection, string> CaseDetectionDictionary { get; private set; }
    public Dictionary<Duplicates, string> DuplicatesDictionary { get; private set; }
    public Dictionary<EmailHashValue, string> EmailHashValueDictionary { get; private set; }
    public Dictionary<PageOrientation, string> PageOrientationDictionary { get; private set; }
    public Dictionary<PaperSize, string> PaperSizeDictionary { get; private set; }
    public Dictionary<PageMargins, string> PageMarginsDictionary { get; private set; }
    public Dictionary<DisplayMode, string> DisplayModeDictionary { get; private set; }
    public Dictionary<Compression, string> CompressionDictionary { get; private set; }
    public Dictionary<FontName, string> FontStorageDictionary { get; private set; }
    public Dictionary<FontName, string> FontDisplayDictionary { get; private set; }
    public Dictionary<FontSize, string> FontSizeDictionary { get; private set; }
    public Dictionary<AccessType, string> AccessTypeDictionary { get; private set; }
    /// <summary>
    /// Keys run from 0 to 15, and each label is one higher than its key; see the loop at the end of
    /// the constructor.
    /// </summary>
    public Dictionary<int, string> ConcurrentSessionOptions { get; private set; }

    /// <summary>
    /// Creates the instance on the first call and returns that same object on every later call. The
    /// private constructor is called only from here.
    /// </summary>
    public static SyviZaSettings_VM Get()
    {
      if (_SyviZaSettings_VM == null)
        _SyviZaSettings_VM = new SyviZaSettings_VM();
      return _SyviZaSettings_VM;
    }

    /// <summary>
    /// Defaults go through the property setters. A default equal to the field's initial value
    /// (false, 0, null or the enum's zero value) therefore does nothing. A differing default raises
    /// its notification and runs any side effect of its setter.
    /// </summary>
    SyviZaSettings_VM()
    {
      // Fetched before any property is set. Palette and Is64BitOS depend on this reference.
      _mainWindow_VM = MainWindow_VM.Get();

      // The value 4 passes the setter's positive-value guard. A 0 here would be ignored and leave
      // the field at 0.
      MaxConcurrentSessions = 4;
      SentIsPreferredDate = true;
      CacheFolder = "";
      TempFolder = "";
      this.AbortOnBadError = false;
      this.CanUseFolderMapping = false;
      this.UseFolderMapping = false;
      this.CreateBackupOnFailure = true;
      this.Use64BitMode = false;
      this.MboxExt = App.DefaultMboxExt;
      this.Tokenization = false;
      this.SmartCaseDetection = false;
      this.IncludeEmptyFolders = true;
      this.Duplicates = Duplicates.FlagInFolder;
      this.ShowFilterDuplicates = false;
      this.MaxSearchSize = MaxSearchSize.NoLimit;
      this.ShowFilterMaxSearchSize = true;
      this.MinImageSize = MinImageSize._32K;
      this.PageOrientation = PageOrientation.Portrait;
      this.PaperSize = PaperSize.Letter;
      this.PageMargins = PageMargins.Normal;
      this.Compression = Compression.Normal;
      this.DisplayMode = DisplayMode.Default;
      this.FontName = FontName.Arial;
      this.MicrosoftApiAccessType = AccessType.AppOnly;
      this.ShowFilterMinImageSize = true;
      this.EmailHashValue = EmailHashValue.MessageId;
      // The ?? fallback keeps the template non-null when the localized lookup yields null; the
      // session template below uses the same rule.
      this.ProjectNameTemplate = App.Localized["strDefaultProjectName"] ?? "";
      this.ProjectCounterStart = 1;
      this.SessionNameTemplate = App.Localized["strDefaultSessionName"] ?? "";
      this.ResetSessionCounter = true;
      this.SessionCounterStart = 1;
      this.IsGlobalBatesNumberingScope = false;
      this.IsProjectBatesNumberingScope = false;
      this.IsSessionBatesNumberingScope = true;
      // This changes the field from false to true, so during construction the setter calls
      // ProjectSettings_VM.Get().ResetInvalidSelections() and refreshes three model views.
      // _SyviZaSettings_VM is still null at this point. A SyviZaSettings_VM.Get() call reached
      // from there would therefore build a separate instance.
      this.HideModelsWithoutApiKey = true;
      this.CheckAppUpdate = true;
      this.ReopenLastProjectOnStartup = false;
      // This equals the field initialiser, so the setter body is skipped and the palette is not
      // touched here.
      this.ThemeMode = Tools.ThemeMode.Auto;
      this.ShowSessionListByDefault = false;
      this.LogSilentExceptions = false;
      this.LicenseValidityWarning = true;
      this.ShowPythonSection = false;
      this.LastSourceMailLocation_EML = "";
      this.LastSourceMailLocation_EMLX = "";
      this.LastSourceMailLocation_GoogleVault = "";
      this.LastSourceMailLocation_Maildir = "";
      this.LastSourceMailLocation_Mbox = "";
      this.LastSourceMailLocation_Mimecast = "";
      this.LastSourceMailLocation_Msg = "";
      this.LastSourceMailLocation_OLM = "";
      this.LastSourceMailLocation_OST = "";
      this.LastSourceMailLocation_OtherFormat = "";
      this.LastSourceMailLocation_Proofpoint = "";
      this.LastSourceMailLocation_PST = "";
      this.LastSourceMailLocation_SeaMonkey = "";
      this.LastSourceMailLocation_Takeout = "";
      this.LastSourceMailLocation_Thunderbird = "";
      this.LastTargetMailLocation_CSV = "";
      this.LastTargetMailLocation_EML = "";
      this.LastTargetMailLocation_HTML = "";
      this.LastTargetMailLocation_IMAP = "";
      this.LastTargetMailLocation_MAPI = "";
      this.LastTargetMailLocation_Mbox = "";
      this.LastTargetMailLocation_Msg = "";
      this.LastTargetMailLocation_PDF = "";
      this.LastTargetMailLocation_PlainText = "";
      this.LastTargetMailLocation_PST = "";
      this.LastTargetMailLocation_SeaMonkey = "";
      this.LastTargetMailLocation_TSV = "";
      this.LastTargetMailLocation_Thunderbird = "";
      this.LastTargetMailLocation_XML = "";

      // The collection expressions create empty instances of the declared property types.
      this.pendingProviderPasswords = [];
      this.ProviderPasswords = [];

      // The lookup dictionaries are built after the property defaults above. FontDisplayName and
      // StoredFontName index them, so neither can be read before the constructor reaches these
      // lines.
      this.TokenizationDictionary = [];
      this.TokenizationDictionary.Add(TokenizationMode.Off, "Off");
      this.TokenizationDictionary.Add(TokenizationMode.On, "On");

      this.CaseDetectionDictionary = [];
      this.CaseDetectionDictionary.Add(CaseDetection.Auto, "Auto");
      this.CaseDetectionDictionary.Add(CaseDetection.Ignore, "Ignore");

      this.DuplicatesDictionary = [];
      this.DuplicatesDictionary.Add(Duplicates.FlagAll, "Across all folders");
      this.DuplicatesDictionary.Add(Duplicates.FlagInFolder, "In same folder only");

      // The defaults set above, MaxSearchSize.NoLimit and MinImageSize._32K, both appear as keys
      // here and in the next map, so the view has a label for each starting value.
      this.MaxSearchSizeDictionary = [];
      this.MaxSearchSizeDictionary.Add(MaxSearchSize._64K, "64 KB");
      this.MaxSearchSizeDictionary.Add(MaxSearchSize._1M, "1 MB");
      this.MaxSearchSizeDictionary.Add(MaxSearchSize._10M, "10 MB");
      this.MaxSearchSizeDictionary.Add(MaxSearchSize._32M, "32 MB");
      this.MaxSearchSizeDictionary.Add(MaxSearchSize._64M, "64 MB");
      this.MaxSearchSizeDictionary.Add(MaxSearchSize.NoLimit, "No limit");

      this.MinImageSizeDictionary = [];
      this.MinImageSizeDictionary.Add(MinImageSize._0K, "0 KB");
      this.MinImageSizeDictionary.Add(MinImageSize._2K, "2 KB");
      this.MinImageSizeDictionary.Add(MinImageSize._4K, "4 KB");
      this.MinImageSizeDictionary.Add(MinImageSize._8K, "8 KB");
      this.MinImageSizeDictionary.Add(MinImageSize._32K, "32 KB");
      this.MinImageSizeDictionary.Add(MinImageSize._64K, "64 KB");
      this.MinImageSizeDictionary.Add(MinImageSize._128K, "128 KB");
      this.MinImageSizeDictionary.Add(MinImageSize._256K, "256 KB");

      this.EmailHashValueDictionary = [];
      this.EmailHashValueDictionary.Add(EmailHashValue.MessageId, "Message-ID header (MD5 = EDRM MIH)");
      this.EmailHashValueDictionary.Add(EmailHashValue.RawHeader, "Original SMTP header");

      this.PageOrientationDictionary = [];
      this.PageOrientationDictionary.Add(PageOrientation.Portrait, "Portrait");
      this.PageOrientationDictionary.Add(PageOrientation.Landscape, "Landscape");

      this.PaperSizeDictionary = [];
      this.PaperSizeDictionary.Add(PaperSize.A4, "A4");
      this.PaperSizeDictionary.Add(PaperSize.Folio, "Folio");
      this.PaperSizeDictionary.Add(PaperSize.Legal, "Legal");
      this.PaperSizeDictionary.Add(PaperSize.Letter, "Letter");

      this.PageMarginsDictionary = [];
      this.PageMarginsDictionary.Add(PageMargins.None, "None");
      this.PageMarginsDictionary.Add(PageMargins.Normal, "Normal");
      this.PageMarginsDictionary.Add(PageMargins.Narrow, "Narrow");
      this.PageMarginsDictionary.Add(PageMargins.Moderate, "Moderate");
      this.PageMarginsDictionary.Add(PageMargins.Wide, "Wide");

      this.CompressionDictionary = [];
      this.CompressionDictionary.Add(Compression.None, "None");
      this.CompressionDictionary.Add(Compression.Maximum, "Maximum");
      this.CompressionDictionary.Add(Compression.Normal, "Normal");

      this.DisplayModeDictionary = [];
      this.DisplayModeDictionary.Add(DisplayMode.Default, "Default");
      this.DisplayModeDictionary.Add(DisplayMode.Outlines, "Outlines");
      this.DisplayModeDictionary.Add(DisplayMode.Thumbnails, "Thumbnails");
      this.DisplayModeDictionary.Add(DisplayMode.FullScreen, "Full screen");

      // Storage names are what StoredFontName returns and what GetFontNameFromStorageName
      // searches. The display dictionary below has the same keys and differs only for
      // ArialUnicodeMS, whose label adds an install hint.
      this.FontStorageDictionary = [];
      this.FontStorageDictionary.Add(FontName.Arial, "Arial");
      this.FontStorageDictionary.Add(FontName.ArialUnicodeMS, "Arial Unicode MS");
      this.FontStorageDictionary.Add(FontName.Calibri, "Calibri");
      this.FontStorageDictionary.Add(FontName.CourierNew, "Courier New");
      this.FontStorageDictionary.Add(FontName.Georgia, "Georgia");
      this.FontStorageDictionary.Add(FontName.Tahoma, "Tahoma");
      this.FontStorageDictionary.Add(FontName.TimesNewRoman, "Times New Roman");
      this.FontStorageDictionary.Add(FontName.Trebuchet, "Trebuchet MS");
      this.FontStorageDictionary.Add(FontName.Verdana, "Verdana");

      this.FontDisplayDictionary = [];
      this.FontDisplayDictionary.Add(FontName.Arial, "Arial");
      this.FontDisplayDictionary.Add(FontName.ArialUnicodeMS, "Arial Unicode MS (may need installing)");
      this.FontDisplayDictionary.Add(FontName.Calibri, "Calibri");
      this.FontDisplayDictionary.Add(FontName.CourierNew, "Courier New");
      this.FontDisplayDictionary.Add(FontName.Georgia, "Georgia");
      this.FontDisplayDictionary.Add(FontName.Tahoma, "Tahoma");
      this.FontDisplayDictionary.Add(FontName.TimesNewRoman, "Times New Roman");
      this.FontDisplayDictionary.Add(FontName.Trebuchet, "Trebuchet MS");
      this.FontDisplayDictionary.Add(FontName.Verdana, "Verdana");

      this.FontSizeDictionary = [];
      this.FontSizeDictionary.Add(FontSize._6, "6");
      this.FontSizeDictionary.Add(FontSize._7, "7");
      this.FontSizeDictionary.Add(FontSize._8, "8");
      this.FontSizeDictionary.Add(FontSize._9, "9");
      this.FontSizeDictionary.Add(FontSize._10, "10");
      this.FontSizeDictionary.Add(FontSize._11, "11");
      this.FontSizeDictionary.Add(FontSize._12, "12");
      this.FontSizeDictionary.Add(FontSize._13, "13");
      this.FontSizeDictionary.Add(FontSize._14, "14");
      this.FontSizeDictionary.Add(FontSize._15, "15");
      this.FontSizeDictionary.Add(FontSize._16, "16");
      this.FontSizeDictionary.Add(FontSize._17, "17");
      this.FontSizeDictionary.Add(FontSize._18, "18");
      this.FontSizeDictionary.Add(FontSize._19, "19");
      this.FontSizeDictionary.Add(FontSize._20, "20");

      // These labels are for display only. The string form used by the conversion helpers is
      // "Organization" or "App-Only", not these texts.
      this.AccessTypeDictionary = [];
      this.AccessTypeDictionary.Add(AccessType.AppOnly, "App-only access (organization wide, no user sign-in)");
      this.AccessTypeDictionary.Add(AccessType.Organization, "Organization credentials (requires user sign-in)");

      // Keys are zero-based and labels one-based: key 0 shows "1", key 3 shows "4" and key 15
      // shows "16", giving 16 entries.
      this.ConcurrentSessionOptions = [];
      for (int n = 0; n < 16; n++)
        this.ConcurrentSessionOptions.Add(n, (n + 1).ToString());
    }

    #endregion

    #region Access to main view model properties

    /// <summary>
    /// A read-through to the main window view model, computed on every access and not cached here.
    /// </summary>
    public Palette Palette
    {
      get { return _mainWindow_VM.Palette; }
    }

    public bool Is64BitOS
    {
      get { return _mainWindow_VM.Is64BitOS; }
    }

    /// <summary>
    /// Changing this filter re-filters the three AI model views held by the project settings view
    /// model.
    /// </summary>
    public bool HideModelsWithoutApiKey
    {
      get => _hideModelsWithoutApiKey;
      set
      {
        if (_hideModelsWithoutApiKey != value)
        {
          _hideModelsWithoutApiKey = value;
          NotifyPropertyChanged(nameof(HideModelsWithoutApiKey));
          // Selections are reset only when the filter is switched on, and the reset runs before
          // the views refresh. Switching it off only refreshes the views.
          if (value)
            ProjectSettings_VM.Get().ResetInvalidSelections();
          // The null-conditional calls skip any view that does not exist yet, without raising an
          // exception.
          ProjectSettings_VM.Get().AiFilterModelsView?.Refresh();
          ProjectSettings_VM.Get().AiClassifyModelsView?.Refresh();
          ProjectSettings_VM.Get().AiAnalyzeModelsView?.Refresh();
        }
      }
    }


    #endregion

    #region Helpers

    /// <summary>
    /// Reverse lookup by storage name, with Arial as the fallback. On no match, FirstOrDefault
    /// yields a default pair whose value is null. Every stored value is non-null, so equality with
    /// that pair can only mean a miss. For example, "Times New Roman" gives TimesNewRoman. A
    /// display-only label such as "Arial Unicode MS (may need installing)", or null, or an unknown
    /// name gives Arial.
    /// </summary>
    public FontName GetFontNameFromStorageName(string storageName)
    {
      var fontNamePair = FontStorageDictionary.FirstOrDefault(x => x.Value == storageName);
      if (!fontNamePair.Equals(default(KeyValuePair<FontName, string>)))
        return fontNamePair.Key;

      return FontName.Arial;
    }

    /// <summary>
    /// Matches "Organization" exactly and case-sensitively. Every other input, including null,
    /// empty, "organization" and "App-Only", maps to AppOnly.
    /// </summary>
    public AccessType GetAccessTypeFromFSAccessType(string fsAccessType)
    {
      if (fsAccessType == "Organization")
        return AccessType.Organization;
      else
        return AccessType.AppOnly;
    }

    /// <summary>
    /// The inverse of GetAccessTypeFromFSAccessType. Organization round-trips as "Organization".
    /// Every other AccessType is written as "App-Only", which reads back as AppOnly.
    /// </summary>
    public string GetFSAccessTypeFromAccessType(AccessType accessType)
    {
      if (accessType == AccessType.Organization)
        return "Organization";
      else
        return "App-Only";
    }

    #endregion

    #region Project VM

    /// <summary>
    /// Exposes the project settings singleton so that bindings made against this view model can
    /// reach its members.
    /// </summary>
    public ProjectSettings_VM ProjectSettings_VM
    {
      get { return ProjectSettings_VM.Get(); }
    }

    #endregion

    #region Settings

    /// <summary>
    /// A plain auto-property with no guard and no notification. It is independent of
    /// MaxConcurrentSessions, and nothing in this class copies between them.
    /// </summary>
    public int SavMaxConcurrentSessions { get; set; }

    /// <summary>
    /// Maximum number of concurrent background sessions allowed.
    /// </summary>
    public int MaxConcurrentSessions
    {
      get { return _maxConcurrentSessions; }
      set
      {
        // Values of 0 or less are ignored without error, and so are repeats. For example, setting
        // 0 while the value is 4 leaves it at 4 and raises nothing.
        if (value > 0 && _maxConcurrentSessions != value)
        {
          _maxConcurrentSessions = value;
          NotifyPropertyChanged("MaxConcurrentSessions");
        }
      }
    }

    public bool AbortOnBadError
    {
      get { return _abortOnBadError; }
      set
      {
        if (_abortOnBadError != value)
        {
          _abortOnBadError = value;
          NotifyPropertyChanged("AbortOnBadError");
        }
      }
    }

    /// <summary>
    /// This flag and UseFolderMapping are stored independently. Turning this one off does not clear
    /// UseFolderMapping, and the same holds for the CanCreateBackupOnFailure and
    /// CreateBackupOnFailure pair below.
    /// </summary>
    public bool CanUseFolderMapping
    {
      get { return _canUseFolderMapping; }
      set
      {
        if (_canUseFolderMapping != value)
        {
          _canUseFolderMapping = value;
          NotifyPropertyChanged("CanUseFolderMapping");
        }
      }
    }

    public bool UseFolderMapping
    {
      get { return _useFolderMapping; }
      set
      {
        if (_useFolderMapping != value)
        {
          _useFolderMapping = value;
          NotifyPropertyChanged("UseFolderMapping");
        }
      }
    }

    public bool CanCreateBackupOnFailure
    {
      get { return _canCreateBackupOnFailure; }
      set
      {
        if (_canCreateBackupOnFailure != value)
        {
          _canCreateBackupOnFailure = value;
          NotifyPropertyChanged("CanCreateBackupOnFailure");
        }
      }
    }

    public bool CreateBackupOnFailure
    {
      get { return _createBackupOnFailure; }
      set
      {
        if (_createBackupOnFailure != value)
        {
          _createBackupOnFailure = value;
          NotifyPropertyChanged("CreateBackupOnFailure");
        }
      }
    }

    /// <summary>
    /// String setters compare with !=, which is ordinal and case-sensitive. Changing only the
    /// letter case therefore counts as a change and notifies, and null versus "" also counts as a
    /// change.
    /// </summary>
    public string MboxExt
    {
      get { return _mboxExt; }
      set
      {
        if (_mboxExt != value)
        {
          _mboxExt = value;
          NotifyPropertyChanged("MboxExt");
        }
      }
    }

    /// <summary>
    /// The constructor does not set this, so it stays null until it is assigned. The alternate
    /// path, the error description and the Python folder paths below behave the same way.
    /// </summary>
    public string ProjectsFolderPath
    {
      get { return _projectsFolderPath; }
      set
      {
        if (_projectsFolderPath != value)
        {
          _projectsFolderPath = value;
          NotifyPropertyChanged("ProjectsFolderPath");
        }
      }
    }

    public string AlternateProjectsFolderPath
    {
      get { return _alternateProjectsFolderPath; }
      set
      {
        if (_alternateProjectsFolderPath != value)
        {
          _alternateProjectsFolderPath = value;
          NotifyPropertyChanged("AlternateProjectsFolderPath");
        }
      }
    }

    public string DefaultProjectFolderErrorDescription
    {
      get { return _defaultProjectFolderErrorDescription; }
      set
      {
        if (_defaultProjectFolderErrorDescription != value)
        {
          _defaultProjectFolderErrorDescription = value;
          NotifyPropertyChanged("DefaultProjectFolderErrorDescription");
        }
      }
    }

    public bool SentIsPreferredDate
    {
      get { return _sentIsPreferredDate; }
      set
      {
        if (_sentIsPreferredDate != value)
        {
          _sentIsPreferredDate = value;
          NotifyPropertyChanged("SentIsPreferredDate");
        }
      }
    }

    /// <summary>
    /// The constructor sets both cache and temp folders to "", so they are never null unless
    /// assigned null later.
    /// </summary>
    public string CacheFolder
    {
      get { return _cacheFolder; }
      set
      {
        if (_cacheFolder != value)
        {
          _cacheFolder = value;
          NotifyPropertyChanged("CacheFolder");
        }
      }
    }

    public string TempFolder
    {
      get { return _tempFolder; }
      set
      {
        if (_tempFolder != value)
        {
          _tempFolder = value;
          NotifyPropertyChanged("TempFolder");
        }
      }
    }

    #endregion Settings

    #region Python Section

    public bool ShowPythonSection
    {
      get { return _showPythonSection; }
      set
      {
        if (_showPythonSection != value)
        {
          _showPythonSection = value;
          NotifyPropertyChanged("ShowPythonSection");
        }
      }
    }

    public string Python32DllFolderPath
    {
      get { return _python32DllFolderPath; }
      set
      {
        if (_python32DllFolderPath != value)
        {
          _python32DllFolderPath = value;
          NotifyPropertyChanged("Python32DllFolderPath");
        }
      }
    }

    public string Python64DllFolderPath
    {
      get { return _python64DllFolderPath; }
      set
      {
        if (_python64DllFolderPath != value)
        {
          _python64DllFolderPath = value;
          NotifyPropertyChanged("Python64DllFolderPath");
        }
      }
    }

    #endregion Python Section

    #region API Credentials

    // Google

    public bool GoogleCredentials
    {
      get => _googleCredentials;
      set
      {
        if (GoogleCredentials != value)
        {
          _googleCredentials = value; // not calling NotifyPropertyChanged because the field doesn't exist on the page
        }
      }
    }

    public bool ShowGoogleApiCredentialsSection
    {
      get { return _showGoogleApiCredentialsSection; }
      set
      {
        if (_showGoogleApiCredentialsSection != value)
        {
          _showGoogleApiCredentialsSection = value;
          NotifyPropertyChanged("ShowGoogleApiCredentialsSection");
        }
      }
    }

    public bool GoogleApiEnabled
    {
      get { return _googleApiEnabled; }
      set
      {
        if (_googleApiEnabled != value)
        {
          _googleApiEnabled = value;
          NotifyPropertyChanged("GoogleApiEnabled");
        }
      }
    }

    public string GoogleApiClientID
    {
      get { return _googleApiClientID; }
      set
      {
        if (_googleApiClientID != value)
        {
          _googleApiClientID = value;
          NotifyPropertyChanged("GoogleApiClientID");
        }
      }
    }

    public string GoogleApiClientSecret
    {
      get { return _googleApiClientSecret; }
      set
      {
        if (_googleApiClientSecret != value)
        {
          _googleApiClientSecret = value;
          // Raises this class's own PropertyChanged event through OnPropertyChanged, unlike the
          // neighbouring setters, which call NotifyPropertyChanged.
          OnPropertyChanged("GoogleApiClientSecret");
        }
      }
    }

    public string GoogleApiRedirectUrl
    {
      get { return _googleApiRedirectUrl; }
      set
      {
        if (_googleApiRedirectUrl != value)
        {
          _googleApiRedirectUrl = value;
          NotifyPropertyChanged("GoogleApiRedirectUrl");
        }
      }
    }

    public string GoogleApiUserAgent
    {
      get { return _googleApiUserAgent; }
      set
      {
        if (_googleApiUserAgent != value)
        {
          _googleApiUserAgent = value;
          NotifyPropertyChanged("GoogleApiUserAgent");
        }
      }
    }


    // Microsoft

    public bool MicrosoftCredentials
    {
      get => _microsoftCredentials;
      set
      {
        if (MicrosoftCredentials != value)
        {
          _microsoftCredentials = value; // not calling NotifyPropertyChanged because the field doesn't exist on the page
        }
      }
    }

    public bool ShowMicrosoftApiCredentialsSection
    {
      get { return _showMicrosoftApiCredentialsSection; }
      set
      {
        if (_showMicrosoftApiCredentialsSection != value)
        {
          _showMicrosoftApiCredentialsSection = value;
          NotifyPropertyChanged("ShowMicrosoftApiCredentialsSection");
        }
      }
    }

    public bool MicrosoftApiEnabled
    {
      get { return _microsoftApiEnabled; }
      set
      {
        if (_microsoftApiEnabled != value)
        {
          _microsoftApiEnabled = value;
          NotifyPropertyChanged("MicrosoftApiEnabled");
        }
      }
    }

    public AccessType MicrosoftApiAccessType
    {
      get { return _microsoftApiAccessType; }
      set
      {
        if (_microsoftApiAccessType != value)
        {
          _microsoftApiAccessType = value;
          NotifyPropertyChanged("MicrosoftApiAccessType");
        }
      }
    }

    public string MicrosoftApiTenantID
    {
      get { return _microsoftApiTenantID; }
      set
      {
        if (_microsoftApiTenantID != value)
        {
          _microsoftApiTenantID = value;
          NotifyPropertyChanged("MicrosoftApiTenantID");
        }
      }
    }

    public string MicrosoftApiClientID
    {
      get { return _microsoftApiClientID; }
      set
      {
        if (_microsoftApiClientID != value)
        {
          _microsoftApiClientID = value;
          NotifyPropertyChanged("MicrosoftApiClientID");
        }
      }
    }

    public string MicrosoftApiClientSecret
    {
      get { return _microsoftApiClientSecret; }
      set
      {
        if (_microsoftApiClientSecret != value)
        {
          _microsoftApiClientSecret = value;
          // Like the Google secret, this goes through OnPropertyChanged rather than
          // NotifyPropertyChanged.
          OnPropertyChanged("MicrosoftApiClientSecret");
        }
      }
    }

    public string MicrosoftApiRedirectUrl
    {
      get { return _microsoftApiRedirectUrl; }
      set
      {
        if (_microsoftApiRedirectUrl != value)
        {
          _microsoftApiRedirectUrl = value;
          NotifyPropertyChanged("MicrosoftApiRedirectUrl");
        }
      }
    }

    public string MicrosoftApiUserAgent
    {
      get { return _microsoftApiUserAgent; }
      set
      {
        if (_microsoftApiUserAgent != value)
        {
          _microsoftApiUserAgent = value;
          NotifyPropertyChanged("MicrosoftApiUserAgent");
        }
      }
    }

    #endregion API Credentials

    #region MyMailboxData Properties

    /// <summary>
    /// Declared on this class and raised only by OnPropertyChanged, which only the two
    /// client-secret setters call.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The null-conditional invoke does nothing when there are no subscribers.
    /// </summary>
    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Stored independently of Is64BitOS; this setter does not check the operating system.
    /// </summary>
    public bool Use64BitMode
    {
      get { return _use64BitMode; }
      set
      {
        if (_use64BitMode != value)
        {
          _use64BitMode = value;
          NotifyPropertyChanged("Use64BitMode");
        }
      }
    }

    public bool Tokenization
    {
      get { return _tokenization; }
      set
      {
        if (_tokenization != value)
        {
          _tokenization = value;
          NotifyPropertyChanged("Tokenization");
        }
      }
    }

    public TokenizationMode TokenizationMode
    {
      get { return _tokenizationMode; }
      set
      {
        if (_tokenizationMode != value)
        {
          _tokenizationMode = value;
          // Tokenization is updated, and notified by its own setter, before TokenizationMode is
          // notified. A handler for TokenizationMode therefore already sees the matching flag. On
          // gives true and every other mode gives false. Setting Tokenization directly does not
          // change TokenizationMode back.
          this.Tokenization = _tokenizationMode == TokenizationMode.On;
          NotifyPropertyChanged("TokenizationMode");
        }
      }
    }

    public bool PreserveSourcePst
    {
      get { return _preserveSourcePst; }
      set
      {
        if (_preserveSourcePst != value)
        {
          _preserveSourcePst = value;
          NotifyPropertyChanged("PreserveSourcePst");
        }
      }
    }

    public bool ShowPreserveSourcePst
    {
      get { return _showPreserveSourcePst; }
      set
      {
        if (_showPreserveSourcePst != value)
        {
          _showPreserveSourcePst = value;
          NotifyPropertyChanged("ShowPreserveSourcePst");
        }
      }
    }

    public bool LogSilentExceptions
    {
      get { return _logSilentExceptions; }
      set
      {
        if (_logSilentExceptions != value)
        {
          _logSilentExceptions = value;
          NotifyPropertyChanged("LogSilentExceptions");
        }
      }
    }

    public bool ProcessOnlyEmails
    {
      get { return _processOnlyEmails; }
      set
      {
        if (_processOnlyEmails != value)
        {
          _processOnlyEmails = value;
          NotifyPropertyChanged("ProcessOnlyEmails");
        }
      }
    }

    public bool ShowProcessOnlyEmails
    {
      get { return _showProcessOnlyEmails; }
      set
      {
        if (_showProcessOnlyEmails != value)
        {
          _showProcessOnlyEmails = value;
          NotifyPropertyChanged("ShowProcessOnlyEmails");
        }
      }
    }

    public bool IncludeEmptyFolders
    {
      get { return _includeEmptyFolders; }
      set
      {
        if (_includeEmptyFolders != value)
        {
          _includeEmptyFolders = value;
          NotifyPropertyChanged("IncludeEmptyFolders");
        }
      }
    }

    public bool ShowUseStrictAccountOrigin
    {
      get { return _showUseStrictAccountOrigin; }
      set
      {
        if (_showUseStrictAccountOrigin != value)
        {
          _showUseStrictAccountOrigin = value;
          NotifyPropertyChanged("ShowUseStrictAccountOrigin");
        }
      }
    }

    public bool SaveIncrementalData
    {
      get { return _saveIncrementalData; }
      set
      {
        if (_saveIncrementalData != value)
        {
          _saveIncrementalData = value;
          NotifyPropertyChanged("SaveIncrementalData");
        }
      }
    }

    public bool UseStrictAccountOrigin
    {
      get { return _useStrictAccountOrigin; }
      set
      {
        if (_useStrictAccountOrigin != value)
        {
          _useStrictAccountOrigin = value;
          NotifyPropertyChanged("UseStrictAccountOrigin");
        }
      }
    }

    public bool ShowSmartCaseDetection
    {
      get { return _showSmartCaseDetection; }
      set
      {
        if (_showSmartCaseDetection != value)
        {
          _showSmartCaseDetection = value;
          NotifyPropertyChanged("ShowSmartCaseDetection");
        }
      }
    }

    public bool SmartCaseDetection
    {
      get { return _smartCaseDetection; }
      set
      {
        if (_smartCaseDetection != value)
        {
          _smartCaseDetection = value;
          NotifyPropertyChanged("SmartCaseDetection");
        }
      }
    }

    public CaseDetection CaseDetection
    {
      get { return _caseDetection; }
      set
      {
        if (_caseDetection != value)
        {
          _caseDetection = value;
          // Same pattern as TokenizationMode. Auto sets SmartCaseDetection to true and any other
          // value sets it to false, before CaseDetection is notified. Setting SmartCaseDetection
          // directly leaves CaseDetection unchanged.
          this.SmartCaseDetection = _caseDetection == CaseDetection.Auto;
          NotifyPropertyChanged("CaseDetection");
        }
      }
    }

    public Duplicates Duplicates
    {
      get { return _duplicates; }
      set
      {
        if (_duplicates != value)
        {
          _duplicates = value;
          NotifyPropertyChanged("Duplicates");
        }
      }
    }

    public bool ShowFilterDuplicates
    {
      get { return _showFilterDuplicates; }
      set
      {
        if (_showFilterDuplicates != value)
        {
          _showFilterDuplicates = value;
          NotifyPropertyChanged("ShowFilterDuplicates");
        }
      }
    }

    /// <summary>
    /// Like the other enum setters, this accepts any value of the enum type, including one with no
    /// entry in its label dictionary.
    /// </summary>
    public MaxSearchSize MaxSearchSize
    {
      get { return _maxSearchSize; }
      set
      {
        if (_maxSearchSize != value)
        {
          _maxSearchSize = value;
          NotifyPropertyChanged("MaxSearchSize");
        }
      }
    }

    public bool ShowFilterMaxSearchSize
    {
      get { return _showFilterMaxSearchSize; }
      set
      {
        if (_showFilterMaxSearchSize != value)
        {
          _showFilterMaxSearchSize = value;
          NotifyPropertyChanged("ShowFilterMaxSearchSize");
        }
      }
    }

    public MinImageSize MinImageSize
    {
      get { return _minImageSize; }
      set
      {
        if (_minImageSize != value)
        {
          _minImageSize = value;
          NotifyPropertyChanged("MinImageSize");
        }
      }
    }

    public bool ShowFilterMinImageSize
    {
      get { return _showFilterMinImageSize; }
      set
      {
        if (_showFilterMinImageSize != value)
        {
          _showFilterMinImageSize = value;
          NotifyPropertyChanged("ShowFilterMinImageSize");
        }
      }
    }

    public PageOrientation PageOrientation
    {
      get { return _pageOrientation; }
      set
      {
        if (_pageOrientation != value)
        {
          _pageOrientation = value;
          NotifyPropertyChanged("PageOrientation");
        }
      }
    }

    public PaperSize PaperSize
    {
      get { return _paperSize; }
      set
      {
        if (_paperSize != value)
        {
          _paperSize = value;
          NotifyPropertyChanged("PaperSize");
        }
      }
    }

    public PageMargins PageMargins
    {
      get { return _pageMargins; }
      set
      {
        if (_pageMargins != value)
        {
          _pageMargins = value;
          NotifyPropertyChanged("PageMargins");
        }
      }
    }

    public Compression Compression
    {
      get { return _compression; }
      set
      {
        if (_compression != value)
        {
          _compression = value;
          NotifyPropertyChanged("Compression");
        }
      }
    }

    public DisplayMode DisplayMode
    {
      get { return _displayMode; }
      set
      {
        if (_displayMode != value)
        {
          _displayMode = value;
          NotifyPropertyChanged("DisplayMode");
        }
      }
    }

    public bool AllowEmbeddedAttachments
    {
      get { return _allowEmbeddedAttachments; }
      set
      {
        if (_allowEmbeddedAttachments != value)
        {

          _allowEmbeddedAttachments = value;
          NotifyPropertyChanged("AllowEmbeddedAttachments");
        }
      }
    }

    public bool AllowEmbeddedFonts
    {
      get { return _allowEmbeddedFonts; }
      set
      {
        if (_allowEmbeddedFonts != value)
        {
          _allowEmbeddedFonts = value;
          NotifyPropertyChanged("AllowEmbeddedFonts");
        }
      }
    }

    public FontName FontName
    {
      get { return _fontName; }
      set
      {
        if (_fontName != value)
        {
          _fontName = value;
          // FontDisplayName is derived from FontName, so it is notified as well. StoredFontName is
          // also derived but receives no notification here.
          NotifyPropertyChanged("FontName");
          NotifyPropertyChanged("FontDisplayName");
        }
      }
    }

    /// <summary>
    /// Indexing throws KeyNotFoundException if the current FontName has no entry in
    /// FontDisplayDictionary.
    /// </summary>
    public string FontDisplayName
    {
      get { return FontDisplayDictionary[this.FontName]; }
    }

    /// <summary>
    /// Returns the storage name for the current font; for example, TimesNewRoman gives "Times New
    /// Roman". It follows the same key rule as FontDisplayName.
    /// </summary>
    public string StoredFontName
    {
      get { return FontStorageDictionary[this.FontName]; }
    }

    public FontSize FontSize
    {
      get { return _fontSize; }
      set
      {
        if (_fontSize != value)
        {
          _fontSize = value;
          NotifyPropertyChanged("FontSize");
        }
      }
    }

    public EmailHashValue EmailHashValue
    {
      get { return _emailHashValue; }
      set
      {
        if (_emailHashValue != value)
        {
          _emailHashValue = value;
          NotifyPropertyChanged("EmailHashValue");
        }
      }
    }

    public string ProjectNameTemplate
    {
      get { return _projectNameTemplate; }
      set
      {
        if (_projectNameTemplate != value)
        {
          _projectNameTemplate = value;
          NotifyPropertyChanged("ProjectNameTemplate");
        }
      }
    }

    /// <summary>
    /// No range check is applied, so a zero or negative start is stored as given; the same holds
    /// for SessionCounterStart.
    /// </summary>
    public int ProjectCounterStart
    {
      get { return _projectCounterStart; }
      set
      {
        if (_projectCounterStart != value)
        {
          _projectCounterStart = value;
          NotifyPropertyChanged("ProjectCounterStart");
        }
      }
    }

    public string SessionNameTemplate
    {
      get { return _sessionNameTemplate; }
      set
      {
        if (_sessionNameTemplate != value)
        {
          _sessionNameTemplate = value;
          NotifyPropertyChanged("SessionNameTemplate");
        }
      }
    }

    public bool ResetSessionCounter
    {
      get { return _resetSessionCounter; }
      set
      {
        if (_resetSessionCounter != value)
        {
          _resetSessionCounter = value;
          NotifyPropertyChanged("ResetSessionCounter");
        }
      }
    }

    public bool CheckAppUpdate
    {
      get { return _checkAppUpdate; }
      set
      {
        if (_checkAppUpdate != value)
        {
          _checkAppUpdate = value;
          NotifyPropertyChanged("CheckAppUpdate");
        }
      }
    }

    public bool ReopenLastProjectOnStartup
    {
      get { return _reopenLastProjectOnStartup; }
      set
      {
        if (_reopenLastProjectOnStartup != value)
        {
          _reopenLastProjectOnStartup = value;
          NotifyPropertyChanged("ReopenLastProjectOnStartup");
          // StartWithHomePage is the negation of this flag, so its binding is told to re-read it.
          NotifyPropertyChanged("StartWithHomePage");
        }
      }
    }

    /// <summary>
    /// Check-box binding: the start opens the home page exactly when the last project is not
    /// reopened.
    /// </summary>
    public bool StartWithHomePage
    {
      get => !_reopenLastProjectOnStartup;
      set => ReopenLastProjectOnStartup = !value;
    }

    public Tools.ThemeMode ThemeMode
    {
      get => _themeMode;
      set
      {
        if (_themeMode != value)
        {
          _themeMode = value;
          // The shared palette's Mode is set before any notification fires, so it already holds
          // the new value when the handlers run.
          Tools.Palette.Instance.Mode = value;
          NotifyPropertyChanged("ThemeMode");
          NotifyPropertyChanged("DarkMode");      // keep legacy toggle in sync
          // ThemeIsLight, ThemeIsAuto and ThemeIsDark have no fields of their own and derive from
          // _themeMode, so each is notified whenever the mode changes.
          NotifyPropertyChanged("ThemeIsLight");
          NotifyPropertyChanged("ThemeIsAuto");
          NotifyPropertyChanged("ThemeIsDark");
        }
      }
    }

    public bool ThemeIsLight
    {
      get => _themeMode == Tools.ThemeMode.Light;
      // A write of false is ignored, so only checking an option changes the mode. For example,
      // with the mode at Dark, setting ThemeIsLight to false leaves Dark; setting it to true
      // switches to Light and raises all five notifications.
      set { if (value) ThemeMode = Tools.ThemeMode.Light; }
    }

    public bool ThemeIsAuto
    {
      get => _themeMode == Tools.ThemeMode.Auto;
      set { if (value) ThemeMode = Tools.ThemeMode.Auto; }
    }

    public bool ThemeIsDark
    {
      get => _themeMode == Tools.ThemeMode.Dark;
      set { if (value) ThemeMode = Tools.ThemeMode.Dark; }
    }

    // Legacy binding target — kept for compatibility; setter now routes through ThemeMode.
    public bool DarkMode
    {
      get => _themeMode == Tools.ThemeMode.Dark;
      // False maps to Light, never to Auto. With the mode at Auto, setting DarkMode to false
      // switches to Light, and setting it to true switches to Dark.
      set => ThemeMode = value ? Tools.ThemeMode.Dark : Tools.ThemeMode.Light;
    }

    public bool ShowSessionListByDefault
    {
      get { return _showSessionListByDefault; }
      set
      {
        if (_showSessionListByDefault != value)
        {
          _showSessionListByDefault = value;
          NotifyPropertyChanged("ShowSessionListByDefault");
        }
      }
    }

    public int? VersionLatest
    {
      get { return _versionLatest; }
      set
      {
        // This is a lifted comparison on int?: null to 5, or 5 to null, counts as a change, while
        // null to null does not.
        if (_versionLatest != value)
        {
          _versionLatest = value;
          NotifyPropertyChanged("VersionLatest");
        }
      }
    }

    public bool LicenseValidityWarning
    {
      get { return _licenseValidityWarning; }
      set
      {
        if (_licenseValidityWarning != value)
        {
          _licenseValidityWarning = value;
          NotifyPropertyChanged("LicenseValidityWarning");
        }
      }
    }

    /// <summary>
    /// The three scope flags are set independently, and none of these setters clears the other two.
    /// The constructor starts with only the session scope set to true.
    /// </summary>
    public bool IsGlobalBatesNumberingScope
    {
      get { return _isGlobalBatesNumberingScope; }
      set
      {
        if (_isGlobalBatesNumberingScope != value)
        {
          _isGlobalBatesNumberingScope = value;
          NotifyPropertyChanged("IsGlobalBatesNumberingScope");
        }
      }
    }

    public bool IsProjectBatesNumberingScope
    {
      get { return _isProjectBatesNumberingScope; }
      set
      {
        if (_isProjectBatesNumberingScope != value)
        {
          _isProjectBatesNumberingScope = value;
          NotifyPropertyChanged("IsProjectBatesNumberingScope");
        }
      }
    }

    public bool IsSessionBatesNumberingScope
    {
      get { return _isSessionBatesNumberingScope; }
      set
      {
        if (_isSessionBatesNumberingScope != value)
        {
          _isSessionBatesNumberingScope = value;
          NotifyPropertyChanged("IsSessionBatesNumberingScope");
        }
      }
    }


    public int SessionCounterStart
    {
      get { return _sessionCounterStart; }
      set
      {
        if (_sessionCounterStart != value)
        {
          _sessionCounterStart = value;
          NotifyPropertyChanged("SessionCounterStart");
        }
      }
    }

    /// <summary>
    /// Computed on every read. It is true only when the Microsoft API is enabled and the client ID,
    /// secret and tenant ID are all non-empty. For example, enabled with an ID and secret but an
    /// empty tenant ID gives false. Get() returns this same instance, because the private
    /// constructor is called only from Get().
    /// </summary>
    public bool CustomMicrosoftCredentials
    {
      get
      {
        return MicrosoftApiEnabled &&
          !string.IsNullOrEmpty(SyviZaSettings_VM.Get().MicrosoftApiClientID) &&
          !string.IsNullOrEmpty(SyviZaSettings_VM.Get().MicrosoftApiClientSecret) &&
          !string.IsNullOrEmpty(SyviZaSettings_VM.Get().MicrosoftApiTenantID);
      }
    }

    /// <summary>
    /// The same test as CustomMicrosoftCredentials, plus AccessType.AppOnly. With all credentials
    /// present but the access type set to Organization, this is false while
    /// CustomMicrosoftCredentials is true.
    /// </summary>
    public bool Microsoft365_AppOnlyMode
    {
      get
      {
        return MicrosoftApiEnabled &&
          SyviZaSettings_VM.Get().MicrosoftApiAccessType == AccessType.AppOnly &&
          !string.IsNullOrEmpty(SyviZaSettings_VM.Get().MicrosoftApiClientID) &&
          !string.IsNullOrEmpty(SyviZaSettings_VM.Get().MicrosoftApiClientSecret) &&
          !string.IsNullOrEmpty(SyviZaSettings_VM.Get().MicrosoftApiTenantID);
      }
    }

    /// <summary>
    /// Stores the folder in the slot for the given format. An empty location is skipped, so the
    /// previous folder is kept; null is not filtered out and is stored. Formats with no case here,
    /// such as CSV or PDF, are ignored without error.
    /// </summary>
    public void SaveLastSourceMailLocationFromFormat(MailFormat sourceMailFormat, string location)
    {
      if (location == "")
        return;
      switch (sourceMailFormat)
      {
        case MailFormat.DiskImage:
          this.LastSourceMailLocation_DiskImage = location;
          break;
        case MailFormat.EML:
          this.LastSourceMailLocation_EML = location;
          break;
        case MailFormat.EMLX:
          this.LastSourceMailLocation_EMLX = location;
          break;
        case MailFormat.GoogleVault:
          this.LastSourceMailLocation_GoogleVault = location;
          break;
        case MailFormat.Maildir:
          this.LastSourceMailLocation_Maildir = location;
          break;
        case MailFormat.Msg:
        // MapiMsg shares the Msg slot, and MapiPst shares the PST slot, so saving either variant
        // overwrites the other's last folder.
        case MailFormat.MapiMsg:
          this.LastSourceMailLocation_Msg = location;
          break;
        case MailFormat.PST:
        case MailFormat.MapiPst:
          this.LastSourceMailLocation_PST = location;
          break;
        case MailFormat.Mbox:
          this.LastSourceMailLocation_Mbox = location;
          break;
        case MailFormat.Mimecast:
          this.LastSourceMailLocation_Mimecast = location;
          break;
        case MailFormat.OLM:
          this.LastSourceMailLocation_OLM = location;
          break;
        case MailFormat.OST:
          this.LastSourceMailLocation_OST = location;
          break;
        case MailFormat.OtherFormat:
          this.LastSourceMailLocation_OtherFormat = location;
          break;
        case MailFormat.Proofpoint:
          this.LastSourceMailLocation_Proofpoint = location;
          break;
        case MailFormat.SeaMonkey:
          this.LastSourceMailLocation_SeaMonkey = location;
          break;
        case MailFormat.Takeout:
          this.LastSourceMailLocation_Takeout = location;
          break;
        case MailFormat.Thunderbird:
          this.LastSourceMailLocation_Thunderbird = location;
          break;
      }
    }

    /// <summary>
    /// Returns "" for formats with no case here. DiskImage reads a slot the constructor never sets,
    /// so it returns null until something is saved for that format.
    /// </summary>
    public string GetLastSourceMailLocationFromFormat(MailFormat sourceMailFormat)
    {
      switch (sourceMailFormat)
      {
        case MailFormat.DiskImage:
          return this.LastSourceMailLocation_DiskImage;
        case MailFormat.EML:
          return this.LastSourceMailLocation_EML;
        case MailFormat.EMLX:
          return this.LastSourceMailLocation_EMLX;
        case MailFormat.GoogleVault:
          return this.LastSourceMailLocation_GoogleVault;
        case MailFormat.Maildir:
          return this.LastSourceMailLocation_Maildir;
        case MailFormat.Msg:
        case MailFormat.MapiMsg:
          return this.LastSourceMailLocation_Msg;
        case MailFormat.PST:
        case MailFormat.MapiPst:
          return this.LastSourceMailLocation_PST;
        case MailFormat.Mbox:
          return this.LastSourceMailLocation_Mbox;
        case MailFormat.Mimecast:
          return this.LastSourceMailLocation_Mimecast;
        case MailFormat.OLM:
          return this.LastSourceMailLocation_OLM;
        case MailFormat.OST:
          return this.LastSourceMailLocation_OST;
        case MailFormat.OtherFormat:
          return this.LastSourceMailLocation_OtherFormat;
        case MailFormat.Proofpoint:
          return this.LastSourceMailLocation_Proofpoint;
        case MailFormat.SeaMonkey:
          return this.LastSourceMailLocation_SeaMonkey;
        case MailFormat.Takeout:
          return this.LastSourceMailLocation_Takeout;
        case MailFormat.Thunderbird:
          return this.LastSourceMailLocation_Thunderbird;
      }
      return "";
    }


    /// <summary>
    /// The target-side counterpart, with its own slots. Saving a PST target, for example, does not
    /// touch LastSourceMailLocation_PST. Empty locations are skipped and unknown formats ignored,
    /// as on the source side.
    /// </summary>
    public void SaveLastTargetMailLocationFromFormat(MailFormat targetMailFormat, string location)
    {
      if (location == "")
        return;
      switch (targetMailFormat)
      {
        case MailFormat.CSV:
          this.LastTargetMailLocation_CSV = location;
          break;
        case MailFormat.EML:
          this.LastTargetMailLocation_EML = location;
          break;
        case MailFormat.HTML:
          this.LastTargetMailLocation_HTML = location;
          break;
        case MailFormat.IMAP:
          this.LastTargetMailLocation_IMAP = location;
          break;
        case MailFormat.JSON:
          this.LastTargetMailLocation_JSON = location;
          break;
        case MailFormat.Msg:
        case MailFormat.MapiMsg:
          this.LastTargetMailLocation_Msg = location;
          break;
        case MailFormat.PST:
        case MailFormat.MapiPst:
          this.LastTargetMailLocation_PST = location;
          break;
        case MailFormat.Mbox:
          this.LastTargetMailLocation_Mbox = location;
          break;
        case MailFormat.PDF:
          this.LastTargetMailLocation_PDF = location;
          break;
        case MailFormat.PlainText:
          this.LastTargetMailLocation_PlainText = location;
          break;
        case MailFormat.SeaMonkey:
          this.LastTargetMailLocation_SeaMonkey = location;
          break;
        case MailFormat.TSV:
          this.LastTargetMailLocation_TSV = location;
          break;
        case MailFormat.Thunderbird:
          this.LastTargetMailLocation_Thunderbird = location;
          break;
        case MailFormat.XML:
          this.LastTargetMailLocation_XML = location;
          break;
      }
    }

    /// <summary>
    /// Source-only formats such as OST or Mimecast have no case here and return "". JSON reads a
    /// slot the constructor does not initialise, so it returns null until something is saved.
    /// </summary>
    public string GetLastTargetMailLocationFromFormat(MailFormat mailFormat)
    {
      switch (mailFormat)
      {
        case MailFormat.CSV:
          return this.LastTargetMailLocation_CSV;
        case MailFormat.EML:
          return this.LastTargetMailLocation_EML;
        case MailFormat.HTML:
          return this.LastTargetMailLocation_HTML;
        case MailFormat.IMAP:
          return this.LastTargetMailLocation_IMAP;
        case MailFormat.JSON:
          return this.LastTargetMailLocation_JSON;
        case MailFormat.Msg:
        case MailFormat.MapiMsg:
          return this.LastTargetMailLocation_Msg;
        case MailFormat.PST:
        case MailFormat.MapiPst:
          return this.LastTargetMailLocation_PST;
        case MailFormat.Mbox:
          return this.LastTargetMailLocation_Mbox;
        case MailFormat.PDF:
          return this.LastTargetMailLocation_PDF;
        case MailFormat.PlainText:
          return this.LastTargetMailLocation_PlainText;
        case MailFormat.SeaMonkey:
          return this.LastTargetMailLocation_SeaMonkey;
        case MailFormat.TSV:
          return this.LastTargetMailLocation_TSV;
        case MailFormat.Thunderbird:
          return this.LastTargetMailLocation_Thunderbird;
        case MailFormat.XML:
          return this.LastTargetMailLocation_XML;
      }
      return "";
    }

    #endregion MyMailboxData Properties

    #region License Properties

    /// <summary>
    /// The capability flags in this region only store a value and notify. Setting any of them does
    /// not change any other property, including Tokenization or UseFolderMapping.
    /// </summary>
    public bool AcceptConcurrentSessions
    {
      get { return _acceptsConcurrentSessions; }
      set
      {
        if (_acceptsConcurrentSessions != value)
        {
          _acceptsConcurrentSessions = value;
          NotifyPropertyChanged("AcceptConcurrentSessions");
        }
      }
    }

    public bool CanUseTokenization
    {
      get { return _canUseTokenization; }
      set
      {
        if (_canUseTokenization != value)
        {
          _canUseTokenization = value;
          NotifyPropertyChanged("CanUseTokenization");
        }
      }
    }

    public bool CanUseBatesNumbering
    {
      get { return _canUseBatesNumbering; }
      set
      {
        if (_canUseBatesNumbering != value)
        {
          _canUseBatesNumbering = value;
          NotifyPropertyChanged("CanUseBatesNumbering");
        }
      }
    }

    public bool CanUseAi
    {
      get { return _canUseAi; }
      set
      {
        if (_canUseAi != value)
        {
          _canUseAi = value;
          NotifyPropertyChanged("CanUseAi");
        }
      }
    }

    public bool CanUsePdfFormat
    {
      get { return _canUsePdfFormat; }
      set
      {
        if (_canUsePdfFormat != value)
        {
          _canUsePdfFormat = value;
          NotifyPropertyChanged("CanUsePdfFormat");
        }
      }
    }

    #endregion License Properties

  }

}
