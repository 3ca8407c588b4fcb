/*
 * Groups the encoder statistics and archiver disk statistics of one disk group.
 */
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class DiskGroup
	{
		public IEnumerable<EncoderStats> EncoderStats { get; set; }
		public IEnumerable<ArchiverDiskStats> ArchiverDiskStats { get; set; }
	}

}
