/*
 * Asks for a project name to save under a given parent folder. OK is enabled only while the
 * trimmed name is non-empty, has no blocked characters and matches no existing folder there. Typed
 * characters matching the pattern are rejected, and Validate runs on each text change and again
 * before OK sets a true result. Zoom is exposed through a DataContext set to the window itself.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyviZa.View
{
	public partial class SaveProjectAsDlg : Window
	{
		public double Zoom { get; }
		/// <summary>
		/// Trimmed as in Validate, so the caller gets exactly the name that passed the checks.
		/// </summary>
		public string ProjectName => tbxProjectName.Text.Trim();

		// Prevent path traversal
		private readonly string _invalidCharPattern = @"[\\/:*?""<>|]";

		private readonly string _destinationParentFolder;

		public SaveProjectAsDlg(string suggestedName, string destinationParentFolder, Window owner, double zoom)
		{
			_destinationParentFolder = destinationParentFolder;
			Zoom = zoom;
			// Set before InitializeComponent so Zoom bindings resolve as the markup loads.
			DataContext = this;

			InitializeComponent();

			Owner = owner;
			ShowInTaskbar = false;

			tbxProjectName.Text = suggestedName;
		}

		protected override void OnSourceInitialized(System.EventArgs e)
		{
			Tools.IconHelper.RemoveIcon(this);
			Tools.IconHelper.RemoveMinMaxIcons(this);
			Tools.DarkModeHelper.InitCaptionDarkMode(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Selecting everything lets the first keystroke replace the suggested name.
			tbxProjectName.SelectAll();
			tbxProjectName.Focus();
		}

		private void TbxProjectName_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (Regex.IsMatch(e.Text, _invalidCharPattern))
			{
				e.Handled = true;
			}
		}

		private void TbxProjectName_TextChanged(object sender, TextChangedEventArgs e)
		{
			Validate();
		}

		private bool Validate()
		{
			string name = tbxProjectName.Text.Trim();

			if (string.IsNullOrWhiteSpace(name))
			{
				ShowError("Project name cannot be empty");
				btnOK.IsEnabled = false;
				return false;
			}

			if (Regex.IsMatch(name, _invalidCharPattern))
			{
				ShowError("Project name contains invalid characters.");
				btnOK.IsEnabled = false;
				return false;
			}

			// E.g. a parent folder Projects and the name "Report" check Projects\Report; an
			// existing folder there disables OK.
			string candidatePath = Path.Combine(_destinationParentFolder, name);
			if (Directory.Exists(candidatePath))
			{
				ShowError("A folder with this name already exists at the destination.");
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

		private void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			// Running Validate again catches a folder created since the last edit.
			if (Validate())
			{
				DialogResult = true;
			}
		}
	}
}
