/*
 * Declares a disposable service whose only query returns a GusType.
 */
using System;
using TelroTo.Common;

namespace TelroTo.Modules.Core.Services
{
    public interface IApplicationService : IService, IDisposable
    {
        GusType GetGusType();
    }
}
