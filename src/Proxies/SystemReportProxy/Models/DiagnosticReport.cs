/*
 * Wraps a list of DiagnosticEntry items, and the list is null until it is assigned.
 */
using System.Collections.Generic;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class DiagnosticReport
    {
        public List<DiagnosticEntry> DiagnosticEntries { get; set; }
    }
}
