using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SyviZa.Tools;

namespace SyviZa.ViewModel
{
	/// <summary>
	/// Fills ParentMenuItem with one entry per recent project from the ini file, then adds "Clear
	/// list".
	/// </summary>
	public class MenuItem_RecentProjects : MenuItem
	{
		private List<RecentProject> _RecentProjects;

		public class MenuItemClickEventArgs : EventArgs
		{
			public string ProjectFolderPath { get; private set; }

			public MenuItemClickEventArgs(string projectFolderPath)
			{
				ProjectFolderPath = projectFolderPath;
			}
		}

		public delegate string GetMenuItemTextDelegate(int index, string filepath);

		public interface IPersist
		{
			List<string> RecentProjectPaths();
			void Insert(string projectFolderPath, int max);
			void Remove(string projectFolderPath, int max);
			void UpdateItem(string oldFilepath, string newFilepath);
			void ClearList();
		}

		public IPersist Persister { get; set; }

		public MenuItem ParentMenuItem { get; private set; }
		public string MenuItemFormatOneToNine { get; set; }
		public string MenuItemFormatTenPlus { get; set; }

		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
		private GetMenuItemTextDelegate _GetMenuItemTextHandler { get; set; }

		public MenuItem_RecentProjects(MenuItem menuItem, string iniPath)
		{
			this.Persister = new IniPersister(iniPath);
			// {0} is the 1-based number, {1} the full path and {2} the shortened display path. The
			// leading "_" makes the digit an access key, so it is used only for 1 to 9.
			this.MenuItemFormatOneToNine = "_{0}:  {2}";
			this.MenuItemFormatTenPlus = "{0}:  {2}";
			HookFileMenu(menuItem);
		}

		private void HookFileMenu(MenuItem menuItem)
		{
			if (menuItem == null)
			{
				throw new ApplicationException("Argument must be a MenuItem");
			}

			if (this.ParentMenuItem == menuItem)
			{
				// nothing to do, we're already hooked up to this menu item.
				return;
			}
			this.ParentMenuItem = menuItem;
		}

		public List<string> RecentProjectPaths
		{
			get
			{
				return this.Persister.RecentProjectPaths();
			}
		}

		public void Remove(string projectFolderPath)
		{
			Persister.Remove(projectFolderPath, App.MaxRecentProjects);
		}

		public void Insert(string projectFolderPath)
		{
			Persister.Insert(projectFolderPath, App.MaxRecentProjects);
		}

		public void UpdateItem(string oldFilepath, string newFilepath)
		{
			Persister.UpdateItem(oldFilepath, newFilepath);
		}

		public void ClearList()
		{
			Persister.ClearList();
		}

		public void SetMenuItems()
		{
			RemoveMenuItems();
			LoadRecentProjects();
			InsertMenuItems();
			// ClearList keeps the first entry, so clearing a single-entry list would change
			// nothing. The option appears only with two or more items.
			if (ParentMenuItem.Items.Count > 1)
				AddClearListMenuItem();    // the one item is this
		}

		private void AddClearListMenuItem()
		{
			int p = this.ParentMenuItem.Items.Count;
			ParentMenuItem.Items.Insert(p++, new Separator());
			MenuItem clearItem = new MenuItem { Header = "Clear list" };
			clearItem.Click += new RoutedEventHandler(ClearList_Click);
			ParentMenuItem.Items.Insert(p, clearItem);

		}

		private void RemoveMenuItems()
		{
			ParentMenuItem.Items.Clear();
			_RecentProjects = null;
		}

		private void InsertMenuItems()
		{
			if (_RecentProjects == null)
				return;
			if (_RecentProjects.Count == 0)
				return;

			// After Items.Clear, IndexOf(this) is -1 unless this was added again, so entries start
			// at index 0.
			int p = this.ParentMenuItem.Items.IndexOf(this);
			foreach (RecentProject item in _RecentProjects)
			{
				// Number is 0-based, so it is shown as Number + 1.
				String menuItemText = GetMenuItemText(item.Number + 1, item.FolderPath, item.DisplayPath);
				item.MenuItem = new MenuItem { Header = menuItemText };
				item.MenuItem.Click += new RoutedEventHandler(MenuItem_Click);
				ParentMenuItem.Items.Insert(p = p + 1, item.MenuItem);
			}
		}

