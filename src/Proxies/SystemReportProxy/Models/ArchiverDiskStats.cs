/*
 * Holds one archiver disk's space figures as longs and its load as a double percentage.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class ArchiverDiskStats
    {
        public long AvailableSpace { get; set; }

        public long UsedSpace { get; set; }

        public long FreeSpace { get; set; }

        public double LoadPercent { get; set; }
    }
}
