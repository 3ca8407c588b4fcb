/*
 * Exposes the application's GusType through the service layer by delegating to an injected
 * IGusTypeManager. The inherited lifecycle hooks and message handler are left empty.
 */
using TelroTo.Business.Helpers;
using TelroTo.Common;
using TelroTo.Common.Logging;
using TelroTo.Modules.EventHandlers;

namespace TelroTo.Modules.Core.Services
{
    public class ApplicationService : Service, IApplicationService
    {
        private readonly IGusTypeManager _gusTypeManager;

        #region Constructor

        public ApplicationService(
            ILogHelperFactory logHelperFactory,
            IGusTypeManager gusTypeManager,
            IPublisher publisher
        ) : base(logHelperFactory, publisher)
        {
            _gusTypeManager = gusTypeManager;
        }

        #endregion

        #region Public Members

        public override string Name => "ApplicationService";

        /// <summary>
        /// Asks the manager on every call without caching the answer; MachineInformationService
        /// calls this to fill MachineInformation.GusType.
        /// </summary>
        public GusType GetGusType()
        {
            return _gusTypeManager.GetGusType();
        }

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
        /// Incoming messages are ignored; the service acts only on direct calls.
        /// </summary>
        public override void OnMessageReceived(object sender, MessageEventArgs args)
        {

        }

        #endregion

        #region Disposable

        protected override void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
