/*
 * Reads INI text files into a flat key lookup and a list of lines for the settings code. Each
 * loader calls GetFileEncoding and reads the whole file, then tracks the current [section] and
 * stores key=value pairs in _dictionary under the lower-cased section name concatenated with the
 * key, keeping the first value seen. The typed Read overloads and GetValue see only what an
 * earlier loader stored. FindKey, FindSection and GetLine work on the Lines an earlier loader left
 * behind, so a loader must run first. The loaders differ in which lines they keep, and in whether
 * they trim, strip inline comments or remove quotes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static SyviZa.ViewModel.EnumIniConverter;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// Construction throws IOException when the path does not exist. A file that disappears later
    /// is met by each loader's own error path.
    /// </summary>
    internal class IniFileReader : FileIOBase
    {
        /// <summary>
        /// Starts at -1; no method in this class assigns it.
        /// </summary>
        public int SessionListSectionIndex { get; set; } = -1;
        /// <summary>
        /// Maps the lower-cased section name plus key name, joined with no separator, to the value
        /// text; section "General" and key "Width" give "generalwidth". Every loader adds only keys
        /// not yet present, so across several loads the first value stays.
        /// </summary>
        protected Dictionary<string, string> _dictionary = new Dictionary<string, string>();
        /// <summary>
        /// Filled by ReadFile and ReadSettingsIniFile with FilterFolderList entries; being a stack,
        /// it holds the last entry read on top.
        /// </summary>
        private Stack<string> _filterFolderList = new Stack<string>();

        public IniFileReader(string filePath) : base(filePath)
        {
            // Only existence is checked here; the encoding is checked again on each load.
            if (!File.Exists(_filePath))
            {
                throw new IOException("INI file doesn't exist:\n" + _filePath);
            }
        }

        /// <summary>
        /// Number of distinct keys stored by all loads so far.
        /// </summary>
        public int Count()
        {
            return _dictionary.Count;
        }

        // Debug trace, writes to %TEMP%\a4m_load_trace.log.
        [System.Diagnostics.Conditional("DEBUG")]
        internal static void _Trace(string msg)
        {
            // Because of the Conditional attribute, calls to this method and the building of their
            // message arguments are dropped from non-DEBUG builds. Each line carries a millisecond
            // time and the managed thread id. Any write error is swallowed, so tracing cannot
            // interrupt loading.
            try { System.IO.File.AppendAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "a4m_load_trace.log"), System.DateTime.Now.ToString("HH:mm:ss.fff") + " [T" + System.Threading.Thread.CurrentThread.ManagedThreadId + "] " + msg + System.Environment.NewLine); } catch { }
        }

        /// <summary>
        /// Replaces Lines with the raw lines of the file. Values are stored trimmed, with inline
        /// comments stripped but quotes kept. Lines without '=' in the FilterFolderList section,
        /// whose name is compared case-insensitively, are unquoted and pushed onto the folder
        /// stack.
        /// </summary>
        public int ReadFile()
        {
            int result = 0;

            System.Text.Encoding? encoding = null;
            // Without a detected encoding, nothing is read and -1 is returned.
            if (!GetFileEncoding(ref encoding))
            {
                return -1;
            }

            try
            {
                int sepLoc = 0;
                string? strLine = String.Empty;
                string? strSection = String.Empty;
                string? strKey = String.Empty;
                string? strValue = String.Empty;

                Lines = File.ReadAllLines(_filePath, encoding!).ToList();

                for (int i = 0; i < Lines.Count; ++i)
                {
                    if (Lines[i] != String.Empty)
                    {
                        strLine = Lines[i].Trim();

                        // A comment marker counts only at the start of the trimmed line.
                        if ((!strLine.StartsWith(";")) && (!strLine.StartsWith("#")))
                        {
                            if ((strLine.Length >= 2) && (strLine[0] == '[') && (strLine[strLine.Length - 1] == ']'))
                            {
                                // A header is a whole trimmed line in brackets and the name inside
                                // is trimmed, so "[ Main ]" sets section Main.
                                strSection = strLine.Substring(1, strLine.Length - 2).Trim();
                            }
                            else
                            {
                                sepLoc = strLine.IndexOf("=");

                                // Requiring sepLoc > 0 means a line starting with '=' has no key
                                // and is ignored. Only the first '=' splits, so "a=b=c" stores
                                // "b=c" under key a.
                                if (sepLoc > 0)
                                {
                                    strKey = strLine.Substring(0, sepLoc).Trim();
                                    strValue = strLine.Substring(sepLoc + 1, strLine.Length - sepLoc - 1).Trim();
                                    strValue = IniFileIOBase.StripInlineComment(strValue);
                                    string dictionaryKey = (strSection + strKey).ToLower();

                                    if (!_dictionary.ContainsKey(dictionaryKey))
                                    {
                                        _dictionary.Add(dictionaryKey, strValue);
                                    }
                                }
                                else if (strSection.ToLower() == "filterfolderlist")
                                {
                                    _filterFolderList.Push(IniFileIOBase.RemoveQuotes(strLine));
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // An exception ends the scan; pairs stored before it stay in the dictionary.
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Clears Lines, then collects the trimmed, non-comment lines of one section without
        /// parsing keys; the header itself is not stored. When maxLines is above zero, only that
        /// many lines are kept, so maxLines 2 over lines a, b, c keeps a and b. A section name that
        /// appears twice contributes lines from both occurrences, counted together.
        /// </summary>
        public int ReadSectionFullLines(string searchedSection, int maxLines = 0)
        {
            bool bSearchedSection = false;
            int result = 0;

            System.Text.Encoding? encoding = null;
            if (!GetFileEncoding(ref encoding))
            {
                return -1;
            }

            try
            {
                string strLine;
                string strSection;

                Lines.Clear();

                List<string> lines = new List<string>();

                lines = File.ReadAllLines(_filePath, encoding!).ToList();

                int readingLines = 0;
                for (int i = 0; i < lines.Count; ++i)
                {
                    strLine = lines[i].Trim();

                    if (strLine != String.Empty)
                    {
                        if ((!strLine.StartsWith(";")) && (!strLine.StartsWith("#")))
                        {
                            if ((strLine.Length >= 2) && (strLine[0] == '[') && (strLine[strLine.Length - 1] == ']'))
                            {
                                strSection = strLine.Substring(1, strLine.Length - 2).Trim();
                                // Matching is case-insensitive, and any other header ends the
                                // searched section.
                                bSearchedSection = string.Equals(strSection, searchedSection, System.StringComparison.OrdinalIgnoreCase);
                            }
                            else if (bSearchedSection)
                            {
                                if (maxLines > 0) 
                                {
                                    if ((++readingLines) > maxLines)
                                    {
                                        // Using continue rather than break keeps scanning, so a
                                        // later header still resets bSearchedSection, but no more
                                        // lines are added.
                                        continue;
                                    }
                                }

                                Lines.Add(strLine);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

            // Errors during reading are swallowed and still return 0, with Lines holding whatever
            // was collected before the failure.
            return result;
        }

        /// <summary>
        /// Stores only the key=value pairs of one section in _dictionary. Values are trimmed and
        /// unquoted, but inline comments are kept. Lines is cleared and left empty. Keys already
        /// stored by an earlier load keep their earlier value.
        /// </summary>
        public int ReadSectionKeysAndValues(string searchedSection)
        {
            bool bSearchedSection = false;
            int result = 0;

            System.Text.Encoding? encoding = null;
            if (!GetFileEncoding(ref encoding))
            {
                return -1;
            }

            try
            {
                int sepLoc = 0;
                string? strLine = String.Empty;
                string? strSection = String.Empty;
                string? strKey = String.Empty;
                string? strValue = String.Empty;
                string? dictionaryKey;

                Lines.Clear();

                List<string> lines = new List<string>();

                lines = File.ReadAllLines(_filePath, encoding!).ToList();

                for (int i = 0; i < lines.Count; ++i)
                {
                    if (lines[i] != String.Empty)
                    {
                        strLine = lines[i].Trim().TrimStart();
                        if ((!strLine.StartsWith(";")) && (!strLine.StartsWith("#")))
                        {
                            if ((strLine.Length >= 2) && (strLine[0] == '[') && (strLine[strLine.Length - 1] == ']'))
                            {
                                strSection = strLine.Substring(1, strLine.Length - 2).Trim();
                                bSearchedSection = string.Equals(strSection, searchedSection, System.StringComparison.OrdinalIgnoreCase);
                            }
                            else if (bSearchedSection)
                            {
                                sepLoc = strLine.IndexOf("="); // Split on the first '=' only, the value may contain '='.
                                if (sepLoc > 0)
                                {
                                    // The line is already trimmed, so TrimEnd is enough to clean
                                    // the key.
                                    strKey = strLine.Substring(0, sepLoc).TrimEnd();

                                    strValue = strLine.Substring(sepLoc + 1, strLine.Length - sepLoc - 1);
                                    strValue = strValue.Trim();
                                    strValue = IniFileIOBase.RemoveQuotes(strValue);
                                    
                                    dictionaryKey = (strSection + strKey).ToLower();

                                    if (!_dictionary.ContainsKey(dictionaryKey))
                                    {
                                        _dictionary.Add(dictionaryKey, strValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Updates a caller-supplied map instead of _dictionary. For each key=value line of the
        /// searched section whose lower-cased key is already in the map, the first tuple element is
        /// kept and the second is replaced by the trimmed value, with quotes and inline comments
        /// left in place. Keys absent from the map are ignored. Returns the number of updates, so a
        /// key repeated in the section counts each time and its last value stays. Lines is cleared.
        /// </summary>
        public int ReadAiApiKeysAndValues(string searchedSection, Dictionary<string, (string? IniConfigE, string IniDataE)> dictionary)
        {
            bool bSearchedSection = false;
            int result = 0;

            System.Text.Encoding? encoding = null;
            if (!GetFileEncoding(ref encoding))
            {
                return -1;
            }

            try
            {
                int sepLoc = 0;
                string? strLine = String.Empty;
                string? strSection = String.Empty;
                string? strKey = String.Empty;
                string? strValue = String.Empty;

                Lines.Clear();

                List<string> lines = new List<string>();

                lines = File.ReadAllLines(_filePath, encoding!).ToList();

                for (int i = 0; i < lines.Count; ++i)
                {
                    if (!String.IsNullOrWhiteSpace(lines[i]))
                    {
                        strLine = lines[i].Trim().TrimStart();
                        if (!strLine.StartsWith(";") && !strLine.StartsWith("#"))
                        {
                            if (strLine.Length >= 2 && strLine[0] == '[' && strLine[strLine.Length - 1] == ']')
                            {
                                strSection = strLine.Substring(1, strLine.Length - 2).Trim();
                                bSearchedSection = string.Equals(strSection, searchedSection, System.StringComparison.OrdinalIgnoreCase);
                            }
                            else if (bSearchedSection)
                            {
                                sepLoc = strLine.IndexOf("="); // Split on the first '=' only, the value may contain '='.
                                if (sepLoc > 0)
                                {
                                    // Lower-casing the key means the map's keys must be lower case
                                    // to be found, unless its comparer ignores case.
                                    strKey = strLine.Substring(0, sepLoc).TrimEnd().ToLower();

                                    strValue = strLine.Substring(sepLoc + 1, strLine.Length - sepLoc - 1);
                                    strValue = strValue.Trim();

                                    if (dictionary.ContainsKey(strKey))
                                    {
                                        var (IniConfigE, _) = dictionary[strKey];
                                        dictionary[strKey] = (IniConfigE, strValue);
                                        ++result;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // A failure replaces the count with -1, while updates already made to the map
                // remain.
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Lines keeps every raw line of the file, comments included. Stored values are trimmed and
        /// unquoted, but inline comments are not stripped.
        /// </summary>
        public int ReadIniFile()
        {
            int result = 0;

            System.Text.Encoding? encoding = null;
            if (!GetFileEncoding(ref encoding))
            {
                return -1;
            }

            try
            {
                int sepLoc = 0;
                string? strLine = String.Empty;
                string? strSrchLine = String.Empty;
                string? strSection = String.Empty;
                string? strKey = String.Empty;
                string? strValue = String.Empty;

                Lines = File.ReadAllLines(_filePath, encoding!).ToList();

                for (int i = 0; i < Lines.Count; ++i)
                {
                    // Whitespace-only lines are skipped. The raw line is kept, and section
                    // detection works on a copy with only leading space removed.
                    if (Lines[i].Trim() != String.Empty)
                    {
                        strLine = Lines[i];
                        strSrchLine = strLine.TrimStart();

                        if ((!strSrchLine.StartsWith(";")) && (!strSrchLine.StartsWith("#")))
                        {
                            // Any line starting with '[' is treated as a header and never as a
                            // key. If it lacks a closing ']', the current section stays unchanged
                            // and the following keys land in the previous section.
                            if (strSrchLine.StartsWith("["))
                            {
                                strSrchLine = strSrchLine.TrimEnd();

                                if ((strSrchLine.Length >= 2) && (strSrchLine[strSrchLine.Length - 1] == ']'))
                                {
                                    strSection = strSrchLine.Substring(1, strSrchLine.Length - 2).Trim();
                                }
                            }
                            else
                            {
                                sepLoc = strSrchLine.IndexOf("=");

                                if (sepLoc > 0)
                                {
                                    strKey = strSrchLine.Substring(0, sepLoc).TrimEnd();
                                    strValue = strSrchLine.Substring(sepLoc + 1, strSrchLine.Length - sepLoc - 1);
                                    strValue = strValue.Trim();
                                    strValue = IniFileIOBase.RemoveQuotes(strValue);
                                    string dictionaryKey = (strSection + strKey).ToLower();

                                    if (!_dictionary.ContainsKey(dictionaryKey))
                                    {
                                        _dictionary.Add(dictionaryKey, strValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Delegates entirely to ReadIniFile, as the Gui, Progress and both auth loaders below also
        /// do.
        /// </summary>
        public int ReadAppIniFile()
        {
            return ReadIniFile();
        }

        // Stores all section values; entries of the FilterFolderList section go to the folder list.
        public int ReadSettingsIniFile()
        {
            // Set on each header line; here the section name must equal FilterFolderList exactly,
            // case included, unlike in ReadFile.
            bool bFilterFolderList = false;
            int result = 0;

            System.Text.Encoding? encoding = null;
            if (!GetFileEncoding(ref encoding))
            {
                return -1;
            }

            try
            {
                _Trace("a. ReadSettingsIniFile BEGIN");
                int sepLoc = 0;
                string? strLine = String.Empty;
                string? strSrchLine = String.Empty;
                string? strSection = String.Empty;
                string? strKey = String.Empty;
                string? strValue = String.Empty;
                string? strDictKey = String.Empty;

                Lines = File.ReadAllLines(_filePath, encoding!).ToList();
                _Trace("a. all-project settings.ini read: " + Lines.Count + " lines (this single sync read can hang on slow/network Documents or a locked file)");

                for (int i = 0; i < Lines.Count; ++i)
                {
                    if (Lines[i].Trim() != String.Empty)
                    {
                        strLine = Lines[i];
                        strSrchLine = strLine.TrimStart();

                        if ((!strSrchLine.StartsWith(";")) && (!strSrchLine.StartsWith("#")))
                        {
                            if (strSrchLine.StartsWith("["))
                            {
                                strSrchLine = strSrchLine.TrimEnd();

                                if ((strSrchLine.Length >= 2) && (strSrchLine[strSrchLine.Length - 1] == ']'))
                                {
                                    strSection = strSrchLine.Substring(1, strSrchLine.Length - 2).Trim();
                                }

                                // Assigned on every '[' line, even a malformed one that left
                                // strSection unchanged, so the flag then follows the previous
                                // section.
                                bFilterFolderList = (strSection == "FilterFolderList");
                            }
                            else
                            {
                                sepLoc = strSrchLine.IndexOf("=");

                                // Inside FilterFolderList, even a line containing '=' goes to the
                                // folder list rather than the dictionary.
                                if (sepLoc > 0 && !bFilterFolderList)
                                {
                                    strKey = strSrchLine.Substring(0, sepLoc).TrimEnd();
                                    strValue = strSrchLine.Substring(sepLoc + 1, strSrchLine.Length - sepLoc - 1);
                                    strValue = strValue.Trim();
                                    // Inline comments are stripped before quotes are removed; this
                                    // is the only loader here that does both.
                                    strValue = IniFileIOBase.StripInlineComment(strValue);
                                    strValue = IniFileIOBase.RemoveQuotes(strValue);
                                    strDictKey = (strSection + strKey).ToLower();

                                    if (!_dictionary.ContainsKey(strDictKey))
                                    {
                                        _dictionary.Add(strDictKey, strValue);
                                    }
                                }
                                else if (bFilterFolderList)
                                {
                                    // Lines beginning with '[' were taken as headers above, so a
                                    // bare [ROOT] line never reaches this branch. The check below
                                    // applies to text that equals [ROOT] after RemoveQuotes.
                                    string folder = IniFileIOBase.RemoveQuotes(strLine.Trim());
                                    // Backward compat: legacy .ini stores "[ROOT]" as the
                                    // root-folder value. Normalize to "ROOT".
                                    if (folder == "[ROOT]") folder = "ROOT";
                                    _filterFolderList.Push(folder);
                                }
                            }
                        }
                    }
                }
                _Trace("a. ReadSettingsIniFile END");
            }
            catch (System.Exception)
            {
                // Pairs and folders stored before an exception stay in place.
                result = -1;
            }

            return result;
        }

        public int ReadGuiIniFile()
        {
            return ReadIniFile();
        }

        public int ReadProgressIniFile()
        {
            return ReadIniFile();
        }

        public int ReadAuthGoogleIniFile()
        {
            return ReadIniFile();
        }

        public int ReadAuthMicrosoftIniFile()
        {
            return ReadIniFile();
        }

        /// <summary>
        /// Appends a normalized copy of the file to Lines without clearing it first, while filling
        /// _dictionary. Headers are rewritten as "[name]" with the name trimmed, and a blank line
        /// goes before every header except the first. Trimmed key=value lines are kept, as are bare
        /// entry lines in SessionList and FilterFolderList; comments, blanks and other lines are
        /// dropped. Stored values are trimmed with inline comments stripped, but quotes kept.
        /// </summary>
        public int ReadProjectIniFile()
        {
            int result = 0;

            System.Text.Encoding? encoding = null;
            if (!GetFileEncoding(ref encoding))
            {
                return -1;
            }

            try
            {
                int sepLoc = 0;
                string? strLine = String.Empty;
                string? strSection = String.Empty;
                string? strKey = String.Empty;
                string? strValue = String.Empty;
                string? strDictKey = String.Empty;
                bool bFirstSection = true;

                List<string> lstLines = new List<string>();

                // A read failure leaves the list empty, so the method returns 0 with nothing
                // added.
                try { lstLines = File.ReadAllLines(_filePath, encoding!).ToList(); } catch (Exception) { }

                for (int i = 0; i < lstLines.Count; ++i)
                {
                    strLine = lstLines[i].Trim();

                    if (strLine != String.Empty && (!strLine.StartsWith(";")) && (!strLine.StartsWith("#")))
                    {
                        if ((strLine.Length >= 2) && (strLine[0] == '[') && (strLine[strLine.Length - 1] == ']'))
                        {
                            strSection = strLine.Substring(1, strLine.Length - 2).Trim();

                            // Example: sections A then B give "[A]", A's lines, "", "[B]", B's
                            // lines.
                            if (bFirstSection)
                            {
                                bFirstSection = false;
                            }
                            else
                            {
                                Lines.Add("");
                            }

                            Lines.Add("[" + strSection + "]");
                        }
                        else
                        {
                            sepLoc = strLine.IndexOf("=");

                            if (sepLoc > 0)
                            {
                                strKey = strLine.Substring(0, sepLoc).Trim();
                                strValue = strLine.Substring(sepLoc + 1, strLine.Length - sepLoc - 1).Trim();
                                strValue = IniFileIOBase.StripInlineComment(strValue);
                                strDictKey = (strSection + strKey).ToLower();

                                if (!_dictionary.ContainsKey(strDictKey))
                                {
                                    _dictionary.Add(strDictKey, strValue);
                                }

                                // Lines gets the trimmed line as written, inline comment included,
                                // while the dictionary gets the stripped value.
                                Lines.Add(strLine);
                            }
                            else if (strSection.ToLower() == "sessionlist" || strSection.ToLower() == "filterfolderlist")
                            {
                                Lines.Add(strLine);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                result = -1;
            }

            return result;
        }

        // Return either index for Key, or -1 if not found
        public int FindKey(string lcKey)
        {
            int index = -1;
            for (int i = 0; i < Lines.Count; ++i)
            {
                // The line is lower-cased but not trimmed and must equal lcKey exactly, so the
                // caller passes a lower-case whole line as it sits in Lines. The first match wins.
                if (Lines[i].ToLower() == lcKey)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Compares each trimmed, lower-cased line with section, so to find a header the caller
        /// passes it in lower case with brackets, such as "[sessionlist]". The first match wins and
        /// -1 means none.
        /// </summary>
        public int FindSection(string section)
        {
            int index = -1;

            for (int i = 0; i < Lines.Count; ++i)
            {
                if (Lines[i].Trim().ToLower() == section)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside Lines, so a -1 from FindKey or
        /// FindSection must be checked first.
        /// </summary>
        public string GetLine(int index)
        {
            if (index < 0 || index >= Lines.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return Lines[index];
        }

        /// <summary>
        /// fullKey must already be in stored form, section and key concatenated in lower case. A
        /// missing key returns null despite the non-nullable return type.
        /// </summary>
        public string GetValue(string fullKey)
        {
            _dictionary.TryGetValue(fullKey, out string? value);
            return value!;
        }

        /// <summary>
        /// The Stack&lt;T&gt; constructor pushes items in the order the source enumerates them,
        /// which for a stack is top first, so the copy is reversed. Entries read in file order A,
        /// B, C sit in the copy with A on top and pop in file order. The caller's reference is
        /// replaced with a new stack rather than filled.
        /// </summary>
        public void CopyFilterFolderList(ref Stack<string> filterFolderList)
        {
            filterFolderList = new Stack<string>(_filterFolderList);
        }

        /// <summary>
        /// A missing key gives empty text and false. Section and key are joined and lower-cased the
        /// same way the loaders store them.
        /// </summary>
        public bool Read(string section, string key, out string value)
        {
            if (_dictionary.TryGetValue((section + key).ToLower(), out value!))
            {
                return true;
            }
            value = "";
            return false;
        }

        /// <summary>
        /// A missing key and text that int.TryParse rejects, such as "12.5" or an empty value, both
        /// give 0 and false.
        /// </summary>
        public bool Read(string section, string key, out int value)
        {
            if (_dictionary.TryGetValue((section + key).ToLower(), out string? strValue))
            {
                if (int.TryParse(strValue, out value))
                {
                    return true;
                }
            }
            value = 0;
            return false;
        }

        public bool Read(string section, string key, out long value)
        {
            if (_dictionary.TryGetValue((section + key).ToLower(), out string? strValue))
            {
                if (long.TryParse(strValue, out value))
                {
                    return true;
                }
            }
            value = 0;
            return false;
        }

        /// <summary>
        /// double.TryParse uses the current culture, so the decimal separator follows the machine's
        /// regional settings.
        /// </summary>
        public bool Read(string section, string key, out double value)
        {
            if (_dictionary.TryGetValue((section + key).ToLower(), out string? strValue))
            {
                if (double.TryParse(strValue, out value))
                {
                    return true;
                }
            }
            value = 0;
            return false;
        }

        /// <summary>
        /// A present key always returns true. The value is true only for yes, true or 1 in any
        /// case, so text like "on" or "2" reads as false.
        /// </summary>
        public bool Read(string section, string key, out bool value)
        {
            if (_dictionary.TryGetValue((section + key).ToLower(), out string? strValue))
            {
                var valueLwr = strValue.ToLower();

                value = (valueLwr == "yes" || valueLwr == "true" || valueLwr == "1");
                return true;
            }

            value = false;
            return false;
        }

        /// <summary>
        /// Parses case-insensitively through Enum.Parse, which also accepts numeric text and
        /// comma-separated names; a parse error yields null and false instead of an exception.
        /// Unlike ParseCustom, no leading '_' is trimmed, so "64K" does not match a member named
        /// _64K.
        /// </summary>
        public bool Read(string section, string key, Type enumType, out Enum? value)
        {
            if (_dictionary.TryGetValue((section + key).ToLower(), out string? strValue))
            {
                try
                {
                    value = (System.Enum)System.Enum.Parse(enumType, strValue, true);
                    return true;
                }
                catch (System.Exception)
                {
                    value = null;
                    return false;
                }
            }
            value = null;
            return false;
        }
    }
}
