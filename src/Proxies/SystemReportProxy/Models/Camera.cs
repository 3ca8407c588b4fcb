/*
 * Describes one camera in a report. The identity and naming fields Id, Name, Description,
 * LogicalId, OwnerMasterRole and Unit are tagged Extended and Basic, while IdHash, UnitHash,
 * RunningState, CreationTime and IsFederated are tagged Extended only.
 */
using TelroTo.Common;
using TelroTo.Common.Attributes;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class Camera
    {
        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended)]
        public string IdHash { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended | CollectionPolicyFlags.Basic)]
        public string Id { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended | CollectionPolicyFlags.Basic)]
        public string Name { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended | CollectionPolicyFlags.Basic)]
        public string Description { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended)]
        public string RunningState { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended | CollectionPolicyFlags.Basic)]
        public string LogicalId { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended | CollectionPolicyFlags.Basic)]
        public string OwnerMasterRole { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended | CollectionPolicyFlags.Basic)]
        public string Unit { get; set; }

        /// <summary>
        /// Creation time is a string rather than a DateTime, so it is passed along in whatever text
        /// form it was given.
        /// </summary>
        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended)]
        public string CreationTime { get; set; }

        /// <summary>
        /// Because this is nullable, a camera whose federation status is unknown can leave it null
        /// instead of false.
        /// </summary>
        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended)]
        public bool? IsFederated { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.Extended)]
        public string UnitHash { get; set; }
    }
}
