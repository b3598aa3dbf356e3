/*
 * Base for INI file handlers that keep parsed lines, plus static helpers for quoting values and
 * removing trailing comments. Each Line pairs the raw text with its type and the key and value
 * taken from it.
 */
using System;
using System.Collections.Generic;

namespace SyviZa.ViewModel
{
    public abstract class IniFileIOBase : IOBase
    {
        public List<Line> Lines = new List<Line>();

        protected IniFileIOBase(string filePath)
        {
            _filePath = filePath;
            Lines = new List<Line>();
        }

        public struct Line
        {
            public LINE_TYPE lineType;
            public string originalLine;
            public string lcFullKey;
            public string key;
            public string value;

            public Line(LINE_TYPE lineType = LINE_TYPE.NONE, string originalLine = "", string lcFullKey = "", string key = "", string value = "")
            {
                this.lineType = lineType;
                this.originalLine = originalLine;
                this.lcFullKey = lcFullKey;
                this.key = key;
                this.value = value;
            }
        }

        /// <summary>
        /// Wraps the value in double quotes when it starts or ends with a bracket, space, tab or
        /// quote, so [x] becomes "[x]". Null and empty values come back unchanged.
        /// </summary>
        public static string AddQuotesInList(string value)
        {
            if (value?.Length > 0)
            {
                char firstChar = value[0];
                char lastChar = value[value.Length - 1];
                if (firstChar == '[' ||
                    firstChar == ' ' ||
                    firstChar == '\t' ||
                    firstChar == '\'' ||
                    firstChar == '\"' ||
                    lastChar == ']' ||
                    lastChar == ' ' ||
                    lastChar == '\t' ||
                    lastChar == '\'' ||
                    lastChar == '\"')
                {
                    value = "\"" + value + "\"";
                }
            }
            return value;
        }

        /// <summary>
        /// Same as AddQuotesInList, except that brackets at either end do not trigger quoting.
        /// </summary>
        public static string AddQuotes(string value)
        {
            if (value?.Length > 0)
            {
                char firstChar = value[0];
                char lastChar = value[value.Length - 1];
                if (firstChar == ' ' ||
                    firstChar == '\t' ||
                    firstChar == '\'' ||
                    firstChar == '\"' ||
                    lastChar == ' ' ||
                    lastChar == '\t' ||
                    lastChar == '\'' ||
                    lastChar == '\"')
                {
                    value = "\"" + value + "\"";
                }
            }
            return value;
        }

        /// <summary>
        /// Strips one matching pair of single or double quotes from both ends: 'a b' gives a b and
        /// "" gives an empty string. A mixed pair such as 'a" and a lone quote character are
        /// returned as is.
        /// </summary>
        public static string RemoveQuotes(string value)
        {
            if (value?.Length > 1)
            {
                char firstChar = value[0];
                char lastChar = value[value.Length - 1];
                if ((firstChar == '\'' && lastChar == '\'') ||
                    (firstChar == '\"' && lastChar == '\"'))
                {
                    value = value.Substring(1, value.Length - 2);
                }
            }
            return value;
        }

        // Screen-out Inline Comments from Whitelist and Blacklist Files
        // Supported Inline Comments: ';'(Semicolon) and '#' and "//" and "REM" (separated by a space)
        public static string StripInlineComment(string value)
        {
            // A marker only counts when whitespace precedes it, so the scan starts at index 1, and
            // a marker at position 0 or glued to text, as in a;b, is kept. REM must be followed by
            // whitespace or the end, so REMOVE does not match. Only the first marker found is
            // considered.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            for (int i = 1; i < value.Length; i++)
            {
                if (!char.IsWhiteSpace(value[i - 1]))
                {
                    continue;
                }

                char ch = value[i];
                bool isInlineComment = (ch == ';' || ch == '#') ||
                    ((ch == '/') && (i + 1 < value.Length) && (value[i + 1] == '/')) ||
                    ((i + 3 <= value.Length) &&
                     string.Compare(value, i, "REM", 0, 3, StringComparison.OrdinalIgnoreCase) == 0 &&
                     ((i + 3 == value.Length) || char.IsWhiteSpace(value[i + 3])));
                if (!isInlineComment)
                {
                    continue;
                }

                // The value is cut only if the text before the marker has no whitespace left. For
                // example, foo.exe ; note gives foo.exe, but my app.exe ; note is returned whole.
                string beforeComment = value.Substring(0, i).TrimEnd();
                return _HasInternalWhitespace(beforeComment) ? value : beforeComment;
            }

            return value;
        }

        private static bool _HasInternalWhitespace(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                if (char.IsWhiteSpace(s[i]))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
