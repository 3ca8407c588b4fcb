/*
 * Camera entity that refers to its unit by Guid.
 */
using System;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Attributes;

// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class Camera : Entity
	{



		/// <summary>
		/// A Guid, not a Unit object.
		/// </summary>
		public Guid Unit { get; set; }

	}

}
