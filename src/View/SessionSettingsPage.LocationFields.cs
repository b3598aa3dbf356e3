/*
 * Handles this settings page's events for the source and target mail locations, the delegate
 * address, the source folder tree, the search and incremental checkboxes and the option popups,
 * and turns control edits into calls on the selected session and its settings. The location text
 * boxes send their text to the bound source through explicit UpdateSource calls in
 * ChangeSourceMailLocation, ChangeTargetMailLocation, ChangeTargetCloudAttachmentLocation and
 * UpdateBoundSources. This lets each Change method compare the typed text with the stored value
 * before that value is replaced. Typing in the source location or the delegate address restarts a
 * dispatcher timer. Its tick stops the timer and then either commits the location or reloads the
 * source folder tree, so the work runs once, after typing pauses.
 */
using SyviZa.ViewModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace SyviZa.View {
    /// <summary>
    /// Page presenting the settings for the selected session.
    /// </summary>

    public partial class SessionSettingsPage : Page {

        //--------------------------------------------------------------------------------------------

        // Events

        //--------------------------------------------------------------------------------------------

        private void CbxTargetMailAddress_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (_mainWindow_VM.SelectedSession != null) {
                // While Into_SelectedSessionIndex is set, the token-file error text stays in
                // place; otherwise a new address selection clears it. The delegate section and the
                // select-location link are refreshed in both cases.
                if (!_mainWindow_VM.Into_SelectedSessionIndex) {
                    _mainWindow_VM.SelectedSession.RemoveTargetOAuthTokenFileErrorDescription();
                }
                _mainWindow_VM.Notify_ShowTargetDelegateSection();
                _mainWindow_VM.SelectedSession.Update_SelectTargetMailLocationLink();
            }
        }

        //--------------------------------------------------------------------------------------------

        private void FolderSearchBox_RequestValidation(object sender, EventArgs e) {
            _mainWindow_VM.SelectedSession?.SessionSettings.ValidateFolderSearchCriteria();
        }

        //--------------------------------------------------------------------------------------------

        private void FolderSearchBox_RequestValidationReset(object sender, EventArgs e) {
            _mainWindow_VM.SelectedSession?.SessionSettings.TurnOffFolderSearchCriteriaValidation();
        }

        //--------------------------------------------------------------------------------------------

        private void ItemSearchBox_RequestValidation(object sender, EventArgs e) {
            _mainWindow_VM.SelectedSession?.SessionSettings.ValidateItemSearchCriteria();
        }

        //--------------------------------------------------------------------------------------------

        private void ItemSearchBox_RequestValidationReset(object sender, EventArgs e) {
            _mainWindow_VM.SelectedSession?.SessionSettings.TurnOffItemSearchCriteriaValidation();
        }

        //--------------------------------------------------------------------------------------------

        private void ExpanderSourceSettings_Expanded(object sender, RoutedEventArgs e) {
            // The source lists are rebuilt each time the expander opens, except while
            // IsFirstDisplayUI is set. The MAPI profile and store lists are built only for a MAPI
            // source format, profiles before stores.
            if (_mainWindow_VM.SelectedSession != null && !_mainWindow_VM.IsFirstDisplayUI) {
                _mainWindow_VM.SelectedSession.BuildSourceNamespaces();
                if (_mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat == MailFormat.MAPI) {
                    _mainWindow_VM.SelectedSession.BuildSourceMapiProfiles();
                    _mainWindow_VM.SelectedSession.BuildSourceMapiStores();
                }
            }
        }

        //--------------------------------------------------------------------------------------------

        private void ExpanderFilterSettings_Expanded(object sender, RoutedEventArgs e) {
            // The tree is built only when the user picks folders in the tree; with that option
            // off, expanding does no tree work.
            if (_mainWindow_VM.SelectedSession != null && _mainWindow_VM.SelectedSession.SessionSettings.IsChecked_SelectInFolderTree) {
                _mainWindow_VM.SelectedSession.BuildSourceFolderTree();
            }
        }

        //--------------------------------------------------------------------------------------------

        private void ExpanderTargetSettings_Expanded(object sender, RoutedEventArgs e) {
            if (_mainWindow_VM.SelectedSession != null) {
                // Unlike the source expander, there is no IsFirstDisplayUI check here, so the
                // target lists are rebuilt on every expand, including the first display.
                _mainWindow_VM.SelectedSession.BuildTargetNamespaces();
                // The target MAPI lists depend on the target format being MAPI.
                if (_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat == MailFormat.MAPI) {
                    _mainWindow_VM.SelectedSession.BuildTargetMapiProfiles();
                    _mainWindow_VM.SelectedSession.BuildTargetMapiStores();
                }
            }
        }

        //--------------------------------------------------------------------------------------------

        private void ChbxSourceDelegateAddress_Click(object sender, RoutedEventArgs e) {
            // Focusing the box and setting CaretBrush to null restores the default caret, which
            // the focus-loss handler hides by making it transparent.
            tbxSourceDelegateAddress.Focus();
            tbxSourceDelegateAddress.CaretBrush = null;
            // Unchecking empties the address text. Checking with a non-blank stored address
            // restarts the debounce timer, so the folder tree reloads once the timer ticks.
            if (chbxSourceDelegateAddress.IsChecked == false) {
                tbxSourceDelegateAddress.Text = "";
            } else if (!string.IsNullOrEmpty(_mainWindow_VM.SelectedSession.SessionSettings.SourceDelegateAddress.Trim())) {
                _DispatcherTimer_SourceDelegateAddressChanged_Stop();
                _DispatcherTimer_SourceDelegateAddressChanged_Start();
            }
        }

        //--------------------------------------------------------------------------------------------

        private void _DispatcherTimer_SourceDelegateAddressChanged_Start() {
            // Each call attaches the tick handler again, so each caller runs Stop first to keep
            // exactly one handler attached. When the timer field is null, Start and Stop do
            // nothing.
            if (_exDispatcherTimer_SourceDelegateAddressChanged != null) {
                _exDispatcherTimer_SourceDelegateAddressChanged.Tick += _DispatcherTimer_SourceDelegateAddressChanged_Tick;
                _exDispatcherTimer_SourceDelegateAddressChanged.Start();
            }
        }

        //--------------------------------------------------------------------------------------------

        private void _DispatcherTimer_SourceDelegateAddressChanged_Stop() {
            // Detaching after stopping leaves a stopped timer with no handler, so the next Start
            // adds it back exactly once.
            if (_exDispatcherTimer_SourceDelegateAddressChanged != null) {
                _exDispatcherTimer_SourceDelegateAddressChanged.Stop();
                _exDispatcherTimer_SourceDelegateAddressChanged.Tick -= _DispatcherTimer_SourceDelegateAddressChanged_Tick;
            }
        }

        //--------------------------------------------------------------------------------------------

        private void _DispatcherTimer_SourceDelegateAddressChanged_Tick(object sender, EventArgs e) {
            // Stopping first makes the timer one-shot: a burst of typing produces a single reload,
            // even if the reload itself takes longer than the interval.
            _DispatcherTimer_SourceDelegateAddressChanged_Stop();
            _ReloadSourceFolderTree();
        }

        //--------------------------------------------------------------------------------------------

        private void _ReloadSourceFolderTree() {
            // Clears and resets the tree before rebuilding, so the rebuilt tree starts empty. The
            // rebuild is skipped when folder-tree selection is off, and the export, reload and
            // empty-folder links are refreshed either way. Unlike ChangeSourceMailLocation, this
            // method neither closes the tree console nor clears the PST password.
            _mainWindow_VM.SelectedSession.ClearSourceFolderTree(true, true);
            _mainWindow_VM.SelectedSession.ResetSourceFolderTree(false);
            if (_mainWindow_VM.SelectedSession.SessionSettings.IsChecked_SelectInFolderTree) {
                _mainWindow_VM.SelectedSession.BuildSourceFolderTree();
            }
            _mainWindow_VM.SelectedSession.Update_ExportSourceFolderTreeLink();
            _mainWindow_VM.SelectedSession.Update_ReloadSourceFolderTreeLink();
            _mainWindow_VM.SelectedSession.Update_ShowHideEmptyFoldersLink();
        }

        //--------------------------------------------------------------------------------------------

        private void TbxSourceDelegateAddress_KeyUp(object sender, KeyEventArgs e) {
            // Each key release with a non-blank address restarts the countdown, so the reload
            // waits until keys stop for one timer interval. With a blank address the timer is not
            // restarted, but a countdown that is already running still fires.
            if (!string.IsNullOrEmpty(_mainWindow_VM.SelectedSession.SessionSettings.SourceDelegateAddress.Trim())) {
                _DispatcherTimer_SourceDelegateAddressChanged_Stop();
                _DispatcherTimer_SourceDelegateAddressChanged_Start();
            }
        }

        //--------------------------------------------------------------------------------------------

        private void TbxSourceDelegateAddress_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            // A brush with zero alpha hides the caret while the box is out of focus.
            // GotKeyboardFocus and the checkbox click set it back to null, which is the default
            // caret.
            tbxSourceDelegateAddress.CaretBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
        }

        //--------------------------------------------------------------------------------------------

        private void TbxSourceDelegateAddress_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            tbxSourceDelegateAddress.CaretBrush = null;
        }

        //--------------------------------------------------------------------------------------------

        private void _HlkLocalizeSourceMailLocation_Click(object sender, RoutedEventArgs e) {
            // The box is filled first so that ChangeSourceMailLocation compares the returned path
            // with the stored location. Because force is false, an unchanged path only pushes the
            // binding and refreshes the links.
            tbxSourceMailLocation.Text = _mainWindow_VM.GetStorePath("Source");
            ChangeSourceMailLocation(tbxSourceMailLocation.Text, false);
        }

        //--------------------------------------------------------------------------------------------

        private void TbxSourceMailLocation_LostFocus(object sender, RoutedEventArgs e) {
            // Applies the edited location before the session holds it, then pushes the text to
            // the session explicitly. The rest of this page relies on the binding only being
            // updated at chosen points.
            ChangeSourceMailLocation(tbxSourceMailLocation.Text);
            BindingExpression be = BindingOperations.GetBindingExpression(tbxSourceMailLocation, TextBox.TextProperty);
            // This push also runs when ChangeSourceMailLocation returns early, for example when
            // the source format takes no location, so the typed text still reaches the bound
            // source.
            be.UpdateSource();
        }

        //--------------------------------------------------------------------------------------------

        public void ChangeSourceMailLocation(string newSourceMailLocation, bool force = false) {
            // Does nothing when no session is selected or when the source format needs no
            // location. The check reads SourceMailLocation before this method calls UpdateSource,
            // so it compares the typed text with the value held until now; force skips the
            // comparison.
            if (_mainWindow_VM.SelectedSession != null && MailFormatHelper.NeedsLocation(_mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat, true)) {
                if (newSourceMailLocation != _mainWindow_VM.SelectedSession.SessionSettings.SourceMailLocation || force) {
                    BindingExpression be = BindingOperations.GetBindingExpression(tbxSourceMailLocation, TextBox.TextProperty);
                    be.UpdateSource();
                    // A changed location clears the stored source PST password, so a password
                    // entered for the previous file is not carried over to the new one.
                    if (MailFormatHelper.IsPstFormat(_mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat)) {
                        _mainWindow_VM.SelectedSession.SessionSettings.SourcePstPassword = "";
                    }
                    // The order matters. The old tree is cleared, its console is closed in Kill
                    // mode and the tree is reset before any rebuild, so the rebuild below starts
                    // empty with no console left open for the old location.
                    _mainWindow_VM.SelectedSession.ClearSourceFolderTree(true, true);
                    _mainWindow_VM.SelectedSession.EnableReloadSourceFolderTreeLink = true;
                    _mainWindow_VM.SelectedSession.CloseSourceFolderTreeConsole(ClosingMode.Kill);
                    _mainWindow_VM.SelectedSession.ResetSourceFolderTree(false);

                    // Build folder tree 
                    if (newSourceMailLocation.ToLower() != "c:" && newSourceMailLocation.ToLower() != "c:\\" && _mainWindow_VM.SelectedSession.SessionSettings.IsChecked_SelectInFolderTree) {
                        _mainWindow_VM.SelectedSession.BuildSourceFolderTree();
                    }
                } else {
                    // The text equals the stored location, so the binding is still pushed but the
                    // tree and the password are left as they are.
                    BindingExpression be = BindingOperations.GetBindingExpression(tbxSourceMailLocation, TextBox.TextProperty);
                    be.UpdateSource();
                }
                // Runs for changed and unchanged text alike: the location is remembered for the
                // current format, and the three folder-tree links are refreshed against the new
                // state.
                _mainWindow_VM.SelectedSession.SessionSettings.SaveLastSourceMailLocationFromFormat(newSourceMailLocation);
                _mainWindow_VM.SelectedSession.Update_ExportSourceFolderTreeLink();
                _mainWindow_VM.SelectedSession.Update_ReloadSourceFolderTreeLink();
                _mainWindow_VM.SelectedSession.Update_ShowHideEmptyFoldersLink();
            }
        }

        //--------------------------------------------------------------------------------------------

        private void HlkLocalizeTargetMailLocation_Click(object sender, RoutedEventArgs e) {
            // Unlike the source link, there is no force argument here, so a returned path equal to
            // the stored one only pushes the binding and updates the open-location flag.
            tbxTargetMailLocation.Text = _mainWindow_VM.GetStorePath("Target");
            ChangeTargetMailLocation(tbxTargetMailLocation.Text);
        }

        //--------------------------------------------------------------------------------------------

        private void TbxTargetMailLocation_LostFocus(object sender, RoutedEventArgs e) {
            // The target location is committed here and in SaveAllFields; the key-up handler only
            // clears the error and rechecks readiness.
            ChangeTargetMailLocation(tbxTargetMailLocation.Text);
        }

        //--------------------------------------------------------------------------------------------

        private void RemoveTargetMailLocationErrorDescription() {
            // Clears the message and collapses its line, so the error disappears as soon as the
            // user edits the box.
            _mainWindow_VM.SelectedSession.TargetMailLocationErrorDescription = "";
            _mainWindow_VM.SelectedSession.TargetMailLocationErrorVisibility = Visibility.Collapsed;
        }

        //--------------------------------------------------------------------------------------------

        public void ChangeTargetMailLocation(string newTargetMailLocation) {
            // Guarded by AcceptsLocation, while the source side uses NeedsLocation. Both branches
            // push the binding, and only a changed path also clears the target PST password.
            if (_mainWindow_VM.SelectedSession != null && MailFormatHelper.AcceptsLocation(_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat, true)) {
                if (newTargetMailLocation != _mainWindow_VM.SelectedSession.SessionSettings.TargetMailLocation) {
                    BindingExpression be = BindingOperations.GetBindingExpression(tbxTargetMailLocation, TextBox.TextProperty);
                    be.UpdateSource();
                    if (MailFormatHelper.IsPstFormat(_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat)) {
                        _mainWindow_VM.SelectedSession.SessionSettings.TargetPstPassword = "";
                    }
                } else {
                    BindingExpression be = BindingOperations.GetBindingExpression(tbxTargetMailLocation, TextBox.TextProperty);
                    be.UpdateSource();
                }
                // Computed from the new text on every call, so a path that
                // Tools.Validator.IsValidFullPath rejects disables opening the target location.
                // The path is then stored as the last one used for this format.
                _mainWindow_VM.SelectedSession.EnableOpenTargetLocation = Tools.Validator.IsValidFullPath(newTargetMailLocation);
                _mainWindow_VM.SelectedSession.SessionSettings.SaveLastTargetMailLocationFromFormat(newTargetMailLocation);
            }
        }

        //--------------------------------------------------------------------------------------------

        private void TbxTargetCloudAttachmentLocation_KeyUp(object sender, KeyEventArgs e) {
            // Releasing Ctrl alone and pressing Ctrl+C are ignored, so these shortcuts do not
            // count as edits. Ctrl+X and Ctrl+V are also ignored, but only while the session
            // console is running; at other times a paste counts as an edit.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) {
                return;
            }
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                if (e.Key == Key.C) {       //    show _Page_Log_
                    return;
                }
            }
            if (_mainWindow_VM.SelectedSession.IsConsoleRunning) {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                    if (e.Key == Key.X) {       //    stop process
                        return;
                    }
                }
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                    if (e.Key == Key.V) {       //    view log
                        return;
                    }
                }
            }
            // Any other key clears the error and rechecks readiness. The typed text goes in the
            // second argument and null in the first, the same as in the target-location handler.
            RemoveTargetCloudAttachmentLocationErrorDescription();
            _mainWindow_VM.SelectedSession.CheckIfReadyToStart(null, tbxTargetCloudAttachmentLocation.Text);
        }

        //--------------------------------------------------------------------------------------------

        private void TbxTargetCloudAttachmentLocation_LostFocus(object sender, RoutedEventArgs e) {
            // The attachment location reaches the bound source here or through UpdateBoundSources;
            // typing alone only clears the error and rechecks readiness.
            ChangeTargetCloudAttachmentLocation(tbxTargetCloudAttachmentLocation.Text);
        }

        //--------------------------------------------------------------------------------------------

        private void RemoveTargetCloudAttachmentLocationErrorDescription() {
            _mainWindow_VM.SelectedSession.TargetCloudAttachmentLocationErrorDescription = "";
            _mainWindow_VM.SelectedSession.TargetCloudAttachmentLocationErrorVisibility = Visibility.Collapsed;
        }

        //--------------------------------------------------------------------------------------------

        public void ChangeTargetCloudAttachmentLocation(string newTargetCloudAttachmentLocation) {
            // The target mail format drives both the guard and the PST check, so changing the
            // attachment location of a PST target also clears TargetPstPassword. Unlike
            // ChangeTargetMailLocation, nothing is remembered per format and
            // EnableOpenTargetLocation is left unchanged.
            if (_mainWindow_VM.SelectedSession != null && MailFormatHelper.AcceptsLocation(_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat, true)) {
                if (newTargetCloudAttachmentLocation != _mainWindow_VM.SelectedSession.SessionSettings.TargetCloudAttachmentLocation) {
                    BindingExpression be = BindingOperations.GetBindingExpression(tbxTargetCloudAttachmentLocation, TextBox.TextProperty);
                    be.UpdateSource();
                    if (MailFormatHelper.IsPstFormat(_mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat)) {
                        _mainWindow_VM.SelectedSession.SessionSettings.TargetPstPassword = "";
                    }
                } else {
                    BindingExpression be = BindingOperations.GetBindingExpression(tbxTargetCloudAttachmentLocation, TextBox.TextProperty);
                    be.UpdateSource();
                }
            }
        }

        //--------------------------------------------------------------------------------------------

        // Methods

        //--------------------------------------------------------------------------------------------

        public void SaveAllFields() {
            // Commits both mail location boxes, source first, through the same paths as focus
            // loss. A changed source location can therefore kill the tree console and rebuild the
            // tree.
            ChangeSourceMailLocation(tbxSourceMailLocation.Text);
            ChangeTargetMailLocation(tbxTargetMailLocation.Text);
        }

        //--------------------------------------------------------------------------------------------

        private void TvSourceFolderTreeView_KeyUp(object sender, KeyEventArgs e) {
            // Space toggles the check mark on the selected node. The cast expects every tree item
            // to be a FolderTree_VM.
            if (tvSourceFolderTreeView.SelectedItem != null && e.Key == Key.Space) {
                FolderTree_VM ftvm = (FolderTree_VM) tvSourceFolderTreeView.SelectedItem;
                ftvm.IsChecked = !((FolderTree_VM) tvSourceFolderTreeView.SelectedItem).IsChecked;
            }
        }

        //--------------------------------------------------------------------------------------------

        private void HlkPasswordSourcePstFile_Click(object sender, RoutedEventArgs e) {
            _mainWindow_VM.SetPasswordSourcePstFile();
        }

        //--------------------------------------------------------------------------------------------

        private void HlkPasswordTargetPstFile_Click(object sender, RoutedEventArgs e) {
            _mainWindow_VM.SetPasswordTargetPstFile();
        }

        //--------------------------------------------------------------------------------------------

        public string GetLiveText_SourceMailLocation() {            // Recorder support
            // Reads the control rather than the session, so the result includes text that has not
            // yet been pushed through the binding.
            return tbxSourceMailLocation.Text;
        }

        //--------------------------------------------------------------------------------------------

        public string GetLiveText_TargetMailLocation() {            // Recorder support
            return tbxTargetMailLocation.Text;
        }

        //--------------------------------------------------------------------------------------------

        public string GetLiveText_TargetPstFile() {                 // Recorder support
            // Same as the location readers, but for the target PST file box.
            return tbxTargetPstFile.Text;
        }

        //--------------------------------------------------------------------------------------------

        // DispatcherTimer for SourceMailLocationChanged

        //--------------------------------------------------------------------------------------------

        private void _DispatcherTimer_SourceMailLocationChanged_Start() {
            // Same pattern as the delegate timer: Start adds the tick handler, so it has to follow
            // Stop to avoid a second handler, and a null timer field makes both methods do
            // nothing.
            if (_exDispatcherTimer_SourceMailLocationChanged != null) {
                _exDispatcherTimer_SourceMailLocationChanged.Tick += _DispatcherTimer_SourceMailLocationChanged_Tick;
                _exDispatcherTimer_SourceMailLocationChanged.Start();
            }
        }

        //--------------------------------------------------------------------------------------------

        private void _DispatcherTimer_SourceMailLocationChanged_Stop() {
            if (_exDispatcherTimer_SourceMailLocationChanged != null) {
                _exDispatcherTimer_SourceMailLocationChanged.Stop();
                _exDispatcherTimer_SourceMailLocationChanged.Tick -= _DispatcherTimer_SourceMailLocationChanged_Tick;
            }
        }

        //--------------------------------------------------------------------------------------------

        private void _DispatcherTimer_SourceMailLocationChanged_Tick(object sender, EventArgs e) {
            // Stopping before the commit means each restarted countdown fires only once.
            _DispatcherTimer_SourceMailLocationChanged_Stop();
            Run_ChangeSourceMailLocation();
        }

        //--------------------------------------------------------------------------------------------

        private void Run_ChangeSourceMailLocation() {
            // Reads the text when the timer ticks, so the latest typed value is committed, without
            // force.
            ChangeSourceMailLocation(tbxSourceMailLocation.Text);
        }

        //--------------------------------------------------------------------------------------------

        private void TbxSourceMailLocation_KeyUp(object sender, KeyEventArgs e) {
            // _savSourceMailLocation holds the text seen at the last handled key, so keys that
            // change nothing, such as arrows, skip all of this. Example: typing "x" after
            // "D:\Mail" changes the text, so the error clears, readiness is rechecked, the saved
            // text becomes "D:\Mail" followed by "x", and the timer restarts.
            if (_savSourceMailLocation != tbxSourceMailLocation.Text) {
                RemoveSourceMailLocationErrorDescription();
                _mainWindow_VM.SelectedSession.CheckIfReadyToStart(tbxSourceMailLocation.Text, null);
                _savSourceMailLocation = tbxSourceMailLocation.Text;
                _mainWindow_VM.SelectedSession.Update_PasswordSourcePstFileLink();
                // The delayed commit is armed only when the source format differs from the enum's
                // default value.
                if (_mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat != default(MailFormat)) {
                    _DispatcherTimer_SourceMailLocationChanged_Stop();
                    _DispatcherTimer_SourceMailLocationChanged_Start();
                }
            }
        }

        //--------------------------------------------------------------------------------------------

        private void TbxSourceMailLocation_TextChanged(object sender, TextChangedEventArgs e) {
            // TextChanged also fires on programmatic changes, such as the locate link filling the
            // box, which KeyUp does not see; only the password link is refreshed here.
            _mainWindow_VM.SelectedSession?.Update_PasswordSourcePstFileLink();
        }

        //--------------------------------------------------------------------------------------------

        private void RemoveSourceMailLocationErrorDescription() {
            _mainWindow_VM.SelectedSession.RemoveSourceMailLocationErrorDescription();
        }

        //--------------------------------------------------------------------------------------------

        private void HlkEditTargetEmailFieldList_Click(object sender, RoutedEventArgs e) {
            EditTargetEmailFieldList();
        }

        //--------------------------------------------------------------------------------------------

        private void EditTargetEmailFieldList() {
            // Holding left Ctrl opens the fields file in Notepad, using the copy under
            // App.UserTemplatesFolderPath if it exists and otherwise the path under
            // App.TemplatesFolderPath. Without Ctrl, the view model's editor opens, but only when
            // a session is selected.
            if (Keyboard.IsKeyDown(Key.LeftCtrl)) {
                string emailFieldListFullFileName = System.IO.Path.Combine(App.UserTemplatesFolderPath, App.FieldsFolderName, _mainWindow_VM.SelectedSession.SessionSettings.FieldsFileFullName);
                if (!File.Exists(emailFieldListFullFileName)) {
                    emailFieldListFullFileName = System.IO.Path.Combine(App.TemplatesFolderPath, App.FieldsFolderName, _mainWindow_VM.SelectedSession.SessionSettings.FieldsFileFullName);
                }
                Process.Start("notepad.exe", emailFieldListFullFileName);
            } else if (_mainWindow_VM.SelectedSession != null) {
                _mainWindow_VM.EditTargetEmailFieldList();
            }
        }

        //--------------------------------------------------------------------------------------------

        private void HlkAddTargetEmailFieldList_Click(object sender, RoutedEventArgs e) {
            _mainWindow_VM.AddTargetEmailFieldList();
        }

        //--------------------------------------------------------------------------------------------

        private void TbxTargetMailLocation_KeyUp(object sender, KeyEventArgs e) {
            // Tab is ignored here as well, so moving focus into the box with Tab does not clear
            // its error or trigger a readiness check.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.Tab) {
                return;
            }
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                if (e.Key == Key.C) {       //    show _Page_Log_
                    return;
                }
            }
            if (_mainWindow_VM.SelectedSession.IsConsoleRunning) {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                    if (e.Key == Key.X) {       //    stop process
                        return;
                    }
                }
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                    if (e.Key == Key.V) {       //    view log
                        return;
                    }
                }
            }
            RemoveTargetMailLocationErrorDescription();
            _mainWindow_VM.SelectedSession.CheckIfReadyToStart(null, tbxTargetMailLocation.Text);
        }

        //--------------------------------------------------------------------------------------------

        private void TbxTargetPstFile_KeyUp(object sender, KeyEventArgs e) {
            if (_mainWindow_VM.SelectedSession != null) {
                // Each key clears the PST file error and refreshes the password link for the typed
                // name.
                _mainWindow_VM.SelectedSession.RemoveTargetPstFileErrorDescription();
                _mainWindow_VM.SelectedSession.Update_PasswordTargetPstFileLink();
            }
        }

        //--------------------------------------------------------------------------------------------

        private void TbxTargetPstFile_TextChanged(object sender, TextChangedEventArgs e) {
            // Text changes also refresh the select-location link, which the key handler does not
            // do.
            if (_mainWindow_VM.SelectedSession != null) {
                _mainWindow_VM.SelectedSession.Update_PasswordTargetPstFileLink();
                _mainWindow_VM.SelectedSession.Update_SelectTargetMailLocationLink();
            }
        }

        //--------------------------------------------------------------------------------------------

        private void TbxTargetFolderPathTemplate_KeyUp(object sender, KeyEventArgs e) {
            _mainWindow_VM.SelectedSession?.RemoveTargetFolderPathTemplateErrorDescription();
        }

        //--------------------------------------------------------------------------------------------

        private void TbxTargetFileNameTemplate_TextChanged(object sender, TextChangedEventArgs e) {
            _mainWindow_VM.SelectedSession?.RemoveTargetFileNameTemplateErrorDescription();
        }

        //--------------------------------------------------------------------------------------------

        private void CmbxTargetFieldsFileName_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Index 0 disables the edit link. Any other index enables it, including -1 when
            // nothing is selected.
            hlkEditTargetEmailFieldList.IsEnabled = cmbxTargetFieldsFileName.SelectedIndex != 0;
            _mainWindow_VM.SelectedSession?.RemoveTargetFieldsFileNameErrorDescription();
        }

        //--------------------------------------------------------------------------------------------

        public void ShowSelectedFoldersLabel(bool show) {
            lblSelectedFoldersLabel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        //--------------------------------------------------------------------------------------------

        private void PwdSourcePassword_PasswordChanged(object sender, RoutedEventArgs e) {
            // Emptiness is tested through SecurePassword.Length, so the placeholder shows only
            // while the box holds zero characters.
            tbxSourcePassword_placeholder.Visibility = pwdSourcePassword.SecurePassword.Length > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        //--------------------------------------------------------------------------------------------

        public void UpdateBoundSources() {
            // Commits the session name. A non-empty ValidatedName that IsSessionNameAlreadyExists
            // reports as free for this DisplayIndex becomes Name. An empty or taken name is reset
            // to the current Name and its error text is cleared.
            if (_mainWindow_VM.SelectedSession != null) {
                if (!string.IsNullOrEmpty(_mainWindow_VM.SelectedSession.ValidatedName)) {
                    if (!_mainWindow_VM.Project.IsSessionNameAlreadyExists(_mainWindow_VM.SelectedSession.DisplayIndex, _mainWindow_VM.SelectedSession.ValidatedName)) {
                        _mainWindow_VM.SelectedSession.Name = _mainWindow_VM.SelectedSession.ValidatedName;
                    } else {
                        _mainWindow_VM.SelectedSession.ValidatedName = _mainWindow_VM.SelectedSession.Name;
                        _mainWindow_VM.SelectedSession.RemoveSessionNameErrorDescription();
                    }
                } else {
                    _mainWindow_VM.SelectedSession.ValidatedName = _mainWindow_VM.SelectedSession.Name;
                    _mainWindow_VM.SelectedSession.RemoveSessionNameErrorDescription();
                }
                // PasswordBox.Password is not a bindable property in WPF, so for a Proofpoint
                // source the zip password is copied across here, and only while the settings page
                // is the selected one.
                if (_mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat == MailFormat.Proofpoint && _mainWindow_VM.IsSessionSettingsPageSelected) {
                    _mainWindow_VM.SetSourceZipPassword(pwdSourcePassword.Password);
                }
            }
            // The three location boxes are pushed even when no session is selected, and without
            // the change checks of the Change methods, so no tree rebuild or password clearing
            // happens here.
            BindingExpression be = BindingOperations.GetBindingExpression(tbxSourceMailLocation, TextBox.TextProperty);
            be.UpdateSource();
            be = BindingOperations.GetBindingExpression(tbxTargetMailLocation, TextBox.TextProperty);
            be.UpdateSource();
            be = BindingOperations.GetBindingExpression(tbxTargetCloudAttachmentLocation, TextBox.TextProperty);
            be.UpdateSource();
        }

        //--------------------------------------------------------------------------------------------

        private void PwdSourcePassword_Loaded(object sender, RoutedEventArgs e) {
            // Fills the box from the stored zip password when the control loads, because no
            // binding fills it.
            pwdSourcePassword.Password = _mainWindow_VM.SelectedSession?.SessionSettings.SourceZipPassword;
        }

        //--------------------------------------------------------------------------------------------

        private void ChbxSourceMimecastDownload_Checked(object sender, RoutedEventArgs e) {
            // Checking the Mimecast download option pre-fills the target section from the session
            // settings.
            _mainWindow_VM.SelectedSession?.SessionSettings.PreFillTargetSection();
        }

        //--------------------------------------------------------------------------------------------

        private void ChxIncrementalProcessing_Checked(object sender, RoutedEventArgs e) {
            if (_mainWindow_VM.SelectedSession != null) {
                // Incremental processing depends on saving incremental data. Checking processing
                // turns saving on, and the unchecked handler for saving turns processing off, so
                // processing is never left on while saving is off.
                _mainWindow_VM.SelectedSession.SessionSettings.SaveIncrementalData = true;
            }
        }

        //--------------------------------------------------------------------------------------------

        private void ChbxSaveIncrementalData_Unchecked(object sender, RoutedEventArgs e) {
            if (_mainWindow_VM.SelectedSession != null) {
                _mainWindow_VM.SelectedSession.SessionSettings.IncrementalProcessing = false;
            }
        }

        //--------------------------------------------------------------------------------------------

        private void ChxSearchFileMetadata_Checked(object sender, RoutedEventArgs e) {
            if (_mainWindow_VM.SelectedSession != null) {
                // Searching file metadata or inside containers depends on attachment search.
                // Checking either one turns SearchAttachments on, and unchecking attachments turns
                // both off in the handler below.
                _mainWindow_VM.SelectedSession.SessionSettings.SearchAttachments = true;
            }
        }

        //--------------------------------------------------------------------------------------------

        private void ChxSearchInContainers_Checked(object sender, RoutedEventArgs e) {
            if (_mainWindow_VM.SelectedSession != null) {
                _mainWindow_VM.SelectedSession.SessionSettings.SearchAttachments = true;
            }
        }

        //--------------------------------------------------------------------------------------------

        private void ChxSearchAttachments_Unchecked(object sender, RoutedEventArgs e) {
            if (_mainWindow_VM.SelectedSession != null) {
                _mainWindow_VM.SelectedSession.SessionSettings.SearchInContainers = false;
                _mainWindow_VM.SelectedSession.SessionSettings.SearchFileMetadata = false;
            }
        }

        //--------------------------------------------------------------------------------------------

        private void FSPopup_SelectSourceFolderOrFile_SelectionChanged(object sender, EventArgs e) { // Simulating ComboBox
            // Items are compared as strings. "Folder…" opens the folder picker and any other item
            // opens the file picker; both start from the current text.
            if (FSPopup_SelectSourceFolderOrFile.SelectedItem == "Folder…") {
                _mainWindow_VM.SelectSourceMailFolderLocation(tbxSourceMailLocation.Text);
            } else {
                _mainWindow_VM.SelectSourceMailFileLocation(tbxSourceMailLocation.Text);
            }
        }

        //--------------------------------------------------------------------------------------------

        private void FSPopup_MoreSourceEmailAddress_SelectionChanged(object sender, EventArgs e) {        // Simulating ComboBox
            // The source and target popups differ only in the bool they pass, which is true for
            // the source. An item that matches none of the three strings does nothing.
            if (FSPopup_MoreSourceEmailAddress.SelectedItem == "Import") {
                _mainWindow_VM.ImportSourceA4MFile();
            } else if (FSPopup_MoreSourceEmailAddress.SelectedItem == "Remove") {
                DeleteOAuthTokenFile(true);
            } else if (FSPopup_MoreSourceEmailAddress.SelectedItem == "Revalidate") {
                _mainWindow_VM.AddEmailAddress(true, true);
            }
        }

        //--------------------------------------------------------------------------------------------

        private void FSPopup_MoreTargetEmailAddress_SelectionChanged(object sender, EventArgs e) {      // Simulating ComboBox
            if (FSPopup_MoreTargetEmailAddress.SelectedItem == "Import") {
                _mainWindow_VM.ImportTargetA4MFile();
            } else if (FSPopup_MoreTargetEmailAddress.SelectedItem == "Remove") {
                DeleteOAuthTokenFile(false);
            } else if (FSPopup_MoreTargetEmailAddress.SelectedItem == "Revalidate") {
                _mainWindow_VM.AddEmailAddress(false, true);
            }
        }

        //--------------------------------------------------------------------------------------------

        private void FSPopup_MoreSourceIMAPTokenFile_SelectionChanged(object sender, EventArgs e) {        // Simulating ComboBox
            // Same dispatch for the IMAP token file. Import uses the same A4M import as the email
            // popup, while Remove and Revalidate go to the IMAP file methods.
            if (FSPopup_MoreSourceIMAPTokenFile.SelectedItem == "Import") {
                _mainWindow_VM.ImportSourceA4MFile();
            } else if (FSPopup_MoreSourceIMAPTokenFile.SelectedItem == "Remove") {
                DeleteImapFile(true);
            } else if (FSPopup_MoreSourceIMAPTokenFile.SelectedItem == "Revalidate") {
                _mainWindow_VM.AddImapFile(true, true);
            }
        }

        //--------------------------------------------------------------------------------------------

        private void FSPopup_MoreTargetIMAPTokenFile_SelectionChanged(object sender, EventArgs e) {        // Simulating ComboBox
            if (FSPopup_MoreTargetIMAPTokenFile.SelectedItem == "Import") {
                _mainWindow_VM.ImportTargetA4MFile();
            } else if (FSPopup_MoreTargetIMAPTokenFile.SelectedItem == "Remove") {
                DeleteImapFile(false);
            } else if (FSPopup_MoreTargetIMAPTokenFile.SelectedItem == "Revalidate") {
                _mainWindow_VM.AddImapFile(false, true);
            }
        }

        //--------------------------------------------------------------------------------------------

        private void FSPopup_SelectTokenization_BS_SelectionChanged(object sender, EventArgs e) {
            // The selected string is stored as the label, and Tokenization is true only when that
            // string equals TokenizationMode.On.ToString(), which is "On". Any other item sets it
            // to false.
            _mainWindow_VM.SelectedSession.SessionSettings.TokenizationLabel = FSPopup_SelectTokenization_BS.SelectedItem;
            _mainWindow_VM.SelectedSession.SessionSettings.Tokenization = FSPopup_SelectTokenization_BS.SelectedItem == TokenizationMode.On.ToString();
        }

        //--------------------------------------------------------------------------------------------

        private void FSPopup_CaseDetection_BS_SelectionChanged(object sender, EventArgs e) {
            // SmartCaseDetection is true only for the item equal to CaseDetection.Auto.ToString().
            // This handler sets the flag before the label, the reverse of the order in the
            // tokenization handlers.
            _mainWindow_VM.SelectedSession.SessionSettings.SmartCaseDetection = FSPopup_CaseDetection_BS.SelectedItem == CaseDetection.Auto.ToString();
            _mainWindow_VM.SelectedSession.SessionSettings.CaseDetectionLabel = FSPopup_CaseDetection_BS.SelectedItem;
        }

        //--------------------------------------------------------------------------------------------

        private void FSPopup_SelectTokenization_SelectionChanged(object sender, EventArgs e) {
            // Same as the _BS tokenization handler but fed by the other popup; both write the same
            // two settings.
            _mainWindow_VM.SelectedSession.SessionSettings.TokenizationLabel = FSPopup_SelectTokenization.SelectedItem;
            _mainWindow_VM.SelectedSession.SessionSettings.Tokenization = FSPopup_SelectTokenization.SelectedItem == TokenizationMode.On.ToString();
        }

        //--------------------------------------------------------------------------------------------

        private void FSPopup_CaseDetection_SelectionChanged(object sender, EventArgs e) {
            // Same as the _BS case detection handler but fed by the other popup, so the last popup
            // changed sets both values.
            _mainWindow_VM.SelectedSession.SessionSettings.SmartCaseDetection = FSPopup_CaseDetection.SelectedItem == CaseDetection.Auto.ToString();
            _mainWindow_VM.SelectedSession.SessionSettings.CaseDetectionLabel = FSPopup_CaseDetection.SelectedItem;
        }
    }
}
