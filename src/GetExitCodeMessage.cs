/*
 * Command carrying one integer exit code for requesting its message text.
 */
using System.Runtime.Serialization;

namespace SyviZa
{
	[DataContract]
	public class GetExitCodeMessage : A4MCommand
	{
		[DataMember]
		public int ExitCode;

		public GetExitCodeMessage() {}
	}
}
