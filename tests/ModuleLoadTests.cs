/*
 * Loads CoreModule once and checks three things: it registers exactly 24 types from its own
 * assembly, each of them resolves, and it ends with eight services in the Loaded state, the first
 * being the application service.
 */
using System.Linq;
using System.Reflection;
using TelroTo.Modules.DependencyResolver;
using Xunit;

namespace TelroTo.Modules.Core.Tests
{
    public class ModuleLoadTests
    {
        [Fact]
        public void LoadedModuleResolvesEveryRegisteredTypeAndLoadsItsEightServices()
        {
            using (var loaded = new LoadedModule())
            {
                // Only registrations whose interface or implementation lives in CoreModule's
                // assembly are kept, so those added by the host and by Unity itself are left out
                // of the count of 24.
                var registered = loaded.Resolver.Container.Registrations
                    .Where(registration => registration.RegisteredType.Assembly == typeof(CoreModule).Assembly
                        || registration.MappedToType.Assembly == typeof(CoreModule).Assembly)
                    .ToList();
                Assert.Equal(24, registered.Count);
                foreach (var registration in registered)
                {
                    Assert.NotNull(loaded.Resolver.Container.Resolve(registration.RegisteredType, registration.Name));
                }

                Assert.Equal(8, loaded.Module.Services.Count);
                Assert.All(loaded.Module.Services, service => Assert.Equal(ServiceState.Loaded, service.State));
                // Assert.Same requires the resolved IApplicationService to be the very object at
                // Services[0], not merely an equal one.
                Assert.Same(loaded.Resolve<Services.IApplicationService>(), loaded.Module.Services[0]);
            }
        }
    }
}
