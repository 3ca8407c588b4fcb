/*
 * Adds one video watermarking flag to everything Archiver inherits from Role.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class Archiver : Role
    {
        public bool IsVideoWatermarking { get; set; }
    }
}
