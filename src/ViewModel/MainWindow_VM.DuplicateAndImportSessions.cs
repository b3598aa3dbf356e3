/*
 * Expands the selected session into one session per file or subfolder matched by a wildcard in its
 * source location, makes a single copy of it otherwise, and imports settings files as new
 * sessions. In the wildcard case, the first match reuses the selected session and every later
 * match becomes a duplicate inserted after it, with the first "*" in the session name and target
 * paths replaced by the match's name. When no wildcard case applies, or an exception is thrown
 * before that loop ends, one plain copy is made instead. New sessions are added through
 * InsertSession, which hooks up session events and moves SelectedSessionIndex onto the new entry.
 * The console model supplies a session UID for each new session, and the project ini file is saved
 * once after the sessions are added.
 */
using System;
using System.Linq;
using SyviZa.Interfaces;

namespace SyviZa.ViewModel
{
    public partial class MainWindow_VM : MVVM.Base_VM, INavigatorObserver
    {
        #region Methods

        /// <summary>
        /// Duplicates SelectedSession, choosing between two outcomes. If the source is a wildcard
        /// pattern the format accepts and at least one entry matches, the session is expanded per
        /// match. Otherwise a single copy is made in the fallback block near the end. Only the "no
        /// match" branches return early.
        /// </summary>
        private void _DuplicateSelectedSession()
        {
            // With no selected session the method does nothing, and the busy flag is never raised.
            if (SelectedSession != null)
            {
                // Raised for the whole run. It is lowered on the normal path at the end and before
                // the early returns for "no match".
                _isDuplicatingProcessRunning = true;

                // Set to true once a wildcard expansion has finished its loop. It keeps the
                // single-copy fallback below from also running.
                bool sessionAlreadyDuplicated = false;

                string sessionUID = ""; // It must be empty for new sessions, because the console checks if SessionUID is empty or not

                // One console model instance is fetched up front and reused for every UID request
                // in this run.
                var model = Model.A4MQueryConsoleModel.Get(false);

                try
                {
                    // Both values are read before any loop renames the session. Each substitution
                    // therefore starts from the original pattern rather than from a name already
                    // substituted for an earlier match.
                    var nameHasWildcard = SelectedSession.Name.Contains("*");
                    // The selected session's Name is overwritten on the first iteration, so this
                    // local copy is the only place the original name with its "*" survives.
                    var sessionName = SelectedSession.Name;

                    // Duplicate session file used as source
                    if (MailFormatHelper.IsPstFormat(SelectedSession.SessionSettings.SourceMailFormat))
                    {
                        // An empty or whitespace-only source location skips expansion, which leads
                        // to the single-copy fallback.
                        if (!string.IsNullOrWhiteSpace(SelectedSession.SessionSettings.SourceMailLocation))
                        {
                            // Declared outside the target-format branches because both the PST and
                            // non-PST loops below assign them before use.
                            bool targetPstFileHasWildcard, targetMailLocationHasWildcard;
                            System.Text.RegularExpressions.Regex replaceAsteriskWithFirstMatch;

                            // Example: "C:\mail\Box*.pst" splits into the directory "C:\mail" and
                            // the pattern "Box*.pst".
                            var sourceMailLocation = SelectedSession.SessionSettings.SourceMailLocation;

                            // Path.GetDirectoryName returns null for a root path, so the whole
                            // location is then used as the directory to search.
                            var directoryName = System.IO.Path.GetDirectoryName(sourceMailLocation) ?? sourceMailLocation;
                            var fileName = System.IO.Path.GetFileName(sourceMailLocation) ?? string.Empty;

                            // A dot in the last segment marks it as a file name. In this PST
                            // branch, a location without a dot does nothing here and ends in the
                            // single-copy fallback.
                            if (fileName.Contains("."))
                            {
                                // Either "?" or "*" triggers enumeration. Only "*" is substituted
                                // later in the name and targets, so a source pattern that uses
                                // only "?" still yields one session per file.
                                bool sourceMailLocationHasWildcard = fileName.Contains("?") || fileName.Contains("*");

                                // A plain file path without wildcards also ends in the single-copy
                                // fallback.
                                if (sourceMailLocationHasWildcard)
                                {
                                    var directoryInfo = new System.IO.DirectoryInfo(directoryName);
                                    // GetFiles treats fileName as a search pattern within that one
                                    // directory, without subdirectories. The loops below handle
                                    // the matches in the order this array returns them.
                                    var fileInfo = directoryInfo.GetFiles(fileName);

                                    // An empty match list goes to the warning and early return in
                                    // the else branch.
                                    if (fileInfo.Length > 0)
                                    {
                                        int processedFilesCount = 0;

                                        string processingProgressMessage = "Duplicating session  (";

                                        // The standard menu stays disabled for the whole loop and
                                        // is re-enabled after it or in the catch block.
                                        MainWindow.mnuStandard.IsEnabled = false;
                                        // The progress panel appears only when the match count
                                        // reaches the App threshold. Below it, the loop runs
                                        // without progress updates.
                                        ShowProcessingProgressBar = fileInfo.Length >= App.MinSessionsToShowDuplicatingProgressBar;

                                        if (ShowProcessingProgressBar)
                                        {
                                            // Z-index 1 raises the progress panel; the teardown
                                            // after the loop sets it back to -1.
                                            ProcessingProgressPanelZIndex = 1;
                                        }

                                        // True only for the first match, which reuses the selected
                                        // session instead of creating a duplicate.
                                        bool currentSession = true;

                                        WaitCursor();

                                        var targetMailFormat = SelectedSession.SessionSettings.TargetMailFormat;

                                        // With a PST target, both TargetPstFile and
                                        // TargetMailLocation take part in "*" substitution. The
                                        // else branch substitutes only TargetMailLocation.
                                        if (MailFormatHelper.IsPstFormat(targetMailFormat))
                                        {
                                            // Captured before the loop for the same reason as
                                            // sessionName: the first iteration overwrites these
                                            // settings on the selected session.
                                            var targetPstFile = SelectedSession.SessionSettings.TargetPstFile;
                                            targetPstFileHasWildcard = targetPstFile.Contains("*");

                                            var targetMailLocation = SelectedSession.SessionSettings.TargetMailLocation;
                                            targetMailLocationHasWildcard = targetMailLocation.Contains("*");

                                            string replacement;
                                            // Regex.Escape turns "*" into a literal match.
                                            // Combined with Replace's count argument of 1, only
                                            // the first asterisk in each string is replaced.
                                            replaceAsteriskWithFirstMatch = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("*"));

                                            foreach (var f in fileInfo)
                                            {
                                                if (ShowProcessingProgressBar)
                                                {
                                                    // Pre-increment counts this file before dividing.
                                                    // Example with 3 files: 1*100.0/3 = 33.33 gives 33,
                                                    // then 66.67 gives 67, then 100.
                                                    var percentage = ++processedFilesCount * 100.0 / fileInfo.Length;

                                                    // Math.Round uses banker's rounding by default, so
                                                    // with 8 files the first step 12.5 shows as 12%.
                                                    ProcessingProgressMessage = processingProgressMessage + Math.Round(percentage) + "%)";
                                                    ProcessingProgress = (int)Math.Round(percentage);
                                                }

                                                // A UID is requested for every match. If the console
                                                // does not run or returns a nonzero error code,
                                                // sessionUID keeps its previous value, which is
                                                // empty until a request succeeds.
                                                if (model.Run())
                                                {
                                                    var result = model.GetSessionUID();
                                                    if (result.ErrorCode == 0)
                                                    {
                                                        sessionUID = result.Result;
                                                    }
                                                }

                                                // The file name without extension is what replaces
                                                // the "*". Example: "C:\mail\Box_A.pst" gives
                                                // "Box_A".
                                                replacement = System.IO.Path.GetFileNameWithoutExtension(f.FullName);

                                                if (currentSession) // Reuse the selected session: only reset the source and target paths
                                                {
                                                    currentSession = false;

                                                    // The reused session now points at the first matched
                                                    // file instead of the pattern.
                                                    SelectedSession.SessionSettings.SourceMailLocation = f.FullName;

                                                    // Example: name "Job *" with replacement "Box_A"
                                                    // becomes "Job Box_A". A name "Job * *" becomes "Job
                                                    // Box_A *", because only the first asterisk is
                                                    // replaced.
                                                    if (nameHasWildcard) SelectedSession.Name = replaceAsteriskWithFirstMatch.Replace(sessionName, replacement, 1);
                                                    if (targetPstFileHasWildcard) SelectedSession.SessionSettings.TargetPstFile = replaceAsteriskWithFirstMatch.Replace(targetPstFile, replacement, 1);
                                                    if (targetMailLocationHasWildcard) SelectedSession.SessionSettings.TargetMailLocation = replaceAsteriskWithFirstMatch.Replace(targetMailLocation, replacement, 1);

                                                    // A session set to process selected folders only is
                                                    // switched to process all folders, and its stored
                                                    // source folder tree is cleared.
                                                    if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
                                                    {
                                                        SelectedSession.SessionSettings.IsChecked_SelectInFolderTree = false;
                                                        SelectedSession.SessionSettings.IsChecked_ProcessAllFolders = true;
                                                        SelectedSession.ClearSourceFolderTree();
                                                    }

                                                    // Inside this branch sourceMailLocationHasWildcard
                                                    // is always true, so every expanded session is
                                                    // flagged to reload its folder tree.
                                                    SelectedSession.ForceReloadFolderTree = sourceMailLocationHasWildcard;
                                                    // Each session writes its own settings ini file. The
                                                    // project ini file is saved only once, after the
                                                    // loop.
                                                    SelectedSession.SaveSessionIniFile();
                                                }
                                                else // Duplicate selected session to reuse it and then only reset the source and target paths; this decreases the impact on performance of settings serialization
                                                {
                                                    // The duplicate first gets the next free session
                                                    // name, which the wildcard substitution on the
                                                    // following lines may replace. It also gets the UID
                                                    // fetched on this iteration.
                                                    var newSession = SelectedSession.Duplicate(GetNextSessionName(ProjectSettings_VM.Get().ProjectFolderPath), sessionUID);
                                                    // Every duplicate points at its own matched file
                                                    // rather than the pattern.
                                                    newSession.SessionSettings.SourceMailLocation = f.FullName;

                                                    if (nameHasWildcard) newSession.Name = replaceAsteriskWithFirstMatch.Replace(sessionName, replacement, 1);
                                                    if (targetPstFileHasWildcard) newSession.SessionSettings.TargetPstFile = replaceAsteriskWithFirstMatch.Replace(targetPstFile, replacement, 1);
                                                    if (targetMailLocationHasWildcard) newSession.SessionSettings.TargetMailLocation = replaceAsteriskWithFirstMatch.Replace(targetMailLocation, replacement, 1);

                                                    // InsertSession moves SelectedSessionIndex to the
                                                    // inserted position, so each later duplicate lands
                                                    // right after the previous one. Example: selected at
                                                    // 4, the second match goes to 5 and the third to 6,
                                                    // which keeps the match order in the list.
                                                    InsertSession(SelectedSessionIndex + 1, newSession);

                                                    if (newSession.SessionSettings.IsChecked_SelectInFolderTree)
                                                    {
                                                        newSession.SessionSettings.IsChecked_SelectInFolderTree = false;
                                                        newSession.SessionSettings.IsChecked_ProcessAllFolders = true;
                                                        SelectedSession.ClearSourceFolderTree();
                                                    }

                                                    // Always true here, as for the reused session.
                                                    newSession.ForceReloadFolderTree = sourceMailLocationHasWildcard;
                                                    newSession.SaveSessionIniFile();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Non-PST target: TargetPstFile is left unchanged and
                                            // only TargetMailLocation gets the "*" substitution.
                                            // The rest of this loop matches the PST loop above.
                                            var targetMailLocation = SelectedSession.SessionSettings.TargetMailLocation;
                                            targetMailLocationHasWildcard = targetMailLocation.Contains("*");

                                            string replacement;
                                            replaceAsteriskWithFirstMatch = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("*"));

                                            foreach (var f in fileInfo)
                                            {
                                                if (ShowProcessingProgressBar)
                                                {
                                                    // Same progress arithmetic as in the PST loop: the
                                                    // counter is advanced before dividing by the match
                                                    // count.
                                                    var percentage = ++processedFilesCount * 100.0 / fileInfo.Length;

                                                    ProcessingProgressMessage = processingProgressMessage + Math.Round(percentage) + "%)";
                                                    ProcessingProgress = (int)Math.Round(percentage);
                                                }

                                                // UID request with the same fallback: the previous
                                                // value is kept when the console fails.
                                                if (model.Run())
                                                {
                                                    var result = model.GetSessionUID();
                                                    if (result.ErrorCode == 0)
                                                    {
                                                        sessionUID = result.Result;
                                                    }
                                                }

                                                // Same replacement rule as above: the file name
                                                // without its extension.
                                                replacement = System.IO.Path.GetFileNameWithoutExtension(f.FullName);

                                                if (currentSession) // Reuse the selected session: only reset the source and target paths
                                                {
                                                    currentSession = false;

                                                    // The selected session is reused for the first file;
                                                    // its name and target location are substituted from
                                                    // the saved originals.
                                                    SelectedSession.SessionSettings.SourceMailLocation = f.FullName;

                                                    if (nameHasWildcard) SelectedSession.Name = replaceAsteriskWithFirstMatch.Replace(sessionName, replacement, 1);
                                                    if (targetMailLocationHasWildcard) SelectedSession.SessionSettings.TargetMailLocation = replaceAsteriskWithFirstMatch.Replace(targetMailLocation, replacement, 1);

                                                    if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
                                                    {
                                                        SelectedSession.SessionSettings.IsChecked_SelectInFolderTree = false;
                                                        SelectedSession.SessionSettings.IsChecked_ProcessAllFolders = true;
                                                        SelectedSession.ClearSourceFolderTree();
                                                    }

                                                    SelectedSession.ForceReloadFolderTree = sourceMailLocationHasWildcard;
                                                    SelectedSession.SaveSessionIniFile();
                                                }
                                                else // Duplicate selected session to reuse it and then only reset the source and target paths; this decreases the impact on performance of settings serialization
                                                {
                                                    // Later files become duplicates, named first by
                                                    // GetNextSessionName and then possibly by the
                                                    // wildcard substitution.
                                                    var newSession = SelectedSession.Duplicate(GetNextSessionName(ProjectSettings_VM.Get().ProjectFolderPath), sessionUID);
                                                    newSession.SessionSettings.SourceMailLocation = f.FullName;

                                                    if (nameHasWildcard) newSession.Name = replaceAsteriskWithFirstMatch.Replace(sessionName, replacement, 1);
                                                    if (targetMailLocationHasWildcard) newSession.SessionSettings.TargetMailLocation = replaceAsteriskWithFirstMatch.Replace(targetMailLocation, replacement, 1);

                                                    // Inserted after the current index, which
                                                    // InsertSession then moves forward.
                                                    InsertSession(SelectedSessionIndex + 1, newSession);

                                                    if (newSession.SessionSettings.IsChecked_SelectInFolderTree)
                                                    {
                                                        newSession.SessionSettings.IsChecked_SelectInFolderTree = false;
                                                        newSession.SessionSettings.IsChecked_ProcessAllFolders = true;
                                                        SelectedSession.ClearSourceFolderTree();
                                                    }

                                                    // Always true inside this wildcard branch.
                                                    newSession.ForceReloadFolderTree = sourceMailLocationHasWildcard;
                                                    newSession.SaveSessionIniFile();
                                                }
                                            }
                                        }

                                        // Teardown after a completed loop: the message is cleared,
                                        // the panel hidden and the menu re-enabled.
                                        ProcessingProgressMessage = "";
                                        ProcessingProgressPanelZIndex = -1;
                                        MainWindow.mnuStandard.IsEnabled = true;

                                        // From here on the fallback single copy is suppressed,
                                        // even if a later line throws into the catch block.
                                        sessionAlreadyDuplicated = true;

                                        // One project save covers every session added or changed
                                        // by the loop. A failure only shows a localized error, and
                                        // the sessions stay in the list.
                                        if (!Project.SaveProjectIniFile())
                                        {
                                            MainWindow.ShowMessage(App.Localized["msgProjectCannotBeSaved_FixAndTry"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error);
                                        }

                                        // Restores the cursor set by WaitCursor before the loop.
                                        ResetCursor();
                                    }
                                    else
                                    {
                                        // This returns before UpdateUI_SessionsItems, so the busy
                                        // flag is lowered here instead of at the end of the method.
                                        MainWindow.ShowMessage("No file matches your search pattern.", App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning);
                                        // The menu was not disabled and the cursor not changed on
                                        // this path, so only the busy flag needs restoring.
                                        _isDuplicatingProcessRunning = false;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    else if (MailFormatHelper.AcceptsDuplicatePattern(SelectedSession.SessionSettings.SourceMailFormat))
                    {
                        // Formats other than PST that accept a duplicate pattern are handled here.
                        // They support file patterns, subfolder patterns or both.
                        if (!string.IsNullOrWhiteSpace(SelectedSession.SessionSettings.SourceMailLocation))
                        {
                            var sourceMailLocation = SelectedSession.SessionSettings.SourceMailLocation;

                            // Same split as in the PST branch, with the same fallback to the whole
                            // location when no directory part is returned.
                            var directoryName = System.IO.Path.GetDirectoryName(sourceMailLocation) ?? sourceMailLocation;
                            var fileName = System.IO.Path.GetFileName(sourceMailLocation) ?? string.Empty;

                            // A dot in the last segment means a file pattern. Without one, the
                            // segment is treated as a folder name in the subfolder branch further
                            // down.
                            if (fileName.Contains("."))
                            {
                                // Only formats that accept the plain or extended file pattern are
                                // expanded per file. Any other format falls through to the single
                                // copy.
                                if (MailFormatHelper.AcceptsDuplicatePatternForFiles(SelectedSession.SessionSettings.SourceMailFormat) || MailFormatHelper.AcceptsExtendedDuplicatePatternForFiles(SelectedSession.SessionSettings.SourceMailFormat))
                                {
                                    // Either wildcard character triggers enumeration, although
                                    // only "*" is substituted in the name and targets.
                                    bool sourceMailLocationHasWildcard = fileName.Contains("?") || fileName.Contains("*");

                                    if (sourceMailLocationHasWildcard)
                                    {
                                        var directoryInfo = new System.IO.DirectoryInfo(directoryName);
                                        // Matches come only from the one directory, without
                                        // recursion.
                                        var fileInfo = directoryInfo.GetFiles(fileName);

                                        // An empty result leads to the warning and early return
                                        // below.
                                        if (fileInfo.Length > 0)
                                        {
                                            int processedFilesCount = 0;

                                            string processingProgressMessage = "Duplicating session  (";

                                            // The menu is disabled for the duration of the loop.
                                            MainWindow.mnuStandard.IsEnabled = false;
                                            // The same threshold as in the PST branch decides
                                            // whether progress is shown.
                                            ShowProcessingProgressBar = fileInfo.Length >= App.MinSessionsToShowDuplicatingProgressBar;

                                            if (ShowProcessingProgressBar)
                                            {
                                                ProcessingProgressPanelZIndex = 1;
                                            }

                                            // Marks the first match, which reuses the selected
                                            // session.
                                            bool currentSession = true;

                                            WaitCursor();

                                            var targetMailFormat = SelectedSession.SessionSettings.TargetMailFormat;

                                            // Same split on the target format as in the PST source
                                            // branch: PST targets also substitute TargetPstFile.
                                            if (MailFormatHelper.IsPstFormat(targetMailFormat))
                                            {
                                                var targetPstFile = SelectedSession.SessionSettings.TargetPstFile;
                                                // Declared locally here, unlike the PST source
                                                // branch, which uses the variables declared before
                                                // its loop.
                                                var targetPstFileHasWildcard = targetPstFile.Contains("*");

                                                var targetMailLocation = SelectedSession.SessionSettings.TargetMailLocation;
                                                var targetMailLocationHasWildcard = targetMailLocation.Contains("*");

                                                string replacement;
                                                // Matches a literal "*"; each Replace call below
                                                // passes 1 so only the first occurrence changes.
                                                var replaceAsteriskWithFirstMatch = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("*"));

                                                foreach (var f in fileInfo)
                                                {
                                                    if (ShowProcessingProgressBar)
                                                    {
                                                        // Progress goes from 1/n to n/n of the match count,
                                                        // rounded for display.
                                                        var percentage = ++processedFilesCount * 100.0 / fileInfo.Length;

                                                        ProcessingProgressMessage = processingProgressMessage + Math.Round(percentage) + "%)";
                                                        ProcessingProgress = (int)Math.Round(percentage);
                                                    }

                                                    // UID request per match. On failure the last
                                                    // successful UID, or the empty initial value, is
                                                    // used.
                                                    if (model.Run())
                                                    {
                                                        var result = model.GetSessionUID();
                                                        if (result.ErrorCode == 0)
                                                        {
                                                            sessionUID = result.Result;
                                                        }
                                                    }

                                                    // Replacement is the matched file's name without
                                                    // extension.
                                                    replacement = System.IO.Path.GetFileNameWithoutExtension(f.FullName);

                                                    if (currentSession) // Reuse the selected session: only reset the source and target paths
                                                    {
                                                        currentSession = false;

                                                        // First match: the selected session is repointed and
                                                        // renamed in place rather than duplicated.
                                                        SelectedSession.SessionSettings.SourceMailLocation = f.FullName;

                                                        if (nameHasWildcard) SelectedSession.Name = replaceAsteriskWithFirstMatch.Replace(sessionName, replacement, 1);
                                                        if (targetPstFileHasWildcard) SelectedSession.SessionSettings.TargetPstFile = replaceAsteriskWithFirstMatch.Replace(targetPstFile, replacement, 1);
                                                        if (targetMailLocationHasWildcard) SelectedSession.SessionSettings.TargetMailLocation = replaceAsteriskWithFirstMatch.Replace(targetMailLocation, replacement, 1);

                                                        // Selection by folder tree is turned off and the
                                                        // stored tree cleared, as in the PST source branch.
                                                        if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
                                                        {
                                                            SelectedSession.SessionSettings.IsChecked_SelectInFolderTree = false;
                                                            SelectedSession.SessionSettings.IsChecked_ProcessAllFolders = true;
                                                            SelectedSession.ClearSourceFolderTree();
                                                        }

                                                        // Always true inside this branch.
                                                        SelectedSession.ForceReloadFolderTree = sourceMailLocationHasWildcard;
                                                        SelectedSession.SaveSessionIniFile();
                                                    }
                                                    else // Duplicate selected session to reuse it and then only reset the source and target paths; this decreases the impact on performance of settings serialization
                                                    {
                                                        // Each further match gets a duplicate with a
                                                        // generated name and the UID from this iteration.
                                                        var newSession = SelectedSession.Duplicate(GetNextSessionName(ProjectSettings_VM.Get().ProjectFolderPath), sessionUID);
                                                        newSession.SessionSettings.SourceMailLocation = f.FullName;

                                                        if (nameHasWildcard) newSession.Name = replaceAsteriskWithFirstMatch.Replace(sessionName, replacement, 1);
                                                        if (targetPstFileHasWildcard) newSession.SessionSettings.TargetPstFile = replaceAsteriskWithFirstMatch.Replace(targetPstFile, replacement, 1);
                                                        if (targetMailLocationHasWildcard) newSession.SessionSettings.TargetMailLocation = replaceAsteriskWithFirstMatch.Replace(targetMailLocation, replacement, 1);

                                                        // Each duplicate is inserted after the previous one
                                                        // because InsertSession advances
                                                        // SelectedSessionIndex.
                                                        InsertSession(SelectedSessionIndex + 1, newSession);

                                                        if (newSession.SessionSettings.IsChecked_SelectInFolderTree)
                                                        {
                                                            newSession.SessionSettings.IsChecked_SelectInFolderTree = false;
                                                            newSession.SessionSettings.IsChecked_ProcessAllFolders = true;
                                                            SelectedSession.ClearSourceFolderTree();
                                                        }

                                                        // Always true inside this branch.
                                                        newSession.ForceReloadFolderTree = sourceMailLocationHasWildcard;
                                                        newSession.SaveSessionIniFile();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Non-PST target: only TargetMailLocation takes part
                                                // in substitution.
                                                var targetMailLocation = SelectedSession.SessionSettings.TargetMailLocation;
                                                var targetMailLocationHasWildcard = targetMailLocation.Contains("*");

                                                string replacement;
                                                var replaceAsteriskWithFirstMatch = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("*"));

                                                foreach (var f in fileInfo)
                                                {
                                                    if (ShowProcessingProgressBar)
                                                    {
                                                        // Same progress formula as the other loops.
                                                        var percentage = ++processedFilesCount * 100.0 / fileInfo.Length;

                                                        ProcessingProgressMessage = processingProgressMessage + Math.Round(percentage) + "%)";
                                                        ProcessingProgress = (int)Math.Round(percentage);
                                                    }

                                                    // UID is requested again for every match.
                                                    if (model.Run())
                                                    {
                                                        var result = model.GetSessionUID();
                                                        if (result.ErrorCode == 0)
                                                        {
                                                            sessionUID = result.Result;
                                                        }
                                                    }

                                                    // File name without extension is substituted for the
                                                    // first "*".
                                                    replacement = System.IO.Path.GetFileNameWithoutExtension(f.FullName);

                                                    if (currentSession) // Reuse the selected session: only reset the source and target paths
                                                    {
                                                        currentSession = false;

                                                        // The first match reuses the selected session.
                                                        SelectedSession.SessionSettings.SourceMailLocation = f.FullName;

                                                        if (nameHasWildcard) SelectedSession.Name = replaceAsteriskWithFirstMatch.Replace(sessionName, replacement, 1);
                                                        if (targetMailLocationHasWildcard) SelectedSession.SessionSettings.TargetMailLocation = replaceAsteriskWithFirstMatch.Replace(targetMailLocation, replacement, 1);

                                                        if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
                                                        {
                                                            SelectedSession.SessionSettings.IsChecked_SelectInFolderTree = false;
                                                            SelectedSession.SessionSettings.IsChecked_ProcessAllFolders = true;
                                                            SelectedSession.ClearSourceFolderTree();
                                                        }

                                                        SelectedSession.ForceReloadFolderTree = sourceMailLocationHasWildcard;
                                                        SelectedSession.SaveSessionIniFile();
                                                    }
                                                    else // Duplicate selected session to reuse it and then only reset the source and target paths; this decreases the impact on performance of settings serialization
                                                    {
                                                        // Later matches get duplicates, named by
                                                        // GetNextSessionName unless the name has a wildcard.
                                                        var newSession = SelectedSession.Duplicate(GetNextSessionName(ProjectSettings_VM.Get().ProjectFolderPath), sessionUID);
                                                        newSession.SessionSettings.SourceMailLocation = f.FullName;

                                                        if (nameHasWildcard) newSession.Name = replaceAsteriskWithFirstMatch.Replace(sessionName, replacement, 1);
                                                        if (targetMailLocationHasWildcard) newSession.SessionSettings.TargetMailLocation = replaceAsteriskWithFirstMatch.Replace(targetMailLocation, replacement, 1);

                                                        // Inserted after the current index, which
                                                        // InsertSession then advances.
                                                        InsertSession(SelectedSessionIndex + 1, newSession);

                                                        if (newSession.SessionSettings.IsChecked_SelectInFolderTree)
                                                        {
                                                            newSession.SessionSettings.IsChecked_SelectInFolderTree = false;
                                                            newSession.SessionSettings.IsChecked_ProcessAllFolders = true;
                                                            SelectedSession.ClearSourceFolderTree();
                                                        }

                                                        newSession.ForceReloadFolderTree = sourceMailLocationHasWildcard;
                                                        newSession.SaveSessionIniFile();
                                                    }
                                                }
                                            }

                                            // Teardown after the file loop, mirroring the PST
                                            // branch.
                                            ProcessingProgressMessage = "";
                                            ProcessingProgressPanelZIndex = -1;
                                            MainWindow.mnuStandard.IsEnabled = true;

                                            // Suppresses the fallback single copy.
                                            sessionAlreadyDuplicated = true;

                                            // Single project save after all sessions in this run,
                                            // with a localized error on failure.
                                            if (!Project.SaveProjectIniFile())
                                            {
                                                MainWindow.ShowMessage(App.Localized["msgProjectCannotBeSaved_FixAndTry"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error);
                                            }

                                            // Pairs with the WaitCursor call before the loop.
                                            ResetCursor();
                                        }
                                        else
                                        {
                                            // Nothing was disabled yet on this path, so only the
                                            // warning is shown and the busy flag lowered before
                                            // returning.
                                            MainWindow.ShowMessage("No file matches your search pattern.", App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning);
                                            _isDuplicatingProcessRunning = false;
                                            return;
                                        }
                                    }
                                }
                            }
                            else if (!fileName.Contains(".")) // It must be a folder
                            {
                                // Folder patterns are expanded only for formats that accept
                                // subfolder duplicates; any other format falls through to the
                                // single copy.
                                if (MailFormatHelper.AcceptsDuplicatePatternForSubfolders(SelectedSession.SessionSettings.SourceMailFormat))
                                {
                                    // Without "?" or "*" the folder is a plain path and the single
                                    // copy is made.
                                    if (fileName.Contains("?") || fileName.Contains("*"))
                                    {
                                        var directoryInfo = new System.IO.DirectoryInfo(directoryName);
                                        var directoryInfoList = directoryInfo.GetDirectories(fileName);

                                        // An empty result leads to the "No subfolder" warning and
                                        // early return.
                                        if (directoryInfoList.Length > 0)
                                        {
                                            // Counts folders for the progress percentage, as the
                                            // file loops count files.
                                            int processedFoldersCount = 0;

                                            string processingProgressMessage = "Duplicating session  (";

                                            MainWindow.mnuStandard.IsEnabled = false;
                                            // The threshold compares against the number of matched
                                            // folders.
                                            ShowProcessingProgressBar = directoryInfoList.Length >= App.MinSessionsToShowDuplicatingProgressBar;

                                            if (ShowProcessingProgressBar)
                                            {
                                                ProcessingProgressPanelZIndex = 1;
                                            }

                                            // First matched folder reuses the selected session.
                                            bool currentSession = true;

                                            WaitCursor();

                                            var targetMailFormat = SelectedSession.SessionSettings.TargetMailFormat;

                                            // PST target: both TargetPstFile and
                                            // TargetMailLocation are substituted.
                                            if (MailFormatHelper.IsPstFormat(targetMailFormat))
                                            {
                                                var targetPstFile = SelectedSession.SessionSettings.TargetPstFile;
                                                var targetPstFileHasWildcard = targetPstFile.Contains("*");

                                                var targetMailLocation = SelectedSession.SessionSettings.TargetMailLocation;
                                                var targetMailLocationHasWildcard = targetMailLocation.Contains("*");

                                                string replacement;
                                                // Literal "*" matcher; each Replace call changes
                                                // only the first occurrence.
                                                var replaceAsteriskWithFirstMatch = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("*"));

                                                foreach (var d in directoryInfoList)
                                                {
                                                    if (ShowProcessingProgressBar)
                                                    {
                                                        // Example with 4 folders: 25, 50, 75, 100 percent.
                                                        var percentage = ++processedFoldersCount * 100.0 / directoryInfoList.Length;

                                                        ProcessingProgressMessage = processingProgressMessage + Math.Round(percentage) + "%)";
                                                        ProcessingProgress = (int)Math.Round(percentage);
                                                    }

                                                    // UID per folder, keeping the previous value when
                                                    // the console fails.
                                                    if (model.Run())
                                                    {
                                                        var result = model.GetSessionUID();
                                                        if (result.ErrorCode == 0)
                                                        {
                                                            sessionUID = result.Result;
                                                        }
                                                    }

                                                    replacement = System.IO.Path.GetFileName(d.FullName);

                                                    if (currentSession) // Reuse the selected session: only reset the source and target paths
                                                    {
                                                        currentSession = false;

                                                        // Folder sessions point directly at the matched
                                                        // folder.
                                                        SelectedSession.SessionSettings.SourceMailLocation = d.FullName;

                                                        if (nameHasWildcard) SelectedSession.Name = replaceAsteriskWithFirstMatch.Replace(sessionName, replacement, 1);
                                                        if (targetPstFileHasWildcard) SelectedSession.SessionSettings.TargetPstFile = replaceAsteriskWithFirstMatch.Replace(targetPstFile, replacement, 1);
                                                        if (targetMailLocationHasWildcard) SelectedSession.SessionSettings.TargetMailLocation = replaceAsteriskWithFirstMatch.Replace(targetMailLocation, replacement, 1);

                                                        // Unlike the file branches, folder sessions keep
                                                        // their folder tree settings and are not flagged to
                                                        // reload the tree.
                                                        SelectedSession.SaveSessionIniFile();
                                                    }
                                                    else // Duplicate selected session to reuse it and then only reset the source and target paths; this decreases the impact on performance of settings serialization
                                                    {
                                                        // Later folders get duplicates with a generated
                                                        // name, possibly replaced by the substitution below.
                                                        var newSession = SelectedSession.Duplicate(GetNextSessionName(ProjectSettings_VM.Get().ProjectFolderPath), sessionUID);
                                                        newSession.SessionSettings.SourceMailLocation = d.FullName;

                                                        if (nameHasWildcard) newSession.Name = replaceAsteriskWithFirstMatch.Replace(sessionName, replacement, 1);
                                                        if (targetPstFileHasWildcard) newSession.SessionSettings.TargetPstFile = replaceAsteriskWithFirstMatch.Replace(targetPstFile, replacement, 1);
                                                        if (targetMailLocationHasWildcard) newSession.SessionSettings.TargetMailLocation = replaceAsteriskWithFirstMatch.Replace(targetMailLocation, replacement, 1);

                                                        // Inserted after the current index, which
                                                        // InsertSession then advances, so folders keep their
                                                        // match order.
                                                        InsertSession(SelectedSessionIndex + 1, newSession);

                                                        newSession.SaveSessionIniFile();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Non-PST target: only TargetMailLocation is
                                                // substituted.
                                                var targetMailLocation = SelectedSession.SessionSettings.TargetMailLocation;
                                                var targetMailLocationHasWildcard = targetMailLocation.Contains("*");

                                                string replacement;
                                                var replaceAsteriskWithFirstMatch = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("*"));

                                                foreach (var d in directoryInfoList)
                                                {
                                                    if (ShowProcessingProgressBar)
                                                    {
                                                        // Same progress formula, over the folder count.
                                                        var percentage = ++processedFoldersCount * 100.0 / directoryInfoList.Length;

                                                        ProcessingProgressMessage = processingProgressMessage + Math.Round(percentage) + "%)";
                                                        ProcessingProgress = (int)Math.Round(percentage);
                                                    }

                                                    // UID per folder, as above.
                                                    if (model.Run())
                                                    {
                                                        var result = model.GetSessionUID();
                                                        if (result.ErrorCode == 0)
                                                        {
                                                            sessionUID = result.Result;
                                                        }
                                                    }

                                                    // The folder's last path segment replaces the first
                                                    // "*".
                                                    replacement = System.IO.Path.GetFileName(d.FullName);

                                                    if (currentSession) // Reuse the selected session: only reset the source and target paths
                                                    {
                                                        currentSession = false;

                                                        // The selected session is reused for the first
                                                        // folder.
                                                        SelectedSession.SessionSettings.SourceMailLocation = d.FullName;

                                                        if (nameHasWildcard) SelectedSession.Name = replaceAsteriskWithFirstMatch.Replace(sessionName, replacement, 1);
                                                        if (targetMailLocationHasWildcard) SelectedSession.SessionSettings.TargetMailLocation = replaceAsteriskWithFirstMatch.Replace(targetMailLocation, replacement, 1);

                                                        SelectedSession.SaveSessionIniFile();
                                                    }
                                                    else // Duplicate selected session to reuse it and then only reset the source and target paths; this decreases the impact on performance of settings serialization
                                                    {
                                                        // Each further folder gets its own duplicate.
                                                        var newSession = SelectedSession.Duplicate(GetNextSessionName(ProjectSettings_VM.Get().ProjectFolderPath), sessionUID);
                                                        newSession.SessionSettings.SourceMailLocation = d.FullName;

                                                        if (nameHasWildcard) newSession.Name = replaceAsteriskWithFirstMatch.Replace(sessionName, replacement, 1);
                                                        if (targetMailLocationHasWildcard) newSession.SessionSettings.TargetMailLocation = replaceAsteriskWithFirstMatch.Replace(targetMailLocation, replacement, 1);

                                                        // Inserted after the previously added session.
                                                        InsertSession(SelectedSessionIndex + 1, newSession);

                                                        newSession.SaveSessionIniFile();
                                                    }
                                                }
                                            }

                                            // Teardown after the folder loop.
                                            ProcessingProgressMessage = "";
                                            ProcessingProgressPanelZIndex = -1;
                                            MainWindow.mnuStandard.IsEnabled = true;

                                            // Suppresses the fallback single copy.
                                            sessionAlreadyDuplicated = true;

                                            // One project save for the whole folder expansion.
                                            if (!Project.SaveProjectIniFile())
                                            {
                                                MainWindow.ShowMessage(App.Localized["msgProjectCannotBeSaved_FixAndTry"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error);
                                            }

                                            // Restores the cursor changed before the loop.
                                            ResetCursor();
                                        }
                                        else
                                        {
                                            // Reached before any UI change, so only the busy flag
                                            // is lowered before returning.
                                            MainWindow.ShowMessage("No subfolder matches your search pattern.", App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning);
                                            _isDuplicatingProcessRunning = false;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception in the expansion paths ends up here. The progress panel, menu
                    // and cursor are restored, and execution continues below. If the exception
                    // came before sessionAlreadyDuplicated was set, a single copy is made next.
                    ProcessingProgressMessage = "";
                    ProcessingProgressPanelZIndex = -1;
                    MainWindow.mnuStandard.IsEnabled = true;

                    ResetCursor();
                }

                // Reached when no wildcard expansion completed. This covers an empty source, no
                // wildcard, a format that rejects the pattern, a PST source without a dot, or an
                // exception thrown before the loop finished.
                if (!sessionAlreadyDuplicated)
                {
                    // We use the console to generate the session UIDs
                    if (model.Run())
                    {
                        // A failed console run or nonzero error code leaves sessionUID empty here,
                        // unless an expansion loop set it before throwing.
                        var result = model.GetSessionUID();
                        if (result.ErrorCode == 0)
                        {
                            sessionUID = result.Result;
                        }
                    }

                    var sessionFolder = ProjectSettings_VM.Get().ProjectFolderPath;
                    // With App.DuplicateDerivativeNamingEnabled the copy's name is derived from
                    // the selected session's name; otherwise the next generic session name in the
                    // project folder is used.
                    var nextSessionName = App.DuplicateDerivativeNamingEnabled ? _GetNextDuplicateSessionName(sessionFolder, SelectedSession.Name) : GetNextSessionName(sessionFolder);
                    var newSession = SelectedSession.Duplicate(nextSessionName, sessionUID);

                    // Duplicate session file if found
                    if (System.IO.File.Exists(SelectedSession.SettingsFilePath))
                    {
                        // The copy starts from the same stored settings as the original.
                        System.IO.File.Copy(SelectedSession.SettingsFilePath, newSession.SettingsFilePath);
                    }

                    // The copy goes right after the original, and InsertSession moves
                    // SelectedSessionIndex onto it.
                    InsertSession(SelectedSessionIndex + 1, newSession);
                    // Since the index already points at the copy, this selects the new session.
                    SelectSession(SelectedSessionIndex);

                    // The project ini file lists the sessions, so it is saved after the insert; a
                    // failure only shows the localized error.
                    if (!Project.SaveProjectIniFile())
                    {
                        MainWindow.ShowMessage(App.Localized["msgProjectCannotBeSaved_FixAndTry"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error);
                    }

                    // Raised only on the single-copy path, not after a wildcard expansion.
                    _selectSessionSettingsPage = true;
                }

                // Runs after both the expansion and the single-copy paths, including after a
                // caught exception, but not after the early returns.
                UpdateUI_SessionsItems();

                // Lowered last, after the list refresh.
                _isDuplicatingProcessRunning = false;
            }
        }

        /// <summary>
        /// Adds a session to the project list at index and makes that position current. The
        /// duplicate and import paths in this file add their new sessions through it. Setting
        /// SelectedSessionIndex here is what lets callers that insert at SelectedSessionIndex + 1
        /// chain inserts in order.
        /// </summary>
        public void InsertSession(int index, Session session)
        {
            // While a console is running, the new session is added unchecked.
            if (HasConsoleRunning)
            {
                session.IsChecked = false;
            }

            // The main view model subscribes to the session's start, finish and finalize events
            // before it joins the list. The subscription happens on each call.
            session.Started += Session_Started;
            session.Finished += Session_Finished;
            session.Finalized += Session_Finalized;

            // The index must lie between 0 and Project.Sessions.Count; ImportSessionFiles clamps
            // its index to that count before calling.
            Project.Sessions.Insert(index, session);
            SelectedSessionIndex = index;
        }

        /// <summary>
        /// Copies each settings ini file in filePaths into the project folder under a unique name
        /// and adds a session for it. Sessions are inserted in sequence starting after
        /// insertAfterIndex. Files without the settings extension are ignored, and a file whose
        /// copy fails is skipped.
        /// </summary>
        public void ImportSessionFiles(string[] filePaths, int insertAfterIndex)
        {
            // Nothing is imported while the session list is locked by a run-all.
            if (IsSessionListChangeBlockedByRunAll()) return;

            // Sort the files in natural order
            if (filePaths != null && filePaths.Length > 1)
            {
                // Array.Sort reorders the caller's array in place. StrCmpLogicalW compares digit
                // runs as numbers, so "s2" sorts before "s10". Only file names are compared, not
                // full paths.
                System.Array.Sort(filePaths, (a, b) => StrCmpLogicalW(System.IO.Path.GetFileName(a), System.IO.Path.GetFileName(b)));
            }

            var folderPath = ProjectSettings_VM.Get().ProjectFolderPath;
            // Names are matched case-insensitively, so "Inbox" and "INBOX" count as the same
            // session name.
            var existingNames = new System.Collections.Generic.HashSet<string>(Project.Sessions.Select(s => s.Name), System.StringComparer.OrdinalIgnoreCase);

            // One console model serves the UID requests for the whole batch.
            var model = Model.A4MQueryConsoleModel.Get(false);
            // The wait cursor is set directly and cleared in the finally block, so it is restored
            // even if the import throws.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                // importedCount counts only files actually copied, and it offsets each insert
                // position.
                int importedCount = 0;
                Session firstImported = null;

                foreach (var sourceFilePath in filePaths)
                {
                    // The extension check ignores case; other files in the list are skipped
                    // without a message.
                    if (sourceFilePath.EndsWith(App.SettingsIniExt, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Determine new name
                        var originalFileName = System.IO.Path.GetFileName(sourceFilePath);
                        // Strips the settings extension to get the session name. The ignore-case
                        // check above guarantees the suffix has exactly App.SettingsIniExt.Length
                        // characters.
                        var baseName = originalFileName.Substring(0, originalFileName.Length - App.SettingsIniExt.Length);

                        var newName = baseName;
                        // A name is taken if a session already has it or if a settings file with
                        // that name is already in the project folder.
                        if (existingNames.Contains(newName) || System.IO.File.Exists(System.IO.Path.Combine(folderPath, newName + App.SettingsIniExt)))
                        {
                            int copyIndex = 1;
                            // Example: if "Inbox" and "Inbox[1]" are both taken, the loop stops at
                            // 2 and the session becomes "Inbox[2]".
                            while (existingNames.Contains($"{baseName}[{copyIndex}]") || System.IO.File.Exists(System.IO.Path.Combine(folderPath, $"{baseName}[{copyIndex}]{App.SettingsIniExt}")))
                                copyIndex++;
                            newName = $"{baseName}[{copyIndex}]";
                        }

                        // Generate a unique UID
                        var uid = "";
                        // Unlike the duplicate path, uid starts empty for every file, so a failed
                        // console run yields an empty UID rather than the previous one.
                        if (model.Run())
                        {
                            var uidResult = model.GetSessionUID();
                            if (uidResult.ErrorCode == 0) uid = uidResult.Result;
                        }

                        var destPath = System.IO.Path.Combine(folderPath, newName + App.SettingsIniExt);
                        try
                        {
                            // File.Copy without overwrite throws if destPath exists. The name
                            // check above rules out an existing file with that name at the time of
                            // the check.
                            System.IO.File.Copy(sourceFilePath, destPath);
                        }
                        catch
                        {
                            // A failed copy skips this file: no session is created and
                            // importedCount does not advance.
                            continue;
                        }

                        var newSession = new Session(this, folderPath, newName, uid);
                        // Reserving the name here keeps later files in the same batch from reusing
                        // it.
                        existingNames.Add(newName);
                        
                        // Example: insertAfterIndex 2 and three files imported give positions 3, 4
                        // and 5. The Min clamp appends at the end when the index would run past
                        // the list.
                        var actualInsertIndex = System.Math.Min(insertAfterIndex + 1 + importedCount, Project.Sessions.Count);
                        InsertSession(actualInsertIndex, newSession);
                        // Written right after the session joins the list; the meaning of the true
                        // argument lies in the Session class.
                        newSession.SaveSessionIniFile(true);
                        // Remembers the first session added, for the deferred selection below.
                        if (firstImported == null) firstImported = newSession;
                        importedCount++;
                    }
                }

                // When nothing was imported, the project is not saved, the list not refreshed and
                // no status message shown.
                if (importedCount > 0)
                {
                    // The project ini file is saved once for the whole batch.
                    Project.SaveProjectIniFile();
                    UpdateUI_SessionsItems();
                    
                    // Captured before the filter is cleared, because the deferred callback below
                    // needs the earlier state.
                    bool wasFiltered = IsSessionFilterActive;
                    
                    // If there is an active filter, clear it so the user sees all the original sessions + the newly imported ones
                    if (wasFiltered)
                    {
                        // Clearing the filter lets the imported sessions show even if they would
                        // not match it.
                        SetSessionFilter("", false);
                    }
                    
                    // Background priority runs the callback after the dispatcher's higher-priority
                    // work, such as rendering the refreshed list. Without an Application instance
                    // nothing is scheduled.
                    System.Windows.Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => 
                    {
                        // Select the first imported session if we were viewing a filtered list.
                        // Otherwise, make sure the selected session is visible.
                        if (wasFiltered && firstImported != null)
                        {
                            // The position is looked up again because it can have changed between
                            // scheduling and running this callback.
                            var idx = Project.Sessions.IndexOf(firstImported);
                            // If the session is no longer in the list, the code falls through to
                            // making the current selection visible.
                            if (idx >= 0)
                            {
                                SelectSession(idx);
                                return;
                            }
                        }

                        // Without an active filter, the selection set by the last InsertSession
                        // call is scrolled into view.
                        EnsureSelectedSessionVisible();
                    }));
                    
                    // Shown once per batch, even if some files were skipped.
                    _ShowStatusBarMessage("Import completed successfully", UiConstants.StatusBarInfoMessageDurationSeconds, false);
                }
            }
            finally
            {
                // Clears the override set at the start, on success, early exit from the loop, or
                // exception.
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        #endregion Methods
    }
}
