using System;

namespace Torritix.Client.Framework.Security.Interfaces
{
    /// <summary>A file held open so that no one else may change or delete it.</summary>
    public interface IFileLock : IDisposable
    {
        bool Locked { get; }

        /// <summary>Lets the file go; others may change or delete it again.</summary>
        void Unlock();
    }
}
