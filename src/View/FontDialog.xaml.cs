/*
 * Font picker that remembers the family and size passed in at opening and writes them back to the
 * editor's format on close unless OK was pressed. Every close also stores the window's position
 * and size in the editor view model.
 */
using SyviZa.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using SyviZa.Tools;

namespace SyviZa.View
{
    public partial class FontDialog : Window
    {
        private readonly Editor_VM _editor_VM;
        private System.Windows.Media.FontFamily _savFamily;
        private double _savSize;
        /// <summary>
        /// True until OK is clicked, so closing by any other route restores the saved font.
        /// </summary>
        private bool _restore;

        public FontDialog(Editor_VM editor_VM, Window window, System.Windows.Media.FontFamily family, double size)
        {
            _editor_VM = editor_VM;
            _savFamily = family;
            _savSize = size;
            _restore = true;
            InitializeComponent();
            Owner = window;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IconHelper.RemoveIcon(this);
            IconHelper.RemoveMinIcon(this);
            IconHelper.RemoveMaxIcon(this);
            DarkModeHelper.InitCaptionDarkMode(this);
        }

        private void BtnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            _restore = false;
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_restore)
            {
                _editor_VM.Format.Family = _savFamily;
                _editor_VM.Format.Size = _savSize;
            }
            // Stored on every close, whether or not the chosen font was kept.
            _editor_VM.FontDialogLeft = Left;
            _editor_VM.FontDialogTop = Top;
            _editor_VM.FontDialogWidth = Width;
            _editor_VM.FontDialogHeight = Height;
        }
    }
}
