/*
 * Part of the main window view-model that handles the selected session: choosing its target
 * location through save dialogs or a folder-tree dialog, opening the editor window for list and
 * script files, entering passwords, choosing pages and the top bar, and switching sessions.
 * Setting SelectedSessionIndex drives a session switch. It schedules a save of the outgoing
 * session, clamps the index, syncs the default collection view and resolves SelectedSession.
 * UpdateSessionScrollAndState then refreshes the page, navigation buttons, rank counter,
 * format-dependent settings, file-name checks and folder tree. Three delayed timers share one
 * pattern: Start subscribes Tick and stores a session, and Tick stops and unsubscribes before it
 * runs that session's background worker. The dialog methods dim the main window to half opacity
 * while the modal is open and set it back to 1 afterwards.
 */
using SyviZa.Interfaces;
using SyviZa.Tools;
using SyviZa.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Shapes;
using MVVM;
using Dispatcher = System.Windows.Threading.Dispatcher;
using Microsoft.Win32;

namespace SyviZa.ViewModel
{
    public partial class MainWindow_VM : Base_VM, INavigatorObserver
    {
        //-------------------------------------------------------------------------
        public void SelectTargetMailFileLocation(string mailLocation = "")
        {
            // With no selected session the method does nothing, and the window is not dimmed.
            if (SelectedSession != null)
            {
                // The window is dimmed while the modal save dialog is open and set back to full
                // opacity at the end of this block.
                MainWindow.Opacity = 0.50;

                //----
                string targetMailFileName = System.IO.Path.GetFileName(mailLocation);

                // The global settings remember one last location per target mail format, and that
                // value is looked up here.
                string lastTargetMailLocationFromFormat = SyviZaSettings_VM.Get().GetLastTargetMailLocationFromFormat(SelectedSession.SessionSettings.TargetMailFormat);

                // An empty argument falls back first to the location remembered for this format,
                // then to the "Target" store path.
                if (mailLocation == "")
                {
                    if (lastTargetMailLocationFromFormat == "")
                        mailLocation = GetStorePath("Target");
                    else
                        mailLocation = lastTargetMailLocationFromFormat;
                }

                // This block turns mailLocation into an existing directory with no trailing
                // backslash. Any exception clears it to "", so the dialog then opens with no
                // initial directory.
                try
                {
                    if (!System.IO.Directory.Exists(mailLocation))
                    {
                        // The loop climbs parent directories until one exists. For example,
                        // "C:\Mail\a\b", where only "C:\Mail" exists, becomes "C:\Mail\a" and then
                        // "C:\Mail". At a root, Directory.GetParent returns null, so ToString
                        // throws. The catch sets "" and ends the loop.
                        while (!System.IO.Directory.Exists(mailLocation) && mailLocation != "")
                        {
                            try
                            {
                                mailLocation = System.IO.Directory.GetParent(mailLocation).ToString();
                            }
                            catch (Exception)
                            {
                                mailLocation = "";
                            }
                        }
                    }

                    // When mailLocation is "", GetAttributes throws. The outer catch handles that
                    // and leaves the value "". Otherwise a trailing backslash is trimmed, so
                    // "C:\Mail\" becomes "C:\Mail".
                    if ((File.GetAttributes(mailLocation) & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        if (mailLocation.EndsWith("\\"))
                        {
                            mailLocation = mailLocation.Substring(0, mailLocation.Length - 1);
                        }
                    }
                }
                catch (Exception)
                {
                    mailLocation = "";
                }
                //----

                if (MailFormatHelper.IsPstFormat(SelectedSession.SessionSettings.TargetMailFormat))
                {
                    // PST targets are single files. The dialog is preset with the previous file
                    // name and has its existence checks and overwrite prompt turned off, so the
                    // user can type a name for a file that does not exist yet.
                    Microsoft.Win32.SaveFileDialog dlg2 = new Microsoft.Win32.SaveFileDialog();

                    dlg2.CheckFileExists = false;
                    dlg2.CheckPathExists = false;
                    dlg2.OverwritePrompt = false;
                    dlg2.Filter = MailFormatHelper.GetDialogFilter(SelectedSession.SessionSettings.TargetMailFormat);
                    dlg2.InitialDirectory = mailLocation;
                    dlg2.FileName = targetMailFileName;

                    // ShowDialog returns a nullable bool, so cancelling and closing the dialog
                    // both skip the update.
                    if (dlg2.ShowDialog() == true)
                    {
                        mailLocation = dlg2.FileName;
                        // The property is assigned only when the path changed, which avoids a
                        // needless change notification.
                        if (mailLocation != SelectedSession.SessionSettings.TargetPstFile)
                        {
                            SelectedSession.SessionSettings.TargetPstFile = mailLocation;
                        }
                    }

                    // This check runs even after a cancel. A PST file set earlier is enough to
                    // clear the error shown for it.
                    if (SelectedSession.SessionSettings.TargetPstFile != "")
                    {
                        SelectedSession.RemoveTargetPstFileErrorDescription();
                    }
                }
                else
                {
                    // Non-PST formats get no preset file name. The chosen path is stored as
                    // TargetMailLocation, and it is also remembered per format in the session
                    // settings.
                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

                    dlg.CheckFileExists = false;
                    dlg.CheckPathExists = false;
                    dlg.OverwritePrompt = false;
                    dlg.Filter = MailFormatHelper.GetDialogFilter(SelectedSession.SessionSettings.TargetMailFormat);
                    dlg.InitialDirectory = mailLocation;

                    if (dlg.ShowDialog() == true)
                    {
                        mailLocation = dlg.FileName;

                        // The location error is cleared on any confirmed choice, including one
                        // that matches the current value.
                        SelectedSession.RemoveTargetMailLocationErrorDescription();

                        if (mailLocation != SelectedSession.SessionSettings.TargetMailLocation)
                        {
                            // The per-format memory is updated only when the location actually
                            // changed.
                            SelectedSession.SessionSettings.TargetMailLocation = mailLocation;

                            // Update last target mail location from format for this session
                            SelectedSession.SessionSettings.SaveLastTargetMailLocationFromFormat(mailLocation);
                        }
                    }
                }
                // Opacity is restored on both branches, whether the dialog was confirmed or
                // cancelled.
                MainWindow.Opacity = 1;
            }
        }

        //-------------------------------------------------------------------------
        public void SelectTargetMailLocationInTargetFolderTree()
        {
            // This method lets the user pick the target location from the target server's folder
            // tree instead of a file system dialog.
            if (SelectedSession != null)
            {
                MainWindow.Opacity = 0.50;

                // The existing target tree is cleared first so that the delayed build started
                // below fills a fresh tree.
                SelectedSession.ResetTargetFolderTree(false);

                // Stop comes before Start so the Tick handler is never subscribed twice. The
                // restarted timer builds the target tree after its delay while the dialog is open.
                _DispatcherTimer_BuildTargetFolderTree_Stop();
                _DispatcherTimer_BuildTargetFolderTree_Start(SelectedSession);

                // Thunderbird targets use a different loading text key. A missing localized string
                // falls back to "".
                if (SelectedSession.SessionSettings.TargetMailFormat != MailFormat.Thunderbird)
                    SelectedSession.ShowTargetFolderTreeMessage(App.Localized["strLoadingFolderTree"] ?? "", false);
                else
                    SelectedSession.ShowTargetFolderTreeMessage(App.Localized["strLoadingFolderTree_2"] ?? "", false);

                // The wait cursor stays on the tree view until the background build replaces it.
                SelectedSession.TargetFolderTreeViewCursor = System.Windows.Input.Cursors.Wait;

                // The dialog is given this view-model, the main window, a caption and an empty
                // string.
                SelectIMAPFolderDlg dlg = new SelectIMAPFolderDlg(this, MainWindow, "Target location", "");

                // DummySubfolder is cleared before the dialog is shown.
                SelectedSession.DummySubfolder = "";

                try
                {
                    // The dialog returns the path with tab-separated segments, which are turned
                    // into backslashes. For example, "Inbox\tArchive" becomes "Inbox\Archive".
                    // Exceptions from the dialog are swallowed so the cleanup below still runs.
                    if (dlg.ShowDialog() == true)
                    {
                        SelectedSession.SessionSettings.TargetMailLocation = dlg.SelectedPath.Replace("\t", "\\");
                    }
                }
                catch (Exception)
                { }

                // The target folder-tree console is closed with ClosingMode.Kill whatever the
                // dialog returned.
                SelectedSession.CloseTargetFolderTreeConsole(ClosingMode.Kill);

                MainWindow.Opacity = 1;
            }
        }

        //-------------------------------------------------------------------------
        public void OpenA4MEditor(A4MFileManager.A4MFileType a4MFileType, string filePath = null)
        {
            // The editor view-model is a singleton. It is reset with the current Zoom, the file
            // type and the optional path before the window is built, so the window opens on that
            // state.
            if (SelectedSession != null)
            {
                MainWindow.Opacity = 0.50;

                // Open A4M editor
                // ---------------------
                A4MEditor_VM.Get().Reset(Zoom, a4MFileType, filePath);
                SyviZa.View.A4MEditor a4mEditor = new SyviZa.View.A4MEditor(this);
                // Only the first opening centres the editor over its owner. Later openings restore
                // the position and size kept in the editor view-model.
                if (_isFirstA4MEditorOpening)
                {
                    _isFirstA4MEditorOpening = false;
                    a4mEditor.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    a4mEditor.WindowStartupLocation = WindowStartupLocation.Manual;
                    a4mEditor.Left = A4MEditor_VM.Get().Left;
                    a4mEditor.Top = A4MEditor_VM.Get().Top;
                    a4mEditor.Width = A4MEditor_VM.Get().Width;
                    a4mEditor.Height = A4MEditor_VM.Get().Height;
                }

                // Mouse.OverrideCursor sets the wait cursor for the whole application while the
                // modal editor is open. The finally block clears it even if ShowDialog throws.
                try
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    a4mEditor.ShowDialog();
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
                // ---------------------

                // Only refresh ComboBox list when necessary
                if (A4MEditor_VM.Get().IsFileAdded)
                {
                    // When the editor added a file, the dictionary for that file type is reloaded.
                    // The new file's bare name, with no directory, is then selected. Keyword
                    // lists, filter scripts and modifier scripts are stored on the session.
                    // Tokenization files are stored on the project settings.
                    if (a4MFileType == A4MFileManager.A4MFileType.SearchListFile)
                    {
                        // Build SearchListFileDictionary and the Keyword Lists ComboBox Listing for UI through data binding and MVVM
                        A4MFileManager.LoadSearchListFileDictionary();

                        // Select the new added Keyword List as the last active file on session settings
                        SelectedSession.SessionSettings.SearchListFile = System.IO.Path.GetFileName(A4MEditor_VM.Get().Document.FilePath);
                    }
                    else if (a4MFileType == A4MFileManager.A4MFileType.TokenizationFile)
                    {
                        // Unlike the other types, this choice is written to ProjectSettings_VM, so
                        // it applies to the project rather than to the selected session.
                        A4MFileManager.LoadTokenizationFileDictionary();

                        // Select the new added Tokenization File as the last active file on session settings, overwriting the previous text in the combo box on the setup tab
                        ProjectSettings_VM.Get().TokenizationFile = System.IO.Path.GetFileName(A4MEditor_VM.Get().Document.FilePath);
                    }
                    else if (a4MFileType == A4MFileManager.A4MFileType.FilterScript)
                    {
                        // Build FilterScriptDictionary and the Filter Scripts ComboBox Listing for UI through data binding and MVVM
                        A4MFileManager.LoadFilterScriptDictionary();

                        // Select the new added Filter Script as the last active file on session settings
                        SelectedSession.SessionSettings.ScriptFileFullName = System.IO.Path.GetFileName(A4MEditor_VM.Get().Document.FilePath);
                    }
                    else if (a4MFileType == A4MFileManager.A4MFileType.ModifierScript)
                    {
                        // Build ModifierScriptFileDictionary
                        A4MFileManager.LoadModifierScriptDictionary();

                        // Select the new added Modifier Script file as the last active file on session settings
                        SelectedSession.SessionSettings.ModifierScriptFullName = System.IO.Path.GetFileName(A4MEditor_VM.Get().Document.FilePath);
                    }
                }

                // Opacity is restored only after the dictionaries and selections are updated.
                MainWindow.Opacity = 1;
            }
        }

        //-------------------------------------------------------------------------
        public void SetPasswordSourcePstFile()
        {
            // The password dialog is prefilled with the current source PST password. Confirming
            // stores the new password and reloads the source folder tree so that it is read again
            // with that password.
            MainWindow.Opacity = 0.50;
            PstPasswordDlg dlg = new PstPasswordDlg(MainWindow, SelectedSession.SessionSettings.SourcePstPassword);

            // The password is copied from the dialog's pwdPstFile box only when ShowDialog returns
            // true.
            if (dlg.ShowDialog() == true)
            {
                SelectedSession.SessionSettings.SourcePstPassword = dlg.pwdPstFile.Password;
                SelectedSession.ReloadSourceFolderTree(false);
            }

            MainWindow.Opacity = 1;
        }

        //-------------------------------------------------------------------------
        public void SetPasswordTargetPstFile()
        {
            // This matches the source variant, except that no folder tree is reloaded after the
            // target password changes.
            MainWindow.Opacity = 0.50;
            PstPasswordDlg dlg = new PstPasswordDlg(MainWindow, SelectedSession.SessionSettings.TargetPstPassword);

            if (dlg.ShowDialog() == true)
            {
                SelectedSession.SessionSettings.TargetPstPassword = dlg.pwdPstFile.Password;
            }

            MainWindow.Opacity = 1;
        }

        //-------------------------------------------------------------------------
        public void SetSourceZipPassword(string sourceZipPassword)
        {
            // The source folder tree is reloaded only when the password actually changes, so
            // setting the same value again does not rebuild the tree.
            if (SelectedSession.SessionSettings.SourceZipPassword != sourceZipPassword)
            {
                SelectedSession.SessionSettings.SourceZipPassword = sourceZipPassword;
                SelectedSession.ReloadSourceFolderTree(false);
            }
        }

        //-------------------------------------------------------------------------
        public string IntroQuickLicenseSelectionPageTitle
        {
            // The text properties below use backing fields whose names differ from the properties.
            // Each one raises PropertyChanged only on a real change, using the property's own name
            // so that bindings update.
            get { return _startPageTitle; }
            set
            {
                if (_startPageTitle != value)
                {
                    _startPageTitle = value;
                    NotifyPropertyChanged("IntroQuickLicenseSelectionPageTitle");
                }
            }
        }

        public string IntroQuickLicenseSelectionPageText
        {
            // This is read from and written to _startPageText.
            get { return _startPageText; }
            set
            {
                if (_startPageText != value)
                {
                    _startPageText = value;
                    NotifyPropertyChanged("IntroQuickLicenseSelectionPageText");
                }
            }
        }

        public string ButtonContinueTrialLabel
        {
            // This is read from and written to _buttonContinueTrialLabel.
            get { return _buttonContinueTrialLabel; }
            set
            {
                if (_buttonContinueTrialLabel != value)
                {
                    _buttonContinueTrialLabel = value;
                    NotifyPropertyChanged("ButtonContinueTrialLabel");
                }
            }
        }

        public string IntroLicenseSelectionPageReadMoreTitle
        {
            // This is read from and written to _homePageReadMoreTitle.
            get { return _homePageReadMoreTitle; }
            set
            {
                if (_homePageReadMoreTitle != value)
                {
                    _homePageReadMoreTitle = value;
                    NotifyPropertyChanged("IntroLicenseSelectionPageReadMoreTitle");
                }
            }
        }

        public string IntroLicenseSelectionPageReadMoreContent
        {
            // This is read from and written to _homePageReadMoreContent.
            get { return _homePageReadMoreContent; }
            set
            {
                if (_homePageReadMoreContent != value)
                {
                    _homePageReadMoreContent = value;
                    NotifyPropertyChanged("IntroLicenseSelectionPageReadMoreContent");
                }
            }
        }

        #region SelectedSessionIndex
        /// <summary>
        /// The setter handles every session switch. It runs even when the index is unchanged, so
        /// setting the same value again re-syncs the collection view, re-resolves SelectedSession
        /// and refreshes the session page.
        /// </summary>
        public int SelectedSessionIndex
        {
            get
            {
                return _selectedSessionIndex;
            }
            set
            {
                // The lock serialises concurrent setters. Into_SelectedSessionIndex stays true for
                // the whole switch and is cleared at the end.
                lock (LockSelectedSessionIndex)
                {
                    Into_SelectedSessionIndex = true;

                    if (_selectedSessionIndex != value)
                    {
                        // SelectedSession still refers to the outgoing session here, because it is
                        // resolved only further down. This restart therefore schedules a delayed
                        // save of the session being left, and only once the app is initialized.
                        if (App.IsInitialized)
                        {
                            _DispatcherTimer_SaveSessionIniFile_Stop();
                            _DispatcherTimer_SaveSessionIniFile_Start(SelectedSession);
                        }
                        
                        // Close the SearchBoxFolderAssistant, if open
                        OpenSearchBoxFolderAssistant(false, false);

                        // Close the SearchBoxItemAssistant, if open
                        OpenSearchBoxItemAssistant(false, false);

                        // Update Modified state
                        if (Project != null)
                            Project.IsModified = true;

                        // Out-of-range values become -1, meaning no selection. With 3 sessions, 5
                        // becomes -1 and 2 stays 2.
                        _selectedSessionIndex = value < 0 || value >= Project.Sessions.Count ? -1 : value;
                        NotifyPropertyChanged("SelectedSessionIndex");
                    }

                    // The current item of the default view follows the index. When the index is
                    // beyond the view's count, for example 4 in a view of 3, the position is -1.
                    var view = CollectionViewSource.GetDefaultView(Project.Sessions);

                    if (view != null)
                    {
                        // A view that is not a CollectionView counts as 0, which forces position
                        // -1.
                        int collectionViewCount = (view as System.Windows.Data.CollectionView)?.Count ?? 0;
                        int pos = (_selectedSessionIndex >= 0 && _selectedSessionIndex < collectionViewCount) ? _selectedSessionIndex : -1;
                        view.MoveCurrentToPosition(pos);
                    }

                    // SelectedSession is resolved only after the view position is set, because the
                    // filtered fallback reads the view's CurrentItem.
                    ResolveSelectedSession();

                    // With no session, the empty page name sends the top bar to its default
                    // branch, which shows "No selected session".
                    if (SelectedSession != null)
                    {
                        // Prepare session page
                        UpdateSessionScrollAndState();
                    }
                    else
                    {
                        UpdateTopBarMainPage("");
                    }

                    Into_SelectedSessionIndex = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// This overload raises the change only for SelectedSession.
        /// </summary>
        public void NotifyPropertyChanged()
        {
            NotifyPropertyChanged("SelectedSession");
        }
        /// <summary>
        /// Each flag is true only for an exact page-name match, so at most one is set. An unknown
        /// name leaves them all false.
        /// </summary>
        public void SetSelectedPage(string selectedPage)
        {
            IsHomePageSelected = selectedPage == "HomePage";
            IsNewsPageSelected = selectedPage == "NewsPage";
            IsSyviZaSettingsPageSelected = selectedPage == "SyviZaSettingsPage";
            IsProjectSettingsPageSelected = selectedPage == "ProjectSettingsPage";
            IsSessionSettingsPageSelected = selectedPage == "SessionSettingsPage";
            IsSessionProgressPageSelected = selectedPage == "SessionProgressPage";

            IsSessionProgressLogPageSelected = selectedPage == "SessionProgressLogPage";
            IsSessionErrorLogPageSelected = selectedPage == "SessionErrorLogPage";

            IsActivationLicense_IntroPageSelected = selectedPage == "ActivationLicense_IntroPage";
            IsActivationLicensePage_Selected = selectedPage == "ActivationLicensePage";

            IsProxySettingsHttpIntroPage_Selected = selectedPage == "ProxySettings_IntroPage";
            IsProxySettingsHttpPage_Selected = selectedPage == "ProxySettingsHttpPage";
            IsProxySettingsImapPage_Selected = selectedPage == "ProxySettingsImapPage";

            // These names are raised explicitly, presumably because the visibility properties
            // depend on the page flags set above.
            NotifyPropertyChanged("ShowButton_ShowSessionList");
            NotifyPropertyChanged("ShowFilterButtonsVisible");
            NotifyPropertyChanged("Btn_ShowSessionList_Caption");
            NotifyPropertyChanged("ShowContinueToBasicSettingsButton");
            NotifyPropertyChanged("ShowButtonsBar");
            NotifyPropertyChanged("ShowFullViewMenu");
            NotifyPropertyChanged("ShowFilterMenuSection");
            NotifyPropertyChanged("ShowDarkModeMenuSeparator");
            NotifyPropertyChanged("ShowSessionMenu");
            NotifyPropertyChanged("ShowSettingsMenu");
            
            NotifyPropertyChanged("ShowMainPageOpacityMask");
            NotifyPropertyChanged("Enable_ShowHideSessionListMenu");

            // The top bar and the session list items are refreshed after the flags and
            // notifications.
            UpdateTopBarMainPage(selectedPage);
            UpdateUI_SessionsItems();
        }

        //-----------------------------------------------------------------------------------------
        public void UpdateTopBarMainPage(string selectedPage = "")
        {
            // Every top-bar flag is reset first, and each case then sets only what its page shows.
            // The proxy section is therefore hidden on every named page and is checked again only
            // in the default branch.
            ShowPageCloseButton = false;
            ShowTopMenuLink = false;
            RankSession = "";
            ShowRankSessionSection = false;
            ShowProxySection = false;

            switch (selectedPage)
            {
                case "HomePage":
                    TopRightTitle = "Home";
                    break;
                case "NewsPage":
                    ShowPageCloseButton = true;
                    TopRightTitle = "News & Blog Articles";
                    break;
                case "SyviZaSettingsPage":
                    ShowPageCloseButton = true;
                    TopRightTitle = App.Localized["strSessionSettingsPage"] ?? "";
                    break;
                case "ProjectSettingsPage":
                    ShowPageCloseButton = true;
                    TopRightTitle = App.Localized["strProjectSettings"] ?? "";
                    break;
                case "ActivationLicensePage":
                    ShowPageCloseButton = true;
                    TopRightTitle = "Activate License";
                    break;
                case "ProxySettingsHttpPage":
                    ShowPageCloseButton = true;
                    TopRightTitle = App.Localized["strProxySettingsHttp"] ?? "";
                    break;
                case "ProxySettingsImapPage":
                    ShowPageCloseButton = true;
                    TopRightTitle = App.Localized["strProxySettingsImap"] ?? "";
                    break;
                // The default branch covers "" and every session page, such as
                // "SessionSettingsPage" or "SessionProgressPage". Those pages show the session
                // name, a rank counter and the proxy status.
                default:
                    ShowTopMenuLink = true;
                    if (SelectedSession != null)
                    {
                        TopRightTitle = SelectedSession.Name;

                        // The rank counter appears only when there are at least two sessions.
                        if (Project.Sessions.Count < 2)
                        {
                            ShowRankSessionSection = false;
                            RankSession = "";
                        }
                        else
                        {
                            ShowRankSessionSection = true;
                            UpdateRankCounter();
                        }
                    }
                    else
                    {
                        TopRightTitle = "No selected session";
                        ShowRankSessionSection = false;
                        RankSession = "";
                    }
                    //-------------------

                    Update_ProxySection();
                    break;
            }
        }

        //-----------------------------------------------------------------------------------------
        private void UpdateRankCounter()
        {
            // The rank is the 1-based position in the unfiltered Project.Sessions followed by the
            // total. For example, the third of five sessions shows "3/5". It reads the backing
            // field, so it does nothing unless the rank section is already shown.
            if (_showRankSessionSection && Project.Sessions.Count >= 2)
                RankSession = (Project.Sessions.IndexOf(SelectedSession) + 1).ToString() + "/" + Project.Sessions.Count.ToString();
        }

        //-----------------------------------------------------------------------------------------
        private void UpdateSessionNavButtons()
        {
            // With a filter active, the buttons follow the position in the list box items. With 4
            // items, index 3 enables Previous and disables Next. Without a filter, they follow
            // _selectedSessionIndex against Project.Sessions.Count.
            if (_filteredSessions != null)
            {
                var items = MainPage?.SessionListBox.Items;
                int filteredIndex = items?.IndexOf(SelectedSession) ?? -1;
                IsNavToPreviousSessionEnabled = filteredIndex > 0;
                IsNavToNextSessionEnabled = items != null && filteredIndex >= 0 && filteredIndex < items.Count - 1;
            }
            else
            {
                IsNavToPreviousSessionEnabled = _selectedSessionIndex > 0;
                IsNavToNextSessionEnabled = _selectedSessionIndex < Project.Sessions.Count - 1;
            }
        }

        //-----------------------------------------------------------------------------------------
        private void UpdateSessionScrollAndState()
        {
            // The flag is off for the whole refresh and back on at the end. Every setting written
            // by the steps below, such as the "(None)" resets, happens while it is false.
            SelectedSession.SessionSettings.CanChange_IsModified_Flag = false;

            // Each session keeps its own scroll offset, which is restored on the settings page
            // here.
            SessionSettingsPage.ScrollToVerticalOffset(SelectedSession.ScrollViewerVerticalOffset);
            SessionSettingsPage.SaveSelectedSessionName(null);

            // The page is loaded before the navigation buttons and the top bar are updated.
            LoadSessionPage();

            UpdateSessionNavButtons();
            // The top bar is touched only when a session page is showing, so the home or settings
            // pages keep their own titles.
            if (IsSessionPageSelected)
                UpdateTopBarMainPage();

            // The rank counter is updated again here. It only has an effect when the rank section
            // is already shown.
            UpdateRankCounter();

            // Format-dependent settings are brought up to date before the file names are checked
            // against the dictionaries and before the folder tree is loaded.
            UpdateSourceFormatState();
            UpdateTargetFormatState();

            ValidateFileDictionaries();
            UpdateFolderTree();

            // Enable / Disable sessions settings page, only relevant for Session Settings page
            try
            {
                // Dispatcher.Invoke runs the block synchronously on the UI thread, and it is
                // skipped when there is no current Application. Exceptions are swallowed so that
                // the IsModified flag below is still turned back on. While the session's console
                // runs, the settings page is disabled.
                System.Windows.Application.Current?.Dispatcher.Invoke(delegate
                {
                    // -----------------
                    SessionSettingsPage.EnablePage(!SelectedSession.IsConsoleRunning);
                    SelectedSession.Update_StatusLinks(true);
                    SelectedSession.Update_ShowTargetFolderPathFormat();
                    SelectedSession.SessionSettings.Update_Popups();
                    // -----------------
                });
            }
            catch (System.Exception)
            { }

            // Refresh Progress Log
            if (_isSessionProgressLogPageSelected)
            {
                // Each log view is refreshed only while its page is the one selected.
                SetProgressLog();
            }

            // Refresh Error Log textbox
            if (_isSessionErrorLogPageSelected)
            {
                SetErrorLog();
            }

            // SelectedSession is raised only after all derived state is updated, so bindings see
            // the finished state.
            NotifyPropertyChanged("SelectedSession");
            SelectedSession.SessionSettings.CanChange_IsModified_Flag = true;
        }

        //-----------------------------------------------------------------------------------------
        private void UpdateSourceFormatState()
        {
            // The native filter section appears only for source formats that accept it, and also
            // only when the license flag allows it. Otherwise both the section and the native
            // search query are hidden.
            if (MailFormatHelper.AcceptsNativeFilterSection(SelectedSession.SessionSettings.SourceMailFormat, SelectedSession.SessionSettings.SourceHasOutlookOption))
            {
                SelectedSession.SessionSettings.ShowNativeFilterSection = A4MLicense.CanShowNativeFilterSection;
                SelectedSession.SessionSettings.ShowNativeSearchQuery = MailFormatHelper.AcceptsNativeSearchQuery(SelectedSession.SessionSettings.SourceMailFormat, SelectedSession.SessionSettings.SourceHasOutlookOption);
            }
            else
            {
                SelectedSession.SessionSettings.ShowNativeFilterSection = false;
                SelectedSession.SessionSettings.ShowNativeSearchQuery = false;
            }

            // IMAP sources reset an unknown account file name to "(None)", and build their
            // namespaces when that option is on.
            if (SelectedSession.SessionSettings.SourceMailFormat == MailFormat.IMAP)
            {
                if (A4MFileManager.SourceImapFileDictionary.ContainsKey(SelectedSession.SessionSettings.SourceImapFullFileName) == false)
                    SelectedSession.SessionSettings.SourceImapFullFileName = "(None)";

                if (SelectedSession.SessionSettings.SourceHasNamespace)
                    SelectedSession.BuildSourceNamespaces();
            }
            else if (SelectedSession.SessionSettings.SourceMailFormat == MailFormat.MAPI)
            {
                // MAPI sources rebuild their profiles and reload their stores on every switch.
                SelectedSession.BuildSourceMapiProfiles(false);
                SelectedSession.ReloadSourceMapiStores(false, false);
            }
            else if (SelectedSession.SessionSettings.SourceMailFormat == MailFormat.Proofpoint)
            {
                // PasswordBox.Password is not a dependency property and cannot be bound in WPF, so
                // the saved zip password is pushed into the box in code.
                SessionSettingsPage.pwdSourcePassword.Password = SelectedSession.SessionSettings.SourceZipPassword;
            }
            else if(SelectedSession.SessionSettings.SourceMailFormat == MailFormat.Microsoft365)
            {
                // In app-only mode the Microsoft365 source does not use a delegate address, so it
                // is reset.
                if (SyviZaSettings_VM.Get().Microsoft365_AppOnlyMode == true)
                {
                    SelectedSession.SessionSettings.ResetDelegateAddress();
                }
            }
        }

        //-----------------------------------------------------------------------------------------
        private void UpdateTargetFormatState()
        {
            // IMAP and MAPI targets are handled the same way as the source side, using the target
            // dictionaries and builders.
            if (SelectedSession.SessionSettings.TargetMailFormat == MailFormat.IMAP)
            {
                if (A4MFileManager.TargetImapFileDictionary.ContainsKey(SelectedSession.SessionSettings.TargetImapFullFileName) == false)
                    SelectedSession.SessionSettings.TargetImapFullFileName = "(None)";

                if (SelectedSession.SessionSettings.TargetHasNamespace)
                    SelectedSession.BuildTargetNamespaces();
            }
            else if (SelectedSession.SessionSettings.TargetMailFormat == MailFormat.MAPI)
            {
                SelectedSession.BuildTargetMapiProfiles(false);
                SelectedSession.ReloadTargetMapiStores(false, false);
            }
            else if (SelectedSession.SessionSettings.TargetMailFormat == MailFormat.PDF)
            {
                // For PDF targets, the embedded-attachments option is only ever turned on here and
                // is never turned off.
                SelectedSession.SessionSettings.ShowAllowEmbeddedAttachments = true;
            }
            else if (SelectedSession.SessionSettings.TargetMailFormat == MailFormat.HTML)
            {
                // For HTML targets, appending mail is turned off.
                SelectedSession.SessionSettings.EnableAppendMail = false;
            }

            // Formats that can export to a single file update the path-format display and the
            // location placeholder on the page.
            if (MailFormatHelper.AcceptsExportToASingleFileOption(SelectedSession.SessionSettings.TargetMailFormat))
            {
                SelectedSession.SessionSettings.Update_ShowTargetFolderPathFormat();
                SessionSettingsPage.Adjust_TargetLocationPlaceHolder_AccordingTo_ExportAllToASingleFileOption();
            }

            // The fields-file dictionary is loaded for the current target format, but only for
            // formats that need a fields file.
            if (MailFormatHelper.NeedsFieldsFileName(SelectedSession.SessionSettings.TargetMailFormat))
            {
                A4MFileManager.LoadFieldsFileDictionary(SelectedSession.SessionSettings.TargetMailFormat);
            }
        }

        //-----------------------------------------------------------------------------------------
        private void ValidateFileDictionaries()
        {
            // Each stored file name must exist as a key in its dictionary, or it is replaced by
            // "(None)". For example, a filter script that was deleted on disk turns into "(None)",
            // so the combo boxes never show a missing file.
            if (A4MFileManager.ModifierScriptDictionary.ContainsKey(SelectedSession.SessionSettings.ModifierScriptFullName) == false)
                SelectedSession.SessionSettings.ModifierScriptFullName = "(None)";

            if (A4MFileManager.FilterScriptDictionary.ContainsKey(SelectedSession.SessionSettings.ScriptFileFullName) == false)
                SelectedSession.SessionSettings.ScriptFileFullName = "(None)";

            if (A4MFileManager.SourceOAuthTokenFileDictionary.ContainsKey(SelectedSession.SessionSettings.SourceOAuthTokenFullFileName) == false)
                SelectedSession.SessionSettings.SourceOAuthTokenFullFileName = "(None)";

            if (A4MFileManager.SourceMicrosoftV6FileDictionary.ContainsKey(SelectedSession.SessionSettings.SourceMicrosoftV6FileName) == false)
                SelectedSession.SessionSettings.SourceMicrosoftV6FileName = "(None)";

            if (A4MFileManager.SourceGoogleV6FileDictionary.ContainsKey(SelectedSession.SessionSettings.SourceGoogleV6FileName) == false)
                SelectedSession.SessionSettings.SourceGoogleV6FileName = "(None)";

            if (A4MFileManager.TargetOAuthTokenFileDictionary.ContainsKey(SelectedSession.SessionSettings.TargetOAuthTokenFullFileName) == false)
                SelectedSession.SessionSettings.TargetOAuthTokenFullFileName = "(None)";
        }

        //-----------------------------------------------------------------------------------------
        private void UpdateFolderTree()
        {
            // No folder tree is scheduled before the application is initialized.
            if (!App.IsInitialized) return;

            // There are three states. If the tree is neither loaded nor loading, a delayed build
            // is scheduled. If it is still loading, the loading message is shown again. If it is
            // loaded, nothing happens.
            if (!SelectedSession.IsSourceFolderTreeLoaded && !SelectedSession.IsSourceFolderTreeLoading)
            {
                if (SelectedSession.CheckIfFolderTreeCanBeLoaded())
                {
                    // Stop always runs, which cancels a build still pending for the previous
                    // session. Start follows only when selecting in the folder tree is checked.
                    _DispatcherTimer_BuildSourceFolderTree_Stop();

                    if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
                    {
                        _DispatcherTimer_BuildSourceFolderTree_Start(SelectedSession);
                    }
                }
            }
            else if (SelectedSession.IsSourceFolderTreeLoading && !SelectedSession.IsSourceFolderTreeLoaded)
            {
                // The loading message is shown again because the source tree is still being built
                // from an earlier request.
                if (SelectedSession.SessionSettings.SourceMailFormat != MailFormat.Thunderbird)
                    SelectedSession.ShowSourceFolderTreeMessage(App.Localized["strLoadingFolderTree"] ?? "", false);
                else
                    SelectedSession.ShowSourceFolderTreeMessage(App.Localized["strLoadingFolderTree_2"] ?? "", false);
            }
        }

        //-----------------------------------------------------------------------------------------
        private void LoadSessionPage()
        {
            // _selectSessionSettingsPage is a one-shot request, cleared before the settings page
            // is loaded.
            if (_selectSessionSettingsPage)
            {
                _selectSessionSettingsPage = false;
                LoadSessionSettingsPage();
            }
            else if ((_isSessionProgressLogPageSelected && !SelectedSession.ShowHyperlinkProgressLogFilePath)
                || _isSessionErrorLogPageSelected && !SelectedSession.ShowHyperlinkErrorLogFilePath)
            {
                // When a log page is selected but the session's hyperlink flag for that log is
                // false, the progress page is loaded instead.
                LoadSessionProgressPage();
            }
            else if (Navigator.Get().AllowAddingPage)
            {
                // Record a navigation history step only for particular pages.
                // Others navigation page steps aren't recorded because
                // it can lead to very bad WPF performance issues and
                // significant slowdowns after hundred navigation page steps.

                System.Windows.Controls.Page p = MainPage?.OverviewFrame.Content as System.Windows.Controls.Page;
                // Only the four session pages are added to the navigation history, and the -1
                // argument is passed as is.
                if (p == SessionSettingsPage ||
                    p == SessionProgressPage ||
                    p == SessionProgressLogPage ||
                    p == SessionErrorLogPage)
                {
                    Navigator.Get().Add(p, SelectedSession, -1);
                }
            }
        }

        //-----------------------------------------------------------------------------------------
        private void ResolveSelectedSession()
        {
            // Index -1 always means no session.
            if (_selectedSessionIndex == -1)
            {
                SelectedSession = null;
            }
            else if (_filteredSessions != null)
            {
                // With a filter active, the index is a position in the list box items. When it is
                // out of range there, the default view's CurrentItem is used instead.
                var lbItems = MainPage?.SessionListBox.Items;
                if (lbItems != null && _selectedSessionIndex >= 0 && _selectedSessionIndex < lbItems.Count)
                {
                    SelectedSession = lbItems[_selectedSessionIndex] as Session;
                }
                else
                {
                    SelectedSession = CollectionViewSource.GetDefaultView(Project.Sessions)?.CurrentItem as Session;
                }
            }
            else if (_selectedSessionIndex < Project.Sessions.Count)
            {
                // Without a filter, the index points straight into Project.Sessions. An index at
                // or past the count yields null.
                SelectedSession = Project.Sessions[_selectedSessionIndex];
            }
            else
            {
                SelectedSession = null;
            }
        }

        //-----------------------------------------------------------------------------------------
        public void Update_ProxySection()
        {
            // When neither proxy is set, ProxySection keeps its previous text, but the section is
            // hidden by the flag below.
            if (HasImapProxy && HasHttpProxy)
                ProxySection = "Proxy: IMAP | HTTP";
            else if (HasImapProxy)
                ProxySection = "Proxy: IMAP";
            else if (HasHttpProxy)
                ProxySection = "Proxy: HTTP";

            ShowProxySection = HasImapProxy || HasHttpProxy;
        }


        // ---------------------------------------------------------------------------------
        // This timer is used to adjust time delay between the time 
        // that the source mail format is changed and the time that
        // the background process BuildFolderTree is started
        // --------------------------------------------------------
        private void _DispatcherTimer_BuildSourceFolderTree_Start(Session session)
        {
            // With no timer instance, Start does nothing. The stored session is the one whose
            // background worker Tick will run.
            if (_exDispatcherTimer_BuildSourceFolderTree != null)
            {
                _exDispatcherTimer_BuildSourceFolderTree.Tick += new EventHandler(_DispatcherTimer_BuildSourceFolderTree_Tick);
                _exDispatcherTimer_BuildSourceFolderTree.Session = session;
                _exDispatcherTimer_BuildSourceFolderTree.Start();
            }
        }
        // ---------------------------------------------------------------------------------
        private void _DispatcherTimer_BuildSourceFolderTree_Stop()
        {
            if (_exDispatcherTimer_BuildSourceFolderTree != null)
            {
                _exDispatcherTimer_BuildSourceFolderTree.Stop();
                // Removing a new EventHandler for the same method works because delegates compare
                // equal by target and method. This undoes the subscription made in Start.
                _exDispatcherTimer_BuildSourceFolderTree.Tick -= new EventHandler(_DispatcherTimer_BuildSourceFolderTree_Tick);
            }
        }

        // ---------------------------------------------------------------------------------
        // This timer is used to adjust time delay between the time 
        // that the target mail format is changed and the time that
        // the background process BuildFolderTree is started
        // --------------------------------------------------------
        private void _DispatcherTimer_BuildTargetFolderTree_Start(Session session)
        {
            // The target timer follows the same subscribe, store and start pattern as the source
            // timer.
            if (_exDispatcherTimer_BuildTargetFolderTree != null)
            {
                _exDispatcherTimer_BuildTargetFolderTree.Tick += new EventHandler(_DispatcherTimer_BuildTargetFolderTree_Tick);
                _exDispatcherTimer_BuildTargetFolderTree.Session = session;
                _exDispatcherTimer_BuildTargetFolderTree.Start();
            }
        }

        // ---------------------------------------------------------------------------------
        private void _DispatcherTimer_BuildTargetFolderTree_Stop()
        {
            if (_exDispatcherTimer_BuildTargetFolderTree != null)
            {
                _exDispatcherTimer_BuildTargetFolderTree.Stop();
                _exDispatcherTimer_BuildTargetFolderTree.Tick -= new EventHandler(_DispatcherTimer_BuildTargetFolderTree_Tick);
            }
        }

        // ---------------------------------------------------------------------------------
        // This timer is used to adjust a time delay between the time 
        // that the session is changed and the time the session settings
        // is persisted on the disk, the bakground process SaveSessionSettings is started.
        // --------------------------------------------------------
        private void _DispatcherTimer_SaveSessionIniFile_Start(Session session)
        {
            // The session stored here is the one saved when the timer fires. For a session switch,
            // that is the outgoing session.
            if (_exDispatcherTimer_SaveSessionIniFile != null)
            {
                _exDispatcherTimer_SaveSessionIniFile.Tick += new EventHandler(_DispatcherTimer_SaveSessionIniFile_Tick);
                _exDispatcherTimer_SaveSessionIniFile.Session = session;
                _exDispatcherTimer_SaveSessionIniFile.Start();
            }
        }

        // ---------------------------------------------------------------------------------
        private void _DispatcherTimer_SaveSessionIniFile_Stop()
        {
            if (_exDispatcherTimer_SaveSessionIniFile != null)
            {
                // Stopping the timer also unsubscribes Tick, so a later Start adds exactly one
                // handler.
                _exDispatcherTimer_SaveSessionIniFile.Stop();
                _exDispatcherTimer_SaveSessionIniFile.Tick -= new EventHandler(_DispatcherTimer_SaveSessionIniFile_Tick);
            }
        }

        private void _DispatcherTimer_BuildSourceFolderTree_Tick(object sender, EventArgs e)
        {
            // Stop runs first, so the timer fires once per Start. Session stays readable because
            // Stop does not clear it.
            _DispatcherTimer_BuildSourceFolderTree_Stop();
            _exDispatcherTimer_BuildSourceFolderTree.Session?.Run_BackgroundWorker_BuildSourceFolderTree();
        }

        private void _DispatcherTimer_BuildTargetFolderTree_Tick(object sender, EventArgs e)
        {
            // The target tree build runs once per Start, for the session stored when the timer was
            // started.
            _DispatcherTimer_BuildTargetFolderTree_Stop();
            _exDispatcherTimer_BuildTargetFolderTree.Session?.Run_BackgroundWorker_BuildTargetFolderTree();
        }

        private void _DispatcherTimer_SaveSessionIniFile_Tick(object sender, EventArgs e)
        {
            // The save runs once per Start, for the session stored when the timer was started.
            _DispatcherTimer_SaveSessionIniFile_Stop();
            _exDispatcherTimer_SaveSessionIniFile.Session?.Run_BackgroundWorker_SaveSessionIniFile();
        }

        //-------------------------------------------------------------------------
        public void UpdateZoom(bool zoomIn)
        {
            // The zoom steps are 1.0 to 1.5 in 0.1 increments, clamped at both ends. For example,
            // 1.3 zoomed in gives 1.4, and 1.0 zoomed out stays 1.0. A value not in the table,
            // such as 1.25, is kept unchanged. Only MainPage.ApplyZoom is called, and Zoom is not
            // assigned here.
            double new_zoom = Zoom;

            switch (Zoom)
            {
                case 1.0:
                    new_zoom = zoomIn ? 1.1 : 1.0;
                    break;
                case 1.1:
                    new_zoom = zoomIn ? 1.2 : 1.0;
                    break;
                case 1.2:
                    new_zoom = zoomIn ? 1.3 : 1.1;
                    break;
                case 1.3:
                    new_zoom = zoomIn ? 1.4 : 1.2;
                    break;
                case 1.4:
                    new_zoom = zoomIn ? 1.5 : 1.3;
                    break;
                case 1.5:
                    new_zoom = zoomIn ? 1.5 : 1.4;
                    break;
            }

            // Set the Page Size based on Zoom
            // ------------------------------------------------------------------------
            MainPage.ApplyZoom(new_zoom);
        }

        public void JumpToSource()
        {
            // Every jump is ignored while the duplicating process runs.
            if (_isDuplicatingProcessRunning) return;

            OpenSourceSettings(true);
        }

        public void JumpToTarget()
        {
            if (_isDuplicatingProcessRunning) return;

            OpenTargetSettings();
        }

        public void JumpToFilter()
        {
            if (_isDuplicatingProcessRunning) return;

            OpenFilterSettings();
        }

        public void JumpToSessionTabs()
        {
            if (_isDuplicatingProcessRunning) return;

            // The settings page is loaded, and App.DoEvents runs, before focus moves to the tab
            // button.
            LoadSessionSettingsPage();

            App.DoEvents();

            // Set the keyboard focus to the first tab control toggler in SessionTabsPanel

            MainPage.btnSettings.Focus();
            // Besides moving focus in code, the focus rectangle is turned on for the button
            // through JumpFocusHelper.
            JumpFocusHelper.SetShowFocusRect(MainPage.btnSettings, true);

            // Navigation tracking is attached only when the button's parent is a UIElement.
            if (MainPage.btnSettings.Parent is UIElement buttonParent)
                JumpFocusHelper.TrackButtonPanelNavigation(buttonParent);
        }
    }
}
