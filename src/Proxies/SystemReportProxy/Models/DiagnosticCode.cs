/*
 * Lists diagnostic codes whose values group related checks by leading digit: 2xxxxx disk space,
 * 3xxxxx update checks and endpoints, 4xxxxx system reports, 5xxxxx firmware recommendations,
 * 6xxxxx password and licensing. None is 0.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public enum DiagnosticCode
    {
        None = 0,
        DiskSpace = 200001,
        UpdatesCheck = 300001,
        UpdateServiceEndpoint = 300002,
        DownloadCenterEndpoint = 300003,
        InventoryReport = 400001,
        MachineReport = 400002,
        SystemReportEndpoint = 400003,
        SystemReportAuthentication = 400004,
        FirmwareRecommendations = 500001,
        FirmwareRecommendationsEndpoint = 500002,
        FirmwareRecommendationsAuthentication = 500003,
        RestPassword = 600001,
        LicenseActivation = 600002,
        LicenseRefresh = 600003
    }
}
