/*
 * Carries the inputs for checking an AI prompt as a serializable data contract derived from
 * A4MCommand: prompt type, model, prompt text, values and a token limit, plus optional key and
 * provider location fields.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace SyviZa
{
	[DataContract]
	public class A4MCommandCheckAiPrompt : A4MCommand
	{
		[DataMember]
		public string PromptType;
		/// <summary>
		/// Members marked EmitDefaultValue = false are left out of the serialized output while they
		/// are null.
		/// </summary>
		[DataMember (EmitDefaultValue = false)]
		public string ApiKey = null;
		[DataMember]
		public string Model;
		[DataMember]
		public string Prompt;
		[DataMember]
		public string Values;
		[DataMember]
		public int MaxTokens;
		[DataMember (EmitDefaultValue = false)]
		public string Endpoint = null;
		[DataMember (EmitDefaultValue = false)]
		public string Region = null;
		[DataMember (EmitDefaultValue = false)]
		public string ProjectID = null;
		[DataMember (EmitDefaultValue = false)]
		public string ResourceName = null;
		[DataMember (EmitDefaultValue = false)]
		public string DeploymentName = null;
		
		public A4MCommandCheckAiPrompt() {}
	}
}
