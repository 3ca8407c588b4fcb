/*
 * Two plain data holders: one pairs an entity Guid with the kind of event received, the other with
 * the type of entity added.
 */
#region Using Statements

using System;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models;

#endregion

namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Events
{
    public class EventReceivedEventArgs
    {
        public Guid EntityId { get; set; }

        public EventType EventType { get; set; }
    }

    public class EntityAddedEventArgs
    {
        public Guid EntityId { get; set; }

        public EntityType EntityType { get; set; }
    }
}
