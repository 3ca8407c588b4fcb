// The jobs that talk to the online services, each a command of the example; the stand-in servers
// (stubs/start-servers.sh) answer them. Input files: example/data/. A hash argument "this" means this machine's hash,
// as the online token was requested with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json;
using TelroTo.Common;
using TelroTo.Common.Helpers;
using TelroTo.Common.Logging;
using TelroTo.Modules.Core.Business;
using TelroTo.Modules.Core.Factories;
using TelroTo.Modules.Core.Proxies.GusWebServiceProxy.Models;
using TelroTo.Modules.Core.Proxies.OnlineServiceProxies;
using TelroTo.Modules.Core.Proxies.Services;
using TelroTo.Modules.Core.Proxies.SystemReportProxy.Models;
using TelroTo.Modules.Core.Services;

namespace TelroTo.Example
{
    public static partial class Program
    {
        /// <summary>
        /// Registers the commands that go through the online services. Several of them change host
        /// settings with Host.Update and then read Host.Settings back. Report commands ask the
        /// factory for the report service on every call through Reports().
        /// </summary>
        static partial void AddOnlineCommands()
        {
            // The online token (reset it with reset-online-token); set-system-id ID|none changes the host's system id.
            Commands["online-token"] = _ =>
            {
                // A null token prints null. Otherwise claims are looked up by exact type name, so
                // a missing systemid or validationkey claim prints null rather than failing.
                var token = Resolve<IAuthenticationProvider>().GetToken();
                return token == null ? null : new
                {
                    SystemId = token.RawToken.Claims.FirstOrDefault(claim => claim.Type == "systemid")?.Value,
                    ValidationKey = token.RawToken.Claims.FirstOrDefault(claim => claim.Type == "validationkey")?.Value,
                    token.IsAnonymous,
                    ValidTo = token.RawToken.ValidTo,
                    token.IsExpired,
                    TokenId = token.RawToken.Id,
                    token.RefreshToken
                };
            };
            Commands["set-system-id"] = args =>
            {
                var systemId = args.Dequeue();
                // "none" stores null as the system id. The value returned is read back from
                // Host.Settings after the update.
                Host.Update(settings => settings.SecurityCenter.SystemId = systemId == "none" ? null : systemId);
                return Host.Settings.SecurityCenter.SystemId;
            };
            Commands["wait"] = args =>
            {
                // Fractional seconds are accepted; for example, "0.5" sleeps 500 ms. double.Parse
                // uses the current culture, so the decimal separator follows it.
                var seconds = double.Parse(args.Dequeue());
                Thread.Sleep(TimeSpan.FromSeconds(seconds));
                return seconds;
            };

            // set-policy Off|Private|Anonymous|Public, then submit-* FILE, is-*-needed HASH..., firmware-recommendations FILE.
            Commands["set-policy"] = args =>
            {
                // The policy is parsed case-insensitively, saved to the host settings and echoed
                // back. Submitted() reads the setting again, so each submit result shows the
                // policy it ran under.
                var policy = (CollectionPolicy)Enum.Parse(typeof(CollectionPolicy), args.Dequeue(), true);
                Host.Update(settings => settings.SecurityCenter.CollectionPolicy = policy);
                return policy;
            };
            // Each submit command reads the next argument as a file path, deserializes its JSON
            // into the report model and prints whether the service accepted it.
            Commands["submit-inventory"] = args => Submitted(Reports().SubmitInventoryReport(Read<InventoryReport>(args)));
            Commands["submit-machine"] = args => Submitted(Reports().SubmitMachineReport(Read<MachineReport>(args)));
            Commands["submit-diagnostic"] = args => Submitted(Reports().SubmitDiagnosticReport(Read<DiagnosticReport>(args)));
            Commands["submit-archiver-stats"] = args => Submitted(Reports().SubmitArchiverStatsReport(Read<ArchiverStatsReport>(args)));
            // Hash arguments are consumed in parameter order. For example, is-machine-needed takes
            // the Windows SID hash first and then the machine name hash, because C# evaluates
            // arguments left to right.
            Commands["is-inventory-needed"] = args => Reports().IsInventoryReportNeeded(SystemIdHash(args));
            Commands["is-machine-needed"] = args => Reports().IsMachineReportNeeded(WindowsSidHash(args), MachineNameHash(args));
            Commands["is-diagnostic-needed"] = args => Reports().IsDiagnosticReportNeeded(WindowsSidHash(args), MachineNameHash(args));
            Commands["is-archiver-stats-needed"] = args => Reports().IsArchiverStatsReportNeeded(SystemIdHash(args));
            Commands["is-firmware-update-needed"] = args => Reports().IsUpdateRecommendedFirmwareNeeded(SystemIdHash(args));
            Commands["firmware-recommendations"] = args => Reports().GetRecommendedFirmwareReport(Read<FirmwareReport>(args));
            Commands["api-version"] = _ => Reports().GetApiVersion();

            // log-warning TEXT adds an entry to the online log (as any warning of the module does); submit-online-log sends it.
            Commands["log-warning"] = args =>
            {
                var text = args.Dequeue();
                // The logger is disposed right after the warning. The counts returned by
                // OnlineLog() show whether the warning reached the online log store.
                using (var logger = Resolve<ILogHelperFactory>().CreateLoggerHelper("Example"))
                    logger.TraceWarning("{0}", text);
                return OnlineLog();
            };
            Commands["submit-online-log"] = _ =>
            {
                // Counts taken before and after SubmitLogs let the output show what the submission
                // changed in the entries and tries counts.
                var before = OnlineLog();
                Resolve<IOnlineLoggerService>().SubmitLogs();
                return new { Before = before, After = OnlineLog() };
            };

            // upload-file PRODUCT-ID FILE
            Commands["upload-file"] = args =>
            {
                // Guid.Parse throws on a malformed product id before any file is opened.
                var productId = Guid.Parse(args.Dequeue());
                var path = args.Dequeue();
                var obfuscator = Resolve<IDataObfuscator>();
                var systemId = Host.Settings.SecurityCenter.SystemId;
                // The file's SHA-256 is written as lowercase hex, two characters per byte; for
                // example, bytes 0x0A 0xFF give "0aff". This digest is sent in the upload request.
                string digest;
                using (var sha = SHA256.Create())
                using (var file = File.OpenRead(path))
                    digest = string.Concat(sha.ComputeHash(file).Select(b => b.ToString("x2")));

                var service = Resolve<IGusWebServiceFactory>().GetGusWebService();
                // ProductVersion is null when no configured product has this id or its Version is
                // null. The three hashes come from the same helper that Hash() uses for "this".
                // .Result blocks until the request completes.
                var upload = service.RequestUpload(new FileUploadRequest
                {
                    ProductId = productId,
                    ProductVersion = Host.Settings.LantedorProducts.FirstOrDefault(product => product.Id == productId)?.Version?.ToString(),
                    FileName = Path.GetFileName(path),
                    FileType = Path.GetExtension(path).TrimStart('.'),
                    FileSize = new FileInfo(path).Length,
                    Digest = digest,
                    SystemId = systemId,
                    SystemIdHash = obfuscator.ObfuscateString(systemId),
                    MachineNameHash = obfuscator.ObfuscateString(Environment.MachineName),
                    WindowsSidHash = obfuscator.ObfuscateString(Host.Settings.Machine.WindowsSid)
                }).Result;
                // The file is opened a second time because the first stream was consumed by the
                // digest and then disposed. upload.Url is the address SubmitFile sends the body
                // to.
                using (var file = File.OpenRead(path))
                    return new { Upload = upload, Result = service.SubmitFile(upload.Url.ToString(), file).Result, Size = new FileInfo(path).Length };
            };
        }

