/*
 * Keeps a SignalR client connection to the Security Center REST endpoint built from
 * SecurityCenterDirectory, with one proxy on ServerAdminHub and one on EntitiesStreamHub, and
 * turns hub messages into EntityAdded and EventReceived events. Connect hands starting to a
 * Debouncer whose action is Start. The Authorization header is rebuilt from the parameters on
 * every change, choosing a web token when one is set and Basic credentials otherwise. When the
 * connection drops while started, the retry delay doubles up to a cap and a new debouncer is
 * triggered. When the client recovers from Reconnecting, the whole manager is torn down and
 * rebuilt through Start.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using TelroTo.Business.Model;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Events;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Security;
using System.Text;

namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy
{
    /// <summary>
    /// Holds one HubConnection at a time; Dispose tears it down and nulls it, and Start calls
    /// Initialize again when _disposed is set, so the same instance can reconnect after being
    /// disposed.
    /// </summary>
    public class SecurityCenterHubManager : ISecurityCenterHubManager, IDisposable
    {
        #region /--- Fields ---/

        private const string RestAppName = "TelroTo";
        private const string ServiceUser = "service";
        private const string EntitiesStreamHubName = "EntitiesStreamHub";
        private const string ServerAdminHubName = "ServerAdminHub";
        private const string Authorization = "Authorization";
        private const string Basic = "Basic";
        private const string Token = "Token";
        private const int NumberOfCharactersForCipher = 8;

        /// <summary>
        /// Retry delay bounds in milliseconds used by AdjustRetryTimer: the delay starts at 1000
        /// and never exceeds 900000.
        /// </summary>
        private const int MaxRestHubDebouncerTimeout = 900000;
        private const int MinRestHubDebouncerTimeout = 1000;

        private readonly ILoggerHelper _logger;
        private readonly IMasterGusParameters _masterGusParameters;
        private readonly IComputerManager _computerManager;
        private readonly ICryptographyHelper _cryptographyHelper;

        private Uri _baseAddress;
        /// <summary>
        /// Set each time the directory reports ready; entity additions within 60 seconds of this
        /// moment are dropped.
        /// </summary>
        private DateTime _connectedDateTime;
        private HubConnection _connection;
        /// <summary>
        /// The timeout is only given to the Debouncer at construction, so AdjustRetryTimer replaces
        /// the instance whenever the delay changes.
        /// </summary>
        private Debouncer _debounceRestartRestHub;
        private IHubProxy _directoryHubProxy;
        private bool _disposed;
        private IHubProxy _entitiesHubProxy;
        private string _encryptedPassword;
        /// <summary>
        /// Set by Start and cleared by Disconnect; a Disconnected state schedules a retry only
        /// while this is true, so a deliberate Disconnect does not reconnect.
        /// </summary>
        private bool _started;
        private int _restartRestHubDebouncerTimeout = MinRestHubDebouncerTimeout;

        #endregion Fields

        #region /--- Constructors

        public SecurityCenterHubManager(ILogHelperFactory logHelperFactory,
            IMasterGusParameters masterGusParameters, IComputerManager computerManager, ICryptographyHelper cryptographyHelper)
        {
            _logger = logHelperFactory.CreateLoggerHelper(nameof(SecurityCenterHubManager));
            _masterGusParameters = masterGusParameters;
            _cryptographyHelper = cryptographyHelper;
            _computerManager = computerManager;

            // The connection is only built here, not started; a caller must use Connect.
            var baseAddress = new Uri($"https://{_masterGusParameters.SecurityCenterDirectory}/REST");

            Initialize(baseAddress);
        }

        #endregion /--- Constructors ---/

        #region /--- Events ---/

        /// <summary>
        /// Occurs when a new entity with certain criteria(would take the entity and the event type)
        /// is arrived.
        /// </summary>
        public event EventHandler<EntityAddedEventArgs> EntityAdded;

        /// <summary>
        /// Occurs when a went through the rest from the server that matches the criteria passed.
        /// </summary>
        public event EventHandler<EventReceivedEventArgs> EventReceived;

        #endregion /--- Events ---/

        #region /--- Disposable managed resources ---/

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by _disposed so repeated calls do nothing; cleanup runs only for an explicit
        /// dispose with a live connection, while the finalizer path just sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing && ( _connection != null ))
            {
                // Handlers are detached before Disconnect, so stopping the connection here does
                // not re-enter ConnectionOnStateChanged and schedule a retry.
                _connection.Closed -= ConnectionOnClosed;
                _connection.StateChanged -= ConnectionOnStateChanged;
                _connection.Error -= ConnectionOnError;
                _masterGusParameters.Change -= MasterGusParametersOnChange;
                _debounceRestartRestHub.Dispose();
                Disconnect();
                _connection = null;
            }
            _disposed = true;
        }

        ~SecurityCenterHubManager()
        {
            Dispose(false);
        }

        #endregion /--- Disposable managed resources ---/

        #region /--- Public ---/

        /// <summary>
        /// Does not open the connection directly; it triggers the debouncer built in Initialize or
        /// AdjustRetryTimer, which carries Start and the current retry timeout.
        /// </summary>
        public void Connect()
        {
            _debounceRestartRestHub.Trigger();
        }

        public void Disconnect()
        {
            // Cleared before stopping, so the Disconnected state raised by Stop is not treated as
            // a drop to retry.
            _started = false;

            try
            {
                // No-op when there is no connection, for example after Dispose, or when it is
                // already disconnected.
                if (_connection == null || _connection.State == ConnectionState.Disconnected)
                {
                    return;
                }

                _connection.Stop();
            }
            catch (Exception e)
            {
                _logger.TraceError(e, $"SignalR ({ServerAdminHubName}) - Unable to stop connection.");
            }
        }

        #endregion /--- Public ---/

        #region /--- Private ---/

        internal void ConnectionOnStateChanged(StateChange stateChange)
        {
            _logger.TraceInformation($"SignalR ({ServerAdminHubName}) - State changed. ({stateChange.OldState} -> {stateChange.NewState})");

            if (stateChange.NewState == ConnectionState.Connected)
            {
                // A reconnect completed by the client itself: the manager disposes everything and
                // Start, seeing _disposed, calls Initialize to build a fresh connection, proxies,
                // debouncer and subscriptions before starting it, with the delay back at the
                // minimum.
                if (stateChange.OldState == ConnectionState.Reconnecting)
                {
                    Dispose();
                    _restartRestHubDebouncerTimeout = MinRestHubDebouncerTimeout;
                    Start();
                    return;
                }

                // A first connect that succeeds resets the backoff, so the next drop retries after
                // 2000 ms.
                if (stateChange.OldState == ConnectionState.Connecting)
                {
                    _restartRestHubDebouncerTimeout = MinRestHubDebouncerTimeout;
                }

                return;
            }


            // Backoff trace: successive drops give delays of 2000, 4000, 8000 and so on to 512000
            // ms; the next doubling, 1024000, is capped to 900000 and stays there until a
            // successful connect.
            if (stateChange.NewState == ConnectionState.Disconnected && _started)
            {
                AdjustRetryTimer();
                // Reapplies the Authorization header from the current parameters before retrying,
                // so changed credentials are used on the next attempt.
                RebindPassword();
                _logger.TraceInformation("Retry timer is now : " + _restartRestHubDebouncerTimeout + " ms.");
                // These calls act on the debouncer just created by AdjustRetryTimer, which carries
                // the new timeout.
                _debounceRestartRestHub.Trigger();
                _debounceRestartRestHub.Resume();
            }
        }

        private void RebindPassword()
        {
            _encryptedPassword = _masterGusParameters.ServerAdminPassword;
            SetAuthentication();
        }

        private void EntitiesStreamHub_EntityAdded(Guid entityId, EntityType entityType)
        {
            // If the directory never reported ready, _connectedDateTime is still
            // DateTime.MinValue, the difference is huge and nothing is ignored.
            var ignore = DateTime.UtcNow - _connectedDateTime < TimeSpan.FromSeconds(60);
            _logger.TraceDebug($"{entityId} of type {entityType} added - Ignore={ignore}");

            if (ignore)
            {
                return;
            }

            OnEntityAdded(new EntityAddedEventArgs
            {
                EntityId = entityId,
                EntityType = entityType
            });
        }

        /// <summary>
        /// Every event is forwarded; narrowing happens on the server through the filter sent in
        /// DirectoryHub_DirectoryReadyUpdated.
        /// </summary>
        private void EntitiesStreamHub_EventReceived(Event e)
        {
            _logger.TraceDebug($"Received {e.EventType} from {e.SourceEntity}");

            OnEventReceived(new EventReceivedEventArgs
            {
                EntityId = e.SourceEntity,
                EventType = e.EventType
            });
        }


        /// <summary>
        /// Produces a JSON object with an empty Entities array, EventTypes holding the enum member
        /// name FirmwareUpgradeSuccess, and EntityTypes holding three Key/Value pairs that each
        /// have the value All.
        /// </summary>
        private string GetEntityTypeFilter()
        {
            JObject filters = new JObject();
            JArray entities = new JArray();
            JArray eventType = new JArray();
            JArray entityType = new JArray();

            eventType.Add(Enum.GetName(typeof(EventType), EventType.FirmwareUpgradeSuccess));
            entityType.Add(new JObject
            {
                { "Key", "VideoUnits" },
                { "Value", "All" }
            });
            entityType.Add(new JObject
            {
                { "Key", "LprUnits" },
                { "Value", "All" }
            });
            entityType.Add(new JObject
            {
                { "Key", "Units" },
                { "Value", "All" }
            });


            filters.Add("Entities", entities);
            filters.Add("EventTypes", eventType);
            filters.Add("EntityTypes", entityType);
            return JsonConvert.SerializeObject(filters);
        }

        protected virtual void OnEntityAdded(EntityAddedEventArgs e)
        {
            // With no subscribers the null-conditional call does nothing.
            EntityAdded?.Invoke(this, e);
        }

        protected virtual void OnEventReceived(EventReceivedEventArgs e)
        {
            EventReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Creates the connection with a RestAppName header, a debouncer using the current timeout,
        /// a parameter-change subscription and all hub handlers, then clears _disposed; Dispose
        /// undoes each of these, keeping one subscription per live connection.
        /// </summary>
        private void Initialize(Uri securityCenterRestUri)
        {
            _baseAddress = securityCenterRestUri;
            _connection = new HubConnection(_baseAddress.ToString())
            {
                Headers = { { "RestAppName", RestAppName } }
            };

            _debounceRestartRestHub = new Debouncer(true, Start, _restartRestHubDebouncerTimeout);
            _masterGusParameters.Change += MasterGusParametersOnChange;

            InitializeConnection();

            _disposed = false;
        }

        private void InitializeConnection()
        {
            SetAuthentication();

            _connection.Closed += ConnectionOnClosed;
            _connection.StateChanged += ConnectionOnStateChanged;
            _connection.Error += ConnectionOnError;

            // The SignalR client needs hub proxies and their handlers registered before the
            // connection starts, which is why this runs during Initialize rather than in Start.
            _directoryHubProxy = _connection.CreateHubProxy(ServerAdminHubName);
            _directoryHubProxy.On<bool>("DirectoryReadyUpdated", ready => { DirectoryHub_DirectoryReadyUpdated(ready); });

            _entitiesHubProxy = _connection.CreateHubProxy(EntitiesStreamHubName);
            // The third argument of entityInvalidated is received to match the message shape but
            // is not passed on.
            _entitiesHubProxy.On<Guid, EntityType, uint>("entityInvalidated",
                ( id, entityType, flags ) => { EntitiesStreamHub_Invalidated(id, entityType); });
            _entitiesHubProxy.On<Guid, EntityType>("entityRemoved",
                ( id, entityType ) => { EntitiesStreamHub_Removed(id, entityType); });
            _entitiesHubProxy.On<Guid, EntityType>("entityAdded",
                ( id, entityType ) => { EntitiesStreamHub_EntityAdded(id, entityType); });
            _entitiesHubProxy.On<Event>("eventReceived", apiEvent => { EntitiesStreamHub_EventReceived(apiEvent); });
        }

        /// <summary>
        /// A non-blank web token takes precedence; Basic credentials are used only when the token
        /// is null, empty or whitespace.
        /// </summary>
        private void SetAuthentication()
        {
            if (string.IsNullOrWhiteSpace(_masterGusParameters.ServerAdminWebToken))
            {
                SetBasicAuthentication();
                return;
            }

            SetWebTokenAuthentication();
        }

        private void SetBasicAuthentication()
        {
            var encryptedPassword = _masterGusParameters.ServerAdminPassword;
            // The header value is the Base64 of the UTF-8 text "service:" followed by the password
            // that DecryptCipher returns for the stored value.
            var authenticationValue = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{ServiceUser}:{_cryptographyHelper.DecryptCipher(encryptedPassword, NumberOfCharactersForCipher)}"));
            SetAuthorizationHeader(Basic, authenticationValue);
        }

        private void SetWebTokenAuthentication()
        {
            var authenticationValue = _masterGusParameters.ServerAdminWebToken;
            SetAuthorizationHeader(Token, authenticationValue);
        }

        private void SetAuthorizationHeader(string authenticationScheme, string authenticationValue)
        {
            // Removing the key first lets repeated calls replace the header, since adding a key
            // that already exists to the dictionary throws.
            _connection.Headers.Remove(Authorization);
            _connection.Headers.Add(Authorization, $"{authenticationScheme} {authenticationValue}");
        }

        /// <summary>
        /// Only the header is updated here; an open connection is not restarted.
        /// </summary>
        private void MasterGusParametersOnChange(object sender, EventArgs eventArgs)
        {
            SetAuthentication();
        }

        private void ConnectionOnClosed()
        {
            _logger.TraceInformation($"SignalR (ServerAdminHub) - Connection closed.");
        }

        private void ConnectionOnError(Exception exception)
        {
            _logger.TraceError(exception, $"SignalR (ServerAdminHub) - An error occurred.");
        }

        private void DirectoryHub_DirectoryReadyUpdated(bool readyState)
        {
            // Only a true ready signal stamps the time and sends the filter; a false one is just
            // logged.
            if (readyState)
            {
                _connectedDateTime = DateTime.UtcNow;
                // The returned task is not awaited, so any failure of this invoke does not reach
                // this method.
                _entitiesHubProxy.Invoke("SetEntityTypeFilter", GetEntityTypeFilter());
            }
            _logger.TraceDebug($"SignalR ({ServerAdminHubName}) - DirectoryReadyUpdated (Ready = {readyState})");

        }

        private void EntitiesStreamHub_Invalidated(Guid id, EntityType entityType)
        {
            _logger.TraceDebug($"{id} of type {entityType} invalidated");
        }

        private void EntitiesStreamHub_Removed(Guid id, EntityType entityType)
        {
            _logger.TraceDebug($"{id} of type {entityType} removed");
        }

        /// <summary>
        /// Runs as the debouncer action and from ConnectionOnStateChanged after a recovery; it
        /// rebuilds the connection first if a prior Dispose left _disposed set.
        /// </summary>
        private void Start()
        {
            if (_disposed)
            {
                Initialize(_baseAddress);
            }

            // Set before starting so that a failed start, which ends in a Disconnected state,
            // still schedules a retry.
            _started = true;

            try
            {
                // The returned task is not awaited, so the catch sees only exceptions thrown
                // synchronously; later failures arrive through the Error and StateChanged
                // handlers. A null callback leaves the handler as the base client built it.
                _connection.Start(new CustomHttpClient(null));
            }
            catch (Exception e)
            {
                _logger.TraceError(e, $"SignalR (ServerAdminHub) - Unable to start connection.");
            }
        }

        /// <summary>
        /// We should start with a debouncer of 1s that doubles for each reconnection tries. 
        /// That way, we give quick response for regular connection and avoid using extra CPU and network resources on a connection retry that will not succeed.
        /// </summary>
        private void AdjustRetryTimer()
        {
            // Once at the cap the delay stays there; Math.Min keeps a doubling from overshooting
            // it.
            if (_restartRestHubDebouncerTimeout < MaxRestHubDebouncerTimeout)
            {
                _restartRestHubDebouncerTimeout = Math.Min(_restartRestHubDebouncerTimeout * 2, MaxRestHubDebouncerTimeout);
            }

            // The previous debouncer is disposed before a new one with the updated timeout
            // replaces it.
            _debounceRestartRestHub?.Dispose();
            _debounceRestartRestHub = new Debouncer(true, Start, _restartRestHubDebouncerTimeout);
        }

    #endregion /--- Private ---/
}

/// <summary>
/// A DefaultHttpClient that can attach a server certificate validation callback to the handler it
/// creates.
/// </summary>
internal class CustomHttpClient : DefaultHttpClient
{
    private readonly RemoteCertificateValidationCallback _serverCertificateValidationCallback;

    public CustomHttpClient( RemoteCertificateValidationCallback serverCertificateValidationCallback )
    {
        _serverCertificateValidationCallback = serverCertificateValidationCallback;
    }

    protected override HttpMessageHandler CreateHandler()
    {
        // When no callback was supplied, the base handler is returned unchanged.
        var handler = base.CreateHandler() as WebRequestHandler;
        if( _serverCertificateValidationCallback == null )
            return handler;

        handler.ServerCertificateValidationCallback = _serverCertificateValidationCallback;
        return handler;
    }
}
}
