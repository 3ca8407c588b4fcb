/*
 * Recommended firmware report: timestamps, fallback language, service URL and lists of firmware
 * and platform recommendations.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class RecommendedFirmwareReport
	{

		public DateTime? ExpirationTimestamp { get; set; }
		public DateTime LastUpdateTimestamp { get; set; }
		public string FallbackLanguage { get; set; }
		public string ServiceBaseUrl { get; set; }
		/// <summary>
		/// Both lists start empty, so they stay non-null unless a null is assigned.
		/// </summary>
		public List<RecommendedFirmware> RecommendedFirmwares { get; set; } = new List<RecommendedFirmware>();
		public List<RecommendedPlatform> RecommendedPlatforms { get; set; } = new List<RecommendedPlatform>();

	}

}
