/*
 * Wraps a file-upload proxy. The constructor maps the service options to proxy options and builds
 * one proxy. Both async methods pass their arguments straight through and await the proxy's
 * result. Disposing the service, whether directly or from the finalizer, disposes that proxy.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Modules.Core.Proxies.GusWebServiceProxy;
using TelroTo.Modules.Core.Proxies.GusWebServiceProxy.Models;
using TelroTo.Modules.Core.Proxies.OnlineServiceProxies;

namespace TelroTo.Modules.Core.Proxies.Services
{
    public class GusWebService : IGusWebService, IDisposable
    {
        private readonly ILoggerHelper _loggerHelper;
        /// <summary>
        /// Built in the constructor from the mapped options and the same log factory; Dispose
        /// releases it.
        /// </summary>
        private readonly IGusWebServiceProxy _proxy;

        public GusWebService(
            ILogHelperFactory logHelperFactory,
            IMappingHelper mappingHelper,
            OnlineServiceOptions serviceOptions)
        {
            _loggerHelper = logHelperFactory.CreateLoggerHelper(nameof(GusWebService));

            // Converts the service-level options into the proxy's own options type, because the
            // proxy is built from that type.
            var proxyServiceOptions = mappingHelper.Map <OnlineServiceOptions, OnlineProxyOptions>(serviceOptions);
            _proxy = new GusWebServiceProxy.GusWebServiceProxy(logHelperFactory, proxyServiceOptions);
        }

        public async Task<FileUpload> RequestUpload(FileUploadRequest uploadRequestData)
        {
            return await _proxy.RequestUpload(uploadRequestData);
        }

        public async Task<UploadResult> SubmitFile(string uploadUri, Stream fileStream)
        {
            return await _proxy.SubmitFile(uploadUri, fileStream);
        }

        public void Dispose()
        {
            _proxy.Dispose();
        }

        /// <summary>
        /// Runs Dispose when the object is collected, so the proxy is disposed even if no caller
        /// disposed the service.
        /// </summary>
        ~GusWebService()
        {
            Dispose();
        }
    }
}
