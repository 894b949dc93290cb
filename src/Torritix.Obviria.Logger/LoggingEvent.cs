using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// What a layout sees of one logged event.
    /// </summary>
    public sealed class LoggingEvent
    {
        private readonly log4net.Core.LoggingEvent _Event;

        internal log4net.Core.LoggingEvent BaseEvent
        {
            get { return _Event; }
        }

        /// <summary>
        /// An event of the named logger that carries the given properties beside its message.
        /// </summary>
        public LoggingEvent(LogLevel level, String message, System.Exception exception, String loggerName, LogPropertyDictionary properties)
        {
            _Event = new log4net.Core.LoggingEvent(typeof(LoggingEvent), null, loggerName, level.BaseLevel, message, exception);
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    _Event.Properties[property.Key] = property.Value;
                }
            }
        }

        internal LoggingEvent(log4net.Core.LoggingEvent loggingEvent)
        {
            _Event = loggingEvent;
        }

        public DateTime Timestamp
        {
            get { return _Event.TimeStamp; }
        }

        public LogLevel Level
        {
            get { return new LogLevel(_Event.Level); }
        }

        public String LoggerName
        {
            get { return _Event.LoggerName; }
        }

        public String Message
        {
            get { return _Event.RenderedMessage; }
        }

        /// <summary>
        /// The exception's text, or empty when the event has none.
        /// </summary>
        public String Exception
        {
            get { return _Event.GetExceptionString(); }
        }
    }
}
