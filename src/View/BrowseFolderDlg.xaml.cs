using SyviZa.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SyviZa.View
{
  /// <summary>
  /// Folder browser used to locate A4M projects (and, in folder-select mode, to pick
  /// a destination folder). Folders that contain an A4M project are shown with their
  /// own icon and open the project when activated.
  /// </summary>
  public partial class BrowseFolderDlg : Window
  {
    private string _currentPath;
    /// <summary>
    /// Paths left behind by Navigate; Back pops them in last-in-first-out order. Navigations taken
    /// from Back are not pushed again, so Back only ever walks further back.
    /// </summary>
    private readonly Stack<string> _history = new Stack<string>();
    /// <summary>
    /// Set only while BtnBack_Click runs Navigate, so PushHistory does not push the path being left
    /// back onto the stack it was just popped from.
    /// </summary>
    private bool _isNavigatingBack;
    // Loaded once — see LoadSystemFolderIcon and LoadProjectFolderIcon
    private static ImageSource _systemFolderIcon;
    private static ImageSource _projectFolderIcon;

    /// <summary>
    /// Field order and the fixed 260 and 80 character buffers must match the native structure;
    /// SizeOf of this layout is passed as cbFileInfo, so reordering or resizing fields breaks the
    /// call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct SHFILEINFO
    {
      public IntPtr hIcon;
      public int iIcon;
      public uint dwAttributes;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string szDisplayName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
      public string szTypeName;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

    private const uint SHGFI_ICON = 0x100;
    private const uint SHGFI_SMALLICON = 0x1;
    private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
    private const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;

    /// <summary>
    /// The empty string is the marker for the drive listing, distinct from null, which means
    /// nothing has been shown yet.
    /// </summary>
    private const string ComputerRootPath = "";

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(IntPtr hIcon);

    public string ResultPath { get; private set; }
    public bool IsProjectSelected { get; private set; }

    public double Zoom { get; private set; }

    public BrowseFolderDlg(string initialPath, Window owner, double zoom, bool selectFolderMode = false)
    {
      // DataContext is this window, so Zoom must hold its value before the bindings are created;
      // the property raises no change notification.
      Zoom = zoom; // Must be set before InitializeComponent() so the layout's ScaleTransform binding picks it up
      DataContext = this;
      InitializeComponent();

      Owner = owner;
      ShowInTaskbar = false;

      // Load once, when the dialog is first shown — see LoadSystemFolderIcon and LoadProjectFolderIcon
      if (_systemFolderIcon == null)
        _systemFolderIcon = LoadSystemFolderIcon();
      if (_projectFolderIcon == null)
        _projectFolderIcon = LoadProjectFolderIcon();

      // Folder-select mode swaps the default button, so Enter picks the current folder instead of
      // opening a project.
      if (selectFolderMode)
      {
        // Destination selection: show only the "select this folder" button
        btnSelect.Visibility = Visibility.Visible;
        btnSelect.IsDefault = true;
        btnOpen.Visibility = Visibility.Collapsed;
        tbxInfo.Text = "Navigate to the destination folder, then click 'Select this folder'.";
      }

      // Navigate() with an empty path opens the Computer root (a drive listing), so the
      // dialog starts there when no initial path is given (or the given one is gone)
      Navigate(initialPath);
      // Navigate leaves _currentPath null when the initial path does not exist, and that is the
      // only case that falls back to the drive listing here.
      if (_currentPath == null)
        NavigateToComputerRoot();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
      IconHelper.RemoveIcon(this);
      IconHelper.RemoveMinMaxIcons(this);
      DarkModeHelper.InitCaptionDarkMode(this); // apply the title bar theme matching the color mode
    }

    /// <summary>
    /// The generic system folder icon, shown for every folder that is not an A4M project.
    /// SHGFI_USEFILEATTRIBUTES makes this a lookup by attributes only, so no folder named
    /// "folder" needs to exist. Loaded once and cached.
    /// </summary>
    private static ImageSource LoadSystemFolderIcon()
    {
      try
      {
        SHFILEINFO shellFileInfo = new SHFILEINFO();
        SHGetFileInfo("folder", FILE_ATTRIBUTE_DIRECTORY,
            ref shellFileInfo, (uint)Marshal.SizeOf(shellFileInfo),
            SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES);

        if (shellFileInfo.hIcon != IntPtr.Zero)
        {
          BitmapSource icon = Imaging.CreateBitmapSourceFromHIcon(
              shellFileInfo.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
          // CreateBitmapSourceFromHIcon copies the pixels, so the shell's icon handle can be
          // destroyed at once; otherwise each call would leak a handle.
          DestroyIcon(shellFileInfo.hIcon);
          return icon;
        }
      }
      catch { }
      // A null icon just leaves the image empty in the list; callers fall back to other icons
      // where they can.
      return null;
    }

    /// <summary>
    /// The icon shown for folders that are complete A4M projects, shipped with the
    /// application as a resource. Loaded once and cached, like the system folder icon.
    /// </summary>
    private static ImageSource LoadProjectFolderIcon()
    {
      try
      {
        return new BitmapImage(new Uri("pack://application:,,,/SyviZa;component/Images/folder_3-Black.png"));
      }
      catch { }
      return null;
    }

    private void PushHistory()
    {
      // Nothing is pushed for the very first navigation (no current path yet) or for a Back step.
      // The button state is refreshed on every call, so it also turns off once Back empties the
      // stack.
      if (!_isNavigatingBack && _currentPath != null)
        _history.Push(_currentPath);
      btnBack.IsEnabled = _history.Count > 0;
    }

    private void Navigate(string path)
    {
      if (path == ComputerRootPath)
      {
        NavigateToComputerRoot();
        return;
      }

      // An invalid or vanished path is ignored without touching history or the display, so a typed
      // bad path leaves the dialog where it was.
      if (!Directory.Exists(path))
        return;

      // A folder whose contents cannot be listed is ignored the same way.
      DirectoryInfo[] subDirs;
      try
      {
        subDirs = new DirectoryInfo(path).GetDirectories();
      }
      catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
      {
        return;
      }

      // History must be pushed before _currentPath is overwritten, since PushHistory saves the
      // folder being left.
      PushHistory();
      _currentPath = path;
      UpdateDisplayPath();
      btnUp.IsEnabled = true;

      List<FolderItem> items = new List<FolderItem>();
      Cursor = Cursors.Wait;
      try
      {
        // The subfolders were listed before _currentPath and history moved, so a folder that
        // cannot be read never gets this far.
        foreach (DirectoryInfo sub in subDirs)
        {
          string projectIniPath = Path.Combine(sub.FullName, App.A4MProjectIniName);
          // A folder counts as a project only if its project.ini holds a project
          // section, not merely because the file exists
          bool isProject = File.Exists(projectIniPath) && ViewModel.SelectProject_VM.HasProjectSection(projectIniPath);
          // A project folder still navigates nowhere on activation; IsProject decides that
          // handlers open it instead of entering it.
          items.Add(new FolderItem
          {
            Name = sub.Name,
            FullPath = sub.FullName,
            IsProject = isProject,
            Icon = isProject ? _projectFolderIcon : _systemFolderIcon
          });
        }
      }
      finally
      {
        Cursor = null;
      }

      lvFolders.ItemsSource = items;
      tbxEmptyFolder.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
      // Before Loaded, Window_Loaded sets the initial focus itself, so focus is only moved here on
      // later navigations.
      if (IsLoaded && items.Count == 0 && btnUp.IsEnabled)
        btnUp.Focus();
    }

    private void NavigateToComputerRoot()
    {
      PushHistory();
      _currentPath = ComputerRootPath;
      tbxCurrentPath.Text = "Computer";
      btnUp.IsEnabled = false;

      List<FolderItem> items = new List<FolderItem>();
      Cursor = Cursors.Wait;
      try
      {
        foreach (DriveInfo drive in DriveInfo.GetDrives())
        {
          // Per-drive try: a drive that throws, such as an unready or disconnected one, is skipped
          // instead of aborting the whole listing.
          try
          {
            // VolumeLabel is read only when IsReady, because reading it on a drive that is not
            // ready throws.
            string rootPath = drive.Name; // With trailing backslash, e.g. "C:\"
            // Volume label followed by the drive letter (e.g. "Data (D:)"), or just the drive letter
            string driveDisplay = drive.IsReady && !string.IsNullOrEmpty(drive.VolumeLabel)
                ? drive.VolumeLabel + " (" + rootPath.TrimEnd('\\') + ")"
                : rootPath.TrimEnd('\\');
            items.Add(new FolderItem
            {
              Name = driveDisplay,
              FullPath = rootPath,
              IsProject = false,
              Icon = GetDriveIcon(rootPath) ?? _systemFolderIcon
            });
          }
          catch { }
        }
      }
      finally
      {
        Cursor = null;
      }

      lvFolders.ItemsSource = items;
      // The drive listing never shows the empty-folder notice, even with no drives.
      tbxEmptyFolder.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The icon for a drive root (C:\, D:\, ...). Unlike the generic folder icon, this
    /// is looked up for the real path, without SHGFI_USEFILEATTRIBUTES, so each drive
    /// gets its own icon.
    /// </summary>
    private static ImageSource GetDriveIcon(string drivePath)
    {
      try
      {
        SHFILEINFO shellFileInfo = new SHFILEINFO();
        // No attribute flag here, so the shell inspects the real drive and returns its specific
        // icon; this can be slower than the attribute-only lookup.
        SHGetFileInfo(drivePath, 0,
            ref shellFileInfo, (uint)Marshal.SizeOf(shellFileInfo),
            SHGFI_ICON | SHGFI_SMALLICON);

        if (shellFileInfo.hIcon != IntPtr.Zero)
        {
          BitmapSource icon = Imaging.CreateBitmapSourceFromHIcon(
              shellFileInfo.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
          DestroyIcon(shellFileInfo.hIcon);
          return icon;
        }
      }
      catch { }
      return null;
    }

    private void BtnUp_Click(object sender, RoutedEventArgs e)
    {
      if (_currentPath == ComputerRootPath)
        return;   // Computer root is the top level of navigation

      // GetParent returns null at a drive root, e.g. "C:\", which sends Up to the drive listing.
      string parentPath = Directory.GetParent(_currentPath)?.FullName;
      Navigate(parentPath ?? ComputerRootPath); // Drive root goes up to the Computer root
    }

    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
      if (_history.Count == 0)
        return;

      // The flag is reset right after Navigate; if Navigate throws, it stays set and later
      // navigations stop recording history.
      _isNavigatingBack = true;
      Navigate(_history.Pop());
      _isNavigatingBack = false;
    }

    /// <summary>
    /// Shows the display path and sets the initial focus: the first folder in the list,
    /// else the Up button, else the path box.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      UpdateDisplayPath();
      // The truncated display path depends on the text box's actual width, so recompute
      // it whenever that width changes while the box is not being edited.
      tbxCurrentPath.SizeChanged += (s, ev) =>
      {
        if (!tbxCurrentPath.IsFocused)
          UpdateDisplayPath();
      };
      if (lvFolders.Items.Count > 0)
      {
        lvFolders.SelectedIndex = 0;
        lvFolders.Focus();
      }
      else if (btnUp.IsEnabled)
      {
        btnUp.Focus();  // No subfolders: focus the way back up
      }
      else
      {
        tbxCurrentPath.Focus(); // No entries and no parent: stay in the path field for manual navigation
      }
    }

    /// <summary>
    /// Enter activates the selected folder: a project folder opens the project,
    /// any other folder is navigated into.
    /// </summary>
    private void LvFolders_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.Return)
        return;

      var item = lvFolders.SelectedItem as FolderItem;
      if (item == null)
        return;

      e.Handled = true;
      if (item.IsProject)
        OpenSelectedProject(item);
      else
        Navigate(item.FullPath);
    }

    private void LvFolders_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      btnOpen.IsEnabled = (lvFolders.SelectedItem as FolderItem)?.IsProject == true;
    }

    private void FolderItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // A double-click fires after the first click's selection, so SelectedItem is the clicked
      // row.
      var item = lvFolders.SelectedItem as FolderItem;   // Selection already changed by the preceding single click
      if (item == null)
        return;

      if (item.IsProject)
        OpenSelectedProject(item);
      else
        Navigate(item.FullPath);        // Regular folders navigate, A4M projects open
    }

    private void BtnOpen_Click(object sender, RoutedEventArgs e)
    {
      // Guards against Open being reached through IsDefault with no project selected.
      if (!(lvFolders.SelectedItem is FolderItem item) || !item.IsProject)
        return;
      OpenSelectedProject(item);
    }

    private void OpenSelectedProject(FolderItem item)
    {
      ResultPath = item.FullPath;
      IsProjectSelected = true;
      DialogResult = true;
    }

    private void BtnSelect_Click(object sender, RoutedEventArgs e)
    {
      // In folder-select mode the result is the folder being viewed, not the list selection; at
      // the drive listing this is the empty string.
      ResultPath = _currentPath;
      DialogResult = true;
    }

    /// <summary>
    /// The path box reads like an address bar:
    /// - Unfocused: "...\ParentFolder\CurrentFolder" -- truncated from the left to fit.
    /// - Focused: the full raw path, selected, ready to retype or paste.
    /// - Enter: navigates to the typed path; an invalid path is ignored.
    /// </summary>
    private void TbxCurrentPath_GotFocus(object sender, RoutedEventArgs e)
    {
      // At the drive listing the box keeps "Computer" rather than showing the empty marker path.
      if (_currentPath == null || _currentPath == ComputerRootPath)
        return;

      tbxCurrentPath.Text = _currentPath;
      tbxCurrentPath.SelectAll();
    }

    private void TbxCurrentPath_LostFocus(object sender, RoutedEventArgs e)
    {
      UpdateDisplayPath();
    }

    private void TbxCurrentPath_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.Return)
        return;

      e.Handled = true; // Keep IsDefault (btnOpen/btnSelect) from also firing on Enter

      string typedPath = tbxCurrentPath.Text.Trim();
      Navigate(typedPath); // Navigate() already no-ops on an invalid path
      // Restores the elided display after a failed navigation, since the typed text would
      // otherwise remain.
      UpdateDisplayPath();
    }

    /// <summary>
    /// Shows "Computer" at the drive listing, otherwise the current path truncated
    /// to fit the box.
    /// </summary>
    private void UpdateDisplayPath()
    {
      tbxCurrentPath.Text = _currentPath == ComputerRootPath ? "Computer" : FormatDisplayPath(_currentPath);
    }

    /// <summary>
    /// Elides the middle of a long path as "C:\...\ParentFolder\CurrentFolder" — the
    /// current folder plus as much of its parent chain as fits. The current folder
    /// is always kept, even when it alone does not fit.
    /// </summary>
    private string FormatDisplayPath(string fullPath)
    {
      if (string.IsNullOrEmpty(fullPath))
        return fullPath;

      string root = Path.GetPathRoot(fullPath);
      if (string.IsNullOrEmpty(root))
        return fullPath;

      string[] segments = fullPath.Substring(root.Length)
          .Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

      if (segments.Length == 0)
        return fullPath;    // Drive root itself

      // 12 is a fixed allowance; if the box's padding or border change, the elision may clip or
      // stop early.
      double availableWidth = tbxCurrentPath.ActualWidth - 12;   // Allow for the box's padding and border
      // Before layout ActualWidth is 0, so the full path is shown and recomputed later by the
      // SizeChanged handler.
      if (availableWidth <= 0 || MeasureText(fullPath) <= availableWidth)
        return fullPath;    // Width not yet known, or already fits as-is

      string rootTrimmed = root.TrimEnd('\\');
      string tail = segments[segments.Length - 1];    // Current folder minimum
      // Parents are added right to left while the result still fits. Example: "C:\A\B\C" too wide
      // gives "C:\...\C", then "C:\...\B\C" if that fits.
      for (int i = segments.Length - 2; i >= 0; i--)
      {
        string candidateTail = segments[i] + "\\" + tail;
        string candidate = rootTrimmed + "\\...\\" + candidateTail;
        if (MeasureText(candidate) > availableWidth)
          break;    // This segment would overflow — keep the previous tail
        tail = candidateTail;
      }
      return rootTrimmed + "\\...\\" + tail;
    }

    /// <summary>
    /// Actual rendered width of <paramref name="text"/> in the box's own font, via
    /// a FormattedText at the box's current font size.
    /// </summary>
    private double MeasureText(string text)
    {
      FormattedText ft = new FormattedText(
          text,
          CultureInfo.CurrentCulture,
          FlowDirection.LeftToRight,
          new Typeface(tbxCurrentPath.FontFamily, tbxCurrentPath.FontStyle, tbxCurrentPath.FontWeight, tbxCurrentPath.FontStretch),
          tbxCurrentPath.FontSize,
          Brushes.Black,
          VisualTreeHelper.GetDpi(this).PixelsPerDip);
      // PixelsPerDip keeps the width in device-independent units matching ActualWidth at any
      // screen scaling.
      return ft.Width;
    }
  }
}
