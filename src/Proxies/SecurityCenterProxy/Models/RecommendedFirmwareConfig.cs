/*
 * Wraps one configuration string.
 */
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class RecommendedFirmwareConfig
	{
		public string Config { get; set; }
	}

}
