using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using NGA.Common;
using NGA.Common.Helpers;
using NGA.Manager.Interfaces;
using NGA.NotificationManager;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Torritix.GalveVex.Sdk.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NGA.Plugins.Tests
{
    /// <summary>
    /// Runs the notification manager as its program joins it (its agent configuration, the signed
    /// plugins beside it), for the user of this process's session, and plays the systray. The
    /// tests have a registry of their own, so that other test programs running at the same time do
    /// not see their keys.
    /// </summary>
    public abstract class ManagerTest : IDisposable
    {
        protected static readonly Guid TelemetryPreferenceId = new Guid("{E458696A-82E3-4904-9391-784483F0B17E}");
        protected readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        static ManagerTest()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "NGA.Plugins.Tests.Registry"));
            // What the README's certmgr command does.
            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning.cer")));
            store.Close();
            // A process started outside any session gets one, as a user's logon would give it.
            if (getsid(0) == 0)
            {
                setsid();
            }

            Sid = SessionHelper.GetSidForSessionId(Platform.Instance.GetActiveUserSessionId());
        }

        /// <summary>The user of this process's session.</summary>
        protected static string Sid { get; }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Torritix", false);
            if (Directory.Exists(TelemetryFileTracker.DefaultFolder))
            {
                Directory.Delete(TelemetryFileTracker.DefaultFolder, true);
            }

            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
                // A plugin's background writer may still be finishing; the temp folder stays.
            }
        }

        internal NotificationManagerHost Start() => NotificationManagerHost.Start(Program.CreateConfig(Path.Combine(Root, "Logs"), Path.Combine(Root, "Data")));

        /// <summary>Lays a file of the first setup (OOBE), written at the time given.</summary>
        protected static void WriteOobeFile(string name, string json, DateTime writtenUtc)
        {
            Directory.CreateDirectory(TelemetryFileTracker.DefaultFolder);
            string file = Path.Combine(TelemetryFileTracker.DefaultFolder, name);
            File.WriteAllText(file, json);
            File.SetLastWriteTimeUtc(file, writtenUtc);
        }

        /// <summary>The agent's event for a logon of this process's session.</summary>
        internal static void LogOn(NotificationManagerHost host) => host.Agent.RaiseEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", host.Agent,
            new SessionChangeEventArgs(new SessionChangeInfo(SessionChangeEventType.SessionLogon, (int)Platform.Instance.GetActiveUserSessionId())));

        /// <summary>The user's next operation, pulled in English as the systray does; waits for one to come.</summary>
        internal static async Task<NotificationOperation> PullAsync(NotificationManagerHost host)
        {
            NotificationOperation operation = null;
            await WaitUntilAsync(async () => (operation = await host.Systray.GetNextNotificationOperationAsync(Sid, new CultureInfo("en-US"), CancellationToken.None)) != null);
            return operation;
        }

        protected static async Task WaitUntilAsync(Func<Task<bool>> condition)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(20); !await condition(); await Task.Delay(100))
            {
                Assert.True(DateTime.UtcNow < end, "Timed out");
            }
        }

        [DllImport("libc")]
        private static extern int getsid(int pid);

        [DllImport("libc")]
        private static extern int setsid();
    }
}
