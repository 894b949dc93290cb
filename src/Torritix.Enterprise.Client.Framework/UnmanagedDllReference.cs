using System;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Security.Authentication;
using Microsoft.Win32.SafeHandles;
using Torritix.Obviria.Verification;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// Keeps a native library open with read sharing for as long as this object lives, after
    /// checking its signature.
    /// </summary>
    public sealed class UnmanagedDllReference : IDisposable
    {
        private readonly FileStream _FileStream;

        /// <summary>
        /// The file is opened before the signature check so the checked file cannot be replaced
        /// while it is held open.
        /// </summary>
        public UnmanagedDllReference(string pathName)
        {
            // Open the file with read-only mode, and share it between processes.
            // Doing this will block any non-process access to the file.
            _FileStream = File.Open(pathName, FileMode.Open, FileAccess.Read, FileShare.Read);

            // Throws if the signature check fails, so a caller only gets an instance for a file
            // that passed it.
            if (!VerificationProvider.IsTorritixSigned(pathName))
            {
                throw new AuthenticationException("No valid signature found for \"" + pathName + "\"");
            }
        }

        public void Dispose()
        {
            _FileStream.Dispose();
        }
    }
}
