/*
 * Command carrying one serialized file name for a file-encoding request.
 */
using System.Runtime.Serialization;

namespace SyviZa
{
	[DataContract]
	public class A4MCommandGetFileEncoding : A4MCommand
	{
		[DataMember]
		public string FileName;

		public A4MCommandGetFileEncoding() {}
	}
}
