/*
 * Options for the system report proxy, adding nothing to OnlineProxyOptions.
 */
using TelroTo.Modules.Core.Proxies.OnlineServiceProxies;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy
{
    public class SystemReportProxyOptions : OnlineProxyOptions
    {
    }
}
