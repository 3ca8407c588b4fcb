/*
 * Status of the directory database: its source, state, folder and versions, plus free-form extra
 * data.
 */
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{

	public class DirectoryDatabaseStatus
	{

		public string SourceName { get; set; }
		public DatabaseState CurrentState { get; set; }
		public string SqlDefaultFolder { get; set; }
		public string DatabaseVersion { get; set; }
		public string ServerVersion { get; set; }

		/// <summary>
		/// Each element is a separate string-to-string map, so keys may repeat across elements.
		/// </summary>
		public IEnumerable<IDictionary<string, string>> ExtraInfo { get; set; }

	}

}
