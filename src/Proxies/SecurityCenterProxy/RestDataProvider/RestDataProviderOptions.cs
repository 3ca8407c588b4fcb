/*
 * Settings for RestDataProvider: a base address plus either a web token or a password.
 * LanguageCode defaults to EN and Timeout to twenty minutes.
 */
#region Using Directives

using System;

#endregion

namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.RestDataProvider
{
    public class RestDataProviderOptions
    {
        #region Public API

        public Uri BaseAddress { get; set; }

        public string WebToken { get; set; }

        public string RestPassword { get; set; }

        public string LanguageCode { get; set; } = "EN";

        public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(20);

        #endregion
    }
}
