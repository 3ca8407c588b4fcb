/*
 * Thin service facade over IAuthenticationBusiness. Each Authenticate overload and the token reset
 * forward straight to the business object and return its ClaimsIdentity unchanged, adding no
 * checks, caching or error handling of their own. The business object is the one CoreModule builds
 * with its factory delegate.
 */
using TelroTo.Common.Logging;
using TelroTo.Modules.Core.Business;
using TelroTo.Modules.Core.Models;
using System.Security.Claims;
using TelroTo.Modules.EventHandlers;

namespace TelroTo.Modules.Core.Services
{
    public class AuthenticationService : Service, IAuthenticationService
    {
        #region Members

        private readonly ILoggerHelper _logger;
        private readonly IAuthenticationBusiness _authenticationBusiness;

        #endregion

        #region Constructor

        public AuthenticationService(ILogHelperFactory logHelperFactory, IAuthenticationBusiness authenticationBusiness, IPublisher publisher)
         : base(logHelperFactory, publisher)
        {
            _logger = logHelperFactory.CreateLoggerHelper(nameof(AuthenticationService));
            _authenticationBusiness = authenticationBusiness;
        }

        #endregion

        #region Public Members

        public override string Name => nameof(AuthenticationService);

        /// <summary>
        /// Certificate-based path; the request object is passed through as given.
        /// </summary>
        public ClaimsIdentity Authenticate(ClientCertificateAuthenticationRequest request)
        {
            return _authenticationBusiness.Authenticate(request);
        }

        public ClaimsIdentity Authenticate(string userName, string password)
        {
            return _authenticationBusiness.Authenticate(userName, password);
        }

        /// <summary>
        /// With a single string argument, overload resolution picks this web-token path. Two
        /// strings select user name and password, and three add the debug API key.
        /// </summary>
        public ClaimsIdentity Authenticate(string securityCenterWebToken)
        {
            return _authenticationBusiness.Authenticate(securityCenterWebToken);
        }

        public ClaimsIdentity Authenticate(string userName, string password, string debugApiKey)
        {
            return _authenticationBusiness.Authenticate(userName, password, debugApiKey);
        }

        /// <summary>
        /// Forwards to ResetToken on the business object; this is the only member here that returns
        /// nothing.
        /// </summary>
        public void ResetOnlineAuthenticationToken()
        {
            _authenticationBusiness.ResetToken();
        }

        protected override void OnInitialize()
        {
        }

        protected override void OnLoad()
        {
        }

        protected override void OnUnload()
        {
        }

        public override void OnMessageReceived(object sender, MessageEventArgs args)
        {
        }

        #endregion

        #region Disposable

        protected override void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
