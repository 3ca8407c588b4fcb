/*
 * Declares the same disposable upload contract as IGusWebServiceProxy: request a file upload, and
 * send a stream to an upload URI.
 */
namespace TelroTo.Modules.Core.Proxies.Services
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using GusWebServiceProxy.Models;

    public interface IGusWebService : IDisposable
    {
        Task<FileUpload> RequestUpload(FileUploadRequest uploadRequestData);

        Task<UploadResult> SubmitFile(string uploadUri, Stream fileStream);
    }
}
