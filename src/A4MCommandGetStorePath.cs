/*
 * Command with serialized Format and Location strings for a store-path request.
 */
using System.Runtime.Serialization;

namespace SyviZa
{
	[DataContract]
	public class A4MCommandGetStorePath : A4MCommand
	{
		[DataMember]
		public string Format;
		[DataMember]
		public string Location;

		public A4MCommandGetStorePath() {}
	}
}
