/*
 * Adds an access token and a collection policy to the base service options.
 */
using TelroTo.Common;

namespace TelroTo.Modules.Core.Proxies
{
    public class OnlineServiceOptions : ServiceOptions
    {
        public string Token { get; set; }
        public CollectionPolicy CollectionPolicy { get; set; }
    }
}
