/*
 * Runs the settings page. It guards keyboard, paste and text input on the page's text boxes, keeps
 * two masked client-secret boxes in step with hidden real text boxes, and checks the default
 * project folder when it is edited, left, picked or the page loads. On Loaded it rereads AI
 * provider keys and per-provider settings from the ini file at App.A4MIniPath into the shared
 * A4MAiData and SyviZaSettings_VM singletons, decrypting the keys, and then fills the provider
 * list; the provider dialog writes edits back to those same stores and saves the app ini file. On
 * Unloaded it pushes every bound text box to the view model, saves OAuth and app settings, and
 * records the current tab with the Navigator. Tab changes also feed the Navigator unless
 * SetIgnoreTabSelection has suppressed them until the dispatcher's next Loaded-priority pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Data;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SyviZa.Model;
using SyviZa.ViewModel;
using SyviZa.Tools;

namespace SyviZa.View
{
    public partial class SyviZaSettingsPage : Page
    {
        /// <summary>
        /// Main window view model passed to the constructor; used for message boxes, folder
        /// pickers, the session list state, the selected session and saving the app ini file.
        /// </summary>
        MainWindow_VM _mainWindow_VM;
        /// <summary>
        /// Settings view model passed to the constructor and set as the page's DataContext, so XAML
        /// bindings and the handlers here read and write the same object.
        /// </summary>
        SyviZaSettings_VM _syviZaSettings_VM;
        /// <summary>
        /// Snapshot of Microsoft365_AppOnlyMode taken on every Loaded; Unloaded compares the
        /// current value against it to decide whether the Microsoft dictionary and source OAuth
        /// tokens must be reloaded.
        /// </summary>
        bool _savMicrosoft365_AppOnlyMode;
        /// <summary>
        /// Starts true and is cleared only by the first Loaded that finds AI data. While it is
        /// true, Loaded chooses the start tab from the project folder check, so a load without AI
        /// data repeats that choice next time.
        /// </summary>
        public bool FirstSyviZaSettingsPageLoading { get; set; }
        /// <summary>
        /// Set when the whole masked secret is selected (focus, click, Select All) and cleared
        /// after each masked text change or Delete. The masked TextChanged handlers read it to
        /// treat the new text as a full replacement. One flag serves both the Google and the
        /// Microsoft masked box.
        /// </summary>
        private bool isTextFullySelected;
        /// <summary>
        /// While true, neither tab changes nor Unloaded add entries to the Navigator;
        /// SetIgnoreTabSelection sets it and a queued dispatcher callback clears it.
        /// </summary>
        private bool _ignoreTabSelection;

        public Dictionary<string, PasswordBox> PasswordBoxes { get; private set; }

        /// <summary>
        /// Binds the page to the settings view model and attaches routed command and paste handlers
        /// in code; FirstSyviZaSettingsPageLoading starts true so the first Loaded chooses the
        /// start tab.
        /// </summary>
        public SyviZaSettingsPage(MainWindow_VM mainWindow_VM, SyviZaSettings_VM syviZaSettings_VM)
        {
            InitializeComponent();

            _mainWindow_VM = mainWindow_VM;
            _syviZaSettings_VM = syviZaSettings_VM;
            this.DataContext = _syviZaSettings_VM;

            FirstSyviZaSettingsPageLoading = true;

            PasswordBoxes = new Dictionary<string, PasswordBox>();

            // The preview handler runs before the box's own command handling, so Copy is disabled
            // on the masked Google secret box, whose text is bullets after every edit.
            CommandManager.AddPreviewCanExecuteHandler(this.maskedTbxGoogleApiClientSecret, OnPreviewCanExecute);

            // Delete and Select All on the masked Google box are enabled from its current
            // selection and text; ExecutedDelete and ExecutedSelectAll below update
            // isTextFullySelected.
            CommandManager.AddCanExecuteHandler(this.maskedTbxGoogleApiClientSecret, CanExecuteDelete);
            CommandManager.AddCanExecuteHandler(this.maskedTbxGoogleApiClientSecret, CanExecuteSelectAll);

            // Pasting into the cache and temp folder boxes goes through
            // DefaultDataFolderPasteHandler, which strips refused path characters; the two counter
            // boxes accept only pastes that pass Validator.IsPositiveInteger.
            System.Windows.DataObject.AddPastingHandler(this.tbxCacheFolder, this.DefaultDataFolderPasteHandler);
            System.Windows.DataObject.AddPastingHandler(this.tbxTempFolder, this.DefaultDataFolderPasteHandler);
            System.Windows.DataObject.AddPastingHandler(this.tbxProjectNameCounter, this.NumericPasteHandler);
            System.Windows.DataObject.AddPastingHandler(this.tbxSessionNameCounter, this.NumericPasteHandler);
        }

        private void OnPreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only Copy is blocked; every other command keeps its normal can-execute handling.
            if (e.Command == ApplicationCommands.Copy)
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        private void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            // A sender that is not a TextBox, or an empty selection, leaves Delete disabled.
            var textBox = sender as TextBox;
            e.CanExecute = !string.IsNullOrEmpty(textBox?.SelectedText);
        }

        /// <summary>
        /// Clears the whole box, not just the selection. The Clear raises the masked TextChanged
        /// handler, which empties the real secret either way: with a full selection it copies the
        /// empty text, otherwise it removes every character starting at position 0.
        /// </summary>
        private void ExecutedDelete(object sender, ExecutedRoutedEventArgs e)
        {
            // Falls back to the masked Google box when the sender is not a TextBox.
            var textBox = sender as TextBox ?? this.maskedTbxGoogleApiClientSecret;
            textBox.Clear();
            isTextFullySelected = false;
        }

        private void CanExecuteSelectAll(object sender, CanExecuteRoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            // Select All needs some text; a non-TextBox sender or empty text disables it.
            e.CanExecute = !string.IsNullOrEmpty(textBox?.Text);
        }

        private void ExecutedSelectAll(object sender, ExecutedRoutedEventArgs e)
        {
            // Same fallback as ExecutedDelete; setting the flag makes the next typed text replace
            // the whole real secret.
            var textBox = sender as TextBox ?? this.maskedTbxGoogleApiClientSecret;
            textBox.SelectAll(); 
            isTextFullySelected = true;
        }

        /// <summary>
        /// After the folder picker returns, the path in the box is validated again so the error
        /// label matches the new choice.
        /// </summary>
        private void SelectDefaultProjectFolder_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectDefaultProjectFolder();
            CheckProjectFolderPath();
        }

        private void SelectCacheFolder_Click(object sender, RoutedEventArgs e)
        {
            // The flag tells the shared picker which of the two folders to set; the temp folder
            // handler below passes false.
            _mainWindow_VM.SelectCacheTempFolder(isCacheFolder: true);
        }

        private void SelectTempFolder_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectCacheTempFolder(isCacheFolder: false);
        }

        /// <summary>
        /// Characters refused in folder paths. Backslash and colon are absent from the class, so
        /// drive-qualified paths such as C:\Data can be typed.
        /// </summary>
        private string _invalidCharPatternInPath = @"[/*?""<>|]";

        /// <summary>
        /// Project name templates also refuse backslash and slash. '*' and ':' are not in the
        /// class; TextBoxProjectName_PreviewTextInput limits each of them to one occurrence
        /// instead.
        /// </summary>
        private string _invalidCharPatternInTemplateProjectName = @"[\\/?""<>|]";

        /// <summary>
        /// ':' is not in this class either; TextBoxSessionName_PreviewTextInput allows '?', ':' and
        /// '*' at most once each.
        /// </summary>
        private string _invalidCharPatternInTemplateSessionName = @"[\\/""<>|]"; // Note: the use of '?' and '*' is allowed

        /// <summary>
        /// Returns false for null input, otherwise true when no character of the path pattern
        /// occurs; used by the project folder box.
        /// </summary>
        private bool ValidateTextInput(string textInput)
        {
            if (textInput == null)
            {
                return false;
            }

            Match match = Regex.Match(textInput, _invalidCharPatternInPath);
            return !match.Success;
        }

        /// <summary>
        /// Each typed chunk is checked on its own, not the full text. A match shows a warning and
        /// marks the input handled, so the character never reaches the box.
        /// </summary>
        private void TbxProjectFolder_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!ValidateTextInput(e.Text))
            {
                _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgInvalidCharactersInPath_1"] + App.Localized["msgInvalidCharactersInProjectPath"], "Error", MessageBoxDlgButtons.OK,
                   System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false, null);
                
                e.Handled = true;
            }
        }

        private void HlkStrictBehavior_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help topic for the strict behavior option by its topic id.
            HelpProvider.ShowHelpTopicId("194");
        }

        /// <summary>
        /// Backing list for lstProviders. PopulateProvidersList replaces this instance with a
        /// sorted copy, so the field and the ListBox always refer to the newest collection, which
        /// ShowApiKeyDialog changes in place.
        /// </summary>
        private ObservableCollection<ProviderItem> _providerItems = new ObservableCollection<ProviderItem>();

        #region POPULATE PROVIDERS LIST
        /// <summary>
        /// Rebuilds the provider rows from A4MAiData.ApiKeyDictionary, deciding for each whether it
        /// is configured, and binds the sorted result to lstProviders. Loaded calls it on the first
        /// load and again after every ini reread.
        /// </summary>
        public void PopulateProvidersList()
        {
            _providerItems.Clear();
            // Stays false when the dictionary is empty or every display name is empty; that case
            // adds the placeholder row below.
            var providerKeysFound = false;

            // Get the ApiKeyDictionary from A4MAiData
            var aiData = SyviZa.ViewModel.A4MAiData.Get();
            var apiKeyDictionary = aiData.ApiKeyDictionary;

            // Add providers from A4MAiData dictionary
            foreach (var entry in apiKeyDictionary)
            {
                var providerKey = entry.Key;  // Lowercase key like "openai"
                var providerDisplayName = entry.Value.Item1; // Display name like "OpenAI"

                // Entries without a display name are skipped and get no row.
                if (!string.IsNullOrEmpty(providerDisplayName))
                {
                    providerKeysFound = true;

                    // Use the proper IsProviderConfigured method which checks credentials in the correct dictionaries
                    var isConfigured = aiData.IsProviderConfigured(providerKey);

                    // Check if provider requires service accounts
                    var providerInfo = aiData.GetProviderInfo(providerKey);
                    // Null provider info counts as not needing a service account.
                    var requiresServiceAccount = providerInfo?.RequiresServiceAccount == true;

                    // Check ProviderPasswords for RequiresApiKey=false providers
                    SyviZaSettings_VM viewModel = SyviZa.ViewModel.SyviZaSettings_VM.Get();
                    // A provider that A4MAiData does not report as configured and that needs no
                    // service account still counts as configured when ProviderPasswords holds a
                    // non-empty value under its key, such as the '(Available)' marker or a
                    // decrypted key that Loaded stored there.
                    if (!isConfigured && !requiresServiceAccount)
                    {
                        if (viewModel?.ProviderPasswords != null &&
                            viewModel.ProviderPasswords.ContainsKey(providerKey) &&
                            !string.IsNullOrEmpty(viewModel.ProviderPasswords[providerKey]))
                        {
                            isConfigured = true;
                        }
                    }

                    // HasApiKey and IsConfigured are given the same value here and in
                    // ShowApiKeyDialog.
                    _providerItems.Add(new ProviderItem
                    {
                        CC_providerName = providerDisplayName,
                        LC_providerName = providerKey,
                        HasApiKey = isConfigured,
                        IsConfigured = isConfigured
                    });
                }
            }

            // The placeholder has an empty key and IsEmptyPlaceholder set, so Enter, double-click
            // and the Set Key button all ignore it.
            if (!providerKeysFound)
            {
                _providerItems.Add(new ProviderItem
                {
                    CC_providerName = "(None)",
                    LC_providerName = "",
                    HasApiKey = false,
                    IsConfigured = false,
                    IsEmptyPlaceholder = true
                });
            }

            // A new collection sorted by display name, ignoring case, replaces the old one, so
            // 'beta' comes before 'Gamma'; the ListBox is then pointed at it.
            _providerItems = new ObservableCollection<ProviderItem>(_providerItems.OrderBy(p => p.CC_providerName, StringComparer.OrdinalIgnoreCase));
            lstProviders.ItemsSource = _providerItems;
            lstProviders.SelectionChanged += LstProviders_SelectionChanged;
            // Recomputed here as well as on selection changes, so the button matches the freshly
            // bound list.
            UpdateSetKeyButtonState();
        }

        /// <summary>
        /// Enter opens the key dialog for the selected provider. The main window is dimmed to half
        /// opacity while the modal dialog is shown and restored once it returns.
        /// </summary>
        private void LstProviders_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var selectedItem = lstProviders.SelectedItem as ProviderItem;
                if (selectedItem != null && !selectedItem.IsEmptyPlaceholder)
                {
                    _mainWindow_VM.MainWindow.Opacity = (double)0.5;
                    ShowApiKeyDialog(selectedItem);
                    _mainWindow_VM.MainWindow.Opacity = 1;

                    // Enter is marked handled only when a dialog opened, so on the placeholder or
                    // with no selection it keeps its normal routing.
                    e.Handled = true;
                }
            }
        }

        private void LstProviders_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Same rule as Enter: a double-click on the placeholder or with nothing selected does
            // nothing.
            var selectedItem = lstProviders.SelectedItem as ProviderItem;
            if (selectedItem != null && !selectedItem.IsEmptyPlaceholder)
            {
                _mainWindow_VM.MainWindow.Opacity = 0.5;
                ShowApiKeyDialog(selectedItem);
                _mainWindow_VM.MainWindow.Opacity = 1;
            }
        }

        private void LstProviders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSetKeyButtonState();
        }

        private void UpdateSetKeyButtonState()
        {
            // Set Key is enabled only while a real provider, not the placeholder, is selected.
            var selectedItem = lstProviders.SelectedItem as ProviderItem;
            if (selectedItem != null)
            {
                btnSetApiKey.IsEnabled = !selectedItem.IsEmptyPlaceholder;
            }
            else
            {
                btnSetApiKey.IsEnabled = false;
            }
        }

        private void SetApiKey_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled for the placeholder, but the check is repeated before the
            // dialog opens.
            var selectedItem = lstProviders.SelectedItem as ProviderItem;
            if (selectedItem != null && !selectedItem.IsEmptyPlaceholder)
            {
                _mainWindow_VM.MainWindow.Opacity = 0.5;
                ShowApiKeyDialog(selectedItem);
                _mainWindow_VM.MainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Fills ApiKeyDlg with the provider's stored key and settings and shows it modally. On OK
        /// it commits the key to the pending and actual password maps, writes the required fields
        /// to the A4MAiData dictionaries, saves the app ini file and updates the row. Cancel
        /// changes nothing.
        /// </summary>
        private void ShowApiKeyDialog(ProviderItem provider)
        {
            var providerKey = provider.LC_providerName; // Already lowercase
            var displayName = provider.CC_providerName;

            var aiData = SyviZa.ViewModel.A4MAiData.Get();
            // providerInfo may be null; the dialog receives it as is, and the save steps below
            // then skip every provider-specific field.
            var providerInfo = aiData.GetProviderInfo(providerKey);

            // Create dialog with provider metadata
            var dialog = new ApiKeyDlg(displayName, providerInfo);

            // Load current API key
            var currentSettings = SyviZa.ViewModel.SyviZaSettings_VM.Get();
            // The key comes from ProviderPasswords, which Loaded fills with decrypted values, so
            // the dialog shows the plain key rather than the encrypted ini entry.
            if (currentSettings?.ProviderPasswords != null && currentSettings.ProviderPasswords.ContainsKey(providerKey))
            {
                dialog.ApiKey = currentSettings.ProviderPasswords[providerKey];
            }

            // Load endpoint if exists
            if (aiData.EndpointDictionary.TryGetValue(providerKey, out string storedEndpoint))
            {
                // An empty stored value is not pushed, leaving the dialog property as the dialog
                // set it. The same applies to region, project id, resource name, deployment name
                // and key file below.
                if (!string.IsNullOrEmpty(storedEndpoint))
                    dialog.Endpoint = storedEndpoint;
            }

            // Load region if exists
            if (aiData.RegionDictionary.TryGetValue(providerKey, out string storedRegion))
            {
                if (!string.IsNullOrEmpty(storedRegion))
                    dialog.Region = storedRegion;
            }

            // Load ProjectId if exists
            if (aiData.ProjectIdDictionary.TryGetValue(providerKey, out string storedProjectId))
            {
                if (!string.IsNullOrEmpty(storedProjectId))
                    dialog.ProjectId = storedProjectId;
            }

            // Load Resource Name if exists
            if (aiData.ResourceNameDictionary.TryGetValue(providerKey, out string storedResourceName))
            {
                if (!string.IsNullOrEmpty(storedResourceName))
                    dialog.ResourceName = storedResourceName;
            }

            // Load Deployment Name if exists
            if (aiData.DeploymentNameDictionary.TryGetValue(providerKey, out string storedDeploymentName))
            {
                if (!string.IsNullOrEmpty(storedDeploymentName))
                    dialog.DeploymentName = storedDeploymentName;
            }

            // Load Key File path if exists
            if (aiData.KeyFileDictionary.TryGetValue(providerKey, out string storedKeyFile))
            {
                if (!string.IsNullOrEmpty(storedKeyFile))
                    dialog.KeyFilePath = storedKeyFile;
            }

            // Load Context Length if exists
            if (aiData.ContextLengthDictionary.TryGetValue(providerKey, out int storedContextLength))
            {
                // Context length is an int and is loaded with no emptiness check.
                dialog.ContextLength = storedContextLength;
            }

            // Show dialog
            if (dialog.ShowDialog() == true)
            {
                // Store in pending state
                if (currentSettings?.pendingProviderPasswords != null)
                {
                    // The edit is staged in pendingProviderPasswords first, keyed by the lowercase
                    // provider key.
                    currentSettings.pendingProviderPasswords[providerKey] = dialog.ApiKey;
                }

                // Copy from pending to actual
                List<string> listPendingKeys = [.. SyviZa.ViewModel.SyviZaSettings_VM.Get().pendingProviderPasswords.Keys];
                // Every pending entry, not only this provider's, is copied into ProviderPasswords,
                // so edits staged earlier are committed at the same time.
                for (int i = 0; i < listPendingKeys.Count; i++)
                {
                    string key = listPendingKeys[i];
                    string pendingKey = SyviZa.ViewModel.SyviZaSettings_VM.Get().pendingProviderPasswords[key];
                    SyviZa.ViewModel.SyviZaSettings_VM.Get().ProviderPasswords[key] = pendingKey;
                }

                // Also save provider-specific settings to A4MAiData dictionaries
                if (providerInfo != null)
                {
                    // A field is stored only when the provider requires it and the dialog value is
                    // non-empty; emptying a field in the dialog leaves the previous dictionary
                    // value in place.
                    if (providerInfo.RequiresEndpoint && !string.IsNullOrEmpty(dialog.Endpoint))
                    {
                        aiData.EndpointDictionary[providerKey] = dialog.Endpoint;
                    }

                    if (providerInfo.RequiresRegion && !string.IsNullOrEmpty(dialog.Region))
                    {
                        aiData.RegionDictionary[providerKey] = dialog.Region;
                    }

                    if (providerInfo.RequiresProjectId && !string.IsNullOrEmpty(dialog.ProjectId))
                    {
                        aiData.ProjectIdDictionary[providerKey] = dialog.ProjectId;
                    }

                    if (providerInfo.RequiresResourceName && !string.IsNullOrEmpty(dialog.ResourceName))
                    {
                        aiData.ResourceNameDictionary[providerKey] = dialog.ResourceName;
                    }

                    if (providerInfo.RequiresDeploymentName && !string.IsNullOrEmpty(dialog.DeploymentName))
                    {
                        aiData.DeploymentNameDictionary[providerKey] = dialog.DeploymentName;
                    }

                    if (providerInfo.RequiresServiceAccount && !string.IsNullOrEmpty(dialog.KeyFilePath))
                    {
                        aiData.KeyFileDictionary[providerKey] = dialog.KeyFilePath;
                    }

                    // Context length is the one field that is removed when the dialog returns no
                    // value, so clearing it in the dialog does reach the dictionary.
                    if (providerInfo.RequiresContextLength)
                    {
                        if (dialog.ContextLength.HasValue)
                        {
                            aiData.ContextLengthDictionary[providerKey] = dialog.ContextLength.Value;
                        }
                        else
                        {
                            aiData.ContextLengthDictionary.Remove(providerKey);
                        }
                    }
                }

                // Save the AI settings immediately
                _mainWindow_VM.SaveAppIniFile();

                // Update provider item to show configuration status
                var isNowConfigured = false;
                // The configured state is derived again from the dialog: service-account providers
                // need a key file path, providers with RequiresApiKey false need ApiKey to be
                // exactly '(Available)', and all others need any non-empty key. With null
                // providerInfo the last rule applies.
                if (providerInfo != null && providerInfo.RequiresServiceAccount)
                {
                    // For providers requiring service accounts, check KeyFilePath
                    isNowConfigured = !string.IsNullOrEmpty(dialog.KeyFilePath);
                }
                else if (providerInfo != null && !providerInfo.RequiresApiKey)
                {
                    // Marker is "(Available)"
                    isNowConfigured = dialog.ApiKey == "(Available)";
                }
                else
                {
                    isNowConfigured = !string.IsNullOrEmpty(dialog.ApiKey);
                }

                // ProviderItem setters raise no PropertyChanged, so Items.Refresh is needed for
                // the row to show the new check mark.
                provider.HasApiKey = isNowConfigured;
                provider.IsConfigured = isNowConfigured;
                lstProviders.Items.Refresh();
            }
        }

        #endregion

        /// <summary>
        /// Runs each time the page is shown. It snapshots the app-only mode, hides the session list
        /// after remembering its state, validates the project folder, picks the tab to focus, and
        /// rereads AI keys and provider settings from the ini file.
        /// </summary>
        private void SyviZaSettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            _savMicrosoft365_AppOnlyMode = _syviZaSettings_VM.Microsoft365_AppOnlyMode;
            _mainWindow_VM.SetSelectedPage("SyviZaSettingsPage");
            // When App.OnUsbKey is set, the project folder picker link and the text box are
            // disabled.
            hlkSelectDefaultProjectFolder.IsEnabled = !App.OnUsbKey;
            tbxProjectFolder.IsEnabled = !App.OnUsbKey;

            // The open state is saved before the list is hidden so Unloaded can restore it.
            _mainWindow_VM.SavSessionListIsOpen = _mainWindow_VM.SessionListIsOpen;
            _mainWindow_VM.ShowSessionList(false, true, false);

            DirectoryError directoryError = CheckProjectFolderPath();

            // On a first load, any nonzero DirectoryError opens the tab at index 1 with the folder
            // box focused; otherwise tab 0 is selected and focused. Later loads only focus
            // whichever tab is already selected.
            if (FirstSyviZaSettingsPageLoading)
            {
                if (directoryError != 0)
                {
                    tbcSyviZaSettingsPage.SelectedIndex = 1;
                    tbxProjectFolder.Focus();
                }
                else
                {
                    tbcSyviZaSettingsPage.SelectedIndex = 0;
                    (tbcSyviZaSettingsPage.SelectedItem as TabItem)?.Focus();
                }
            }
            else
            {
                (tbcSyviZaSettingsPage.SelectedItem as TabItem)?.Focus();
            }

            // Populate AI providers list when Settings page loads
            var aiData = SyviZa.ViewModel.A4MAiData.Get();
            // The AI section runs only when A4MAiData is loaded or already holds provider keys.
            if (aiData.IsLoaded || aiData.ApiKeyDictionary.Count > 0)
            {
                // The first time, the list is built from the data already in memory, then rebuilt
                // after the ini reread at the end of the try block.
                if (FirstSyviZaSettingsPageLoading)
                {
                    FirstSyviZaSettingsPageLoading = false;
                    PopulateProvidersList();
                }

                // Any exception from the ini reads or decryption is swallowed; whatever was stored
                // before it stays, and the final list rebuild is skipped.
                try
                {
                    // Load API keys
                    var apiKeyDictionary = new Dictionary<string, (string, string)>(aiData.ApiKeyDictionary);
                    // The key dictionary starts as a copy of ApiKeyDictionary, and after reading
                    // the "AiApiKeys" section each value's Item2 is treated as the encrypted key.
                    IniFileReader iniFileReader = new IniFileReader(App.A4MIniPath);
                    iniFileReader.ReadAiApiKeysAndValues("AiApiKeys", apiKeyDictionary);

                    // Endpoints are read into an empty dictionary, unlike the later sections,
                    // which are seeded with each known provider key before reading.
                    var endpointDictionary = new Dictionary<string, (string, string)>();
                    iniFileReader.ReadAiApiKeysAndValues("AiApiEndpoints", endpointDictionary);

                    // Cache encrypted API keys in ApiKeyDictionary for PopulateProvidersList
                    foreach (var apiKeyKVA in apiKeyDictionary)
                    {
                        // Stays empty when the ini entry is empty or decryption fails, and that
                        // empty value is still written to ProviderPasswords.
                        var decryptedKey = string.Empty;
                        var lowercaseKey = apiKeyKVA.Key;
                        (string displayName, string encryptedKeyEntry) = apiKeyKVA.Value;

                        // Only providers already present in A4MAiData are processed; other ini
                        // entries are ignored.
                        if (aiData.ApiKeyDictionary.ContainsKey(lowercaseKey))
                        {
                            // The lowercased display name is the key used for the cache,
                            // ProviderPasswords and ApiKeyDictionary below; display name 'Alpha'
                            // gives 'alpha'.
                            var providerDisplayName = displayName.ToLower();
                            var currentSettings = SyviZa.ViewModel.SyviZaSettings_VM.Get();

                            // The '(Available)' marker is stored unencrypted and is passed through
                            // unchanged.
                            if (encryptedKeyEntry == "(Available)")
                            {
                                decryptedKey = "(Available)";
                            }
                            else if (!string.IsNullOrEmpty(encryptedKeyEntry))
                            {
                                // Try cache first
                                if (App.SettingsPageCachingEnabled
                                    && aiData.LastEncryptedKeyCache.TryGetValue(providerDisplayName, out string previousEncrypted)
                                    && previousEncrypted == encryptedKeyEntry
                                    && currentSettings?.ProviderPasswords != null
                                    && currentSettings.ProviderPasswords.TryGetValue(providerDisplayName, out string cachedDecrypted)
                                    && !string.IsNullOrEmpty(cachedDecrypted))
                                {
                                    // Decryption is skipped only when caching is enabled, the
                                    // remembered encrypted entry equals the ini value exactly, and
                                    // a non-empty decrypted key is already in ProviderPasswords;
                                    // any mismatch falls through to decrypting.
                                    decryptedKey = cachedDecrypted;
                                }
                                else
                                {
                                    // Decrypt
                                    StringEncryptDecryptArgs args = A4MQueryConsoleModel.Get().StringEncryptDecrypt(encrypt: false, encryptedKeyEntry);
                                    // A nonzero ErrorCode leaves decryptedKey empty and does not
                                    // update the cache.
                                    if (args.ErrorCode == 0)
                                    {
                                        decryptedKey = args.Result;
                                        if (App.SettingsPageCachingEnabled)
                                        {
                                            // The encrypted form is remembered so that the next
                                            // load with an unchanged ini entry can reuse the
                                            // decrypted key.
                                            aiData.LastEncryptedKeyCache[providerDisplayName] = encryptedKeyEntry;
                                        }
                                    }
                                }
                            }

                            // Store in ProviderPasswords
                            if (currentSettings?.ProviderPasswords != null)
                            {
                                // ProviderPasswords ends up holding plain keys for the dialog and
                                // PopulateProvidersList, while ApiKeyDictionary keeps the
                                // encrypted form.
                                currentSettings.ProviderPasswords[providerDisplayName] = decryptedKey;
                            }

                            // Update ApiKeyDictionary (stays lowercase)
                            var tuple = aiData.ApiKeyDictionary[providerDisplayName];
                            // Only Item2 changes; the display name in Item1 is kept.
                            aiData.ApiKeyDictionary[providerDisplayName] = (tuple.Item1, encryptedKeyEntry);
                        }
                    }

                    // Load Endpoints
                    foreach (var kvp in endpointDictionary)
                    {
                        var providerKey = kvp.Key;
                        var encryptedEndpoint = kvp.Value.Item2;
                        // Endpoint values are stored as read, without decryption; an empty value
                        // never clears an existing entry.
                        if (!string.IsNullOrEmpty(encryptedEndpoint))
                        {
                            aiData.EndpointDictionary[providerKey] = encryptedEndpoint;
                        }
                    }

                    // Load Regions
                    var regionDictionary = new Dictionary<string, (string, string)>();
                    // Each known provider key is seeded with its display name and an empty value
                    // before the section is read; afterwards only non-empty values are copied into
                    // A4MAiData, so existing entries are never cleared.
                    foreach (var key in aiData.ApiKeyDictionary)
                    {
                        regionDictionary[key.Key] = (key.Value.Item1, "");
                    }
                    iniFileReader.ReadAiApiKeysAndValues("AiProviderRegions", regionDictionary);
                    foreach (var kvp in regionDictionary)
                    {
                        var providerKey = kvp.Key;
                        var region = kvp.Value.Item2;
                        if (!string.IsNullOrEmpty(region))
                        {
                            aiData.RegionDictionary[providerKey] = region;
                        }
                    }

                    // Load Project IDs
                    var projectIdDictionary = new Dictionary<string, (string, string)>();
                    // Project ids follow the same seed, read and non-empty copy steps as regions.
                    foreach (var key in aiData.ApiKeyDictionary)
                    {
                        projectIdDictionary[key.Key] = (key.Value.Item1, "");
                    }
                    iniFileReader.ReadAiApiKeysAndValues("AiProviderProjectIDs", projectIdDictionary);
                    foreach (var kvp in projectIdDictionary)
                    {
                        var providerKey = kvp.Key;
                        var projectId = kvp.Value.Item2;
                        if (!string.IsNullOrEmpty(projectId))
                        {
                            aiData.ProjectIdDictionary[providerKey] = projectId;
                        }
                    }

                    // Load Resource Names
                    var resourceNameDictionary = new Dictionary<string, (string, string)>();
                    // Resource names follow the same seed, read and non-empty copy steps.
                    foreach (var key in aiData.ApiKeyDictionary)
                    {
                        resourceNameDictionary[key.Key] = (key.Value.Item1, "");
                    }
                    iniFileReader.ReadAiApiKeysAndValues("AiProviderResourceNames", resourceNameDictionary);
                    foreach (var kvp in resourceNameDictionary)
                    {
                        var providerKey = kvp.Key;
                        var resourceName = kvp.Value.Item2;
                        if (!string.IsNullOrEmpty(resourceName))
                        {
                            aiData.ResourceNameDictionary[providerKey] = resourceName;
                        }
                    }

                    // Load Deployment Names
                    var deploymentNameDictionary = new Dictionary<string, (string, string)>();
                    // Deployment names follow the same seed, read and non-empty copy steps.
                    foreach (var key in aiData.ApiKeyDictionary)
                    {
                        deploymentNameDictionary[key.Key] = (key.Value.Item1, "");
                    }
                    iniFileReader.ReadAiApiKeysAndValues("AiProviderDeploymentNames", deploymentNameDictionary);
                    foreach (var kvp in deploymentNameDictionary)
                    {
                        var providerKey = kvp.Key;
                        var deploymentName = kvp.Value.Item2;
                        if (!string.IsNullOrEmpty(deploymentName))
                        {
                            aiData.DeploymentNameDictionary[providerKey] = deploymentName;
                        }
                    }

                    // Load Key Files
                    var keyFileDictionary = new Dictionary<string, (string, string)>();
                    // Key file paths follow the same steps; PopulateProvidersList reads the result
                    // when it marks service-account providers.
                    foreach (var key in aiData.ApiKeyDictionary)
                    {
                        keyFileDictionary[key.Key] = (key.Value.Item1, "");
                    }
                    iniFileReader.ReadAiApiKeysAndValues("AiKeyFiles", keyFileDictionary);
                    foreach (var kvp in keyFileDictionary)
                    {
                        var providerKey = kvp.Key;
                        var keyFilePath = kvp.Value.Item2;
                        if (!string.IsNullOrEmpty(keyFilePath))
                        {
                            aiData.KeyFileDictionary[providerKey] = keyFilePath;
                        }
                    }

                    // Refresh UI after loading settings
                    PopulateProvidersList();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// First pushes the typed values to the view model, however the page is left.
        /// Records the current tab for navigation unless that is suppressed, restores the session
        /// list and saves settings. If the Microsoft 365 app-only mode changed while the page was
        /// open, the Microsoft dictionary and source OAuth tokens are reloaded.
        /// </summary>
        private void SyviZaSettingsPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // UpdateBoundSources also writes the Google and Microsoft OAuth ini files and may
            // reload the source mail format dictionary.
            UpdateBoundSources();

            if (!_ignoreTabSelection && Navigator.Get().AllowAddingPage)
            {
                // The null argument and tab index have the same form as the calls in
                // tbcSyviZaSettingsPage_SelectionChanged.
                Navigator.Get().Add(this, null, tbcSyviZaSettingsPage.SelectedIndex);
            }

            // Restores the session list open state saved by Loaded.
            _mainWindow_VM.ShowSessionList(_mainWindow_VM.SavSessionListIsOpen, true, false);

            _mainWindow_VM.SaveAppIniFile();

            // The comparison is against the Loaded snapshot, so switching the mode and back while
            // the page is open triggers no reload.
            if (_savMicrosoft365_AppOnlyMode != _syviZaSettings_VM.Microsoft365_AppOnlyMode)
            {
                _mainWindow_VM.A4MFileManager.LoadMicrosoftV6Dictionary();
                _mainWindow_VM.ReloadSourceOAuthTokens();
            }
        }

        private void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A triple click selects the whole text; single and double clicks keep the default
            // behavior.
            if (e.ClickCount == 3)
            {
                (sender as TextBox)!.SelectAll();
            }
        }

        /// <summary>
        /// Overload that takes the pattern as an argument; same null rule as the single-argument
        /// version.
        /// </summary>
        private bool ValidateTextInput(string textInput, string invalidCharPattern)
        {
            if (textInput == null)
            {
                return false;
            }

            Match match = Regex.Match(textInput, invalidCharPattern);
            return !match.Success;
        }

        private void TextBoxProjectName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Counts are taken on the current text plus the typed text, so a second ':' or '*' is
            // refused: text 'A*' plus '*' holds two stars and is blocked. Other characters are
            // then checked against the project name pattern.
            if ((this.tbxProjectName.Text + e.Text).Count(c => c == ':') > 1
                || (this.tbxProjectName.Text + e.Text).Count(c => c == '*') > 1)
            {
                // A missing localized message is shown as empty text.
                _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgSpecialCharactersInTemplateName"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK,
                   System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false, null);

                e.Handled = true;
            }
            else if (!ValidateTextInput(e.Text, _invalidCharPatternInTemplateProjectName))
                {
                    _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgInvalidCharactersInProjectTemplateName_1"] + App.Localized["msgInvalidCharactersInProjectTemplateName_2"], App.SyviZa, MessageBoxDlgButtons.OK,
                       System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false, null);

                    e.Handled = true;
                }
        }
        
        private void TextBoxSessionName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Session templates allow one each of '?', ':' and '*', counted the same way: 'S?'
            // plus '?' is refused.
            if ((this.tbxSessionName.Text + e.Text).Count(c => c == '?') > 1
                || (this.tbxSessionName.Text + e.Text).Count(c => c == ':') > 1
                || (this.tbxSessionName.Text + e.Text).Count(c => c == '*') > 1)
            {
                _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgSpecialCharactersInTemplateName"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK,
                   System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false, null);

                e.Handled = true;
            }
            else if (!ValidateTextInput(e.Text, _invalidCharPatternInTemplateSessionName))
            {
                _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgInvalidCharactersInSessionTemplateName_1"] + App.Localized["msgInvalidCharactersInSessionTemplateName_2"], App.SyviZa, MessageBoxDlgButtons.OK,
                   System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false, null);

                e.Handled = true;
            }
        }

        private void textboxSelectFolder_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!ValidateTextInput(e.Text, _invalidCharPatternInPath))
            {
                _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgInvalidCharactersInPath_1"] + _invalidCharPatternInPath.Substring(1, _invalidCharPatternInPath.Length - 2), "Error", MessageBoxDlgButtons.OK,
                   System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false, null);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Strips invalid path characters from pasted text and inserts the remainder itself, then
        /// cancels the original paste. If the pasted text is already valid, the default paste
        /// proceeds. The selected span is cut out first, and the cleaned text goes in where it started.
        /// For example, pasting "C:\a*b" gives "C:\ab".
        /// </summary>
        private void DefaultDataFolderPasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Data without a string form is left to the default paste.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
                if (!ValidateTextInput(text, _invalidCharPatternInPath))
                {
                    Regex regex = new Regex(_invalidCharPatternInPath);
                    string validatedString = regex.Replace(text, String.Empty);

                    // Falls back to the cache folder box when the sender is not a TextBox.
                    TextBox textBox = sender as TextBox ?? tbxCacheFolder;
                    int selectionStart = textBox.SelectionStart;
                    int selectionLength = textBox.SelectionLength;
                    // Example: text 'C:\old' with 'old' selected (start 3, length 3) and 'n*ew'
                    // pasted. tempString is 'C:\', the cleaned 'new' goes in at 3, giving 'C:\new'
                    // with the caret at 6.
                    int caretIndex = selectionStart;
                    string tempString = textBox.Text.Substring(0, selectionStart);
                    tempString += textBox.Text.Substring(selectionStart + selectionLength);
                    // The start of the removed selection is used as the insertion point in the
                    // shortened text.
                    string newString = tempString.Substring(0, caretIndex)
                                         + validatedString;
                    newString += tempString.Substring(caretIndex);
                    textBox.Text = newString;
                    textBox.CaretIndex = caretIndex + validatedString.Length;
                    // Cancelling stops the original, unfiltered text from being inserted as well.
                    e.CancelCommand();
                }
            }
        }

        /// <summary>
        /// Tries to create a missing cache folder when the box loses focus. If creation throws, the
        /// box is emptied and the cache root is reset to empty while the view model's temp folder
        /// is kept. An empty box also ends there, because creating an empty path throws.
        /// </summary>
        private void tbxCacheFolder_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(tbxCacheFolder.Text))
            {
                try
                {
                    Directory.CreateDirectory(tbxCacheFolder.Text);
                }
                catch (Exception)
                {
                    tbxCacheFolder.Text = "";
                    A4MQueryConsoleModel.Get().SetCacheTempRoot("", _syviZaSettings_VM.TempFolder, true);
                    e.Handled = false;
                }
            } 
        }

        /// <summary>
        /// Mirror of the cache folder handler: on failure the temp root is reset to empty and the
        /// view model's cache folder is kept.
        /// </summary>
        private void tbxTempFolder_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(tbxTempFolder.Text))
            {
                try
                {
                    Directory.CreateDirectory(tbxTempFolder.Text);
                }
                catch (Exception)
                {
                    tbxTempFolder.Text = "";
                    A4MQueryConsoleModel.Get().SetCacheTempRoot(_syviZaSettings_VM.CacheFolder, "", true);
                    e.Handled = false;
                }
            }
        }

        private void TbxProjectFolder_LostFocus(object sender, RoutedEventArgs e)
        {
            // Validates on leaving the box; this also restores the default path when the box was
            // left empty.
            CheckProjectFolderPath();
        }

        /// <summary>
        /// Clears the message and hides the label; CheckProjectFolderPath calls it first so a
        /// corrected path loses its old error.
        /// </summary>
        private void _RemoveFolderPathErrorDescription()
        {
            _syviZaSettings_VM.DefaultProjectFolderErrorDescription = "";
            lblDefaultProjectFolderErrorDescription.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Validates tbxProjectFolder and shows a message for an invalid path, an inaccessible
        /// drive or an inaccessible path; any other result leaves the label hidden. An empty box is
        /// first refilled with App.ProjectsFolderPath. Loaded uses the returned value to pick the
        /// start tab.
        /// </summary>
        public DirectoryError CheckProjectFolderPath()
        {
            _RemoveFolderPathErrorDescription();

            if (tbxProjectFolder.Text == "")
            {
                // Setting Text here raises TextChanged, whose handler validates the new path
                // before this call continues.
                tbxProjectFolder.Text = App.ProjectsFolderPath;
            }

            DirectoryError folderPathError = Validator.CheckIfDirectoryIsFullyAccessible(tbxProjectFolder.Text);

            if (folderPathError == DirectoryError.Invalid)
            {
                _syviZaSettings_VM.DefaultProjectFolderErrorDescription = "This path is not valid";
                lblDefaultProjectFolderErrorDescription.Visibility = Visibility.Visible;
            }
            else if (folderPathError == DirectoryError.DriveInaccessible)
            {
                _syviZaSettings_VM.DefaultProjectFolderErrorDescription = "This drive is inaccessible";
                lblDefaultProjectFolderErrorDescription.Visibility = Visibility.Visible;
            }
            else if (folderPathError == DirectoryError.Inaccessible)
            {
                _syviZaSettings_VM.DefaultProjectFolderErrorDescription = "This path is inaccessible";
                lblDefaultProjectFolderErrorDescription.Visibility = Visibility.Visible;
            }

            return folderPathError;
        }

        private void TbxProjectFolder_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Leading and trailing spaces are removed on every change, so 'C:\Data ' becomes
            // 'C:\Data'. An emptied box is not validated here; the default path comes back on
            // LostFocus, on Loaded or after a folder pick.
            tbxProjectFolder.Text = tbxProjectFolder.Text.Trim();
            if (!String.IsNullOrEmpty(tbxProjectFolder.Text))
            {
                CheckProjectFolderPath();
            }
        }

        private void TbxProjectNameCounter_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Each typed chunk must pass Validator.IsPositiveInteger on its own; the existing text
            // is not considered.
            e.Handled = !Validator.IsPositiveInteger(e.Text);
        }

        private void TbxSessionNameCounter_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !Validator.IsPositiveInteger(e.Text);
        }

        /// <summary>
        /// Checking this option forces MaxConcurrentSessions to 1; Unchecked restores
        /// SavMaxConcurrentSessions.
        /// </summary>
        private void RbtnBatesNumberingScope_Checked(object sender, RoutedEventArgs e)
        {
            SyviZaSettings_VM.Get().MaxConcurrentSessions = 1;
        }

        private void RbtnBatesNumberingScope_Unchecked(object sender, RoutedEventArgs e)
        {
            SyviZaSettings_VM.Get().MaxConcurrentSessions = SyviZaSettings_VM.Get().SavMaxConcurrentSessions;
        }

        /// <summary>
        /// The chosen value is recorded only while IsSessionBatesNumberingScope is true; this is
        /// the value the Unchecked handler restores.
        /// </summary>
        private void CbxMaxConcurrentSessions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SyviZaSettings_VM.Get().IsSessionBatesNumberingScope)
            {
                _syviZaSettings_VM.SavMaxConcurrentSessions = _syviZaSettings_VM.MaxConcurrentSessions;
            }
        }

        /// <summary>
        /// A paste is accepted only when it is string data forming a positive integer; data without
        /// a string form is refused too.
        /// </summary>
        private void NumericPasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                if (!Validator.IsPositiveInteger(e.DataObject.GetData(typeof(string)) as string))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void ChbxProcessOnlyEmails_Click(object sender, RoutedEventArgs e)
        {
            // Toggling the emails-only option rebuilds the MAPI source folder trees of the current
            // project.
            _mainWindow_VM.Project.ReloadMapiSourceFolderTrees();
        }

        private void SelectPython32DllFolder_Click(object sender, RoutedEventArgs e)
        {
            // Passes the box text and false for the 32-bit folder; the 64-bit handler below passes
            // true.
            _mainWindow_VM.SelectPythonDLLFolder(tbxPython32DllFolder.Text, false);
        }

        private void SelectPython64DllFolder_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectPythonDLLFolder(tbxPython64DllFolder.Text, true);
        }

        private void TbxGoogleApiClientID_LostFocus(object sender, RoutedEventArgs e)
        {
            // Pushes the ID to the view model as soon as the box loses focus; UpdateBoundSources
            // pushes it again on Unloaded.
            tbxGoogleApiClientID.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void TbxMicrosoftApiClientID_LostFocus(object sender, RoutedEventArgs e)
        {
            tbxMicrosoftApiClientID.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void TbxGoogleApiClientSecret_LostFocus(object sender, RoutedEventArgs e)
        {
            // The hidden real box is pushed, not the masked one, because only the real box holds
            // the secret characters.
            realTbxGoogleApiClientSecret.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void TbxMicrosoftApiClientSecret_LostFocus(object sender, RoutedEventArgs e)
        {
            realTbxMicrosoftApiClientSecret.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void TbxGoogleApiRedirectUrl_LostFocus(object sender, RoutedEventArgs e)
        {
            tbxGoogleApiRedirectUrl.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void TbxMicrosoftApiRedirectUrl_LostFocus(object sender, RoutedEventArgs e)
        {
            tbxMicrosoftApiRedirectUrl.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void TbxMicrosoftApiTenantID_LostFocus(object sender, RoutedEventArgs e)
        {
            tbxMicrosoftApiTenantID.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        /// <summary>
        /// Keeps the caret at the end of the masked box, because the TextChanged sync assumes new
        /// characters are appended there. Arrow, Home, End and page keys are swallowed, and every
        /// Ctrl shortcut except Ctrl+A and Ctrl+V is blocked. Tab is handled by hand so focus still
        /// moves forward, or back with Shift.
        /// </summary>
        private void MaskedTbxGoogleApi_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
                var shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                var request = new TraversalRequest(
                    shift ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next
                );
                maskedTbxGoogleApiClientSecret.MoveFocus(request);
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.A)
                {
                    e.Handled = false;
                    return;
                }

                // Ctrl+V returns without setting Handled, so the box performs the paste and
                // TextChanged appends it.
                if (e.Key == Key.V)
                {
                    return;
                }
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Home || e.Key == Key.PageUp || e.Key == Key.End || e.Key == Key.Down || e.Key == Key.PageDown)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same key rules as the Google masked box, applied to the Microsoft one.
        /// </summary>
        private void MaskedTbxMicrosoftApi_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
                var shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                var request = new TraversalRequest(
                    shift ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next
                );
                maskedTbxMicrosoftApiClientSecret.MoveFocus(request);
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.A)
                {
                    e.Handled = false;
                    return;
                }

                if (e.Key == Key.V)
                {
                    return;
                }
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Home || e.Key == Key.PageUp || e.Key == Key.End || e.Key == Key.Down || e.Key == Key.PageDown)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Mirrors each edit of the masked Google box into realTbxGoogleApiClientSecret, then
        /// redraws the masked box as one bullet per real character with the caret at the end. The
        /// handler is detached while it runs because assigning Text would otherwise call it again.
        /// </summary>
        private void MaskedTbxGoogleApi_TextChanged(object sender, TextChangedEventArgs e)
        {
            maskedTbxGoogleApiClientSecret.TextChanged -= MaskedTbxGoogleApi_TextChanged;

            // After a full selection the masked text replaces the real text outright: selecting
            // all and typing 'k' leaves the real text 'k'.
            if (isTextFullySelected)
            {
                realTbxGoogleApiClientSecret.Text = maskedTbxGoogleApiClientSecret.Text;
            }
            else if (maskedTbxGoogleApiClientSecret.Text.Length <= realTbxGoogleApiClientSecret.Text.Length)
            {
                // Equal or shorter text is a deletion: the number of removed characters is cut
                // from the real text at the caret. Real 'abcd', Backspace at the end leaves masked
                // length 3 with the caret at 3, so 1 character is removed at index 3, giving
                // 'abc'.
                int difference = realTbxGoogleApiClientSecret.Text.Length - maskedTbxGoogleApiClientSecret.Text.Length;

                int caretPosition = maskedTbxGoogleApiClientSecret.SelectionStart;
                realTbxGoogleApiClientSecret.Text = realTbxGoogleApiClientSecret.Text.Remove(caretPosition, difference);
            }
            else
            {
                // Longer text is an insertion at the end: the characters past the real length are
                // appended. Real 'ab' with masked '●●c' appends 'c'; a paste of 'xy' appends 'xy'.
                int realTextLength = realTbxGoogleApiClientSecret.Text.Length;
                string diff = maskedTbxGoogleApiClientSecret.Text.Substring(realTextLength);

                realTbxGoogleApiClientSecret.Text += diff;
            }

            // Afterwards the masked box holds only bullets, one per real character.
            maskedTbxGoogleApiClientSecret.Text = new string('●', realTbxGoogleApiClientSecret.Text.Length);
            maskedTbxGoogleApiClientSecret.CaretIndex = realTbxGoogleApiClientSecret.Text.Length;
            // The full-selection flag applies to one edit only.
            isTextFullySelected = false;

            maskedTbxGoogleApiClientSecret.TextChanged += MaskedTbxGoogleApi_TextChanged;
        }

        /// <summary>
        /// Same mirroring as the Google handler, for the Microsoft secret boxes; both handlers
        /// share isTextFullySelected.
        /// </summary>
        private void MaskedTbxMicrosoftApi_TextChanged(object sender, TextChangedEventArgs e)
        {
            maskedTbxMicrosoftApiClientSecret.TextChanged -= MaskedTbxMicrosoftApi_TextChanged;

            if (isTextFullySelected)
            {
                realTbxMicrosoftApiClientSecret.Text = maskedTbxMicrosoftApiClientSecret.Text;
            }
            else if (maskedTbxMicrosoftApiClientSecret.Text.Length <= realTbxMicrosoftApiClientSecret.Text.Length)
            {
                int difference = realTbxMicrosoftApiClientSecret.Text.Length - maskedTbxMicrosoftApiClientSecret.Text.Length;

                int caretPosition = maskedTbxMicrosoftApiClientSecret.SelectionStart;
                realTbxMicrosoftApiClientSecret.Text = realTbxMicrosoftApiClientSecret.Text.Remove(caretPosition, difference);
            }
            else
            {
                int realTextLength = realTbxMicrosoftApiClientSecret.Text.Length;
                string diff = maskedTbxMicrosoftApiClientSecret.Text.Substring(realTextLength);

                realTbxMicrosoftApiClientSecret.Text += diff;
            }

            maskedTbxMicrosoftApiClientSecret.Text = new string('●', realTbxMicrosoftApiClientSecret.Text.Length);
            maskedTbxMicrosoftApiClientSecret.CaretIndex = realTbxMicrosoftApiClientSecret.Text.Length;
            isTextFullySelected = false;

            maskedTbxMicrosoftApiClientSecret.TextChanged += MaskedTbxMicrosoftApi_TextChanged;
        }

        private void MaskedTbxGoogleApi_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing selects everything, so the next keystroke replaces the whole secret.
            maskedTbxGoogleApiClientSecret.SelectAll();
            isTextFullySelected = true;
        }

        private void MaskedTbxMicrosoftApi_GotFocus(object sender, RoutedEventArgs e)
        {
            maskedTbxMicrosoftApiClientSecret.SelectAll();
            isTextFullySelected = true;
        }

        private void MaskedTbxGoogleApi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click never places the caret: the event is always handled, focus is taken when
            // missing, and the whole text is selected, so clicking and then typing replaces the
            // secret.
            if (!maskedTbxGoogleApiClientSecret.IsFocused)
            {
                e.Handled = true;
                maskedTbxGoogleApiClientSecret.Focus();
            }
            e.Handled = true;
            maskedTbxGoogleApiClientSecret.SelectAll();
            isTextFullySelected = true;
        }

        private void MaskedTbxMicrosoftApi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same click rule as the Google masked box.
            if (!maskedTbxMicrosoftApiClientSecret.IsFocused)
            {
                e.Handled = true;
                maskedTbxMicrosoftApiClientSecret.Focus();
            }
            e.Handled = true;
            maskedTbxMicrosoftApiClientSecret.SelectAll();
            isTextFullySelected = true;
        }

        private void MaskedTbxGoogleApi_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The context menu items follow the same rules as the commands: Delete needs a
            // selection, Select All needs text. The menu still opens because Handled stays false.
            if (maskedTbxGoogleApiClientSecret != null && !string.IsNullOrEmpty(maskedTbxGoogleApiClientSecret.SelectedText))
            {
                deleteGoogleApiMenuItem.IsEnabled = true;
            }
            else
            {
                deleteGoogleApiMenuItem.IsEnabled = false;
            }

            if (maskedTbxGoogleApiClientSecret != null && !string.IsNullOrEmpty(maskedTbxGoogleApiClientSecret.Text))
            {
                selectAllGoogleApiMenuItem.IsEnabled = true;
            }
            else
            {
                selectAllGoogleApiMenuItem.IsEnabled = false;
            }

            e.Handled = false;
        }

        private void MaskedTbxMicrosoftApi_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Same menu rules for the Microsoft masked box.
            if (maskedTbxMicrosoftApiClientSecret != null && !string.IsNullOrEmpty(maskedTbxMicrosoftApiClientSecret.SelectedText))
            {
                deleteMicrosoftApiMenuItem.IsEnabled = true;
            }
            else
            {
                deleteMicrosoftApiMenuItem.IsEnabled = false;
            }

            if (maskedTbxMicrosoftApiClientSecret != null && !string.IsNullOrEmpty(maskedTbxMicrosoftApiClientSecret.Text))
            {
                selectAllMicrosoftApiMenuItem.IsEnabled = true;
            }
            else
            {
                selectAllMicrosoftApiMenuItem.IsEnabled = false;
            }

            e.Handled = false;
        }

        private void CmbxAccessType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Once the app is initialized, switching the access type clears the Microsoft client
            // ID and both secret boxes; during initialization the stored values stay.
            if (App.IsInitialized)
            {
                tbxMicrosoftApiClientID.Text = "";
                realTbxMicrosoftApiClientSecret.Text = "";
                maskedTbxMicrosoftApiClientSecret.Text = "";
            }
        }

        /// <summary>
        /// Pushes every bound text box to the view model, then saves the Google and Microsoft OAuth
        /// ini files. When the Microsoft save returns true, the source mail format dictionary is
        /// reloaded, a property change is raised on the main view model, in app-only mode the
        /// selected session's delegate address is reset, and the delegate section is refreshed.
        /// </summary>
        public void UpdateBoundSources()
        {
            tbxProjectFolder.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tbxProjectName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tbxProjectNameCounter.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tbxSessionName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tbxSessionNameCounter.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            txbxMboxExt.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tbxCacheFolder.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tbxTempFolder.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tbxPython32DllFolder.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tbxPython64DllFolder.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            tbxGoogleApiClientID.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            realTbxGoogleApiClientSecret.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tbxGoogleApiRedirectUrl.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            // The Google file is saved after its three fields are pushed, so it receives the
            // values just typed.
            OAuth.Get().SaveAuthGoogleIniFile();

            tbxMicrosoftApiClientID.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            realTbxMicrosoftApiClientSecret.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tbxMicrosoftApiRedirectUrl.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tbxMicrosoftApiTenantID.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            if (OAuth.Get().SaveAuthMicrosoftIniFile())
            {
                _mainWindow_VM.LoadSourceMailFormatDictionary();
                _mainWindow_VM.NotifyPropertyChanged();
                if (SyviZaSettings_VM.Get().Microsoft365_AppOnlyMode && _mainWindow_VM.SelectedSession != null)

                {
                    _mainWindow_VM.SelectedSession.SessionSettings.ResetDelegateAddress();
                }
                _mainWindow_VM.Notify_ShowSourceDelegateSection();
            }
        }

        /// <summary>
        /// Acts only when a session is selected and the Google credentials section is shown. It
        /// clears the session's source format error once both the Google ID and secret are filled,
        /// rechecks readiness of a Gmail session in Error status, and reloads the source folder
        /// tree of any Gmail session.
        /// </summary>
        public void CheckIfSelectedSessionIsReadyToStart()
        {
            if (_mainWindow_VM.SelectedSession != null
                && SyviZaSettings_VM.Get().ShowGoogleApiCredentialsSection)
            {
                if(!String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientID)
                    && !String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientSecret))
                    _mainWindow_VM.SelectedSession.RemoveSourceMailFormatErrorDescription();

                if (_mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat == MailFormat.Gmail
                    && _mainWindow_VM.SelectedSession.Status == SessionStatus.Error)
                {
                    _mainWindow_VM.SelectedSession.CheckIfReadyToStart(null, null);
                }

                if (_mainWindow_VM.SelectedSession!.SessionSettings.SourceMailFormat == MailFormat.Gmail)
                {
                    _mainWindow_VM.SelectedSession.ReloadSourceFolderTree_V();
                }
            }
        }

        /// <summary>
        /// Suppresses Navigator recording for the events processed before the dispatcher runs its
        /// queued Loaded-priority work; after that the flag clears by itself.
        /// </summary>
        public void SetIgnoreTabSelection()
        {
            _ignoreTabSelection = true;

            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)(() =>
            {
                _ignoreTabSelection = false;
            }));
        }

        /// <summary>
        /// Cleared only when the AI tab is shown with at least one row (the placeholder counts), so
        /// an empty list selects its first row on a later visit.
        /// </summary>
        private bool isFirstTimeAiTabShown = true;

        private void tbcSyviZaSettingsPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles, so changes from inner selectors such as lstProviders or
            // combo boxes also reach this handler; checking for a TabControl source limits the
            // logic to tab switches.
            if (e.Source is TabControl tabControl)
            {
                if (tabControl.SelectedItem == AiTab && isFirstTimeAiTabShown)
                {
                    if (lstProviders.Items.Count > 0)
                    {
                        lstProviders.SelectedIndex = 0;
                        isFirstTimeAiTabShown = false;
                    }
                }
                
                if (!_ignoreTabSelection && Navigator.Get().AllowAddingPage)
                {
                    if (e.RemovedItems.Count > 0)
                    {
                        // The tab being left is recorded before the new one; an index of -1, for
                        // an item no longer in the control, is skipped.
                        int removedItemIndex = tabControl.Items.IndexOf(e.RemovedItems[0]);
                        if (removedItemIndex >= 0)
                        {
                            Navigator.Get().Add(this, null, removedItemIndex);
                        }
                    }

                    Navigator.Get().Add(this, null, tabControl.SelectedIndex);
                    if (e.AddedItems.Count > 0)
                    {
                        object newItem = e.AddedItems[0];
                        if (newItem is TabItem newTab)
                        {
                            // Focus is deferred to Loaded priority so it happens after the new
                            // tab's content is in place.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)(() =>
                            {
                                newTab.Focus();
                            }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row model bound by lstProviders; StatusIcon, ShowIcon and StatusForeground are computed
        /// from the stored flags each time they are read.
        /// </summary>
        public class ProviderItem
        {
            public string CC_providerName { get; set; }  // Display name (CC = CamelCase)
            public string LC_providerName { get; set; }  // Lowercase identifier
            public bool HasApiKey { get; set; }
            public bool IsConfigured { get; set; }
            public bool IsEmptyPlaceholder { get; set; }  // True for "(None)" placeholder
            public string DisplayName => CC_providerName; // For binding in ListBox
            /// <summary>
            /// An empty string when not configured, so no mark is drawn.
            /// </summary>
            public string StatusIcon => IsConfigured ? "✓" : "";
            public bool ShowIcon => !IsEmptyPlaceholder;
            public System.Windows.Media.Brush StatusForeground
            {
                get
                {
                    // Placeholder and unconfigured rows get a transparent brush.
                    if (!ShowIcon || !IsConfigured)
                        return System.Windows.Media.Brushes.Transparent;

                    // When Windows High Contrast Mode is enabled, return null to inherit from ListBoxItem
                    if (System.Windows.SystemParameters.HighContrast)
                        return null;

                    // Otherwise the brush comes from an application resource; the cast expects a
                    // SolidColorBrush under that key.
                    return (System.Windows.Media.SolidColorBrush)System.Windows.Application.Current.Resources["ElvarioSoftware.Blue"];
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
            {
                // With no argument, the caller's member name is sent as the property name.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
