using System.IO;
using Torritix.Client.Framework.Security.Interfaces;

namespace Torritix.Client.Framework.Security
{
    /// <summary>
    /// Holds a file open for reading, sharing it for reading only, until it is unlocked or
    /// disposed: others can read it, but not write, rename or delete it.
    /// </summary>
    public sealed class FileLock : IFileLock
    {
        private FileStream _stream;

        /// <exception cref="IOException">The file is missing or opened for writing by someone else.</exception>
        public FileLock(string path)
        {
            _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public bool Locked => _stream != null;

        public void Unlock()
        {
            _stream?.Dispose();
            _stream = null;
        }

        public void Dispose() => Unlock();
    }
}
