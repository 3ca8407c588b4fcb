// The host's part, in short: creates the Unity-backed resolver, registers the host's stand-ins (stubs/TelroTo.Platform/Host),
// creates CoreModule, initializes and loads it, then runs the commands named on the command line, in order, in the same
// loaded module, printing each result as JSON. Settings: stubs/settings.json, or the file named by TELROTO_SETTINGS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TelroTo.Common;
using TelroTo.Common.Logging;
using TelroTo.Host;
using TelroTo.Modules.Core;
using TelroTo.Modules.DependencyResolver;
using Unity;

namespace TelroTo.Example
{
    public static partial class Program
    {
        /// <summary>
        /// Command names match case-insensitively. Each handler gets the shared argument queue and
        /// dequeues its own arguments, so whatever it leaves at the front is read as the next
        /// command name.
        /// </summary>
        private static readonly Dictionary<string, Func<Queue<string>, object>> Commands =
            new Dictionary<string, Func<Queue<string>, object>>(StringComparer.OrdinalIgnoreCase);

        private static UnityDependencyResolver Resolver { get; set; }
        private static HostParameters Host { get; set; }

        public static int Main(string[] args)
        {
            // When the environment variable is set, it wins; otherwise the relative path is
            // resolved against the current directory.
            var settingsPath = Environment.GetEnvironmentVariable("TELROTO_SETTINGS") ?? Path.Combine("stubs", "settings.json");
            Resolver = new UnityDependencyResolver(new UnityContainer());
            Host = HostRegistration.Register(Resolver, settingsPath, Console.Error, LogSeverityLevel.Warning);
            var module = new CoreModule(Resolver.Resolve<ILogHelperFactory>(), Resolver);
            module.Initialize();
            module.Load();

            AddLocalCommands();
            AddOnlineCommands();
            AddSecurityCenterCommands();

            var arguments = new Queue<string>(args);
            // With no arguments, the known command names go to standard error and the exit code is
            // 2, the same code as for an unknown name.
            if (arguments.Count == 0)
            {
                Console.Error.WriteLine("Commands: " + string.Join(", ", Commands.Keys));
                return 2;
            }
            var exitCode = 0;
            while (arguments.Count > 0)
            {
                var name = arguments.Dequeue();
                if (!Commands.TryGetValue(name, out var command))
                {
                    // An unknown name returns 2 at once: the later commands do not run, the module
                    // is not unloaded, and a 1 from an earlier failure is replaced.
                    Console.Error.WriteLine($"Unknown command '{name}'. Commands: " + string.Join(", ", Commands.Keys));
                    return 2;
                }
                try
                {
                    Print(name, command(arguments));
                }
                catch (Exception exception)
                {
                    // A failed task surfaces as an AggregateException; flattening it and taking
                    // the first inner exception reports the underlying type, so a wrapped
                    // IOException prints as IOException, not AggregateException.
                    var error = exception is AggregateException aggregate ? aggregate.Flatten().InnerExceptions.First() : exception;
                    Print(name, new { Error = error.GetType().Name, error.Message });
                    // A failure sets exit code 1 but does not stop the loop, so later commands
                    // still run.
                    exitCode = 1;
                }
            }
            module.Unload();
            module.Dispose();
            return exitCode;
        }

        private static T Resolve<T>() => Resolver.Resolve<T>();

        private static void Print(string name, object result)
        {
            Console.WriteLine($"{name}: {JsonConvert.SerializeObject(result, Formatting.Indented, new StringEnumConverter(), new VersionConverter())}");
        }

        static partial void AddOnlineCommands();

        static partial void AddSecurityCenterCommands();
    }
}
