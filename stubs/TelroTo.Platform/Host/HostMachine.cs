// Stand-in for the updater service host's machine services: computer, processes, network checks and registry.
// Processes, MAC addresses, bitness, ping and HTTP checks come from this machine; the Windows-only answers from the settings.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text.RegularExpressions;
using TelroTo.Business.Helpers;
using TelroTo.Business.Managers;
using TelroTo.Business.Model.ServiceOptions;
using TelroTo.Common.Helpers;
using TelroTo.Common.Models;
using TelroTo.OnlineServiceProxy;

namespace TelroTo.Host
{
    public class ComputerManager : IComputerManager, IProcessManager
    {
        private readonly HostSettings _settings;

        public ComputerManager(HostSettings settings)
        {
            _settings = settings;
        }

        public SecurityIdentifier GetWindowsSecurityIdentifier() => new SecurityIdentifier(_settings.Machine.WindowsSid);

        public string GetHardwareSerialNumber() => _settings.Machine.HardwareSerialNumber;

        public string GetMacAddresses()
        {
            return string.Join(";", System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(networkInterface => networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(networkInterface => networkInterface.GetPhysicalAddress().ToString())
                .Where(address => address.Trim('0').Length > 0)
                .Distinct());
        }

        public string GetOperatingSystemBitness() => Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";

        public bool IsProcessRunning(string processName) => Process.GetProcessesByName(processName).Length > 0;
    }

    public class NetworkServiceFactory : INetworkServiceFactory
    {
        public INetworkService GetNetworkService(NetworkServiceOptions networkServiceOptions)
        {
            return new NetworkService(networkServiceOptions);
        }
    }

    public class NetworkService : INetworkService
    {
        private readonly NetworkServiceOptions _options;

        public NetworkService(NetworkServiceOptions options)
        {
            _options = options;
        }

        public bool Ping(IEnumerable<string> hostNames, int timeout)
        {
            using (var ping = new Ping())
            {
                return hostNames.Any(hostName => ping.Send(hostName, timeout).Status == IPStatus.Success);
            }
        }

        public bool HttpConnectionCheck(IEnumerable<string> urls)
        {
            var handler = new HttpClientHandler();
            if (_options?.WebProxy?.Address != null)
            {
                handler.Proxy = new System.Net.WebProxy(_options.WebProxy.Address)
                {
                    Credentials = _options.WebProxy.UserCredentials == null ? null
                        : new NetworkCredential(_options.WebProxy.UserCredentials.Username, _options.WebProxy.UserCredentials.Key)
                };
            }
            using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) })
            {
                return urls.Any(url =>
                {
                    try
                    {
                        using (var response = client.GetAsync(url).Result)
                        {
                            return response.IsSuccessStatusCode;
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Answers the registry questions from the settings; a product is found by the regular expression on its name.
    /// </summary>
    public class RegistryManager : IRegistryManager
    {
        private readonly HostSettings _settings;

        public RegistryManager(HostSettings settings)
        {
            _settings = settings;
        }

        public string GetOperatingSystem() => _settings.Machine.OperatingSystem;

        public OperatingSystemBuildInfo GetOperatingSystemBuildInfo() => _settings.Machine.OperatingSystemBuildInfo;

        public string GetProductNumber() => _settings.Machine.ProductNumber;

        public string GetSvModel() => _settings.Machine.SvModel;

        public string GetProductInstalledLocationByProductNameRegex(string productNameRegex)
        {
            return _settings.LantedorProducts.FirstOrDefault(product => Regex.IsMatch(product.Name, productNameRegex))?.InstallLocation;
        }

        public IEnumerable<string> GetProductFeatures(string productNameRegex, Version version)
        {
            var installed = _settings.LantedorProducts.Any(product => Regex.IsMatch(product.Name, productNameRegex) && product.Version == version);
            return installed ? _settings.SecurityCenter.Features : Enumerable.Empty<string>();
        }
    }
}
