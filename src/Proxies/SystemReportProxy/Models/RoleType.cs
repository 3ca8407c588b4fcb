/*
 * Lists server role kinds with None = 0 and the others from AccessManager = 1 to MobileRole = 28,
 * one above the values of the other RoleType. A numeric cast from that enum lands one role early,
 * so Archiver = 15 there reads as ZoneManagement here.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public enum RoleType
    {
        None = 0,
        AccessManager = 1,
        SharingManager = 2,
        ActiveDirectory = 3,
        DirectoryFailover = 4,
        Adfs = 5,
        Federation = 6,
        HealthMonitoring = 7,
        IntrusionDetection = 8,
        LicensePlateManager = 9,
        Omnicast = 10,
        Plugin = 11,
        PointOfSale = 12,
        TaskAutomation = 13,
        WebSdk = 14,
        ZoneManagement = 15,
        Archiver = 16,
        AuxiliaryArchiver = 17,
        StreamManagement = 18,
        MediaGateway = 19,
        PrivacyProtector = 20,
        MapManagerRole = 21,
        WebApplication = 22,
        BwcManager = 23,
        UnitAssistantRole = 24,
        ReverseTunnelServer = 25,
        ReverseTunnelClientRole = 26,
        RestRole = 27,
        MobileRole = 28
    }
}
