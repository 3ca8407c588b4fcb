/*
 * Declares a disposable service that turns credentials into a ClaimsIdentity through four
 * overloads: a client certificate request, a user name and password, a web token, or a name and
 * password with a debug API key.
 */
using System;
using System.Security.Claims;
using TelroTo.Modules.Core.Models;

namespace TelroTo.Modules.Core.Services
{
    public interface IAuthenticationService : IService, IDisposable
    {
        ClaimsIdentity Authenticate(ClientCertificateAuthenticationRequest request);
        ClaimsIdentity Authenticate(string userName, string password);
        ClaimsIdentity Authenticate(string securityCenterWebToken);
        ClaimsIdentity Authenticate(string userName, string password, string debugApiKey);
        void ResetOnlineAuthenticationToken();
    }
}
