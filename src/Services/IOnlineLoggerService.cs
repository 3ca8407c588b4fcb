/*
 * Declares a disposable service whose only operation submits logs.
 */
using System;
using TelroTo.Common;
using TelroTo.Common.Diagnostics;

namespace TelroTo.Modules.Core.Services
{
    public interface IOnlineLoggerService : IService, IDisposable
    {
        void SubmitLogs();
    }
}
