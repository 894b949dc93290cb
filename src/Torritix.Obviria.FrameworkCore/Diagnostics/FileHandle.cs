using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    /// <summary>
    /// A file that a process holds open, as the system's process file table (/proc) lists it.
    /// </summary>
    public sealed class FileHandle
    {
        private readonly string _Target;

        /// <summary>
        /// The open file, or null where the handle is no plain file (a pipe, a socket, ...).
        /// </summary>
        public FileInfo FileInfo { get; }

        internal FileHandle(string target)
        {
            _Target = target;
            FileInfo = target.StartsWith("/", StringComparison.Ordinal) && File.Exists(target) ? new FileInfo(target) : null;
        }

        /// <summary>
        /// How many handles of all processes are open on the same file.
        /// </summary>
        public int FindHandleCount()
        {
            return ProcessExtension.EnumerateHandleTargets("*").Count(target => target == _Target);
        }
    }

    public static class ProcessExtension
    {
        public static IEnumerable<FileHandle> EnumerateFileHandles(this System.Diagnostics.Process process)
        {
            return EnumerateHandleTargets(process.Id.ToString()).Select(target => new FileHandle(target)).ToList();
        }

        internal static IEnumerable<string> EnumerateHandleTargets(string processPattern)
        {
            if (!Directory.Exists("/proc"))
            {
                yield break;
            }

            foreach (string processDirectory in Directory.GetDirectories("/proc", processPattern))
            {
                string[] links;
                try
                {
                    links = Directory.GetFiles(Path.Combine(processDirectory, "fd"));
                }
                catch (Exception)
                {
                    // Processes of other users, or ones that ended meanwhile.
                    continue;
                }

                foreach (string link in links)
                {
                    string target = ReadLink(link);
                    if (target != null)
                    {
                        yield return target;
                    }
                }
            }
        }

        private static string ReadLink(string path)
        {
            byte[] buffer = new byte[4096];
            int length = readlink(path, buffer, buffer.Length);
            return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, length);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);
    }
}
