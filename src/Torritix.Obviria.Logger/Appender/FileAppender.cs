/*
 * Exposes a log4net FileAppender through forwarding properties, so reads and writes of File,
 * Encoding and LockingModel act directly on the wrapped log4net object. The nested lock classes
 * mirror log4net's exclusive, inter-process and minimal locking models one to one, each holding
 * the matching log4net lock. Reading LockingModel builds a fresh wrapper around whatever lock the
 * log4net appender currently holds, so two reads return different wrapper objects for the same
 * lock.
 */
using System;
using System.Text;
using BaseAppenders = log4net.Appender;

namespace Torritix.Obviria.Logger.Appender
{
    public class FileAppender : LogAppender
    {
        private readonly BaseAppenders.FileAppender _Appender;

        internal override log4net.Appender.AppenderSkeleton BaseAppender
        {
            get { return _Appender; }
        }

        public string File
        {
            get { return _Appender.File; }
            set { _Appender.File = value; }
        }

        /// <summary>
        /// The setter stores the wrapper's inner log4net lock and needs a non-null value. The
        /// getter throws ArgumentOutOfRangeException if the log4net appender holds any other lock
        /// type or no lock.
        /// </summary>
        public LockingModelBase LockingModel
        {
            get { return LockingModelBase.Create(_Appender.LockingModel); }
            set { _Appender.LockingModel = value.BaseLockingModel; }
        }

        public Encoding Encoding
        {
            get { return _Appender.Encoding; }
            set { _Appender.Encoding = value; }
        }

        public abstract class LockingModelBase
        {
            internal abstract BaseAppenders.FileAppender.LockingModelBase BaseLockingModel { get; }

            /// <summary>
            /// An internal constructor stops code outside this assembly from subclassing, so
            /// Create's three type checks cover every possible wrapper.
            /// </summary>
            internal LockingModelBase() { }

            internal static LockingModelBase Create(BaseAppenders.FileAppender.LockingModelBase lockingModelBase)
            {
                if (lockingModelBase is BaseAppenders.FileAppender.ExclusiveLock exclusiveLock)
                    return new ExclusiveLock(exclusiveLock);
                if (lockingModelBase is BaseAppenders.FileAppender.InterProcessLock interProcessLock)
                    return new InterProcessLock(interProcessLock);
                if (lockingModelBase is BaseAppenders.FileAppender.MinimalLock minimalLock)
                    return new MinimalLock(minimalLock);
                throw new ArgumentOutOfRangeException("lockingModelBase");
            }
        }

        public sealed class ExclusiveLock : LockingModelBase
        {
            private readonly BaseAppenders.FileAppender.ExclusiveLock _FileLock;

            internal override BaseAppenders.FileAppender.LockingModelBase BaseLockingModel
            {
                get { return _FileLock; }
            }

            public ExclusiveLock()
            {
                _FileLock = new BaseAppenders.FileAppender.ExclusiveLock();
            }

            internal ExclusiveLock(BaseAppenders.FileAppender.ExclusiveLock fileLock)
            {
                _FileLock = fileLock;
            }
        }

        public sealed class InterProcessLock : LockingModelBase
        {
            private readonly BaseAppenders.FileAppender.InterProcessLock _FileLock;

            internal override BaseAppenders.FileAppender.LockingModelBase BaseLockingModel
            {
                get { return _FileLock; }
            }

            public InterProcessLock()
            {
                _FileLock = new BaseAppenders.FileAppender.InterProcessLock();
            }

            internal InterProcessLock(BaseAppenders.FileAppender.InterProcessLock fileLock)
            {
                _FileLock = fileLock;
            }
        }

        public sealed class MinimalLock : LockingModelBase
        {
            private readonly BaseAppenders.FileAppender.MinimalLock _FileLock;

            internal override BaseAppenders.FileAppender.LockingModelBase BaseLockingModel
            {
                get { return _FileLock; }
            }

            public MinimalLock()
            {
                _FileLock = new BaseAppenders.FileAppender.MinimalLock();
            }

            internal MinimalLock(BaseAppenders.FileAppender.MinimalLock fileLock)
            {
                _FileLock = fileLock;
            }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileAppender" /> class.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The instance of the <see cref="FileAppender" /> class is set up to write 
        /// to a file.
        /// </para>
        /// </remarks>
        public FileAppender() : this(new BaseAppenders.FileAppender()) { }

        /// <summary>
        /// Used by LogAppender.Create and by RollingFileAppender, which passes its log4net rolling
        /// appender here so these properties act on that same object.
        /// </summary>
        internal FileAppender(BaseAppenders.FileAppender appender)
        {
            _Appender = appender;
        }

        #endregion Constructors
    }
}
