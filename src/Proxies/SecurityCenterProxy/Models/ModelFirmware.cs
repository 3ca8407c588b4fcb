/*
 * Model and firmware of a device, along with its driver name and driver Guids.
 */
using System;

// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class ModelFirmware
	{
		public EntityType EntityType { get; set; }
		public string Manufacturer { get; set; }
		public string ModelName { get; set; }
		public string FirmwareVersion { get; set; }
		public string DriverName { get; set; }
		/// <summary>
		/// Nullable, unlike the matching non-nullable Guids in SpecificConfig.
		/// </summary>
		public Guid? DriverGuid { get; set; }
		public Guid? HostedDriverGuid { get; set; }
	}

}
