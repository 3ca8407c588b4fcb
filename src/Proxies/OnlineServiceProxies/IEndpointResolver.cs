/*
 * Declares a resolver that returns one endpoint URI on request.
 */
namespace TelroTo.Modules.Core.Proxies.OnlineServiceProxies
{
    using System;

    public interface IEndpointResolver
    {
        Uri GetEndpoint();
    }
}
