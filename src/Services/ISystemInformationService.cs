/*
 * Declares a disposable service that returns a system identifier string and a CollectionPolicy.
 */
using System;
using TelroTo.Common;

namespace TelroTo.Modules.Core.Services
{
    public interface ISystemInformationService : IService, IDisposable
    {
        string GetSystemId();
        CollectionPolicy GetCollectionPolicy();
    }
}
