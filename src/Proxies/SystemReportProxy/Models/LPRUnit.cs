/*
 * Describes one LPR unit with string and nullable bool properties and no logic. The eight from
 * IdHash through ExtendedInfo carry CollectionPolicyFlags.X and the five from Id through
 * OwnerMasterRole carry CollectionPolicyFlags.XD. Unlike AccessControlUnit, it has no
 * manufacturer, location or address fields.
 */
using TelroTo.Common;
using TelroTo.Common.Attributes;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class LPRUnit
    {
        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string IdHash { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string RunningState { get; set; }

        /// <summary>
        /// bool? keeps an unset federation state as null rather than false.
        /// </summary>
        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public bool? IsFederated { get; set; }

        /// <summary>
        /// CreationTime is a string, as in the other unit types, so no date parsing happens on this
        /// model.
        /// </summary>
        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string CreationTime { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string Model { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string FirmwareVersion { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string PlatformVersion { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string ExtendedInfo { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string Id { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string Name { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string Description { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string LogicalId { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string OwnerMasterRole { get; set; }
    }
}
