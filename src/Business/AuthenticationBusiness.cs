/*
 * Turns four kinds of credentials into a ClaimsIdentity or a refusal. They are a client
 * certificate presented for a GUS id, a user name and password checked against the updater service
 * password, a securityCenterWebToken resolved to a user through the Sc REST manager, and a debug
 * API key layered on top of the password path. Every successful path builds its identity through
 * GetClaimsIdentity, which adds a token version, a user name and one privilege claim per entry in
 * the role's list in _privileges. Depending on the path, a failure comes back either as null or as
 * an exception carrying an error code.
 */
using TelroTo.Business.Managers;
using TelroTo.Business.Model;
using TelroTo.Business.Model.SecurityCenterRest;
using TelroTo.Common.Authentication;
using TelroTo.Common.Constants;
using TelroTo.Common.Exceptions;
using TelroTo.Common.Extensions;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Common.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using TelroTo.Modules.Core.Authentication.Exceptions;
using TelroTo.Modules.Core.Proxies.OnlineServiceProxies;
using TelroTo.Business.Helpers;
using Version = System.Version;
using TelroTo.Modules.Core.Models;

namespace TelroTo.Modules.Core.Business
{
    public class AuthenticationBusiness : IAuthenticationBusiness
    {
        private ILoggerHelper _logger;
        private readonly IClientCertificateManager _clientCertificateManager;
        private readonly ISlaveManager _slaveManager;
        private readonly IUpdaterServiceParameters _updaterServiceParameters;
        private readonly IProcessManager _processManager;
        private readonly IMasterGusParameters _masterGusParameters;
        private readonly IScRestManager _scRestManager;
        private readonly IAuthenticationProvider _authenticationProvider;

        /// <summary>
        /// Maps each role to the privilege strings that become privilege claims. Administrator
        /// holds Web plus every Api scope, Support holds the same Api scopes without Web, and None
        /// holds nothing. Every role passed to GetClaimsIdentity needs an entry here, or the
        /// dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<RoleType, IEnumerable<string>> _privileges
            = new Dictionary<RoleType, IEnumerable<string>>
                {
                    { RoleType.None, new List<string>() },
                    {
                        RoleType.Administrator, new List<string>
                                                    {
                                                        "Web",
                                                        "Api",
                                                        "Api/Notifications",
                                                        "Api/Diagnostics",
                                                        "Api/SecurityCenterInstaller",
                                                        "Api/SecurityCenterCompact",
                                                        "Api/Slave"
                                                    }
                    },
                    { RoleType.SecurityCenterUser, new List<string> { "Web" } },
                    {
                        RoleType.Support, new List<string>
                                              {
                                                  "Api",
                                                  "Api/Notifications",
                                                  "Api/Diagnostics",
                                                  "Api/SecurityCenterInstaller",
                                                  "Api/SecurityCenterCompact",
                                                  "Api/Slave",
                                              }
                    },
                    { RoleType.SecurityCenterInstaller, new List<string> { "Api/SecurityCenterInstaller" } },
                    { RoleType.ScServerAdmin, new List<string> { "Api/Notifications" } },
                    { RoleType.ScServerCompactAdmin, new List<string> { "Api/SecurityCenterCompact" } },
                    { RoleType.Slave, new List<string> { "Api/Slave" } },
                };

        public AuthenticationBusiness(
            ILogHelperFactory logHelperFactory,
            IClientCertificateManager clientCertificateManager,
            ISlaveManager slaveManager,
            IUpdaterServiceParameters updaterServiceParameters,
            IProcessManager processManager,
            IMasterGusParameters masterGusParameters,
            IScRestManager scRestManager,
            IAuthenticationProvider authenticationProvider)
        {
            _logger = logHelperFactory.CreateLoggerHelper(nameof(AuthenticationBusiness));
            _clientCertificateManager = clientCertificateManager;
            _slaveManager = slaveManager;
            _updaterServiceParameters = updaterServiceParameters;
            _processManager = processManager;
            _masterGusParameters = masterGusParameters;
            _scRestManager = scRestManager;
            _authenticationProvider = authenticationProvider;
        }

