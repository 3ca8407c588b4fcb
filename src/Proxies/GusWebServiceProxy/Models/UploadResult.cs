/*
 * The result returned after a file's bytes are PUT, naming the upload, the stored file and its
 * FileUploadState.
 */
using System;

namespace TelroTo.Modules.Core.Proxies.GusWebServiceProxy.Models
{
    public class UploadResult
    {
        public Guid Id { get; set; }

        public Guid FileId { get; set; }

        public string FileName { get; set; }

        public FileUploadState State { get; set; }
    }
}
