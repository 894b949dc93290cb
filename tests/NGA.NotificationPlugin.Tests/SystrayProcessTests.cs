using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Ipc;
using Torritix.Tests.Shared;
using Xunit;

namespace NGA.NotificationManager.Tests
{
    /// <summary>
    /// The manager program and the systray example each in their own process, as the README starts
    /// them: the example reaches the manager through the interfaces its agent publishes.
    /// </summary>
    public class SystrayProcessTests
    {
        private const string Manager = "NGA.NotificationManager";
        private readonly string _sid = "S-1-5-21-1-2-3-" + new Random().Next(1000, 100000);

        [Fact]
        public async Task SystrayExampleSendsPullsAcknowledgesAndActivatesThroughTheManagersEndpoint()
        {
            using (ProgramProcess.Start(Manager))
            {
                INotificationSystray systray = await ReadyAsync();
                // The plugin's own exception comes back as the caller's.
                await Assert.ThrowsAsync<NotificationPluginException>(() => systray.GetNextNotificationOperationAsync("", CultureInfo.InvariantCulture, CancellationToken.None));

                (int exitCode, string output) = ProgramProcess.Run("SystrayHost", $"{_sid} fr-CA");
                Assert.True(exitCode == 0, output);
                Assert.Contains("Sent notification", output);
                Assert.Contains("\"Heading\": \"Mises à jour prêtes\"", output);
                Assert.Contains("Acknowledged NewOperation", output);
                Assert.Contains("Activated \"Redémarrer\"", output);
                Assert.Null(await systray.GetNextNotificationOperationAsync(_sid, CultureInfo.InvariantCulture, CancellationToken.None));
            }
        }

        [Fact]
        public async Task AnUnelevatedCallerReachesTheSystrayButNotTheElevatedRequests()
        {
            using (ProgramProcess.Start(Manager))
            {
                await ReadyAsync();

                (int exitCode, string output) = ProgramProcess.Run("SystrayHost", $"{_sid} en-US", user: 65534);
                Assert.True(exitCode == 0, output);
                Assert.Contains($"Sending refused: {typeof(INotificationRequest).FullName} is published to elevated callers only", output);
                Assert.Contains("Nothing more to pull", output);
            }
        }

        /// <summary>The systray interface once the manager has restored its queue.</summary>
        private async Task<INotificationSystray> ReadyAsync()
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(60); ; await Task.Delay(200))
            {
                Assert.True(DateTime.UtcNow < end, "The manager did not start");
                INotificationSystray systray = PublishedInterfaceClient.Get<INotificationSystray>(Manager);
                try
                {
                    if (systray != null && await systray.GetNextNotificationOperationAsync(_sid, CultureInfo.InvariantCulture, CancellationToken.None) == null)
                    {
                        return systray;
                    }
                }
                catch (NotificationPluginException)
                {
                    // Not running until its queue is restored.
                }
            }
        }
    }
}
