/*
 * Extends FileAppender to wrap a log4net RollingFileAppender. It maps its own two-value
 * RollingMode enum to and from log4net's and forwards the backup count and maximum file size. The
 * same log4net object is handed to the base class, so the inherited file, encoding and locking
 * properties and the rolling properties here all configure one appender.
 */
using Torritix.Obviria.FrameworkCore;
using System;
using BaseAppenders = log4net.Appender;

namespace Torritix.Obviria.Logger.Appender
{
    public sealed class RollingFileAppender : FileAppender
    {
        public enum RollingMode
        {
            Size,
            Date
        };

        private readonly BaseAppenders.RollingFileAppender _Appender;

        #region Public Instance Properties

        public RollingMode RollingStyle
        {
            // Only Size and Date have a mapping. Any other log4net rolling mode set directly on
            // the wrapped appender makes this getter throw.
            get
            {
                switch (_Appender.RollingStyle)
                {
                    case BaseAppenders.RollingFileAppender.RollingMode.Size:
                        return RollingMode.Size;
                    case BaseAppenders.RollingFileAppender.RollingMode.Date:
                        return RollingMode.Date;
                    default:
                        throw new ArgumentOutOfRangeException("RollingStyle");
                }
            }
            set
            {
                switch (value)
                {
                    case RollingMode.Size:
                        _Appender.RollingStyle = BaseAppenders.RollingFileAppender.RollingMode.Size;
                        return;
                    case RollingMode.Date:
                        _Appender.RollingStyle = BaseAppenders.RollingFileAppender.RollingMode.Date;
                        return;
                    default:
                        throw new ArgumentOutOfRangeException("value");
                }
            }
        }

        public int MaxFileCount
        {
            // log4net counts rolled backup files here, so a value of 5 keeps five older files next
            // to the current one.
            get { return _Appender.MaxSizeRollBackups; }
            set { _Appender.MaxSizeRollBackups = value; }
        }

        public SizeUnit MaxFileSize
        {
            // log4net stores the limit as a byte count in a long, and SizeUnit is cast directly to
            // and from that number.
            get { return (SizeUnit)_Appender.MaxFileSize; }
            set { _Appender.MaxFileSize = (long)value; }
        }

        #endregion Public Instance Properties

        #region Constructors

        /// <summary>
        /// A new appender rolls by size and keeps the file extension at the end of rolled names, so
        /// app.log rolls to a name such as app.1.log and not app.log.1.
        /// </summary>
        public RollingFileAppender()
            : this(new BaseAppenders.RollingFileAppender
            {
                RollingStyle = BaseAppenders.RollingFileAppender.RollingMode.Size,
                PreserveLogFileNameExtension = true
            })
        {
        }

        /// <summary>
        /// Keeps its own typed reference for the rolling-specific properties, while the base class
        /// holds the same object as a FileAppender.
        /// </summary>
        internal RollingFileAppender(BaseAppenders.RollingFileAppender appender) : base(appender)
        {
            _Appender = appender;
        }

        #endregion Constructors
    }
}
