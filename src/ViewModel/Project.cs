using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using SyviZa.Model;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// The open project: its sessions, in the order of the session list, and its Project.ini file
    /// in the project folder. The project's settings themselves live in ProjectSettings_VM.
    /// </summary>
    public class Project : MVVM.Base_VM
    {
        private readonly MainWindow_VM _mainWindow_VM;
        private readonly LogCollection _progressLogLines = new LogCollection();
        private readonly LogCollection _errorLogLines = new LogCollection();
        private bool _isModified;
        private string _projectNameErrorDescription = "";

        /// <summary>
        /// Any change to the session list, or to a project setting, marks the project as modified.
        /// The sessions are numbered from 1 in list order, which is their DisplayIndex.
        /// </summary>
        public Project(MainWindow_VM mainWindow_VM)
        {
            _mainWindow_VM = mainWindow_VM;
            SelectedSessionIndex = -1;
            Sessions = new ObservableCollection<Session>();
            Sessions.CollectionChanged += Sessions_CollectionChanged;
            ProjectSettings_VM.Get().Modified += (sender, e) => IsModified = true;
        }

        public ObservableCollection<Session> Sessions { get; }

        /// <summary>
        /// The session index that Project.ini holds, read by ReadProjectIniFile. Reset sets -1.
        /// </summary>
        public int SelectedSessionIndex { get; private set; }

        /// <summary>
        /// While this is false, IsModified keeps its value, so loading a project doesn't mark it as
        /// modified.
        /// </summary>
        public bool CanChange_IsModified_Flag { get; set; }

        /// <summary>
        /// True when Project.ini no longer matches the project. SaveProjectIniFile without force
        /// writes only then, and clears it.
        /// </summary>
        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (CanChange_IsModified_Flag)
                {
                    _isModified = value;
                }
            }
        }

        public string ProjectNameErrorDescription
        {
            get { return _projectNameErrorDescription; }
            set
            {
                if (_projectNameErrorDescription != value)
                {
                    _projectNameErrorDescription = value;
                    NotifyPropertyChanged("ProjectNameErrorDescription");
                }
            }
        }

        private void Sessions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            for (int i = 0; i < Sessions.Count; i++)
            {
                Sessions[i].DisplayIndex = i + 1;
            }

            IsModified = true;
        }

        /// <summary>
        /// The lines of the selected session's progress log. MainWindow_VM fills it.
        /// </summary>
        public LogCollection ProgressLogLines()
        {
            return _progressLogLines;
        }

        /// <summary>
        /// The lines of the selected session's error log. MainWindow_VM fills it.
        /// </summary>
        public LogCollection ErrorLogLines()
        {
            return _errorLogLines;
        }

        /// <summary>
        /// Empties the project: the sessions are cleaned up and removed, and the project settings
        /// go back to their defaults, with startNumber as the Bates start number. The project is
        /// then not modified.
        /// </summary>
        public void Reset(long startNumber = 1)
        {
            foreach (Session session in Sessions)
            {
                session.Cleanup();
            }

            Sessions.Clear();
            SelectedSessionIndex = -1;
            ProjectSettings_VM.Get().Init(startNumber);
            _isModified = false;
        }

        #region Project.ini

        /// <summary>
        /// The keys of Project.ini after [INI], in file order, each with how its value is taken
        /// from the project and given back to it. Bools are written Yes or No; the PDF passwords
        /// are kept encrypted. The Bates number written is batesNumber when it is given (0 or
        /// more), else the project's start number. The [UI] keys need the sessions, so they are
        /// given back after the sessions are added.
        /// </summary>
        private List<(string Section, string Key, Func<string> Get, Action<string> Set)> _ProjectIniKeys(long batesNumber = -1)
        {
            var ps = ProjectSettings_VM.Get();
            return new List<(string, string, Func<string>, Action<string>)>
            {
                (CC.Project, CC.Description, () => ps.Description, v => ps.Description = v),
                (CC.Project, CC.Keywords, () => ps.Keywords, v => ps.Keywords = v),
                (CC.Case, CC.CaseName, () => ps.CaseName, v => ps.CaseName = v),
                (CC.Case, CC.CaseId, () => ps.CaseId, v => ps.CaseId = v),
                (CC.Case, CC.EvidenceId, () => ps.EvidenceId, v => ps.EvidenceId = v),
                (CC.Case, CC.CaseDate, () => ps.CaseDate, v => ps.CaseDate = v),
                (CC.Case, CC.CaseLocation, () => ps.CaseLocation, v => ps.CaseLocation = v),
                (CC.Case, CC.CaseDescription, () => ps.CaseDescription, v => ps.CaseDescription = v),
                (CC.Case, CC.LabId, () => ps.LabId, v => ps.LabId = v),
                (CC.Case, CC.CustodianName, () => ps.CustodianName, v => ps.CustodianName = v),
                (CC.Case, CC.CustodianInitials, () => ps.CustodianInitials, v => ps.CustodianInitials = v),
                (CC.Case, CC.CustodianContact, () => ps.CustodianContact, v => ps.CustodianContact = v),
                (CC.Case, CC.InvestigatorName, () => ps.InvestigatorName, v => ps.InvestigatorName = v),
                (CC.Case, CC.InvestigatorContact, () => ps.InvestigatorContact, v => ps.InvestigatorContact = v),
                (CC.Case, CC.Notes, () => ps.Notes, v => ps.Notes = v),
                (CC.Bates, CC.BatesNumber, () => (batesNumber >= 0 ? batesNumber : ps.StartNumber).ToString(), v => ps.StartNumber = long.Parse(v)),
                (CC.Bates, CC.NumberOfDigits, () => ps.NumberOfDigits.ToString(), v => ps.NumberOfDigits = int.Parse(v)),
                (CC.Bates, CC.Prefix, () => ps.Prefix, v => ps.Prefix = v),
                (CC.Bates, CC.Suffix, () => ps.Suffix, v => ps.Suffix = v),
                (CC.Filter, CC.Stemming, () => ps.Stemming, v => ps.Stemming = v),
                (CC.Filter, CC.TokenizationFile, () => ps.TokenizationFile, v => ps.TokenizationFile = v),
                (CC.PDF, CC.PdfAuthor, () => ps.PdfAuthor, v => ps.PdfAuthor = v),
                (CC.PDF, CC.PdfTitle, () => ps.PdfTitle, v => ps.PdfTitle = v),
                (CC.PDF, CC.PdfSubject, () => ps.PdfSubject, v => ps.PdfSubject = v),
                (CC.PDF, CC.PdfKeywords, () => ps.PdfKeywords, v => ps.PdfKeywords = v),
                (CC.PDF, CC.HeaderTextLeft, () => ps.HeaderTextLeft, v => ps.HeaderTextLeft = v),
                (CC.PDF, CC.HeaderTextRight, () => ps.HeaderTextRight, v => ps.HeaderTextRight = v),
                (CC.PDF, CC.FooterTextLeft, () => ps.FooterTextLeft, v => ps.FooterTextLeft = v),
                (CC.PDF, CC.FooterTextRight, () => ps.FooterTextRight, v => ps.FooterTextRight = v),
                (CC.PDF, CC.AllowRemoteContent, () => _YesNo(ps.AllowRemoteContent), v => ps.AllowRemoteContent = _IsYes(v)),
                (CC.PDF, CC.AllowCopying, () => _YesNo(ps.AllowCopying), v => ps.AllowCopying = _IsYes(v)),
                (CC.PDF, CC.AllowEditing, () => _YesNo(ps.AllowEditing), v => ps.AllowEditing = _IsYes(v)),
                (CC.PDF, CC.AllowPrinting, () => _YesNo(ps.AllowPrinting), v => ps.AllowPrinting = _IsYes(v)),
                (CC.PDF, CC.PasswordOwner, () => _EncryptDecrypt(true, ps.PasswordOwner), v => ps.PasswordOwner = _EncryptDecrypt(false, v)),
                (CC.PDF, CC.PasswordUser, () => _EncryptDecrypt(true, ps.PasswordUser), v => ps.PasswordUser = _EncryptDecrypt(false, v)),
                (CC.AiFilter, CC.AiFilterModel, () => ps.AiFilterModel, v => ps.AiFilterModel = v),
                (CC.AiFilter, CC.AiFilterPrompt, () => ps.AiFilterPrompt, v => ps.AiFilterPrompt = v),
                (CC.AiFilter, CC.AiFilterIncludePhotoMetadata, () => _YesNo(ps.AiFilterIncludePhotoMetadata), v => ps.AiFilterIncludePhotoMetadata = _IsYes(v)),
                (CC.AiFilter, CC.AiFilterIncludePrimaryDocs, () => _YesNo(ps.AiFilterIncludePrimaryDocs), v => ps.AiFilterIncludePrimaryDocs = _IsYes(v)),
                (CC.AiFilter, CC.AiFilterIncludeSecondaryDocs, () => _YesNo(ps.AiFilterIncludeSecondaryDocs), v => ps.AiFilterIncludeSecondaryDocs = _IsYes(v)),
                (CC.AiClassify, CC.AiClassifyModel, () => ps.AiClassifyModel, v => ps.AiClassifyModel = v),
                (CC.AiClassify, CC.AiClassifyPrompt, () => ps.AiClassifyPrompt, v => ps.AiClassifyPrompt = v),
                (CC.AiClassify, CC.AiClassifyValues, () => ps.AiClassifyValues, v => ps.AiClassifyValues = v),
                (CC.AiClassify, CC.AiClassifyIncludePhotoMetadata, () => _YesNo(ps.AiClassifyIncludePhotoMetadata), v => ps.AiClassifyIncludePhotoMetadata = _IsYes(v)),
                (CC.AiClassify, CC.AiClassifyIncludePrimaryDocs, () => _YesNo(ps.AiClassifyIncludePrimaryDocs), v => ps.AiClassifyIncludePrimaryDocs = _IsYes(v)),
                (CC.AiClassify, CC.AiClassifyIncludeSecondaryDocs, () => _YesNo(ps.AiClassifyIncludeSecondaryDocs), v => ps.AiClassifyIncludeSecondaryDocs = _IsYes(v)),
                (CC.AiAnalyze, CC.AiAnalyzeModel, () => ps.AiAnalyzeModel, v => ps.AiAnalyzeModel = v),
                (CC.AiAnalyze, CC.AiAnalyzePrompt, () => ps.AiAnalyzePrompt, v => ps.AiAnalyzePrompt = v),
                (CC.AiAnalyze, CC.AiAnalyzeMaxTokens, () => ps.AiAnalyzeMaxTokens, v => ps.AiAnalyzeMaxTokens = v),
                (CC.AiAnalyze, CC.AiAnalyzeIncludePhotoMetadata, () => _YesNo(ps.AiAnalyzeIncludePhotoMetadata), v => ps.AiAnalyzeIncludePhotoMetadata = _IsYes(v)),
                (CC.AiAnalyze, CC.AiAnalyzeIncludePrimaryDocs, () => _YesNo(ps.AiAnalyzeIncludePrimaryDocs), v => ps.AiAnalyzeIncludePrimaryDocs = _IsYes(v)),
                (CC.AiAnalyze, CC.AiAnalyzeIncludeSecondaryDocs, () => _YesNo(ps.AiAnalyzeIncludeSecondaryDocs), v => ps.AiAnalyzeIncludeSecondaryDocs = _IsYes(v)),
                (CC.AiOptions, CC.AiOptionsMaxFileTextSize, () => ps.AiOptionsMaxFileTextSize, v => ps.AiOptionsMaxFileTextSize = v),
                (CC.UI, CC.ShowSessionCheckboxes, () => _YesNo(_mainWindow_VM.ShowSessionCheckboxes), v => _mainWindow_VM.ShowSessionCheckboxes = _IsYes(v)),
                // The check marks of the sessions, in list order: "Yes,No,Yes".
                (CC.UI, CC.IsChecked, () => string.Join(",", Sessions.Select(s => _YesNo(s.IsChecked))), v =>
                {
                    string[] isChecked = v.Split(',');
                    for (int i = 0; i < isChecked.Length && i < Sessions.Count; i++)
                    {
                        Sessions[i].IsChecked = _IsYes(isChecked[i]);
                    }
                }),
                (CC.UI, CC.SelectedSessionIndex, () => _mainWindow_VM.SelectedSessionIndex.ToString(), v => SelectedSessionIndex = int.Parse(v)),
            };
        }

        private static string _YesNo(bool value)
        {
            return value ? "Yes" : "No";
        }

        /// <summary>
        /// As IniFileReader reads bools: "yes", "true" or "1", in any case.
        /// </summary>
        private static bool _IsYes(string value)
        {
            string valueLwr = value.ToLower();
            return valueLwr == "yes" || valueLwr == "true" || valueLwr == "1";
        }

        /// <summary>
        /// Encrypts or decrypts a password through the query console. An empty value, or a failure,
        /// gives "".
        /// </summary>
        private static string _EncryptDecrypt(bool encrypt, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }

            StringEncryptDecryptArgs stringEncryptDecryptArgs = A4MQueryConsoleModel.Get().StringEncryptDecrypt(encrypt, value, false);
            return stringEncryptDecryptArgs.ErrorCode == 0 ? stringEncryptDecryptArgs.Result : "";
        }

        /// <summary>
        /// Writes Project.ini anew: the keys, a section header wherever the section changes, then
        /// the session names as the bare entries of [SessionList]. Line breaks in a value become
        /// spaces, since an INI value must fit on one line. Returns false when the file can't be
        /// written.
        /// </summary>
        internal static bool WriteProjectIni(string projectIniPath, IEnumerable<(string Section, string Key, string Value)> values, IEnumerable<string> sessionNames)
        {
            try
            {
                var iniFileWriter = new IniFileWriter(projectIniPath);
                string section = null;
                foreach (var value in values)
                {
                    if (value.Section != section)
                    {
                        if (section == null)
                        {
                            iniFileWriter.AddSectionWithoutNewLine(value.Section);
                        }
                        else
                        {
                            iniFileWriter.AddSection(value.Section);
                        }

                        section = value.Section;
                    }

                    string text = (value.Value ?? "").Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
                    iniFileWriter.AddLine(value.Key, IniFileIOBase.AddQuotes(text));
                }

                iniFileWriter.AddSection(CC.SessionList);
                foreach (string sessionName in sessionNames)
                {
                    iniFileWriter.AddLine(IniFileIOBase.AddQuotesInList(sessionName));
                }

                return iniFileWriter.WriteFile() == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads Project.ini. Returns its reader, whose Read gives the keys (with the quotes that
        /// WriteProjectIni may have put around a value), and adds the bare entries of
        /// [SessionList], in file order, to sessionNames. Returns null when the file is missing or
        /// can't be read.
        /// </summary>
        internal static IniFileReader ReadProjectIni(string projectIniPath, List<string> sessionNames)
        {
            try
            {
                var iniFileReader = new IniFileReader(projectIniPath);
                if (iniFileReader.ReadProjectIniFile() != 0)
                {
                    return null;
                }

                // ReadProjectIniFile puts a blank line before each section that follows, so the
                // entries end at the first blank line.
                int i = iniFileReader.FindSection("[" + CC.SessionList.ToLower() + "]");
                if (i >= 0)
                {
                    for (i++; i < iniFileReader.Lines.Count && iniFileReader.Lines[i] != ""; i++)
                    {
                        sessionNames.Add(IniFileIOBase.RemoveQuotes(iniFileReader.Lines[i]));
                    }
                }

                return iniFileReader;
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// The description of the project whose Project.ini is at iniPath, for the home page and the
        /// project list. Null when the file can't be read or has no description.
        /// </summary>
        public static string ReadProjectDescription(string iniPath)
        {
            IniFileReader iniFileReader = ReadProjectIni(iniPath, new List<string>());
            if (iniFileReader != null && iniFileReader.Read(CC.Project, CC.Description, out string description) && description != "")
            {
                return IniFileIOBase.RemoveQuotes(description);
            }

            return null;
        }

        /// <summary>
        /// Reads the Project.ini at projectIniPath and returns its number of sessions, or -1 when it
        /// can't be read. With checkOnly, nothing else is done. Otherwise the project folder, name
        /// and settings are taken from it and its sessions are added, each read from its settings
        /// file; the project should have been Reset first. A value that can't be parsed keeps its
        /// default.
        /// </summary>
        public int ReadProjectIniFile(string projectIniPath, bool checkOnly)
        {
            var sessionNames = new List<string>();
            IniFileReader iniFileReader = ReadProjectIni(projectIniPath, sessionNames);
            if (iniFileReader == null)
            {
                return -1;
            }

            if (checkOnly)
            {
                return sessionNames.Count;
            }

            string projectFolderPath = Path.GetDirectoryName(projectIniPath);
            ProjectSettings_VM.Get().ProjectFolderPath = projectFolderPath;
            ProjectSettings_VM.Get().Name = Path.GetFileName(projectFolderPath);

            foreach (string sessionName in sessionNames)
            {
                _mainWindow_VM.AddSession(new Session(_mainWindow_VM, projectFolderPath, sessionName), false, false, false);
            }

            SelectedSessionIndex = 0;
            foreach (var key in _ProjectIniKeys())
            {
                if (iniFileReader.Read(key.Section, key.Key, out string value))
                {
                    try
                    {
                        key.Set(IniFileIOBase.RemoveQuotes(value));
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            SelectedSessionIndex = Math.Max(0, Math.Min(SelectedSessionIndex, Sessions.Count - 1));
            _mainWindow_VM.UpdateMainWindowTitle();

            return Sessions.Count;
        }

        /// <summary>
        /// Writes Project.ini into the project folder, with the version of the program's format.
        /// Without force, it is written only when the project is modified or the file is missing.
        /// batesNumber, when given (0 or more), is the Bates number written. Returns false when the
        /// file can't be written; true also when there is no project folder, hence nothing to
        /// save.
        /// </summary>
        public bool SaveProjectIniFile(bool force = false, long batesNumber = -1)
        {
            string projectFolderPath = ProjectSettings_VM.Get().ProjectFolderPath;
            if (string.IsNullOrEmpty(projectFolderPath))
            {
                return true;
            }

            string projectIniPath = Path.Combine(projectFolderPath, App.A4MProjectIniName);
            if (!force && !IsModified && File.Exists(projectIniPath))
            {
                return true;
            }

            var values = new List<(string Section, string Key, string Value)> { (CC.INI, CC.FileVersion, App.CurrentVersionProjectIni) };
            values.AddRange(_ProjectIniKeys(batesNumber).Select(key => (key.Section, key.Key, key.Get())));

            bool isSaved = WriteProjectIni(projectIniPath, values, Sessions.Select(s => s.Name));
            if (isSaved)
            {
                _isModified = false;
            }

            return isSaved;
        }

        /// <summary>
        /// Copies Project.ini to Project.bak in the project folder, replacing the last backup.
        /// </summary>
        public void CreateProjectBackupFile()
        {
            string projectFolderPath = ProjectSettings_VM.Get().ProjectFolderPath;
            if (string.IsNullOrEmpty(projectFolderPath))
            {
                return;
            }

            try
            {
                File.Copy(Path.Combine(projectFolderPath, App.A4MProjectIniName), Path.Combine(projectFolderPath, App.A4MProjectBakName), true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Renames the project folder after the new project name; the sessions follow the folder
        /// through ProjectSettings_VM.ProjectFolderPath_Updated. A project whose folder doesn't exist
        /// yet gets it when saved. The recent projects list and the window title follow, and
        /// Project.ini is saved. Returns false when the folder can't be renamed or the file can't
        /// be saved.
        /// </summary>
        public bool CreateOrUpdateProjectName(string projectName)
        {
            var projectSettings = ProjectSettings_VM.Get();
            string oldProjectFolderPath = projectSettings.ProjectFolderPath;
            string newProjectFolderPath;

            try
            {
                newProjectFolderPath = Path.Combine(Path.GetDirectoryName(oldProjectFolderPath), projectName);
                if (Directory.Exists(oldProjectFolderPath))
                {
                    Directory.Move(oldProjectFolderPath, newProjectFolderPath);
                }
            }
            catch (Exception)
            {
                return false;
            }

            _mainWindow_VM.MenuItem_RecentProjects.Remove(oldProjectFolderPath);
            projectSettings.ProjectFolderPath = newProjectFolderPath;
            projectSettings.Name = projectName;
            _mainWindow_VM.MenuItem_RecentProjects.Insert(newProjectFolderPath);
            _mainWindow_VM.UpdateMainWindowTitle();

            return SaveProjectIniFile(true);
        }

        #endregion

        #region Sessions

        /// <summary>
        /// Reads every session's settings file again, keeping its UID.
        /// </summary>
        public void ReadSessionsIniFile()
        {
            foreach (Session session in Sessions)
            {
                session.SessionSettings.ReadSessionIniFile(session.UID);
            }
        }

        /// <summary>
        /// Saves the progress of the sessions that are running or stopping.
        /// </summary>
        public void SaveProgressIniFiles()
        {
            foreach (Session session in Sessions.Where(s => s.IsRunning || s.IsStopping))
            {
                session.SaveProgressIniFile(true);
            }
        }

        /// <summary>
        /// Closes every console of every session. The source MAPI profile and store consoles are
        /// closed only where they were started, since closing them counts a list builder down.
        /// </summary>
        public void CloseAllConsoles(ClosingMode closingMode)
        {
            foreach (Session session in Sessions)
            {
                session.CloseSessionConsole(closingMode);
                session.CloseSourceFolderTreeConsole(closingMode);
                session.CloseTargetFolderTreeConsole(closingMode);
                session.CloseSourceNamespaceConsole(closingMode);
                session.CloseTargetNamespaceConsole(closingMode);
                if (session.A4MSourceMapiProfileConsoleModel != null)
                {
                    session.CloseSourceMapiProfileConsole(closingMode);
                }
                session.CloseTargetMapiProfileConsole(closingMode);
                if (session.A4MSourceMapiStoreConsoleModel != null)
                {
                    session.CloseSourceMapiStoreConsole(closingMode);
                }
                session.CloseTargetMapiStoreConsole(closingMode);
            }
        }

        /// <summary>
        /// True when a session other than the one at displayIndex has the name, ignoring case, as
        /// AddSession does.
        /// </summary>
        public bool IsSessionNameAlreadyExists(int displayIndex, string sessionName)
        {
            return Sessions.Any(s => s.DisplayIndex != displayIndex && string.Equals(s.Name, sessionName.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public void SetSessions_CanChange_IsModified_Flag(bool canChange)
        {
            foreach (Session session in Sessions)
            {
                session.SessionSettings.CanChange_IsModified_Flag = canChange;
            }
        }

        /// <summary>
        /// Reloads the source folder trees that were loaded or failed to load, for instance after
        /// the license changed.
        /// </summary>
        public void ReloadSourceFolderTreesIfNeedBe()
        {
            foreach (Session session in Sessions.Where(s => s.IsSourceFolderTreeLoaded || s.HasSourceFolderTreeError))
            {
                session.ReloadSourceFolderTree(true);
            }
        }

        /// <summary>
        /// Reloads the loaded source folder trees of the MAPI sources.
        /// </summary>
        public void ReloadMapiSourceFolderTrees()
        {
            foreach (Session session in Sessions.Where(s => s.IsSourceFolderTreeLoaded && MailFormatHelper.IsMapiFormat(s.SessionSettings.SourceMailFormat, s.SessionSettings.SourceHasOutlookOption)))
            {
                session.ReloadSourceFolderTree(true);
            }
        }

        public void UpdateFolderTreeStateForAllSessions()
        {
            foreach (Session session in Sessions)
            {
                session.UpdateFolderTreeState();
            }
        }

        public void UpdateVisibleSectionsForAllSessions()
        {
            foreach (Session session in Sessions)
            {
                session.UpdateVisibleSections();
            }
        }

        public void UpdateTargetFileNameFormatDictionaryForAllSessions()
        {
            foreach (Session session in Sessions)
            {
                session.UpdateTargetFileNameFormatDictionary();
            }
        }

        public void UpdateTargetFileNameFormatForAllSessions()
        {
            foreach (Session session in Sessions)
            {
                session.UpdateTargetFileNameFormat();
            }
        }

        public void UpdateTargetFolderPathFormatForAllSessions()
        {
            foreach (Session session in Sessions)
            {
                session.UpdateTargetFolderPathFormat();
            }
        }

        #endregion

        #region Session states

        public bool HasSessionReady()
        {
            return Sessions.Any(s => s.IsReady);
        }

        public bool HasSessionRunnable()
        {
            return Sessions.Any(s => s.IsRunnable);
        }

        /// <summary>
        /// Initializing or processing.
        /// </summary>
        public bool HasSessionActive()
        {
            return Sessions.Any(s => s.IsActive);
        }

        public bool HasSessionWaiting()
        {
            return Sessions.Any(s => s.IsWaiting);
        }

        /// <summary>
        /// Initializing, processing or paused.
        /// </summary>
        public bool HasSessionRunning()
        {
            return Sessions.Any(s => s.IsRunning);
        }

        public bool HasConsoleRunning()
        {
            return Sessions.Any(s => s.IsConsoleRunning);
        }

        public bool HasConsoleStrictRunning()
        {
            return Sessions.Any(s => s.IsStrictRunning);
        }

        public bool HasSessionStopping()
        {
            return Sessions.Any(s => s.IsStopping);
        }

        public bool HasSessionPaused()
        {
            return Sessions.Any(s => s.IsPaused);
        }

        /// <summary>
        /// True when a session is paused and none is initializing or processing, so every running
        /// session is paused.
        /// </summary>
        public bool HasAllSessionsPaused()
        {
            return HasSessionPaused() && !HasSessionActive();
        }

        public bool HasTwoOrMoreSessionsRunning()
        {
            return Sessions.Count(s => s.IsRunning) >= 2;
        }

        #endregion
    }
}
