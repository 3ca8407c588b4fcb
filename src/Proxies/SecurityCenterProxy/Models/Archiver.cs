/*
 * Archiver role model that is tagged with the archiver role type id.
 */
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Attributes;

// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	/// <summary>
	/// The attribute takes the string constant because attribute arguments must be compile-time
	/// constants and a Guid cannot be one.
	/// </summary>
	[RoleId(RoleTypeIds.ArchiverId)]
	public class Archiver : Role
	{
		public bool IsVideoWatermarking { get; set; }
	}

}
