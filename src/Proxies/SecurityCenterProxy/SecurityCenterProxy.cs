/*
 * Turns typed queries into REST routes relative to the provider's base address. List queries go
 * through GetList, which may append a federation query parameter, and every read ends in Get,
 * which logs the route and has the provider deserialize the response. The constructor maps the
 * proxy options to provider options and creates a provider that this proxy owns. Dispose releases
 * that provider and the logger.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using TelroTo.Common;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.RestDataProvider;

#endregion

namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy
{
    /// <summary>
    /// Reads from and writes to the Security Center REST API, one route a method,
    /// relative to the base address (https://{directory}:{port}/rest/).
    /// Federated entities are filtered by the server through the "federation" query parameter.
    /// </summary>
    public class SecurityCenterProxy : ISecurityCenterProxy
    {
        #region Public API

        #region Constructor

        public SecurityCenterProxy(ILogHelperFactory logHelperFactory, IMappingHelper mappingHelper,
            SecurityCenterProxyOptions options)
        {
            _logger = logHelperFactory.CreateLoggerHelper(nameof(SecurityCenterProxy));

            // The mapping helper copies the options into RestDataProviderOptions. Each proxy
            // creates and holds its own provider.
            RestDataProviderOptions restOptions = mappingHelper.Map<SecurityCenterProxyOptions, RestDataProviderOptions>(options);
            _restDataProvider = new RestDataProvider.RestDataProvider(logHelperFactory, restOptions);
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Only the first call disposes anything; later calls return at once. The provider is
        /// disposed before the logger.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _restDataProvider?.Dispose();
            _logger?.Dispose();
            _disposed = true;
        }

        #endregion

        #region Units

        public Task<IEnumerable<AccessControlUnit>> GetAccessControlUnits(FederatedState federatedState = FederatedState.NotFederated)
        {
            return GetList<AccessControlUnit>("units/access-control", federatedState);
        }

        public Task<IEnumerable<LPRUnit>> GetLPRUnits(FederatedState federatedState = FederatedState.NotFederated)
        {
            return GetList<LPRUnit>("units/lpr", federatedState);
        }

        public Task<IEnumerable<VideoUnit>> GetVideoUnits(FederatedState federatedState = FederatedState.NotFederated)
        {
            return GetList<VideoUnit>("units/video", federatedState);
        }

        public Task<IEnumerable<Patroller>> GetPatrollers(FederatedState federatedState = FederatedState.NotFederated)
        {
            return GetList<Patroller>("units/patrollers", federatedState);
        }

        public Task<IEnumerable<InterfaceModule>> GetInterfaceModules(FederatedState federatedState = FederatedState.NotFederated)
        {
            return GetList<InterfaceModule>("units/interface-modules", federatedState);
        }

        /// <summary>
        /// Duplicate ids are removed, and a null or empty list returns an empty result without a
        /// request. For example, ids A,B,A give "units?ids=A,B". GetList then adds
        /// "&amp;federation=NotFederated", since the route already holds a "?".
        /// </summary>
        public async Task<IEnumerable<Unit>> GetUnits(IEnumerable<Guid> ids, FederatedState federatedState = FederatedState.NotFederated)
        {
            List<Guid> idList = ids?.Distinct().ToList() ?? new List<Guid>();
            if (idList.Count == 0)
            {
                return Enumerable.Empty<Unit>();
            }

            return await GetList<Unit>($"units?ids={string.Join(",", idList)}", federatedState).ConfigureAwait(false);
        }

        public Task<SpecificConfig> GetVideoUnitSpecificConfig(Guid videoUnitGuid)
        {
            return Get<SpecificConfig>($"units/video/{videoUnitGuid}/config");
        }

        #endregion

        #region Entities

        public Task<IEnumerable<Camera>> GetCameras(FederatedState federatedState = FederatedState.NotFederated)
        {
            return GetList<Camera>("cameras", federatedState);
        }

        public Task<IEnumerable<Role>> GetRoles(FederatedState federatedState = FederatedState.NotFederated)
        {
            // Role carries RoleConverter: a role of an Archiver type comes back as Archiver.
            return GetList<Role>("roles", federatedState);
        }

        public Task<IEnumerable<Agent>> GetAgents(Guid roleId)
        {
            // Passing null federation leaves the federation parameter off this route.
            return GetList<Agent>($"roles/{roleId}/agents", null);
        }

        public Task<T> GetEntity<T>(Guid entityId) where T : Entity
        {
            return Get<T>($"entities/{entityId}");
        }

        public Task<ArchiverStat> GetArchiverStat(string archiverId)
        {
            // A null id becomes an empty path segment. The id is percent-escaped so that
            // characters such as "/" or "?" stay within one segment; for example, "a/b" becomes
            // "a%2Fb".
            return Get<ArchiverStat>($"archivers/{Uri.EscapeDataString(archiverId ?? string.Empty)}/stats");
        }

        #endregion

        #region Directory

        public Task<DirectoryDatabaseStatus> GetDatabaseDetails()
        {
            return Get<DirectoryDatabaseStatus>("directory/database");
        }

        public Task<ServerAdmin> GetServerAdmin()
        {
            return Get<ServerAdmin>("server-admin");
        }

        public Task<LicenseDetails> GetLicenseDetails()
        {
            return Get<LicenseDetails>("license");
        }

        #endregion

        #region Recommended firmware

        public async Task<bool> UpdateRecommendedFirmwareReport(RecommendedFirmwareReport recommendedFirmwareReport)
        {
            // The report is sent as JSON with PUT. The method returns whether the status code is
            // in the 2xx range, and disposes the response without reading its body.
            HttpContent content = new ObjectContent<RecommendedFirmwareReport>(recommendedFirmwareReport, new JsonMediaTypeFormatter());

            using (HttpResponseMessage response = await _restDataProvider.PutAsync(Relative(RecommendedFirmwareReportRoute), content).ConfigureAwait(false))
            {
                return response.IsSuccessStatusCode;
            }
        }

        public Task<RecommendedFirmwareReport> GetRecommendedFirmwareReport()
        {
            return Get<RecommendedFirmwareReport>(RecommendedFirmwareReportRoute);
        }

        #endregion

        #endregion

        #region Private

        /// <summary>
        /// Shared by the update and the read, so both use the same route.
        /// </summary>
        private const string RecommendedFirmwareReportRoute = "firmware/recommended-report";

        private readonly ILoggerHelper _logger;
        private readonly IRestDataProvider _restDataProvider;
        private bool _disposed;

        private static Uri Relative(string route)
        {
            return new Uri(route, UriKind.Relative);
        }

        /// <summary>
        /// Every read goes through here and logs its route at debug level before the request.
        /// </summary>
        private async Task<T> Get<T>(string route)
        {
            _logger.TraceDebug($"GET {route}");
            return await _restDataProvider.GetAsync<T>(Relative(route)).ConfigureAwait(false);
        }

        /// <summary>
        /// Appends "federation=" plus the enum name, with "?" or "&amp;" depending on whether the
        /// route already has a query. For example, "cameras" with All becomes
        /// "cameras?federation=All". A null body becomes an empty sequence, so callers never get
        /// null from here.
        /// </summary>
        private async Task<IEnumerable<T>> GetList<T>(string route, FederatedState? federatedState)
        {
            if (federatedState.HasValue)
            {
                route += (route.Contains("?") ? "&" : "?") + "federation=" + federatedState.Value;
            }

            IEnumerable<T> result = await Get<List<T>>(route).ConfigureAwait(false);
            return result ?? Enumerable.Empty<T>();
        }

        #endregion
    }
}
