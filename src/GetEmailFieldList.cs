/*
 * Command carrying one serialized format string for requesting a list of email fields.
 */
using System.Runtime.Serialization;

namespace SyviZa
{
	[DataContract]
	public class GetEmailFieldList : A4MCommand
	{
		[DataMember]
		public string Format;

		public GetEmailFieldList() {}
	}
}
