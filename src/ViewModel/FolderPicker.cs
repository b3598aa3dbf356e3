using System;
using System.Windows;
using System.Windows.Interop;
using SyviZa.Tools;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// Folder choice dialog. It starts at InputPath, and after OK the chosen folder is in
    /// ResultPath.
    /// </summary>
    public class FolderPicker
    {
        public string InputPath { get; set; }

        public string ResultPath { get; private set; }

        public bool? ShowDialog()
        {
            return ShowDialog(null, false);
        }

        /// <summary>
        /// Returns true when a folder was chosen and false on cancel. An error gives null, or is
        /// thrown when throwOnError is set. Without an owner, the active window owns the dialog.
        /// </summary>
        public bool? ShowDialog(Window owner, bool throwOnError)
        {
            var ownerWindow = new System.Windows.Forms.NativeWindow();
            try
            {
                if (owner != null)
                {
                    ownerWindow.AssignHandle(new WindowInteropHelper(owner).Handle);
                }

                using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = InputPath ?? "" })
                {
                    // The extension scrolls the start folder into view.
                    if (dialog.ShowDialog(owner != null ? ownerWindow : null, true) != System.Windows.Forms.DialogResult.OK)
                    {
                        return false;
                    }

                    ResultPath = dialog.SelectedPath;
                    return true;
                }
            }
            catch (Exception) when (!throwOnError)
            {
                return null;
            }
            finally
            {
                ownerWindow.ReleaseHandle();
            }
        }
    }
}
