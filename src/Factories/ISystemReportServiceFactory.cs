/*
 * Creates the system report service used for log uploads, either with no arguments or from
 * supplied SystemReportServiceOptions.
 */
using TelroTo.Modules.Core.Proxies;
using TelroTo.Modules.Core.Proxies.Services;

namespace TelroTo.Modules.Core.Factories
{
    public interface ISystemReportServiceFactory
    {
        ISystemReportService GetSystemReportService();

        ISystemReportService GetSystemReportService(
            SystemReportServiceOptions systemReportOptions);
    }
}
