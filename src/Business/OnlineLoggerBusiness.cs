/*
 * Buffers log entries raised through the static LoggerHelper.OnlineLogEntryAdded event and uploads
 * them in batches through the system report service. Entries are kept only while the collection
 * policy is not Off. The policy is read again at submission time, and Off then discards the
 * buffer. A failed upload keeps the buffer for the next SubmitLogEntries call, but the fourth
 * consecutive failure drops it and resets the counter. Two locks guard the entry list and the
 * failure counter, and whenever both are held, the list lock is taken first.
 */
using TelroTo.Modules.Core.Factories;
using TelroTo.Business.Model;
using TelroTo.Common;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Common.Resources;
using System;
using System.Collections.Generic;
using TelroTo.Modules.Core.Proxies.SystemReportProxy.Models;

namespace TelroTo.Modules.Core.Business
{
    public class OnlineLoggerBusiness : IOnlineLoggerBusiness
    {
        public IUpdaterServiceParameters UpdaterServiceParameters { get; private set; }
        private readonly ILoggerHelper _logger;
        private readonly object _logEntriesLock;
        private readonly IList<OnlineLogEntry> _logEntries;
        private readonly ISystemReportServiceFactory _systemReportServiceFactory;
        private readonly object _submissionTriesCountLock;
        private readonly IMappingHelper _mappingHelper;
        /// <summary>
        /// Number of consecutive failed submissions since the last clear; guarded by
        /// _submissionTriesCountLock.
        /// </summary>
        private int _submissionTriesCount;

        public OnlineLoggerBusiness(
            ILogHelperFactory logHelperFactory,
            ISystemReportServiceFactory systemReportServiceFactory,
            IUpdaterServiceParameters parameters,
            IMappingHelper mappingHelper) 
        {
            _logEntriesLock = new object();
            _logEntries = new List<OnlineLogEntry>();
            _submissionTriesCountLock = new object();
            _submissionTriesCount = 0;
            _logger = logHelperFactory.CreateLoggerHelper(
                nameof(OnlineLoggerBusiness));

            // The event is static, so once subscribed this instance stays reachable and keeps
            // buffering until Dispose unsubscribes it.
            LoggerHelper.OnlineLogEntryAdded += OnOnlineLogEntryAdded;
            _systemReportServiceFactory = systemReportServiceFactory;
            UpdaterServiceParameters = parameters;

            _mappingHelper = mappingHelper;
        }

        public void Dispose()
        {
            LoggerHelper.OnlineLogEntryAdded -= OnOnlineLogEntryAdded;
        }

        public void SubmitLogEntries()
        {
            // An empty buffer ends the call before the policy is read or the service is contacted.
            if (GetOnlineLogEntriesCount() < 1)
            {
                _logger.TraceInformation(
                    CommonResources.STE_ONLINE_LOGGER_NO_LOG_ENTRIES);
                return;
            }

            if (UpdaterServiceParameters.GetCollectionPolicy() != CollectionPolicy.Off)
            {
                _logger.TraceInformation(
                    CommonResources.STE_ONLINE_LOGGER_BEGIN_SUBMISSION);

                try
                {
                    // The list lock is held through mapping and upload. Entries raised in the
                    // meantime wait, so they are added only after a successful clear and are never
                    // discarded unsent.
                    lock (_logEntriesLock)
                    {
                        var logs = _mappingHelper.Map<IList<OnlineLogEntry>, IList<GusLog>>(_logEntries);

                        // A false result counts as a failed try, and the entries stay buffered
                        // unless this failure reaches the limit.
                        if (_systemReportServiceFactory.GetSystemReportService().SubmitLogEntries(logs))
                        {
                            _logger.TraceInformation(
                                CommonResources.STE_ONLINE_LOGGER_LOGS_SENT);
                            PostSubmissionClearLogEntries();
                        }
                        else
                        {
                            _logger.TraceWarning(
                                CommonResources.STE_ONLINE_LOGGER_UNEXPECTED_STATUS_CODE);
                            ManageMaximumNumberOfSubmissionTries();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Mapping or service exceptions are logged and counted the same way as a false
                    // result.
                    _logger.TraceError(ex,
                        CommonResources.STE_ONLINE_LOGGER_EXCEPTION);
                    ManageMaximumNumberOfSubmissionTries();
                }
            }
            else
            {
                _logger.TraceInformation(
                    CommonResources.STE_ONLINE_LOGGER_COLLECTION_POLICY_OFF);
                // With collection Off, buffered entries are discarded instead of sent, and the
                // failure count is reset.
                PostSubmissionClearLogEntries();
            }
        }

        public void ClearLogEntries()
        {
            lock (_logEntriesLock)
            {
                _logEntries.Clear();
            }
        }

        public int GetOnlineLogEntriesCount()
        {
            lock (_logEntriesLock)
            {
                return _logEntries.Count;
            }
        }

        public int GetSubmissionTriesCount()
        {
            lock (_submissionTriesCountLock)
            {
                return _submissionTriesCount;
            }
        }

        /// <summary>
        /// Adjusts the entry's exception text for the current policy before storing it; when the
        /// policy is Off, nothing is stored. Any exception is logged and swallowed, so this handler
        /// never throws back to the code that raised the event.
        /// </summary>
        private void OnOnlineLogEntryAdded(
            object sender, OnlineLogEntry log)
        {
            try
            {
                var collectionPolicy = UpdaterServiceParameters.GetCollectionPolicy();

                if (collectionPolicy != CollectionPolicy.Off)
                {
                    log.ManageExceptionString(collectionPolicy);
                    lock (_logEntriesLock)
                    {
                        _logEntries.Add(log);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.TraceError(ex,
                    CommonResources.STE_ONLINE_LOGGER_FAILED_TO_ADD_ENTRY);
            }
        }

        /// <summary>
        /// Shared by the success, policy Off and limit-reached paths: it empties the buffer and
        /// sets the failure count back to zero.
        /// </summary>
        private void PostSubmissionClearLogEntries()
        {
            ClearLogEntries();
            lock (_submissionTriesCountLock)
            {
                _submissionTriesCount = 0;
            }
        }

        /// <summary>
        /// The counter is incremented and compared under its lock, but the buffer is cleared after
        /// that lock is released. Example: failures 1, 2 and 3 keep the entries; the fourth makes
        /// the count 4, which exceeds 3, so the buffer is dropped and the count returns to 0.
        /// </summary>
        private void ManageMaximumNumberOfSubmissionTries()
        {
            var isSubmissionTriesMaximumReached = false;
            lock (_submissionTriesCountLock)
            {
                _submissionTriesCount++;
                isSubmissionTriesMaximumReached =
                    _submissionTriesCount > 3;

                _logger.TraceInformation(
                    string.Format(CommonResources.STE_ONLINE_LOGGER_SUBMISSION_TRIES_INCREMENTED, _submissionTriesCount));
            }

            if (isSubmissionTriesMaximumReached)
            {
                _logger.TraceInformation(
                    CommonResources.STE_ONLINE_LOGGER_SUBMISSION_TRIES_MAXIMUM_REACHED);
                PostSubmissionClearLogEntries();
            }
        }
    }
}
