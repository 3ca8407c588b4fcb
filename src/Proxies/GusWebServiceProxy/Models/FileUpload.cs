/*
 * The reply to an upload request. RequestUpload fills Url from the response's Location header.
 */
using System;

namespace TelroTo.Modules.Core.Proxies.GusWebServiceProxy.Models
{
    public class FileUpload
    {
        public Guid Id { get; set; }

        public Guid FileId { get; set; }

        public Uri Url { get; set; }
    }
}
