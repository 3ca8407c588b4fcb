/*
 * Carries a CollectionPolicy as event data, so handlers of a policy-change event receive the new
 * policy.
 */
namespace TelroTo.Modules.Core.EventHandlers
{
    using System;
    using Common;

    public class CollectionPolicyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The private setter means the policy can only be set by the constructor.
        /// </summary>
        public CollectionPolicy CollectionPolicy { get; private set; }


        public CollectionPolicyChangedEventArgs(CollectionPolicy collectionPolicy)
        {
            CollectionPolicy = collectionPolicy;
        }
    }
}
