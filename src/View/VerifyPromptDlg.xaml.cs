/*
 * Shows a prompt bound to VerifyPromptDlg_VM, with the given caption as its title, owned by the
 * given window and kept out of the taskbar. Escape closes it without a result, while the Close
 * button sets DialogResult to true, which closes a dialog shown with ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SyviZa.Tools;
using SyviZa.ViewModel;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for VerifyPromptDlg.xaml
    /// </summary>
    public partial class VerifyPromptDlg : Window
    {
        public VerifyPromptDlg(VerifyPromptDlg_VM verifyPrompt_VM, Window window, string caption)
        {
            _verifyPrompt_VM = verifyPrompt_VM;
            DataContext = _verifyPrompt_VM;
            InitializeComponent();
            // The title is set after InitializeComponent, so the caption replaces any title set in
            // XAML.
            Title = caption;
            Owner = window;            
            ShowInTaskbar = false;
        }

        private VerifyPromptDlg_VM _verifyPrompt_VM;

        protected override void OnSourceInitialized(EventArgs e)
        {            
            IconHelper.RemoveIcon(this);
            IconHelper.RemoveMinMaxIcons(this);
            DarkModeHelper.InitCaptionDarkMode(this);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
