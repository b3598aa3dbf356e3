/*
 * Guesses the text encoding of the file at _filePath, first by matching a byte order mark and,
 * failing that, by inspecting raw bytes. A mark selects UTF-32, UTF-8 or UTF-16 in the matching
 * byte order. Without one, a zero byte yields null, a well-formed multibyte UTF-8 lead sequence
 * yields UTF-8, a malformed one yields Encoding.Default, and pure ASCII stays ASCII. The result
 * comes back through the ref parameter.
 */
using System;
using System.IO;
using System.Text;

namespace SyviZa.ViewModel
{
    public abstract class IOBase
    {
        public string IniFilePath { get; private set; }
        protected string _filePath = "";

        protected IOBase()
        {
        }

        /// <summary>
        /// Starts from ASCII, so a file of zero or one byte reports ASCII, and so does a file whose
        /// read throws, since the exception is swallowed.
        /// </summary>
        public bool GetFileEncoding(ref Encoding encoding)
        {
            bool isUTF8Encoding = true;
            encoding = Encoding.ASCII;
            try
            {
                byte[] buf = File.ReadAllBytes(_filePath);
                int length = buf.Length;
                if (1 < length)
                {
                    bool isUnicode = false;
                    int remainingAllowedUTF8Bytes = 0;
                    if (0 == buf[0])
                    {
                        // 00 00 FE FF marks UTF-32 big-endian; a leading zero without this mark
                        // falls through to the byte scan.
                        if (3 < length && 0 == buf[1] && 0xFE == buf[2] && 0xFF == buf[3])
                        {
                            // UTF-32 Big-Endian
                            isUnicode = true;
                            encoding = new UTF32Encoding(true, isUnicode);
                        }
                    }
                    else if (0xEF == buf[0])
                    {
                        if (2 < length && 0xBB == buf[1] && 0xBF == buf[2])
                        {
                            // UTF-8
                            isUnicode = true;
                            encoding = new UTF8Encoding(isUnicode);
                        }
                    }
                    else if (0xFE == buf[0])
                    {
                        // Only two bytes are needed here, and the length check above guarantees
                        // them.
                        if (0xFF == buf[1])
                        {
                            // UTF-16 Big-Endian
                            isUnicode = true;
                            encoding = new UnicodeEncoding(true, isUnicode);
                        }
                    }
                    else if (0xFF == buf[0] && 0xFE == buf[1])
                    {
                        // FF FE 00 00 is UTF-32 little-endian; FF FE followed by anything else is
                        // taken as UTF-16 little-endian.
                        if (3 < length && 0 == buf[2] && 0 == buf[3])
                        {
                            // UTF-32 Little-Endian
                            isUnicode = true;
                            encoding = new UTF32Encoding(false, isUnicode);
                        }
                        else
                        {
                            // UTF-16 Little-Endian
                            isUnicode = true;
                            encoding = new UnicodeEncoding(false, isUnicode);
                        }
                    }

                    // Without a mark, the scan runs until a zero byte or the first byte of 0x80 or
                    // above, and that first such sequence alone decides the result.
                    if (false == isUnicode)
                    {
                        for (int i = 0; i < length; i++)
                        {
                            // Look for null bytes: Extended ASCII ≠ Unicode
                            if (0x00 == buf[i])
                            {
                                encoding = null;
                                break;
                            }

                            // Lead bytes C2-DF, E0-EF and F0-F4 announce 1, 2 or 3 continuation
                            // bytes. Any other high byte, such as 0x80 or 0xC0, is not a UTF-8
                            // lead and picks Encoding.Default.
                            if (0x80 <= buf[i])
                            {
                                if (0xC2 <= buf[i] && buf[i] <= 0xDF)
                                {
                                    remainingAllowedUTF8Bytes = 1;
                                }
                                else if (0xE0 <= buf[i] && buf[i] <= 0xEF)
                                {
                                    remainingAllowedUTF8Bytes = 2;
                                }
                                else if (0xF0 <= buf[i] && buf[i] <= 0xF4)
                                {
                                    remainingAllowedUTF8Bytes = 3;
                                }
                                else
                                {
                                    encoding = Encoding.Default;
                                    break;
                                }

                                bool isValidSequence = true;
                                // Each continuation byte must lie in 80-BF. For C3 A9 the one
                                // continuation byte is found and UTF-8 is chosen, while for C3 41
                                // the check fails and Encoding.Default is chosen. A sequence cut
                                // off by the end of the file sets null.
                                for (int j = i + 1; j <= i + remainingAllowedUTF8Bytes; j++)
                                {
                                    if (j < length)
                                    {
                                        if (0x80 <= buf[j] && buf[j] <= 0xBF)
                                        {
                                            continue;
                                        }
                                        encoding = Encoding.Default;
                                        isValidSequence = false;
                                        break;
                                    }
                                    encoding = null;
                                    isValidSequence = false;
                                    break;
                                }
                                if (isValidSequence)
                                {
                                    encoding = Encoding.UTF8;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            return isUTF8Encoding;
        }
    }
}
