/*
 * Command with serialized Type and Drive strings for a hardware-signature request.
 */
using System.Runtime.Serialization;

namespace SyviZa
{
	[DataContract]
	public class A4MCommandGetHardwareSig : A4MCommand
	{
		[DataMember]
		public string Type;
		[DataMember]
		public string Drive;
		
		public A4MCommandGetHardwareSig() {}
	}
}
