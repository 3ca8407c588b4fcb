/*
 * Describes a web proxy by its address string plus optional credentials.
 */
namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies.Models
{
    public class WebProxy
    {
        public string Address { get; set; }

        public UserCredentials UserCredentials { get; set; }
    }
}
