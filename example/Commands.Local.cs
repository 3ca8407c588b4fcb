// The jobs that need no server, each a command of the example.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using TelroTo.Common.Diagnostics;
using TelroTo.Modules.Core.Facades;
using TelroTo.Modules.Core.Models;
using TelroTo.Modules.Core.Services;

namespace TelroTo.Example
{
    public static partial class Program
    {
        /// <summary>
        /// Registers the commands that call local services. Each entry maps a command name to a
        /// function that takes the remaining argument queue and returns the object to print.
        /// Arguments are read with Dequeue only when the command runs, so a missing argument throws
        /// InvalidOperationException at that point, not here.
        /// </summary>
        private static void AddLocalCommands()
        {
            Commands["gus-type"] = _ => Resolve<IApplicationService>().GetGusType();
            // Gathers four separate queries from one resolved service into a single anonymous
            // object, so they print together.
            Commands["installed-software"] = _ =>
            {
                var service = Resolve<ILantedorSoftwareService>();
                return new
                {
                    Updatable = service.GetInstalledSoftwareVersions(),
                    Additional = service.GetAdditionalSoftwareVersions(),
                    SecurityCenterVersion = service.GetSecurityCenterVersion(),
                    SecurityCenterInstalledFeatures = service.SecurityCenterInstalledFeatures()
                };
            };
            Commands["machine-info"] = _ => Resolve<IMachineInformationService>().GetMachineInformation();
            Commands["hardware-info"] = _ => Resolve<IMachineInformationService>().GetMachineHardwareInformation();
            Commands["system-info"] = _ =>
            {
                var service = Resolve<ISystemInformationService>();
                return new { SystemId = service.GetSystemId(), CollectionPolicy = service.GetCollectionPolicy() };
            };

            // Each form of authentication prints the identity's claims, or null when it is refused.
            Commands["auth-certificate"] = args => Claims(Resolve<IAuthenticationService>().Authenticate(
                new ClientCertificateAuthenticationRequest { GusId = args.Dequeue(), Certificate = new X509Certificate2(args.Dequeue()) }));
            // The Authenticate overload is chosen by argument count: two strings here, one for
            // auth-sc-token and three for auth-debug. C# evaluates arguments left to right, so the
            // values are taken in command-line order.
            Commands["auth-password"] = args => Claims(Resolve<IAuthenticationService>().Authenticate(args.Dequeue(), args.Dequeue()));
            Commands["auth-sc-token"] = args => Claims(Resolve<IAuthenticationService>().Authenticate(args.Dequeue()));
            Commands["auth-debug"] = args => Claims(Resolve<IAuthenticationService>().Authenticate(args.Dequeue(), args.Dequeue(), args.Dequeue()));
            // Returns a fixed string because ResetOnlineAuthenticationToken returns nothing to
            // print.
            Commands["reset-online-token"] = _ =>
            {
                Resolve<IAuthenticationService>().ResetOnlineAuthenticationToken();
                return "reset";
            };

            // diagnostic-set TYPE CODE MESSAGE, diagnostics, diagnostics-by-type TYPE[,TYPE...]
            Commands["diagnostic-set"] = args =>
            {
                // Enum.Parse with ignoreCase true takes the type by name in any case, and it also
                // accepts a numeric string. An unknown name throws ArgumentException and a
                // non-integer code throws FormatException, both before SetDiagnostic, so nothing
                // is stored.
                var entry = new DiagnosticEntry
                {
                    Type = (DiagnosticType)Enum.Parse(typeof(DiagnosticType), args.Dequeue(), true),
                    Code = int.Parse(args.Dequeue()),
                    Message = args.Dequeue(),
                    Timestamp = DateTime.UtcNow
                };
                Resolve<IDiagnosticService>().SetDiagnostic(entry);
                return entry;
            };
            Commands["diagnostics"] = _ => Resolve<IDiagnosticService>().GetDiagnostics();
            // The argument is split on commas. For example, "error,warning" gives a list of two
            // types, each matched case-insensitively. An empty part, as in "error,", makes
            // Enum.Parse throw.
            Commands["diagnostics-by-type"] = args => Resolve<IDiagnosticService>().GetDiagnosticsByType(
                args.Dequeue().Split(',').Select(type => (DiagnosticType)Enum.Parse(typeof(DiagnosticType), type, true)).ToList());

            // The host's master GUS address changes; the janitor unpins the old master's certificate.
            Commands["pinned-certificates"] = _ => new Dictionary<string, string>(Host.Settings.PinnedServerCertificates);
            // Before is a copy taken ahead of the change. After is the live settings dictionary
            // read right after Update returns, so it shows whatever has changed by then.
            Commands["change-master"] = args =>
            {
                var address = args.Dequeue();
                var before = new Dictionary<string, string>(Host.Settings.PinnedServerCertificates);
                // The literal "none" clears the master address to null; any other text is stored
                // as given.
                Host.Update(settings => settings.UpdaterService.MasterGusAddress = address == "none" ? null : address);
                return new { Before = before, After = Host.Settings.PinnedServerCertificates };
            };

            Commands["installed-products"] = _ => Resolve<IUpdaterServiceFacade>().GetInstalledProducts();
        }

        /// <summary>
        /// Returns null for a refused authentication (a null identity). Otherwise it returns the
        /// authentication type and each claim as "name=value", where name is the part of the claim
        /// type after its last slash. For example, type "a/b/systemid" gives "systemid", and a type
        /// with no slash stays whole. The Select is lazy and runs when the result is printed.
        /// </summary>
        private static object Claims(ClaimsIdentity identity)
        {
            return identity == null ? null : new
            {
                identity.AuthenticationType,
                Claims = identity.Claims.Select(claim => $"{claim.Type.Split('/').Last()}={claim.Value}")
            };
        }
    }
}
