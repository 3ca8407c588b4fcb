/*
 * Error codes for certificate authentication; the values count up from None = 0.
 */
namespace TelroTo.Modules.Core.Models
{
    public enum GusAuthenticationErrorCode
    {
        None = 0,
        InvalidCertificate,
        InactiveCertificate,
        GusNotFound,
        ThumbprintMismatch
    }
}
