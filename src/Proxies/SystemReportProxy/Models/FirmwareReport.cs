/*
 * Groups ModelFirmware lists by device category (access control, LPR, video, interface module) and
 * ModelPlatform lists for three of those categories, beside a version string and a language
 * string. None of the lists is initialized, so each stays null until assigned and readers must
 * handle that.
 */
using System.Collections.Generic;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class FirmwareReport 
    {
        public string SecurityCenterVersion { get; set; }

        public string DirectoryLanguage { get; set; }

        public List<ModelFirmware> AccessControlModelFirmwares { get; set; }

        public List<ModelFirmware> LPRModelFirmwares { get; set; }

        public List<ModelFirmware> VideoModelFirmwares { get; set; }

        public List<ModelFirmware> InterfaceModuleModelFirmwares { get; set; }

        public List<ModelPlatform> AccessControlModelPlatforms { get; set; }

        public List<ModelPlatform> LPRModelPlatforms { get; set; }

        public List<ModelPlatform> VideoModelPlatforms { get; set; }
    }
}
