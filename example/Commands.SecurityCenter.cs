// The Security Center jobs, each a command of the example; the Security Center stand-in
// (stubs/start-servers.sh, https://localhost) answers them from stubs/data/securitycenter.json.
// A FEDERATION argument (NotFederated, Federated or All) is optional; NotFederated when left out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelroTo.Common;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Modules.Core.Factories;
using TelroTo.Modules.Core.Proxies;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.RestDataProvider;

namespace TelroTo.Example
{
    public static partial class Program
    {
        /// <summary>
        /// Registers commands that each open a proxy through Sc(), run one query and block on its
        /// task with .Result. A failed query therefore surfaces as an AggregateException.
        /// Federation(args) reads the optional federation argument only when the query runs, inside
        /// Sc.
        /// </summary>
        static partial void AddSecurityCenterCommands()
        {
            // One command a query of ISecurityCenterProxy, through ISecurityCenterProxyFactory.
            Commands["sc-access-control-units"] = args => Sc(proxy => proxy.GetAccessControlUnits(Federation(args)).Result);
            Commands["sc-lpr-units"] = args => Sc(proxy => proxy.GetLPRUnits(Federation(args)).Result);
            Commands["sc-video-units"] = args => Sc(proxy => proxy.GetVideoUnits(Federation(args)).Result);
            Commands["sc-patrollers"] = args => Sc(proxy => proxy.GetPatrollers(Federation(args)).Result);
            Commands["sc-interface-modules"] = args => Sc(proxy => proxy.GetInterfaceModules(Federation(args)).Result);
            Commands["sc-cameras"] = args => Sc(proxy => proxy.GetCameras(Federation(args)).Result);
            // Each role is printed with its runtime class name, which shows when deserialization
            // produced a subclass rather than the base Role. ToList runs the projection before Sc
            // disposes the proxy.
            Commands["sc-roles"] = args => Sc(proxy => proxy.GetRoles(Federation(args)).Result
                .Select(role => new { Class = role.GetType().Name, Role = role }).ToList());
            // Guid.Parse throws on a malformed role id, inside Sc after the proxy has been opened.
            Commands["sc-agents"] = args => Sc(proxy => proxy.GetAgents(Guid.Parse(args.Dequeue())).Result);
            Commands["sc-database"] = _ => Sc(proxy => proxy.GetDatabaseDetails().Result);
            Commands["sc-server-admin"] = _ => Sc(proxy => proxy.GetServerAdmin().Result);
            Commands["sc-license"] = _ => Sc(proxy => proxy.GetLicenseDetails().Result);
            Commands["sc-video-unit-config"] = args => Sc(proxy => proxy.GetVideoUnitSpecificConfig(Guid.Parse(args.Dequeue())).Result);
            // The archiver id is passed on as text, and the proxy escapes it into the route.
            Commands["sc-archiver-stat"] = args => Sc(proxy => proxy.GetArchiverStat(args.Dequeue()).Result);
            // sc-units ID[,ID...] [FEDERATION]
            Commands["sc-units"] = args =>
            {
                // All ids are parsed before the proxy is opened, so one malformed id fails without
                // a connection. The federation argument is read afterwards, inside the query.
                var ids = args.Dequeue().Split(',').Select(Guid.Parse).ToList();
                return Sc(proxy => proxy.GetUnits(ids, Federation(args)).Result);
            };
            // sc-entity CLASS ID, CLASS a model class (VideoUnit, Camera, Agent, LPRUnit, Unit, Entity...)
            Commands["sc-entity"] = args =>
            {
                // Looks the class up by name in the assembly and namespace of Entity. Case is
                // ignored, and an unknown name throws TypeLoadException. For example, "camera"
                // finds the Camera class in that namespace.
                var type = typeof(Entity).Assembly.GetType(typeof(Entity).Namespace + "." + args.Dequeue(), true, true);
                var id = Guid.Parse(args.Dequeue());
                return Sc(proxy =>
                {
                    // GetEntity is generic, so it is closed over the runtime type by reflection.
                    // MakeGenericMethod throws ArgumentException when the class does not derive
                    // from Entity, as the method's constraint requires.
                    var task = (System.Threading.Tasks.Task)typeof(ISecurityCenterProxy).GetMethod(nameof(ISecurityCenterProxy.GetEntity))
                        .MakeGenericMethod(type).Invoke(proxy, new object[] { id });
                    // The task is typed as the non-generic Task, so its Result is read by
                    // reflection after Wait. A failed query makes Wait throw an
                    // AggregateException.
                    task.Wait();
                    return new { Class = type.Name, Entity = task.GetType().GetProperty("Result").GetValue(task) };
                });
            };
            Commands["sc-firmware-report"] = _ => Sc(proxy => proxy.GetRecommendedFirmwareReport().Result);
            // sc-firmware-report-update FILE (example/data/sc-recommended-firmware-report.json): puts it, then reads it back.
            Commands["sc-firmware-report-update"] = args =>
            {
                // The report file is read before the proxy is opened. Object initializers run in
                // order, so the put finishes before the read-back on the same proxy.
                var report = JsonConvert.DeserializeObject<RecommendedFirmwareReport>(File.ReadAllText(args.Dequeue()));
                return Sc(proxy => new
                {
                    Updated = proxy.UpdateRecommendedFirmwareReport(report).Result,
                    ReadBack = proxy.GetRecommendedFirmwareReport().Result
                });
            };
            // sc-transaction ROUTE[,ROUTE...]: GETs the routes (relative to .../rest/) in one RestDataProvider transaction.
            Commands["sc-transaction"] = args =>
            {
                var routes = args.Dequeue().Split(',');
                // Builds its own RestDataProvider, not a proxy, so several GETs can share one
                // transaction. The base address, password and web token come from Host, and the
                // password is decrypted first.
                using (var provider = new RestDataProvider(Resolve<ILogHelperFactory>(), new RestDataProviderOptions
                {
                    BaseAddress = new Uri($"https://{Host.SecurityCenterDirectory}:{Host.ServerAdminEndpoint.Port}/rest/"),
                    RestPassword = Resolve<ICryptographyHelper>().DecryptCipher(Host.ServerAdminPassword, 8),
                    WebToken = Host.ServerAdminWebToken
                }))
                {
                    var transaction = provider.StartTransactionAsync().Result;
                    // ToList makes every GetAsync call happen after StartTransactionAsync and
                    // before SubmitTransactionAsync. Their results are read only afterwards, in
                    // Item, paired with their routes in order by Zip.
                    var requests = routes.Select(route => provider.GetAsync(new Uri(route, UriKind.Relative))).ToList();
                    var submitted = provider.SubmitTransactionAsync().Result;
                    return new
                    {
                        Transaction = transaction,
                        Status = submitted.StatusCode,
                        Items = routes.Zip(requests, (route, request) => Item(route, request)).ToList()
                    };
                }
            };

            // sc-events SECONDS: connects to the hub and prints each EntityAdded and EventReceived as it arrives
            // (push them with POST http://127.0.0.1:5080/standin/hub/event?source=ID&type=FirmwareUpgradeSuccess or
            // /standin/hub/entity-added?id=ID&type=VideoUnits; an entity added in the first 60 s is not raised).
            Commands["sc-events"] = args =>
            {
                // The handlers are attached before Connect, so events raised right after
                // connecting are caught. They are detached in finally even if Connect or the sleep
                // throws.
                var seconds = double.Parse(args.Dequeue());
                var hub = Resolve<ISecurityCenterHubManager>();
                var received = new List<object>();
                // Both handlers add through Arrived, which locks the same list that the final copy
                // is taken under.
                EventHandler<Modules.Core.Proxies.SecurityCenterProxy.Events.EntityAddedEventArgs> added = (sender, e) =>
                    Arrived(received, new { Event = "EntityAdded", e.EntityId, e.EntityType });
                EventHandler<Modules.Core.Proxies.SecurityCenterProxy.Events.EventReceivedEventArgs> eventReceived = (sender, e) =>
                    Arrived(received, new { Event = "EventReceived", e.EntityId, e.EventType });
                hub.EntityAdded += added;
                hub.EventReceived += eventReceived;
                try
                {
                    hub.Connect();
                    Console.WriteLine($"listening for {seconds} s");
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                }
                finally
                {
                    hub.EntityAdded -= added;
                    hub.EventReceived -= eventReceived;
                    (hub as SecurityCenterHubManager)?.Disconnect();
                }
                // Copies the list under the lock, so a handler that is still finishing cannot
                // change it while it is being copied.
                lock (received)
                {
                    return new { Seconds = seconds, Received = received.ToList() };
                }
            };
        }

