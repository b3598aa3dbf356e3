/*
 * Holds the editable settings of one project as bindable properties: descriptive and case details,
 * numbering options, tokenization choices, PDF output options, and settings for the AI filter,
 * classify and analyze steps. Most setters store a value only when it differs from the old one,
 * then raise a change notification and the Modified event, so a listener can mark the project as
 * changed. ProjectFolderPath, the model views, ShowContinueButton and the CanUse flags notify
 * without raising Modified. A lazily created shared instance is reached through Get, and the
 * constructor calls Init to put most fields into their default state. The three AI model lists are
 * shown through filtered collection views that can hide models whose provider has no API key.
 * OpenAiPrompt and SaveAiPrompt copy prompt settings to and from small key=value text files picked
 * in file dialogs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// NotifyPropertyChanged is not defined here, so it comes from MVVM.Base_VM, the base class the
    /// bound views listen to.
    /// </summary>
    public class ProjectSettings_VM : MVVM.Base_VM
    {
        /// <summary>
        /// Filled on the first call to Get and returned by every later call. Instances built
        /// directly with new are separate objects and are never stored here.
        /// </summary>
        static ProjectSettings_VM _ProjectSettings_VM;
        /// <summary>
        /// The four CanUse flags are set from outside this class. Init never touches them, so they
        /// keep their values across resets and start as false.
        /// </summary>
        bool _canUseTokenization;
        bool _canUseBatesNumbering;
        bool _canUseAi;
        bool _canUsePdfFormat;

        string _projectFolderPath;
        string _projectName;
        string _description;
        string _keywords;
        string _caseName;
        string _caseId;
        string _evidenceId;
        string _caseDate;
        string _caseLocation;
        string _caseDescription;
        string _labId;
        string _custodianName;
        string _custodianInitials;
        string _custodianContact;
        string _investigatorName;
        string _investigatorContact;
        string _notes;

        /// <summary>
        /// Init stores 8 here. The keys of NumberOfDigitsOptions run from 0 to 14, and 8 falls
        /// inside that range.
        /// </summary>
        int _numberOfDigits;
        /// <summary>
        /// Held as a long. Init writes its startNumber argument here, which defaults to 1.
        /// </summary>
        long _startNumber;
        string _prefix;
        string _suffix;

        /// <summary>
        /// After Init, both of these hold the text "(None)" rather than an empty string.
        /// </summary>
        string _stemming;
        string _tokenizationFile;

        /// <summary>
        /// Init sets all four permission flags to true. It leaves the PDF metadata, header, footer
        /// and password strings below untouched, so on a fresh instance those strings are null.
        /// </summary>
        bool _allowRemoteContent;
        bool _allowCopying;
        bool _allowEditing;
        bool _allowPrinting;
        string _pdfAuthor;
        string _pdfTitle;
        string _pdfSubject;
        string _pdfKeywords;
        string _headerTextLeft;
        string _headerTextRight;
        string _footerTextLeft;
        string _footerTextRight;
        string _passwordOwner;
        string _passwordUser;

        /// <summary>
        /// These stay null until the matching Set...ModelsSource method is called. Code that reads
        /// them before then gets null.
        /// </summary>
        ICollectionView _aiFilterModelsView;
        ICollectionView _aiClassifyModelsView;
        ICollectionView _aiAnalyzeModelsView;
        /// <summary>
        /// Each model field holds a key from the model lists, or "(None)" when no model is chosen.
        /// HasApiKey looks the key up in lower case.
        /// </summary>
        string _aiFilterModel;
        string _aiFilterPrompt;
        bool _aiFilterIncludePrimaryDocs;
        bool _aiFilterIncludeSecondaryDocs;
        bool _aiFilterIncludePhotoMetadata;
        string _aiClassifyModel;
        string _aiClassifyPrompt;
        string _aiClassifyValues;
        bool _aiClassifyIncludePrimaryDocs;
        bool _aiClassifyIncludeSecondaryDocs;
        bool _aiClassifyIncludePhotoMetadata;
        string _aiAnalyzeModel;
        string _aiAnalyzePrompt;
        /// <summary>
        /// Kept as text. Only OpenAiPrompt clamps it into the App.MinTokens to App.MaxTokens range,
        /// and the setter accepts any string.
        /// </summary>
        string _aiAnalyzeMaxTokens;
        bool _aiAnalyzeIncludePrimaryDocs;
        bool _aiAnalyzeIncludeSecondaryDocs;
        bool _aiAnalyzeIncludePhotoMetadata;
        string _aiOptionsMaxFileTextSize;

        /// <summary>
        /// Only drives the UI, so its setter never raises Modified.
        /// </summary>
        bool _showContinueButton;

        public A4MFileManager A4MFileManager { get; private set; }

        /// <summary>
        /// Assigned only through SetProject. It is null before that call, and Init does not clear
        /// it.
        /// </summary>
        public Project Project { get; private set; }

        public A4MTokens A4MTokens { get; private set; }

        /// <summary>
        /// Maps keys 0 to 14 to the labels "1" to "15": key 0 shows "1" and key 14 shows "15".
        /// </summary>
        public Dictionary<int, string> NumberOfDigitsOptions { get; private set; }

        /// <summary>
        /// The folder where the last prompt file was opened or saved. Both dialog methods read and
        /// write this property on the shared instance from Get, not on this one. Init does not
        /// reset it.
        /// </summary>
        public string LastAiPromptsLocation { get; set; }

        /// <summary>
        /// Raised with null event arguments after a settings property actually changes value.
        /// Assigning an equal value does not raise it.
        /// </summary>
        public event System.EventHandler Modified;

        /// <summary>
        /// Raised only when ProjectFolderPath changes. Changing the path does not raise Modified.
        /// </summary>
        public event System.EventHandler ProjectFolderPath_Updated;

        /// <summary>
        /// Creates the shared instance on the first call, then keeps returning that same object.
        /// </summary>
        public static ProjectSettings_VM Get()
        {
            if (_ProjectSettings_VM == null)
            {
                _ProjectSettings_VM = new ProjectSettings_VM();
            }

            return _ProjectSettings_VM;
        }


        /// <summary>
        /// The two helper singletons are fetched before Init runs. Nothing can subscribe to events
        /// during construction, so the Modified and PropertyChanged calls made by Init's setters
        /// reach no outside listener here.
        /// </summary>
        public ProjectSettings_VM()
        {
            A4MFileManager = A4MFileManager.Get();
            A4MTokens = A4MTokens.Get();

            NumberOfDigitsOptions = new Dictionary<int, string>();
            // Builds 15 entries, from key 0 (label "1") to key 14 (label "15").
            for (int item = 0; item < 15; item++)
            {
                NumberOfDigitsOptions.Add(item, (item + 1).ToString());
            }

            // Puts the properties into their default state. This needs the fields assigned above,
            // and these properties have no initializers of their own.
            Init();
        }

        /// <summary>
        /// Each setter acts only on a real change. Calling Init on an instance already at its
        /// defaults raises nothing, while on an edited instance it raises Modified once for each
        /// property that changes. For example, Init(1001) sets StartNumber to 1001 and raises
        /// Modified if it was 1.
        /// </summary>
        public void Init(long startNumber = 1)
        {
            // If the path was not already empty, this also raises ProjectFolderPath_Updated and
            // refreshes IsProjectFolderExists.
            ProjectFolderPath = "";

            Name = "";
            Description = "";
            Keywords = "";

            CaseName = "";
            CaseId = "";
            EvidenceId = "";
            CaseDate = "";
            CaseLocation = "";
            CaseDescription = "";

            LabId = "";

            CustodianName = "";
            CustodianInitials = "";
            CustodianContact = "";

            InvestigatorName = "";
            InvestigatorContact = "";

            Notes = "";

            // "(None)" is the same marker that ResetInvalidSelections and FilterAiModels check
            // for. Any code comparing these values must use this exact text.
            Stemming = "(None)";
            TokenizationFile = "(None)";

            AiAnalyzeModel = "(None)";
            AiAnalyzePrompt = "";
            AiFilterModel = "(None)";
            AiFilterPrompt = "";
            AiClassifyModel = "(None)";
            AiClassifyPrompt = "";
            AiClassifyValues = "";

            // Both numeric AI options start as empty strings, not as numbers.
            AiAnalyzeMaxTokens = "";
            AiOptionsMaxFileTextSize = "";

            AiFilterIncludePhotoMetadata = false;
            AiFilterIncludePrimaryDocs = false;
            AiFilterIncludeSecondaryDocs = false;
            AiClassifyIncludePhotoMetadata = false;
            AiClassifyIncludePrimaryDocs = false;
            AiClassifyIncludeSecondaryDocs = false;
            AiAnalyzeIncludePhotoMetadata = false;
            AiAnalyzeIncludePrimaryDocs = false;
            AiAnalyzeIncludeSecondaryDocs = false;

            // NumberOfDigits is set to 8 whatever startNumber is passed.
            StartNumber = startNumber;
            NumberOfDigits = 8;
            Prefix = "";
            Suffix = "";

            AllowRemoteContent = true;
            AllowCopying = true;
            AllowEditing = true;
            AllowPrinting = true;

            // ShowContinueButton has no Modified call, so hiding it here never marks the project
            // as changed.
            ShowContinueButton = false;
		}

        /// <summary>
        /// Only stores the reference. It raises no notification and no Modified event, so bindings
        /// to Project do not refresh.
        /// </summary>
        public void SetProject(Project project)
        {
            this.Project = project;
        }

        /// <summary>
        /// The folder path is not a tracked setting, so it never raises Modified.
        /// </summary>
        public string ProjectFolderPath
        {
            get { return _projectFolderPath; }
            set
            {
                if (_projectFolderPath != value)
                {
                    _projectFolderPath = value;
                    NotifyPropertyChanged("ProjectFolderPath");
                    // IsProjectFolderExists is computed from the path, so bound views must be told
                    // to read it again whenever the path changes.
                    NotifyPropertyChanged("IsProjectFolderExists");
                    ProjectFolderPath_Updated?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Lets callers refresh IsProjectFolderExists after a folder is created or deleted on disk
        /// while the path text stays the same. Without this call, bindings keep the old answer.
        /// </summary>
        public void Notify_IsProjectFolderExists()
        {
            NotifyPropertyChanged("IsProjectFolderExists");
        }

        public bool IsProjectFolderExists
        {
            // Directory.Exists returns false for null, empty or invalid paths instead of throwing,
            // so after Init (path "") this is false.
            get { return System.IO.Directory.Exists(ProjectFolderPath); }
        }

        // Reset AI selections if they don't have an API key configured
        public void ResetInvalidSelections()
        {
            // Empty values and "(None)" are skipped. HasApiKey also returns false for a model key
            // that is not in the model dictionary, so unknown keys are reset to "(None)" as well.
            // Each reset goes through the setter and raises Modified.
            if (!string.IsNullOrEmpty(AiFilterModel) && AiFilterModel != "(None)")
            {
                if (!HasApiKey(AiFilterModel))
                {
                    AiFilterModel = "(None)";
                }
            }

            if (!string.IsNullOrEmpty(AiClassifyModel) && AiClassifyModel != "(None)")
            {
                if (!HasApiKey(AiClassifyModel))
                {
                    AiClassifyModel = "(None)";
                }
            }

            if (!string.IsNullOrEmpty(AiAnalyzeModel) && AiAnalyzeModel != "(None)")
            {
                if (!HasApiKey(AiAnalyzeModel))
                {
                    AiAnalyzeModel = "(None)";
                }
            }
        }

        // Properties for filtered AI model collections
        public ICollectionView AiFilterModelsView
        {
            get { return _aiFilterModelsView; }
            // The setter is private so the only way to replace a view is through the
            // Set...ModelsSource methods. The notification makes bound lists switch to the new
            // view.
            private set
            {
                _aiFilterModelsView = value;
                NotifyPropertyChanged("AiFilterModelsView");
            }
        }

        public ICollectionView AiClassifyModelsView
        {
            get { return _aiClassifyModelsView; }
            private set
            {
                _aiClassifyModelsView = value;
                NotifyPropertyChanged("AiClassifyModelsView");
            }
        }

        public ICollectionView AiAnalyzeModelsView
        {
            get { return _aiAnalyzeModelsView; }
            private set
            {
                _aiAnalyzeModelsView = value;
                NotifyPropertyChanged("AiAnalyzeModelsView");
            }
        }

        // Set the available AI models and create filtered views
        public void SetAiFilterModelsSource(List<KeyValuePair<string, string>> source)
        {
            // CollectionViewSource.GetDefaultView returns the same view object for the same
            // collection. If one list is passed to more than one of these methods, they all share
            // a single view, including its filter and current item.
            AiFilterModelsView = CollectionViewSource.GetDefaultView(source);
            // Setting Filter runs FilterAiModels over the list now. A later change to the hide
            // setting or to provider keys is not seen until the view is refreshed.
            AiFilterModelsView.Filter = FilterAiModels;
        }

        public void SetAiClassifyModelsSource(List<KeyValuePair<string, string>> source)
        {
            AiClassifyModelsView = CollectionViewSource.GetDefaultView(source);
            AiClassifyModelsView.Filter = FilterAiModels;
        }

        public void SetAiAnalyzeModelsSource(List<KeyValuePair<string, string>> source)
        {
            AiAnalyzeModelsView = CollectionViewSource.GetDefaultView(source);
            AiAnalyzeModelsView.Filter = FilterAiModels;
        }

        /// <summary>
        /// Items that are not string pairs always pass. When the HideModelsWithoutApiKey setting is
        /// off, every item passes. Otherwise only "(None)" and models whose provider is configured
        /// pass. For example, with hiding on, a model whose provider has no key is dropped from the
        /// list.
        /// </summary>
        private bool FilterAiModels(object item)
        {
            if (item is KeyValuePair<string, string> kvp)
            {
                if (!SyviZaSettings_VM.Get().HideModelsWithoutApiKey)
                {
                    return true;
                }

                // Always show (None) option
                if (kvp.Key == "(None)")
                {
                    return true;
                }

                // Check if this model has an API key configured
                return HasApiKey(kvp.Key);
            }
            return true;
        }

        // Helper method to check if a model's provider has an API key configured
        private bool HasApiKey(string modelKey)
        {
            // The model dictionary is keyed in lower case, so a key "ModelA" is looked up as
            // "modela". Item2 of the found entry is the provider name that is checked for
            // configuration.
            var aiData = A4MAiData.Get();

            // Get the provider for this model
            if (aiData.ModelDictionary.TryGetValue(modelKey.ToLower(), out var details))
            {
                string provider = details.Item2;
                return aiData.IsProviderConfigured(provider);
            }

            // A model key that is not in the dictionary counts as having no API key.
            return false;
        }


        public void OpenAiPrompt(A4MFileManager.A4MFileType fileType)
        {
            // The main window is dimmed, and DoEvents is called so the dimming is painted before
            // the modal dialog blocks the UI thread. Every exit path below sets the opacity back
            // to 1.
            MainWindow_VM.Get().MainWindow.Opacity = 0.5;
            App.DoEvents();

            // The last used prompt folder is preferred, with the application's prompt folder as
            // the fallback.
            string startFolder = Get().LastAiPromptsLocation;

            if (string.IsNullOrEmpty(startFolder))
            {
                startFolder = App.AIPromptsFolderPath;
            }

            try
            {
                // Walks up the folder tree until a folder exists or the path becomes empty. For
                // example, if only C:\a exists, C:\a\b\c becomes C:\a\b and then C:\a. GetParent
                // returns null at a root, which turns into "" and ends the loop.
                while (!System.IO.Directory.Exists(startFolder) && !string.IsNullOrEmpty(startFolder))
                {
                    try
                    {
                        startFolder = System.IO.Directory.GetParent(startFolder)?.FullName ?? "";
                    }
                    catch (System.Exception)
                    {
                        startFolder = "";
                    }
                }

                if (!string.IsNullOrEmpty(startFolder))
                {
                    // The loop only stops on a non-empty path if it exists as a directory.
                    // Trailing backslashes are removed, so C:\Prompts\ becomes C:\Prompts.
                    if ((System.IO.File.GetAttributes(startFolder) & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
                    {
                        startFolder = startFolder.TrimEnd('\\');
                    }
                }

            }
            catch (System.Exception)
            {
                // Any error while searching leaves the dialog with no initial folder.
                startFolder = "";
            }

            // CheckFileExists and CheckPathExists make the dialog accept only an existing file.
            // The file filter comes from A4MFileManager for the given prompt type.
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = SyviZa.ViewModel.A4MFileManager.Get().GetFilter(fileType),
                InitialDirectory = startFolder,
            };

            bool? result = ofd.ShowDialog();
            // A cancelled dialog (false or null) skips all parsing, and only the opacity is
            // restored.
            if (result.GetValueOrDefault())
            {
                // The folder is remembered before the file is read, so the next dialog starts here
                // even if reading fails.
                Get().LastAiPromptsLocation = System.IO.Path.GetDirectoryName(ofd.FileName);

                string[] lines;
                try
                {
                    lines = System.IO.File.ReadAllLines(ofd.FileName);
                }
                catch (System.Exception)
                {
                    // On a read error, no property is changed. The window is restored before this
                    // early return, because the normal restore at the end is skipped.
                    MainWindow_VM.Get().MainWindow.Opacity = 1;
                    App.DoEvents();
                    return;
                }
                // Each line is trimmed, then matched case-sensitively by its starting key. The
                // lengths 7 and 10 skip "Prompt=" / "Values=" and "MaxTokens=". Later lines with
                // the same key overwrite earlier ones, and lines without a known key are ignored.
                // For example, "  Prompt= Find invoices " gives "Find invoices".
                string prompt = null;
                string values = null;
                string maxTokens = null;

                foreach (string line in lines)
                {
                    string t = line.Trim();
                    if (!string.IsNullOrEmpty(t))
                    {
                        if (t.StartsWith("Prompt="))
                        {
                            prompt = t.Substring(7).Trim();
                        }
                        else if (t.StartsWith("Values="))
                        {
                            values = t.Substring(7).Trim();
                        }
                        else if (t.StartsWith("MaxTokens="))
                        {
                            maxTokens = t.Substring(10).Trim();
                        }
                    }
                }

                // Only the keys that belong to this prompt type are used. If the file has no
                // Prompt= line, the prompt property is set to null, and a classify file without
                // Values= sets AiClassifyValues to null.
                if (fileType == SyviZa.ViewModel.A4MFileManager.A4MFileType.AiFilterPromptFile)
                {
                    AiFilterPrompt = prompt;
                }
                else if (fileType == SyviZa.ViewModel.A4MFileManager.A4MFileType.AiClassifyPromptFile)
                {
                    AiClassifyPrompt = prompt;
                    AiClassifyValues = values;
                }
                else if (fileType == SyviZa.ViewModel.A4MFileManager.A4MFileType.AiAnalyzePromptFile)
                {
                    AiAnalyzePrompt = prompt;

                    // A missing or non-numeric MaxTokens (TryParse fails on null or text) leaves
                    // AiAnalyzeMaxTokens unchanged. A number below App.MinTokens is raised to it,
                    // and a number above App.MaxTokens is lowered to it.
                    if (int.TryParse(maxTokens, out int tokens))
                    {
                        if (tokens < App.MinTokens)
                        {
                            tokens = App.MinTokens;
                        }
                        else if (tokens > App.MaxTokens)
                        {
                            tokens = App.MaxTokens;
                        }

                        AiAnalyzeMaxTokens = tokens.ToString();
                    }
                }
            }

            MainWindow_VM.Get().MainWindow.Opacity = 1;
            App.DoEvents();
        }

        /// <summary>
        /// Uses the same dimming, start-folder search and remembered folder as OpenAiPrompt, but
        /// writes the current settings for the prompt type to a file.
        /// </summary>
        public void SaveAiPrompt(A4MFileManager.A4MFileType fileType)
        {
            MainWindow_VM.Get().MainWindow.Opacity = 0.5;
            App.DoEvents();

            string startFolder = Get().LastAiPromptsLocation;

            if (string.IsNullOrEmpty(startFolder))
            {
                startFolder = App.AIPromptsFolderPath;
            }

            try
            {
                while (!System.IO.Directory.Exists(startFolder) && !string.IsNullOrEmpty(startFolder))
                {
                    try
                    {
                        startFolder = System.IO.Directory.GetParent(startFolder)?.FullName ?? "";
                    }
                    catch (System.Exception)
                    {
                        startFolder = "";
                    }
                }

                if (!string.IsNullOrEmpty(startFolder))
                {
                    if ((System.IO.File.GetAttributes(startFolder) & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
                    {
                        startFolder = startFolder.TrimEnd('\\');
                    }
                }
            }
            catch (System.Exception)
            {
                startFolder = "";
            }

            // CheckFileExists is false so a new file name is accepted, and OverwritePrompt asks
            // before an existing file is replaced.
            Microsoft.Win32.SaveFileDialog ofd = new Microsoft.Win32.SaveFileDialog()
            {
                CheckFileExists = false,
                CheckPathExists = false,
                OverwritePrompt = true,
                Filter = SyviZa.ViewModel.A4MFileManager.Get().GetFilter(fileType),
                InitialDirectory = startFolder,
            };

            bool? result = ofd.ShowDialog();
            if (result.GetValueOrDefault())
            {
                // The folder is remembered as soon as a name is chosen, even if the write later
                // fails.
                Get().LastAiPromptsLocation = System.IO.Path.GetDirectoryName(ofd.FileName);

                string outputFilePath = ofd.FileName;
                string prompt = null;
                string values = null;
                string maxTokens = null;

                // Each branch writes "Key=value" lines that OpenAiPrompt can read back. For any
                // other file type, nothing is written.
                if (fileType == SyviZa.ViewModel.A4MFileManager.A4MFileType.AiFilterPromptFile)
                {
                    prompt = AiFilterPrompt;

                    try
                    {
                        // StreamWriter(path) creates the file or overwrites it. A null prompt is
                        // written as the bare line "Prompt=", which reads back as an empty string.
                        using (var sw = new System.IO.StreamWriter(outputFilePath))
                        {
                            sw.WriteLine("Prompt=" + prompt);
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
                else if (fileType == SyviZa.ViewModel.A4MFileManager.A4MFileType.AiClassifyPromptFile)
                {
                    prompt = AiClassifyPrompt;
                    values = AiClassifyValues;

                    try
                    {
                        using (var sw = new System.IO.StreamWriter(outputFilePath))
                        {
                            sw.WriteLine("Prompt=" + prompt);
                            sw.WriteLine("Values=" + values);
                        }
                    }
                    catch (System.Exception)
                    {
                    }

                }
                else if (fileType == SyviZa.ViewModel.A4MFileManager.A4MFileType.AiAnalyzePromptFile)
                {
                    prompt = AiAnalyzePrompt;
                    maxTokens = AiAnalyzeMaxTokens;

                    try
                    {
                        using (var sw = new System.IO.StreamWriter(outputFilePath))
                        {
                            sw.WriteLine("Prompt=" + prompt);
                            sw.WriteLine("MaxTokens=" + maxTokens);
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            MainWindow_VM.Get().MainWindow.Opacity = 1;
            App.DoEvents();
        }






        /// <summary>
        /// Backed by _projectName. The pattern shared by the properties below: string != compares
        /// by value, and null and "" count as different. So setting "" on a never-set null field
        /// raises PropertyChanged and Modified.
        /// </summary>
        public string Name
        {
            get => _projectName;
            set
            {
                if (_projectName != value)
                {
                    _projectName = value;
                    NotifyPropertyChanged("Name");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string Keywords
        {
            get => _keywords;
            set
            {
                if (_keywords != value)
                {
                    _keywords = value;
                    NotifyPropertyChanged("Keywords");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// No range check is done here: any int is stored and raises Modified, even one outside the
        /// keys of NumberOfDigitsOptions.
        /// </summary>
        public int NumberOfDigits
        {
            get => _numberOfDigits;
            set
            {
                if (_numberOfDigits != value)
                {
                    _numberOfDigits = value;
                    NotifyPropertyChanged("NumberOfDigits");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Unlike NumberOfDigits, Init takes this value from its argument rather than a fixed
        /// default.
        /// </summary>
        public long StartNumber
        {
            get => _startNumber;
            set
            {
                if (_startNumber != value)
                {
                    _startNumber = value;
                    NotifyPropertyChanged("StartNumber");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Prefix and Suffix are reset to "" by Init.
        /// </summary>
        public string Prefix
        {
            get => _prefix;
            set
            {
                if (_prefix != value)
                {
                    _prefix = value;
                    NotifyPropertyChanged("Prefix");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string Suffix
        {
            get => _suffix;
            set
            {
                if (_suffix != value)
                {
                    _suffix = value;
                    NotifyPropertyChanged("Suffix");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// The case fields below (name, id, evidence id, date, location, description) all start as
        /// "" after Init. CaseDate is held as free text and is not parsed here.
        /// </summary>
        public string CaseName
        {
            get => _caseName;
            set
            {
                if (_caseName != value)
                {
                    _caseName = value;
                    NotifyPropertyChanged("CaseName");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string CaseId
        {
            get => _caseId;
            set
            {
                if (_caseId != value)
                {
                    _caseId = value;
                    NotifyPropertyChanged("CaseId");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string EvidenceId
        {
            get => _evidenceId;
            set
            {
                if (_evidenceId != value)
                {
                    _evidenceId = value;
                    NotifyPropertyChanged("EvidenceId");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string CaseDate
        {
            get => _caseDate;
            set
            {
                if (_caseDate != value)
                {
                    _caseDate = value;
                    NotifyPropertyChanged("CaseDate");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string CaseLocation
        {
            get => _caseLocation;
            set
            {
                if (_caseLocation != value)
                {
                    _caseLocation = value;
                    NotifyPropertyChanged("CaseLocation");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string CaseDescription
        {
            get => _caseDescription;
            set
            {
                if (_caseDescription != value)
                {
                    _caseDescription = value;
                    NotifyPropertyChanged("CaseDescription");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Reset to "" by Init, like the case fields.
        /// </summary>
        public string LabId
        {
            get => _labId;
            set
            {
                if (_labId != value)
                {
                    _labId = value;
                    NotifyPropertyChanged("LabId");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// The custodian and investigator fields are reset to "" by Init.
        /// </summary>
        public string CustodianName
        {
            get => _custodianName;
            set
            {
                if (_custodianName != value)
                {
                    _custodianName = value;
                    NotifyPropertyChanged("CustodianName");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string CustodianInitials
        {
            get => _custodianInitials;
            set
            {
                if (_custodianInitials != value)
                {
                    _custodianInitials = value;
                    NotifyPropertyChanged("CustodianInitials");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string CustodianContact
        {
            get => _custodianContact;
            set
            {
                if (_custodianContact != value)
                {
                    _custodianContact = value;
                    NotifyPropertyChanged("CustodianContact");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string InvestigatorName
        {
            get => _investigatorName;
            set
            {
                if (_investigatorName != value)
                {
                    _investigatorName = value;
                    NotifyPropertyChanged("InvestigatorName");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string InvestigatorContact
        {
            get => _investigatorContact;
            set
            {
                if (_investigatorContact != value)
                {
                    _investigatorContact = value;
                    NotifyPropertyChanged("InvestigatorContact");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Reset to "" by Init.
        /// </summary>
        public string Notes
        {
            get => _notes;
            set
            {
                if (_notes != value)
                {
                    _notes = value;
                    NotifyPropertyChanged("Notes");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// "(None)" after Init. Any other text is stored as given, without being checked against a
        /// list.
        /// </summary>
        public string Stemming
        {
            get => _stemming;
            set
            {
                if (_stemming != value)
                {
                    _stemming = value;
                    NotifyPropertyChanged("Stemming");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Also "(None)" after Init, rather than an empty path.
        /// </summary>
        public string TokenizationFile
        {
            get => _tokenizationFile;
            set
            {
                if (_tokenizationFile != value)
                {
                    _tokenizationFile = value;
                    NotifyPropertyChanged("TokenizationFile");
                    Modified?.Invoke(this, null);
                }
            }
        }





        /// <summary>
        /// The PDF metadata fields are not reset by Init. They start as null and keep any earlier
        /// values when Init runs again.
        /// </summary>
        public string PdfAuthor
        {
            get => _pdfAuthor;
            set
            {
                if (_pdfAuthor != value)
                {
                    _pdfAuthor = value;
                    NotifyPropertyChanged("PdfAuthor");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string PdfTitle
        {
            get => _pdfTitle;
            set
            {
                if (_pdfTitle != value)
                {
                    _pdfTitle = value;
                    NotifyPropertyChanged("PdfTitle");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string PdfSubject
        {
            get => _pdfSubject;
            set
            {
                if (_pdfSubject != value)
                {
                    _pdfSubject = value;
                    NotifyPropertyChanged("PdfSubject");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string PdfKeywords
        {
            get => _pdfKeywords;
            set
            {
                if (_pdfKeywords != value)
                {
                    _pdfKeywords = value;
                    NotifyPropertyChanged("PdfKeywords");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// The header and footer texts are likewise left alone by Init.
        /// </summary>
        public string HeaderTextLeft
        {
            get => _headerTextLeft;
            set
            {
                if (_headerTextLeft != value)
                {
                    _headerTextLeft = value;
                    NotifyPropertyChanged("HeaderTextLeft");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string HeaderTextRight
        {
            get => _headerTextRight;
            set
            {
                if (_headerTextRight != value)
                {
                    _headerTextRight = value;
                    NotifyPropertyChanged("HeaderTextRight");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string FooterTextLeft
        {
            get => _footerTextLeft;
            set
            {
                if (_footerTextLeft != value)
                {
                    _footerTextLeft = value;
                    NotifyPropertyChanged("FooterTextLeft");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string FooterTextRight
        {
            get => _footerTextRight;
            set
            {
                if (_footerTextRight != value)
                {
                    _footerTextRight = value;
                    NotifyPropertyChanged("FooterTextRight");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Init sets this and the other three permission flags to true. Setting one to its current
        /// value raises nothing.
        /// </summary>
        public bool AllowRemoteContent
        {
            get => _allowRemoteContent;
            set
            {
                if (_allowRemoteContent != value)
                {
                    _allowRemoteContent = value;
                    NotifyPropertyChanged("AllowRemoteContent");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public bool AllowCopying
        {
            get => _allowCopying;
            set
            {
                if (_allowCopying != value)
                {
                    _allowCopying = value;
                    NotifyPropertyChanged("AllowCopying");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public bool AllowEditing
        {
            get => _allowEditing;
            set
            {
                if (_allowEditing != value)
                {
                    _allowEditing = value;
                    NotifyPropertyChanged("AllowEditing");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public bool AllowPrinting
        {
            get => _allowPrinting;
            set
            {
                if (_allowPrinting != value)
                {
                    _allowPrinting = value;
                    NotifyPropertyChanged("AllowPrinting");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// The owner and user passwords are not cleared by Init, and this class applies no rules to
        /// their content.
        /// </summary>
        public string PasswordOwner
        {
            get => _passwordOwner;
            set
            {
                if (_passwordOwner != value)
                {
                    _passwordOwner = value;
                    NotifyPropertyChanged("PasswordOwner");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string PasswordUser
        {
            get => _passwordUser;
            set
            {
                if (_passwordUser != value)
                {
                    _passwordUser = value;
                    NotifyPropertyChanged("PasswordUser");
                    Modified?.Invoke(this, null);
                }
            }
        }





        /// <summary>
        /// ResetInvalidSelections can put this back to "(None)" through this setter, which raises
        /// Modified.
        /// </summary>
        public string AiFilterModel
        {
            get => _aiFilterModel;
            set
            {
                if (_aiFilterModel != value)
                {
                    _aiFilterModel = value;
                    NotifyPropertyChanged("AiFilterModel");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// OpenAiPrompt can set this to null when the chosen file has no Prompt= line.
        /// </summary>
        public string AiFilterPrompt
        {
            get => _aiFilterPrompt;
            set
            {
                if (_aiFilterPrompt != value)
                {
                    _aiFilterPrompt = value;
                    NotifyPropertyChanged("AiFilterPrompt");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// The three include flags for each AI step are set to false by Init.
        /// </summary>
        public bool AiFilterIncludePrimaryDocs
        {
            get => _aiFilterIncludePrimaryDocs;
            set
            {
                if (_aiFilterIncludePrimaryDocs != value)
                {
                    _aiFilterIncludePrimaryDocs = value;
                    NotifyPropertyChanged("AiFilterIncludePrimaryDocs");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public bool AiFilterIncludeSecondaryDocs
        {
            get => _aiFilterIncludeSecondaryDocs;
            set
            {
                if (_aiFilterIncludeSecondaryDocs != value)
                {
                    _aiFilterIncludeSecondaryDocs = value;
                    NotifyPropertyChanged("AiFilterIncludeSecondaryDocs");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public bool AiFilterIncludePhotoMetadata
        {
            get => _aiFilterIncludePhotoMetadata;
            set
            {
                if (_aiFilterIncludePhotoMetadata != value)
                {
                    _aiFilterIncludePhotoMetadata = value;
                    NotifyPropertyChanged("AiFilterIncludePhotoMetadata");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Checked and possibly reset by ResetInvalidSelections in the same way as AiFilterModel.
        /// </summary>
        public string AiClassifyModel
        {
            get => _aiClassifyModel;
            set
            {
                if (_aiClassifyModel != value)
                {
                    _aiClassifyModel = value;
                    NotifyPropertyChanged("AiClassifyModel");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string AiClassifyPrompt
        {
            get => _aiClassifyPrompt;
            set
            {
                if (_aiClassifyPrompt != value)
                {
                    _aiClassifyPrompt = value;
                    NotifyPropertyChanged("AiClassifyPrompt");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Filled from the Values= line of a classify prompt file and written back as Values= by
        /// SaveAiPrompt.
        /// </summary>
        public string AiClassifyValues
        {
            get => _aiClassifyValues;
            set
            {
                if (_aiClassifyValues != value)
                {
                    _aiClassifyValues = value;
                    NotifyPropertyChanged("AiClassifyValues");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public bool AiClassifyIncludePrimaryDocs
        {
            get => _aiClassifyIncludePrimaryDocs;
            set
            {
                if (_aiClassifyIncludePrimaryDocs != value)
                {
                    _aiClassifyIncludePrimaryDocs = value;
                    NotifyPropertyChanged("AiClassifyIncludePrimaryDocs");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public bool AiClassifyIncludeSecondaryDocs
        {
            get => _aiClassifyIncludeSecondaryDocs;
            set
            {
                if (_aiClassifyIncludeSecondaryDocs != value)
                {
                    _aiClassifyIncludeSecondaryDocs = value;
                    NotifyPropertyChanged("AiClassifyIncludeSecondaryDocs");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public bool AiClassifyIncludePhotoMetadata
        {
            get => _aiClassifyIncludePhotoMetadata;
            set
            {
                if (_aiClassifyIncludePhotoMetadata != value)
                {
                    _aiClassifyIncludePhotoMetadata = value;
                    NotifyPropertyChanged("AiClassifyIncludePhotoMetadata");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// The analyze model goes through the same API-key check in ResetInvalidSelections.
        /// </summary>
        public string AiAnalyzeModel
        {
            get => _aiAnalyzeModel;
            set
            {
                if (_aiAnalyzeModel != value)
                {
                    _aiAnalyzeModel = value;
                    NotifyPropertyChanged("AiAnalyzeModel");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public string AiAnalyzePrompt
        {
            get => _aiAnalyzePrompt;
            set
            {
                if (_aiAnalyzePrompt != value)
                {
                    _aiAnalyzePrompt = value;
                    NotifyPropertyChanged("AiAnalyzePrompt");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public bool AiAnalyzeIncludePrimaryDocs
        {
            get => _aiAnalyzeIncludePrimaryDocs;
            set
            {
                if (_aiAnalyzeIncludePrimaryDocs != value)
                {
                    _aiAnalyzeIncludePrimaryDocs = value;
                    NotifyPropertyChanged("AiAnalyzeIncludePrimaryDocs");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public bool AiAnalyzeIncludeSecondaryDocs
        {
            get => _aiAnalyzeIncludeSecondaryDocs;
            set
            {
                if (_aiAnalyzeIncludeSecondaryDocs != value)
                {
                    _aiAnalyzeIncludeSecondaryDocs = value;
                    NotifyPropertyChanged("AiAnalyzeIncludeSecondaryDocs");
                    Modified?.Invoke(this, null);
                }
            }
        }

        public bool AiAnalyzeIncludePhotoMetadata
        {
            get => _aiAnalyzeIncludePhotoMetadata;
            set
            {
                if (_aiAnalyzeIncludePhotoMetadata != value)
                {
                    _aiAnalyzeIncludePhotoMetadata = value;
                    NotifyPropertyChanged("AiAnalyzeIncludePhotoMetadata");
                    Modified?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Filled from the MaxTokens= line of an analyze prompt file after clamping, and saved back
        /// as MaxTokens=.
        /// </summary>
        public string AiAnalyzeMaxTokens
        {
            get => _aiAnalyzeMaxTokens;
            set
            {
                if (_aiAnalyzeMaxTokens != value)
                {
                    _aiAnalyzeMaxTokens = value;
                    NotifyPropertyChanged("AiAnalyzeMaxTokens");
                    Modified?.Invoke(this, null);
                }
            }
        }



        /// <summary>
        /// Kept as text and starts as "" after Init. No parsing or range check is done in this
        /// class.
        /// </summary>
        public string AiOptionsMaxFileTextSize
        {
            get => _aiOptionsMaxFileTextSize;
            set
            {
                if (_aiOptionsMaxFileTextSize != value)
                {
                    _aiOptionsMaxFileTextSize = value;
                    NotifyPropertyChanged("AiOptionsMaxFileTextSize");
                    Modified?.Invoke(this, null);
                }
            }
        }



        /// <summary>
        /// Does not raise Modified, so showing or hiding the button never counts as a settings
        /// change.
        /// </summary>
        public bool ShowContinueButton
        {
            get => _showContinueButton;
            set
            {
                if (_showContinueButton != value)
                {
                    _showContinueButton = value;
                    NotifyPropertyChanged("ShowContinueButton");
                }
            }
        }

        /// <summary>
        /// The CanUse flags only notify bindings and never raise Modified. Init does not reset
        /// them.
        /// </summary>
        public bool CanUseTokenization
        {
            get => _canUseTokenization;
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
            get => _canUseBatesNumbering;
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
            get => _canUseAi;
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
            get => _canUsePdfFormat;
            set
            {
                if (_canUsePdfFormat != value)
                {
                    _canUsePdfFormat = value;
                    NotifyPropertyChanged("CanUsePdfFormat");
                }
            }
        }
    }
}
