/*
 * Declares a disposable source of the current collection policy that raises an event when the
 * policy changes.
 */
namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies
{
    using System;
    using EventHandlers;
    using TelroTo.Common;

    public interface ICollectionPolicyProvider : IDisposable
    {
        event EventHandler<CollectionPolicyChangedEventArgs> CollectionPolicyProviderChange;

        CollectionPolicy GetCollectionPolicy();
    }
}
