/*
 * Base role model with an id and a role type id, serialized through RoleConverter.
 */
using System;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.JsonConverters;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	/// <summary>
	/// Newtonsoft.Json uses RoleConverter for this type instead of its default handling.
	/// </summary>
	[JsonConverter(typeof(RoleConverter))]
	public class Role
	{

		public Guid Id { get; set; }
		public Guid RoleTypeId { get; set; }

	}

}
