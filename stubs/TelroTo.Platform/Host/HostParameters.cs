// Stand-in for the updater service host's parameters and Security Center information, read from the settings file.
using System;
using System.Collections.Generic;
using TelroTo.Business;
using TelroTo.Business.Helpers;
using TelroTo.Business.Model;
using TelroTo.Common;
using TelroTo.Common.Helpers;

namespace TelroTo.Host
{
    public class HostParameters : IUpdaterServiceParameters, IMasterGusParameters, IApplicationParameters, IInternetCheckerSetting
    {
        private const int NumberOfCharactersForCipher = 8;
        private readonly ICryptographyHelper _cryptographyHelper;

        public HostParameters(HostSettings settings, ICryptographyHelper cryptographyHelper)
        {
            Settings = settings;
            _cryptographyHelper = cryptographyHelper;
        }

        public event EventHandler Change;

        public HostSettings Settings { get; }

        /// <summary>
        /// Changes the settings as the host's configuration does, then raises <see cref="Change"/>.
        /// </summary>
        public void Update(Action<HostSettings> edit)
        {
            edit(Settings);
            Change?.Invoke(this, EventArgs.Empty);
        }

        #region IUpdaterServiceParameters

        public bool IsTestUnit => Settings.UpdaterService.IsTestUnit;
        public string Password => Settings.UpdaterService.Password;
        public MasterGusInformation MasterGus =>
            Settings.UpdaterService.MasterGusAddress == null ? null : new MasterGusInformation { Address = Settings.UpdaterService.MasterGusAddress };
        public SystemIdInformation SystemIdInformation => new SystemIdInformation { SystemId = Settings.SecurityCenter.SystemId };

        public CollectionPolicy GetCollectionPolicy() => Settings.SecurityCenter.CollectionPolicy;

        public WebProxy GetDecryptedWebProxy()
        {
            var proxy = Settings.UpdaterService.WebProxy;
            if (proxy?.UserCredentials == null)
            {
                return proxy;
            }
            return new WebProxy
            {
                Address = proxy.Address,
                UserCredentials = new GusServiceUserCredentials
                {
                    Username = proxy.UserCredentials.Username,
                    Key = _cryptographyHelper.DecryptCipher(proxy.UserCredentials.Key, NumberOfCharactersForCipher)
                }
            };
        }

        #endregion

        #region IMasterGusParameters

        public bool IsMaster => Settings.MasterGus.IsMaster;
        public bool IsScGusIntegrationDisabled => Settings.MasterGus.IsScGusIntegrationDisabled;
        public string SecurityCenterDirectory => Settings.MasterGus.SecurityCenterDirectory;
        public Uri ServerAdminEndpoint => Settings.MasterGus.ServerAdminEndpoint;
        public string ServerAdminPassword => Settings.MasterGus.ServerAdminPassword;
        public string ServerAdminWebToken => Settings.MasterGus.ServerAdminWebToken;

        #endregion

        #region IApplicationParameters

        public string AuthenticateServiceUrl => Settings.AuthenticateServiceUrl;
        public string SystemReportServiceUrl => Settings.SystemReportServiceUrl;
        public string UpdaterServiceBaseUrl => Settings.UpdaterServiceBaseUrl;

        #endregion

        #region IInternetCheckerSetting

        public bool InternetDisabled => Settings.InternetChecker.InternetDisabled;
        public IEnumerable<string> HostNames => Settings.InternetChecker.HostNames;
        public int Timeout => Settings.InternetChecker.Timeout;
        public IEnumerable<string> Urls => Settings.InternetChecker.Urls;

        #endregion
    }

    public class SecurityCenterInfoManagerResolver : ISecurityCenterInfoManagerResolver
    {
        private readonly HostParameters _parameters;
        private readonly IDataObfuscator _dataObfuscator;

        public SecurityCenterInfoManagerResolver(HostParameters parameters, IDataObfuscator dataObfuscator)
        {
            _parameters = parameters;
            _dataObfuscator = dataObfuscator;
        }

        public ISecurityCenterSystemInfoManager Create()
        {
            return new SecurityCenterSystemInfoManager(_parameters, _dataObfuscator);
        }
    }

    /// <summary>
    /// Holds the Security Center information read at the last refresh; a refresh that finds it changed raises the change event.
    /// </summary>
    public class SecurityCenterSystemInfoManager : ISecurityCenterSystemInfoManager
    {
        private readonly HostParameters _parameters;
        private readonly IDataObfuscator _dataObfuscator;
        private SecurityCenterInformation _information;

        public SecurityCenterSystemInfoManager(HostParameters parameters, IDataObfuscator dataObfuscator)
        {
            _parameters = parameters;
            _dataObfuscator = dataObfuscator;
            _parameters.Change += OnParametersChange;
            _information = Read();
        }

        public event EventHandler SecurityCenterInformationChange;

        public void RefreshSecurityCenterInformation()
        {
            var information = Read();
            var changed = information.SystemId != _information.SystemId || information.CollectionPolicy != _information.CollectionPolicy;
            _information = information;
            if (changed)
            {
                SecurityCenterInformationChange?.Invoke(this, EventArgs.Empty);
            }
        }

        public SecurityCenterInformation GetSecurityCenterInformation() => _information;

        public void Dispose()
        {
            _parameters.Change -= OnParametersChange;
        }

        private void OnParametersChange(object sender, EventArgs e) => RefreshSecurityCenterInformation();

        private SecurityCenterInformation Read()
        {
            var securityCenter = _parameters.Settings.SecurityCenter;
            return new SecurityCenterInformation
            {
                SystemId = securityCenter.SystemId,
                SystemIdHash = _dataObfuscator.ObfuscateString(securityCenter.SystemId),
                CollectionPolicy = securityCenter.CollectionPolicy
            };
        }
    }
}
