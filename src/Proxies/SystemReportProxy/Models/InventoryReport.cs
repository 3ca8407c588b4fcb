/*
 * Gathers the inventory of one system: lists of video, LPR, patroller and access control units,
 * interface modules, cameras and roles, plus single DatabaseDetails and SystemInfo objects. Every
 * property here carries IgnoreCollectionPolicy with CollectionPolicyFlags.X, and the item types
 * carry their own flags per property. No list is initialized, so a category that was never filled
 * holds null, not an empty list.
 */
using System.Collections.Generic;
using TelroTo.Common;
using TelroTo.Common.Attributes;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class InventoryReport
    {
        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<VideoUnit> VideoUnits { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<LPRUnit> LPRUnits { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<PatrollerUnit> PatrollerUnits { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<AccessControlUnit> AccessControlUnits { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<InterfaceModule> InterfaceModules { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<Camera> Cameras { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public List<Role> Roles { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public DatabaseDetails DatabaseDetails { get; set; }

        [IgnoreCollectionPolicy(CollectionPolicyFlags.X)]
        public SystemInfo SystemInfo { get; set; }
    }
}
