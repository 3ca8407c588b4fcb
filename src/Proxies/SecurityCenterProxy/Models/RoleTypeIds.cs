/*
 * Role type id constants and a static map from each parsed id to its RoleType value.
 */
using System;
using System.Collections.Generic;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Attributes;

namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{
	public class RoleTypeIds
	{

		/// <summary>
		/// The ids are kept as strings so they can appear in attribute arguments, such as RoleId on
		/// Archiver, which accept only compile-time constants.
		/// </summary>
		public const string AccessManagerId = "c04c211f-384b-4529-91f3-7129ffa100e0";
		public const string SharingManagerId = "be1ce618-e55e-45b7-8e42-499f0e88bcce";
		public const string ActiveDirectoryId = "6b9722d5-6ca8-4104-b2b6-a40dd46b7616";
		public const string DirectoryFailoverId = "2303fc88-ca03-4f3e-b8de-652d8b8a4b35";
		public const string AdfsId = "9b7c06f7-ed2e-46f1-b486-54feb38b5452";
		public const string FederationId = "fe3380c2-3c2c-4997-9eb1-143c8947a0fa";
		public const string HealthMonitoringId = "6adeaf49-2843-4695-9430-c20d2884c8cc";
		public const string IntrusionDetectionId = "e5158ced-6d26-4a60-b788-59fb1aec3c9d";
		public const string LicensePlateManagerId = "1cb17dad-049d-491d-8406-b1c9c2eeb395";
		public const string OmnicastId = "e4a1a403-299f-40b2-a8af-3ca1223c4837";
		public const string PluginId = "276ed751-bb08-4755-9a59-82b6d855d9ce";
		public const string PointOfSaleId = "0ffef791-2583-4c7e-8107-e0e6c741d7cc";
		public const string TaskAutomationId = "276496e6-e600-41f7-bbfe-ccdcda0b053a";
		public const string WebSdkId = "b1817f00-672b-4708-bf08-6a8e2e898cdf";
		public const string ZoneManagementId = "f7e2737f-c84c-46a3-93fb-29bd4dec60dc";
		public const string ArchiverId = "ff0090c3-0375-4dbb-b4e5-780dab5014ee";
		public const string AuxiliaryArchiverId = "f0ccf0cf-476e-41fd-8218-30cd4dffbc2a";
		public const string StreamManagementId = "c4dba4b9-8c5c-4b86-84a2-0394829a5a82";
		public const string MediaGatewayId = "cee443eb-47fd-453d-aaa8-08d0781c1e62";
		public const string PrivacyProtectorId = "8da59415-3552-45b5-abdf-9df0ed280886";
		public const string MapManagerRoleId = "5908fc43-64e9-439b-a35f-22611f7c2598";
		public const string WebApplicationId = "e817cce6-4375-4534-ad00-187ec0b5ff8e";
		public const string BwcManagerId = "87f13c8b-240a-485d-abc0-0826b8d0aad6";
		public const string UnitAssistantRoleId = "b31b061a-273a-45ed-bb8f-694b5a97a39a";
		public const string ReverseTunnelServerId = "abb13073-d718-4287-a640-323f0e31f787";
		public const string ReverseTunnelClientRoleId = "85714724-74cd-4a91-a7de-90a099939f67";
		public const string RestRoleId = "94477a58-8d8d-44a6-b5a7-52827bf38f23";
		public const string MobileRoleId = "4f836034-5133-4e28-9ea5-38261d842435";

		/// <summary>
		/// The map is built once, on first use of the type. If Guid.Parse fails on a constant or
		/// two constants share a value, the initializer throws and the type fails to initialize, so
		/// any new id must be unique and well formed. All 28 constants above appear here exactly
		/// once. The indexer throws KeyNotFoundException for an unknown Guid, so use TryGetValue
		/// when the id comes from outside.
		/// </summary>
		public static readonly IDictionary<Guid, RoleType> RoleTypeByRoleId =
			new Dictionary<Guid, RoleType>
			{
				{ Guid.Parse(AccessManagerId), RoleType.AccessManager },
				{ Guid.Parse(SharingManagerId), RoleType.SharingManager },
				{ Guid.Parse(ActiveDirectoryId), RoleType.ActiveDirectory },
				{ Guid.Parse(DirectoryFailoverId), RoleType.DirectoryFailover },
				{ Guid.Parse(AdfsId), RoleType.Adfs },
				{ Guid.Parse(FederationId), RoleType.Federation },
				{ Guid.Parse(HealthMonitoringId), RoleType.HealthMonitoring },
				{ Guid.Parse(IntrusionDetectionId), RoleType.IntrusionDetection },
				{ Guid.Parse(LicensePlateManagerId), RoleType.LicensePlateManager },
				{ Guid.Parse(OmnicastId), RoleType.Omnicast },
				{ Guid.Parse(PluginId), RoleType.Plugin },
				{ Guid.Parse(PointOfSaleId), RoleType.PointOfSale },
				{ Guid.Parse(TaskAutomationId), RoleType.TaskAutomation },
				{ Guid.Parse(WebSdkId), RoleType.WebSdk },
				{ Guid.Parse(ZoneManagementId), RoleType.ZoneManagement },
				{ Guid.Parse(ArchiverId), RoleType.Archiver },
				{ Guid.Parse(AuxiliaryArchiverId), RoleType.AuxiliaryArchiver },
				{ Guid.Parse(StreamManagementId), RoleType.StreamManagement },
				{ Guid.Parse(MediaGatewayId), RoleType.MediaGateway },
				{ Guid.Parse(PrivacyProtectorId), RoleType.PrivacyProtector },
				{ Guid.Parse(MapManagerRoleId), RoleType.MapManagerRole },
				{ Guid.Parse(WebApplicationId), RoleType.WebApplication },
				{ Guid.Parse(BwcManagerId), RoleType.BwcManager },
				{ Guid.Parse(UnitAssistantRoleId), RoleType.UnitAssistantRole },
				{ Guid.Parse(ReverseTunnelServerId), RoleType.ReverseTunnelServer },
				{ Guid.Parse(ReverseTunnelClientRoleId), RoleType.ReverseTunnelClientRole },
				{ Guid.Parse(RestRoleId), RoleType.RestRole },
				{ Guid.Parse(MobileRoleId), RoleType.MobileRole }
			};

	}

}
