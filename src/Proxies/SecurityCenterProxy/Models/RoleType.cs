/*
 * Lists server role kinds numbered from AccessManager = 0 to MobileRole = 27. The
 * SystemReportProxy RoleType has the same names moved up by one, with None = 0, so values must be
 * matched by name, not by number. For example, Archiver = 16 there would read as AuxiliaryArchiver
 * here.
 */
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{
    public enum RoleType
    {
        AccessManager = 0,
        SharingManager = 1,
        ActiveDirectory = 2,
        DirectoryFailover = 3,
        Adfs = 4,
        Federation = 5,
        HealthMonitoring = 6,
        IntrusionDetection = 7,
        LicensePlateManager = 8,
        Omnicast = 9,
        Plugin = 10,
        PointOfSale = 11,
        TaskAutomation = 12,
        WebSdk = 13,
        ZoneManagement = 14,
        Archiver = 15,
        AuxiliaryArchiver = 16,
        StreamManagement = 17,
        MediaGateway = 18,
        PrivacyProtector = 19,
        MapManagerRole = 20,
        WebApplication = 21,
        BwcManager = 22,
        UnitAssistantRole = 23,
        ReverseTunnelServer = 24,
        ReverseTunnelClientRole = 25,
        RestRole = 26,
        MobileRole = 27,
    }
}
