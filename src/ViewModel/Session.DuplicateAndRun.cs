/*
 * Copies a session, starts its run through an external console model, and keeps the sessions-panel
 * state in step with that run. Duplicate builds a new Session from this one's settings, UI state
 * and folder tree. Run saves the session INI file, creates an A4MSessionConsoleModel, attaches the
 * handlers below and starts it in 32- or 64-bit mode. Those handlers turn console events into
 * Status changes and Progress fields, and they raise this class's Finished or Finalized events for
 * the main window. Run, Pause, Resume and Stop call UpdateUI_SessionItems after changing status,
 * and that method recomputes the button and menu flags from the status properties.
 */
using System;
using System.Windows;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using SyviZa.ViewModel;
using SyviZa.Model;
using SyviZa.Tools;
using Microsoft.Win32;
using MVVM;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// ViewModel class for a session.
    /// </summary>
    public partial class Session : Base_VM
    {
        /// <summary>
        /// Duplicate a session.
        /// </summary>
        /// <param name="duplicateSessionName">Duplicate session name.</param>
        public Session Duplicate(string duplicateSessionName, string UID = null)
        {
            // The copy is built with this session's main-window view model and project folder
            // under the new name. UID is passed through unchanged, so a null UID leaves the choice
            // to the constructor.
            Session dupSession = new Session(this._mainWindow_VM, this._projectFolderPath, duplicateSessionName, UID);

            #region Session settings
            //-------- Duplicate session settings
            dupSession.SessionSettings = this.SessionSettings.Duplicate(dupSession);
            //-------- Update session with the state of the UI after the settings were loaded
            dupSession.SourceNamespacesCursor = this.SourceNamespacesCursor;
            dupSession.SourceNamespacesMessage = this.SourceNamespacesMessage;
            dupSession.SourceNamespacesMessageZIndex = this.SourceNamespacesMessageZIndex;
            dupSession.SourceNamespacesMessageVisibility = this.SourceNamespacesMessageVisibility;
            dupSession.IsSourceNamespacesLoaded = this.IsSourceNamespacesLoaded;
            dupSession.SourceNamespaces = this.SourceNamespaces;
            // On both the source and target side, each selected value (namespace, MAPI profile,
            // MAPI store) is written after the list it is chosen from.
            dupSession.SessionSettings.SourceNamespace = this.SessionSettings.SourceNamespace;

            dupSession.SourceMapiProfilesCursor = this.SourceMapiProfilesCursor;
            dupSession.IsSourceMapiProfilesLoaded = this.IsSourceMapiProfilesLoaded;
            dupSession.IsSourceMapiProfilesFirstLoading = this.IsSourceMapiProfilesFirstLoading;
            dupSession.EnableReloadSourceMapiProfileLink = this.EnableReloadSourceMapiProfileLink;
            dupSession.SourceMapiProfiles = this.SourceMapiProfiles;
            dupSession.SessionSettings.SourceMapiProfile = this.SessionSettings.SourceMapiProfile;

            dupSession.SourceMapiStoresCursor = this.SourceMapiStoresCursor;
            dupSession.IsSourceMapiStoresLoaded = this.IsSourceMapiStoresLoaded;
            dupSession.EnableReloadSourceMapiStoreLink = this.EnableReloadSourceMapiStoreLink;
            dupSession.SourceMapiStores = this.SourceMapiStores;
            dupSession.SessionSettings.SourceMapiStore = this.SessionSettings.SourceMapiStore;

            dupSession.ShowSourceFolderOrFilePopup = this.ShowSourceFolderOrFilePopup;
            dupSession.ShowSourceMicrosoftV6 = this.ShowSourceMicrosoftV6;
            dupSession.ShowSourceGoogleV6 = this.ShowSourceGoogleV6;

            dupSession.HasSourceFolderTreeError = this.HasSourceFolderTreeError;
            dupSession.EnableExportSourceFolderTreeLink = this.EnableExportSourceFolderTreeLink;
            dupSession.EnableReloadSourceFolderTreeLink = this.EnableReloadSourceFolderTreeLink;
            dupSession.ShowSourceFolderTreeError = this.ShowSourceFolderTreeError;

            dupSession.SourceFolderTreeViewCursor = this.SourceFolderTreeViewCursor;
            dupSession.SourceFolderTreeMessage = this.SourceFolderTreeMessage;
            dupSession.SourceFolderTreeMessageZIndex = this.SourceFolderTreeMessageZIndex;
            dupSession.SourceFolderTreeMessageVisibility = this.SourceFolderTreeMessageVisibility;
            dupSession.IsSourceFolderTreeLoaded = this.IsSourceFolderTreeLoaded;
            dupSession.SelectedFoldersLabel = this.SelectedFoldersLabel;

            dupSession.TargetNamespacesCursor = this.TargetNamespacesCursor;
            dupSession.TargetNamespacesMessage = this.TargetNamespacesMessage;
            dupSession.TargetNamespacesMessageZIndex = this.TargetNamespacesMessageZIndex;
            dupSession.TargetNamespacesMessageVisibility = this.TargetNamespacesMessageVisibility;
            dupSession.IsTargetNamespacesLoaded = this.IsTargetNamespacesLoaded;
            dupSession.TargetNamespaces = this.TargetNamespaces;
            dupSession.SessionSettings.TargetNamespace = this.SessionSettings.TargetNamespace;

            dupSession.TargetMapiProfilesCursor = this.TargetMapiProfilesCursor;
            dupSession.IsTargetMapiProfilesLoaded = this.IsTargetMapiProfilesLoaded;
            dupSession.IsTargetMapiProfilesFirstLoading = this.IsTargetMapiProfilesFirstLoading;
            dupSession.EnableReloadTargetMapiProfileLink = this.EnableReloadTargetMapiProfileLink;
            dupSession.TargetMapiProfiles = this.TargetMapiProfiles;
            dupSession.SessionSettings.TargetMapiProfile = this.SessionSettings.TargetMapiProfile;

            dupSession.TargetMapiStoresCursor = this.TargetMapiStoresCursor;
            dupSession.IsTargetMapiStoresLoaded = this.IsTargetMapiStoresLoaded;
            dupSession.EnableReloadTargetMapiStoreLink = this.EnableReloadTargetMapiStoreLink;
            dupSession.TargetMapiStores = this.TargetMapiStores;
            dupSession.SessionSettings.TargetMapiStore = this.SessionSettings.TargetMapiStore;

            dupSession.ShowTargetFolderOrFilePopup = this.ShowTargetFolderOrFilePopup;

            // Unlike the plain assignments around it, the file-name format dictionary goes through
            // Helpers.DeepCloneDictionary.
            dupSession.SessionSettings.TargetFileNameFormatDictionary = Tools.Helpers.DeepCloneDictionary(this.SessionSettings.TargetFileNameFormatDictionary);
            dupSession.SessionSettings.PdfFileStandard = this.SessionSettings.PdfFileStandard;
            dupSession.SessionSettings.LimitPstFileSize = this.SessionSettings.LimitPstFileSize;
            #endregion

            #region SourceFolderTreeView
            //-------- Duplicate tree
            if (this.SourceFolderTreeView.Count > 0)
            {
                // Only the first root, SourceFolderTreeView[0], is copied, together with its
                // descendants. When the tree is empty, dupSession.SourceFolderTreeView is not
                // assigned here at all.
                List<FolderTree_VM> folderTreeView_VM = new List<FolderTree_VM>();
                // Nodes are rebuilt as new SourceFolderTree_VM objects bound to dupSession. The
                // check state is then set from the source node, and so is the cumulative size,
                // through SetCumulativeSize rather than being recomputed.
                FolderTree_VM folderTree_VM = new SourceFolderTree_VM(dupSession,
                    this.SourceFolderTreeView[0].Path,
                    this.SourceFolderTreeView[0].Name,
                    this.SourceFolderTreeView[0].Flags,
                    this.SourceFolderTreeView[0].Size,
                    this.SourceFolderTreeView[0].IsRoot);
                folderTree_VM.IsChecked = this.SourceFolderTreeView[0].IsChecked;
                folderTree_VM.SetCumulativeSize(this.SourceFolderTreeView[0].CumulativeSize);
                folderTreeView_VM.Add(folderTree_VM);
                //-------- Recursively clone all children
                _CloneFolderTreeView(this.SourceFolderTreeView[0], folderTreeView_VM[0], dupSession);
                // The list is handed to dupSession only after the whole tree below the root has
                // been built.
                dupSession.SourceFolderTreeView = folderTreeView_VM;
            }
            #endregion

            // HasSpecialRoot and both counters are copied as values, not recounted. HasSpecialRoot
            // later decides in UpdateSelectedFoldersLabel whether the root node counts as a
            // folder.
            dupSession.HasSpecialRoot = this.HasSpecialRoot;

            dupSession.CounterFolderTreeItems = this.CounterFolderTreeItems;
            dupSession.CounterCheckedFolderTreeItems = this.CounterCheckedFolderTreeItems;
            // The hide-empty-folders choice is applied after the tree is in place, so it acts on
            // the cloned nodes.
            dupSession.ShowHideEmptyFolders(this.HideEmptyFolders);

            // CheckIfReadyToStart runs before IsDefaultState is copied. Whatever that call does to
            // IsDefaultState, the copy ends with this session's value.
            dupSession.CheckIfReadyToStart();
            dupSession.IsDefaultState = this.IsDefaultState;

            // Refreshes the copy's run/pause/stop flags from its copied state before it is
            // returned.
            dupSession.UpdateUI_SessionItems();

            return dupSession;
        }

        /// <summary>
        /// Walks src depth first and appends clones to dst in the same index order, each bound to
        /// the given session. Example: a root with children A and B, where A has child A1, produces
        /// A (holding its clone of A1) and then B under dst.
        /// </summary>
        private void _CloneFolderTreeView(FolderTree_VM src_folderTree_VM, FolderTree_VM dst_folderTree_VM, Session session)
        {
            for (int index = 0; index < src_folderTree_VM.Children.Count; index++)
            {
                FolderTree_VM folderTree_VM = new SourceFolderTree_VM(session,
                    src_folderTree_VM.Children[index].Path,
                    src_folderTree_VM.Children[index].Name,
                    src_folderTree_VM.Children[index].Flags,
                    src_folderTree_VM.Children[index].Size,
                    src_folderTree_VM.Children[index].IsRoot);
                folderTree_VM.IsChecked = src_folderTree_VM.Children[index].IsChecked;
                folderTree_VM.SetCumulativeSize(src_folderTree_VM.Children[index].CumulativeSize);
                // The clone gets its whole subtree before it is appended to dst, so a parent never
                // holds a half-built child.
                _CloneFolderTreeView(src_folderTree_VM.Children[index], folderTree_VM, session);
                dst_folderTree_VM.Children.Add(folderTree_VM);
            }
        }

        /// <summary>
        /// Set session status to waiting.
        /// </summary>
        public void Wait()
        {
            // Does nothing while a run is in progress. Otherwise the session is queued as Waiting
            // and its old progress is cleared, without touching any console model.
            if (!IsRunning)
            {
                Status = SessionStatus.Waiting;
                this.Progress.Clear();
            }
        }

        /// <summary>
        /// Start running a session.
        /// </summary>
        public int Run()
        {
            // Return codes: -1 means not ready and nothing changed, 1 means already running and
            // nothing changed, -2 means the INI save failed or an exception was thrown while
            // starting, and 0 means the console was started.
            if (IsNotReady)
                return -1;

            if (!IsRunning)
            {
                // The catch below takes every exception thrown anywhere in this block, including
                // from creating or starting the console model. Each one ends as FailedAtStart with
                // -2.
                try
                {
                    // The state is reset before the INI file is written. A failed save therefore
                    // sets FailedAtStart with the progress already cleared.
                    _savItemsProcessed = 0;
                    Status = SessionStatus.Initializing;

                    // Delete status messages from previous run
                    ResetProgressInfo();

                    // Save ini file
                    if (!SaveSessionIniFile())
                    {
                        // On a failed INI save no console model is created for this run and no
                        // handlers are attached.
                        Status = SessionStatus.FailedAtStart;
                        UpdateUI_SessionItems();
                        return -2;
                    }

                    // Execute A4M run in process
                    A4MSessionConsoleModel = new A4MSessionConsoleModel(this, SettingsFilePath);
                    // Monitor events from process
                    _errorOccurredDuringRun = false;
                    // Handlers are attached to the model created for this run, before
                    // A4MSessionConsoleModel.Run is called, so events raised once the process
                    // starts reach them.
                    A4MSessionConsoleModel.Initialized += A4MSessionConsoleModel_Initialized;
                    A4MSessionConsoleModel.StartedRunning += A4MSessionConsoleModel_StartedRunning;
                    A4MSessionConsoleModel.EventOccured += A4MSessionConsoleModel_EventOccured;
                    A4MSessionConsoleModel.UpdateTotal += A4MSessionConsoleModel_UpdateTotal;
                    A4MSessionConsoleModel.MailStoreProcessed += A4MSessionConsoleModel_MailStoreProcessed;
                    A4MSessionConsoleModel.FolderProcessed += A4MSessionConsoleModel_FolderProcessed;
                    A4MSessionConsoleModel.ItemRead += A4MSessionConsoleModel_ItemRead;
                    A4MSessionConsoleModel.Finished += A4MSessionConsoleModel_Finished;
                    A4MSessionConsoleModel.Finalized += A4MSessionConsoleModel_Finalized;
                    A4MSessionConsoleModel.Failed += A4MSessionConsoleModel_Failed;
                    A4MSessionConsoleModel.ErrorOccured += A4MSessionConsoleModel_ErrorOccured;
                    A4MSessionConsoleModel.ProcessExitCode += A4MSessionConsoleModel_ProcessExitCode;
                    // The bitness rule works like this. On a 32-bit OS, run64Mode stays false. On
                    // a 64-bit OS with a MAPI format on either side, it follows
                    // App.IsOutlook64Installed. Otherwise it follows the Use64BitMode setting.
                    // Example: 64-bit Windows, MAPI source and no 64-bit Outlook gives false even
                    // when Use64BitMode is true.
                    bool isOutlookSetting = MailFormatHelper.IsMapiFormat(_sessionSettings.SourceMailFormat, SessionSettings.SourceHasOutlookOption) ||
                        MailFormatHelper.IsMapiFormat(_sessionSettings.TargetMailFormat, SessionSettings.TargetHasOutlookOption);
                    bool run64Mode = false;
                    if (_mainWindow_VM.Is64BitOS)
                    {
                        if (isOutlookSetting)
                        {
                            if (App.IsOutlook64Installed)
                            {
                                run64Mode = true;
                            }
                        }
                        else
                        {
                            if (SyviZaSettings_VM.Get().Use64BitMode)
                            {
                                run64Mode = true;
                            }
                        }
                    }
                    A4MSessionConsoleModel.Run(run64Mode);

                    // ConsoleStatus is set before the UI refresh so the button and menu flags see
                    // the console as running.
                    ConsoleStatus = SyviZa.ViewModel.ConsoleStatus.Running;
                    UpdateUI_SessionItems();

                    // Notify MainWindows_VM of the start of the console process
                    Started?.Invoke(this, new EventArgs());
                }
                catch
                {
                    // An exception after the INI was written is reported the same way as a failed
                    // save: FailedAtStart, a UI refresh and -2.
                    Status = SessionStatus.FailedAtStart;
                    UpdateUI_SessionItems();
                    return -2;
                }
            }
            else
            {
                // An already running session is left untouched and reports 1.
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Clears what a previous run left behind: progress values, the exit-code message, both log
        /// hyperlinks and the target location link. Run calls it after setting Initializing and
        /// before saving the INI file.
        /// </summary>
        public void ResetProgressInfo()
        {
            this.Progress.Clear();
            ExitCodeMessage = "";
            ShowHyperlinkProgressLogFilePath = false;
            ShowHyperlinkErrorLogFilePath = false;
            this.SessionSettings.TargetMailLocationLink = "";
        }

        /// <summary>
        /// Pause a session if it is initializing or processing
        /// </summary>
        public void Pause()
        {
            if (IsInitializing || IsProcessing)
            {
                // _savStatus keeps Initializing or Processing, so Resume can put back exactly the
                // state that was paused.
                _savStatus = Status;
                Status = SessionStatus.Paused;
                // Status is set to Paused before the console is told to pause. Progress events
                // that arrive meanwhile see IsPaused and do not overwrite it with Processing.
                A4MSessionConsoleModel.Pause();

                UpdateUI_SessionItems();
            }
        }

        /// <summary>
        /// Resume a session if it has been paused.
        /// </summary>
        public void Resume()
        {
            if (IsPaused)
            {
                // Restores the status saved by Pause. If Pause was never called, _savStatus holds
                // whatever it held before.
                Status = _savStatus;
                A4MSessionConsoleModel.Resume();

                UpdateUI_SessionItems();
            }
        }

        /// <summary>
        /// Stop a running session.
        /// </summary>
        public void Stop(StopMode stopMode = StopMode.Orderly)
        {
            // Three cases apply. A running session becomes Stopping and the console gets the
            // requested mode. A session already stopping is escalated only when Immediate is
            // asked, and its status is left as it is. A Waiting session has no console, so it just
            // returns to Ready. Any other state is ignored.
            if (IsRunning)
            {
                Status = SessionStatus.Stopping;
                A4MSessionConsoleModel.Stop(stopMode);
                UpdateUI_SessionItems();
            }
            else if (IsStopping && stopMode == StopMode.Immediate)
            {
                A4MSessionConsoleModel.Stop(stopMode);
                UpdateUI_SessionItems();
            }
            else if (IsWaiting)
            {
                Status = SessionStatus.Ready;
                UpdateUI_SessionItems();
            }
        }

        /// <summary>
        /// This property and the ones below follow one pattern: the backing field is written and
        /// NotifyPropertyChanged is raised only when the new value differs, so repeated equal
        /// assignments cause no UI updates.
        /// </summary>
        public bool IsDragTarget
        {
            get { return _isDragTarget; }
            set
            {
                if (_isDragTarget != value)
                {
                    _isDragTarget = value;
                    NotifyPropertyChanged("IsDragTarget");
                }
            }
        }

        public bool IsInsertAbove
        {
            get { return _isInsertAbove; }
            set
            {
                if (_isInsertAbove != value)
                {
                    _isInsertAbove = value;
                    NotifyPropertyChanged("IsInsertAbove");
                }
            }
        }

        public bool IsDropAtEnd
        {
            get { return _isDropAtEnd; }
            set
            {
                if (_isDropAtEnd != value)
                {
                    _isDropAtEnd = value;
                    NotifyPropertyChanged("IsDropAtEnd");
                }
            }
        }

        /// <summary>
        /// Beyond the usual notification, a real change marks the project as modified and tells the
        /// main window the session selection changed. Setting the same value again does neither.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    NotifyPropertyChanged("IsChecked");

                    _mainWindow_VM.Project.IsModified = true;
                    _mainWindow_VM.NotifySessionSelectionChanged();
                }
            }
        }

        #region Sessions panel UI elements

        /// <summary>
        /// The sessions-panel flags in this region have private setters, and in this code they are
        /// written only by UpdateUI_SessionItems.
        /// </summary>
        public bool ShowRunButton
        {
            get { return _showRunButton; }
            private set
            {
                if (_showRunButton != value)
                {
                    _showRunButton = value;
                    NotifyPropertyChanged("ShowRunButton");
                }
            }
        }

        public bool EnableRunButton
        {
            get { return _enableRunButton; }
            private set
            {
                if (_enableRunButton != value)
                {
                    _enableRunButton = value;
                    NotifyPropertyChanged("EnableRunButton");
                }
            }
        }

        public bool ShowPauseButton
        {
            get { return _showPauseButton; }
            private set
            {
                if (_showPauseButton != value)
                {
                    _showPauseButton = value;
                    NotifyPropertyChanged("ShowPauseButton");
                }
            }
        }

        public bool ShowStopButton
        {
            get { return _showStopButton; }
            private set
            {
                if (_showStopButton != value)
                {
                    _showStopButton = value;
                    NotifyPropertyChanged("ShowStopButton");
                }
            }
        }

        public bool EnableStopButton
        {
            get { return _enableStopButton; }
            private set
            {
                if (_enableStopButton != value)
                {
                    _enableStopButton = value;
                    NotifyPropertyChanged("EnableStopButton");
                }
            }
        }

        public bool ShowRunMenu
        {
            get { return _showRunMenu; }
            private set
            {
                if (_showRunMenu != value)
                {
                    _showRunMenu = value;
                    NotifyPropertyChanged("ShowRunMenu");
                }
            }
        }

        public bool EnableRunMenu
        {
            get { return _enableRunMenu; }
            private set
            {
                if (_enableRunMenu != value)
                {
                    _enableRunMenu = value;
                    NotifyPropertyChanged("EnableRunMenu");
                }
            }
        }

        public bool ShowPauseMenu
        {
            get { return _showPauseMenu; }
            private set
            {
                if (_showPauseMenu != value)
                {
                    _showPauseMenu = value;
                    NotifyPropertyChanged("ShowPauseMenu");
                }
            }
        }

        public bool ShowStopMenu
        {
            get { return _showStopMenu; }
            private set
            {
                if (_showStopMenu != value)
                {
                    _showStopMenu = value;
                    NotifyPropertyChanged("ShowStopMenu");
                }
            }
        }

        public bool EnableStopMenu
        {
            get { return _enableStopMenu; }
            private set
            {
                if (_enableStopMenu != value)
                {
                    _enableStopMenu = value;
                    NotifyPropertyChanged("EnableStopMenu");
                }
            }
        }

        /// <summary>
        /// Recomputes every sessions-panel flag from the status properties, then asks the main
        /// window to recompute its own panel state. Menu items mirror the buttons, except that
        /// EnableRunMenu also requires the session to be ready.
        /// </summary>
        public void UpdateUI_SessionItems()
        {
            // Run is shown instead of Pause while the session is not active, and also while
            // paused, when it acts as resume.
            ShowRunButton = (!IsActive || IsPaused);
            EnableRunButton = (!IsConsoleRunning || IsPaused);
            ShowPauseButton = IsActive;
            ShowStopButton = (IsConsoleRunning || IsWaiting);
            // Stop can be visible but disabled: it shows while the console is running or the
            // session is waiting, but it is enabled only when IsStrictRunning or IsWaiting holds.
            EnableStopButton = (IsStrictRunning || IsWaiting);
            ShowRunMenu = ShowRunButton;
            // && binds tighter than ||, so this reads as (ready and console not running) or
            // paused. Example: a paused session whose console is still running gets true, and a
            // not-ready idle session gets false.
            EnableRunMenu = (!IsNotReady && !IsConsoleRunning || IsPaused);
            ShowPauseMenu = IsActive;
            ShowStopMenu = (IsConsoleRunning || IsWaiting);
            EnableStopMenu = (IsStrictRunning || IsWaiting);

            // Runs after the session's own flags are set, so the main window works from the
            // updated values.
            _mainWindow_VM.UpdateUI_SessionsItems();
        }
        #endregion

        /// <summary>
        /// Copied by Duplicate from the source session, along with ShowSourceGoogleV6 and the two
        /// folder-or-file popup flags below.
        /// </summary>
        public bool ShowSourceMicrosoftV6
        {
            get { return _showSourceMicrosoftV6; }
            set
            {
                if (_showSourceMicrosoftV6 != value)
                {
                    _showSourceMicrosoftV6 = value;
                    NotifyPropertyChanged("ShowSourceMicrosoftV6");
                }
            }
        }

        public bool ShowSourceGoogleV6
        {
            get { return _showSourceGoogleV6; }
            set
            {
                if (_showSourceGoogleV6 != value)
                {
                    _showSourceGoogleV6 = value;
                    NotifyPropertyChanged("ShowSourceGoogleV6");
                }
            }
        }

        public bool ShowSourceFolderOrFilePopup
        {
            get { return _showSourceFolderOrFilePopup; }
            set
            {
                if (_showSourceFolderOrFilePopup != value)
                {
                    _showSourceFolderOrFilePopup = value;
                    NotifyPropertyChanged("ShowSourceFolderOrFilePopup");
                }
            }
        }

        public bool ShowTargetFolderOrFilePopup
        {
            get { return _showTargetFolderOrFilePopup; }
            set
            {
                if (_showTargetFolderOrFilePopup != value)
                {
                    _showTargetFolderOrFilePopup = value;
                    NotifyPropertyChanged("ShowTargetFolderOrFilePopup");
                }
            }
        }

        /// <summary>
        /// Written by Update_TargetMailLocationLink as either "Open target:" or "Show target in
        /// folder:".
        /// </summary>
        public string LabelTargetMailLocationLink
        {
            get { return _labelTargetMailLocationLink; }
            set
            {
                if (_labelTargetMailLocationLink != value)
                {
                    _labelTargetMailLocationLink = value;
                    NotifyPropertyChanged("LabelTargetMailLocationLink");
                }
            }
        }

        /// <summary>
        /// These two menu flags are set together by Update_TargetMailLocationLink for each target
        /// format it recognises.
        /// </summary>
        public bool ShowMenuOpenTarget
        {
            get { return _showMenuOpenTarget; }
            set
            {
                if (_showMenuOpenTarget != value)
                {
                    _showMenuOpenTarget = value;
                    NotifyPropertyChanged("ShowMenuOpenTarget");
                }
            }
        }

        public bool ShowMenuLocateTargetInExplorer
        {
            get { return _showMenuLocateTargetInExplorer; }
            set
            {
                if (_showMenuLocateTargetInExplorer != value)
                {
                    _showMenuLocateTargetInExplorer = value;
                    NotifyPropertyChanged("ShowMenuLocateTargetInExplorer");
                }
            }
        }

        /// <summary>
        /// Recounts all items and checked items from the first root of the source tree into the two
        /// counter fields, then builds the "Selected folders: checked/total" label. HasSpecialRoot
        /// decides whether the root itself is one of the counted folders.
        /// </summary>
        public void UpdateSelectedFoldersLabel()
        {
            CounterFolderTreeItems = 0;
            CounterCheckedFolderTreeItems = 0;
            string hideEmptyFoldersCounter = "";
            // The hidden-folder suffix handles singular and plural. Example: 3 hidden gives " (3
            // hidden folders)", 1 gives " (1 hidden folder)", and 0 gives no suffix.
            if (CounterHiddenEmptyFolderTreeItems > 0)
            {
                hideEmptyFoldersCounter = " (" + CounterHiddenEmptyFolderTreeItems.ToString();
                hideEmptyFoldersCounter += (CounterHiddenEmptyFolderTreeItems > 1 ? " hidden folders)" : " hidden folder)");
            }

            if (HasSpecialRoot)
            {
                if (_sourceFolderTreeView.Count > 0)
                {
                    CounterFolderTreeItems++;
                    // The root counts as checked only when IsChecked is exactly true. A false or
                    // null state adds nothing to the checked count.
                    if (_sourceFolderTreeView[0].IsChecked == true)
                    {
                        CounterCheckedFolderTreeItems++;
                    }
                    // This branch counts with the session's ManageFolderTree member. The branch
                    // below creates a new ManageFolderTree for the same call.
                    this.ManageFolderTree.CountCheckedFolderTreeItems(_sourceFolderTreeView[0], ref this.CounterFolderTreeItems, ref this.CounterCheckedFolderTreeItems);
                    _SelectedFoldersLabel("Selected folders: " + CounterCheckedFolderTreeItems.ToString() + "/" + CounterFolderTreeItems.ToString() + hideEmptyFoldersCounter);
                }
            }
            else
            {
                if (_sourceFolderTreeView.Count > 0)
                {
                    // The root is added and then removed again below, so it is left out of the
                    // total, and its check state is never counted. Example: a root with 4
                    // descendants, 2 of them checked, gives "2/4" here but "2/5" or "3/5" with a
                    // special root.
                    CounterFolderTreeItems++;
                    ManageFolderTree manageFolderTree = new ManageFolderTree();
                    manageFolderTree.CountCheckedFolderTreeItems(_sourceFolderTreeView[0], ref this.CounterFolderTreeItems, ref this.CounterCheckedFolderTreeItems);
                    if (CounterFolderTreeItems > 0)
                    {
                        CounterFolderTreeItems--;
                    }
                    _SelectedFoldersLabel("Selected folders: " + CounterCheckedFolderTreeItems.ToString() + "/" + CounterFolderTreeItems.ToString() + hideEmptyFoldersCounter);
                }
            }
            // Runs even when the tree is empty. In that case the counters stay 0 and the label
            // text is not rewritten.
            ShowSelectedFoldersLabel(true);
        }

        private void _SelectedFoldersLabel(string selectedFoldersLabel)
        {
            SelectedFoldersLabel = selectedFoldersLabel;
        }

        #region SessionEventHandlers
        /// <summary>
        /// Console application raised the Initialized event.
        /// </summary>
        private void A4MSessionConsoleModel_Initialized(object sender, EventArgs e)
        {
            // Once the console reports it is initialized, the log path bindings and the IMAP log
            // sections are re-read, and both log hyperlink flags are re-evaluated.
            NotifyPropertyChanged("DisplayProgressLogFilePath");
            Update_ShowHyperlinkProgressLogFilePath();
            NotifyPropertyChanged("ShowSourceImapLogFileSection");
            NotifyPropertyChanged("ShowTargetImapLogFileSection");
            NotifyPropertyChanged("DisplayErrorLogFilePath");
            Update_ShowHyperlinkErrorLogFilePath();
        }
        /// <summary>
        /// Console application raised the StartedRunning event.
        /// </summary>
        private void A4MSessionConsoleModel_StartedRunning(object sender, EventArgs e)
        {
            // The handler expects StartedRunningEventArgs. Missing totals become 0 through
            // GetValueOrDefault, and the unprocessed-skip count is reset for the new run.
            StartedRunningEventArgs startedRunningEventArgs = e as StartedRunningEventArgs;
            this.Progress.TotalItems = startedRunningEventArgs.TotalItems.GetValueOrDefault();
            this.Progress.SourceSize = startedRunningEventArgs.TotalSize.GetValueOrDefault();
            this.Progress.SkippedUnprocessed = 0;
            NotifyPropertyChanged("DisplayProgressLogFilePath");
            Update_ShowHyperlinkProgressLogFilePath();
            NotifyPropertyChanged("ShowSourceImapLogFileSection");
            NotifyPropertyChanged("ShowTargetImapLogFileSection");
            NotifyPropertyChanged("DisplayErrorLogFilePath");
            Update_ShowHyperlinkErrorLogFilePath();
            // The taskbar progress is reset here, at the start of real processing, rather than in
            // Run.
            _mainWindow_VM.ResetTaskbarItemInfo();

            // Read log file right away so the user sees something going on.
            _mainWindow_VM.RefreshProgressLog(this);
            _mainWindow_VM.RefreshErrorLog(this);
        }
        /// <summary>
        /// Console application raised the EventOccured event.
        /// </summary>
        private void A4MSessionConsoleModel_EventOccured(object sender, EventArgs e)
        {
            EventOccuredEventArgs eventOccuredEventArgs = e as EventOccuredEventArgs;
            // Only the "NewProgressLog" event is acted on here. Other event names are ignored.
            if (eventOccuredEventArgs.EventName == "NewProgressLog")
                Update_ShowHyperlinkProgressLogFilePath();
        }
        /// <summary>
        /// Console application raised the UpdateTotalEvent event.
        /// </summary>
        private void A4MSessionConsoleModel_UpdateTotal(object sender, EventArgs e)
        {
            UpdateTotalEventArgs updateTotalEventArgs = e as UpdateTotalEventArgs;
            // Same updates as StartedRunning, applied when the console revises its totals. The
            // taskbar reset and the immediate log reads are left out.
            this.Progress.TotalItems = updateTotalEventArgs.TotalItems.GetValueOrDefault();
            this.Progress.SourceSize = updateTotalEventArgs.TotalSize.GetValueOrDefault();
            this.Progress.SkippedUnprocessed = 0;
            NotifyPropertyChanged("DisplayProgressLogFilePath");
            Update_ShowHyperlinkProgressLogFilePath();
            NotifyPropertyChanged("ShowSourceImapLogFileSection");
            NotifyPropertyChanged("ShowTargetImapLogFileSection");
            NotifyPropertyChanged("DisplayErrorLogFilePath");
            Update_ShowHyperlinkErrorLogFilePath();
        }
        /// <summary>
        /// Console application raised the MailStoreProcessed event.
        /// </summary>
        private void A4MSessionConsoleModel_MailStoreProcessed(object sender, EventArgs e)
        {
            // A late progress event must not undo a pause or stop request, so the status moves to
            // Processing only when the session is neither paused nor stopping.
            if (!IsPaused && !IsStopping)
                Status = SessionStatus.Processing;

            MailStoreProcessedEventArgs mailStoreProcessedEventArgs = e as MailStoreProcessedEventArgs;
            // A new mail store starts, so the folder and item fields from the previous store are
            // blanked until its first folder event arrives.
            this.Progress.MailStoreName = mailStoreProcessedEventArgs.StoreName;
            this.Progress.FolderName = "";
            this.Progress.FolderSize = 0;
            this.Progress.FolderItems = 0;
            this.Progress.FolderProcessed = 0;
            this.Progress.FolderPercent = 0;
            this.Progress.FolderBytesProcessed = 0;
            this.Progress.ItemName = "";

            // The store event reads the progress log directly. Folder and item events only set
            // NewProgressLogDataAvailable.
            _mainWindow_VM.RefreshProgressLog(this);
        }
        /// <summary>
        /// Console application raised the FolderProcessed event.
        /// </summary>
        private void A4MSessionConsoleModel_FolderProcessed(object sender, EventArgs e)
        {
            if (!IsPaused && !IsStopping)
                Status = SessionStatus.Processing;
            FolderProcessedEventArgs folderProcessedEventArgs = e as FolderProcessedEventArgs;
            // Folder counters are copied as cumulative values from the event, and the per-item
            // fields restart at zero for the new folder.
            this.Progress.FolderName = folderProcessedEventArgs.FolderName;
            this.Progress.FolderSize = folderProcessedEventArgs.FolderSize.GetValueOrDefault();
            this.Progress.FoldersProcessed = folderProcessedEventArgs.FoldersProcessed;
            this.Progress.FoldersCompleted = folderProcessedEventArgs.FoldersCompleted;
            this.Progress.FoldersFailed = folderProcessedEventArgs.FoldersFailed;
            this.Progress.FoldersSkipped = folderProcessedEventArgs.FoldersSkipped;
            this.Progress.FoldersSkippedFilter = folderProcessedEventArgs.FoldersSkippedFilter;
            this.Progress.FoldersSkippedIncremental = folderProcessedEventArgs.FoldersSkippedIncremental;
            this.Progress.FoldersSkippedInvalid = folderProcessedEventArgs.FoldersSkippedInvalid;
            this.Progress.FoldersSkippedUnprocessed = folderProcessedEventArgs.FoldersSkippedUnprocessed;
            this.Progress.FolderItems = folderProcessedEventArgs.FolderItems;
            this.Progress.FolderProcessed = 0;
            this.Progress.FolderPercent = 0;
            this.Progress.FolderBytesProcessed = 0;
            this.Progress.ItemName = "";
            NewProgressLogDataAvailable = true;
        }
        /// <summary>
        /// Console application raised the ItemRead event.
        /// </summary>
        private void A4MSessionConsoleModel_ItemRead(object sender, EventArgs e)
        {
            if (!IsPaused && !IsStopping)
                Status = SessionStatus.Processing;
            ItemReadEventArgs itemReadEventArgs = e as ItemReadEventArgs;
            // SetCommonProgressFields must run first: it sets PercentProcessed, which the
            // time-left check below reads, and the totals that the taskbar update uses.
            SetCommonProgressFields(itemReadEventArgs);
            _mainWindow_VM.UpdateTaskbarItemInfo(this);
            this.Progress.ItemName = itemReadEventArgs.ItemName;
            this.Progress.FolderProcessed = itemReadEventArgs.FolderProcessed;
            this.Progress.FolderPercent = itemReadEventArgs.FolderPercent.GetValueOrDefault();
            // Folder bytes are estimated from the folder's size and percent. Example: a
            // 2,000,000-byte folder at 25 percent gives 500,000.
            this.Progress.FolderBytesProcessed = (this.Progress.FolderSize * this.Progress.FolderPercent) / 100;
            // The time-left estimate appears only once overall progress passes 5 percent. Until
            // then SecondsRemaining keeps its previous value. A missing estimate counts as 0
            // seconds.
            if (this.Progress.PercentProcessed > 5)
            {
                TimeSpan timeSpan = TimeSpan.FromSeconds(itemReadEventArgs.EstimatedTimeLeft.GetValueOrDefault());
                this.Progress.SecondsRemaining = Helpers.ConvertTimeSpanToString(timeSpan) + "remaining";
            }

            NewProgressLogDataAvailable = true;
        }
        /// <summary>
        /// IA4MSessionConsoleModel Finished event
        /// </summary>
        private void A4MSessionConsoleModel_Finished(object sender, EventArgs e)
        {
            // Set only for a "Nothing" result when the session was not stopped. It is passed to
            // SetCommonProgressFields to adjust the error-log flags.
            bool wasNothingToProcess = false;
            FinishedEventArgs finishedEventArgs = e as FinishedEventArgs;

            // Maps the console's final status text to SessionStatus. In several cases a Stopped
            // status set earlier by ProcessExitCode or a stop request is kept rather than
            // overwritten.
            switch (finishedEventArgs.Status)
            {
                case "Aborted":
                    Status = SessionStatus.Failed;
                    break;

                case "Ended":
                    if (Status != SessionStatus.Stopped)
                        Status = (finishedEventArgs.ItemsPercent == 100) ? SessionStatus.Successful : SessionStatus.CompletedWithIssues;
                    break;

                case "Nothing":
                    if (Status != SessionStatus.Stopped)
                    {
                        Status = SessionStatus.Successful;

                        // Trigger error and dehighlight log icon for this session
                        wasNothingToProcess = true;
                    }
                    break;

                case "Completed":
                    if (Status != SessionStatus.Stopped)
                        Status = SessionStatus.Successful;
                    break;

                case "Failed":
                    // A "Failed" result from the console is shown as FailedAtStart, not Failed.
                    Status = SessionStatus.FailedAtStart;
                    break;

                case "Stopped":
                    // A console "Stopped" counts as Stopped only if a stop was requested from this
                    // session. Otherwise the run is treated as Failed.
                    if (IsStopping)
                        Status = SessionStatus.Stopped;
                    else
                        Status = SessionStatus.Failed;
                    break;

                default:
                    // Any status text not listed above is treated as a failure.
                    Status = SessionStatus.Failed;
                    break;
            }

            // Runs after the status switch, so the progress totals match the final state.
            SetCommonProgressFields(finishedEventArgs, wasNothingToProcess);

            // Save last Bates number used
            if (_mainWindow_VM.A4MLicense.CanUseBatesNumbering && !SyviZaSettings_VM.Get().IsSessionBatesNumberingScope)
            {
                // When Bates numbering is allowed and not scoped per session, the last number from
                // the console becomes the project's StartNumber and is written to the project INI
                // file.
                ProjectSettings_VM.Get().StartNumber = finishedEventArgs.BatesNumber;
                _mainWindow_VM.Project.SaveProjectIniFile(false, finishedEventArgs.BatesNumber);

                long startNumberIniFile = _mainWindow_VM.ReadStartNumberFromAppIniFile();
                // The application INI is only raised, never lowered. Example: with 500 stored, a
                // finish at 620 writes 620, while a finish at 450 leaves 500.
                if (ProjectSettings_VM.Get().StartNumber > startNumberIniFile)
                {
                    _mainWindow_VM.SaveAppIniFile(null, ProjectSettings_VM.Get().StartNumber);
                }
            }
            // The final folder and skip counts from the Finished line override the running values
            // set by the folder events.
            this.Progress.TotalItems = finishedEventArgs.TotalItems.GetValueOrDefault();
            this.Progress.FoldersProcessed = finishedEventArgs.FoldersProcessed;
            this.Progress.SkippedUnprocessed = finishedEventArgs.ItemsSkippedUnprocessed;
            this.Progress.FoldersFailed = finishedEventArgs.FoldersFailed;
            this.Progress.FoldersSkipped = finishedEventArgs.FoldersSkipped;
            this.Progress.FoldersSkippedFilter = finishedEventArgs.FoldersSkippedFilter;
            this.Progress.FoldersSkippedIncremental = finishedEventArgs.FoldersSkippedIncremental;
            this.Progress.FoldersSkippedInvalid = finishedEventArgs.FoldersSkippedInvalid;
            this.Progress.FoldersSkippedUnprocessed = finishedEventArgs.FoldersSkippedUnprocessed;
            // The time-left text is cleared because the run is over.
            this.Progress.SecondsRemaining = "";
            NotifyPropertyChanged("DisplayProgressLogFilePath");
            Update_ShowHyperlinkProgressLogFilePath();
            NotifyPropertyChanged("ShowSourceImapLogFileSection");
            NotifyPropertyChanged("ShowTargetImapLogFileSection");
            NotifyPropertyChanged("DisplayErrorLogFilePath");
            Update_ShowHyperlinkErrorLogFilePath();
            // Computed only here, after the run finishes, when the target location can be opened
            // or located.
            Update_TargetMailLocationLink();

            // Notify MainWindows_VM of the completion of the console process
            Finished?.Invoke(this, null);
        }
        /// <summary>
        /// Console application raised the Finalized event: the run is over, so the progress is
        /// saved and MainWindow_VM is told, which starts a waiting session.
        /// </summary>
        private void A4MSessionConsoleModel_Finalized(object sender, EventArgs e)
        {
            SaveProgressIniFile(true);
            Finalized?.Invoke(this, null);
        }
        /// <summary>
        /// The process exited without Finalizing and without a stop request.
        /// </summary>
        private void A4MSessionConsoleModel_Failed(object sender, EventArgs e)
        {
            // Ends the run the same way as a normal finalize, with a progress save and the
            // Finalized event, after marking both the session and the console as Failed.
            Status = SessionStatus.Failed;
            ConsoleStatus = SyviZa.ViewModel.ConsoleStatus.Failed;
            SaveProgressIniFile(true);
            Finalized?.Invoke(this, null);
        }
        /// <summary>
        /// Console application wrote a line to its error output: the error log has new data.
        /// </summary>
        private void A4MSessionConsoleModel_ErrorOccured(object sender, EventArgs e)
        {
            // Sets the run-wide error flag and the new-error-log-data flag.
            // SetCommonProgressFields may later clear the data flag when nothing was processed.
            _errorOccurredDuringRun = true;
            NewErrorLogDataAvailable = true;
        }
        /// <summary>
        /// The process exited after Finalizing or a stop request. A stop that ended before any
        /// Finished line leaves Stopping here, and a nonzero exit code gets its message from the
        /// query console.
        /// </summary>
        private void A4MSessionConsoleModel_ProcessExitCode(object sender, EventArgs e)
        {
            // The event argument is cast directly to EventThreadBase to read the process exit
            // code.
            int exitCode = ((EventThreadBase)e).ExitCode;
            // A stop that ended before any Finished line is resolved to Stopped here. Other
            // statuses are kept.
            if (IsStopping)
                Status = SessionStatus.Stopped;
            ConsoleStatus = SyviZa.ViewModel.ConsoleStatus.Finalized;
            if (exitCode != 0)
                ExitCodeMessage = A4MQueryConsoleModel.Get()?.GetExitCodeMessage(exitCode)?.Result ?? "";
            // As in Finalized and Failed, progress is saved before Finalized is raised.
            SaveProgressIniFile(true);
            Finalized?.Invoke(this, null);
        }
        /// <summary>
        /// Copies the running totals of an "Item" or "Finished" line into Progress. When there was
        /// nothing to process, the error log is shown without highlighting the log icon.
        /// </summary>
        private void SetCommonProgressFields(EventArgsWithTotals e, bool wasNothingToProcess = false)
        {
            // A missing percent counts as 0. Example: a 10,000,000-byte source at 40 percent gives
            // 4,000,000 bytes processed.
            this.Progress.PercentProcessed = e.ItemsPercent.GetValueOrDefault();
            // Same rule as FolderBytesProcessed in ItemRead.
            this.Progress.BytesProcessed = (this.Progress.SourceSize * this.Progress.PercentProcessed) / 100;
            this.Progress.ItemsProcessed = e.ItemsProcessed;
            this.Progress.ItemsCompleted = e.ItemsCompleted;
            this.Progress.ItemsSkipped = e.ItemsSkipped;
            this.Progress.ItemsSkippedFilter = e.ItemsSkippedFilter;
            this.Progress.ItemsSkippedIncremental = e.ItemsSkippedIncremental;
            this.Progress.ItemsSkippedInvalid = e.ItemsSkippedInvalid;
            this.Progress.ItemsSkippedUnprocessed = e.ItemsSkippedUnprocessed;
            this.Progress.ItemsFailed = e.ItemsFailed;
            this.Progress.FoldersProcessed = e.FoldersProcessed;
            this.Progress.FoldersSkipped = e.FoldersSkipped;
            this.Progress.FoldersSkippedInvalid = e.FoldersSkippedInvalid;
            this.Progress.TotalTokensUsed = e.TotalTokensUsed;
            this.Progress.ErrorSource = e.ErrorSource;
            this.Progress.ErrorTarget = e.ErrorTarget;
            this.Progress.ErrorOther = e.ErrorOther;
            this.Progress.ElapsedTime = e.ElapsedTime;
            // A missing throughput value becomes 0.
            this.Progress.ItemsPerSecond = e.ThroughputItems.GetValueOrDefault();
            this.Progress.BytesPerSecond = e.ThroughputBytes.GetValueOrDefault();
            if (wasNothingToProcess)
            {
                // When there was nothing to process, the run is marked as having had an error, but
                // the error log is not flagged as having new data.
                _errorOccurredDuringRun = true;
                NewErrorLogDataAvailable = false;
            }
        }

        /// <summary>
        /// Sets the target link, its label and the two menu flags from the target format. The four
        /// checks are separate ifs, so a later matching block overrides an earlier one. A format
        /// none of them matches gets only the link to TargetMailLocation, and its label and menu
        /// flags keep their previous values.
        /// </summary>
        public void Update_TargetMailLocationLink()
        {
            // Set link to export location
            this.SessionSettings.TargetMailLocationLink = this.SessionSettings.TargetMailLocation;

            // Set "Open target:" link to HTML format index file or to .html files
            if (this.SessionSettings.TargetMailFormat == MailFormat.HTML)
            {
                LabelTargetMailLocationLink = "Open target:";

                // The link points at index.html only when index creation is on and the file
                // actually exists. Otherwise it stays on the target folder.
                if (this.SessionSettings.CreateIndex && File.Exists(Path.Combine(this.SessionSettings.TargetMailLocation, "index.html")))
                {
                    this.SessionSettings.TargetMailLocationLink = Path.Combine(this.SessionSettings.TargetMailLocation, "index.html");
                    ShowMenuOpenTarget = true;
                    ShowMenuLocateTargetInExplorer = true;
                }
                else
                {
                    this.SessionSettings.TargetMailLocationLink = this.SessionSettings.TargetMailLocation;
                    ShowMenuOpenTarget = true;
                    ShowMenuLocateTargetInExplorer = false;
                }
            }

            // Set "Show target in folder:" link for mbox formats after merge
            if (this.SessionSettings.TargetMailFormat == MailFormat.Mbox ||
                this.SessionSettings.TargetMailFormat == MailFormat.SeaMonkey ||
                this.SessionSettings.TargetMailFormat == MailFormat.Thunderbird)
            {
                // Mbox-style targets link to the location either way. A single merged file is
                // located in Explorer, while separate files are opened directly.
                this.SessionSettings.TargetMailLocationLink = this.SessionSettings.TargetMailLocation;
                if (this.SessionSettings.ExportAllToASingleFile)
                {
                    LabelTargetMailLocationLink = "Show target in folder:";
                    ShowMenuOpenTarget = false;
                    ShowMenuLocateTargetInExplorer = true;
                }
                else
                {
                    LabelTargetMailLocationLink = "Open target:";
                    ShowMenuOpenTarget = true;
                    ShowMenuLocateTargetInExplorer = false;
                }
            }

            // Set "Show target in folder:" link for PST format
            if (MailFormatHelper.IsPstFormat(this.SessionSettings.TargetMailFormat))
            {
                // PST targets link to the PST file itself rather than to the folder, and are only
                // located in Explorer.
                LabelTargetMailLocationLink = "Show target in folder:";
                this.SessionSettings.TargetMailLocationLink = this.SessionSettings.TargetPstFile;
                ShowMenuOpenTarget = false;
                ShowMenuLocateTargetInExplorer = true;
            }

            // Set "Open target:" link for CSV, EML, JSON, MSG, PDF, plain text, TSV and XML formats
            if (this.SessionSettings.TargetMailFormat == MailFormat.CSV ||
                this.SessionSettings.TargetMailFormat == MailFormat.EML ||
                this.SessionSettings.TargetMailFormat == MailFormat.JSON ||
                this.SessionSettings.TargetMailFormat == MailFormat.Msg ||
                this.SessionSettings.TargetMailFormat == MailFormat.PDF ||
                this.SessionSettings.TargetMailFormat == MailFormat.PlainText ||
                this.SessionSettings.TargetMailFormat == MailFormat.TSV ||
                this.SessionSettings.TargetMailFormat == MailFormat.XML)
            {
                LabelTargetMailLocationLink = "Open target:";
                this.SessionSettings.TargetMailLocationLink = this.SessionSettings.TargetMailLocation;
                // Both branches allow "Open". The single-file case also allows locating the target
                // in Explorer.
                if (this.SessionSettings.ExportAllToASingleFile)
                {
                    ShowMenuOpenTarget = true;
                    ShowMenuLocateTargetInExplorer = true;
                }
                else
                {
                    ShowMenuOpenTarget = true;
                    ShowMenuLocateTargetInExplorer = false;
                }
            }
        }
        #endregion
    }
}
