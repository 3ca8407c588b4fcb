namespace TelroTo.Modules.Core.Factories
{
    using System;
    using TelroTo.Business.Model;
    using Common.Helpers;
    using Common.Logging;
    using Proxies;
    using Proxies.OnlineServiceProxies;
    using Proxies.Services;

    /// <summary>
    /// Implements the <see cref="IGusWebServiceFactory"/> contract.
    /// </summary>
    public class GusWebServiceFactory : IGusWebServiceFactory
    {
        #region Private Members
        /// <summary>
        /// Instance of <see cref="ILogHelperFactory"/>.
        /// </summary>
        private readonly ILogHelperFactory _logHelperFactory;

        /// <summary>
        /// Instance of <see cref="IUpdaterServiceParameters"/>.
        /// </summary>
        private readonly IUpdaterServiceParameters _updaterServiceParameters;

        /// <summary>
        /// Instance of <see cref="IApplicationParameters"/>.
        /// </summary>
        private readonly IApplicationParameters _applicationParameters;

        /// <summary>
        /// Instance of <see cref="IEndpointResolver"/>.
        /// </summary>
        private readonly IEndpointResolver _endpointResolver;

        /// <summary>
        /// Instance of <see cref="IAuthenticationProvider"/>.
        /// </summary>
        private readonly IAuthenticationProvider _authenticationProvider;

        /// <summary>
        /// Instance of <see cref="IMappingHelper"/>.
        /// </summary>
        private readonly IMappingHelper _mappingHelper;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="GusWebServiceFactory"/>.
        /// </summary>
        /// <param name="logHelperFactory">An instance of <see cref="ILogHelperFactory"/>.</param>
        /// <param name="updaterServiceParameters">An instance of <see cref="IUpdaterServiceParameters"/>.</param>
        /// <param name="mappingHelper">An instance of <see cref="IMappingHelper"/>.</param>
        /// <param name="applicationParameters">An instance of <see cref="IApplicationParameters"/>.</param>
        /// <param name="endpointResolver">An instance of <see cref="IEndpointResolver"/>.</param>
        /// <param name="authenticationProvider">An instance of <see cref="IAuthenticationProvider"/>.</param>
        public GusWebServiceFactory(ILogHelperFactory logHelperFactory,
                                    IUpdaterServiceParameters updaterServiceParameters, 
                                    IMappingHelper mappingHelper, IApplicationParameters applicationParameters,
                                    IEndpointResolver endpointResolver, IAuthenticationProvider authenticationProvider)

        {
            _logHelperFactory = logHelperFactory;
            _updaterServiceParameters = updaterServiceParameters;
            _applicationParameters = applicationParameters;
            _endpointResolver = endpointResolver;
            _authenticationProvider = authenticationProvider;
            _mappingHelper = mappingHelper;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets an instance of the <see cref="IGusWebService"/>.
        /// </summary>
        /// <returns>An instance of <see cref="IGusWebService"/>.</returns>
        public IGusWebService GetGusWebService()
        {
            // The result of TryCreate is not checked. A null, missing or relative
            // UpdaterServiceBaseUrl leaves uri null, and the service is built with a null base
            // address.
            Uri.TryCreate(_applicationParameters?.UpdaterServiceBaseUrl, UriKind.Absolute,
                out Uri uri);

            return GetGusWebService(uri);
        }

        /// <summary>
        /// Gets an instance of the <see cref="IGusWebService"/>.
        /// </summary>
        /// <param name="baseAddress">The base address of the underlying web service.</param>
        /// <returns>An instance of <see cref="IGusWebService"/>.</returns>
        public IGusWebService GetGusWebService(Uri baseAddress)
        {
            // The proxy is read on every call, though it is used only when no endpoint is
            // resolved.
            var decryptedWebProxy = _updaterServiceParameters.GetDecryptedWebProxy();
            // Token is null when there is no token or no raw token.
            var onlineServiceOptions = new OnlineServiceOptions
            {
                BaseAddress = baseAddress,
                ProxyBaseAddress = _endpointResolver.GetEndpoint(),
                Token = _authenticationProvider
                    .GetToken()?.RawToken?.RawData,
                CollectionPolicy = _updaterServiceParameters.GetCollectionPolicy()
            };
            // The web proxy applies only when the resolver returns no endpoint. With an endpoint,
            // the proxy settings are ignored.
            if (onlineServiceOptions.ProxyBaseAddress == null)
            {
                onlineServiceOptions.WebProxy =
                    _mappingHelper.Map<WebProxy, Models.WebProxy>(decryptedWebProxy);
            }
            // A new service is created on every call, with its token and policy fixed at that
            // moment. A later change needs a new call to take effect.
            return new GusWebService(_logHelperFactory, _mappingHelper, onlineServiceOptions);
        }
        #endregion
    }
}
