// Stand-in for the updater service host's stores: installed software and products, GUS type, slaves, client and
// pinned server certificates, Security Center users (from the settings), the active peer proxy, diagnostics (in memory).
using System;
using System.Collections.Generic;
using System.Linq;
using TelroTo.Business.Diagnostics;
using TelroTo.Business.Helpers;
using TelroTo.Business.Interfaces;
using TelroTo.Business.Managers;
using TelroTo.Business.Model;
using TelroTo.Business.Model.Products;
using TelroTo.Business.Model.SecurityCenterRest;
using TelroTo.Business.Repositories;
using TelroTo.Common;
using TelroTo.Common.Diagnostics;

namespace TelroTo.Host
{
    public class HostStores : IInstalledSoftwareManager, IGusTypeManager, IProductRepository, IPeerFinder,
        ISlaveManager, IClientCertificateManager, IServerCertificateManager, IScRestManager
    {
        private readonly HostSettings _settings;

        public HostStores(HostSettings settings)
        {
            _settings = settings;
        }

        public IDictionary<InstalledSoftwareType, Version> GetLantedorUpdatableSoftwareVersions() => _settings.UpdaterService.UpdatableSoftware;

        public IEnumerable<InstalledSoftware> GetLantedorNonUpdatableSoftwareVersions() => _settings.NonUpdatableSoftware;

        public GusType GetGusType() => _settings.UpdaterService.GusType;

        public IEnumerable<Product> GetInstalledProducts() => _settings.LantedorProducts.Concat<Product>(_settings.GenericProducts).ToList();

        public Uri GetActiveProxy() => _settings.ActiveProxy == null ? null : new Uri(_settings.ActiveProxy);

        public Slave GetSingle(string gusId) => _settings.Slaves.FirstOrDefault(slave => string.Equals(slave.GusId, gusId, StringComparison.OrdinalIgnoreCase));

        ClientCertificate IClientCertificateManager.GetSingle(string thumbprintSha256) =>
            _settings.ClientCertificates.FirstOrDefault(certificate => string.Equals(certificate.ThumbprintSha256, thumbprintSha256, StringComparison.OrdinalIgnoreCase));

        public void Remove(string endpoint) => _settings.PinnedServerCertificates.Remove(endpoint);

        public ServerAdmin GetServerAdmin() => new ServerAdmin { InstalledVersion = _settings.SecurityCenter.InstalledVersion };

        public User GetCurrentUserInfo(string webToken) =>
            _settings.SecurityCenter.Users.FirstOrDefault(user => user.WebToken == webToken) ?? throw new UnauthorizedAccessException("Unknown web token.");

        public User GetUser(Guid id) => _settings.SecurityCenter.Users.FirstOrDefault(user => user.Id == id);
    }

    public class DiagnosticBusiness : IDiagnosticBusiness
    {
        private readonly List<DiagnosticEntry> _entries = new List<DiagnosticEntry>();

        /// <summary>
        /// Keeps the newest entry of each type and code.
        /// </summary>
        public void SetDiagnostic(DiagnosticEntry diagnosticEntry)
        {
            lock (_entries)
            {
                _entries.RemoveAll(entry => entry.Type == diagnosticEntry.Type && entry.Code == diagnosticEntry.Code);
                _entries.Add(diagnosticEntry);
            }
        }

        public IEnumerable<DiagnosticEntry> GetDiagnostics()
        {
            lock (_entries)
            {
                return _entries.ToList();
            }
        }

        public IEnumerable<DiagnosticEntry> GetDiagnosticsByType(IEnumerable<DiagnosticType> diagnosticTypes)
        {
            return GetDiagnostics().Where(entry => diagnosticTypes.Contains(entry.Type)).ToList();
        }
    }
}
