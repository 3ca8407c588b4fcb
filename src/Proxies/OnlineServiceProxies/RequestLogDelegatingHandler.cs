/*
 * Logs each outgoing request at debug level, then passes it unchanged to the inner handler. The
 * log text is the request's string form with the bearer token masked, followed by the body when
 * the body is not blank.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TelroTo.Common.Logging;

namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies
{
    [ExcludeFromCodeCoverage]
    internal class RequestLogDelegatingHandler : DelegatingHandler
    {
        private readonly ILoggerHelper _logger;

        public RequestLogDelegatingHandler(ILoggerHelper logger)
        {
            _logger = logger;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            _logger.TraceDebug(LogRequestMessage(request));
            return base.SendAsync(request, cancellationToken);
        }

        private string LogRequestMessage(HttpRequestMessage request)
        {
            // Blocks while reading. Reading makes HttpContent buffer the body in memory, and the
            // later send reuses that buffer, so a large upload is held whole in memory.
            var content = request.Content?.ReadAsStringAsync().Result;
            var contentResult = !String.IsNullOrWhiteSpace(content) ? $"{Environment.NewLine}Content: {content}" : string.Empty;

            var requestText = request.ToString();
            // Masks the bearer token the same way ProxyBase does when it logs a failed response.
            var token = request.Headers.Authorization?.Parameter;
            if (!string.IsNullOrEmpty(token))
            {
                requestText = requestText.Replace(token, "***");
            }

            return $"{requestText}{contentResult}";
        }
    }
}
