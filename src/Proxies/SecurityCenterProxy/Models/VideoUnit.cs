/*
 * Video unit that presets its entity type and adds connection options, addresses, its web page,
 * driver configuration and password details.
 */
using System;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Attributes;

// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class VideoUnit : Unit
	{
		public VideoUnit()
		{
			// Set in the constructor so every new instance starts typed, though the setter can
			// still change it.
			EntityType = EntityType.VideoUnits;
		}

		/// <summary>
		/// These flags are nullable, so null means the value is unknown rather than false.
		/// </summary>
		public bool? SupportsFirmwareUpgrade { get; set; }
		public bool? SupportsSSL { get; set; }
		public bool? Dhcp { get; set; }
		public bool? SecureConnection { get; set; }
		public bool? UseDefaultCredentials { get; set; }
		public String ConnectionAddress { get; set; }
		public String HostName { get; set; }
		public string WebPage { get; set; }
		/// <summary>
		/// Null until it is assigned.
		/// </summary>
		public SpecificConfig Config { get; set; }
		public string LastPasswordChange { get; set; }
		public string PasswordStrength { get; set; }
	}

}