        private static ISystemReportService Reports() => Resolve<ISystemReportServiceFactory>().GetSystemReportService();

        /// <summary>
        /// Reads the next argument as a file path and deserializes the whole text with Json.NET. A
        /// missing file throws, and a file holding JSON null gives the default value of T.
        /// </summary>
        private static T Read<T>(Queue<string> args) => JsonConvert.DeserializeObject<T>(File.ReadAllText(args.Dequeue()));

        /// <summary>
        /// Pairs the submit result with the collection policy as it stands when the result is
        /// built.
        /// </summary>
        private static object Submitted(bool submitted) => new { Submitted = submitted, Host.Settings.SecurityCenter.CollectionPolicy };

        private static object OnlineLog()
        {
            // Casts the resolved interface to the concrete OnlineLoggerBusiness to reach its count
            // methods. The cast throws InvalidCastException if the container returns a different
            // implementation.
            var business = (OnlineLoggerBusiness)Resolve<IOnlineLoggerBusiness>();
            return new { Entries = business.GetOnlineLogEntriesCount(), Tries = business.GetSubmissionTriesCount() };
        }

        /// <summary>
        /// Takes the next argument. The literal "this" is replaced by the hash of thisValue;
        /// anything else is passed through as an already computed hash. For example,
        /// "is-inventory-needed this" hashes Host.Settings.SecurityCenter.SystemId.
        /// </summary>
        private static string Hash(Queue<string> args, string thisValue)
        {
            var hash = args.Dequeue();
            return hash == "this" ? Resolve<IDataObfuscator>().ObfuscateString(thisValue) : hash;
        }

        private static string SystemIdHash(Queue<string> args) => Hash(args, Host.Settings.SecurityCenter.SystemId);

        private static string WindowsSidHash(Queue<string> args) => Hash(args, Host.Settings.Machine.WindowsSid);

        private static string MachineNameHash(Queue<string> args) => Hash(args, Environment.MachineName);
    }
}
