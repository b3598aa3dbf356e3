/*
 * Loads the application's INI settings into the shared SyviZaSettings_VM singleton at startup, and
 * drives the main window's progress-log and error-log views, file actions, session-list visibility
 * and settings-page navigation. _ReadAppIniFile reads keys section by section in an order that
 * matters: the cache folder is known before any cache reset, and the projects folder is known
 * before recent-project paths are resolved. Each log reader loads its file into a raw line list
 * and a displayed collection under its own lock, and the copy methods slice that raw list under
 * the same lock. ShowSessionList reshapes the main page's grid columns and parks or restores the
 * active session filter. The settings-page loaders swap the overview frame content and then defer
 * adding the page to the Navigator until the dispatcher reaches Loaded priority.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using SyviZa.Interfaces;
using SyviZa.Model;
using SyviZa.Tools;
using SyviZa.View;
using Application = System.Windows.Application;

namespace SyviZa.ViewModel
{
    public partial class MainWindow_VM : MVVM.Base_VM, INavigatorObserver
    {
        // ----------------------------------------------------------------------------------------
        // Methods
        // ----------------------------------------------------------------------------------------

        void _ReadAppIniFile()
        {
            // Cleared first so that it ends up true only if the [Project] LastProjectPath key or a
            // [recentprojects] entry is found below.
            HasLastProjectPath = false;

            // Start in auto theme mode and notify the UI so that it reflects the theme at startup.
            SyviZaSettings_VM.Get().ThemeMode = ThemeMode.Auto;
            // Both notifications go out before the file is read, so the UI shows the automatic
            // theme even if reading fails and the outer catch swallows the error.
            NotifyPropertyChanged(nameof(ThemeMode));
            NotifyPropertyChanged(nameof(DarkMode));

            // Any exception inside this block ends reading at that point. Settings already
            // assigned keep their new values, and every later key keeps its previous value,
            // because the outer catch does nothing.
            try
            {
                // ReadAppIniFile loads the file's content into the reader. Every Read call below
                // returns false when its key is absent, and in that case the setting is left alone
                // unless an else branch gives an explicit default.
                var iniFileReader = new IniFileReader(App.A4MIniPath);
                iniFileReader.ReadAppIniFile();

                // Version "1.0" or "1.1" requires a reset of the cache folders.
                var doResetCacheAndTempFolders = false;
                // A missing FileVersion key counts as an old file and also triggers the reset. For
                // example, a file with no [INI] section sets doResetCacheAndTempFolders to true,
                // just as "1.0" does.
                if (iniFileReader.Read("INI", "FileVersion", out string strValue))
                {
                    if (strValue == "1.0" || strValue == "1.1") doResetCacheAndTempFolders = true;
                }
                else
                {
                    doResetCacheAndTempFolders = true;
                }

                // Keys with no else branch, such as this one, keep whatever value the settings
                // object already holds when they are missing from the file.
                if (iniFileReader.Read("App", "CheckAppUpdate", out bool bValue))
                {
                    SyviZaSettings_VM.Get().CheckAppUpdate = bValue;
                }

                if (iniFileReader.Read("App", "ReopenLastProjectOnStartup", out bValue))
                {
                    SyviZaSettings_VM.Get().ReopenLastProjectOnStartup = bValue;
                }

                if (iniFileReader.Read("App", "DarkMode", out bValue))
                {
                    SyviZaSettings_VM.Get().DarkMode = bValue;
                    // Notify the DarkMode property directly so the themed resources flip
                    // as soon as the saved preference is known.
                    NotifyPropertyChanged(nameof(DarkMode));
                }

                if (iniFileReader.Read("App", "ShowSessionListByDefault", out bValue))
                {
                    SyviZaSettings_VM.Get().ShowSessionListByDefault = bValue;
                }

                if (iniFileReader.Read("App", "LicenseValidityWarning", out bValue))
                {
                    SyviZaSettings_VM.Get().LicenseValidityWarning = bValue;
                }

                // Unlike most keys, a missing VersionLatest is forced to null rather than left as
                // it was.
                if (iniFileReader.Read("App", "VersionLatest", out int intValue))
                {
                    SyviZaSettings_VM.Get().VersionLatest = intValue;
                }
                else
                {
                    SyviZaSettings_VM.Get().VersionLatest = null;
                }

                if (iniFileReader.Read("App", "ProjectsFolderPath", out strValue))
                {
                    // On a USB key the stored path is ignored and App.ProjectsFolderPath is always
                    // used. Otherwise an empty value also falls back to App.ProjectsFolderPath,
                    // and a non-empty value is trimmed. A missing key leaves the setting unchanged
                    // in both cases.
                    if (App.OnUsbKey)
                    {
                        SyviZaSettings_VM.Get().ProjectsFolderPath = App.ProjectsFolderPath;
                    }
                    else
                    {
                        SyviZaSettings_VM.Get().ProjectsFolderPath = strValue == "" ? App.ProjectsFolderPath : strValue.Trim();
                    }
                }

                if (iniFileReader.Read("App", "AlternateProjectsFolderPath", out strValue))
                {
                    SyviZaSettings_VM.Get().AlternateProjectsFolderPath = strValue.Trim();
                }

                // Only the exact string "Sent" gives true. Any other stored value, such as
                // "Received", gives false, and a missing key gives true.
                if (iniFileReader.Read("App", "DisplayDate", out strValue))
                {
                    SyviZaSettings_VM.Get().SentIsPreferredDate = strValue == "Sent";
                }
                else
                {
                    SyviZaSettings_VM.Get().SentIsPreferredDate = true;
                }

                if (iniFileReader.Read("App", "LogSilentExceptions", out bValue))
                {
                    SyviZaSettings_VM.Get().LogSilentExceptions = bValue;
                }
                else
                {
                    SyviZaSettings_VM.Get().LogSilentExceptions = false;
                }


                // CacheFolder has to be read before the reset block below, because the reset
                // deletes from the configured folder when one is set.
                if (iniFileReader.Read("App", "CacheFolder", out strValue))
                {
                    SyviZaSettings_VM.Get().CacheFolder = strValue;
                }

                // The reset deletes the Mailboxes folder under the cache root, together with
                // everything in it. An empty or missing CacheFolder falls back to
                // App.CacheFolderPath. A failed delete, such as on a folder that does not exist,
                // is ignored so that reading goes on.
                if (doResetCacheAndTempFolders)
                {
                    // In this version, the cache path is not global anymore.
                    // We remove the mailboxes directory in the config folder to start clean.

                    var cacheRootPath = SyviZaSettings_VM.Get().CacheFolder;
                    if (string.IsNullOrEmpty(cacheRootPath))
                    {
                        cacheRootPath = App.CacheFolderPath;
                    }

                    // Keep Mailboxes folder but reset sub-folders.
                    cacheRootPath = Path.Combine(cacheRootPath, App.MailboxFolderName);
                    try
                    {
                        Directory.Delete(cacheRootPath, true);
                    }
                    catch (Exception) { }
                }

                // TempFolder is read before SetCacheTempRoot so that the query console model
                // receives both the cache and temp folders from this file.
                if (iniFileReader.Read("App", "TempFolder", out strValue))
                {
                    SyviZaSettings_VM.Get().TempFolder = strValue;
                }

                // This call receives the settings as they stand now, so a CacheFolder or
                // TempFolder key missing from the file passes on whatever value the settings
                // object already held.
                A4MQueryConsoleModel.Get().SetCacheTempRoot(
                    SyviZaSettings_VM.Get().CacheFolder,
                    SyviZaSettings_VM.Get().TempFolder);

                // The 64-bit mode and the Python DLL folder keys are read only on a 64-bit OS. On
                // a 32-bit OS they keep their previous values even if the file contains them.
                if (Is64BitOS)
                {
                    if (iniFileReader.Read("App", "Use64BitMode", out bValue))
                    {
                        SyviZaSettings_VM.Get().Use64BitMode = bValue;
                    }

                    if (iniFileReader.Read("App", "Python32", out strValue))
                    {
                        SyviZaSettings_VM.Get().Python32DllFolderPath = strValue;
                    }

                    if (iniFileReader.Read("App", "Python64", out strValue))
                    {
                        SyviZaSettings_VM.Get().Python64DllFolderPath = strValue;
                    }
                }

                // This Read overload parses the stored text into a member of the given enum type
                // and returns it boxed as Enum, and the cast on the next line unboxes it.
                if (iniFileReader.Read("App", "EmailHashValue", typeof(EmailHashValue), out Enum enumValue))
                {
                    SyviZaSettings_VM.Get().EmailHashValue = (EmailHashValue)enumValue;
                }

                if (iniFileReader.Read("App", "AbortOnBadError", out bValue))
                {
                    SyviZaSettings_VM.Get().AbortOnBadError = bValue;
                }

                if (iniFileReader.Read("App", "UseFolderMapping", out bValue))
                {
                    SyviZaSettings_VM.Get().UseFolderMapping = bValue;
                }

                if (iniFileReader.Read("App", "HideModelsWithoutApiKey", out bValue))
                {
                    SyviZaSettings_VM.Get().HideModelsWithoutApiKey = bValue;
                }

                if (iniFileReader.Read("App", "CreateBackupOnFailure", out bValue))
                {
                    SyviZaSettings_VM.Get().CreateBackupOnFailure = bValue;
                }

                if (iniFileReader.Read("Bates", "BatesNumberingScope", out strValue))
                {
                    // Exactly one of the three scope flags ends up true. "Global" and "Project"
                    // select their own scope, while "Session", any unrecognised value and a
                    // missing key all select session scope.
                    switch (strValue)
                    {
                        case "Global":
                            SyviZaSettings_VM.Get().IsGlobalBatesNumberingScope = true;
                            SyviZaSettings_VM.Get().IsProjectBatesNumberingScope = false;
                            SyviZaSettings_VM.Get().IsSessionBatesNumberingScope = false;
                            break;
                        case "Project":
                            SyviZaSettings_VM.Get().IsGlobalBatesNumberingScope = false;
                            SyviZaSettings_VM.Get().IsProjectBatesNumberingScope = true;
                            SyviZaSettings_VM.Get().IsSessionBatesNumberingScope = false;
                            break;
                        case "Session":
                        default:
                            SyviZaSettings_VM.Get().IsGlobalBatesNumberingScope = false;
                            SyviZaSettings_VM.Get().IsProjectBatesNumberingScope = false;
                            SyviZaSettings_VM.Get().IsSessionBatesNumberingScope = true;
                            break;
                    }
                }
                else
                {
                    // Fallback.
                    SyviZaSettings_VM.Get().IsGlobalBatesNumberingScope = false;
                    SyviZaSettings_VM.Get().IsProjectBatesNumberingScope = false;
                    SyviZaSettings_VM.Get().IsSessionBatesNumberingScope = true;
                }

                if (iniFileReader.Read("Filter", "SmartCaseDetection", out bValue))
                {
                    SyviZaSettings_VM.Get().SmartCaseDetection = bValue;
                }
                else
                {
                    SyviZaSettings_VM.Get().SmartCaseDetection = false;
                }
                // CaseDetection is derived from bValue as it stands after the SmartCaseDetection
                // Read, so it stays consistent with that key whenever the key is present: true
                // maps to Auto and false to Ignore.
                SyviZaSettings_VM.Get().CaseDetection = bValue ? CaseDetection.Auto : CaseDetection.Ignore;

                if (iniFileReader.Read("Filter", "Tokenization", out bValue))
                {
                    SyviZaSettings_VM.Get().Tokenization = bValue;
                }
                else
                {
                    SyviZaSettings_VM.Get().Tokenization = false;
                }
                // TokenizationMode follows the same pattern from the Tokenization Read: true maps
                // to On and false to Off.
                SyviZaSettings_VM.Get().TokenizationMode = bValue ? TokenizationMode.On : TokenizationMode.Off;

                if (iniFileReader.Read("Filter", "IncludeEmptyFolders", out bValue))
                {
                    SyviZaSettings_VM.Get().IncludeEmptyFolders = bValue;
                }
                else
                {
                    SyviZaSettings_VM.Get().IncludeEmptyFolders = true;
                }

                if (iniFileReader.Read("Filter", "SaveIncrementalData", out bValue))
                {
                    SyviZaSettings_VM.Get().SaveIncrementalData = bValue;
                }
                else
                {
                    SyviZaSettings_VM.Get().SaveIncrementalData = true;
                }

                if (iniFileReader.Read("Filter", "ProcessOnlyEmails", out bValue))
                {
                    SyviZaSettings_VM.Get().ProcessOnlyEmails = bValue;
                }

                if (iniFileReader.Read("Filter", "Duplicates", typeof(Duplicates), out enumValue))
                {
                    SyviZaSettings_VM.Get().Duplicates = (Duplicates)enumValue;
                }

                if (iniFileReader.Read("Filter", "MaxSearchSize", out strValue))
                {
                    // MaxSearchSize and MinImageSize are stored as text and mapped to their
                    // setting values by EnumIniConverter rather than parsed as enum names.
                    SyviZaSettings_VM.Get().MaxSearchSize = EnumIniConverter.ConvertStringToMaxSearchSize(strValue);
                }

                if (iniFileReader.Read("Filter", "MinImageSize", out strValue))
                {
                    SyviZaSettings_VM.Get().MinImageSize = EnumIniConverter.ConvertStringToMinImageSize(strValue);
                }

                if (iniFileReader.Read("Filter", "UseStrictAccountOrigin", out bValue))
                {
                    SyviZaSettings_VM.Get().UseStrictAccountOrigin = bValue;
                }

                // The value is also copied into SavMaxConcurrentSessions, so both properties start
                // out equal to the stored number.
                if (iniFileReader.Read("Options", "MaxConcurrentSessions", out intValue))
                {
                    SyviZaSettings_VM.Get().MaxConcurrentSessions = intValue;
                    SyviZaSettings_VM.Get().SavMaxConcurrentSessions = intValue;
                }

                if (iniFileReader.Read("Options", "ProjectNameTemplate", out strValue))
                {
                    SyviZaSettings_VM.Get().ProjectNameTemplate = strValue;
                }

                if (iniFileReader.Read("Options", "ProjectCounterStart", out intValue))
                {
                    SyviZaSettings_VM.Get().ProjectCounterStart = intValue;
                }

                if (iniFileReader.Read("Options", "SessionNameTemplate", out strValue))
                {
                    SyviZaSettings_VM.Get().SessionNameTemplate = strValue;
                }

                if (iniFileReader.Read("Options", "ResetSessionCounter", out bValue))
                {
                    SyviZaSettings_VM.Get().ResetSessionCounter = bValue;
                }

                if (iniFileReader.Read("Options", "SessionCounterStart", out intValue))
                {
                    SyviZaSettings_VM.Get().SessionCounterStart = intValue;
                }

                if (iniFileReader.Read("Options", "PreserveSourcePst", out bValue))
                {
                    SyviZaSettings_VM.Get().PreserveSourcePst = bValue;
                }
                else
                {
                    SyviZaSettings_VM.Get().PreserveSourcePst = true;
                }

                if (iniFileReader.Read("Options", "MboxExt", out strValue))
                {
                    SyviZaSettings_VM.Get().MboxExt = strValue;
                }
                else
                {
                    SyviZaSettings_VM.Get().MboxExt = App.DefaultMboxExt;
                }

                if (iniFileReader.Read("PDF", "AllowEmbeddedAttachments", out bValue))
                {
                    SyviZaSettings_VM.Get().AllowEmbeddedAttachments = bValue;
                }
                else
                {
                    SyviZaSettings_VM.Get().AllowEmbeddedAttachments = false;
                }

                if (iniFileReader.Read("PDF", "AllowEmbeddedFonts", out bValue))
                {
                    SyviZaSettings_VM.Get().AllowEmbeddedFonts = bValue;
                }
                else
                {
                    SyviZaSettings_VM.Get().AllowEmbeddedFonts = true;
                }

                if (iniFileReader.Read("PDF", "Compression", typeof(Compression), out enumValue))
                {
                    SyviZaSettings_VM.Get().Compression = (Compression)enumValue;
                }

                if (iniFileReader.Read("PDF", "DisplayMode", typeof(DisplayMode), out enumValue))
                {
                    SyviZaSettings_VM.Get().DisplayMode = (DisplayMode)enumValue;
                }

                if (iniFileReader.Read("PDF", "FontName", out strValue))
                {
                    // The stored text is a storage name that GetFontNameFromStorageName maps to a
                    // FontName. A missing key defaults to Arial.
                    SyviZaSettings_VM.Get().FontName = SyviZaSettings_VM.Get().GetFontNameFromStorageName(strValue);
                }
                else
                {
                    SyviZaSettings_VM.Get().FontName = FontName.Arial;
                }

                if (iniFileReader.Read("PDF", "FontSize", out strValue))
                {
                    // The stored size (e.g. "9") is prefixed with "_" to match the FontSize member
                    // names, such as FontSize._9.
                    SyviZaSettings_VM.Get().FontSize = _ConvertStringToFontSize(("_" + strValue));
                }
                else
                {
                    // A missing key defaults to size 9. A present value is converted through
                    // _ConvertStringToFontSize with the "_" prefix added.
                    SyviZaSettings_VM.Get().FontSize = FontSize._9;
                }

                if (iniFileReader.Read("PDF", "PageOrientation", typeof(PageOrientation), out enumValue))
                {
                    SyviZaSettings_VM.Get().PageOrientation = (PageOrientation)enumValue;
                }

                if (iniFileReader.Read("PDF", "Margins", typeof(PageMargins), out enumValue))
                {
                    SyviZaSettings_VM.Get().PageMargins = (PageMargins)enumValue;
                }

                if (iniFileReader.Read("PDF", "PaperSize", typeof(PaperSize), out enumValue))
                {
                    SyviZaSettings_VM.Get().PaperSize = (PaperSize)enumValue;
                }

                // Finding this key marks HasLastProjectPath true even when the value is later
                // replaced by the [recentprojects] entry below.
                if (iniFileReader.Read("Project", "LastProjectPath", out strValue))
                {
                    HasLastProjectPath = true;
                    if (App.OnUsbKey)
                    {
                        // A path is treated as absolute if it starts with the directory separator
                        // or has ':' as its second character. For example, "D:\Work\p1" is kept as
                        // it is, while "Projects\p1" becomes AppExeFolderPath combined with
                        // "Projects\p1".
                        if (strValue.StartsWith(Path.DirectorySeparatorChar.ToString()) || (strValue.Length > 1 && strValue.Substring(1, 1) == ":"))
                        {
                            // Has a full path, keep it because user can have moved it manually
                            LastProjectPath = strValue;
                        }
                        else
                        {
                            // Typically where the User took it manually and we are starting on a different PC than the one where the project had been created
                            LastProjectPath = Path.Combine(App.AppExeFolderPath, strValue);
                        }
                    }
                    else
                    {
                        LastProjectPath = strValue;
                    }
                }


                // FindSection returns a line index, and only a result above zero is used. The
                // first non-empty line after the header is taken as the recent project, and when
                // it is found it overrides the LastProjectPath read from [Project].
                var intLine = iniFileReader.FindSection("[recentprojects]");
                if (intLine > 0)
                {
                    try
                    {
                        // Blank lines are skipped by pre-incrementing the index. Any exception
                        // from GetLine, Trim or Path.Combine is caught by the inner catch, which
                        // leaves LastProjectPath as it was.
                        strValue = iniFileReader.GetLine(++intLine).Trim();
                        while (string.IsNullOrEmpty(strValue))
                        {
                            strValue = iniFileReader.GetLine(++intLine).Trim();
                        }
                        // A line that starts with "[" is the next section header, which means the
                        // recent-projects section has no entries.
                        if (strValue.Substring(0, 1) != "[")
                        {
                            HasLastProjectPath = true;
                            if (App.OnUsbKey)
                            {
                                // On a USB key the entry is resolved against ProjectsFolderPath.
                                // That setting was assigned earlier in this method from
                                // App.ProjectsFolderPath when the key was present, so this step
                                // depends on coming after it.
                                var projectsFolderPath = SyviZaSettings_VM.Get().ProjectsFolderPath;
                                LastProjectPath = Path.Combine(projectsFolderPath, strValue);
                            }
                            else
                            {
                                LastProjectPath = strValue;
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads [Bates] StartNumber with ReadSettingsIniFile instead of ReadAppIniFile. The result
        /// is 1 when the key is missing and also when any exception occurs, so callers always get a
        /// number.
        /// </summary>
        public long ReadStartNumberFromAppIniFile()
        {
            long startNumber = 1;

            try
            {
                var iniFileReader = new IniFileReader(App.A4MIniPath);
                iniFileReader.ReadSettingsIniFile();

                if (!iniFileReader.Read("Bates", "StartNumber", out startNumber))
                {
                    startNumber = 1;
                }
            }
            catch (Exception) { startNumber = 1; }

            return startNumber;
        }

        /// <summary>
        /// Starts the file through Process with the "Open" verb and no window. Any failure to start
        /// it is shown to the user as a warning message box and is not rethrown.
        /// </summary>
        public void OpenFile(string filePath)
        {
            Process p = new Process();
            try
            {
                p.StartInfo.FileName = filePath;
                p.StartInfo.Verb = "Open";
                p.StartInfo.CreateNoWindow = true;
                p.Start();
            }
            catch (Exception e)
            {
                MainWindow.ShowMessage(e.Message, App.SyviZa, MessageBoxDlgButtons.OK, 
                    System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false);
            }
        }

        /// <summary>
        /// ClipboardHandler.SetText reports failure by returning an error text, and null means
        /// success.
        /// </summary>
        public void CopyFilePath(string filePath)
        {
            string error = ClipboardHandler.SetText(filePath);
            if (error != null)
            {
                MainWindow.ShowMessage(error, "Copy Error", MessageBoxDlgButtons.OK,
                                                System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false);
            }
        }

        /// <summary>
        /// Any exception from LocateInExplorer is shown as a warning and is not rethrown.
        /// </summary>
        public void LocateFileInExplorer(string filePath)
        {
            try
            {
                Helpers.LocateInExplorer(filePath, true);
            }
            catch (Exception e)
            {
                MainWindow.ShowMessage(e.Message, App.SyviZa, MessageBoxDlgButtons.OK, 
                    System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false);
            }
        }

        /// <summary>
        /// Rebuilds both the raw line list used for copying and the displayed ProgressLogLines
        /// collection from the selected session's progress log. _lockProgressLog keeps this from
        /// interleaving with CopyProgressLog and SetProgressLog.
        /// </summary>
        public void ReloadProgressLog()
        {
            lock (_lockProgressLog)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // The error text is kept so that the message box is shown only after the cursor
                // reset and the scroll notification in the finally block.
                string error = string.Empty;
                try
                {
                    // Both lists are cleared first, so a missing file or a read failure never
                    // leaves stale lines from another session.
                    _progressLogFile_Lines.Clear();
                    ProgressLogLines.Clear();

                    string logFilePath = SelectedSession.ProgressLogFilePath;
                    if (!string.IsNullOrEmpty(logFilePath) && File.Exists(logFilePath))
                    {
                        string fileText;
                        // FileShare.ReadWrite lets the file be opened while another writer still
                        // holds it open, such as a session that is still appending to its log.
                        using (var streamReader = new StreamReader(
                                new FileStream(logFilePath,
                                    FileMode.Open,
                                    FileAccess.Read,
                                    FileShare.ReadWrite,
                                    bufferSize: 4096,
                                    useAsync: false),
                                encoding: System.Text.Encoding.UTF8))
                        {
                            fileText = streamReader.ReadToEnd();
                        }

                        // Lines are split only on "\r\n", so a file ending with a line break
                        // yields a final empty element. A bare "\n" stays inside its line.
                        _progressLogFile_Lines = fileText.Split(new[] { "\r\n" }, StringSplitOptions.None).ToList();
                        // A file that is empty or only whitespace is replaced by a single
                        // placeholder line. An empty file still splits into one empty string, so
                        // it reaches this branch too.
                        if (_progressLogFile_Lines.All(line  => string.IsNullOrWhiteSpace(line)))
                        {
                            _progressLogFile_Lines.Clear();
                            _progressLogFile_Lines.Add("The progress log file is empty.");
                        }

                        ProgressLogLines.ReplaceAll(_progressLogFile_Lines.Select(line => new ProgressLogLine(line)));
                    }
                    else
                    {
                        // Only the displayed collection gets the not-found message. The raw list
                        // stays empty, so CopyProgressLog has nothing to copy.
                        ProgressLogLines.Add(new ProgressLogLine("Progress log file not found."));
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;

                    ProgressLogLines.Clear();
                    // The displayed list is cleared again so that it shows only this message. The
                    // raw list is not reset here and may hold whatever was assigned before the
                    // exception.
                    ProgressLogLines.Add(new ProgressLogLine($"There was a problem reading the progress log file:\n{SelectedSession.ProgressLogFilePath}"));
                }
                finally
                {
                    Mouse.OverrideCursor = null;

                    try
                    {
                        // Dispatcher.Invoke runs the notification synchronously on the UI thread
                        // while this lock is still held. The call is skipped when there is no
                        // current Application, and exceptions from it are swallowed.
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            // To ensure scrolling to end.
                            ProgressLogLines_NotifyCollectionChanged();
                        });
                    }
                    catch (Exception) { }

                    if (!string.IsNullOrEmpty(error))
                    {
                        MainWindow.ShowMessage(error, App.SyviZa, MessageBoxDlgButtons.OK, null, MessageBoxDefaultButton.Button1);
                    }
                }
            }
        }

        /// <summary>
        /// Forces a change notification on the displayed collection, which the view relies on to
        /// scroll to the end.
        /// </summary>
        public void ProgressLogLines_NotifyCollectionChanged()
        {
            ProgressLogLines.NotifyCollectionChanged();
        }

        // Index: zero-based start line index.
        public void CopyProgressLog(int start, int count)
        {
            // Copies from the raw file lines, not the displayed collection, and takes the same
            // lock as ReloadProgressLog so that the list cannot be replaced halfway through.
            lock (_lockProgressLog)
            {
                try
                {
                    // An out-of-range start copies nothing and shows no message.
                    if (start < 0 || start >= _progressLogFile_Lines.Count) return;
                    int actual = Math.Min(count, _progressLogFile_Lines.Count - start);
                    var slice = _progressLogFile_Lines.GetRange(start, actual);
                    string error = ClipboardHandler.SetText(string.Join(Environment.NewLine, slice));
                    if (error != null)
                    {
                        MainWindow.ShowMessage(error, "Copy Error", MessageBoxDlgButtons.OK,
                                                        System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false);
                    }
                }
                catch (Exception e)
                {
                    MainWindow.ShowMessage(e.Message, "Copy Error", MessageBoxDlgButtons.OK, 
                        System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false);
                }
            }
        }

        /// <summary>
        /// Copies the first selCount raw lines, starting at index zero.
        /// </summary>
        public void CopyAllProgressLog(int selCount)
        {
            CopyProgressLog(0, selCount);
        }

        /// <summary>
        /// Name of the session whose progress log was last loaded. SetProgressLog uses it to skip
        /// reloading the same finished session.
        /// </summary>
        private string _currentProgressLogSessionName { get; set; }

        public void SetProgressLog()
        {
            if (SelectedSession == null) return;

            lock (_lockProgressLog)
            {
                // A reload happens only when the session reports its progress log as up to date,
                // and then only if the session is still running, since its log may have grown, or
                // if a different session was selected since the last load.
                if (SelectedSession.IsProgressLogUpToDate())
                {
                    if (SelectedSession.IsRunning || _currentProgressLogSessionName != SelectedSession.Name)
                    {
                        ReloadProgressLog();
                        // The name is recorded after the reload, so a reload that shows a read
                        // error still counts as loaded for this session.
                        _currentProgressLogSessionName = SelectedSession.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the selected session's error log with the shell "Open" verb. A failure, including
        /// a null SelectedSession, is shown as a warning message box.
        /// </summary>
        public void OpenErrorLogFile()
        {
            Process p = new Process();
            try
            {
                p.StartInfo.FileName = SelectedSession.ErrorLogFilePath;
                p.StartInfo.Verb = "Open";
                p.StartInfo.CreateNoWindow = true;
                p.Start();
            }
            catch (Exception e)
            {
                MainWindow.ShowMessage(e.Message, App.SyviZa, MessageBoxDlgButtons.OK, 
                    System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false);
            }
        }

        /// <summary>
        /// With clearLog false the raw and displayed lists are not cleared first; a missing file
        /// then leaves both lists untouched.
        /// </summary>
        public void ReloadErrorLog(bool clearLog = true)
        {
            // _lockErrorLog serialises this method with CopyErrorLog and SetErrorLog in the same
            // way as the progress-log lock.
            lock (_lockErrorLog)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    if (clearLog)
                    {
                        _errorLogFile_Lines.Clear();
                        ErrorLogLines.Clear();
                    }

                    string logFilePath = SelectedSession.ErrorLogFilePath;
                    if (!string.IsNullOrEmpty(logFilePath) && File.Exists(logFilePath))
                    {
                        string fileText;
                        using (var streamReader = new StreamReader(
                                new FileStream(logFilePath,
                                    FileMode.Open,
                                    FileAccess.Read,
                                    FileShare.ReadWrite,
                                    bufferSize: 4096,
                                    useAsync: false),
                                encoding: System.Text.Encoding.UTF8))
                        {
                            fileText = streamReader.ReadToEnd();
                        }
                        _errorLogFile_Lines = fileText.Split(new[] { "\r\n" }, StringSplitOptions.None).ToList();
                        if (_errorLogFile_Lines.All(line => string.IsNullOrWhiteSpace(line)))
                        {
                            _errorLogFile_Lines.Clear();
                            _errorLogFile_Lines.Add("The error log file is empty.");
                        }

                        // An existing file always replaces both lists, even when clearLog is
                        // false, so clearLog only matters when the file is missing or reading
                        // fails.
                        ErrorLogLines.Clear();
                        ErrorLogLines.ReplaceAll(_errorLogFile_Lines.Select(line => new ErrorLogLine(line)));
                        try
                        {
                            // The scroll notification is sent only after a successful read, unlike
                            // ReloadProgressLog, which sends it in its finally block.
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                // To ensure scrolling to end.
                                ErrorLogLines_NotifyCollectionChanged();
                            });
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception e)
                {
                    // The message box is shown before the failure line is added. The line is
                    // appended rather than replacing the content, so with clearLog false the
                    // earlier lines stay visible above it.
                    MainWindow.ShowMessage(e.Message, App.SyviZa, MessageBoxDlgButtons.OK, null, MessageBoxDefaultButton.Button1);

                    _errorLogFile_Lines.Add($"There was a problem reading the error log file:\n{SelectedSession.ErrorLogFilePath}");

                    // The displayed list receives the same text just appended to the raw list,
                    // which keeps the two lists aligned for copying.
                    ErrorLogLines.Add(new ErrorLogLine(_errorLogFile_Lines.Last()));
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        public void ErrorLogLines_NotifyCollectionChanged()
        {
            ErrorLogLines.NotifyCollectionChanged();
        }

        // Index: zero-based start line index.
        public void CopyErrorLog(int start, int count)
        {
            // Same slicing rules as CopyProgressLog, applied to the raw error-log lines under the
            // error-log lock.
            lock (_lockErrorLog)
            {
                try
                {
                    if (start < 0 || start >= _errorLogFile_Lines.Count) return;
                    // For example, with 3 lines, start 1 and count 10 give actual = 2, so the last
                    // two lines are copied.
                    int actual = Math.Min(count, _errorLogFile_Lines.Count - start);
                    var slice = _errorLogFile_Lines.GetRange(start, actual);
                    string error = ClipboardHandler.SetText(string.Join(Environment.NewLine, slice));
                    if (error != null)
                    {
                        MainWindow.ShowMessage(error, "Copy Error", MessageBoxDlgButtons.OK,
                                                        System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false);
                    }
                }
                catch (Exception e)
                {
                    MainWindow.ShowMessage(e.Message, "Copy Error", MessageBoxDlgButtons.OK, 
                        System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false);
                }
            }
        }

        public void CopyAllErrorLog(int selCount)
        {
            CopyErrorLog(0, selCount);
        }

        /// <summary>
        /// Name of the session whose error log was last loaded. Unlike its progress-log counterpart
        /// it is public, so code outside this method can change it and force or suppress a reload.
        /// </summary>
        public string currentErrorLogSessionName { get; set; }

        public void SetErrorLog()
        {
            if (SelectedSession == null) return;

            lock (_lockErrorLog)
            {
                // The same reload rule as SetProgressLog: the session must report its error log as
                // up to date, and it must be running or differ from the last loaded session.
                if (SelectedSession.IsErrorLogUpToDate())
                {
                    if (SelectedSession.IsRunning || currentErrorLogSessionName != SelectedSession.Name)
                    {
                        ReloadErrorLog();
                        currentErrorLogSessionName = SelectedSession.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Ignored while a duplicating process runs or while the menu command is disabled. When the
        /// list is being closed, the active filter is cleared and the saved filter is emptied, so a
        /// filter is not restored when the list is reopened this way.
        /// </summary>
        public void SwitchSessionListVisibility()
        {
            if (_isDuplicatingProcessRunning) return;

            if (Enable_ShowHideSessionListMenu)
            {
                if (SessionListIsOpen)
                {
                    if (_activeFilter != "")
                    {
                        SetSessionFilter("", false);
                    }
                    _savedActiveFilter = "";
                }

                // Passes true for both updateMementoSplitterState and scrollToSelected, so the
                // splitter layout is saved on close and the selected session is scrolled into view
                // on open. The project INI file is then saved.
                ShowSessionList(!SessionListIsOpen, true, true);
                this.Project.SaveProjectIniFile();
            }
        }

        public void BackwardNav()
        {
            if (_isDuplicatingProcessRunning) return;

            // While a console is running, navigation skips pages for which
            // _IsRestrictedSettingsPage is true. Otherwise it takes the plain previous page.
            if (!Navigator.Get().IsEmpty())
            {
                if (_hasConsoleRunning)
                {
                    LoadMainSubPageState(Navigator.Get().PreviousSkipping(_IsRestrictedSettingsPage));
                }
                else
                {
                    LoadMainSubPageState(Navigator.Get().Previous());
                }
            }
        }

        public void ForwardNav()
        {
            if (_isDuplicatingProcessRunning) return;

            // Mirrors BackwardNav: forward navigation also skips restricted settings pages while a
            // console is running.
            if (!Navigator.Get().IsEmpty())
            {
                if (_hasConsoleRunning)
                {
                    LoadMainSubPageState(Navigator.Get().NextSkipping(_IsRestrictedSettingsPage));
                }
                else
                {
                    LoadMainSubPageState(Navigator.Get().Next());
                }
            }
        }

        public void ShowSessionList(bool showSessionList, bool updateMementoSplitterState = true, bool scrollToSelected = false)
        {
            // Hiding the list parks a non-empty filter in _savedActiveFilter and clears it. The
            // block at the end of the method reapplies the parked filter when the list is shown
            // again.
            if (!showSessionList && _activeFilter != "")
            {
                _savedActiveFilter = _activeFilter;
                SetSessionFilter("", false);
            }

            SessionListIsOpen = showSessionList;
            // A missing localized string yields an empty caption instead of null.
            ShowHideSessionListMenu = !SessionListIsOpen ? App.Localized["mnuShowSessionList"] ?? "" : App.Localized["mnuHideSessionList"] ?? "";
            Btn_ShowSessionList_Caption = !SessionListIsOpen ? App.Localized["lblShowSessionList"] ?? "" : App.Localized["lblHideSessionList"] ?? "";

            if (MainPage != null)
            {
                if (SessionListIsOpen)
                {
                    // When the list is open, the sessions and settings columns share the width in
                    // a 1:2 ratio, with a 1-pixel separator and a splitter one pixel wider than
                    // App.SplitterWidth. The saved splitter state is then reapplied on top of
                    // these defaults.
                    MainPage.brdTopMenuLink.Margin = new System.Windows.Thickness(17, 0.0d, 28, 0.0d);

                    MainPage.mainPageSessions.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                    MainPage.mainPageSessions.MinWidth = App.MainPageSessionsMinWidth;
                    MainPage.mainPageSeparator.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Pixel);
                    MainPage.mainPageSettings.Width = new System.Windows.GridLength(2, System.Windows.GridUnitType.Star);
                    MainPage.mainPageSettings.MinWidth = App.MainPageSettingsMinWidth;
                    MainPage.colSplitter.Width = new System.Windows.GridLength(App.SplitterWidth + 1);

                    RestaureGUIFromMementoSplitterState();
                }
                else
                {
                    // The splitter state is captured before the columns are collapsed, so it
                    // records the visible layout rather than zero widths.
                    if (updateMementoSplitterState)
                    {
                        UpdateMementoSplitterState();
                    }

                    MainPage.brdTopMenuLink.Margin = new System.Windows.Thickness(17, 0.0d, 28, 0.0d);

                    // Collapsing sets the session, separator and splitter widths and minimum
                    // widths to zero, and gives the settings column the whole star width with its
                    // max-width constraint released.
                    MainPage.mainPageSessions.Width = new System.Windows.GridLength(0.0d, System.Windows.GridUnitType.Star);
                    MainPage.mainPageSessions.MinWidth = 0.0d;
                    MainPage.mainPageSeparator.Width = new System.Windows.GridLength(0.0d, System.Windows.GridUnitType.Pixel);
                    MainPage.mainPageSettings.Width = new System.Windows.GridLength(1.0d, System.Windows.GridUnitType.Star);
                    MainPage.mainPageSettings.MinWidth = 0.0d;
                    MainPage.colSplitter.Width = new System.Windows.GridLength(0.0d, System.Windows.GridUnitType.Pixel);

                    MainPage.ReleaseMainPageSettingsMaxWidthConstraint();
                }

                // Important: Do async. This bloc can be execute before controls are ready and errors were seen.
                Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    MainPage.UpdateElementsVisibilityWhenUIRearranged();
                    if (scrollToSelected && SessionListIsOpen)
                    {
                        MainPage.SessionListBox.ScrollIntoView(SelectedSession);
                    }
                }));
            }

            // Identifies the active session in session list.
            UpdateUI_SessionsItems();

            // Update path to opened session page in top bar
            if (IsSessionSettingsPageSelected || IsSessionProgressPageSelected || IsSessionProgressLogPageSelected || IsSessionErrorLogPageSelected)
            {
                // The top bar shows the path to the open session page, so it is refreshed only
                // when one of the four session pages is selected.
                UpdateTopBarMainPage("");
            }

            if (showSessionList && _savedActiveFilter != "")
            {
                // The saved filter is emptied before it is applied, so it is used only once.
                string filter = _savedActiveFilter;
                _savedActiveFilter = "";
                SetSessionFilter(filter, false);
            }
        }

        public void SessionSettings_Click()
        {
            OpenLastSessionSettingsTab();
        }

        public void ProjectSettings_Click()
        {
            LoadProjectSettingsPage();
        }

        public void Options_Click()
        {
            LoadSyviZaSettingsPage();
        }

        public void OpenSourceSettings(bool openSourceExpander = true)
        {
            // New-project mode is turned off before the session settings page loads, so that the
            // page loads outside new-project mode.
            IsNewProjectMode = false;
            LoadSessionSettingsPage();
            if (openSourceExpander)
            {
                SessionSettingsPage.OpenSourceExpander();
            }
        }

        public void ApplyAppAndProjectSettings()
        {
            // The null-conditional calls skip any settings page that has not been created yet.
            SyviZaSettingsPage?.UpdateBoundSources();
            SyviZaSettingsPage?.CheckIfSelectedSessionIsReadyToStart();
            ProjectSettingsPage?.UpdateBoundSources();
        }

        // Go to the remembered session settings page/tab
        public void OpenLastSessionSettingsTab()
        {
            // Progress, ProgressLog and ErrorLog each open their own page. Any other value of
            // LastSettingsPageTabs opens the session settings page.
            switch (LastSettingsPageTabs)
            {
                case SettingsPageTabs.Progress:
                    LoadSessionProgressPage();
                    break;
                case SettingsPageTabs.ProgressLog:
                    LoadSessionProgressLogPage();
                    break;
                case SettingsPageTabs.ErrorLog:
                    LoadSessionErrorLogPage();
                    break;
                default:
                    LoadSessionSettingsPage();
                    break;
            }
        }

        public void OpenTargetSettings()
        {
            LoadSessionSettingsPage();
            SessionSettingsPage.OpenTargetExpander();
        }

        public void OpenFilterSettings()
        {
            LoadSessionSettingsPage();
            SessionSettingsPage.OpenFilterExpander();
        }

        public void LoadSyviZaSettingsPage()
        {
            // Tab selection is flagged to be ignored before the page becomes the frame content,
            // presumably so that tab changes raised while it loads are not handled.
            SyviZaSettingsPage.SetIgnoreTabSelection();

            MainPage.OverviewFrame.Content = SyviZaSettingsPage;
            // Adding the page to the Navigator is deferred to Loaded priority so that the tab
            // control's SelectedIndex has settled when it is recorded. AllowAddingPage is checked
            // when the operation runs, not when it is queued, and the pending operation is kept in
            // _pendingNavigationAdd.
            _pendingNavigationAdd = Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
            {
                if (Navigator.Get().AllowAddingPage)
                {
                    Navigator.Get().Add(SyviZaSettingsPage, null, SyviZaSettingsPage.tbcSyviZaSettingsPage.SelectedIndex);
                }
            }));
        }

        public void LoadProjectSettingsPage()
        {
            // Does nothing when MainPage does not exist yet. Otherwise it follows the same
            // ignore-selection, swap-content and deferred-add sequence as LoadSyviZaSettingsPage.
            if (MainPage != null)
            {
                ProjectSettingsPage.SetIgnoreTabSelection();

                MainPage.OverviewFrame.Content = ProjectSettingsPage;
                _pendingNavigationAdd = Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
                {
                    if (Navigator.Get().AllowAddingPage)
                    {
                        Navigator.Get().Add(ProjectSettingsPage, null, ProjectSettingsPage.tbcProjectSettingsPage.SelectedIndex);
                    }
                }));
            }
        }
    }
}
