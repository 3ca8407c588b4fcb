/*
 * Lists diagnostic outcomes from None = 0 to Inconclusive = 4.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public enum DiagnosticType
    {
        None = 0,
        Success = 1,
        Error = 2,
        Warning = 3,
        Inconclusive = 4
    }
}
