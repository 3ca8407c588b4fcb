/*
 * Resolves the service endpoint to the address of the peer that is currently active. It returns
 * null when no peer is active or when the peer's string form does not parse as an absolute URI.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using TelroTo.Business.Interfaces;
using TelroTo.Business.Model;

namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies
{
    [ExcludeFromCodeCoverage]
    public class PeerEndpointResolver : IEndpointResolver
    {
        private readonly IPeerFinder _peerFinder;

        public PeerEndpointResolver(IPeerFinder peerFinder)
        {
            _peerFinder = peerFinder;
        }

        public Uri GetEndpoint()
        {
            return GetPeerBaseAddress();
        }

        private Uri GetPeerBaseAddress()
        {
            var peer = _peerFinder.GetActiveProxy();
            if (peer == null)
            {
                return null;
            }

            // in the case that the peer returned for some reason is not a valid url
            if (!Uri.TryCreate(peer.ToString(), UriKind.Absolute, out var peerAddressUri))
            {
                // A bare host name such as peerhost, with no scheme, ends up here as null.
                return null;
            }

            return peerAddressUri;
        }
    }
}
