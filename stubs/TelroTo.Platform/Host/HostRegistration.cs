// Stand-in for the updater service host's start: registers, in the module's container, everything the host hands
// to the module (logger, mapping helper, publisher, parameters, managers), as the host does before it creates CoreModule.
using System;
using System.IO;
using AutoMapper;
using TelroTo.Business;
using TelroTo.Business.Diagnostics;
using TelroTo.Business.Helpers;
using TelroTo.Business.Interfaces;
using TelroTo.Business.Managers;
using TelroTo.Business.Model;
using TelroTo.Business.Repositories;
using TelroTo.Common;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Modules.DependencyResolver;
using TelroTo.Modules.EventHandlers;
using TelroTo.OnlineServiceProxy;
using Unity;

namespace TelroTo.Host
{
    public static class HostRegistration
    {
        public static HostParameters Register(UnityDependencyResolver resolver, string settingsPath, TextWriter log, LogSeverityLevel logLevel)
        {
            var settings = HostSettings.Load(settingsPath);
            Environment.SetEnvironmentVariable("WMI_DATA_FILE", settings.WmiDataFile);
            var container = resolver.Container;
            var cryptographyHelper = new CryptographyHelper(settings.CipherKey);
            var dataObfuscator = new DataObfuscator();
            var parameters = new HostParameters(settings, cryptographyHelper);
            var stores = new HostStores(settings);
            var computer = new ComputerManager(settings);

            container.RegisterInstance<ILogHelperFactory>(new LogHelperFactory(log, logLevel));
            container.RegisterInstance<IMappingHelper>(new MappingHelper(() => container.ResolveAll<Profile>()));
            container.RegisterInstance<IPublisher>(new Publisher());
            container.RegisterInstance<ICryptographyHelper>(cryptographyHelper);
            container.RegisterInstance<IDataObfuscator>(dataObfuscator);
            container.RegisterInstance<IUpdaterServiceParameters>(parameters);
            container.RegisterInstance<IMasterGusParameters>(parameters);
            container.RegisterInstance<IApplicationParameters>(parameters);
            container.RegisterInstance<IInternetCheckerSetting>(parameters);
            container.RegisterInstance<ISecurityCenterInfoManagerResolver>(new SecurityCenterInfoManagerResolver(parameters, dataObfuscator));
            container.RegisterInstance<IComputerManager>(computer);
            container.RegisterInstance<IProcessManager>(computer);
            container.RegisterInstance<INetworkServiceFactory>(new NetworkServiceFactory());
            container.RegisterInstance<IRegistryManager>(new RegistryManager(settings));
            container.RegisterInstance<IInstalledSoftwareManager>(stores);
            container.RegisterInstance<IGusTypeManager>(stores);
            container.RegisterInstance<IProductRepository>(stores);
            container.RegisterInstance<IPeerFinder>(stores);
            container.RegisterInstance<ISlaveManager>(stores);
            container.RegisterInstance<IClientCertificateManager>(stores);
            container.RegisterInstance<IServerCertificateManager>(stores);
            container.RegisterInstance<IScRestManager>(stores);
            container.RegisterInstance<IDiagnosticBusiness>(new DiagnosticBusiness());
            return parameters;
        }
    }
}
