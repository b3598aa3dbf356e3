/*
 * Runs a WPF project settings page whose DataContext is the shared ProjectSettings_VM instance,
 * filtering typed and pasted text for the project name, notes and numeric fields before it reaches
 * the bindings. Loaded and Unloaded work as a pair: Loaded hides the session list after saving its
 * open state and fills the AI model lists, and Unloaded restores the session list and writes the
 * project ini file. Tab switches are recorded in the Navigator, and renaming the project goes
 * through CreateOrUpdateProjectName before the binding is pushed. AI prompts are checked on a
 * background task behind a modal dialog, and label popups insert template tokens into their text
 * boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyviZa.ViewModel;
using System.Drawing;
using System.IO;
using SyviZa.Model;
using SyviZa.Controls;
using SyviZa.Tools;
using System.Threading.Tasks;
using System.Windows.Data;
using static SyviZa.ViewModel.A4MFileManager;
using System.Windows.Threading;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for ProjectSettingsPage.xaml
    /// </summary>
    public partial class ProjectSettingsPage : Page
    {
        /// <summary>
        /// Supplied by the constructor and used for closing the project, renaming it, showing
        /// messages and saving the project ini file.
        /// </summary>
        private MainWindow_VM _mainWindow_VM;

        /// <summary>
        /// When true, the next Loaded selects the first tab and focuses the project name box; after
        /// that Loaded refocuses whichever tab is already selected.
        /// </summary>
        public bool FirstProjectSettingsPageLoading { get; set; }

        /// <summary>
        /// The paste handlers are attached in code rather than through events like the typing
        /// filters, because PreviewTextInput does not fire for pasted text.
        /// </summary>
        public ProjectSettingsPage(MainWindow_VM mainWindow_VM)
        {
            InitializeComponent();

            DataObject.AddPastingHandler(tbxProjectName, new DataObjectPastingEventHandler(ProjectNamePasteHandler));  // Prevent pasting of invalid chars
            DataObject.AddPastingHandler(tbxNotes, new DataObjectPastingEventHandler(NotesPasteHandler));  // Prevent pasting of newline chars
            DataObject.AddPastingHandler(tbxStartNumber, new DataObjectPastingEventHandler(NumericPasteHandler));  // Prevent pasting of non-numeric chars
            DataObject.AddPastingHandler(tbxMaxTokens, new DataObjectPastingEventHandler(NumericPasteHandler));  // Prevent pasting of non-numeric chars

            // DataContext is the shared view model from ProjectSettings_VM.Get(), so settings
            // bound here are the same values read by VerifyAiPrompt, Unload and
            // UpdateBoundSources.
            _mainWindow_VM = mainWindow_VM;
            this.DataContext = ProjectSettings_VM.Get();

            // Set last so that the first Loaded after construction takes the first-load branch.
            FirstProjectSettingsPageLoading = true;
        }

        /// <summary>
        /// Each flag is set by its label's PreviewMouseDown and cleared by the matching Click,
        /// which opens the popup only while the flag is set, so a popup opens only when a mouse
        /// press came first.
        /// </summary>
        bool prefixBatesTokens_IsActive = false;
        bool suffixBatesTokens_IsActive = false;

        bool pdfAuthorTokens_IsActive = false;
        bool pdfTitleTokens_IsActive = false;
        bool pdfSubjectTokens_IsActive = false;
        bool pdfKeywordsTokens_IsActive = false;

        bool headerTextLeftTokens_IsActive = false;
        bool headerTextRightTokens_IsActive = false;
        bool footerTextLeftTokens_IsActive = false;
        bool footerTextRightTokens_IsActive = false;

        /// <summary>
        /// Called from Loaded; the handler it subscribes decides whether the tokenization file
        /// popup offers its remove entry.
        /// </summary>
        public void UpdateTokenPopupMenus()
        {
            FSPopup_MoreTokenizationFile.OnDetermineRemoveEnabled += DetermineMoreTokenizationFileRemoveEnabled;
        }

        /// <summary>
        /// Removal is enabled for any selected tokenization file other than the "(None)" entry.
        /// </summary>
        private bool DetermineMoreTokenizationFileRemoveEnabled()
        {
            return ProjectSettings_VM.Get().TokenizationFile != "(None)";
        }

        /// <summary>
        /// While true, tab selection changes and Unloaded do not record a Navigator entry.
        /// </summary>
        bool _ignoreTabSelection = false;

        /// <summary>
        /// The flag is cleared at Loaded priority, after the dispatcher has handled the layout and
        /// the selection changes caused by the caller, so only those changes are ignored.
        /// </summary>
        public void SetIgnoreTabSelection()
        {
            _ignoreTabSelection = true;

            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                _ignoreTabSelection = false;
            }));
        }

        /// <summary>
        /// SelectionChanged bubbles up from child selectors such as combo boxes, so e.Source is
        /// checked to act only when it is a TabControl.
        /// </summary>
        private void tbcProjectSettingsPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tabControl = e.Source as TabControl;
            if(tabControl != null)
            {
                if(_ignoreTabSelection == false)
                {
                    // Navigator.AllowAddingPage is checked so that no history entry is added while
                    // it is disabled.
                    if(Navigator.Get().AllowAddingPage == true)
                    {
                        // The tab being left is recorded first, then the new one on the next add,
                        // giving the Navigator an entry for both positions.
                        if(e.RemovedItems.Count > 0)
                        {
                            int idx = tabControl.Items.IndexOf(e.RemovedItems[0]);
                            if(idx >= 0)
                            {
                                Navigator.Get().Add(this, null, idx);
                            }
                        }

                        // SelectedIndex already holds the newly chosen tab here.
                        Navigator.Get().Add(this, null, tabControl.SelectedIndex);
                        if(e.AddedItems.Count > 0)
                        {
                            var newTabInt = e.AddedItems[0];
                            if(newTabInt is TabItem newTab)
                            {
                                // Focus is deferred to Loaded priority so the new tab's content
                                // has been laid out before the tab item takes focus.
                                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                                {
                                    newTab.Focus();
                                }));
                            }
                        }
                    }
                }
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.CloseProject();
        }

        private void BtnContinue_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.OpenSourceSettings(true);
        }

        /// <summary>
        /// Resets the name box and error label, restores the focus position, and builds the AI
        /// model lists when needed.
        /// </summary>
        private void ProjectSettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The name box is reloaded from the view model so text left from an earlier failed
            // rename is discarded.
            tbxProjectName.Text = ProjectSettings_VM.Get().Name;
            _mainWindow_VM.SetSelectedPage("ProjectSettingsPage");
            _mainWindow_VM.Project.ProjectNameErrorDescription = "";
            lblProjectNameErrorDescription.Visibility = Visibility.Collapsed;
            UpdateTokenPopupMenus();
            CheckPasswords();

            // The current session list state must be saved before it is hidden, because Unloaded
            // restores from SavSessionListIsOpen.
            _mainWindow_VM.SavSessionListIsOpen = _mainWindow_VM.SessionListIsOpen;
            _mainWindow_VM.ShowSessionList(false, true, false);

            // On later loads the selected tab is kept and only refocused.
            if(FirstProjectSettingsPageLoading)
            {
                FirstProjectSettingsPageLoading = false;
                tbcProjectSettingsPage.SelectedIndex = 0;
                tbxProjectName.Focus();
            }
            else
            {
                (tbcProjectSettingsPage.SelectedItem as TabItem)?.Focus();
            }

            // The model lists are rebuilt on every load when settings page caching is off;
            // otherwise they are built once after AI data becomes available.
            var a4mAiData = A4MAiData.Get();

            if(!_aiModelsViewBuilt || !App.SettingsPageCachingEnabled)
            {
                // Nothing is built while AI data is not loaded and no models are known;
                // _aiModelsViewBuilt stays false so a later load tries again.
                if(a4mAiData.IsLoaded || a4mAiData.ModelDictionary.Count > 0)
                {
                    try
                    {
                        // Each list starts with a "(None)" entry whose key and text are both
                        // "(None)".
                        var unorderedFilterModelsDic = new Dictionary<string, string>()
                        {
                            { "(None)", "(None)" }
                        };
                        var unorderedClassifyModelsDic = new Dictionary<string, string>()
                        {
                            { "(None)", "(None)" }
                        };
                        var unorderedAnalyzeModelsDic = new Dictionary<string, string>()
                        {
                            { "(None)", "(None)" }
                        };

                        // ModelDictionary values are tuples; Item1 is used as the display text,
                        // and VerifyAiPrompt reads Item2 as the provider key.
                        foreach(var kvp in a4mAiData.ModelDictionary)
                        {
                            var modelKey = kvp.Key;
                            var modelText = kvp.Value.Item1;

                            // Entries with an empty key or text are skipped, and ContainsKey keeps
                            // "(None)" and any repeated key from throwing on Add.
                            if(!string.IsNullOrEmpty(modelText) && !string.IsNullOrEmpty(modelKey))
                            {
                                if(!unorderedFilterModelsDic.ContainsKey(modelKey))
                                {
                                    unorderedFilterModelsDic.Add(modelKey, modelText);
                                }
                                if(!unorderedClassifyModelsDic.ContainsKey(modelKey))
                                {
                                    unorderedClassifyModelsDic.Add(modelKey, modelText);
                                }
                                if(!unorderedAnalyzeModelsDic.ContainsKey(modelKey))
                                {
                                    unorderedAnalyzeModelsDic.Add(modelKey, modelText);
                                }
                            }
                        }

                        // Convert the dictionaries to ordered lists
                        var filterModelsDic = unorderedFilterModelsDic
                            .OrderBy(pair => pair.Value, StringComparer.CurrentCulture).ToList();

                        var classifyModelsDic = unorderedClassifyModelsDic
                            .OrderBy(pair => pair.Value, StringComparer.CurrentCulture).ToList();

                        // The lists are sorted by display text with the current culture, so the
                        // order can differ between UI languages.
                        var analyzeModelsDic = unorderedAnalyzeModelsDic
                            .OrderBy(pair => pair.Value, StringComparer.CurrentCulture).ToList();

                        ProjectSettings_VM.Get().SetAiFilterModelsSource(filterModelsDic);
                        ProjectSettings_VM.Get().SetAiClassifyModelsSource(classifyModelsDic);
                        ProjectSettings_VM.Get().SetAiAnalyzeModelsSource(analyzeModelsDic);

                        // Reached only when all three sources were set without an exception.
                        _aiModelsViewBuilt = true;  // Mark as built so we don't rebuild it again
                    }
                    catch(Exception ex)
                    {
                        // Failures are only written to the console; the flag stays false, so the
                        // next load retries.
                        Console.WriteLine("Error loading AI models: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Records the selected tab, resets permissions if the PDF password rule fails, restores
        /// the session list and saves the project ini file.
        /// </summary>
        private void ProjectSettingsPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Same conditions as the tab SelectionChanged handler, so leaving the page records the
            // tab that was shown.
            if(_ignoreTabSelection == false)
            {
                if(Navigator.Get().AllowAddingPage == true)
                {
                    Navigator.Get().Add(this, null, tbcProjectSettingsPage.SelectedIndex);
                }
            }

            Unload();
            // Restores the open state saved in Loaded.
            _mainWindow_VM.ShowSessionList(_mainWindow_VM.SavSessionListIsOpen, false, false);
            // Saves the project ini file whenever the page unloads, even when nothing changed.
            _mainWindow_VM.Project.SaveProjectIniFile(false, -1);
            e.Handled = false;
        }

        /// <summary>
        /// Called when the page unloads, and public so other code can run it as well.
        /// </summary>
        public void Unload()
        {
            // When any permission is unchecked while both passwords are empty, all three
            // permissions are turned back on, so settings that cannot be enforced are not kept.
            if(CheckPasswords() == false)
            {
                ProjectSettings_VM.Get().AllowPrinting = true;
                ProjectSettings_VM.Get().AllowCopying = true;
                ProjectSettings_VM.Get().AllowEditing = true;
            }

            // The Continue button is hidden once the page is left.
            ProjectSettings_VM.Get().ShowContinueButton = false;
        }

        /// <summary>
        /// Accepts a typed composition only when every character is a digit; pasted text goes
        /// through the paste handlers instead.
        /// </summary>
        private void ValidateIntegerInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, and an empty string passes because All
        /// is true on no elements.
        /// </summary>
        private bool IsTextAllowed(string text)
        {
            return text.All(char.IsDigit);
        }

        /// <summary>
        /// Normalises the max tokens text when focus leaves: empty becomes the license default,
        /// zero becomes 1, and anything above App.MaxTokens or unparsable becomes App.MaxTokens.
        /// </summary>
        private void MaxTokens_LostFocus(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrWhiteSpace(tbxMaxTokens.Text))
            {
                tbxMaxTokens.Text = _mainWindow_VM.A4MLicense.DefaultValuesList.AiMaxTokens.ToString();
            }
            else if(int.TryParse(tbxMaxTokens.Text, out int value) && value == 0)
            {
                // Any all-zero text such as "000" parses to 0 and becomes "1".
                tbxMaxTokens.Text = "1";
            }
            else
            {
                // Trim leading zeros
                tbxMaxTokens.Text = tbxMaxTokens.Text.TrimStart('0');

                // After trimming, "0050" becomes "50"; a digit string too long for int fails
                // TryParse and is replaced by App.MaxTokens, as is any value above it.
                if(!int.TryParse(tbxMaxTokens.Text, out int tokens) || tokens > App.MaxTokens)
                {
                    tbxMaxTokens.Text = App.MaxTokens.ToString();
                    tbxMaxTokens.CaretIndex = tbxMaxTokens.Text.Length;
                }
            }
        }

        /// <summary>
        /// Non-digit text cancels the paste; digit text whose value is above App.MaxTokens is
        /// replaced by the maximum and the paste itself is cancelled.
        /// </summary>
        private void MaxTokens_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if(e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));
                if(!text.All(char.IsDigit))
                {
                    e.CancelCommand();
                }

                // A digit string longer than long can hold fails TryParse, so it is not clamped
                // here and is left to MaxTokens_LostFocus.
                if(long.TryParse(text, out long result))
                {
                    if(result > App.MaxTokens)
                    {
                        tbxMaxTokens.Text = App.MaxTokens.ToString();
                        tbxMaxTokens.CaretIndex = tbxMaxTokens.Text.Length;
                        e.CancelCommand();
                    }
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Trims leading zeros and clamps to App.MaxFileTextSize when focus leaves; empty text is
        /// left as it is.
        /// </summary>
        private void MaxFileTextSize_LostFocus(object sender, RoutedEventArgs e)
        {
            if(!string.IsNullOrWhiteSpace(tbxMaxFileTextSize.Text))
            {
                // Trim leading zeros
                if(tbxMaxFileTextSize.Text.Length > 1)
                {
                    // Only longer text is trimmed, so a single "0" is kept; "0042" becomes "42".
                    tbxMaxFileTextSize.Text = tbxMaxFileTextSize.Text.TrimStart('0');
                }

                // Text that does not parse as int is left unchanged.
                if(int.TryParse(tbxMaxFileTextSize.Text, out int result))
                {
                    if(result > App.MaxFileTextSize)
                    {
                        tbxMaxFileTextSize.Text = App.MaxFileTextSize.ToString();
                        tbxMaxFileTextSize.CaretIndex = tbxMaxFileTextSize.Text.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as MaxTokens_Pasting, with App.MaxFileTextSize as the limit.
        /// </summary>
        private void MaxFileTextSize_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if(e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));
                if(!text.All(char.IsDigit))
                {
                    e.CancelCommand();
                }

                if(long.TryParse(text, out long result))
                {
                    if(result > App.MaxFileTextSize)
                    {
                        tbxMaxFileTextSize.Text = App.MaxFileTextSize.ToString();
                        tbxMaxFileTextSize.CaretIndex = tbxMaxFileTextSize.Text.Length;
                        e.CancelCommand();
                    }
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// These handlers pass the prompt kind to the view model, which opens or saves the prompt
        /// file for that kind.
        /// </summary>
        private void OpenAiFilterPrompt_Click(object sender, RoutedEventArgs e)
        {
            ProjectSettings_VM.Get().OpenAiPrompt(A4MFileType.AiFilterPromptFile);
        }

        private void OpenAiClassifyPrompt_Click(object sender, RoutedEventArgs e)
        {
            ProjectSettings_VM.Get().OpenAiPrompt(A4MFileType.AiClassifyPromptFile);
        }

        private void OpenAiAnalyzePrompt_Click(object sender, RoutedEventArgs e)
        {
            ProjectSettings_VM.Get().OpenAiPrompt(A4MFileType.AiAnalyzePromptFile);
        }

        private void SaveAiFilterPrompt_Click(object sender, RoutedEventArgs e)
        {
            ProjectSettings_VM.Get().SaveAiPrompt(A4MFileType.AiFilterPromptFile);
        }

        private void SaveAiClassifyPrompt_Click(object sender, RoutedEventArgs e)
        {
            ProjectSettings_VM.Get().SaveAiPrompt(A4MFileType.AiClassifyPromptFile);
        }

        private void SaveAiAnalyzePrompt_Click(object sender, RoutedEventArgs e)
        {
            ProjectSettings_VM.Get().SaveAiPrompt(A4MFileType.AiAnalyzePromptFile);
        }

        /// <summary>
        /// The strings passed here are the ones VerifyAiPrompt compares against.
        /// </summary>
        private void VerifyAiFilterPrompt_Click(object sender, RoutedEventArgs e)
        {
            VerifyAiPrompt("filter");
        }

        private void VerifyAiClassifyPrompt_Click(object sender, RoutedEventArgs e)
        {
            VerifyAiPrompt("classify");
        }

        private void VerifyAiAnalyzePrompt_Click(object sender, RoutedEventArgs e)
        {
            VerifyAiPrompt("analyze");
        }

        /// <summary>
        /// Sends the chosen model and prompt to the AI service through the query console and shows
        /// the reply in a modal dialog; the main window is dimmed for as long as this runs.
        /// </summary>
        private void VerifyAiPrompt(string promptType)
        {
            _mainWindow_VM.MainWindow.Opacity = 0.5;

            string model;
            string prompt;
            string values = "";
            int maxTokens = 0;

            // Any promptType other than "filter" or "classify" takes the analyze branch; only
            // classify sends values and only analyze sends a token limit.
            if(promptType == "filter")
            {
                model = ProjectSettings_VM.Get().AiFilterModel;
                prompt = ProjectSettings_VM.Get().AiFilterPrompt;
            }
            else if(promptType == "classify")
            {
                model = ProjectSettings_VM.Get().AiClassifyModel;
                prompt = ProjectSettings_VM.Get().AiClassifyPrompt;
                values = ProjectSettings_VM.Get().AiClassifyValues;
            }
            else
            {
                model = ProjectSettings_VM.Get().AiAnalyzeModel;
                prompt = ProjectSettings_VM.Get().AiAnalyzePrompt;
                // Text that does not parse, such as an empty string, falls back to 1024 tokens.
                if(!int.TryParse(ProjectSettings_VM.Get().AiAnalyzeMaxTokens, out maxTokens))
                {
                    maxTokens = 1024;  // Default to 1024 if parsing fails
                };
            }

            // Model keys are looked up in lower case; an empty or unknown model ends the check
            // silently, after restoring the window opacity.
            if(string.IsNullOrEmpty(model) || !A4MAiData.Get().ModelDictionary.ContainsKey(model.ToLower()))
            {
                _mainWindow_VM.MainWindow.Opacity = 1;
                return;
            }
            // The model entry's Item2 names the provider, which then selects the API key; a
            // provider with no key entry makes the indexer throw.
            string aiProvider = A4MAiData.Get().ModelDictionary[model.ToLower()].Item2;
            string apiKey = A4MAiData.Get().ApiKeyDictionary[aiProvider].Item2;
            var console = A4MQueryConsoleModel.Get(false);

            // When Run returns false, no dialog is shown and only the opacity is restored.
            if(console.Run()) // If the console can be run...
            {
                // Create a VerifyPromptDlg_VM and pass it to the VerifyPromptDlg's constructor
                var verifyPromptDlg_VM = new VerifyPromptDlg_VM(MainWindow_VM.Get());
                // The dialog opens with a wait cursor and a connecting message that the background
                // task later replaces.
                var verifyPromptDlg = new VerifyPromptDlg(verifyPromptDlg_VM, MainWindow_VM.Get().MainWindow, "Verify Prompt");
                verifyPromptDlg_VM.VerifyPrompt = "Connecting to server…";
                verifyPromptDlg_VM.VerifyPromptCursor = Cursors.Wait;

                // Call CheckAiPrompt to ping the AI model and prompt
                var bgTask = Task.Run(() =>
                {
                    string statusMessage;

                    // The server call runs on a worker thread so the UI thread stays free to show
                    // the modal dialog.
                    var pingResultArgs = console.GetCheckAiPrompt(promptType, apiKey, model, prompt, values, maxTokens);
                    
                    // A null reply, a zero ErrorCode with its Result, and a non-zero ErrorCode
                    // with its ErrorMsg each produce the text shown.
                    if(pingResultArgs == null)
                    {
                        statusMessage = "No response from the server. Please try again later.";
                    }
                    else
                    {
                        if(pingResultArgs.ErrorCode == 0)
                        {
                            statusMessage = pingResultArgs.Result;
                        }
                        else
                        {
                            statusMessage = pingResultArgs.ErrorMsg;
                        }
                    }

                    // Dispatcher.Invoke blocks the worker until the dialog's thread applies the
                    // change; that thread keeps processing messages while ShowDialog runs, so the
                    // update goes through.
                    verifyPromptDlg.Dispatcher.Invoke(new Action(() =>
                    {
                        verifyPromptDlg_VM.VerifyPromptCursor = null;
                        verifyPromptDlg_VM.VerifyPrompt = statusMessage;
                    }));
                });

                // The task is started before ShowDialog, so the reply may arrive before or after
                // the dialog appears; ShowDialog blocks until the user closes it.
                verifyPromptDlg.ShowDialog();
            }

            _mainWindow_VM.MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Enter is swallowed, and Space is swallowed only at caret position 0, so a name cannot
        /// begin with a space typed at the front.
        /// </summary>
        private void TbxProjectName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter || (e.Key == Key.Space && tbxProjectName.CaretIndex == 0))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The project name is appended to the projects folder path when checked with
        /// Directory.Exists, so these are characters a Windows folder name cannot contain.
        /// </summary>
        private string _invalidCharPattern = @"[\\/:*?""<>|]";                // Used to validate user input during typing.
        private string _invalidCharPatternExtended = @"[\\/:*?""<>|\n\t\r]"; // Used for removing invalid characters from clipboard input.

        /// <summary>
        /// Rechecks the name after each key release, covering deletions that PreviewTextInput does
        /// not see.
        /// </summary>
        private void TbxProjectName_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            string projectsFolder = SyviZaSettings_VM.Get().ProjectsFolderPath;
            // Appending the separator only when no backslash ends the path lets the folder and
            // name be joined by plain concatenation.
            if(projectsFolder.EndsWith("\\") == false)
            {
                projectsFolder = projectsFolder + Path.DirectorySeparatorChar;
            }

            var projectName = tbxProjectName.Text;

            // An empty or whitespace-only name shows the empty-name message and skips the
            // duplicate check.
            if(tbxProjectName.Text.Trim() == "")
            {
                _mainWindow_VM.Project.ProjectNameErrorDescription = App.Localized["msgProjectNameCannotBeEmpty"] ?? "";
                lblProjectNameErrorDescription.Visibility = Visibility.Visible;
                e.Handled = false;
                return;
            }

            // A folder with the new name counts as a clash only when the name differs from the
            // current one, so an unchanged name never shows an error.
            if(projectName != ProjectSettings_VM.Get().Name && Directory.Exists(projectsFolder + projectName))
            {
                _mainWindow_VM.Project.ProjectNameErrorDescription = App.Localized["msgProjectNameAlreadyExists"] ?? "";
                lblProjectNameErrorDescription.Visibility = Visibility.Visible;
            }
            else
            {
                _mainWindow_VM.Project.ProjectNameErrorDescription = "";
                lblProjectNameErrorDescription.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true when the text contains none of the characters in _invalidCharPattern; null
        /// counts as invalid.
        /// </summary>
        private bool ValidateTextInput(string textInput)
        {
            if(textInput == null)
            {
                return false;
            }

            return Regex.Match(textInput, _invalidCharPattern).Success == false;
        }

        /// <summary>
        /// Rejects typed characters from the pattern with a warning, and otherwise checks the name
        /// as it will read after this input.
        /// </summary>
        private void TbxProjectName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if(ValidateTextInput(e.Text) == false)
            {
                _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgInvalidCharactersInProjectName_1"] + App.Localized["msgInvalidCharactersInProjectName_2"], App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning, MessageBoxDefaultButton.Button1, false);
                e.Handled = true;
                return;
            }

            // The prospective name replaces the current selection with the input: for "Alpha" with
            // "p" selected at index 2, typing "x" gives "Al" + "x" + "ha" = "Alxha".
            var leftPart = tbxProjectName.Text.Substring(0, tbxProjectName.SelectionStart);
            var rightPart = tbxProjectName.Text.Substring(tbxProjectName.SelectionStart + tbxProjectName.SelectionLength);
            var projectName = leftPart + e.Text + rightPart;

            string projectsFolder = SyviZaSettings_VM.Get().ProjectsFolderPath;
            if(projectsFolder.EndsWith("\\") == false)
            {
                projectsFolder = projectsFolder + Path.DirectorySeparatorChar;
            }

            if(projectName != ProjectSettings_VM.Get().Name && Directory.Exists(projectsFolder + projectName))
            {
                _mainWindow_VM.Project.ProjectNameErrorDescription = App.Localized["msgProjectNameAlreadyExists"] ?? "";
                lblProjectNameErrorDescription.Visibility = Visibility.Visible;
            }
            else
            {
                _mainWindow_VM.Project.ProjectNameErrorDescription = "";
                lblProjectNameErrorDescription.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Pasted text free of invalid characters goes through the normal paste; otherwise the text
        /// is cleaned, a warning is shown and the cleaned text is inserted manually.
        /// </summary>
        private void ProjectNamePasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            if(e.DataObject.GetDataPresent(typeof(string)))
            {
                // The extended pattern also removes tabs and line breaks, since a pasted name
                // could contain them.
                string clipboardContent = e.DataObject.GetData(DataFormats.UnicodeText) as string;
                string cleanedContent = Regex.Replace(clipboardContent, _invalidCharPatternExtended, "");
                if (cleanedContent != clipboardContent)
                {
#pragma warning disable VSTHRD110 // Observe result of async calls
                    // The message is queued on the dispatcher rather than shown inside the paste
                    // handler, so the paste handling finishes first.
                    Dispatcher.BeginInvoke(new Action (()=>
                    { 
                        _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgInvalidCharactersInProjectName_1"] + App.Localized["msgInvalidCharactersInProjectName_2"] + App.Localized["msgInvalidCharacters_3"], App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning, MessageBoxDefaultButton.Button1, false); 
                    }));
#pragma warning restore VSTHRD110 // Observe result of async calls
                    // If nothing usable is left after cleaning, only the warning appears and the
                    // paste is cancelled.
                    if(!string.IsNullOrWhiteSpace(cleanedContent))
                    {
                        // But we can accept the paste after removing the invalid characters from the clipboard content
                        var selectionStart = tbxProjectName.SelectionStart;
                        var selectionLength = tbxProjectName.SelectionLength;
                        // Example: text "Case01" with "01" selected at index 4 and clipboard "X/Y"
                        // gives remainingText "Case", then "Case" + "XY" + "" = "CaseXY", with the
                        // caret at 4 + 2 = 6.
                        var remainingText = tbxProjectName.Text.Substring(0, selectionStart);
                        remainingText += tbxProjectName.Text.Substring(selectionStart + selectionLength);
                        var projectName = remainingText.Substring(0, selectionStart) + cleanedContent;
                        projectName += remainingText.Substring(selectionStart);

                        // The manual insert keeps at most the first 64 characters of the result.
                        tbxProjectName.Text = projectName.Substring(0, Math.Min(projectName.Length, 64));
                        tbxProjectName.CaretIndex = selectionStart + cleanedContent.Length;
                    }

                    // Cancelled in every case where something was removed, so the uncleaned
                    // clipboard text is never inserted.
                    e.CancelCommand();
                }
            }
        }

        /// <summary>
        /// Only the third click of a triple-click selects all text in the sending box.
        /// </summary>
        private void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ClickCount == 3)
            {
                (sender as TextBox).SelectAll();
            }
        }

        /// <summary>
        /// Pasted text replaces the whole notes text; each CRLF pair becomes a single space, and
        /// the default paste is cancelled.
        /// </summary>
        private void NotesPasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            if(e.DataObject.GetDataPresent(typeof(string)))
            {
                string clipboardContent = e.DataObject.GetData(DataFormats.UnicodeText) as string;
                string cleanedContent = clipboardContent.Replace("\r\n"," ");

                tbxNotes.Text = cleanedContent;
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Any exception from opening Explorer is shown as a warning message instead of
        /// propagating.
        /// </summary>
        private void LocateInExplorer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SyviZa.Tools.Helpers.LocateInExplorer(ProjectSettings_VM.Get().ProjectFolderPath, true);
            }
            catch(Exception ex)
            {
#pragma warning disable VSTHRD110 // Intentionally not awaiting.
                _mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Warning, MessageBoxDefaultButton.Button1, false);
#pragma warning restore VSTHRD110 // Observe result of async calls
            }
        }

        private void CopyProjectFolderPath_Click(object sender, RoutedEventArgs e)
        {
            var result = SyviZa.Tools.ClipboardHandler.SetText(ProjectSettings_VM.Get().ProjectFolderPath);
            // SetText returns null on success and error text otherwise, which is shown to the
            // user.
            if(result != null)
            {
                _mainWindow_VM.MainWindow.ShowMessage(result, "Copy Error");
            }
        }

        /// <summary>
        /// Applies a rename when focus leaves the name box, trimming the text first.
        /// </summary>
        private void TextboxProjectName_LostFocus(object sender, RoutedEventArgs e)
        {
            tbxProjectName.Text = tbxProjectName.Text.Trim();

            // The comparison uses the trimmed text, so adding or removing only outer spaces does
            // not count as a rename.
            if(tbxProjectName.Text != ProjectSettings_VM.Get().Name)   // Changes to project name require updating records in several places. Update needed.
            {
                if(tbxProjectName.Text.Trim() == "")
                {
                    tbxProjectName.Text = ProjectSettings_VM.Get().Name;
                    _mainWindow_VM.Project.ProjectNameErrorDescription = "";
                    lblProjectNameErrorDescription.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // On failure the error label is shown and the binding is not pushed, so the
                    // view model keeps the old name.
                    if(_mainWindow_VM.Project.CreateOrUpdateProjectName(tbxProjectName.Text) == false)
                    {
                        _mainWindow_VM.Project.ProjectNameErrorDescription = App.Localized["msgProjectCouldNotBeRenamed"] ?? "";
                        lblProjectNameErrorDescription.Visibility = Visibility.Visible;
                        e.Handled = false;
                        return;
                    }

                    // The GUI ini file is saved after the rename succeeds and before the binding
                    // pushes the new name into the view model.
                    Gui.Get().SaveGuiIniFile();
                    // UpdateSource is called here so the view model takes the new name only after
                    // the rename has succeeded.
                    BindingExpression be = BindingOperations.GetBindingExpression(tbxProjectName, TextBox.TextProperty);
                    be.UpdateSource();
                }
            }
        }

        /// <summary>
        /// Performs the same rename as losing focus without needing a focus change, then writes the
        /// max tokens value to the view model clamped between App.MinTokens and App.MaxTokens.
        /// </summary>
        public void UpdateBoundSources()
        {
            tbxProjectName.Text = tbxProjectName.Text.Trim();

            if(tbxProjectName.Text != ProjectSettings_VM.Get().Name)   // Changes to project name require updating records in several places. Update needed.
            {
                if(tbxProjectName.Text.Trim() == "")
                {
                    tbxProjectName.Text = ProjectSettings_VM.Get().Name;
                    _mainWindow_VM.Project.ProjectNameErrorDescription = "";
                    lblProjectNameErrorDescription.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if(_mainWindow_VM.Project.CreateOrUpdateProjectName(tbxProjectName.Text) == false)
                    {
                        _mainWindow_VM.Project.ProjectNameErrorDescription = App.Localized["msgProjectCouldNotBeRenamed"] ?? "";
                        lblProjectNameErrorDescription.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        Gui.Get().SaveGuiIniFile();
                        BindingExpression be = BindingOperations.GetBindingExpression(tbxProjectName, TextBox.TextProperty);
                        be.UpdateSource();
                    }
                }
            }

            // A parsed value below App.MinTokens becomes App.MinTokens and one above App.MaxTokens
            // becomes App.MaxTokens; otherwise it is stored as typed after parsing, so "050" is
            // stored as "50".
            if(int.TryParse(tbxMaxTokens.Text, out int result))
            {
                if(result < App.MinTokens)
                {
                    result = App.MinTokens;
                }
                else if(result > App.MaxTokens)
                {
                    result = App.MaxTokens;
                }

                ProjectSettings_VM.Get().AiAnalyzeMaxTokens = result.ToString();
            }
            else
            {
                // Text that does not parse as int, including empty text, stores the license
                // default.
                ProjectSettings_VM.Get().AiAnalyzeMaxTokens = _mainWindow_VM.A4MLicense.DefaultValuesList.AiMaxTokens;
            }
        }


        /// <summary>
        /// Filters keyboard input only; pasted text goes through NumericPasteHandler.
        /// </summary>
        private void TbxStartNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {             
            var allowed = Validator.IsPositiveInteger(e.Text); // This works for input from keyboard, but not for paste...
            e.Handled = !allowed;
        }

        /// <summary>
        /// Cancels pastes that hold no string or whose text Validator.IsPositiveInteger rejects.
        /// </summary>
        private void NumericPasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            if(e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));
                if(Validator.IsPositiveInteger(text) == false)
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// The permission checkboxes and both password boxes recheck the rule on every change so
        /// the error label stays current.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckPasswords();
        }

        private void TbxPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckPasswords();
        }

        /// <summary>
        /// Returns false, and shows lblEncryptError, when any of printing, copying or editing is
        /// not allowed while both the owner and user passwords are empty; an unset checkbox counts
        /// as not allowed.
        /// </summary>
        private bool CheckPasswords()
        {
            bool result = false;

            var allowPrinting = chbxAllowPrinting.IsChecked ?? false;
            var allowCopying = chbxAllowCopying.IsChecked ?? false;
            var allowEditing = chbxAllowEditing.IsChecked ?? false;
            var ownerPassword = tbxOwnerPassword.Text;
            var userPassword = tbxboxUserPassword.Text;

            if((!allowPrinting || !allowCopying || !allowEditing) && ownerPassword == "" && userPassword == "")
            {
                // Scrolls to the end only when the label first becomes visible, so later
                // keystrokes do not keep moving the view.
                if(lblEncryptError.Visibility != Visibility.Visible)
                {
                    lblEncryptError.Visibility = Visibility.Visible;
                    svPdfProjectSettingsPage.ScrollToEnd();
                }

                result = false;
            }
            else
            {
                lblEncryptError.Visibility = Visibility.Collapsed;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Installs a stemming file into the user dictionaries folder, but only while a session is
        /// selected.
        /// </summary>
        private void InstallStemming_Click(object sender, RoutedEventArgs e)
        {
            if(_mainWindow_VM.SelectedSession != null)
            {
                _mainWindow_VM.InstallA4MFileIn(A4MFileType.StemmingFile, App.UserDictionariesFolderPath);
            }
        }

        private void InstallTokenizationFile_Click(object sender, RoutedEventArgs e)
        {
            if(_mainWindow_VM.SelectedSession != null)
            {
                _mainWindow_VM.InstallA4MFileIn(A4MFileType.TokenizationFile, App.TokenizationFolderPath);
            }
        }

        /// <summary>
        /// The combo box items are key/value pairs whose key is a file name inside
        /// App.TokenizationFolderPath.
        /// </summary>
        private void HlkTokenizationFileEdit_Click(object sender, RoutedEventArgs e)
        {
            if(cmbxWordList.SelectedItem != null)
            {
                var selectedFile = (KeyValuePair<string, string>)cmbxWordList.SelectedItem;

                var filePath = System.IO.Path.Combine(App.TokenizationFolderPath, selectedFile.Key);

                _mainWindow_VM.OpenA4MEditor(A4MFileType.TokenizationFile, filePath);
            }
        }

        /// <summary>
        /// Passing null for the path opens the editor for a new file.
        /// </summary>
        private void HlkTokenizationFileAdd_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.OpenA4MEditor(A4MFileType.TokenizationFile, null);
         }

        /// <summary>
        /// The popup's selected text picks the action: "Import" installs a tokenization file and
        /// "Remove" deletes the current one.
        /// </summary>
        private void FSPopup_MoreTokenizationFile_SelectionChanged(Object sender, EventArgs e)
        {
            if(FSPopup_MoreTokenizationFile.SelectedItem == "Import")
            {
                _mainWindow_VM.InstallA4MFileIn(A4MFileType.TokenizationFile, App.TokenizationFolderPath);
            }
            else if(FSPopup_MoreTokenizationFile.SelectedItem == "Remove")
            {
                _mainWindow_VM.DeleteA4MFile(A4MFileType.TokenizationFile, true);
            }
        }

        private void CmbxWordList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first list entry cannot be edited, so the edit link is disabled while it is
            // selected.
            if(cmbxWordList.SelectedIndex == 0)
            {
                hlkTokenizationFileEdit.IsEnabled = false;
            }
            else
            {
                hlkTokenizationFileEdit.IsEnabled = true;
            }
        }

        /// <summary>
        /// Each token label pairs a PreviewMouseDown that arms its flag with a Click that opens its
        /// popup; the same pattern repeats for the other token labels below.
        /// </summary>
        private void PrefixBatesTokens_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            prefixBatesTokens_IsActive = true;
        }

        private void PrefixBatesTokens_Click(object sender, RoutedEventArgs e)
        {
            if(prefixBatesTokens_IsActive == true)
            {
                prefixBatesTokens_IsActive = false;
                Popup_PrefixBatesTokens.IsOpen = true;
            }
        }

        private void SuffixBatesTokens_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            suffixBatesTokens_IsActive = true;
        }

        private void SuffixBatesTokens_Click(object sender, RoutedEventArgs e)
        {
            if(suffixBatesTokens_IsActive == true)
            {
                suffixBatesTokens_IsActive = false;
                Popup_SuffixBatesTokens.IsOpen = true;
            }
        }

        private void PdfAuthorTokens_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            pdfAuthorTokens_IsActive = true;
        }

        private void PdfAuthorTokens_Click(object sender, RoutedEventArgs e)
        {
            if(pdfAuthorTokens_IsActive == true)
            {
                pdfAuthorTokens_IsActive = false;
                Popup_PdfAuthorTokens.IsOpen = true;
            }
        }

        private void PdfTitleTokens_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            pdfTitleTokens_IsActive = true;
        }

        private void PdfTitleTokens_Click(object sender, RoutedEventArgs e)
        {
            if(pdfTitleTokens_IsActive == true)
            {
                pdfTitleTokens_IsActive = false;
                Popup_PdfTitleTokens.IsOpen = true;
            }
        }

        private void PdfSubjectTokens_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            pdfSubjectTokens_IsActive = true;
        }

        private void PdfSubjectTokens_Click(object sender, RoutedEventArgs e)
        {
            if(pdfSubjectTokens_IsActive == true)
            {
                pdfSubjectTokens_IsActive = false;
                Popup_PdfSubjectTokens.IsOpen = true;
            }
        }

        private void PdfKeywordsTokens_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            pdfKeywordsTokens_IsActive = true;
        }

        private void PdfKeywordsTokens_Click(object sender, RoutedEventArgs e)
        {
            if(pdfKeywordsTokens_IsActive == true)
            {
                pdfKeywordsTokens_IsActive = false;
                Popup_PdfKeywordsTokens.IsOpen = true;
            }
        }

        private void HeaderTextLeftTokens_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            headerTextLeftTokens_IsActive = true;
        }

        private void HeaderTextLeftTokens_Click(object sender, RoutedEventArgs e)
        {
            if(headerTextLeftTokens_IsActive == true)
            {
                headerTextLeftTokens_IsActive = false;
                Popup_HeaderTextLeftTokens.IsOpen = true;
            }
        }

        private void HeaderTextRightTokens_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            headerTextRightTokens_IsActive = true;
        }

        private void HeaderTextRightTokens_Click(object sender, RoutedEventArgs e)
        {
            if(headerTextRightTokens_IsActive == true)
            {
                headerTextRightTokens_IsActive = false;
                Popup_HeaderTextRightTokens.IsOpen = true;
            }
        }

        private void FooterTextLeftTokens_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            footerTextLeftTokens_IsActive = true;
        }

        private void FooterTextLeftTokens_Click(object sender, RoutedEventArgs e)
        {
            if(footerTextLeftTokens_IsActive == true)
            {
                footerTextLeftTokens_IsActive = false;
                Popup_FooterTextLeftTokens.IsOpen = true;
            }
        }

        private void FooterTextRightTokens_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            footerTextRightTokens_IsActive = true;
        }

        private void FooterTextRightTokens_Click(object sender, RoutedEventArgs e)
        {
            if(footerTextRightTokens_IsActive == true)
            {
                footerTextRightTokens_IsActive = false;
                Popup_FooterTextRightTokens.IsOpen = true;
            }
        }

        /// <summary>
        /// Opens a token popup from the keyboard with Space or Return; each popup must be named
        /// "Popup_" followed by its label's name, or nothing opens.
        /// </summary>
        private void InsertTokens_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key != Key.Space && e.Key != Key.Return)
            {
                return;
            }

            var lbl = sender as Label;
            if(lbl == null)
            {
                return;
            }

            // FindName resolves names registered in this page's XAML, so renaming a label without
            // renaming its popup breaks keyboard access.
            var popup = FindName("Popup_" + lbl.Name) as TwoLevelPopup;

            if(popup == null)
            {
                return;
            }

            popup.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Each popup's SelectionChanged inserts the chosen token into the text box paired with it
        /// here.
        /// </summary>
        private void Popup_PrefixBatesTokens_SelectionChanged(object sender, EventArgs e)
        {
            InsertTemplateToken(Popup_PrefixBatesTokens.SelectedItem, TbxPrefixBatesTokens);
        }

        private void Popup_SuffixBatesTokens_SelectionChanged(object sender, EventArgs e)
        {
            InsertTemplateToken(Popup_SuffixBatesTokens.SelectedItem, TbxSuffixBatesTokens);
        }

        private void Popup_PdfAuthorTokens_SelectionChanged(object sender, EventArgs e)
        {
            InsertTemplateToken(Popup_PdfAuthorTokens.SelectedItem, TbxPdfAuthor);
        }

        private void Popup_PdfTitleTokens_SelectionChanged(object sender, EventArgs e)
        {
            InsertTemplateToken(Popup_PdfTitleTokens.SelectedItem, TbxPdfTitle);
        }

        private void Popup_PdfSubjectTokens_SelectionChanged(object sender, EventArgs e)
        {
            InsertTemplateToken(Popup_PdfSubjectTokens.SelectedItem, TbxPdfSubject);
        }

        private void Popup_PdfKeywordsTokens_SelectionChanged(object sender, EventArgs e)
        {
            InsertTemplateToken(Popup_PdfKeywordsTokens.SelectedItem, TbxPdfKeywords);
        }

        private void Popup_HeaderTextLeftTokens_SelectionChanged(object sender, EventArgs e)
        {
            InsertTemplateToken(Popup_HeaderTextLeftTokens.SelectedItem, TbxHeaderTextLeft);
        }

        private void Popup_HeaderTextRightTokens_SelectionChanged(object sender, EventArgs e)
        {
            InsertTemplateToken(Popup_HeaderTextRightTokens.SelectedItem, TbxHeaderTextRight);
        }

        private void Popup_FooterTextLeftTokens_SelectionChanged(object sender, EventArgs e)
        {
            InsertTemplateToken(Popup_FooterTextLeftTokens.SelectedItem, TbxFooterTextLeft);
        }

        private void Popup_FooterTextRightTokens_SelectionChanged(object sender, EventArgs e)
        {
            InsertTemplateToken(Popup_FooterTextRightTokens.SelectedItem, TbxFooterTextRight);
        }

        /// <summary>
        /// Replaces the current selection in the box with the token, or inserts it at the caret
        /// when nothing is selected, then returns focus to the box.
        /// </summary>
        private void InsertTemplateToken(string token, TextBox textBox)
        {
            textBox.SelectedText = token;
            // The caret is moved forward by the token's length so that typing continues after the
            // inserted token.
            textBox.CaretIndex += textBox.SelectedText.Length;

            textBox.Focus();
        }

        /// <summary>
        /// Set by Loaded once the three AI model lists are built; with settings page caching
        /// enabled it stops later loads from rebuilding them.
        /// </summary>
        private bool _aiModelsViewBuilt = false;
    }
}
