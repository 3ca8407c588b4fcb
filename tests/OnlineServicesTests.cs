// The jobs that talk to the online services through the loaded module, and their rules, against the
// stand-in servers (stubs/start-servers.sh; .ci/run starts them). The stand-in's own routes (standin/...) steer it
// and show what it received.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TelroTo.Common;
using TelroTo.Common.Exceptions.ProxyExceptions;
using TelroTo.Common.Logging;
using TelroTo.Host;
using TelroTo.Modules.Core.Business;
using TelroTo.Modules.Core.Factories;
using TelroTo.Modules.Core.Proxies.GusWebServiceProxy.Models;
using TelroTo.Modules.Core.Proxies.OnlineServiceProxies;
using TelroTo.Modules.Core.Proxies.Services;
using TelroTo.Modules.Core.Proxies.SystemReportProxy.Models;
using TelroTo.Modules.Core.Services;
using Xunit;

namespace TelroTo.Modules.Core.Tests
{
    // Alone: the online logger hears every logger of the process, and the stand-in's settings are shared.
    [CollectionDefinition("Online services", DisableParallelization = true)]
    public class OnlineServicesCollection
    {
    }

    [Collection("Online services")]
    public class OnlineServicesTests : IDisposable
    {
        /// <summary>
        /// Read once from the settings file, so tests that later move SystemReportServiceUrl
        /// through an edit or Host.Update still steer and read the server at its original address.
        /// </summary>
        private static readonly Uri Online = new Uri(HostSettings.Load(LoadedModule.SettingsPath).SystemReportServiceUrl);
        /// <summary>
        /// Relative routes such as "received/GusLog" or "token-lifetime/2" resolve under standin/
        /// because this base address ends with a slash.
        /// </summary>
        private static readonly HttpClient StandIn = new HttpClient { BaseAddress = new Uri(Online, "standin/") };

        /// <summary>
        /// Every test starts with a token lifetime of 3600 s and refresh status 0, because the
        /// server keeps these between requests and some tests change them.
        /// </summary>
        public OnlineServicesTests()
        {
            Steer(HttpMethod.Put, "token-lifetime/3600");
            Steer(HttpMethod.Put, "refresh-status/0");
        }

        /// <summary>
        /// Restores the same values after each test, including a failed one, so a 2-second lifetime
        /// or a refused refresh does not carry over.
        /// </summary>
        public void Dispose()
        {
            Steer(HttpMethod.Put, "token-lifetime/3600");
            Steer(HttpMethod.Put, "refresh-status/0");
        }

        [Fact]
        public void TokenCarriesTheSystemIdAndIsCached()
        {
            using (var loaded = new LoadedModule())
            {
                var provider = loaded.Resolve<IAuthenticationProvider>();
                var token = provider.GetToken();
                Assert.Equal(loaded.Host.Settings.SecurityCenter.SystemId, token.SystemId);
                Assert.False(token.IsExpired);
                // A second call returns the same access token, so the provider answers from its
                // cache rather than authenticating again.
                Assert.Equal(token.AccessToken, provider.GetToken().AccessToken);

                loaded.Resolve<IAuthenticationService>().ResetOnlineAuthenticationToken();
                // After the reset the cache is empty, and the next call has to authenticate and
                // gets a different token.
                Assert.NotEqual(token.AccessToken, provider.GetToken().AccessToken);
            }
        }

