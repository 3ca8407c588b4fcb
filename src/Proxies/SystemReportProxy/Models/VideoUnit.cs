/*
 * Holds what is known about one video unit as plain settable properties. Each property is marked
 * with an IgnoreCollectionPolicy attribute that carries collection policy flags. The properties
 * fall into two groups: seventeen carry NotProductSupport alone, and thirteen carry
 * NotProductSupport combined with NeverSend. Nullable booleans and coordinates let a value be
 * absent rather than false or zero, and times are kept as strings.
 */
using TelroTo.Common.Attributes;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class VideoUnit
    {
        /// <summary>
        /// Every property in this group, from here through PasswordStrength, carries only
        /// NotProductSupport. A property moves into the other group when NeverSend is added to its
        /// flags.
        /// </summary>
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public string IdHash { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public string Manufacturer { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public string Model { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public string FirmwareVersion { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public string PlatformVersion { get; set; }
        /// <summary>
        /// Nullable, so an unknown capability stays null instead of reading as false; the same
        /// holds for the other bool? properties below.
        /// </summary>
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public bool? SupportsFirmwareUpgrade { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public bool? SupportsSSL { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public bool? Dhcp { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public bool? SecureConnection { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public bool? UseDefaultCredentials { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public string Username { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public string RunningState { get; set; }
        /// <summary>
        /// Kept as text rather than a DateTime, so no parsing or time zone conversion happens in
        /// this type; LastPasswordChange is treated the same way.
        /// </summary>
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public string CreationTime { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public bool? IsFederated { get; set; }
        /// <summary>
        /// Holds a SpecificConfig object and carries the same single flag as the plain values
        /// around it.
        /// </summary>
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public SpecificConfig Config { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public string LastPasswordChange { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport)]
        public string PasswordStrength { get; set; }

        /// <summary>
        /// From here to the end, each property combines NotProductSupport and NeverSend with a
        /// bitwise OR into one attribute value, so both flags apply together.
        /// </summary>
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public string Id { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public string ConnectionAddress { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public string HostName { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public string WebPage { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public string IPAddress { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public string PhysicalAddress { get; set; }
        /// <summary>
        /// Latitude and Longitude are nullable, so a unit without a position can hold null for both
        /// instead of 0 and 0.
        /// </summary>
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public double? Latitude { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public double? Longitude { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public string TimeZoneId { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public string Name { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public string Description { get; set; }
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public string LogicalId { get; set; }
        /// <summary>
        /// A property added to this class without the attribute would be the only one lacking a
        /// policy flag.
        /// </summary>
        [IgnoreCollectionPolicy(Common.CollectionPolicyFlags.NotProductSupport | Common.CollectionPolicyFlags.NeverSend)]
        public string OwnerMasterRole { get; set; }
    }
}