        /// <summary>
        /// Only delegates to the authentication provider; this class holds no token state of its
        /// own.
        /// </summary>
        public void ResetToken()
        {
            _authenticationProvider.ResetToken();
        }

        /// <summary>
        /// The checks run in a fixed order, and each failure throws its own exception. The
        /// certificate must give a thumbprint, the GUS id must be known, the thumbprint must equal
        /// the one stored for that GUS, a pinned certificate record must exist, and that record
        /// must be active. Only when all of them pass is a Slave identity issued.
        /// </summary>
        public ClaimsIdentity Authenticate(
            ClientCertificateAuthenticationRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // A missing certificate leaves this null, and so does a null result from the
            // thumbprint extension; both are rejected with InvalidCertificate.
            var thumbprintSha256 = request?.Certificate?.GetCertificateThumbprintSha256();
            if (thumbprintSha256 == null)
            {
                var gusException = "Invalid authentication.";
                var gusExceptionDetail =
                    $"{Environment.NewLine}Details: Unable to retrieve client certificate.{Environment.NewLine}ThumbprintSha256={thumbprintSha256}";
                throw new ValidationException((int)GusAuthenticationErrorCode.InvalidCertificate,
                    gusException + gusExceptionDetail);
            }

            var slave = _slaveManager.GetSingle(request.GusId);
            if (slave == null)
            {
                var gusException = "Invalid authentication.";
                var gusExceptionDetail =
                    $"{Environment.NewLine}Details: Gus not found.{Environment.NewLine}GusId={request.GusId}";
                throw new ValidationException((int)GusAuthenticationErrorCode.GusNotFound,
                    gusException + gusExceptionDetail);
            }

            // The comparison ignores case, so thumbprints that differ only in letter case still
            // match. On a mismatch, the exception carries the stored thumbprint as
            // ExpectedThumbprintSha256.
            if (!thumbprintSha256.Equals(slave.ThumbprintSha256, StringComparison.OrdinalIgnoreCase))
            {
                var gusException = "Invalid authentication.";
                var gusExceptionDetail =
                    $"{Environment.NewLine}Details: Certificate mismatch.{Environment.NewLine}ThumbprintSha256={thumbprintSha256}";
                throw new CertificateMismatchException(gusException + gusExceptionDetail)
                { ExpectedThumbprintSha256 = slave.ThumbprintSha256 };
            }

            // The pinned record is looked up by the presented thumbprint, which at this point
            // equals the one stored for the GUS.
            var clientCertificate = _clientCertificateManager.GetSingle(thumbprintSha256);
            if (clientCertificate == null)
            {
                var gusException = "Invalid authentication.";
                var gusExceptionDetail = $"{Environment.NewLine}Details: Unable to retrieve pin certificate information.{Environment.NewLine}ThumbprintSha256={thumbprintSha256}";
                throw new ValidationException((int)GusAuthenticationErrorCode.InvalidCertificate, gusException + gusExceptionDetail);
            }

            if (!clientCertificate.Active)
            {
                var gusException = "Invalid authentication.";
                var gusExceptionDetail = $"{Environment.NewLine}Details: Pinned certificate is inactive.{Environment.NewLine}ThumbprintSha256={thumbprintSha256}";
                throw new ValidationException((int)GusAuthenticationErrorCode.InactiveCertificate, gusException + gusExceptionDetail);
            }

            // Builds an X509 identity with an empty user name. The Slave role grants only the
            // Api/Slave privilege, and the GUS id and thumbprint are added as claims of their own.
            var claimsIdentity = GetClaimsIdentity("X509", string.Empty, RoleType.Slave);
            claimsIdentity.AddClaim(new Claim("https://schemas.lantedor.com/gus/identity/claims/v1/gusid", request.GusId));
            claimsIdentity.AddClaim(new Claim("https://schemas.lantedor.com/gus/identity/claims/v1/thumbprintsha256", thumbprintSha256));

            return claimsIdentity;
        }

