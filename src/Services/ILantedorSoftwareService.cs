/*
 * Declares a disposable service reporting software versions, keyed by InstalledSoftwareType or by
 * name, plus the Security Center version and its installed features as a string.
 */
using System;
using System.Collections.Generic;
using TelroTo.Common;

namespace TelroTo.Modules.Core.Services
{
    public interface ILantedorSoftwareService : IService, IDisposable
    {
        IDictionary<InstalledSoftwareType, Version> GetInstalledSoftwareVersions();

        IDictionary<string, Version> GetAdditionalSoftwareVersions();

        string SecurityCenterInstalledFeatures();
        Version GetSecurityCenterVersion();
    }
}
