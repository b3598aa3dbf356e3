using System.Windows;
using System.Windows.Media;

using SyviZa.Model;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// Font and wrapping of the A4M editor, saved to and read from GUI.ini by Gui, and the last
    /// placement of the font dialog.
    /// </summary>
    public class Editor_VM : MVVM.Base_VM
    {
        public Editor_VM()
        {
            // The same defaults Gui.ReadGuiIniFile falls back to when GUI.ini has no editor keys.
            Format = new FormatModel
            {
                Family = new FontFamily("Consolas"),
                Size = 12,
                Wrap = TextWrapping.Wrap
            };
        }

        public FormatModel Format { get; private set; }

        public double FontDialogLeft { get; set; }
        public double FontDialogTop { get; set; }
        public double FontDialogWidth { get; set; }
        public double FontDialogHeight { get; set; }
    }
}
