/*
 * Pairs a manufacturer and model with a firmware version and a driver. Both driver Guids are
 * nullable, so a missing driver is null, not Guid.Empty.
 */
using System;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class ModelFirmware
    {
        public string Manufacturer { get; set; }

        public string ModelName { get; set; }

        public string FirmwareVersion { get; set; }

        public string DriverName { get; set; }

        public Guid? DriverGuid { get; set; }

        public Guid? HostedDriverGuid { get; set; }
    }
}
