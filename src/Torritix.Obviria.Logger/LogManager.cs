using System;
using System.Linq;
using System.Reflection;
using Torritix.Obviria.Logger.Appender;

namespace Torritix.Obviria.Logger
{
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new Log(log4net.LogManager.GetLogger(type));
        }

        /// <summary>
        /// Activates each appender's options and sends the events of the assembly's logger
        /// repository to all of them.
        /// </summary>
        public static void Configure(Assembly assembly, params LogAppender[] appenders)
        {
            foreach (LogAppender appender in appenders)
            {
                appender.OnLoad();
            }

            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(assembly),
                appenders.Select(appender => (log4net.Appender.IAppender)appender.BaseAppender).ToArray());
        }

        public static void ResetConfiguration(Assembly assembly)
        {
            log4net.LogManager.ResetConfiguration(assembly);
        }
    }
}
