/*
 * Wraps a log4net DebugAppender; the public constructor makes a new one, and the internal one
 * adopts an existing instance for LogAppender.Create.
 */
namespace Torritix.Obviria.Logger.Appender
{
    public sealed class DebugAppender : LogAppender
    {
        private readonly log4net.Appender.DebugAppender _Appender;

        internal override log4net.Appender.AppenderSkeleton BaseAppender
        {
            get { return _Appender; }
        }

        public DebugAppender() : this(new log4net.Appender.DebugAppender()) { }

        internal DebugAppender(log4net.Appender.DebugAppender appender)
        {
            _Appender = appender;
        }
    }
}
