using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using TelroTo.Common;
using TelroTo.Common.Diagnostics;
using TelroTo.Common.Exceptions;
using TelroTo.Common.Helpers;
using TelroTo.Host;
using TelroTo.Modules.Core.Authentication.Exceptions;
using TelroTo.Modules.Core.Facades;
using TelroTo.Modules.Core.Models;
using TelroTo.Modules.Core.Services;
using Xunit;

namespace TelroTo.Modules.Core.Tests
{
    /// <summary>
    /// The jobs that need no server, through the module loaded as the host loads it, and the rules they rest on.
    /// </summary>
    public class LocalJobsTests
    {
        /// <summary>
        /// Claim type that Privileges filters on; any other claims in an identity are ignored by
        /// the assertions.
        /// </summary>
        private const string Privilege = "https://schemas.lantedor.com/gus/identity/claims/v1/privilege";
        /// <summary>
        /// Every request built by Request carries this one certificate, whatever GusId it names.
        /// </summary>
        private static readonly string CertificateFile = Path.Combine(LoadedModule.Root, "example", "data", "slave-gus-01.cer");

        [Fact]
        public void GusTypeComesFromTheHost()
        {
            // HostStores.GetGusType returns UpdaterService.GusType unchanged, so the edit to Slave
            // is what the application service must report.
            using (var loaded = new LoadedModule(settings => settings.UpdaterService.GusType = GusType.Slave))
            {
                Assert.Equal(GusType.Slave, loaded.Resolve<IApplicationService>().GetGusType());
            }
        }

        [Fact]
        public void InstalledSoftwareGroupsAdditionalNamesInAnyCaseAndKeepsTheLast()
        {
            using (var loaded = new LoadedModule())
            {
                var service = loaded.Resolve<ILantedorSoftwareService>();
                // The version comes from the UpdatableSoftware dictionary, which HostStores
                // returns as it stands in the settings.
                Assert.Equal(new Version(3, 1, 0, 0), service.GetInstalledSoftwareVersions()[InstalledSoftwareType.UpdaterService]);
                var additional = service.GetAdditionalSoftwareVersions();
                // Two additional entries are expected, and one is looked up under its lower-case
                // name.
                Assert.Equal(2, additional.Count);
                Assert.Equal(new Version(1, 2, 0, 0), additional["lantedor genetec tools"]);
                Assert.Equal(new Version(5, 10, 2, 0), service.GetSecurityCenterVersion());
                // The features are expected as a single string, separated by a comma and a space.
                Assert.Equal("Directory, Archiver, Config Tool, Security Desk", service.SecurityCenterInstalledFeatures());
            }
        }

        [Fact]
        public void WithoutSecurityCenterThereIsNoVersionAndNoFeature()
        {
            // Only the SecurityCenter entry of UpdatableSoftware is removed, and
            // SecurityCenterSettings.Features is left alone. The empty feature string therefore
            // depends on that entry alone, not on the feature list.
            using (var loaded = new LoadedModule(settings => settings.UpdaterService.UpdatableSoftware.Remove(InstalledSoftwareType.SecurityCenter)))
            {
                var service = loaded.Resolve<ILantedorSoftwareService>();
                Assert.Null(service.GetSecurityCenterVersion());
                Assert.Equal(string.Empty, service.SecurityCenterInstalledFeatures());
            }
        }

        [Fact]
        public void MachineInformationHashesTheIdentifiersAndReadsTheOemModel()
        {
            using (var loaded = new LoadedModule())
            {
                var information = loaded.Resolve<IMachineInformationService>().GetMachineInformation();
                var obfuscator = new DataObfuscator();
                Assert.Equal(obfuscator.ObfuscateString(loaded.Host.Settings.Machine.WindowsSid), information.WindowsSIDHash);
                Assert.Equal(obfuscator.ObfuscateString(Environment.MachineName), information.MachineNameHash);
                Assert.Equal("SV-1000E", information.HardwareModel);
                Assert.Equal("LTD-SN-12345", information.LantedorSerialNumber);
                Assert.Equal("17763", information.OperatingSystemBuild);
                // Master and HasInternet true are what the unedited settings give.
                Assert.Equal(GusType.Master, information.GusType);
                Assert.True(information.HasInternet);
            }
        }

