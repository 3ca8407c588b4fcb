/*
 * Here Latest = 0 and Unknown = 4, so a numeric cast from the other RecFirmwareStatus turns
 * Critical (4) into Unknown.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public enum RecFirmwareStatus
    {
        Latest = 0,
        Optional = 1,
        Recommended = 2,
        Critical = 3,
        Unknown = 4,
    }
}
