namespace TelroTo.Modules.Core.Factories
{
    using System;
    using TelroTo.Business.Model;
    using Common.Helpers;
    using Common.Logging;
    using Proxies;
    using Proxies.SecurityCenterProxy;

    /// <summary>
    /// Implements the <see cref="ISecurityCenterProxyFactory"/> contract.
    /// </summary>
    public class SecurityCenterProxyFactory : ISecurityCenterProxyFactory
    {
        #region Private Members
        /// <summary>
        /// Number of characters to drop from beginning of encrypted cipher.
        /// </summary>
        private const int NumberOfCharactersForCipher = 8;

        /// <summary>
        /// An instance of <see cref="ILogHelperFactory"/>.
        /// </summary>
        private readonly ILogHelperFactory _logHelperFactory;

        /// <summary>
        /// An instance of <see cref="IMasterGusParameters"/>.
        /// </summary>
        private readonly IMasterGusParameters _masterGusParameters;

        /// <summary>
        /// An instance of <see cref="ICryptographyHelper"/>.
        /// </summary>
        private readonly ICryptographyHelper _cryptographicHelper;

        /// <summary>
        /// An instance of <see cref="IMappingHelper"/>.
        /// </summary>
        private readonly IMappingHelper _mappingHelper;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="SecurityCenterProxyFactory"/>.
        /// </summary>
        /// <param name="logHelperFactory">An instance of <see cref="ILogHelperFactory"/>.</param>
        /// <param name="masterGusParameters">An instance of <see cref="IMasterGusParameters"/>.</param>
        /// <param name="cryptographicHelper">An instance of <see cref="ICryptographyHelper"/>.</param>
        /// <param name="mappingHelper">An instance of <see cref="IMappingHelper"/>.</param>
        public SecurityCenterProxyFactory(ILogHelperFactory logHelperFactory, IMasterGusParameters masterGusParameters,
                                          ICryptographyHelper cryptographicHelper, IMappingHelper mappingHelper)
        {
            _logHelperFactory = logHelperFactory;
            _masterGusParameters = masterGusParameters;
            _cryptographicHelper = cryptographicHelper;
            _mappingHelper = mappingHelper;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets an instance of <see cref="ISecurityCenterProxy"/>.
        /// </summary>
        /// <returns>An instance of <see cref="ISecurityCenterProxy"/>.</returns>
        public ISecurityCenterProxy GetSecurityCenterProxy()
        {
            var options = new SecurityCenterProxyOptions
            {
                BaseAddress = new Uri($"https://{_masterGusParameters.SecurityCenterDirectory}:{_masterGusParameters.ServerAdminEndpoint.Port}/rest/"),
                RestPassword = _cryptographicHelper.DecryptCipher(_masterGusParameters.ServerAdminPassword, NumberOfCharactersForCipher),
                WebToken =  _masterGusParameters.ServerAdminWebToken
            };

            // Parameters are read on each call, so every proxy reflects the stored values at the
            // time it was created.
            return new SecurityCenterProxy(_logHelperFactory, _mappingHelper, options);
        }

        /// <summary>
        /// Gets an instance of <see cref="ISecurityCenterProxy"/>.
        /// </summary>
        /// <returns>An instance of <see cref="ISecurityCenterProxy"/>.</returns>
        public ISecurityCenterProxy GetSecurityCenterProxy(SecurityCenterProxyOptions securityCenterProxyOptions)
        {
            // Options pass through as given. No decryption happens on this path, so RestPassword
            // must already be in plain form.
            return new SecurityCenterProxy(_logHelperFactory, _mappingHelper, securityCenterProxyOptions);
        }
        #endregion
    }
}
