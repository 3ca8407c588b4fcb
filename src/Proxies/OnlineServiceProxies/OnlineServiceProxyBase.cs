/*
 * Extends the base proxy for the online service. It builds the client over the configured web
 * proxy with request logging, sends the collection policy as a numeric header on every request,
 * and lets subclasses attach a bearer token before a call. The base constructor runs
 * CreateHttpClient first, and this constructor then stores the options and sets the header.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using TelroTo.Common;
using TelroTo.Common.ContractResolvers;
using TelroTo.Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies
{
    public abstract class OnlineServiceProxyBase : ProxyBase
    {
        private const string AUTHENTICATION_HEADER_SCHEME = "Bearer";
        private readonly OnlineProxyOptions _onlineProxyOptions;

        protected OnlineServiceProxyBase(ILogHelperFactory logHelperFactory, OnlineProxyOptions onlineProxyOptions) : base(logHelperFactory, onlineProxyOptions)
        {
            _onlineProxyOptions = onlineProxyOptions;
            SetClientHeaders();
        }

        /// <summary>
        /// Reads the token at each call and stores it as a default header, so it stays on every
        /// later request made by this client. A blank token leaves any earlier Authorization header
        /// in place. Subclasses call this just before sending.
        /// </summary>
        protected void Authenticate()
        {
            var token = _onlineProxyOptions.Token;
            if (!string.IsNullOrWhiteSpace(token))
            {
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);
            }
        }

        /// <summary>
        /// Create the HttpClient
        /// Add a delegatingHandler
        /// </summary>
        protected override void CreateHttpClient()
        {
            // Runs inside the base constructor, before _onlineProxyOptions is assigned, so it may
            // use only members the base has already set: ProxyOptions, Logger and
            // CertificateValidator. RequestLogDelegatingHandler sits above the web request handler
            // and logs each request before it goes out.
            var webRequestHandler = GetWebRequestHandler();
            webRequestHandler.ServerCertificateValidationCallback += (sender, certificate, chain, errors) =>
            {
                return CertificateValidator.ValidateCertificateHandler(sender, certificate, errors);
            };

            Client = HttpClientFactory.Create(webRequestHandler,
                                              new RequestLogDelegatingHandler(Logger));
        }

        /// <summary>
        /// Gets a <see cref="JsonMediaTypeFormatter" /> appropriate for the given <paramref name="collectionPolicy" />.
        /// </summary>
        /// <param name="collectionPolicy">The collection policy.</param>
        /// <returns>A <see cref="JsonMediaTypeFormatter" />.</returns>
        public JsonMediaTypeFormatter GetMediaTypeFormatter(CollectionPolicyFlags collectionPolicy)
        {
            // The contract resolver is built from the flags and decides what the returned
            // formatter serializes.
            var serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CollectionPolicyContractResolver(collectionPolicy)
            };

            return new JsonMediaTypeFormatter
            {
                SerializerSettings = serializerSettings
            };
        }

        /// <summary>
        /// Converts the value from <see cref="OnlineProxyOptions.CollectionPolicy" /> to an equivalent value among the variants of
        /// <see cref="CollectionPolicyFlags" />.
        /// </summary>
        /// <param name="collectionPolicy">The value to convert from.</param>
        /// <returns>The equivalent value.</returns>
        public CollectionPolicyFlags GetCollectionPolicyFlags(CollectionPolicy collectionPolicy)
        {
            // Any value not listed, for example (CollectionPolicy)99, falls back to the same flags
            // as Private.
            switch (collectionPolicy)
            {
                case CollectionPolicy.Private:
                    return CollectionPolicyFlags.IT_Policy_Restricted__Send_report;
                case CollectionPolicy.Public:
                    return CollectionPolicyFlags.Opt_Out__Send_report_and_upload_diagnostic_contents;
                case CollectionPolicy.Anonymous:
                    return CollectionPolicyFlags.End_User__Send_report_with_optional_upload;
                default:
                    return CollectionPolicyFlags.IT_Policy_Restricted__Send_report;
            }
        }

        /// <summary>
        /// Set headers that will be sent with each request.
        /// </summary>
        private void SetClientHeaders()
        {
            // The enum's numeric value is sent, not its name. SetHeader's remove-then-add keeps a
            // single value.
            SetHeader("CollectionPolicy", ((int)_onlineProxyOptions.CollectionPolicy).ToString());
        }
    }
}
