/*
 * Dialog that collects one email address and returns a true dialog result only when OK is pressed
 * with text that passes the validator. Each text change re-checks the input, enabling OK and
 * showing or hiding the error row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyviZa.Tools;

namespace SyviZa.View
{
    public partial class AddEmailDlg : Window
    {        
        public AddEmailDlg(Window window)
        {
            InitializeComponent();

            Owner = window;
            ShowInTaskbar = false;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
            IconHelper.RemoveMinMaxIcons(this);
            DarkModeHelper.InitCaptionDarkMode(this);
        }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and hands true back to
            // the caller.
            DialogResult = true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            tbxEmailAddress.Focus();
        }

        private void TbxEmailAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank input disables OK without the error message; only non-blank invalid text shows
            // it.
            if (string.IsNullOrWhiteSpace(tbxEmailAddress.Text))
            {
                btnDialogOk.IsEnabled = false;
                stpMessageRow1.Visibility = Visibility.Collapsed;
            }
            else if (!Validator.IsValidEmailAddress(tbxEmailAddress.Text))
            {
                btnDialogOk.IsEnabled = false;
                stpMessageRow1.Visibility = Visibility.Visible;             
            }
            else
            {
                btnDialogOk.IsEnabled = true;
                stpMessageRow1.Visibility = Visibility.Collapsed;
            }
        }

        private void TbxEmailAddress_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallows the space key so it can't be typed into the address.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
    }
}
