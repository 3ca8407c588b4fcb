// Stand-in for the maker's TelroTo.Common library: the collection policy attribute and its contract resolver.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TelroTo.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreCollectionPolicyAttribute : Attribute
    {
        public IgnoreCollectionPolicyAttribute(CollectionPolicyFlags flags)
        {
            Flags = flags;
        }

        public CollectionPolicyFlags Flags { get; }
    }
}

namespace TelroTo.Common.ContractResolvers
{
    using Attributes;

    /// <summary>
    /// Leaves out of the JSON every property whose <see cref="IgnoreCollectionPolicyAttribute"/> shares a bit with the policy.
    /// </summary>
    public class CollectionPolicyContractResolver : DefaultContractResolver
    {
        private readonly CollectionPolicyFlags _collectionPolicy;

        public CollectionPolicyContractResolver(CollectionPolicyFlags collectionPolicy)
        {
            _collectionPolicy = collectionPolicy;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            var attribute = member.GetCustomAttribute<IgnoreCollectionPolicyAttribute>();
            if (attribute != null && (attribute.Flags & _collectionPolicy) != 0)
            {
                property.ShouldSerialize = _ => false;
            }
            return property;
        }
    }
}
