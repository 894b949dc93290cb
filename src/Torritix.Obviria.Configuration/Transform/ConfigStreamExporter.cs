using System;
using System.IO;

namespace Torritix.Obviria.Configuration.Transform
{
    /// <summary>
    /// Simplifies access to the Config exporter (by handling IDisposable and the operation of the exporter in general)
    /// </summary>
    public abstract class ConfigStreamExporter : IConfigExporter, IDisposable
    {
        public Stream Stream { get; }

        private readonly bool _LeaveOpen;

        protected ConfigStreamExporter(Stream outStream, bool leaveOpen = false)
        {
            this._LeaveOpen = leaveOpen;
            this.Stream = outStream;
        }

        /// <summary>
        /// Sets the output to begin.
        /// </summary>
        public abstract void Start();
        /// <summary>
        /// Sets the output to begin an object.
        /// </summary>
        /// <param name="scopeName">Name of the object.</param>
        public abstract void EnterScope(string scopeName);
        /// <summary>
        /// Adds a property to the output.
        /// </summary>
        public abstract void Add(string propertyName, Type valueType, Object propertyValue, bool isDefault, ConfigMetadata configMetadata);
        /// <summary>
        /// Sets the output to close the current object.
        /// </summary>
        /// <param name="scopeName">Name of the current object (for verification purposes)</param>
        public abstract void ExitScope(string scopeName);
        /// <summary>
        /// Sets the output to Finish (e.g. closing out the output stream, putting in 'end of file' or the like.
        /// </summary>
        public abstract void Finish();

        ~ConfigStreamExporter()
        {
            // Runs only if Dispose was never called and releases nothing, since the stream is
            // skipped.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Explicit disposal has done all the work, so the finalizer need not run later.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The stream is touched only on explicit Dispose, because from the finalizer it may
            // already be finalized. With leaveOpen the caller keeps ownership and must close it.
            if (disposing && !_LeaveOpen)
            {
                Stream.Dispose();
            }
        }
    }
}
