/*
 * Extends the base service options with a web token and a REST password.
 */
namespace TelroTo.Modules.Core.Proxies
{
    public class SecurityCenterProxyOptions : ServiceOptions
    {
        public string WebToken { get; set; }

        public string RestPassword { get; set; }
    }
}
