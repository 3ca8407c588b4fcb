/*
 * Creates a new AuthenticationProxy on each call from the log helper factory injected at
 * construction and the ProxyOptions the caller passes. Nothing is cached, so each call yields a
 * separate proxy built from the options given to that call.
 */
using TelroTo.Common.Logging;
using TelroTo.OnlineServiceProxy.Models;
using TelroTo.OnlineServiceProxy.Proxies;

namespace TelroTo.Modules.Core.Proxies.Factories
{
    public class AuthenticationProxyFactory : IAuthenticationProxyFactory
    {
        private readonly ILogHelperFactory _logHelperFactory;

        public AuthenticationProxyFactory(ILogHelperFactory logHelperFactory)
        {
            _logHelperFactory = logHelperFactory;
        }

        public IAuthenticationProxy GetAuthenticationProxy(ProxyOptions proxyOptions)
        {
            return new AuthenticationProxy(_logHelperFactory, proxyOptions);
       }
    }
}
