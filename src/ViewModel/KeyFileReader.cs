/*
 * Reads a file of Key=Value lines into a case-sensitive dictionary and returns typed values from
 * it. The constructor requires the file to exist, ReadFile fills the dictionary, and the Read
 * overloads only return values after that. Each Read overload catches lookup and parse failures
 * and returns false with a default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// KEY-VALUE file reader
    /// Reads a file of format:
    /// Key=Value
    /// </summary>
    class KeyFileReader : FileIOBase
    {
        /// <summary>
        /// Throws IOException at construction when the file is missing, so ReadFile never runs
        /// against an absent path.
        /// </summary>
        public KeyFileReader(string filePath) : base(filePath)
        {
            if (!System.IO.File.Exists(_filePath))
            {
                throw new IOException("KEY file doesn't exist:\n" + _filePath);
            }
        }

        Dictionary<string, string> _dictionary = new Dictionary<string, string>();

        public int ReadFile()
        {
            int iret = 0;
            Encoding enc = null;

            // Returns -1 without reading when the encoding cannot be determined.
            if (!GetFileEncoding(ref enc))
            {
                return -1;
            }

            try
            {
                int i = 0, j = 0;
                string line = "";
                string key = "", val = "";

                Lines = File.ReadAllLines(_filePath, enc).ToList();

                for (j = 0; j < Lines.Count; j++)
                {
                    if (Lines[j] != "")
                    {
                        // Only trim whitespace, allow for trailing empty char ('Ó) in Test key file
                        line = Lines[j].Trim();

                        // Skip comments
                        if (line.StartsWith(";")) continue;

                        if ((i = line.IndexOf("=")) > 0)
                        {
                            // Unlike the INI reader, neither key nor value is trimmed, so "Name =
                            // x" stores the key "Name " and the value " x".
                            key = line.Substring(0, i);
                            val = line.Substring(i + 1, line.Length - i - 1);

                            // The first occurrence of a key wins; later duplicates are ignored.
                            if (!_dictionary.ContainsKey(key))
                            {
                                _dictionary.Add(key, val);
                            }

                        }
                    }
                }

            }
            catch (Exception)
            {
                iret = -1;
            }

            return iret;
        }
        /// <summary>
        /// A missing key, or one asked before ReadFile, returns false with an empty string.
        /// </summary>
        public bool Read(string key, out string value)
        {
            bool success = true;
            try
            {
                value = _dictionary[key];
            }
            catch (Exception)
            {
                value = "";
                success = false;
            }
            return success;
        }

        public bool Read(string key, out int value)
        {
            bool success = true;
            try
            {
                // Parsing follows the current culture; a value that is not a valid integer returns
                // false with 0.
                value = Int32.Parse(_dictionary[key]);
            }
            catch (Exception)
            {
                value = 0;
                success = false;
            }
            return success;
        }

        public bool Read(string key, out double value)
        {
            bool success = true;
            try
            {
                value = Double.Parse(_dictionary[key]);
            }
            catch (Exception)
            {
                value = 0;
                success = false;
            }
            return success;
        }

        public bool Read(string key, out bool value)
        {
            bool success = true;
            try
            {
                string strTemp = _dictionary[key].ToLower();

                // "Yes", "true" and "1" in any letter case give true; any other value present
                // gives false but still returns success.
                value = (strTemp == "yes" || strTemp == "true" || strTemp == "1");
            }
            catch (Exception)
            {
                value = false;
                success = false;
            }
            return success;
        }

        public bool Read(string key, Type enumType, out Enum value)
        {
            bool success = true;
            try
            {
                string strTemp = _dictionary[key];

                // Letter case is ignored, and Enum.Parse also accepts a numeric string; failure
                // returns false and null.
                value = (Enum)Enum.Parse(enumType, strTemp, true);
            }
            catch (Exception)
            {
                value = null;
                success = false;
            }
            return success;
        }
    }
}
