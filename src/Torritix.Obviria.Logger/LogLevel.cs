using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// A named severity; a higher value ranks above a lower one. The named levels carry log4net's
    /// values, so custom levels such as 38000 fall between them.
    /// </summary>
    public sealed class LogLevel
    {
        public static readonly LogLevel Debug = new LogLevel(log4net.Core.Level.Debug);
        public static readonly LogLevel Info = new LogLevel(log4net.Core.Level.Info);
        public static readonly LogLevel Warn = new LogLevel(log4net.Core.Level.Warn);
        public static readonly LogLevel Error = new LogLevel(log4net.Core.Level.Error);
        public static readonly LogLevel Fatal = new LogLevel(log4net.Core.Level.Fatal);

        internal log4net.Core.Level BaseLevel { get; }

        public LogLevel(Int32 value, String name) : this(new log4net.Core.Level(value, name)) { }

        internal LogLevel(log4net.Core.Level level)
        {
            BaseLevel = level;
        }

        public override String ToString()
        {
            return BaseLevel.Name;
        }
    }
}
