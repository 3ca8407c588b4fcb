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
    /// Implements the <see cref="ISystemReportServiceFactory"/> contract.
    /// </summary>
    public class SystemReportServiceFactory : ISystemReportServiceFactory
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
        /// Instance of <see cref="IMappingHelper"/>.
        /// </summary>
        private readonly IMappingHelper _mappingHelper;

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
        /// Supplies the collection policy copied into every options object built by this factory.
        /// </summary>
        private readonly ICollectionPolicyProvider _collectionPolicyProvider;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="SystemReportServiceFactory"/>.
        /// </summary>
        /// <param name="logHelperFactory">An instance of <see cref="ILogHelperFactory"/>.</param>
        /// <param name="updaterServiceParameters">An instance of <see cref="IUpdaterServiceParameters"/>.</param>
        /// <param name="mappingHelper">An instance of <see cref="IMappingHelper"/>.</param>
        /// <param name="applicationParameters">An instance of <see cref="IApplicationParameters"/>.</param>
        /// <param name="endpointResolver">An instance of <see cref="IEndpointResolver"/>.</param>
        /// <param name="authenticationProvider">An instance of <see cref="IAuthenticationProvider"/>.</param>
        /// <param name="collectionPolicyProvider">An instance of <see cref="ICollectionPolicyProvider"/>.</param>
        public SystemReportServiceFactory(ILogHelperFactory logHelperFactory,
                                          IUpdaterServiceParameters updaterServiceParameters, 
                                          IMappingHelper mappingHelper, IApplicationParameters applicationParameters,
                                          IEndpointResolver endpointResolver, IAuthenticationProvider authenticationProvider,
                                          ICollectionPolicyProvider collectionPolicyProvider)

        {
            _logHelperFactory = logHelperFactory;
            _updaterServiceParameters = updaterServiceParameters;
            _mappingHelper = mappingHelper;
            _applicationParameters = applicationParameters;
            _endpointResolver = endpointResolver;
            _authenticationProvider = authenticationProvider;
            _collectionPolicyProvider = collectionPolicyProvider;
        }
        #endregion
        

        /// <summary>
        /// Gets an instance of <see cref="ISystemReportService"/>.
        /// </summary>
        /// <returns>An instance of <see cref="ISystemReportService"/>.</returns>
        public ISystemReportService GetSystemReportService()
        {
            // The result of TryCreate is ignored. A null parameters object, a null URL or a
            // relative URL leaves uri null, and BaseAddress becomes null instead of an exception
            // being thrown. The ?. guards only _applicationParameters; the other dependencies are
            // dereferenced directly.
            Uri.TryCreate(_applicationParameters?.SystemReportServiceUrl, UriKind.Absolute,
                out Uri uri);

            // The proxy is decrypted on every call, even when the resolver returns an endpoint and
            // the result goes unused.
            var decryptedWebProxy = _updaterServiceParameters.GetDecryptedWebProxy();

            // Token stays null when the provider returns no token or the token has no raw data.
            var onlineServiceOptions = new SystemReportServiceOptions
            {
                BaseAddress = uri,
                ProxyBaseAddress = _endpointResolver.GetEndpoint(),
                Token = _authenticationProvider.GetToken()?.RawToken?.RawData,
                CollectionPolicy = _collectionPolicyProvider.GetCollectionPolicy()
            };

            // A resolved endpoint and an explicit web proxy are alternatives. WebProxy is set only
            // when the resolver returns no endpoint.
            if (onlineServiceOptions.ProxyBaseAddress == null)
            {
                // Converts the decrypted parameter type into the model type that the service
                // options expect.
                onlineServiceOptions.WebProxy = 
                    _mappingHelper.Map<WebProxy, Models.WebProxy>(decryptedWebProxy);
            }

            return new SystemReportService(_logHelperFactory, _mappingHelper, onlineServiceOptions);
        }

        /// <summary>
        /// Gets an instance of <see cref="ISystemReportService"/>.
        /// </summary>
        /// <returns>An instance of <see cref="ISystemReportService"/>.</returns>
        public ISystemReportService GetSystemReportService(SystemReportServiceOptions systemReportServiceOptions)
        {
            // Unlike the parameterless overload, which always builds its own options, this
            // overload rejects null before constructing the service.
            if (systemReportServiceOptions == null)
            {
                throw new ArgumentNullException(nameof(SystemReportServiceOptions));
            }

            return new SystemReportService(_logHelperFactory, _mappingHelper, systemReportServiceOptions);
        }
    }
}
