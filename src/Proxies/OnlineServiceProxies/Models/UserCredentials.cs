/*
 * Holds a username and password as plain settable strings.
 */
namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies.Models
{
    public class UserCredentials
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }
}
