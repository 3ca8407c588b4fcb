/*
 * Identifies an installed product by Guid, display name, System.Version and install folder path.
 */
using System;

namespace TelroTo.Modules.Core.Models
{
    public class Product
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Version Version { get; set; }

        public string InstallLocation { get; set; }
    }
}
