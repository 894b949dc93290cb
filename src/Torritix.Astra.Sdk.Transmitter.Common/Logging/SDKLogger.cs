/*
 * Sets up one process-wide Serilog file logger for the SDK and decides what reaches it.
 * ConfigureLogger must run before anything is written: it acts only once, fills in a default
 * SDKLogConfiguration, corrects bad limits and opens a rolling, shared file under
 * FolderPath\Astra.Transmission. The chosen SDKLogLevel sets two static flags that Info and Error
 * check before writing. Debug calls reach the logger but fall below its Information minimum level,
 * so they are dropped.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Helper;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.IO;

namespace Torritix.Astra.Sdk.Transmitter.Common.Logging
{
    public static class SDKLogger
    {
        /// <summary>
        /// Set only by ConfigureLogger; both stay false until it runs and when the level is
        /// Disable.
        /// </summary>
        private static bool _canLogInfo = false;
        private static bool _canLogError = false;
        public const string CORRELATIONID_KEY = "CorrelationId";
        internal const string TIMESTAMP_KEY = "TimeStamp";
        internal const string EXCEPTION_KEY = "Exception";
        internal const string MESSAGE_KEY = "Message";
        public const string EVENT_SENT_TYPE_KEY = "SentType";
        public const string COLLECTION_POLICY_ACTION_KEY = "CollectionPolicyAction";
        public const string POLICY_ID_KEY = "PolicyDocumentKey";

        public const string ASTRA_TRANSMISSION_LOG_FOLDER = "Astra.Transmission";
        private static Logger _sdkLogger;
        /// <summary>
        /// A null configuration is ignored, and once a logger exists every later call returns at
        /// once, even with different settings. Corrections are written back into the caller's
        /// configuration object.
        /// </summary>
        public static void ConfigureLogger(ClientConfiguration configuration)
        {
            // Skip reinitializing loggers
            if (configuration == null || _sdkLogger != null)
            {
                return;
            }
            // provide default config in the case where the device doesn't supply a config
            if (configuration.SDKLogConfig == null)
            {
                configuration.SDKLogConfig = new SDKLogConfiguration();
            }
            // Minimum of 500Kb for log files.
            if (configuration.SDKLogConfig.LogLevel != SDKLogLevel.Disable)
            {
                // Sizes under 512,000 bytes (500 KB) are reset to the 4 MB default rather than
                // raised to the minimum, so 300,000 becomes 4,194,304.
                if (configuration.SDKLogConfig.FileSizeLimitInBytes < 1024 * 500)
                {
                    configuration.SDKLogConfig.FileSizeLimitInBytes = SDKLogConfiguration.DEFAULT_FILE_SIZE_LIMIT;
                }
                // Zero or negative counts fall back to four retained files.
                if (configuration.SDKLogConfig.RetainedFileCountLimit < 1)
                    configuration.SDKLogConfig.RetainedFileCountLimit = SDKLogConfiguration.DEFAULT_RETAIN_FILE_COUNT_LIMIT;

                // On Windows this is \Astra.Transmission, so a FolderPath of
                // C:\Data\Astra.Transmission is cut back to C:\Data and the folder is not nested
                // twice.
                string logFolderName = Path.Combine(@"\", ASTRA_TRANSMISSION_LOG_FOLDER);
                if (configuration.FolderPath != null && configuration.FolderPath.EndsWith(logFolderName))
                {
                    configuration.FolderPath = configuration.FolderPath.Replace(logFolderName, string.Empty);
                }

                SecureFileHelper.CreateSecureDirectory(configuration.FolderPath, ASTRA_TRANSMISSION_LOG_FOLDER);

                // For FolderPath C:\Data the file is C:\Data\Astra.Transmission\<SdkType>.log.
                // Serilog adds numbered suffixes to files it rolls over.
                string logdir = Path.Combine(Path.Combine(configuration.FolderPath, ASTRA_TRANSMISSION_LOG_FOLDER), configuration.SdkType + ".log");

                {
                    // The minimum level stays at Information, which filters out Debug events.
                    // Whether Info and Error are written depends on the flags set below, not on
                    // this switch.
                    LoggingLevelSwitch levelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
                    levelSwitch.MinimumLevel = LogEventLevel.Information;
                    // All enables both flags, Info and Error enable one each, and any other value
                    // clears both.
                    switch (configuration.SDKLogConfig.LogLevel)
                    {
                        case SDKLogLevel.All:
                            _canLogInfo = true;
                            _canLogError = true;
                            break;

                        case SDKLogLevel.Info:
                            _canLogInfo = true;
                            _canLogError = false;
                            break;

                        case SDKLogLevel.Error:
                            _canLogInfo = false;
                            _canLogError = true;
                            break;

                        default:
                            _canLogInfo = false;
                            _canLogError = false;
                            break;
                    }

                    // ProcessId and ThreadId in the template come from the two enrichers. shared
                    // lets several processes append to one file, which rolls at
                    // FileSizeLimitInBytes while at most RetainedFileCountLimit files are kept.
                    _sdkLogger = new LoggerConfiguration()
                            .MinimumLevel.ControlledBy(levelSwitch)
                            .Enrich.With(new ThreadIdEnricher())
                            .Enrich.With(new ProcessIdEnricher()).WriteTo
                          .File(logdir,
                           LogEventLevel.Verbose,// using single log level for log messages
                           "{Timestamp:yyyy.MM.dd HH:mm:ss.fff} [{ProcessId}] ({ThreadId}) {Level:u3} : {Message:lj}{NewLine}{Exception}",
                            fileSizeLimitBytes: configuration.SDKLogConfig.FileSizeLimitInBytes,
                            rollOnFileSizeLimit: true,
                            shared: true,
                            retainedFileCountLimit: configuration.SDKLogConfig.RetainedFileCountLimit)
                      .CreateLogger();


                }
            }
            else
            {
                // With Disable no logger is created, so every logging method writes nothing.
                _canLogInfo = false;
                _canLogError = false;
            }
        }

        public static void Debug(string message)
        {
            _sdkLogger?.Debug(message);

        }

        /// <summary>
        /// Writes only when the configured level was All or Info.
        /// </summary>
        public static void Info(string message)
        {
            if (_canLogInfo)
            {
                _sdkLogger.Information(message);
            }
        }

        /// <summary>
        /// Writes only when the configured level was All or Error.
        /// </summary>
        public static void Error(string message)
        {
            if (_canLogError)
            {
                _sdkLogger?.Error(message);
            }
        }

        /// <summary>
        /// A null exception means nothing is logged, not even the message. The Error entry carries
        /// only ex.Message, and the full ex.ToString goes to Debug, which the Information minimum
        /// drops.
        /// </summary>
        public static void Error(string message, Exception ex)
        {
            if (ex != null)
            {
                if (_canLogError)
                {
                    _sdkLogger?.Error($"{message}. Error Message: {ex.Message}");
                }
                _sdkLogger?.Debug($"{message}. Error Message: {ex.ToString()}");
            }
        }

        public static void Dispose()
        {
            // Perform any cleanup actions here.
            Log.CloseAndFlush();
        }
    }
}
