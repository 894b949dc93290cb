using Torritix.Obviria.Logger.Layout;
using System;
using BaseAppenders = log4net.Appender;

namespace Torritix.Obviria.Logger.Appender
{
    /// <summary>
    /// Abstract base class for every appender wrapper. Each subclass supplies its log4net appender
    /// through BaseAppender, and the filter list and layout are read and written on that appender.
    /// </summary>
    public abstract class LogAppender
    {
        private LogFilterList _FilterList;

        internal abstract log4net.Appender.AppenderSkeleton BaseAppender { get; }

        public LogFilterList FilterList
        {
            // Created on first access and cached, so every read shares one list tied to the same
            // log4net appender.
            get { return _FilterList ?? (_FilterList = new LogFilterList(BaseAppender)); }
        }

        public LogLayout Layout
        {
            get { return LogLayout.Create(BaseAppender.Layout as log4net.Layout.LayoutSkeleton); }
            set
            {
                // The log4net layout is attached before the wrapper's OnLoad runs.
                BaseAppender.Layout = value.BaseLayout;
                value.OnLoad();
            }
        }

        internal LogAppender() { }

        internal virtual void OnLoad()
        {
            // log4net applies configured properties only when ActivateOptions is called, so this
            // should run after the appender's properties are set.
            BaseAppender.ActivateOptions();
        }

        internal static LogAppender Create(log4net.Appender.AppenderSkeleton appenderSkeleton)
        {
            // A log4net RollingFileAppender derives from FileAppender, so it matches the second
            // check and comes back as a plain FileAppender wrapper. Any other appender type
            // throws.
            if (appenderSkeleton is log4net.Appender.DebugAppender debugAppender)
                return new DebugAppender(debugAppender);
            if (appenderSkeleton is BaseAppenders.FileAppender fileAppender)
                return new FileAppender(fileAppender);
            throw new ArgumentOutOfRangeException("appenderSkeleton");
        }
    }
}
