/*
 * Holds a target file path and a list of plain text lines for subclasses to fill.
 */
using System.Collections.Generic;

namespace SyviZa.ViewModel
{
    public abstract class FileIOBase : IOBase
    {
        public List<string> Lines = new List<string>();

        protected FileIOBase(string filePath)
        {
            _filePath = filePath;
            Lines = new List<string>();
        }
    }
}
