using System;
using System.IO;

namespace Torritix.Obviria.Logger.Layout
{
    public abstract class LogLayout
    {
        internal abstract log4net.Layout.LayoutSkeleton BaseLayout { get; }

        internal LogLayout() { }

        internal void OnLoad()
        {
            BaseLayout.ActivateOptions();
        }

        /// <summary>
        /// Wraps a layout that an appender holds; null stays null.
        /// </summary>
        internal static LogLayout Create(log4net.Layout.LayoutSkeleton layoutSkeleton)
        {
            if (layoutSkeleton == null)
                return null;
            if (layoutSkeleton is log4net.Layout.SimpleLayout simpleLayout)
                return new SimpleLayout(simpleLayout);
            if (layoutSkeleton is PatternLayout.FormatLayout formatLayout)
                return new PatternLayout(formatLayout);
            throw new ArgumentOutOfRangeException("layoutSkeleton");
        }
    }

    /// <summary>
    /// "LEVEL - message" per line.
    /// </summary>
    public sealed class SimpleLayout : LogLayout
    {
        private readonly log4net.Layout.SimpleLayout _Layout;

        internal override log4net.Layout.LayoutSkeleton BaseLayout
        {
            get { return _Layout; }
        }

        public SimpleLayout() : this(new log4net.Layout.SimpleLayout()) { }

        internal SimpleLayout(log4net.Layout.SimpleLayout layout)
        {
            _Layout = layout;
        }
    }

    /// <summary>
    /// Each event becomes one line made by the given function.
    /// </summary>
    public sealed class PatternLayout : LogLayout
    {
        private readonly FormatLayout _Layout;

        internal override log4net.Layout.LayoutSkeleton BaseLayout
        {
            get { return _Layout; }
        }

        /// <summary>
        /// False when the pattern writes the event's exception itself, so the appender adds none.
        /// </summary>
        public bool IgnoresException
        {
            get { return _Layout.IgnoresException; }
            set { _Layout.IgnoresException = value; }
        }

        public PatternLayout(Func<LoggingEvent, String> pattern) : this(new FormatLayout(pattern)) { }

        internal PatternLayout(FormatLayout layout)
        {
            _Layout = layout;
        }

        internal sealed class FormatLayout : log4net.Layout.LayoutSkeleton
        {
            private readonly Func<LoggingEvent, String> _Pattern;

            internal FormatLayout(Func<LoggingEvent, String> pattern)
            {
                _Pattern = pattern ?? throw new ArgumentNullException(nameof(pattern));
            }

            public override void ActivateOptions() { }

            public override void Format(TextWriter writer, log4net.Core.LoggingEvent loggingEvent)
            {
                writer.WriteLine(_Pattern(new LoggingEvent(loggingEvent)));
            }
        }
    }
}
