/*
 * Holds the text and file identity of an open document, plus a second set of text, path and name
 * for content to insert. Every setter goes through the base class's OnPropertyChanged(ref field,
 * value, name) helper, so bound views hear about each change. IsEmpty is computed from FileName
 * and FilePath and raises no notification of its own, so bindings to it do not refresh when those
 * change.
 */
using MVVM;

namespace SyviZa.Model;

public class DocumentModel : ObservableObject
{
    private string _text;
    public string Text
    {
        get { return _text; }
        set { OnPropertyChanged(ref _text, value, nameof(Text)); }
    }

    private string _insertText;
    public string InsertText
    {
        get { return _insertText; }
        set { OnPropertyChanged(ref _insertText, value, nameof(InsertText)); }
    }

    private string _filePath;
    public string FilePath
    {
        get { return _filePath; }
        set { OnPropertyChanged(ref _filePath, value, nameof(FilePath)); }
    }

    private string _insertFilePath;
    public string InsertFilePath
    {
        get { return _insertFilePath; }
        set { OnPropertyChanged(ref _insertFilePath, value, nameof(InsertFilePath)); }
    }

    private string _fileName;
    public string FileName
    {
        get { return _fileName; }
        set { OnPropertyChanged(ref _fileName, value, nameof(FileName)); }
    }

    private string _insertFileName;
    public string InsertFileName
    {
        get { return _insertFileName; }
        set { OnPropertyChanged(ref _insertFileName, value, nameof(InsertFileName)); }
    }

    /// <summary>
    /// True when either FileName or FilePath is null or empty. For example, a FilePath with a null
    /// FileName still counts as empty. The Insert* and Text members play no part in this check.
    /// </summary>
    public bool IsEmpty
    {
        get
        {
            if (string.IsNullOrEmpty(FileName) || string.IsNullOrEmpty(FilePath))
                return true;
            return false;
        }
    }
}
