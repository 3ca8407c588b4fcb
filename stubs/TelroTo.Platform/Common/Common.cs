// Stand-in for the maker's TelroTo.Common library: resources, constants, exceptions, password protection,
// extensions, diagnostics and machine models, as the module calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TelroTo.Common.Resources
{
    public static class CommonResources
    {
        public const string STE_LOG_FAILED_TO_RETRIEVE_WEB_SERVICE_TOKEN = "Failed to retrieve the web service token.";
        public const string STE_LOG_FAILED_TO_VERIFY_SC_INSTALLER_GUS_COMMUNICATOR_RUNNING = "Failed to verify whether the Security Center installer GUS communicator is running.";
        public const string STE_LOG_IS_SC_INSTALLER_GUS_COMMUNICATOR_RUNNING = "Security Center installer GUS communicator is {0}.";
        public const string STE_LOG_IS_SC_INSTALLER_RUNNING = "Security Center installer is {0}.";
        public const string STE_LOG_REFRESHING_TOKEN = "Resetting the web service token.";
        public const string STE_NOT_AVAILABLE = "N/A";
        public const string STE_RUNNING = "running";
        public const string STE_NOT_RUNNING = "not running";
        public const string STE_ONLINE_LOGGER_BEGIN_SUBMISSION = "Online logger: submitting the log entries.";
        public const string STE_ONLINE_LOGGER_COLLECTION_POLICY_OFF = "Online logger: the collection policy is Off, the log entries are cleared.";
        public const string STE_ONLINE_LOGGER_EXCEPTION = "Online logger: the submission failed.";
        public const string STE_ONLINE_LOGGER_FAILED_TO_ADD_ENTRY = "Online logger: failed to add a log entry.";
        public const string STE_ONLINE_LOGGER_LOGS_SENT = "Online logger: the log entries were sent.";
        public const string STE_ONLINE_LOGGER_NO_LOG_ENTRIES = "Online logger: no log entries to submit.";
        public const string STE_ONLINE_LOGGER_SUBMISSION_TRIES_INCREMENTED = "Online logger: submission tries = {0}.";
        public const string STE_ONLINE_LOGGER_SUBMISSION_TRIES_MAXIMUM_REACHED = "Online logger: maximum number of submission tries reached, the log entries are dropped.";
        public const string STE_ONLINE_LOGGER_UNEXPECTED_STATUS_CODE = "Online logger: unexpected status code.";
        public const string STE_PROXY_BAD_REQUEST_EXCEPTION = "Bad request: {0}";
        public const string STE_PROXY_DEFAULT_EXCEPTION_FORMAT = "The request failed with status {0}.";
        public const string STE_PROXY_FORBIDDEN_EXCEPTION = "Forbidden.";
        public const string STE_PROXY_INTERNAL_SERVER_ERROR_EXCEPTION_FORMAT = "Internal server error: {0}";
        public const string STE_PROXY_NOT_FOUND_EXCEPTION = "Not found.";
        public const string STE_PROXY_REQUEST_TIMEOUT_EXCEPTION = "The request timed out.";
        public const string STE_PROXY_SERVICE_UNAVAILABLE = "The service is unavailable.";
        public const string STE_PROXY_UNAUTHORIZED_EXCEPTION = "Unauthorized.";
        public const string STE_TIMEOUT_EXCEPTION = "The operation timed out.";
    }
}

namespace TelroTo.Common.Constants
{
    public static class GlobalConstants
    {
        public static int GetHttpsWebApiPort() => 443;

        public static string GetGusHashedDebugApiKey() => "10000:wxMv9Smc+JT47oaZmWX9hw==:7yw8e+nBsIcFLuKvj+QFq6CUVZc6L+9q1eBMGymeN3g=";
    }
}

namespace TelroTo.Common.Exceptions
{
    public class ValidationException : Exception
    {
        public ValidationException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }

    public class CertificateMismatchException : Exception
    {
        public CertificateMismatchException(string message) : base(message)
        {
        }

        public string ExpectedThumbprintSha256 { get; set; }
    }
}

namespace TelroTo.Common.Exceptions.Faults
{
    public class CustomFault
    {
        public CustomFault(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}

namespace TelroTo.Common.Exceptions.ProxyExceptions
{
    public class ServiceUnavailableException : Exception
    {
        public ServiceUnavailableException(string message, Faults.CustomFault fault) : base(message)
        {
        }
    }
}

namespace TelroTo.Common.Authentication
{
    public enum AuthenticationType
    {
        Gus = 1,
        SecurityCenter = 2
    }

    public enum RoleType
    {
        None,
        Administrator,
        SecurityCenterUser,
        Support,
        SecurityCenterInstaller,
        ScServerAdmin,
        ScServerCompactAdmin,
        Slave
    }

    public static class Protection
    {
        /// <summary>
        /// Checks a password against "iterations:salt:hash" (base64, PBKDF2-SHA1).
        /// </summary>
        public static bool ValidatePassword(string password, string hashedPassword)
        {
            var parts = hashedPassword?.Split(':');
            if (password == null || parts == null || parts.Length != 3)
            {
                return false;
            }
            var expected = Convert.FromBase64String(parts[2]);
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, Convert.FromBase64String(parts[1]), int.Parse(parts[0])))
            {
                return pbkdf2.GetBytes(expected.Length).SequenceEqual(expected);
            }
        }
    }
}

namespace TelroTo.Common.Extensions
{
    public static class Extensions
    {
        public static string GetCertificateThumbprintSha256(this X509Certificate2 certificate)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(certificate.RawData).Select(b => b.ToString("X2")));
            }
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static UriBuilder AppendPath(this UriBuilder builder, string path)
        {
            builder.Path = builder.Path.TrimEnd('/') + "/" + path.TrimStart('/');
            return builder;
        }

        public static Uri RelativeUri(this UriBuilder builder)
        {
            return new Uri(builder.Path + builder.Query, UriKind.Relative);
        }
    }
}

namespace TelroTo.Common.Diagnostics
{
    public enum DiagnosticType
    {
        None = 0,
        Success = 1,
        Error = 2,
        Warning = 3,
        Inconclusive = 4
    }

    public class DiagnosticEntry
    {
        public DiagnosticType Type { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        public string Context { get; set; }
        public string Details { get; set; }
        public DateTime Timestamp { get; set; }
    }
}

namespace TelroTo.Common.Models
{
    public class OemInformation
    {
        public string HardwareModel { get; set; }
        public string SoftwareRevision { get; set; }
        public string LantedorPartNumber { get; set; }
        public string LantedorSerialNumber { get; set; }
    }

    public class OperatingSystemBuildInfo
    {
        public string BuildNumber { get; set; }
        public string VersionNumber { get; set; }
        public string EditionId { get; set; }
        public string InstallationType { get; set; }
    }
}
