/*
 * Manages the project's session list from the main window view model: deleting, reordering and
 * selecting sessions; creating, duplicating, running, pausing, stopping and resuming them; and
 * opening and deleting projects. Concurrency is capped by MaxConcurrentSessions. RunSession either
 * starts a session and adds it to _sessionsRunning, or marks it waiting and appends it to
 * _sessionsWaiting. When a session finishes or is finalized, _Session_Ended removes it and starts
 * the head of the queue. RunAllSessions sets _runAllInProgress with a completed/total count, which
 * _Session_Ended advances and clears once both lists are empty; while it is set, list-changing
 * commands are refused or greyed. Many entry points return at once while a duplication is running,
 * and UI work is marshalled to the WPF dispatcher with its exceptions swallowed.
 */
using SyviZa;
using SyviZa.Interfaces;
using SyviZa.Model;
using SyviZa.Tools;
using SyviZa.ViewModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace SyviZa.ViewModel
{
    public partial class MainWindow_VM : MVVM.Base_VM, INavigatorObserver
    {
        /// <summary>
        /// Removes the selected session when there is more than one; with a single session it falls
        /// back to ResetSelectedSession, which asks for confirmation. sourceType is compared with
        /// the full type name of the WPF Button class: a call passing that name leaves focus where
        /// it is, while any other value, including the default null, refocuses the session list
        /// afterwards.
        /// </summary>
        public void DeleteSelectedSession(string sourceType = null)
        {
            // Pushes pending edits from the settings page into their bindings first, so this runs
            // even when the guards below return early.
            SessionSettingsPage.UpdateBoundSources();

            if (_isDuplicatingProcessRunning)
            {
                return;
            }
            // A session whose console is running cannot be deleted; the call then does nothing and
            // shows no message.
            if (SelectedSession.IsConsoleRunning)
            {
                return;
            }
            if (Project.Sessions.Count > 1)
            {
                // The session is flagged as deleted before its files are removed and its console
                // models are shut down.
                SelectedSession.IsDeleted = true;
                // oldIndex must be a position in Project.Sessions because RemoveAt below works on
                // that collection. While a filter is active, SelectedSessionIndex is treated as a
                // position in the list box items (see SelectPreviousSession), so the full-list
                // position is looked up instead.
                int oldIndex = IsSessionFilterActive ? Project.Sessions.IndexOf(SelectedSession) : SelectedSessionIndex;
                int newIndex;

                if (IsSessionFilterActive)
                {
                    var items = MainPage?.SessionListBox.Items;
                    // Without a main page, position 0 and a count of 1 are assumed; the test below
                    // is then 0 < 0, which is false, so newIndex becomes -1.
                    var currentIndexInFiltered = items != null ? items.IndexOf(SelectedSession) : 0;
                    // Picks the next visible item, or the previous one when the session is last.
                    // For example, with 4 visible items, position 1 gives 2 and position 3 gives
                    // 2.
                    newIndex = currentIndexInFiltered < (items != null ? items.Count : 1) - 1 ? currentIndexInFiltered + 1 : currentIndexInFiltered - 1;
                }
                else
                {
                    // Same rule on the full list: with 3 sessions, deleting index 0 or 1 selects
                    // the one after it, and deleting index 2 selects index 1. These are positions
                    // before the removal.
                    newIndex = oldIndex < Project.Sessions.Count - 1 ? oldIndex + 1 : oldIndex - 1;
                }

                // Log and progress files are deleted only when a path is set and the file exists.
                // Failures are ignored so that the deletion carries on; a throw on the first file
                // skips the second.
                try
                {
                    if (SelectedSession.ProgressLogFilePath != "" && File.Exists(SelectedSession.ProgressLogFilePath))
                    {
                        File.Delete(SelectedSession.ProgressLogFilePath);
                    }
                    if (SelectedSession.ProgressFilePath != "" && File.Exists(SelectedSession.ProgressFilePath))
                    {
                        File.Delete(SelectedSession.ProgressFilePath);
                    }
                }
                catch (Exception) { }

                // The error log is handled in its own try so that a failure in the block above
                // cannot prevent its deletion.
                try
                {
                    if (SelectedSession.ErrorLogFilePath != "" && File.Exists(SelectedSession.ErrorLogFilePath))
                    {
                        File.Delete(SelectedSession.ErrorLogFilePath);
                    }
                }
                catch (Exception) { }

                try
                {
                    // The settings file is sent to the recycle bin rather than deleted outright;
                    // any failure is ignored.
                    FileOperationAPIWrapper.MoveToRecycleBin(SelectedSession.SettingsFilePath);
                }
                catch (Exception) { }

                // Shuts down each console model the session may hold, for source and target alike;
                // the null-conditional skips models that were never created.
                SelectedSession.A4MSourceFolderTreeConsoleModel?.Quit(true);
                SelectedSession.A4MTargetFolderTreeConsoleModel?.Quit(true);

                SelectedSession.A4MSourceNamespaceConsoleModel?.Quit(true);
                SelectedSession.A4MTargetNamespaceConsoleModel?.Quit(true);

                SelectedSession.A4MSourceMapiProfileConsoleModel?.Quit(true);
                SelectedSession.A4MTargetMapiProfileConsoleModel?.Quit(true);

                SelectedSession.A4MSourceMapiStoreConsoleModel?.Quit(true);
                SelectedSession.A4MTargetMapiStoreConsoleModel?.Quit(true);

                // The selection moves to the neighbour before the session leaves the collection.
                SelectedSessionIndex = newIndex;
                try
                {
                    // Removal and the save of the project ini file share one try, so a failed
                    // removal also skips the save.
                    Project.Sessions.RemoveAt(oldIndex);
                    Project.SaveProjectIniFile();
                }
                catch (Exception) { }

                // If no remaining session matches the active filter, the filter is cleared so the
                // list does not show as empty.
                if (IsSessionFilterActive && !Project.Sessions.Any(s => SessionMatchesCurrentFilter(s)))
                {
                    SetSessionFilter("");
                }

                if (IsSessionPageSelected)
                {
                    UpdateTopBarMainPage("");
                }

                UpdateSessionNavButtons();
                UpdateUI_SessionsItems();

                // Focus is restored to the list only for calls not tagged with the Button type
                // name, such as keyboard or menu triggers.
                if (sourceType != typeof(System.Windows.Controls.Button).ToString())
                {
                    SetFocusToSelectedSessionListBox();
                }
            }
            else
            {
                ResetSelectedSession();
            }

        }

        /// <summary>
        /// Focus is queued at ApplicationIdle priority, after pending layout and rendering, when
        /// the container for the newly selected item is more likely to exist. If ContainerFromItem
        /// still returns null, nothing is focused and no error is raised.
        /// </summary>
        public void SetFocusToSelectedSessionListBox()
        {
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                    new ThreadStart(delegate
                                    {
                                        var curItem = MainPage.SessionListBox.ItemContainerGenerator.ContainerFromItem(MainPage.SessionListBox.SelectedItem) as System.Windows.Controls.ListBoxItem;
                                        curItem?.Focus();
                                    }));
        }

        /// <summary>
        /// Reordering works only on the unfiltered list, where SelectedSessionIndex matches
        /// positions in Project.Sessions. With a filter active, or during a duplication, the call
        /// does nothing.
        /// </summary>
        public void MoveSelectedSessionUp()
        {
            if (_isDuplicatingProcessRunning)
                return;
            if (IsSessionFilterActive)
                return;
            if (Project.Sessions != null)
            {
                var index = SelectedSessionIndex;
                // An index of 0 is already at the top. An index of -1, meaning nothing is
                // selected, also fails this test.
                if (index > 0)
                {
                    // The session is moved one slot up and the index is updated to keep it
                    // selected. For example, index 3 moves to 2 and SelectedSessionIndex becomes
                    // 2.
                    Project.Sessions.Move(index, index - 1);
                    SelectedSessionIndex = index - 1;
                    SetFocusToSelectedSessionListBox();
                }
            }
        }

        public void MoveSelectedSessionDown()
        {
            if (_isDuplicatingProcessRunning)
                return;
            if (IsSessionFilterActive)
                return;
            if (Project.Sessions != null)
            {
                var index = SelectedSessionIndex;
                // With 5 sessions, index 4 is already last and is left alone; index 2 moves to 3.
                if (index < Project.Sessions.Count - 1)
                {
                    Project.Sessions.Move(index, index + 1);
                    SelectedSessionIndex = index + 1;
                    SetFocusToSelectedSessionListBox();
                }
            }
        }

        /// <summary>
        /// Like MoveSelectedSessionUp, but the session jumps straight to position 0 and stays
        /// selected there.
        /// </summary>
        public void MoveSelectedSessionToTop()
        {
            if (_isDuplicatingProcessRunning)
                return;
            if(IsSessionFilterActive)
                return;
            if (Project.Sessions != null)
            {
                var index = SelectedSessionIndex;
                if (index > 0)
                {
                    Project.Sessions.Move(index, 0);
                    SelectedSessionIndex = 0;
                    SetFocusToSelectedSessionListBox();
                }
            }
        }

        /// <summary>
        /// Like MoveSelectedSessionDown, but the session jumps to the last position.
        /// </summary>
        public void MoveSelectedSessionToBottom()
        {
            if (_isDuplicatingProcessRunning)
                return;
            if (IsSessionFilterActive)
                return;
            if (Project.Sessions != null)
            {
                var index = SelectedSessionIndex;
                // With an empty list, lastIndex is -1 and no index passes the check below, so
                // nothing moves.
                var lastIndex = Project.Sessions.Count - 1;
                if (index < lastIndex)
                {
                    Project.Sessions.Move(index, lastIndex);
                    SelectedSessionIndex = lastIndex;
                    SetFocusToSelectedSessionListBox();
                }
            }
        }

        /// <summary>
        /// Resets the selected session's settings after a Yes/No prompt. On No, or when nothing is
        /// selected, nothing changes.
        /// </summary>
        public void ResetSelectedSession()
        {
            if (_isDuplicatingProcessRunning)
                return;
            if (SelectedSession != null)
            {
                var result = MainWindow.ShowMessage("Are you sure you want to reset the session settings?", "Reset", MessageBoxDlgButtons.YesNo, SystemIcons.Question, MessageBoxDefaultButton.Button1);

                if (result == MessageBoxDlgResult.Yes)
                {
                    // Both search-box assistants are closed before the reset. The visible sections
                    // are then recomputed from the reset values.
                    OpenSearchBoxFolderAssistant(false, false);
                    OpenSearchBoxItemAssistant(false, false);
                    SelectedSession.Reset();
                    SelectedSession.UpdateVisibleSections();
                }
            }
        }

        /// <summary>
        /// Raises the change notification for HasTwoOrMoreSessions on request, for callers that
        /// change the number of sessions.
        /// </summary>
        public void NotifyPropertyChanged_HasTwoOrMoreSessions()
        {
            NotifyPropertyChanged("HasTwoOrMoreSessions");
        }

        /// <summary>
        /// Handles a session's start event. UI changes apply only when the started session is the
        /// selected one, matched by DisplayIndex: the settings page is locked and the status links
        /// are refreshed, and then whichever log page is showing is reloaded. Dispatcher.Invoke is
        /// synchronous, so the raising thread waits for the UI thread each time.
        /// </summary>
        private void Session_Started(object sender, EventArgs e)
        {
            if (sender is Session session)
            {
                var selected = SelectedSession;
                if (selected?.DisplayIndex == session.DisplayIndex)
                {
                    try
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                        {
                            SessionSettingsPage.EnablePage(false);
                            selected.Update_StatusLinks();
                        });
                    }
                    catch (Exception) { }

                    if (_isSessionProgressLogPageSelected)
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(() => SetProgressLog());
                    }
                    if (_isSessionErrorLogPageSelected)
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(() => SetErrorLog());
                    }
                }
            }
        }

        /// <summary>
        /// Finish and finalize both go through _Session_Ended. Its queue and run-all work runs only
        /// while the session is still in _sessionsRunning, so a second end event for the same
        /// session does not start a second waiting session or count a second completion.
        /// </summary>
        private void Session_Finished(object sender, EventArgs e)
        {
            _Session_Ended(sender, e);
        }

        private void Session_Finalized(object sender, EventArgs e)
        {
            _Session_Ended(sender, e);
        }

        /// <summary>
        /// Central handler for a session that has ended. It drops the session from the running
        /// list, promotes the next waiting session, advances the run-all counter, and then
        /// refreshes cursor, buttons and, for the selected session, the settings and log pages. Any
        /// exception inside is swallowed.
        /// </summary>
        private void _Session_Ended(object sender, EventArgs e)
        {
            try
            {
                if (sender is Session session)
                {
                    // All list changes and UI refreshes happen under _lockSession. The
                    // Dispatcher.Invoke calls inside it therefore run while the lock is held.
                    lock (_lockSession)
                    {
                        if (_sessionsRunning.Contains(session))
                        {
                            _sessionsRunning.Remove(session);
                            // Promotes at most one waiting session per ended session, first in
                            // first out. For example, with MaxConcurrentSessions 2, two running
                            // and three waiting: when one ends, the count drops to 1, the head of
                            // the queue starts, and two remain waiting.
                            if (_sessionsRunning.Count < MaxConcurrentSessions && _sessionsWaiting.Count > 0)
                            {
                                // While a pause-all is in effect, queued sessions stay in the
                                // queue. ResumeAllSessions later reruns the sessions that are
                                // waiting.
                                if (!HasQueryPauseAll)
                                {
                                    try
                                    {
                                        // The session is taken off the front of the queue and
                                        // added to _sessionsRunning before Run is called on it.
                                        var sessionWaiting = _sessionsWaiting[0];
                                        _sessionsWaiting.RemoveAt(0);
                                        _sessionsRunning.Add(sessionWaiting);
                                        sessionWaiting.Run();
                                    }
                                    catch (Exception) { }
                                }
                            }

                            if (_runAllInProgress)
                            {
                                // Each tracked session that ends counts as one completion,
                                // whatever its outcome. The progress bar properties are re-read
                                // from this count.
                                _runAllCompletedCount++;
                                NotifyPropertyChanged("RunAllProgressWidth");
                                NotifyPropertyChanged("RunAllProgressText");
                                // The run-all state is cleared only after both lists are empty.
                                // The check is repeated on the UI thread one second later, so a
                                // session that starts or is queued in that second keeps the
                                // run-all state active.
                                if (_sessionsRunning.Count == 0 && _sessionsWaiting.Count == 0)
                                {
                                    System.Threading.Tasks.Task.Delay(1000).ContinueWith(_ =>
                                    {
                                        // Skips the UI work entirely if the application has closed
                                        // during the delay.
                                        if (App.IsClosed) return;
                                        System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                                        {
                                            if (_sessionsRunning.Count == 0 && _sessionsWaiting.Count == 0)
                                            {
                                                _runAllInProgress = false;
                                                NotifyPropertyChanged("ShowRunAllProgressBar");
                                                RefreshSessionListCommandsEnabled();
                                                _ClearRunAllHint();
                                            }
                                        });
                                    });
                                }
                            }
                        }

                        // Runs for every ended session, including one no longer tracked in
                        // _sessionsRunning.
                        session.UpdateUI_SessionItems();

                        // The wait cursor set by StopAllSessions is cleared only once no console
                        // is running in the project.
                        if (!HasConsoleRunning)
                        {
                            try
                            {
                                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    ResetCursor();
                                });
                            }
                            catch (Exception) { }
                        }

                        NotifyPropertyChanged("ShowButton_ShowSessionList");
                        NotifyPropertyChanged("ShowFilterButtonsVisible");
                        NotifyPropertyChanged("Btn_ShowSessionList_Caption");

                        // After the application has closed, log flags and page updates are
                        // skipped.
                        if (!App.IsClosed)
                        {
                            // The new-data indicators for both logs are cleared for the ended
                            // session, whether or not it is selected.
                            session.NewProgressLogDataAvailable = false;
                            session.NewErrorLogDataAvailable = false;

                            var selected = SelectedSession;
                            if (selected?.DisplayIndex == session.DisplayIndex)
                            {
                                try
                                {
                                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        // Re-enables the settings page that Session_Started
                                        // disabled, again only for the selected session.
                                        SessionSettingsPage.EnablePage(true);
                                        selected.Update_StatusLinks();
                                    });
                                }
                                catch (Exception) { }

                                if (_isSessionProgressLogPageSelected)
                                {
                                    System.Windows.Application.Current?.Dispatcher.Invoke(() => SetProgressLog());
                                }
                                if (_isSessionErrorLogPageSelected)
                                {
                                    System.Windows.Application.Current?.Dispatcher.Invoke(() => SetErrorLog());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Scrolls the list box to the selected session; it does nothing when there is no main
        /// page.
        /// </summary>
        public void EnsureSelectedSessionVisible()
        {
            MainPage?.SessionListBox.ScrollIntoView(SelectedSession);
        }
        /// <summary>
        /// Selects the session at the given index, then rebuilds the new selection's source folder
        /// tree, namespaces, and source and target MAPI profiles and stores, in that order.
        /// </summary>
        private void _SelectSessionFromIndex(int index)
        {
            SelectSession(index);

            if (SelectedSession != null)
            {
                SelectedSession.BuildSourceFolderTree();
                SelectedSession.BuildSourceNamespaces();
                SelectedSession.BuildTargetNamespaces();
                SelectedSession.BuildSourceMapiProfiles(false);
                SelectedSession.BuildSourceMapiStores(false);
                SelectedSession.BuildTargetMapiProfiles(false);
                SelectedSession.BuildTargetMapiStores(false);
            }
        }

        /// <summary>
        /// sessionIndex is a position in the list box's current items, filtered or not. The item is
        /// scrolled into view and its container is focused immediately, unlike the deferred
        /// SetFocusToSelectedSessionListBox, so focus may be skipped when no container has been
        /// generated yet.
        /// </summary>
        public void SelectSession(int sessionIndex)
        {
            SelectedSessionIndex = sessionIndex;

            if (MainPage != null)
            {

                MainPage.SessionListBox.ScrollIntoView(SelectedSession);
                var curItem = MainPage.SessionListBox.ItemContainerGenerator.ContainerFromItem(MainPage.SessionListBox.SelectedItem) as System.Windows.Controls.ListBoxItem;
                curItem?.Focus();

            }
        }

        public void SelectFirstSession()
        {

            SelectSession(0);
        }

        public void SelectLastSession()
        {

            // With no sessions this passes -1.
            SelectSession(Project.Sessions.Count - 1);
        }

        /// <summary>
        /// Steps the selection back by one, but only while one of the session pages (settings,
        /// progress, progress log or error log) is showing, and never during a duplication.
        /// </summary>
        public void SelectPreviousSession()
        {
            if (_isDuplicatingProcessRunning)
                return;

            if (IsSessionSettingsPageSelected || IsSessionProgressPageSelected || IsSessionProgressLogPageSelected || IsSessionErrorLogPageSelected)
            {
                // A non-null _filteredSessions means the list box shows a subset, so the position
                // is taken from its items rather than from SelectedSessionIndex.
                if (_filteredSessions != null)
                {
                    var items = MainPage?.SessionListBox.Items;
                    if (items != null)
                    {
                        int currentFilteredIndex = items.IndexOf(SelectedSession);
                        // Nothing happens at the first item, or when the selected session is not
                        // among the items and IndexOf returns -1.
                        if (currentFilteredIndex > 0)
                        {
                            SelectSession(currentFilteredIndex - 1);
                        }
                    }
                }
                else
                {
                    var index = SelectedSessionIndex - 1;
                    // Unfiltered stepping clamps at the first session: index 0 stays 0.
                    SelectSession(index < 0 ? 0 : index);
                }
            }
        }

        /// <summary>
        /// Mirror of SelectPreviousSession that steps forward, under the same guards.
        /// </summary>
        public void SelectNextSession()
        {
            if (_isDuplicatingProcessRunning)
                return;

            if (IsSessionSettingsPageSelected || IsSessionProgressPageSelected || IsSessionProgressLogPageSelected || IsSessionErrorLogPageSelected)
            {
                if (_filteredSessions != null)
                {
                    var items = MainPage?.SessionListBox.Items;
                    if (items != null)
                    {
                        int currentFilteredIndex = items.IndexOf(SelectedSession);
                        // With 4 visible items, position 3 is last and stays selected; position 1
                        // moves to 2.
                        if (currentFilteredIndex >= 0 && currentFilteredIndex < items.Count - 1)
                        {
                            SelectSession(currentFilteredIndex + 1);
                        }
                    }
                }
                else
                {
                    var index = SelectedSessionIndex + 1;
                    // Clamps at the last session: with 5 sessions and index 4 selected, index 5 is
                    // reduced to 4.
                    SelectSession(index >= Project.Sessions.Count ? Project.Sessions.Count - 1 : index);
                }
            }
        }

        /// <summary>
        /// Opens the session picker only when the session list is open and there are at least two
        /// sessions. The main window is dimmed to half opacity while the modal dialog is up and
        /// restored afterwards, whatever the result.
        /// </summary>
        public void SelectSession()
        {
            if (_isDuplicatingProcessRunning)
            {
                return;
            }
            if (SessionListIsOpen && HasTwoOrMoreSessions)
            {
                MainWindow.Opacity = 0.5;

                var dlg = new View.SelectSessionDlg(this, MainWindow);
                var result = dlg.ShowDialog();
                if(result.GetValueOrDefault())
                {
                    // Clamps the dialog's index into the range of Project.Sessions. With 10
                    // sessions, 12 becomes 9 and -3 becomes 0.
                    var index = Math.Max(0, Math.Min(dlg.SessionIndex, Project.Sessions.Count - 1));
                    // The dialog's index refers to the full list. With a filter it is mapped to
                    // the session's filtered position; if the filter hides the session, the filter
                    // is cleared and the full-list index is used instead.
                    if(_filteredSessions != null)
                    {
                        var session = this.Project.Sessions[index];
                        int filteredIndex = MainPage.SessionListBox.Items.IndexOf(session);
                        if (filteredIndex >= 0)
                        {
                            SelectSession(filteredIndex);
                        }
                        else
                        {
                            SetSessionFilter("");
                            SelectSession(index);
                        }
                    }
                    else
                    {
                        SelectSession(index);
                    }
                }
                MainWindow.Opacity = 1;
            }
        }

        /// <summary>
        /// Returns true, after showing an informational message, while a run-all is in progress, so
        /// callers abort. A missing localized text becomes an empty format string; otherwise the
        /// run-all button label fills its placeholder.
        /// </summary>
        public bool IsSessionListChangeBlockedByRunAll()
        {
            if (_runAllInProgress)
            {
                MainWindow.ShowMessage(string.Format(App.Localized["msgActionUnavailableDuringRunAll"] ?? "", RunAllButtonLabel), App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Information, MessageBoxDefaultButton.Button1);
                return true;
            }

            return false;
        }
        private bool AreSessionListCommandsBlockedByRunAllGraying => _runAllInProgress;

        /// <summary>
        /// Greys out the add and duplicate buttons during a run-all and makes the template and
        /// import menus re-read their enabled state. It is called when a run-all starts and again
        /// when it ends.
        /// </summary>
        private void RefreshSessionListCommandsEnabled()
        {
            var blocked = AreSessionListCommandsBlockedByRunAllGraying;
            EnableAddButton = !blocked;
            EnableDuplicateButton = !blocked;
            NotifyPropertyChanged("EnableAddFromTemplateMenu");
            NotifyPropertyChanged("EnableImportSessionMenu");
        }

        /// <summary>
        /// Creates a new session in the open project's folder, except during a duplication or a
        /// run-all.
        /// </summary>
        public void NewSession()
        {
            SessionSettingsPage.UpdateBoundSources();

            if (_isDuplicatingProcessRunning)
            {
                return;
            }
            if (IsSessionListChangeBlockedByRunAll())
            {
                return;
            }
            var path = "";
            // The value passed to _CreateSession stays empty unless the query console runs and
            // returns error code 0, in which case its GetSessionUID result is used.
            var consoleModel = A4MQueryConsoleModel.Get(false);
            if (consoleModel.Run())
            {
                var result = consoleModel.GetSessionUID();
                if (result.ErrorCode == 0)
                {
                    path = result.Result;
                }
            }

            // The filter is set to "None" before the session is created, and afterwards the list
            // box selection is synced.
            SetSessionFilter("None");
            _CreateSession(ProjectSettings_VM.Get().ProjectFolderPath, true, false, path);
            MainPage.SetListBoxSelectedIndex();
        }

        /// <summary>
        /// Duplicates the selected session after the run-all check and a binding flush. Any
        /// exception from the duplication is shown as a message, and the list box selection is then
        /// not synced.
        /// </summary>
        public void DuplicateSession()
        {
            if (IsSessionListChangeBlockedByRunAll())
            {
                return;
            }
            SessionSettingsPage.UpdateBoundSources();

            SetSessionFilter("None");
            try
            {
                _DuplicateSelectedSession();
                MainPage.SetListBoxSelectedIndex();
            }
            catch (Exception ex)
            {
                MainWindow.ShowMessage(ex.Message, "Duplicate Error", MessageBoxDlgButtons.OK, SystemIcons.Error, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Starts a session or queues it, and returns a code. 0 means started, -3 means not ready,
        /// and -1 comes from Session.Run, which also opens the source settings. The initial -10 is
        /// returned when Run throws, when the session is queued, or when it is already running or
        /// tracked, so callers such as RunAllSessions treat only 0 as a start.
        /// </summary>
        private int RunSession(Session session, bool fromRunAll = false)
        {
            SessionSettingsPage.UpdateBoundSources();

            // Pending search-assistant entries are accepted before the session's fields are fixed
            // up and checked.
            AcceptSearchBoxFolderAssistantEntry();
            AcceptSearchBoxItemAssistantEntry();

            int result = -10;
            session.TryToFixIncorrectFields();
            if (!session.CheckIfSessionIsReadyToStartAndShowErrors())
            {
                // During a run-all, a session that is not ready is skipped silently, with no page
                // change or message box, so the loop can continue with the next one.
                if (!fromRunAll)
                {
                    MainPage.SessionListBox.ScrollIntoView(SelectedSession);
                    OpenSourceSettings();
                    MainWindow.ShowMessage(App.Localized["msgFillInAllSettings"] ?? "", "Error", MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1);
                }
                return -3;
            }
            if (!fromRunAll)
            {
                if (!HasActiveSessions)
                {
                    SetSessionFilter("None");
                }
            }

            session.ExitCodeMessage = "";

            // The cap is re-read on every run, so a changed setting applies from the next start.
            // The converter edition is capped at 1: with that edition and a setting of 4, a second
            // session is queued, not started.
            MaxConcurrentSessions = A4MLicense.IsConverterEdition ? 1 : SyviZaSettings_VM.Get().MaxConcurrentSessions;
            if (_sessionsRunning.Count < MaxConcurrentSessions)
            {
                if (!_sessionsRunning.Contains(session) && !session.IsRunning)
                {
                    // When the started session is the selected one, the cached log lines and
                    // session names are cleared, so the log pages reload from the new run.
                    if (SelectedSession?.DisplayIndex == session.DisplayIndex)
                    {
                        _currentProgressLogSessionName = string.Empty;
                        _progressLogFile_Lines.Clear();
                        currentErrorLogSessionName = string.Empty;
                        _errorLogFile_Lines.Clear();
                        ErrorLogLines.ReplaceAll(Enumerable.Empty<LogLine>());
                    }

                    session.NewProgressLogDataAvailable = false;
                    session.NewErrorLogDataAvailable = false;
                    try
                    {
                        result = session.Run();
                    }
                    catch (Exception) { }

                    if (result == 0)
                    {
                        // Only a session that started successfully joins _sessionsRunning. A
                        // failed start is not tracked, so its end event promotes nothing.
                        _sessionsRunning.Add(session);
                        if (SelectedSession?.DisplayIndex == session.DisplayIndex)
                        {
                            if (!_isSessionProgressPageSelected)
                            {
                                LoadSessionProgressPage();
                            }
                        }
                    }
                    else if (result == -1)
                    {
                        MainPage.SessionListBox.ScrollIntoView(SelectedSession);
                        OpenSourceSettings(true);
                        MainWindow.ShowMessage(App.Localized["msgFillInAllSettings"] ?? "", "Error", MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1);
                        return result;
                    }
                }
            }
            else
            {
                // At the cap, the session is put into its waiting state and appended to the queue
                // once. A session already queued, or running, is not added again.
                if (!_sessionsWaiting.Contains(session) && !session.IsRunning)
                {
                    session.Wait();
                    _sessionsWaiting.Add(session);
                }
            }
            UpdateUI_SessionsItems();

            if (!HasConsoleRunning)
            {
                try
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        ResetCursor();
                    });
                }
                catch (Exception) { }
            }

            NotifyPropertyChanged("ShowButton_ShowSessionList");
            NotifyPropertyChanged("ShowFilterButtonsVisible");
            NotifyPropertyChanged("Btn_ShowSessionList_Caption");

            // With a single session, the settings page is replaced by the progress page once a run
            // is attempted.
            if (IsSessionSettingsPageSelected && !HasTwoOrMoreSessions)
            {
                LoadMainSubPage(SessionProgressPage);
            }
            return result;
        }

        /// <summary>
        /// Overrides the mouse cursor application-wide until ResetCursor sets the override back to
        /// null.
        /// </summary>
        public void WaitCursor()
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            }
            catch (Exception) { }
        }

        public void ResetCursor()
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Resumes a paused selected session. Otherwise it runs the session, which is blocked
        /// during a run-all. Resuming is allowed even during a run-all.
        /// </summary>
        public void RunSelectedSession()
        {
            if (_isDuplicatingProcessRunning)
                return;

            if (SelectedSession.IsPaused)
            {
                SelectedSession.Resume();
            }
            else
            {
                if (IsSessionListChangeBlockedByRunAll())
                {
                    return;
                }
                RunSession(SelectedSession);
            }
            UpdateUI_SessionsItems();
        }

        public void PauseSelectedSession()
        {
            try
            {
                // Any exception from Pause is ignored, and the session items are still refreshed.
                SelectedSession.Pause();
            }
            catch (Exception) { }

            UpdateUI_SessionsItems();
        }

        public void StopSelectedSession()
        {
            try
            {
                SelectedSession.Stop();
                // A stopped waiting session is back to Ready and must leave the queue, or
                // _Session_Ended would still start it.
                _sessionsWaiting.Remove(SelectedSession);
            }
            catch (Exception) { }

            UpdateUI_SessionsItems();
        }

        /// <summary>
        /// The pending force-stop flag is set before the immediate stop is requested, and it stays
        /// set even if Stop throws.
        /// </summary>
        public void ForceStopSelectedSession()
        {
            SelectedSession.ForceStop_Pending = true;

            try
            {
                SelectedSession.Stop(StopMode.Immediate);
            }
            catch (Exception) { }

            UpdateUI_SessionsItems();
        }

        /// <summary>
        /// Runs every session, or only the checked ones while checkboxes are shown, after
        /// confirming that the projects folder is accessible. Without access it shows an error and
        /// starts nothing.
        /// </summary>
        public void RunAllSessions()
        {
            if (_isDuplicatingProcessRunning)
                return;

            if (Validator.CheckIfDirectoryIsAccessible(App.CurrentProjectsFolderPath) != Validator.AccessResult.Success)
            {
                MainWindow.ShowMessage(App.Localized["msgSessionsCannotBeSaved"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK, SystemIcons.Error, MessageBoxDefaultButton.Button1);
                return;
            }

            try
            {
                if (Project.Sessions.Count > 0)
                {
                    if (!HasActiveSessions)
                    {
                        SetSessionFilter("None");
                    }
                    // Only counted sessions feed the run-all bar. With checkboxes shown and 3 of 5
                    // checked the total is 3. The bar and the greying appear only for totals above
                    // 1, so running a single session leaves _runAllInProgress false.
                    _runAllTotalCount = ShowSessionCheckboxes ? Project.Sessions.Count(s => s.IsChecked) : Project.Sessions.Count;
                    if (_runAllTotalCount > 1)
                    {
                        _runAllCompletedCount = 0;
                        _runAllInProgress = true;
                        NotifyPropertyChanged("ShowRunAllProgressBar");
                        NotifyPropertyChanged("RunAllProgressWidth");
                        NotifyPropertyChanged("RunAllProgressText");
                        RefreshSessionListCommandsEnabled();
                        if (AreSessionListCommandsBlockedByRunAllGraying)
                        {
                            _ShowStatusBarMessage($"Some commands are unavailable during {RunAllButtonLabel}", UiConstants.StatusBarInfoMessageDurationSeconds);
                            _runAllHintShowing = true;
                        }
                    }

                    // The stop-all flag is reset first so that an earlier StopAllSessions does not
                    // cut this loop short.
                    _hasQueryStopAll = false;
                    foreach (var session in Project.Sessions)
                    {
                        if (_hasQueryStopAll)
                        {
                            break;
                        }

                        if (ShowSessionCheckboxes && !session.IsChecked)
                            continue;

                        // The flag is tested both before and after each RunSession: App.DoEvents
                        // lets UI handlers such as StopAllSessions run between starts. After a
                        // successful start the loop pauses 200 ms and pumps events before
                        // continuing.
                        int result = RunSession(session, true);
                        if (result == 0)
                        {
                            Thread.Sleep(200);
                            App.DoEvents();
                        }

                        if (_hasQueryStopAll)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception) { }

            UpdateUI_SessionsItems();
        }

        /// <summary>
        /// Recomputes every session-state flag from the project. IsRunInProgress is read before and
        /// after the refresh, and the filter-enable properties are notified only when its value
        /// flips. Filter availability is not refreshed while a project is loading.
        /// </summary>
        public void UpdateMainSessionFlags()
        {
            bool wasRunInProgress = IsRunInProgress;
            HasSessionReady = this.Project.HasSessionReady();
            HasSessionRunnable = this.Project.HasSessionRunnable();
            HasSessionActive = this.Project.HasSessionActive();
            HasSessionWaiting = this.Project.HasSessionWaiting();
            HasSessionRunning = this.Project.HasSessionRunning();
            HasConsoleRunning = this.Project.HasConsoleRunning();
            HasConsoleStrictRunning = this.Project.HasConsoleStrictRunning();
            HasSessionStopping = this.Project.HasSessionStopping();
            HasSessionPaused = this.Project.HasSessionPaused();
            HasAllSessionsPaused = this.Project.HasAllSessionsPaused();
            if (!IsLoadingProject)
                NotifySessionFilterAvailability();
            
            if (IsRunInProgress != wasRunInProgress)
            {
                NotifyPropertyChanged("IsRunInProgress");
                NotifyPropertyChanged("FilterEditingEnabled");
                NotifyPropertyChanged("FilterReadyEnabled");
                NotifyPropertyChanged("FilterActiveEnabled");
                NotifyPropertyChanged("FilterStoppedEnabled");
                NotifyPropertyChanged("FilterCompletedEnabled");
                NotifyPropertyChanged("ShowEmptyFilterPanel");
            }

            if (_runAllInProgress)
            {
                NotifyPropertyChanged("RunAllProgressWidth");
                NotifyPropertyChanged("RunAllProgressText");
            }
        }

        /// <summary>
        /// Clears the pause-all request first so that _Session_Ended can promote queued sessions
        /// again. Paused sessions are resumed and waiting ones go back through RunSession, which
        /// reports problems with message boxes because fromRunAll is false.
        /// </summary>
        public void ResumeAllSessions()
        {
            if (_isDuplicatingProcessRunning)
                return;

            HasQueryPauseAll = false;
            try
            {
                if (Project.Sessions.Count > 0)
                {
                    foreach (Session session in Project.Sessions)
                    {
                        if (session.IsPaused)
                        {
                            session.Resume();
                        }
                        else if (session.IsWaiting)
                        {
                            RunSession(session);
                        }
                    }
                }
            }
            catch (Exception) { }

            UpdateUI_SessionsItems();
        }

        /// <summary>
        /// HasQueryPauseAll is set before any session is paused, so that a session ending meanwhile
        /// does not start a queued one.
        /// </summary>
        public void PauseAllSessions()
        {
            HasQueryPauseAll = true;

            try
            {
                foreach (Session session in Project.Sessions)
                {
                    session.Pause();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sets the stop-all flag that breaks the RunAllSessions loop, then shows the wait cursor
        /// on the UI thread and clears an "Active" filter. _Session_Ended resets the cursor once no
        /// console is running.
        /// </summary>
        public void StopAllSessions(StopMode stopMode = StopMode.Orderly)
        {
            _hasQueryStopAll = true;

            try
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    WaitCursor();
                    if (_activeFilter == "Active")
                    {
                        SetSessionFilter("");
                    }
                });
            }
            catch (Exception) { }

            try
            {
                // Queued sessions are stopped with the default mode and the queue is cleared
                // before running sessions are stopped. Once the queue is empty, no running session
                // that ends can promote one from it.
                foreach (Session session in _sessionsWaiting)
                {
                    session.Stop();
                }
                _sessionsWaiting.Clear();

                // Only running sessions receive the requested stopMode.
                foreach (Session session in _sessionsRunning)
                {
                    session.Stop(stopMode);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows the open-project dialog with the main window dimmed. If the projects folder is
        /// missing it is created, and if it is not writable the application's default projects
        /// folder is listed instead.
        /// </summary>
        public void ShowDlgOpenProject()
        {
            SessionSettingsPage.UpdateBoundSources();

            if (_isDuplicatingProcessRunning)
            {
                return;
            }

            this.MainWindow.Opacity = 0.5;

            SelectProject_VM svm = new SelectProject_VM(this);

            var owner = this.MainWindow;
            var dlg = new View.SelectProjectDlg(svm, owner, "Open Project", false);
            if (!Directory.Exists(SyviZaSettings_VM.Get().ProjectsFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(SyviZaSettings_VM.Get().ProjectsFolderPath);
                }
                catch (Exception) { }
            }
            string projectsFolderPath = SyviZaSettings_VM.Get().ProjectsFolderPath;
            if (Validator.CheckIfDirectoryIsWritable(projectsFolderPath) != Validator.AccessResult.Success)
            {
                projectsFolderPath = App.ProjectsFolderPath;
            }
            svm.SetDefaultFolderPath(projectsFolderPath);
            svm.LoadProjects(projectsFolderPath);

            try
            {
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    this.MainWindow.Opacity = 1;
                    // Picking the project that is already open does nothing. Otherwise the user
                    // must confirm leaving running sessions, and a nonzero result from OpenProject
                    // is reported as an invalid project.
                    if (svm.SelectProjectFilePath != ProjectSettings_VM.Get().ProjectFolderPath)
                    {
                        if (TryLeaveRunningProject(App.Localized["qstSessionsRunning_OpenProject"] ?? ""))
                        {
                            if (OpenProject(svm.SelectProjectFilePath) != 0)
                            {
                                MainWindow.ShowMessage(App.Localized["msgInvalidProject_1"] + svm.SelectProjectFilePath, "Open Project", MessageBoxDlgButtons.OK, SystemIcons.Warning, MessageBoxDefaultButton.Button1);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            // Opacity is restored here as well, covering a cancelled dialog and any swallowed
            // exception.
            this.MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Shows the delete-project dialog. It starts in the open project's parent folder when that
        /// folder exists, otherwise in the projects folder or its fallback, and preselects the open
        /// project.
        /// </summary>
        public void ShowDlgDeleteProject()
        {
            SessionSettingsPage.UpdateBoundSources();

            if (_isDuplicatingProcessRunning)
            {
                return;
            }

            SelectProject_VM svm = new SelectProject_VM(this);
            var dlg = new View.SelectProjectDlg(svm, MainWindow, "Delete Project", true);

            string startFolder = SyviZaSettings_VM.Get().ProjectsFolderPath;
            if (Validator.CheckIfDirectoryIsWritable(startFolder) != Validator.AccessResult.Success)
            {
                startFolder = App.ProjectsFolderPath;
            }
            string folderPathForLoad = startFolder;

            if (HasProjectOpened)
            {
                var parentFolder = new DirectoryInfo(ProjectSettings_VM.Get().ProjectFolderPath).Parent?.FullName;
                if (!string.IsNullOrEmpty(parentFolder) && Directory.Exists(parentFolder))
                {
                    folderPathForLoad = parentFolder;
                }
            }

            svm.SetDefaultFolderPath(folderPathForLoad);
            svm.LoadProjects(folderPathForLoad);
            if (HasProjectOpened)
            {
                svm.PreselectFolderPath = ProjectSettings_VM.Get().ProjectFolderPath;
            }

            // The dialog calls this handler for each deletion attempt, so the confirmation prompt
            // appears over the dialog itself.
            dlg.DeleteConfirmationHandler = folder => ConfirmDeleteProjectInDialog(folder, dlg);

            bool? dialogResult;
            MainWindow.Opacity = 0.5;
            try
            {
                dialogResult = dlg.ShowDialog();
            }
            finally
            {
                // The finally block restores opacity even if ShowDialog throws.
                MainWindow.Opacity = 1;
            }

            if (!dialogResult.GetValueOrDefault())
            {
                return;
            }

            var selectedFolderPath = svm.SelectProjectFilePath;
            if (string.IsNullOrEmpty(selectedFolderPath))
            {
                return;
            }

            // Paths are compared case-insensitively after trailing separators are removed, so
            // "C:\P\A\" and "c:\p\a" both count as the open project.
            bool projectWasOpened = HasProjectOpened &&
                string.Equals(
                    selectedFolderPath.TrimEnd(Path.DirectorySeparatorChar),
                    ProjectSettings_VM.Get().ProjectFolderPath.TrimEnd(Path.DirectorySeparatorChar),
                    StringComparison.OrdinalIgnoreCase);

            // The open project's own path string is kept so the recent-projects entry is removed
            // by that exact spelling rather than by the dialog's.
            string recentPathToRemove = projectWasOpened ? ProjectSettings_VM.Get().ProjectFolderPath : null;

            if (projectWasOpened)
            {
                // The open project is closed before its folder is deleted. If it is still open
                // afterwards, the closing did not happen and the deletion is abandoned.
                CloseProject();
                if (HasProjectOpened)
                {
                    return;
                }
            }

            try
            {
                // The folder and everything under it are deleted. On failure the error is shown,
                // and the recent list and home page are left unchanged.
                Directory.Delete(selectedFolderPath, true);
                this.MenuItem_RecentProjects.Remove(projectWasOpened ? recentPathToRemove : selectedFolderPath);
                HomePage.ReloadProjects();
                _ShowStatusBarMessage("Project deleted");
            }
            catch (Exception ex)
            {
                MainWindow.ShowMessage("The project could not be deleted:" + Environment.NewLine + ex.Message, "Delete Project", MessageBoxDlgButtons.OK, SystemIcons.Error, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        ///  Returns true to proceed with deletion; false to cancel.
        /// </summary>
        private bool ConfirmDeleteProjectInDialog(string projectFolder, System.Windows.Window ownerDialog)
        {
            if (string.IsNullOrEmpty(projectFolder))
            {
                return false;
            }

            // For the open project, deletion is refused while any session is running or stopping,
            // with a notice shown over the dialog.
            if (HasProjectOpened &&
                string.Equals(
                    projectFolder.TrimEnd(Path.DirectorySeparatorChar),
                    ProjectSettings_VM.Get().ProjectFolderPath.TrimEnd(Path.DirectorySeparatorChar),
                    StringComparison.OrdinalIgnoreCase))
            {
                if (HasSessionRunning || HasSessionStopping)
                {
                    ShowMessageOverDialog(
                        ownerDialog,
                        "Sessions are still stopping. Please try again in a moment.",
                        "Delete Project",
                        MessageBoxDlgButtons.OK,
                        SystemIcons.Information,
                        MessageBoxDefaultButton.Button1);
                    return false;
                }
            }

            // The final prompt defaults to its second button, No, so deletion goes ahead only
            // after an explicit Yes.
            return ShowMessageOverDialog(
                ownerDialog,
                "Are you sure you want to permanently delete this project?" + Environment.NewLine + Environment.NewLine +
                "All its files, including logs and statistics, will be permanently deleted.",
                "Delete Project",
                MessageBoxDlgButtons.YesNo,
                SystemIcons.Warning,
                MessageBoxDefaultButton.Button2) == MessageBoxDlgResult.Yes;
        }
    }
}
