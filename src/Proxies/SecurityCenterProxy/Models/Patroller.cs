/*
 * Unit subtype whose constructor presets the Patrollers entity type.
 */
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{
	public class Patroller : Unit
	{
		public Patroller()
		{
			EntityType = EntityType.Patrollers;
		}
	}
}