        /// <summary>
        /// Null inputs are treated as empty strings. The password is validated once, before the
        /// branching, because both branches use the result.
        /// </summary>
        public ClaimsIdentity Authenticate(string userName, string password)
        {
            userName = userName ?? string.Empty;
            password = password ?? string.Empty;
            var isGusPasswordValid = IsPasswordValid(password);

            // A blank or whitespace password first gets SecurityCenterInstaller when both watched
            // processes are running. Failing that, it gets ScServerCompactAdmin if the blank value
            // still validates against the stored password. A non-blank valid password gets
            // Administrator. Example: an empty password, with the processes not running and no
            // match, falls through to null.
            if (string.IsNullOrWhiteSpace(password))
            {
                if (IsGusCommunicatorRunningOrDefault())
                {
                    return GetClaimsIdentity("Bearer", userName, RoleType.SecurityCenterInstaller);
                }

                if (isGusPasswordValid)
                {
                    return GetClaimsIdentity("Bearer", userName, RoleType.ScServerCompactAdmin);
                }
            }
            else if (isGusPasswordValid)
            {
                var identity = GetClaimsIdentity("Bearer", userName, RoleType.Administrator);
                // The numeric form of AuthenticationType.Gus (format "d") records which way this
                // administrator signed in.
                var authenticationClaim = new Claim("https://schemas.lantedor.com/gus/identity/claims/v1/authenticationtype", AuthenticationType.Gus.ToString("d"));
                identity.AddClaim(authenticationClaim);
                return identity;
            }

            // Null means the credentials were rejected; this overload throws nothing for bad
            // credentials.
            return null;
        }

        /// <summary>
        /// The integration switch is checked before the token, so a disabled integration raises
        /// AuthenticationException with ScGusIntegrationDisabled even when the token is blank.
        /// </summary>
        public ClaimsIdentity Authenticate(string securityCenterWebToken)
        {
            if (_masterGusParameters.IsScGusIntegrationDisabled)
            {
                throw new AuthenticationException("Security Center GUS integration is disabled, revoking authentication")
                { AuthenticationErrorCode = AuthenticationErrorCode.ScGusIntegrationDisabled };
            }

            if (string.IsNullOrWhiteSpace(securityCenterWebToken))
            {
                return null;
            }

            // GetScUser logs any exception and returns null, so lookup failures and versions below
            // 5.8 all end in a null identity here.
            var scUser = GetScUser(securityCenterWebToken);
            if (scUser?.Privileges == null)
            {
                return null;
            }

            // The privileges decide the role; a user with neither relevant privilege gets no
            // identity.
            var roleType = GetRoleType(scUser.Privileges);
            if (!roleType.HasValue)
            {
                return null;
            }

            // The username claim is always the literal SecurityCenterAdmin; the user's actual name
            // goes into a separate claim.
            var claimsIdentity = GetClaimsIdentity("Bearer", "SecurityCenterAdmin", roleType.Value);
            claimsIdentity.AddClaim(new Claim("https://schemas.lantedor.com/gus/identity/claims/v1/securitycenterusername", scUser.Name));
            var authenticationClaim = new Claim("https://schemas.lantedor.com/gus/identity/claims/v1/authenticationtype", AuthenticationType.SecurityCenter.ToString("d"));
            claimsIdentity.AddClaim(authenticationClaim);

            return claimsIdentity;
        }

        /// <summary>
        /// Debug access sits on top of the password path. A blank key fails at once. Next the user
        /// name and password must authenticate, and only then is the key checked against the stored
        /// hashed debug key. On success an Api/Debug privilege claim is added to whatever identity
        /// the password path returned.
        /// </summary>
        public ClaimsIdentity Authenticate(
            string userName, string password, string debugApiKey)
        {
            if (string.IsNullOrWhiteSpace(debugApiKey))
            {
                return null;
            }

            var claimCredentials = Authenticate(userName, password);

            if (claimCredentials == null)
            {
                return null;
            }

            if (!Protection.ValidatePassword(debugApiKey, GlobalConstants.GetGusHashedDebugApiKey()))
            {
                return null;
            }

            claimCredentials.AddClaim(new Claim("https://schemas.lantedor.com/gus/identity/claims/v1/privilege", "Api/Debug"));

            return claimCredentials;
        }

