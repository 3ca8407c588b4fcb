/*
 * Describes one memory module by optional size and speed; null means unknown.
 */
namespace TelroTo.Modules.Core.Models.Hardware
{
    public class PhysicalMemory
    {
        public long? Size { get; set; }

        public int? Speed { get; set; }
    }
}
