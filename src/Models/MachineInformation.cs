/*
 * Holds the identity and operating system details of one machine, often as a raw value plus a
 * matching Hash string, such as MachineName and MachineNameHash. Nothing here computes or checks
 * the hashes. MacAddresses holds every adapter address in one string rather than a list. GusType
 * and the two flags are plain settable values with no defaults beyond the language ones.
 */
using TelroTo.Common;

namespace TelroTo.Modules.Core.Models
{
    public class MachineInformation
    {
        public string MachineName { get; set; }

        public string MachineNameHash { get; set; }

        public string WindowsSID { get; set; }

        public string WindowsSIDHash { get; set; }

        public string OperatingSystemName { get; set; }

        public string OperatingSystemBitness { get; set; }

        public string OperatingSystemBuild { get; set; }

        public string OperatingSystemVersion { get; set; }

        public string OperatingSystemInstallationType { get; set; }

        public string OperatingSystemEditionId { get; set; }

        public string HardwareModel { get; set; }

        public string SoftwareRevision { get; set; }

        public string LantedorPartNumber { get; set; }

        public string LantedorSerialNumber { get; set; }

        /// <summary>
        /// Mac addresses of the network adapters. 
        /// </summary>
        public string MacAddresses { get; set; }

        public string HardwareSerialNumber { get; set; }

        public string ProductNumber { get; set; }

        public bool IsTestUnit { get; set; }

        public GusType GusType { get; set; }

        public bool HasInternet { get; set; }
    }
}
