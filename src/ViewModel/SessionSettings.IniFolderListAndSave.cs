/*
 * Loads and saves the folder-filter part of the session's settings ini file, with both methods
 * building the path by replacing "*" with App.SpecialDuplicateChar. Reading turns off modification
 * tracking while it sets properties from the file. Saving runs only when the settings are modified
 * or the save is forced. It creates the folder and file if they are missing, merges the current
 * settings into the file's lines, inserts the filter folder list and writes the file.
 */
using System;
using System.IO;

namespace SyviZa.ViewModel
{
    public partial class SessionSettings : MVVM.Base_VM
    {
        public void ReadFolderListFromSessionIniFile()
        {
            // Assigning FolderSearch and FolderList from the file should not mark the session as
            // modified; the finally block turns tracking back on even after the early return or an
            // exception.
            CanChange_IsModified_Flag = false;
            try
            {
                string _sessionFilePath = _session.SettingsFilePath.Replace("*", App.SpecialDuplicateChar);
                if (!File.Exists(_sessionFilePath))
                    return;
                IniFileReader _iniFileReader = new IniFileReader(_sessionFilePath);
                _iniFileReader.ReadSettingsIniFile();
                string _value;
                if (_iniFileReader.Read("Filter", "FolderSearch", out _value))
                {
                    FolderSearch = _value;
                    if (FolderSearch == "FolderList")
                        _iniFileReader.CopyFilterFolderList(ref FilterFolderList);
                }
                // This uses the current FolderSearch, so it still applies when the file has no
                // FolderSearch key.
                if (FolderSearch == "FolderList")
                    if (_iniFileReader.Read("Filter", "FolderList", out _value))
                        FolderList = _value;
            }
            catch (Exception) { }
            finally
            {
                CanChange_IsModified_Flag = true;
            }
        }
        public bool SaveSessionIniFile(bool force = false,
                                       bool resetFilterFolderList = false)
        {
            bool _saved = true;
            if (IsModified | force)
            {
                _session.RemoveSessionNameErrorDescription();
                try
                {
                    string _sessionFilePath = _session.SettingsFilePath.Replace("*", App.SpecialDuplicateChar);
                    if (!File.Exists(_sessionFilePath))
                    {
                        string _sessionFolderPath = Path.GetDirectoryName(_sessionFilePath);
                        if (!Directory.Exists(_sessionFolderPath))
                            Directory.CreateDirectory(_sessionFolderPath);
                        // Closing the stream from File.Create releases the file so the
                        // reader-writer can open the new empty file.
                        File.Create(_sessionFilePath).Close();
                    }
                    IniFileReaderWriter _iniFileReaderWriter = new IniFileReaderWriter(_sessionFilePath);
                    _iniFileReaderWriter.ReadSettingsIniFile();
                    _MergeIniFileLines(_iniFileReaderWriter);
                    _InsertFilterFolderList(_iniFileReaderWriter, resetFilterFolderList);
                    // IsModified is cleared only when WriteFile reports success; an exception
                    // returns false and shows its message on the session.
                    _saved = _iniFileReaderWriter.WriteFile(force);
                    if (_saved)
                        IsModified = false;
                }
                catch (Exception e)
                {
                    _saved = false;
                    _session.ShowSessionNameErrorDescription(e.Message);
                }
            }
            return _saved;
        }
    }
}
