/*
 * Lists the project folders found directly under a chosen folder for a selection dialog.
 * LoadProjects clears the previous selection and description, records the folder as
 * CurrentFolderPath, and fills Projects with every immediate subfolder whose project ini file
 * contains a [Project] or [Case] header. IsShowingAlternate reports whether the folder last loaded
 * differs from DefaultFolderPath.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SyviZa.ViewModel
{
	public class SelectProject_VM : MVVM.Base_VM
	{
		private MainWindow_VM _mainWindow_VM;
		private string _projectDescription;
		private double _zoom;

		public Dictionary<string, string> Projects { get; private set; } // Folder path -> Project name

		private string _currentFolderPath;

		// The preselected folder
		public string DefaultFolderPath { get; private set; }

		public string SelectProjectFilePath { get; set; }

		// Optional folder path to be preselected in the dialog
		public string PreselectFolderPath { get; set; }

		#region Constructor
		public SelectProject_VM(MainWindow_VM mainWindow_VM)
		{
			_mainWindow_VM = mainWindow_VM;
			Zoom = _mainWindow_VM.Zoom;

			Projects = new Dictionary<string, string>();
		}
		#endregion

		#region Methods
		public void LoadProjects(string folderPath)
		{
			// A new dictionary on each call, so a reference taken from an earlier load keeps the
			// old entries; Projects is announced even when the folder is missing.
			Projects = new Dictionary<string, string>();
			SelectProjectFilePath = null;
			ProjectDescription = "";
			CurrentFolderPath = folderPath;

			if (!Directory.Exists(folderPath))
			{
				NotifyPropertyChanged("Projects");
				return;
			}

			try
			{
				// Check all immediate subfolders for one that contains an A4MProject.ini (i.e. [Project] or [Case] section)
				DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
				foreach (var subDirectory in dirInfo.GetDirectories())
				{
					string projectPath = Path.Combine(subDirectory.FullName, App.A4MProjectIniName);
					if (File.Exists(projectPath) && HasProjectSection(projectPath))
					{
						// First is the full path, second the folder name.
						Projects.Add(subDirectory.FullName, subDirectory.Name);
					}
				}
			}
			catch (Exception)
			{
			}

			// Any exception while scanning ends the scan silently; projects found before it stay
			// in the list.
			NotifyPropertyChanged("Projects");
		}

		/// <summary>
		/// Raises no notification; IsShowingAlternate is announced only when CurrentFolderPath
		/// changes.
		/// </summary>
		public void SetDefaultFolderPath(string folderPath)
		{
			DefaultFolderPath = folderPath;
		}

		/// <summary>
		/// Case-insensitive: "C:\Data" against "c:\data" gives false, and an empty or null path on
		/// either side also gives false.
		/// </summary>
		public bool IsShowingAlternate => !string.IsNullOrEmpty(CurrentFolderPath) && !string.IsNullOrEmpty(DefaultFolderPath) && !string.Equals(CurrentFolderPath, DefaultFolderPath, StringComparison.OrdinalIgnoreCase);

		public string CurrentFolderPath
		{
			get { return _currentFolderPath; }
			private set
			{
				if (_currentFolderPath != value)
				{
					_currentFolderPath = value;
					NotifyPropertyChanged("CurrentFolderPath");
					NotifyPropertyChanged(nameof(IsShowingAlternate));
				}
			}
		}

		#endregion

		#region UI Bindings
		public string ProjectDescription
		{
			get { return _projectDescription; }
			set
			{
				if (_projectDescription != value)
				{
					_projectDescription = value;
					NotifyPropertyChanged("ProjectDescription");
					NotifyPropertyChanged(nameof(HasDescription));
				}
			}
		}

		public bool HasDescription => !string.IsNullOrEmpty(_projectDescription);

		public double Zoom
		{
			get { return _zoom; }
			private set
			{
				if (_zoom != value)
				{
					_zoom = value;
					NotifyPropertyChanged("Zoom");
				}
			}
		}
		#endregion

		#region Static helpers
		public static bool HasProjectSection(string iniPath)
		{
			try
			{
				foreach (var known_line in File.ReadLines(iniPath))
				{
					// Removes spaces and tabs anywhere and lowercases, so "  [ Project ]\t"
					// matches as "[project]"; the first match stops reading, and a read error
					// gives false.
					string line = known_line.Trim().ToLower().Replace(" ", "").Replace("\t", "");
					if (line == "[project]" || line == "[case]")
					{
						return true;
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}
		#endregion
	}
}
