/*
 * Runs the main window view model's file actions on projects and session templates. It saves a
 * session as a template, adds or deletes sessions from templates, saves the project under a new
 * name, duplicates it with or without its Logs data, and opens or closes a project. Each action
 * dims the main window to half opacity while its modal dialog is open. Before copying, the copy
 * actions write the in-memory project with SaveProjectIniFile. Save As always passes the new
 * folder to OpenProject, and Duplicate does so only when asked. OpenProject stops running
 * consoles, saves and resets the old project, reads the new project INI file and rebuilds the
 * pages. Duplication copies files in chunks through a callback that drives a delayed progress bar
 * and reads a cancel flag shared between fields, the Escape handler and
 * RequestCancelDuplicateCopy.
 */
using System;
using System.IO;
using System.Windows;

using SyviZa.ViewModel;
using SyviZa.Tools;


namespace SyviZa.ViewModel
{
    // ********************************************************************
    // * ClassName:   MainWindow_VM
    // * Description: Contains all the commands and methods that affects the 
    // *              settings of the main window.
    // ********************************************************************
    public partial class MainWindow_VM : MVVM.Base_VM, SyviZa.Interfaces.INavigatorObserver
    {
        // ********************************************************************
        // * Method:  ShowMessageOverDialog()
        // * Description:
        // *******************************************************************
        private MessageBoxDlgResult ShowMessageOverDialog(
                Window owner, string message, string caption, 
                MessageBoxDlgButtons buttons, System.Drawing.Icon icon,
                MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            // Builds a message box whose owner is supplied by the caller rather than fixed to the
            // main window, so it can sit above another open dialog. The view model carries the
            // caption, icon, text and buttons into the view. After the modal dialog closes, the
            // button the user picked is read back from the same view model.
            MessageBoxDlg_VM VM = new MessageBoxDlg_VM(Zoom, buttons, defaultButton, false);
            VM.Caption = caption;
            VM.Icon = icon;
            VM.Text = message;
            View.MessageBoxDlg dlg = new View.MessageBoxDlg(owner, VM);
            dlg.ShowDialog();
            return VM.Result;
        }

        /***********************************************
        /* Delete Session template
        /***********************************************/

        public void ShowDlgDeleteTemplate()
        {
            // Opens the template picker in delete mode. The templates are loaded into the view
            // model after the dialog is constructed and before it is shown. Any deletions are
            // handled inside the dialog, so this method does nothing with the dialog's result.
            SelectTemplate_VM vm = new SelectTemplate_VM(this);
            View.SelectTemplateDlg dialog = new View.SelectTemplateDlg(vm, this.MainWindow, "Delete Session Templates", true);
            vm.LoadTemplates(deleteMode: true);

            // The main window is dimmed while the modal dialog is up. The finally block restores
            // full opacity even if ShowDialog throws, so the window is never left half
            // transparent.
            this.MainWindow.Opacity = 0.5;
            try { dialog.ShowDialog(); } finally { this.MainWindow.Opacity = 1.0; }
        }

        /***********************************************
        /* Add Session from template
        /***********************************************/

        public void ShowDlgAddFromTemplate()
        {
            // Uses the same picker as the delete action, in add mode. Work continues only when the
            // dialog returns true and the chosen template file still exists on disk.
            SelectTemplate_VM vm = new SelectTemplate_VM(this);
            View.SelectTemplateDlg dialog = new View.SelectTemplateDlg(vm, this.MainWindow, "Add From Template", false);
            vm.LoadTemplates(deleteMode: false);

            this.MainWindow.Opacity = 0.5;
            bool? result;
            try { result = dialog.ShowDialog(); } finally { this.MainWindow.Opacity = 1.0; }
            // ShowDialog returns a nullable bool, so closing the dialog (null) and cancelling it
            // (false) both end here.
            if (result != true)
                return;

            string templatePath = vm.SelectedTemplateFilePath;
            if (string.IsNullOrEmpty(templatePath) || !File.Exists(templatePath))
                return;

            // The insertion index is one less than the current session count. For example, with 5
            // sessions, index 4 is passed along with the single template path to
            // ImportSessionFiles.
            int previousCount = this.Project.Sessions.Count;
            int insertionIndex = previousCount - 1;

            ImportSessionFiles(new string[] { templatePath }, insertionIndex);
        }

        /***********************************************
        /* Save Session as template
        /***********************************************/

        public void ShowDlgSaveAsTemplate()
        {
            // Pushes pending edits from the settings page into their bound sources first, so the
            // INI file saved below holds what is on screen.
            SessionSettingsPage.UpdateBoundSources();
            Session session = this.SelectedSession;
            if (session == null)
                return;

            // The templates folder path is taken from App. An empty or null path stops the action
            // with a warning before any dialog is shown.
            string templatesFolder = App.UserSessionTemplatesFolderPath;
            if (string.IsNullOrEmpty(templatesFolder))
            {
                this.MainWindow.ShowMessage("The user templates folder is not available.", "Save As Template",
                    MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning);
                return;
            }

            // Persist the current session settings/options to disk first so the copy on disk
            // is up to date, without showing the progress bar.
            session.SaveSessionIniFile(false, false);

            // Asks for a template name and description. The dialog is prefilled with the session's
            // current name.
            View.SaveTemplateDlg dlg = new View.SaveTemplateDlg(session.Name, this.Zoom, this.MainWindow);
            this.MainWindow.Opacity = 0.5;
            bool? result;
            try { result = dlg.ShowDialog(); } finally { this.MainWindow.Opacity = 1.0; }
            if (result != true)
                return;

            string templateName = dlg.TemplateName;
            string templateDescription = dlg.TemplateDescription;
            // The template file is named after the chosen template name plus the settings INI
            // extension. For example, the name "Daily" gives "Daily" plus that extension inside
            // the templates folder.
            string destFilePath = Path.Combine(templatesFolder, templateName + App.SettingsIniExt);

            if (File.Exists(destFilePath))
            {
                // The second button, No, is the default, so pressing Enter does not replace an
                // existing template.
                var confirm = this.MainWindow.ShowMessage(
                    "A template named \"" + templateName + "\" already exists." + Environment.NewLine +
                    Environment.NewLine + "Replace it?", "Save As Template",
                    MessageBoxDlgButtons.YesNo, System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button2);
                if (confirm != MessageBoxDlgResult.Yes)
                    return;
            }

            try
            {
                // Creates the templates folder if it is missing, so a first-time save does not
                // fail on a missing directory.
                if (!Directory.Exists(templatesFolder))
                    Directory.CreateDirectory(templatesFolder);

                // Overwrite is passed as true because an existing file was either absent or
                // confirmed for replacement above. Any "*" in the session's settings path is
                // swapped for App.SpecialDuplicateChar before the path is used as the copy source.
                File.Copy(session.SettingsFilePath.Replace("*", App.SpecialDuplicateChar), destFilePath, true);
                // The description is written into the copied template file, not the session's own
                // INI file, which keeps the session unchanged.
                Session.WriteSessionDescription(destFilePath, templateDescription);

                _ShowStatusBarMessage("Template saved", UiConstants.StatusBarInfoMessageDurationSeconds);
            }
            catch (Exception ex)
            {
                this.MainWindow.ShowMessage(
                    "The template could not be saved:" + Environment.NewLine + ex.Message,
                    "Save As Template",
                    MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error);
            }
        }

