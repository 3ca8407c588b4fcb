/*
 * Declares asynchronous queries that each return a collection of one kind of hardware component:
 * disk drives, processors, memory modules, network adapters or video controllers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TelroTo.Modules.Core.Models.Hardware;

namespace TelroTo.Modules.Core.Repositories
{
    public interface IHardwareRepository
    {
        Task<IEnumerable<DiskDrive>> GetDiskDrives();
        Task<IEnumerable<Processor>> GetProcessors();
        Task<IEnumerable<PhysicalMemory>> GetPhysicalMemories();
        Task<IEnumerable<NetworkAdapter>> GetNetworkAdapters();
        Task<IEnumerable<VideoController>> GetVideoControllers();
    }
}
