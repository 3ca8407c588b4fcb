/*
 * Hub contract with a Connect method and events for added entities and received events.
 */
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Events;
using System;

namespace TelroTo.Modules.Core.Proxies
{
    public interface ISecurityCenterHubManager
    {
        event EventHandler<EntityAddedEventArgs> EntityAdded;
        event EventHandler<EventReceivedEventArgs> EventReceived;
        void Connect();
    }
}