        /***********************************************
        /* Save Project As
        /***********************************************/

        public void SaveProjectAs()
        {
            // Save As is refused while a duplication is in progress. It is also refused while any
            // console runs, in which case an informational message is shown.
            if (_isDuplicatingProcessRunning) return;

            if (this.HasConsoleRunning)
            {
                this.MainWindow.ShowMessage(
                    App.Localized["msgProjectActionUnavailableWhileRunning"] ?? "",
                    App.SyviZa, MessageBoxDlgButtons.OK,
                    System.Drawing.SystemIcons.Information, MessageBoxDefaultButton.Button1);
                return;
            }

            // By default the destination picker starts in the parent of the current project
            // folder. It starts in the last Save As destination instead when that folder still
            // exists. If GetParent returns null, as for a drive root, the project folder itself is
            // used.
            string currentFolderPath = ProjectSettings_VM.Get().ProjectFolderPath;
            string currentParentFolder = Directory.GetParent(currentFolderPath)?.FullName ?? currentFolderPath;
            string initialFolder = _saveAsLastFolder ?? currentParentFolder;
            if (!Directory.Exists(initialFolder)) initialFolder = currentParentFolder;

            string destParentFolder;

            // App.SaveProjectAsNativeFolderDialog chooses between the Windows Forms folder browser
            // and the application's own BrowseFolderDlg.
            if (App.SaveProjectAsNativeFolderDialog)
            {
                System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
                folderDlg.Description = "Select destination folder";
                folderDlg.SelectedPath = initialFolder;
                folderDlg.ShowNewFolderButton = true;

                // Wraps the WPF main window's handle in a NativeWindow so the Windows Forms dialog
                // can be owned by it. The finally block releases the handle so the wrapper does
                // not keep the window's handle assigned after the dialog closes.
                IntPtr hwndDlg = new System.Windows.Interop.WindowInteropHelper(this.MainWindow).Handle;
                System.Windows.Forms.NativeWindow ownerWin = new System.Windows.Forms.NativeWindow();
                ownerWin.AssignHandle(hwndDlg);

                MainWindow.Opacity = 0.5;
                System.Windows.Forms.DialogResult r;
                try
                {
                    r = SyviZa.Tools.FolderBrowserDialogEx.ShowDialog(folderDlg, ownerWin, true);
                }
                finally { ownerWin.ReleaseHandle(); }
                MainWindow.Opacity = 1.0;

                if (r != System.Windows.Forms.DialogResult.OK)
                    return;

                destParentFolder = folderDlg.SelectedPath;
            }
            else
            {
                MainWindow.Opacity = 0.5;
                View.BrowseFolderDlg browserDlg = new View.BrowseFolderDlg(initialFolder, MainWindow, this.Zoom, true);
                browserDlg.Title = "Save Project As — Select Destination Folder";
                bool? browseResult = browserDlg.ShowDialog();
                MainWindow.Opacity = 1.0;

                if (browseResult != true)
                    return;

                destParentFolder = browserDlg.ResultPath;
            }

            // The chosen parent folder is remembered for the next Save As, even if the name dialog
            // is cancelled later.
            _saveAsLastFolder = destParentFolder;

            string currentProjectName = ProjectSettings_VM.Get().Name;
            // Saving into the current project's own parent folder always proposes a copy name,
            // since the current name is taken there. In any other folder the current name is
            // proposed when it is free. For example, "Alpha" saved beside itself becomes "Alpha -
            // Copy".
            string initialName = string.Equals(destParentFolder, currentParentFolder, StringComparison.OrdinalIgnoreCase)
                ? _GetSaveAsCopyName(destParentFolder, currentProjectName)
                : _GetSaveAsAvailableName(destParentFolder, currentProjectName);

            MainWindow.Opacity = 0.5;
            View.SaveProjectAsDlg nameDlg = new View.SaveProjectAsDlg(initialName, destParentFolder, MainWindow, Zoom);
            bool? nameResult = nameDlg.ShowDialog();
            MainWindow.Opacity = 1.0;

            if (nameResult != true)
                return;

            string projectName = nameDlg.ProjectName;
            // The new project folder is the chosen parent folder combined with the name from the
            // dialog.
            string destFolder = Path.Combine(destParentFolder, projectName);

            // Persist current in-memory state before copying
            this.Project.SaveProjectIniFile(false);

            // On failure the copy's error text is shown as is, and the current project stays open.
            if (!_CopyProjectFiles(currentFolderPath, destFolder, out string copyError))
            {
                MainWindow.ShowMessage(copyError, "Save Project As",
                    MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error);
                return;
            }

            // The copied folder becomes the open project, which unloads the one it was copied
            // from.
            OpenProject(destFolder);
        }

