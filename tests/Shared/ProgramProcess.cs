using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Torritix.GalveVex.Sdk.Common;

namespace Torritix.Tests.Shared
{
    /// <summary>
    /// A program of the build (artifacts/bin/NAME/debug/NAME.exe) run under Mono as its own process,
    /// as the README starts it, with the test's environment; stopped with SIGTERM.
    /// </summary>
    internal sealed class ProgramProcess : IDisposable
    {
        private readonly Process _process;
        private string _copy;

        static ProgramProcess()
        {
            // What the README's certmgr command does: the agents load the plugins signed by it.
            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning.cer")));
            store.Close();
        }

        private ProgramProcess(Process process)
        {
            _process = process;
        }

        /// <summary>Starts the program; with a user id, as that user.</summary>
        public static ProgramProcess Start(string name, string arguments = "", int? user = null, bool readOutput = false)
        {
            string folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", name, "debug"));
            if (user != null)
            {
                // Another user may not read the build's folder: the program runs from a copy in the temp folder.
                string copy = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name + "." + Guid.NewGuid().ToString("N"))).FullName;
                foreach (string file in Directory.GetFiles(folder))
                {
                    File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
                }

                folder = copy;
            }

            string program = Path.Combine(folder, name + ".exe");
            var start = new ProcessStartInfo(user == null ? "mono" : "setpriv", $"{(user == null ? "" : $"--reuid={user} --regid={user} --clear-groups mono ")}\"{program}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = readOutput,
                RedirectStandardError = readOutput,
            };
            if (user != null)
            {
                start.EnvironmentVariables["HOME"] = Path.GetTempPath();
            }

            return new ProgramProcess(Process.Start(start)) { _copy = user == null ? null : folder };
        }

        /// <summary>Runs the program to its end; its exit code and what it printed.</summary>
        public static (int ExitCode, string Output) Run(string name, string arguments, int? user = null)
        {
            using (ProgramProcess run = Start(name, arguments, user, true))
            {
                string output = run._process.StandardOutput.ReadToEnd() + run._process.StandardError.ReadToEnd();
                run._process.WaitForExit();
                return (run._process.ExitCode, output);
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                kill(_process.Id, 15);
                _process.WaitForExit(30000);
            }

            _process.Dispose();
            if (_copy != null)
            {
                Directory.Delete(_copy, true);
            }
        }

        [DllImport("libc")]
        private static extern int kill(int pid, int signal);
    }
}
