/*
 * Builds a fully loaded CoreModule for one test and tears it down afterwards. It wraps a Unity
 * container in the dependency resolver and registers the host with settings from
 * stubs/settings.json and a log written to an in-memory StringWriter. It applies the caller's
 * optional settings edit, then creates, initializes and loads the module. Dispose unloads and
 * disposes the module before disposing the container that still holds its registrations. The
 * repository root is found once per process by walking up from the test output directory.
 */
using System;
using System.IO;
using TelroTo.Common;
using TelroTo.Host;
using TelroTo.Modules.DependencyResolver;
using Unity;
using Xunit;

// The logger's online entries go through a static event: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelroTo.Modules.Core.Tests
{
    /// <summary>
    /// Loads CoreModule the way the host does: the Unity-backed resolver, the host's stand-ins, then Initialize and Load.
    /// </summary>
    public sealed class LoadedModule : IDisposable
    {
        public LoadedModule(Action<HostSettings> edit = null)
        {
            Resolver = new UnityDependencyResolver(new UnityContainer());
            Host = HostRegistration.Register(Resolver, SettingsPath, Log, LogSeverityLevel.Information);
            // The edit runs on the registered settings before the module is created, so Initialize
            // and Load already run under the changed values.
            edit?.Invoke(Host.Settings);
            Module = new CoreModule(Resolver.Resolve<Common.Logging.ILogHelperFactory>(), Resolver);
            Module.Initialize();
            Module.Load();
        }

        public static string Root { get; } = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        public static string SettingsPath => Path.Combine(Root, "stubs", "settings.json");
        public StringWriter Log { get; } = new StringWriter();
        public UnityDependencyResolver Resolver { get; }
        public HostParameters Host { get; }
        public CoreModule Module { get; }

        public T Resolve<T>() => Resolver.Resolve<T>();

        public void Dispose()
        {
            Module.Unload();
            Module.Dispose();
            Resolver.Container.Dispose();
        }

        private static string FindRoot(string directory)
        {
            // If no ancestor holds the solution file, GetDirectoryName returns null at the
            // filesystem root and Path.Combine then throws.
            while (!File.Exists(Path.Combine(directory, "TelroTo.Modules.Core.slnx")))
            {
                // TrimEnd is needed because BaseDirectory ends with a separator:
                // GetDirectoryName("/a/b/") gives "/a/b", while GetDirectoryName("/a/b") gives
                // "/a".
                directory = Path.GetDirectoryName(directory.TrimEnd(Path.DirectorySeparatorChar));
            }
            return directory;
        }
    }
}
