/*
 * Pairs an identifier with a framework NetworkInterfaceType; inside this namespace the name means
 * this class.
 */
using System.Net.NetworkInformation;

namespace TelroTo.Modules.Core.Models.Hardware
{
    public class NetworkInterface
    {
        public NetworkInterfaceType Type { get; set; }

        public string Id { get; set; }
    }
}
