using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using SyviZa.ViewModel;

namespace SyviZa.Tools
{
  /// <summary>
  /// Checks on text typed or pasted by the user, and on the folders the program writes to.
  /// </summary>
  public static class Validator
  {
    public enum AccessResult
    {
      Success,
      NotFound,
      Denied
    }

    public static bool IsValidEmailAddress(string text)
    {
      return text != null && Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    /// <summary>
    /// Digits only. "0" passes too, since the callers check each typed character.
    /// </summary>
    public static bool IsPositiveInteger(string text)
    {
      return IsIntegerOrAdditionalChars(text, "");
    }

    /// <summary>
    /// Every character is a digit or one of extraChars; an empty text fails.
    /// </summary>
    public static bool IsIntegerOrAdditionalChars(string text, string extraChars)
    {
      if (string.IsNullOrEmpty(text))
        return false;

      foreach (char c in text)
      {
        if ((c < '0' || c > '9') && extraChars.IndexOf(c) < 0)
          return false;
      }
      return true;
    }

    /// <summary>
    /// For PreviewKeyDown of a numeric box. The typed characters are filtered by
    /// PreviewTextInput, which a text box does not raise for the space bar, so Space is the key
    /// refused here. Editing, navigation and shortcut keys pass.
    /// </summary>
    public static bool IsCompatibleWithNumericKey(System.Windows.Input.Key key)
    {
      return key != System.Windows.Input.Key.Space;
    }

    /// <summary>
    /// The date must match one of the formats exactly. An empty date is valid only when
    /// allowEmpty is true (no date set).
    /// </summary>
    public static bool IsValidDate(string date, string[] formats, bool allowEmpty)
    {
      if (string.IsNullOrWhiteSpace(date))
        return allowEmpty;

      return DateTime.TryParseExact(date, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
    }

    /// <summary>
    /// A full Windows path: a drive and a backslash ("C:\Mail") or a share ("\\server\share\Mail"),
    /// with none of the characters Windows forbids in a path. With mustExist, the file or folder
    /// must also exist.
    /// </summary>
    public static bool IsValidFullPath(string path, bool mustExist = false)
    {
      if (path == null || !Regex.IsMatch(path, @"^(?:[A-Za-z]:\\[^/:*?""<>|\x00-\x1f]*|\\\\[^\\/:*?""<>|\x00-\x1f]+\\[^\\/:*?""<>|\x00-\x1f]+(?:\\[^/:*?""<>|\x00-\x1f]*)?)$"))
        return false;

      return !mustExist || File.Exists(path) || Directory.Exists(path);
    }

    /// <summary>
    /// Success when the folder exists and its content can be listed.
    /// </summary>
    public static AccessResult CheckIfDirectoryIsAccessible(string path)
    {
      try
      {
        if (!Directory.Exists(path))
          return AccessResult.NotFound;

        using (var entries = Directory.EnumerateFileSystemEntries(path).GetEnumerator())
          entries.MoveNext();
        return AccessResult.Success;
      }
      catch (Exception)
      {
        return AccessResult.Denied;
      }
    }

    /// <summary>
    /// Success when the folder is accessible and a file can be created in it (the test file is
    /// deleted on close).
    /// </summary>
    public static AccessResult CheckIfDirectoryIsWritable(string path)
    {
      var result = CheckIfDirectoryIsAccessible(path);
      if (result != AccessResult.Success)
        return result;

      try
      {
        using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) { }
        return AccessResult.Success;
      }
      catch (Exception)
      {
        return AccessResult.Denied;
      }
    }

    /// <summary>
    /// None when the folder can be listed and written to. Otherwise the first failure: a path
    /// that is not a full path, a drive (or share) that cannot be reached, a folder that is
    /// missing or cannot be listed, or a folder that cannot be written to.
    /// </summary>
    public static DirectoryError CheckIfDirectoryIsFullyAccessible(string path)
    {
      string root;
      try
      {
        if (string.IsNullOrWhiteSpace(path) || !Path.IsPathRooted(path))
          return DirectoryError.Invalid;
        root = Path.GetPathRoot(Path.GetFullPath(path));
      }
      catch (Exception)
      {
        return DirectoryError.Invalid;
      }

      if (!Directory.Exists(root))
        return DirectoryError.DriveInaccessible;

      if (CheckIfDirectoryIsAccessible(path) != AccessResult.Success)
        return DirectoryError.Inaccessible;

      if (CheckIfDirectoryIsWritable(path) != AccessResult.Success)
        return DirectoryError.Unwritable;

      return DirectoryError.None;
    }
  }
}
