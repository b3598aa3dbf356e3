/*
 * Loads an INI file into the inherited Lines list as typed entries (blank, comment, section,
 * key-value pair, list value, undefined, end) so that a later write can keep comments and
 * untouched lines as they were. Each Read method walks the file line by line and builds _signature
 * from the meaningful content it sees. The read methods differ in how they treat the
 * FilterFolderList, SessionList and RecentProjects sections. Callers then find entries by their
 * lower-cased "section.key" name with FindFullKey and insert, modify or delete them by index.
 * WriteFile rebuilds a signature from Lines and rewrites the whole file only if that signature
 * differs from the one taken at read time, or when forced.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// Reads and writes an .ini file; preserves the comment lines
    /// </summary>
    internal class IniFileReaderWriter : IniFileIOBase
    {
        /// <summary>
        /// The folder of the target file is created when missing, so a later WriteFile can create
        /// the file itself.
        /// </summary>
        public IniFileReaderWriter(string filePath) : base(filePath)
        {
            var dir = Path.GetDirectoryName(_filePath);

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }


        /// <summary>
        /// Text built during a read from keys, values and other significant lines; WriteFile
        /// compares it with a signature rebuilt from Lines to decide whether anything changed.
        /// </summary>
        string _signature = "";

        /// <summary>
        /// Reads the file
        /// </summary>
        /// <returns>Returns 0 if OK, -1 otherwise</returns>
        public int ReadSettingsIniFile()
        {
            int iret = 0;
            Encoding enc = null;

            try
            {
                // Read the file and get encoding
                GetFileEncoding(ref enc);

                int i = 0;
                bool skipLines = false;
                string line = "";
                string section = "";
                string lcKey = "";
                string key = "";
                string value = "";

                var lines = new List<string>();

                try
                {
                    // A missing or locked file leaves lines empty, so the read goes on with no
                    // entries.
                    lines = File.ReadAllLines(_filePath, enc).ToList();
                }
                catch (Exception) { /* ignore errors */ }

                // Iterate the lines
                for (int j = 0; j < lines.Count; j++)
                {
                    // Only trim whitespace, allow for trailing empty char (')
                    line = lines[j].Trim();

                    // Is it blank
                    if (line == "")
                    {
                        // Order of tests matters: blank, then comment, then section header, then
                        // the skip flag, then key-value, so a ";a=b" line stays a comment.
                        _AddBlankLine();
                    }

                    // Is it a comment line - may contain white space at beginning
                    else if (line.StartsWith(";") || line.StartsWith("#"))
                    {
                        _AddCommentLine(line);
                    }

                    // Is it a section
                    else if (line.Length >= 2 && line[0] == '[' && line[line.Length - 1] == ']')
                    {
                        // "[ View ]" gives the section name "View"; it becomes the prefix of every
                        // following key.
                        section = line.Substring(1, line.Length - 2).Trim();

                        // _AddSectionLine returns true, so skipLines goes back to false at each
                        // header.
                        skipLines = !_AddSectionLine(section);
                    }

                    // Unwanted section lines
                    else if (skipLines == true)
                    {
                        continue;
                    }

                    // Is it a key-value pair
                    else if ((i = line.IndexOf("=")) > 0)
                    {
                        key = line.Substring(0, i).Trim();
                        value = StripInlineComment(line.Substring(i + 1, line.Length - i - 1).Trim());

                        // In section "View", "Zoom = 1.5" gives key "Zoom" and full key
                        // "view.zoom"; FindFullKey and the signature both use this lower-cased
                        // form.
                        lcKey = (section + "." + key).ToLower();

                        _AddLine(line, lcKey, key, value);

                        // Appending the full key and value matches what _ComputeNewSignature adds
                        // for an unchanged PAIR entry, so an untouched file gives equal signatures
                        // and is not rewritten.
                        _signature += lcKey + value;
                    }

                    // Is it a value for the FilterFolderList, separated onto separate lines
                    // All values for this key are added, duplicates will be ignored
                    else if (section.ToLower() == "filterfolderlist")
                    {
                        // Lines without '=' inside FilterFolderList are stored as list values; a
                        // value seen before is not stored again but is still added to the
                        // signature, so duplicates in the file make the next WriteFile rewrite it
                        // without them.
                        _AddValueLine(line);

                        _signature += line;
                    }

                    // Undefined type line
                    else
                    {
                        // Anything else is kept as raw text so it can be written back unchanged.
                        _AddUndefinedLine(line);

                        _signature += line;
                    }
                }


                _AddEndLine();
            }
            catch (Exception) // error
            {
                iret = -1;
            }

            return iret;
        }
        /// <summary>
        /// Loads the project profile file
        /// </summary>
        /// <returns></returns>
        public int ReadProjectIniFile()
        {
            int iret = 0;

            Encoding enc = null;

            try
            {
                GetFileEncoding(ref enc);

                int i = 0;
                bool skipLines = false;
                string line = "";
                string section = "";
                string lcKey = "";
                string key = "";
                string value = "";

                var lines = new List<string>();

                // Unlike the other read methods, the file's existence is checked before reading.
                if (System.IO.File.Exists(_filePath))
                {
                    try
                    {
                        lines = File.ReadAllLines(_filePath, enc).ToList();
                    }
                    catch (Exception) { /* ignore errors */ }

                }

                // Iterate the lines
                for (int j = 0; j < lines.Count; j++)
                {
                    // Only trim whitespace, allow for trailing empty char (')
                    line = lines[j].Trim();

                    // Is it blank
                    if (line == "")
                    {
                        _AddBlankLine();
                    }

                    // Is it a comment line - may contain white space at beginning
                    else if (line.StartsWith(";") || line.StartsWith("#"))
                    {
                        _AddCommentLine(line);
                    }

                    // Is it a section
                    else if (line.Length >= 2 && line[0] == '[' && line[line.Length - 1] == ']')
                    {
                        section = line.Substring(1, line.Length - 2).Trim();

                        // treat SessionList as not a section since it remains in both project and settings files

                        if (section.ToLower() == "filterfolderlist") { skipLines = true; continue; }  // skip the FilterFolderList section lines

                        skipLines = !_AddSectionLine(section);

                    }

                    // Unwanted section lines
                    else if (skipLines == true)
                    {
                        continue;
                    }

                    // Is it a key-value pair
                    else if ((i = line.IndexOf("=")) > 0 && section != "SessionList")
                    {
                        key = line.Substring(0, i).Trim();
                        value = StripInlineComment(line.Substring(i + 1, line.Length - i - 1).Trim());

                        lcKey = (section + "." + key).ToLower();

                        _AddLine(line, lcKey, key, value);

                        _signature += lcKey + value;
                    }
                    else
                    {
                        // The comparison is case-sensitive, so "[sessionlist]" contents are stored
                        // as undefined lines.
                        if (section != "SessionList") // skip SessionList
                            _AddUndefinedLine(line);

                        _signature += line;
                    }
                }

                _AddEndLine();
            }
            catch (Exception) // error
            {
                iret = -1;

            }

            return iret;
        }


        /// <summary>
        /// Reads the Application Ini File in AppData/Roaming/SyviZa
        /// </summary>
        /// <returns></returns>
        public int ReadAppIniFile()
        {
            int iret = 0;
            Encoding enc = null;

            try
            {
                // Read the file and get encoding
                GetFileEncoding(ref enc);

                int i = 0;
                bool skipLines = false;
                string line = "";
                string section = "";
                string lcKey = "";
                string key = "";
                string value = "";

                var lines = new List<string>();

                try
                {
                    lines = File.ReadAllLines(_filePath, enc).ToList();
                }
                catch (Exception) { /* ignore errors */ }

                // 2/24/24 added to count RecentProjects;
                // App.MaxRecentProject count RecentProjects
                int rp = 0;
                // Set while the current section is RecentProjects (any letter case) and cleared at
                // the next header.
                bool bRecentProj = false;

                // Iterate the lines

                for (int j = 0; j < lines.Count; j++)
                {
                    // Only trim whitespace, allow for trailing empty char (')
                    line = lines[j].Trim();

                    // Is it blank
                    if (line == "")
                    {
                        _AddBlankLine();
                    }

                    // Is it a comment line - may contain white space at beginning
                    else if (line.StartsWith(";") || line.StartsWith("#"))
                    {
                        _AddCommentLine(line);
                    }

                    // Is it a section
                    else if (line.Length >= 2 && line[0] == '[' && line[line.Length - 1] == ']')
                    {
                        section = line.Substring(1, line.Length - 2).Trim();

                        // 2/24/24 added to count RecentProjects;

                        if (section.ToLower() == "recentprojects")
                            bRecentProj = true;
                        else
                            bRecentProj = false;

                        skipLines = !_AddSectionLine(section);
                    }

                    // Unwanted section lines
                    else if (skipLines == true)
                    {
                        continue;
                    }

                    // 2/24/24 added to count RecentProjects, stop adding to signature after 
                    // App.MaxRecentProjects. This will cause the RecentProject keys 
                    // to removed upon write file.
                    else if (bRecentProj)
                    {
                        // This branch comes before key-value parsing, so pair lines in
                        // RecentProjects are never stored. With App.MaxRecentProjects at 10 and 12
                        // entries in the file, only entries 1 to 10 add their raw text to the
                        // signature.
                        if (++rp <= App.MaxRecentProjects)
                        {
                            _signature += line; //  do not re-write projects over the max
                        }
                    }

                    // Is it a key-value pair
                    else if ((i = line.IndexOf("=")) > 0)
                    {
                        key = line.Substring(0, i).Trim();
                        value = StripInlineComment(line.Substring(i + 1, line.Length - i - 1).Trim());

                        lcKey = (section + "." + key).ToLower();

                        _AddLine(line, lcKey, key, value);

                        _signature += lcKey + value;
                    }

                    // Undefined type line
                    else
                    {
                        _AddUndefinedLine(line);

                        _signature += line;
                    }
                }


                _AddEndLine();
            }
            catch (Exception) // error
            {
                iret = -1;
            }

            return iret;
        }

        /// <summary>
        /// Reads the APP_INI_FILE
        /// </summary>
        /// <returns></returns>
        public int ReadGuiIniFile()
        {
            int iret = 0;
            Encoding enc = null;

            try
            {
                // Read the file and get encoding
                GetFileEncoding(ref enc);

                int i = 0;
                bool skipLines = false;
                string line = "";
                string section = "";
                string lcKey = "";
                string key = "";
                string value = "";

                var lines = new List<string>();

                try
                {
                    lines = File.ReadAllLines(_filePath, enc).ToList();
                }
                catch (Exception) { /* ignore errors */ }

                // Iterate the lines
                for (int j = 0; j < lines.Count; j++)
                {
                    // Only trim whitespace, allow for trailing empty char (')
                    line = lines[j].Trim();

                    // Is it blank
                    if (line == "")
                    {
                        _AddBlankLine();
                    }

                    // Is it a comment line - may contain white space at beginning
                    else if (line.StartsWith(";") || line.StartsWith("#"))
                    {
                        _AddCommentLine(line);
                    }

                    // Is it a section
                    else if (line.Length >= 2 && line[0] == '[' && line[line.Length - 1] == ']')
                    {
                        section = line.Substring(1, line.Length - 2).Trim();

                        skipLines = !_AddSectionLine(section);
                    }

                    // Unwanted section lines
                    else if (skipLines == true)
                    {
                        continue;
                    }

                    // Is it a key-value pair
                    else if ((i = line.IndexOf("=")) > 0)
                    {
                        key = line.Substring(0, i).Trim();
                        value = StripInlineComment(line.Substring(i + 1, line.Length - i - 1).Trim());

                        lcKey = (section + "." + key).ToLower();

                        _AddLine(line, lcKey, key, value);

                        _signature += lcKey + value;
                    }

                    // Undefined type line
                    else
                    {
                        _AddUndefinedLine(line);

                        _signature += line;
                    }
                }


                _AddEndLine();
            }
            catch (Exception) // error
            {
                iret = -1;
            }

            return iret;
        }

        /// <summary>
        /// Reads the APP_PROGRESS_INI_FILE (previously processed count and bookmarks)
        /// </summary>
        /// <returns></returns>
        public int ReadProgressIniFile()
        {
            int iret = 0;
            Encoding enc = null;

            try
            {
                // Read the file and get encoding
                GetFileEncoding(ref enc);

                int i = 0;
                bool skipLines = false;
                string line = "";
                string section = "";
                string lcKey = "";
                string key = "";
                string value = "";

                var lines = new List<string>();

                try
                {
                    lines = File.ReadAllLines(_filePath, enc).ToList();
                }
                catch (Exception) { /* ignore errors */ }

                // Iterate the lines
                for (int j = 0; j < lines.Count; j++)
                {
                    // Only trim whitespace, allow for trailing empty char (')
                    line = lines[j].Trim();

                    // Is it blank
                    if (line == "")
                    {
                        _AddBlankLine();
                    }

                    // Is it a comment line - may contain white space at beginning
                    else if (line.StartsWith(";") || line.StartsWith("#"))
                    {
                        _AddCommentLine(line);
                    }

                    // Is it a section
                    else if (line.Length >= 2 && line[0] == '[' && line[line.Length - 1] == ']')
                    {
                        section = line.Substring(1, line.Length - 2).Trim();

                        skipLines = !_AddSectionLine(section);
                    }

                    // Unwanted section lines
                    else if (skipLines == true)
                    {
                        continue;
                    }

                    // Is it a key-value pair
                    else if ((i = line.IndexOf("=")) > 0)
                    {
                        key = line.Substring(0, i).Trim();
                        value = StripInlineComment(line.Substring(i + 1, line.Length - i - 1).Trim());

                        lcKey = (section + "." + key).ToLower();

                        _AddLine(line, lcKey, key, value);

                        _signature += lcKey + value;
                    }

                    // Undefined type line
                    else
                    {
                        _AddUndefinedLine(line);

                        _signature += line;
                    }
                }


                _AddEndLine();
            }
            catch (Exception) // error
            {
                iret = -1;
            }

            return iret;
        }

        /// <summary>
        /// Reads the AUTH_GOOGLE_INI_FILE (Google token)
        /// </summary>
        /// <returns></returns>
        public int ReadAuthGoogleIniFile()
        {
            int iret = 0;
            Encoding enc = null;

            try
            {
                // Read the file and get encoding
                GetFileEncoding(ref enc);

                int i = 0;
                bool skipLines = false;
                string line = "";
                string section = "";
                string lcKey = "";
                string key = "";
                string value = "";

                var lines = new List<string>();

                try
                {
                    lines = File.ReadAllLines(_filePath, enc).ToList();
                }
                catch (Exception) { /* ignore errors */ }

                // Iterate the lines
                for (int j = 0; j < lines.Count; j++)
                {
                    // Only trim whitespace, allow for trailing empty char (')
                    line = lines[j].Trim();

                    // Is it blank
                    if (line == "")
                    {
                        _AddBlankLine();
                    }

                    // Is it a comment line - may contain white space at beginning
                    else if (line.StartsWith(";") || line.StartsWith("#"))
                    {
                        _AddCommentLine(line);
                    }

                    // Is it a section
                    else if (line.Length >= 2 && line[0] == '[' && line[line.Length - 1] == ']')
                    {
                        section = line.Substring(1, line.Length - 2).Trim();

                        skipLines = !_AddSectionLine(section);
                    }

                    // Unwanted section lines
                    else if (skipLines == true)
                    {
                        continue;
                    }

                    // Is it a key-value pair
                    else if ((i = line.IndexOf("=")) > 0)
                    {
                        key = line.Substring(0, i).Trim();
                        value = StripInlineComment(line.Substring(i + 1, line.Length - i - 1).Trim());

                        lcKey = (section + "." + key).ToLower();

                        _AddLine(line, lcKey, key, value);

                        _signature += lcKey + value;
                    }

                    // Undefined type line
                    else
                    {
                        _AddUndefinedLine(line);

                        _signature += line;
                    }
                }


                _AddEndLine();
            }
            catch (Exception) // error
            {
                iret = -1;
            }

            return iret;
        }

        /// <summary>
        /// Reads the AUTH_MICROSOFT_INI_FILE (Microsoft auth)
        /// </summary>
        /// <returns></returns>
        public int ReadAuthMicrosoftIniFile()
        {
            int iret = 0;
            Encoding enc = null;

            try
            {
                // Read the file and get encoding
                GetFileEncoding(ref enc);

                int i = 0;
                bool skipLines = false;
                string line = "";
                string section = "";
                string lcKey = "";
                string key = "";
                string value = "";

                var lines = new List<string>();

                try
                {
                    lines = File.ReadAllLines(_filePath, enc).ToList();
                }
                catch (Exception) { /* ignore errors */ }

                // Iterate the lines
                for (int j = 0; j < lines.Count; j++)
                {
                    // Only trim whitespace, allow for trailing empty char (')
                    line = lines[j].Trim();

                    // Is it blank
                    if (line == "")
                    {
                        _AddBlankLine();
                    }

                    // Is it a comment line - may contain white space at beginning
                    else if (line.StartsWith(";") || line.StartsWith("#"))
                    {
                        _AddCommentLine(line);
                    }

                    // Is it a section
                    else if (line.Length >= 2 && line[0] == '[' && line[line.Length - 1] == ']')
                    {
                        section = line.Substring(1, line.Length - 2).Trim();

                        skipLines = !_AddSectionLine(section);
                    }

                    // Unwanted section lines
                    else if (skipLines == true)
                    {
                        continue;
                    }

                    // Is it a key-value pair
                    else if ((i = line.IndexOf("=")) > 0)
                    {
                        key = line.Substring(0, i).Trim();
                        value = StripInlineComment(line.Substring(i + 1, line.Length - i - 1).Trim());

                        lcKey = (section + "." + key).ToLower();

                        _AddLine(line, lcKey, key, value);

                        _signature += lcKey + value;
                    }

                    // Undefined type line
                    else
                    {
                        _AddUndefinedLine(line);

                        _signature += line;
                    }
                }


                _AddEndLine();
            }
            catch (Exception) // error
            {
                iret = -1;
            }

            return iret;
        }

        /// <summary>
        /// Blank entries keep the layout; WriteFile collapses consecutive blanks into one.
        /// </summary>
        void _AddBlankLine()
        {
            Lines.Add(new Line(LINE_TYPE.BLANK, "", "", "", ""));
        }

        /// <summary>
        /// Added once at the end of each read; DeleteSection stops at it and it adds nothing to the
        /// output or the signature.
        /// </summary>
        void _AddEndLine()
        {
            Lines.Add(new Line(LINE_TYPE.END, "", "", "", ""));
        }

        void _AddCommentLine(string comment)
        {
            Lines.Add(new Line(LINE_TYPE.COMMENT, comment, "", "", ""));
        }

        void _AddUndefinedLine(string originalLine)
        {
            Lines.Add(new Line(LINE_TYPE.UNDEFINED, originalLine, "", "", ""));
        }

        /// <summary>
        /// The header is stored with its lower-cased name as the full key, which lets DeleteSection
        /// find it with FindFullKey; the original spelling in key is what WriteFile prints.
        /// </summary>
        bool _AddSectionLine(string section)
        {


            var lcFullKey = section.ToLower();

            Lines.Add(new Line(LINE_TYPE.SECTION, "", lcFullKey, section, ""));

            return true;
        }

        /// <summary>
        /// The duplicate check covers list values anywhere in Lines, not only within the current
        /// section.
        /// </summary>
        void _AddValueLine(string value)
        {
            // First, check if this one already exists
            if (Lines.Any(l => l.lineType == LINE_TYPE.VALUE && l.value == value))
                return;

            Lines.Add(new Line(LINE_TYPE.VALUE, "", "", "", value));
        }

        /// <summary>
        /// The original text is kept so WriteFile can print the line exactly as read, including
        /// spacing and inline comments, until a ModifyValue call clears it.
        /// </summary>
        void _AddLine(string originalLine, string lcFullKey, string key, string value)
        {
            Lines.Add(new Line(LINE_TYPE.PAIR, originalLine, lcFullKey, key, value));
        }

        /// <summary>
        /// All Insert methods put the new entry before the one at index; an index equal to
        /// Lines.Count appends, and a larger one throws.
        /// </summary>
        public void InsertBlankLine(int index)
        {
            Lines.Insert(index, new Line(LINE_TYPE.BLANK, "", "", "", ""));
        }

        public void InsertSectionLine(int index, string section)
        {
            var lcFullKey = section.ToLower();

            Lines.Insert(index, new Line(LINE_TYPE.SECTION, "", lcFullKey, section, ""));

        }
        /// <summary>
        /// Inserted pairs have no original text, so WriteFile prints them as key=value; lcFullKey
        /// should be "section.key" in lower case to be found later.
        /// </summary>
        public void InsertLine(int index, string lcFullKey, string key, string value)
        {
            Lines.Insert(index, new Line(LINE_TYPE.PAIR, "", lcFullKey, key, value));
        }

        /// <summary>
        /// Booleans are stored as "Yes" or "No".
        /// </summary>
        public void InsertLine(int index, string lcFullKey, string key, bool value)
        {
            Lines.Insert(index, new Line(LINE_TYPE.PAIR, "", lcFullKey, key, value ? "Yes" : "No"));
        }

        public void InsertLine(int index, string lcFullKey, string key, Enum value)
        {
            Lines.Insert(index, new Line(LINE_TYPE.PAIR, "", lcFullKey, key, value.ToString()));
        }

        public void InsertLine(int index, string lcFullKey, string key, int value)
        {
            Lines.Insert(index, new Line(LINE_TYPE.PAIR, "", lcFullKey, key, value.ToString()));
        }

        /// <summary>
        /// double.ToString uses the current culture, so the decimal separator follows the machine's
        /// settings.
        /// </summary>
        public void InsertLine(int index, string lcFullKey, string key, double value)
        {
            Lines.Insert(index, new Line(LINE_TYPE.PAIR, "", lcFullKey, key, value.ToString()));
        }
        /// <summary>
        /// A KEY entry is written as "key=" with nothing after it and is meant to be followed by
        /// VALUE lines; its full key is the lower-cased key alone, with no section prefix.
        /// </summary>
        public void InsertKeyLine(int index, string key)
        {
            Lines.Insert(index, new Line(LINE_TYPE.KEY, "", key.ToLower(), key, ""));
        }
        /// <summary>
        /// The value is stored both as original text and as value; WriteFile and the signature use
        /// the value.
        /// </summary>
        public void InsertValueLine(int index, string value)
        {
            Lines.Insert(index, new Line(LINE_TYPE.VALUE, value, "", "", value));
        }
        /// <summary>
        /// Only the type changes; original text, keys and value are carried over, so turning an
        /// entry into SKIP hides it from both writing and the signature.
        /// </summary>
        public void ModifyType(int index, LINE_TYPE lineType)
        {
            Lines[index] = new Line(lineType, Lines[index].originalLine, Lines[index].lcFullKey, Lines[index].key, Lines[index].value);
        }

        /// <summary>
        /// Clearing the original text makes WriteFile print key=value from the new value instead of
        /// the line as read.
        /// </summary>
        public void ModifyValue(int index, string value, bool canModify = true)
        {
            Lines[index] = new Line(Lines[index].lineType, "", Lines[index].lcFullKey, Lines[index].key, value);
        }

        public void ModifyValue(int index, bool value, bool canModify = true)
        {
            Lines[index] = new Line(Lines[index].lineType, "", Lines[index].lcFullKey, Lines[index].key, value ? "Yes" : "No");
        }

        public void ModifyValue(int index, Enum value)
        {
            Lines[index] = new Line(Lines[index].lineType, "", Lines[index].lcFullKey, Lines[index].key, value.ToString());
        }
        public void ModifyValue(int index, int value)
        {
            Lines[index] = new Line(Lines[index].lineType, "", Lines[index].lcFullKey, Lines[index].key, value.ToString());
        }

        public void ModifyValue(int index, double value)
        {
            Lines[index] = new Line(Lines[index].lineType, "", Lines[index].lcFullKey, Lines[index].key, value.ToString());
        }

        void _DeleteLine(int index)
        {
            Lines.RemoveAt(index);
        }

        /// <summary>
        /// Removes the header and the lines after it up to the next blank, END or section entry,
        /// then searches again so repeated headers of the same section are removed too; entries
        /// after a blank line inside the section stay.
        /// </summary>
        public void DeleteSection(string section)
        {
            var lcSection = section.ToLower();
            int index = FindFullKey(lcSection);

            while (index > -1)
            {
                _DeleteLine(index);

                // Delete all subsequent non-section lines
                while (index < Lines.Count && (Lines[index].lineType != LINE_TYPE.BLANK && Lines[index].lineType != LINE_TYPE.END && Lines[index].lineType != LINE_TYPE.SECTION))
                {
                    _DeleteLine(index);
                }

                // Should be the next section
                index = FindFullKey(lcSection);
            }
        }

        /// <summary>
        /// Removes only the first entry with this full key and reports whether one was found.
        /// </summary>
        public bool DeleteKey(string lcFullKey)
        {
            int index = FindFullKey(lcFullKey);

            if (index > -1)
            {
                _DeleteLine(index);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks backwards so removing an entry does not shift entries still to be visited. With
        /// lcSection "view", entries "view.zoom" with value "" and "view.theme" with value "Dark"
        /// leave one removal and a return of 1; lcSection must already be lower case.
        /// </summary>
        public int DeleteEmptyEntriesInSection(string lcSection)
        {
            int count = 0;
            var lcKey = lcSection + ".";

            for (int i = Lines.Count - 1; i >= 0; i--)
            {
                if (Lines[i].lcFullKey.StartsWith(lcKey) && String.IsNullOrEmpty(Lines[i].value))
                {
                    _DeleteLine(i);

                    count++;
                }
            }

            return count;
        }
        /// <summary>
        /// Linear search from start; returns the first index whose full key matches exactly, or -1.
        /// </summary>
        public int FindFullKey(string lcFullKey, int start = 0)
        {
            int index = -1;

            for (int i = start; i < Lines.Count; i++)
            {
                if (Lines[i].lcFullKey == lcFullKey)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Returns false with 0 when the key is missing or its value is not an integer.
        /// </summary>
        public bool Read(string lcFullKey, out int value)
        {
            var index = FindFullKey(lcFullKey);
            if (index >= 0 && int.TryParse(Lines[index].value, out value))
            {
                return true;
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// Writes the ini file to disk if changed
        /// </summary>
        /// <returns>Returns true if the the file was written, no error, or false</returns>
        public bool WriteFile(bool force = false)
        {
            bool written = false;
            string newSignature = "";

            if (!force)
            {
                // First compute the new signature and compare with old, if different then write
                newSignature = _ComputeNewSignature();
            }

            // With force the signature step is skipped and the file is always rewritten.
            if (newSignature != _signature || force)
            {
                // Multi-Threading, use global lock
                lock (_lockReadWriteFile)
                {
                    // Opening the writer this way replaces the whole file with the content of
                    // Lines.
                    using (StreamWriter sw = new StreamWriter(_filePath))
                    {
                        // Starting as BLANK drops blank lines at the top of the file and keeps a
                        // blank line from being added before the first section.
                        LINE_TYPE prevLineType = LINE_TYPE.BLANK;
                        string line = "";

                        for (int i = 0; i < Lines.Count; i++)
                        {
                            // Line.SKIP normally means it's a "value" for a key
                            if (Lines[i].lineType == LINE_TYPE.SKIP)
                            {
                                continue;
                            }

                            // Don't add multiple blank lines
                            if (Lines[i].lineType == LINE_TYPE.BLANK && prevLineType == LINE_TYPE.BLANK)
                            {
                                continue;
                            }

                            switch (Lines[i].lineType)
                            {
                                case LINE_TYPE.BLANK:
                                    // WriteLine with a second argument treats the first as a
                                    // composite format string; the UTF8 object is only a format
                                    // argument and does not set the file encoding.
                                    sw.WriteLine("", System.Text.Encoding.UTF8);
                                    break;
                                case LINE_TYPE.COMMENT:
                                case LINE_TYPE.UNDEFINED:
                                    line = Lines[i].originalLine;
                                    // Braces are doubled because the text is used as a format
                                    // string; "{x}" is printed as "{x}" instead of being read as a
                                    // placeholder.
                                    line = line.Replace("{", "{{").Replace("}", "}}");// 2/26/24 line containing {} gets stripped
                                    try
                                    {
                                        sw.WriteLine(line, System.Text.Encoding.UTF8);
                                    }
                                    catch (Exception) { }
                                    break;
                                case LINE_TYPE.SECTION:
                                    // Every section header after the first is preceded by a blank
                                    // line, added when the previous entry was not blank.
                                    if (prevLineType != LINE_TYPE.BLANK)
                                    {
                                        sw.WriteLine("", System.Text.Encoding.UTF8);
                                    }
                                    line = "[" + Lines[i].key + "]";
                                    line = line.Replace("{", "{{").Replace("}", "}}");// 2/26/24 line containing {} gets stripped
                                    try
                                    {
                                        sw.WriteLine(line, System.Text.Encoding.UTF8);
                                    }
                                    catch (Exception) { }
                                    break;
                                case LINE_TYPE.PAIR:
                                    // Unmodified pairs are written exactly as read; inserted or
                                    // modified pairs are rebuilt as key=value with no spaces.
                                    line = String.IsNullOrEmpty(Lines[i].originalLine) ? Lines[i].key + "=" + Lines[i].value : Lines[i].originalLine;
                                    line = line.Replace("{", "{{").Replace("}", "}}");// 2/26/24 line containing {} gets stripped
                                    try
                                    {
                                        sw.WriteLine(line, System.Text.Encoding.UTF8);
                                    }
                                    catch (Exception) { }
                                    break;
                                case LINE_TYPE.KEY:
                                    try
                                    {
                                        // No braces are doubled here, unlike the other cases.
                                        sw.WriteLine(Lines[i].key + "=", System.Text.Encoding.UTF8);
                                    }
                                    catch (Exception) { }
                                    break;
                                case LINE_TYPE.VALUE:
                                    line = Lines[i].value;
                                    line = line.Replace("{", "{{").Replace("}", "}}");// 2/26/24 line containing {} gets stripped
                                    try
                                    {
                                        sw.WriteLine(line, System.Text.Encoding.UTF8);
                                    }
                                    catch (Exception) { }
                                    break;
                            }

                            // END and SKIP entries are not written; END still updates
                            // prevLineType, and SKIP entries never reach this line.
                            prevLineType = Lines[i].lineType;
                        }
                    }


                    written = true;

                }
            }

            else if (newSignature == _signature) // nothing to write
            {
                written = true;
            }

            return written;

        }

        /// <summary>
        /// Recreates the signature from the key-value pairs currently in Lines 
        /// The signature is formed from the "comparable" elements of the current lines, i.e. everything except blank lines, comments and end lines
        /// </summary>
        /// <returns></returns>
        string _ComputeNewSignature()
        {
            LINE_TYPE prevLineType = LINE_TYPE.BLANK;
            string newSignature = "";

            for (int i = 0; i < Lines.Count; i++)
            {
                // Line.SKIP normally means it's a "value" for a key
                if (Lines[i].lineType == LINE_TYPE.SKIP)
                {
                    continue;
                }

                // Don't add multiple blank lines
                if (Lines[i].lineType == LINE_TYPE.BLANK && prevLineType == LINE_TYPE.BLANK)
                {
                    continue;
                }

                prevLineType = Lines[i].lineType;

                switch (Lines[i].lineType)
                {
                    case LINE_TYPE.BLANK:
                    case LINE_TYPE.COMMENT:
                    case LINE_TYPE.END:
                        continue;
                    // Add the following
                    case LINE_TYPE.UNDEFINED:
                        newSignature += Lines[i].originalLine;
                        break;
                    case LINE_TYPE.PAIR:
                        newSignature += Lines[i].lcFullKey + Lines[i].value;
                        break;
                    case LINE_TYPE.KEY:
                        // Matches a KEY entry by its lower-cased key with no section prefix.
                        newSignature += Lines[i].key.ToLower();
                        break;
                    case LINE_TYPE.VALUE:
                        newSignature += Lines[i].value;
                        break;
                    default:
                        continue;

                }
            }

            return newSignature;
        }

        // This static lock object prevents two threads from writing ini files at the same time
        static readonly object _lockReadWriteFile = new object();
    }
}
