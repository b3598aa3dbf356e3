/*
 * Builds the main window's pages and runs the navigation-side actions of the main view model:
 * opening links, the search assistants, update checks, license signatures, dictionary loading,
 * splitter sizes, log-list selection and importing files. A one-shot UI timer fires once the
 * loader has finished; on the first display it may start a second timer that waits until the
 * window is no longer dimmed to 0.5 opacity and then runs the update check. The update check and
 * the license signature both dim the window while their modal dialog is open, and that dimming is
 * what the second timer waits on. Splitter widths go from the GUI ini file into the
 * MementoSplitterState singleton, which is the shared store between reading, saving and restoring
 * them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using MVVM;
using SyviZa.View;
using SyviZa.Model;
using SyviZa.Tools;
using SyviZa.Singletons;
using SyviZa.Interfaces;


namespace SyviZa.ViewModel
{
    public partial class MainWindow_VM : Base_VM, INavigatorObserver
    {
        #region Private Methods

        /// <summary>
        /// Every page is built with this view model as its owner, so each page can call back into
        /// it. Home and News get their own view models, which also wrap this instance. The settings
        /// page also receives the singleton settings view model, so it edits the same object that
        /// CheckAppUpdate and _LoadAllDictionaries read.
        /// </summary>
        private void _CreateAppPages()
        {
            IntroQuickLicenseSelectionPage = new IntroQuickLicenseSelectionPage(this);
            IntroLicenseSelectionPage      = new IntroLicenseSelectionPage(this);

            _introPage = new IntroPage(this);
            _activationLicense_IntroPage = new ActivationLicense_IntroPage(this);
            _activationLicensePage = new ActivationLicensePage(this);

            SyviZaSettingsPage = new SyviZaSettingsPage(this, SyviZaSettings_VM.Get());

            _proxySettings_IntroPage = new ProxySettings_IntroPage(this);
            ProxySettingsHttpPage  = new ProxySettingsPage(this);
            ProxySettingsImapPage  = new ProxySettingsImapPage(this);

            HomePage_VM vm_hp = new HomePage_VM(this);
            HomePage = new HomePage(vm_hp);

            NewsPage_VM vm_n = new NewsPage_VM(this);
            NewsPage = new NewsPage(vm_n);
        }

        /// <summary>
        /// Only the project settings page is created here; it is kept apart from the application
        /// and session pages.
        /// </summary>
        private void _CreateProjectPages()
        {
            ProjectSettingsPage = new ProjectSettingsPage(this);
        }

        /// <summary>
        /// Creates the four session pages. The log selection handlers and the loader timer tick use
        /// these, so they must exist before those run.
        /// </summary>
        private void _CreateSessionPages()
        {
            SessionSettingsPage     = new SessionSettingsPage(this);
            SessionProgressPage     = new SessionProgressPage(this);
            SessionProgressLogPage  = new SessionProgressLogPage(this);
            SessionErrorLogPage     = new SessionErrorLogPage(this);
        }

        /// <summary>
        /// Subscribes and starts in one call; _DispatcherTimer_LoaderUIProperties_Stop removes the
        /// handler again, so each start pairs with exactly one tick.
        /// </summary>
        public void DispatcherTimer_LoaderUIProperties_Start()
        {
            _dispatcherTimer_LoaderUIProperties.Tick += _DispatcherTimer_LoaderUIProperties_Tick;
            _dispatcherTimer_LoaderUIProperties.Start();
        }

        private void _DispatcherTimer_LoaderUIProperties_Stop()
        {
            _dispatcherTimer_LoaderUIProperties.Stop();
            _dispatcherTimer_LoaderUIProperties.Tick -= _DispatcherTimer_LoaderUIProperties_Tick;
        }

        /// <summary>
        /// One-shot: the timer is stopped and unsubscribed before any work, so the body runs once
        /// per start even though DispatcherTimer repeats.
        /// </summary>
        private void _DispatcherTimer_LoaderUIProperties_Tick(object sender, EventArgs e)
        {
            _DispatcherTimer_LoaderUIProperties_Stop();

            // Puts the session settings view back at its top once the UI has loaded.
            SessionSettingsPage.svSessionSettingsPage.ScrollToTop();

            // The update check is scheduled only on the first display, and only when the
            // CheckAppUpdate setting is on.
            if (IsFirstDisplayUI)
            {
                IsFirstDisplayUI = false;

                if (SyviZaSettings_VM.Get().CheckAppUpdate)
                {
                    // ContextIdle priority with a 10 ms interval lets the check run only after
                    // pending UI work is done, rather than during window start-up.
                    _dispatcherTimer_CheckAppUpdate = new DispatcherTimer(
                        DispatcherPriority.ContextIdle,
                        Dispatcher.CurrentDispatcher
                        )
                    {
                        Interval = new TimeSpan(0, 0, 0, 0, 10)
                    };

                    _DispatcherTimer_CheckAppUpdate_Start();
                }
            }
        }

        /// <summary>
        /// Same subscribe-then-start pairing as the loader timer; the tick handler removes the
        /// subscription again, so restarting does not stack handlers.
        /// </summary>
        private void _DispatcherTimer_CheckAppUpdate_Start()
        {
            _dispatcherTimer_CheckAppUpdate.Tick += _DispatcherTimer_CheckAppUpdate_Tick;
            _dispatcherTimer_CheckAppUpdate.Start();
        }

        private void _DispatcherTimer_CheckAppUpdate_Stop()
        {
            _dispatcherTimer_CheckAppUpdate.Stop();
            _dispatcherTimer_CheckAppUpdate.Tick -= _DispatcherTimer_CheckAppUpdate_Tick;
        }

        /// <summary>
        /// Polling loop: the window is set to 0.5 opacity while a modal dialog from this view model
        /// is open. While it is, the timer is restarted and the check is tried again about 10 ms
        /// later. CheckAppUpdate runs only once the window is back at full opacity.
        /// </summary>
        private void _DispatcherTimer_CheckAppUpdate_Tick(object sender, EventArgs e)
        {
            _DispatcherTimer_CheckAppUpdate_Stop();

            if (MainWindow.Opacity == 0.5)
            {
                _DispatcherTimer_CheckAppUpdate_Start();
                return;
            }
            CheckAppUpdate();
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// UseShellExecute hands the string to the shell, so a web address opens in the default
        /// handler, not as an executable path.
        /// </summary>
        public void OpenURL(string url)
        {
            var cmdsi = new System.Diagnostics.ProcessStartInfo()
            {
                CreateNoWindow  = true,
                FileName        = url,
                WindowStyle     = System.Diagnostics.ProcessWindowStyle.Normal,
                UseShellExecute = true

            };
            try
            {
                System.Diagnostics.Process.Start(cmdsi);
            }
            catch (System.ComponentModel.Win32Exception cmE)
            {
                // Only this one Win32 error code produces a warning box; other Win32Exception
                // codes end here with no message. Any other exception type shows its message.
                if (cmE.ErrorCode == -2147467259)
                {
                    MainWindow.ShowMessage(cmE.Message, App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning);
                }
            }
            catch (Exception e)
            {
                MainWindow.ShowMessage(e.Message, App.SyviZa);
            }
        }

        /// <summary>
        /// The default open=false means a plain call closes the assistant. The method returns early
        /// when either the page or the selected session is missing, because both are used below.
        /// </summary>
        public void OpenSearchBoxFolderAssistant(bool open = false, bool focus = true)
        {
            // Check if control is null
            if (SessionSettingsPage == null || SelectedSession == null)
                return;

            if (open)
            {
                // Opening turns off folder search-criteria validation for the session, so partly
                // edited criteria are not flagged while the assistant is in use.
                SessionSettingsPage.SearchBoxFolder.Open();
                OpenCloseSearchBoxFolderAssistantText = "Close assistant";
                SelectedSession.SessionSettings.TurnOffFolderSearchCriteriaValidation();
            }
            else
            {
                // The entry is accepted before Close and Reset; reversing this order would drop
                // what the user typed in the assistant.
                AcceptSearchBoxFolderAssistantEntry();
                SessionSettingsPage.SearchBoxFolder.Close(focus);
                OpenCloseSearchBoxFolderAssistantText = "Open assistant";
                SessionSettingsPage.SearchBoxFolder.Reset();
            }

            // The session's folder search links are switched to match the new state, true when
            // opened and false when closed.
            SelectedSession.Update_EnableFolderSearchLinks(open);
        }

        /// <summary>
        /// Repeats the null guard because it is public and is also called on its own, outside
        /// OpenSearchBoxFolderAssistant.
        /// </summary>
        public void AcceptSearchBoxFolderAssistantEntry()
        {
            // Check if control is null
            if (SessionSettingsPage == null || SelectedSession == null)
                return;

            SessionSettingsPage.SearchBoxFolder.AcceptEntry();
        }

        /// <summary>
        /// Mirrors OpenSearchBoxFolderAssistant for the item search box: the same open and close
        /// order, the same label texts and the same guard.
        /// </summary>
        public void OpenSearchBoxItemAssistant(bool open = false, bool focus = true)
        {
            // Check if control is null
            if (SessionSettingsPage == null || SelectedSession == null)
                return;

            if (open)
            {
                SessionSettingsPage.SearchBoxItem.Open();
                OpenCloseSearchBoxItemAssistantText = "Close assistant";
                // Turns off item search-criteria validation while the assistant is open, as the
                // folder variant does for folder criteria.
                SelectedSession.SessionSettings.TurnOffItemSearchCriteriaValidation();
            }
            else
            {
                // Accept comes before Close and Reset so the typed entry is kept.
                AcceptSearchBoxItemAssistantEntry();
                SessionSettingsPage.SearchBoxItem.Close(focus);
                OpenCloseSearchBoxItemAssistantText = "Open assistant";
                SessionSettingsPage.SearchBoxItem.Reset();
            }

            SelectedSession.Update_EnableItemSearchLinks(open);
        }

        public void AcceptSearchBoxItemAssistantEntry()
        {
            // Check if control is null
            if (SessionSettingsPage == null || SelectedSession == null)
                return;

            SessionSettingsPage.SearchBoxItem.AcceptEntry();
        }

        /// <summary>
        /// fromMenu marks a check the user asked for. Only then are slipstream builds, "up to date"
        /// and error messages shown. Automatic checks stay silent unless there is an update or
        /// upgrade the user has not dismissed.
        /// </summary>
        public void CheckAppUpdate(bool fromMenu = false)
        {
            A4MCheckAppUpdateConsoleModel cauce_m = A4MCheckAppUpdateConsoleModel.Get();
            // The check runs only when the console model starts and is not already busy. Otherwise
            // the method goes straight to Quit below.
            if (cauce_m.Run() == true && !cauce_m.IsBusy)
            {
                CheckAppUpdateArgs caua = cauce_m.CheckAppUpdate();
                if (caua != null)
                {
                    if (caua.Result != null)
                    {
                        if 
                        (
                            (caua.Result.DownloadType == "update" ||
                             caua.Result.DownloadType == "upgrade") ||
                            (caua.Result.DownloadType == "slipstream" && fromMenu)
                        )
                        {
                            // The saved VersionLatest suppresses repeat prompts. Example: saved 7
                            // and server 7 gives no dialog on an automatic check, server 8 shows
                            // it, and a menu check shows it either way. With no saved value the
                            // dialog always shows.
                            if ((!SyviZaSettings_VM.Get().VersionLatest.HasValue || SyviZaSettings_VM.Get().VersionLatest < caua.Result.VersionLatest) || fromMenu)
                            {
                                // The download and what's-new links are relative to the
                                // application website and are joined with a single slash.
                                string str = "The following update is available:";
                                string downloadLink = App.SyviZaWebsite + "/" + caua.Result.DownloadLink;
                                string whatsNewLink = App.SyviZaWebsite + "/" + caua.Result.WhatsNewLink;

                                CheckUpdatesDlg_VM vm_cud = new CheckUpdatesDlg_VM(this.Zoom, !fromMenu)
                                {
                                    Caption = App.Localized["dlgCheckAppUpdate"] ?? "",
                                    Icon    = System.Drawing.SystemIcons.Information,
                                    Text    = str,
                                    UpdateVersion = "SyviZa v" + caua.Result.VersionLatestName,
                                    DownloadLink  = downloadLink,
                                    WhatsNewLink  = whatsNewLink,
                                    CheckboxContent = "Don't display this dialog again",
                                    Checked   = false
                                };

                                CheckUpdatesDlg cud = new CheckUpdatesDlg(this.MainWindow, vm_cud);

                                // Dimming marks a modal dialog as open;
                                // _DispatcherTimer_CheckAppUpdate_Tick waits while opacity is 0.5.
                                this.MainWindow.Opacity = 0.5;
                                cud.ShowDialog();

                                // Ticking the box stores this server version as the latest one
                                // seen and saves the ini file, which silences later automatic
                                // prompts for that version and older ones.
                                if (vm_cud.Checked == true)
                                {
                                    SyviZaSettings_VM.Get().VersionLatest = caua.Result.VersionLatest;
                                    this.SaveAppIniFile();
                                }

                                this.MainWindow.Opacity = 1;
                            }
                        }
                        else if (((caua.Result.DownloadType == "same") ||
                                  (caua.Result.DownloadType == "unknown")) && fromMenu)
                        {
                            string str = "Your software is up to date.";
                            this.MainWindow.ShowMessage(str, App.Localized["dlgCheckAppUpdate"] ?? "", MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Information);
                        }
                    }
                    else if (fromMenu)
                    {
                        // With no result, an error is reported only on a menu check. An empty
                        // error text gets a generic localized message; otherwise the text follows
                        // the server connection prefix.
                        if (caua.ErrorCode != A4MCheckAppUpdateConsoleCodes.NoError)
                        {
                            if (string.IsNullOrEmpty(caua.ErrorMsg))
                            {
                                this.MainWindow.ShowMessage(App.Localized["msgNoDescriptionError"] ?? "", App.Localized["dlgCheckAppUpdate"] ?? "", MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning);
                            }
                            else 
                            {
                                string str = App.Localized["msgServerConnectionError_1"] + caua.ErrorMsg;
                                this.MainWindow.ShowMessage(str, App.Localized["dlgCheckAppUpdate"] ?? "", MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning);
                            }
                        }
                    }
                }
            }
            // Runs on every path, including when Run failed or the model was busy, so the console
            // model is told to quit after each call.
            A4MCheckAppUpdateConsoleModel.Get().Quit();
        }

        /// <summary>
        /// Fetching the latest news means reloading the news page.
        /// </summary>
        public void CheckLatestNews()
        {
            LoadNewsPage();            
        }

        public void CreateLicenseSignature()
        {
            // The window is dimmed before the type dialog opens and set back to full opacity at
            // the end, whether the dialog is cancelled or the query fails.
            this.MainWindow.Opacity    = 0.5;
            SelectTypeSignatureDlg stdd = new SelectTypeSignatureDlg(this, this.MainWindow);

            if (stdd.ShowDialog() == true)
            {
                // The query console runs only after the dialog returns true; the chosen type and
                // drive then select the hardware signature.
                A4MQueryConsoleModel cm = A4MQueryConsoleModel.Get(false);
                if (cm.Run() == true)
                {
                    HardwareSigArgs hsA = cm.GetHardwareSig(stdd.Type, stdd.Drive);

                    if (hsA != null)
                    {
                        if (hsA.ErrorCode == A4MQueryConsoleCodes.NoError)
                        {
                            // SetText returns null on success and an error text on failure, and
                            // that decides whether the success or the warning message is shown.
                            string errorMessage = ClipboardHandler.SetText(hsA.Result);
                            if (errorMessage == null)
                            {
                                this.MainWindow.ShowMessage(App.Localized["msgGetHardwareSigSuccess"] ?? "", App.Localized["dlgCreateLicenseSignature"] ?? "", MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Information);
                            }
                            else
                            {
                                string str = "Error copying license signature to Clipboard:" + Environment.NewLine + errorMessage + Environment.NewLine + Environment.NewLine + "Please try again later.";
                                this.MainWindow.ShowMessage(str, App.Localized["dlgCreateLicenseSignature"] ?? "", MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning);
                            }
                        }
                        else
                        {
                            // A non-zero error code from the console is shown with its own message
                            // and an error icon; nothing is copied to the clipboard.
                            this.MainWindow.ShowMessage(hsA.ErrorMsg, App.Localized["dlgCreateLicenseSignature"] ?? "", MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error);
                        }
                    }
                }
            }
            this.MainWindow.Opacity = 1;
        }

        /// <summary>
        /// What gets loaded depends on the license edition. Filter and modifier scripts load only
        /// for Enterprise or Investigator. IMAP files, OAuth tokens and the two V6 dictionaries
        /// load for every edition except Light. Mail formats and tokens always load.
        /// </summary>
        private void _LoadAllDictionaries()
        {
            LoadSourceMailFormatDictionary();
            LoadTargetMailFormatDictionary();

            if (A4MLicense.IsEnterpriseEdition || A4MLicense.IsInvestigatorEdition)
            {
                A4MFileManager.LoadFilterScriptDictionary();
                A4MFileManager.LoadModifierScriptDictionary();
            }

            if (!A4MLicense.IsLightEdition)
            {
                A4MFileManager.LoadSourceImapFileDictionary();
                A4MFileManager.LoadTargetImapFileDictionary();

                A4MFileManager.LoadSourceOAuthTokenDictionary();
                A4MFileManager.LoadTargetOAuthTokenDictionary();

                A4MFileManager.LoadMicrosoftV6Dictionary();
                A4MFileManager.LoadGoogleV6Dictionary();
            }

            // Tokens load with the current license, then the token popup menus are rebuilt. The
            // page may not exist yet, hence the null-conditional call.
            A4MTokens.Get().LoadTokenDictonaries(A4MLicense);
            SessionSettingsPage?.UpdateTokenPopupMenus();

            // The fields dictionary depends on the selected session's target format, so it loads
            // only when a session is selected.
            if (SelectedSession != null)
                A4MFileManager.LoadFieldsFileDictionary(SelectedSession.SessionSettings.TargetMailFormat);
        }

        private void _ReadSplitterState()
        {
            //  Restaures the splitter sizes based on the content of an ini file.
            try
            {
                // Reads the GUI ini file, which is separate from the application settings saved by
                // SaveAppIniFile.
                IniFileReader ifr_r = new IniFileReader(App.GuiIniPath);
                ifr_r.ReadSettingsIniFile();

                if (ifr_r.Read("Splitter", "SessionsWidth", out string sessionsWidth))
                {
                    // Widths are stored as star values: "300" becomes "300*", and "300*" stays as
                    // it is. An empty value would throw here; the catch below absorbs that.
                    if (sessionsWidth[sessionsWidth.Length - 1] != '*')
                        sessionsWidth += "*";

                    MementoSplitterState.Get().SessionsWidth = sessionsWidth;
                }

                if (ifr_r.Read("Splitter", "SettingsWidth", out string settingsWidth))
                {
                    if (settingsWidth[settingsWidth.Length - 1] != '*')
                        settingsWidth += "*";

                    MementoSplitterState.Get().SettingsWidth = settingsWidth;
                }
            }
            catch (Exception)
            {
            }
            // Runs even if reading failed, so the session list is resized from whatever the
            // memento already holds, but only while the list is open.
            if (SessionListIsOpen)
                this.RestaureGUIFromMementoSplitterState();
        }

        public void UpdateMementoSplitterState()
        {
            //  When a splitter is closed its sizes are updated.
            try
            {
                // Widths are rounded to whole star units, for example 312.6 becomes "313*". Values
                // in this form can be parsed again by RestaureGUIFromMementoSplitterState.
                var sessionsWidth = Convert.ToInt32(this.MainPage.mainPageSessions.Width.Value).ToString() + "*";
                var settingsWidth = Convert.ToInt32(this.MainPage.mainPageSettings.Width.Value).ToString() + "*";

                // A sessions width of "0*" means the column is collapsed; skipping it keeps the
                // last open sizes in the memento.
                if ((sessionsWidth != "0*") && (settingsWidth != "*"))
                {
                    MementoSplitterState.Get().SessionsWidth = sessionsWidth;
                    MementoSplitterState.Get().SettingsWidth = settingsWidth;
                }
            }
            catch (Exception)
            {
            }
        }

        public void RestaureGUIFromMementoSplitterState()
        {
            //  The splitter sizes are restaured from MementoSplitterState.
            try
            {
                GridLengthConverter converter = new GridLengthConverter();
                // GridLengthConverter turns "313*" into a star GridLength. If either value fails
                // to parse, the catch leaves the rest of the layout as it is.
                this.MainPage.mainPageSessions.Width = (GridLength)converter.ConvertFromString(MementoSplitterState.Get().SessionsWidth);
                this.MainPage.mainPageSettings.Width = (GridLength)converter.ConvertFromString(MementoSplitterState.Get().SettingsWidth);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The row kind is found by comparing the full type name of the item's content, so renaming
        /// or moving ProgressLogLine or ErrorLogLine would make these branches stop matching.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbi = sender as ListBoxItem;
            string contentType = lbi.Content.GetType().ToString();

            if (contentType == "SyviZa.ViewModel.ProgressLogLine")
            {
                // Left Ctrl without Left Shift clears the current selection before the new anchor
                // is set.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.LeftShift))
                {
                    SessionProgressLogPage.ProgressLogListBox.SelectedItems.Clear();
                }

                // A click without Shift sets a new anchor, with SelStart and SelStop both at the
                // clicked index. A Shift click keeps the anchor, and the button-up handler extends
                // the range.
                if (!Keyboard.IsKeyDown(Key.LeftShift))
                {
                    SessionProgressLogPage.SelStart = SessionProgressLogPage.ProgressLogListBox.ItemContainerGenerator.IndexFromContainer(lbi);
                    SessionProgressLogPage.SelStop  = SessionProgressLogPage.SelStart;
                }
            }
            else if (contentType == "SyviZa.ViewModel.ErrorLogLine")
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.LeftShift))
                {
                    SessionErrorLogPage.ErrorLogListBox.SelectedItems.Clear();
                }

                if (!Keyboard.IsKeyDown(Key.LeftShift))
                {
                    SessionErrorLogPage.SelStart = SessionErrorLogPage.ErrorLogListBox.ItemContainerGenerator.IndexFromContainer(lbi);
                    SessionErrorLogPage.SelStop  = SessionErrorLogPage.SelStart;
                }
            }
        }

        /// <summary>
        /// The end of a Shift range is set on button release: SelStop becomes the index of the
        /// released row, while SelStart stays at the earlier anchor.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbi = sender as ListBoxItem;
            string contentType = lbi.Content.GetType().ToString();

            if (contentType == "SyviZa.ViewModel.ProgressLogLine")
            {
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    SessionProgressLogPage.SelStop  = SessionProgressLogPage.ProgressLogListBox.ItemContainerGenerator.IndexFromContainer(lbi);
                }
            }
            else if (contentType == "SyviZa.ViewModel.ErrorLogLine")
            {
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    SessionErrorLogPage.SelStop = SessionErrorLogPage.ErrorLogListBox.ItemContainerGenerator.IndexFromContainer(lbi);
                }
            }
        }

        /// <summary>
        /// A key release with Left Shift held also moves SelStop to this row, so keyboard range
        /// selection extends the same way a mouse Shift click does.
        /// </summary>
        private void OnKeyUpEvent(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbi = sender as ListBoxItem;
            string contentType = lbi.Content.GetType().ToString();

            if (contentType == "SyviZa.ViewModel.ProgressLogLine")
            {
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    SessionProgressLogPage.SelStop = SessionProgressLogPage.ProgressLogListBox.ItemContainerGenerator.IndexFromContainer(lbi);
                }
            }
            else if (contentType == "SyviZa.ViewModel.ErrorLogLine")
            {
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    SessionErrorLogPage.SelStop = SessionErrorLogPage.ErrorLogListBox.ItemContainerGenerator.IndexFromContainer(lbi);
                }
            }
        }


        /// <summary>
        /// The source format picks the file type and folder. Only IMAP, Gmail and Microsoft 365 are
        /// handled, and any other format leaves installed false and does nothing.
        /// </summary>
        public void ImportSourceA4MFile()
        {
            if (this.SelectedSession != null)
            {
                bool installed = false;

                if (this.SelectedSession.SessionSettings.SourceMailFormat == MailFormat.IMAP)
                {
                    // The last argument is true on the source side and false in
                    // ImportTargetA4MFile.
                    installed = this.InstallA4MFileIn(A4MFileManager.A4MFileType.ImapFile, App.ImapFilesFolderPath, true);
                }
                else if (this.SelectedSession.SessionSettings.SourceMailFormat == MailFormat.Gmail)
                {
                    installed = this.InstallA4MFileIn(A4MFileManager.A4MFileType.GoogleOAuthToken, App.OAuthTokensFolderPath, true);
                }
                else if (this.SelectedSession.SessionSettings.SourceMailFormat == MailFormat.Microsoft365)
                {
                    installed = this.InstallA4MFileIn(A4MFileManager.A4MFileType.MicrosoftOAuthToken, App.OAuthTokensFolderPath, true);
                }

                // A new credential or server file changes what the source folder tree shows. The
                // tree console is closed in the background and the tree is reset, then rebuilt
                // only when folder-tree selection is switched on.
                if (installed)
                {
                    this.SelectedSession.CloseSourceFolderTreeConsole(ClosingMode.BackgroundQuit);
                    this.SelectedSession.ResetSourceFolderTree();

                    if (this.SelectedSession.SessionSettings.IsChecked_SelectInFolderTree == true)
                    {
                        this.SelectedSession.BuildSourceFolderTree();
                    }
                }
            }
        }

        /// <summary>
        /// Each target format maps to a file type and a folder. Field files go to the Fields
        /// subfolder of the user templates folder. The result of InstallA4MFileIn is not used here,
        /// and formats without a case do nothing.
        /// </summary>
        public void ImportTargetA4MFile()
        {
            if (this.SelectedSession != null)
            {
                switch (this.SelectedSession.SessionSettings.TargetMailFormat)
                {
                    case MailFormat.CSV:
                    case MailFormat.CsvExcel:
                    {
                        this.InstallA4MFileIn(A4MFileManager.A4MFileType.CsvFieldsFile, App.UserTemplatesFolderPath + System.IO.Path.DirectorySeparatorChar + App.FieldsFolderName, false);
                        break;
                    }
                    case MailFormat.HTML:
                    {
                        this.InstallA4MFileIn(A4MFileManager.A4MFileType.HtmlFieldsFile, App.UserTemplatesFolderPath + System.IO.Path.DirectorySeparatorChar + App.FieldsFolderName, false);
                        break;
                    }
                    case MailFormat.IMAP:
                    {
                        this.InstallA4MFileIn(A4MFileManager.A4MFileType.ImapFile, App.ImapFilesFolderPath, false);
                        break;
                    }
                    case MailFormat.Gmail:
                    {
                        this.InstallA4MFileIn(A4MFileManager.A4MFileType.GoogleOAuthToken, App.OAuthTokensFolderPath, false);
                        break;
                    }
                    case MailFormat.JSON:
                    {
                        this.InstallA4MFileIn(A4MFileManager.A4MFileType.JsonFieldsFile, App.UserTemplatesFolderPath + System.IO.Path.DirectorySeparatorChar + App.FieldsFolderName, false);
                        break;
                    }
                    case MailFormat.PDF:
                    {
                        this.InstallA4MFileIn(A4MFileManager.A4MFileType.PdfFieldsFile, App.UserTemplatesFolderPath + System.IO.Path.DirectorySeparatorChar + App.FieldsFolderName, false);
                        break;
                    }
                    case MailFormat.PlainText:
                    {
                        this.InstallA4MFileIn(A4MFileManager.A4MFileType.TextFieldsFile, App.UserTemplatesFolderPath + System.IO.Path.DirectorySeparatorChar + App.FieldsFolderName, false);
                        break;
                    }
                    case MailFormat.RTF:
                    case MailFormat.TSV:
                    {
                        this.InstallA4MFileIn(A4MFileManager.A4MFileType.TsvFieldsFile, App.UserTemplatesFolderPath + System.IO.Path.DirectorySeparatorChar + App.FieldsFolderName, false);
                        break;
                    }
                    case MailFormat.XML:
                    {
                        this.InstallA4MFileIn(A4MFileManager.A4MFileType.XmlFieldsFile, App.UserTemplatesFolderPath + System.IO.Path.DirectorySeparatorChar + App.FieldsFolderName, false);
                        break;
                    }
                    
                }
            }
        }

        #endregion
    }
}