        [Fact]
        public void MachineReportIsNeededUntilSubmitted()
        {
            using (var loaded = new LoadedModule(settings => settings.SecurityCenter.CollectionPolicy = CollectionPolicy.Public))
            {
                // The hashes are fresh GUIDs, so the server has never seen this machine and
                // IsMachineReportNeeded starts out true.
                var report = MachineReport();
                Assert.True(Reports(loaded).IsMachineReportNeeded(report.WindowsSIDHash, report.MachineNameHash));
                Assert.True(Reports(loaded).SubmitMachineReport(report));
                Assert.False(Reports(loaded).IsMachineReportNeeded(report.WindowsSIDHash, report.MachineNameHash));
                Assert.False(string.IsNullOrEmpty(Reports(loaded).GetApiVersion()));

                // A cloud upload backlog of more than 2 GB reaches the service whole.
                var stats = new ArchiverStatsReport { SystemIdHash = Guid.NewGuid().ToString("N"), ArchiverStats = new[] { new ArchiverStat { CloudArchivesBacklogSizeInBytes = 3221225472 } } };
                Assert.True(Reports(loaded).SubmitArchiverStatsReport(stats));
                // Reads back what the server recorded for ArchiverStatsReport. 3221225472 is 3
                // GiB, above Int32.MaxValue (2147483647), so the value only matches if it was sent
                // as a 64-bit number.
                Assert.Equal(3221225472, (long)Received("ArchiverStatsReport")["Body"]["ArchiverStats"][0]["CloudArchivesBacklogSizeInBytes"]);

                // The report holds a single video model at firmware 9.0. The expected status and
                // version are what the server answers for that model.
                var recommended = Reports(loaded).GetRecommendedFirmwareReport(new FirmwareReport
                {
                    VideoModelFirmwares = new[] { new ModelFirmware { Manufacturer = "Axis", ModelName = "P3245-V", FirmwareVersion = "9.0" } }.ToList()
                });
                Assert.Equal(RecFirmwareStatus.Recommended, recommended.VideoRecommendedFirmwares.Single().Status);
                Assert.Equal("10.12.220", recommended.VideoRecommendedFirmwares.Single().FirmwareVersion);
            }
        }

        [Fact]
        public void OnlineLogIsSubmittedAndCleared()
        {
            using (var loaded = new LoadedModule())
            {
                // A fresh GUID lets the later check find this test's own entry among whatever else
                // the process has logged.
                var marker = Guid.NewGuid().ToString();
                Warn(loaded, marker);
                // A warning from an ordinary logger is also captured as an online log entry, so
                // the count rises above zero without any call to the online logger.
                Assert.True(OnlineLog(loaded).GetOnlineLogEntriesCount() > 0);

                loaded.Resolve<IOnlineLoggerService>().SubmitLogs();
                // A successful submission empties the store. The marker then has to appear in the
                // body the server recorded under GusLog.
                Assert.Equal(0, OnlineLog(loaded).GetOnlineLogEntriesCount());
                Assert.Contains(marker, Received("GusLog")["Body"].ToString());
            }
        }

