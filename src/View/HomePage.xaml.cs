using SyviZa.ViewModel;
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using SyviZa.Model;
using System.Windows.Media;

namespace SyviZa.View
{
	/// <summary>
	/// Interaction logic for HomePage.xaml
	/// </summary>
	public partial class HomePage
	{
		#region [ Properties ]

		public NewsInsertPage NewsInsertPage { get; set; }

		#endregion

		#region [ Declarations ]

		private HomePage_VM _homePage_VM;

		#endregion

		#region [ Constructors ]

		public HomePage(HomePage_VM homePage_VM)
		{
			InitializeComponent();

			_homePage_VM = homePage_VM;
			// the page VM provides strings to the UIelements like texboxes and labels
			this.DataContext = _homePage_VM;
		}


		#endregion

		#region [ Public methods ]

		public void ResetProjects()
		{
			lvProjects.ItemsSource = _homePage_VM.ResetProjects();
		}


		public void ReloadProjects()
		{
			ResetProjects();
			// Any failure while reading or adding leaves the list with whatever was added so far.
			try
			{   // in some cases it can be error prone...so to be safe just put a try catch around it...
				// read recent project paths from .ini file
				IniFileReader iniFileReader = new IniFileReader(App.A4MIniPath);
				iniFileReader.ReadSectionFullLines("RecentProjects", 0);

				// An empty section is not taken as "no projects"; the list kept by the recent
				// projects menu is used instead.
				if (iniFileReader.Lines.Count == 0)
				{   // the request for recent projects came too early when the ini file was not available yet or it really is empty
					// so to be on the safe side take the ini file value iniFileReader.Lines from the MainWindowMenus_VM
					// which gets updated each time the ini file gets written
					List<string> recentProjectPaths = _homePage_VM.MainWindow_VM.MenuItem_RecentProjects.RecentProjectPaths;
					iniFileReader.Lines.Clear();
					iniFileReader.Lines.AddRange(recentProjectPaths);
				}

				if (App.OnUsbKey)
				{
					string rootPath = SyviZaSettings_VM.Get().ProjectsFolderPath;
					// Note that for USB-key the .ini file lists only the path relative to the USB-key root
					for (int index = 0; index < iniFileReader.Lines.Count; index++)
					{
						// A line is relative when it neither starts with a separator nor has a
						// drive colon as its second character; for example "Work\a.a4m" becomes
						// the projects folder path joined with it.
						if (!(iniFileReader.Lines[index].StartsWith(Path.DirectorySeparatorChar.ToString())) && !((iniFileReader.Lines[index].Length > 1) && (iniFileReader.Lines[index].Substring(1, 1) == ":")))
						{
							iniFileReader.Lines[index] = Path.Combine(rootPath, iniFileReader.Lines[index]);
						}
					}
				}

				for (int index = 0; index < iniFileReader.Lines.Count; index++)
				{
					_homePage_VM.AddProject(iniFileReader.Lines[index]);
				}

				// Forces layout and pumps messages so item containers exist before
				// LvProjects_Loaded asks for the first one.
				lvProjects.UpdateLayout();
				App.DoEvents();
			}
			catch (Exception){}
		}

		#endregion

		#region [ EventHandlers ]

		#region [ Window events ]

		private void HomePage_Loaded(object sender, RoutedEventArgs e)
		{
			NewsInsertPage_VM newsInsertPage_VM = new NewsInsertPage_VM(_homePage_VM.MainWindow_VM.Zoom, false);
			this.NewsInsertPage = new NewsInsertPage(newsInsertPage_VM);
			NewsFrame.Content = this.NewsInsertPage;

			_homePage_VM.MainWindow_VM.SetSelectedPage("HomePage");
			// Registers this page with the navigator; -1 is passed as the last argument.
			Navigator.Get().Add(this, _homePage_VM.MainWindow_VM.SelectedSession, -1);
			// The session list state is saved here and restored in HomePage_Unloaded, so the home
			// page hides the list without losing the user's choice.
			_homePage_VM.MainWindow_VM.SavSessionListIsOpen = _homePage_VM.MainWindow_VM.SessionListIsOpen;
			_homePage_VM.MainWindow_VM.ShowSessionList(false, true, false);
		}


