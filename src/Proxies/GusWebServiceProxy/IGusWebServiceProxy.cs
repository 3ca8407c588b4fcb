/*
 * Declares a disposable asynchronous contract for requesting a file upload and for sending a file
 * stream to a given upload URI.
 */
namespace TelroTo.Modules.Core.Proxies.GusWebServiceProxy
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Models;

    public interface IGusWebServiceProxy : IDisposable
    {
        Task<FileUpload> RequestUpload(FileUploadRequest uploadRequestData);

        Task<UploadResult> SubmitFile(string uploadUri, Stream fileStream);
    }
}
