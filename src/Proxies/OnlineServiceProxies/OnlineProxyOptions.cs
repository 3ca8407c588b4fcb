/*
 * Extends ProxyOptions with a token string and a collection policy.
 */
using TelroTo.Common;

namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies
{
	public class OnlineProxyOptions : ProxyOptions
	{
		public string Token { get; set; }	
		
		public CollectionPolicy CollectionPolicy { get; set; }
	}
}
