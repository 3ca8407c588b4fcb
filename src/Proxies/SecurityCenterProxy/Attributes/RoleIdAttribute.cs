/*
 * Tags a Role subclass with the Guid that RoleConverter matches against a JSON RoleTypeId value.
 */
#region Using Statements

using System;

#endregion

namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RoleIdAttribute : Attribute
    {
        public RoleIdAttribute(string id)
        {
            Id = new Guid(id);
        }

        public Guid Id { get; set; }
    }
}
