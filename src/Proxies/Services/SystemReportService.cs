/*
 * Fronts a system report proxy with one method per report call. The constructor maps the service
 * options to proxy options and creates a single proxy. Each method forwards its arguments, returns
 * the proxy's result unchanged and then disposes that proxy in a finally block. The proxy is
 * created only in the constructor and disposed after every call, so a second call on the same
 * instance reaches a proxy that has already been disposed. Calls are synchronous, and an exception
 * from the proxy still reaches the caller after disposal.
 */
using System.Collections.Generic;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Modules.Core.Proxies.SystemReportProxy;
using TelroTo.Modules.Core.Proxies.SystemReportProxy.Models;

namespace TelroTo.Modules.Core.Proxies.Services
{
    public class SystemReportService : ISystemReportService
    {
        private readonly ILoggerHelper _loggerHelper;
        private readonly ILogHelperFactory _logHelperFactory;
        private readonly IMappingHelper _mappingHelper;
        /// <summary>
        /// Created once per service instance and shared by all methods; every public method
        /// disposes it in its finally block.
        /// </summary>
        private readonly ISystemReportProxy _systemReportProxy;

        public SystemReportService(
            ILogHelperFactory logHelperFactory,
            IMappingHelper mappingHelper,
            SystemReportServiceOptions systemReportServiceOptions)
        {
            _logHelperFactory = logHelperFactory;
            _loggerHelper = _logHelperFactory.CreateLoggerHelper(nameof(SystemReportService));
            _mappingHelper = mappingHelper;

            // Maps the service options type to the proxy options type so the proxy receives its
            // settings in its own shape; the same log factory is passed on to it.
            var proxyServiceOptions = _mappingHelper.Map<SystemReportServiceOptions, SystemReportProxyOptions>(systemReportServiceOptions);
            _systemReportProxy = new SystemReportProxy.SystemReportProxy(_logHelperFactory, proxyServiceOptions);
        }

        /// <summary>
        /// The finally block disposes the proxy whether the call returns or throws, so disposal
        /// happens after the boolean result has been obtained.
        /// </summary>
        public bool SubmitInventoryReport(InventoryReport inventoryReport)
        {
            try
            {
                return _systemReportProxy.SubmitInventoryReport(inventoryReport);
            }
            finally
            {
                _systemReportProxy.Dispose();
            }
        }

        public bool SubmitMachineReport(MachineReport machineReport)
        {
            try
            {
                return _systemReportProxy.SubmitMachineReport(machineReport);
            }
            finally
            {
                _systemReportProxy.Dispose();
            }
        }

        public bool SubmitDiagnosticReport(DiagnosticReport diagnosticReport)
        {
            try
            {
                return _systemReportProxy.SubmitDiagnosticReport(diagnosticReport);
            }
            finally
            {
                _systemReportProxy.Dispose();
            }
        }

        public bool SubmitArchiverStatsReport(ArchiverStatsReport archiverStatsReport)
        {
            try
            {
                return _systemReportProxy.SubmitArchiverStatsReport(archiverStatsReport);
            }
            finally
            {
                _systemReportProxy.Dispose();
            }
        }

        /// <summary>
        /// Unlike the other methods, this one returns a report object; it is passed back exactly as
        /// the proxy produced it, and disposal runs afterwards.
        /// </summary>
        public RecommendedFirmwareReport GetRecommendedFirmwareReport(FirmwareReport firmwareReport)
        {
            try
            {
                return _systemReportProxy.GetRecommendedFirmwareReport(firmwareReport);
            }
            finally
            {
                _systemReportProxy.Dispose();
            }
        }

        /// <summary>
        /// The hash is passed through untouched; no null or empty check happens here, so such input
        /// reaches the proxy as is.
        /// </summary>
        public bool IsInventoryReportNeeded(string systemIdHash)
        {
            try
            {
                return _systemReportProxy.IsInventoryReportNeeded(systemIdHash);
            }
            finally
            {
                _systemReportProxy.Dispose();
            }
        }

        /// <summary>
        /// Both hashes are forwarded in the same order they are received, with no validation at
        /// this level.
        /// </summary>
        public bool IsMachineReportNeeded(string windowsSidHash, string machineNameHash)
        {
            try
            {
                return _systemReportProxy.IsMachineReportNeeded(windowsSidHash, machineNameHash);
            }
            finally
            {
                _systemReportProxy.Dispose();
            }
        }

        public bool IsDiagnosticReportNeeded(string windowsSidHash, string machineNameHash)
        {
            try
            {
                return _systemReportProxy.IsDiagnosticReportNeeded(windowsSidHash, machineNameHash);
            }
            finally
            {
                _systemReportProxy.Dispose();
            }
        }

        public bool IsArchiverStatsReportNeeded(string systemIdHash)
        {
            try
            {
                return _systemReportProxy.IsArchiverStatsReportNeeded(systemIdHash);
            }
            finally
            {
                _systemReportProxy.Dispose();
            }
        }

        public bool IsUpdateRecommendedFirmwareNeeded(string systemIdHash)
        {
            try
            {
                return _systemReportProxy.IsUpdateRecommendedFirmwareNeeded(systemIdHash);
            }
            finally
            {
                _systemReportProxy.Dispose();
            }
        }

        /// <summary>
        /// The list is forwarded as given; an empty or null list is not filtered here.
        /// </summary>
        public bool SubmitLogEntries(IList<GusLog> logEntries)
        {
            try
            {
                return _systemReportProxy.SubmitLogEntries(logEntries);
            }
            finally
            {
                _systemReportProxy.Dispose();
            }
        }

        /// <summary>
        /// The version string comes back from the proxy as is, and the proxy is disposed once it
        /// has been read.
        /// </summary>
        public string GetApiVersion()
        {
            try
            {
                return _systemReportProxy.GetApiVersion();
            }
            finally
            {
                _systemReportProxy.Dispose();
            }
        }
    }
}
