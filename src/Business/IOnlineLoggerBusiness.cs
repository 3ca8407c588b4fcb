/*
 * Disposable contract to submit or discard buffered online log entries.
 */
using System;

namespace TelroTo.Modules.Core.Business
{
    public interface IOnlineLoggerBusiness : IDisposable
    {
        void SubmitLogEntries();
        void ClearLogEntries();
    }
}
