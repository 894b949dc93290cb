namespace Torritix.Obviria.Logger.Filter
{
    public abstract class LogFilter
    {
        internal abstract log4net.Filter.IFilter BaseFilter { get; }

        internal LogFilter() { }
    }

    /// <summary>
    /// Accepts events of exactly one level; other events pass on to the next filter.
    /// </summary>
    public sealed class LevelMatchFilter : LogFilter
    {
        private readonly log4net.Filter.LevelMatchFilter _Filter = new log4net.Filter.LevelMatchFilter();

        internal override log4net.Filter.IFilter BaseFilter
        {
            get { return _Filter; }
        }

        public LogLevel LogLevelToMatch
        {
            get { return new LogLevel(_Filter.LevelToMatch); }
            set { _Filter.LevelToMatch = value.BaseLevel; }
        }
    }

    /// <summary>
    /// Drops events outside the range from LogLevelMin to LogLevelMax, both included.
    /// </summary>
    public sealed class LevelRangeFilter : LogFilter
    {
        private readonly log4net.Filter.LevelRangeFilter _Filter = new log4net.Filter.LevelRangeFilter();

        internal override log4net.Filter.IFilter BaseFilter
        {
            get { return _Filter; }
        }

        public LogLevel LogLevelMin
        {
            get { return new LogLevel(_Filter.LevelMin); }
            set { _Filter.LevelMin = value.BaseLevel; }
        }

        public LogLevel LogLevelMax
        {
            get { return new LogLevel(_Filter.LevelMax); }
            set { _Filter.LevelMax = value.BaseLevel; }
        }
    }
}
