using System;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Logging
{
    /// <summary>
    /// Logger of the data-platform parts. Every call returns the logger, so a detail can follow
    /// its message: <c>_log.Error("failed").Debug(e)</c>.
    /// </summary>
    public interface IDtpLog
    {
        IDtpLog Verbose(string message);
        IDtpLog Trace(string message);
        IDtpLog Debug(string message);
        IDtpLog Debug(Exception exception, string message = null);
        IDtpLog Info(string message);
        IDtpLog Warning(string message);
        IDtpLog Warning(Exception exception, string message);
        IDtpLog Error(string message);
        IDtpLog Error(Exception exception, string message);
        IDtpLog Fatal(string message);
    }

    /// <summary>
    /// Writes into the log of the agent that hosts the caller; without an agent (a library used on
    /// its own) into System.Diagnostics.Trace.
    /// </summary>
    public sealed class DtpLog : IDtpLog
    {
        private readonly string _logId;
        private readonly ILog _agentLog;

        private DtpLog(string logId, ILog agentLog)
        {
            _logId = logId;
            _agentLog = agentLog;
        }

        public static IDtpLog Create(string logId) => new DtpLog(logId, AgentInstance.Current?.CreateLogger(logId, typeof(DtpLog)));

        public IDtpLog Verbose(string message) => Write("VERBOSE", message, l => l.Trace(message));

        public IDtpLog Trace(string message) => Write("TRACE", message, l => l.Trace(message));

        public IDtpLog Debug(string message) => Write("DEBUG", message, l => l.Debug(message));

        public IDtpLog Debug(Exception exception, string message = null) => Debug(message == null ? exception.ToString() : message + ": " + exception);

        public IDtpLog Info(string message) => Write("INFO", message, l => l.Info(message));

        public IDtpLog Warning(string message) => Write("WARNING", message, l => l.Warning(message));

        public IDtpLog Warning(Exception exception, string message) => Warning(message + ": " + exception);

        public IDtpLog Error(string message) => Write("ERROR", message, l => l.Error(message));

        public IDtpLog Error(Exception exception, string message) => Write("ERROR", message + ": " + exception, l => l.Error(exception, message));

        public IDtpLog Fatal(string message) => Write("FATAL", message, l => l.Error("FATAL " + message));

        private IDtpLog Write(string level, string message, Action<ILog> toAgent)
        {
            if (_agentLog != null)
            {
                toAgent(_agentLog);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_logId}: {message}");
            }

            return this;
        }
    }
}
