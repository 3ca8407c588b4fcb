/*
 * One log record holding the source module, a severity, a message, an inner message and exception
 * text as a string.
 */
using TelroTo.Common;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class GusLog
    {
        /// <summary>
        /// The global:: qualifier starts the lookup at the root. Inside this namespace a bare
        /// Modules would find the TelroTo.Modules namespace before the TelroTo.Common.Modules type.
        /// </summary>
        public global::TelroTo.Common.Modules ModuleId { get; set; }

        public LogSeverityLevel Level { get; set; }

        public string Message { get; set; }

        public string InnerMessage { get; set; }

        public string Exception { get; set; }
    }
}
