/*
 * Holds the license state and feature switches for the main window view model, and raises change
 * notifications so that bound views update. LoadLicenseInfo decodes the integer result of a
 * LicenseArgs into an Edition plus edition, light, trial, beta and debug flags.
 * ReadPreviousKeyFile separately records the edition named in a full key file in the config
 * folder. LoadConfigDictionary flattens JSON-like configuration text into ConfigDictionary, whose
 * keys are the nested names joined with no separator. LoadSettingsFromConfigInfo then reads that
 * dictionary to set defaults, feature flags and the target folder format list, and pushes them
 * into the settings, project and token singletons, so it must run after LoadConfigDictionary.
 */
using SyviZa.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// Edition derived from the license result. None is returned when the edition bits match no
    /// known edition. Light values exist only for converter and investigator, because
    /// _DetermineEdition returns Enterprise whether or not the light bit is set.
    /// </summary>
    public enum Edition
    {
        None,
        Converter,
        Investigator,
        Enterprise,
        ConverterLight,
        InvestigatorLight
    }

    /// <summary>
    /// Derives from MVVM.Base_VM for NotifyPropertyChanged. Several edition and trial setters also
    /// call back into the main window view model to refresh its title, so _mainWindow_VM must be
    /// set before any of those setters changes a value.
    /// </summary>
    public class A4MLicense : MVVM.Base_VM
    {
        private MainWindow_VM _mainWindow_VM;

        // ********************************
        // Bits from A4MLicense.h

        // License info bits for edition
        const int EDITION_MASK = 0xf000;

        const int LICENSE_INFO_NONE = 0;
        /// <summary>
        /// Edition values are compared with == against cliInfo &amp; EDITION_MASK, so the top
        /// nibble must equal one of these exactly. 0x3000 is therefore investigator and never
        /// counts as converter, even though it contains the 0x1000 bit, and a nibble such as 0x2000
        /// yields Edition.None.
        /// </summary>
        const int LICENSE_INFO_CONVERTER = 0x1000;
        const int LICENSE_INFO_INVESTIGATOR = 0x3000;
        const int LICENSE_INFO_ENTERPRISE = 0x4000;



        // License info bits for version
        const int VERSION_MASK = 0xf00;
        const int LICENSE_INFO_V5 = 0x100;
        const int LICENSE_INFO_V6 = 0x200;
        const int LICENSE_INFO_SUBSCRIPTION = 0x400;

        // License info bits for status
        const int STATUS_MASK = 0xf;
        /// <summary>
        /// Status bits are tested one by one with &amp; in LoadLicenseInfo. They sit in 0x10 to
        /// 0x80, below the edition nibble, so they combine freely with it: 0x1030 is a converter
        /// result with both the light and trial bits set.
        /// </summary>
        const int LICENSE_INFO_TRIAL = 0x10;
        const int LICENSE_INFO_LIGHT = 0x20;
        const int LICENSE_INFO_BETA = 0x40;
        const int LICENSE_INFO_DEBUG = 0x80;

        const int LICENSE_INFO_UNCHECKED = 0;
        const int LICENSE_INFO_SUCCESS = 1;
        const int LICENSE_INFO_ERROR = 2;

        // ********************************
        #region license fields

        private bool _isEnterprisePreviousEdition = false;
        private bool _isInvestigatorPreviousEdition = false;
        private bool _isInvestigatorLightPreviousEdition = false;
        private bool _isConverterPreviousEdition = false;
        private bool _isConverterLightPreviousEdition = false;

        /// <summary>
        /// Backing fields for the current edition. LoadLicenseInfo assigns them through their
        /// properties so that the change notifications and title refreshes fire.
        /// </summary>
        private bool _isEnterpriseEdition = false;
        private bool _isInvestigatorEdition = false;
        private bool _isInvestigatorLightEdition = false;
        private bool _isConverterEdition = false;
        private bool _isConverterLightEdition = false;
        /// <summary>
        /// Kept apart from the other converter flags and recomputed in LoadLicenseInfo from
        /// IsConverterEdition and IsConverterLightEdition.
        /// </summary>
        private bool _isConverterNotLightEdition = false;

        private bool _isLightEdition = false;
        private bool _isTrialVersion = false;

        // Supported licenses features
        private bool _canShowSourceDelegateSection = false;
        private bool _canShowRemoveJournalingEnvelope = false;
        private bool _canShowItemSearchSection = false; 
        private bool _showProcessAllFolders = false;
        private bool _showSelectInFolderTree = false;
        private bool _canShowModifierScriptSection = false;
        private bool _canShowPythonScriptSection = false;
        private bool _canShowTargetDelegateSection = false;
        private bool _canShowTargetFolderStructureTemplate = false;
        private bool _canUseCollectCloudAttachments = false;
        private bool _canUseTokenization = false;
        private bool _canUseBatesNumbering = false;
        private bool _canUseAi = false;
        private bool _canUsePdfFormat = false;

        private bool _canShowTargetFileNameTemplate = false;
        private bool _canShowFolderSearchQuery = false;
        private bool _canShowNativeFilterSection = false;
        private bool _canShowIncludeHiddenFoldersOption = false;
        private bool _canShowIncludeUnpurgedFolderOption = false;
        private bool _canShowAddMetadataToHeader = false;

        /// <summary>
        /// Must be assigned before LoadSettingsFromConfigInfo is called, because its first
        /// statements dereference this field outside any try block.
        /// </summary>
        public DefaultValuesList DefaultValuesList;

        #endregion

        #region config fields

        /// <summary>
        /// Written only by ReadPreviousKeyFile, ResetPreviousEdition and the constructor. None
        /// means no recognised edition name has been read.
        /// </summary>
        public Edition PreviousFullEdition { get; private set; }

        /// <summary>
        /// Stripped from every lookup key because LoadConfigDictionary joins nested names with
        /// nothing between them. Dotted paths are written for readability and are made to match by
        /// Replace(Sep, "").
        /// </summary>
        public const string Sep = ".";
        /// <summary>
        /// Values are stored as raw text, so a boolean setting is read by comparing the value with
        /// the string true.
        /// </summary>
        public Dictionary<string, string> ConfigDictionary { get; private set; }

        public Dictionary<TargetFolderPathFormat, string> TargetFolderPathFormatDictionary { get; private set; }

        /// <summary>
        /// For example, IsAvailable("Result.sections.Ai.Options.available") looks up
        /// ResultsectionsAiOptionsavailable. A missing key, or any value other than exactly true,
        /// gives false instead of throwing, unlike the indexer lookups in
        /// LoadSettingsFromConfigInfo.
        /// </summary>
        public bool IsAvailable(string key)
        {
            return ConfigDictionary.TryGetValue(key.Replace(Sep, ""), out string s) && (s == "true");
        }
        /// <summary>
        /// ResetPreviousEdition does not clear this flag; within this class only the constructor
        /// sets it.
        /// </summary>
        public bool IsPreviousEditionExpired { get; set; }

        #endregion

        #region license properties
        /// <summary>
        /// Stores the main window view model first because the edition and trial setters use it
        /// whenever their value changes. The false assignments below go through setters whose
        /// backing fields already start false, so none of them raises a notification or refreshes
        /// the title during construction.
        /// </summary>
        public A4MLicense(MainWindow_VM mainWindow_VM)
        {
            _mainWindow_VM = mainWindow_VM;

            Edition = Edition.None;
            IsEnterpriseEdition = false;
            _isInvestigatorEdition = false;
            _isInvestigatorLightEdition = false;
            _isConverterEdition = false;
            _isConverterLightEdition = false;
            IsUnlimitedEdition = false;

            PreviousFullEdition = Edition.None;
            _isEnterprisePreviousEdition = false;
            _isInvestigatorPreviousEdition = false;
            _isInvestigatorLightPreviousEdition = false;
            _isConverterPreviousEdition = false;
            IsPreviousEditionExpired = false;

            IsTrialVersion = false;
            _isLightEdition = false;
            IsBetaVersion = false;
            IsDebugVersion = false;


            ActivationCode = "";
            Password = "";
            DateStart = null;
            DateEnd = null;
            Licensee = "";
            // Both dictionaries start empty, so IsAvailable returns false for every key until
            // LoadConfigDictionary has run.
            TargetFolderPathFormatDictionary = new Dictionary<TargetFolderPathFormat, string>();
            ConfigDictionary = new Dictionary<string, string>();



            CanShowSourceDelegateSection = false;
            CanShowTargetDelegateSection = false;
            CanShowSourceNamespaceSection = false;
            CanShowTargetNamespaceSection = false;
        }

        /// <summary>
        /// Clears all five previous-edition flags and PreviousFullEdition before
        /// ReadPreviousKeyFile applies a new name, so at most one previous flag is true afterwards.
        /// IsPreviousEditionExpired is left as it is.
        /// </summary>
        public void ResetPreviousEdition()
        {
            IsEnterprisePreviousEdition = false;
            IsInvestigatorPreviousEdition = false;
            IsInvestigatorLightPreviousEdition = false;
            IsConverterPreviousEdition = false;
            IsConverterLightPreviousEdition = false;
            PreviousFullEdition = Edition.None;

        }

        /// <summary>
        /// Reads the Edition entry of the full key file in the app config folder and maps it to a
        /// single previous-edition flag. The outer catch swallows failures to create or read the
        /// file, and the inner catch swallows failures during lookup and mapping. In both cases the
        /// previous-edition state stays as it was before the call.
        /// </summary>
        public void ReadPreviousKeyFile()
        {
            try
            {
                KeyFileReader keyFileReader = new KeyFileReader(Path.Combine(App.AppConfigFolderPath, App.A4MKeyFull));
                keyFileReader.ReadFile();
                try
                {
                    // The reset happens only once the entry is found, so a key file without an
                    // Edition entry keeps the earlier previous-edition values.
                    if (keyFileReader.Read("Edition", out string name))
                    {
                        ResetPreviousEdition();

                        // Names are matched exactly and case-sensitively. An unrecognised name
                        // leaves the state just reset, with PreviousFullEdition None and
                        // HasPreviousFullEdition false.
                        switch (name)
                        {
                            case "SyviZa Enterprise":
                                IsEnterprisePreviousEdition = true;
                                PreviousFullEdition = Edition.Enterprise;
                                break;
                            case "SyviZa Investigator":
                                IsInvestigatorPreviousEdition = true;
                                PreviousFullEdition = Edition.Investigator;
                                break;
                            case "SyviZa Investigator Light":
                                IsInvestigatorLightPreviousEdition = true;
                                PreviousFullEdition = Edition.InvestigatorLight;
                                break;
                            case "SyviZa Converter":
                                IsConverterPreviousEdition = true;
                                PreviousFullEdition = Edition.Converter;
                                break;
                            case "SyviZa Converter Light":
                                IsConverterLightPreviousEdition = true;
                                PreviousFullEdition = Edition.ConverterLight;

                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like most feature properties below, this setter raises PropertyChanged only when the
        /// value actually changes, so reloading an identical config causes no binding refresh.
        /// </summary>
        public bool CanUseCollectCloudAttachments
        {
            get => _canUseCollectCloudAttachments;
            set
            {
                if (_canUseCollectCloudAttachments != value)
                {
                    _canUseCollectCloudAttachments = value;
                    NotifyPropertyChanged(nameof(CanUseCollectCloudAttachments));
                }
            }
        }
        public bool CanUseTokenization
        {
            get => _canUseTokenization;
            set
            {
                if (_canUseTokenization != value)
                {
                    _canUseTokenization = value;
                    NotifyPropertyChanged(nameof(CanUseTokenization));
                }
            }
        }
        public bool CanUseBatesNumbering
        {
            get => _canUseBatesNumbering;
            set
            {
                if (_canUseBatesNumbering != value)
                {
                    _canUseBatesNumbering = value;
                    NotifyPropertyChanged(nameof(CanUseBatesNumbering));
                }
            }
        }
        public bool CanUseAi
        {
            get => _canUseAi;
            set
            {
                if (_canUseAi != value)
                {
                    _canUseAi = value;
                    NotifyPropertyChanged(nameof(CanUseAi));
                }
            }
        }
        public bool CanUsePdfFormat
        {
            get => _canUsePdfFormat;
            set
            {
                if (_canUsePdfFormat != value)
                {
                    _canUsePdfFormat = value;
                    NotifyPropertyChanged(nameof(CanUsePdfFormat));
                }
            }
        }
        /// <summary>
        /// This setter stores the value without raising PropertyChanged, as do
        /// CanShowTargetDelegateSection, CanShowFolderSearchQuery, CanShowNativeFilterSection,
        /// CanShowIncludeHiddenFoldersOption and CanShowIncludeUnpurgedFolderOption. A view sees
        /// the new value only when it reads the property again.
        /// </summary>
        public bool CanShowSourceDelegateSection
        {
            get => _canShowSourceDelegateSection;
            set
            {
                if (_canShowSourceDelegateSection != value)
                {
                    _canShowSourceDelegateSection = value;
                }
            }
        }

        /// <summary>
        /// Auto property with a private setter and no notification. Apart from its initializer,
        /// only LoadSettingsFromConfigInfo and the constructor assign it.
        /// </summary>
        public bool CanShowSourceNamespaceSection { get; private set; } = false;
        public bool CanShowRemoveJournalingEnvelope
        {
            get => _canShowRemoveJournalingEnvelope;
            set
            {
                if (_canShowRemoveJournalingEnvelope != value)
                {
                    _canShowRemoveJournalingEnvelope = value;
                    NotifyPropertyChanged(nameof(CanShowRemoveJournalingEnvelope));
                }
            }
        }
        public bool CanShowItemSearchSection
        {
            get => _canShowItemSearchSection;
            set
            {
                if (_canShowItemSearchSection != value)
                {
                    _canShowItemSearchSection = value;
                    NotifyPropertyChanged(nameof(CanShowItemSearchSection));
                }
            }
        }
        public bool ShowProcessAllFolders
        {
            get => _showProcessAllFolders;
            set
            {
                if (_showProcessAllFolders != value)
                {
                    _showProcessAllFolders = value;
                    NotifyPropertyChanged(nameof(ShowProcessAllFolders));
                }
            }
        }
        public bool ShowSelectInFolderTree
        {
            get => _showSelectInFolderTree;
            set
            {
                if (_showSelectInFolderTree != value)
                {
                    _showSelectInFolderTree = value;
                    NotifyPropertyChanged(nameof(ShowSelectInFolderTree));
                }
            }
        }
        public bool CanShowModifierScriptSection
        {
            get => _canShowModifierScriptSection;
            set
            {
                if (_canShowModifierScriptSection != value)
                {
                    _canShowModifierScriptSection = value;
                    NotifyPropertyChanged(nameof(CanShowModifierScriptSection));
                }
            }
        }
        public bool CanShowPythonScriptSection
        {
            get => _canShowPythonScriptSection;
            set
            {
                if (_canShowPythonScriptSection != value)
                {
                    _canShowPythonScriptSection = value;
                    NotifyPropertyChanged(nameof(CanShowPythonScriptSection));
                }
            }
        }
        public bool CanShowTargetDelegateSection
        {
            get => _canShowTargetDelegateSection;
            set
            {
                if (_canShowTargetDelegateSection != value)
                {
                    _canShowTargetDelegateSection = value;
                }
            }
        }
        public bool CanShowTargetNamespaceSection { get; private set; } = false;
        public bool CanShowTargetFolderStructureTemplate
        {
            get => _canShowTargetFolderStructureTemplate;
            set
            {
                if (_canShowTargetFolderStructureTemplate != value)
                {
                    _canShowTargetFolderStructureTemplate = value;

                    NotifyPropertyChanged(nameof(CanShowTargetFolderStructureTemplate));
                }
            }
        }
        public bool CanShowTargetFileNameTemplate
        {
            get => _canShowTargetFileNameTemplate;
            set
            {
                if (_canShowTargetFileNameTemplate != value)
                {
                    _canShowTargetFileNameTemplate = value;

                    NotifyPropertyChanged(nameof(CanShowTargetFileNameTemplate));
                }
            }
        }
        public bool CanShowFolderSearchQuery
        {
            get => _canShowFolderSearchQuery;
            set
            {
                if (_canShowFolderSearchQuery != value)
                {
                    _canShowFolderSearchQuery = value;
                }
            }
        }
        public bool CanShowNativeFilterSection
        {
            get => _canShowNativeFilterSection;
            set
            {
                if (_canShowNativeFilterSection != value)
                {
                    _canShowNativeFilterSection = value;
                }
            }
        }

        public bool CanShowIncludeHiddenFoldersOption
        {
            get => _canShowIncludeHiddenFoldersOption;
            set
            {
                if (_canShowIncludeHiddenFoldersOption != value)
                {
                    _canShowIncludeHiddenFoldersOption = value;
                }
            }
        }
        public bool CanShowIncludeUnpurgedFolderOption
        {
            get => _canShowIncludeUnpurgedFolderOption;
            set
            {
                if (_canShowIncludeUnpurgedFolderOption != value)
                {
                    _canShowIncludeUnpurgedFolderOption = value;
                }
            }
        }
        public bool CanShowAddMetadataToHeader
        {
            get => _canShowAddMetadataToHeader;
            set
            {
                if (_canShowAddMetadataToHeader != value)
                {
                    _canShowAddMetadataToHeader = value;
                    NotifyPropertyChanged(nameof(CanShowAddMetadataToHeader));
                }
            }
        }
        public Edition Edition { get; private set; }
        /// <summary>
        /// The previous-edition properties have private setters, so within this class only
        /// ResetPreviousEdition and ReadPreviousKeyFile change them after construction.
        /// </summary>
        public bool IsConverterPreviousEdition
        {
            get => _isConverterPreviousEdition;
            private set
            {
                if (_isConverterPreviousEdition != value)
                {
                    _isConverterPreviousEdition = value;
                    NotifyPropertyChanged(nameof(IsConverterPreviousEdition));
                }
            }
        }
        public bool IsConverterLightPreviousEdition
        {
            get => _isConverterLightPreviousEdition;
            private set
            {
                if (_isConverterLightPreviousEdition != value)
                {
                    _isConverterLightPreviousEdition = value;
                    NotifyPropertyChanged(nameof(IsConverterLightPreviousEdition));
                }
            }
        }


        public bool IsInvestigatorPreviousEdition
        {
            get => _isInvestigatorPreviousEdition;
            private set
            {
                if (_isInvestigatorPreviousEdition != value)
                {
                    _isInvestigatorPreviousEdition = value;
                    NotifyPropertyChanged(nameof(IsInvestigatorPreviousEdition));
                }
            }
        }

        public bool IsInvestigatorLightPreviousEdition
        {
            get => _isInvestigatorLightPreviousEdition;
            private set
            {
                if (_isInvestigatorLightPreviousEdition != value)
                {
                    _isInvestigatorLightPreviousEdition = value;
                    NotifyPropertyChanged(nameof(IsInvestigatorLightPreviousEdition));
                }
            }
        }
        public bool IsEnterprisePreviousEdition
        {
            get => _isEnterprisePreviousEdition;
            private set
            {
                if (_isEnterprisePreviousEdition != value)
                {
                    _isEnterprisePreviousEdition = value;
                    NotifyPropertyChanged(nameof(IsEnterprisePreviousEdition));
                }
            }
        }
        /// <summary>
        /// A change here also notifies IsLightEdition and refreshes the main window title through
        /// _mainWindow_VM.
        /// </summary>
        public bool IsConverterEdition
        {
            get => _isConverterEdition;

            private set
            {
                if (_isConverterEdition != value)
                {
                    _isConverterEdition = value;
                    NotifyPropertyChanged(nameof(IsConverterEdition));
                    NotifyPropertyChanged(nameof(IsLightEdition));

                    _mainWindow_VM.UpdateMainWindowTitle();
                }
            }
        }
        public bool IsConverterLightEdition
        {
            get => _isConverterLightEdition;

            private set
            {
                if (_isConverterLightEdition != value)
                {
                    _isConverterLightEdition = value;

                    NotifyPropertyChanged(nameof(IsConverterLightEdition));
                    NotifyPropertyChanged(nameof(IsLightEdition));

                    _mainWindow_VM.UpdateMainWindowTitle();
                }
            }
        }
        /// <summary>
        /// No writer other than LoadLicenseInfo, which sets it after both converter flags are
        /// known.
        /// </summary>
        public bool IsConverterNotLightEdition
        {
            get => _isConverterNotLightEdition;

            private set
            {
                if (_isConverterNotLightEdition != value)
                {
                    _isConverterNotLightEdition = value;

                    NotifyPropertyChanged(nameof(IsConverterNotLightEdition));

                    _mainWindow_VM.UpdateMainWindowTitle();
                }
            }
        }
        public bool IsInvestigatorEdition
        {
            get => _isInvestigatorEdition;

            private set
            {
                if (_isInvestigatorEdition != value)
                {
                    _isInvestigatorEdition = value;

                    NotifyPropertyChanged(nameof(IsInvestigatorEdition));

                    _mainWindow_VM.UpdateMainWindowTitle();
                }
            }
        }
        public bool IsInvestigatorLightEdition
        {
            get => _isInvestigatorLightEdition;

            private set
            {
                if (_isInvestigatorLightEdition != value)
                {
                    _isInvestigatorLightEdition = value;

                    NotifyPropertyChanged(nameof(IsInvestigatorLightEdition));
                    NotifyPropertyChanged(nameof(IsLightEdition));

                    _mainWindow_VM.UpdateMainWindowTitle();
                }
            }
        }

        public bool IsEnterpriseEdition
        {
            get => _isEnterpriseEdition;

            private set
            {
                if (_isEnterpriseEdition != value)
                {
                    _isEnterpriseEdition = value;

                    NotifyPropertyChanged(nameof(IsEnterpriseEdition));

                    _mainWindow_VM.UpdateMainWindowTitle();
                }
            }
        }
        /// <summary>
        /// A change of the trial bit also triggers a title refresh through the main window view
        /// model.
        /// </summary>
        public bool IsTrialVersion
        {
            get => _isTrialVersion;

            private set
            {
                if (_isTrialVersion != value)
                {
                    _isTrialVersion = value;

                    NotifyPropertyChanged(nameof(IsTrialVersion));

                    _mainWindow_VM.UpdateMainWindowTitle();
                }
            }
        }
        /// <summary>
        /// True only when neither the light bit nor the trial bit was set. A result of 0x1000 gives
        /// true, while 0x1010 or 0x1020 gives false.
        /// </summary>
        public bool IsFullVersion => !IsLightEdition && !IsTrialVersion;
        /// <summary>
        /// Each trial variant needs both the matching edition bits and the trial bit. For example,
        /// 0x4010 makes IsEnterpriseTrialEdition true, and 0x4000 does not.
        /// </summary>
        public bool IsEnterpriseTrialEdition => IsEnterpriseEdition && IsTrialVersion;
        public bool IsInvestigatorTrialEdition => IsInvestigatorEdition && IsTrialVersion;
        public bool IsConverterTrialEdition => IsConverterEdition && IsTrialVersion;
        /// <summary>
        /// Only the constructor assigns this property in this class, so it stays false here.
        /// </summary>
        public bool IsUnlimitedEdition { get; private set; }
        /// <summary>
        /// A change here also notifies IsInvestigatorEdition and IsConverterEdition, so anything
        /// bound to those names is re-read when the light bit changes.
        /// </summary>
        public bool IsLightEdition
        {
            get => _isLightEdition;

            private set
            {
                if (_isLightEdition != value)
                {
                    _isLightEdition = value;

                    NotifyPropertyChanged(nameof(IsInvestigatorEdition));
                    NotifyPropertyChanged(nameof(IsConverterEdition));
                    NotifyPropertyChanged(nameof(IsLightEdition));

                    _mainWindow_VM.UpdateMainWindowTitle();
                }
            }
        }
        public bool IsBetaVersion { get; private set; }
        public bool IsDebugVersion { get; private set; }

        /// <summary>
        /// True once ReadPreviousKeyFile has mapped a recognised edition name, and false again
        /// after ResetPreviousEdition.
        /// </summary>
        public bool HasPreviousFullEdition => PreviousFullEdition != Edition.None;


        public string Licensee { get; private set; }
        public string ActivationCode { get; private set; }
        public string Password { get; private set; }
        public string DateStart { get; private set; }
        /// <summary>
        /// DateEnd is replaced in LoadLicenseInfo only by a non-null value. DateStart is assigned
        /// only by the constructor, so within this class it stays null.
        /// </summary>
        public string DateEnd { get; private set; }

        /// <summary>
        /// Enum name without spacing, for example InvestigatorLight.
        /// </summary>
        public string EditionContractedName => Edition.ToString();

        /// <summary>
        /// Inserts a space before each capital and trims the leading one. For example,
        /// InvestigatorLight becomes " Investigator Light" and then "Investigator Light", while
        /// Enterprise stays Enterprise.
        /// </summary>
        public string EditionName => Regex.Replace(Edition.ToString(), "([A-Z])", " $1").Trim();

        #endregion

        /// <summary>
        /// Hand-written single-pass scanner, not a general JSON parser. Each scalar value is stored
        /// under the concatenation of all enclosing names. For example,
        /// {"Result":{"Ai":{"available":"true"}}} pushes "", then Result, then ResultAi, builds the
        /// key ResultAiavailable, and adds it with the value true when the closing brace is
        /// reached.
        /// </summary>
        public void LoadConfigDictionary(string jsonConfigInfo)
        {
            // Cleared first so the dictionary reflects only the text passed in this call.
            ConfigDictionary.Clear();

            string key = "";
            string value = "";

            // keyState means the scanner is inside a quoted name. valueState means a colon has
            // been seen and a value has not yet started. valueCollect means value characters are
            // being gathered until the next comma or closing bracket.
            bool keyState = false;
            bool valueState = false;
            bool valueCollect = false;
            // Holds the key prefix in effect when each object or array was opened, so that the
            // prefix can be restored after a member value or a nested block ends.
            Stack<string> keyStack = new Stack<string>();

            int jsonConfigInfoLen = jsonConfigInfo.Length;

            char c;
            for (var i = 0; i < jsonConfigInfoLen; i++)
            {
                c = jsonConfigInfo[i];
                switch (c)
                {
                    // A quote opens or closes a name, or opens a string value. The closing quote
                    // of a value is ignored, so the value ends only at the next delimiter.
                    case '\"':
                        if (keyState)
                        {
                            keyState = false;
                        }
                        else if (valueState)
                        {
                            // Opening quote of a string value. Collection starts, and the quote
                            // itself is not stored.
                            valueState = false;
                            valueCollect = true;
                        }
                        else if (valueCollect)
                        {
                            // skip
                        }
                        else
                        {
                            // Opening quote of a name. The characters that follow are appended to
                            // key, which already holds the parent prefix; this is how nested names
                            // become one joined key.
                            keyState = true;
                        }
                        break;
                    case ':':
                        // A colon inside a name is dropped instead of being appended; anywhere
                        // else it marks the start of a value.
                        if (keyState)
                        {
                            // skip
                        }
                        else
                        {
                            valueState = true;
                        }
                        break;
                    // A comma or closing bracket ends a pending value, or else closes a nested
                    // block.
                    case ',':
                    case '}':
                    case ']':
                        if (valueCollect)
                        {
                            // Dictionary.Add throws on a repeated flattened key, and there is no
                            // catch here, so that exception reaches the caller and the entries
                            // after it are not loaded.
                            ConfigDictionary.Add(key, value);

                            // Returns key to the enclosing object's prefix without popping it, so
                            // the next sibling name is appended to that prefix. For example, after
                            // P.a is added, key becomes P and the next name b gives Pb.
                            key = keyStack.Count > 0 ? keyStack.Peek() : "";
                            value = "";

                            valueCollect = false;
                        }
                        else
                        {
                            // With no pending value, the delimiter closes a block, and the popped
                            // prefix becomes the current key.
                            if (keyStack.Count > 0)
                            {
                                key = keyStack.Pop();
                            }
                        }
                        break;
                    case '[':
                    case '{':
                        // A brace right after a colon starts a nested block rather than a scalar
                        // value, so value mode is cancelled before the prefix is pushed.
                        if (valueState)
                        {
                            valueState = false;
                        }
                        // The current key, including the name just read, becomes the prefix for
                        // every member of the new block.
                        keyStack.Push(key);
                        break;

                    default:
                        // An unquoted value such as true or 5 starts at its first character, which
                        // switches the scanner into collecting mode.
                        if (valueState)
                        {
                            valueState = false;
                            valueCollect = true;
                        }
                        if (keyState)
                        {
                            // Characters outside a name and outside a value, such as spaces
                            // between members, match neither branch and are dropped.
                            key += c.ToString();
                        }
                        else if (valueCollect)
                        {
                            value += c.ToString();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the flattened configuration to defaults, settings flags, the folder format list
        /// and this object's feature flags, then passes them to the settings, project and token
        /// singletons. Lookups use the dictionary indexer, so a missing key throws
        /// KeyNotFoundException. Each try block catches it, but every assignment after the failing
        /// one in the same block is skipped.
        /// </summary>
        public void LoadSettingsFromConfigInfo()
        {
            // Defaults are reset first, so values whose keys are missing end up false, None or the
            // App minimum rather than keeping the earlier configuration.
            DefaultValuesList.IncrementalProcessing = false;
            DefaultValuesList.SkipDuplicates = false;
            DefaultValuesList.SkipUnpurged = false;
            DefaultValuesList.AddMetadataToHeader = false;
            DefaultValuesList.TargetFileNameFormat = TargetFileNameFormat.None;

            // AI limits fall back to App.MinTokens and App.MinFileTextSize as strings when the
            // configuration has no default for them.
            DefaultValuesList.AiMaxTokens = App.MinTokens.ToString();
            DefaultValuesList.AiMaxFileTextSize = App.MinFileTextSize.ToString();


            // These four share one try block. For example, if the SkipDuplicates key is missing,
            // SkipUnpurged and AddMetadataToHeader also keep the false set above.
            try
            {
                DefaultValuesList.IncrementalProcessing = ConfigDictionary["Result.sections.Filter.settings.IncrementalProcessing.default".Replace(Sep, "")] == "true";
                DefaultValuesList.SkipDuplicates = ConfigDictionary["Result.sections.Filter.settings.SkipDuplicates.default".Replace(Sep, "")] == "true";
                DefaultValuesList.SkipUnpurged = ConfigDictionary["Result.sections.Filter.settings.SkipUnpurged.default".Replace(Sep, "")] == "true";
                DefaultValuesList.AddMetadataToHeader = ConfigDictionary["Result.sections.Modify.settings.AddMetadataToHeader.default".Replace(Sep, "")] == "true";
 
            }
            catch (Exception)
            {
            }
            // Separate try blocks let each AI limit fall back on its own.
            try
            {
                DefaultValuesList.AiMaxTokens = ConfigDictionary["Result.sections.AiAnalyze.settings.MaxTokens.default".Replace(Sep, "")];
            }
            catch (Exception)
            {
            }
            try
            {
                DefaultValuesList.AiMaxFileTextSize = ConfigDictionary["Result.sections.AiOptions.settings.MaxFileTextSize.default".Replace(Sep, "")];
            }
            catch (Exception)
            {
            }


            // No reset precedes this block. When a key is missing, that property and every one
            // after it here keep whatever value they had before this call.
            try
            {
                SyviZaSettings_VM.Get().ShowUseStrictAccountOrigin = ConfigDictionary["Result.sections.Modify.settings.UseStrictAccountOrigin.available".Replace(Sep, "")] == "true";
                SyviZaSettings_VM.Get().ShowFilterDuplicates = ConfigDictionary["Result.sections.Filter.settings.Duplicates.available".Replace(Sep, "")] == "true";
                SyviZaSettings_VM.Get().ShowFilterMaxSearchSize = ConfigDictionary["Result.sections.Filter.settings.MaxSearchSize.available".Replace(Sep, "")] == "true";

                SyviZaSettings_VM.Get().ShowFilterMinImageSize = ConfigDictionary["Result.sections.Filter.settings.MinImageSize.available".Replace(Sep, "")] == "true";
                SyviZaSettings_VM.Get().ShowSmartCaseDetection = ConfigDictionary["Result.sections.Filter.settings.SmartCaseDetection.available".Replace(Sep, "")] == "true";
                SyviZaSettings_VM.Get().ShowPreserveSourcePst = ConfigDictionary["Result.sections.Source.settings.PreserveSourcePst.available".Replace(Sep, "")] == "true";
                SyviZaSettings_VM.Get().ShowProcessOnlyEmails = ConfigDictionary["Result.sections.Filter.settings.ProcessOnlyEmails.available".Replace(Sep, "")] == "true";

                SyviZaSettings_VM.Get().CanUseFolderMapping = ConfigDictionary["Result.sections.Modify.settings.UseFolderMapping.available".Replace(Sep, "")] == "true";
                SyviZaSettings_VM.Get().CanCreateBackupOnFailure = ConfigDictionary["Result.sections.App.settings.CreateBackupOnFailure.available".Replace(Sep, "")] == "true";
                // The || stops early, so the Modify script key is looked up only when the Filter
                // script value is not true. If it is looked up and is missing, the rest of the
                // block is skipped.
                SyviZaSettings_VM.Get().ShowPythonSection = ConfigDictionary["Result.sections.Filter.settings.Script.available".Replace(Sep, "")] == "true"
                    || ConfigDictionary["Result.sections.Modify.settings.Script.available".Replace(Sep, "")] == "true";

                // Cleared first so that GoogleCredentials takes its default value only when the
                // available key says true.
                SyviZaSettings_VM.Get().GoogleCredentials = false;
                if (ConfigDictionary["Result.sections.App.settings.GoogleCredentials.available".Replace(Sep, "")] == "true")
                {
                    SyviZaSettings_VM.Get().GoogleCredentials = ConfigDictionary["Result.sections.App.settings.GoogleCredentials.default".Replace(Sep, "")] == "true";
                }
                SyviZaSettings_VM.Get().ShowGoogleApiCredentialsSection = ConfigDictionary["Result.sections.Source.settings.Format.values.Gmail.available".Replace(Sep, "")] == "true";

                // Set to true every time execution reaches this line, whatever the configuration
                // says.
                SyviZaSettings_VM.Get().MicrosoftCredentials = true;
                SyviZaSettings_VM.Get().ShowMicrosoftApiCredentialsSection = ConfigDictionary["Result.sections.Source.settings.Format.values.Microsoft365.available".Replace(Sep, "")] == "true";

            }
            catch (Exception)
            {
            }



            // A new dictionary object is built on each load, and the notification below tells
            // bindings to read the replacement.
            TargetFolderPathFormatDictionary.Clear();
            TargetFolderPathFormatDictionary = null;

            TargetFolderPathFormatDictionary = new Dictionary<TargetFolderPathFormat, string>();

            // Each format has its own try block, so a missing key drops only that format. Entries
            // are added in the order MirrorSource, Flat, FirstLevel, XFolder, Template, and a
            // missing localized label becomes an empty string.
            try
            {
                if (ConfigDictionary["Result.sections.Modify.settings.TargetFolderPathFormat.values.MirrorSource.available".Replace(Sep, "")] == "true")
                {
                    TargetFolderPathFormatDictionary.Add(TargetFolderPathFormat.MirrorSource, App.Localized["lblTargetFolderPathFormatMirrorSource"] ?? "");
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (ConfigDictionary["Result.sections.Modify.settings.TargetFolderPathFormat.values.Flat.available".Replace(Sep, "")] == "true")
                {
                    TargetFolderPathFormatDictionary.Add(TargetFolderPathFormat.Flat, App.Localized["lblTargetFolderPathFormatFlat"] ?? "");
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (ConfigDictionary["Result.sections.Modify.settings.TargetFolderPathFormat.values.FirstLevel.available".Replace(Sep, "")] == "true")
                {
                    TargetFolderPathFormatDictionary.Add(TargetFolderPathFormat.FirstLevel, App.Localized["lblTargetFolderPathFormatFirstLevel"] ?? "");
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (ConfigDictionary["Result.sections.Modify.settings.TargetFolderPathFormat.values.XFolder.available".Replace(Sep, "")] == "true")
                {
                    TargetFolderPathFormatDictionary.Add(TargetFolderPathFormat.XFolder, App.Localized["lblTargetFolderPathFormatXFolder"] ?? "");
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (ConfigDictionary["Result.sections.Modify.settings.TargetFolderPathFormat.values.Template.available".Replace(Sep, "")] == "true")
                {
                    TargetFolderPathFormatDictionary.Add(TargetFolderPathFormat.Template, App.Localized["lblTargetFolderPathFormatTemplate"] ?? "");
                }
            }
            catch (Exception)
            {
            }


            // Runs after the format list is rebuilt, so that every session in the project updates
            // its folder and file name formats from the current lists.
            NotifyPropertyChanged(nameof(TargetFolderPathFormatDictionary));
            _mainWindow_VM.Project.UpdateTargetFolderPathFormatForAllSessions();
            _mainWindow_VM.Project.UpdateTargetFileNameFormatDictionaryForAllSessions();
            _mainWindow_VM.Project.UpdateTargetFileNameFormatForAllSessions();

            // One try block covers all of these flags. The first missing key stops the block, and
            // the flags after it keep their values from the previous load.
            try
            {
                CanUseTokenization = ConfigDictionary["Result.sections.Filter.settings.Tokenization.available".Replace(Sep, "")] == "true";
 
                CanUseBatesNumbering = ConfigDictionary["Result.sections.App.settings.BatesNumber.available".Replace(Sep, "")] == "true";

                CanUseAi = ConfigDictionary["Result.sections.Ai.Options.available".Replace(Sep, "")] == "true";

                CanUsePdfFormat = ConfigDictionary["Result.sections.Target.settings.Format.values.PDF.available".Replace(Sep, "")] == "true";
                CanShowSourceDelegateSection = ConfigDictionary["Result.sections.Source.settings.UserEmailAddress.available".Replace(Sep, "")] == "true";
                CanShowRemoveJournalingEnvelope = ConfigDictionary["Result.sections.Modify.settings.RemoveJournalingEnvelope.available".Replace(Sep, "")] == "true";
                CanShowItemSearchSection = ConfigDictionary["Result.sections.Filter.settings.ItemSearchCriteria.available".Replace(Sep, "")] == "true";
                ShowProcessAllFolders = ConfigDictionary["Result.sections.Filter.settings.FolderSearch.values.ProcessAll.available".Replace(Sep, "")] == "true";
                ShowSelectInFolderTree = ConfigDictionary["Result.sections.Filter.settings.FolderSearch.values.FolderList.available".Replace(Sep, "")] == "true";

                CanShowModifierScriptSection = ConfigDictionary["Result.sections.Modify.settings.Script.available".Replace(Sep, "")] == "true";
                CanShowPythonScriptSection = ConfigDictionary["Result.sections.Filter.settings.Script.available".Replace(Sep, "")] == "true";
                CanShowTargetDelegateSection = ConfigDictionary["Result.sections.Target.settings.UserEmailAddress.available".Replace(Sep, "")] == "true";
                CanUseCollectCloudAttachments = ConfigDictionary["Result.sections.Source.settings.CollectCloudAttachments.available".Replace(Sep, "")] == "true";

                CanShowTargetFolderStructureTemplate = ConfigDictionary["Result.sections.Modify.settings.Target.FolderPathFormat.values.Template.available".Replace(Sep, "")] == "true";
                CanShowTargetFileNameTemplate = ConfigDictionary["Result.sections.Modify.settings.Target.FileNameFormat.values.Template.available".Replace(Sep, "")] == "true";

                CanShowSourceNamespaceSection = ConfigDictionary["Result.sections.Source.settings.Namespace.available".Replace(Sep, "")] == "true";
                CanShowTargetNamespaceSection = ConfigDictionary["Result.sections.Target.settings.Namespace.available".Replace(Sep, "")] == "true";

                CanShowIncludeHiddenFoldersOption = ConfigDictionary["Result.sections.Filter.settings.IncludeHiddenFolders.available".Replace(Sep, "")] == "true";
                CanShowIncludeUnpurgedFolderOption = ConfigDictionary["Result.sections.Filter.settings.IncludeUnpurgedFolder.available".Replace(Sep, "")] == "true";
                CanShowAddMetadataToHeader = ConfigDictionary["Result.sections.Modify.settings.AddMetadataToHeader.available".Replace(Sep, "")] == "true";
                CanShowFolderSearchQuery = ConfigDictionary["Result.sections.Filter.settings.FolderSearch.values.FolderScript.available".Replace(Sep, "")] == "true";
                CanShowNativeFilterSection = ConfigDictionary["Result.sections.Filter.settings.FolderSearch.values.NativeScript.available".Replace(Sep, "")] == "true";
            }
            catch (Exception)
            {
            }
            // Copied after the try block, so the settings and project view models receive the
            // current values even when the block stopped early.
            SyviZaSettings_VM.Get().CanUseTokenization = CanUseTokenization;
            SyviZaSettings_VM.Get().CanUseBatesNumbering = CanUseBatesNumbering;
            SyviZaSettings_VM.Get().CanUseAi = CanUseAi;
            SyviZaSettings_VM.Get().CanUsePdfFormat = CanUsePdfFormat;

            ProjectSettings_VM.Get().CanUseTokenization = CanUseTokenization;
            ProjectSettings_VM.Get().CanUseBatesNumbering = CanUseBatesNumbering;
            ProjectSettings_VM.Get().CanUseAi = CanUseAi;
            ProjectSettings_VM.Get().CanUsePdfFormat = CanUsePdfFormat;

            // Runs last and receives this instance, so that the token dictionaries are built after
            // every feature flag has been set.
            Model.Automation.A4MTokens.Get().LoadTokenDictonaries(this); 
        }

        /// <summary>
        /// Decodes licenseArgs.Result into the edition and status flags. For example, a result of
        /// 0x3020 has edition bits 0x3000 and the light bit, so Edition becomes InvestigatorLight
        /// and both IsInvestigatorEdition and IsInvestigatorLightEdition become true.
        /// </summary>
        public void LoadLicenseInfo(LicenseArgs licenseArgs)
        {
            // A null argument leaves every license property unchanged.
            if (licenseArgs != null)
            {
                ActivationCode = licenseArgs.ActivationCode;
                Licensee = licenseArgs.Licensee;
                // A null end date keeps any DateEnd stored earlier.
                if (licenseArgs.DateEnd != null)
                {
                    DateEnd = licenseArgs.DateEnd;
                }

                // Get license info from result
                int cliInfo = licenseArgs.Result;
                int editionFlags = cliInfo & EDITION_MASK;

                // Computed before _DetermineEdition because the light flag selects between the
                // light and full edition variants.
                IsLightEdition = (cliInfo & LICENSE_INFO_LIGHT) != 0;
                Edition = _DetermineEdition(editionFlags, IsLightEdition);
                IsTrialVersion = (cliInfo & LICENSE_INFO_TRIAL) != 0;
                IsBetaVersion = (cliInfo & LICENSE_INFO_BETA) != 0;
                IsDebugVersion = (cliInfo & LICENSE_INFO_DEBUG) != 0;

                // Exact comparisons, so at most one of these three is true, and all are false when
                // the edition bits match none of them.
                IsConverterEdition = editionFlags == LICENSE_INFO_CONVERTER;
                IsInvestigatorEdition = editionFlags == LICENSE_INFO_INVESTIGATOR;
                IsEnterpriseEdition = editionFlags == LICENSE_INFO_ENTERPRISE;

                // Depends on Edition having been set above. For example, 0x1020 gives Edition
                // ConverterLight and so true here.
                IsConverterLightEdition = Edition == Edition.ConverterLight;
                // For example, 0x1000 gives true and 0x1020 gives false, because the light variant
                // sets IsConverterLightEdition.
                IsConverterNotLightEdition = IsConverterEdition && !IsConverterLightEdition;

                IsInvestigatorLightEdition = Edition == Edition.InvestigatorLight;

                // Concurrent sessions are accepted for every edition except converter, whether
                // light or full.
                SyviZaSettings_VM.Get().AcceptConcurrentSessions = !IsConverterEdition;
                // On a fresh install the reopen setting is left as it is. Otherwise it follows the
                // converter flag.
                if (!_mainWindow_VM.FreshInstall)
                {
                    SyviZaSettings_VM.Get().ReopenLastProjectOnStartup = IsConverterEdition;
                }
            }
        }
        /// <summary>
        /// Maps the masked edition bits and the light flag to an Edition. Converter and
        /// investigator honour the light flag, enterprise ignores it, and any other value,
        /// including 0, gives None.
        /// </summary>
        private Edition _DetermineEdition(int editionFlags, bool isLight)
        {
            if (editionFlags == LICENSE_INFO_CONVERTER)
            {
                return isLight ? Edition.ConverterLight : Edition.Converter;
            }
            else if (editionFlags == LICENSE_INFO_INVESTIGATOR)
            {
                return isLight ? Edition.InvestigatorLight : Edition.Investigator;
            }
            else if (editionFlags == LICENSE_INFO_ENTERPRISE)
            {
                return Edition.Enterprise;
            }
            return Edition.None;
        }
    }
}
