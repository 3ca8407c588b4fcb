namespace TelroTo.Modules.Core.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Common.Logging;
    using Factories;
    using Core.Models.Hardware;

    /// <summary>
    /// Reads hardware inventory through WMI classes by name. Each getter catches failures per
    /// instance, so one unreadable instance is logged and skipped. Failures from the collection
    /// query itself are not caught here and propagate to the caller.
    /// </summary>
    public class HardwareManager : IHardwareManager
    {
        #region Constants
        /// <summary>
        /// String constant for the Win32_DiskDrive hardware model.
        /// </summary>
        private const string Win32DiskDrive = "Win32_DiskDrive";

        /// <summary>
        /// String constant for the Win32_Processor hardware model.
        /// </summary>
        private const string Win32Processor = "Win32_Processor";

        /// <summary>
        /// String constant for the Win32_PhysicalMemory hardware model.
        /// </summary>
        private const string Win32PhysicalMemory = "Win32_PhysicalMemory";

        /// <summary>
        /// String constant for the Win32_NetworkAdapter hardware model.
        /// </summary>
        private const string Win32NetworkAdapter = "Win32_NetworkAdapter";

        /// <summary>
        /// String constant for the Win32_VideoController hardware model.
        /// </summary>
        private const string Win32VideoController = "Win32_VideoController";

        /// <summary>
        /// String constant for the Win32 Name property.
        /// </summary>
        private const string Win32NameProperty = "Name";

        /// <summary>
        /// String constant for the Win32 Speed property.
        /// </summary>
        private const string Win32SpeedProperty = "Speed";

        /// <summary>
        /// String constant for the Win32 Model property.
        /// </summary>
        private const string Win32ModelProperty = "Model";

        /// <summary>
        /// String constant for the Win32 Size property.
        /// </summary>
        private const string Win32SizeProperty = "Size";

        /// <summary>
        /// String constant for the Win32 Manufacturer property.
        /// </summary>
        private const string Win32ManufacturerProperty = "Manufacturer";

        /// <summary>
        /// String constant for the Win32 MaxClockSpeed property.
        /// </summary>
        private const string Win32MaxClockSpeedProperty = "MaxClockSpeed";

        /// <summary>
        /// String constant for the Win32 NumberOfCores property.
        /// </summary>
        private const string Win32NumberOfCoresProperty = "NumberOfCores";

        /// <summary>
        /// String constant for the Win32 ThreadCount property.
        /// </summary>
        private const string Win32ThreadCountProperty = "ThreadCount";

        /// <summary>
        /// String constant for the Win32 L2CacheSize property.
        /// </summary>
        private const string Win32L2CacheSizeProperty = "L2CacheSize";

        /// <summary>
        /// String constant for the Win32 L3CacheSize property.
        /// </summary>
        private const string Win32L3CacheSizeProperty = "L3CacheSize";

        /// <summary>
        /// String constant for the Win32 Capacity property.
        /// </summary>
        private const string Win32CapacityProperty = "Capacity";

        /// <summary>
        /// String constant for the Win32 PhysicalAdapter property.
        /// </summary>
        private const string Win32PhysicalAdapterProperty = "PhysicalAdapter";

        /// <summary>
        /// String constant for the Win32 CurrentHorizontalResolution property.
        /// </summary>
        private const string Win32CurrentHorizontalResolutionProperty = "CurrentHorizontalResolution";

        /// <summary>
        /// String constant for the Win32 CurrentVerticalResolution property.
        /// </summary>
        private const string Win32CurrentVerticalResolutionProperty = "CurrentVerticalResolution";

        /// <summary>
        /// String constant for the Win32 GUID property.
        /// </summary>
        private const string Win32GuidProperty = "GUID";
        #endregion

        #region Private Members
        /// <summary>
        /// An instance of <see cref="ILoggerHelper"/>.
        /// </summary>
        private readonly ILoggerHelper _loggerHelper;

        /// <summary>
        /// An instance of <see cref="IHardwareCollectionFactory"/>.
        /// </summary>
        private readonly IHardwareCollectionFactory _hardwareCollectionFactory;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="HardwareManager"/>.
        /// </summary>
        /// <param name="logHelperFactory">An instance of <see cref="ILogHelperFactory"/>.</param>
        /// <param name="hardwareCollectionFactory">An instance of <see cref="IHardwareCollectionFactory"/>.</param>
        public HardwareManager(ILogHelperFactory logHelperFactory,
                               IHardwareCollectionFactory hardwareCollectionFactory)
        {
            // The logger is named after this class, so entries from every getter share one source
            // name.
            _loggerHelper = logHelperFactory.CreateLoggerHelper(typeof(HardwareManager).Name);
            _hardwareCollectionFactory = hardwareCollectionFactory;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets a collection of <see cref="DiskDrive"/>.
        /// </summary>
        /// <returns>A collection of <see cref="DiskDrive"/>.</returns>
        public async Task<IEnumerable<DiskDrive>> GetDiskDrives()
        {
            var diskDriveList = new List<DiskDrive>();
            // The factory returns a materialized list. The using sits outside the try, so each
            // instance is disposed even when reading its properties throws.
            foreach (var hardware in _hardwareCollectionFactory.GetHardwareCollection(Win32DiskDrive))
                using (hardware)
                {
                    // A failed property read drops only this drive. The result can be shorter than
                    // the WMI instance count, or empty.
                    try
                    {
                        // The name comes from Model, not Name. Size is long? because byte counts
                        // exceed the int range; 1 TB is 1,000,000,000,000 bytes, above
                        // 2,147,483,647.
                        diskDriveList.Add(new DiskDrive
                        {
                            Name = hardware.GetPropertyValue<string>(Win32ModelProperty),
                            Size = hardware.GetPropertyValue<long?>(Win32SizeProperty)
                        });
                    }
                    catch (Exception e)
                    {
                        LogError(Win32DiskDrive, e);
                    }
                }
            // All work runs synchronously before this line. Task.FromResult only wraps the
            // finished list, so callers get no real asynchrony.
            return await Task.FromResult(diskDriveList);
        }

        /// <summary>
        /// Gets a collection of <see cref="Processor"/>.
        /// </summary>
        /// <returns>A collection of <see cref="Processor"/>.</returns>
        public async Task<IEnumerable<Processor>> GetProcessors()
        {
            var processorList = new List<Processor>();
            foreach (var hardware in _hardwareCollectionFactory.GetHardwareCollection(Win32Processor))
                using (hardware)
                {
                    try
                    {
                        // Speed uses MaxClockSpeed, the rated maximum, not the current clock.
                        processorList.Add(new Processor
                        {
                            Name = hardware.GetPropertyValue<string>(Win32NameProperty),
                            Manufacturer = hardware.GetPropertyValue<string>(Win32ManufacturerProperty),
                            Speed = hardware.GetPropertyValue<int?>(Win32MaxClockSpeedProperty),
                            NumberOfCores = hardware.GetPropertyValue<int?>(Win32NumberOfCoresProperty),
                            NumberOfThreads = hardware.GetPropertyValue<int?>(Win32ThreadCountProperty),
                            L2CacheSize = hardware.GetPropertyValue<int?>(Win32L2CacheSizeProperty),
                            L3CacheSize = hardware.GetPropertyValue<int?>(Win32L3CacheSizeProperty)
                        });
                    }
                    catch (Exception e)
                    {
                        LogError(Win32Processor, e);
                    }
                }
            return await Task.FromResult(processorList);
        }

        /// <summary>
        /// Gets a collection of <see cref="PhysicalMemory"/>.
        /// </summary>
        /// <returns>A collection of <see cref="PhysicalMemory"/>.</returns>
        public async Task<IEnumerable<PhysicalMemory>> GetPhysicalMemories()
        {
            var physicalMemoryList = new List<PhysicalMemory>();
            foreach (var hardware in _hardwareCollectionFactory.GetHardwareCollection(Win32PhysicalMemory))
                using (hardware)
                {
                    try
                    {
                        // Capacity is in bytes, so it needs long?. For example, 16 GB is
                        // 17,179,869,184, which is beyond the int range.
                        physicalMemoryList.Add(new PhysicalMemory
                        {
                            Size = hardware.GetPropertyValue<long?>(Win32CapacityProperty),
                            Speed = hardware.GetPropertyValue<int?>(Win32SpeedProperty)
                        });
                    }
                    catch (Exception e)
                    {
                        LogError(Win32PhysicalMemory, e);
                    }
                }
            return await Task.FromResult(physicalMemoryList);
        }

        /// <summary>
        /// Gets a collection of <see cref="NetworkAdapter"/>.
        /// </summary>
        /// <returns>A collection of <see cref="NetworkAdapter"/>.</returns>
        public async Task<IEnumerable<NetworkAdapter>> GetNetworkAdapters()
        {
            var networkAdapters = new List<NetworkAdapter>();
            foreach (var hardware in _hardwareCollectionFactory.GetHardwareCollection(Win32NetworkAdapter))
                using (hardware)
                {
                    try
                    {
                        // Speed is read as long? because adapter speeds in bits per second exceed
                        // int. For example, 10 Gbit/s is 10,000,000,000. Id is taken from GUID.
                        networkAdapters.Add(new NetworkAdapter
                        {
                            Name = hardware.GetPropertyValue<string>(Win32NameProperty),
                            CurrentSpeed = hardware.GetPropertyValue<long?>(Win32SpeedProperty),
                            IsPhysicalAdapter = hardware.GetPropertyValue<bool?>(Win32PhysicalAdapterProperty),
                            Id = hardware.GetPropertyValue<string>(Win32GuidProperty)
                        });
                    }
                    catch (Exception e)
                    {
                        LogError(Win32NetworkAdapter, e);
                    }
                }
            return await Task.FromResult(networkAdapters);
        }

        /// <summary>
        /// Gets a collection of <see cref="VideoController"/>.
        /// </summary>
        /// <returns>A collection of <see cref="VideoController"/>.</returns>
        public async Task<IEnumerable<VideoController>> GetVideoControllers()
        {
            var videoControllers = new List<VideoController>();
            foreach (var hardware in _hardwareCollectionFactory.GetHardwareCollection(Win32VideoController))
                using (hardware)
                {
                    try
                    {
                        // These are the current resolutions, so the values reflect the active
                        // display mode when the method runs.
                        videoControllers.Add(new VideoController
                        {
                            Name = hardware.GetPropertyValue<string>(Win32NameProperty),
                            HorizontalResolution = hardware.GetPropertyValue<int?>(Win32CurrentHorizontalResolutionProperty),
                            VerticalResolution = hardware.GetPropertyValue<int?>(Win32CurrentVerticalResolutionProperty)
                        });
                    }
                    catch (Exception e)
                    {
                        LogError(Win32VideoController, e);
                    }
                }
            return await Task.FromResult(videoControllers);
        }

        /// <summary>
        /// Gets a collection of <see cref="NetworkInterface"/>.
        /// </summary>
        /// <returns>A collection of <see cref="NetworkInterface"/>.</returns>
        public IEnumerable<NetworkInterface> GetNetworkInterfaces()
        {

            // The framework type is fully qualified because NetworkInterface here is the model
            // type. Select is lazy: each enumeration of the result maps the interfaces again into
            // new model objects.
            return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Select(networkInterface => new NetworkInterface
            {
                Type = networkInterface.NetworkInterfaceType,
                Id = networkInterface.Id
            });
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Logs the failure while attempting to get a list of hardware components.
        /// </summary>
        /// <param name="hardwareType">The type of hardware component given by Win32.</param>
        /// <param name="e">The caught exception.</param>
        private void LogError(string hardwareType, Exception e)
        {
            // Interpolating e uses its ToString, so the log includes the exception type, the
            // message and the stack trace.
            _loggerHelper.TraceError($"Failed to add {hardwareType} due to Exception=%%{e}%%.");
        }
        #endregion
    }
}
