/*
 * Prompts for a new project name, pre-filled and fully selected on load. OK is enabled only while
 * the trimmed name is non-empty, free of the blocked characters and not already a folder in the
 * projects folder. Matching keystrokes are dropped before they reach the box, Validate runs on
 * each text change, and OK re-runs it before closing with a true result.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace SyviZa.View
{
	public partial class NewProjectDlg : Window
	{
		private readonly string _projectsFolderPath;

		/// <summary>
		/// Trimmed exactly as Validate trims, so callers get the checked name.
		/// </summary>
		public string ProjectName => tbxProjectName.Text.Trim();

		// Prevent path traversal
		private readonly string _invalidCharPattern = @"[\\/:*?""<>|]";

		public NewProjectDlg(string suggestedName, string projectsFolderPath, Window owner)
		{
			_projectsFolderPath = projectsFolderPath;
			InitializeComponent();
			Owner = owner;
			ShowInTaskbar = false;
			// Pre-fill name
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
			tbxProjectName.SelectAll();
			tbxProjectName.Focus();
		}

		private void TbxProjectName_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (Regex.IsMatch(e.Text, _invalidCharPattern))
			{
				// Marking the input handled discards the typed character; e.g. typing "/" leaves
				// the text unchanged.
				e.Handled = true;
			}
		}

		private void TbxProjectName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			Validate();
		}

		private bool Validate()
		{
			string name = tbxProjectName.Text.Trim();

			// The checks run in this order and stop at the first failure, so only one message
			// shows at a time.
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

			// Check for duplicates
			string candidatePath = Path.Combine(_projectsFolderPath, name);
			if (Directory.Exists(candidatePath))
			{
				ShowError("A project with this name already exists.");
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
		/// Validate runs again here because a matching folder may have been created after the last
		/// edit.
		/// </summary>
		private void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			if (Validate())
			{
				DialogResult = true;
			}
		}
	}
}
