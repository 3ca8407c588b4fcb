/*
 * Lists database states with explicit values from None = 0 to Cleanup = 12, covering connection,
 * maintenance and error conditions.
 */
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{
    public enum DatabaseState
    {
        None = 0,
        Startup = 1,
        Disconnected = 2,
        Connected = 3,
        BackingUp = 4,
        WaitingForUpgrade = 5,
        Upgrading = 6,
        Creating = 7,
        Dropping = 8,
        Restoring = 9,
        Error = 10,
        ResolvingConflicts = 11,
        Cleanup = 12
    }
}
