/*
 * Pairs a manufacturer and model name with a platform version string.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class ModelPlatform
    {
        public string Manufacturer { get; set; }

        public string ModelName { get; set; }

        public string PlatformVersion { get; set; }
    }
}
