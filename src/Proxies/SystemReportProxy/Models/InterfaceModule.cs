/*
 * Describes one interface module as plain settable properties, then declares SpecificConfig, a
 * separate small type holding a driver name and two driver Guids. Each InterfaceModule property
 * carries IgnoreCollectionPolicy. The twelve from IdHash through Tamper use
 * CollectionPolicyFlags.X and the seven from Id through OwnerMasterRole use
 * CollectionPolicyFlags.XD. SpecificConfig carries no attributes.
 */
using TelroTo.Common;
using TelroTo.Common.Attributes;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class InterfaceModule
    {
        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string IdHash { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string Manufacturer { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string Model { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string FirmwareVersion { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string InterfaceType { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string RunningState { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string CreationTime { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public bool? IsFederated { get; set; }

        /// <summary>
        /// AcFail, BatteryFail and Tamper are nullable, so a condition that was never set stays
        /// null and differs from a reported false.
        /// </summary>
        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public bool? AcFail { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public bool? BatteryFail { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string SecurityProtocol { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public bool? Tamper { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string Id { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string IPAddress { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string Name { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string PhysicalName { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string Description { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string LogicalId { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string OwnerMasterRole { get; set; }
    }

    public class SpecificConfig
    {
        public string DriverName { get; set; }
        /// <summary>
        /// DriverGuid and HostedDriverGuid are non-nullable here, so an unset value is Guid.Empty.
        /// ModelFirmware and RecommendedFirmware use Guid? for the same fields, so mapping between
        /// them must turn null into Guid.Empty or the reverse.
        /// </summary>
        public System.Guid DriverGuid { get; set; }
        public System.Guid HostedDriverGuid { get; set; }
    }
}
