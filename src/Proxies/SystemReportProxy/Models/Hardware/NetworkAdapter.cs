/*
 * Plain data holder for one network adapter: a name and its current speed.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models.Hardware
{
    public class NetworkAdapter
    {
        public string Name { get; set; }
        public long CurrentSpeed { get; set; }
    }
}
