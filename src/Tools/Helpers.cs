using SyviZa.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;


namespace SyviZa.Tools
{
  ///<summary>
  /// A variety of helper methods used within the editor.
  /// </summary>
  public static class Helpers
  {
    /// <summary>
    /// Opens the parent Folder of the file in the Windows Explorer, while highlighting the file if from a file explorer
    /// If it is a folder pop-up it opens it.
    /// </summary>
    /// <param name="path"></param>
    /// <param name="locate"></param>
    public static void LocateInExplorer(string path, bool locate = true)
    {
      // A folder opens with itself selected in its parent when locate is true, or is opened
      // directly otherwise. A file is always shown selected. GetAttributes throws for a missing
      // path.
      try
      {
        if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
        {
          if (Directory.Exists(path))
          {
            var arg = locate ? $"/select, \"{path}\"" : path;
            Process.Start("explorer.exe", arg);
          }
        }
        else
        {
          if (File.Exists(path))
          {
            var arg = $"/select, \"{path}\"";
            Process.Start("explorer.exe", arg);
          }
        }
      }
      catch (Exception e)
      {
        throw e;
      }
    }





    /// <summary>
    /// This void is needed because Path.GetRelativePath() is not supported by .Net 4.8.
    /// </summary>
    /// <param name="rootPath"></param>
    /// <param name="folderPath"></param>
    /// <returns>The path obtained by substracting the rootPath to the folderPath</returns>
    public static string GetRelativePath(string rootPath, string folderPath, bool removeLastDirectorySeparatorChar = false)
    {
      // Both paths need a trailing separator so that Uri treats them as folders. Example: C:\a and
      // C:\a\b c give "b c\", with the %20 escaping undone. Equal paths give "".
      if (rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
        rootPath += Path.DirectorySeparatorChar;

      Uri folder = new Uri(rootPath);

      if (folderPath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
        folderPath += Path.DirectorySeparatorChar;

      Uri file = new Uri(folderPath);

      string relativeUri = Uri.UnescapeDataString(folder.MakeRelativeUri(file).ToString().Replace('/', Path.DirectorySeparatorChar));

      if (removeLastDirectorySeparatorChar)
      {
        if (relativeUri.EndsWith(Path.DirectorySeparatorChar.ToString()))
          relativeUri = relativeUri.Substring(0, relativeUri.Length - 1);
      }

      return relativeUri;
    }


    /// <summary>
    /// With the default size, 7 gives "007". Values of 1000 and above are never padded.
    /// </summary>
    public static string PadLeftIndex(this int i, int paddingSize = 3)
    {
      if (i >= 1000)
        return i.ToString();
      else
        return (i.ToString().PadLeft(paddingSize, '0'));
    }





    /// <summary>
    /// Makes a deep copy of a dictionary whose values implement ICloneable.
    /// </summary>
    /// <param name="original">The original dictionary where values are instances of ICloneable.</param>
    /// <returns>A deep copy of the dictionary with cloned values.</returns>
    public static Dictionary<TKey, TValue> DeepCloneDictionary<TKey, TValue>(Dictionary<TKey, TValue> original) where TValue : ICloneable
    {
      // Create a new dictionary with the same initial capacity as the original
      var clone = new Dictionary<TKey, TValue>(original.Count, original.Comparer);

      // Iterate over each key-value pair in the original dictionary
      foreach (var kvp in original)
      {
        // Add a new entry to the cloned dictionary where the value is a clone of the original value
        clone.Add(kvp.Key, (TValue)kvp.Value.Clone());
      }

      // Return the deeply cloned dictionary
      return clone;
    }


    /// <summary>
    /// Leading zero units are left out, and every unit after the first is two digits. Example: 1
    /// day, 5 minutes and 3 seconds gives "1d 00h 05m 03s ". The trailing space is kept,
    /// milliseconds are dropped, and zero or negative spans give "0s ".
    /// </summary>
    public static string ConvertTimeSpanToString(TimeSpan timeSpan)
    {
      string sTimeSpan = "";
      bool dayUsed = false;
      bool hourUsed = false;
      bool minuteUsed = false;

      if (timeSpan.Days > 0)
      {
        dayUsed = true;
        sTimeSpan += timeSpan.Days.ToString() + "d ";
      }

      if (timeSpan.Hours > 0)
      {
        hourUsed = true;

        if (timeSpan.Hours > 9)
          sTimeSpan += timeSpan.Hours.ToString() + "h ";
        else if (dayUsed)
          sTimeSpan += "0" + timeSpan.Hours.ToString() + "h ";
        else
          sTimeSpan += timeSpan.Hours.ToString() + "h ";
      }
      else if (dayUsed)
        sTimeSpan += "00h ";

      if (timeSpan.Minutes > 0)
      {
        minuteUsed = true;

        if (timeSpan.Minutes > 9)
          sTimeSpan += timeSpan.Minutes.ToString() + "m ";
        else if (dayUsed | hourUsed)
          sTimeSpan += "0" + timeSpan.Minutes.ToString() + "m ";
        else
          sTimeSpan += timeSpan.Minutes.ToString() + "m ";
      }
      else if (dayUsed | hourUsed)
        sTimeSpan += "00m ";

      if (timeSpan.Seconds > 0)
      {
        if (timeSpan.Seconds > 9)
          sTimeSpan += timeSpan.Seconds.ToString() + "s ";
        else if (dayUsed | hourUsed | minuteUsed)
          sTimeSpan += "0" + timeSpan.Seconds.ToString() + "s ";
        else
          sTimeSpan += timeSpan.Seconds.ToString() + "s ";
      }
      else if (dayUsed | hourUsed | minuteUsed)
        sTimeSpan += "00s ";
      else
        sTimeSpan += "0s ";

      return sTimeSpan;
    }


    /// <summary>shortens a pathname by removing components and replacing them with an
    /// ellipsis (three elipses if found in the path, or \…\ if added) until the 
    /// desired length is achieved.</summary>
    /// <param name="pathname">the path to shorten</param>
    /// <param name="maxLength">the maximum length required</param>
    /// <returns>a shortened pathname</returns>
    public static string ShortenPathname(string pathname, int maxLength)
    {
      if (pathname.Length <= maxLength)
      {
        //is already short enough.
        return pathname;
      }

      // attempt to shorten the leftmost part of the path (least useful bit)
      string sRoot = Path.GetPathRoot(pathname);
      // A root longer than 3 characters, such as a UNC share, has no trailing separator, so one is
      // added. "C:\" already has one.
      if (sRoot.Length > 3)
        sRoot += Path.DirectorySeparatorChar;

      //get path components
      string[] sParts = pathname.Substring(sRoot.Length)
          .Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
      int iLast = sParts.GetLength(0) - 1;
      // A single component longer than 5 characters is cut to its first maxLength - 3 characters
      // plus an ellipsis character, or to 3 characters when the root leaves no room. Names of 5
      // characters or fewer are returned whole, even if still too long.
      if (sParts.GetLength(0) == 1)
      {
        //has no directory portions.  We can do only so much
        if (sParts[0].Length > 5)
        {
          if (sRoot.Length + 6 >= maxLength)
          {
            return sRoot + sParts[0].Substring(0, 3) + "\x2026";
          }
          else
            return pathname.Substring(0, maxLength - 3) + "\x2026";
        }
      }
      else
      {
        //must be at least 3 parts
        int iFill;
        // When even the file name does not fit, all folders collapse into one ellipsis and the
        // file name may be cut as well.
        if (sRoot.Length + 4 + sParts[iLast].Length > maxLength)
        {
          // even the filename shortened is too big..
          sRoot += "\x2026\\";
          iFill = sParts[iLast].Length;
          if (iFill < 6)
          {
            //too small to bother abbreviating
            return sRoot + sParts[iLast];
          }
          if (sRoot.Length + 6 >= maxLength)
          {
            iFill = 3;
          }
          else
          {
            iFill = maxLength - sRoot.Length - 3;
          }
          return sRoot + sParts[iLast].Substring(0, iFill) + "\x2026";
        }
        else if (sParts.GetLength(0) == 2)
        {
          return sRoot + "\x2026\\" + sParts[1];
        }
        else
        {
          // The longest folder component is replaced first. Its neighbours are then removed
          // alternately, left and right, until the estimated length fits or nothing remains on
          // either side. The result can still exceed maxLength.
          int iPos = 0;
          int I = 0;
          for (int i = 0; i < iLast; ++i)
          {
            if (sParts[i].Length > iPos)
            {
              I = i;
              iPos = sParts[i].Length;
            }
          }

          int iCur = pathname.Length - iPos + 3;
          int iCur2 = I + 1;
          while (iCur > maxLength)
          {
            if (I > 0)
              iCur -= (sParts[--I].Length - 1);
            if (iCur <= maxLength)
              break;
            if (iCur2 < iLast)
              iCur -= (sParts[++iCur2].Length - 1);
            if (I == 0 & iCur2 == iLast)
              break;
          }

          for (int i = 0; i < I; ++i)
            sRoot += sParts[i] + "\\";
          sRoot += "\x2026\\";
          for (int i = iCur2; i < iLast; ++i)
            sRoot += sParts[i] + "\\";
          return sRoot + sParts[iLast];
        }
      }
      return pathname;
    }




    /// <summary>
    /// Returns true if the file has an UTF-8 BOM (has BOM)
    /// </summary>
    /// <param name="filePath">Path to the file</param>
    /// <returns></returns>
    public static bool HasBom(string filePath)
    {
      // Reads up to three bytes. A shorter file leaves zeros in the buffer and returns false. A
      // missing file throws.
      byte[] bomBuffer = new byte[3];
      using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
      {
        fileStream.Read(bomBuffer, 0, 3);
      }

      // Check if the first three bytes match the UTF-8 BOM
      if (bomBuffer[0] == 0xEF && bomBuffer[1] == 0xBB && bomBuffer[2] == 0xBF)
      {
        return true;
      }

      return false;
    }




    public static void OpenPdf(string pdfFilePath)
    {
      // UseShellExecute opens the file with the application associated with its extension.
      ProcessStartInfo psi = new ProcessStartInfo
      {
        FileName = pdfFilePath,
        UseShellExecute = true
      };

      Process.Start(psi);
    }


    public static void ShowKeyboardFocusVisual()
    {
    }
  }
}
