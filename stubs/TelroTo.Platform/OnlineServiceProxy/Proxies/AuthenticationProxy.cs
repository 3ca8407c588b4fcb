// Stand-in for the maker's online service proxy library (TelroTo.OnlineServiceProxy): the http client of the
// online authentication service (stubs/StandInServers serves it): a token request, or a refresh token, for a token.
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using TelroTo.Common.Logging;
using TelroTo.OnlineServiceProxy.Exceptions;
using TelroTo.OnlineServiceProxy.Models;
using TelroTo.OnlineServiceProxy.Models.Online.Authentication;

namespace TelroTo.OnlineServiceProxy.Proxies
{
    public class AuthenticationProxy : IAuthenticationProxy
    {
        private readonly ILoggerHelper _logger;
        private readonly ProxyOptions _proxyOptions;
        private readonly HttpClient _client;

        public AuthenticationProxy(ILogHelperFactory logHelperFactory, ProxyOptions proxyOptions)
        {
            _logger = logHelperFactory.CreateLoggerHelper(nameof(AuthenticationProxy));
            _proxyOptions = proxyOptions ?? throw new ArgumentNullException(nameof(proxyOptions));
            _client = new HttpClient(new HttpClientHandler { UseProxy = false });
        }

        public Token GetToken(GetTokenRequest request)
        {
            return Post("api/v1/Authentication/Token", request);
        }

        public Token GetToken(GetRefreshedTokenRequest request)
        {
            return Post("api/v1/Authentication/RefreshToken", request);
        }

        public void Dispose()
        {
            _client.Dispose();
            _logger.Dispose();
        }

        private Token Post<TRequest>(string route, TRequest body)
        {
            // Through the peer GUS proxy when there is one, as the other online proxies do.
            var baseAddress = _proxyOptions.ProxyBaseAddress ?? _proxyOptions.BaseAddress;
            using (var request = new HttpRequestMessage(HttpMethod.Post, new Uri(baseAddress, route)))
            {
                request.Content = new ObjectContent<TRequest>(body, new JsonMediaTypeFormatter());
                if (_proxyOptions.ProxyBaseAddress != null && _proxyOptions.BaseAddress != null)
                {
                    request.Headers.Add("X-Forwarded-Host", _proxyOptions.BaseAddress.Host);
                    request.Headers.Add("X-Forwarded-Port", _proxyOptions.BaseAddress.Port.ToString());
                    request.Headers.Add("X-Forwarded-Proto", _proxyOptions.BaseAddress.Scheme);
                    request.Headers.Add("X-Forwarded-GUS", _proxyOptions.ProxyBaseAddress.Host);
                }
                if (_proxyOptions.Headers != null)
                {
                    foreach (var header in _proxyOptions.Headers)
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                _logger.TraceDebug("{0} {1}", request.Method, request.RequestUri);
                using (var response = _client.SendAsync(request).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        var content = response.Content?.ReadAsStringAsync().GetAwaiter().GetResult();
                        var message = $"{request.Method} {request.RequestUri} answered {(int)response.StatusCode} {response.StatusCode}: {content}";
                        _logger.TraceWarning("{0}", message);
                        throw new ProxyHttpException(response.StatusCode, message);
                    }

                    return response.Content.ReadAsAsync<Token>().GetAwaiter().GetResult();
                }
            }
        }
    }
}
