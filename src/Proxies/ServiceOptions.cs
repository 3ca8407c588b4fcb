using System;
using TelroTo.Modules.Core.Models;

namespace TelroTo.Modules.Core.Proxies
{
    public class ServiceOptions
    {
        public Uri BaseAddress { get; set; }

        public Uri ProxyBaseAddress { get; set; }

        public WebProxy WebProxy { get; set; }

        /// <summary>
        /// Defaults to "EN" when the caller never sets it.
        /// </summary>
        public string LanguageCode { get; set; } = "EN";

        /// <summary>
        /// This timeout is a safe guard to avoid for blocking/freezing the GUS in case of a webservice is not responding quickly enough
        /// After the timeout, the task is abandoned and the GUS can continue
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(20);
    }

    /// <summary>
    /// Empty subclass that gives the system report service its own options type.
    /// </summary>
    public class SystemReportServiceOptions : OnlineServiceOptions
    {

    }
}
