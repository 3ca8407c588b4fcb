/*
 * Agent is an Entity whose constructor presets EntityType to Agents; ArchiverDiskStats holds disk
 * space figures and a load percentage.
 */
#region using


#endregion

namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Models
{
    public class Agent : Entity
    {
        public Agent()
        {
            EntityType = EntityType.Agents;
        }

        public string RoleId { get; set; }

        public string ServerId { get; set; }
    }

    public class ArchiverDiskStats
    {
        public long AvailableSpace { get; set; }

        public long UsedSpace { get; set; }

        public long FreeSpace { get; set; }

        public double LoadPercent { get; set; }
    }
}
