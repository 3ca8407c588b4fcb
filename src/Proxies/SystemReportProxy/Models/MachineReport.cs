/*
 * Describes one machine and its installation: operating system, hardware identity, system and
 * directory identity, installed products, language settings and hardware inventory lists. Most
 * properties carry IgnoreCollectionPolicy with CollectionPolicyFlags.X or
 * CollectionPolicyFlags.XD. IsTestUnit, GusMode, SecurityCenterInstalledFeatures,
 * SecurityCenterMode and CollectionPolicy carry none. WindowsSID, MachineName and DirectoryId are
 * tagged XD, while each of their counterparts named with a Hash suffix is tagged X. SystemId and
 * SystemIdHash are both tagged X.
 */
using System.Collections.Generic;
using TelroTo.Common;
using TelroTo.Common.Attributes;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class MachineReport
    {
        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string WindowsSID { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string WindowsSIDHash { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string OperatingSystemName { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string OperatingSystemBitness { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string OperatingSystemBuild { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string OperatingSystemVersion { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string OperatingSystemInstallationType { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string OperatingSystemEditionId { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string MachineName { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string MachineNameHash { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string HardwareModel { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string SoftwareRevision { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string LantedorPartNumber { get; set; }

        /// <summary>
        /// LantedorSerialNumber is tagged XD, while LantedorPartNumber just above is tagged X.
        /// </summary>
        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string LantedorSerialNumber { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string HardwareSerialNumber { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string MacAddresses { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string ProductNumber { get; set; }

        /// <summary>
        /// IsTestUnit and SecurityCenterMode are non-nullable, so an unset report reads false and
        /// 0. GusMode and CollectionPolicy are int? and stay null when unset.
        /// </summary>
        public bool IsTestUnit { get; set; }

        public int? GusMode { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string SystemId { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string SystemIdHash { get; set; }

        public string SecurityCenterInstalledFeatures { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string DirectoryId { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string DirectoryIdHash { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.XD)]
        public string DirectoryName { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string DirectoryVersion { get; set; }

        public int SecurityCenterMode { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public string SecurityCenterDefaultLanguage { get; set; }

        /// <summary>
        /// Maps a string key to an int count or code that this class does not check. No dictionary
        /// is created here, so it is null until assigned, unlike the lists below.
        /// </summary>
        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public Dictionary<string, int> SecurityCenterLanguageInfo { get; set; }

        public int? CollectionPolicy { get; set; }

        /// <summary>
        /// HasInternet is a plain bool, so a report that never set it reads false.
        /// </summary>
        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public bool HasInternet { get; set; }

        /// <summary>
        /// This list and the five after it start as empty lists, so a new report reads them as
        /// empty rather than null. Assigning null through a setter removes that default.
        /// </summary>
        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<ReportProduct> Products { get; set; } = new List<ReportProduct>();

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<Hardware.DiskDrive> DiskDrives { get; set; } = new List<Hardware.DiskDrive>();

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<Hardware.Processor> Processors { get; set; } = new List<Hardware.Processor>();

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<Hardware.PhysicalMemory> PhysicalMemories { get; set; } = new List<Hardware.PhysicalMemory>();

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<Hardware.NetworkAdapter> NetworkAdapters { get; set; } = new List<Hardware.NetworkAdapter>();

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<Hardware.VideoController> VideoControllers { get; set; } = new List<Hardware.VideoController>();
    }
}
