/*
 * Sets up per-run logging into a new file in the user's temp directory. The constructor first
 * creates that file with an explicit ACL: full control for Administrators and read-and-execute for
 * Users. Only if that succeeds does it configure the logging framework. The configuration adds two
 * appenders: a debug-output appender matching Debug level, and a size-rolled file appender. The
 * file appender keeps Info through Fatal entries and formats them with the
 * _ProvidedExceptionsPattern delegate. When file creation fails, the constructor leaves logging
 * unconfigured.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;


namespace ProximitySensorValidator.LogHelper
{
    internal class CustomLogger
    {
        #region Members

        internal static readonly ILog logger = LogManager.GetLogger(typeof(CustomLogger));

        /// <summary>
        /// With MaxFileCount 2 below, the rolled files together stay near 2 × 10485760 = 20971520
        /// bytes.
        /// </summary>
        private const Int32 _FileSize = 10485760; /*10 MB = (1024 * 1024 * 10)*/
        /// <summary>
        /// GetTempPath ends with a directory separator, so plain concatenation forms a valid path;
        /// the date plus a fresh GUID give each instance its own file name.
        /// </summary>
        private readonly String _fileName = String.Format("{0}PresenceDetectionValidator_{1:yyyy-MM-dd}_{2}.log", Path.GetTempPath(), DateTime.Now, Guid.NewGuid());

        #endregion

        #region Constructor

        public CustomLogger()
        {
            // Creating the file first means the appender writes into a file that already carries
            // the ACL.
            if (CreateLogFileWithACL(_fileName))
            {
                //Configure Logger to write logs in the defined log path.
                Configure<CustomLogger>(_fileName);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The type argument selects only the assembly whose loggers are configured; logPath can be
        /// any file, not just one made by CreateLogFileWithACL.
        /// </summary>
        public static void Configure<T>(String logPath)
        {
            LogManager.Configure(typeof(T).Assembly, new LogAppender[]
            {
                /*
                 * Used to log in Debug windows.
                 * 
                 * NOTE: Make use of this appender only " For Debugging Purpose Only "
                 */
                new DebugAppender
                {
                    Layout = new SimpleLayout(),
                    FilterList =
                    {
                        new LevelMatchFilter
                        {
                            //Log entries with Debug LogLevel and also above if it's
                            //going to be filterd from below parameter instead.
                            LogLevelToMatch = LogLevel.Debug
                        }
                    }
                },
                new RollingFileAppender
                {
                    File = logPath,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileCount = 2,
                    MaxFileSize = _FileSize,
                    LockingModel = new FileAppender.InterProcessLock(),
                    Layout = new PatternLayout(_ProvidedExceptionsPattern)
                    {
                        IgnoresException = false
                    },
                    FilterList =
                    {
                        new LevelRangeFilter
                        {
                            // Debug entries are kept out of the file and reach only the
                            // debug-output appender above.
                            LogLevelMax = LogLevel.Fatal,
                            LogLevelMin = LogLevel.Info
                        }
                    }
                }
            }
            );
        }

        private static bool CreateLogFileWithACL(string logFileName)
        {
            // A null or blank name makes the constructor skip configuration.
            if (string.IsNullOrWhiteSpace(logFileName))
            {
                return false;
            }

            try
            {
                //Setting ACLs
                FileSecurity sec = new FileSecurity();
                //https://docs.microsoft.com/en-us/windows/win32/secauthz/well-known-sids
                //Assigning FullControl security to Administrators group
                IdentityReference adminSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                sec.AddAccessRule(new FileSystemAccessRule(adminSid, FileSystemRights.FullControl, AccessControlType.Allow));

                //Assigning Read & Execute security to Users group
                IdentityReference userGroupSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                sec.AddAccessRule(new FileSystemAccessRule(userGroupSid, FileSystemRights.ReadAndExecute, AccessControlType.Allow));

                //Secure file creation
                using (File.Create(logFileName, 4096, FileOptions.None, sec)) { };
            }
            catch
            {
                // Any failure, such as access being denied in the temp directory, is reported as
                // false rather than thrown.
                return false;
            }
            return true;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Produces lines like "[&lt;yyyy-MM-dd HH:mm:ss.fff&gt;] {Info @ LoggerName} message"; the
        /// doubled braces in the format string emit literal braces around level and logger name.
        /// </summary>
        private static readonly Func<LoggingEvent, String> _ProvidedExceptionsPattern = @event =>
        {
            String dateTime = String.Format(@"{0:yyyy-MM-dd HH:mm:ss.fff}", @event.Timestamp);
            LogLevel logLevel = @event.Level;
            String loggerName = @event.LoggerName;
            String message = @event.Message;
            // Here Exception is a string; when non-empty it goes on its own line after the
            // message, otherwise nothing is appended.
            String eventException = !String.IsNullOrEmpty(@event.Exception) ? String.Concat(Environment.NewLine, @event.Exception) : String.Empty;

            return String.Format(@"[{0}] {{{1} @ {2}}} {3}{4}", dateTime, logLevel, loggerName, message, eventException);
        };

        #endregion
    }
}
