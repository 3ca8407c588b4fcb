/*
 * Contract that turns a certificate request, a user name and password, a web token, or a password
 * plus API key into a ClaimsIdentity, and also resets the token.
 */
using TelroTo.Modules.Core.Models;
using System.Security.Claims;

namespace TelroTo.Modules.Core.Business
{
    public interface IAuthenticationBusiness
    {
        ClaimsIdentity Authenticate(ClientCertificateAuthenticationRequest request);

        ClaimsIdentity Authenticate(string userName, string password);

        ClaimsIdentity Authenticate(string securityCenterWebToken);

        ClaimsIdentity Authenticate(string userName, string password, string apiKey);

        void ResetToken();
    }
}
