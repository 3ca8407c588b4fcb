/*
 * Creates an ISecurityCenterProxy, either with no arguments or from supplied
 * SecurityCenterProxyOptions.
 */
using TelroTo.Modules.Core.Proxies;

namespace TelroTo.Modules.Core.Factories
{
    public interface ISecurityCenterProxyFactory
    {
        ISecurityCenterProxy GetSecurityCenterProxy();
        ISecurityCenterProxy GetSecurityCenterProxy(SecurityCenterProxyOptions securityCenterProxyOptions);
    }
}
