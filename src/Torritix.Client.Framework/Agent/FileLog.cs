using System;
using System.IO;
using System.Threading;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    /// Writes one line per entry into the agent's log file.
    /// </summary>
    internal sealed class FileLog : ILog
    {
        private readonly TextWriter _writer;
        private readonly string _source;

        /// <param name="writer">A synchronized writer shared by all loggers of the agent.</param>
        internal FileLog(TextWriter writer, string source)
        {
            _writer = writer;
            _source = source;
        }

        public void Trace(string message) => Write("TRACE", message, null);
        public void Trace(Exception exception, string message) => Write("TRACE", message, exception);
        public void Debug(string message) => Write("DEBUG", message, null);
        public void Info(string message) => Write("INFO", message, null);
        public void Warning(string message) => Write("WARN", message, null);
        public void Error(string message) => Write("ERROR", message, null);
        public void Error(Exception exception, string message) => Write("ERROR", message, exception);
        public void Error(string message, Exception exception) => Write("ERROR", message, exception);

        private void Write(string level, string message, Exception exception)
        {
            try
            {
                _writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Thread.CurrentThread.ManagedThreadId}] {level} {_source} - {message}{(exception == null ? "" : Environment.NewLine + exception)}");
            }
            catch (ObjectDisposedException)
            {
                // The agent has closed its log; late entries of plugin threads are dropped.
            }
        }
    }
}
