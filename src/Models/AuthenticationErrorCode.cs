/*
 * Error codes attached to AuthenticationException; None is the default zero value.
 */
namespace TelroTo.Modules.Core.Models
{
    public enum AuthenticationErrorCode
    {
        None = 0,
        InvalidCredentials = 1,
        ScGusIntegrationDisabled = 2
    }
}
