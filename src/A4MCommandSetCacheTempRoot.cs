/*
 * Command carrying serialized cache and temp folder path strings for setting those two roots.
 */
using System.Runtime.Serialization;
using Microsoft.Win32;

namespace SyviZa
{
	[DataContract]
	public class A4MCommandSetCacheTempRoot : A4MCommand
	{
		[DataMember]
		public string CacheFolder;
		[DataMember]
		public string TempFolder;

		public A4MCommandSetCacheTempRoot() {}

	}
}
