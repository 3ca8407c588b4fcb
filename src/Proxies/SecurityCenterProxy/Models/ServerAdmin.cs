/*
 * Server admin data: an id, a language, the Security Center version and the license validation
 * key.
 */
using System;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class ServerAdmin
	{

		public Guid Id { get; set; }

		public string Language { get; set; }

		/// <summary>
		/// JsonProperty maps a differently named JSON key onto each of these two properties.
		/// </summary>
		[JsonProperty("LantedorServer_General_Version")]
		public string SecurityCenterVersion { get; set; }

		/// <summary>
		/// AuthenticationProvider reads this value on master instances to fill the validation key
		/// of a token request.
		/// </summary>
		[JsonProperty("Directory_License_ValidationKey")]
		public string ValidationKey { get; set; }

	}

}
