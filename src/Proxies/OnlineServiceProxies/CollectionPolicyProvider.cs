/*
 * Exposes the collection policy held by a security center information manager and raises its own
 * event when that policy changes. The constructor creates the manager through the resolver and
 * subscribes to its change event. Dispose must be called to remove that subscription and dispose
 * the manager. GetCollectionPolicy refreshes the manager before reading, so each call returns the
 * current policy rather than a cached one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using TelroTo.Business.Helpers;
using TelroTo.Modules.Core.EventHandlers;

namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies
{
    [ExcludeFromCodeCoverage]
    public class CollectionPolicyProvider : ICollectionPolicyProvider
    {
        private readonly ISecurityCenterSystemInfoManager _securityCenterInformationManager;

        public event EventHandler<CollectionPolicyChangedEventArgs> CollectionPolicyProviderChange;

        public CollectionPolicyProvider(ISecurityCenterInfoManagerResolver securityCenterInformationManagerResolver)
        {
            _securityCenterInformationManager = securityCenterInformationManagerResolver.Create();
            _securityCenterInformationManager.SecurityCenterInformationChange += SecurityCenterInformationOnChange;
        }

        public void Dispose()
        {
            // Unsubscribing before disposing keeps a late change event from reaching this
            // provider.
            _securityCenterInformationManager.SecurityCenterInformationChange -= SecurityCenterInformationOnChange;
            _securityCenterInformationManager.Dispose();
        }

        public Common.CollectionPolicy GetCollectionPolicy()
        {
            _securityCenterInformationManager.RefreshSecurityCenterInformation();
            return _securityCenterInformationManager.GetSecurityCenterInformation().CollectionPolicy;
        }

        private void SecurityCenterInformationOnChange(object sender, EventArgs eventArgs)
        {
            // Reads the policy again from the manager instead of the event arguments. When there
            // are no subscribers, nothing is raised.
            var collectionPolicyChangedEventArgs = new CollectionPolicyChangedEventArgs(_securityCenterInformationManager.GetSecurityCenterInformation().CollectionPolicy);
            CollectionPolicyProviderChange?.Invoke(this, collectionPolicyChangedEventArgs);
        }
    }
}
