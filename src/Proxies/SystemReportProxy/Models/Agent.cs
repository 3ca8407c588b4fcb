/*
 * Identifies an agent by its own, role and server identifiers, each kept as a raw value and as a
 * hash. The hash properties are tagged with the Extended collection-policy flag alone, while the
 * raw ones are tagged with both Extended and Basic, so the two forms differ in which policies list
 * them.
 */
using TelroTo.Common;
using TelroTo.Common.Attributes;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class Agent
    {
        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended)]
        public string IdHash { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended | CollectionPolicyFlags.Basic)]
        public string Id { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended)]
        public string RoleIdHash { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended | CollectionPolicyFlags.Basic)]
        public string RoleId { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended)]
        public string ServerIdHash { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended | CollectionPolicyFlags.Basic)]
        public string ServerId { get; set; }
    }
}
