/*
 * Plain data holder for one memory module; its speed can be absent.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models.Hardware
{
    public class PhysicalMemory
    {
        public long Size { get; set; }
        public int? Speed { get; set; }
    }
}
