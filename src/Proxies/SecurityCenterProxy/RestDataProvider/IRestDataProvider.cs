namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.RestDataProvider
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>
    /// <see cref="IRestDataProvider"/> interface.
    /// </summary>
    public interface IRestDataProvider : IDisposable
    {
        /// <summary>
        /// Gets or sets the base address.
        /// </summary>
        /// <value>The base address.</value>
        Uri BaseAddress { get; set; }

        /// <summary>
        /// Sends a GET request asynchronously.
        /// </summary>
        /// <param name="requestUri">The request URI.</param>
        Task<HttpResponseMessage> GetAsync(Uri requestUri);

        /// <summary>
        /// Sends a GET request asynchronously and reads the result.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="requestUri">The request URI.</param>
        Task<TResult> GetAsync<TResult>(Uri requestUri);

        /// <summary>
        /// Sends a PUT request asynchronously.
        /// </summary>
        /// <param name="requestUri">The request URI.</param>
        /// <param name="content">The content.</param>
        Task<HttpResponseMessage> PutAsync(Uri requestUri, HttpContent content);

        /// <summary>
        /// Starts the transaction.
        /// </summary>
        Task<Guid> StartTransactionAsync();

        /// <summary>
        /// Submits the transaction.
        /// </summary>
        Task<HttpResponseMessage> SubmitTransactionAsync();
    }
}
