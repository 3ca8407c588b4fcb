/*
 * Groups a machine's hardware inventory as five sequences of model objects. Nothing here sets or
 * checks them, so any sequence may be null or empty.
 */
using System.Collections.Generic;

namespace TelroTo.Modules.Core.Models.Hardware
{
    public class HardwareInformation
    {
        public IEnumerable<DiskDrive> DiskDrives { get; set; }

        public IEnumerable<Processor> Processors { get; set; }

        public IEnumerable<PhysicalMemory> PhysicalMemories { get; set; }

        public IEnumerable<NetworkAdapter> NetworkAdapters { get; set; }

        public IEnumerable<VideoController> VideoControllers { get; set; }
    }
}
