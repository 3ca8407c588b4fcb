/*
 * Collects a machine description and a hardware inventory for the local computer.
 * GetMachineInformation combines identity values from the computer manager, registry-based
 * operating system and OEM data, the GusType from IApplicationService and a live internet check,
 * plus hash values derived from the SID and machine name. GetMachineHardwareInformation reads five
 * hardware categories from the repository one at a time, drops incomplete entries and turns any
 * failure into an empty, logged list. Private helpers isolate each lookup, and OEM parsing and
 * network failures are absorbed rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelroTo.Business;
using TelroTo.Business.Helpers;
using TelroTo.Business.Model;
using TelroTo.Business.Model.ServiceOptions;
using TelroTo.Common.Extensions;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Common.Models;
using TelroTo.Modules.Core.Models;
using TelroTo.Modules.Core.Repositories;
using TelroTo.Modules.EventHandlers;
using TelroTo.OnlineServiceProxy;

namespace TelroTo.Modules.Core.Services
{
    public class MachineInformationService : Service, IMachineInformationService
    {
        #region Attributes

        private readonly IApplicationService _applicationService;
        private readonly INetworkServiceFactory _networkServiceFactory;
        /// <summary>
        /// Supplies the on/off switch, host names, timeout and URLs used by GetHasInternet.
        /// </summary>
        private readonly IInternetCheckerSetting _internetCheckerSetting;
        private readonly IComputerManager _computerManager;
        private readonly IHardwareRepository _hardwareRepository;
        private readonly IDataObfuscator _dataObfuscator;
        private readonly ILoggerHelper _logger;
        private readonly IRegistryManager _registryManager;
        /// <summary>
        /// Provides the test-unit flag and the decrypted web proxy for network checks.
        /// </summary>
        private readonly IUpdaterServiceParameters _updaterServiceParameters;

        #endregion

        #region Public Properties

        public override string Name => nameof(MachineInformationService);

        #endregion

        #region Constructor

        public MachineInformationService(ILogHelperFactory logHelperFactory,
            IUpdaterServiceParameters updaterServiceParameters,
            IDataObfuscator dataObfuscator,
            IRegistryManager registryManager,
            IComputerManager computerManager,
            IHardwareRepository hardwareRepository,
            IApplicationService applicationService,
            INetworkServiceFactory networkServiceFactory,
            IInternetCheckerSetting internetCheckerSetting,
            IPublisher publisher) : base(logHelperFactory, publisher)
        {
            // Logger named after this class; GetEmptyHardwareOnException writes its errors here.
            _logger = logHelperFactory.CreateLoggerHelper(nameof(MachineInformationService));
            _updaterServiceParameters = updaterServiceParameters;
            _dataObfuscator = dataObfuscator;
            _registryManager = registryManager;
            _computerManager = computerManager;
            _hardwareRepository = hardwareRepository;
            _applicationService = applicationService;
            _networkServiceFactory = networkServiceFactory;
            _internetCheckerSetting = internetCheckerSetting;
        }

        #endregion

        #region Disposable

        protected override void Dispose(bool disposing)
        {

        }

        #endregion

        protected override void OnInitialize()
        {

        }

        protected override void OnLoad()
        {

        }

        protected override void OnUnload()
        {

        }

        public override void OnMessageReceived(object sender, MessageEventArgs args)
        {

        }

        #region Methods

        /// <summary>
        /// Environment.MachineName returns the local computer's NetBIOS name.
        /// </summary>
        public string GetMachineName()
        {
            return Environment.MachineName;
        }

        public MachineInformation GetMachineInformation()
        {
            // A missing SID gives null here, and that null is also passed on to the hash helper
            // below.
            var windowsSID = GetWindowsSid();
            var machineName = GetMachineName();
            // May be null when OEM data cannot be read or parsed. The null-conditional reads below
            // then leave the four OEM fields null instead of throwing.
            OemInformation oemInformation = GetOemInformation();
            string hardwareModel = oemInformation?.HardwareModel;
            string softwareRevision = oemInformation?.SoftwareRevision;
            string lantedorPartNumber = oemInformation?.LantedorPartNumber;
            string lantedorSerialNumber = oemInformation?.LantedorSerialNumber;
            OperatingSystemBuildInfo operatingSystemBuildInfo = _registryManager.GetOperatingSystemBuildInfo();

            // Object initializer assignments run in the listed order, so the network check for
            // HasInternet, which can wait on ping timeouts and HTTP requests, runs after every
            // local lookup. The two hash fields hold values derived from the raw SID and machine
            // name by the injected helper, next to the raw values themselves.
            return new MachineInformation
            {
                IsTestUnit = _updaterServiceParameters.IsTestUnit,
                OperatingSystemName = GetOperatingSystem(),
                WindowsSID = windowsSID,
                WindowsSIDHash = _dataObfuscator.ObfuscateString(windowsSID),
                MachineName = machineName,
                MachineNameHash = _dataObfuscator.ObfuscateString(machineName),
                HardwareModel = hardwareModel,
                SoftwareRevision = softwareRevision,
                LantedorPartNumber = lantedorPartNumber,
                LantedorSerialNumber = lantedorSerialNumber,
                OperatingSystemBuild = operatingSystemBuildInfo.BuildNumber,
                OperatingSystemVersion = operatingSystemBuildInfo.VersionNumber,
                OperatingSystemBitness = GetOperatingSystemBitness(),
                OperatingSystemEditionId = operatingSystemBuildInfo.EditionId,
                OperatingSystemInstallationType = operatingSystemBuildInfo.InstallationType,
                GusType = _applicationService.GetGusType(),
                HardwareSerialNumber = GetHardwareSerialNumber(),
                MacAddresses = GetMacAddresses(),
                ProductNumber = GetProductNumber(),
                HasInternet = GetHasInternet()
            };
        }

        /// <summary>
        /// Each category is queried independently, so a failure in one, such as processors, still
        /// lets disks, memory, adapters and video controllers be returned.
        /// </summary>
        public TelroTo.Modules.Core.Models.Hardware.HardwareInformation GetMachineHardwareInformation()
        {
            IEnumerable<TelroTo.Modules.Core.Models.Hardware.DiskDrive> diskDrives;
            IEnumerable<TelroTo.Modules.Core.Models.Hardware.Processor> processors;
            IEnumerable<TelroTo.Modules.Core.Models.Hardware.PhysicalMemory> physicalMemories;
            IEnumerable<TelroTo.Modules.Core.Models.Hardware.NetworkAdapter> networkAdapters;
            IEnumerable<TelroTo.Modules.Core.Models.Hardware.VideoController> videoControllers;

            try
            {
                // GetAwaiter().GetResult() blocks on the async query and rethrows its original
                // exception rather than an AggregateException. ToList forces the lazy Where to run
                // inside the try, so errors raised while filtering are caught here too. Drives
                // without a Size are dropped.
                diskDrives = _hardwareRepository.GetDiskDrives().GetAwaiter().GetResult().Where(diskDrive => diskDrive.Size != null).ToList();
            }
            catch (Exception exception)
            {
                diskDrives = GetEmptyHardwareOnException<TelroTo.Modules.Core.Models.Hardware.DiskDrive>(exception);
            }

            try
            {
                // A processor is kept only when both Speed and NumberOfCores are set; one with
                // Speed 3000 and no core count is dropped.
                processors = _hardwareRepository.GetProcessors().GetAwaiter().GetResult().Where(processor => processor.Speed != null && processor.NumberOfCores != null).ToList();
            }
            catch (Exception exception)
            {
                processors = GetEmptyHardwareOnException<TelroTo.Modules.Core.Models.Hardware.Processor>(exception);
            }

            try
            {
                physicalMemories = _hardwareRepository.GetPhysicalMemories().GetAwaiter().GetResult().Where(physicalMemory => physicalMemory.Size != null).ToList();
            }
            catch (Exception exception)
            {
                physicalMemories = GetEmptyHardwareOnException<TelroTo.Modules.Core.Models.Hardware.PhysicalMemory>(exception);
            }

            try
            {
                // Adapters without a CurrentSpeed are dropped.
                networkAdapters = _hardwareRepository.GetNetworkAdapters().GetAwaiter().GetResult().Where(networkAdapter => networkAdapter.CurrentSpeed != null).ToList();
            }
            catch (Exception exception)
            {
                networkAdapters = GetEmptyHardwareOnException<TelroTo.Modules.Core.Models.Hardware.NetworkAdapter>(exception);
            }

            try
            {
                // Controllers whose Name is null, empty or only whitespace are dropped.
                videoControllers = _hardwareRepository.GetVideoControllers().GetAwaiter().GetResult().Where(videoController => !string.IsNullOrWhiteSpace(videoController.Name)).ToList();
            }
            catch (Exception exception)
            {
                videoControllers = GetEmptyHardwareOnException<TelroTo.Modules.Core.Models.Hardware.VideoController>(exception);
            }

            return new TelroTo.Modules.Core.Models.Hardware.HardwareInformation
            {
                DiskDrives = diskDrives,
                Processors = processors,
                PhysicalMemories = physicalMemories,
                NetworkAdapters = networkAdapters,
                VideoControllers = videoControllers
            };
        }

        private string GetWindowsSid()
        {
            // Null-conditional access returns null when the computer manager reports no security
            // identifier.
            return _computerManager.GetWindowsSecurityIdentifier()?.Value;
        }

        private string GetHardwareSerialNumber()
        {
            return _computerManager.GetHardwareSerialNumber();
        }

        /// <summary>
        /// Returns true when the ping check succeeds or, failing that, the HTTP check succeeds. A
        /// host that does not answer ping but serves the configured URLs therefore still counts as
        /// online.
        /// </summary>
        private bool GetHasInternet()
        {
            // A disabled setting returns false before any network service is created.
            if (_internetCheckerSetting.InternetDisabled) 
                return false;
            var networkServiceOptions = new NetworkServiceOptions
            {
                WebProxy = _updaterServiceParameters.GetDecryptedWebProxy()
            };
            INetworkService networkService = _networkServiceFactory.GetNetworkService(networkServiceOptions);

            bool pingResponse;
            try
            {
                // Any exception from the ping counts as no response, so the HTTP fallback still
                // runs.
                pingResponse = networkService.Ping(_internetCheckerSetting.HostNames, _internetCheckerSetting.Timeout);
            }
            catch (Exception)
            {
                pingResponse = false;
            }

            if (pingResponse)
            {
                return true;
            }

            try
            {
                // A fresh network service is requested from the factory with the same proxy
                // options before the HTTP check.
                networkService = _networkServiceFactory.GetNetworkService(networkServiceOptions);
                return networkService.HttpConnectionCheck(_internetCheckerSetting.Urls);
            }
            catch (Exception)
            {
                // Errors in the HTTP check report no internet instead of reaching
                // GetMachineInformation.
                return false;
            }
        }

        private string GetMacAddresses()
        {
            return _computerManager.GetMacAddresses();
        }

        private OemInformation GetOemInformation()
        {
            try
            {
                // Any exception while reading or parsing the model value yields null, so OEM
                // problems never abort GetMachineInformation.
                return OemInformationHelper.GetOemInformationFromSvModel(_registryManager.GetSvModel());
            }
            catch
            {
                return null;
            }
        }

        private string GetOperatingSystem()
        {
            return _registryManager.GetOperatingSystem();
        }

        private string GetOperatingSystemBitness()
        {
            return _computerManager.GetOperatingSystemBitness();
        }

        private string GetProductNumber()
        {
            return _registryManager.GetProductNumber();
        }

        /// <summary>
        /// Logs the failed category by type name, for example DiskDrive, and returns a new empty
        /// list, so HardwareInformation never receives null for that category.
        /// </summary>
        private List<T> GetEmptyHardwareOnException<T>(Exception exception)
        {
            _logger.TraceError(exception, "Failed to retrieve {0} hardware information", typeof(T).Name);

            return new List<T>();
        }

        #endregion
    }
}
