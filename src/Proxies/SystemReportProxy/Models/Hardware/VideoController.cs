/*
 * Plain data holder for one video controller and its resolution.
 */
namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models.Hardware
{
    public class VideoController
    {
        public string Name { get; set; }
        /// <summary>
        /// Both resolution values are nullable, so either can be left unset.
        /// </summary>
        public int? HorizontalResolution { get; set; }
        public int? VerticalResolution { get; set; }
    }
}
