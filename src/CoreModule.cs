/*
 * Registers the core module's types with the dependency resolver: an AutoMapper profile, proxies,
 * factories, the hardware repository and manager, business classes, eight services and the updater
 * facade. All of this happens in OnInitialize, and the load, unload and dispose hooks do nothing.
 * Most entries map an interface straight to a class. AuthenticationBusiness is instead built by a
 * delegate. The eight services are also passed to the inherited RegisterService after their type
 * mappings.
 */
using TelroTo.Business;
using TelroTo.Business.Helpers;
using TelroTo.Business.Managers;
using TelroTo.Business.Model;
using TelroTo.Common;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Modules.Core.AutoMapper;
using TelroTo.Modules.Core.Business;
using TelroTo.Modules.Core.Facades;
using TelroTo.Modules.Core.Factories;
using TelroTo.Modules.Core.Managers;
using TelroTo.Modules.Core.Proxies;
using TelroTo.Modules.Core.Proxies.Factories;
using TelroTo.Modules.Core.Proxies.OnlineServiceProxies;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy;
using TelroTo.Modules.Core.Proxies.SecurityCenterProxy.RestDataProvider;
using TelroTo.Modules.Core.Repositories;
using TelroTo.Modules.Core.Services;
using TelroTo.Modules.DependencyResolver;
using AutoMapper;

namespace TelroTo.Modules.Core
{
    public class CoreModule : Module
    {
        #region Constructor

        public CoreModule(ILogHelperFactory logHelperFactory, IDependencyResolver dependencyResolver)
            : base(logHelperFactory, dependencyResolver)
        {
        }

        #endregion

        #region Public Members

        public override string Name => "CoreModule";

        protected override void OnInitialize()
        {
            // Mapped to the AutoMapper Profile base type under a module-prefixed name, not as an
            // unnamed mapping.
            DependencyResolver.RegisterType<Profile, CoreAutoMapperProfile>("CoreModule_CoreAutoMapperProfile");

            //Global proxies
            DependencyResolver.RegisterType<IRestDataProvider, RestDataProvider>();
            DependencyResolver.RegisterType<ISecurityCenterProxyFactory, SecurityCenterProxyFactory>();
            DependencyResolver.RegisterType<ISecurityCenterHubManager, SecurityCenterHubManager>();
            DependencyResolver.RegisterType<IAuthenticationProvider, AuthenticationProvider>();
            DependencyResolver.RegisterType<ICollectionPolicyProvider, CollectionPolicyProvider>();
            DependencyResolver.RegisterType<IEndpointResolver, PeerEndpointResolver>();

            //Global factories
            DependencyResolver.RegisterType<IHardwareCollectionFactory, HardwareCollectionFactory>();
            DependencyResolver.RegisterType<ISystemReportServiceFactory, SystemReportServiceFactory>();
            DependencyResolver.RegisterType<IGusWebServiceFactory, GusWebServiceFactory>();

            //Repository
            DependencyResolver.RegisterType<IHardwareRepository, HardwareRepository>();

            //Managers
            DependencyResolver.RegisterType<IHardwareManager, HardwareManager>();

            //Business
            DependencyResolver.RegisterType<IOnlineLoggerBusiness, OnlineLoggerBusiness>();
            // Built by a delegate rather than a plain type mapping: when resolved, it pulls the
            // eight constructor arguments from the resolver in the constructor's order. Changing
            // AuthenticationBusiness's constructor therefore means editing this argument list too.
            // IAuthenticationProvider, registered above, is the last argument.
            DependencyResolver.RegisterType<IAuthenticationBusiness, AuthenticationBusiness>(resolver =>
            {
                return new AuthenticationBusiness(
                    resolver.Resolve<ILogHelperFactory>(),
                    resolver.Resolve<IClientCertificateManager>(),
                    resolver.Resolve<ISlaveManager>(),
                    resolver.Resolve<IUpdaterServiceParameters>(),
                    resolver.Resolve<IProcessManager>(),
                    resolver.Resolve<IMasterGusParameters>(),
                    resolver.Resolve<IScRestManager>(),
                    resolver.Resolve<IAuthenticationProvider>());
            });

            //Services
            DependencyResolver.RegisterType<IApplicationService, ApplicationService>();
            DependencyResolver.RegisterType<ILantedorSoftwareService, LantedorSoftwareService>();
            DependencyResolver.RegisterType<IMachineInformationService, MachineInformationService>();
            DependencyResolver.RegisterType<ISystemInformationService, SystemInformationService>();
            DependencyResolver.RegisterType<IAuthenticationService, AuthenticationService>();
            DependencyResolver.RegisterType<IOnlineLoggerService, OnlineLoggerService>();
            DependencyResolver.RegisterType<IDiagnosticService, DiagnosticService>();
            DependencyResolver.RegisterType<IPinnedCertificateJanitorService, PinnedCertificateJanitorService>();

            DependencyResolver.RegisterType<IAuthenticationProxyFactory, AuthenticationProxyFactory>();

            // Runs after every service interface has its RegisterType mapping above, and each type
            // handed to RegisterService has such a mapping. A new service needs an entry in both
            // places.
            RegisterServices();

            DependencyResolver.RegisterType<IUpdaterServiceFacade, UpdaterServiceFacade>();
        }

        /// <summary>
        /// No load or unload work; the module's effect comes only from the registrations made in
        /// OnInitialize.
        /// </summary>
        protected override void OnLoad()
        {
        }

        protected override void OnUnload()
        {
        }

        #endregion

        #region Disposable

        /// <summary>
        /// The module holds no resources of its own, so there is nothing to release.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Passes each of the eight service interfaces, in the same order as their type mappings,
        /// to the inherited RegisterService.
        /// </summary>
        private void RegisterServices()
        {
            RegisterService(typeof(IApplicationService));
            RegisterService(typeof(ILantedorSoftwareService));
            RegisterService(typeof(IMachineInformationService));
            RegisterService(typeof(ISystemInformationService));
            RegisterService(typeof(IAuthenticationService));
            RegisterService(typeof(IOnlineLoggerService));
            RegisterService(typeof(IDiagnosticService));
            RegisterService(typeof(IPinnedCertificateJanitorService));
        }

        #endregion
    }
}
