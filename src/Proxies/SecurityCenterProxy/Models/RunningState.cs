/*
 * Lists running states from None = 0 through Running = 3.
 */
namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{
    public enum RunningState
    {
        None = 0,
        NotRunning = 1,
        Warning = 2,
        Running = 3
    }
}
