using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyviZa.ViewModel;
using SyviZa.Tools;

namespace SyviZa.View
{
  /// <summary>
  /// Interaction logic for SelectProjectDlg.xaml
  /// </summary>
  public partial class SelectProjectDlg : Window
  {
    private SelectProject_VM _selectProject_VM;
    private readonly bool _deleteMode;

    /// <summary>
    /// Receives the selected project path and returns true only when the deletion went ahead; null
    /// means Delete never closes the dialog.
    /// </summary>
    public Func<string, bool> DeleteConfirmationHandler { get; set; }

    public SelectProjectDlg(SelectProject_VM selectProject_VM, Window window, string caption, bool deleteMode = false)
    {
      _selectProject_VM = selectProject_VM;
      _deleteMode = deleteMode;
      DataContext = _selectProject_VM;
      InitializeComponent();

      this.Title = caption;
      if (deleteMode)
      {
        // Delete mode lists only the current folder's projects, so browsing elsewhere is hidden;
        // the Open Folder button stays available.
        btnBrowseFolder.Visibility = Visibility.Collapsed;
        btnOpen.Content = "Delete";
      }

      Owner = window;
      ShowInTaskbar = false;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
      IconHelper.RemoveIcon(this);
      IconHelper.RemoveMinMaxIcons(this);
      DarkModeHelper.InitCaptionDarkMode(this); // apply the title bar theme matching the color mode
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      // Escape closes without setting DialogResult, so ShowDialog returns false like Cancel.
      if (e.Key == Key.Escape)
        Close();
    }

    private void BtnOpen_Click(object sender, RoutedEventArgs e)
    {
      if (_deleteMode)
      {
        RequestDelete();
        return;
      }
      DialogResult = true;
    }

    /// <summary>
    /// Hands the selected project to DeleteConfirmationHandler, which confirms and
    /// performs the deletion; the dialog closes once the handler reports success.
    /// </summary>
    private void RequestDelete()
    {
      string projectFilePath = _selectProject_VM.SelectProjectFilePath;
      if (string.IsNullOrEmpty(projectFilePath))
        return;

      // The dialog stays open when the user declines or deletion fails, so another project can be
      // chosen.
      if (DeleteConfirmationHandler != null && DeleteConfirmationHandler(projectFilePath))
        DialogResult = true;
    }

    private void LvProjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      UpdateProjectDescription(((ListView)sender).SelectedItem);
    }

    private void UpdateProjectDescription(object selectedItem)
    {
      // Selection can be cleared when the list is reloaded; the previous description is then left
      // as it is.
      if (!(selectedItem is KeyValuePair<string, string>))
        return;

      KeyValuePair<string, string> item = (KeyValuePair<string, string>)selectedItem;
      string projectIniPath = Path.Combine(item.Key, App.A4MProjectIniName);
      string description = Project.ReadProjectDescription(projectIniPath);
      // Null from the reader is turned into an empty string so the description box is cleared.
      _selectProject_VM.ProjectDescription = string.IsNullOrEmpty(description) ? "" : description;
    }

