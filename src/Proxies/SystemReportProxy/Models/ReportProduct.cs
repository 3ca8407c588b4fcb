/*
 * Plain data holder for a product name and version, both as strings.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class ReportProduct
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
