/*
 * Describes the firmware recommendation for one manufacturer and model. It holds two version
 * strings, OriginalFirmwareVersion and FirmwareVersion, a RecFirmwareStatus with status and
 * fallback text, and driver identity.
 */
using System;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class RecommendedFirmware
    {
        public string Manufacturer { get; set; }

        public string ModelName { get; set; }

        public string OriginalFirmwareVersion { get; set; }

        public string FirmwareVersion { get; set; }

        public RecFirmwareStatus Status { get; set; }

        public string StatusText { get; set; }

        public string FallbackText { get; set; }

        public int? GpackId { get; set; }

        /// <summary>
        /// UpdateFlags is a plain int whose values this class never checks. GpackId above is
        /// nullable and stays null when absent.
        /// </summary>
        public int UpdateFlags { get; set; }

        public string DriverName { get; set; }

        public Guid? DriverGuid { get; set; }

        public Guid? HostedDriverGuid { get; set; }

    }
}
