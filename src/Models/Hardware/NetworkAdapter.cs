/*
 * Describes one network adapter; the nullable speed and physical flag let an unknown reading stay
 * distinct from zero or false.
 */
namespace TelroTo.Modules.Core.Models.Hardware
{
    public class NetworkAdapter
    {
        public string Name { get; set; }

        public long? CurrentSpeed { get; set; }

        public bool? IsPhysicalAdapter { get; set; }

        public string Id { get; set; }
    }
}
