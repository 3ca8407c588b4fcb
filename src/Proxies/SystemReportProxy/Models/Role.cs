/*
 * Plain data holder pairing a role's Guid with its role type Guid.
 */
using System;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy.Models
{
    public class Role
    {
        public Guid Id { get; set; }
        public Guid RoleTypeId { get; set; }
    }
}
