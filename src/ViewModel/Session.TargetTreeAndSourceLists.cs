/*
 * Builds the lists that the session's pickers show, each on a background worker: the target folder
 * tree, the source IMAP namespaces, the source MAPI profiles, and the start of the source MAPI
 * store list. Each build runs under its own lock and counts itself against
 * MaxConcurrentQueryConsoles. It then starts a console model, queries it, quits it and publishes
 * the result through NotifyPropertyChanged. The Run_ methods replace the stored worker and set
 * StopProcess on a busy one, so a stopped build still finishes its query but does not publish its
 * list. The Reset methods stop the worker and clear the loaded flag so the next Build call queries
 * again, while the Delayed settings hold the entry to reselect once a list arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace SyviZa.ViewModel
{
    public partial class Session : MVVM.Base_VM
    {
        #region Public Methods

        //
        // Folder tree methods for the target.
        //

        private void _BuildTargetFolderTree(ref ExBackgroundWorker exBackgroundWorker)
        {
            // The second argument is fixed to true here, whereas the source-profile build passes
            // SourceHasOutlookOption. The result gates the early exit below and the 64-bit choice
            // given to Run.
            bool isMAPI = MailFormatHelper.IsMapiFormat(_sessionSettings.TargetMailFormat, true);

            // Check if Outlook is installed.

            if (isMAPI && App.IsOutlookInstalled == false)
            {
                try
                {
                    // This method runs on a worker thread, so message changes are marshalled to
                    // the UI dispatcher. The null-conditional skips this when there is no current
                    // Application, and the empty catch keeps a failed Invoke from escaping the
                    // worker. Hiding first clears any loading message before the error replaces
                    // it.
                    System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() =>
                    {
                        HideTargetFolderTreeMessage();
                        ShowTargetFolderTreeMessage("Unable to perform task because Outlook is not installed", isError: true);
                    }));
                }
                catch (Exception)
                {
                }                
                // Nothing was counted or started yet, so only the cursor needs restoring before
                // leaving.
                this.TargetFolderTreeViewCursor = Cursors.Arrow;
                return;
            }

            // Serializes target tree builds for this session. A second worker blocks here until
            // the first has finished its whole console query and publish.
            lock (LockBuildTargetFolderTree)
            {
                // Leaves without building when the number of builds in progress has reached
                // MaxConcurrentQueryConsoles. The stop path and the normal end below decrement the
                // counter again before the lock is released.
                if (_backgroundWorker_BuildTargetFolderTree_Counter >= _mainWindow_VM.MaxConcurrentQueryConsoles)
                {
                    return;
                }

                _backgroundWorker_BuildTargetFolderTree_Counter++;

                // Local result list. It is published to _targetFolderTreeView only at the points
                // below, so a half-built tree is never swapped in mid-loop.
                List<FolderTree_VM> targetFolderTreeView = new List<FolderTree_VM>();

                // Any console left from an earlier build is quit before a fresh model replaces it,
                // so two consoles are never held in this field.
                if (A4MTargetFolderTreeConsoleModel != null)
                {
                    A4MTargetFolderTreeConsoleModel.Quit(true);
                }

                A4MTargetFolderTreeConsoleModel = new Model.A4MFolderTreeConsoleModel();

                // When Run returns false, the query block is skipped and the empty local list
                // flows to the selection and publish steps at the end, which then show an empty
                // tree.
                if (A4MTargetFolderTreeConsoleModel.Run(isMAPI && App.IsOutlook64Installed))
                {
                    A4MTargetFolderTreeConsoleModel.SetCacheTempRoot(SyviZaSettings_VM.Get().CacheFolder, SyviZaSettings_VM.Get().TempFolder);

                    // The meaning of storePath and password depends on the format: password
                    // carries the IMAP namespace, the MAPI store, the mailbox identity for
                    // token-file formats, or the PST password. Other formats send an empty string.
                    string storePath = "";
                    string password = "";
                    string delimiter = "\t";

                    if (this.SessionSettings.TargetMailFormat == MailFormat.IMAP)
                    {
                        storePath = this.SessionSettings.TargetImapFullFileName;
                        // A namespace is passed only when TargetHasNamespace is set and the value
                        // differs from the localized default entry. For example, choosing the
                        // default entry sends "", and so does an unset flag.
                        password = this.SessionSettings.TargetHasNamespace && this.SessionSettings.TargetNamespace != (App.Localized["strDefaultNamespace"] ?? "") ? this.SessionSettings.TargetNamespace : "";
                    }
                    else if (this.SessionSettings.TargetMailFormat == MailFormat.MAPI)
                    {
                        // Before the profile and store lists have loaded, the live properties are
                        // null, so the Delayed values saved with the session are used instead.
                        storePath = this.SessionSettings.TargetMapiProfile == null ? this.SessionSettings.DelayedTargetMapiProfile : this.SessionSettings.TargetMapiProfile;
                        password = this.SessionSettings.TargetMapiStore == null ? this.SessionSettings.DelayedTargetMapiStore : this.SessionSettings.TargetMapiStore;
                    }
                    else if (MailFormatHelper.NeedsOAuthTokenFile(this.SessionSettings.TargetMailFormat))
                    {
                        storePath = this.SessionSettings.TargetOAuthTokenFullFileName;

                        if (this.SessionSettings.TargetMailFormat == MailFormat.Gmail)
                        {
                            delimiter = "\t";
                            // For Gmail the mailbox identity is always "me", with no delegate.
                            password = "me";
                        }
                        else
                        {
                            // A delegate address is used only when the flag is set and the address
                            // is non-blank after trimming. Otherwise "me" is sent.
                            password = this.SessionSettings.TargetHasDelegateAddress && !string.IsNullOrEmpty(this.SessionSettings.TargetDelegateAddress.Trim()) ? this.SessionSettings.TargetDelegateAddress : "me";
                        }
                    }
                    else if (MailFormatHelper.IsPstFormat(this.SessionSettings.TargetMailFormat))
                    {
                        storePath = this.SessionSettings.TargetPstFile;
                        password = this.SessionSettings.TargetPstPassword;
                    }
                    else
                    {
                        // Any other format uses the mail location as the store path and keeps the
                        // empty password.
                        storePath = this.SessionSettings.TargetMailLocation;
                    }

                    // An empty path or the "(None)" sentinel means no store is chosen. The console
                    // is then not queried, and the end of the method publishes an empty tree.
                    if (storePath != "" && storePath != "(None)")
                    {
                        Model.GetFolderTreeArgs FolderTreeArgs = new Model.GetFolderTreeArgs();
                        int exitCode = 0;
                        try
                        {
                            if (A4MTargetFolderTreeConsoleModel == null)
                            {
                                FolderTreeArgs = null;
                            }
                            else
                            {
                                // rti is the console's mail-format string. PST formats always map
                                // to "MapiPst". For the rest, the Outlook flag passed to the
                                // converter also requires TargetHasOutlookOption when
                                // IsMsgTargetOutlookOptionAvailable is set.
                                string rti = "";
                                if (MailFormatHelper.IsPstFormat(this.SessionSettings.TargetMailFormat))
                                {
                                    rti = "MapiPst";
                                }
                                else
                                {
                                    if(_mainWindow_VM.IsMsgTargetOutlookOptionAvailable)
                                    {
                                        rti = MailFormatHelper.ConvertMailFormatToConsoleMailFormat(this.SessionSettings.TargetMailFormat, this.SessionSettings.TargetHasOutlookOption && App.IsOutlookInstalled);
                                    }
                                    else
                                    {
                                        rti = MailFormatHelper.ConvertMailFormatToConsoleMailFormat(this.SessionSettings.TargetMailFormat, App.IsOutlookInstalled);
                                    }
                                }

                                // Hidden and unpurged folders are requested only for the
                                // enterprise and investigator editions. Every other edition sends
                                // false whatever the session settings say.
                                bool includeHidden = false;
                                if (_mainWindow_VM.A4MLicense.IsEnterpriseEdition || _mainWindow_VM.A4MLicense.IsInvestigatorEdition)
                                {
                                    includeHidden = this.SessionSettings.IncludeHiddenFolders;
                                }
                                bool includeUnpurged = false;
                                if (_mainWindow_VM.A4MLicense.IsEnterpriseEdition || _mainWindow_VM.A4MLicense.IsInvestigatorEdition)
                                {
                                    includeUnpurged = this.SessionSettings.IncludeUnpurgedFolder;
                                }

                                // The result is read below as a flat list of folders. Each Name is
                                // a full path whose levels are joined by the delimiter, together
                                // with Flags and Size. A "[ROOT]" entry may appear and is skipped.
                                FolderTreeArgs = A4MTargetFolderTreeConsoleModel.GetFolderTree(ProjectSettings_VM.Get().ProjectFolderPath, this.Name, rti, storePath, password, "target", SyviZaSettings_VM.Get().IncludeEmptyFolders, includeHidden, includeUnpurged, SyviZaSettings_VM.Get().PreserveSourcePst, this.SessionSettings.MapiOpenRemoteStore, SyviZaSettings_VM.Get().ProcessOnlyEmails);
                            }
                        }
                        catch (Tools.ExceptionEx ex)
                        {
                            // Only Tools.ExceptionEx is caught here. Its exit code selects the
                            // generic error branch further down.
                            exitCode = ex.ExitCode;
                        }

                        // A worker whose StopProcess was set while it waited for the query leaves
                        // here after decrementing the counter. Nothing below runs for it: no
                        // message, tree, console quit or cursor change.
                        if (exBackgroundWorker.StopProcess)
                        {
                            _backgroundWorker_BuildTargetFolderTree_Counter--;
                            return;
                        }

                        // Stops the timer behind the "loading folder tree" message before the
                        // result or error message is shown.
                        _DispatcherTimer_ShowMessageLoadingFolderTree_Stop();

                        if (exitCode == 0 && FolderTreeArgs != null)
                        {
                            if (FolderTreeArgs.Result != null && FolderTreeArgs.Result.Folders.Count > 0)
                            {
                                // The stack holds the chain of ancestors of the entry being
                                // placed. Its bottom is always the root node, whose Path is
                                // "Root".
                                Stack<FolderNode> stack = new Stack<FolderNode>();

                                FolderTree_VM targetFolderTree_VM = new TargetFolderTree_VM(this, "Root", "[ROOT]", 0, 0, isRoot: true);
                                stack.Push(new FolderNode("Root", targetFolderTree_VM));
                                targetFolderTreeView.Add(targetFolderTree_VM);
                                // The list is published and announced while it holds only the
                                // root. Children are added afterwards to that same root object.
                                _targetFolderTreeView = targetFolderTreeView;
                                NotifyPropertyChanged("TargetFolderTreeView");

                                // With a single entry, no children are added and only the root
                                // node is shown.
                                if (FolderTreeArgs.Result.Folders.Count > 1)
                                {
                                    // The index advances only when a listed entry itself is added
                                    // or skipped. Creating a missing intermediate parent leaves it
                                    // unchanged, so the same entry is processed again one level
                                    // deeper.
                                    for (int i = 0; i < FolderTreeArgs.Result.Folders.Count; )
                                    {
                                        string parentPath = stack.Peek().Path;
                                        // The entry sits under the stack's top node, so that node
                                        // becomes its parent without popping.
                                        if (FolderTreeArgs.Result.Folders[i].Name.Contains(delimiter) && FolderTreeArgs.Result.Folders[i].Name.StartsWith(parentPath + delimiter))
                                        {
                                            targetFolderTree_VM = stack.Peek().FolderTree_VM;
                                        }
                                        else
                                        {
                                            // Pops until the top node's path plus delimiter
                                            // prefixes the entry, or only the root is left. For
                                            // example, with stack Root, Inbox and entry "Sent",
                                            // Inbox is popped and Sent is placed under the root.
                                            while (stack.Count > 1 && !FolderTreeArgs.Result.Folders[i].Name.StartsWith(parentPath + delimiter))
                                            {
                                                stack.Pop();
                                                parentPath = stack.Peek().Path;

                                                targetFolderTree_VM = stack.Peek().FolderTree_VM;
                                            }
                                        }

                                        // The leaf is the part after the parent's path and one
                                        // delimiter character. For example, parent "Inbox" has
                                        // length 5, so "Inbox\tA" gives Substring(6) = "A". Under
                                        // the root, the whole name is the leaf.
                                        int parentIndex = targetFolderTree_VM.IsRoot ? -1 : targetFolderTree_VM.Path.Length;
                                        string leafName = FolderTreeArgs.Result.Folders[i].Name;
                                        if (parentIndex > -1)
                                        {
                                            leafName = FolderTreeArgs.Result.Folders[i].Name.Substring(parentIndex + 1);
                                        }

                                        // The leaf still contains a delimiter, so its parent was
                                        // not listed before it. For example, with only the root on
                                        // the stack, "Inbox\tA\tB" creates "Inbox" here, then
                                        // "Inbox\tA" on the next pass, then adds "B" as the listed
                                        // entry.
                                        if (leafName.Contains(delimiter))
                                        {
                                            int delimiterIndex = leafName.IndexOf(delimiter);
                                            string newLeafName = leafName.Substring(0, delimiterIndex);
                                            string newFullPath = targetFolderTree_VM.IsRoot ? newLeafName : targetFolderTree_VM.Path + delimiter + newLeafName;

                                            // Intermediate nodes get " (0)" appended to their
                                            // display name and take the Flags and Size of the
                                            // entry being processed.
                                            TargetFolderTree_VM newFolderTree_VM = new TargetFolderTree_VM(this, newFullPath, newLeafName + " (0)", FolderTreeArgs.Result.Folders[i].Flags, FolderTreeArgs.Result.Folders[i].Size);

                                            targetFolderTree_VM.Children.Add(newFolderTree_VM);
                                            stack.Push(new FolderNode(newFullPath, newFolderTree_VM));
                                        }
                                        else
                                        {
                                            // Listed folders are created with flags 0 and their
                                            // reported size, and are pushed so that following
                                            // entries can nest under them.
                                            if (FolderTreeArgs.Result.Folders[i].Name != "[ROOT]")
                                            {
                                                FolderTree_VM folderTree_VM = new TargetFolderTree_VM(this, FolderTreeArgs.Result.Folders[i].Name, leafName, 0, FolderTreeArgs.Result.Folders[i].Size);
                                                targetFolderTree_VM.Children.Add(folderTree_VM);
                                                stack.Push(new FolderNode(FolderTreeArgs.Result.Folders[i].Name, folderTree_VM));
                                            }
                                            i++;
                                        }
                                    }
                                }

                                // Called on targetFolderTree_VM as the loop left it: the root when
                                // no children were added, otherwise the parent of the last entry
                                // processed.
                                targetFolderTree_VM.Initialize();
                                this.IsTargetFolderTreeLoaded = true;

                                // If user clicked cancel button while BuildTargetFolderTree() is running, do not update target tree.

                                if (StopBuildTargetTree)
                                {
                                    // Clears the cancel flag for the next build and replaces the
                                    // local list too. The selection step is then skipped, and the
                                    // final publish also shows an empty tree.
                                    StopBuildTargetTree = false;
                                    targetFolderTreeView = new List<FolderTree_VM>();
                                    _targetFolderTreeView = targetFolderTreeView;
                                }
                                else
                                {
                                    System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() =>
                                    {
                                        HideTargetFolderTreeMessage();
                                    }));
                                    NotifyPropertyChanged("TargetFolderTreeView");
                                }
                            }
                            else
                            {
                                // The query succeeded but returned no folders. The tree still
                                // counts as loaded, and the console's own ErrorMsg is shown.
                                this.IsTargetFolderTreeLoaded = true;
                                try
                                {
                                    System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() =>
                                    {
                                        this.ShowTargetFolderTreeMessage(FolderTreeArgs.ErrorMsg, isError: true);
                                    }));
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        else
                        {
                            // A non-zero exit code or null args show the generic localized
                            // message. IsTargetFolderTreeLoaded is not set in this branch.
                            try
                            {
                                System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() =>
                                {
                                    ShowTargetFolderTreeMessage(App.Localized["msgGetFolderTreeErrorOccured"] ?? "", isError: true);
                                }));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                // Reached on every path that got past the counter check, except the stop return,
                // so the console is quit whether the query succeeded, failed or was never run.
                if (A4MTargetFolderTreeConsoleModel != null)
                {
                    A4MTargetFolderTreeConsoleModel.Quit(true);
                }

                A4MTargetFolderTreeConsoleModel = null;

                // Select folder based on the target mail location.

                if (targetFolderTreeView.Count > 0)
                {
                    // TargetMailLocation uses backslashes, while FindAndSelectPath compares node
                    // paths with tabs turned into backslashes. The loop drops the last segment
                    // until a node matches. For example, with "Inbox\Projects\Old", where only
                    // "Inbox\Projects" exists, the search stops on "Inbox\Projects".
                    string mailLocation = this.SessionSettings.TargetMailLocation;
                    bool rootSet = false;

                    while (!FindAndSelectPath(targetFolderTreeView[0], ref mailLocation))
                    {
                        // The loop stops without a match when no backslash remains past index 0.
                        // For example, "Archive" gives -1 and marks the root as the selection.
                        int delimiterIndex = mailLocation.LastIndexOf("\\");
                        if (delimiterIndex > 0)
                            mailLocation = mailLocation.Substring(0, delimiterIndex);
                        else
                        {
                            rootSet = true;
                            break;
                        }
                    }

                    string dummySubfolder = "";
                    if (rootSet) // Not found
                    {
                        // When no node matched, the whole location becomes the dummy subfolder.
                        // Otherwise it is the unmatched tail, and the +1 skips the backslash. For
                        // example, "Inbox\Projects\Old" matched at "Inbox\Projects" gives "Old".
                        dummySubfolder = this.SessionSettings.TargetMailLocation;
                    }
                    else if (mailLocation.Length < this.SessionSettings.TargetMailLocation.Length)
                    {
                        dummySubfolder = this.SessionSettings.TargetMailLocation.Substring(mailLocation.Length + 1);
                    }
                    DummySubfolder = dummySubfolder;

                    if (rootSet)
                    {
                        // With no match, the root is both selected and checked. A match is
                        // selected and checked inside FindAndSelectPath instead.
                        targetFolderTreeView[0].IsSelected = true;
                        targetFolderTreeView[0].IsChecked = true;
                    }
                }

                // A stopped worker does not publish its list, but the notification, cursor reset
                // and counter decrement still happen.
                if (!exBackgroundWorker.StopProcess)
                {
                    _targetFolderTreeView = targetFolderTreeView;
                }
                NotifyPropertyChanged("TargetFolderTreeView");
                this.TargetFolderTreeViewCursor = Cursors.Arrow;
                _backgroundWorker_BuildTargetFolderTree_Counter--;
            }
        }

        /// <summary>
        /// Searches the tree depth-first in child order and selects and checks the first child
        /// whose path matches. After a match, the remaining siblings are only compared and not
        /// descended into. It returns false when nothing under this node matches. The ref path is
        /// only read.
        /// </summary>
        private bool FindAndSelectPath(FolderTree_VM folderTree_VM, ref string path)
        {
            bool isFound = false;
            for (int i = 0; i < folderTree_VM.Children.Count; i++)
            {
                if (folderTree_VM.Children[i].Path.Replace("\t", "\\") == path)
                {
                    folderTree_VM.Children[i].IsSelected = true;
                    folderTree_VM.Children[i].IsChecked = true;
                    isFound = true;
                    break;
                }
                if (!isFound)
                {
                    isFound = FindAndSelectPath(folderTree_VM.Children[i], ref path);
                }
            }
            return isFound;
        }

        //
        // Source namespaces methods.
        //

        public List<string> SourceNamespaces
        {
            // Notifies only when a different list instance is assigned. Adding to the current list
            // raises nothing, which is why the build methods call NotifyPropertyChanged
            // themselves.
            get => _sourceNamespaces;
            set
            {
                if (_sourceNamespaces != value)
                {
                    _sourceNamespaces = value;
                    NotifyPropertyChanged("SourceNamespaces");
                }
            }
        }

        /// <summary>
        /// Entry point used from the UI thread. It shows the loading message and then starts the
        /// worker that does the query.
        /// </summary>
        public void BuildSourceNamespaces()
        {
            // Skip if namespace is already loaded
            // Skip if store is not in IMAP format and not have namespace (POP3, Exchange, Office365, Gmail, Outlook.com, AOL)
            // Skip if store is IMAP format but is already set to (None)

            if (IsSourceNamespacesLoaded || !this.SessionSettings.SourceHasNamespace || (MailFormatHelper.NeedsImapFile(this.SessionSettings.SourceMailFormat) && this.SessionSettings.SourceImapFullFileName == "(None)"))
                return;

            // The Z-index of 1 raises the message overlay while loading. The worker sets it back
            // to 0 when the query ends.
            SourceNamespacesMessageForeground = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
            SourceNamespacesMessage = App.Localized["strLoadingNamespaces"] ?? "";
            SourceNamespacesMessageVisibility = Visibility.Visible;
            SourceNamespacesMessageZIndex = 1;

            //****************************
            // Run background worker.
            //****************************

            Run_BackgroundWorker_BuildSourceNamespaceList();
        }

        /// <summary>
        /// The first call creates and starts a worker. Later calls replace it, and a busy old
        /// worker keeps running until it reaches its StopProcess check after the query. The
        /// replacement is created with CanProcess set to true, which the first worker is not given
        /// here.
        /// </summary>
        public void Run_BackgroundWorker_BuildSourceNamespaceList()
        {
            if (_BackgroundWorker_BuildSourceNamespaceList is null)
            {
                _BackgroundWorker_BuildSourceNamespaceList = new ExBackgroundWorker();
                _BackgroundWorker_BuildSourceNamespaceList.DoWork += _BackgroundWorker_BuildSourceNamespaceList_DoWork;
                _BackgroundWorker_BuildSourceNamespaceList.RunWorkerAsync();
            }
            else
            {
                if (_BackgroundWorker_BuildSourceNamespaceList.IsBusy) // Instruct current background worker to stop processing immediately.
                {
                    _BackgroundWorker_BuildSourceNamespaceList.StopProcess = true;
                }
                _BackgroundWorker_BuildSourceNamespaceList = new ExBackgroundWorker() { CanProcess = true };
                _BackgroundWorker_BuildSourceNamespaceList.DoWork += _BackgroundWorker_BuildSourceNamespaceList_DoWork;
                _BackgroundWorker_BuildSourceNamespaceList.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Passes the worker itself rather than the field, so the build checks its own StopProcess
        /// even after the field points to a newer worker.
        /// </summary>
        private void _BackgroundWorker_BuildSourceNamespaceList_DoWork(object sender, DoWorkEventArgs e)
        {
            ExBackgroundWorker worker = sender as ExBackgroundWorker;
            BuildSourceNamespaces(ref worker);
        }

        /// <summary>
        /// Runs on the worker thread under LockBuildSourceNamespaceList. It follows the same
        /// counter, stop and publish pattern as the target tree build, but it reuses an existing
        /// console model instead of replacing it.
        /// </summary>
        public void BuildSourceNamespaces(ref ExBackgroundWorker exBackgroundWorker)
        {
            lock (LockBuildSourceNamespaceList)
            {
                if (_backgroundWorker_BuildSourceNamespaceList_Counter >= _mainWindow_VM.MaxConcurrentQueryConsoles)
                {
                    return;
                }

                _backgroundWorker_BuildSourceNamespaceList_Counter++;

                List<string> sourceNamespaces = new List<string>();

                if (A4MSourceNamespaceConsoleModel == null)
                {
                    A4MSourceNamespaceConsoleModel = new Model.A4MNamespaceConsoleModel();
                }

                // When Run returns false, the list stays empty. The loaded flag is still set
                // below, and the selection falls back to the default entry.
                if (A4MSourceNamespaceConsoleModel.Run())
                {
                    A4MSourceNamespaceConsoleModel.SetCacheTempRoot(SyviZaSettings_VM.Get().CacheFolder, SyviZaSettings_VM.Get().TempFolder);

                    Model.GetNamespaceArgs getNamespaceArgs = new Model.GetNamespaceArgs();
                    int exitCode = 0;
                    try
                    {
                        // Set from the worker thread. The normal end resets it to Arrow, but the
                        // stop return below does not.
                        SourceNamespacesCursor = Cursors.Wait;
                        getNamespaceArgs = A4MSourceNamespaceConsoleModel.GetNamespace(this.SessionSettings.SourceImapFullFileName.ToString());
                    }
                    catch (Tools.ExceptionEx ex)
                    {
                        exitCode = ex.ExitCode;
                    }

                    // A stopped worker returns after decrementing the counter, before the loaded
                    // flag is set and before the console is quit.
                    if (exBackgroundWorker.StopProcess)
                    {
                        _backgroundWorker_BuildSourceNamespaceList_Counter--;
                        return;
                    }

                    // On success, the localized default entry comes first, followed by every
                    // non-empty namespace. For example, results "A", "" and "B" give default, "A",
                    // "B". On failure, only the default is listed, so the picker is never empty.
                    if (exitCode == 0 && getNamespaceArgs != null)
                    {
                        sourceNamespaces.Add(App.Localized["strDefaultNamespace"] ?? "");
                        if (getNamespaceArgs.Result != null)
                        {
                            for (int i = 0; i < getNamespaceArgs.Result.Namespaces.Count; i++)
                            {
                                if (getNamespaceArgs.Result.Namespaces[i] != "")
                                    sourceNamespaces.Add(getNamespaceArgs.Result.Namespaces[i]);
                            }
                        }
                    }
                    else
                    {
                        // Show error list even if zero result.
                        sourceNamespaces.Add(App.Localized["strDefaultNamespace"] ?? "");
                    }
                }

                // Set even when Run or the query failed, so BuildSourceNamespaces() does not retry
                // until ResetSourceNamespaces clears it.
                IsSourceNamespacesLoaded = true;

                A4MSourceNamespaceConsoleModel?.Quit(true);
                A4MSourceNamespaceConsoleModel = null;

                try
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() =>
                    {
                        SourceNamespacesMessageForeground = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
                        SourceNamespacesMessage = "";
                        SourceNamespacesMessageVisibility = Visibility.Collapsed;
                        SourceNamespacesMessageZIndex = 0;
                    }));
                }
                catch (Exception)
                {
                }
                 
                // The field is always replaced. It gets the new list only if StopProcess was not
                // set in the meantime, for example by ResetSourceNamespaces, and an empty one
                // otherwise.
                _sourceNamespaces = new List<string>();

                // Update source namespace list.

                if (!exBackgroundWorker.StopProcess)
                {
                    _sourceNamespaces = sourceNamespaces;
                }

                // Restores the saved namespace when the new list contains it and otherwise falls
                // back to the default entry. This runs whether or not the list was published
                // above.
                if (sourceNamespaces.Contains(this.SessionSettings.DelayedSourceNamespace))
                {
                    this.SessionSettings.SourceNamespace = this.SessionSettings.DelayedSourceNamespace;
                }
                else
                {
                    this.SessionSettings.SourceNamespace = (App.Localized["strDefaultNamespace"] ?? "");
                }
                NotifyPropertyChanged("SourceNamespaces");
                this.SessionSettings.Notify_SourceNamespace();

                SourceNamespacesCursor = Cursors.Arrow;
                _backgroundWorker_BuildSourceNamespaceList_Counter--;
            }
        }

        /// <summary>
        /// Hides the loading message, optionally quits the console, flags the current worker to
        /// stop, and clears the list and loaded flag. The delayed namespace also goes back to the
        /// default, so the next build selects the default entry.
        /// </summary>
        public void ResetSourceNamespaces(bool killProcess)
        {
            SourceNamespacesMessageForeground = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
            SourceNamespacesMessage = "";
            SourceNamespacesMessageVisibility = Visibility.Collapsed;
            SourceNamespacesMessageZIndex = 0;

            // Quitting here does not take LockBuildSourceNamespaceList, so it can happen while a
            // build is inside its query.
            if (killProcess)
            {
                if (A4MSourceNamespaceConsoleModel != null)
                {
                    A4MSourceNamespaceConsoleModel.Quit(true);
                }

                A4MSourceNamespaceConsoleModel = null;
            }

            if (_BackgroundWorker_BuildSourceNamespaceList != null)
            {
                _BackgroundWorker_BuildSourceNamespaceList.StopProcess = true;
            }

            // Assigned through the setter so the cleared list is announced to the UI.
            SourceNamespaces = new List<string>();
            IsSourceNamespacesLoaded = false;
            this.SessionSettings.DelayedSourceNamespace = (App.Localized["strDefaultNamespace"] ?? "")   ;
        }

        public Cursor SourceNamespacesCursor
        {
            get { return _sourceNamespacesCursor; }
            set
            {
                if (_sourceNamespacesCursor != value)
                {
                    _sourceNamespacesCursor = value;
                    NotifyPropertyChanged("SourceNamespacesCursor");
                }
            }
        }

        public Brush SourceNamespacesMessageForeground
        {
            get { return _sourceNamespacesMessageForeground; }
            set
            {
                if (_sourceNamespacesMessageForeground != value)
                {
                    _sourceNamespacesMessageForeground = value;
                    NotifyPropertyChanged("SourceNamespacesMessageForeground");
                }
            }
        }

        public string SourceNamespacesMessage
        {
            get { return _sourceNamespacesMessage; }
            set
            {
                if (_sourceNamespacesMessage != value)
                {
                    _sourceNamespacesMessage = value;
                    NotifyPropertyChanged("SourceNamespacesMessage");
                }
            }
        }

        public Visibility SourceNamespacesMessageVisibility
        {
            get { return _sourceNamespacesMessageVisibility; }
            set
            {
                if (_sourceNamespacesMessageVisibility != value)
                {
                    _sourceNamespacesMessageVisibility = value;
                    NotifyPropertyChanged("SourceNamespacesMessageVisibility");
                }
            }
        }

        /// <summary>
        /// 1 while the loading message is shown and 0 once it is hidden, as set by
        /// BuildSourceNamespaces() and the worker.
        /// </summary>
        public int SourceNamespacesMessageZIndex
        {
            get { return _sourceNamespacesMessageZIndex; }
            set
            {
                if (_sourceNamespacesMessageZIndex != value)
                {
                    _sourceNamespacesMessageZIndex = value;
                    NotifyPropertyChanged("SourceNamespacesMessageZIndex");
                }
            }
        }

        //
        // Source MAPI profiles methods.
        //

        public List<string> SourceMapiProfiles
        {
            // As with SourceNamespaces, this notifies only when a new list instance is assigned.
            get => _sourceMapiProfiles;
            set
            {
                if (_sourceMapiProfiles != value)
                {
                    _sourceMapiProfiles = value;
                    NotifyPropertyChanged("SourceMapiProfiles");
                }
            }
        }

        /// <summary>
        /// Order matters here. The loaded flag is cleared so the build below does not return early.
        /// The reset keeps the current profile as the delayed one so it is reselected, and the
        /// build kills any console still loading.
        /// </summary>
        public void ReloadSourceMapiProfiles()
        {
            IsSourceMapiProfilesLoaded = false;
            
            Update_ReloadSourceMapiProfileLink();

            ResetSourceMapiProfiles(killProcess: false, mapiProfile: this.SessionSettings.SourceMapiProfile);
            BuildSourceMapiProfiles(killConsole: true);
        }

        /// <summary>
        /// Returns early when the list is loaded, or when it is loading and killConsole is false.
        /// When killConsole is true and a list is loading, the console is killed and the
        /// MAPI-format check is skipped, so the build proceeds for any format.
        /// </summary>
        public void BuildSourceMapiProfiles(bool killConsole = false)
        {
            if (IsSourceMapiProfilesLoaded)
                return;

            if (killConsole && IsSourceMapiProfileListLoading)
            {
                CloseSourceMapiProfileConsole(ClosingMode.Kill);
            }
            else if (IsSourceMapiProfileListLoading)
            {
                return;
            }
            else if(this.SessionSettings.SourceMailFormat != MailFormat.MAPI)
            {
                return;
            }

            // Only on the first build, the list is seeded with the default entry and the saved
            // profile, so the picker shows the saved choice before the query finishes.
            if (IsSourceMapiProfilesFirstLoading)
            {
                IsSourceMapiProfilesFirstLoading = false;
                InitSourceMapiProfiles(this.SessionSettings.DelayedSourceMapiProfile);
            }

            //****************************
            // Run background worker.
            //****************************

            Run_BackgroundWorker_BuildSourceMapiProfileList();
        }

        /// <summary>
        /// Same replacement pattern as the namespace worker. A busy old worker is flagged to stop
        /// and left to finish its query.
        /// </summary>
        public void Run_BackgroundWorker_BuildSourceMapiProfileList()
        {
            if (_BackgroundWorker_BuildSourceMapiProfileList is null)
            {
                _BackgroundWorker_BuildSourceMapiProfileList = new ExBackgroundWorker();
                _BackgroundWorker_BuildSourceMapiProfileList.DoWork += _BackgroundWorker_BuildSourceMapiProfileList_DoWork;
                _BackgroundWorker_BuildSourceMapiProfileList.RunWorkerAsync();
            }
            else
            {
                if (_BackgroundWorker_BuildSourceMapiProfileList.IsBusy) // Instruct current background worker to stop processing immediately.
                {
                    _BackgroundWorker_BuildSourceMapiProfileList.StopProcess = true;
                }
                _BackgroundWorker_BuildSourceMapiProfileList = new ExBackgroundWorker();
                _BackgroundWorker_BuildSourceMapiProfileList.DoWork += _BackgroundWorker_BuildSourceMapiProfileList_DoWork;
                _BackgroundWorker_BuildSourceMapiProfileList.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Passes the worker itself so its own StopProcess flag is read, not the field's newer
        /// worker.
        /// </summary>
        private void _BackgroundWorker_BuildSourceMapiProfileList_DoWork(object sender, DoWorkEventArgs e)
        {
            ExBackgroundWorker worker = sender as ExBackgroundWorker;
            BuildSourceMapiProfiles(ref worker);
        }

        /// <summary>
        /// Worker-side build. It follows the same counter and lock pattern as the namespace build,
        /// with an extra IsDeleted check after the console starts.
        /// </summary>
        public void BuildSourceMapiProfiles(ref ExBackgroundWorker exBackgroundWorker)
        {
            // Unlike the target tree, the Outlook flag here comes from SourceHasOutlookOption.
            bool isMAPI = MailFormatHelper.IsMapiFormat(_sessionSettings.SourceMailFormat, _sessionSettings.SourceHasOutlookOption);

            // Check if Outlook is installed.

            if (isMAPI && App.IsOutlookInstalled == false)
            {
                // Returns before the lock and counter. The loaded flag stays false, so a later
                // BuildSourceMapiProfiles call tries again.
                return;
            }
            else
            {
                lock (LockBuildSourceMapiProfileList)
                {
                    if (_backgroundWorker_BuildSourceMapiProfileList_Counter >= _mainWindow_VM.MaxConcurrentQueryConsoles)
                    {
                        return;
                    }

                    _backgroundWorker_BuildSourceMapiProfileList_Counter++;

                    List<string> sourceMapiProfiles = new List<string>();

                    if (A4MSourceMapiProfileConsoleModel == null)
                    {
                        A4MSourceMapiProfileConsoleModel = new Model.A4MMapiProfileConsoleModel();
                    }

                    if (A4MSourceMapiProfileConsoleModel.Run(isMAPI && App.IsOutlook64Installed))
                    {
                        // If the session was deleted while the console started, the console is
                        // quit and the build returns before the loaded flag and the lists are
                        // touched.
                        if (IsDeleted)
                        {
                            if (A4MSourceMapiProfileConsoleModel != null)
                            {
                                A4MSourceMapiProfileConsoleModel.Quit(true);
                            }

                            A4MSourceMapiProfileConsoleModel = null;
                            _backgroundWorker_BuildSourceMapiProfileList_Counter--;

                            return;
                        }

                        A4MSourceMapiProfileConsoleModel.SetCacheTempRoot(SyviZaSettings_VM.Get().CacheFolder, SyviZaSettings_VM.Get().TempFolder);

                        Model.GetMapiProfilesArgs getMapiProfilesArgs = new Model.GetMapiProfilesArgs();
                        int exitCode = 0;
                        try
                        {
                            SourceMapiProfilesCursor = Cursors.Wait;
                            getMapiProfilesArgs = A4MSourceMapiProfileConsoleModel.GetMapiProfiles();
                        }
                        catch (Tools.ExceptionEx ex)
                        {
                            exitCode = ex.ExitCode;
                        }

                        // Unlike the namespace build, a stopped worker here also quits the console
                        // and refreshes the reload link before returning.
                        if (exBackgroundWorker.StopProcess)
                        {
                            if (A4MSourceMapiProfileConsoleModel != null)
                            {
                                A4MSourceMapiProfileConsoleModel.Quit(true);
                            }

                            A4MSourceMapiProfileConsoleModel = null;

                            _backgroundWorker_BuildSourceMapiProfileList_Counter--;
                            Update_ReloadSourceMapiProfileLink();
                            return;
                        }

                        // On success, the list is the default entry followed by every non-empty
                        // profile name. On a failed query or a failed Run, it stays empty, with no
                        // default entry.
                        if (exitCode == 0 && getMapiProfilesArgs != null)
                        {
                            // Add the entry for the default MAPI profile.
                            sourceMapiProfiles.Add(App.Localized["strDefaultMapiProfile"] ?? "");
                            if (getMapiProfilesArgs.Result != null)
                            {
                                for (int i = 0; i < getMapiProfilesArgs.Result.Profiles.Count; i++)
                                {
                                    if (getMapiProfilesArgs.Result.Profiles[i] != "")
                                        sourceMapiProfiles.Add(getMapiProfilesArgs.Result.Profiles[i]);
                                }
                            }
                        }
                    }

                    // Set even after a failure, so the list is not queried again until
                    // ReloadSourceMapiProfiles or ResetSourceMapiProfiles clears it.
                    IsSourceMapiProfilesLoaded = true;

                    if (A4MSourceMapiProfileConsoleModel != null)
                    {
                        A4MSourceMapiProfileConsoleModel.Quit(true);
                    }

                    A4MSourceMapiProfileConsoleModel = null;

                    // Update source MAPI profile list.

                    _sourceMapiProfiles = new List<string>();

                    // Only a worker that was not stopped publishes its list. A stopped one leaves
                    // the field as a new empty list.
                    if (!exBackgroundWorker.StopProcess)
                    {
                        _sourceMapiProfiles = sourceMapiProfiles;
                    }

                    // Restores the delayed profile if the query returned it. Otherwise the
                    // selection becomes the default entry, which also happens when the list is
                    // empty.
                    if (sourceMapiProfiles.Contains(this.SessionSettings.DelayedSourceMapiProfile))
                    {
                        this.SessionSettings.SourceMapiProfile = this.SessionSettings.DelayedSourceMapiProfile;
                    }
                    else
                    {
                        this.SessionSettings.SourceMapiProfile = App.Localized["strDefaultMapiProfile"] ?? "";
                    }
                    NotifyPropertyChanged("SourceMapiProfiles");
                    this.SessionSettings.Notify_SourceMapiProfile();

                    SourceMapiProfilesCursor = Cursors.Arrow;

                    _backgroundWorker_BuildSourceMapiProfileList_Counter--;
                    // Called after the counter decrement, as on the stop path.
                    Update_ReloadSourceMapiProfileLink();
                }
            }
        }

        /// <summary>
        /// Seeds the picker without querying. The list is the default entry plus the given profile
        /// unless that profile is the default. For example, "Work" gives default, "Work", and the
        /// default gives one entry. The Add after the setter raises no further notification.
        /// </summary>
        public void InitSourceMapiProfiles(string mapiProfile)
        {
            SourceMapiProfiles = new List<string>()
            {
                App.Localized["strDefaultMapiProfile"] ?? ""
            };
            if (mapiProfile != (App.Localized["strDefaultMapiProfile"] ?? ""))
            {
                SourceMapiProfiles.Add(mapiProfile);
            }
            IsSourceMapiProfilesLoaded = false;
            this.SessionSettings.SourceMapiProfile = mapiProfile;
        }

        public void ResetSourceMapiProfiles(bool killProcess = false, string mapiProfile = null)
        {
            // This does not wait for a running build, which holds the lock for its whole query;
            // the flag set here is read by that build after its query returns.
            if (killProcess)
            {
                // Quits the console immediately without taking LockBuildSourceMapiProfileList.
                if (A4MSourceMapiProfileConsoleModel != null)
                {
                    A4MSourceMapiProfileConsoleModel.Quit(true);
                }

                A4MSourceMapiProfileConsoleModel = null;
            }

            // Instruct background worker to stop processing entire list and exit.
            if (_BackgroundWorker_BuildSourceMapiProfileList != null)
            {
                _BackgroundWorker_BuildSourceMapiProfileList.StopProcess = true;
            }

            IsSourceMapiProfilesLoaded = false;
            // The next build reselects this profile if the query returns it. A null argument means
            // the localized default.
            this.SessionSettings.DelayedSourceMapiProfile = mapiProfile ?? App.Localized["strDefaultMapiProfile"] ?? "";
        }

        public Cursor SourceMapiProfilesCursor
        {
            get => _sourceMapiProfilesCursor;
            set
            {
                if (_sourceMapiProfilesCursor != value)
                {
                    _sourceMapiProfilesCursor = value;
                    NotifyPropertyChanged("SourceMapiProfilesCursor");
                }
            }
        }

        //
        // Source MAPI stores methods.
        //

        public List<string> SourceMapiStores
        {
            // Notifies only when a new list instance is assigned.
            get => _sourceMapiStores;
            set
            {
                if (_sourceMapiStores != value)
                {
                    _sourceMapiStores = value;
                    NotifyPropertyChanged("SourceMapiStores");
                }
            }
        }

        /// <summary>
        /// Follows the same early-return rules as BuildSourceMapiProfiles. Unlike profiles, the
        /// list is reseeded from the delayed store on every build, not only the first.
        /// </summary>
        public void BuildSourceMapiStores(bool killConsole = false)
        {
            if (IsSourceMapiStoresLoaded)
                return;

            if (killConsole && IsSourceMapiStoreListLoading)
            {
                CloseSourceMapiStoreConsole(ClosingMode.Kill);
            }
            else if (IsSourceMapiStoreListLoading)
            {
                return;
            }
            else if (this.SessionSettings.SourceMailFormat != MailFormat.MAPI)
            {
                return;
            }

            InitSourceMapiStores(this.SessionSettings.DelayedSourceMapiStore);

            //****************************
            // Run background worker.
            //****************************

            Run_BackgroundWorker_BuildSourceMapiStoreList();
        }

        /// <summary>
        /// Same replacement pattern as the other workers. A busy old worker is flagged to stop and
        /// keeps running until its own check.
        /// </summary>
        public void Run_BackgroundWorker_BuildSourceMapiStoreList()
        {
            if (_BackgroundWorker_BuildSourceMapiStoreList is null)
            {
                _BackgroundWorker_BuildSourceMapiStoreList = new ExBackgroundWorker();
                _BackgroundWorker_BuildSourceMapiStoreList.DoWork += _BackgroundWorker_BuildSourceMapiStoreList_DoWork;
                _BackgroundWorker_BuildSourceMapiStoreList.RunWorkerAsync();
            }
            else
            {
                if (_BackgroundWorker_BuildSourceMapiStoreList.IsBusy) // Instruct current background worker to stop processing immediately.
                {
                    _BackgroundWorker_BuildSourceMapiStoreList.StopProcess = true;
                }
                _BackgroundWorker_BuildSourceMapiStoreList = new ExBackgroundWorker();
                _BackgroundWorker_BuildSourceMapiStoreList.DoWork += _BackgroundWorker_BuildSourceMapiStoreList_DoWork;
                _BackgroundWorker_BuildSourceMapiStoreList.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Passes the worker itself so the store build reads this worker's StopProcess flag.
        /// </summary>
        private void _BackgroundWorker_BuildSourceMapiStoreList_DoWork(object sender, DoWorkEventArgs e)
        {
            ExBackgroundWorker worker = sender as ExBackgroundWorker;
            BuildSourceMapiStores(ref worker);
        }
        #endregion // Public Methods
    }
}