		private string GetMenuItemText(int index, string filepath, string displaypath)
		{
			if (_GetMenuItemTextHandler != null)
			{
				return _GetMenuItemTextHandler(index, filepath);
			}
			else
			{
				string format = (index < 10) ? MenuItemFormatOneToNine : MenuItemFormatTenPlus;			

				string path = Helpers.ShortenPathname(displaypath, App.MaxRecentProjectPathLength);
				return String.Format(format, index, filepath, path);
			}
		}

		private void LoadRecentProjects()
		{     
			_RecentProjects = LoadRecentProjectsCore();
		}

		private List<RecentProject> LoadRecentProjectsCore()
		{
			// we may get duplicates, so remove them here
			List<string> rawList = RecentProjectPaths;
			List<string> dstList = new List<string>();
			List<RecentProject> listRecentProjects = new List<RecentProject>(rawList.Count);

			// Duplicates are dropped ignoring case. j counts only kept entries, so numbers stay
			// consecutive: [A, a, B] gives A=0 and B=1.
			for (int i = 0, j = 0; i < rawList.Count; i++)
			{
				if (!dstList.Exists(p => p.Equals(rawList[i], StringComparison.OrdinalIgnoreCase)))
				{
					dstList.Add(rawList[i]);
					listRecentProjects.Add(new RecentProject(j++, rawList[i]));  //used for the hotkey
				}
			}
			return listRecentProjects;
		}

		private void MenuItem_Click(object sender, EventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			OnMenuClick(menuItem);
		}

		protected virtual void OnMenuClick(MenuItem menuItem)
		{
			// An item missing from _RecentProjects gives an empty path and raises no event.
			string path = _GetFolderPath(menuItem);
			if (string.IsNullOrEmpty(path))
				return;

			var m = new MenuItemClickEventArgs(path);
			MenuItemClick?.Invoke(this, m);
		}

		private void ClearList_Click(object sender, EventArgs e)
		{
			// Only the stored list changes. The menu keeps its items until SetMenuItems runs
			// again.
			ClearList();
		}

		/// <summary>
		/// Find the recent project full path fron a menu item.
		/// </summary>
		/// <param name="menuItem"></param>
		/// <returns></returns>
		private string _GetFolderPath(MenuItem menuItem)
		{
			if (_RecentProjects == null)
				return string.Empty;
			foreach (RecentProject item in _RecentProjects)
			{
				if (item.MenuItem == menuItem)
					return item.FolderPath;
			}
			return string.Empty;
		}

		private class RecentProject
		{
			public int Number;
			public MenuItem MenuItem;
			public string DisplayPath
			{
				get
				{
					return Path.Combine(Path.GetDirectoryName(this.FolderPath), Path.GetFileName(this.FolderPath));
				}
			}
			public string FolderPath = string.Empty;

			public RecentProject(int number, string folderPath)
			{
				this.Number = number;
				this.FolderPath = folderPath;
			}
		}

		private class IniPersister : IPersist
		{
			public string IniPath { get; set; }

			public IniPersister(string iniPath)
			{
				this.IniPath = iniPath;
			}

			public List<string> RecentProjectPaths()
			{
				return _GetProjectPathListFromIniFile();
			}

			public void Insert(string projectFolderPath, int max)
			{
				_UpdateList(projectFolderPath, true, max);
			}

			public void Remove(string projectFolderPath, int max)
			{            
				_UpdateList(projectFolderPath, false, max);
			}

			/// <summary>
			/// The inserted path goes first. Older copies of it, matched ignoring case, and empty
			/// entries are dropped, and the result is capped at max. For example, max 3 with [B, C,
			/// D] and inserting A gives [A, B, C].
			/// </summary>
			private void _UpdateList(string projectFolderPath, bool insert, int max)
			{
				// get the current list
				List<string> listSource = _GetProjectPathListFromIniFile();

				// create a new list
				List<string> listTarget = new List<string>(listSource.Count + (insert ? 1 : 0));

				// add the new project folder path
				if (insert) listTarget.Add(projectFolderPath);

				// add from the source list, skipping the new project folder path, if it exists
				_CopyExcluding(listSource, projectFolderPath, listTarget, max);

				// save the new list to the ini file
				_SaveProjectPathListToIniFile(listTarget);
			}

			/// <summary>
			/// The match is exact and case-sensitive, and only the first occurrence is replaced. If
			/// nothing matches, the file is not written.
			/// </summary>
			public void UpdateItem(string oldFilepath, string newFilepath)
			{
				// get the current list
				List<string> list = _GetProjectPathListFromIniFile();

				// find where it is in the list
				int index = list.IndexOf(oldFilepath);
				if (index < 0)
					return;

				// it replace it with the new one
				list[index] = newFilepath;

				// save the new list to the ini file
				_SaveProjectPathListToIniFile(list);
			}

