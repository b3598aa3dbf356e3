/*
 * Turns one A4MCommand into a JSON string for writing to a console's standard input.
 */
using SyviZa.Model;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace SyviZa.Tools.Json
{
  internal class NetJsonWriter
  {
    private A4MCommand _command;

    public NetJsonWriter(A4MCommand command)
    {
      _command = command;
    }

    public string BuildJson()
    {
      MemoryStream stream = new MemoryStream();
      // The serializer uses the runtime type, so members of a subclass such as
      // A4MCommandCheckAppUpdate are written too.
      DataContractJsonSerializer wrappedObjectSerializer = new DataContractJsonSerializer(_command.GetType());
      wrappedObjectSerializer.WriteObject(stream, _command);
      byte[] bytes = stream.ToArray();
      stream.Close();
      // Decodes the bytes as UTF-8, which is the encoding the serializer writes by default.
      return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
    }
  }
}
