/*
 * Declares a disposable service that accepts DiagnosticEntry records and returns either all of
 * them or only those of the given DiagnosticType values.
 */
using System;
using System.Collections.Generic;
using TelroTo.Common.Diagnostics;

namespace TelroTo.Modules.Core.Services
{
    public interface IDiagnosticService : IService, IDisposable
    {
        IEnumerable<DiagnosticEntry> GetDiagnostics();
        IEnumerable<DiagnosticEntry> GetDiagnosticsByType(IEnumerable<DiagnosticType> diagnosticTypes);
        void SetDiagnostic(DiagnosticEntry diagnosticEntry);
    }
}
