/*
 * Declares a disposable service contract that adds no members of its own.
 */
using System;

namespace TelroTo.Modules.Core.Services
{
    public interface IPinnedCertificateJanitorService : IService, IDisposable
    {
    }
}
