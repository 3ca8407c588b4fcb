/*
 * Lists the states a file upload can be in, numbered from zero.
 */
namespace TelroTo.Modules.Core.Proxies.GusWebServiceProxy.Models
{
    public enum FileUploadState
    {
        Pending = 0,
        Processing = 1,
        Completed = 2,
        Failed = 3,
        Cancelled = 4
    }
}
