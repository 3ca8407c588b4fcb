/*
 * Interface module unit that presets its entity type and adds hardware status flags and protocol
 * text.
 */
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Attributes;

// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{
	public class InterfaceModule : Unit
	{
		public InterfaceModule()
		{
			EntityType = EntityType.InterfaceModules;
		}

		/// <summary>
		/// Each flag is nullable, so null means the value was not reported.
		/// </summary>
		public bool? AcFail { get; set; }
		public bool? BatteryFail { get; set; }
		public string InterfaceType { get; set; }
		public string PhysicalName { get; set; }
		public string SecurityProtocol { get; set; }
		public bool? Tamper { get; set; }
	}

}
