/*
 * Holds process-wide values in static members: a string dictionary that is created on first read,
 * and three executable path strings.
 */
using System.Collections.Generic;

namespace SyviZa.Singletons
{
  public sealed class DataStore
  {
    static Dictionary<string, string> _Information;

    private DataStore()
    {
    }

    /// <summary>
    /// This instance is never handed out; every member is static.
    /// </summary>
    private static readonly DataStore instance = new DataStore();

    public static Dictionary<string, string> Information
    {
      get
      {
        if (_Information == null)
        {
          _Information = new Dictionary<string, string>();
        }
        return _Information;
      }
      // Assigning null makes the next read create a new empty dictionary.
      set
      {
        _Information = value;
      }
    }

    public static string ExeDir { get; set; }

    public static string ExeFile { get; set; }

    public static string ExePath { get; set; }
  }
}
