/*
 * Hardware inventory queries. Disk drives, processors, memory, network adapters and video
 * controllers are read asynchronously, while network interfaces are returned synchronously. Each
 * call returns a collection of model objects.
 */
using TelroTo.Modules.Core.Models.Hardware;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelroTo.Modules.Core.Managers
{
    public interface IHardwareManager
    {
        Task<IEnumerable<DiskDrive>> GetDiskDrives();
        Task<IEnumerable<Processor>> GetProcessors();
        Task<IEnumerable<PhysicalMemory>> GetPhysicalMemories();
        Task<IEnumerable<NetworkAdapter>> GetNetworkAdapters();
        Task<IEnumerable<VideoController>> GetVideoControllers();
        IEnumerable<NetworkInterface> GetNetworkInterfaces();
    }
}
