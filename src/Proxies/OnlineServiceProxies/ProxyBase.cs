/*
 * Base for HTTP service proxies. Each instance wraps one HttpClient and runs every call
 * synchronously. The constructor stores the options and lets the subclass build the client through
 * CreateHttpClient, then copies the base address, language header and timeout onto it. Each verb
 * helper calls BuildRequest, which may route through ProxyOptions.ProxyBaseAddress with
 * X-Forwarded headers, and then Execute. Execute blocks on SendAsync, translates
 * AggregateException into TimeoutException or HttpRequestException, and logs any non-success
 * status before throwing a typed exception for it. Headers set through SetHeader go on every later
 * request made by the client.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using TelroTo.Common.Exceptions.Faults;
using TelroTo.Common.Exceptions.ProxyExceptions;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Common.Resources;
using Newtonsoft.Json;
using TimeoutException = System.TimeoutException;
using WebProxy = System.Net.WebProxy;

namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies
{
    public abstract class ProxyBase : IDisposable
    {
        protected ILoggerHelper Logger { get; }

        protected CertificateValidator CertificateValidator { get; }

        protected ProxyOptions ProxyOptions { get; }

        /// <summary>
        /// Order matters here. Logger, CertificateValidator and ProxyOptions must exist before
        /// CreateHttpClient, because an override may use them. The four property assignments after
        /// it write straight into Client and would throw a NullReferenceException if they ran
        /// first. The virtual call also runs before any subclass constructor body, so an override
        /// cannot rely on subclass fields.
        /// </summary>
        protected ProxyBase(ILogHelperFactory logHelperFactory, ProxyOptions proxyOptions)
        {
            // Every subclass logs under the same "ProxyBase" name.
            Logger = logHelperFactory.CreateLoggerHelper("ProxyBase");
            CertificateValidator = new CertificateValidator(logHelperFactory);

            this.ProxyOptions = proxyOptions;
            CreateHttpClient();

            BaseAddress = this.ProxyOptions.BaseAddress;
            ProxyBaseAddress = this.ProxyOptions.ProxyBaseAddress;
            LanguageCode = this.ProxyOptions.LanguageCode;
            Timeout = this.ProxyOptions.Timeout;
        }

        /// <summary>
        /// Runs only if Dispose was never called. Dispose(false) releases nothing, because the
        /// client, logger and validator are managed objects that may already have been finalized.
        /// </summary>
        ~ProxyBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose Http Client
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose disposes the logger, client and validator. The
            // null-conditional calls skip any that are null.
            if (disposing)
            {
                Logger?.Dispose();
                Client?.Dispose();
                CertificateValidator?.Dispose();
            }
        }

        /// <summary>
        /// Http Client property
        /// </summary>
        protected HttpClient Client
        {
            get;
            set;
        }

        #region Client Propery Wrappers

        /// <summary>
        /// Reads and writes go to Client, so this works only after CreateHttpClient has assigned
        /// it. HttpClient rejects changes to BaseAddress or Timeout once it has sent its first
        /// request.
        /// </summary>
        protected Uri BaseAddress
        {
            get { return Client.BaseAddress; }
            set { Client.BaseAddress = value; }
        }

        /// <summary>
        /// If <see cref="ProxyBaseAddress" /> is present, use this <see cref="BaseAddress" /> as the Proxy address for requests
        /// </summary>
        protected Uri ProxyBaseAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as a default request header rather than a field, so every request carries it. The
        /// getter returns null when the header was never set.
        /// </summary>
        protected string LanguageCode
        {
            get { return GetHeader("LanguageCode"); }
            set { SetHeader("LanguageCode", value); }
        }

        /// <summary>
        /// Applies to each request. A request that runs past it fails in SendAsync with a
        /// TaskCanceledException, which HandleAggregateException turns into TimeoutException.
        /// </summary>
        protected TimeSpan Timeout
        {
            get { return Client.Timeout; }
            set { Client.Timeout = value; }
        }

        #endregion

        /// <summary>
        /// Create the HttpClient
        /// </summary>
        protected virtual void CreateHttpClient()
        {
            // The base client uses no proxy at all, not even the system default. Subclasses that
            // need the configured web proxy override this and start from GetWebRequestHandler.
            // Every server certificate is passed to CertificateValidator.
            var webRequestHandler = new WebRequestHandler() { UseProxy = false };
            webRequestHandler.ServerCertificateValidationCallback += (sender, certificate, chain, errors) => { return CertificateValidator.ValidateCertificateHandler(sender, certificate, errors); };

            Client = HttpClientFactory.Create(webRequestHandler);
        }

        /// <summary>
        /// Returns a handler that uses ProxyOptions.WebProxy when that is set and can be converted.
        /// If the options or WebProxy are null, GetWebProxy returns null, or anything throws, the
        /// caller gets a plain handler with default settings. Requests then still go out, just not
        /// through the configured proxy.
        /// </summary>
        protected WebRequestHandler GetWebRequestHandler()
        {
            var webRequestHandler = new WebRequestHandler();
            if (this.ProxyOptions?.WebProxy == null)
            {
                return webRequestHandler;
            }

            try
            {
                var webProxy = GetWebProxy();
                if (webProxy == null)
                {
                    return webRequestHandler;
                }

                webRequestHandler.Proxy = webProxy;
                webRequestHandler.PreAuthenticate = true;
                return webRequestHandler;
            }
            catch (Exception e)
            {
                Logger.TraceError(e, "Failed to set Web Proxy");
                // A fresh handler is returned rather than the partly configured one.
                return new WebRequestHandler();
            }
        }

        /// <summary>
        /// Sets a header by it's name and value.
        /// </summary>
        /// <param name="headerName">Name of the header</param>
        /// <param name="value">value</param>
        protected void SetHeader(string headerName, string value)
        {
            // Add would append a second value to an existing header, so removing it first turns
            // this into a replace. Remove does nothing when the header is absent. Since these are
            // default headers, the change applies to every later request on this client.
            Client.DefaultRequestHeaders.Remove(headerName);
            Client.DefaultRequestHeaders.Add(headerName, value);
        }

        /// <summary>
        /// Gets a header by it's name if exists
        /// Assumes that there is only one value per header
        /// </summary>
        /// <param name="headerName">Name of the header</param>
        /// <returns>value of the header</returns>
        protected string GetHeader(string headerName)
        {
            // Returns null when the header is absent, and only the first value when there are
            // several.
            if (!Client.DefaultRequestHeaders.TryGetValues(headerName, out var headerValues))
            {
                return null;
            }

            return headerValues.FirstOrDefault();
        }

        #region Http Action

        protected HttpResponseMessage Delete(string route, NameValueCollection parameters = null)
        {
            var request = BuildRequest(HttpMethod.Delete, route, parameters);
            return Execute(request);
        }

        protected HttpResponseMessage Get(string route, NameValueCollection parameters = null)
        {
            var request = BuildRequest(HttpMethod.Get, route, parameters);
            return Execute(request);
        }

        protected TResult Get<TResult>(string route, NameValueCollection parameters = null)
        {
            var request = BuildRequest(HttpMethod.Get, route, parameters);
            return Execute<TResult>(request);
        }

        /// <summary>
        /// Unlike Get and Delete, Post and Put take no query parameters, so BuildRequest gives them
        /// an empty query.
        /// </summary>
        protected HttpResponseMessage Post(string route, HttpContent content)
        {
            var request = BuildRequest(HttpMethod.Post, route);
            request.Content = content;
            return Execute(request);
        }

        protected HttpResponseMessage Put(string route, HttpContent content)
        {
            var request = BuildRequest(HttpMethod.Put, route);
            request.Content = content;
            return Execute(request);
        }

        /// <summary>
        /// Execute throws on failure before anything is read, so only successful responses reach
        /// the deserializer. The response is disposed here because this method's caller never sees
        /// it.
        /// </summary>
        private TResult Execute<TResult>(HttpRequestMessage request)
        {
            var response = Execute(request);

            // Blocks on the read. An exception from it arrives wrapped in AggregateException and
            // is not translated the way SendAsync failures are.
            var jsonReply = response.Content.ReadAsStringAsync().Result;
            response.Dispose();
            return JsonConvert.DeserializeObject<TResult>(jsonReply);
        }

        /// <summary>
        /// Blocks on SendAsync so callers stay synchronous. The response it returns has a success
        /// status, and the caller must dispose it, as GusWebServiceProxy does with using.
        /// </summary>
        private HttpResponseMessage Execute(HttpRequestMessage request)
        {
            HttpResponseMessage httpResponse = null;

            try
            {
                httpResponse = Client.SendAsync(request).Result;
            }
            catch (AggregateException ae)
            {
                // HandleAggregateException either rethrows as TimeoutException or
                // HttpRequestException or lets Handle throw a new AggregateException. It returns
                // normally only when the aggregate has no inner exceptions.
                HandleAggregateException(ae);
            }

            // Covers the case where no response came back and nothing was rethrown; it is reported
            // as a 400.
            if (httpResponse == null)
            {
                throw new HttpException((int)HttpStatusCode.BadRequest, String.Format(CommonResources.STE_PROXY_DEFAULT_EXCEPTION_FORMAT, (int)HttpStatusCode.BadRequest));
            }

            if (!httpResponse.IsSuccessStatusCode)
            {
                // HandleResponseError always throws and disposes the response, so the return below
                // is reached only with a success status.
                HandleResponseError("Execute", httpResponse);
            }

            return httpResponse;
        }
        #endregion

        #region Exceptions Handlers

        /// <summary>
        /// Logs the failed request and body at information level before throwing, so every failed
        /// response is recorded whichever exception the caller then sees.
        /// </summary>
        private void HandleResponseError(string methodName, HttpResponseMessage response)
        {
            // Blocks to read the body. A response without content is logged with the not-available
            // resource text instead.
            var bodyContent = response.Content?.ReadAsStringAsync().Result ?? CommonResources.STE_NOT_AVAILABLE;
            var statusCode = response.StatusCode;
            var requestMessage = response.RequestMessage;
            var requestText = requestMessage?.ToString();
            // Masks the bearer token in the logged request text: with token abc, "Bearer abc"
            // becomes "Bearer ***". A non-empty token implies the request message exists, so
            // requestText is not null when Replace runs.
            var token = requestMessage?.Headers.Authorization?.Parameter;
            if (!string.IsNullOrEmpty(token))
            {
                requestText = requestText.Replace(token, "***");
            }

            var message = $"Wrong Status Code ({statusCode}). Message: {requestText}";
            var fullMessage = $"ProxyBase -> {methodName}. {message}{Environment.NewLine}Body content: {bodyContent}";

            // To guarantee that each response is always logged before throwing them back to the client
            Logger.TraceInformation(fullMessage);

            try
            {
                // Status 400 and 500 put the body in the message, while 403, 401 and 404 use fixed
                // messages. A 408 becomes TimeoutException and a 503 becomes
                // ServiceUnavailableException. Any other status, for example 409, becomes an
                // HttpException carrying that code.
                switch (statusCode)
                {
                    case HttpStatusCode.BadRequest: throw new HttpException((int)statusCode, string.Format(CommonResources.STE_PROXY_BAD_REQUEST_EXCEPTION, bodyContent));
                    case HttpStatusCode.Forbidden: throw new HttpException((int)statusCode, CommonResources.STE_PROXY_FORBIDDEN_EXCEPTION);
                    case HttpStatusCode.Unauthorized: throw new HttpException((int)statusCode, CommonResources.STE_PROXY_UNAUTHORIZED_EXCEPTION);
                    case HttpStatusCode.NotFound: throw new HttpException((int)statusCode, CommonResources.STE_PROXY_NOT_FOUND_EXCEPTION);
                    case HttpStatusCode.RequestTimeout: throw new TimeoutException(CommonResources.STE_PROXY_REQUEST_TIMEOUT_EXCEPTION);
                    case HttpStatusCode.InternalServerError: throw new HttpException((int)statusCode, string.Format(CommonResources.STE_PROXY_INTERNAL_SERVER_ERROR_EXCEPTION_FORMAT, bodyContent));
                    case HttpStatusCode.ServiceUnavailable: throw new ServiceUnavailableException(CommonResources.STE_PROXY_SERVICE_UNAVAILABLE, new CustomFault(CommonResources.STE_PROXY_SERVICE_UNAVAILABLE));
                    default: throw new HttpException((int)statusCode, string.Format(CommonResources.STE_PROXY_DEFAULT_EXCEPTION_FORMAT, statusCode));
                }
            }
            finally
            {
                // Disposes the response whichever exception is thrown, so callers of Execute never
                // receive a failed response to clean up.
                response.Dispose();
            }
        }
        #endregion

        #region Private Helpers

        /// <summary>
        /// Builds the absolute request URI from ProxyOptions.ProxyBaseAddress when it is set, and
        /// from the client's BaseAddress otherwise.
        /// </summary>
        private HttpRequestMessage BuildRequest(HttpMethod method, string route, NameValueCollection parameters = null)
        {
            // Proxy or direct GUS request
            var baseAddress = ProxyOptions.ProxyBaseAddress ?? BaseAddress;
            var uriBuilder = new UriBuilder(baseAddress != null ? new Uri(baseAddress, route) : new Uri(route))
            {
                Query = parameters != null ? string.Join("&", parameters.AllKeys.Select(key => { return HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(parameters[key]); })) : string.Empty
            };

            var request = new HttpRequestMessage(method, uriBuilder.Uri);
            // When a proxy base address is used, the request goes to that address and these
            // headers carry the host, port and scheme of BaseAddress. BaseAddress must therefore
            // be set. X-Forwarded-GUS carries the proxy address's own host.
            if (ProxyOptions.ProxyBaseAddress != null)
            {
                request.Headers.Add("X-Forwarded-Host", BaseAddress.Host);
                request.Headers.Add("X-Forwarded-Port", BaseAddress.Port.ToString());
                request.Headers.Add("X-Forwarded-Proto", BaseAddress.Scheme);
                request.Headers.Add("X-Forwarded-GUS", ProxyOptions.ProxyBaseAddress.Host);
            }

            return request;
        }

        /// <summary>
        /// Logs the aggregate and every flattened inner message, then translates. Handle visits the
        /// direct inner exceptions. A TaskCanceledException, which is how HttpClient reports a
        /// timeout, becomes TimeoutException, and an HttpRequestException is rethrown unwrapped.
        /// Any other exception makes the predicate return false, so Handle throws a new
        /// AggregateException holding those. The first throw inside the predicate ends the loop.
        /// </summary>
        private void HandleAggregateException(AggregateException ae)
        {
            Logger.TraceError("Aggregate Message : " + ae.Message);

            foreach (var ex in ae.Flatten().InnerExceptions)
            {
                Logger.TraceError("Inner Exception Message : " + ex.Message);
            }

            ae.Handle(x =>
            {
                if (x is TaskCanceledException)
                {
                    throw new TimeoutException(CommonResources.STE_TIMEOUT_EXCEPTION);
                }

                if (x is HttpRequestException)
                {
                    throw x;
                }

                return false;
            });
        }

        /// <summary>
        /// Builds a System.Net.WebProxy from the options. A null or malformed address makes the Uri
        /// constructor throw; that is logged and becomes null, so the caller falls back to a plain
        /// handler.
        /// </summary>
        private System.Net.WebProxy GetWebProxy()
        {
            var proxy = this.ProxyOptions?.WebProxy;
            if (proxy == null)
            {
                return null;
            }

            try
            {
                // With BypassProxyOnLocal false, local addresses also go through the proxy.
                var webProxy = new WebProxy()
                {
                    Address = new Uri(proxy.Address),
                    BypassProxyOnLocal = false
                };

                // Without configured credentials the proxy gets the process's default credentials;
                // otherwise the given username and password are used.
                if (proxy.UserCredentials == null)
                {
                    webProxy.UseDefaultCredentials = true;
                }
                else
                {
                    webProxy.UseDefaultCredentials = false;
                    webProxy.Credentials = new NetworkCredential(proxy.UserCredentials.Username, proxy.UserCredentials.Password);
                }

                return webProxy;
            }
            catch (Exception exception)
            {
                Logger.TraceError(exception, "Failed to set Web Proxy");
                return null;
            }
        }

        #endregion
    }
}
