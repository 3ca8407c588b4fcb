/*
 * Declares the same synchronous report methods as ISystemReportProxy but is not disposable.
 * Submissions and need checks return bools, and the firmware method maps a firmware report to a
 * recommended one. Need checks are keyed by hashed system ID, Windows SID or machine name values.
 */
namespace TelroTo.Modules.Core.Proxies.Services
{
    using System.Collections.Generic;
    using SystemReportProxy.Models;

    public interface ISystemReportService
    {
        bool SubmitInventoryReport(InventoryReport inventoryReport);

        bool SubmitMachineReport(MachineReport machineReport);

        bool SubmitDiagnosticReport(DiagnosticReport diagnosticReport);

        bool SubmitArchiverStatsReport(ArchiverStatsReport archiverStatsReport);

        RecommendedFirmwareReport GetRecommendedFirmwareReport(FirmwareReport firmwareReport);

        bool IsInventoryReportNeeded(string systemIdHash);

        bool IsMachineReportNeeded(string windowsSidHash, string machineNameHash);

        bool IsDiagnosticReportNeeded(string windowsSidHash, string machineNameHash);

        bool IsArchiverStatsReportNeeded(string systemIdHash);

        bool IsUpdateRecommendedFirmwareNeeded(string systemIdHash);

        bool SubmitLogEntries(IList<GusLog> logEntries);

        string GetApiVersion();
    }
}
