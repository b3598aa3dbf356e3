/*
 * Lets the user pick folders and files for the main window: recent projects, the projects, cache
 * and temp folders, Python DLL folders, a key file to import, source and target mail locations,
 * and a folder tree export file. Most pickers dim the main window, then find a starting path by
 * walking up parent folders until one exists, with a default as fallback. A confirmed choice is
 * written to the SyviZaSettings_VM singleton or to SelectedSession.SessionSettings, normally only
 * when it differs. A new source mail location also rebuilds the session's source folder tree
 * state, and a key import backs up, restores or deletes the existing keys depending on the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using SyviZa.Interfaces;
using SyviZa.Model;
using MVVM;
using Newtonsoft.Json;
using Microsoft.Win32;
using Exception = System.Exception;

namespace SyviZa.ViewModel
{
    public partial class MainWindow_VM : Base_VM, INavigatorObserver
    {
        /// <summary>
        /// Handles a click on a recent-project menu entry by switching to that project when
        /// possible, and otherwise offering to drop the entry from the list.
        /// </summary>
        private void RecentProjects_MenuItemClick(object sender, MenuItem_RecentProjects.MenuItemClickEventArgs e)
        {
            // Both pages are used below, so the click is ignored until they exist.
            if (MainPage == null || SessionSettingsPage == null)
                return;

            // If the main page reports that the settings page cannot be left, the click is dropped
            // and no project is touched.
            if (!MainPage.CanLeaveSettingsPage())
                return;

            // Called before any switch, while the current project is still the open one, so the
            // settings page pushes its bound values first.
            SessionSettingsPage.UpdateBoundSources();

            // This folder exist ?
            if (Directory.Exists(e.ProjectFolderPath))
            {
                // None is what remains when the clicked folder is already the open project or the
                // user declines to leave the running one; neither case shows a message.
                OpenProjectError error = OpenProjectError.None;

                // Not the same project ?
                if (e.ProjectFolderPath != ProjectSettings_VM.Get().ProjectFolderPath)
                {
                    // Leave the current project
                    if (TryLeaveRunningProject(App.Localized["qstSessionsRunning_OpenProject"] ?? ""))
                    {
                        // Try open this project
                        error = OpenProject(e.ProjectFolderPath, false);
                    }
                }

                // Both failure kinds offer the same Yes/No choice, with No preselected through
                // Button2, so pressing Enter keeps the entry.
                if (error == OpenProjectError.ProjectFileNotFound)
                {
                    // Only an explicit Yes removes the entry.
                    if (MainWindow.ShowMessage(App.Localized["qstProjectFileNotFound"] ?? "", App.SyviZa, MessageBoxDlgButtons.YesNo,
                        System.Drawing.SystemIcons.Question, MessageBoxDefaultButton.Button2) ==
                        MessageBoxDlgResult.Yes)
                    {
                        // The entry is keyed by its folder path, the same value the event carried.
                        this.MenuItem_RecentProjects.Remove(e.ProjectFolderPath);
                        // Reloaded after the removal so the home page list no longer shows the
                        // dropped project.
                        HomePage.ReloadProjects();
                    }
                }
                else if (error == OpenProjectError.InvalidProject)
                {
                    // A folder that exists but holds a project the open step rejects gets the same
                    // remove-or-keep prompt.
                    if (MainWindow.ShowMessage(App.Localized["qstInvalidProjectFile"] ?? "", App.SyviZa, MessageBoxDlgButtons.YesNo,
                        System.Drawing.SystemIcons.Question, MessageBoxDefaultButton.Button2) ==
                        MessageBoxDlgResult.Yes)
                    {
                        this.MenuItem_RecentProjects.Remove(e.ProjectFolderPath);
                        HomePage.ReloadProjects();
                    }
                }
            }
            // This folder doesn't exist
            else
            {
                // A missing folder gets the same prompt as a missing project file, since nothing
                // can be opened there.
                if (MainWindow.ShowMessage(App.Localized["qstProjectFileNotFound"] ?? "", App.SyviZa, MessageBoxDlgButtons.YesNo,
                    System.Drawing.SystemIcons.Question, MessageBoxDefaultButton.Button2) ==
                    MessageBoxDlgResult.Yes)
                {
                    this.MenuItem_RecentProjects.Remove(e.ProjectFolderPath);
                    HomePage.ReloadProjects();
                }
            }
        }

        #region Methods

        /// <summary>
        /// Asks the A4MQueryConsoleModel singleton for the default store path of a location. Only
        /// the exact string "Source" selects the source mail format; any other value, such as
        /// "Target", uses the target format. SelectedSession must be non-null, as it is
        /// dereferenced without a check. The path is returned only when ErrorCode is 0; otherwise
        /// the result is an empty string.
        /// </summary>
        public string GetStorePath(string location)
        {
            // The empty string is what callers get on failure, and they treat it as having no
            // starting folder.
            string storePath = "";

            // The format is passed by its enum name through ToString, together with the raw
            // location string.
            GetStorePathArgs args = A4MQueryConsoleModel.Get().GetStorePath(location == "Source" ? SelectedSession!.SessionSettings.SourceMailFormat.ToString()! : SelectedSession!.SessionSettings.TargetMailFormat.ToString()!, location);
            // Any nonzero code discards Result.
            if (args.ErrorCode == 0)
            {
                storePath = args.Result!;
            }

            return storePath;
        }

        /// <summary>
        /// Lets the user choose the folder that holds projects; it does nothing while no project is
        /// loaded.
        /// </summary>
        public void SelectDefaultProjectFolder()
        {
            if (Project == null)
                return;

            // Dims the main window while the modal picker is open; opacity goes back to 1 at the
            // end.
            MainWindow!.Opacity = 0.5;
            string? folderPath;
            string? newProjectsFolderPath;

            // Holds the current setting until a confirmed choice replaces it.
            newProjectsFolderPath = SyviZaSettings_VM.Get().ProjectsFolderPath;

            // Find most recent existing project folder
            try
            {
                // Walks up from the configured path to its nearest existing ancestor. For example,
                // with C:\Work\Projects\Old configured and only C:\Work present, the picker opens
                // at C:\Work.
                folderPath = SyviZaSettings_VM.Get().ProjectsFolderPath;
                // An empty path throws on GetParent. So does a walk past the root, because
                // GetParent returns null there and the next call receives null. Either throw ends
                // in the catch below.
                while (!Directory.Exists(folderPath))
                {
                    folderPath = Directory.GetParent(folderPath)?.ToString();
                }
            }
            catch (Exception)
            {
                // Fallback when no existing ancestor can be found.
                folderPath = App.ProjectsFolderPath;
            }

            // Display folder picker
            try
            {
                // Only the starting path is set; the chosen folder is read from ResultPath.
                FolderPicker folderPicker = new FolderPicker
                {
                    InputPath = folderPath
                };

                // Only a true result applies the choice; a cancel leaves the setting untouched.
                if (folderPicker.ShowDialog() == true)
                {
                    newProjectsFolderPath = folderPicker.ResultPath;
                    // The setting is written only when the chosen folder differs from the current
                    // one.
                    if (newProjectsFolderPath != SyviZaSettings_VM.Get().ProjectsFolderPath)
                    {
                        SyviZaSettings_VM.Get().ProjectsFolderPath = newProjectsFolderPath;
                    }
                }
            }
            catch
            {
                // Any exception while building, showing or reading the picker ends here and is
                // reported in a fixed message box instead of propagating.
                string message = "Error displaying Windows dialog box. This may be due to your Windows setup (e.g. FIPS compliance)." + Environment.NewLine + Environment.NewLine +
                                 "Please contact our support at <helpdesk@vendor.example>";
                MainWindow.ShowMessage(message, App.SyviZa!, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
            }

            // Restores full opacity after success, cancel or error.
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Lets the user choose the cache folder when isCacheFolder is true, or the temp folder
        /// otherwise, and passes the new pair of roots to the console model. Example: isCacheFolder
        /// false and D:\Tmp chosen sets TempFolder to D:\Tmp, then calls SetCacheTempRoot with the
        /// current CacheFolder and D:\Tmp.
        /// </summary>
        public void SelectCacheTempFolder(bool isCacheFolder)
        {
            if (Project == null)
            {
                return;
            }

            MainWindow!.Opacity = 0.5;
            string? folderPath;
            string newCacheTempFolderPath;

            // Starts as the current value of whichever setting isCacheFolder selects.
            newCacheTempFolderPath = isCacheFolder ? SyviZaSettings_VM.Get().CacheFolder : SyviZaSettings_VM.Get().TempFolder;

            // Find most recent existing folder
            try
            {
                // Walks up to the nearest existing ancestor of the selected setting, as in
                // SelectDefaultProjectFolder.
                folderPath = isCacheFolder ? SyviZaSettings_VM.Get().CacheFolder : SyviZaSettings_VM.Get().TempFolder;
                while (!Directory.Exists(folderPath))
                {
                    folderPath = Directory.GetParent(folderPath)?.ToString();
                }
            }
            catch (Exception)
            {
                // Falls back to the app default that matches the folder kind.
                folderPath = isCacheFolder ? App.CacheFolderPath : App.TempFolderPath;
            }

            // Display folder picker
            try
            {
                FolderPicker folderPicker = new FolderPicker
                {
                    InputPath = folderPath
                };

                if (folderPicker.ShowDialog() == true)
                {
                    // ResultPath is taken as non-null once the picker returned true.
                    newCacheTempFolderPath = folderPicker.ResultPath!;
                    // Each branch changes only its own setting, and only when the value differs.
                    if (isCacheFolder && newCacheTempFolderPath != SyviZaSettings_VM.Get().CacheFolder)
                    {
                        SyviZaSettings_VM.Get().CacheFolder = newCacheTempFolderPath;
                        // The setting is written first; the console model then receives both
                        // roots, with the untouched one read back from settings.
                        A4MQueryConsoleModel.Get().SetCacheTempRoot(newCacheTempFolderPath, SyviZaSettings_VM.Get().TempFolder);
                    }
                    else if (!isCacheFolder && newCacheTempFolderPath != SyviZaSettings_VM.Get().TempFolder)
                    {
                        // Temp counterpart: the cache root passed along is the unchanged
                        // CacheFolder.
                        SyviZaSettings_VM.Get().TempFolder = newCacheTempFolderPath;
                        A4MQueryConsoleModel.Get().SetCacheTempRoot(SyviZaSettings_VM.Get().CacheFolder, newCacheTempFolderPath);
                    }
                }
            }
            catch
            {
                // Errors from the picker are reported the same way as in the other folder pickers.
                string message = "Error displaying Windows dialog box. This may be due to your Windows setup (e.g. FIPS compliance)." + Environment.NewLine + Environment.NewLine +
                                 "Please contact our support at <helpdesk@vendor.example>";
                MainWindow.ShowMessage(message, App.SyviZa!, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
            }

            // Restores full opacity.
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Lets the user choose the target mail folder, starting from the parent of the current
        /// TargetMailLocation rather than from the location itself. Unlike
        /// SelectTargetMailLocation, it writes only TargetMailLocation: it records no last location
        /// per format and clears no error description.
        /// </summary>
        public void SelectFolderTargetMailLocation()
        {
            if (SelectedSession == null)
                return;

            MainWindow!.Opacity = 0.5;
            string? mailLocation;
            string? folderPath;
            string newMailLocation;

            // Keeps the current location unless a confirmed choice replaces it.
            newMailLocation = SelectedSession.SessionSettings.TargetMailLocation;

            // Find most recent existing folder
            try
            {
                // Read into a local so the parent walk below works on a copy.
                mailLocation = SelectedSession.SessionSettings.TargetMailLocation;

                // With C:\Mail\Out stored and C:\Mail present, the picker starts at C:\Mail.
                folderPath = Directory.GetParent(mailLocation)?.ToString();
                // Continues upward until an existing folder is found; a null or root path throws
                // into the catch.
                while (!Directory.Exists(folderPath))
                {
                    folderPath = Directory.GetParent(folderPath)?.ToString();
                }
            }
            catch (Exception)
            {
                // Falls back to the console model's default target store path, which is empty if
                // that query fails.
                folderPath = GetStorePath("Target");
            }

            // Display folder picker
            try
            {
                // The picker opens at the computed folder.
                FolderPicker folderPicker = new FolderPicker
                {
                    InputPath = folderPath
                };

                // Only a true result applies the choice.
                if (folderPicker.ShowDialog() == true)
                {
                    newMailLocation = folderPicker.ResultPath;
                    // The session setting is written only on a real change.
                    if (newMailLocation != SelectedSession.SessionSettings.TargetMailLocation)
                    {
                        SelectedSession.SessionSettings.TargetMailLocation = newMailLocation;
                    }
                }
            }
            catch
            {
                // Picker errors are shown in the fixed message box.
                string message = "Error displaying Windows dialog box. This may be due to your Windows setup (e.g. FIPS compliance)." + Environment.NewLine + Environment.NewLine +
                                 "Please contact our support at <helpdesk@vendor.example>";
                MainWindow.ShowMessage(message, App.SyviZa!, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
            }

            // Restores full opacity.
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Lets the user choose the 32-bit or 64-bit Python DLL folder, starting from
        /// dllFolderPath, which may name a file or a folder. Unlike the session pickers, it does
        /// not require a project or session.
        /// </summary>
        public void SelectPythonDLLFolder(string dllFolderPath, bool is64DLL)
        {
            MainWindow!.Opacity = 0.5;

            // Build default folder path
            try
            {
                // The filename
                if (!File.Exists(dllFolderPath) && !Directory.Exists(dllFolderPath))
                {
                    // Runs only when the path is neither an existing file nor an existing folder,
                    // so an existing file path is handed to the picker unchanged.
                    while (!Directory.Exists(dllFolderPath))
                    {
                        try
                        {
                            // At a root, GetParent returns null and ToString throws, which the
                            // inner catch turns into the Documents folder.
                            dllFolderPath = Directory.GetParent(dllFolderPath)!.ToString();
                        }
                        catch (Exception)
                        {
                            // Documents is expected to exist, which ends the loop.
                            dllFolderPath = App.DocumentsFolderPath;
                        }
                    }
                }

                // The folder
                if ((File.GetAttributes(dllFolderPath) & FileAttributes.Directory) ==
                    FileAttributes.Directory && dllFolderPath.EndsWith(@"\"))
                {
                    // Trims a trailing backslash from a folder path, for example C:\Python\
                    // becomes C:\Python, before it is handed to the picker.
                    dllFolderPath = dllFolderPath.Substring(0, dllFolderPath.Length - 1);
                }
            }
            catch (Exception)
            {
                // A failure in GetAttributes or anywhere above falls back to Documents.
                dllFolderPath = App.DocumentsFolderPath;
            }

            // Display folder picker
            try
            {
                // InputPath may be a file path if one was given and exists.
                FolderPicker folderPicker = new FolderPicker
                {
                    InputPath = dllFolderPath
                };

                // Only a true result applies the choice.
                if (folderPicker.ShowDialog() == true)
                {
                    // The parameter is reused to hold the chosen folder.
                    dllFolderPath = folderPicker.ResultPath!;
                    // is64DLL chooses which of the two settings receives the folder.
                    if (is64DLL)
                    {
                        // Written only when the folder differs from the stored 64-bit path.
                        if (dllFolderPath != SyviZaSettings_VM.Get().Python64DllFolderPath)
                        {
                            SyviZaSettings_VM.Get().Python64DllFolderPath = dllFolderPath;
                        }
                    }
                    else
                    {
                        // 32-bit counterpart with the same change check.
                        if (dllFolderPath != SyviZaSettings_VM.Get().Python32DllFolderPath)
                        {
                            SyviZaSettings_VM.Get().Python32DllFolderPath = dllFolderPath;
                        }
                    }
                }
            }
            catch
            {
                // Picker errors are shown in the fixed message box.
                string message = "Error displaying Windows dialog box. This may be due to your Windows setup (e.g. FIPS compliance)." + Environment.NewLine + Environment.NewLine +
                                 "Please contact our support at <helpdesk@vendor.example>";
                MainWindow.ShowMessage(message, App.SyviZa!, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
            }

            // Restores full opacity.
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Imports a license key file. The dialog starts in the last import folder, or in Documents
        /// when that folder is empty or missing. The current keys are saved first, then restored if
        /// the import fails or deleted if it succeeds. A successful import saves the project and
        /// session and refreshes the UI for the new license.
        /// </summary>
        public void SelectImportKeyFile()
        {
            MainWindow!.Opacity = 0.5;

            // Find lastImportKeyFolder folder path
            string folderPath = SyviZaSettings_VM.Get().LastImportKeyFolder!;

            // An empty or deleted last folder falls back to Documents.
            if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
            {
                folderPath = App.DocumentsFolderPath;
            }

            // Display file picker
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = "SyviZa Key File (*.key) | *.key",
                InitialDirectory = folderPath
            };
            // A cancel or null dialog result skips the import.
            if ((bool)openFileDialog.ShowDialog()!)
            {
                try
                {
                    // Every step of the import runs inside the try, so any exception is reported
                    // by the catch as a message box.
                    A4MQueryConsoleModel _consoleModel = A4MQueryConsoleModel.Get();
                    // If Run returns false, nothing more happens and no message is shown.
                    if (_consoleModel!.Run())
                    {
                        // Remembers the folder of the chosen key file before the import runs, so
                        // it is kept even if the import fails.
                        SyviZaSettings_VM.Get().LastImportKeyFolder = Directory.GetParent(openFileDialog.FileName).ToString();
                        // Keeps a copy of the current keys so a failed import can put them back.
                        _Save_A4MKeys();

                        // Import key
                        LicenseArgs? args = _consoleModel.ImportKey(openFileDialog.FileName);

                        // A nonzero ErrorCode means the key was rejected.
                        if (args.ErrorCode != 0)
                        {
                            // Restores the previous keys before showing why the new key failed.
                            _Restore_A4MKeys();

                            // Display the error message
                            _ShowLicenseValidationErrorMessage(ref args);
                        }
                        else
                        {
                            // On success the saved copy is deleted, then the project and the
                            // session are saved, and only then is the UI rebuilt from the new
                            // license.
                            _Delete_A4MKeys();

                            // Update UI
                            #region Update UI

                            // Save the current project in case a change is required
                            Project!.SaveProjectIniFile(false, -1L);

                            // Save the session
                            SelectedSession?.SaveSessionIniFile(false, false);

                            // And update everything according to the license info
                            _PrepareUIAccordingToLicense(args, false);

                            #endregion

                            // Reload the source folder tree and news if need be
                            Project!.ReloadSourceFolderTreesIfNeedBe();
                            // Reloads news only when that is needed, after the license-driven UI
                            // update.
                            ReloadAllNewsIfNeedBe();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Show the error message
                    MainWindow.ShowMessage(ex.Message, App.SyviZa!, MessageBoxDlgButtons.OK, null, MessageBoxDefaultButton.Button1);
                }
            }

            // Restores full opacity on both the success and the error path.
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Lets the user choose the source mail location, using a file dialog for formats that need
        /// a single file and a folder picker for the rest. A new location clears and resets the
        /// session's source folder tree, and rebuilds it when the session has folder tree selection
        /// enabled.
        /// </summary>
        public void SelectSourceMailLocation(string mailLocation = "")
        {
            if (SelectedSession == null)
                return;

            MainWindow!.Opacity = 0.5;

            // Find lastFolderLocation folder path
            string? lastFolderLocation = SyviZaSettings_VM.Get().GetLastSourceMailLocationFromFormat(SelectedSession.SessionSettings.SourceMailFormat);

            // An explicit argument wins; otherwise the last location for the current source format
            // is used, or the source store path when that is empty.
            if (mailLocation == "")
            {
                // A null last location passes this check unchanged, and the walk below then turns
                // it into an empty string.
                mailLocation = lastFolderLocation == "" ? GetStorePath("Source") : lastFolderLocation;
            }

            // Ensure mailLocation is a valid path
            try
            {
                // Only Directory.Exists is checked, so a file path such as C:\Mail\box.pst is
                // reduced to C:\Mail.
                if (!Directory.Exists(mailLocation))
                {
                    // The empty-string check ends the walk once a failure has cleared the path.
                    while (!Directory.Exists(mailLocation) && mailLocation != "")
                    {
                        try
                        {
                            // At a root, GetParent returns null and ToString throws. For example,
                            // Q:\Missing on an absent drive goes to Q:\ and then to an empty
                            // string.
                            mailLocation = Directory.GetParent(mailLocation)!.ToString();
                        }
                        catch (Exception)
                        {
                            // An empty string stops the loop.
                            mailLocation = "";
                        }
                    }
                }

                // For an empty path, GetAttributes throws and the catch keeps the path empty.
                if ((File.GetAttributes(mailLocation) & FileAttributes.Directory) ==
                    FileAttributes.Directory && mailLocation.EndsWith(@"\"))
                {
                    // Drops a trailing backslash, so C:\Mail\ becomes C:\Mail.
                    mailLocation = mailLocation.Substring(0, mailLocation.Length - 1);
                }
            }
            catch (Exception)
            {
                // Any failure leaves no starting folder.
                mailLocation = "";
            }

            // Display file/folder picker
            if (MailFormatHelper.RequiresSingleFile(SelectedSession.SessionSettings.SourceMailFormat))
            {
                // File branch: CheckFileExists means only an existing file can be returned.
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Filter = MailFormatHelper.GetDialogFilter(SelectedSession.SessionSettings.SourceMailFormat),
                    InitialDirectory = mailLocation
                };
                // A cancel or null result keeps everything as it was.
                if ((bool)openFileDialog.ShowDialog()!)
                {
                    // The path of the chosen file becomes the new location.
                    mailLocation = openFileDialog.FileName;
                    // The error description is cleared on every confirmed choice, even when the
                    // location is unchanged.
                    SelectedSession.RemoveSourceMailLocationErrorDescription();
                    // The tree is reset only on an actual change.
                    if (mailLocation != SelectedSession.SessionSettings.SourceMailLocation)
                    {
                        // Update selected session name
                        SessionSettingsPage.SaveSelectedSessionName(mailLocation);

                        // SaveSelectedSessionName runs with the new path before SourceMailLocation
                        // changes.
                        SelectedSession.SessionSettings.SourceMailLocation = mailLocation;
                        // Stores this location as the last one for the current source format,
                        // which is the first fallback in later picks.
                        SelectedSession.SessionSettings.SaveLastSourceMailLocationFromFormat(mailLocation);

                        // The old tree is cleared, the reload link is enabled, its console is
                        // killed and the tree is reset, in that order, before any rebuild.
                        SelectedSession.ClearSourceFolderTree(true, true);
                        SelectedSession.EnableReloadSourceFolderTreeLink = true;
                        SelectedSession.CloseSourceFolderTreeConsole(ClosingMode.Kill);
                        SelectedSession.ResetSourceFolderTree(false);

                        // If folder tree build is checked, build new source folder tree
                        if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
                        {
                            // Rebuilds only when folder tree selection is enabled; otherwise the
                            // user can reload through the enabled link.
                            SelectedSession.BuildSourceFolderTree();
                        }
                    }
                }
            }
            else
            {
                // Folder branch for multi-file formats; it makes the same updates as the file
                // branch.
                try
                {
                    // The picker opens at the walked-up location.
                    FolderPicker folderPicker = new FolderPicker
                    {
                        InputPath = mailLocation
                    };

                    // Only a true result applies the choice.
                    if (folderPicker.ShowDialog() == true)
                    {
                        // The picker's result becomes the new location.
                        mailLocation = folderPicker.ResultPath!;
                        // Cleared on every confirmed choice, as in the file branch.
                        SelectedSession.RemoveSourceMailLocationErrorDescription();
                        // The session name, the location, the last location and the tree reset
                        // follow only on an actual change.
                        if (mailLocation != SelectedSession.SessionSettings.SourceMailLocation)
                        {
                            // Update selected session name
                            SessionSettingsPage.SaveSelectedSessionName(mailLocation);

                            // Set after SaveSelectedSessionName, in the same order as the file
                            // branch.
                            SelectedSession.SessionSettings.SourceMailLocation = mailLocation;
                            SelectedSession.SessionSettings.SaveLastSourceMailLocationFromFormat(mailLocation);

                            // Same tree reset sequence as the file branch.
                            SelectedSession.ClearSourceFolderTree(true, true);
                            SelectedSession.EnableReloadSourceFolderTreeLink = true;
                            SelectedSession.CloseSourceFolderTreeConsole(ClosingMode.Kill);
                            SelectedSession.ResetSourceFolderTree(false);

                            // If folder tree build is checked, build new source folder tree
                            if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
                            {
                                // Rebuilds only when folder tree selection is enabled.
                                SelectedSession.BuildSourceFolderTree();
                            }
                        }
                    }
                }
                catch
                {
                    // Picker errors are shown in the fixed message box.
                    string message = "Error displaying Windows dialog box. This may be due to your Windows setup (e.g. FIPS compliance)." + Environment.NewLine + Environment.NewLine +
                                     "Please contact our support at <helpdesk@vendor.example>";
                    MainWindow.ShowMessage(message, App.SyviZa!, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
                }
            }

            // Restores full opacity.
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Works like SelectSourceMailLocation but always uses the folder picker, whatever the
        /// format. It also repeats the walk into folderPath before opening the picker.
        /// </summary>
        public void SelectSourceMailFolderLocation(string mailLocation = "")
        {
            if (SelectedSession == null)
                return;

            MainWindow!.Opacity = 0.5;

            // Find lastFolderLocation folder path
            string? lastFolderLocation = SyviZaSettings_VM.Get().GetLastSourceMailLocationFromFormat(SelectedSession.SessionSettings.SourceMailFormat);

            // The starting location is resolved as in SelectSourceMailLocation.
            if (mailLocation == "")
            {
                mailLocation = lastFolderLocation == "" ? GetStorePath("Source") : lastFolderLocation;
            }

            // Ensure mailLocation is a valid path
            try
            {
                // Same parent walk as SelectSourceMailLocation; an unusable path becomes an empty
                // string.
                if (!Directory.Exists(mailLocation))
                {
                    while (!Directory.Exists(mailLocation) && mailLocation != "")
                    {
                        try
                        {
                            mailLocation = Directory.GetParent(mailLocation)!.ToString();
                        }
                        catch (Exception)
                        {
                            mailLocation = "";
                        }
                    }
                }

                // Trailing backslash trim, as above.
                if ((File.GetAttributes(mailLocation) & FileAttributes.Directory) ==
                    FileAttributes.Directory && mailLocation.EndsWith(@"\"))
                {
                    mailLocation = mailLocation.Substring(0, mailLocation.Length - 1);
                }
            }
            catch (Exception)
            {
                // Any failure leaves an empty location.
                mailLocation = "";
            }

            // Starts empty so the picker gets an empty path if the walk below throws at once.
            string? folderPath = "";

            try
            {
                // If mailLocation is empty, GetParent throws before any assignment, so folderPath
                // stays empty.
                folderPath = mailLocation;
                // An existing folder is left as it is.
                while (!Directory.Exists(folderPath))
                {
                    // At the root the result is null, and the next GetParent throws into the empty
                    // catch, leaving folderPath null.
                    folderPath = Directory.GetParent(folderPath)?.ToString();
                }
            }
            catch (Exception)
            {
            }

            // Display file/folder picker
            try
            {
                // The picker opens at folderPath, which may be empty or null.
                FolderPicker folderPicker = new FolderPicker
                {
                    InputPath = folderPath
                };

                // Only a true result applies the choice.
                if (folderPicker.ShowDialog() == true)
                {
                    mailLocation = folderPicker.ResultPath!;
                    // Cleared on every confirmed choice.
                    SelectedSession.RemoveSourceMailLocationErrorDescription();
                    // The source tree is reset only on an actual change.
                    if (mailLocation != SelectedSession.SessionSettings.SourceMailLocation)
                    {
                        // Update selected session name
                        SessionSettingsPage.SaveSelectedSessionName(mailLocation);

                        // Set after SaveSelectedSessionName has seen the new path.
                        SelectedSession.SessionSettings.SourceMailLocation = mailLocation;
                        SelectedSession.SessionSettings.SaveLastSourceMailLocationFromFormat(mailLocation);

                        // Same tree reset order as in SelectSourceMailLocation.
                        SelectedSession.ClearSourceFolderTree(true, true);
                        SelectedSession.EnableReloadSourceFolderTreeLink = true;
                        SelectedSession.CloseSourceFolderTreeConsole(ClosingMode.Kill);
                        SelectedSession.ResetSourceFolderTree(false);

                        // If folder tree build is checked, build new source folder tree
                        if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
                        {
                            // Rebuilds only when folder tree selection is enabled.
                            SelectedSession.BuildSourceFolderTree();
                        }
                    }
                }
            }
            catch
            {
                // Picker errors are shown in the fixed message box.
                string message = "Error displaying Windows dialog box. This may be due to your Windows setup (e.g. FIPS compliance)." + Environment.NewLine + Environment.NewLine +
                                 "Please contact our support at <helpdesk@vendor.example>";
                MainWindow.ShowMessage(message, App.SyviZa!, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
            }

            // Restores full opacity.
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Works like SelectSourceMailLocation but always uses the file dialog with the source
        /// format's filter. The dialog is not wrapped in a try.
        /// </summary>
        public void SelectSourceMailFileLocation(string mailLocation = "")
        {
            if (SelectedSession == null)
                return;

            MainWindow!.Opacity = 0.5;

            // Find lastFolderLocation folder path
            string? lastFolderLocation = SyviZaSettings_VM.Get().GetLastSourceMailLocationFromFormat(SelectedSession.SessionSettings.SourceMailFormat);

            // The starting location is resolved as in SelectSourceMailLocation.
            if (mailLocation == "")
            {
                mailLocation = lastFolderLocation == "" ? GetStorePath("Source") : lastFolderLocation;
            }

            // Ensure mailLocation is a valid path
            try
            {
                // The same walk reduces an existing file path to its folder, which becomes the
                // dialog's InitialDirectory.
                if (!Directory.Exists(mailLocation))
                {
                    while (!Directory.Exists(mailLocation) && mailLocation != "")
                    {
                        try
                        {
                            mailLocation = Directory.GetParent(mailLocation)!.ToString();
                        }
                        catch (Exception)
                        {
                            mailLocation = "";
                        }
                    }
                }

                // Trailing backslash trim, as above.
                if ((File.GetAttributes(mailLocation) & FileAttributes.Directory) ==
                    FileAttributes.Directory && mailLocation.EndsWith(@"\"))
                {
                    mailLocation = mailLocation.Substring(0, mailLocation.Length - 1);
                }
            }
            catch (Exception)
            {
                // Any failure leaves an empty InitialDirectory.
                mailLocation = "";
            }

            // The filter comes from the source format; CheckFileExists limits the result to
            // existing files.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = MailFormatHelper.GetDialogFilter(SelectedSession.SessionSettings.SourceMailFormat),
                InitialDirectory = mailLocation
            };
            // A cancel or null result changes nothing.
            if ((bool)openFileDialog.ShowDialog()!)
            {
                // The chosen file becomes the new location.
                mailLocation = openFileDialog.FileName;
                // Cleared on every confirmed choice.
                SelectedSession.RemoveSourceMailLocationErrorDescription();
                // The session name, the location, the last location and the tree reset follow only
                // on an actual change.
                if (mailLocation != SelectedSession.SessionSettings.SourceMailLocation)
                {
                    // Update selected session name
                    SessionSettingsPage.SaveSelectedSessionName(mailLocation);

                    SelectedSession.SessionSettings.SourceMailLocation = mailLocation;
                    SelectedSession.SessionSettings.SaveLastSourceMailLocationFromFormat(mailLocation);

                    // Same tree reset order as the other source pickers.
                    SelectedSession.ClearSourceFolderTree(true, true);
                    SelectedSession.EnableReloadSourceFolderTreeLink = true;
                    SelectedSession.CloseSourceFolderTreeConsole(ClosingMode.Kill);
                    SelectedSession.ResetSourceFolderTree(false);

                    // If folder tree build is checked, build new source folder tree
                    if (SelectedSession.SessionSettings.IsChecked_SelectInFolderTree)
                    {
                        // Rebuilds only when folder tree selection is enabled.
                        SelectedSession.BuildSourceFolderTree();
                    }
                }
            }

            // Restores full opacity.
            MainWindow.Opacity = 1;
        }

        // Select the source folder tree export location
        public void SelectExportSourceFolderTreeLocation(string exportLocation = "")
        {
            // Writes the loaded source folder tree to a text file chosen by the user, then starts
            // that file. The start folder is the argument, else the project folder, else Documents
            // when the project folder is empty.
            if (SelectedSession == null)
                return;

            MainWindow!.Opacity = 0.5;

            // Find lastFolderLocation folder path
            string projectFolderPath = ProjectSettings_VM.Get().ProjectFolderPath;

            if (exportLocation == "")
            {
                // An empty project folder path falls back to Documents.
                exportLocation = projectFolderPath == "" ? App.DocumentsFolderPath : projectFolderPath;
            }

            // Ensure exportLocation is a valid path
            try
            {
                // Unlike the mail pickers, an existing file is accepted as it is; only a missing
                // path is walked up.
                if (!File.Exists(exportLocation) && !Directory.Exists(exportLocation))
                {
                    while (!Directory.Exists(exportLocation) && exportLocation != "")
                    {
                        try
                        {
                            // A root path throws here and clears exportLocation, which ends the
                            // loop.
                            exportLocation = Directory.GetParent(exportLocation)!.ToString();
                        }
                        catch (Exception)
                        {
                            exportLocation = "";
                        }
                    }
                }

                if ((File.GetAttributes(exportLocation) & FileAttributes.Directory) ==
                    FileAttributes.Directory && exportLocation.EndsWith(@"\"))
                {
                    // Drops a trailing backslash, as in the mail pickers.
                    exportLocation = exportLocation.Substring(0, exportLocation.Length - 1);
                }
            }
            catch (Exception)
            {
                // Any failure leaves no initial directory.
                exportLocation = "";
            }

            // Display file picker
            string filter = "Text File (*.txt)|*.txt";
            // The suggested name is "Folders - " followed by the session name and .txt;
            // AddExtension appends .txt when the user types none.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = ".txt",
                FileName = "Folders - " + SelectedSession.Name + ".txt",
                Filter = filter,
                InitialDirectory = exportLocation
            };
            // A cancel or null result exports nothing.
            if ((bool)saveFileDialog.ShowDialog()!)
            {
                // The full path of the chosen file replaces the start folder.
                exportLocation = saveFileDialog.FileName;

                // Export the source folder tree to the file
                if (SelectedSession.IsSourceFolderTreeLoaded)
                {
                    // Exports only when the tree is loaded; otherwise confirming the dialog writes
                    // nothing.
                    SelectedSession.ManageFolderTree.Export(SelectedSession.SourceFolderTreeView, SelectedSession.CounterFolderTreeItems, SelectedSession.HideEmptyFolders, exportLocation);

                    // Open the text file
                    Process.Start(exportLocation);
                }
            }

            // Restores full opacity.
            MainWindow.Opacity = 1;
        }

        #region Target

        /// <summary>
        /// Lets the user choose the target location. For a PST target format, a file dialog sets
        /// TargetPstFile; for other formats, a folder picker sets TargetMailLocation and records it
        /// as the last location for the format.
        /// </summary>
        public void SelectTargetMailLocation(string mailLocation = "")
        {
            if (SelectedSession == null)
                return;

            MainWindow!.Opacity = 0.5;

            // Find lastMailLocation folder path
            string? lastMailLocation = SyviZaSettings_VM.Get().GetLastTargetMailLocationFromFormat(SelectedSession.SessionSettings.TargetMailFormat);

            if (mailLocation == "")
            {
                // An explicit argument wins; otherwise the last target location for the format is
                // used, or the target store path when that is empty.
                mailLocation = lastMailLocation == "" ? GetStorePath("Target") : lastMailLocation;
            }

            // Ensure mailLocation is a valid path
            try
            {
                // Walks up to an existing folder; a null or root path clears the location.
                if (!Directory.Exists(mailLocation))
                {
                    while (!Directory.Exists(mailLocation) && mailLocation != "")
                    {
                        try
                        {
                            mailLocation = Directory.GetParent(mailLocation)!.ToString();
                        }
                        catch (Exception)
                        {
                            mailLocation = "";
                        }
                    }
                }

                // For an empty location, GetAttributes throws and the catch keeps it empty.
                if ((File.GetAttributes(mailLocation) & FileAttributes.Directory) ==
                    FileAttributes.Directory && mailLocation.EndsWith(@"\"))
                {
                    // Drops a trailing backslash.
                    mailLocation = mailLocation.Substring(0, mailLocation.Length - 1);
                }
            }
            catch (Exception)
            {
                // Any failure leaves no starting folder.
                mailLocation = "";
            }

            // Display file/folder picker
            if (MailFormatHelper.IsPstFormat(SelectedSession.SessionSettings.TargetMailFormat))
            {
                // With both checks off, a file name that does not exist yet can be entered, so a
                // new PST file can be named.
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    CheckFileExists = false,
                    CheckPathExists = false,
                    Filter = MailFormatHelper.GetDialogFilter(MailFormat.PST),
                    InitialDirectory = mailLocation
                };
                // A cancel or null result leaves TargetPstFile as it was.
                if ((bool)openFileDialog.ShowDialog()!)
                {
                    // The chosen file name becomes the new location.
                    mailLocation = openFileDialog.FileName;
                    // Written only on a real change.
                    if (mailLocation != SelectedSession.SessionSettings.TargetPstFile)
                    {
                        SelectedSession.SessionSettings.TargetPstFile = mailLocation;
                    }
                }

                // Remove error description if any
                if (SelectedSession.SessionSettings.TargetPstFile != "")
                {
                    // Runs after the dialog whether or not it was confirmed, whenever
                    // TargetPstFile already holds a value.
                    SelectedSession.RemoveTargetPstFileErrorDescription();
                }
            }
            else
            {
                // Folder branch for the other target formats.
                try
                {
                    FolderPicker folderPicker = new FolderPicker
                    {
                        InputPath = mailLocation
                    };

                    if (folderPicker.ShowDialog() == true)
                    {
                        mailLocation = folderPicker.ResultPath!;
                        // Cleared on every confirmed choice, before the change check.
                        SelectedSession.RemoveTargetMailLocationErrorDescription();
                        // Both the location and its per-format history are written only on a real
                        // change.
                        if (mailLocation != SelectedSession.SessionSettings.TargetMailLocation)
                        {
                            SelectedSession.SessionSettings.TargetMailLocation = mailLocation;
                            // Records the location for the current target format, which is the
                            // first fallback in later picks.
                            SelectedSession.SessionSettings.SaveLastTargetMailLocationFromFormat(mailLocation);
                        }
                    }
                }
                catch
                {
                    // Picker errors are shown in the fixed message box.
                    string message = "Error displaying Windows dialog box. This may be due to your Windows setup (e.g. FIPS compliance)." + Environment.NewLine + Environment.NewLine +
                                     "Please contact our support at <helpdesk@vendor.example>";
                    MainWindow.ShowMessage(message, App.SyviZa!, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
                }
            }

            // Restores full opacity.
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Lets the user choose the target cloud attachment folder and stores it in
        /// TargetCloudAttachmentLocation.
        /// </summary>
        public void SelectTargetCloudAttachmentLocation(string mailLocation = "")
        {
            if (SelectedSession == null)
                return;

            MainWindow!.Opacity = 0.5;

            // Always empty, so without an argument the start is always the target store path.
            string? lastMailLocation = "";
            if (mailLocation == "")
            {
                // The branch on lastMailLocation therefore always takes GetStorePath("Target").
                mailLocation = lastMailLocation == "" ? GetStorePath("Target") : lastMailLocation;
            }

            // Ensure mailLocation is a valid path
            try
            {
                // Same parent walk as the other pickers; an unusable path becomes empty.
                if (!Directory.Exists(mailLocation))
                {
                    while (!Directory.Exists(mailLocation) && mailLocation != "")
                    {
                        try
                        {
                            mailLocation = Directory.GetParent(mailLocation)!.ToString();
                        }
                        catch (Exception)
                        {
                            mailLocation = "";
                        }
                    }
                }

                // Drops a trailing backslash; any failure in this block empties the location.
                if ((File.GetAttributes(mailLocation) & FileAttributes.Directory) ==
                    FileAttributes.Directory && mailLocation.EndsWith(@"\"))
                {
                    mailLocation = mailLocation.Substring(0, mailLocation.Length - 1);
                }
            }
            catch (Exception)
            {
                mailLocation = "";
            }

            // Display folder picker
            {
                try
                {
                    // The bare block around the picker only limits scope.
                    FolderPicker folderPicker = new FolderPicker
                    {
                        InputPath = mailLocation
                    };

                    // Only a true result applies the choice.
                    if (folderPicker.ShowDialog() == true)
                    {
                        mailLocation = folderPicker.ResultPath!;
                        // Clears the target mail location error description, not a separate one
                        // for attachments.
                        SelectedSession.RemoveTargetMailLocationErrorDescription();
                        // Written only on a real change, and no per-format history is kept.
                        if (mailLocation != SelectedSession.SessionSettings.TargetCloudAttachmentLocation)
                        {
                            SelectedSession.SessionSettings.TargetCloudAttachmentLocation = mailLocation;
                        }
                    }
                }
                catch
                {
                    // Picker errors are shown in the fixed message box.
                    string message = "Error displaying Windows dialog box. This may be due to your Windows setup (e.g. FIPS compliance)." + Environment.NewLine + Environment.NewLine +
                                     "Please contact our support at <helpdesk@vendor.example>";
                    MainWindow.ShowMessage(message, App.SyviZa!, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
                }
            }

            // Restores full opacity.
            MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Repeats the steps of SelectTargetMailLocation: a PST file dialog for PST target formats,
        /// and a folder picker with per-format history for the rest.
        /// </summary>
        public void SelectTargetMailFolderLocation(string mailLocation = "")
        {
            if (SelectedSession == null)
                return;

            MainWindow!.Opacity = 0.5;

            // Find lastMailLocation folder path
            string? lastMailLocation = SyviZaSettings_VM.Get().GetLastTargetMailLocationFromFormat(SelectedSession.SessionSettings.TargetMailFormat);

            if (mailLocation == "")
            {
                // Resolved in the same order as in SelectTargetMailLocation: the argument, then
                // the last location for the format, then the store path.
                mailLocation = lastMailLocation == "" ? GetStorePath("Target") : lastMailLocation;
            }

            // Ensure mailLocation is a valid path
            try
            {
                // Walks up to an existing folder; a null or root path clears the location.
                if (!Directory.Exists(mailLocation))
                {
                    while (!Directory.Exists(mailLocation) && mailLocation != "")
                    {
                        try
                        {
                            mailLocation = Directory.GetParent(mailLocation)!.ToString();
                        }
                        catch (Exception)
                        {
                            mailLocation = "";
                        }
                    }
                }

                // Drops a trailing backslash; any failure empties the location.
                if ((File.GetAttributes(mailLocation) & FileAttributes.Directory) ==
                    FileAttributes.Directory && mailLocation.EndsWith(@"\"))
                {
                    mailLocation = mailLocation.Substring(0, mailLocation.Length - 1);
                }
            }
            catch (Exception)
            {
                mailLocation = "";
            }

            // Display file/folder picker
            if (MailFormatHelper.IsPstFormat(SelectedSession.SessionSettings.TargetMailFormat))
            {
                // Both checks are off so that a new PST file name can be entered.
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    CheckFileExists = false,
                    CheckPathExists = false,
                    Filter = MailFormatHelper.GetDialogFilter(MailFormat.PST),
                    InitialDirectory = mailLocation
                };
                // A cancel or null result leaves TargetPstFile unchanged.
                if ((bool)openFileDialog.ShowDialog()!)
                {
                    mailLocation = openFileDialog.FileName;
                    // Written only on a real change.
                    if (mailLocation != SelectedSession.SessionSettings.TargetPstFile)
                    {
                        SelectedSession.SessionSettings.TargetPstFile = mailLocation;
                    }
                }

                // Remove error description if any
                if (SelectedSession.SessionSettings.TargetPstFile != "")
                {
                    // Runs whenever TargetPstFile holds a value, confirmed or not.
                    SelectedSession.RemoveTargetPstFileErrorDescription();
                }
            }
            else
            {
                try
                {
                    // Folder branch for the other target formats.
                    FolderPicker folderPicker = new FolderPicker
                    {
                        InputPath = mailLocation
                    };

                    if (folderPicker.ShowDialog() == true)
                    {
                        mailLocation = folderPicker.ResultPath!;
                        // Cleared on every confirmed choice, before the change check.
                        SelectedSession.RemoveTargetMailLocationErrorDescription();
                        if (mailLocation != SelectedSession.SessionSettings.TargetMailLocation)
                        {
                            SelectedSession.SessionSettings.TargetMailLocation = mailLocation;
                            // Records the location for the current target format.
                            SelectedSession.SessionSettings.SaveLastTargetMailLocationFromFormat(mailLocation);
                        }
                    }
                }
                catch
                {
                    // Picker errors are shown in the fixed message box.
                    string message = "Error displaying Windows dialog box. This may be due to your Windows setup (e.g. FIPS compliance)." + Environment.NewLine + Environment.NewLine +
                                     "Please contact our support at <helpdesk@vendor.example>";
                    MainWindow.ShowMessage(message, App.SyviZa!, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Error, MessageBoxDefaultButton.Button1);
                }
            }

            // Restores full opacity.
            MainWindow.Opacity = 1;
        }

        #endregion
        #endregion
    }
}
