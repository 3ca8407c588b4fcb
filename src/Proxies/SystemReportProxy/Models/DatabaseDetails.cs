/*
 * Holds three strings for the server version, the database version and extra information. Each is
 * tagged with CollectionPolicyFlags.X, and the class has no logic.
 */
using TelroTo.Common;
using TelroTo.Common.Attributes;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class DatabaseDetails
    {
        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string ServerVersion { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string DatabaseVersion { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string ExtraInfo { get; set; }
    }
}
