/*
 * Command with serialized start date, end date and source format strings; the dates stay strings,
 * so nothing here parses them.
 */
using System.Runtime.Serialization;

namespace SyviZa
{
	[DataContract]
	public class A4MGetDateRangeScript : A4MCommand
	{
		[DataMember]
		public string DateFrom;
		[DataMember]
		public string DateTo;
		[DataMember]
		public string SourceFormat;
		
		public A4MGetDateRangeScript() {}
	}
}