        /// <summary>
        /// Returns the first free folder name among "Name - Copy", "Name - Copy (2)", and so on up
        /// to "(999)". If all of them exist, it returns "Name - Copy" even though that folder is
        /// taken.
        /// </summary>
        private string _GetSaveAsCopyName(string parentFolder, string baseName)
        {
            string candidate = baseName + " - Copy";
            if (!Directory.Exists(Path.Combine(parentFolder, candidate))) return candidate;
            for (int n = 2; n < 1000; n++)
            {
                candidate = string.Format("{0} - Copy ({1})", baseName, n);
                if (!Directory.Exists(Path.Combine(parentFolder, candidate))) return candidate;
            }
            return baseName + " - Copy";
        }

        /// <summary>
        /// Keeps the base name when no folder of that name exists in the parent. Otherwise it falls
        /// back to the copy-name sequence.
        /// </summary>
        private string _GetSaveAsAvailableName(string parentFolder, string baseName)
        {
            if (!Directory.Exists(Path.Combine(parentFolder, baseName))) return baseName;
            return _GetSaveAsCopyName(parentFolder, baseName);
        }

        /// <summary>
        /// Copies only the project INI file and the top-level session INI files; subfolders are not
        /// copied. File.Copy is called without overwrite, so a file already in the destination
        /// raises an IOException. Any exception is caught, and its message is returned through
        /// errorMsg with a false result.
        /// </summary>
        private bool _CopyProjectFiles(string sourceFolder, string destFolder, out string errorMsg)
        {
            errorMsg = "";
            try
            {
                Directory.CreateDirectory(destFolder);

                string sourceIni = Path.Combine(sourceFolder, App.A4MProjectIniName);
                if (File.Exists(sourceIni))
                    File.Copy(sourceIni, Path.Combine(destFolder, App.A4MProjectIniName));

                // Copy only the session INI files, which sit beside Project.ini; the Logs data is
                // left behind.
                foreach (string sessionIni in Directory.GetFiles(sourceFolder, "*" + App.SettingsIniExt))
                    File.Copy(sessionIni, Path.Combine(destFolder, Path.GetFileName(sessionIni)));

                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }

        /***********************************************
        /* Duplicate Project
        /***********************************************/

        public void DuplicateProject()
        {
            // Has the same guards as SaveProjectAs: nothing happens while a duplication is in
            // progress, and a message is shown while any console runs.
            if (_isDuplicatingProcessRunning) return;

            if (this.HasConsoleRunning)
            {
                this.MainWindow.ShowMessage(
                    App.Localized["msgProjectActionUnavailableWhileRunning"] ?? "",
                    App.SyviZa, MessageBoxDlgButtons.OK,
                    System.Drawing.SystemIcons.Information, MessageBoxDefaultButton.Button1);
                return;
            }

            // Derive current folder path (ParentFolderPath may be empty after reset)
            string currentFolderPath = ProjectSettings_VM.Get().ProjectFolderPath;
            // The duplicate goes into the directory that contains the current project folder. That
            // directory also seeds the name suggestion.
            string initialFolder = System.IO.Path.GetDirectoryName(currentFolderPath);

            string initialName = _GetNextDuplicateProjectName(initialFolder);

            MainWindow.Opacity = 0.5;
            View.DuplicateProjectDlg dlg = new View.DuplicateProjectDlg(
                initialName, initialFolder, MainWindow, Zoom,
                DuplicateIncludeData, DuplicateOpenAfterDuplicate);
            bool? dlgResult = dlg.ShowDialog();
            MainWindow.Opacity = 1.0;

            if (dlgResult != true)
                return;

            string projectName      = dlg.ProjectName;
            bool   includeData      = dlg.IncludeData;
            bool   openAfterDuplicate = dlg.OpenAfterDuplicate;

            // Data can only be copied when nothing is running — force off if any session is active.
            if (includeData && App.GetLiveConsoleCount() > 0) includeData = false;

            // Persist to Gui so the dialog starts from these values next time
            DuplicateIncludeData       = includeData;
            // These two properties feed the dialog's initial checkbox states on the next
            // duplication.
            DuplicateOpenAfterDuplicate = openAfterDuplicate;

            // Unlike Save As, the destination parent cannot be changed here. Only the project name
            // chosen in the dialog varies.
            string destFolder = System.IO.Path.Combine(initialFolder, projectName);

            // Persist current in-memory state before copying (mirrors SaveProjectAs)
            this.Project.SaveProjectIniFile(false);

            // _DuplicateProjectFiles reports two ways of failing. A non-null message means an
            // error, which is shown in a box. A null message means the user cancelled, which only
            // gets a status bar note.
            if (!_DuplicateProjectFiles(currentFolderPath, destFolder, includeData, out string copyError))
            {
                if (copyError != null)
                {
                    // The dialog title reuses the localized menu caption with its underscores
                    // removed. In WPF an underscore marks the menu's access key.
                    MainWindow.ShowMessage(copyError, App.Localized["mnuDuplicateProject"].Replace("_", ""),
                        MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error);
                }
                else
                {
                    _ShowStatusBarMessage("Project duplication cancelled", UiConstants.StatusBarInfoMessageDurationSeconds);
                }
                return;
            }

            if (openAfterDuplicate)
                OpenProject(destFolder);

            // The success message appears whether or not the duplicate was opened.
            _ShowStatusBarMessage("Project duplicated successfully", UiConstants.StatusBarInfoMessageDurationSeconds);
        }

        // ********************************************************************
        // * Method:  _GetNextDuplicateProjectName()
        // * Description: Computes the next available name for a duplicated project.
        // *              Uses the configured naming strategy:
        // *              - derivative naming enabled  → "BaseName [2]", "BaseName [3]", …
        // *              - derivative naming disabled → uses the project name template
        // *                with the counter, advancing if the name is already taken.
        // *******************************************************************
        private string _GetNextDuplicateProjectName(string projectsFolder)
        {
            // Each branch builds a name whose folder does not yet exist under projectsFolder. For
            // example, with derivative naming and a project "Alpha" whose "Alpha [2]" folder
            // exists, the result is "Alpha [3]". If all numbers from 2 to 999 are taken, "Alpha
            // [2]" is returned anyway.
            if (App.DuplicateDerivativeNamingEnabled)
            {
                string baseName = ProjectSettings_VM.Get().Name;
                for (int n = 2; n < 1000; n++)
                {
                    string candidate = string.Format("{0} [{1}]", baseName, n);
                    if (!System.IO.Directory.Exists(System.IO.Path.Combine(projectsFolder, candidate)))
                        return candidate;
                }
                return baseName + " [2]"; // fallback
            }
            else
            {
                // Compute the preview without touching persisted values, then advance
                // the counter until the folder is free.
                string template = SyviZaSettings_VM.Get().ProjectNameTemplate;

                // Every ":" in the template is replaced with today's date in yyyy-MM-dd form.
                // Regex.Escape makes the pattern match the character literally.
                string datePlaceholder = System.Text.RegularExpressions.Regex.Escape(":");
                string withDate = System.Text.RegularExpressions.Regex.Replace(
                    template, datePlaceholder, System.DateTime.Now.ToString("yyyy-MM-dd"));

                // Counting starts from the configured start value, and the settings object itself
                // is left unchanged. The loops below have no upper bound; they stop at the first
                // counter whose folder is free.
                int counter = SyviZaSettings_VM.Get().ProjectCounterStart;

                // When the template contains "*", every "*" is replaced by the counter text from
                // PadLeftIndex with width argument 3. Without "*", the counter text is appended to
                // the end of the dated template.
                if (withDate.Contains("*"))
                {
                    string starPattern = System.Text.RegularExpressions.Regex.Escape("*");
                    string candidate = System.Text.RegularExpressions.Regex.Replace(
                        withDate, starPattern, SyviZa.Tools.Helpers.PadLeftIndex(counter, 3));
                    while (System.IO.Directory.Exists(System.IO.Path.Combine(projectsFolder, candidate)))
                    {
                        candidate = System.Text.RegularExpressions.Regex.Replace(
                            withDate, starPattern, SyviZa.Tools.Helpers.PadLeftIndex(++counter, 3));
                    }
                    return candidate;
                }
                else
                {
                    while (System.IO.Directory.Exists(
                        System.IO.Path.Combine(projectsFolder, withDate + SyviZa.Tools.Helpers.PadLeftIndex(counter, 3))))
                    {
                        counter++;
                    }
                    return withDate + SyviZa.Tools.Helpers.PadLeftIndex(counter, 3);
                }
            }
        }

        // ********************************************************************
        // * Method:  _GetNextDuplicateSessionName()
        // * Description: Computes the next available name for a duplicated (or newly
        // *              created) session by appending " [n]" until the target folder
        // *              does not contain an INI file with that name and the name is not
        // *              already used in the UI.
        // ********************************************************************
        private string _GetNextDuplicateSessionName(string projectFolderPath, string sourceName)
        {
            // A candidate is rejected when a loaded session in the UI already has the name,
            // compared case-insensitively. It is also rejected when an INI file of that name
            // exists in the project folder. For example, source "Run" with "Run [2]" in the list
            // gives "Run [3]". Numbering runs from 2 to 999, falling back to "Run [2]".
            string baseName = sourceName;
            System.Collections.Generic.List<string> existingUiNames = System.Linq.Enumerable.ToList(
                System.Linq.Enumerable.Select(this.Project.Sessions, s => s.Name));
            for (int n = 2; n < 1000; n++)
            {
                string candidate = string.Format("{0} [{1}]", baseName, n);
                if (System.Linq.Enumerable.Contains(existingUiNames, candidate, System.StringComparer.OrdinalIgnoreCase))
                    continue;
                string iniPath = System.IO.Path.Combine(projectFolderPath, candidate + App.SettingsIniExt);
                if (!System.IO.File.Exists(iniPath))
                    return candidate;
            }
            return baseName + " [2]"; // fallback
        }

        // ********************************************************************
        // * Method:  _DuplicateProjectFiles()
        // * Description: Copies the project folder to destFolder, optionally
        // *              including Logs data.
        // *              Returns false on error (errorMsg is set) or cancellation
        // *              (errorMsg is null).
        // ********************************************************************
        private bool _DuplicateProjectFiles(string sourceFolder, string destFolder, bool includeData,
            out string errorMsg)
        {
            // errorMsg starts as an empty string. It becomes null only on cancellation and error
            // text only on failure. A true result leaves it empty.
            errorMsg = "";
            bool showProgress   = false;
            bool createdRoot    = false;
            System.Windows.Input.KeyEventHandler escHandler = null;
            try
            {
                // Records whether this call created the destination. The cleanup paths below then
                // delete only a folder this call made, and never one that already existed.
                createdRoot = !Directory.Exists(destFolder);
                Directory.CreateDirectory(destFolder);

                // Always copy root-level project files from the source project folder.
                string[] rootFiles = Directory.GetFiles(sourceFolder);

                string sourceLogs = Path.Combine(sourceFolder, App.LogsFolderName);
                // Logs data is copied only when the caller asked for it and the source project has
                // a Logs folder.
                bool dataToCopy = includeData && Directory.Exists(sourceLogs);

                // ── Pre-compute total size for progress bar ──────────────────────
                long totalBytes = 0;
                foreach (string f in rootFiles)
                {
                    // A file whose size cannot be read adds nothing to the total instead of
                    // stopping the copy. Because of this the percentage can exceed 100 and is
                    // capped below.
                    try { totalBytes += new FileInfo(f).Length; } catch { }
                }
                if (dataToCopy)
                    totalBytes += _GetDirectoryTotalBytes(sourceLogs);

                // ── Lazy progress-bar setup ──────────────────────────────────────
                var sw          = System.Diagnostics.Stopwatch.StartNew();
                long copiedBytes = 0;
                int  lastPercent = -1;
                var uiPumpSw    = System.Diagnostics.Stopwatch.StartNew();

                // Shows the progress panel, cancel control and wait cursor on first call only. The
                // cancel flag is cleared at that point, so a cancel request made before the bar
                // appears is discarded. The Escape handler marks every key as handled, which
                // blocks other keyboard input to the main window while the bar is up.
                Action ensureProgressShown = () =>
                {
                    if (showProgress) return;
                    showProgress = true;
                    _cancelDuplicateCopyRequested = false;
                    escHandler = (s, e) =>
                    {
                        if (e.Key == System.Windows.Input.Key.Escape)
                            _cancelDuplicateCopyRequested = true;
                        e.Handled = true;
                    };
                    MainWindow.PreviewKeyDown += escHandler;
                    ShowProcessingProgressBar    = true;
                    ShowProcessingProgressCancel = true;
                    ProcessingProgressPanelZIndex = 1;
                    WaitCursor();
                };

                // Runs after every chunk written. It adds the chunk to the running total and opens
                // the progress bar once the copy has lasted DuplicateProgressBarShowAfterMs. Until
                // then it returns early, so short copies show no bar and cannot be cancelled.
                Action<long> onBytesCopied = bytes =>
                {
                    copiedBytes += bytes;

                    if (!showProgress && sw.ElapsedMilliseconds >= UiConstants.DuplicateProgressBarShowAfterMs)
                        ensureProgressShown();

                    if (!showProgress) return;

                    // Throwing from inside the callback unwinds through the file copy loops and
                    // lands in the OperationCanceledException handler below.
                    if (_cancelDuplicateCopyRequested)
                        throw new System.OperationCanceledException();

                    // For example, 50 MB copied of 200 MB gives 25. When the total is 0 the bar
                    // reads 100. The message and bar are updated only when the whole percentage
                    // changes.
                    int percent = totalBytes > 0 ? (int)(copiedBytes * 100 / totalBytes) : 100;
                    if (percent > 100) percent = 100;

                    if (percent != lastPercent)
                    {
                        lastPercent = percent;
                        ProcessingProgressMessage = "Duplicating project  (" + percent + "%)";
                        ProcessingProgress        = percent;
                    }

                    // Because the copy runs inside this call, pumping the dispatcher at this
                    // interval is what lets the window repaint and deliver Escape or the cancel
                    // command to the flag.
                    if (uiPumpSw.ElapsedMilliseconds >= UiConstants.DuplicateCopyUiPumpIntervalMs)
                    {
                        App.DoEvents();
                        uiPumpSw.Restart();
                    }
                };

                // ── Copy root-level project files ────────────────────────────────
                foreach (string srcFile in rootFiles)
                {
                    string destFile = Path.Combine(destFolder, Path.GetFileName(srcFile));
                    _CopyFileWithProgress(srcFile, destFile, onBytesCopied);
                }

                // ── Logs folder (only when data is included) ──────────────────
                if (dataToCopy)
                {
                    string destLogs = Path.Combine(destFolder, App.LogsFolderName);
                    _CopyDirectoryRecursive(sourceLogs, destLogs, onBytesCopied);
                }

                return true;
            }
            catch (System.OperationCanceledException)
            {
                // On cancellation, a folder that this call created is deleted together with
                // whatever was already copied. Delete failures are ignored, and the null errorMsg
                // tells the caller the user cancelled.
                if (createdRoot)
                {
                    try { if (Directory.Exists(destFolder)) Directory.Delete(destFolder, true); }
                    catch { }
                }
                errorMsg = null;
                return false;
            }
            catch (Exception ex)
            {
                // removed stays true when the folder was not created here. In that case no cleanup
                // line is added to the message.
                bool removed = true;
                if (createdRoot)
                {
                    try { if (Directory.Exists(destFolder)) Directory.Delete(destFolder, true); }
                    catch { }
                    removed = !Directory.Exists(destFolder);
                }

                // Win32 sharing violations (32) / lock violations (33) mean another
                // process holds the file.
                int win32 = ex.HResult & 0xFFFF;
                // The mask keeps the low 16 bits of the HResult, where the Win32 error code sits.
                bool isLockError = ex is IOException && (win32 == 32 || win32 == 33);

                string cleanupSuffix = !createdRoot ? ""
                    : removed ? "The incomplete copy has been removed."
                    : "The incomplete copy could not be fully removed. You can delete this folder manually:\n" + destFolder;

                if (isLockError)
                {
                    errorMsg = "A file was in use by another program, so the project could not be duplicated.";
                    // _lastDuplicateCopyFile names the file whose open or copy was under way when
                    // the error occurred.
                    if (!string.IsNullOrEmpty(_lastDuplicateCopyFile))
                        errorMsg += "\nLocked file: " + Path.GetFileName(_lastDuplicateCopyFile);
                    if (cleanupSuffix != "")
                        errorMsg += "\n" + cleanupSuffix;
                    errorMsg += "\n\nThis often happens right after a large copy (antivirus or Windows indexing may still be using the new files). Please wait a few seconds and try again.";
                }
                else
                {
                    errorMsg = "The project could not be duplicated:\n" + ex.Message;
                    if (cleanupSuffix != "")
                        errorMsg += "\n\n" + cleanupSuffix;
                }

                return false;
            }
            finally
            {
                // The UI is restored only if the progress bar was actually shown. That covers
                // every way out of the method, including success, cancellation and error.
                if (showProgress)
                {
                    if (escHandler != null)
                        MainWindow.PreviewKeyDown -= escHandler;

                    ProcessingProgressMessage     = "";
                    ProcessingProgress            = 0;
                    ProcessingProgressPanelZIndex = -1;
                    ShowProcessingProgressBar     = false;
                    ShowProcessingProgressCancel  = false;
                    ResetCursor();
                }
            }
        }

        /// <summary>
        /// Recreates sourceDir under destDir, copying files first and then each subdirectory
        /// depth-first. Each chunk is reported to the same callback, so progress covers the whole
        /// tree.
        /// </summary>
        private void _CopyDirectoryRecursive(string sourceDir, string destDir,
            Action<long> onBytesCopied = null)
        {
            Directory.CreateDirectory(destDir);
            foreach (string file in Directory.GetFiles(sourceDir))
                _CopyFileWithProgress(file, Path.Combine(destDir, Path.GetFileName(file)), onBytesCopied);
            foreach (string dir in Directory.GetDirectories(sourceDir))
                _CopyDirectoryRecursive(dir, Path.Combine(destDir, Path.GetFileName(dir)), onBytesCopied);
        }

        // ********************************************************************
        // * Method:  _CopyFileWithProgress()
        // * Description: Copies a file in 1 MB chunks, invoking onBytesCopied for
        // *              each chunk so callers can report progress. Source and
        // *              destination timestamps are preserved.
        // ********************************************************************
        private void _CopyFileWithProgress(string sourcePath, string destPath, Action<long> onBytesCopied)
        {
            // The source path is recorded before opening it and the destination path after. If an
            // open fails, the field names that file, which the lock-error message then reports.
            _lastDuplicateCopyFile = sourcePath;
            using (FileStream src = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024))
            {
                _lastDuplicateCopyFile = destPath;
                // FileMode.Create truncates an existing destination file. FileShare.None keeps
                // other processes from opening the file while it is written.
                using (FileStream dst = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None, 1024 * 1024))
                {
                    byte[] buffer = new byte[1024 * 1024];
                    int bytesRead;
                    while ((bytesRead = src.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        dst.Write(buffer, 0, bytesRead);
                        // The callback receives the byte count of each chunk, which is 1 MB except
                        // for the final partial read.
                        if (onBytesCopied != null) onBytesCopied(bytesRead);
                    }
                }
            }
            // Timestamp copying is done on a best-effort basis. A failure here is swallowed and
            // does not undo or fail the copy.
            try
            {
                File.SetCreationTimeUtc(destPath, File.GetCreationTimeUtc(sourcePath));
                File.SetLastWriteTimeUtc(destPath, File.GetLastWriteTimeUtc(sourcePath));
            }
            catch { }
        }

