/*
 * Driver name and driver Guids for a unit's specific configuration.
 */
using System;

namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class SpecificConfig
	{
		public string DriverName { get; set; }
		public Guid DriverGuid { get; set; }
		public Guid HostedDriverGuid { get; set; }
	}

}
