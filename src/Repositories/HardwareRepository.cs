/*
 * Exposes hardware inventory by passing disk, processor, memory and video controller queries
 * straight to the hardware manager. Network adapters are the exception: the manager's adapter list
 * is narrowed to those whose Id matches an Ethernet or Wi-Fi network interface.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using TelroTo.Modules.Core.Managers;
using TelroTo.Modules.Core.Models.Hardware;

namespace TelroTo.Modules.Core.Repositories
{
    public class HardwareRepository : IHardwareRepository
    {
        private readonly IHardwareManager _hardwareManager;

        public HardwareRepository(IHardwareManager hardwareManager)
        {
            _hardwareManager = hardwareManager;
        }

        public async Task<IEnumerable<DiskDrive>> GetDiskDrives()
        {
            return await _hardwareManager.GetDiskDrives();
        }

        public async Task<IEnumerable<Processor>> GetProcessors()
        {
            return await _hardwareManager.GetProcessors();
        }

        public async Task<IEnumerable<PhysicalMemory>> GetPhysicalMemories()
        {
            return await _hardwareManager.GetPhysicalMemories();
        }

        public async Task<IEnumerable<NetworkAdapter>> GetNetworkAdapters()
        {
            var networkAdapters = await _hardwareManager.GetNetworkAdapters();

            // GetNetworkInterfaces runs once here, but the Where is deferred and is enumerated
            // again for each adapter tested below.
            var networkInterfaces = _hardwareManager.GetNetworkInterfaces().Where(networkInterface =>
                networkInterface.Type == NetworkInterfaceType.Ethernet || networkInterface.Type == NetworkInterfaceType.Wireless80211);

            // The filter is also lazy and runs when the caller enumerates it. For example,
            // adapters with Ids 1 and 2, checked against Ethernet interface 1 and loopback
            // interface 2, yield only adapter 1.
            return networkAdapters.Where(adapter => networkInterfaces.Any(x => x.Id == adapter.Id));
        }

        public async Task<IEnumerable<VideoController>> GetVideoControllers()
        {
            return await _hardwareManager.GetVideoControllers();
        }
    }
}
