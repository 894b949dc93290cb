using System;
using Torritix.Obviria.Logger;

namespace Torritix.Optimizer.Environment.Extension
{
    /// <summary>
    /// The name of the chosen status, such as "Warning", is written as the Status field.
    /// </summary>
    public enum PerformanceFeedStatus
    {
        OK,
        Info,
        Warning,
        Pass,
        Action,
        Succeeded,
        Critical
    }

    /// <summary>
    /// Levels for performance feed events; Normal (38000) ranks above Diagnostic (35000).
    /// </summary>
    public static class PerformanceFeedLogLevel
    {
        /// <summary>
        /// Normal performance Feed event
        /// </summary>
        public static readonly LogLevel Normal = new LogLevel(38000, nameof(Normal));

        /// <summary>
        /// Diagnostic performance Feed event
        /// </summary>
        public static readonly LogLevel Diagnostic = new LogLevel(35000, nameof(Diagnostic));

    }

    public static class PerformanceFeedLogExtension
    {

        /// <summary>
        /// Record normal performance Feed event
        /// </summary>
        /// <param name="log">ILog instance that PerformanceFeedLogExtension apply to</param>
        /// <param name="status">Performance Feed status, including "OK", "Info", "Warning", "Critical"</param>
        /// <param name="categoryId">Performance Feed categoryId</param>
        /// <param name="category">Performance Feed category</param>
        /// <param name="messageId">Performance Feed messageId</param>
        /// <param name="message">Performance Feed message</param>
        /// <param name="data">Performance Feed data List, which is Optional</param>
        /// <param name="dataType">Performance Feed data type(format as DynamicDictionary), which is Optional</param>
        /// <param name="dataFormatter">Performance Feed data format(format as DynamicDictionary), which is Optional</param>
        public static void ActivityNormal(this ILog log, PerformanceFeedStatus status, string categoryId, string category, string messageId, string message, LogPropertyDictionary data = null, LogPropertyDictionary dataType = null, LogPropertyDictionary dataFormatter = null)
        {
            Activity(log, PerformanceFeedLogLevel.Normal, status, categoryId, category, messageId, message, data, dataType, dataFormatter);
        }

        /// <summary>
        /// Record diagnostic performance Feed event
        /// </summary>
        /// <param name="log">ILog instance that PerformanceFeedLogExtension apply to</param>
        /// <param name="status">Performance Feed status, including "OK", "Info", "Warning", "Critical"</param>
        /// <param name="categoryId">Performance Feed categoryId</param>
        /// <param name="category">Performance Feed category</param>
        /// <param name="messageId">Performance Feed messageId</param>
        /// <param name="message">Performance Feed message</param>
        /// <param name="data">Performance Feed data List, which is Optional</param>
        /// <param name="dataType">Performance Feed data type(format as DynamicDictionary), which is Optional</param>
        /// <param name="dataFormatter">Performance Feed data format(format as DynamicDictionary), which is Optional</param>
        public static void ActivityDiagnostic(this ILog log, PerformanceFeedStatus status, string categoryId, string category, string messageId, string message, LogPropertyDictionary data = null, LogPropertyDictionary dataType = null, LogPropertyDictionary dataFormatter = null)
        {
            Activity(log, PerformanceFeedLogLevel.Diagnostic, status, categoryId, category, messageId, message, data, dataType, dataFormatter);
        }

        private static void Activity(this ILog log, LogLevel logLevel, PerformanceFeedStatus status, string categoryId, string category, string messageId, string message, LogPropertyDictionary data = null, LogPropertyDictionary dataType = null, LogPropertyDictionary dataFormatter = null)
        {
            // The log must implement ILogCustom, or the cast throws InvalidCastException.
            var logCustom = (ILogCustom)log;
            LogPropertyDictionary myData = new LogPropertyDictionary(){
                { "Status", Enum.GetName(typeof(PerformanceFeedStatus),status) },
                { "Category", category },
                { "CategoryId", categoryId },
                { "MessageId", messageId }
            };
            // Type and formatter entries are merged into the caller's data dictionary itself, with
            // prefixes, and are dropped when data is null.
            if (null != dataType && null != data)
            {
                foreach (var kv in dataType)
                {
                    // A key like "unit" becomes "dataType_unit"; adding twice to the same data
                    // dictionary may fail on duplicate keys.
                    data.Add($"dataType_{kv.Key}", kv.Value);
                }
            }
            if (null != dataFormatter && null != data)
            {
                foreach (var kv in dataFormatter)
                {
                    data.Add($"dataFormatter_{kv.Key}", kv.Value);
                }
            }
            // The Data field is left out entirely when no data was given.
            if (null != data)
            {
                myData.Add("Data", data);
            }

            // The message is passed as the event message, not as a property in the dictionary.
            logCustom.Custom(new LoggingEvent(logLevel, message, null, log.Name, myData));
        }

    }
}
