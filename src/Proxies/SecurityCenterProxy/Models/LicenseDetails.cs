/*
 * Holds a license status as plain text.
 */
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class LicenseDetails
	{
		public string Status { get; set; }
	}

}
