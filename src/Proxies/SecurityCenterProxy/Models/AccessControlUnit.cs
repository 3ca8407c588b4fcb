/*
 * Unit subtype that adds no members of its own.
 */
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class AccessControlUnit : Unit
	{

	}

}
