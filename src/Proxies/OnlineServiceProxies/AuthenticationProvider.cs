using System;
using System.Collections.Generic;
using TelroTo.Business.Helpers;
using TelroTo.Business.Interfaces;
using TelroTo.Business.Model;
using TelroTo.Business.Model.Authentication.UpdateService;
using TelroTo.Common;
using TelroTo.Common.Extensions;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Common.Resources;
using TelroTo.Modules.Core.Factories;
using TelroTo.Modules.Core.Proxies.Factories;
using TelroTo.OnlineServiceProxy.Exceptions;
using TelroTo.OnlineServiceProxy.Models;
using TelroTo.OnlineServiceProxy.Models.Online.Authentication;
using TelroTo.OnlineServiceProxy.Proxies;
using OnlineAuthenticationToken = TelroTo.OnlineServiceProxy.Models.Online.Authentication.Token;
using OnlineServiceProxyOptions = TelroTo.OnlineServiceProxy.Models.ProxyOptions;
using Token = TelroTo.Business.Model.Authentication.UpdateService.Token;

namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies
{
	public class AuthenticationProvider : IAuthenticationProvider
	{
		#region Private Fields

		private readonly ILogHelperFactory _logHelperFactory;
		private readonly ILoggerHelper _logger;

		private readonly IUpdaterServiceParameters _updaterServiceParameters;
		private readonly IPeerFinder _peerFinder;
		private readonly IApplicationParameters _applicationParameters;
		private readonly IDataObfuscator _dataObfuscator;
		private readonly ISecurityCenterInfoManagerResolver _securityCenterInformationManagerResolver;
		private readonly IMappingHelper _mappingHelper;
		private readonly IMasterGusParameters _masterGusParameters;
		private readonly IComputerManager _computerManager;
		private readonly ISecurityCenterProxyFactory _securityCenterProxyFactory;
		private readonly IAuthenticationProxyFactory _authenticationProxyFactory;
		/// <summary>
		/// Cached token shared by every call. Null means the next GetToken requests a new one. A
		/// failed fetch also stores null here, so the call after a failure starts over with a new
		/// request.
		/// </summary>
		private Token _token;

		#endregion


		#region Constructors

		public AuthenticationProvider(ILogHelperFactory logHelperFactory,
			IUpdaterServiceParameters updaterServiceParameters,
			IPeerFinder peerFinder,
			IApplicationParameters applicationParameters,
			IDataObfuscator dataObfuscator,
			ISecurityCenterInfoManagerResolver securityCenterInformationManagerResolver,
			IMappingHelper mappingHelper,
			IMasterGusParameters masterGusParameters,
			IComputerManager computerManager,
			ISecurityCenterProxyFactory securityCenterProxyFactory,
			IAuthenticationProxyFactory authenticationProxyFactory)
		{
			_logHelperFactory = logHelperFactory;
			_logger = logHelperFactory.CreateLoggerHelper(nameof(AuthenticationProvider));
			_updaterServiceParameters = updaterServiceParameters;
			_peerFinder = peerFinder;
			_applicationParameters = applicationParameters;
			_dataObfuscator = dataObfuscator;
			_securityCenterInformationManagerResolver = securityCenterInformationManagerResolver;
			_mappingHelper = mappingHelper;
			_masterGusParameters = masterGusParameters;
			_computerManager = computerManager;
			_securityCenterProxyFactory = securityCenterProxyFactory;
			_authenticationProxyFactory = authenticationProxyFactory;

			// Subscribed at construction so that a system id change clears a token issued for
			// another identity before it is used again.
			_updaterServiceParameters.Change += OnUpdaterServiceParametersChanged;
		}

		#endregion


		#region Private Methods

		private void OnUpdaterServiceParametersChanged(object sender, EventArgs args)
		{
			// A null token counts as valid, so nothing is reset when there is nothing cached.
			if (!IsTokenSystemIdValid())
			{
				ResetToken();
			}
		}

		#endregion


		#region IAuthenticationProvider Implementation

		public Token GetToken()
		{
			// Null when no proxy is active or its text is not an absolute URI; the options then
			// carry no proxy base address.
			var proxyBaseAddress = GetPeerProxyBaseAddress();
			var headers = new Dictionary<string, string>
			{
				{ "CollectionPolicy", _updaterServiceParameters.GetCollectionPolicy().ToString() }
			};
			// The Uri constructor throws on a null or malformed service URL. This runs outside any
			// try block, so the exception reaches the caller and the cached token is left
			// untouched.
			var proxyOptions = new OnlineServiceProxyOptions
			{
				BaseAddress = new Uri(_applicationParameters.AuthenticateServiceUrl),
				ProxyBaseAddress = proxyBaseAddress,
				Headers = headers
			};

			// Whatever comes back, null included, replaces the cache.
			_token = GetToken(proxyOptions);

			return _token;
		}

		public void ResetToken()
		{
			_logger.TraceDebug(CommonResources.STE_LOG_REFRESHING_TOKEN);

			_token = null;
		}

		#endregion


		#region Private Methods

		private Uri GetPeerProxyBaseAddress()
		{
			// With no active proxy, ?. passes null, and TryCreate returns false for null, giving
			// null.
			return Uri.TryCreate(_peerFinder.GetActiveProxy()?.ToString(), UriKind.Absolute, out var result)
				? result
				: null;
		}

		private bool IsTokenSystemIdValid()
		{
			// If token is null, we don't need to do any validation
			if (_token == null)
				return true;

			// Note that when GUS is not logged to SC, the right officially says that token should be anonymous. SystemId is null.
			var systemId = _updaterServiceParameters.SystemIdInformation?.SystemId;
			
			// Only two cases keep the token. The first is no system id together with an anonymous
			// token. The second is a system id equal to the token's, ignoring case under the
			// current culture: "ABC" against "abc" matches. A blank id with a named token, or an
			// id with an anonymous token, falls through to false.
			if (string.IsNullOrWhiteSpace(systemId) && _token.IsAnonymous)
				return true;
			else if (!string.IsNullOrWhiteSpace(systemId) && systemId.Equals(_token.SystemId, StringComparison.CurrentCultureIgnoreCase))
				return true;

			return false;
		}

		/// <summary>
		/// The order matters: the IsExpired check is only reached once _token is known to be
		/// non-null.
		/// </summary>
		private Token GetToken(OnlineServiceProxyOptions proxyOptions)
		{
			if (_token == null)
				return GetNewToken(proxyOptions);

			if (!_token.IsExpired)
				return _token;

			return GetRefreshedToken(proxyOptions);
		}

		private Token GetNewToken(OnlineServiceProxyOptions proxyOptions)
		{
			try
			{
				var request = GetTokenRequest();
				// Each request gets its own proxy from the factory, and the using block disposes
				// it as soon as the response is mapped.
				using (var authenticationProxy = _authenticationProxyFactory.GetAuthenticationProxy(proxyOptions))
				{
					var token = authenticationProxy.GetToken(request);
					return _mappingHelper.Map<OnlineAuthenticationToken, Token>(token);
				}
			}
			catch (Exception exception)
			{
				// TI #763831: We don't want GUS to crash in such cases. Since Authenticate service 
				// should be set as a 'best effort' stat and that it is not high priority
				_logger.TraceError(exception, CommonResources.STE_LOG_FAILED_TO_RETRIEVE_WEB_SERVICE_TOKEN);
				// The null is stored as the cached token by the public GetToken.
				return null;
			}
		}

		private Token GetRefreshedToken(OnlineServiceProxyOptions proxyOptions)
		{
			// This check is outside the try, so an expired token with no refresh token throws out
			// of GetToken before the assignment. The expired token stays cached, and every later
			// call throws again until ResetToken clears it.
			if (string.IsNullOrWhiteSpace(_token?.RefreshToken))
				throw new ArgumentNullException(nameof(Token.RefreshToken));

			try
			{
				var requestRefreshed = new GetRefreshedTokenRequest
				{
					RefreshToken = _token.RefreshToken
				};

				using (var authenticationProxy = _authenticationProxyFactory.GetAuthenticationProxy(proxyOptions))
				{
					var tokenRefreshed = authenticationProxy.GetToken(requestRefreshed);
					return _mappingHelper.Map<OnlineAuthenticationToken, Token>(tokenRefreshed);
				}
			}
			catch (ProxyHttpException exception)
			{
				// We are waiting for 401, but lately the Api has been returning 403
				_logger.TraceError(exception, exception.Message);

				// Codes 400, 401 and 403 fall back to a full new-token request through
				// GetNewToken. Any other HTTP status yields null. This handler must stay before
				// the general catch.
				if (exception.StatusCode == System.Net.HttpStatusCode.BadRequest ||
					exception.StatusCode == System.Net.HttpStatusCode.Unauthorized ||
					exception.StatusCode == System.Net.HttpStatusCode.Forbidden)
				{
					// If we get response code 400, 401 or 403, ask for a new fresh token
					return GetNewToken(proxyOptions);
				}
				else
				{
					return null;
				}
			}
			catch (Exception exception)
			{
				// Failures that are not HTTP status errors end here and yield null.
				_logger.TraceError(exception, CommonResources.STE_LOG_FAILED_TO_RETRIEVE_WEB_SERVICE_TOKEN);

				return null;
			}
		}

		private GetTokenRequest GetTokenRequest()
		{
			// All three lookups run inside GetNewToken's try, so an exception from any of them is
			// logged there and gives a null token.
			var securityCenterInformation = GetSecurityCenterInformation();
			var securityCenterValidationKey = GetSecurityCenterValidationKey();
			var windowsSID = GetWindowsSID();

			return new GetTokenRequest
			{
				SecurityCenterSystemId = securityCenterInformation.SystemId,
				SecurityCenterSystemIdHash = securityCenterInformation.SystemIdHash,
				WindowsSIDHash = _dataObfuscator.ObfuscateString(windowsSID),
				MachineNameHash = _dataObfuscator.ObfuscateString(Environment.MachineName),
				SecurityCenterValidationKey = securityCenterValidationKey
			};
		}

		private SecurityCenterInformation GetSecurityCenterInformation()
		{
			var informationManager = _securityCenterInformationManagerResolver.Create();
			// Refreshed first so the system id and hash sent are current, not stale.
			informationManager.RefreshSecurityCenterInformation();
			return informationManager.GetSecurityCenterInformation();
		}

		private string GetWindowsSID()
		{
			// Null when the computer manager returns no identifier.
			return _computerManager.GetWindowsSecurityIdentifier()?.Value;
		}

		private string GetSecurityCenterValidationKey()
		{
			// Only a master sends a validation key; every other instance sends null.
			if (!_masterGusParameters.IsMaster)
				return null;

			try
			{
				using (var securityCenterProxy = _securityCenterProxyFactory.GetSecurityCenterProxy())
				{
					// Result blocks until the task completes. A faulted task throws an
					// AggregateException, which the bare catch turns into null just like any other
					// failure.
					return securityCenterProxy.GetServerAdmin().Result?.ValidationKey;
				}
			}
			catch
			{
				return null;
			}
		}

		#endregion

	}
}
