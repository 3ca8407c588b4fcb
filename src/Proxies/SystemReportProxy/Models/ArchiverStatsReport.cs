/*
 * Wraps archiver statistics for one system: the raw SystemId is tagged Extended and Basic, while
 * its hash and the ArchiverStats list are tagged Extended only.
 */
using System.Collections.Generic;
using TelroTo.Common;
using TelroTo.Common.Attributes;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class ArchiverStatsReport
    {
        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended | CollectionPolicyFlags.Basic)]
        public string SystemId { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended)]
        public string SystemIdHash { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended)]
        public IEnumerable<ArchiverStat> ArchiverStats { get; set; }
    }
}
