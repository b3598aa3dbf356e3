/*
 * Event handlers for the session settings page that turn clicks, checkbox toggles, key presses and
 * text edits into calls on the main window view model and on its selected session. Most handlers
 * read _mainWindow_VM.SelectedSession when the event fires, so they act on whichever session is
 * selected at that moment. Several handlers guard the session name box together: typed and pasted
 * characters are screened, key-up shows a live error, and losing focus either commits the trimmed
 * name or restores _savSessionName. Script links look for a script's files under
 * App.UserScriptsFolderPath first and fall back to App.ScriptsFolderPath. Public helpers expand,
 * scroll to and optionally focus a settings section.
 */
using SyviZa.Tools;
using SyviZa.ViewModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for SessionSettingsPage.xaml
    /// </summary>
    public partial class SessionSettingsPage : Page
    {
        #region TOP MENU
        #region SOURCE
        private void ReloadSourceMapiProfile_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectedSession.ReloadSourceMapiProfiles();
        }

        private void ReloadSourceMapiStore_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectedSession.ReloadSourceMapiStores();
        }
        #endregion SOURCE

        #region TARGET
        #endregion TARGET

        #region FOLDERTREE
        private void ExportFolderTree_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectExportSourceFolderTreeLocation();
        }

        private void ReloadSourceFolderTree_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectedSession?.ReloadSourceFolderTree();
        }

        /// <summary>
        /// The order matters here: the visible sections are updated first, then the source PST
        /// password link, and the source folder tree is reloaded last so that it reflects the
        /// changed option.
        /// </summary>
        private void SourceHasOutlookOption_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectedSession?.UpdateVisibleSections();
            _mainWindow_VM.SelectedSession?.Update_PasswordSourcePstFileLink();
            _mainWindow_VM.SelectedSession?.ReloadSourceFolderTree();
        }

        private void TargetHasOutlookOption_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectedSession?.Update_PasswordTargetPstFileLink();
        }

        private void ReloadTargetMapiProfile_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectedSession.ReloadTargetMapiProfiles();
        }

        private void ReloadTargetMapiStore_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectedSession.ReloadTargetMapiStores();
        }

        private void ShowHideEmptyFolders_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectedSession?.ShowHideEmptyFolders();
        }

        /// <summary>
        /// Finds the first ScrollViewer inside gridFolderTree's visual tree. If none has been
        /// created yet, for example before the template is applied, the lookup returns null and the
        /// call does nothing.
        /// </summary>
        public void ScrollToVerticalOffset(double verticalOffset)
        {
            ScrollViewer? svFolderTree = VisualTreeUtilities.GetVisualChild<ScrollViewer>(gridFolderTree);
            svFolderTree?.ScrollToVerticalOffset(verticalOffset);
        }
        #endregion FOLDERTREE

        #region FILTER
        #endregion FILTER
        #endregion TOP MENU

        #region SOURCESETTINGS
        private void SelectSourceMailLocation_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectSourceMailLocation(tbxSourceMailLocation.Text);
        }

        private void chbxCollectCloudAttachments_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectedSession?.UpdateVisibleSections();
        }
        #endregion SOURCESETTINGS

        #region TARGETSETTINGS
        /// <summary>
        /// Picks one of three location pickers from the target mail format, and the first test that
        /// matches wins. A format with a logical location is picked inside the target folder tree.
        /// A single-file-only format, or the ExportAllToASingleFile setting, uses the file picker.
        /// Anything else uses the folder picker. The current text box value is passed as the
        /// starting location.
        /// </summary>
        private void SelectTargetLocationButton_Click(object sender, RoutedEventArgs e)
        {
            if (MailFormatHelper.HasLogicalLocation(_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat))
            {
                _mainWindow_VM.SelectTargetMailLocationInTargetFolderTree();
            }
            else if (MailFormatHelper.AcceptsExportOnlyToASingleFile(_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat) || _mainWindow_VM.SelectedSession.SessionSettings.ExportAllToASingleFile)
            {
                _mainWindow_VM.SelectTargetMailFileLocation(tbxTargetMailLocation.Text);
            }
            else
            {
                _mainWindow_VM.SelectTargetMailLocation(tbxTargetMailLocation.Text);
            }
        }

        private void SelectTargetCloudAttachmentButton_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectTargetCloudAttachmentLocation(tbxTargetCloudAttachmentLocation.Text);
        }

        private void SelectTargetPstFileButton_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectTargetMailFileLocation(tbxTargetPstFile.Text);
        }

        /// <summary>
        /// Expands the source section and scrolls it into view. App.DoEvents runs before the
        /// optional focus call, so focus is set only after the expand and scroll requests have been
        /// issued.
        /// </summary>
        public void OpenSourceExpander(bool focus = false)
        {
            expanderSourceSettings.IsExpanded = true;
            expanderSourceSettings.BringIntoView();
            App.DoEvents();
            if (focus)
            {
                cbxSourceFormat.Focus();
            }
        }

        public void OpenTargetExpander(bool focus = false)
        {
            expanderTargetSettings.IsExpanded = true;
            expanderTargetSettings.BringIntoView();
            App.DoEvents();
            if (focus)
            {
                cbxTargetFormat.Focus();
            }
        }

        /// <summary>
        /// Works like OpenSourceExpander, but the focus step is queued on the dispatcher at Input
        /// priority, so it runs after work already waiting at higher priority. The focus rectangle
        /// is also forced on, so the radio button shows as focused even when it was not reached by
        /// keyboard.
        /// </summary>
        public void OpenFilterExpander(bool focus = false)
        {
            expanderFilterSettings.IsExpanded = true;
            expanderFilterSettings.BringIntoView();
            App.DoEvents();
            if (focus)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    rbtnProcessAllFolders.Focus();
                    JumpFocusHelper.SetShowFocusRect(rbtnProcessAllFolders, true);
                }));
            }
        }

        /// <summary>
        /// Called from XAML to build namespaces
        /// </summary>
        private void ChbxSourceHasNamespace_Click(object sender, RoutedEventArgs e)
        {
            // Namespaces are built only when a session is selected and the box is checked. The
            // tree reload below runs whenever the IMAP namespace combo is not on its first entry,
            // whether or not that first block ran.
            if (_mainWindow_VM.SelectedSession != null)
            {
                if (chbxSourceHasNamespace.IsChecked ?? false)
                {
                    _mainWindow_VM.SelectedSession.BuildSourceNamespaces();
                }
            }

            if (cbxSourceIMAPNamespace.SelectedIndex != 0)
            {
                _ReloadSourceFolderTree();
            }
        }

        /// <summary>
        /// Called from XAML to build namespaces
        /// </summary>
        private void ChbxTargetNamespace_Click(object sender, RoutedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null)
            {
                if (chbxTargetHasNamespace.IsChecked ?? false)
                {
                    _mainWindow_VM.SelectedSession.BuildTargetNamespaces();
                }
            }
        }

        /// <summary>
        /// Clicking the criteria indicator image turns validation off for the folder search
        /// criteria.
        /// </summary>
        private void FolderSearchCriteriaImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mainWindow_VM.SelectedSession?.SessionSettings.TurnOffFolderSearchCriteriaValidation();
        }

        private void ItemSearchCriteriaImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mainWindow_VM.SelectedSession?.SessionSettings.TurnOffItemSearchCriteriaValidation();
        }

        private void EditSourceIMAPTokenFile_Click(object sender, RoutedEventArgs e)
        {
            EditSourceIMAPTokenFile();
        }

        /// <summary>
        /// If the left Ctrl key is held, the raw source IMAP file is opened in Notepad from
        /// App.ImapFilesFolderPath. Otherwise the view model's editor is used, where true selects
        /// the source side and false the target side, the same convention AddImapFile and
        /// AddEmailAddress follow.
        /// </summary>
        private void EditSourceIMAPTokenFile()
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                string srcIMAPTokenFileName = Path.Combine(App.ImapFilesFolderPath, _mainWindow_VM.SelectedSession.SessionSettings.SourceImapFullFileName);
                Process.Start("notepad.exe", srcIMAPTokenFileName);
            }
            else
            {
                if (_mainWindow_VM.SelectedSession != null)
                {
                    _mainWindow_VM.EditImapFile(true);
                }
            }
        }

        /// <summary>
        /// The target counterpart of EditSourceIMAPTokenFile: left Ctrl opens the target IMAP file
        /// in Notepad, otherwise EditImapFile(false) opens the target side in the editor.
        /// </summary>
        private void EditTargetFile_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                string tgtIMAPTokenFileName = Path.Combine(App.ImapFilesFolderPath, _mainWindow_VM.SelectedSession.SessionSettings.TargetImapFullFileName);
                Process.Start("notepad.exe", tgtIMAPTokenFileName);
            }
            else
            {
                if (_mainWindow_VM.SelectedSession != null)
                {
                    _mainWindow_VM.EditImapFile(false);
                }
            }
        }

        /// <summary>
        /// Toggles the folder assistant by asking for the opposite of its current IsOpen state.
        /// </summary>
        private void OpenCloseSearchBoxFolderAssistant_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.OpenSearchBoxFolderAssistant(!SearchBoxFolder.Assistant.IsOpen);
        }

        private void FolderSearchClear_Click(object sender, RoutedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null)
            {
                _mainWindow_VM.SessionSettingsPage.SearchBoxFolder.Clear();
            }
        }

        /// <summary>
        /// Runs validation of the folder criteria on demand. Editing the text turns validation off
        /// again in tbxFolderSearchCriteria_TextChanged.
        /// </summary>
        private void FolderSearchValidate_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectedSession?.SessionSettings.ValidateFolderSearchCriteria();
        }

        private void OpenCloseSearchBoxItemAssistant_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.OpenSearchBoxItemAssistant(!SearchBoxItem.Assistant.IsOpen);
        }

        /// <summary>
        /// Opens a fixed web page through the view model's OpenURL.
        /// </summary>
        private void ChatGptFilterQueryGenerator_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.OpenURL("https://www.mailtoolsite.example/redir/gpt-filter-query-generator");
        }

        private void ItemSearchClear_Click(object sender, RoutedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null)
            {
                _mainWindow_VM.SessionSettingsPage.SearchBoxItem.Clear();
            }
        }

        private void ItemSearchValidate_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.SelectedSession?.SessionSettings.ValidateItemSearchCriteria();
        }

        private void AddSourceImapFile_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.AddImapFile(true);
        }

        private void AddTargetImapFile_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.AddImapFile(false);
        }

        private void AddSourceEmailAddress_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.AddEmailAddress(true);
        }

        /// <summary>
        /// true means Google and false means Microsoft, as the two handlers here pass them.
        /// </summary>
        private void AddSourceV6GoogleEmailAddress_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.AddV6EmailAddress(true);
        }
        private void AddSourceV6MicrosoftEmailAddress_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.AddV6EmailAddress(false);
        }

        private void AddTargetEmailAddress_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.AddEmailAddress(false);
        }

        /// <summary>
        /// Commits or reverts the session name when the box loses focus. If the trimmed text is
        /// empty or already used by another session, checked against this session's DisplayIndex,
        /// the error is cleared and _savSessionName is put back. The caret goes to the end and
        /// focus returns to the box, and marking the event handled keeps focus there. A valid name
        /// becomes the new _savSessionName and the session's Name, and then the top bar is
        /// refreshed.
        /// </summary>
        private void TbxSessionName_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession == null)
            {
                return;
            }

            TextBox? tbx = sender as TextBox;
            string text = tbx.Text.Trim();
            if (text == "")
            {
                _mainWindow_VM.SelectedSession.RemoveSessionNameErrorDescription();
                tbx.Text = _savSessionName;
                tbx.CaretIndex = _savSessionName.Length;
                tbx.Focus();
                e.Handled = true;
                return;
            }
            if (_mainWindow_VM.Project.IsSessionNameAlreadyExists(_mainWindow_VM.SelectedSession.DisplayIndex, text))
            {
                _mainWindow_VM.SelectedSession.RemoveSessionNameErrorDescription();
                tbx.Text = _savSessionName;
                tbx.CaretIndex = _savSessionName.Length;
                tbx.Focus();
                e.Handled = true;
                return;
            }
            _savSessionName = text;
            if (_mainWindow_VM.SelectedSession != null)
            {
                _mainWindow_VM.SelectedSession.Name = text;
            }
            _mainWindow_VM.UpdateTopBarMainPage();
        }

        /// <summary>
        /// A space typed at caret position 0 is swallowed, so a name cannot be started with a
        /// leading space from the keyboard.
        /// </summary>
        private void TbxSessionName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox? tbx = sender as TextBox;
            if (e.Key == Key.Space && tbx.CaretIndex == 0)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Live check after each key: an empty trimmed name or a duplicate shows a localized error,
        /// and a valid name clears it. Nothing is committed here; the commit happens only in
        /// TbxSessionName_LostKeyboardFocus.
        /// </summary>
        private void TbxSessionName_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null)
            {
                string text = tbxSessionName.Text.Trim();
                if (text == "")
                {
                    _mainWindow_VM.SelectedSession.ShowSessionNameErrorDescription(App.Localized["msgSessionNameCannotBeEmpty"] ?? "");
                    return;
                }
                if (_mainWindow_VM.Project.IsSessionNameAlreadyExists(_mainWindow_VM.SelectedSession.DisplayIndex, text))
                {
                    _mainWindow_VM.SelectedSession.ShowSessionNameErrorDescription(App.Localized["msgSessionNameAlreadyExists"] ?? "");
                    return;
                }
                _mainWindow_VM.SelectedSession.RemoveSessionNameErrorDescription();
            }
        }

        /// <summary>
        /// A null input is rejected. Any single match of _invalidCharPattern anywhere in the text
        /// also rejects it, so one bad character fails the whole string.
        /// </summary>
        bool ValidateTextInput(string? textInput)
        {
            if (textInput == null)
            {
                return false;
            }

            if (Regex.Match(textInput, _invalidCharPattern).Success)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Screens each piece of typed text before it reaches the box. Rejected input shows a
        /// warning and is marked handled, so the characters never get inserted.
        /// </summary>
        private void TbxSessionName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!ValidateTextInput(e.Text))
            {
                _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgInvalidCharactersInSessionName_1"] + App.Localized["msgInvalidCharactersInSessionName_2"],
                    App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Paste handler for the session name box. It acts only on string data: characters matching
        /// _invalidCharPatternExtended are removed, and if anything was removed the paste is done
        /// by hand. If the pasted text was already valid, nothing here changes it and the normal
        /// paste goes ahead.
        /// </summary>
        private void PasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
                string validText = Regex.Replace(text, _invalidCharPatternExtended, string.Empty);
                if (validText != text)
                {
                    // The warning is queued with BeginInvoke, so it shows after this paste handler
                    // has returned rather than in the middle of it.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgInvalidCharactersInSessionName_1"] + App.Localized["msgInvalidCharactersInSessionName_2"] + App.Localized["msgInvalidCharacters_3"],
                        App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false);
                    }));
                    // Cleaned paste: this rebuilds the text by hand so characters matching the
                    // extended pattern are dropped. First the current selection is removed, then
                    // the cleaned text goes in where the selection started. Example: for "abcdef"
                    // with "cd" selected (start 2, length 2), the text becomes "abef" and the
                    // cleaned text is inserted at index 2.
                    int selStart = tbxSessionName.SelectionStart;
                    int selLength = tbxSessionName.SelectionLength;
                    int caretIndex = selStart;
                    string newText = tbxSessionName.Text.Substring(0, selStart);
                    newText += tbxSessionName.Text.Substring(selStart + selLength);
                    string newText2 = newText.Substring(0, caretIndex) + validText;
                    newText2 += newText.Substring(caretIndex);
                    // The result is cut to at most 64 characters. CancelCommand then stops the
                    // default paste, so the raw text is not inserted a second time.
                    tbxSessionName.Text = newText2.Substring(0, Math.Min(newText2.Length, 64));
                    tbxSessionName.CaretIndex = caretIndex + validText.Length;
                    e.CancelCommand();
                }
            }
        }
        #endregion TARGETSETTINGS

        #region FILTERSETTINGS
        /// <summary>
        /// Shows help for the filter script. The script name's extension is swapped for PdfFileExt,
        /// and that file is looked for in the user scripts folder and then in the scripts folder. A
        /// PDF that exists is opened. Otherwise the Markdown name is resolved the same way and
        /// handed to the editor, and it is passed there even if neither Markdown file exists.
        /// </summary>
        private void HlkInfoFilterScript_Click(object sender, RoutedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession == null)
            {
                return;
            }

            string pdfFullFileName = Path.ChangeExtension(_mainWindow_VM.SelectedSession.SessionSettings.ScriptFileFullName, A4MFileManager.PdfFileExt);
            string inputFullFileName = Path.Combine(App.UserScriptsFolderPath, pdfFullFileName);
            if (!File.Exists(inputFullFileName))
            {
                inputFullFileName = Path.Combine(App.ScriptsFolderPath, pdfFullFileName);
            }
            if (File.Exists(inputFullFileName))
            {
                Helpers.OpenPdf(inputFullFileName);
                return;
            }

            string mdFullFileName = Path.ChangeExtension(_mainWindow_VM.SelectedSession.SessionSettings.ScriptFileFullName, A4MFileManager.MarkdownFileExt);
            inputFullFileName = Path.Combine(App.UserScriptsFolderPath, mdFullFileName);
            if (!File.Exists(inputFullFileName))
            {
                inputFullFileName = Path.Combine(App.ScriptsFolderPath, mdFullFileName);
            }
            _mainWindow_VM.OpenA4MEditor(A4MFileManager.A4MFileType.ModifierScript, inputFullFileName);

        }

        /// <summary>
        /// Opens the filter script itself in the editor, from the user scripts folder when it
        /// exists there and from the scripts folder otherwise.
        /// </summary>
        private void HlkEditFilterScript_Click(object sender, RoutedEventArgs e)
        {
            string inputFullFileName = Path.Combine(App.UserScriptsFolderPath, _mainWindow_VM.SelectedSession.SessionSettings.ScriptFileFullName);
            if (!File.Exists(inputFullFileName))
            {
                inputFullFileName = Path.Combine(App.ScriptsFolderPath, _mainWindow_VM.SelectedSession.SessionSettings.ScriptFileFullName);
            }
            _mainWindow_VM.OpenA4MEditor(A4MFileManager.A4MFileType.FilterScript, inputFullFileName);
        }

        /// <summary>
        /// The same PDF-then-Markdown lookup as HlkInfoFilterScript_Click, applied to the modifier
        /// script.
        /// </summary>
        private void HlkInfoModifierScript_Click(object sender, RoutedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession == null)
            {
                return;
            }

            string pdfFullFileName = Path.ChangeExtension(_mainWindow_VM.SelectedSession.SessionSettings.ModifierScriptFullName, A4MFileManager.PdfFileExt);
            string inputFullFileName = Path.Combine(App.UserScriptsFolderPath, pdfFullFileName);
            if (!File.Exists(inputFullFileName))
            {
                inputFullFileName = Path.Combine(App.ScriptsFolderPath, pdfFullFileName);
            }
            if (File.Exists(inputFullFileName))
            {
                Helpers.OpenPdf(inputFullFileName);
                return;
            }
            string mdFullFileName = Path.ChangeExtension(_mainWindow_VM.SelectedSession.SessionSettings.ModifierScriptFullName, A4MFileManager.MarkdownFileExt);

            inputFullFileName = Path.Combine(App.UserScriptsFolderPath, mdFullFileName);
            if (!File.Exists(inputFullFileName))
            {
                inputFullFileName = Path.Combine(App.ScriptsFolderPath, mdFullFileName);
            }
            _mainWindow_VM.OpenA4MEditor(A4MFileManager.A4MFileType.ModifierScript, inputFullFileName);
        }

        /// <summary>
        /// Opens the modifier script in the editor, preferring the copy in the user scripts folder.
        /// </summary>
        private void HlkEditModifierScript_Click(object sender, RoutedEventArgs e)
        {
            string inputFullFileName = Path.Combine(App.UserScriptsFolderPath, _mainWindow_VM.SelectedSession.SessionSettings.ModifierScriptFullName);
            if (!File.Exists(inputFullFileName))
            {
                inputFullFileName = Path.Combine(App.ScriptsFolderPath, _mainWindow_VM.SelectedSession.SessionSettings.ModifierScriptFullName);
            }
            _mainWindow_VM.OpenA4MEditor(A4MFileManager.A4MFileType.ModifierScript, inputFullFileName);
        }

        /// <summary>
        /// Enables the links for the modifier script. The edit link depends only on the combo not
        /// being on index 0. The info link also needs a Markdown or PDF file in the folder where
        /// the script was found: the user folder if the script exists there, otherwise the scripts
        /// folder.
        /// </summary>
        private void cmbxModifierScript_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string scriptFileName = _mainWindow_VM.SelectedSession?.SessionSettings?.ModifierScriptFullName;
            if (cmbxModifierScript.SelectedIndex == 0
                || string.IsNullOrEmpty(scriptFileName))
            {
                hlkInfoModifierScript.IsEnabled = false;
            }
            else
            {
                string scriptFolderName = App.UserScriptsFolderPath;
                string scriptFilePath = Path.Combine(scriptFolderName, scriptFileName);
                if (!File.Exists(scriptFilePath))
                {
                    scriptFolderName = App.ScriptsFolderPath;
                    scriptFilePath = Path.Combine(scriptFolderName, scriptFileName);
                }
                // Path.GetFileName drops any folder part of the script name, so the help files are
                // looked for directly in the chosen folder. For example, "sub/a.js" becomes
                // "sub/a", and the Markdown name is then "a" plus MarkdownFileExt inside
                // scriptFolderName.
                string scriptFileNameWithoutExt = Path.ChangeExtension(scriptFileName, null);
                string scriptFileNameMarkdown = Path.Combine(scriptFolderName, Path.GetFileName(scriptFileNameWithoutExt + A4MFileManager.MarkdownFileExt));
                string scriptFileNamePdf = Path.Combine(scriptFolderName, Path.GetFileName(scriptFileNameWithoutExt + A4MFileManager.PdfFileExt));
                hlkInfoModifierScript.IsEnabled = File.Exists(scriptFileNameMarkdown) || File.Exists(scriptFileNamePdf);
            }

            hlkEditModifierScript.IsEnabled = cmbxModifierScript.SelectedIndex != 0;
        }

        /// <summary>
        /// The same enabling rules as cmbxModifierScript_SelectionChanged, applied to the filter
        /// script combo and its two links.
        /// </summary>
        private void cmbxFilterScript_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string scriptFileName = _mainWindow_VM.SelectedSession?.SessionSettings?.ScriptFileFullName;
            if (cmbxFilterScript.SelectedIndex == 0
                || string.IsNullOrEmpty(scriptFileName))
            {
                hlkInfoFilterScript.IsEnabled = false;
            }
            else
            {
                string scriptFolderName = App.UserScriptsFolderPath;
                string scriptFilePath = Path.Combine(scriptFolderName, scriptFileName);
                if (!File.Exists(scriptFilePath))
                {
                    scriptFolderName = App.ScriptsFolderPath;
                    scriptFilePath = Path.Combine(scriptFolderName, scriptFileName);
                }
                string scriptFileNameWithoutExt = Path.ChangeExtension(scriptFileName, null);
                string scriptFileNameMarkdown = Path.Combine(scriptFolderName, Path.GetFileName(scriptFileNameWithoutExt + A4MFileManager.MarkdownFileExt));
                string scriptFileNamePdf = Path.Combine(scriptFolderName, Path.GetFileName(scriptFileNameWithoutExt + A4MFileManager.PdfFileExt));
                hlkInfoFilterScript.IsEnabled = File.Exists(scriptFileNameMarkdown) || File.Exists(scriptFileNamePdf);
            }

            hlkEditFilterScript.IsEnabled = cmbxFilterScript.SelectedIndex != 0;
        }

        /// <summary>
        /// Any edit to the criteria turns off earlier validation, and the link states are refreshed
        /// against whether the folder assistant is open.
        /// </summary>
        private void tbxFolderSearchCriteria_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null)
            {
                _mainWindow_VM.SelectedSession.SessionSettings.TurnOffFolderSearchCriteriaValidation();
                _mainWindow_VM.SelectedSession.Update_EnableFolderSearchLinks(SearchBoxFolder.Assistant.IsOpen);
            }
        }

        /// <summary>
        /// The item-criteria counterpart of tbxFolderSearchCriteria_TextChanged.
        /// </summary>
        private void tbxItemSearchCriteria_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null)
            {
                _mainWindow_VM.SelectedSession.SessionSettings.TurnOffItemSearchCriteriaValidation();
                _mainWindow_VM.SelectedSession.Update_EnableItemSearchLinks(SearchBoxItem.Assistant.IsOpen);
            }
        }
        #endregion FILTERSETTINGS
        private void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A triple click selects all the text in the box.
            if (e.ClickCount == 3)
            {
                (sender as TextBox).SelectAll();
            }
        }
    }
}