        /// <summary>
        /// Returns true only when both named processes are running; the second one is checked only
        /// if the first is running. Any exception from these checks is logged and treated as false,
        /// so a failure here never leads to the installer role.
        /// </summary>
        private bool IsGusCommunicatorRunningOrDefault()
        {
            try
            {
                var isScInstallerRunning = _processManager.IsProcessRunning("Security Center Setup");
                _logger.TraceInformation(string.Format(CommonResources.STE_LOG_IS_SC_INSTALLER_RUNNING,
                    isScInstallerRunning ? CommonResources.STE_RUNNING : CommonResources.STE_NOT_RUNNING));

                if (!isScInstallerRunning)
                {
                    return false;
                }

                var isGusCommunicatorRunning = _processManager.IsProcessRunning("SendRequestToGUS");
                _logger.TraceInformation(string.Format(CommonResources.STE_LOG_IS_SC_INSTALLER_GUS_COMMUNICATOR_RUNNING,
                  isGusCommunicatorRunning ? CommonResources.STE_RUNNING : CommonResources.STE_NOT_RUNNING));

                return isGusCommunicatorRunning;
            }
            catch (Exception ex)
            {
                _logger.TraceError(ex, CommonResources.STE_LOG_FAILED_TO_VERIFY_SC_INSTALLER_GUS_COMMUNICATOR_RUNNING);
                return false;
            }
        }

        /// <summary>
        /// Protection.ValidatePassword checks the supplied password against the updater service's
        /// stored Password value.
        /// </summary>
        private bool IsPasswordValid(string password)
        {
            return Protection.ValidatePassword(password, _updaterServiceParameters.Password);
        }

        /// <summary>
        /// Every identity starts with a tokenversion claim of "1" and a username claim, followed by
        /// one privilege claim per entry for the role. For ScServerAdmin that is a single
        /// Api/Notifications claim.
        /// </summary>
        private ClaimsIdentity GetClaimsIdentity(string authenticationType, string userName, RoleType roleType)
        {
            var claimsIdentity = new ClaimsIdentity(authenticationType);
            claimsIdentity.AddClaim(new Claim("https://schemas.lantedor.com/gus/identity/claims/v1/tokenversion", 1.ToString(CultureInfo.InvariantCulture)));
            claimsIdentity.AddClaim(new Claim("https://schemas.lantedor.com/gus/identity/claims/v1/username", userName));
            claimsIdentity.AddClaims(_privileges[roleType]
                .Select(privilege => new Claim("https://schemas.lantedor.com/gus/identity/claims/v1/privilege", privilege)));

            return claimsIdentity;
        }

        private User GetScUser(string securityCenterWebToken)
        {
            try
            {
                // The user is looked up only when the server admin reports an installed version of
                // 5.8 or later; for 5.7 the method returns null without resolving the token.
                if (_scRestManager.GetServerAdmin().InstalledVersion >= new Version(5, 8))
                {
                    // The token is first resolved to the current user's id. The full user record,
                    // which carries Privileges, is then fetched by that id.
                    var currentUser = _scRestManager.GetCurrentUserInfo(securityCenterWebToken);
                    return _scRestManager.GetUser(currentUser.Id);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged rather than rethrown, and the method then returns null.
                _logger.TraceError(ex, "Failed to retrieve Security Center user.");
            }

            return null;
        }

        /// <summary>
        /// Maps two privileges to a role. Both together give Administrator, ConfigureServer alone
        /// gives ScServerAdmin, and ConfigureSystemDeploymentMonitoring alone gives
        /// SecurityCenterUser.
        /// </summary>
        private RoleType? GetRoleType(IEnumerable<PrivilegeType> securityCenterPrivileges)
        {
            var canConfigureGusServer = securityCenterPrivileges.Contains(PrivilegeType.ConfigureServer);
            var canConfigureGusSlave = securityCenterPrivileges.Contains(PrivilegeType.ConfigureSystemDeploymentMonitoring);
            if (canConfigureGusServer && canConfigureGusSlave)
            {
                return RoleType.Administrator;
            }

            if (canConfigureGusServer)
            {
                return RoleType.ScServerAdmin;
            }

            if (canConfigureGusSlave)
            {
                return RoleType.SecurityCenterUser;
            }

            // If neither the Server-level nor the Slave-level privilege is granted, the authentication cannot be granted.
            return null;
        }
    }
}
