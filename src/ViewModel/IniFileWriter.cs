/*
 * Builds INI text in memory as a list of lines, with each Add call appending one entry, and writes
 * them to the file in one step with WriteFile. The constructor creates the file's folder when it
 * does not exist.
 */
using System;
using System.IO;
using System.Text;

namespace SyviZa.ViewModel
{
    internal class IniFileWriter : FileIOBase
    {
        /// <summary>
        /// Static, so WriteFile calls from every writer instance are serialised against each other.
        /// </summary>
        private static readonly object _lockWriteFile = new object();

        public IniFileWriter(string filePath) : base(filePath)
        {
            var path = Path.GetDirectoryName(_filePath);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public void AddSectionWithoutNewLine(string section)
        {
            Lines.Add("[" + section + "]");
        }

        /// <summary>
        /// The leading newline puts an empty line before the header once written;
        /// AddSectionWithoutNewLine leaves it out, for a first section.
        /// </summary>
        public void AddSection(string section)
        {
            Lines.Add(Environment.NewLine + "[" + section + "]");
        }

        public void AddLine(string value)
        {
            Lines.Add(value);
        }

        public void AddKey(string key)
        {
            Lines.Add(key + "=");
        }

        public void AddLine(string key, string value)
        {
            Lines.Add(key + "=" + value);
        }

        public void AddLine(string key, bool value)
        {
            Lines.Add(key + "=" + (value ? "Yes" : "No"));
        }

        public void AddLine(string key, Enum value)
        {
            Lines.Add(key + "=" + value.ToString());
        }

        /// <summary>
        /// A null value writes only key=, the same as AddKey.
        /// </summary>
        public void AddLine(string key, int? value)
        {
            if (value == null)
            {
                AddKey(key);
                return;
            }

            Lines.Add(key + "=" + value.ToString());
        }

        public void AddLine(string key, int value)
        {
            Lines.Add(key + "=" + value.ToString());
        }

        public void AddLine(string key, double value)
        {
            Lines.Add(key + "=" + value.ToString());
        }

        /// <summary>
        /// The entry is itself a newline and the write adds another after it, so this yields two
        /// empty lines in the file.
        /// </summary>
        public void AddBlankLine()
        {
            Lines.Add(Environment.NewLine);
        }

        /// <summary>
        /// Returns 0 on success or when there are no lines, in which case nothing is written, and
        /// -1 if the write throws. A blank first entry is dropped so the file does not begin with
        /// an empty line. Lines is left in place after writing.
        /// </summary>
        public int WriteFile(bool append = false)
        {
            lock (_lockWriteFile)
            {
                int error = 0;
                if (0 < Lines.Count)
                {
                    if (Lines[0].Trim() == "")
                    {
                        Lines.RemoveAt(0);
                    }

                    try
                    {
                        if (append)
                        {
                            File.AppendAllLines(_filePath, Lines, Encoding.UTF8);
                        }
                        else
                        {
                            File.WriteAllLines(_filePath, Lines, Encoding.UTF8);
                        }
                    }
                    catch (Exception)
                    {
                        error = -1;
                    }
                }
                return error;
            }
        }
    }
}
