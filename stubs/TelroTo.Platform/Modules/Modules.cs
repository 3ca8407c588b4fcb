// Stand-in for the maker's module framework (TelroTo.Modules): Module, Service, the publisher and the
// dependency resolver, which the updater service host implements over Unity with one instance a registration.
using System;
using System.Collections.Generic;
using TelroTo.Common.Logging;
using TelroTo.Modules.DependencyResolver;
using TelroTo.Modules.EventHandlers;
using Unity;
using Unity.Lifetime;

namespace TelroTo.Modules
{
    public enum ServiceState
    {
        Initialized,
        Loaded,
        Unloaded
    }

    public interface IService
    {
        string Name { get; }
        ServiceState State { get; }
        void Initialize();
        void Load();
        void Unload();
    }

    public abstract class Service : IService, IDisposable
    {
        private readonly IPublisher _publisher;

        protected Service(ILogHelperFactory logHelperFactory, IPublisher publisher)
        {
            Logger = logHelperFactory.CreateLoggerHelper(Name);
            _publisher = publisher;
            _publisher.MessageReceived += OnMessageReceived;
        }

        public abstract string Name { get; }
        public ServiceState State { get; private set; }
        protected ILoggerHelper Logger { get; }

        public void Initialize()
        {
            OnInitialize();
            State = ServiceState.Initialized;
        }

        public void Load()
        {
            OnLoad();
            State = ServiceState.Loaded;
        }

        public void Unload()
        {
            OnUnload();
            State = ServiceState.Unloaded;
        }

        public abstract void OnMessageReceived(object sender, MessageEventArgs args);

        public void Dispose()
        {
            _publisher.MessageReceived -= OnMessageReceived;
            Dispose(true);
        }

        protected abstract void OnInitialize();
        protected abstract void OnLoad();
        protected abstract void OnUnload();
        protected abstract void Dispose(bool disposing);
    }

    public abstract class Module : IDisposable
    {
        private readonly List<Type> _serviceTypes = new List<Type>();

        protected Module(ILogHelperFactory logHelperFactory, IDependencyResolver dependencyResolver)
        {
            Logger = logHelperFactory.CreateLoggerHelper(GetType().Name);
            DependencyResolver = dependencyResolver;
        }

        public abstract string Name { get; }
        public List<IService> Services { get; } = new List<IService>();
        protected ILoggerHelper Logger { get; }
        protected IDependencyResolver DependencyResolver { get; }

        public void Initialize()
        {
            OnInitialize();
        }

        /// <summary>
        /// Loads the module, then creates, initializes and loads each service given to <see cref="RegisterService"/>.
        /// </summary>
        public void Load()
        {
            OnLoad();
            foreach (var serviceType in _serviceTypes)
            {
                var service = (IService)DependencyResolver.Resolve(serviceType);
                service.Initialize();
                service.Load();
                Services.Add(service);
                Logger.TraceInformation($"{Name}: service {service.Name} loaded.");
            }
        }

        public void Unload()
        {
            Services.ForEach(service => service.Unload());
            OnUnload();
        }

        public void Dispose()
        {
            Services.ForEach(service => (service as IDisposable)?.Dispose());
            Dispose(true);
        }

        protected void RegisterService(Type serviceType)
        {
            _serviceTypes.Add(serviceType);
        }

        protected abstract void OnInitialize();
        protected abstract void OnLoad();
        protected abstract void OnUnload();
        protected abstract void Dispose(bool disposing);
    }
}

namespace TelroTo.Modules.EventHandlers
{
    public class MessageEventArgs : EventArgs
    {
        public object Message { get; set; }
    }

    public interface IPublisher
    {
        event EventHandler<MessageEventArgs> MessageReceived;
    }

    public class Publisher : IPublisher
    {
        public event EventHandler<MessageEventArgs> MessageReceived;
    }
}

namespace TelroTo.Modules.DependencyResolver
{
    public interface IDependencyResolver
    {
        void RegisterType<TFrom, TTo>() where TTo : TFrom;
        void RegisterType<TFrom, TTo>(string name) where TTo : TFrom;
        void RegisterType<TFrom, TTo>(Func<IDependencyResolver, TFrom> factory) where TTo : TFrom;
        T Resolve<T>();
        object Resolve(Type type);
    }

    public class UnityDependencyResolver : IDependencyResolver
    {
        public UnityDependencyResolver(IUnityContainer container)
        {
            Container = container;
        }

        public IUnityContainer Container { get; }

        public void RegisterType<TFrom, TTo>() where TTo : TFrom
        {
            Container.RegisterType<TFrom, TTo>(new ContainerControlledLifetimeManager());
        }

        public void RegisterType<TFrom, TTo>(string name) where TTo : TFrom
        {
            Container.RegisterType<TFrom, TTo>(name, new ContainerControlledLifetimeManager());
        }

        public void RegisterType<TFrom, TTo>(Func<IDependencyResolver, TFrom> factory) where TTo : TFrom
        {
            Container.RegisterFactory<TFrom>(_ => factory(this), new ContainerControlledLifetimeManager());
        }

        public T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        public object Resolve(Type type)
        {
            return Container.Resolve(type);
        }
    }
}
