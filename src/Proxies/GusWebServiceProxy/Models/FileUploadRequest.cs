/*
 * The metadata sent to request a file upload, serialized as JSON by RequestUpload; ProductId also
 * forms part of the route. The digest, identifier and hash strings are passed through unchanged,
 * and nothing here computes or checks them.
 */
using System;
using TelroTo.Modules.Core.Proxies.OnlineServiceProxies.Models;

namespace TelroTo.Modules.Core.Proxies.GusWebServiceProxy.Models
{
    public class FileUploadRequest
    {
        public Guid ProductId { get; set; }

        public string ProductVersion { get; set; }

        public string FileName { get; set; }

        public string FileType { get; set; }

        public long FileSize { get; set; }

        public string Digest { get; set; }

        public string SystemId { get; set; }

        public string SystemIdHash{ get; set; }

        public string MachineNameHash { get; set; }

        public string WindowsSidHash { get; set; }
    }
}
