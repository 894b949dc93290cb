using System;
using System.Threading.Tasks;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Common;
using Xunit;

namespace NGA.Plugins.Tests
{
    public class InitializePreferenceTests : ManagerTest
    {
        [Fact]
        public async Task LogonWritesTheDefaultNotificationPreferenceAndTheOobeTelemetryChoice()
        {
            WriteOobeFile("Global.json", "{\"TelemetryConsent\":false}", DateTime.UtcNow.AddDays(-30));
            using (var host = Start())
            {
                var preferences = host.Agent.PluginManager.FindPluginByType<IPreference>(PluginResolution.Started);
                await WaitUntilAsync(() => preferences.UserPreferenceExistAsync(Sid, TelemetryPreferenceId));

                Assert.Equal("{\"ReceiveNotifications\":true}", await preferences.GetUserPreferenceAsync(Sid, new Guid("{BBCD730C-10AC-4B40-8365-72AC9BE5155D}")));
                Assert.Equal("{\"CustomerExperienceImprovement\":false}", await preferences.GetUserPreferenceAsync(Sid, TelemetryPreferenceId));
            }
        }
    }
}