        [Fact]
        public void NoInternetWhenDisabledOrWhenNoCheckAnswersAndNoOemForAnUnknownModel()
        {
            // In the first module the flag turns the internet off, and an SvModel with no known
            // model should leave HardwareModel null.
            using (var loaded = new LoadedModule(settings =>
            {
                settings.InternetChecker.InternetDisabled = true;
                settings.Machine.SvModel = "unknown";
            }))
            {
                var information = loaded.Resolve<IMachineInformationService>().GetMachineInformation();
                Assert.False(information.HasInternet);
                Assert.Null(information.HardwareModel);
            }
            // In the second module the flag stays off, but HostNames and Urls are emptied, so the
            // ping and HTTP checks have nothing to reach. No answer is expected to count as no
            // internet.
            using (var loaded = new LoadedModule(settings =>
            {
                settings.InternetChecker.HostNames = new List<string>();
                settings.InternetChecker.Urls = new List<string>();
            }))
            {
                Assert.False(loaded.Resolve<IMachineInformationService>().GetMachineInformation().HasInternet);
            }
        }

        [Fact]
        public void HardwareInformationKeepsOnlyCompleteHardware()
        {
            using (var loaded = new LoadedModule())
            {
                var hardware = loaded.Resolve<IMachineInformationService>().GetMachineHardwareInformation();
                // These values come from the WMI data file that the settings name. Single fails if
                // more than one entry of a kind survives.
                Assert.Equal(1000202273280, hardware.DiskDrives.Single().Size);
                Assert.Equal(10, hardware.Processors.Single().NumberOfCores);
                Assert.Equal(2, hardware.PhysicalMemories.Count());
                Assert.Equal("NVIDIA Quadro P620", hardware.VideoControllers.Single().Name);
                // Only eth0 is an adapter with a speed that this machine has as an Ethernet interface.
                var hasEth0 = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Any(x =>
                    x.Id == "eth0" && x.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet);
                Assert.Equal(hasEth0 ? new[] { "eth0" } : new string[0], hardware.NetworkAdapters.Select(adapter => adapter.Id));
            }
        }

        [Fact]
        public void HardwareThatCannotBeReadGivesEmptyLists()
        {
            // The edit ignores the settings and points WMI_DATA_FILE at a relative name that is
            // not the settings' file. HostRegistration.Register otherwise sets this variable from
            // WmiDataFile.
            using (var loaded = new LoadedModule(_ => Environment.SetEnvironmentVariable("WMI_DATA_FILE", "missing.json")))
            {
                var hardware = loaded.Resolve<IMachineInformationService>().GetMachineHardwareInformation();
                Assert.Empty(hardware.DiskDrives);
                Assert.Empty(hardware.VideoControllers);
            }
        }

        [Fact]
        public void SystemIdAndCollectionPolicyComeFromSecurityCenter()
        {
            // SecurityCenterSystemInfoManager reads SystemId and CollectionPolicy from
            // SecurityCenterSettings. The policy is edited here, and the SystemId is the unedited
            // value.
            using (var loaded = new LoadedModule(settings => settings.SecurityCenter.CollectionPolicy = CollectionPolicy.Private))
            {
                var service = loaded.Resolve<ISystemInformationService>();
                Assert.Equal("SC-0042-7731", service.GetSystemId());
                Assert.Equal(CollectionPolicy.Private, service.GetCollectionPolicy());
            }
        }

        [Fact]
        public void EachFormOfAuthenticationGrantsItsPrivileges()
        {
            using (var loaded = new LoadedModule())
            {
                var service = loaded.Resolve<IAuthenticationService>();
                // A slave certificate grants exactly one privilege, and the admin web token grants
                // seven. Adding the debug key to the admin user name and password adds Api/Debug.
                Assert.Equal(new[] { "Api/Slave" }, Privileges(service.Authenticate(Request("slave-gus-01"))));
                Assert.Contains("Web", Privileges(service.Authenticate("admin", "gus-admin")));
                Assert.Equal(7, Privileges(service.Authenticate("admin-web-token")).Length);
                Assert.Contains("Api/Debug", Privileges(service.Authenticate("admin", "gus-admin", "e8f36aaf38a55c2c0636f17e")));
                // There is no assertion: the test only needs the reset to finish without throwing.
                service.ResetOnlineAuthenticationToken();
            }
        }

