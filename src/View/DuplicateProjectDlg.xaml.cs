/*
 * Collects a name and two options for duplicating a project into a given projects folder, enabling
 * OK only while the trimmed name is non-empty, free of the blocked characters and not already a
 * folder there. Typed characters are filtered first, Validate runs on every text change, and it
 * runs again on OK. A 500 ms timer, started on load and stopped on close, re-checks the live
 * console count. It locks "Include data" unchecked while any console is open and restores it once
 * none remain.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SyviZa.View
{
	public partial class DuplicateProjectDlg : Window
	{
		public double Zoom { get; }

		/// <summary>
		/// Trimmed the same way Validate trims, so the returned name is the one that was checked.
		/// </summary>
		public string ProjectName => tbxProjectName.Text.Trim();
		/// <summary>
		/// An unchecked or indeterminate (null) checkbox both read as false.
		/// </summary>
		public bool IncludeData => chkIncludeData.IsChecked ?? false;
		public bool OpenAfterDuplicate => chkOpenAfterDuplicate.IsChecked ?? false;

		// Prevent path traversal:
		private readonly string _invalidCharPattern = @"[\\/:*?""<>|]";

		private readonly string _projectsFolder;
		private DispatcherTimer _consoleStateTimer;
		/// <summary>
		/// Value the checkbox returns to whenever the lock lifts.
		/// </summary>
		private bool _initialIncludeData;
		private Thickness _chkOpenInitialMargin;
		/// <summary>
		/// Last applied lock state; it starts false, so the constructor's refresh changes nothing
		/// unless a console is already live.
		/// </summary>
		private bool _logsLocked;

		public DuplicateProjectDlg(string suggestedName, string projectsFolder, Window owner, double zoom,
								   bool includeData, bool openAfterDuplicate)
		{
			_projectsFolder = projectsFolder;
			Zoom = zoom;
			// Set before InitializeComponent so bindings to Zoom resolve against this window as
			// the markup loads.
			DataContext = this;

			InitializeComponent();

			Owner = owner;
			ShowInTaskbar = false;

			tbxProjectName.Text = suggestedName;
			tbxDestFolder.Text = "Destination: " + projectsFolder;
			chkIncludeData.IsChecked = includeData;
			chkOpenAfterDuplicate.IsChecked = openAfterDuplicate;

			_initialIncludeData = includeData;
			_chkOpenInitialMargin = chkOpenAfterDuplicate.Margin;
			_RefreshIncludeLogsState();
		}

		private void _RefreshIncludeLogsState()
		{
			bool hasLiveConsoles = App.GetLiveConsoleCount() > 0;
			// Acts only when the lock state flips, so each timer tick doesn't keep resetting a
			// checkbox the user is editing.
			if (hasLiveConsoles == _logsLocked)
				return;

			_logsLocked = hasLiveConsoles;
			if (hasLiveConsoles)
			{
				chkIncludeData.IsChecked = false;
				chkIncludeData.IsEnabled = false;
				txtIncludeDataDisabledNote.Visibility = Visibility.Visible;
				// The margin is zeroed while the note is shown and put back from the saved value
				// when it hides.
				chkOpenAfterDuplicate.Margin = new Thickness(0, 0, 0, 0);
			}
			else
			{
				chkIncludeData.IsEnabled = true;
				chkIncludeData.IsChecked = _initialIncludeData;
				txtIncludeDataDisabledNote.Visibility = Visibility.Collapsed;
				chkOpenAfterDuplicate.Margin = _chkOpenInitialMargin;
			}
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

			// Logging may start, or stop, while the dialog is open. Poll the open
			// console count and "Include logs" state accordingly.
			_consoleStateTimer = new DispatcherTimer { Interval = System.TimeSpan.FromMilliseconds(500) };
			_consoleStateTimer.Tick += (s, ev) => _RefreshIncludeLogsState();
			_consoleStateTimer.Start();
		}

		protected override void OnClosed(System.EventArgs e)
		{
			// Null-conditional because the timer exists only after Window_Loaded has run.
			_consoleStateTimer?.Stop();
			base.OnClosed(e);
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

			// E.g. "  Alpha " is trimmed to "Alpha" and checked as the folder
			// projectsFolder\Alpha.
			string candidatePath = Path.Combine(_projectsFolder, name);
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

		private void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			// Re-validated because a folder of that name may have appeared after the last
			// keystroke.
			if (Validate())
			{
				DialogResult = true;
			}
		}
	}
}
