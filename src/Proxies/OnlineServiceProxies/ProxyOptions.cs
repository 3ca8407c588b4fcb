/*
 * Connection settings: the base and proxy addresses, an optional web proxy, and a language code
 * and timeout that have defaults.
 */
using System;
using TelroTo.Modules.Core.Proxies.OnlineServiceProxies.Models;

namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies
{
	public class ProxyOptions
	{
		public Uri BaseAddress { get; set; }

		public Uri ProxyBaseAddress { get; set; }

		/// <summary>
		/// Defaults apply until overwritten: "EN" and twenty minutes.
		/// </summary>
		public string LanguageCode { get; set; } = "EN";

		public WebProxy WebProxy { get; set; }

		public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(20);

	}

}
