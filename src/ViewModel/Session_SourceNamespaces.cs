/*
 * Loads the target namespace list and the source MAPI store list by starting console models and
 * turning their results into bindable lists. It also holds the loading-message and cursor
 * properties and derives a session's log and settings file paths. BuildTargetNamespaces checks its
 * preconditions, shows a loading message and starts a background worker. That worker runs the ref
 * overload under a lock and a concurrency counter, builds a list with the localized default entry
 * first, hides the message, publishes the list and picks the pending Delayed selection when it is
 * listed. Reset and reload methods clear the loaded flag and set StopProcess on the current
 * worker, which then discards its result when its query returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;

using SyviZa.Tools;
using SyviZa.Model;

using MVVM;

namespace SyviZa.ViewModel;

public partial class Session : Base_VM
{
    #region Target Namespace Methods

    /// <summary>
    /// Bound list of target namespaces. The setter only notifies when a different list instance is
    /// assigned, so the worker writes the backing field directly and raises the notification
    /// itself.
    /// </summary>
    public List<string> TargetNamespaces
    {
        get
        {
            return _targetNamespaces;
        }

        set
        {
            if (_targetNamespaces != value)
            {
                _targetNamespaces = value;
                NotifyPropertyChanged("TargetNamespaces");
            }
        }
    }

    /// <summary>
    /// Returns without work in three cases: the namespaces are already loaded, the target has no
    /// namespace, or the target format needs an IMAP file and the file name is still "(None)".
    /// Otherwise it raises the loading message above the list (Z-index 1) before the worker starts;
    /// the worker hides it again when it finishes.
    /// </summary>
    public void BuildTargetNamespaces()
    {
        if (IsTargetNamespacesLoaded || SessionSettings.TargetHasNamespace == false ||
            (MailFormatHelper.NeedsImapFile(SessionSettings.TargetMailFormat) && SessionSettings.TargetImapFullFileName == "(None)"))
        {
            return;
        }

        TargetNamespacesMessageForeground = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
        TargetNamespacesMessage = App.Localized["strLoadingNamespaces"] ?? "";
        TargetNamespacesMessageVisibility = Visibility.Visible;
        TargetNamespacesMessageZIndex = 1;

        Run_BackgroundWorker_BuildTargetNamespaceList();
    }

    /// <summary>
    /// Every call starts a new worker. A busy previous worker is only flagged with StopProcess and
    /// is not awaited. The field then points to the new worker, so the old one keeps its own flag
    /// and drops its result once its query returns.
    /// </summary>
    public void Run_BackgroundWorker_BuildTargetNamespaceList()
    {
        if (_BackgroundWorker_BuildTargetNamespaceList == null)
        {
            _BackgroundWorker_BuildTargetNamespaceList = new ExBackgroundWorker();
            _BackgroundWorker_BuildTargetNamespaceList.DoWork += _BackgroundWorker_BuildTargetNamespaceList_DoWork;
            _BackgroundWorker_BuildTargetNamespaceList.RunWorkerAsync();
        }
        else
        {
            if (_BackgroundWorker_BuildTargetNamespaceList.IsBusy)
            {
                _BackgroundWorker_BuildTargetNamespaceList.StopProcess = true;
            }
            _BackgroundWorker_BuildTargetNamespaceList = new ExBackgroundWorker { CanProcess = true};
            _BackgroundWorker_BuildTargetNamespaceList.DoWork += _BackgroundWorker_BuildTargetNamespaceList_DoWork;
            _BackgroundWorker_BuildTargetNamespaceList.RunWorkerAsync();
        }
    }

    /// <summary>
    /// Runs on the worker thread. The sender is the worker that raised the event, so the
    /// StopProcess flag checked later belongs to this run even after the field has been replaced by
    /// a newer worker.
    /// </summary>
    private void _BackgroundWorker_BuildTargetNamespaceList_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
        ExBackgroundWorker exBackgroundWorker = sender as ExBackgroundWorker;
        BuildTargetNamespaces(ref exBackgroundWorker);
    }

    /// <summary>
    /// The lock serialises runs, so a second worker waits here until the first has finished its
    /// whole query. The counter is compared with MaxConcurrentQueryConsoles, and the run is skipped
    /// entirely when the limit is reached. Both the stop return and the normal end decrement the
    /// counter this run increased.
    /// </summary>
    public void BuildTargetNamespaces(ref ExBackgroundWorker exBackgroundWorker)
    {
        lock (LockBuildTargetNamespaceList)
        {
            if (_backgroundWorker_BuildTargetNamespaceList_Counter < _mainWindow_VM.MaxConcurrentQueryConsoles)
            {
                _backgroundWorker_BuildTargetNamespaceList_Counter++;

                List<string> namespaces = new List<string>();

                // The console model is created on demand and set to null at the end of a completed
                // run, so the next run starts a new one.
                if (A4MTargetNamespaceConsoleModel == null)
                {
                    A4MTargetNamespaceConsoleModel = new A4MNamespaceConsoleModel();
                }

                // If Run returns false, no query is made and the list stays empty. The namespaces
                // are still marked loaded below, and the selection falls back to the default.
                var res = A4MTargetNamespaceConsoleModel.Run();

                if (res)
                {
                    A4MTargetNamespaceConsoleModel.SetCacheTempRoot(SyviZaSettings_VM.Get().CacheFolder, SyviZaSettings_VM.Get().TempFolder);

                    GetNamespaceArgs getNamespaceArgs = new GetNamespaceArgs();

                    int exitCode = 0;

                    try
                    {
                        // Set from the worker thread; the normal path sets it back to Arrow at the
                        // end of the block.
                        TargetNamespacesCursor = Cursors.Wait;

                        // An ExceptionEx is turned into an exit code here; exceptions of other
                        // types are not caught at this point.
                        getNamespaceArgs = A4MTargetNamespaceConsoleModel.GetNamespace(SessionSettings.TargetImapFullFileName.ToString());
                    }
                    catch(ExceptionEx ex)
                    {
                        exitCode = ex.ExitCode;
                    }

                    // Checked after the blocking query, so a superseded or reset run returns
                    // before it touches TargetNamespaces or the selection.
                    if (exBackgroundWorker.StopProcess)
                    {
                        _backgroundWorker_BuildTargetNamespaceList_Counter--;
                        return;
                    }

                    // The localized default namespace is always the first entry, and empty names
                    // from the result are skipped. For example, result namespaces ["", "A", "B"]
                    // give [default, "A", "B"]. A nonzero exit code or null args still give
                    // [default].
                    if (exitCode == 0 && getNamespaceArgs != null)
                    {
                        namespaces.Add(App.Localized["strDefaultNamespace"] ?? "");

                        if (getNamespaceArgs.Result != null)
                        {
                            for (int i = 0; i < getNamespaceArgs.Result.Namespaces.Count; i++)
                            {
                                if (getNamespaceArgs.Result.Namespaces[i] != "")
                                {
                                    namespaces.Add(getNamespaceArgs.Result.Namespaces[i]);
                                }
                            }
                        }
                    }
                    else
                    {
                        namespaces.Add(App.Localized["strDefaultNamespace"] ?? "");
                    }
                }

                // Set even when the console failed to start, so BuildTargetNamespaces will not
                // query again until ResetTargetNamespaces clears the flag.
                IsTargetNamespacesLoaded = true;

                A4MTargetNamespaceConsoleModel?.Quit(true);
                A4MTargetNamespaceConsoleModel = null;

                try
                {
                    // The message properties are set through the application dispatcher. The call
                    // is skipped when there is no current Application, and any exception it throws
                    // is swallowed so the list is still published.
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        TargetNamespacesMessageForeground = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
                        TargetNamespacesMessage = "";
                        TargetNamespacesMessageVisibility = Visibility.Collapsed;
                        TargetNamespacesMessageZIndex = 0;
                    });
                }
                catch (Exception)
                {

                }

                // If the stop flag was set after the earlier check, an empty list is published
                // instead of the freshly built one.
                _targetNamespaces = new List<string>();

                if (exBackgroundWorker.StopProcess == false)
                {
                    _targetNamespaces = namespaces;
                }

                // Raised by hand because the backing field was written and the property setter was
                // bypassed.
                NotifyPropertyChanged("TargetNamespaces");

                // Restores the pending DelayedTargetNamespace when the new list contains it, and
                // otherwise selects the default. For example, a pending "B" with list [default,
                // "A"] selects the default.
                if (namespaces.Contains(SessionSettings.DelayedTargetNamespace))
                {
                    SessionSettings.TargetNamespace = SessionSettings.DelayedTargetNamespace;
                }
                else
                {
                    SessionSettings.TargetNamespace = App.Localized["strDefaultNamespace"] ?? "";
                }

                TargetNamespacesCursor = Cursors.Arrow;
                _backgroundWorker_BuildTargetNamespaceList_Counter--;
            }
        }
    }

    /// <summary>
    /// Clears IsTargetNamespacesLoaded, which is what lets the next BuildTargetNamespaces call
    /// query again. The pending selection returns to the default, so a reload does not reselect the
    /// old namespace.
    /// </summary>
    public void ResetTargetNamespaces(bool killProcess)
    {
        TargetNamespacesMessageForeground = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
        TargetNamespacesMessage = "";
        TargetNamespacesMessageVisibility = Visibility.Collapsed;
        TargetNamespacesMessageZIndex = 0;

        // The console is quit only on request. Without killProcess, a running query is left to
        // finish and its result is dropped through the StopProcess flag set below.
        if (killProcess && A4MTargetNamespaceConsoleModel != null)
        {
            A4MTargetNamespaceConsoleModel.Quit(true);
            A4MTargetNamespaceConsoleModel = null;
        }

        if (_BackgroundWorker_BuildTargetNamespaceList != null)
        {
            _BackgroundWorker_BuildTargetNamespaceList.StopProcess = true;
        }

        // Assigned through the setter, so bindings receive the new empty list.
        TargetNamespaces = new List<string>();

        IsTargetNamespacesLoaded = false;

        SessionSettings.DelayedTargetNamespace = App.Localized["strDefaultNamespace"] ?? "";
    }

    /// <summary>
    /// Wait cursor for the namespace control. The worker thread sets it to Wait during the query
    /// and back to Arrow afterwards.
    /// </summary>
    public Cursor TargetNamespacesCursor
    {
        get
        {
            return this._targetNamespacesCursor;
        }

        set
        {
            if (this._targetNamespacesCursor != value)
            {
                this._targetNamespacesCursor = value;
                NotifyPropertyChanged("TargetNamespacesCursor");
            }
        }
    }

    public Brush TargetNamespacesMessageForeground
    {
        get
        {
            return this._targetNamespacesMessageForeground;
        }

        set
        {
            if (this._targetNamespacesMessageForeground != value)
            {
                this._targetNamespacesMessageForeground = value;
                NotifyPropertyChanged("TargetNamespacesMessageForeground");
            }
        }
    }

    public string TargetNamespacesMessage
    {
        get
        {
            return _targetNamespacesMessage;
        }

        set
        {
            if (_targetNamespacesMessage != value)
            {
                _targetNamespacesMessage = value;
                NotifyPropertyChanged("TargetNamespacesMessage");
            }
        }
    }

    public Visibility TargetNamespacesMessageVisibility
    {
        get
        {
            return _targetNamespacesMessageVisibility;
        }

        set
        {
            if (_targetNamespacesMessageVisibility != value)
            {
                _targetNamespacesMessageVisibility = value;
                NotifyPropertyChanged("TargetNamespacesMessageVisibility");
            }
        }
    }

    /// <summary>
    /// Set to 1 while the loading message shows so it sits above the list, and to 0 when the
    /// message is collapsed.
    /// </summary>
    public int TargetNamespacesMessageZIndex
    {
        get
        {
            return _targetNamespacesMessageZIndex;
        }

        set
        {
            if (_targetNamespacesMessageZIndex != value)
            {
                _targetNamespacesMessageZIndex = value;
                NotifyPropertyChanged("TargetNamespacesMessageZIndex");
            }
        }
    }
    #endregion

    #region Source MAPI Store Methods

    /// <summary>
    /// Called with the worker whose StopProcess flag is read after the query. When the source
    /// format counts as MAPI and Outlook is reported missing, no console is started. The list
    /// becomes the four localized fixed store names, and IsSourceMapiStoresLoaded is left
    /// unchanged.
    /// </summary>
    public void BuildSourceMapiStores(ref ExBackgroundWorker exBackgroundWorker)
    {
        bool isOutlook = MailFormatHelper.IsMapiFormat(_sessionSettings.SourceMailFormat, _sessionSettings.SourceHasOutlookOption);

        if (isOutlook && App.IsOutlookInstalled == false)
        {
            // The pending store is appended only when it is none of the four names. For example,
            // pending "X" gives [default, delegate, private, public, "X"], while a pending default
            // adds nothing.
            SourceMapiStores = new List<string> { App.Localized["strDefaultMapiStore"] ?? "", App.Localized["strDelegateMapiStore"] ?? "", App.Localized["strPrivateMapiStore"] ?? "", App.Localized["strPublicMapiStore"] ?? "" };

            if (SessionSettings.DelayedSourceMapiStore != (App.Localized["strDefaultMapiStore"] ?? "") &&
                    SessionSettings.DelayedSourceMapiStore != (App.Localized["strDelegateMapiStore"] ?? "") &&
                    SessionSettings.DelayedSourceMapiStore != (App.Localized["strPrivateMapiStore"] ?? "") &&
                    SessionSettings.DelayedSourceMapiStore != (App.Localized["strPublicMapiStore"] ?? ""))
            {
                SourceMapiStores.Add(SessionSettings.DelayedSourceMapiStore);
            }
            
            return;
        }

        // Follows the same lock and counter pattern as the namespace worker: runs are serialised,
        // and the run is skipped when MaxConcurrentQueryConsoles is reached.
        lock (LockBuildSourceMapiStoreList)
        {
            if (_backgroundWorker_BuildSourceMapiStoreList_Counter < _mainWindow_VM.MaxConcurrentQueryConsoles)
            {
                _backgroundWorker_BuildSourceMapiStoreList_Counter++;

                List<string> mapiStores = new List<string>();

                if (A4MSourceMapiStoreConsoleModel == null)
                {
                    A4MSourceMapiStoreConsoleModel = new A4MMapiStoreConsoleModel();
                }

                // Run receives true only for a MAPI format on a machine that reports 64-bit
                // Outlook; every other case passes false.
                var outlookInstalled = isOutlook && App.IsOutlook64Installed;

                var res = A4MSourceMapiStoreConsoleModel.Run(outlookInstalled);

                if (res)
                {
                    // If the session was deleted while the console started, the console is quit
                    // and the method leaves without changing the list, the selection or the loaded
                    // flag.
                    if (IsDeleted)
                    {
                        A4MSourceMapiStoreConsoleModel?.Quit(true);
                        A4MSourceMapiStoreConsoleModel = null;

                        _backgroundWorker_BuildSourceMapiStoreList_Counter--;
                        return;
                    }

                    A4MSourceMapiStoreConsoleModel.SetCacheTempRoot(SyviZaSettings_VM.Get().CacheFolder, SyviZaSettings_VM.Get().TempFolder);

                    GetMapiStoresArgs getMapiStoresArgs = new GetMapiStoresArgs();

                    int exitCode = 0;

                    try
                    {
                        SourceMapiStoresCursor = Cursors.Wait;

                        // When no profile is chosen yet, the pending DelayedSourceMapiProfile is
                        // queried instead of the current one.
                        if (SessionSettings.SourceMapiProfile == null)
                        {
                            getMapiStoresArgs = A4MSourceMapiStoreConsoleModel.GetMapiStores(SessionSettings.DelayedSourceMapiProfile);
                        }
                        else
                        {
                            getMapiStoresArgs = A4MSourceMapiStoreConsoleModel.GetMapiStores(SessionSettings.SourceMapiProfile.ToString());
                        }
                    }
                    catch (ExceptionEx ex)
                    {
                        exitCode = ex.ExitCode;
                    }

                    // A stopped run quits its console and refreshes the reload link before
                    // returning; the list and selection stay as they were.
                    if (exBackgroundWorker.StopProcess)
                    {
                        A4MSourceMapiStoreConsoleModel?.Quit(true);
                        A4MSourceMapiStoreConsoleModel = null;

                        _backgroundWorker_BuildSourceMapiStoreList_Counter--;
                        Update_ReloadSourceMapiStoreLink();
                        return;
                    }

                    // The default store comes first and empty names are skipped. For example,
                    // stores ["", "S1"] give [default, "S1"]. A failed query gives [default].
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
                    }
                }
                else
                {
                    // A console that fails to start still produces [default], and the list counts
                    // as loaded.
                    mapiStores.Add(App.Localized["strDefaultMapiStore"] ?? "");
                }

                IsSourceMapiStoresLoaded = true;

                A4MSourceMapiStoreConsoleModel?.Quit(true);
                A4MSourceMapiStoreConsoleModel = null;

                _sourceMapiStores = new List<string>();

                // When the stop flag was set after the earlier check, the published list is empty,
                // although the selection below is still chosen from the local list.
                if (exBackgroundWorker.StopProcess == false)
                {
                    _sourceMapiStores = mapiStores;
                }

                NotifyPropertyChanged("SourceMapiStores");

                // Keeps the pending DelayedSourceMapiStore when it is listed and otherwise falls
                // back to the default store.
                if (mapiStores.Contains(SessionSettings.DelayedSourceMapiStore))
                {
                    SessionSettings.SourceMapiStore = SessionSettings.DelayedSourceMapiStore;
                }
                else
                {
                    SessionSettings.SourceMapiStore = App.Localized["strDefaultMapiStore"] ?? "";
                }

                SessionSettings.Notify_SourceMapiStore();

                SourceMapiStoresCursor = Cursors.Arrow;
                _backgroundWorker_BuildSourceMapiStoreList_Counter--;
                Update_ReloadSourceMapiStoreLink();
            }
        }
    }

    /// <summary>
    /// Seeds the list so the saved store can be shown before any query runs. For example, "X" gives
    /// [default, "X"], and the default alone gives [default]. The items are added after the setter
    /// runs, so that change raises no notification, and the loaded flag is cleared so a reload will
    /// query.
    /// </summary>
    public void InitSourceMapiStores(string mapiStore)
    {
        SourceMapiStores = new List<string> { App.Localized["strDefaultMapiStore"] ?? "" };

        if (mapiStore != (App.Localized["strDefaultMapiStore"] ?? ""))
        {
            SourceMapiStores.Add(mapiStore);
        }

        IsSourceMapiStoresLoaded = false;

        SessionSettings.SourceMapiStore = mapiStore;
    }

    /// <summary>
    /// Returns when the list is loaded and forceReload is false. A load already running is closed
    /// first when killConsole is set; otherwise the call returns and leaves it alone. Only after
    /// those checks is the flag cleared and a new worker started.
    /// </summary>
    public void ReloadSourceMapiStores(bool killConsole = false, bool forceReload = false)
    {
        if (IsSourceMapiStoresLoaded && forceReload == false)
        {
            return;
        }

        if (killConsole && IsSourceMapiStoreListLoading)
        {
            CloseSourceMapiStoreConsole(ClosingMode.Kill);
        }
        else if (IsSourceMapiStoreListLoading)
        {
            return;
        }

        IsSourceMapiStoresLoaded = false;

        Update_ReloadSourceMapiStoreLink();

        Run_BackgroundWorker_BuildSourceMapiStoreList();
    }

    public Cursor SourceMapiStoresCursor
    {
        get
        {
            return this._sourceMapiStoresCursor;
        }

        set
        {
            if (this._sourceMapiStoresCursor != value)
            {
                this._sourceMapiStoresCursor = value;
                NotifyPropertyChanged("SourceMapiStoresCursor");
            }
        }
    }
    #endregion

    #region Log File Methods

    /// <summary>
    /// Puts the session name into App.LogsFolderPath, then appends the source IMAP file name with
    /// its extension changed to .log. For example, folder Logs\&lt;SessionName&gt;, session S1 and
    /// file map.txt give Logs\S1\map.log.
    /// </summary>
    public void UpdateSourceImapLogFilePath()
    {
        string logsFolderPath = App.LogsFolderPath.Replace("<SessionName>", _name);

        string progressLogRoot = logsFolderPath + Path.DirectorySeparatorChar;

        SourceImapLogFilePath = Path.ChangeExtension(progressLogRoot + this.SessionSettings.SourceImapFullFileName, ".log");
    }

    public int DisplayIndex
    {
        get
        {
            return _displayIndex;
        }

        set
        {
            if (_displayIndex != value)
            {
                _displayIndex = value;
                NotifyPropertyChanged("DisplayIndex");
            }
        }
    }

    #endregion

}

public partial class Session : Base_VM
{
    /// <summary>
    /// Recomputes the session's file paths when the project folder changes. For project folder P
    /// and session S1, the settings file is P\S1 plus SettingsIniExt and the progress file is
    /// P\Logs\S1 plus ProgressIniExt. App.UpdateTemplatedFolders is called before LogsFolderPath is
    /// read for the progress and error log paths.
    /// </summary>
    private void ProjectSettings_ProjectFolderPath_Updated(object? sender, EventArgs e)
    {
        _projectFolderPath = ProjectSettings_VM.Get().ProjectFolderPath;

        SettingsFilePath = Path.Combine(_projectFolderPath, _name + App.SettingsIniExt);
        ProgressFilePath = Path.Combine(_projectFolderPath, "Logs", _name + App.ProgressIniExt);

        App.UpdateTemplatedFolders(ProjectSettings_VM.Get().ProjectFolderPath);

        string logsFolderPath = App.LogsFolderPath.Replace("<SessionName>", _name);

        string progressLogRoot = logsFolderPath + Path.DirectorySeparatorChar;

        ProgressLogFilePath = progressLogRoot + App.ProgressLogName;
        ErrorLogFilePath = progressLogRoot + App.ErrorLogName;
    }
}
