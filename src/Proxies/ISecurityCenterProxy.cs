/*
 * Declares a disposable asynchronous query contract over the security center's entities. It covers
 * lists of units, cameras, patrollers, interface modules and roles, the agents of one role, and
 * database, license, server-admin and archiver details. It also reads and updates a recommended
 * firmware report. Every listing method except GetAgents takes a FederatedState that defaults to
 * NotFederated when omitted.
 */
namespace TelroTo.Modules.Core.Proxies
{
    using SecurityCenterProxy.Models;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using TelroTo.Common;

    public interface ISecurityCenterProxy : IDisposable
    {
        Task<IEnumerable<AccessControlUnit>> GetAccessControlUnits(FederatedState federatedState = FederatedState.NotFederated);

        Task<IEnumerable<LPRUnit>> GetLPRUnits(FederatedState federatedState = FederatedState.NotFederated);

       Task<IEnumerable<VideoUnit>> GetVideoUnits(FederatedState federatedState = FederatedState.NotFederated);

        Task<IEnumerable<Patroller>> GetPatrollers(FederatedState federatedState = FederatedState.NotFederated);

        Task<IEnumerable<InterfaceModule>> GetInterfaceModules(FederatedState federatedState = FederatedState.NotFederated);

        Task<IEnumerable<Camera>> GetCameras(FederatedState federatedState = FederatedState.NotFederated);

        Task<IEnumerable<Role>> GetRoles(FederatedState federatedState = FederatedState.NotFederated);

        /// <summary>
        /// Takes a role ID and, unlike the listing methods, no federation filter.
        /// </summary>
        Task<IEnumerable<Agent>> GetAgents(Guid roleId);

        Task<DirectoryDatabaseStatus> GetDatabaseDetails();

        /// <summary>
        /// Reports the outcome only as a bool; GetRecommendedFirmwareReport reads the stored report
        /// back.
        /// </summary>
        Task<bool> UpdateRecommendedFirmwareReport(RecommendedFirmwareReport recommendedFirmwareReport);

        Task<RecommendedFirmwareReport> GetRecommendedFirmwareReport();

        /// <summary>
        /// Looks units up by a set of IDs rather than listing every unit of one kind.
        /// </summary>
        Task<IEnumerable<Unit>> GetUnits(IEnumerable<Guid> ids, FederatedState federatedState = FederatedState.NotFederated);

        Task<ServerAdmin> GetServerAdmin();

        Task<LicenseDetails> GetLicenseDetails();

        Task<SpecificConfig> GetVideoUnitSpecificConfig(Guid videoUnitGuid);

        Task<ArchiverStat> GetArchiverStat(string archiverId);

        /// <summary>
        /// Generic single-entity lookup by ID; the caller picks the result type, which must derive
        /// from Entity.
        /// </summary>
        Task<T> GetEntity<T>(Guid entityId) where T: Entity;
    }
}
