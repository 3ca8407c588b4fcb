/*
 * Wraps IDiagnosticBusiness as a service: storing a DiagnosticEntry and reading entries back,
 * either all of them or filtered by type. Each call is delegated unchanged, and the lifecycle
 * hooks are empty.
 */
using System.Collections.Generic;
using TelroTo.Business.Diagnostics;
using TelroTo.Common.Diagnostics;
using TelroTo.Common.Logging;
using TelroTo.Modules.EventHandlers;

namespace TelroTo.Modules.Core.Services
{
    public class DiagnosticService : Service, IDiagnosticService
    {
        private readonly IDiagnosticBusiness _diagnosticBusiness;

        public DiagnosticService(ILogHelperFactory logHelperFactory,
            IPublisher publisher,
            IDiagnosticBusiness diagnosticBusiness) : base(logHelperFactory, publisher)
        {
            _diagnosticBusiness = diagnosticBusiness;
        }

        public override string Name => nameof(DiagnosticService);

        public override void OnMessageReceived(object sender, MessageEventArgs args)
        {
        }

        #region Disposable

        protected override void Dispose(bool disposing)
        {
        }

        #endregion

        protected override void OnInitialize()
        {
        }

        protected override void OnLoad()
        {
        }

        protected override void OnUnload()
        {
        }

        /// <summary>
        /// Any rules for storing entries belong to the business object; this method only forwards
        /// the entry.
        /// </summary>
        public void SetDiagnostic(DiagnosticEntry diagnosticEntry)
        {
            _diagnosticBusiness.SetDiagnostic(diagnosticEntry);
        }

        public IEnumerable<DiagnosticEntry> GetDiagnostics()
        {
            return _diagnosticBusiness.GetDiagnostics();
        }

        /// <summary>
        /// The filter collection goes to the business object as given, and that object decides how
        /// an empty or null list is treated.
        /// </summary>
        public IEnumerable<DiagnosticEntry> GetDiagnosticsByType(IEnumerable<DiagnosticType> diagnosticTypes)
        {
            return _diagnosticBusiness.GetDiagnosticsByType(diagnosticTypes);
        }
    }
}
