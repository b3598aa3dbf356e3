/*
 * Collects a name and a description for saving a template, and keeps OK disabled while the trimmed
 * name is empty or holds a character from _invalidCharPattern. Such characters are blocked at
 * typing time by PreviewTextInput, and every text change re-runs Validate, which sets the error
 * label and the OK button together. Clicking OK runs Validate once more, and closes with
 * DialogResult true only when it passes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

using SyviZa.Tools;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for SaveTemplateDlg.xaml
    /// </summary>
    public partial class SaveTemplateDlg : Window
    {
        public double Zoom { get; }

        public string TemplateName
        {
            // Trimmed, so "  Mix A  " yields "Mix A", which is the same text Validate checks.
            get { return tbxName.Text.Trim(); }
        }

        public string TemplateDescription
        {
            get { return tbxDescription.Text.Trim(); }
        }

        // File names can't contain \ / : * ? " < > |
        private readonly string _invalidCharPattern = @"[\\/:*?""<>|]";

        public SaveTemplateDlg(string suggestedName, double zoom, Window owner)
        {
            Zoom = zoom;
            // DataContext is set before InitializeComponent so that bindings resolve against this
            // dialog's own properties, such as Zoom, from the start.
            DataContext = this;

            InitializeComponent();

            Owner = owner;
            ShowInTaskbar = false;

            tbxName.Text = suggestedName;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
            IconHelper.RemoveMinMaxIcons(this);
            DarkModeHelper.InitCaptionDarkMode(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbxName.SelectAll();
            tbxName.Focus();
        }

        /// <summary>
        /// Only typed input reaches this filter. Pasted text does not raise PreviewTextInput, so
        /// Validate's own regex check is still needed.
        /// </summary>
        private void TbxName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Prevent typing invalid filename characters entirely (e.g. \ / :)
            if (Regex.IsMatch(e.Text, _invalidCharPattern)) {
                e.Handled = true;
            }
        }

        private void TbxName_TextChanged(object sender, TextChangedEventArgs e)
        {
            Validate();
        }

        /// <summary>
        /// Validate both returns the result and sets btnOK.IsEnabled, so the button always reflects
        /// the latest text.
        /// </summary>
        private bool Validate()
        {
            string name = tbxName.Text.Trim();

            // The name is already trimmed here, so a whitespace-only name such as "   " fails this
            // check as empty.
            if (string.IsNullOrWhiteSpace(name)) {
                ShowError("Template name cannot be empty");
                btnOK.IsEnabled = false;
                return false;
            }

            if (Regex.IsMatch(name, _invalidCharPattern)) {
                ShowError("Template name contains invalid characters.");
                btnOK.IsEnabled = false;
                return false;
            }

            HideError();
            btnOK.IsEnabled = true;
            return true;
        }

        private void ShowError(string message)
        {
            lblError.Text = message;
            lblError.Visibility = Visibility.Visible;
        }

        private void HideError()
        {
            lblError.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Setting DialogResult closes the modal dialog. An invalid name leaves the dialog open
        /// with the error shown.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (Validate()) {
                DialogResult = true;
            }
        }
    }
}
