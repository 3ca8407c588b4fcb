/*
 * Declares a source of authentication tokens with a way to reset the current one.
 */
namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies
{
    using TelroTo.Business.Model.Authentication.UpdateService;

    public interface IAuthenticationProvider
    {
        Token GetToken();

        void ResetToken();
    }
}
