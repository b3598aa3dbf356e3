/*
 * Loads the target MAPI store list and the target MAPI profile list through console models on
 * background workers, and exposes them with their wait cursors for binding. A build method without
 * a worker argument checks the loaded and loading flags and the target format, may seed the list
 * with the pending value, and starts a worker. That worker runs the ref overload: under a per-list
 * lock and the MaxConcurrentQueryConsoles counter it starts a console, queries it, builds a list,
 * marks it loaded, quits the console and selects the pending Delayed value when it is listed. A
 * superseded or reset worker is told to stop through its StopProcess flag, and Reload and Reset
 * methods clear the loaded flag so the next build queries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;

using SyviZa.Tools;
using SyviZa.Model;

using MVVM;

namespace SyviZa.ViewModel
{
    public partial class Session : Base_VM
    {
        #region Target MAPI Store Methods

        /// <summary>
        /// Bound list of target MAPI stores. Notification fires only when a new list instance is
        /// assigned, so the worker writes the field and notifies itself.
        /// </summary>
        public List<string> TargetMapiStores
        {
            get
            {
                return _targetMapiStores;
            }

            set
            {
                if (_targetMapiStores != value)
                {
                    _targetMapiStores = value;
                    NotifyPropertyChanged("TargetMapiStores");
                }
            }
        }

        /// <summary>
        /// Returns when the stores are already loaded. With killConsole set and a load running, the
        /// running console is closed and a new load starts without checking the target format.
        /// Otherwise a running load or a target format other than MAPI ends the call. For example,
        /// a non-MAPI target with nothing loading leaves the list unchanged.
        /// </summary>
        public void BuildTargetMapiStores(bool killConsole = false)
        {
            if (IsTargetMapiStoresLoaded)
            {
                return;
            }

            if (killConsole && IsTargetMapiStoreListLoading)
            {
                CloseTargetMapiStoreConsole(ClosingMode.Kill);
            }
            else
            {
                if (IsTargetMapiStoreListLoading)
                {
                    return;
                }
                else if (SessionSettings.TargetMailFormat != MailFormat.MAPI)
                {
                    return;
                }
            }

            // Shows the pending store straight away and clears the loaded flag before the worker
            // queries.
            InitTargetMapiStores(SessionSettings.DelayedTargetMapiStore);

            Run_BackgroundWorker_BuildTargetMapiStoreList();
        }

        /// <summary>
        /// Uses the same replacement pattern as the namespace worker. A busy previous worker is
        /// only flagged with StopProcess and is never awaited, and the field then points to the new
        /// worker.
        /// </summary>
        public void Run_BackgroundWorker_BuildTargetMapiStoreList()
        {
            if (_BackgroundWorker_BuildTargetMapiStoreList == null)
            {
                _BackgroundWorker_BuildTargetMapiStoreList = new ExBackgroundWorker();
                _BackgroundWorker_BuildTargetMapiStoreList.DoWork += _BackgroundWorker_BuildTargetMapiStoreList_DoWork;
                _BackgroundWorker_BuildTargetMapiStoreList.RunWorkerAsync();
            }
            else
            {
                if (_BackgroundWorker_BuildTargetMapiStoreList.IsBusy)
                {
                    _BackgroundWorker_BuildTargetMapiStoreList.StopProcess = true;
                }
                _BackgroundWorker_BuildTargetMapiStoreList = new ExBackgroundWorker();
                _BackgroundWorker_BuildTargetMapiStoreList.DoWork += _BackgroundWorker_BuildTargetMapiStoreList_DoWork;
                _BackgroundWorker_BuildTargetMapiStoreList.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The sender is the worker running this handler, so the flag checked after the query is
        /// the one for this run.
        /// </summary>
        private void _BackgroundWorker_BuildTargetMapiStoreList_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            ExBackgroundWorker exBackgroundWorker = sender as ExBackgroundWorker;
            BuildTargetMapiStores(ref exBackgroundWorker);
        }

        /// <summary>
        /// When the target format counts as MAPI and Outlook is reported missing, the four
        /// localized fixed store names are used, plus the pending store when it is none of them.
        /// IsTargetMapiStoresLoaded is left unchanged in that case.
        /// </summary>
        public void BuildTargetMapiStores(ref ExBackgroundWorker exBackgroundWorker)
        {
            bool isOutlook = MailFormatHelper.IsMapiFormat(_sessionSettings.TargetMailFormat, true);

            if (isOutlook && App.IsOutlookInstalled == false)
            {
                TargetMapiStores = new List<string> { App.Localized["strDefaultMapiStore"] ?? "", App.Localized["strDelegateMapiStore"] ?? "", App.Localized["strPrivateMapiStore"] ?? "", App.Localized["strPublicMapiStore"] ?? "" };

                if (SessionSettings.DelayedTargetMapiStore != (App.Localized["strDefaultMapiStore"] ?? "") &&
                    SessionSettings.DelayedTargetMapiStore != (App.Localized["strDelegateMapiStore"] ?? "") &&
                    SessionSettings.DelayedTargetMapiStore != (App.Localized["strPrivateMapiStore"] ?? "") &&
                    SessionSettings.DelayedTargetMapiStore != (App.Localized["strPublicMapiStore"] ?? ""))
                {
                    TargetMapiStores.Add(SessionSettings.DelayedTargetMapiStore);
                }

                return;
            }

            lock (LockBuildTargetMapiStoreList)
            {
                // Runs are serialised by the lock. When the counter has reached
                // MaxConcurrentQueryConsoles, the whole block is skipped and the list stays as
                // seeded.
                if (_backgroundWorker_BuildTargetMapiStoreList_Counter < _mainWindow_VM.MaxConcurrentQueryConsoles)
                {
                    _backgroundWorker_BuildTargetMapiStoreList_Counter++;

                    List<string> mapiStores = new List<string>();

                    if (A4MTargetMapiStoreConsoleModel == null)
                    {
                        A4MTargetMapiStoreConsoleModel = new A4MMapiStoreConsoleModel();
                    }

                    // Run gets true only when the format counts as MAPI and 64-bit Outlook is
                    // reported installed.
                    var outlookInstalled = isOutlook && App.IsOutlook64Installed;
                    // Records that no store list came back, either because the console failed to
                    // start or because the query failed. The publishing step below depends on it.
                    bool noMapiStores = false;
                    var res = A4MTargetMapiStoreConsoleModel.Run(outlookInstalled);

                    if (res)
                    {
                        A4MTargetMapiStoreConsoleModel.SetCacheTempRoot(SyviZaSettings_VM.Get().CacheFolder, SyviZaSettings_VM.Get().TempFolder);

                        GetMapiStoresArgs getMapiStoresArgs = new GetMapiStoresArgs();

                        int exitCode = 0;

                        try
                        {
                            TargetMapiStoresCursor = Cursors.Wait;

                            // When no profile is chosen yet, the pending DelayedTargetMapiProfile
                            // is queried instead.
                            if (SessionSettings.TargetMapiProfile == null)
                            {
                                getMapiStoresArgs = A4MTargetMapiStoreConsoleModel.GetMapiStores(SessionSettings.DelayedTargetMapiProfile);
                            }
                            else
                            {
                                getMapiStoresArgs = A4MTargetMapiStoreConsoleModel.GetMapiStores(SessionSettings.TargetMapiProfile.ToString());
                            }
                        }
                        catch (ExceptionEx ex)
                        {
                            exitCode = ex.ExitCode;
                        }

                        // A stopped run releases its counter slot and refreshes the reload link,
                        // leaving the list and selection as they were.
                        if (exBackgroundWorker.StopProcess)
                        {
                            _backgroundWorker_BuildTargetMapiStoreList_Counter--;
                            Update_ReloadTargetMapiStoreLink();
                            return;
                        }

                        // The default store comes first and empty names are skipped. For example,
                        // stores ["", "S1", "S2"] give [default, "S1", "S2"].
                        if (exitCode == 0 && getMapiStoresArgs != null)
                        {
                            mapiStores.Add(App.Localized["strDefaultMapiStore"] ?? "");

                            if (getMapiStoresArgs.Result != null)
                            {
                                for (int i = 0; i < getMapiStoresArgs.Result.Stores.Count; i++)
                                {
                                    if (getMapiStoresArgs.Result.Stores[i] != "")
                                    {
                                        mapiStores.Add(getMapiStoresArgs.Result.Stores[i]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            mapiStores.Add(App.Localized["strDefaultMapiStore"] ?? "");
                            noMapiStores = true;
                        }
                    }
                    else
                    {
                        mapiStores.Add(App.Localized["strDefaultMapiStore"] ?? "");
                        noMapiStores = true;
                    }

                    IsTargetMapiStoresLoaded = true;

                    A4MTargetMapiStoreConsoleModel?.Quit(true);
                    A4MTargetMapiStoreConsoleModel = null;

                    _targetMapiStores = new List<string>();

                    // A run stopped after the earlier check still publishes its list when
                    // noMapiStores is set. So a failed console or query under stop yields
                    // [default], while a successful query under stop yields an empty list.
                    if (exBackgroundWorker.StopProcess == false || noMapiStores == true)
                    {
                        _targetMapiStores = mapiStores;
                    }

                    // The selection is made from the local list before the list notification is
                    // raised. For example, pending "S2" with [default, "S1"] selects the default.
                    if (mapiStores.Contains(SessionSettings.DelayedTargetMapiStore))
                    {
                        SessionSettings.TargetMapiStore = SessionSettings.DelayedTargetMapiStore;
                    }
                    else
                    {
                        SessionSettings.TargetMapiStore = App.Localized["strDefaultMapiStore"] ?? "";
                    }

                    NotifyPropertyChanged("TargetMapiStores");

                    // The store notification is raised explicitly after the assignment and before
                    // the reload link is refreshed.
                    SessionSettings.Notify_TargetMapiStore();

                    TargetMapiStoresCursor = Cursors.Arrow;
                    _backgroundWorker_BuildTargetMapiStoreList_Counter--;
                    Update_ReloadTargetMapiStoreLink();
                }
            }
        }

        public void StopProcess()
        {
            // The worker holds the lock for its whole query, so the flag is set without it.
            ExBackgroundWorker worker = _BackgroundWorker_BuildTargetMapiStoreList;
            // The field is read once into a local, so a worker replaced by another thread between
            // the null check and the write cannot cause a null dereference. This method flags only
            // the target MAPI store worker.
            if (worker != null)
            {
                worker.StopProcess = true;
            }
        }

        /// <summary>
        /// Seeds the list as [default] plus mapiStore when it differs from the default. For
        /// example, "S1" gives [default, "S1"]. The items are added after the setter, so that
        /// addition raises no notification, and the loaded flag is cleared so the next build or
        /// reload queries.
        /// </summary>
        public void InitTargetMapiStores(string mapiStore)
        {
            TargetMapiStores = new List<string> { App.Localized["strDefaultMapiStore"] ?? "" };

            if (mapiStore != (App.Localized["strDefaultMapiStore"] ?? ""))
            {
                TargetMapiStores.Add(mapiStore);
            }

            IsTargetMapiStoresLoaded = false;

            SessionSettings.TargetMapiStore = mapiStore;
        }

        /// <summary>
        /// Returns when the list is loaded and forceReload is false. A running load is closed when
        /// killConsole is set, and otherwise the call returns. Unlike BuildTargetMapiStores, this
        /// method does not check the target format and does not seed the list before starting the
        /// worker.
        /// </summary>
        public void ReloadTargetMapiStores(bool killConsole = false, bool forceReload = false)
        {
            if (IsTargetMapiStoresLoaded && forceReload == false)
            {
                return;
            }

            if (killConsole && IsTargetMapiStoreListLoading)
            {
                CloseTargetMapiStoreConsole(ClosingMode.Kill);
            }
            else if (IsTargetMapiStoreListLoading)
            {
                return;
            }

            IsTargetMapiStoresLoaded = false;
            
            Update_ReloadTargetMapiStoreLink();

            Run_BackgroundWorker_BuildTargetMapiStoreList();
        }

        public Cursor TargetMapiStoresCursor
        {
            get
            {
                return this._targetMapiStoresCursor;
            }

            set
            {
                if (this._targetMapiStoresCursor != value)
                {
                    this._targetMapiStoresCursor = value;
                    NotifyPropertyChanged("TargetMapiStoresCursor");
                }
            }
        }

        #endregion

        #region Target MAPI Profile Methods

        /// <summary>
        /// Bound list of target MAPI profiles; the worker writes the backing field and raises the
        /// notification itself.
        /// </summary>
        public List<string> TargetMapiProfiles
        {
            get
            {
                return _targetMapiProfiles;
            }

            set
            {
                if (_targetMapiProfiles != value)
                {
                    _targetMapiProfiles = value;
                    NotifyPropertyChanged("TargetMapiProfiles");
                }
            }
        }

        /// <summary>
        /// Forces a new profile query. ResetTargetMapiProfiles flags any running worker and keeps
        /// the current TargetMapiProfile as the pending value, or the default when it is null. The
        /// build then runs with killConsole, so a console still loading is closed.
        /// </summary>
        public void ReloadTargetMapiProfiles()
        {
            IsTargetMapiProfilesLoaded = false;

            Update_ReloadTargetMapiProfileLink();

            ResetTargetMapiProfiles(false, SessionSettings.TargetMapiProfile);

            BuildTargetMapiProfiles(true);
        }

        /// <summary>
        /// Returns when the profiles are loaded. With killConsole set and a load running, the
        /// running console is closed. Otherwise a running load or a target format other than MAPI
        /// ends the call.
        /// </summary>
        public void BuildTargetMapiProfiles(bool killConsole = false)
        {
            if (IsTargetMapiProfilesLoaded)
            {
                return;
            }

            if (killConsole && IsTargetMapiProfileListLoading)
            {
                CloseTargetMapiProfileConsole(ClosingMode.Kill);
            }
            else
            {
                if (IsTargetMapiProfileListLoading)
                {
                    return;
                }
                else if (SessionSettings.TargetMailFormat != MailFormat.MAPI)
                {
                    return;
                }
            }

            // The list is seeded with the pending profile only on the first build. Later builds
            // keep the current list until the worker replaces it.
            if (IsTargetMapiProfilesFirstLoading == true)
            {
                IsTargetMapiProfilesFirstLoading = false;
                InitTargetMapiProfiles(SessionSettings.DelayedTargetMapiProfile);
            }

            Run_BackgroundWorker_BuildTargetMapiProfileList();
        }

        /// <summary>
        /// A busy previous worker gets StopProcess and is not awaited; each call then starts a new
        /// worker with CanProcess set.
        /// </summary>
        public void Run_BackgroundWorker_BuildTargetMapiProfileList()
        {
            if (_BackgroundWorker_BuildTargetMapiProfileList == null)
            {
                _BackgroundWorker_BuildTargetMapiProfileList = new ExBackgroundWorker();
                _BackgroundWorker_BuildTargetMapiProfileList.DoWork += _BackgroundWorker_BuildTargetMapiProfileList_DoWork;
                _BackgroundWorker_BuildTargetMapiProfileList.RunWorkerAsync();
            }
            else
            {
                if (_BackgroundWorker_BuildTargetMapiProfileList.IsBusy)
                {
                    _BackgroundWorker_BuildTargetMapiProfileList.StopProcess = true;
                }

                _BackgroundWorker_BuildTargetMapiProfileList = new ExBackgroundWorker { CanProcess = true };
                _BackgroundWorker_BuildTargetMapiProfileList.DoWork += _BackgroundWorker_BuildTargetMapiProfileList_DoWork;
                _BackgroundWorker_BuildTargetMapiProfileList.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The worker that raised the event is passed on, so the flag read after the query belongs
        /// to this run.
        /// </summary>
        private void _BackgroundWorker_BuildTargetMapiProfileList_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            ExBackgroundWorker exBackgroundWorker = sender as ExBackgroundWorker;
            BuildTargetMapiProfiles(ref exBackgroundWorker);
        }

        /// <summary>
        /// When the format counts as MAPI and Outlook is reported missing, the method returns at
        /// once. No list is built, and the loaded flag and selection stay as they were.
        /// </summary>
        public void BuildTargetMapiProfiles(ref ExBackgroundWorker exBackgroundWorker)
        {
            bool isOutlook = MailFormatHelper.IsMapiFormat(_sessionSettings.TargetMailFormat, true);

            if (isOutlook && App.IsOutlookInstalled == false)
            {
                return;
            }

            lock (LockBuildTargetMapiProfileList)
            {
                if (_backgroundWorker_BuildTargetMapiProfileList_Counter < _mainWindow_VM.MaxConcurrentQueryConsoles)
                {
                    _backgroundWorker_BuildTargetMapiProfileList_Counter++;

                    List<string> mapiProfiles = new List<string>();

                    if (A4MTargetMapiProfileConsoleModel == null)
                    {
                        A4MTargetMapiProfileConsoleModel = new A4MMapiProfileConsoleModel();
                    }

                    var outlookInstalled = isOutlook && App.IsOutlook64Installed;

                    var res = A4MTargetMapiProfileConsoleModel.Run(outlookInstalled);

                    if (res)
                    {
                        A4MTargetMapiProfileConsoleModel.SetCacheTempRoot(SyviZaSettings_VM.Get().CacheFolder, SyviZaSettings_VM.Get().TempFolder);

                        GetMapiProfilesArgs getMapiProfilesArgs = new GetMapiProfilesArgs();

                        int exitCode = 0;

                        try
                        {
                            TargetMapiProfilesCursor = Cursors.Wait;

                            getMapiProfilesArgs = A4MTargetMapiProfileConsoleModel.GetMapiProfiles();
                        }
                        catch (ExceptionEx ex)
                        {
                            exitCode = ex.ExitCode;
                        }

                        // A stopped run releases its counter slot and refreshes the reload link,
                        // leaving the list and selection untouched.
                        if (exBackgroundWorker.StopProcess)
                        {
                            _backgroundWorker_BuildTargetMapiProfileList_Counter--;
                            Update_ReloadTargetMapiProfileLink();
                            return;
                        }

                        // The default profile comes first and empty names are skipped. For
                        // example, ["", "P1"] gives [default, "P1"]. A failed query or a console
                        // that fails to start adds nothing, so the list stays empty and the
                        // selection below falls back to the default profile name.
                        if (exitCode == 0 && getMapiProfilesArgs != null)
                        {
                            mapiProfiles.Add(App.Localized["strDefaultMapiProfile"] ?? "");

                            if (getMapiProfilesArgs.Result != null)
                            {
                                for (int i = 0; i < getMapiProfilesArgs.Result.Profiles.Count; i++)
                                {
                                    if (getMapiProfilesArgs.Result.Profiles[i] != "")
                                    {
                                        mapiProfiles.Add(getMapiProfilesArgs.Result.Profiles[i]);
                                    }
                                }
                            }
                        }
                    }

                    IsTargetMapiProfilesLoaded = true;

                    A4MTargetMapiProfileConsoleModel?.Quit(true);
                    A4MTargetMapiProfileConsoleModel = null;

                    _targetMapiProfiles = new List<string>();

                    // A run stopped after the earlier check publishes an empty list, but the
                    // selection is still chosen from the local list.
                    if (exBackgroundWorker.StopProcess == false)
                    {
                        _targetMapiProfiles = mapiProfiles;
                    }

                    // Keeps the pending DelayedTargetMapiProfile when it is listed. For example,
                    // pending "P2" with [default, "P1"] selects the default.
                    if (mapiProfiles.Contains(SessionSettings.DelayedTargetMapiProfile))
                    {
                        SessionSettings.TargetMapiProfile = SessionSettings.DelayedTargetMapiProfile;
                    }
                    else
                    {
                        SessionSettings.TargetMapiProfile = App.Localized["strDefaultMapiProfile"] ?? "";
                    }

                    NotifyPropertyChanged("TargetMapiProfiles");

                    SessionSettings.Notify_TargetMapiProfile();

                    TargetMapiProfilesCursor = Cursors.Arrow;
                    _backgroundWorker_BuildTargetMapiProfileList_Counter--;
                    Update_ReloadTargetMapiProfileLink();
                }
            }
        }

        /// <summary>
        /// Seeds the list as [default] plus mapiProfile when it differs from the default. It also
        /// sets the current profile to mapiProfile and clears the loaded flag so the worker
        /// queries.
        /// </summary>
        public void InitTargetMapiProfiles(string mapiProfile)
        {
            TargetMapiProfiles = new List<string> { App.Localized["strDefaultMapiProfile"] ?? "" };

            if (mapiProfile != (App.Localized["strDefaultMapiProfile"] ?? ""))
            {
                TargetMapiProfiles.Add(mapiProfile);
            }

            IsTargetMapiProfilesLoaded = false;

            SessionSettings.TargetMapiProfile = mapiProfile;
        }

        /// <summary>
        /// This does not wait for a running worker. The flag set here is read by that worker
        /// after its query returns.
        /// </summary>
        public void ResetTargetMapiProfiles(bool killProcess = false, string? mapiProfile = null)
        {
            // Copying each field to a local keeps the null check and the call on the same instance
            // if another thread replaces the field meanwhile.
            ExBackgroundWorker worker = _BackgroundWorker_BuildTargetMapiProfileList;
            if (worker != null)
            {
                worker.StopProcess = true;
            }

            // The console is quit only when killProcess is set. Otherwise a running query
            // finishes, and its result is discarded through the stop flag.
            A4MMapiProfileConsoleModel consoleModel = A4MTargetMapiProfileConsoleModel;
            if (killProcess && consoleModel != null)
            {
                consoleModel.Quit(true);
                A4MTargetMapiProfileConsoleModel = null;
            }

            // Clearing this flag is what lets the next BuildTargetMapiProfiles call pass its first
            // check.
            IsTargetMapiProfilesLoaded = false;

            // A null mapiProfile resets the pending profile to the localized default, while a
            // value such as "P1" is kept so the next query can reselect it.
            SessionSettings.DelayedTargetMapiProfile = mapiProfile ?? App.Localized["strDefaultMapiProfile"] ?? "";
        }

        /// <summary>
        /// Wait cursor for the profile control. The worker thread sets it to Wait during the query
        /// and back to Arrow at the end of the normal path.
        /// </summary>
        public Cursor TargetMapiProfilesCursor
        {
            get
            {
                return this._targetMapiProfilesCursor;
            }

            set
            {
                if (this._targetMapiProfilesCursor != value)
                {
                    this._targetMapiProfilesCursor = value;
                    NotifyPropertyChanged("TargetMapiProfilesCursor");
                }
            }
        }

        #endregion
    }
}
