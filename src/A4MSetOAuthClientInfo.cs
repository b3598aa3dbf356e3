/*
 * Command carrying a full set of OAuth client settings for one provider: an enabled flag, access
 * type, tenant and client IDs, client secret, redirect URL and user agent.
 */
using System.Runtime.Serialization;

namespace SyviZa
{
	[DataContract]
	public class A4MSetOAuthClientInfo : A4MCommand
	{
		[DataMember]
		public bool Enabled;
		[DataMember]
		public string Provider;
		[DataMember]
		public string AccessType;
		[DataMember]
		public string TenantID;
		[DataMember]
		public string ClientID;
		[DataMember]
		public string ClientSecret;
		[DataMember]
		public string RedirectUrl;
		[DataMember]
		public string UserAgent;
		
		public A4MSetOAuthClientInfo() {}
	}
}
