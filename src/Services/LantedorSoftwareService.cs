/*
 * Reports versions of installed software through IInstalledSoftwareManager, and reads the
 * installed features of the SecurityCenter entry from the registry. Updatable products come back
 * keyed by InstalledSoftwareType, and non-updatable ones are keyed by name. The feature lookup
 * first checks that a SecurityCenter version is present. It then uses one name pattern to find
 * both the install location and the feature list, and formats the result as a single string.
 */
using TelroTo.Business.Helpers;
using TelroTo.Common;
using TelroTo.Common.Extensions;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Modules.EventHandlers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelroTo.Modules.Core.Services
{
    public class LantedorSoftwareService : Service, ILantedorSoftwareService
    {
        #region Members

        /// <summary>
        /// Matches a display name made of a word starting with the vendor prefix, then Security
        /// Center and a two-part version such as 5.10, optionally followed by LTS. Whitespace is
        /// allowed at either end. A three-part version such as 5.10.1 does not match.
        /// </summary>
        private const string ScProductNameRegexPattern = @"^(\s)*Lantedor\S*\sSecurity\sCenter\s\d+\.\d+(\s)*(\s+LTS)?(\s)*$";

        private readonly IInstalledSoftwareManager _installedSoftwareManager;
        private readonly IMappingHelper _mappingHelper;
        private readonly IRegistryManager _registryManager;

        #endregion

        #region Constructor

        public LantedorSoftwareService(ILogHelperFactory logHelperFactory, IInstalledSoftwareManager installedSoftwareManager, IMappingHelper mappingHelper, IPublisher publisher, IRegistryManager registryManager) : base(logHelperFactory, publisher)
        {
            _installedSoftwareManager = installedSoftwareManager;
            _mappingHelper = mappingHelper;
            _registryManager = registryManager;
        }

        #endregion

        #region Public Members

        public override string Name => nameof(LantedorSoftwareService);

        public IDictionary<InstalledSoftwareType, System.Version> GetInstalledSoftwareVersions()
        {
            return _installedSoftwareManager.GetLantedorUpdatableSoftwareVersions();
        }

        /// <summary>
        /// Grouping before ToDictionary keeps duplicate names from throwing. Names are compared
        /// ignoring case, each key is the first spelling seen and each value comes from the group's
        /// last entry, so Tool 1.0 followed by TOOL 2.0 gives Tool mapped to 2.0. The returned
        /// dictionary also ignores case on lookup.
        /// </summary>
        public IDictionary<string, System.Version> GetAdditionalSoftwareVersions()
        {
            return _installedSoftwareManager
                .GetLantedorNonUpdatableSoftwareVersions()
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    g => g.Key,
                    g => g.Last().Version,
                    StringComparer.OrdinalIgnoreCase);
        }

        public System.Version GetSecurityCenterVersion()
        {
            IDictionary<InstalledSoftwareType, System.Version> installedVersions = GetInstalledSoftwareVersions();

            // An absent key yields null instead of a KeyNotFoundException; a stored value is
            // returned as is.
            if (!installedVersions.ContainsKey(InstalledSoftwareType.SecurityCenter))
            {
                return null;
            }

            return installedVersions[InstalledSoftwareType.SecurityCenter];
        }

        public string SecurityCenterInstalledFeatures()
        {
            IDictionary<InstalledSoftwareType, System.Version> installedVersions =
                GetInstalledSoftwareVersions();
            // The result stays an empty string, not null, when the entry is missing, its version
            // is null or no features are found.
            var scInstalledFeaturesString = string.Empty;

            if (installedVersions.ContainsKey(InstalledSoftwareType.SecurityCenter) &&
                installedVersions[InstalledSoftwareType.SecurityCenter] != null)
            {
                var scLocation = _registryManager.GetProductInstalledLocationByProductNameRegex(ScProductNameRegexPattern);
                var features =
                    _registryManager.GetProductFeatures(ScProductNameRegexPattern,
                        installedVersions[InstalledSoftwareType.SecurityCenter]);
                    var scInstalledFeatures = ScInstalledFeaturesHelper.GetSecurityCenterInstalledFeatures(
                        scLocation,
                        features);

                if (!scInstalledFeatures.IsNullOrEmpty())
                {
                    // Features are joined with a comma and a space, so A and B give "A, B".
                    scInstalledFeaturesString = string.Join(", ",
                        scInstalledFeatures);
                }
            }
            return scInstalledFeaturesString;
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
