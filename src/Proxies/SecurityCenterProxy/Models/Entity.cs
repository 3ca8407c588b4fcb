/*
 * Base entity that Camera and Unit derive from, holding identity, type, state, ownership and
 * visibility fields.
 */
using System;

// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class Entity
	{
		public Guid Id { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public EntityType EntityType { get; set; }

		/// <summary>
		/// Null when the entity has no logical id.
		/// </summary>
		public int? LogicalId { get; set; }

		public RunningState RunningState { get; set; }

		public bool IsFederated { get; set; }

		public DateTime CreationTime { get; set; }

		/// <summary>
		/// These Guids are non-nullable, so Guid.Empty stands for unset.
		/// </summary>
		public Guid OwnerMasterRole { get; set; }

		public Guid DefaultPartition { get; set; }

		public bool HiddenFromUI { get; set; }
	}

}