        /// <summary>
        /// Sums file sizes through the whole tree, counting 0 for any file whose size cannot be
        /// read. This total is the denominator for the duplication percentage.
        /// </summary>
        private static long _GetDirectoryTotalBytes(string dir)
        {
            long total = 0;
            foreach (string f in Directory.GetFiles(dir))
                try { total += new FileInfo(f).Length; } catch { }
            foreach (string d in Directory.GetDirectories(dir))
                total += _GetDirectoryTotalBytes(d);
            return total;
        }

        /// <summary>
        /// Only sets the flag. The copy acts on it only once the progress bar is showing, because
        /// showing the bar clears the flag.
        /// </summary>
        public void RequestCancelDuplicateCopy() => _cancelDuplicateCopyRequested = true;

        // ********************************************************************
        // * Method:  OpenProject()
        // * Description:
        // *******************************************************************
        public OpenProjectError OpenProject(string projectFolderPath, bool onStartup = false)
        {
            // Outside startup, a missing project INI file or a pre-read that finds no sessions
            // returns an error before anything is unloaded. The current project is then left
            // intact. On startup, a missing file lets loading continue and later shows a not-found
            // notice.
            App.UpdateTemplatedFolders(projectFolderPath);

            //*************************************
            // Check if project folder is valid
            //*************************************

            string projectIniPath = Path.Combine(projectFolderPath, App.A4MProjectIniName);
            // A missing file on startup is only recorded here. The reset and read still run, and
            // the flag is checked after reading.
            bool projectFileNotFound = false;
            if (!File.Exists(projectIniPath))
            {
                if (!onStartup)
                    return OpenProjectError.ProjectFileNotFound;
                else
                    projectFileNotFound = true; // project will reset
            }


            //*************************************
            // Check for valid lastProject.ini file
            //*************************************

            int sessions_count = -1;
            // Everything in this block is skipped on startup, since no earlier project is loaded
            // that needs stopping or saving.
            if (!onStartup)
            {
                // Initially check if it will fail, so no need to un-load settings.
                sessions_count = this.Project.ReadProjectIniFile(projectIniPath, true);
                if (sessions_count <= 0)
                    return OpenProjectError.InvalidProject;


                //*************************************
                // Unload current project
                //*************************************

                // Check if any session is running
                if (HasProjectOpened)
                {
                    // Queued runs are cancelled and the exit event is raised before consoles are
                    // killed, so sessions are told to stop before being forced.
                    CancelRunAll();
                    App.ExitSignal.Set();               // inform sessions to exit
                    this.Project.CloseAllConsoles(ClosingMode.Kill); // try to stop any session running

                    // Wait for processes to terminate
                    if (App.GetLiveConsoleCount() > 0)
                    {
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        this.MainWindow.IsEnabled = false;

                        // Set a limit to wait since processes might ignore the 'exit signal' event.
                        const int MAX_WAIT_ITERATIONS = 5;
                        const int CHECKING_INTERVAL_msec = 100;
                        int iter = 0;
                        // Waits at most 5 checks 100 ms apart, about half a second, while pumping
                        // UI messages. After that the load continues even if some consoles are
                        // still alive.
                        while (iter++ < MAX_WAIT_ITERATIONS)
                        {
                            App.DoEvents();
                            if (App.GetLiveConsoleCount() == 0)
                                break;
                            System.Threading.Thread.Sleep(CHECKING_INTERVAL_msec);
                        }

                        this.MainWindow.IsEnabled = true;
                        System.Windows.Input.Mouse.OverrideCursor = null;
                    }
                }
                // Re-set the event flag for a new start
                App.ExitSignal.Reset();


                //*************************************
                // Progress bar shows at large sessions count
                //*************************************

                Update_ShowProcessingProgressBar(sessions_count, App.MinSessionsToShowLoadingProgressBar);


                // When the progress bar is shown for a large project, its panel is raised above
                // the content.
                if (ShowProcessingProgressBar)
                    this.ProcessingProgressPanelZIndex = 1;
            }

            //*************************************
            // Disable UI & save opened project
            //*************************************

            this.IsLoadingProject = true;
            // The UI is disabled and the modified flag is frozen before the reset, so the reload
            // does not mark the project as changed.
            this.MainWindow.IsEnabled = false;
            WaitCursor();

            if (!onStartup)
            {
                // The outgoing project's project, session, app and GUI settings are written before
                // Project.Reset discards them.
                this.Project.SaveProjectIniFile(false);
                SelectedSession?.SaveSessionIniFile(false, false);  // do not show progress bar and result
                SaveAppIniFile();
                Gui.Get().SaveGuiIniFile();
            }

            this.Project.CanChange_IsModified_Flag = false;

            // Reset session filter
            if (_activeFilter != "")
            {
                // The filter is cleared before the reset and cleared again after the pages are
                // built. The saved filter is emptied so it is not restored onto the new project.
                SetSessionFilter("", false);    // parameter 'false': clear it, but do not restore box content.
            }
            _savedActiveFilter = "";

            this.Project.Reset(); // Reset the project to reload

            // The stored index is copied straight into the field because the session list box does
            // not exist yet to report a selection.
            _selectedSessionIndex = this.Project.SelectedSessionIndex; // update session index since listbox is not created

            // Aborts any pending navigation add and stops the navigator from recording pages while
            // the project is rebuilt. Adding is re-enabled near the end.
            _pendingNavigationAdd?.Abort();
            _pendingNavigationAdd = null;
            Navigator.Get().AllowAddingPage = false;

            this.A4MFileManager.LoadTokenizationFileDictionary();
            this.A4MFileManager.LoadSearchListFileDictionary();


            //*************************************
            // Load the new project
            //*************************************

            try
            {
                // This second read loads the project for real. Its count decides which of the
                // branches below runs, and whether the session page is loaded afterwards.
                sessions_count = this.Project.ReadProjectIniFile(projectIniPath, false);

                ResetCursor();
                this.ProcessingProgressMessage = "";
                this.ProcessingProgressPanelZIndex = -1;

                if (projectFileNotFound)
                {
                    this.ShowMsgLastProjectNotFound = true;
                    this.Project.CanChange_IsModified_Flag = true;
                }
                else if (sessions_count <= 0)
                {
                    this.ShowMsgInvalidLastProject = true;
                    this.Project.CanChange_IsModified_Flag = true;
                }
                else
                {
                    //*************************************
                    // Create Project pages
                    //*************************************

                    if (!onStartup)
                    {
                        // The folder is added to the recent projects menu only when the read found
                        // sessions.
                        this.MenuItem_RecentProjects.Insert(projectFolderPath);
                        _CreateProjectPages();

                        //*************************************
                        // Create Session pages
                        //*************************************
                        _CreateSessionPages();

                        // These updates run after the session pages exist, since visible sections
                        // depend on UI elements.
                        this.Project.UpdateVisibleSectionsForAllSessions(); // depends on visibility of UI elements
                        this.Project.UpdateTargetFolderPathFormatForAllSessions();
                        this.Project.UpdateTargetFileNameFormatDictionaryForAllSessions();
                        this.Project.UpdateTargetFileNameFormatForAllSessions();
                    }
                    else if (this.HasLastProjectPath)
                    {
                        this.MenuItem_RecentProjects.Insert(projectFolderPath);
                    }

                    App.CurrentProjectsFolderPath = projectFolderPath;
                    this.Project.CanChange_IsModified_Flag = false; // after creating the pages above

                    // Reset session filter
                    if (_activeFilter != "")
                    {
                        SetSessionFilter("", false);    // parameter 'false': clear it, but do not restore box content.
                    }

                    // The session selection is restored from the index stored in the loaded
                    // project.
                    _SelectSessionFromIndex(this.Project.SelectedSessionIndex);
                }
            }
            catch (System.NullReferenceException exc)
            {
                this.MainWindow.ShowMessage(App.Localized["msgFatalError_1"] + exc.Message + App.Localized["msgFatalError_2"],
                    App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
                this.MainWindow.IsEnabled = true;
                this.IsLoadingProject = false;
                // Both catch blocks show the error, re-enable the window, clear the loading flag
                // and throw ExceptionEx(-1) to the caller. The steps after the try block then do
                // not run.
                throw new ExceptionEx(-1);
            }
            catch (Exception exc)
            {
                this.MainWindow.ShowMessage(App.Localized["msgFatalError_1B"] + exc.Message + App.Localized["msgFatalError_2"],
                    App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
                this.MainWindow.IsEnabled = true;
                this.IsLoadingProject = false;
                throw new ExceptionEx(-1);
            }


            //*************************************
            // Show default page/tab:
            //*************************************

            if (sessions_count > 0)
            {
                // Leave app settings and project settings pages in the state they are in
                if (MainPage?.OverviewFrame.Content == SyviZaSettingsPage)
                    SyviZaSettingsPage.SetIgnoreTabSelection();
                else if (MainPage?.OverviewFrame.Content == ProjectSettingsPage)
                    ProjectSettingsPage.SetIgnoreTabSelection();

                // Load session page (tab changes to first tab if it was showing project or app settings)
                LoadSessionSettingsPage();
            }


            // Changes are tracked again only once all loading and page setup is complete.
            this.Project.CanChange_IsModified_Flag = true;

            Navigator.Get().AllowAddingPage = true;

            // Finished. Re-enable UI
            this.MainWindow.IsEnabled = true;
            this.IsLoadingProject = false;

            this.HasProjectOpened = true;

            UpdateUI_SessionsItems();

            // The backup file is created after the UI is live, whether the read found sessions,
            // found none, or the file was missing on startup.
            this.Project.CreateProjectBackupFile();

            return OpenProjectError.None;
        }


        /// <summary>
        /// Displays a confirmation dialog if any session is running or stopping, offering the
        /// user a chance to stop (saving progress) or to stay and keep working. Returns false
        /// if the user cancels the action; true to proceed.
        /// </summary>
        private bool TryLeaveRunningProject(string question)
        {
            // Returns true straight away when nothing is running or stopping. Otherwise it asks,
            // with No as the default. Progress is saved only on Yes.
            if (!this.HasSessionRunning && !this.HasSessionStopping)
                return true;

            if (this.MainWindow.ShowMessage(question,
                    App.SyviZa, MessageBoxDlgButtons.YesNo,
                    System.Drawing.SystemIcons.Question,
                    MessageBoxDefaultButton.Button2) != MessageBoxDlgResult.Yes)
            {
                return false;
            }

            this.Project.SaveProgressIniFiles();
            return true;
        }

        /// <summary>
        /// Clears the run-all counters and raises change notifications for the three bound
        /// properties. This lets the run-all progress bar hide and the session list commands
        /// re-evaluate.
        /// </summary>
        private void ResetRunAllProgress()
        {
            _runAllInProgress = false;
            _runAllCompletedCount = 0;
            _runAllTotalCount = 0;
            NotifyPropertyChanged("ShowRunAllProgressBar");
            NotifyPropertyChanged("RunAllProgressWidth");
            NotifyPropertyChanged("RunAllProgressText");
            RefreshSessionListCommandsEnabled();
        }

        /// <summary>
        /// Sets the stop-all flag and empties the queue of waiting sessions under _lockSession, so
        /// that no queued session starts while the run-all state is reset.
        /// </summary>
        private void CancelRunAll()
        {
            _hasQueryStopAll = true;
            lock (_lockSession)
            {
                _sessionsWaiting.Clear();
            }
            ResetRunAllProgress();
        }

        // ********************************************************************
        // * Method:  CloseProject()
        // * Description:
        // *******************************************************************
        public void CloseProject()
        {
            // putting this check is redundant since this is a MenuItem command with CommandCanExecuteEvaluator set.
            if (_isInIntroPage)
                return;


            //*************************************
            // If running, confirm if user wants to save progress.
            //*************************************

            // Check if any session is running
            bool anySessionRunning_Or_Stopping = (this.HasSessionRunning || this.HasSessionStopping);

            // When sessions are running or stopping, closing needs a Yes answer, with No as the
            // default button.
            if (anySessionRunning_Or_Stopping)
            {
                string stopSessions = App.Localized["qstSessionsRunning_CloseProject"] ?? "";
                string closing = App.Localized["strClose"] ?? "";
                if (this.MainWindow.ShowMessage(stopSessions, closing,
                            MessageBoxDlgButtons.YesNo, System.Drawing.SystemIcons.Question,
                            MessageBoxDefaultButton.Button2) != MessageBoxDlgResult.Yes)
                {
                    return; // Do not close project (user choice)
                }
            }


            //*************************************
            // Unload current project
            //*************************************

            if (this.HasProjectOpened)
            {
                //*************************************
                // Unload current project: Save states of sessions running
                //*************************************
                if (anySessionRunning_Or_Stopping)
                {
                    // Progress is saved before the consoles are killed, while the running sessions
                    // still hold their state.
                    this.Project.SaveProgressIniFiles();
                }


                //*************************************
                // Force all sessions to exit
                //*************************************
                CancelRunAll();
                // As in OpenProject, sessions are signalled to exit, then remaining consoles are
                // killed. The wait below is again capped at about half a second.
                App.ExitSignal.Set();                // inform sessions to exit
                this.Project.CloseAllConsoles(ClosingMode.Kill); // if there are tasks that can't be stopped (still running), we 'kill them'


                //*************************************
                // Wait for processes to terminate
                //*************************************
                if (App.GetLiveConsoleCount() > 0)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    this.MainWindow.IsEnabled = false;

                    // Set a limit to wait since processes might ignore the 'exit signal' event.
                    const int MAX_WAIT_ITERATIONS = 5;
                    const int CHECKING_INTERVAL_msec = 100;
                    int iter = 0;
                    while (iter++ < MAX_WAIT_ITERATIONS)
                    {
                        App.DoEvents();
                        if (App.GetLiveConsoleCount() == 0)
                            break;
                        System.Threading.Thread.Sleep(CHECKING_INTERVAL_msec);
                    }

                    this.MainWindow.IsEnabled = true;
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }

                // Re-set the event flag for a new start
                App.ExitSignal.Reset();


                //*************************************
                // Save settings files and unload project
                //*************************************

                // To save project settings modified for updating next time
                this.Project.SaveProjectIniFile(false);

                // Settings are saved before Project.Reset so the values written come from the
                // project being closed.
                SelectedSession?.SaveSessionIniFile(false, false);       // do not show progress bar and result

                SaveAppIniFile();

                Gui.Get().SaveGuiIniFile(); // Save GUI settings to ini file



                // Reset project settings and variables.
                // Project changed flag set to false. Project 'closed' (reset) but still in scene, no tab to show 
                // since there are no jobs (sessions)
                this.Project.Reset();


                // Project changed flag still false.
                Navigator.Get().Clear();
                // The navigator history is cleared, and adding pages stays off until a project is
                // opened again.
                _pendingNavigationAdd?.Abort();
                _pendingNavigationAdd = null;
                Navigator.Get().AllowAddingPage = false;


                //*************************************
                // Show Home Page
                //*************************************

                this.HasProjectOpened = false;
                // Clears the open and new-project states and refreshes the title before showing
                // the home page.
                this.IsNewProjectMode = false;
                UpdateMainWindowTitle();

                LoadHomePage();   
            }
        }    
        

        /// <summary>
        /// Conditional visibility of progress bar is only necessary when an user goes through this process multiple times
        /// One time will benefit more with the progress bar visibility.
        /// </summary>
        public void Update_ShowProcessingProgressBar(int sessionsCount, int minSessions)
        {
            // *** application initialized ***
            // - 2 or more: show progress
            if (App.IsInitialized)
            {
                // Once the application is initialized, any load of 2 or more sessions shows the
                // bar. Before initialization, the count must reach minSessions. For example, with
                // minSessions 10, 4 sessions on the first load show no bar, but 4 sessions on a
                // later load do.
                if (sessionsCount > 1)
                    this.ShowProcessingProgressBar = true;
                else
                    this.ShowProcessingProgressBar = false;
            }
            // *** application not yet initialized ***
            // - minSessions or more: show progress
            else
            {
                if (sessionsCount >= minSessions)
                    this.ShowProcessingProgressBar = true;
                else
                    this.ShowProcessingProgressBar = false;
            }
        }

    }
}
