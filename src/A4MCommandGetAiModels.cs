/*
 * Command type for getting AI models; it declares no members of its own.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace SyviZa
{
	[DataContract]
	public class A4MCommandGetAiModels : A4MCommand
	{
		public A4MCommandGetAiModels() {}
	}
}
