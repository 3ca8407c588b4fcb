/*
 * Groups the encoder statistics and disk statistics that belong to one archiver disk group.
 */
using System.Collections.Generic;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class DiskGroup
    {
        public IEnumerable<EncoderStats> EncoderStats { get; set; }

        public IEnumerable<ArchiverDiskStats> ArchiverDiskStats { get; set; }
    }
}
