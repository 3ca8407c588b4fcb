// Stand-in for the maker's TelroTo.Business library: the host's parameters, managers and models that the module is
// built against and that the host hands in. Interfaces and models as the module calls them.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using TelroTo.Business.Model;
using TelroTo.Business.Model.Products;
using TelroTo.Business.Model.SecurityCenterRest;
using TelroTo.Common;
using TelroTo.Common.Diagnostics;
using TelroTo.Common.Models;

namespace TelroTo.Business
{
    public interface IInternetCheckerSetting
    {
        bool InternetDisabled { get; }
        IEnumerable<string> HostNames { get; }
        int Timeout { get; }
        IEnumerable<string> Urls { get; }
    }
}

namespace TelroTo.Business.Model
{
    public interface IUpdaterServiceParameters
    {
        event EventHandler Change;
        bool IsTestUnit { get; }
        string Password { get; }
        MasterGusInformation MasterGus { get; }
        SystemIdInformation SystemIdInformation { get; }
        CollectionPolicy GetCollectionPolicy();
        WebProxy GetDecryptedWebProxy();
    }

    public interface IMasterGusParameters
    {
        event EventHandler Change;
        bool IsMaster { get; }
        bool IsScGusIntegrationDisabled { get; }
        string SecurityCenterDirectory { get; }
        Uri ServerAdminEndpoint { get; }
        string ServerAdminPassword { get; }
        string ServerAdminWebToken { get; }
    }

    public interface IApplicationParameters
    {
        string AuthenticateServiceUrl { get; }
        string SystemReportServiceUrl { get; }
        string UpdaterServiceBaseUrl { get; }
    }

    public class MasterGusInformation
    {
        public string Address { get; set; }
    }

    public class SystemIdInformation
    {
        public string SystemId { get; set; }
    }

    public class WebProxy
    {
        public string Address { get; set; }
        public GusServiceUserCredentials UserCredentials { get; set; }
    }

    public class GusServiceUserCredentials
    {
        public string Username { get; set; }
        public string Key { get; set; }
    }

    public class SecurityCenterInformation
    {
        public string SystemId { get; set; }
        public string SystemIdHash { get; set; }
        public CollectionPolicy CollectionPolicy { get; set; }
    }

    public class InstalledSoftware
    {
        public string Name { get; set; }
        public Version Version { get; set; }
    }
}

namespace TelroTo.Business.Model.Products
{
    public class Product
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Version Version { get; set; }
        public string InstallLocation { get; set; }
    }

    public class GenericProduct : Product
    {
    }

    public class LantedorProduct : Product
    {
    }
}

namespace TelroTo.Business.Model.Authentication.UpdateService
{
    /// <summary>
    /// The online services' token: a JWT whose claim "systemid" names the Security Center system (none: anonymous).
    /// </summary>
    public class Token
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public JwtSecurityToken RawToken => new JwtSecurityToken(AccessToken);
        public string SystemId => RawToken.Claims.FirstOrDefault(claim => claim.Type == "systemid")?.Value;
        public bool IsAnonymous => string.IsNullOrWhiteSpace(SystemId);
        public bool IsExpired => RawToken.ValidTo <= DateTime.UtcNow;
    }
}

namespace TelroTo.Business.Model.SecurityCenterRest
{
    public enum PrivilegeType
    {
        ConfigureServer,
        ConfigureSystemDeploymentMonitoring
    }

    public class User
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public IEnumerable<PrivilegeType> Privileges { get; set; }
    }

    public class ServerAdmin
    {
        public Version InstalledVersion { get; set; }
    }
}

namespace TelroTo.Business.Model.ServiceOptions
{
    public class NetworkServiceOptions
    {
        public WebProxy WebProxy { get; set; }
    }
}

namespace TelroTo.Business.Helpers
{
    public interface ISecurityCenterInfoManagerResolver
    {
        ISecurityCenterSystemInfoManager Create();
    }

    public interface ISecurityCenterSystemInfoManager : IDisposable
    {
        event EventHandler SecurityCenterInformationChange;
        void RefreshSecurityCenterInformation();
        SecurityCenterInformation GetSecurityCenterInformation();
    }

    public interface IGusTypeManager
    {
        GusType GetGusType();
    }

    public interface IInstalledSoftwareManager
    {
        IDictionary<InstalledSoftwareType, Version> GetLantedorUpdatableSoftwareVersions();
        IEnumerable<InstalledSoftware> GetLantedorNonUpdatableSoftwareVersions();
    }

    public interface IRegistryManager
    {
        string GetOperatingSystem();
        OperatingSystemBuildInfo GetOperatingSystemBuildInfo();
        string GetProductNumber();
        string GetSvModel();
        string GetProductInstalledLocationByProductNameRegex(string productNameRegex);
        IEnumerable<string> GetProductFeatures(string productNameRegex, Version version);
    }

    public static class ScInstalledFeaturesHelper
    {
        /// <summary>
        /// The features of an installed Security Center: none without an install location, else each named feature once.
        /// </summary>
        public static IEnumerable<string> GetSecurityCenterInstalledFeatures(string installLocation, IEnumerable<string> features)
        {
            if (string.IsNullOrWhiteSpace(installLocation) || features == null)
            {
                return Enumerable.Empty<string>();
            }
            return features.Where(feature => !string.IsNullOrWhiteSpace(feature))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }

    public static class OemInformationHelper
    {
        /// <summary>
        /// Reads "HardwareModel;SoftwareRevision;PartNumber;SerialNumber", as an SV appliance's registry holds it.
        /// </summary>
        public static OemInformation GetOemInformationFromSvModel(string svModel)
        {
            var parts = svModel.Split(';');
            if (parts.Length != 4)
            {
                throw new FormatException($"Unexpected SV model '{svModel}'.");
            }
            return new OemInformation
            {
                HardwareModel = parts[0],
                SoftwareRevision = parts[1],
                LantedorPartNumber = parts[2],
                LantedorSerialNumber = parts[3]
            };
        }
    }
}

namespace TelroTo.Business.Interfaces
{
    public interface IPeerFinder
    {
        Uri GetActiveProxy();
    }
}

namespace TelroTo.Business.Managers
{
    public class Slave
    {
        public string GusId { get; set; }
        public string ThumbprintSha256 { get; set; }
    }

    public class ClientCertificate
    {
        public string ThumbprintSha256 { get; set; }
        public bool Active { get; set; }
    }

    public interface ISlaveManager
    {
        Slave GetSingle(string gusId);
    }

    public interface IClientCertificateManager
    {
        ClientCertificate GetSingle(string thumbprintSha256);
    }

    public interface IServerCertificateManager
    {
        void Remove(string endpoint);
    }

    public interface IProcessManager
    {
        bool IsProcessRunning(string processName);
    }

    public interface IScRestManager
    {
        ServerAdmin GetServerAdmin();
        User GetCurrentUserInfo(string webToken);
        User GetUser(Guid id);
    }
}

namespace TelroTo.Business.Diagnostics
{
    public interface IDiagnosticBusiness
    {
        void SetDiagnostic(DiagnosticEntry diagnosticEntry);
        IEnumerable<DiagnosticEntry> GetDiagnostics();
        IEnumerable<DiagnosticEntry> GetDiagnosticsByType(IEnumerable<DiagnosticType> diagnosticTypes);
    }
}

namespace TelroTo.Business.Repositories
{
    public interface IProductRepository
    {
        IEnumerable<Product> GetInstalledProducts();
    }
}