    private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (_deleteMode)
      {
        RequestDelete();
        return;
      }
      DialogResult = true;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      ResetSelection();
    }

    private void BtnBrowseFolder_Click(object sender, RoutedEventArgs e)
    {
      // Navigation starts from the last browsed location, falling back to the
      // current projects folder when none is set or it no longer exists
      string initialPath = SyviZaSettings_VM.Get().AlternateProjectsFolderPath;
      if (string.IsNullOrEmpty(initialPath) || !Directory.Exists(initialPath))
        initialPath = _selectProject_VM.CurrentFolderPath;

      // The wait cursor covers constructing the browser, which already lists the initial folder
      // and loads icons; it is cleared before the modal loop starts.
      Mouse.OverrideCursor = Cursors.Wait;
      var browseDlg = new BrowseFolderDlg(initialPath, this, _selectProject_VM.Zoom)
      {
        Title = "Browse for Project"
      };
      Mouse.OverrideCursor = null;
      if (browseDlg.ShowDialog() != true)
        return;

      if (browseDlg.IsProjectSelected)
      {
        // Direct selection: the chosen folder itself is a project — remember the
        // folder containing it (for the next dialog's starting point) and close, so
        // the caller opens it like an item selected from this list
        string parentPath = Directory.GetParent(browseDlg.ResultPath)?.FullName;
        // GetParent is null for a drive root, in which case the remembered folder is left
        // unchanged.
        if (!string.IsNullOrEmpty(parentPath))
        {
          SyviZaSettings_VM.Get().AlternateProjectsFolderPath = parentPath;
        }

        _selectProject_VM.SelectProjectFilePath = browseDlg.ResultPath;
        DialogResult = true;
      }
      else
      {
        // No project in the chosen folder itself (it may still contain some): remember it and switch the list to browse it
        string selectedFolderPath = browseDlg.ResultPath;
        SyviZaSettings_VM.Get().AlternateProjectsFolderPath = selectedFolderPath;
        // LoadProjects replaces the list, so the selection and description must be rebuilt after
        // it.
        _selectProject_VM.LoadProjects(selectedFolderPath);
        ResetSelection();
      }
    }

    /// <summary>
    /// Lets the user pick a project folder directly, starting from the current
    /// folder (or the default projects folder when none is set); a folder that
    /// holds a project is selected and the dialog closes (in delete mode, once
    /// RequestDelete confirms).
    /// </summary>
    private void BtnOpenProjectFolder_Click(object sender, RoutedEventArgs e)
    {
      string initialPath = !string.IsNullOrEmpty(_selectProject_VM.CurrentFolderPath)
          ? _selectProject_VM.CurrentFolderPath
          : _selectProject_VM.DefaultFolderPath;

      try
      {
        var folderPicker = new FolderPicker { InputPath = initialPath };
        if (folderPicker.ShowDialog(this, false) != true)
          return;

        string chosenFolderPath = folderPicker.ResultPath;
        string projectIniPath = Path.Combine(chosenFolderPath, App.A4MProjectIniName);
        // A folder counts as a project only if its project.ini holds a project
        // section, not merely because the file exists
        if (File.Exists(projectIniPath) && SelectProject_VM.HasProjectSection(projectIniPath))
        {
          // The chosen folder is a project: select it and close so the caller opens it (or
          // deletes it once confirmed)
          _selectProject_VM.SelectProjectFilePath = chosenFolderPath;
          if (_deleteMode)
          {
            RequestDelete();
            return;
          }
          DialogResult = true;
        }
      }
      catch (Exception)
      {
      }
    }

    private void BtnResetFolder_Click(object sender, RoutedEventArgs e)
    {
      _selectProject_VM.LoadProjects(_selectProject_VM.DefaultFolderPath);
      ResetSelection();
    }

    private void ResetSelection()
    {
      if (lvProjects.Items.Count > 0)
      {
        // Preselect the last project used when reopening the dialog (PreselectFolderPath);
        // it may fall outside the visible part of the list, hence the ScrollIntoView below
        int selectedIndex = 0;
        string preselect = _selectProject_VM.PreselectFolderPath;
        if (!string.IsNullOrEmpty(preselect))
        {
          // Both sides are normalized so trailing separators or relative forms still match;
          // comparison ignores case like Windows paths.
          string preselectNormalized = NormalizePath(preselect);
          for (int i = 0; i < lvProjects.Items.Count; i++)
          {
            if (!(lvProjects.Items[i] is KeyValuePair<string, string>))
              continue;
            var item = (KeyValuePair<string, string>)lvProjects.Items[i];
            if (string.Equals(NormalizePath(item.Key), preselectNormalized, StringComparison.OrdinalIgnoreCase))
            {
              selectedIndex = i;
              break;
            }
          }
        }

        lvProjects.SelectedIndex = selectedIndex;
        lvProjects.ScrollIntoView(lvProjects.SelectedItem);

        // The container may not be generated yet, e.g. before layout, so focus is only set when
        // one exists.
        ListViewItem selectedListViewItem = lvProjects.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as ListViewItem;
        if (selectedListViewItem != null)
        {
          selectedListViewItem.Focus();
        }
        // Called explicitly because setting SelectedIndex to the index already selected raises no
        // SelectionChanged.
        UpdateProjectDescription(lvProjects.SelectedItem);
      }
      else
      {
        _selectProject_VM.ProjectDescription = "";
      }
    }

    /// <summary>
    /// Full path without trailing separators ("C:\Projects" and "C:\Projects\" are the
    /// same folder), used to match the preselected project folder against the list entries.
    /// </summary>
    private static string NormalizePath(string path)
    {
      if (string.IsNullOrEmpty(path))
        return "";
      // GetFullPath throws on malformed paths; such a path is compared as given instead.
      try { path = Path.GetFullPath(path); } catch { }
      return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }
  }
}
