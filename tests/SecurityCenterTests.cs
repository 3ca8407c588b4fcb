/*
 * Runs the Security Center proxies, the REST data provider and the hub manager of a loaded module
 * against a server. The expected values are read from securitycenter.json. Items filters one of
 * the file's lists by its IsFederated flag, so expected sequences line up in file order with what
 * a proxy returns. Query creates one proxy per call, from the host's settings or from given
 * options, runs one async query to completion and disposes the proxy. The hub test additionally
 * posts to the server's push routes through Push and waits for the events to come back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Security;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TelroTo.Common;
using TelroTo.Common.Logging;
using TelroTo.Modules.Core.Factories;
using TelroTo.Modules.Core.Proxies;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Events;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.RestDataProvider;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.RestDataProvider.Exceptions;
using Xunit;

namespace TelroTo.Modules.Core.Tests
{
    /// <summary>
    /// The Security Center jobs through the loaded module, against the Security Center stand-in
    /// (stubs/start-servers.sh) that answers from stubs/data/securitycenter.json.
    /// </summary>
    public class SecurityCenterTests
    {
        /// <summary>
        /// Read once when the class is first used. A missing file or bad JSON fails the type's
        /// initialization and with it every test in the class.
        /// </summary>
        private static readonly JObject Data = JObject.Parse(File.ReadAllText(Path.Combine(LoadedModule.Root, "stubs", "data", "securitycenter.json")));
        private static readonly string Password = (string)Data["Authentication"]["Password"];
        private static readonly string WebToken = (string)Data["Authentication"]["WebToken"];
        /// <summary>
        /// Of the two tokens, the read-only one lets reads through but is refused on writes, as the
        /// error test below shows.
        /// </summary>
        private static readonly string ReadOnlyWebToken = (string)Data["Authentication"]["ReadOnlyWebToken"];
        private static readonly Uri RestBase = new Uri("https://localhost:443/rest/");

        /// <summary>
        /// With All every item is kept. Otherwise an item without IsFederated counts as not
        /// federated: a Federated filter drops it, and a NotFederated filter keeps it.
        /// </summary>
        private static IEnumerable<JObject> Items(string list, FederatedState state = FederatedState.All) =>
            Data[list].Cast<JObject>().Where(item => state == FederatedState.All
                || ((bool?)item["IsFederated"] ?? false) == (state == FederatedState.Federated));

        private static Guid Id(JToken item) => Guid.Parse((string)item["Id"]);

        /// <summary>
        /// Each call gets its own proxy, so options never carry over between queries.
        /// GetAwaiter().GetResult() rethrows the task's own exception rather than an
        /// AggregateException, which lets Assert.Throws match AuthenticationException or
        /// ApiException directly.
        /// </summary>
        private static T Query<T>(LoadedModule loaded, Func<ISecurityCenterProxy, Task<T>> query, SecurityCenterProxyOptions options = null)
        {
            var factory = loaded.Resolve<ISecurityCenterProxyFactory>();
            using (var proxy = options == null ? factory.GetSecurityCenterProxy() : factory.GetSecurityCenterProxy(options))
            {
                return query(proxy).GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void TheFactorysProxyAnswersEveryQueryFromTheDataFile()
        {
            using (var loaded = new LoadedModule())
            {
                // The first role whose RoleTypeId is the archiver type id supplies the archiver
                // used for agents and stats below.
                var archiverId = Id(Data["Roles"].First(role => (string)role["RoleTypeId"] == RoleTypeIds.ArchiverId));
                var videoUnit = Items("VideoUnits", FederatedState.NotFederated).First();

                // Assert.Equal on sequences is order-sensitive, so each list call without a
                // federation argument has to return exactly the non-federated items, in the file's
                // order.
                Assert.Equal(Items("AccessControlUnits", FederatedState.NotFederated).Select(Id), Query(loaded, p => p.GetAccessControlUnits()).Select(u => u.Id));
                Assert.Equal(Items("LprUnits", FederatedState.NotFederated).Select(Id), Query(loaded, p => p.GetLPRUnits()).Select(u => u.Id));
                // Video units are compared by name, and cameras by the GUID of their Unit.
                Assert.Equal(Items("VideoUnits", FederatedState.NotFederated).Select(u => (string)u["Name"]), Query(loaded, p => p.GetVideoUnits()).Select(u => u.Name));
                Assert.Equal(Items("Patrollers", FederatedState.NotFederated).Select(Id), Query(loaded, p => p.GetPatrollers()).Select(u => u.Id));
                Assert.Equal(Items("InterfaceModules", FederatedState.NotFederated).Select(Id), Query(loaded, p => p.GetInterfaceModules()).Select(u => u.Id));
                var cameras = Query(loaded, p => p.GetCameras()).ToList();
                Assert.Equal(Items("Cameras", FederatedState.NotFederated).Select(c => Guid.Parse((string)c["Unit"])), cameras.Select(c => c.Unit));
                Assert.Equal(Items("Roles", FederatedState.NotFederated).Select(Id), Query(loaded, p => p.GetRoles()).Select(r => r.Id));
                // Agents are picked by RoleId alone, with no federation filter, and must match
                // those of the archiver.
                Assert.Equal(Data["Agents"].Where(a => Guid.Parse((string)a["RoleId"]) == archiverId).Select(Id),
                    Query(loaded, p => p.GetAgents(archiverId)).Select(a => a.Id));

                var database = Query(loaded, p => p.GetDatabaseDetails());
                Assert.Equal((string)Data["DirectoryDatabase"]["SourceName"], database.SourceName);
                Assert.Equal(DatabaseState.Connected, database.CurrentState);
                var serverAdmin = Query(loaded, p => p.GetServerAdmin());
                Assert.Equal((string)Data["ServerAdmin"]["Directory_License_ValidationKey"], serverAdmin.ValidationKey);
                Assert.Equal((string)Data["ServerAdmin"]["LantedorServer_General_Version"], serverAdmin.SecurityCenterVersion);
                Assert.Equal((string)Data["License"]["Status"], Query(loaded, p => p.GetLicenseDetails()).Status);
                Assert.Equal((string)videoUnit["Config"]["DriverName"], Query(loaded, p => p.GetVideoUnitSpecificConfig(Id(videoUnit))).DriverName);
                // The stat takes the id as a string, and the file keys ArchiverStats by
                // Guid.ToString(): lowercase with hyphens.
                var stat = Query(loaded, p => p.GetArchiverStat(archiverId.ToString()));
                Assert.Equal((int)Data["ArchiverStats"][archiverId.ToString()]["ActiveCameras"], stat.ActiveCameras);
                // Read as long?, so a missing backlog in the file expects null rather than failing
                // the read.
                Assert.Equal((long?)Data["ArchiverStats"][archiverId.ToString()]["CloudArchivesBacklogSizeInBytes"], stat.CloudArchivesBacklogSizeInBytes);
                Assert.Single(stat.DiskGroup);

                // The firmware report put to Security Center reads back.
                var report = Query(loaded, p => p.GetRecommendedFirmwareReport());
                // "xx-" plus six hex characters is new on each run, so reading it back proves this
                // run's write rather than an earlier one.
                var language = "xx-" + Guid.NewGuid().ToString("N").Substring(0, 6);
                report.FallbackLanguage = language;
                // The added entry carries the same marker as its ModelName, so Single can find it
                // among the entries already in the report.
                report.RecommendedFirmwares.Add(new RecommendedFirmware { EntityType = EntityType.VideoUnits, ModelName = language, Status = RecFirmwareStatus.Critical });
                // The update must report success, and the next Query reads it back through a new
                // proxy.
                Assert.True(Query(loaded, p => p.UpdateRecommendedFirmwareReport(report)));
                var readBack = Query(loaded, p => p.GetRecommendedFirmwareReport());
                Assert.Equal(language, readBack.FallbackLanguage);
                Assert.Equal(RecFirmwareStatus.Critical, readBack.RecommendedFirmwares.Single(f => f.ModelName == language).Status);
            }
        }

        [Fact]
        public void FederationFiltersOnIsFederated()
        {
            using (var loaded = new LoadedModule())
            {
                // For each of the three states, units, cameras and roles must match the file's
                // items, compared by id in file order.
                foreach (var state in new[] { FederatedState.NotFederated, FederatedState.Federated, FederatedState.All })
                {
                    Assert.Equal(Items("VideoUnits", state).Select(Id), Query(loaded, p => p.GetVideoUnits(state)).Select(u => u.Id));
                    Assert.Equal(Items("Cameras", state).Select(Id), Query(loaded, p => p.GetCameras(state)).Select(u => u.Id));
                    Assert.Equal(Items("Roles", state).Select(Id), Query(loaded, p => p.GetRoles(state)).Select(u => u.Id));
                }
                // Federated units must also have IsFederated set on the returned object, not just
                // appear in the list.
                Assert.All(Query(loaded, p => p.GetVideoUnits(FederatedState.Federated)), unit => Assert.True(unit.IsFederated));
                Assert.All(Query(loaded, p => p.GetLPRUnits()), unit => Assert.False(unit.IsFederated));
                // Together with the line above: the file has federated LPR units, so the default
                // call, which returned none, really filtered them out.
                Assert.NotEmpty(Query(loaded, p => p.GetLPRUnits(FederatedState.Federated)));
            }
        }

        [Fact]
        public void ARoleOfAnArchiverTypeComesBackAsArchiver()
        {
            using (var loaded = new LoadedModule())
            {
                // All roles, federated ones included, so every archiver in the file is checked.
                var roles = Query(loaded, p => p.GetRoles(FederatedState.All)).ToList();
                var archiverTypeId = Guid.Parse(RoleTypeIds.ArchiverId);
                Assert.Contains(roles, role => role.RoleTypeId == archiverTypeId);
                foreach (var role in roles)
                {
                    // The exact type is compared: the archiver type id must give Archiver, and any
                    // other role must give the base Role class, not another subclass.
                    Assert.Equal(role.RoleTypeId == archiverTypeId ? typeof(Archiver) : typeof(Role), role.GetType());
                }
                // Every role flagged IsVideoWatermarking in the file must come back as an Archiver
                // with the flag set, in file order.
                var watermarking = Data["Roles"].Where(r => (bool?)r["IsVideoWatermarking"] == true).Select(Id).ToList();
                Assert.Equal(watermarking, roles.OfType<Archiver>().Where(a => a.IsVideoWatermarking).Select(a => a.Id));
            }
        }

        [Fact]
        public void UnitsByIdsAcrossKindsAndEntityByIdOfAGivenType()
        {
            using (var loaded = new LoadedModule())
            {
                var local = Items("AccessControlUnits", FederatedState.NotFederated).First();
                var federated = Items("VideoUnits", FederatedState.Federated).First();
                var video = Items("VideoUnits", FederatedState.NotFederated).First();
                // The ids are a local access control unit, a federated video unit, a local video
                // unit and a random GUID that matches nothing.
                var ids = new[] { Id(local), Id(federated), Id(video), Guid.NewGuid() };

                // By default only the two local units come back. Both sides are sorted because the
                // order across kinds is not assumed.
                Assert.Equal(new[] { Id(local), Id(video) }.OrderBy(x => x), Query(loaded, p => p.GetUnits(ids)).Select(u => u.Id).OrderBy(x => x));
                // With All the federated unit is added, giving 3; the unknown GUID is still
                // dropped without an error.
                Assert.Equal(3, Query(loaded, p => p.GetUnits(ids, FederatedState.All)).Count());
                // An empty id array yields an empty result rather than an exception.
                Assert.Empty(Query(loaded, p => p.GetUnits(new Guid[0])));

                // GetEntity<T> returns the requested type, with nested data such as Config filled
                // in.
                var unit = Query(loaded, p => p.GetEntity<VideoUnit>(Id(video)));
                Assert.IsType<VideoUnit>(unit);
                Assert.Equal((string)video["HostName"], unit.HostName);
                Assert.Equal((string)video["Config"]["DriverName"], unit.Config.DriverName);
                var cameraData = Data["Cameras"].First();
                var camera = Query(loaded, p => p.GetEntity<Camera>(Id(cameraData)));
                Assert.Equal(Guid.Parse((string)cameraData["Unit"]), camera.Unit);
                Assert.Equal(EntityType.Cameras, camera.EntityType);
                var agent = Query(loaded, p => p.GetEntity<Agent>(Id(Data["Agents"].First())));
                // The agent's RoleId is compared as a string, as it stands in the file.
                Assert.Equal((string)Data["Agents"].First()["RoleId"], agent.RoleId);
            }
        }

        [Fact]
        public void ErrorStatusesBecomeAuthenticationSecurityAndApiExceptions()
        {
            using (var loaded = new LoadedModule())
            {
                var wrongPassword = new SecurityCenterProxyOptions { BaseAddress = RestBase, RestPassword = Password + "-wrong" };
                // A wrong password surfaces as AuthenticationException, not as an ApiException
                // with a status.
                Assert.Throws<AuthenticationException>(() => Query(loaded, p => p.GetLicenseDetails(), wrongPassword));

                var readOnly = new SecurityCenterProxyOptions { BaseAddress = RestBase, WebToken = ReadOnlyWebToken };
                var report = Query(loaded, p => p.GetRecommendedFirmwareReport(), readOnly);
                // The read-only token can read the report but is refused when writing it back,
                // which surfaces as SecurityException.
                Assert.Throws<SecurityException>(() => Query(loaded, p => p.UpdateRecommendedFirmwareReport(report), readOnly));

                var serverError = new SecurityCenterProxyOptions { BaseAddress = new Uri("https://localhost:443/standin/status/500/"), RestPassword = Password };
                // A 500 surfaces as ApiException, with the status kept in StatusCode.
                var error = Assert.Throws<ApiException>(() => Query(loaded, p => p.GetLicenseDetails(), serverError));
                Assert.Equal(HttpStatusCode.InternalServerError, error.StatusCode);
            }
        }

        [Fact]
        public void TokenAuthenticationWinsOverBasicAndIsCheckedToo()
        {
            using (var loaded = new LoadedModule())
            {
                var expected = (string)Data["License"]["Status"];
                // With a web token the password is not sent: a wrong one does not matter.
                var token = new SecurityCenterProxyOptions { BaseAddress = RestBase, WebToken = WebToken, RestPassword = "not-the-password" };
                Assert.Equal(expected, Query(loaded, p => p.GetLicenseDetails(), token).Status);

                // The host's settings: the decrypted password, or the web token when the host has one.
                loaded.Host.Update(settings => settings.MasterGus.ServerAdminWebToken = WebToken);
                Assert.Equal(expected, Query(loaded, p => p.GetLicenseDetails()).Status);
                loaded.Host.Update(settings => settings.MasterGus.ServerAdminWebToken = "not-a-token");
                // A token the server rejects is not ignored: the call fails with
                // AuthenticationException.
                Assert.Throws<AuthenticationException>(() => Query(loaded, p => p.GetLicenseDetails()));
            }
        }

        [Fact]
        public void ATransactionSendsSeveralRequestsInOnePost()
        {
            using (var loaded = new LoadedModule())
            using (var provider = new RestDataProvider(loaded.Resolve<ILogHelperFactory>(), new RestDataProviderOptions { BaseAddress = RestBase, RestPassword = Password }))
            {
                var language = "tx-" + Guid.NewGuid().ToString("N").Substring(0, 6);
                // Once a transaction is started, the following requests are queued. Their tasks
                // stay incomplete until the transaction is submitted, as the check on license
                // shows.
                provider.StartTransactionAsync().GetAwaiter().GetResult();
                var license = provider.GetAsync(new Uri("license", UriKind.Relative));
                var admin = provider.GetAsync(new Uri("server-admin", UriKind.Relative));
                var put = provider.PutAsync(new Uri("firmware/recommended-report", UriKind.Relative),
                    new ObjectContent<RecommendedFirmwareReport>(new RecommendedFirmwareReport { FallbackLanguage = language }, new JsonMediaTypeFormatter()));
                Assert.False(license.IsCompleted);

                // All three queued requests go out in one POST. The response body is a JSON array
                // with one entry per request, hence 3.
                var response = provider.SubmitTransactionAsync().GetAwaiter().GetResult();
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal(3, JArray.Parse(response.Content.ReadAsStringAsync().Result).Count);
                // After the submit, each queued task completes with its own part of the batch
                // answer.
                Assert.Equal((string)Data["License"]["Status"], (string)JObject.Parse(license.Result.Content.ReadAsStringAsync().Result)["Status"]);
                Assert.Equal((string)Data["ServerAdmin"]["Directory_License_ValidationKey"],
                    (string)JObject.Parse(admin.Result.Content.ReadAsStringAsync().Result)["Directory_License_ValidationKey"]);
                Assert.Equal(HttpStatusCode.OK, put.Result.StatusCode);
                // This GET comes after the submit, so it is not queued. It reads back the
                // FallbackLanguage written by the batched PUT.
                Assert.Equal(language, provider.GetAsync<RecommendedFirmwareReport>(new Uri("firmware/recommended-report", UriKind.Relative)).Result.FallbackLanguage);

                // An item that fails raises its own error; the others still answer.
                provider.StartTransactionAsync().GetAwaiter().GetResult();
                var good = provider.GetAsync(new Uri("license", UriKind.Relative));
                // A random entity id matches nothing, so this item is answered with 404 inside the
                // batch.
                var bad = provider.GetAsync(new Uri("entities/" + Guid.NewGuid(), UriKind.Relative));
                // The submit itself does not throw for the failing item. The failure only shows
                // when the item's own task is awaited.
                provider.SubmitTransactionAsync().GetAwaiter().GetResult();
                Assert.Equal(HttpStatusCode.OK, good.Result.StatusCode);
                var error = Assert.Throws<ApiException>(() => bad.GetAwaiter().GetResult());
                Assert.Equal(HttpStatusCode.NotFound, error.StatusCode);
            }
        }

        [Fact]
        public void APushedEventRaisesEventReceivedButAnEntityAddedInTheFirstMinuteIsNotRaised()
        {
            using (var loaded = new LoadedModule())
            using (var http = new HttpClient())
            {
                var hub = loaded.Resolve<ISecurityCenterHubManager>();
                var events = new List<EventReceivedEventArgs>();
                var added = new List<EntityAddedEventArgs>();
                // The handlers run on the hub's threads while the test reads the same lists, so
                // every access is taken under a lock.
                hub.EventReceived += (sender, e) => { lock (events) { events.Add(e); } };
                hub.EntityAdded += (sender, e) => { lock (added) { added.Add(e); } };
                hub.Connect();

                var pushed = Guid.NewGuid();
                Func<Guid, bool> receivedFrom = id => { lock (events) { return events.Any(e => e.EntityId == id); } };
                // The client is connected and has set its filter once a pushed event arrives: push until it does.
                var deadline = DateTime.UtcNow.AddSeconds(30);
                // Pushes every 500 ms for up to 30 s. If nothing arrives in time, First below
                // throws InvalidOperationException and the test fails.
                while (!receivedFrom(pushed) && DateTime.UtcNow < deadline)
                {
                    Push(http, loaded, $"event?source={pushed}&type=FirmwareUpgradeSuccess");
                    Thread.Sleep(500);
                }
                lock (events)
                {
                    var received = events.First(e => e.EntityId == pushed);
                    Assert.Equal(EventType.FirmwareUpgradeSuccess, received.EventType);
                }

                // An entity added now (well within 60 s of the directory being ready) is sent but not raised;
                // an event pushed after it marks that the client has read it.
                var entity = Guid.NewGuid();
                var marker = Guid.NewGuid();
                // Delivered counts the clients the push reached. At least 1 means the entity-added
                // message was sent to this client.
                Assert.True((int)Push(http, loaded, $"entity-added?id={entity}&type=VideoUnits")["Delivered"] >= 1);
                // The marker is pushed after the entity. Once it arrives, the earlier entity
                // message has been read, so its absence from added is meaningful rather than just
                // not yet received.
                Push(http, loaded, $"event?source={marker}&type=FirmwareUpgradeSuccess");
                deadline = DateTime.UtcNow.AddSeconds(15);
                // Polls every 100 ms for up to 15 s. The assertion after the loop fails the test
                // if the marker never came.
                while (!receivedFrom(marker) && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(100);
                }
                Assert.True(receivedFrom(marker));
                lock (added)
                {
                    Assert.DoesNotContain(added, e => e.EntityId == entity);
                }
            }
        }

        // The stand-in's push route, on its plain http listener (the one of the online services): the https one to
        // localhost is kept for the hub client's own requests.
        private static JObject Push(HttpClient http, LoadedModule loaded, string route)
        {
            // The push address is built from AuthenticateServiceUrl: "event?source=...&type=..."
            // becomes standin/hub/event with that query.
            var pushes = new Uri(new Uri(loaded.Host.Settings.AuthenticateServiceUrl), "standin/hub/");
            var response = http.PostAsync(new Uri(pushes, route), new StringContent("")).Result;
            // A refused push throws HttpRequestException. Otherwise the JSON answer, such as the
            // Delivered count, is returned.
            response.EnsureSuccessStatusCode();
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }
    }
}
