/*
 * Plain data holder with a single version string.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class SystemInfo
    {
        public string SecurityCenterVersion { get; set; }
    }
}
