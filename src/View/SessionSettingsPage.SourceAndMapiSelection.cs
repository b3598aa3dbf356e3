/*
 * Keeps the selected session's source and target settings in step with the combo boxes on the
 * session settings page: source format, source IMAP or token file, and source and target MAPI
 * profile and store. Most handlers compare the new pick with what the session settings hold, push
 * the pick into its binding with an explicit UpdateSource, and reset dependent state only on a
 * real change. That state includes the source folder tree, IMAP namespaces and MAPI store lists.
 * The format handler also shows or hides panels and sets the SessionSettings Show* flags, several
 * of which are also gated by the A4MLicense object. With no selected session, the handlers skip
 * all of this, apart from the binding push in the two IMAP-file handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using SyviZa.ViewModel;
namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for SessionSettingsPage.xaml
    /// </summary>
    public partial class SessionSettingsPage : Page
    {
        
        /// <summary>
        /// Handles a new source format. It collapses the shared optional panels and then follows
        /// one of five branches: Gmail, Microsoft365, IMAP, MAPI, or all other formats. Each branch
        /// writes the pick back through the binding and clears or rebuilds the folder tree only
        /// when the format differs from the stored SourceMailFormat. The refresh calls at the end
        /// run whenever a session is selected, even when the combo box has no selection.
        /// </summary>
        private void CbxSourceFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null)
            {
                // Source error descriptions are cleared only while Into_SelectedSessionIndex is
                // false; while it is true, the existing ones are left in place.
                if (!_mainWindow_VM.Into_SelectedSessionIndex)
                {
                    _mainWindow_VM.SelectedSession.RemoveSourceMailFormatErrorDescription();
                    _mainWindow_VM.SelectedSession.RemoveSourceMailLocationErrorDescription();
                    _mainWindow_VM.SelectedSession.RemoveSourceOAuthTokenFileErrorDescription();
                    _mainWindow_VM.SelectedSession.RemoveSourceImapFileErrorDescription();
                }
                // With a null selection, all panel and flag changes below are skipped, but the
                // refresh chain at the end of the method still runs.
                if (((ComboBox)sender).SelectedItem != null)
                {
                    // Start from a known state: these optional panels are collapsed and the
                    // location label is reset, so each branch only turns on what its format uses.
                    // A localized lookup that returns null becomes an empty label through ??.
                    stpSourceHasOutlookOption.Visibility = Visibility.Collapsed;
                    stpSourceMimecastDownload.Visibility = Visibility.Collapsed;
                    stpSourcePassword.Visibility = Visibility.Collapsed;
                    wrpPasswordSourcePstFile.Visibility = Visibility.Collapsed;
                    wrpFindSourceMailLocation.Visibility = Visibility.Collapsed;
                    lblSourceMailLocation.Content = App.Localized["lblLocation"] ?? "";

                    // Defaults that later branches override: MAPI turns ShowMapiOpenRemoteStore on
                    // and ShowSkipUnpurged off, and the PST path with Outlook also turns
                    // ShowSkipUnpurged off.
                    _mainWindow_VM.SelectedSession.SessionSettings.ShowMapiOpenRemoteStore = false;
                    _mainWindow_VM.SelectedSession.SessionSettings.ShowSkipUnpurged = true;

                    // The items must be KeyValuePair<MailFormat, string>; the Key drives every
                    // branch below. Any other item type makes this cast throw
                    // InvalidCastException.
                    MailFormat tmp_sourceFormat_V = ((KeyValuePair<MailFormat, string>)((ComboBox)sender).SelectedItem).Key;
                    string tmp_sourceFormat_S = ((KeyValuePair<MailFormat, string>)((ComboBox)sender).SelectedItem).Value;

                    // SourceMailLocation is replaced with the location that
                    // GetLastSourceMailLocationFromFormat returns for the new format, so each
                    // format carries its own location instead of inheriting the previous format's
                    // path.
                    _mainWindow_VM.SelectedSession.SessionSettings.SourceMailLocation = _mainWindow_VM.SelectedSession.SessionSettings.GetLastSourceMailLocationFromFormat(tmp_sourceFormat_V);
                    // Each option needs both the format's consent and the license's. A format that
                    // accepts hidden folders under a license that forbids them gives false. The
                    // unpurged check also reads SourceHasOutlookOption as it stands at this
                    // moment. The MAPI branch overwrites both flags with the license values alone.
                    _mainWindow_VM.SelectedSession.SessionSettings.ShowIncludeHiddenFolders = MailFormatHelper.AcceptsIncludeHiddenFoldersOption(tmp_sourceFormat_V) && _mainWindow_VM.A4MLicense.CanShowIncludeHiddenFoldersOption;
                    _mainWindow_VM.SelectedSession.SessionSettings.ShowIncludeUnpurgedFolder = MailFormatHelper.AcceptsIncludeUnpurgedFolderOption(tmp_sourceFormat_V, _mainWindow_VM.SelectedSession.SessionSettings.SourceHasOutlookOption) && _mainWindow_VM.A4MLicense.CanShowIncludeUnpurgedFolderOption;

                    // ZimbraZCS hides the whole source settings panel and resets the folder tree.
                    // Every other format shows the panel and refreshes the selected-folders label
                    // instead.
                    if (tmp_sourceFormat_V == MailFormat.ZimbraZCS)
                    {
                        stpSourceSettings.Visibility = Visibility.Collapsed;
                        _mainWindow_VM.SelectedSession.ResetSourceFolderTree(false);
                    }
                    else
                    {
                        stpSourceSettings.Visibility = Visibility.Visible;
                        _mainWindow_VM.SelectedSession.UpdateSelectedFoldersLabel();
                    }

                    // Gmail takes a mail address rather than a location, so only the address panel
                    // stays visible. The native filter follows the license, and the native search
                    // query is offered.
                    if (tmp_sourceFormat_V == MailFormat.Gmail)
                    {
                        stpSourceMailLocation.Visibility = Visibility.Collapsed;
                        stpSourceMailAddress.Visibility = Visibility.Visible;
                        stpSourceIMAP.Visibility = Visibility.Collapsed;
                        stpSourceMapiProfile.Visibility = Visibility.Collapsed;

                        _mainWindow_VM.SelectedSession.SessionSettings.ShowNativeFilterSection = _mainWindow_VM.A4MLicense.CanShowNativeFilterSection;
                        _mainWindow_VM.SelectedSession.SessionSettings.ShowNativeSearchQuery = true;

                        // The check runs before UpdateSource, so it compares against the stored
                        // format as it stood before this pick. On a real change, the folder tree
                        // is cleared, the address combo is set back to "(None)" and the tree is
                        // reset. Re-picking the same format only pushes the binding and leaves the
                        // tree intact.
                        if (tmp_sourceFormat_V != _mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat)
                        {
                            // cbxSourceFormat's SelectedValue must carry a binding; otherwise
                            // GetBindingExpression returns null and UpdateSource throws
                            // NullReferenceException.
                            BindingExpression _BE_Source_StartFormat = BindingOperations.GetBindingExpression(cbxSourceFormat, ComboBox.SelectedValueProperty);
                            _BE_Source_StartFormat.UpdateSource();

                            _mainWindow_VM.SelectedSession.ClearSourceFolderTree(true, true);
                            cbxSourceMailAddress.SelectedValue = "(None)";
                            _mainWindow_VM.SelectedSession.ResetSourceFolderTree(false);
                        }
                        else
                        {
                            BindingExpression _BE_Source_StartFormat = BindingOperations.GetBindingExpression(cbxSourceFormat, ComboBox.SelectedValueProperty);
                            _BE_Source_StartFormat.UpdateSource();
                        }

                        // OAuth tokens are refreshed on every Gmail pick, whether or not the
                        // format changed.
                        _mainWindow_VM.RefreshSourceOAuthTokens();
                    }
                    else if (tmp_sourceFormat_V == MailFormat.Microsoft365)
                    {
                        // Microsoft365 follows the same steps as Gmail: the address panel is
                        // shown, the native filter follows the license, and the search query is
                        // enabled.
                        stpSourceMailLocation.Visibility = Visibility.Collapsed;
                        stpSourceMailAddress.Visibility = Visibility.Visible;
                        stpSourceIMAP.Visibility = Visibility.Collapsed;
                        stpSourceMapiProfile.Visibility = Visibility.Collapsed;

                        _mainWindow_VM.SelectedSession.SessionSettings.ShowNativeFilterSection = _mainWindow_VM.A4MLicense.CanShowNativeFilterSection;
                        _mainWindow_VM.SelectedSession.SessionSettings.ShowNativeSearchQuery = true;

                        // On a real change, the tree is cleared and reset and the address picker
                        // returns to "(None)"; otherwise only the binding is pushed.
                        if (tmp_sourceFormat_V != _mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat)
                        {
                            BindingExpression _BE_Source_StartFormat = BindingOperations.GetBindingExpression(cbxSourceFormat, ComboBox.SelectedValueProperty);
                            _BE_Source_StartFormat.UpdateSource();

                            _mainWindow_VM.SelectedSession.ClearSourceFolderTree(true, true);
                            cbxSourceMailAddress.SelectedValue = "(None)";
                            _mainWindow_VM.SelectedSession.ResetSourceFolderTree(false);
                        }
                        else
                        {
                            BindingExpression _BE_Source_StartFormat = BindingOperations.GetBindingExpression(cbxSourceFormat, ComboBox.SelectedValueProperty);
                            _BE_Source_StartFormat.UpdateSource();
                        }

                        // As with Gmail, OAuth tokens are refreshed whether or not the format
                        // changed.
                        _mainWindow_VM.RefreshSourceOAuthTokens();
                    }
                    else if (tmp_sourceFormat_V == MailFormat.IMAP)
                    {
                        // IMAP uses its own panel for choosing a file; the location, address and
                        // MAPI panels are hidden.
                        stpSourceMailLocation.Visibility = Visibility.Collapsed;
                        stpSourceMailAddress.Visibility = Visibility.Collapsed;
                        stpSourceIMAP.Visibility = Visibility.Visible;
                        stpSourceMapiProfile.Visibility = Visibility.Collapsed;

                        _mainWindow_VM.SelectedSession.SessionSettings.ShowNativeFilterSection = _mainWindow_VM.A4MLicense.CanShowNativeFilterSection;
                        _mainWindow_VM.SelectedSession.SessionSettings.ShowNativeSearchQuery = true;

                        // On a real change, SourceImapFullFileName is emptied as well. While it
                        // stays empty, the IMAP file handler's comparison treats any file other
                        // than "(None)" as new and rebuilds namespaces and the tree for it.
                        if (tmp_sourceFormat_V != _mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat)
                        {
                            BindingExpression _BE_Source_StartFormat = BindingOperations.GetBindingExpression(cbxSourceFormat, ComboBox.SelectedValueProperty);
                            _BE_Source_StartFormat.UpdateSource();

                            _mainWindow_VM.SelectedSession.SessionSettings.SourceImapFullFileName = "";
                            _mainWindow_VM.SelectedSession.ClearSourceFolderTree(true, true);
                            cbxSourceImapAddress.SelectedValue = "(None)";
                            _mainWindow_VM.SelectedSession.ResetSourceFolderTree(false);
                        }
                        else
                        {
                            BindingExpression _BE_Source_StartFormat = BindingOperations.GetBindingExpression(cbxSourceFormat, ComboBox.SelectedValueProperty);
                            _BE_Source_StartFormat.UpdateSource();
                        }

                        // The token file link and the IMAP file list are refreshed on every IMAP
                        // pick, including re-picks of the same format.
                        _mainWindow_VM.SelectedSession.Update_EditSourceImapTokenFileLink();
                        _mainWindow_VM.RefreshSourceImapFiles();
                    }
                    else if (tmp_sourceFormat_V == MailFormat.MAPI)
                    {
                        // MAPI shows only the profile panel. It enables ShowMapiOpenRemoteStore
                        // and disables ShowSkipUnpurged and the native search query. The hidden
                        // and unpurged folder options come from the license alone, overriding the
                        // format-based values set above.
                        stpSourceMailLocation.Visibility = Visibility.Collapsed;
                        stpSourceMailAddress.Visibility = Visibility.Collapsed;
                        stpSourceIMAP.Visibility = Visibility.Collapsed;
                        stpSourceMapiProfile.Visibility = Visibility.Visible;

                        _mainWindow_VM.SelectedSession.SessionSettings.ShowMapiOpenRemoteStore = true;
                        _mainWindow_VM.SelectedSession.SessionSettings.ShowSkipUnpurged = false;
                        _mainWindow_VM.SelectedSession.SessionSettings.ShowNativeFilterSection = _mainWindow_VM.A4MLicense.CanShowNativeFilterSection;
                        _mainWindow_VM.SelectedSession.SessionSettings.ShowNativeSearchQuery = false;
                        _mainWindow_VM.SelectedSession.SessionSettings.ShowIncludeHiddenFolders = _mainWindow_VM.A4MLicense.CanShowIncludeHiddenFoldersOption;
                        _mainWindow_VM.SelectedSession.SessionSettings.ShowIncludeUnpurgedFolder = _mainWindow_VM.A4MLicense.CanShowIncludeUnpurgedFolderOption;

                        // On a real change, the profile and the store return to their localized
                        // defaults, both the current and the Delayed copy. The profile list is
                        // reloaded before the store is reset and its list reloaded. The tree is
                        // cleared and reset, then rebuilt only when IsChecked_SelectInFolderTree
                        // is set.
                        if (tmp_sourceFormat_V != _mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat)
                        {
                            BindingExpression _BE_Source_StartFormat = BindingOperations.GetBindingExpression(cbxSourceFormat, ComboBox.SelectedValueProperty);
                            _BE_Source_StartFormat.UpdateSource();

                            _mainWindow_VM.SelectedSession.SessionSettings.SourceMapiProfile = App.Localized["strDefaultMapiProfile"] ?? "";
                            _mainWindow_VM.SelectedSession.SessionSettings.DelayedSourceMapiProfile = App.Localized["strDefaultMapiProfile"] ?? "";
                            _mainWindow_VM.SelectedSession.ReloadSourceMapiProfiles();

                            _mainWindow_VM.SelectedSession.SessionSettings.SourceMapiStore = App.Localized["strDefaultMapiStore"] ?? "";
                            _mainWindow_VM.SelectedSession.SessionSettings.DelayedSourceMapiStore = App.Localized["strDefaultMapiStore"] ?? "";
                            _mainWindow_VM.SelectedSession.ReloadSourceMapiStores(true, true);

                            _mainWindow_VM.SelectedSession.ClearSourceFolderTree(true, true);
                            _mainWindow_VM.SelectedSession.ResetSourceFolderTree(false);
                            if (_mainWindow_VM.SelectedSession.SessionSettings.IsChecked_SelectInFolderTree) _mainWindow_VM.SelectedSession.BuildSourceFolderTree();
                        }
                        else
                        {
                            BindingExpression _BE_Source_StartFormat = BindingOperations.GetBindingExpression(cbxSourceFormat, ComboBox.SelectedValueProperty);
                            _BE_Source_StartFormat.UpdateSource();
                        }
                    }
                    else
                    {
                        // Proofpoint paired with a CSV_Report target pre-fills the target section;
                        // the target combo must have a selection for its key to be read. Mimecast
                        // only adds the download panel. Both checks sit in one if/else-if, so at
                        // most one of them acts.
                        if (tmp_sourceFormat_V == MailFormat.Proofpoint && cbxTargetFormat.SelectedItem != null && ((KeyValuePair<MailFormat, string>)cbxTargetFormat.SelectedItem).Key == MailFormat.CSV_Report)
                        {
                            _mainWindow_VM.SelectedSession.SessionSettings.PreFillTargetSection();
                        }
                        else if (tmp_sourceFormat_V == MailFormat.Mimecast)
                        {
                            stpSourceMimecastDownload.Visibility = Visibility.Visible;
                        }

                        // The first matching test sets the placeholder. A format that passes both
                        // path tests gets the path-only text and no folder-or-file popup. A format
                        // matching none of these tests keeps whatever placeholder text the box
                        // already had.
                        if (MailFormatHelper.AcceptsOnlyPathName(tmp_sourceFormat_V, true))
                        {
                            tbxSourceMailLocation_placeholder.Text = App.Localized["lblEnterExistingPathName"] ?? "";
                            _mainWindow_VM.SelectedSession.ShowSourceFolderOrFilePopup = false;
                        }
                        else if (MailFormatHelper.AcceptsPathOrFileName(tmp_sourceFormat_V, true))
                        {
                            tbxSourceMailLocation_placeholder.Text = App.Localized["lblEnterExistingPathOrFileName"] ?? "";
                            _mainWindow_VM.SelectedSession.ShowSourceFolderOrFilePopup = true;
                        }
                        else if (tmp_sourceFormat_V == MailFormat.OLM)
                        {
                            // OLM, OST and PST each take a single existing file, so the location
                            // label is renamed for that file type and the folder-or-file popup is
                            // turned off.
                            tbxSourceMailLocation_placeholder.Text = App.Localized["lblEnterExistingFileName"] ?? "";
                            lblSourceMailLocation.Content = App.Localized["lblOlmFile"] ?? "";
                            _mainWindow_VM.SelectedSession.ShowSourceFolderOrFilePopup = false;
                        }
                        else if (tmp_sourceFormat_V == MailFormat.OST)
                        {
                            tbxSourceMailLocation_placeholder.Text = App.Localized["lblEnterExistingFileName"] ?? "";
                            lblSourceMailLocation.Content = App.Localized["lblOstFile"] ?? "";
                            _mainWindow_VM.SelectedSession.ShowSourceFolderOrFilePopup = false;
                            _mainWindow_VM.SelectedSession.SessionSettings.ShowSkipUnpurged = true;
                        }
                        else if (MailFormatHelper.IsPstFormat(tmp_sourceFormat_V))
                        {
                            tbxSourceMailLocation_placeholder.Text = App.Localized["lblEnterExistingFileName"] ?? "";
                            lblSourceMailLocation.Content = App.Localized["lblPstFile"] ?? "";
                            _mainWindow_VM.SelectedSession.ShowSourceFolderOrFilePopup = false;
                            // The PST path also reveals the password panel for the PST file.
                            wrpPasswordSourcePstFile.Visibility = Visibility.Visible;
                        }

                        // The Outlook option needs an MSG or PST format, Outlook installed, and
                        // the view model's availability flag for that format. For PST it also
                        // turns ShowSkipUnpurged off, overriding the default set earlier.
                        if (MailFormatHelper.IsMsgFormat(tmp_sourceFormat_V) && App.IsOutlookInstalled)
                        {
                            stpSourceHasOutlookOption.Visibility = (_mainWindow_VM.IsMsgSourceOutlookOptionAvailable) ? Visibility.Visible : Visibility.Collapsed;
                            txbSourceHasOutlookOption.Text = "Process using Outlook (recommended)";
                        }
                        else if (MailFormatHelper.IsPstFormat(tmp_sourceFormat_V) && App.IsOutlookInstalled)
                        {
                            stpSourceHasOutlookOption.Visibility = (_mainWindow_VM.IsPstSourceOutlookOptionAvailable) ? Visibility.Visible : Visibility.Collapsed;
                            txbSourceHasOutlookOption.Text = "Process using Outlook (recommended)";
                            _mainWindow_VM.SelectedSession.SessionSettings.ShowSkipUnpurged = false;
                        }

                        // The location finder is offered only for formats that MailFormatHelper
                        // says accept it.
                        if (MailFormatHelper.AcceptsMailLocationFinder(tmp_sourceFormat_V))
                        {
                            wrpFindSourceMailLocation.Visibility = Visibility.Visible;
                        }

                        if (tmp_sourceFormat_V == MailFormat.Proofpoint)
                        {
                            // Proofpoint adds the password panel on top of the location panel.
                            stpSourcePassword.Visibility = Visibility.Visible;
                        }

                        // These run after the format-specific steps, so every format on this path
                        // ends with the location panel shown and the address, IMAP and MAPI panels
                        // hidden.
                        stpSourceMailAddress.Visibility = Visibility.Collapsed;
                        stpSourceMailLocation.Visibility = Visibility.Visible;
                        stpSourceIMAP.Visibility = Visibility.Collapsed;
                        stpSourceMapiProfile.Visibility = Visibility.Collapsed;

                        // The native filter needs both the format's consent (which also depends on
                        // the current Outlook option) and the license; the native search query is
                        // switched off for all formats on this path.
                        if (MailFormatHelper.AcceptsNativeFilterSection(tmp_sourceFormat_V, _mainWindow_VM.SelectedSession.SessionSettings.SourceHasOutlookOption))
                        {
                            _mainWindow_VM.SelectedSession.SessionSettings.ShowNativeFilterSection = _mainWindow_VM.A4MLicense.CanShowNativeFilterSection;
                        }
                        else
                        {
                            _mainWindow_VM.SelectedSession.SessionSettings.ShowNativeFilterSection = false;
                        }

                        _mainWindow_VM.SelectedSession.SessionSettings.ShowNativeSearchQuery = false;

                        // The tree is touched only when folder-tree selection is checked and the
                        // format really changed. A ZimbraZCS pick never rebuilds here, since its
                        // tree was already reset above. In every other case only the binding is
                        // pushed.
                        if (_mainWindow_VM.SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
                        {
                            if (tmp_sourceFormat_V != MailFormat.ZimbraZCS && tmp_sourceFormat_V != _mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat)
                            {
                                BindingExpression _BE_Source_StartFormat = BindingOperations.GetBindingExpression(cbxSourceFormat, ComboBox.SelectedValueProperty);
                                _BE_Source_StartFormat.UpdateSource();

                                // On this path a real change also returns the IMAP address combo
                                // to "(None)", then clears, resets and rebuilds the tree in that
                                // order.
                                cbxSourceImapAddress.SelectedValue = "(None)";
                                _mainWindow_VM.SelectedSession.ClearSourceFolderTree(true, true);
                                _mainWindow_VM.SelectedSession.ResetSourceFolderTree(false);
                                _mainWindow_VM.SelectedSession.BuildSourceFolderTree();
                            }
                            else
                            {
                                BindingExpression _BE_Source_StartFormat = BindingOperations.GetBindingExpression(cbxSourceFormat, ComboBox.SelectedValueProperty);
                                _BE_Source_StartFormat.UpdateSource();
                            }
                        }
                        else
                        {
                            BindingExpression _BE_Source_StartFormat = BindingOperations.GetBindingExpression(cbxSourceFormat, ComboBox.SelectedValueProperty);
                            _BE_Source_StartFormat.UpdateSource();
                        }
                    }
                }

                // Runs for every call that has a selected session, including a null selection and
                // an unchanged format. Target compatibility errors are rechecked first, then the
                // filter text and warning, the visible sections, the target file name dictionary
                // before the file name format, and finally the folder-tree links.
                _mainWindow_VM.SelectedSession.CheckTargetMailFormatCompatibilityAndShowErrors();
                _mainWindow_VM.SelectedSession.SessionSettings.Notify_FilterIsOnText();
                _mainWindow_VM.SelectedSession.SessionSettings.Update_ShowWarningNativeFilterSection();
                _mainWindow_VM.SelectedSession.UpdateVisibleSections();
                _mainWindow_VM.SelectedSession.UpdateTargetFileNameFormatDictionary();
                _mainWindow_VM.SelectedSession.UpdateTargetFileNameFormat();
                _mainWindow_VM.SelectedSession.Update_ExportSourceFolderTreeLink();
                _mainWindow_VM.SelectedSession.Update_ReloadSourceFolderTreeLink();
                _mainWindow_VM.SelectedSession.Update_ShowHideEmptyFoldersLink(true);
            }
        }
        
        /// <summary>
        /// Handles a new IMAP file pick. It acts only when the stored format is IMAP and an item is
        /// selected. The Key of the KeyValuePair&lt;string, string&gt; item is the file name.
        /// "(None)" resets the tree; a name different from SourceImapFullFileName rebuilds
        /// namespaces and the tree; the same name only pushes the binding. With no session, it
        /// pushes the cbxSourceMailAddress binding instead.
        /// </summary>
        private void CbxSourceImapFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null)
            {
                if (!_mainWindow_VM.Into_SelectedSessionIndex)
                {
                    // As in the format handler, the IMAP file error is cleared only while
                    // Into_SelectedSessionIndex is false.
                    _mainWindow_VM.SelectedSession.RemoveSourceImapFileErrorDescription();
                }
                if (_mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat == MailFormat.IMAP && ((ComboBox)sender).SelectedItem != null)
                {
                    string tmp_sourceImapFile = ((KeyValuePair<string, string>)((ComboBox)sender).SelectedItem).Key;

                    // "(None)" means no file is chosen. The binding is pushed and the tree is
                    // reset with true, and namespaces are left alone.
                    if (tmp_sourceImapFile == "(None)")
                    {
                        BindingExpression _BE = BindingOperations.GetBindingExpression(cbxSourceImapAddress, ComboBox.SelectedValueProperty);
                        _BE.UpdateSource();

                        _mainWindow_VM.SelectedSession.ResetSourceFolderTree(true);
                    }
                    else if (tmp_sourceImapFile != _mainWindow_VM.SelectedSession.SessionSettings.SourceImapFullFileName)
                    {
                        BindingExpression _BE = BindingOperations.GetBindingExpression(cbxSourceImapAddress, ComboBox.SelectedValueProperty);
                        _BE.UpdateSource();

                        // The loaded flag is cleared before the reset, so the namespaces count as
                        // not loaded until they are rebuilt. They are rebuilt only when the
                        // checkbox is exactly true; an indeterminate (null) state counts as
                        // unchecked.
                        _mainWindow_VM.SelectedSession.IsSourceNamespacesLoaded = false;
                        _mainWindow_VM.SelectedSession.ResetSourceNamespaces(true);
                        if (chbxSourceHasNamespace.IsChecked == true) _mainWindow_VM.SelectedSession.BuildSourceNamespaces();

                        // The tree is cleared and reset for the new file; it is rebuilt at once
                        // only when folder-tree selection is checked, and otherwise it stays empty
                        // until built elsewhere.
                        _mainWindow_VM.SelectedSession.ClearSourceFolderTree(true, true);
                        _mainWindow_VM.SelectedSession.ResetSourceFolderTree(false);
                        if (_mainWindow_VM.SelectedSession.SessionSettings.IsChecked_SelectInFolderTree) _mainWindow_VM.SelectedSession.BuildSourceFolderTree();
                    }
                    else
                    {
                        BindingExpression _BE = BindingOperations.GetBindingExpression(cbxSourceImapAddress, ComboBox.SelectedValueProperty);
                        _BE.UpdateSource();
                    }

                    // The A4MFileManager returned by Get reloads its Google V6 dictionary on every
                    // IMAP pick here, including "(None)" and repeats. This happens before the
                    // token file link and log path are refreshed.
                    A4MFileManager fileManager_I = A4MFileManager.Get();
                    fileManager_I.LoadGoogleV6Dictionary();

                    _mainWindow_VM.SelectedSession.Update_EditSourceImapTokenFileLink();
                    _mainWindow_VM.SelectedSession.UpdateSourceImapLogFilePath();
                }

                // The section and link refreshes run for any selected session, even when the
                // stored format is not IMAP or nothing is selected.
                _mainWindow_VM.SelectedSession.UpdateVisibleSections();
                _mainWindow_VM.SelectedSession.Update_ExportSourceFolderTreeLink();
                _mainWindow_VM.SelectedSession.Update_ReloadSourceFolderTreeLink();
                _mainWindow_VM.SelectedSession.Update_ShowHideEmptyFoldersLink(true);
                _mainWindow_VM.Notify_ShowSourceNamespaceSection();
            }
            else
            {
                BindingExpression _BE = BindingOperations.GetBindingExpression(cbxSourceMailAddress, ComboBox.SelectedValueProperty);
                _BE.UpdateSource();
            }
            // The ?. skips the compatibility check when no session is selected, after the address
            // binding has been pushed above.
            _mainWindow_VM.SelectedSession?.CheckTargetMailFormatCompatibilityAndShowErrors();
        }
        /// <summary>
        /// Follows the same three-way flow as the IMAP file handler and also requires the stored
        /// format to be IMAP. Unlike that handler, it does not reload the A4MFileManager dictionary
        /// or call UpdateVisibleSections.
        /// </summary>
        private void CbxSourceMicrosoftV6_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null)
            {
                if (!_mainWindow_VM.Into_SelectedSessionIndex)
                {
                    _mainWindow_VM.SelectedSession.RemoveSourceImapFileErrorDescription();
                }
                if (_mainWindow_VM.SelectedSession.SessionSettings.SourceMailFormat == MailFormat.IMAP && ((ComboBox)sender).SelectedItem != null)
                {
                    string tmp_sourceImapFile = ((KeyValuePair<string, string>)((ComboBox)sender).SelectedItem).Key;

                    // "(None)" resets the tree with true and leaves namespaces as they are.
                    if (tmp_sourceImapFile == "(None)")
                    {
                        BindingExpression _BE = BindingOperations.GetBindingExpression(cbxSourceImapAddress, ComboBox.SelectedValueProperty);
                        _BE.UpdateSource();

                        _mainWindow_VM.SelectedSession.ResetSourceFolderTree(true);
                    }
                    else if (tmp_sourceImapFile != _mainWindow_VM.SelectedSession.SessionSettings.SourceImapFullFileName)
                    {
                        BindingExpression _BE = BindingOperations.GetBindingExpression(cbxSourceImapAddress, ComboBox.SelectedValueProperty);
                        _BE.UpdateSource();

                        // For a new file, the namespaces are marked unloaded, reset and rebuilt if
                        // the namespace checkbox is exactly true. The tree is then cleared and
                        // reset, and rebuilt only under folder-tree selection.
                        _mainWindow_VM.SelectedSession.IsSourceNamespacesLoaded = false;
                        _mainWindow_VM.SelectedSession.ResetSourceNamespaces(true);
                        if (chbxSourceHasNamespace.IsChecked == true) _mainWindow_VM.SelectedSession.BuildSourceNamespaces();

                        _mainWindow_VM.SelectedSession.ClearSourceFolderTree(true, true);
                        _mainWindow_VM.SelectedSession.ResetSourceFolderTree(false);
                        if (_mainWindow_VM.SelectedSession.SessionSettings.IsChecked_SelectInFolderTree) _mainWindow_VM.SelectedSession.BuildSourceFolderTree();
                    }
                    else
                    {
                        BindingExpression _BE = BindingOperations.GetBindingExpression(cbxSourceImapAddress, ComboBox.SelectedValueProperty);
                        _BE.UpdateSource();
                    }

                    _mainWindow_VM.SelectedSession.Update_EditSourceImapTokenFileLink();
                    _mainWindow_VM.SelectedSession.UpdateSourceImapLogFilePath();
                }

                _mainWindow_VM.SelectedSession.Update_ExportSourceFolderTreeLink();
                _mainWindow_VM.SelectedSession.Update_ReloadSourceFolderTreeLink();
                _mainWindow_VM.SelectedSession.Update_ShowHideEmptyFoldersLink(true);
                _mainWindow_VM.Notify_ShowSourceNamespaceSection();
            }
            else
            {
                BindingExpression _BE = BindingOperations.GetBindingExpression(cbxSourceMailAddress, ComboBox.SelectedValueProperty);
                _BE.UpdateSource();
            }
            // Skipped when no session is selected; otherwise target compatibility is rechecked
            // after the IMAP changes.
            _mainWindow_VM.SelectedSession?.CheckTargetMailFormatCompatibilityAndShowErrors();
        }
        
        /// <summary>
        /// Handles a new source MAPI profile. The items are strings, and != compares them by value.
        /// A new profile puts the store back to its localized default in both the current and
        /// Delayed copy, clears and resets the tree before reloading the stores, rebuilds the tree
        /// if folder-tree selection is checked, and refreshes the links. A repeat only pushes the
        /// binding.
        /// </summary>
        private void CbxSourceMapiProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null && ((ComboBox)sender).SelectedItem != null)
            {
                if ((String)((ComboBox)sender).SelectedItem != _mainWindow_VM.SelectedSession.SessionSettings.SourceMapiProfile)
                {
                    BindingExpression _BE = BindingOperations.GetBindingExpression(cbxSourceMapiProfile, ComboBox.SelectedValueProperty);
                    _BE.UpdateSource();

                    _mainWindow_VM.SelectedSession.SessionSettings.SourceMapiStore = App.Localized["strDefaultMapiStore"] ?? "";
                    _mainWindow_VM.SelectedSession.SessionSettings.DelayedSourceMapiStore = App.Localized["strDefaultMapiStore"] ?? "";

                    _mainWindow_VM.SelectedSession.ClearSourceFolderTree(true, true);
                    _mainWindow_VM.SelectedSession.ResetSourceFolderTree(false);
                    // Stores are reloaded after the store setting has been reset to its default
                    // and before any rebuild, so a rebuilt tree starts from the default store.
                    _mainWindow_VM.SelectedSession.ReloadSourceMapiStores(true, true);
                    if (_mainWindow_VM.SelectedSession.SessionSettings.IsChecked_SelectInFolderTree) _mainWindow_VM.SelectedSession.BuildSourceFolderTree();

                    _mainWindow_VM.SelectedSession.Update_ExportSourceFolderTreeLink();
                    _mainWindow_VM.SelectedSession.Update_ReloadSourceFolderTreeLink();
                    _mainWindow_VM.SelectedSession.Update_ShowHideEmptyFoldersLink(true);
                }
                else
                {
                    BindingExpression _BE = BindingOperations.GetBindingExpression(cbxSourceMapiProfile, ComboBox.SelectedValueProperty);
                    _BE.UpdateSource();
                }
            }
        }
        
        /// <summary>
        /// Handles a new target MAPI profile. On a real change, the session's process is stopped
        /// first, then the target store and its Delayed copy return to the localized default and
        /// the target store list is reloaded. A repeat of the stored profile only pushes the
        /// binding and stops nothing.
        /// </summary>
        private void CbxTargetMapiProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null && ((ComboBox)sender).SelectedItem != null)
            {
                if ((String)((ComboBox)sender).SelectedItem != _mainWindow_VM.SelectedSession.SessionSettings.TargetMapiProfile)
                {
                    BindingExpression _BE = BindingOperations.GetBindingExpression(cbxTargetMapiProfile, ComboBox.SelectedValueProperty);
                    _BE.UpdateSource();

                    _mainWindow_VM.SelectedSession.StopProcess();
                    _mainWindow_VM.SelectedSession.SessionSettings.TargetMapiStore = App.Localized["strDefaultMapiStore"] ?? "";
                    _mainWindow_VM.SelectedSession.SessionSettings.DelayedTargetMapiStore = App.Localized["strDefaultMapiStore"] ?? "";

                    _mainWindow_VM.SelectedSession.ReloadTargetMapiStores(true, true);
                }
                else
                {
                    BindingExpression _BE = BindingOperations.GetBindingExpression(cbxTargetMapiProfile, ComboBox.SelectedValueProperty);
                    _BE.UpdateSource();
                }
            }
        }

        
        /// <summary>
        /// Handles a new source MAPI store. After UpdateSource, SourceMapiStore as it then stands
        /// is copied into DelayedSourceMapiStore, and the tree is cleared, reset and rebuilt if
        /// folder-tree selection is checked. A repeat of the stored store only pushes the binding
        /// and leaves the tree intact.
        /// </summary>
        private void CbxSourceMapiStores_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null && ((ComboBox)sender).SelectedItem != null)
            {
                if ((String)((ComboBox)sender).SelectedItem != _mainWindow_VM.SelectedSession.SessionSettings.SourceMapiStore)
                {
                    BindingExpression _BE = BindingOperations.GetBindingExpression(cbxSourceMapiStore, ComboBox.SelectedValueProperty);
                    _BE.UpdateSource();

                    _mainWindow_VM.SelectedSession.SessionSettings.DelayedSourceMapiStore = _mainWindow_VM.SelectedSession.SessionSettings.SourceMapiStore;

                    _mainWindow_VM.SelectedSession.ClearSourceFolderTree(true, true);
                    _mainWindow_VM.SelectedSession.ResetSourceFolderTree(false);
                    if (_mainWindow_VM.SelectedSession.SessionSettings.IsChecked_SelectInFolderTree) _mainWindow_VM.SelectedSession.BuildSourceFolderTree();

                    _mainWindow_VM.SelectedSession.Update_ExportSourceFolderTreeLink();
                    _mainWindow_VM.SelectedSession.Update_ReloadSourceFolderTreeLink();
                    _mainWindow_VM.SelectedSession.Update_ShowHideEmptyFoldersLink(true);
                }
                else
                {
                    BindingExpression _BE = BindingOperations.GetBindingExpression(cbxSourceMapiStore, ComboBox.SelectedValueProperty);
                    _BE.UpdateSource();
                }
            }
        }
        
        /// <summary>
        /// Handles a new target MAPI store. On a change, the binding is pushed and
        /// DelayedTargetMapiStore takes TargetMapiStore as it stands after UpdateSource; no process
        /// is stopped and no list is reloaded. A null selection or a missing session does nothing.
        /// </summary>
        private void CbxTargetMapiStores_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_mainWindow_VM.SelectedSession != null && ((ComboBox)sender).SelectedItem != null)
            {
                if ((String)((ComboBox)sender).SelectedItem != _mainWindow_VM.SelectedSession.SessionSettings.TargetMapiStore)
                {
                    BindingExpression _BE = BindingOperations.GetBindingExpression(cbxTargetMapiStore, ComboBox.SelectedValueProperty);
                    _BE.UpdateSource();

                    _mainWindow_VM.SelectedSession.SessionSettings.DelayedTargetMapiStore = _mainWindow_VM.SelectedSession.SessionSettings.TargetMapiStore;
                }
                else
                {
                    BindingExpression _BE = BindingOperations.GetBindingExpression(cbxTargetMapiStore, ComboBox.SelectedValueProperty);
                    _BE.UpdateSource();
                }
            }
        }
    } // END OF Public Class SessionSettingsPage : Page

} // END OF Namespace
