using System;
using System.IO;

namespace Torritix.Obviria.Configuration.Transform
{
    /// <summary>
    /// simplifies access to the Config Importer (by handling IDisposable and the operation of the importer in general)
    /// </summary>
    public abstract class ConfigStreamImporter : IConfigImporter, IDisposable
    {
        public Stream Stream { get; }

        private readonly bool _LeaveOpen;

        protected ConfigStreamImporter(Stream inStream, bool leaveOpen = false)
        {
            this._LeaveOpen = leaveOpen;
            this.Stream = inStream;
        }

        public abstract ImportItem Read();

        ~ConfigStreamImporter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Skips the finalizer, which would find nothing left to release.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Same ownership rule as the exporter: only explicit Dispose closes the stream, and
            // never when leaveOpen was passed.
            if (disposing && !_LeaveOpen)
            {
                Stream.Dispose();
            }
        }
    }
}
