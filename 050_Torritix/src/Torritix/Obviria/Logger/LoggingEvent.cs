using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// What a layout sees of one logged event.
    /// </summary>
    public sealed class LoggingEvent
    {
        private readonly log4net.Core.LoggingEvent _Event;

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
