/*
 * Sends HTTP requests to a REST service through one HttpClient, authenticating with a token header
 * or Basic credentials, and turns every non-success status into an exception. Between
 * StartTransactionAsync and SubmitTransactionAsync, requests made through GetAsync and PutAsync
 * are not sent but queued in a Transaction, and their tasks stay pending. Submitting posts all
 * queued requests as one JSON batch, then completes each pending task with its own per-item
 * response, in queue order. A static AsyncLock serializes starting, adding to and submitting
 * transactions across all instances.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TelroTo.Common.Extensions;
using TelroTo.Common.Logging;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.RestDataProvider.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.RestDataProvider
{
    public class RestDataProvider : IRestDataProvider, IDisposable
    {
        #region Public API

        #region Constructor

        /// <summary>
        /// The logger, base address and client are set once here; the client's BaseAddress lets
        /// callers pass relative request URIs.
        /// </summary>
        public RestDataProvider(ILogHelperFactory logHelperFactory,
            RestDataProviderOptions restDataProviderOptions)
        {
            _logHelperFactory = logHelperFactory;
            _logger = logHelperFactory.CreateLoggerHelper("RestDataProvider");

            _disposed = false;

            BaseAddress = restDataProviderOptions.BaseAddress;

            // Accepts a server certificate only when the platform reports no SSL policy errors for
            // it.
            var handler = new WebRequestHandler
            {
                ServerCertificateValidationCallback = (message, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None,
            };

            // Passing true makes the client dispose the handler along with itself.
            _httpClient = new HttpClient(handler, true) { BaseAddress = BaseAddress };
            _httpClient.DefaultRequestHeaders.Add("RestAppName", "LorleTro");

            // A non-blank web token wins; otherwise Basic credentials are sent, using the fixed
            // user name service and the configured password.
            if (!string.IsNullOrWhiteSpace(restDataProviderOptions.WebToken))
            {
                SetTokenAuthentication(restDataProviderOptions.WebToken);
            }
            else
            {
                SetBasicAuthentication("service", restDataProviderOptions.RestPassword);
            }
        }

        #endregion

        #region Destructor

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the logger and client only when called from Dispose, and _disposed makes later
        /// calls do nothing. Clearing _transaction drops any open transaction without submitting
        /// it.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _logger?.Dispose();
                    _httpClient?.Dispose();
                    _httpClient = null;

                    _transaction = null;
                }

                _disposed = true;
            }
        }

        #endregion

        #region Properties

        public Uri BaseAddress { get; set; }

        #endregion

        #region GET

        public async Task<HttpResponseMessage> GetAsync(Uri requestUri)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            return await Execute(request);
        }

        /// <summary>
        /// The body is deserialized with JsonConvert defaults. Inside an open transaction, the
        /// returned task completes only after SubmitTransactionAsync, so awaiting it before
        /// submitting, in the same flow, never finishes.
        /// </summary>
        public async Task<TResult> GetAsync<TResult>(Uri requestUri)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            return await Execute<TResult>(request);
        }

        #endregion

        #region PUT

        public async Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent content)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, requestUri) { Content = content };
            return await Execute(request);
        }

        #endregion

        #region Transaction

        /// <summary>
        /// Only one transaction can be open per provider; a second start throws until the current
        /// one is submitted.
        /// </summary>
        public async Task<Guid> StartTransactionAsync()
        {
            using (await _transactionLock.LockAsync())
            {
                if (_transaction != null)
                {
                    throw new Exception("Transaction already started.");
                }

                _transaction = new Transaction(_logHelperFactory, this);

                return _transaction.Id;
            }
        }

        /// <summary>
        /// The lock is held for the whole batch round trip. Requests added meanwhile wait in
        /// AddTransactionRequestAsync; once the lock frees they find no transaction and are sent
        /// directly.
        /// </summary>
        public async Task<HttpResponseMessage> SubmitTransactionAsync()
        {
            using (await _transactionLock.LockAsync())
            {
                if (_transaction == null)
                {
                    throw new Exception("No transaction available.");
                }

                try
                {
                    return await _transaction.ExecuteAsync().ConfigureAwait(true);
                }
                finally
                {
                    // Cleared even when execution throws, so a failed submission does not block
                    // the next StartTransactionAsync.
                    _transaction = null;
                }
            }
        }

        #endregion

        #endregion

        #region Private

        /// <summary>
        /// Collects requests, each with its own TaskCompletionSource, and later resolves them all
        /// from a single batch call made through the owning provider.
        /// </summary>
        private class Transaction
        {
            private readonly ILoggerHelper _logger;
            private readonly RestDataProvider _restDataProvider;
            /// <summary>
            /// FIFO order matters: batch items are built in this order, and results are matched
            /// back by position.
            /// </summary>
            private readonly Queue<KeyValuePair<HttpRequestMessage, TaskCompletionSource<HttpResponseMessage>>> _transactionRequests;

            public Transaction(ILogHelperFactory logHelperFactory, RestDataProvider restDataProvider)
            {
                Id = Guid.NewGuid();

                _logger = logHelperFactory.CreateLoggerHelper("Transaction");

                _restDataProvider = restDataProvider;

                _transactionRequests = new Queue<KeyValuePair<HttpRequestMessage, TaskCompletionSource<HttpResponseMessage>>>();
            }

            public Guid Id { get; }

            /// <summary>
            /// Returns the pending task for the request; it completes only in ExecuteAsync, with a
            /// result or an exception.
            /// </summary>
            public Task<HttpResponseMessage> AddAsync(HttpRequestMessage request)
            {
                TaskCompletionSource<HttpResponseMessage> taskCompletionSource = new TaskCompletionSource<HttpResponseMessage>();

                _transactionRequests.Enqueue(new KeyValuePair<HttpRequestMessage, TaskCompletionSource<HttpResponseMessage>>(request, taskCompletionSource));

                return taskCompletionSource.Task;
            }

            public async Task AddAsync(IEnumerable<HttpRequestMessage> requests)
            {
                foreach (HttpRequestMessage request in requests)
                {
                    _ = AddAsync(request);
                }
            }

            public async Task<HttpResponseMessage> ExecuteAsync()
            {
                HttpRequestMessage request = await GenerateTransactionRequestAsync().ConfigureAwait(true);
                // With nothing queued, no call is made and a new empty 200 OK response is
                // returned.
                if (request == null)
                {
                    _logger.TraceInformation($"Transaction({Id}) - No transaction items, the transaction is cancelled.");
                    return new HttpResponseMessage(HttpStatusCode.OK);
                }

                HttpResponseMessage response;

                try
                {
                    // ignoreTransactionScope keeps the batch request from being queued into the
                    // very transaction it submits. Execute also throws when the batch status is
                    // not a success.
                    response = await _restDataProvider.Execute(request, true).ConfigureAwait(true);
                }
                catch (Exception exception)
                {
                    _logger.TraceWarning($"Transaction({Id}) - Transaction failed, returning transaction exception.");

                    // Every queued caller receives the same exception the submitter sees, before
                    // it is rethrown.
                    foreach (KeyValuePair<HttpRequestMessage, TaskCompletionSource<HttpResponseMessage>> transactionRequest in _transactionRequests)
                    {
                        transactionRequest.Value.TrySetException(exception);
                    }

                    throw;
                }

                IEnumerable<TransactionResultItem> transactionResults = await response.Content.ReadAsAsync<IEnumerable<TransactionResultItem>>().ConfigureAwait(true);

                // Results pair with queued requests by position. For example, queue [GET a, PUT b]
                // with results [200, 404] gives the GET caller a 200 response. The PUT caller gets
                // a 404, which its own Execute turns into an ApiException.
                foreach (TransactionResultItem transactionResult in transactionResults)
                {
                    KeyValuePair<HttpRequestMessage, TaskCompletionSource<HttpResponseMessage>> transactionRequest = _transactionRequests.Dequeue();

                    HttpResponseMessage transactionResponse = GetResponse(transactionRequest.Key, transactionResult);

                    if (!transactionRequest.Value.TrySetResult(transactionResponse))
                    {
                        _logger.TraceWarning($"Transaction({Id}) - Unable to set transaction response.");
                    }
                }

                return response;
            }

            /// <summary>
            /// RequestMessage is set to the original request so that HandleResponseError can
            /// describe it if the item status fails; the content is the item's Result token as JSON
            /// text.
            /// </summary>
            private HttpResponseMessage GetResponse(HttpRequestMessage request, TransactionResultItem transactionResult)
            {
                return new HttpResponseMessage(transactionResult.StatusCode)
                {
                    RequestMessage = request,
                    Content = new StringContent(transactionResult.Result?.ToString(), Encoding.UTF8, "application/json"),
                };
            }

            /// <summary>
            /// Returns null for an empty queue, which ExecuteAsync treats as nothing to send;
            /// otherwise returns a POST to the transactions path whose JSON body is the item list.
            /// </summary>
            private async Task<HttpRequestMessage> GenerateTransactionRequestAsync()
            {
                IEnumerable<TransactionItem> transactionItems = await GetTransactionItemsAsync().ConfigureAwait(true);

                if (!transactionItems.Any())
                {
                    return null;
                }

                string relativePath = "/v2/entities/transactions";
                UriBuilder uriBuilder = new UriBuilder();
                uriBuilder.AppendPath(relativePath);

                return new HttpRequestMessage(HttpMethod.Post, uriBuilder.RelativeUri())
                {
                    Content = new ObjectContent<IEnumerable<TransactionItem>>(transactionItems, new JsonMediaTypeFormatter()),
                };
            }

            /// <summary>
            /// Each queued request's body is read as a JObject, so it must hold a JSON object;
            /// requests without content get a null Body.
            /// </summary>
            private async Task<IEnumerable<TransactionItem>> GetTransactionItemsAsync()
            {
                List<TransactionItem> transactionItems = new List<TransactionItem>();

                foreach (HttpRequestMessage request in _transactionRequests.Select(x => x.Key))
                {
                    HttpContent content = request.Content;
                    transactionItems.Add(new TransactionItem
                    {
                        Verb = request.Method.ToString(),
                        Uri = BuildRequestUri(request.RequestUri),
                        Body = content != null
                            ? await content.ReadAsAsync<JObject>().ConfigureAwait(true)
                            : null,
                    });
                }

                return transactionItems;
            }

            /// <summary>
            /// Makes each item URI absolute against BaseAddress, so the item carries a full address
            /// rather than the relative one the client would have resolved.
            /// </summary>
            private Uri BuildRequestUri(Uri requestUri)
            {
                return new Uri(_restDataProvider.BaseAddress, requestUri);
            }
        }

        /// <summary>
        /// One batch entry as serialized into the POST body: the verb text, such as GET, an
        /// absolute URI and an optional JSON body.
        /// </summary>
        private class TransactionItem
        {
            public string Verb { get; set; }

            public Uri Uri { get; set; }

            public JObject Body { get; set; }
        }

        /// <summary>
        /// One entry of the batch response; only StatusCode and Result are used to build the
        /// per-request response.
        /// </summary>
        private class TransactionResultItem
        {
            public string Verb { get; set; }

            public Uri Uri { get; set; }

            public string Body { get; set; }

            public HttpStatusCode StatusCode { get; set; }

            public JToken Result { get; set; }
        }

        /// <summary>
        /// Static, so one lock is shared by every RestDataProvider instance, serializing
        /// transaction work across them even though _transaction is per instance.
        /// </summary>
        private static readonly AsyncLock _transactionLock = new AsyncLock();

        private bool _disposed;
        private HttpClient _httpClient;

        private Transaction _transaction;
        private readonly ILogHelperFactory _logHelperFactory;
        private readonly ILoggerHelper _logger;

        private const string BasicAuthenticationScheme = "Basic";
        private const string TokenAuthenticationScheme = "Token";

        /// <summary>
        /// Example: user service with password pw gives the header Basic c2VydmljZTpwdw==, the
        /// Base64 of the UTF-8 text service:pw.
        /// </summary>
        private void SetBasicAuthentication(string username, string password)
        {
            string authenticationString = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(BasicAuthenticationScheme, authenticationString);
        }

        private void SetTokenAuthentication(string serverAdminWebToken)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(TokenAuthenticationScheme, serverAdminWebToken);
        }

        private async Task<TResult> Execute<TResult>(HttpRequestMessage request)
        {
            HttpResponseMessage response = await Execute(request).ConfigureAwait(true);
            return JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync().ConfigureAwait(true));
        }

        /// <summary>
        /// Routes a request into the open transaction unless ignoreTransactionScope is set, and
        /// otherwise sends it. It returns only success responses, because HandleResponseError
        /// always throws.
        /// </summary>
        private async Task<HttpResponseMessage> Execute(HttpRequestMessage request, bool ignoreTransactionScope = false)
        {
            HttpResponseMessage response;

            // Read without the lock as a quick check; AddTransactionRequestAsync checks again
            // under the lock in case the transaction was submitted meanwhile.
            if (!ignoreTransactionScope && _transaction != null)
            {
                response = await AddTransactionRequestAsync(request).ConfigureAwait(true);
            }
            else
            {
                response = await _httpClient.SendAsync(request).ConfigureAwait(true);
            }

            if (!response.IsSuccessStatusCode)
            {
                await HandleResponseError(nameof(Execute), response).ConfigureAwait(true);
            }

            return response;
        }

        /// <summary>
        /// If the transaction is gone by the time the lock is taken, the request is sent directly.
        /// The task is awaited after leaving the using block; awaiting inside it would hold the
        /// lock until submission, and submission needs that same lock.
        /// </summary>
        private async Task<HttpResponseMessage> AddTransactionRequestAsync(HttpRequestMessage request)
        {
            Task<HttpResponseMessage> task;

            using (await _transactionLock.LockAsync())
            {
                task = _transaction?.AddAsync(request) ?? _httpClient.SendAsync(request);
            }

            return await task;
        }

        /// <summary>
        /// Always throws after logging the status, the request line and the response body; the
        /// response must carry its RequestMessage.
        /// </summary>
        private async Task HandleResponseError(string methodName, HttpResponseMessage response)
        {
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
            HttpStatusCode statusCode = response.StatusCode;

            HttpRequestMessage request = response.RequestMessage;
            string errorMessage = $"Wrong Status Code ({statusCode}).";
            string requestMessage = $"Request Method: {request.Method}, URL: {request.RequestUri}, " +
                                    $"Version: {request.Version}, Content: {request.Content} .";
            string message = errorMessage + $" Message: {requestMessage}";

            string responseMessage = $"RestDataProvider -> {methodName}. {message}{Environment.NewLine}Body content: {body}";

            _logger.TraceInformation(responseMessage);

            // A 401 becomes AuthenticationException and a 403 SecurityException; any other failing
            // status becomes an ApiException carrying the body and status.
            switch (statusCode)
            {
                case HttpStatusCode.Unauthorized:
                    throw new AuthenticationException(errorMessage);
                case HttpStatusCode.Forbidden:
                    throw new SecurityException(errorMessage);
                default:
                    throw new ApiException(errorMessage) { ResponseBody = body, StatusCode = statusCode };
            }
        }

        /// <summary>
        /// FIFO async mutual exclusion. LockAsync hands out a disposable session, and disposing it
        /// passes ownership straight to the next waiter or frees the lock. Every state change
        /// happens under a monitor on m_waiters.
        /// </summary>
        private sealed class AsyncLock : IDisposable
        {
            #region Public API

            public AsyncLock(string name = null)
            {
                m_waiters = new Queue<ILockSession>();
                Name = name ?? "";
            }

            public bool IsDisposed { get; private set; }

            public bool IsLockTaken { get; private set; }

            public string Name { get; private set; }

            /// <summary>
            /// Non-blocking variant: returns a session when the lock is free and not disposed,
            /// otherwise null.
            /// </summary>
            public IDisposable TryLock()
            {
                if (TryEnter())
                {
                    var session = new TryLockSession(this);
                    m_activeSession = session;
                    return session;
                }

                return null;
            }

            /// <summary>
            /// The returned task completes with the session once the caller owns the lock; a free
            /// lock completes it at once, on the calling thread.
            /// </summary>
            public Task<IDisposable> LockAsync()
            {
                var session = new LockSession(this);

                lock (m_waiters)
                {
                    // After disposal, new callers get a canceled task, or a faulted one when
                    // Dispose was given an exception factory.
                    if (IsDisposed)
                    {
                        session.Cancel(true, m_exceptionFactory);
                        return session.Task;
                    }

                    if (IsLockTaken)
                    {
                        // A held lock queues the session, and ExitLock completes it later in
                        // arrival order.
                        m_waiters.Enqueue(session);
                        return session.Task;
                    }

                    IsLockTaken = true;
                    m_activeSession = session;
                    session.Unblock(true);
                }

                return session.Task;
            }

            public void Dispose()
            {
                Dispose(null);
            }

            /// <summary>
            /// Only the first call takes effect. Pending waiters are copied under the monitor and
            /// then cancelled through a thread-pool invoker, outside the monitor.
            /// </summary>
            public void Dispose(Func<Exception> exceptionFactory)
            {
                List<ILockSession> waiters;

                lock (m_waiters)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    m_exceptionFactory = exceptionFactory;
                    IsDisposed = true;
                    waiters = m_waiters.ToList();
                }

                Lantedor.Threading.ActionInvoker.ThreadPool.Invoke(() =>
                {
                    foreach (var waiter in waiters)
                    {
                        waiter.Cancel(true, exceptionFactory);
                    }
                });
            }

            #endregion

            #region Types

            /// <summary>
            /// The session is its own TaskCompletionSource and completes with itself, so the
            /// awaited result is the object whose Dispose releases the lock.
            /// </summary>
            private class LockSession : TaskCompletionSource<IDisposable>, ILockSession
            {
                private AsyncLock m_asyncLock;

                public LockSession(AsyncLock asyncLock)
                {
                    m_asyncLock = asyncLock;
                }

                /// <summary>
                /// Passing false defers completion to a thread-pool work item, so the new owner's
                /// continuation does not run inside the releasing caller's Dispose.
                /// </summary>
                public void Unblock(bool canCompleteSynchronously)
                {
                    if (canCompleteSynchronously)
                    {
                        TrySetResult(this);
                    }
                    else
                    {
                        ThreadPool.QueueUserWorkItem(s => ((LockSession)s).Unblock(true), this);
                    }
                }

                /// <summary>
                /// Without an exception factory the task ends canceled; with one, it faults with
                /// the exception the factory produces.
                /// </summary>
                public void Cancel(bool canCompleteSynchronously, Func<Exception> exceptionFactory = null)
                {
                    if (canCompleteSynchronously)
                    {
                        if (exceptionFactory == null)
                        {
                            this.TrySetCanceled();
                        }
                        else
                        {
                            TrySetException(exceptionFactory());
                        }
                    }
                    else
                    {
                        ThreadPool.QueueUserWorkItem(s => ((LockSession)s).Cancel(true, exceptionFactory), this);
                    }
                }

                /// <summary>
                /// Interlocked.Exchange clears the back reference atomically, so disposing a
                /// session twice releases the lock only once.
                /// </summary>
                void IDisposable.Dispose()
                {
                    Interlocked.Exchange(ref m_asyncLock, null)?.ExitLock();
                }

                Task<IDisposable> ILockSession.Task => Task;
            }

            /// <summary>
            /// Session returned by TryLock; it is never queued, and it releases the lock the same
            /// way, only once.
            /// </summary>
            private class TryLockSession : IDisposable
            {
                private AsyncLock m_asyncLock;

                public TryLockSession(AsyncLock asyncLock)
                {
                    m_asyncLock = asyncLock;
                }

                public void Dispose()
                {
                    Interlocked.Exchange(ref m_asyncLock, null)?.ExitLock();
                }
            }

            private interface ILockSession : IDisposable
            {
                Task<IDisposable> Task { get; }

                void Cancel(bool canCompleteSynchronously = false, Func<Exception> exceptionFactory = null);

                void Unblock(bool canCompleteSynchronously = false);
            }

            #endregion

            #region Private API

            /// <summary>
            /// Takes the lock only when it is free and not disposed; it never waits.
            /// </summary>
            private bool TryEnter()
            {
                lock (m_waiters)
                {
                    if (IsDisposed || IsLockTaken)
                    {
                        return false;
                    }

                    IsLockTaken = true;
                    return true;
                }
            }

            /// <summary>
            /// When waiters exist, IsLockTaken stays true and ownership moves directly to the
            /// oldest one, so no new caller can slip in. The Unblock call after the monitor goes
            /// through ILockSession, whose default argument makes completion asynchronous.
            /// </summary>
            private void ExitLock()
            {
                ILockSession waiter = null;

                lock (m_waiters)
                {
                    if (m_waiters.Count > 0)
                    {
                        waiter = m_waiters.Dequeue();
                    }
                    else
                    {
                        IsLockTaken = false;
                    }

                    m_activeSession = waiter;
                }

                // Unblock outside of the lock
                waiter?.Unblock();
            }

            private readonly Queue<ILockSession> m_waiters;
            private Func<Exception> m_exceptionFactory;
            // just for keeping a reference
            private object m_activeSession;

            #endregion
        }
    }
    #endregion
}
