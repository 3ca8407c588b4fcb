/*
 * Answers system ID and collection policy queries on every call by creating a fresh information
 * manager through the resolver, refreshing it and reading its Security Center information, with
 * nothing cached between calls. The lifecycle overrides are empty, so the service holds no state
 * beyond the resolver.
 */
using TelroTo.Business.Model;
using TelroTo.Business.Helpers;
using TelroTo.Common;
using TelroTo.Common.Logging;
using TelroTo.Modules.EventHandlers;

namespace TelroTo.Modules.Core.Services
{
    public class SystemInformationService : Service, ISystemInformationService
    {
        private readonly ISecurityCenterInfoManagerResolver _securityCenterInfoManagerResolver;

        public SystemInformationService(ILogHelperFactory logHelperFactory,
            ISecurityCenterInfoManagerResolver securityCenterInfoManagerResolver, IPublisher publisher)
            : base(logHelperFactory, publisher)
        {
            _securityCenterInfoManagerResolver = securityCenterInfoManagerResolver;
        }

        public override string Name => nameof(SystemInformationService);

        public string GetSystemId()
        {
            return GetSecurityCenterInformation()?.SystemId;
        }

        public CollectionPolicy GetCollectionPolicy()
        {
            // Unlike GetSystemId, this reads the information without a null check, so a null
            // result raises NullReferenceException.
            return GetSecurityCenterInformation().CollectionPolicy;
        }

        #region Private methods

        protected override void OnInitialize()
        {

        }

        protected override void OnLoad() { }
        protected override void OnUnload() { }

        public override void OnMessageReceived(object sender, MessageEventArgs args) { }

        protected override void Dispose(bool disposing)
        {
        }

        private SecurityCenterInformation GetSecurityCenterInformation()
        {
            var securityCenterSystemInfoManager = _securityCenterInfoManagerResolver.Create();
            // The refresh runs before the read on every call, and nothing here catches a failure
            // in either step.
            securityCenterSystemInfoManager.RefreshSecurityCenterInformation();
            return securityCenterSystemInfoManager.GetSecurityCenterInformation();
        }

        #endregion
    }
}
