/*
 * Holds a read-shared handle on a native DLL so that no one can write to or delete it while this
 * object lives. The file is opened before the signature check in VerificationProvider, so it
 * cannot be swapped between the check and later use. A timer polls the process's file handles
 * every minute, starting immediately, and disposes this object when the matching handle reports a
 * count above 1.
 */
using Torritix.Obviria.FrameworkCore.Diagnostics;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Torritix.Obviria.Verification
{
    public sealed class UnmanagedDllReference : IDisposable
    {
        private readonly FileStream _FileStream;
        private readonly Timer _HandlePollingTimer;

        private const int ONE_SECOND = 1000;
        private const int ONE_MINUTE = ONE_SECOND * 60;
        private const int START_NOW = 0;

        public UnmanagedDllReference(String path)
        {
            // FileShare.Read lets others read the file but not open it for writing while this
            // stream is open.
            _FileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);

            if (!VerificationProvider.IsTorritixSigned(path))
            {
                throw new System.Security.Authentication.AuthenticationException("No valid signature found for \"" + path + "\"");
            }

            // Created stopped (Infinite due time and period) and then started by Change: first run
            // at 0 ms, then every 60000 ms.
            _HandlePollingTimer = new Timer(new TimerCallback(CheckHandles), new FileInfo(path), Timeout.Infinite, Timeout.Infinite);
            _HandlePollingTimer.Change(START_NOW, ONE_MINUTE);
        }

        private void CheckHandles(Object stateInfo)
        {
            FileInfo fileInfo = (FileInfo)stateInfo;

            foreach (FileHandle fileHandle in Process.GetCurrentProcess().EnumerateFileHandles())
            {
                // The count is computed for every handle, before the path is matched.
                int processesUsingFile = fileHandle.FindHandleCount();

                if (fileHandle.FileInfo != null && String.Equals(fileHandle.FileInfo.FullName, fileInfo.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    // Disposing from the callback runs on a timer thread; it closes the file
                    // stream and stops further polling.
                    if (processesUsingFile > 1)
                    {
                        Dispose();
                    }
                }
            }
        }

        public void Dispose()
        {
            // Only the stream is null-checked; the timer is disposed unconditionally.
            _FileStream?.Dispose();
            _HandlePollingTimer.Dispose();
        }
    }
}
