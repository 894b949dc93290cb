using System;

namespace Torritix.Obviria.Logger
{
    public interface ILog
    {
        String Name { get; }
        void Debug(object message);
        void Debug(object message, Exception exception);
        void Info(object message);
        void Info(object message, Exception exception);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
    }

    /// <summary>
    /// Logs an event that the caller built itself, with its own level and properties.
    /// </summary>
    public interface ILogCustom
    {
        void Custom(LoggingEvent loggingEvent);
    }

    /// <summary>
    /// Writes through the log4net logger of the same name.
    /// </summary>
    internal sealed class Log : ILog, ILogCustom
    {
        private readonly log4net.ILog _Log;

        internal Log(log4net.ILog log)
        {
            _Log = log;
        }

        public String Name
        {
            get { return _Log.Logger.Name; }
        }

        public void Custom(LoggingEvent loggingEvent)
        {
            _Log.Logger.Log(loggingEvent.BaseEvent);
        }

        public void Debug(object message) { _Log.Debug(message); }
        public void Debug(object message, Exception exception) { _Log.Debug(message, exception); }
        public void Info(object message) { _Log.Info(message); }
        public void Info(object message, Exception exception) { _Log.Info(message, exception); }
        public void Warn(object message) { _Log.Warn(message); }
        public void Warn(object message, Exception exception) { _Log.Warn(message, exception); }
        public void Error(object message) { _Log.Error(message); }
        public void Error(object message, Exception exception) { _Log.Error(message, exception); }
        public void Fatal(object message) { _Log.Fatal(message); }
        public void Fatal(object message, Exception exception) { _Log.Fatal(message, exception); }
    }
}
