/*
 * LPR unit that presets its entity type and adds extended info text.
 */
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{
	public class LPRUnit : Unit
	{
		public LPRUnit()
		{
			EntityType = EntityType.LprUnits;
		}

		public string ExtendedInfo { get; set; }
	}
}
