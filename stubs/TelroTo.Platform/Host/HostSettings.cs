// Stand-in for the updater service host's settings: one JSON file (stubs/settings.json) read by the host's
// service stand-ins. Paths in it are relative to the file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TelroTo.Business.Model;
using TelroTo.Business.Model.Products;
using TelroTo.Business.Model.SecurityCenterRest;
using TelroTo.Common;

namespace TelroTo.Host
{
    public class HostSettings
    {
        public string AuthenticateServiceUrl { get; set; }
        public string SystemReportServiceUrl { get; set; }
        public string UpdaterServiceBaseUrl { get; set; }
        public string CipherKey { get; set; }
        public string WmiDataFile { get; set; }
        public UpdaterServiceSettings UpdaterService { get; set; }
        public MasterGusSettings MasterGus { get; set; }
        public SecurityCenterSettings SecurityCenter { get; set; }
        public InternetCheckerSettings InternetChecker { get; set; }
        public MachineSettings Machine { get; set; }
        public List<InstalledSoftware> NonUpdatableSoftware { get; set; }
        public List<LantedorProduct> LantedorProducts { get; set; }
        public List<GenericProduct> GenericProducts { get; set; }
        public List<Business.Managers.Slave> Slaves { get; set; }
        public List<Business.Managers.ClientCertificate> ClientCertificates { get; set; }
        public Dictionary<string, string> PinnedServerCertificates { get; set; }
        public string ActiveProxy { get; set; }

        public static HostSettings Load(string path)
        {
            var settings = JsonConvert.DeserializeObject<HostSettings>(File.ReadAllText(path));
            settings.WmiDataFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), settings.WmiDataFile);
            return settings;
        }
    }

    public class UpdaterServiceSettings
    {
        public string Password { get; set; }
        public bool IsTestUnit { get; set; }
        public string MasterGusAddress { get; set; }
        public GusType GusType { get; set; }
        public WebProxy WebProxy { get; set; }
        public Dictionary<InstalledSoftwareType, Version> UpdatableSoftware { get; set; }
    }

    public class MasterGusSettings
    {
        public bool IsMaster { get; set; }
        public bool IsScGusIntegrationDisabled { get; set; }
        public string SecurityCenterDirectory { get; set; }
        public Uri ServerAdminEndpoint { get; set; }
        public string ServerAdminPassword { get; set; }
        public string ServerAdminWebToken { get; set; }
    }

    public class SecurityCenterSettings
    {
        public string SystemId { get; set; }
        public CollectionPolicy CollectionPolicy { get; set; }
        public Version InstalledVersion { get; set; }
        public List<string> Features { get; set; }
        public List<SecurityCenterUser> Users { get; set; }
    }

    public class SecurityCenterUser : User
    {
        public string WebToken { get; set; }
    }

    public class InternetCheckerSettings
    {
        public bool InternetDisabled { get; set; }
        public List<string> HostNames { get; set; }
        public int Timeout { get; set; }
        public List<string> Urls { get; set; }
    }

    public class MachineSettings
    {
        public string WindowsSid { get; set; }
        public string HardwareSerialNumber { get; set; }
        public string OperatingSystem { get; set; }
        public Common.Models.OperatingSystemBuildInfo OperatingSystemBuildInfo { get; set; }
        public string ProductNumber { get; set; }
        public string SvModel { get; set; }
    }
}
