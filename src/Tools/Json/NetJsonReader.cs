/*
 * Parses a JSON string into an object of the same runtime type as the object passed in, using
 * DataContractJsonSerializer.
 */
using SyviZa.Model;
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace SyviZa.Tools.Json
{
  internal class NetJsonReader
  {
    /// <summary>
    /// Returns false on a parse error and leaves o unchanged, so callers that ignore the result
    /// keep their empty default object. A null json or a null o throws before the try.
    /// </summary>
    public static bool ReadObject(string json, ref object o)
    {
      bool success = true;

      MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes (json));
      DataContractJsonSerializer p = new DataContractJsonSerializer(o.GetType());
      try
      {
        // The parameter is untyped; callers cast the result back with "as".
        o = p.ReadObject(ms);
      }
      catch (Exception)
      {
        success = false;
      }
      finally
      {
        ms.Close();
      }
      return success;
    }
  }
}
