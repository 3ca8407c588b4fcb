/*
 * Describes one processor by name, vendor, speed, core and thread counts and cache sizes; every
 * numeric field is nullable, so an unknown value stays distinct from zero.
 */
namespace TelroTo.Modules.Core.Models.Hardware
{
    public class Processor
    {
        public string Name { get; set; }

        public string Manufacturer { get; set; }

        public int? Speed { get; set; }

        public int? NumberOfCores { get; set; }

        public int? NumberOfThreads { get; set; }

        public int? L2CacheSize { get; set; }

        public int? L3CacheSize { get; set; }
    }
}