        [Fact]
        public void ClientCertificateRefusals()
        {
            using (var loaded = new LoadedModule())
            {
                var service = loaded.Resolve<IAuthenticationService>();
                // A known GusId without a certificate is refused with the invalid-certificate
                // code.
                Assert.Equal((int)GusAuthenticationErrorCode.InvalidCertificate,
                    Assert.Throws<ValidationException>(() => service.Authenticate(new ClientCertificateAuthenticationRequest { GusId = "slave-gus-01" })).Code);
                // HostStores.GetSingle matches GusId ignoring case and gives null when nothing
                // matches, which surfaces as GusNotFound.
                Assert.Equal((int)GusAuthenticationErrorCode.GusNotFound,
                    Assert.Throws<ValidationException>(() => service.Authenticate(Request("unknown-gus"))).Code);

                // HostStores reads the settings on every call, so each in-place edit changes the
                // very next authentication.
                loaded.Host.Settings.ClientCertificates[0].Active = false;
                Assert.Equal((int)GusAuthenticationErrorCode.InactiveCertificate,
                    Assert.Throws<ValidationException>(() => service.Authenticate(Request("slave-gus-01"))).Code);

                // With the list empty, the certificate lookup gives null. That is reported as
                // invalid, not inactive.
                loaded.Host.Settings.ClientCertificates.Clear();
                Assert.Equal((int)GusAuthenticationErrorCode.InvalidCertificate,
                    Assert.Throws<ValidationException>(() => service.Authenticate(Request("slave-gus-01"))).Code);

                // The certificate list is still empty here, yet a mismatch is expected, so the
                // slave's recorded thumbprint is compared before the list matters. The exception
                // carries the recorded value, 00FF.
                var expected = loaded.Host.Settings.Slaves[0].ThumbprintSha256 = "00FF";
                Assert.Equal(expected, Assert.Throws<CertificateMismatchException>(() => service.Authenticate(Request("slave-gus-01"))).ExpectedThumbprintSha256);
            }
        }

        [Fact]
        public void PasswordRefusalsAndTheEmptyPassword()
        {
            using (var loaded = new LoadedModule())
            {
                var service = loaded.Resolve<IAuthenticationService>();
                // Wrong or empty passwords, and an empty or wrong debug key, give null rather than
                // an exception. A correct debug key does not rescue a wrong password.
                Assert.Null(service.Authenticate("admin", "wrong"));
                Assert.Null(service.Authenticate("admin", ""));
                Assert.Null(service.Authenticate("admin", "gus-admin", ""));
                Assert.Null(service.Authenticate("admin", "gus-admin", "wrong-debug-key"));
                Assert.Null(service.Authenticate("admin", "wrong", "e8f36aaf38a55c2c0636f17e"));

                // With this stored password value, a call with a null user name and a null
                // password is expected to get only Api/SecurityCenterCompact.
                loaded.Host.Settings.UpdaterService.Password = "10000:MDEyMzQ1Njc4OWFiY2RlZg==:DRIR0IOOCy89ZZwgQ7SaPV0PFKTbIsud8ziu+NlfWDE=";
                Assert.Equal(new[] { "Api/SecurityCenterCompact" }, Privileges(service.Authenticate(null, null)));
            }
        }