			/// <summary>
			/// Keeps only the first entry, which is the current project. An empty list saves as
			/// empty.
			/// </summary>
			public void ClearList()
			{
				// get the current list
				List<string> listSource = _GetProjectPathListFromIniFile();

				// create a new list
				List<string> listTarget = new List<string>(1);

				// add the first (current) project
				if (listSource.Count > 0)
					listTarget.Add(listSource[0]);

				// save the new list to the ini file
				_SaveProjectPathListToIniFile(listTarget);
			}

			/// <summary>
			/// Copy all strings from source to target except those that match exclude.
			/// </summary>
			/// <param name="source">List of strings.</param>
			/// <param name="exclude">A string to exclude.</param>
			/// <param name="target">List of strings.</param>
			/// <param name="max">The maximum number of strings</param>
			private void _CopyExcluding(List<string> source, string exclude, List<string> target, int max)
			{
				foreach (string s in source)
				{
					if (string.IsNullOrEmpty(s))
						continue;
					
					// max counts the inserted path too, because it is already in target.
					if (!s.Equals(exclude, StringComparison.OrdinalIgnoreCase) && target.Count < max)
						target.Add(s);
				}
			}

			/// <summary>
			/// Read recent project paths from the ini file.
			/// </summary>
			/// <returns>A lest of paths.</returns>
			private List<string> _GetProjectPathListFromIniFile()
			{
				List<string> list = new List<string>();
				try
				{
					IniFileReader reader = new IniFileReader(IniPath);
					// Reads at most App.MaxRecentProjects lines from the section.
					reader.ReadSectionFullLines("RecentProjects", App.MaxRecentProjects);
					if (App.OnUsbKey)
					{
						string projectsFolderPath = SyviZaSettings_VM.Get().ProjectsFolderPath;
						for (int j = 0; j < reader.Lines.Count; j++)
						{
							// On a USB key, an entry counts as relative when it neither starts
							// with a separator nor has ':' at position 1. Such an entry is joined
							// to ProjectsFolderPath, so "Case1" becomes ProjectsFolderPath\Case1.
							if (!reader.Lines[j].StartsWith(Path.DirectorySeparatorChar.ToString()) &&
								!(reader.Lines[j].Length > 1 && reader.Lines[j].Substring(1, 1) == ":"))
							{
								reader.Lines[j] = Path.Combine(projectsFolderPath, reader.Lines[j]);
							}
						}
					}
					foreach (string path in reader.Lines)
					{
						// This de-duplication is case-sensitive. LoadRecentProjectsCore removes
						// matches that differ only in case.
						if (!list.Contains(path))
							list.Add(path);
					}
				}
				catch (Exception)
				{
					// may not have an ini file yet
				}

				// If nothing was read, recover absolute Windows paths (like D:\...)
				// with a direct scan of the ini file.
				if (list.Count == 0)
				{
					foreach (string path in _ReadRecentProjectsResilient())
					{
						if (!list.Contains(path))
							list.Add(path);
					}
				}

				return list;
			}

			/// <summary>
			/// Scan the ini file from the [RecentProjects] header on; keep lines that look like absolute Windows paths.
			/// Use when the parser may have split or stacked items across sections.
			/// </summary>
			private List<string> _ReadRecentProjectsResilient()
			{
				List<string> out_ = new List<string>();
				try
				{
					if (!File.Exists(IniPath))
						return out_;
					bool inRecent = false;
					foreach (string raw in File.ReadAllLines(IniPath))
					{
						string line = raw.Trim();
						if (line.Length == 0)
							continue;
						if (line.StartsWith(";") || line.StartsWith("#"))
							continue;
						// Lines before the header are skipped. After it, every line to the end of
						// the file is scanned, including later sections, and only drive-letter
						// paths are kept, up to App.MaxRecentProjects.
						if (!inRecent)
						{
							if (string.Equals(line, "[RecentProjects]", StringComparison.OrdinalIgnoreCase))
							{
								inRecent = true;
							}
							continue;
						}
						// Absolute Windows path only (e.g. D:\Projects\...)
						if (line.Length >= 2 && line[1] == ':' && out_.Count < App.MaxRecentProjects && !out_.Contains(line))
							out_.Add(line);
					}
				}
				catch (Exception)
				{
				}
				return out_;
			}

			private void _SaveProjectPathListToIniFile(List<string> list)
			{
				MainWindow_VM.Get().SaveAppIniFile(list, -1L);
			}
		}
	}
}
