// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	/// <summary>
	/// Adds network, credential, vendor, version and location fields to Entity. It is the base of
	/// AccessControlUnit, InterfaceModule, LPRUnit, Patroller and VideoUnit.
	/// </summary>
	public class Unit : Entity
	{
		public string IPAddress { get; set; }
		public string PhysicalAddress { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		/// <summary>
		/// Timezone and TimeZoneId are two separate strings.
		/// </summary>
		public string Timezone { get; set; }
		public string Manufacturer { get; set; }
		public string Model { get; set; }
		public string FirmwareVersion { get; set; }
		public string PlatformVersion { get; set; }
		public bool CanReboot { get; set; }
		public bool IsPredefinedLocation { get; set; }
		/// <summary>
		/// Null when the unit has no position set.
		/// </summary>
		public double? Latitude { get; set; }
		public double? Longitude { get; set; }
		public string TimeZoneId { get; set; }
	}

}
