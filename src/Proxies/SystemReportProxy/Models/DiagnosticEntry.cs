/*
 * One diagnostic record: Type and Code are plain ints whose values this class never checks,
 * followed by text fields and a timestamp.
 */
using System;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class DiagnosticEntry
    {
        public int Type { get; set; }

        public int Code { get; set; }

        public string Message { get; set; }

        public string Context { get; set; }

        public string Details { get; set; }

        /// <summary>
        /// DateTime is not nullable, so an entry whose time was never set holds DateTime.MinValue.
        /// </summary>
        public DateTime Timestamp { get; set; }
    }
}
