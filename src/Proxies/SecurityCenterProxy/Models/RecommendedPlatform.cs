// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{
	/// <summary>
	/// Mirrors RecommendedFirmware but has platform versions in place of firmware versions and no
	/// driver fields.
	/// </summary>
	public class RecommendedPlatform
	{
		public EntityType EntityType { get; set; }
		public string Manufacturer { get; set; }
		public string ModelName { get; set; }
		public string OriginalPlatformVersion { get; set; }
		public string PlatformVersion { get; set; }
		public RecFirmwareStatus Status { get; set; }
		public string StatusText { get; set; }
		public string FallbackText { get; set; }
		/// <summary>
		/// Null when there is no package id.
		/// </summary>
		public int? GpackId { get; set; }
		public int UpdateFlags { get; set; }
	}

}
