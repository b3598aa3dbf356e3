/*
 * Command carrying one serialized IMAP configuration string for a namespace request.
 */
using System.Runtime.Serialization;

namespace SyviZa
{
	[DataContract]
	public class A4MCommandGetNamespace : A4MCommand
	{
		[DataMember]
		public string ImapConfig;

		public A4MCommandGetNamespace() {}
	}
}