        [Fact]
        public void SecurityCenterWebTokenRefusalsAndRoles()
        {
            using (var loaded = new LoadedModule())
            {
                var service = loaded.Resolve<IAuthenticationService>();
                // HostStores.GetCurrentUserInfo matches tokens exactly and throws for an unknown
                // one. Authenticate is still expected to return null for unknown, blank and viewer
                // tokens.
                Assert.Equal(new[] { "Web" }, Privileges(service.Authenticate("operator-web-token")));
                Assert.Equal(new[] { "Api/Notifications" }, Privileges(service.Authenticate("server-web-token")));
                Assert.Null(service.Authenticate("viewer-web-token"));
                Assert.Null(service.Authenticate("unknown-web-token"));
                Assert.Null(service.Authenticate(" "));

                // GetServerAdmin reports SecurityCenter.InstalledVersion, so lowering it to 5.7.9
                // is expected to refuse even the admin token.
                loaded.Host.Settings.SecurityCenter.InstalledVersion = new Version(5, 7, 9);
                Assert.Null(service.Authenticate("admin-web-token"));

                // Unlike the other refusals, disabled integration throws with its own code. The
                // version is still 5.7.9 at this point, so the integration check is made before
                // the version check.
                loaded.Host.Settings.MasterGus.IsScGusIntegrationDisabled = true;
                Assert.Equal(AuthenticationErrorCode.ScGusIntegrationDisabled,
                    Assert.Throws<AuthenticationException>(() => service.Authenticate("admin-web-token")).AuthenticationErrorCode);
            }
        }

        [Fact]
        public void DiagnosticsAreSetListedAndListedByType()
        {
            using (var loaded = new LoadedModule())
            {
                var service = loaded.Resolve<IDiagnosticService>();
                // DiagnosticBusiness keeps one entry per type and code. The third call replaces
                // the first, which leaves two entries, and the Error filter finds only the message
                // "again".
                service.SetDiagnostic(new DiagnosticEntry { Type = DiagnosticType.Error, Code = 1, Message = "first" });
                service.SetDiagnostic(new DiagnosticEntry { Type = DiagnosticType.Warning, Code = 2, Message = "slow" });
                service.SetDiagnostic(new DiagnosticEntry { Type = DiagnosticType.Error, Code = 1, Message = "again" });
                Assert.Equal(2, service.GetDiagnostics().Count());
                Assert.Equal("again", service.GetDiagnosticsByType(new[] { DiagnosticType.Error }).Single().Message);
            }
        }

        [Fact]
        public void ChangingTheMasterUnpinsOnlyTheOldMastersCertificate()
        {
            using (var loaded = new LoadedModule())
            {
                // This is the live dictionary that HostStores.Remove edits, so it shows each
                // removal without reloading.
                var pinned = loaded.Host.Settings.PinnedServerCertificates;
                // Update edits the settings and raises Change. An upper-case form of this address
                // is expected to unpin nothing, so both entries stay.
                loaded.Host.Update(settings => settings.UpdaterService.MasterGusAddress = "MASTER-GUS.localhost");
                Assert.Equal(2, pinned.Count);

                // A different host leaves only that host's entry, keyed as host:443.
                loaded.Host.Update(settings => settings.UpdaterService.MasterGusAddress = "other-gus.localhost");
                Assert.Equal(new[] { "other-gus.localhost:443" }, pinned.Keys);

                // With no master address, every pinned entry is removed.
                loaded.Host.Update(settings => settings.UpdaterService.MasterGusAddress = null);
                Assert.Empty(pinned);
            }
        }

        [Fact]
        public void InstalledProductsAreMappedFromEveryKindOfProduct()
        {
            using (var loaded = new LoadedModule())
            {
                // HostStores.GetInstalledProducts concatenates LantedorProducts and
                // GenericProducts, so the count covers both lists.
                var products = loaded.Resolve<IUpdaterServiceFacade>().GetInstalledProducts().ToList();
                Assert.Equal(3, products.Count);
                Assert.Equal(new Version(15, 0, 2000, 5), products.Single(product => product.Name.StartsWith("Microsoft")).Version);
            }
        }

        private static ClientCertificateAuthenticationRequest Request(string gusId)
        {
            // Each call reads a new X509Certificate2 from the file.
            return new ClientCertificateAuthenticationRequest { GusId = gusId, Certificate = new X509Certificate2(CertificateFile) };
        }

        private static string[] Privileges(ClaimsIdentity identity)
        {
            // Only claims of the privilege type are kept, in the identity's order, so the array
            // comparisons in the tests depend on that order.
            return identity.FindAll(Privilege).Select(claim => claim.Value).ToArray();
        }
    }
}
