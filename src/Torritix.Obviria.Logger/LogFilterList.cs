using System.Collections;
using System.Collections.Generic;
using Torritix.Obviria.Logger.Filter;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// The filters of one appender, in the order they were added; each added filter goes into the
    /// appender's chain at once.
    /// </summary>
    public sealed class LogFilterList : IEnumerable<LogFilter>
    {
        private readonly log4net.Appender.AppenderSkeleton _Appender;
        private readonly List<LogFilter> _Filters = new List<LogFilter>();

        internal LogFilterList(log4net.Appender.AppenderSkeleton appender)
        {
            _Appender = appender;
        }

        public void Add(LogFilter filter)
        {
            _Appender.AddFilter(filter.BaseFilter);
            _Filters.Add(filter);
        }

        public IEnumerator<LogFilter> GetEnumerator()
        {
            return _Filters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
