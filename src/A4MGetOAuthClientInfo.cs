/*
 * Command carrying one serialized provider name to look up OAuth client settings.
 */
using System.Runtime.Serialization;

namespace SyviZa
{
	[DataContract]
	public class A4MGetOAuthClientInfo : A4MCommand
	{
		[DataMember]
		public string Provider;

		public A4MGetOAuthClientInfo() {}
	}
}
