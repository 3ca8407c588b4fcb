/*
 * Sends files to the storage API in two steps. RequestUpload posts the file's metadata as JSON and
 * returns an upload record whose Url comes from the response's Location header. SubmitFile then
 * PUTs the file bytes to an upload URI and reads back the result. Both methods set the bearer
 * token first. The HTTP calls themselves block, and only the body reads are awaited. A non-success
 * status throws inside Post or Put, before any body is read.
 */
using System.Net.Http;
using TelroTo.Common.Logging;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using TelroTo.Modules.Core.Proxies.GusWebServiceProxy.Models;
using TelroTo.Modules.Core.Proxies.OnlineServiceProxies;
using System.IO;

namespace TelroTo.Modules.Core.Proxies.GusWebServiceProxy
{
    public class GusWebServiceProxy : OnlineServiceProxyBase, IGusWebServiceProxy
    {
        public GusWebServiceProxy(ILogHelperFactory logHelperFactory, OnlineProxyOptions proxyOptions)
            : base(logHelperFactory, proxyOptions)
        {
        }

        public async Task<FileUpload> RequestUpload(FileUploadRequest uploadRequestData)
        {
            var route = $"api/v5/storage/products/{uploadRequestData.ProductId}/file-uploads/";
            var content = new ObjectContent<FileUploadRequest>(uploadRequestData, new JsonMediaTypeFormatter());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            Authenticate();

            using (var response = Post(route, content))
            {
                var result = await response.Content.ReadAsAsync<FileUpload>();
                // Overwrites any Url in the body with the Location header, which is null when the
                // response has none.
                result.Url = response.Headers.Location;

                return result;
            }
        }

        public async Task<UploadResult> SubmitFile(string uploadUri, Stream fileStream)
        {
            // The stream is sent from its current position. An absolute uploadUri, such as a Url
            // returned by RequestUpload, is used as is and not joined to the base address.
            var streamContent = new StreamContent(fileStream);
            Authenticate();
            using (var response = Put(uploadUri, streamContent))
            {
                return await response.Content.ReadAsAsync<UploadResult>();
            }
        }
    }
}
