/*
 * Plain data holder for one disk drive: a name and a size.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models.Hardware
{
    public class DiskDrive
    {
        public string Name { get; set; }
        public long Size { get; set; }
    }
}
