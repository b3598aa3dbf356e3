using System.IO;

using SyviZa.Model;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// File commands of the A4M editor. A4MFileType decides the folder the dialogs open in and
    /// the extension they offer.
    /// </summary>
    public class File_VM
    {
        private readonly A4MEditor_VM _a4MEditor_VM;

        public File_VM(A4MEditor_VM a4MEditor_VM)
        {
            _a4MEditor_VM = a4MEditor_VM;
        }

        public A4MFileManager.A4MFileType A4MFileType { get; set; }

        private DocumentModel Document
        {
            get { return _a4MEditor_VM.Document; }
        }

        // The folder the files of this type are listed from.
        private string FolderPath
        {
            get
            {
                switch (A4MFileType)
                {
                    case A4MFileManager.A4MFileType.FilterScript:
                    case A4MFileManager.A4MFileType.ModifierScript:     return App.UserScriptsFolderPath;
                    case A4MFileManager.A4MFileType.TokenizationFile:   return App.TokenizationFolderPath;
                    case A4MFileManager.A4MFileType.SearchListFile:     return App.SearchListsFolderPath;
                    default:                                            return App.DocumentsFolderPath;
                }
            }
        }

        private string FileExt
        {
            get
            {
                switch (A4MFileType)
                {
                    case A4MFileManager.A4MFileType.FilterScript:       return A4MFileManager.FilterScriptFileExt;
                    case A4MFileManager.A4MFileType.ModifierScript:     return A4MFileManager.ModifierScriptFileExt;
                    case A4MFileManager.A4MFileType.TokenizationFile:   return A4MFileManager.TokenizationFileExt;
                    case A4MFileManager.A4MFileType.SearchListFile:     return A4MFileManager.SearchListFileExt;
                    default:                                            return "";
                }
            }
        }

        /// <summary>
        /// Loads filePath into the editor, or starts an empty file when it is null.
        /// </summary>
        internal void LoadFile(string filePath)
        {
            string text = filePath == null ? "" : File.ReadAllText(filePath);

            Document.FilePath = filePath;
            Document.FileName = filePath == null ? null : Path.GetFileName(filePath);
            _a4MEditor_VM.Text = text;

            // Setting Text raises the editor's TextChanged, which marks the text as modified.
            _a4MEditor_VM.IsTextModified = false;
            _a4MEditor_VM.UpdateTitle();
        }

        public void NewFile()
        {
            if (ConfirmSaveBeforeDiscard())
            {
                LoadFile(null);
            }
        }

        public void OpenFileDlg()
        {
            if (!ConfirmSaveBeforeDiscard())
            {
                return;
            }

            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog
            {
                CheckFileExists = true,
                Filter = A4MFileManager.Get().GetFilter(A4MFileType),
                InitialDirectory = FolderPath,
            };

            if (ofd.ShowDialog() == true)
            {
                LoadFile(ofd.FileName);
            }
        }

        /// <summary>
        /// Shows the chosen file in the read-only insert pane. The Insert button of the pane then
        /// pastes the text selected there at the caret of the editor.
        /// </summary>
        public void InsertFileDlg(int caretIndex)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog
            {
                CheckFileExists = true,
                Filter = A4MFileManager.Get().GetFilter(A4MFileType),
                InitialDirectory = FolderPath,
            };

            if (ofd.ShowDialog() == true)
            {
                Document.InsertFilePath = ofd.FileName;
                Document.InsertFileName = Path.GetFileName(ofd.FileName);
                _a4MEditor_VM.InsertEditorText = File.ReadAllText(ofd.FileName);
                _a4MEditor_VM.InsertEditorVisibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns false when the text was not saved (Save As cancelled). A new file, or one outside
        /// the type's folder (such as a bundled script), goes through Save As into that folder.
        /// </summary>
        public bool SaveFile()
        {
            if (string.IsNullOrEmpty(Document.FilePath) || Path.GetDirectoryName(Document.FilePath) != FolderPath)
            {
                return SaveFileAs();
            }

            File.WriteAllText(Document.FilePath, _a4MEditor_VM.Text);
            _a4MEditor_VM.IsTextModified = false;
            _a4MEditor_VM.UpdateTitle();
            return true;
        }

        public bool SaveFileAs()
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog
            {
                Filter = A4MFileManager.Get().GetFilter(A4MFileType),
                DefaultExt = FileExt,
                InitialDirectory = FolderPath,
                FileName = Document.FileName ?? "",
            };

            if (sfd.ShowDialog() != true)
            {
                return false;
            }

            Document.FilePath = sfd.FileName;
            Document.FileName = Path.GetFileName(sfd.FileName);
            File.WriteAllText(Document.FilePath, _a4MEditor_VM.Text);
            _a4MEditor_VM.IsTextModified = false;
            _a4MEditor_VM.UpdateTitle();
            _a4MEditor_VM.IsFileAdded = true;

            // The caller selects the new file by name in the list of its type, so a file saved
            // elsewhere is also copied to the folder that list is read from.
            if (Path.GetDirectoryName(sfd.FileName) != FolderPath)
            {
                A4MFileManager.Get().InstallA4MFile(sfd.FileName, Path.Combine(FolderPath, Document.FileName), A4MFileType);
            }

            return true;
        }

        /// <summary>
        /// Asks whether to save modified text before it is replaced or the editor closes. Returns
        /// false when the user cancels (or cancels the save), so the caller keeps the text.
        /// </summary>
        public bool ConfirmSaveBeforeDiscard()
        {
            if (!_a4MEditor_VM.IsTextModified)
            {
                return true;
            }

            // Yes is Save and No is Discard for these buttons; any other result counts as Cancel.
            MessageBoxDlgResult result = MainWindow_VM.Get().MainWindow.ShowMessage(
                "Do you want to save the changes to " + (string.IsNullOrEmpty(Document.FileName) ? "Untitled" : Document.FileName) + "?",
                App.SyviZa + " Editor", MessageBoxDlgButtons.SaveDiscardCancel, System.Drawing.SystemIcons.Question);

            if (result == MessageBoxDlgResult.Yes)
            {
                return SaveFile();
            }

            return result == MessageBoxDlgResult.No;
        }
    }
}
