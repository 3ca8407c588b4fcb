// Stand-in for the maker's online service proxy library (TelroTo.OnlineServiceProxy): options, authentication
// models, the authentication proxy's interface, its exception, and the network check service's interfaces.
using System;
using System.Collections.Generic;
using System.Net;
using TelroTo.Business.Model.ServiceOptions;
using TelroTo.OnlineServiceProxy.Models;
using TelroTo.OnlineServiceProxy.Models.Online.Authentication;

namespace TelroTo.OnlineServiceProxy
{
    public interface INetworkServiceFactory
    {
        INetworkService GetNetworkService(NetworkServiceOptions networkServiceOptions);
    }

    public interface INetworkService
    {
        bool Ping(IEnumerable<string> hostNames, int timeout);
        bool HttpConnectionCheck(IEnumerable<string> urls);
    }
}

namespace TelroTo.OnlineServiceProxy.Models
{
    public class ProxyOptions
    {
        public Uri BaseAddress { get; set; }
        public Uri ProxyBaseAddress { get; set; }
        public IDictionary<string, string> Headers { get; set; }
    }
}

namespace TelroTo.OnlineServiceProxy.Models.Online.Authentication
{
    public class Token
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    public class GetTokenRequest
    {
        public string SecurityCenterSystemId { get; set; }
        public string SecurityCenterSystemIdHash { get; set; }
        public string WindowsSIDHash { get; set; }
        public string MachineNameHash { get; set; }
        public string SecurityCenterValidationKey { get; set; }
    }

    public class GetRefreshedTokenRequest
    {
        public string RefreshToken { get; set; }
    }
}

namespace TelroTo.OnlineServiceProxy.Proxies
{
    public interface IAuthenticationProxy : IDisposable
    {
        Token GetToken(GetTokenRequest request);
        Token GetToken(GetRefreshedTokenRequest request);
    }
}

namespace TelroTo.OnlineServiceProxy.Exceptions
{
    public class ProxyHttpException : Exception
    {
        public ProxyHttpException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}

// Stand-in for the maker's threading library (Lantedor.Threading): runs an action on the thread pool.
namespace Lantedor.Threading
{
    public static class ActionInvoker
    {
        public static class ThreadPool
        {
            public static void Invoke(Action action)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(_ => action());
            }
        }
    }
}
