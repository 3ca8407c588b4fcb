/*
 * Sends inventory, machine, diagnostic, archiver and log reports to a reporting web API and asks
 * it which reports are due. The four Submit*Report methods share one path: they serialize the
 * model with a media type formatter, gzip the bytes in memory, post them with gzip headers and
 * return whether the status code was a success. Inventory, machine and archiver reports use a
 * formatter built from the configured collection policy, while diagnostic reports, the firmware
 * query and log entries use a plain JsonMediaTypeFormatter. Every public method calls Authenticate
 * before its request.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using TelroTo.Common;
using TelroTo.Common.Logging;
using TelroTo.Modules.Core.Proxies.OnlineServiceProxies;
using TelroTo.Modules.Core.Proxies.SystemReportProxy.Models;
using System.IO;
using System.IO.Compression;
using System.Net.Http.Headers;
using TelroTo.Business.Helpers;
using TelroTo.Common.Constants;
using Newtonsoft.Json;

namespace TelroTo.Modules.Core.Proxies.SystemReportProxy
{
    public class SystemReportProxy : OnlineServiceProxyBase, ISystemReportProxy
    {
        /// <summary>
        /// This is read on each submit, so a change to CollectionPolicy on this options object
        /// applies to the next report.
        /// </summary>
        private readonly SystemReportProxyOptions _systemReportProxyOptions;

        public SystemReportProxy(ILogHelperFactory logHelperFactory, SystemReportProxyOptions systemReportProxyOptions)
            : base(logHelperFactory, systemReportProxyOptions)
        {
            _systemReportProxyOptions = systemReportProxyOptions;
        }

        public bool SubmitInventoryReport(InventoryReport inventoryReport)
        {
            var webMethod = $"api/v1/Reports/InventoryReports/";
            var collectionPolicy = _systemReportProxyOptions.CollectionPolicy;

            // The formatter is built from flags derived from the configured policy, and
            // ObjectContent defers serialization until the content is read below.
            var content = new ObjectContent<InventoryReport>(inventoryReport, GetMediaTypeFormatter(GetCollectionPolicyFlags(collectionPolicy)));

            // This blocks the calling thread until serialization finishes, and a formatter
            // exception surfaces wrapped in an AggregateException.
            var bytes = content.ReadAsByteArrayAsync().Result;

            var output = new MemoryStream();
            // leaveOpen is true so that disposing the GZipStream writes the gzip footer without
            // closing output. The using must end before the rewind, or the stream would hold an
            // incomplete gzip body.
            using (var zipStream = new GZipStream(output, CompressionMode.Compress, true))
                zipStream.Write(bytes, 0, bytes.Length);
            // The rewind lets StreamContent send from the first compressed byte; left at the end
            // position, it would send an empty body.
            output.Position = 0;

            var streamContent = new StreamContent(output);
            streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            // Content-Encoding tells the server that the body is gzip-compressed, while
            // Content-Type still names the uncompressed JSON media type.
            streamContent.Headers.ContentEncoding.Add("gzip");

            Authenticate();
            var response = Post(webMethod, streamContent);
            var isSuccessful = response.IsSuccessStatusCode;
            // Only the status code is needed, so the response is disposed straight away, and a
            // non-success status returns false.
            response.Dispose();

            return isSuccessful;
        }

        /// <summary>
        /// Follows the same gzip-and-post path as SubmitInventoryReport, using the
        /// collection-policy formatter and the machine report route.
        /// </summary>
        public bool SubmitMachineReport(MachineReport machineReport)
        {
            var webMethod = $"api/v1/Reports/MachineReports/";
            var collectionPolicy = _systemReportProxyOptions.CollectionPolicy;

            var content = new ObjectContent<MachineReport>(machineReport, GetMediaTypeFormatter(GetCollectionPolicyFlags(collectionPolicy)));

            var bytes = content.ReadAsByteArrayAsync().Result;

            var output = new MemoryStream();
            using (var zipStream = new GZipStream(output, CompressionMode.Compress, true))
                zipStream.Write(bytes, 0, bytes.Length);
            output.Position = 0;

            var streamContent = new StreamContent(output);
            streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            streamContent.Headers.ContentEncoding.Add("gzip");

            Authenticate();
            var response = Post(webMethod, streamContent);
            var isSuccessful = response.IsSuccessStatusCode;
            response.Dispose();

            return isSuccessful;
        }

        /// <summary>
        /// Follows the same path as the other Submit methods but serializes with a default
        /// JsonMediaTypeFormatter, so the collection policy plays no part.
        /// </summary>
        public bool SubmitDiagnosticReport(DiagnosticReport diagnosticReport)
        {
            var webMethod = $"api/v1/Reports/DiagnosticReports/";

            var content = new ObjectContent<DiagnosticReport>(diagnosticReport, new JsonMediaTypeFormatter());

            var bytes = content.ReadAsByteArrayAsync().Result;

            var output = new MemoryStream();
            using (var zipStream = new GZipStream(output, CompressionMode.Compress, true))
                zipStream.Write(bytes, 0, bytes.Length);
            output.Position = 0;

            var streamContent = new StreamContent(output);
            streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            streamContent.Headers.ContentEncoding.Add("gzip");

            Authenticate();
            var response = Post(webMethod, streamContent);
            var isSuccessful = response.IsSuccessStatusCode;
            response.Dispose();

            return isSuccessful;
        }

        /// <summary>
        /// Follows the same gzip-and-post path as SubmitInventoryReport, using the
        /// collection-policy formatter, for archiver statistics.
        /// </summary>
        public bool SubmitArchiverStatsReport(ArchiverStatsReport archiverStatsReport)
        {
            var webMethod = $"api/v1/Reports/ArchiverStatsReports/";
            var collectionPolicy = _systemReportProxyOptions.CollectionPolicy;

            var content = new ObjectContent<ArchiverStatsReport>(archiverStatsReport, GetMediaTypeFormatter(GetCollectionPolicyFlags(collectionPolicy)));

            var bytes = content.ReadAsByteArrayAsync().Result;

            var output = new MemoryStream();
            using (var zipStream = new GZipStream(output, CompressionMode.Compress, true))
                zipStream.Write(bytes, 0, bytes.Length);
            output.Position = 0;

            var streamContent = new StreamContent(output);
            streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            streamContent.Headers.ContentEncoding.Add("gzip");

            Authenticate();
            var response = Post(webMethod, streamContent);
            var isSuccessful = response.IsSuccessStatusCode;
            response.Dispose();

            return isSuccessful;
        }

        /// <summary>
        /// Posts the firmware report without compression and reads the reply body as a
        /// RecommendedFirmwareReport; the status code is not checked before reading.
        /// </summary>
        public RecommendedFirmwareReport GetRecommendedFirmwareReport(FirmwareReport firmwareReport)
        {
            var webMethod = $"api/v1/Firmwares/FirmwareReports/";
            var content = new ObjectContent<FirmwareReport>(firmwareReport, new JsonMediaTypeFormatter());

            Authenticate();
            using (var response = Post(webMethod, content))
            {
                // The body is read to completion before the using block disposes the response.
                return response.Content.ReadAsAsync<RecommendedFirmwareReport>().Result;
            }
        }

        public bool IsInventoryReportNeeded(string systemIdHash)
        {
            // The hash is inserted into the path as given, so a systemIdHash of "abc" produces
            // api/v1/Reports/abc/IsInventoryReportNeeded.
            var webMethod = $"api/v1/Reports/{systemIdHash}/IsInventoryReportNeeded";
            Authenticate();
            return Get<bool>(webMethod);
        }

        public bool IsMachineReportNeeded(string windowsSidHash, string machineNameHash)
        {
            // Both hashes become path segments in order, with the Windows SID hash first and the
            // machine name hash second.
            var webMethod = $"api/v1/Reports/{windowsSidHash}/{machineNameHash}/IsMachineReportNeeded";
            Authenticate();
            return Get<bool>(webMethod);
        }

        public bool IsDiagnosticReportNeeded(string windowsSidHash, string machineNameHash)
        {
            var webMethod = $"api/v1/Reports/{windowsSidHash}/{machineNameHash}/IsDiagnosticReportNeeded";
            Authenticate();
            return Get<bool>(webMethod);
        }

        public bool IsArchiverStatsReportNeeded(string systemIdHash)
        {
            var webMethod = $"api/v1/Reports/{systemIdHash}/IsArchiverStatsReportNeeded";
            Authenticate();
            return Get<bool>(webMethod);
        }

        public bool IsUpdateRecommendedFirmwareNeeded(string systemIdHash)
        {
            var webMethod = $"api/v1/Firmwares/{systemIdHash}/IsUpdateRecommendedFirmwareNeeded";
            Authenticate();
            return Get<bool>(webMethod);
        }

        /// <summary>
        /// Log entries are posted as plain JSON without gzip, and the response is disposed once its
        /// success flag has been read.
        /// </summary>
        public bool SubmitLogEntries(IList<GusLog> logEntries)
        {
            var webMethod = $"api/v1/GusLog/Entries";
            var content = new ObjectContent<IList<GusLog>>(logEntries, new JsonMediaTypeFormatter());

            Authenticate();
            var response = Post(webMethod, content);
            var isSuccessful = response.IsSuccessStatusCode;
            response.Dispose();

            return isSuccessful;
        }

        public string GetApiVersion()
        {
            // Unlike the report routes, this route sits directly under api, with no v1 segment.
            var webMethod = $"api/version";

            Authenticate();
            return Get<string>(webMethod);
        }
    }
}
