/*
 * Builds, resets and reloads the session's source mail folder tree, and resets the target tree.
 * _BuildSourceFolderTree runs on a background worker under a lock. It checks prerequisites, starts
 * a folder-tree console model and chooses a location and mailbox id for the source mail format. It
 * asks the console for a flat folder list and turns it into nested SourceFolderTree_VM nodes under
 * a synthetic root, then reapplies the saved folder filter and empty-folder visibility before
 * publishing SourceFolderTreeView. UI work is marshalled through Application.Current's Dispatcher.
 * Reset methods set StopProcess on the running worker, which the builder checks after the console
 * call and before publishing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using MVVM;
using SyviZa.Model;
using static SyviZa.ViewModel.GL;

namespace SyviZa.ViewModel
{
  public partial class Session
  {
    //=================================================
    // Building Source Tree
    private void _BuildSourceFolderTree(ref ExBackgroundWorker exBackgroundWorker)
    {
      // The lock serialises builds for this session, so a second worker waits for the first to
      // finish and then runs its own pass. A pass that starts while the app is closing returns at
      // once.
      lock (LockBuildSourceFolderTree)
      {
        if (App.CloseRequested)
        { return; }

        // Clearing ForceReloadFolderTree here means this pass consumes a forced reload.
        // HasSourceFolderTreeError is reset so the final visibility and label refresh runs unless
        // this pass records an error.
        ForceReloadFolderTree = false;
        HasSourceFolderTreeError = false;

        // MAPI-style sources need Outlook. Without it the message is shown on the UI thread and
        // the method returns, with no console started and no counter change. The catch also
        // returns, so a failing dispatcher call never lets the build continue.
        bool isMapiFormat = MailFormatHelper.IsMapiFormat(_sessionSettings.SourceMailFormat, _sessionSettings.SourceHasOutlookOption);
        if (isMapiFormat && !App.IsOutlookInstalled)
        {
#pragma warning disable VSTHRD001
          try
          {
            Application.Current?.Dispatcher.Invoke(() =>
            {
              HideSourceFolderTreeMessage();
              ShowSourceFolderTreeMessage("Unable to perform task because Outlook is not installed", true);
            });
            return;
          }
          catch
          {
            return;
          }
#pragma warning restore VSTHRD001
        }

        // Gmail without GoogleCredentials needs both a client id and a client secret. If either is
        // blank or whitespace, the build stops after showing the localized message.
        if (_sessionSettings.SourceMailFormat == MailFormat.Gmail && !SyviZaSettings_VM.Get().GoogleCredentials)
        {
          if (string.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientID) || string.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientSecret))
          {
#pragma warning disable VSTHRD001
            try
            {
              Application.Current?.Dispatcher.Invoke(() =>
              {
                HideSourceFolderTreeMessage();
                ShowSourceFolderTreeMessage(App.Localized["msgGoogleAPICredentialsMissing"] ?? "", true);
              });
              return;
            }
            catch
            {
              return;
            }
#pragma warning restore VSTHRD001
          }
        }

        // The counter caps concurrent folder-tree consoles at MaxConcurrentQueryConsoles. When the
        // cap is reached, or the worker cannot process or was stopped, the whole pass is skipped
        // with no message. Both exits below that follow the increment decrement it again.
        if (exBackgroundWorker.CanProcess && !exBackgroundWorker.StopProcess && _backgroundWorker_BuildSourceFolderTree_Counter < _mainWindow_VM.MaxConcurrentQueryConsoles)
        {
          _backgroundWorker_BuildSourceFolderTree_Counter++;

          List<FolderTree_VM> folderTreeView = new List<FolderTree_VM>();
          A4MSourceFolderTreeConsoleModel?.Quit(); // Just to clean-up files once
          A4MSourceFolderTreeConsoleModel = new A4MFolderTreeConsoleModel();
          FolderTree_VM A4MMailboxFolderTree_VM = null;
          // The flag passed to Run is true only for MAPI formats with 64-bit Outlook installed. If
          // Run returns false, no folders are requested, but the console is still killed or quit
          // below and an empty view is published.
          if (A4MSourceFolderTreeConsoleModel.Run(isMapiFormat && App.IsOutlook64Installed))
          {
            _ = A4MSourceFolderTreeConsoleModel.SetCacheTempRoot(SyviZaSettings_VM.Get().CacheFolder, SyviZaSettings_VM.Get().TempFolder);
            string sourceMailLocation = "";
            string sourceMailboxId = "";
            // Tab separates path segments in folder names returned by the console. It is the
            // separator for every format.
            string separator = "\t";
            if (SessionSettings.SourceMailFormat == MailFormat.IMAP)
            {
              sourceMailLocation = SessionSettings.SourceImapFullFileName;
              // For IMAP, the namespace becomes the mailbox id only when one is set and differs
              // from the localized default-namespace text; otherwise the id is empty.
              if (SessionSettings.SourceHasNamespace)
              {
                if (SessionSettings.SourceNamespace != (App.Localized["strDefaultNamespace"] ?? ""))
                {
                  sourceMailboxId = SessionSettings.SourceNamespace;
                }
                else
                {
                  sourceMailboxId = "";
                }
              }
              else
              {
                sourceMailboxId = "";
              }
            }
            else if (SessionSettings.SourceMailFormat == MailFormat.MAPI)
            {
              // For MAPI, the delayed profile and store are used when the direct ones are null.
              sourceMailLocation = SessionSettings.SourceMapiProfile ?? SessionSettings.DelayedSourceMapiProfile;
              sourceMailboxId = SessionSettings.SourceMapiStore ?? SessionSettings.DelayedSourceMapiStore;
            }
            else if (MailFormatHelper.NeedsOAuthTokenFile(SessionSettings.SourceMailFormat))
            {
              sourceMailLocation = SessionSettings.SourceOAuthTokenFullFileName;
              // For OAuth formats, Gmail always uses "me". Other OAuth formats use the delegate
              // address when it is enabled and not blank after trimming, and "me" otherwise.
              if (SessionSettings.SourceMailFormat == MailFormat.Gmail)
              {
                separator = "\t";
                sourceMailboxId = "me";
              }
              else
              {
                if (SessionSettings.SourceHasDelegateAddress && !string.IsNullOrEmpty(SessionSettings.SourceDelegateAddress.Trim()))
                {
                  sourceMailboxId = SessionSettings.SourceDelegateAddress;
                }
                else
                {
                  sourceMailboxId = "me";
                }
              }
            }
            else if (MailFormatHelper.IsPstFormat(SessionSettings.SourceMailFormat))
            {
              // For PST formats the password is passed in the mailbox id argument.
              sourceMailLocation = SessionSettings.SourceMailLocation;
              sourceMailboxId = SessionSettings.SourcePstPassword;
            }
            else
            {
              sourceMailLocation = SessionSettings.SourceMailLocation;
              sourceMailboxId = "";
            }
            // An empty location or "(None)" means no source is chosen, so only the tree message is
            // hidden and the tree stays empty.
            if (sourceMailLocation != "" && sourceMailLocation != "(None)")
            {
              // The loading-message timer starts before the blocking GetFolderTree call and is
              // stopped on both paths that follow it.
              _DispatcherTimer_ShowMessageLoadingFolderTree_Start();

              GetFolderTreeArgs FolderTreeArgs = new GetFolderTreeArgs();
              int exitCode = 0;
              try
              {
#pragma warning disable VSTHRD001
                SourceFolderTreeViewCursor = Cursors.Wait;
#pragma warning restore VSTHRD001
                if (A4MSourceFolderTreeConsoleModel == null)
                {
                  FolderTreeArgs = null;
                }
                else
                { 
                  string sourceMailFormat = "";
                  
                  // When an Outlook option exists for MSG or PST sources, Outlook is used only if
                  // the session asked for it and Outlook is installed. Otherwise installation
                  // alone decides.
                  if (_mainWindow_VM.IsMsgSourceOutlookOptionAvailable || _mainWindow_VM.IsPstSourceOutlookOptionAvailable)
                  {
                    sourceMailFormat = MailFormatHelper.ConvertMailFormatToConsoleMailFormat(SessionSettings.SourceMailFormat, SessionSettings.SourceHasOutlookOption && App.IsOutlookInstalled);
                  }
                  else
                  {
                    sourceMailFormat = MailFormatHelper.ConvertMailFormatToConsoleMailFormat(SessionSettings.SourceMailFormat, App.IsOutlookInstalled);
                  }
                  
                  // Both flags stay false unless the license is Enterprise or Investigator
                  // edition. In that case they copy IncludeHiddenFolders and IncludeUnpurgedFolder
                  // respectively.
                  bool isMultiDateBoundsEnterpriseFeature = false;
                  if (_mainWindow_VM.A4MLicense.IsEnterpriseEdition || _mainWindow_VM.A4MLicense.IsInvestigatorEdition)
                  {
                    isMultiDateBoundsEnterpriseFeature = SessionSettings.IncludeHiddenFolders;
                  }
                  bool isFolderLimiterEnterpriseFeature = false;
                  if (_mainWindow_VM.A4MLicense.IsEnterpriseEdition || _mainWindow_VM.A4MLicense.IsInvestigatorEdition)
                  {
                    isFolderLimiterEnterpriseFeature = SessionSettings.IncludeUnpurgedFolder;
                  }

                  FolderTreeArgs = A4MSourceFolderTreeConsoleModel.GetFolderTree(ProjectSettings_VM.Get().ProjectFolderPath, Name, sourceMailFormat, sourceMailLocation, sourceMailboxId, "source", SyviZaSettings_VM.Get().IncludeEmptyFolders, isMultiDateBoundsEnterpriseFeature, isFolderLimiterEnterpriseFeature, SyviZaSettings_VM.Get().PreserveSourcePst, SessionSettings.MapiOpenRemoteStore, SyviZaSettings_VM.Get().ProcessOnlyEmails);
                }
              }
              catch (Tools.ExceptionEx ex)
              {
                // Only Tools.ExceptionEx is caught here. Its exit code marks the failure, while
                // FolderTreeArgs keeps the empty instance created above.
                exitCode = ex.ExitCode;
              }

              // A stop requested during the console call discards the result. The cursor and
              // message are restored, the counter is decremented and the links refreshed, and the
              // method returns before any tree or filter work.
              if (exBackgroundWorker.StopProcess)
              {
                _DispatcherTimer_ShowMessageLoadingFolderTree_Stop();
#pragma warning disable VSTHRD001
                try
                {
                  Application.Current?.Dispatcher.Invoke(() =>
                  {
                    HideSourceFolderTreeMessage();
                  });
                }
                catch
                {
                }
                SourceFolderTreeViewCursor = Cursors.Arrow;
#pragma warning restore VSTHRD001
                _backgroundWorker_BuildSourceFolderTree_Counter--;
                Update_ExportSourceFolderTreeLink();
                Update_ReloadSourceFolderTreeLink();
                Update_ShowHideEmptyFoldersLink(true);
                return;
              }

              _DispatcherTimer_ShowMessageLoadingFolderTree_Stop();

              // Success needs a zero exit code and non-null args. A null Result after that means
              // the console reported an error through ErrorMsg.
              if (exitCode == 0 && FolderTreeArgs != null)
              {
                if (FolderTreeArgs.Result != null)
                {
#pragma warning disable VSTHRD001
                  try
                  {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                      HideSourceFolderTreeMessage();
                    });
                  }
                  catch
                  {
                  }
#pragma warning restore VSTHRD001
                  // folderStack holds the chain of FolderNode entries from the root down to the
                  // most recently added folder. Its bottom entry is always the root node, whose
                  // path is "Root".
                  Stack folderStack = new Stack();

                  //** MVVM Root Folder **
                  string folderName = "[ROOT]";
                  HasSpecialRoot = false;
                  int folderSize = 0;
                  // An empty folder list labels the root "[ROOT] (0)". Otherwise the root label
                  // shows a count only if a "[ROOT]" entry with a positive size arrives.
                  if (FolderTreeArgs.Result.Folders.Count == 0)
                  {
                    folderName += " (0)";
                  }

                  FolderTree_VM sourceFolderTree_VM = new SourceFolderTree_VM(this, "Root", folderName, 0, folderSize, true);

                  folderStack.Push(new FolderNode("Root", sourceFolderTree_VM));
                  folderTreeView.Add(sourceFolderTree_VM);
                  A4MMailboxFolderTree_VM = sourceFolderTree_VM;

                  //** MVVM Other Folders **
                  if (FolderTreeArgs.Result.Folders.Count > 0)
                  {
                    // Folders arrive as a flat list of full, tab-separated paths. folderCount
                    // advances only when a real folder or a "[ROOT]" entry is consumed. When a
                    // placeholder ancestor is created, the same entry is processed again with that
                    // placeholder as its parent.
                    for (int folderCount = 0; folderCount < FolderTreeArgs.Result.Folders.Count;)
                    {
                      string identification = ((FolderNode)folderStack.Peek()).Path;
                      // If the entry lies under the top of the stack, that node becomes the
                      // parent. Otherwise nodes are popped until the top is an ancestor of the
                      // entry or only the root is left.
                      if (FolderTreeArgs.Result.Folders[folderCount].Name.Contains(separator) && FolderTreeArgs.Result.Folders[folderCount].Name.StartsWith(identification + separator))
                      {
                        sourceFolderTree_VM = ((FolderNode)folderStack.Peek()).FolderTree_VM;
                      }
                      else
                      {
                        while (folderStack.Count > 1)
                        {
                          folderStack.Pop();

                          identification = ((FolderNode)folderStack.Peek()).Path;
                          sourceFolderTree_VM = ((FolderNode)folderStack.Peek()).FolderTree_VM;

                          if (folderStack.Count == 1 || FolderTreeArgs.Result.Folders[folderCount].Name.StartsWith(identification + separator))
                          {
                            break;
                          }
                        }
                      }

                      // For a non-root parent, its path length plus one skips the parent path and
                      // the tab, which leaves the relative name; under the root the full name is
                      // used. Example: parent "Inbox" (5 characters) and entry "Inbox\tWork\tA"
                      // give Substring(6) = "Work\tA".
                      int parentPathLengthPlusDriveSeparator = sourceFolderTree_VM.IsRoot ? -1 : sourceFolderTree_VM.Path.Length; // +1 sourceFolderTree_VM.Path is not ROOT
                      folderName = FolderTreeArgs.Result.Folders[folderCount].Name;
                      if (parentPathLengthPlusDriveSeparator > -1)
                      {
                        folderName = FolderTreeArgs.Result.Folders[folderCount].Name.Substring(parentPathLengthPlusDriveSeparator + 1);
                      }

                      // A relative name that still contains a tab means an intermediate folder is
                      // absent from the list. A placeholder with size 0 and a " (0)" label is
                      // created for the first segment and pushed. Example: under the root, "A\tB"
                      // creates placeholder "A". The next pass sees that "A\tB" starts with "A\t",
                      // so "B" becomes a real child of "A".
                      if (folderName.Contains(separator))
                      {
                        int indexOfDirectorySeparation = folderName.IndexOf(separator);
                        string folderDisplayName = folderName.Substring(0, indexOfDirectorySeparation);
                        string identificationPath = sourceFolderTree_VM.IsRoot ? folderDisplayName : (sourceFolderTree_VM.Path + separator + folderDisplayName); // Manage Folder Tree Node Selection

                        FolderTree_VM tempSourceFolderTree_VM = new SourceFolderTree_VM(this, identificationPath, folderDisplayName + " (0)", 0, 0, false);
                        sourceFolderTree_VM.Children.Add(tempSourceFolderTree_VM);
                        tempSourceFolderTree_VM.SetParentAndUpdateCumulativeSize(sourceFolderTree_VM);

                        folderStack.Push(new FolderNode(identificationPath, tempSourceFolderTree_VM));
                      }
                      else
                      {
                        string capacity = "";
                        // A "[ROOT]" entry never becomes a node and is never pushed. With a
                        // positive size it sets HasSpecialRoot, appends the size to the root label
                        // and adds it to the root's cumulative size.
                        if (FolderTreeArgs.Result.Folders[folderCount].Name == "[ROOT]")
                        {
                          if (FolderTreeArgs.Result.Folders[folderCount].Size > 0)
                          {
                            HasSpecialRoot = true;
                            A4MMailboxFolderTree_VM.Size = FolderTreeArgs.Result.Folders[folderCount].Size;
                            capacity = String.Format("{0:#,##0}", A4MMailboxFolderTree_VM.Size);
                            A4MMailboxFolderTree_VM.Name += " (" + capacity + ")";
                            A4MMailboxFolderTree_VM.UpdateRootCumulativeSize(FolderTreeArgs.Result.Folders[folderCount].Size);
                          }
                        }
                        else
                        {
                          // "#,##0" groups thousands, so 1234 gives "1,234" in a culture that uses
                          // commas. A size of -1 formats as "-1" and is shown as "(?)".
                          // LEFT_TO_RIGHT from GL is inserted before the count.
                          capacity = String.Format("{0:#,##0}", FolderTreeArgs.Result.Folders[folderCount].Size);
                          if (capacity == "-1")
                          {
                            folderName += LEFT_TO_RIGHT + " (?)";
                          }
                          else
                          {
                            folderName += LEFT_TO_RIGHT + " (" + capacity + ")";
                          }

                          // A real folder keeps its full console name as its path. The prefix
                          // checks above and the FilterFolderList comparison use that path. The
                          // node is pushed so later entries can nest under it.
                          FolderTree_VM tempFolderTree_VM = new SourceFolderTree_VM(this, FolderTreeArgs.Result.Folders[folderCount].Name, folderName, 0, FolderTreeArgs.Result.Folders[folderCount].Size, false);
                          sourceFolderTree_VM.Children.Add(tempFolderTree_VM);
                          tempFolderTree_VM.SetParentAndUpdateCumulativeSize(sourceFolderTree_VM);

                          folderStack.Push(new FolderNode(FolderTreeArgs.Result.Folders[folderCount].Name, tempFolderTree_VM));
                        }
                        folderCount++;
                      }
                    }
                  }

                  IsSourceFolderTreeLoaded = true;
                  // StopBuildSourceTree discards a finished build. The flag is reset and an empty
                  // list is stored, which also skips the filter step below.
                  if (StopBuildSourceTree)
                  {
                    StopBuildSourceTree = false;
                    folderTreeView = new List<FolderTree_VM>();
                    _sourceFolderTreeView = folderTreeView;
                  }
                  else
                  {
                    NotifyPropertyChanged("SourceFolderTreeView");
                  }
                }
                else
                {
                  // With a null Result, the tree counts as loaded but in error, so the final
                  // visibility and label refresh are skipped. The console's ErrorMsg is shown, or
                  // a localized default when it is empty.
                  IsSourceFolderTreeLoaded = true;
                  HasSourceFolderTreeError = true;
#pragma warning disable VSTHRD001
                  try
                  {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                      if (FolderTreeArgs.ErrorMsg != "")
                      {
                        ShowSourceFolderTreeMessage(FolderTreeArgs.ErrorMsg, true);
                      }
                      else
                      {
                        ShowSourceFolderTreeMessage(App.Localized["msgNoDescriptionError"] ?? "", true);
                      }
                    });
                  }
                  catch
                  {
                  }
#pragma warning restore VSTHRD001
                }
              }
              else
              {
                // A non-zero exit code or null args gives the generic localized error.
                IsSourceFolderTreeLoaded = true;
                HasSourceFolderTreeError = true;
#pragma warning disable VSTHRD001
                try
                {
                  Application.Current?.Dispatcher.Invoke(() =>
                  {
                    ShowSourceFolderTreeMessage(App.Localized["msgGetFolderTreeErrorOccured"] ?? "", true);
                  });
                }
                catch
                {
                }
#pragma warning restore VSTHRD001
              }
            }
            else
            {
#pragma warning disable VSTHRD001
              try
              {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                  HideSourceFolderTreeMessage();
                });
              }
              catch
              {
              }
#pragma warning restore VSTHRD001
            }
          }

          // Kill or Quit the A4M Console Folder Tree Process dues to segmentation fault in some environment
          if (this.SessionSettings.SourceMailFormat == MailFormat.MAPI)
          {
            A4MSourceFolderTreeConsoleModel?.Kill();
          }
          else
          {
            A4MSourceFolderTreeConsoleModel?.Quit();
          }

          if (folderTreeView.Count > 0)
          {
            // A FolderList of "skip", in any case, makes FilterFolderList a list of excluded
            // folders; otherwise it lists the folders to include.
            bool isExclusion = SessionSettings.FolderList.ToLower() == "skip";
            // Modification tracking is off while the saved filter is applied in code, so these
            // checks are not recorded as user changes. It is turned back on at the end of this
            // block.
            SessionSettings.CanChange_IsSourceFolderTreeModified_Flag = false;
            // The root is checked when its path is in the list for an include list, or missing
            // from it for an exclusion list.
            if (SessionSettings.FilterFolderList.Any(p => string.Equals(p, folderTreeView[0].Path, StringComparison.OrdinalIgnoreCase)))
            {
              folderTreeView[0].SetIsChecked(!isExclusion, false, false, true);
            }
            else
            {
              folderTreeView[0].SetIsChecked(isExclusion, false, false, true);
            }
            ManageFolderTree.CheckFolderTreeItems(folderTreeView[0], SessionSettings.FilterFolderList, isExclusion);

            int checkedFolders = 0;
            int uncheckedFolders = 0;
            ManageFolderTree.CountCheckedFolderTreeItems(folderTreeView[0], ref checkedFolders, ref uncheckedFolders);
            // When no folder is left unchecked, every item and the root are checked. With a
            // special root, this happens only when the root itself is still unchecked.
            if (uncheckedFolders == 0)
            {
              if (HasSpecialRoot)
              {
                if (folderTreeView[0].IsChecked == false)
                {
                  ManageFolderTree.CheckAllFolderTreeItems(folderTreeView[0]);
                }
              }
              else
              {
                ManageFolderTree.CheckAllFolderTreeItems(folderTreeView[0]);
              }

              if (HasSpecialRoot)
              {
                if (folderTreeView[0].IsChecked == false)
                {
                  A4MMailboxFolderTree_VM.SetIsChecked(true, false, false, true);
                }
              }
              else
              {
                A4MMailboxFolderTree_VM.SetIsChecked(true, false, false, true);
              }
            }

            // CounterHiddenEmptyFolderTreeItems is accumulated by reference while nodes are hidden
            // or shown.
            ManageFolderTree.SetVisibilityInFolderTree(folderTreeView[0], HideEmptyFolders, ref CounterHiddenEmptyFolderTreeItems);

            SessionSettings.CanChange_IsSourceFolderTreeModified_Flag = true;
          }

          // When the worker was stopped, the published view is empty, so this pass does not put
          // back a tree after a reset.
          _sourceFolderTreeView = new List<FolderTree_VM>();
          if (!exBackgroundWorker.StopProcess)
          {
            _sourceFolderTreeView = folderTreeView;
          }
          NotifyPropertyChanged("SourceFolderTreeView");

          SessionSettings.Notify_FilterIsOnText();

#pragma warning disable VSTHRD001
          SourceFolderTreeViewCursor = Cursors.Arrow;
#pragma warning restore VSTHRD001

          // Matches the increment above on the normal exit path.
          _backgroundWorker_BuildSourceFolderTree_Counter--;

          Update_ExportSourceFolderTreeLink();
          Update_ReloadSourceFolderTreeLink();
          Update_ShowHideEmptyFoldersLink();

          // SetVisibilityInFolderTree recounts hidden folders from zero and refreshes the label,
          // but only when this pass recorded no error.
          if (!HasSourceFolderTreeError)
          {
            SetVisibilityInFolderTree();
            UpdateSelectedFoldersLabel();
          }
        }
      }
    }
    
    public void ClearSourceFolderTree(bool backgroundQuit = false, bool resetFilterFolderList = false)
    {
      SelectedFoldersLabel = "";
      // The session ini is saved only when the tree was modified or a filter reset is requested.
      // The folder list is then read back so that FilterFolderList matches the file before the
      // tree is reset.
      if (SessionSettings.IsSourceFolderTreeModified || resetFilterFolderList)
      {
        SaveSessionIniFile(true, resetFilterFolderList);
      }
      SessionSettings.ReadFolderListFromSessionIniFile();
      Update_ShowHideEmptyFoldersLink(false);
      ResetSourceFolderTree(backgroundQuit);
    }
    
    public void ReloadSourceFolderTree(bool backgroundQuit = false)
    {
      // After clearing, IsSourceFolderTreeLoaded is false, so the early-exit check in
      // BuildSourceFolderTree lets this rebuild run.
      ClearSourceFolderTree(backgroundQuit);
      IsSourceFolderTreeLoaded = false;
      Update_ExportSourceFolderTreeLink();
      Update_ReloadSourceFolderTreeLink();
      Update_ShowHideEmptyFoldersLink();
      BuildSourceFolderTree();
    }
    
    public void ReloadSourceFolderTree_V()
    {
      // Resets the saved filter list and kills or quits the console. The tree is rebuilt only when
      // IsChecked_SelectInFolderTree is set.
      ClearSourceFolderTree(true, true);
      ResetSourceFolderTree();
      if (SessionSettings.IsChecked_SelectInFolderTree)
      {
        BuildSourceFolderTree();
      }
    }

    public void ShowSelectedFoldersLabel(bool show)
    {
#pragma warning disable VSTHRD001
      try
      { 
        // Runs on the UI thread; any failure, including the dispatcher being unavailable, is
        // swallowed.
        Application.Current?.Dispatcher.Invoke(() => { _mainWindow_VM.SessionSettingsPage.ShowSelectedFoldersLabel(show); });
      }
      catch
      {
      }
#pragma warning restore VSTHRD001
    }

    //=====================
    // Show Hide Empty Folders
    public void ShowHideEmptyFolders(bool? hideEmptyFolders = null)
    {
      if (SourceFolderTreeView.Count > 0)
      {
        // A null argument toggles the current setting; a value sets it. Nothing changes while the
        // tree is empty. The label names the opposite action to the current state.
        HideEmptyFolders = hideEmptyFolders ?? (HideEmptyFolders == false);
        SetVisibilityInFolderTree();
        ShowHideEmptyFoldersLabel = HideEmptyFolders ? "Show empty folders" : "Hide empty folders";
      }
    }

    public void SetVisibilityInFolderTree()
    {
      // The counter is zeroed because SetVisibilityInFolderTree adds to it by reference. The label
      // is refreshed even when the tree is empty.
      CounterHiddenEmptyFolderTreeItems = 0;
      if (SourceFolderTreeView.Count > 0)
      {
        ManageFolderTree.SetVisibilityInFolderTree(SourceFolderTreeView[0], HideEmptyFolders, ref CounterHiddenEmptyFolderTreeItems);
      }
      UpdateSelectedFoldersLabel();
    }
    
    // Note: Below specific names need to correspond to the bindings specified in xaml
    public string ShowHideEmptyFoldersLabel
    {
      get { return _showHideEmptyFoldersLabel; }
      set
      {
        // The setter raises a change notification only when the value actually differs.
        if (_showHideEmptyFoldersLabel != value)
        {
          _showHideEmptyFoldersLabel = value;
          NotifyPropertyChanged("ShowHideEmptyFoldersLabel");
        }
      }
    }
    public string SelectedFoldersLabel
    {
      get { return _selectedFoldersLabel; }
      set
      {
        if (_selectedFoldersLabel != value)
        {
          _selectedFoldersLabel = value;
          NotifyPropertyChanged("SelectedFoldersLabel");
        }
      }
    }

    //=================================================
    // Building Folder Tree
    public void BuildSourceFolderTree()
    {
      // Skips the build when the tree is already loaded and no reload is forced, or when
      // CheckIfFolderTreeCanBeLoaded returns false.
      if ((IsSourceFolderTreeLoaded && ForceReloadFolderTree == false) || !CheckIfFolderTreeCanBeLoaded())
      { return; }

      Run_BackgroundWorker_BuildSourceFolderTree();
      _mainWindow_VM.ResetCursor();
    }
    
    public void ResetSourceFolderTree(bool backgroundQuit = false)
    {
      ShowSelectedFoldersLabel(false);
      HideSourceFolderTreeMessage();

      // When backgroundQuit is set, MAPI and Gmail consoles are killed and other formats quit. The
      // console reference is kept.
      if (backgroundQuit && A4MSourceFolderTreeConsoleModel != null)
      {
        if (this.SessionSettings.SourceMailFormat == MailFormat.MAPI || this.SessionSettings.SourceMailFormat == MailFormat.Gmail)
        {
          A4MSourceFolderTreeConsoleModel.Kill();
        }
        else
        {
          A4MSourceFolderTreeConsoleModel.Quit();
        }
      }

      // StopProcess is what the builder checks after its console call and before publishing its
      // tree.
      if (_BackgroundWorker_BuildSourceFolderTree != null)
      {
        _BackgroundWorker_BuildSourceFolderTree.StopProcess = true;
      }
      _sourceFolderTreeView = new List<FolderTree_VM>();

      // The tree is marked unloaded, so the next BuildSourceFolderTree call runs.
      IsSourceFolderTreeLoaded = false;
      NotifyPropertyChanged("SourceFolderTreeView");
    }

    public Cursor SourceFolderTreeViewCursor
    {
      get { return _sourceFolderTreeViewCursor; }
      set
      {
        // Only an actual cursor change raises the notification.
        if (_sourceFolderTreeViewCursor != value)
        {
          _sourceFolderTreeViewCursor = value;
          NotifyPropertyChanged("SourceFolderTreeViewCursor");
        }
      }
    }

    public void ResetTargetFolderTree(bool killProcess = false)
    {
      HideTargetFolderTreeMessage();

      // The target console is quit and dropped only when killProcess is set. The worker is always
      // told to stop and the view is cleared.
      if (killProcess && A4MTargetFolderTreeConsoleModel != null)
      {
        A4MTargetFolderTreeConsoleModel.Quit();
        A4MTargetFolderTreeConsoleModel = null;
      }

      if (_BackgroundWorker_BuildTargetFolderTree != null)
      {
        _BackgroundWorker_BuildTargetFolderTree.StopProcess = true;
      }
      _targetFolderTreeView = new List<FolderTree_VM>();
      NotifyPropertyChanged("TargetFolderTreeView");
    }

    public Cursor TargetFolderTreeViewCursor
    {
      get { return _targetFolderTreeViewCursor; }
      set
      {
        // Notifies the binding only when the cursor actually changes.
        if (_targetFolderTreeViewCursor != value)
        {
          _targetFolderTreeViewCursor = value;
          NotifyPropertyChanged("TargetFolderTreeViewCursor");
        }
      }
    }

  }
}
