/*
 * Collects recommended firmware for each device category and recommended platform versions for
 * three categories, with timestamps, a fallback language and a service base URL string. Every list
 * starts empty rather than null, unlike the matching lists in FirmwareReport. ExpirationTimestamp
 * is DateTime?, so a report may carry no expiry, while LastUpdateTimestamp is a plain DateTime
 * that defaults to DateTime.MinValue when unset.
 */
using System;
using System.Collections.Generic;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class RecommendedFirmwareReport
    {
        public DateTime? ExpirationTimestamp { get; set; }

        public DateTime LastUpdateTimestamp { get; set; }

        public string FallbackLanguage { get; set; }

        public string ServiceBaseUrl { get; set; }

        public List<RecommendedFirmware> AccessControlRecommendedFirmwares { get; set; } = new List<RecommendedFirmware>();

        public List<RecommendedFirmware> LPRRecommendedFirmwares { get; set; } = new List<RecommendedFirmware>();

        public List<RecommendedFirmware> VideoRecommendedFirmwares { get; set; } = new List<RecommendedFirmware>();

        public List<RecommendedFirmware> InterfaceModuleRecommendedFirmwares { get; set; } = new List<RecommendedFirmware>();

        public List<RecommendedPlatform> AccessControlRecommendedPlatforms { get; set; } = new List<RecommendedPlatform>();

        public List<RecommendedPlatform> LPRRecommendedPlatforms { get; set; } = new List<RecommendedPlatform>();

        public List<RecommendedPlatform> VideoRecommendedPlatforms { get; set; } = new List<RecommendedPlatform>();
    }
}
