/*
 * Keeps stored server certificates in step with the master endpoint, which is built from the
 * master address plus the HTTPS web API port. When the updater parameters change to a different
 * endpoint, it removes the certificate stored for the old endpoint through the certificate
 * manager. OnInitialize subscribes to Change and captures the starting endpoint, and Dispose
 * unsubscribes. The starting endpoint's certificate is removed only once that endpoint is later
 * replaced or cleared.
 */
using System;
using TelroTo.Business.Managers;
using TelroTo.Business.Model;
using TelroTo.Common.Constants;
using TelroTo.Common.Logging;
using TelroTo.Modules.EventHandlers;

namespace TelroTo.Modules.Core.Services
{
    public class PinnedCertificateJanitorService : Service, IPinnedCertificateJanitorService
    {
        private readonly IUpdaterServiceParameters _updaterServiceParameters;
        private readonly IServerCertificateManager _serverCertificateManager;
        /// <summary>
        /// Holds the last endpoint seen, or null when no master address is set.
        /// </summary>
        private string _masterEndpoint;

        public override string Name => nameof(PinnedCertificateJanitorService);

        public PinnedCertificateJanitorService(ILogHelperFactory logHelperFactory, IPublisher publisher,
            IUpdaterServiceParameters updaterServiceParameters, IServerCertificateManager serverCertificateManager)
            : base(logHelperFactory, publisher)
        {
            _updaterServiceParameters = updaterServiceParameters;
            _serverCertificateManager = serverCertificateManager;
        }

        #region protected and private members

        protected override void OnInitialize()
        {
            _updaterServiceParameters.Change += UpdaterServiceParametersOnChange;
            _masterEndpoint = GetMasterEndpoint();
        }

        private void UpdaterServiceParametersOnChange(object sender, EventArgs eventArgs)
        {
            var endpoint = GetMasterEndpoint();

            // ** Case: _masterEndpoint and endpoint are the same - skip
            if (endpoint?.Equals(_masterEndpoint, StringComparison.InvariantCultureIgnoreCase) == true)
            {
                // An endpoint that is equal apart from case leaves the stored certificate alone; a
                // null endpoint never matches here and falls through.
                return;
            }

            // ** Case: Cleanup previously updated certificate when endpoint changes during runtime
            if (endpoint == null && !string.IsNullOrWhiteSpace(_masterEndpoint))
            {
                // This branch is reached when the master address disappears. If no endpoint was
                // stored either, neither branch runs and nothing changes.
                CleanServerCertificate(_masterEndpoint);
                _masterEndpoint = null;
            }

            // ** Case: New or changed endpoint
            else if (endpoint != null)
            {
                if (!string.IsNullOrWhiteSpace(_masterEndpoint))
                {
                    // For example, a change from address a to address b removes the entry for a
                    // plus the port, then stores b plus the port.
                    CleanServerCertificate(_masterEndpoint);
                }

                _masterEndpoint = endpoint;
            }
        }

        private void CleanServerCertificate(string masterEndpoint)
        {
            _serverCertificateManager.Remove(masterEndpoint);
            Logger.TraceInformation($"Server certificate unpinned for {masterEndpoint}");
        }

        private string GetMasterEndpoint()
        {
            var address = _updaterServiceParameters.MasterGus?.Address;
            // A null address yields null, which the change handler treats as the endpoint being
            // removed.
            return address == null ? null : $"{address}:{GlobalConstants.GetHttpsWebApiPort()}";
        }

        protected override void OnLoad() { }

        protected override void OnUnload() { }

        public override void OnMessageReceived(object sender, MessageEventArgs args) { }

        protected override void Dispose(bool disposing)
        {
            if (_updaterServiceParameters != null)
            {
                // Detaching the handler means the parameters object stops referencing this
                // service.
                _updaterServiceParameters.Change -= UpdaterServiceParametersOnChange;
            }
        }
        #endregion
    }
}
