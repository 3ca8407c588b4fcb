/*
 * Event model pairing a source entity's Guid with an event type.
 */
using System;

// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class Event
	{

		public Guid SourceEntity { get; set; }
		public EventType EventType { get; set; }

	}

}
