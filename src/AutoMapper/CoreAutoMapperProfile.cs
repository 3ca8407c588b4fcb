/*
 * AutoMapper profile that registers every type map this module uses from one constructor. It sets
 * up two-way conversions between Version and string. It then maps online proxy models to business
 * models, business models to this module's models, and this module's models and option types to
 * the proxy-layer models. The options maps use IncludeBase, so each derived option type also gets
 * the member rules of its base pair.
 */
using AutoMapper;
using TelroTo.Business.Model;
using TelroTo.Modules.Core.Proxies;
using System;
using GenericProduct = TelroTo.Business.Model.Products.GenericProduct;
using LantedorProduct = TelroTo.Business.Model.Products.LantedorProduct;

namespace TelroTo.Modules.Core.AutoMapper
{
    public class CoreAutoMapperProfile : Profile
    {
        public CoreAutoMapperProfile()
        {
            // A null Version maps to a null string; otherwise ToString gives the dotted form, so
            // new Version(5, 8) becomes "5.8".
            CreateMap<Version, string>()
                .ConstructUsing((version, context) =>
                {
                    if (version == null)
                    {
                        return null;
                    }

                    return version.ToString();
                });

            CreateMap<string, Version>()
                .ConstructUsing((s, context) =>
                {
                    // Text that cannot be parsed yields null instead of throwing: "5.8" becomes
                    // Version 5.8, while "abc" or null gives null.
                    if (!Version.TryParse(s, out var version))
                    {
                        return null;
                    }

                    return version;
                });

            MapProxyToBusiness();
            MapBusinessToCoreModule();
            MapBusinessToProxy();
        }

        private void MapProxyToBusiness()
        {
            CreateMap<TelroTo.OnlineServiceProxy.Models.Online.Authentication.Token, TelroTo.Business.Model.Authentication.UpdateService.Token>();
        }

        private void MapBusinessToCoreModule()
        {
            CreateMap<GusServiceUserCredentials, Models.UserCredentials>()
                .ForMember(x => x.Password, opt => opt.MapFrom(y => y.Key));
            CreateMap<TelroTo.Business.Model.WebProxy, Models.WebProxy>();
            CreateMap<LantedorProduct, Models.Product>();
            CreateMap<GenericProduct, Models.Product>();
        }

        private void MapBusinessToProxy()
        {
            CreateMap<TelroTo.Common.Logging.OnlineLogEntry, Proxies.SystemReportProxy.Models.GusLog>();
            CreateMap<Models.UserCredentials, Proxies.OnlineServiceProxies.Models.UserCredentials>();
            CreateMap<Models.WebProxy, Proxies.OnlineServiceProxies.Models.WebProxy>();

            CreateMap<Proxies.ServiceOptions, Proxies.OnlineServiceProxies.ProxyOptions>();
            
            // IncludeBase applies the ServiceOptions to ProxyOptions member configuration to this
            // derived pair as well.
            CreateMap<Proxies.OnlineServiceOptions, Proxies.OnlineServiceProxies.OnlineProxyOptions>()
                .IncludeBase<Proxies.ServiceOptions, Proxies.OnlineServiceProxies.ProxyOptions>();

            CreateMap<SecurityCenterProxyOptions, Proxies.SecurityCenterProxy.RestDataProvider.RestDataProviderOptions>();

            // This adds a second level: SystemReportServiceOptions inherits the
            // OnlineServiceOptions map, which in turn inherits the ServiceOptions map.
            CreateMap<SystemReportServiceOptions, Proxies.SystemReportProxy.SystemReportProxyOptions>()
                .IncludeBase<Proxies.OnlineServiceOptions, Proxies.OnlineServiceProxies.OnlineProxyOptions>();
        }
    }
}
