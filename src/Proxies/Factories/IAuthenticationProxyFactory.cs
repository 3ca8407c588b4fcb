/*
 * Declares a factory that builds an authentication proxy from the given proxy options.
 */
namespace TelroTo.Modules.Core.Proxies.Factories
{
    using TelroTo.OnlineServiceProxy.Models;
    using TelroTo.OnlineServiceProxy.Proxies;

    public interface IAuthenticationProxyFactory
    {
        IAuthenticationProxy GetAuthenticationProxy(ProxyOptions proxyOptions);
    }
}
