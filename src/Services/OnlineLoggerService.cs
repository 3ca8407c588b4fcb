/*
 * Service entry point for submitting log entries online through IOnlineLoggerBusiness. Every
 * failure is caught and logged, so callers never see an exception.
 */
using TelroTo.Common.Logging;

using TelroTo.Common.Resources;
using TelroTo.Modules.Core.Business;
using TelroTo.Modules.EventHandlers;

namespace TelroTo.Modules.Core.Services
{
    public class OnlineLoggerService : Service, IOnlineLoggerService
    {
        #region Attributes

        private readonly IOnlineLoggerBusiness _onlineLoggerBusiness;

        #endregion

        #region Constructor

        public OnlineLoggerService(ILogHelperFactory logHelperFactory, IOnlineLoggerBusiness onlineLoggerBusiness,
            IPublisher publisher)
            : base(logHelperFactory, publisher)
        {
            _onlineLoggerBusiness = onlineLoggerBusiness;
        }

        #endregion

        #region Public Members

        public override string Name => nameof(OnlineLoggerService);

        /// <summary>
        /// Exceptions from SubmitLogEntries are written to the inherited Logger with the
        /// STE_ONLINE_LOGGER_EXCEPTION resource message and not rethrown. A caller therefore cannot
        /// tell success from failure through this call.
        /// </summary>
        public void SubmitLogs()
        {
            try
            {
                _onlineLoggerBusiness.SubmitLogEntries();
            }
            catch (System.Exception exception)
            {
                Logger.TraceError(exception, CommonResources.STE_ONLINE_LOGGER_EXCEPTION);
            }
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
        /// Messages are ignored; submission happens only when SubmitLogs is called.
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