        [Fact]
        public async Task UploadedFileIsKeptWithItsSize()
        {
            using (var loaded = new LoadedModule())
            {
                // The unique temporary name keeps runs apart, and the finally block deletes the
                // file even when an assertion fails.
                var path = Path.Combine(Path.GetTempPath(), $"upload-{Guid.NewGuid():N}.txt");
                File.WriteAllText(path, string.Concat(Enumerable.Repeat("stand-in upload ", 100)));
                try
                {
                    var service = loaded.Resolve<IGusWebServiceFactory>().GetGusWebService();
                    // The upload takes two steps. RequestUpload announces the name and size and
                    // returns an id and a URL, and SubmitFile then sends the bytes to that URL.
                    var upload = await service.RequestUpload(new FileUploadRequest
                    {
                        ProductId = Guid.NewGuid(),
                        FileName = Path.GetFileName(path),
                        FileSize = new FileInfo(path).Length
                    });
                    Assert.NotNull(upload.Url);
                    UploadResult result;
                    using (var file = File.OpenRead(path))
                        result = await service.SubmitFile(upload.Url.ToString(), file);

                    Assert.Equal(upload.Id, result.Id);
                    Assert.Equal(FileUploadState.Completed, result.State);
                    // The server keeps each upload under stubs/data/received/uploads as
                    // "{id}-{file name}". Equal lengths show that all 1600 bytes arrived.
                    var kept = Path.Combine(LoadedModule.Root, "stubs", "data", "received", "uploads", $"{upload.Id}-{Path.GetFileName(path)}");
                    Assert.Equal(new FileInfo(path).Length, new FileInfo(kept).Length);
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        [Theory]
        [InlineData(CollectionPolicy.Private)]
        [InlineData(CollectionPolicy.Anonymous)]
        [InlineData(CollectionPolicy.Public)]
        public void CollectionPolicyLeavesFieldsOutOfTheReport(CollectionPolicy policy)
        {
            using (var loaded = new LoadedModule(settings => settings.SecurityCenter.CollectionPolicy = policy))
            {
                var report = MachineReport();
                Assert.True(Reports(loaded).SubmitMachineReport(report));

                // The recorded request carries the policy as its integer value in text under
                // CollectionPolicy, with the report itself under Body.
                var received = Received("MachineReport");
                var body = (JObject)received["Body"];
                Assert.Equal(((int)policy).ToString(), (string)received["CollectionPolicy"]);
                Assert.Equal(report.SecurityCenterInstalledFeatures, (string)body["SecurityCenterInstalledFeatures"]);
                var raw = new[] { "WindowsSID", "MachineName", "MacAddresses", "HardwareSerialNumber", "DirectoryName" };
                var hashesAndOthers = new[] { "WindowsSIDHash", "MachineNameHash", "SystemIdHash", "OperatingSystemName", "Processors" };
                // Raw identifying fields are present only under Public. For Anonymous, for
                // example, body["WindowsSID"] must be null.
                Assert.All(raw, name => Assert.Equal(policy == CollectionPolicy.Public, body[name] != null));
                // Hashes, OS name and processors are present under Anonymous and Public and absent
                // under Private, so Anonymous sends WindowsSIDHash but not WindowsSID.
                Assert.All(hashesAndOthers, name => Assert.Equal(policy != CollectionPolicy.Private, body[name] != null));
                // IsTestUnit is expected under every policy, Private included.
                Assert.NotNull(body["IsTestUnit"]);
            }
        }

        [Fact]
        public void ExpiredTokenIsRefreshed()
        {
            using (var loaded = new LoadedModule())
            {
                // The 2-second lifetime is set before the first GetToken, so the token fetched
                // next carries it. Sleeping 3 s puts that token past its expiry.
                Steer(HttpMethod.Put, "token-lifetime/2");
                var provider = loaded.Resolve<IAuthenticationProvider>();
                var token = provider.GetToken();
                Thread.Sleep(3000);
                Assert.True(token.IsExpired);

                var refreshed = provider.GetToken();
                Assert.NotEqual(token.AccessToken, refreshed.AccessToken);
                // The expired token is replaced by a new access token for the same SystemId.
                Assert.Equal(token.SystemId, refreshed.SystemId);
            }
        }

        [Theory]
        [InlineData(400)]
        [InlineData(401)]
        [InlineData(403)]
        [InlineData(500)]
        public void RefreshRefusedGetsANewTokenOnlyFor400_401_403(int status)
        {
            using (var loaded = new LoadedModule())
            {
                Steer(HttpMethod.Put, "token-lifetime/2");
                var provider = loaded.Resolve<IAuthenticationProvider>();
                var token = provider.GetToken();
                // The refusal status is set only after the first token is taken, so the first
                // authentication succeeds and only the refresh after expiry meets the status.
                Steer(HttpMethod.Put, $"refresh-status/{status}");
                Thread.Sleep(3000);

                var next = provider.GetToken();
                // For 500 the provider gives up and returns null. For 400, 401 and 403 it gets a
                // fresh, unexpired token instead.
                if (status == 500)
                {
                    Assert.Null(next);
                }
                else
                {
                    Assert.NotEqual(token.AccessToken, next.AccessToken);
                    Assert.False(next.IsExpired);
                }
            }
        }

        [Fact]
        public void TokenIsResetWhenTheSystemIdChanges()
        {
            using (var loaded = new LoadedModule())
            {
                var provider = loaded.Resolve<IAuthenticationProvider>();
                Assert.Equal(loaded.Host.Settings.SecurityCenter.SystemId, provider.GetToken().SystemId);

                // Changing SystemId on the loaded host makes the next GetToken return a token for
                // the new id instead of the cached one.
                loaded.Host.Update(settings => settings.SecurityCenter.SystemId = "SC-OTHER-0001");
                Assert.Equal("SC-OTHER-0001", provider.GetToken().SystemId);

                loaded.Host.Update(settings => settings.SecurityCenter.SystemId = null);
                // Without a SystemId the provider returns an anonymous token rather than null.
                Assert.True(provider.GetToken().IsAnonymous);
            }
        }

        [Fact]
        public void OnlineLogIsKeptThroughThreeFailedTriesAndDroppedAfter()
        {
            using (var loaded = new LoadedModule())
            {
                var business = OnlineLog(loaded);
                Warn(loaded, "kept until dropped");
                // Every request under standin/status/500/ is answered with 500, so from here each
                // submission fails. The entry written just before is still waiting to be sent.
                loaded.Host.Update(settings => settings.SystemReportServiceUrl = new Uri(Online, "standin/status/500/").ToString());
                // Each failed try raises the counter by one and keeps the entries: 1, 2, 3.
                for (var tries = 1; tries <= 3; tries++)
                {
                    loaded.Resolve<IOnlineLoggerService>().SubmitLogs();
                    Assert.Equal(tries, business.GetSubmissionTriesCount());
                    Assert.True(business.GetOnlineLogEntriesCount() > 0);
                }

                // The fourth failure drops the entries and resets the counter to 0 instead of
                // counting a fourth try.
                loaded.Resolve<IOnlineLoggerService>().SubmitLogs();
                Assert.Equal(0, business.GetSubmissionTriesCount());
                Assert.Equal(0, business.GetOnlineLogEntriesCount());
            }
        }

        [Fact]
        public void OnlineLogUnderPolicyOffIsNeitherKeptNorSent()
        {
            using (var loaded = new LoadedModule())
            {
                var business = OnlineLog(loaded);
                var marker = Guid.NewGuid().ToString();
                Warn(loaded, marker);
                var count = business.GetOnlineLogEntriesCount();
                // Under Off a new warning is not stored, so the count stays at the value taken
                // before the switch.
                loaded.Host.Update(settings => settings.SecurityCenter.CollectionPolicy = CollectionPolicy.Off);
                Warn(loaded, "not kept");
                Assert.Equal(count, business.GetOnlineLogEntriesCount());

                // Submitting under Off clears the stored entries without sending them. Received
                // returns null when nothing of kind GusLog was recorded, hence the
                // null-conditional chain and the empty string.
                loaded.Resolve<IOnlineLoggerService>().SubmitLogs();
                Assert.Equal(0, business.GetOnlineLogEntriesCount());
                Assert.DoesNotContain(marker, Received("GusLog")?["Body"]?.ToString() ?? "");
            }
        }

        [Theory]
        [InlineData(400)]
        [InlineData(401)]
        [InlineData(403)]
        [InlineData(404)]
        [InlineData(500)]
        [InlineData(503)]
        public void ProxyErrorStatuses(int status)
        {
            // Every request under standin/status/{status}/ is answered with that status, so
            // GetApiVersion meets it on its first call.
            using (var loaded = new LoadedModule(settings => settings.SystemReportServiceUrl = new Uri(Online, $"standin/status/{status}/").ToString()))
            {
                var exception = Record.Exception(() => Reports(loaded).GetApiVersion());
                // 503 becomes ServiceUnavailableException. Every other status in the list comes
                // back as the HttpException type, whose GetHttpCode is invoked by reflection and
                // compared.
                if (status == 503)
                {
                    Assert.IsType<ServiceUnavailableException>(exception);
                }
                else
                {
                    // System.Web.HttpException, carrying the status
                    Assert.Equal("HttpException", exception.GetType().Name);
                    Assert.Equal(status, (int)exception.GetType().GetMethod("GetHttpCode").Invoke(exception, null));
                }
            }
        }

        [Fact]
        public void ReportsWithoutAValidTokenGet401()
        {
            // No token: the authentication service is not where the settings say.
            using (var loaded = new LoadedModule(settings => settings.AuthenticateServiceUrl = new Uri(Online, "standin/status/404/").ToString()))
            {
                // With the authentication address answering 404, the provider returns null rather
                // than throwing.
                Assert.Null(loaded.Resolve<IAuthenticationProvider>().GetToken());
                var exception = Record.Exception(() => Reports(loaded).GetApiVersion());
                // The report request then goes out without a valid token, and the failure carries
                // 401 rather than the 404 of the authentication address.
                Assert.Equal(401, (int)exception.GetType().GetMethod("GetHttpCode").Invoke(exception, null));
            }
        }

        /// <summary>
        /// Resolves the factory and asks it for a report service on every call, so each use gets
        /// whatever the factory returns at that moment.
        /// </summary>
        private static ISystemReportService Reports(LoadedModule loaded) =>
            loaded.Resolve<ISystemReportServiceFactory>().GetSystemReportService();

        /// <summary>
        /// The cast to OnlineLoggerBusiness throws InvalidCastException if IOnlineLoggerBusiness
        /// resolves to another class.
        /// </summary>
        private static OnlineLoggerBusiness OnlineLog(LoadedModule loaded) => (OnlineLoggerBusiness)loaded.Resolve<IOnlineLoggerBusiness>();

        private static void Warn(LoadedModule loaded, string message)
        {
            // The message goes in as the argument of "{0}", so braces in it are printed as they
            // are and not read as a format. The logger is disposed after this one warning.
            using (var logger = loaded.Resolve<ILogHelperFactory>().CreateLoggerHelper("OnlineServicesTests"))
                logger.TraceWarning("{0}", message);
        }

        /// <summary>
        /// Every field is filled, so each policy has something to leave out. The fresh GUID hashes
        /// make each call a machine the server has not seen before.
        /// </summary>
        private static MachineReport MachineReport() => new MachineReport
        {
            WindowsSID = "S-1-5-21-1-2-3-1001",
            WindowsSIDHash = Guid.NewGuid().ToString("N"),
            MachineName = "TEST-MACHINE",
            MachineNameHash = Guid.NewGuid().ToString("N"),
            MacAddresses = "00:11:22:33:44:55",
            HardwareSerialNumber = "SN-TEST",
            DirectoryName = "TEST-DIRECTORY",
            SystemId = "SC-TEST",
            SystemIdHash = Guid.NewGuid().ToString("N"),
            OperatingSystemName = "Windows Server 2019",
            Processors = { new Proxies.SystemReportProxy.Models.Hardware.Processor { Name = "CPU", NumberOfCores = 4 } },
            SecurityCenterInstalledFeatures = Guid.NewGuid().ToString(), // kept under every policy: tells this report apart
            IsTestUnit = true
        };

        /// <summary>
        /// Returns null when the server answers 404, meaning nothing of that kind has been
        /// recorded. Any other answer is parsed as JSON, and .Result blocks until it arrives.
        /// </summary>
        private static JObject Received(string kind)
        {
            using (var response = StandIn.GetAsync($"received/{kind}").Result)
                return response.StatusCode == HttpStatusCode.NotFound ? null : JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// EnsureSuccessStatusCode throws HttpRequestException when the server refuses the route,
        /// so a bad steering request fails the test at once.
        /// </summary>
        private static void Steer(HttpMethod method, string route)
        {
            using (var response = StandIn.SendAsync(new HttpRequestMessage(method, route)).Result)
                response.EnsureSuccessStatusCode();
        }
    }
}
