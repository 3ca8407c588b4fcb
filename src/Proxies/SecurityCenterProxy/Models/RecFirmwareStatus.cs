/*
 * Firmware recommendation levels from Unknown = 0 to Custom = 5.
 */
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{
    public enum RecFirmwareStatus
    {
        Unknown = 0,
        Latest = 1,
        Optional = 2,
        Recommended = 3,
        Critical = 4,
        Custom = 5
    }
}
