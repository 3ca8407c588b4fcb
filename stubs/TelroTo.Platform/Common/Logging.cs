// Stand-in for the maker's TelroTo.Common logging: a logger that writes to a text writer
// and hands the entries that go online (warnings and errors) to OnlineLogEntryAdded.
using System;
using System.IO;

namespace TelroTo.Common.Logging
{
    public interface ILogHelperFactory
    {
        ILoggerHelper CreateLoggerHelper(string name);
    }

    public interface ILoggerHelper : IDisposable
    {
        void TraceDebug(string format, params object[] args);
        void TraceInformation(string format, params object[] args);
        void TraceWarning(string format, params object[] args);
        void TraceError(string format, params object[] args);
        void TraceError(Exception exception, string format, params object[] args);
    }

    public class LogHelperFactory : ILogHelperFactory
    {
        private readonly TextWriter _writer;
        private readonly LogSeverityLevel _minimumLevel;

        public LogHelperFactory(TextWriter writer, LogSeverityLevel minimumLevel)
        {
            _writer = writer;
            _minimumLevel = minimumLevel;
        }

        public ILoggerHelper CreateLoggerHelper(string name)
        {
            return new LoggerHelper(name, _writer, _minimumLevel);
        }
    }

    public class LoggerHelper : ILoggerHelper
    {
        private readonly string _name;
        private readonly TextWriter _writer;
        private readonly LogSeverityLevel _minimumLevel;

        public LoggerHelper(string name, TextWriter writer, LogSeverityLevel minimumLevel)
        {
            _name = name;
            _writer = writer;
            _minimumLevel = minimumLevel;
        }

        public static event EventHandler<OnlineLogEntry> OnlineLogEntryAdded;

        public void TraceDebug(string format, params object[] args) => Trace(LogSeverityLevel.Debug, null, format, args);
        public void TraceInformation(string format, params object[] args) => Trace(LogSeverityLevel.Information, null, format, args);
        public void TraceWarning(string format, params object[] args) => Trace(LogSeverityLevel.Warning, null, format, args);
        public void TraceError(string format, params object[] args) => Trace(LogSeverityLevel.Error, null, format, args);
        public void TraceError(Exception exception, string format, params object[] args) => Trace(LogSeverityLevel.Error, exception, format, args);

        public void Dispose()
        {
        }

        private void Trace(LogSeverityLevel level, Exception exception, string format, object[] args)
        {
            var message = args == null || args.Length == 0 ? format : string.Format(format, args);
            if (level >= _minimumLevel)
            {
                lock (_writer)
                {
                    _writer.WriteLine($"{DateTime.UtcNow:O} {level} [{_name}] {message}{(exception == null ? "" : Environment.NewLine + exception)}");
                }
            }
            if (level >= LogSeverityLevel.Warning)
            {
                OnlineLogEntryAdded?.Invoke(this, new OnlineLogEntry
                {
                    ModuleId = Modules.Core,
                    Level = level,
                    Message = $"[{_name}] {message}",
                    InnerMessage = exception?.InnerException?.Message,
                    Exception = exception?.ToString()
                });
            }
        }
    }

    public class OnlineLogEntry
    {
        public Modules ModuleId { get; set; }
        public LogSeverityLevel Level { get; set; }
        public string Message { get; set; }
        public string InnerMessage { get; set; }
        public string Exception { get; set; }

        /// <summary>
        /// Only a public policy sends the whole exception; any other keeps its first line (type and message).
        /// </summary>
        public void ManageExceptionString(CollectionPolicy collectionPolicy)
        {
            if (collectionPolicy != CollectionPolicy.Public && Exception != null)
            {
                Exception = Exception.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)[0];
            }
        }
    }
}