		private void LvProjects_Loaded(object sender, RoutedEventArgs e)
		{
			ReloadProjects();
			lvProjects.SelectedIndex = 0;
			// The container can still be null if it was not generated, hence the null check before
			// focusing.
			ListBoxItem selectedItem = lvProjects.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
			if (_homePage_VM.IsRecentProjectListEmpty)
			{
				hlkNewProject.Focus();
			}
			else if (selectedItem != null)
			{
				selectedItem.Focus();
			}
		}


		private void HomePage_Unloaded(object sender, RoutedEventArgs e)
		{
			_homePage_VM.MainWindow_VM.ShowSessionList(_homePage_VM.MainWindow_VM.SavSessionListIsOpen, true, false);
		}


		#endregion

		#region [ User events ]

		private void HlkNewProject_Click(object sender, RoutedEventArgs e)
		{
			_homePage_VM.MainWindow_VM.CreateProject(false, true);
		}

		private void HlkOpenProject_Click(object sender, RoutedEventArgs e)
		{
			_homePage_VM.MainWindow_VM.ShowDlgOpenProject();
		}

		private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			_OpenSelectedProject();
		}

		private void ListBoxItem_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				_OpenSelectedProject();
				e.Handled = true;
			}
		}

		private void _OpenSelectedProject()
		{
			// The ini lines are read again and made absolute the same way as in ReloadProjects, so
			// they compare equal to FullPath when the entry is removed.
			List<string> savedPaths = new List<string>();
			IniFileReader iniFileReader = new IniFileReader(App.A4MIniPath);
			iniFileReader.ReadSectionFullLines("RecentProjects", 0);
			if (App.OnUsbKey)
			{
				string rootPath = SyviZaSettings_VM.Get().ProjectsFolderPath;
				// Note that for USB-key the .ini file lists only the path relative to the USB-key root
				for (int index = 0; index < iniFileReader.Lines.Count; index++)
				{
					if (!(iniFileReader.Lines[index].StartsWith(Path.DirectorySeparatorChar.ToString())) && !((iniFileReader.Lines[index].Length > 1) && (iniFileReader.Lines[index].Substring(1, 1) == ":")))
					{
						iniFileReader.Lines[index] = Path.Combine(rootPath, iniFileReader.Lines[index]);
					}
				}
			}
			OpenProjectError result = OpenProjectError.None;
			// Assumes an item is selected; with none, FullPath throws on null.
			ProjectItem_VM projectItem_VM = (ProjectItem_VM)lvProjects.SelectedItem;
			result = _homePage_VM.MainWindow_VM.OpenProject(projectItem_VM.FullPath, false);

			// For a missing or invalid project the user may drop it; the ini is rewritten with
			// every other path, and in USB mode these are written as absolute paths.
			if (result == OpenProjectError.ProjectFileNotFound)
			{
				// Button2 is the default, so pressing Enter keeps the entry.
				if (_homePage_VM.MainWindow_VM.MainWindow.ShowMessage(App.Localized["qstProjectFileNotFound"] ?? "", App.SyviZa, MessageBoxDlgButtons.YesNo, System.Drawing.SystemIcons.Question, MessageBoxDefaultButton.Button2, false, null) == MessageBoxDlgResult.Yes)
				{
					for (int index = 0; index < iniFileReader.Lines.Count; index++)
					{
						if (iniFileReader.Lines[index] != projectItem_VM.FullPath)
						{
							savedPaths.Add(iniFileReader.Lines[index]);
						}
					}
					MainWindow_VM.Get().SaveAppIniFile(savedPaths, -1L);
					// Reloads so the list matches the rewritten ini file.
					ReloadProjects();
				}
			}
			else if (result == OpenProjectError.InvalidProject)
			{
				if (_homePage_VM.MainWindow_VM.MainWindow.ShowMessage(App.Localized["qstInvalidProjectFile"] ?? "", App.SyviZa, MessageBoxDlgButtons.YesNo, System.Drawing.SystemIcons.Question, MessageBoxDefaultButton.Button2, false, null) == MessageBoxDlgResult.Yes)
				{
					for (int index = 0; index < iniFileReader.Lines.Count; index++)
					{
						if (iniFileReader.Lines[index] != projectItem_VM.FullPath)
						{
							savedPaths.Add(iniFileReader.Lines[index]);
						}
					}
					MainWindow_VM.Get().SaveAppIniFile(savedPaths, -1L);
					ReloadProjects();
				}
			}
		}

		#endregion

		#endregion

	}
}