        /// <summary>
        /// Opens a proxy, runs the query and disposes the proxy on return. Everything the query
        /// needs must be evaluated inside, because a lazy result read later would use a disposed
        /// proxy.
        /// </summary>
        private static object Sc(Func<ISecurityCenterProxy, object> query)
        {
            using (var proxy = Resolve<ISecurityCenterProxyFactory>().GetSecurityCenterProxy())
            {
                return query(proxy);
            }
        }

        /// <summary>
        /// Consumes the next argument only if it is not a command name and parses as a
        /// FederatedState, ignoring case; a numeric string also parses. Otherwise the argument
        /// stays queued and NotFederated is returned. For example, "sc-cameras all" gives All,
        /// while "sc-cameras sc-roles" leaves sc-roles for the next command.
        /// </summary>
        private static FederatedState Federation(Queue<string> args)
        {
            if (args.Count > 0 && !Commands.ContainsKey(args.Peek())
                && Enum.TryParse(args.Peek(), true, out FederatedState federatedState))
            {
                args.Dequeue();
                return federatedState;
            }
            return FederatedState.NotFederated;
        }

        /// <summary>
        /// Describes one request of a transaction: its status and its body parsed as JSON. If the
        /// request or the parsing fails, such as on an empty body, it gives the first inner
        /// exception's type and message instead, so one bad route does not lose the others.
        /// </summary>
        private static object Item(string route, System.Threading.Tasks.Task<HttpResponseMessage> request)
        {
            try
            {
                var response = request.Result;
                return new { Route = route, Status = response.StatusCode, Result = JToken.Parse(response.Content.ReadAsStringAsync().Result) };
            }
            catch (Exception exception)
            {
                var error = (exception as AggregateException)?.Flatten().InnerExceptions.First() ?? exception;
                return new { Route = route, Error = error.GetType().Name, error.Message };
            }
        }

        /// <summary>
        /// Adding and printing happen under one lock, so events arriving at the same time neither
        /// corrupt the list nor interleave their output.
        /// </summary>
        private static void Arrived(List<object> received, object item)
        {
            lock (received)
            {
                received.Add(item);
                Print("sc-event", item);
            }
        }
    }
}
