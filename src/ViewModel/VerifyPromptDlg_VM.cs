using System.Collections.Generic;
using System.Windows.Input;
using MVVM;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// Dialog window is used by App and Verify Prompt dlg
    /// </summary>
    public class VerifyPromptDlg_VM : Base_VM
    {
        /// <summary>
        /// Copies the zoom once at construction, so later changes in the main window are not seen
        /// here.
        /// </summary>
        public VerifyPromptDlg_VM(MainWindow_VM mainWindow_VM) 
        {
            _mainWindow_VM = mainWindow_VM; // set A4M reference

            Zoom = _mainWindow_VM.Zoom; // faster to pass value
            // Starts with no cursor; the setter raises a change only when the value really
            // changes.
            VerifyPromptCursor = Cursors.None;
        }
       
        /// <summary>
        ///  Verify Prompt Cursor (from Proc prof)
        /// </summary>
        public Cursor VerifyPromptCursor
        {
            get { return _verifyPromptCursor; }
            set { if (_verifyPromptCursor != value) { _verifyPromptCursor = value; NotifyPropertyChanged("VerifyPromptCursor"); } }
        }

        /// <summary>
        /// Verify Prompt
        /// </summary>
        public string VerifyPrompt
        {
            get { return _verifyPrompt; }
            set { if (_verifyPrompt != value) { _verifyPrompt = value; NotifyPropertyChanged("VerifyPrompt"); } }
        }

        /// <summary>
        /// Zoom (set from tex zoom slider)
        /// </summary>
        public double Zoom
        {
            get { return _zoom; }
            // Private setter because the value comes only from the main window at construction.
            private set { if (_zoom != value) { _zoom = value; NotifyPropertyChanged("Zoom"); } }
        }

        // Project file dictionary
        public Dictionary<string,string> Projects { get; private set; }

        public string SelectProjectFilePath { get; set; }

        MainWindow_VM _mainWindow_VM;
        Cursor _verifyPromptCursor;
        string _verifyPrompt;

        double _zoom;


    }
}
