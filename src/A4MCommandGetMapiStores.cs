/*
 * Command carrying one serialized profile name for listing MAPI stores.
 */
using System.Runtime.Serialization;

namespace SyviZa
{
	[DataContract]
	public class A4MCommandGetMapiStores : A4MCommand
	{
		[DataMember]
		public string Profile;

		public A4MCommandGetMapiStores() {}
	}
}
