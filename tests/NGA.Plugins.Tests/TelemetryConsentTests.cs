using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using NGA.Common.Helpers;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Xunit;

namespace NGA.Plugins.Tests
{
    /// <summary>The user agreed to share usage data during the first setup.</summary>
    public class TelemetryConsentTests : ManagerTest
    {
        public TelemetryConsentTests()
        {
            WriteOobeFile("ESRoot.json", "{\"TelemetryConsent\":true}", DateTime.UtcNow.AddDays(-30));
        }

        [Fact]
        public async Task ConsentIsReadWrittenMirroredAndOverriddenOnce()
        {
            using (var host = Start())
            {
                var consent = host.Agent.PluginManager.FindPluginByType<ITelemetryConsentUpdate>(PluginResolution.Started);
                var preferences = host.Agent.PluginManager.FindPluginByType<IPreference>(PluginResolution.Started);
                // Mirrored once the preferences are written.
                await WaitUntilAsync(() => Task.FromResult(Equals(RegistryValue(TelemetryConsentConstants.ConsentConfirmedRegValue), 1)));
                Assert.IsType<PluginRunningCondition>(await ((IFrameworkPluginConditionNotification)consent).CurrentConditionAsync());
                Assert.True(await consent.GetTelemetryConsentAsync());

                var changed = new SemaphoreSlim(0);
                consent.TelemetryConsentChanged += (sender, e) => changed.Release();
                await ((ITelemetryConsentUpdateUnelevated)consent).UpdateTelemetryConsentUnelevatedAsync(false, CancellationToken.None);
                Assert.True(await changed.WaitAsync(TimeSpan.FromSeconds(10)));
                Assert.False(await consent.GetTelemetryConsentAsync());
                Assert.Equal("{\"CustomerExperienceImprovement\":false}", await preferences.GetUserPreferenceAsync(Sid, TelemetryPreferenceId));

                // An administrator forces the consent.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TelemetryConsentConstants.TelemetryConsentOverridePath))
                {
                    key.SetValue(TelemetryConsentConstants.ConsentOverrideRegValue, 1, RegistryValueKind.DWord);
                }

                Assert.True(await changed.WaitAsync(TimeSpan.FromSeconds(10)));
                Assert.True(await consent.GetTelemetryConsentAsync());
                Assert.Null(RegistryValue(TelemetryConsentConstants.ConsentOverrideRegValue));

                await consent.UpdateTelemetryConsentAsync(false, CancellationToken.None);
                Assert.False(await consent.GetTelemetryConsentAsync());
            }
        }

        [Fact]
        public async Task StateMachineTakesTheOobeConsentOnlyWhileNoSystemConsentIsStored()
        {
            string[] firstStart = await StartUntilListening(0);
            string[] secondStart = await StartUntilListening(firstStart.Length);

            Assert.Equal(new[]
            {
                "Start>EvaluateTelemetryConsent", "EvaluateTelemetryConsent>EvaluateConsentConfirmedRegistryValue",
                "EvaluateConsentConfirmedRegistryValue>ParseOOBEFiles", "ParseOOBEFiles>UpdateTelemetryConsent",
                "UpdateTelemetryConsent>EvaluateOverrideConsentRegistryValue", "EvaluateOverrideConsentRegistryValue>ListenForOverrideConsentRegistryValueChanged"
            }, firstStart.TakeWhile(t => !t.StartsWith("ListenFor")).ToArray());
            Assert.Equal(new[]
            {
                "Start>EvaluateTelemetryConsent", "EvaluateTelemetryConsent>EvaluateConsentConfirmedRegistryValue",
                "EvaluateConsentConfirmedRegistryValue>EvaluateOverrideConsentRegistryValue", "EvaluateOverrideConsentRegistryValue>ListenForOverrideConsentRegistryValueChanged"
            }, secondStart.TakeWhile(t => !t.StartsWith("ListenFor")).ToArray());
        }

        /// <summary>Starts the manager until its consent plugin listens; the transitions its log tells from the one given on.</summary>
        private async Task<string[]> StartUntilListening(int skip)
        {
            using (Start())
            {
                await WaitUntilAsync(() => Task.FromResult(Transitions().Skip(skip).Any(t => t.EndsWith(">ListenForOverrideConsentRegistryValueChanged"))));
            }

            return Transitions().Skip(skip).ToArray();
        }

        private IEnumerable<string> Transitions()
        {
            using (var log = new StreamReader(new FileStream(Path.Combine(Root, "Logs", "NGA.NotificationManager.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return Regex.Matches(log.ReadToEnd(), @"OnTransitionedAction Source : (\w+), Destination : (\w+)").Cast<Match>()
                    .Select(match => match.Groups[1].Value + ">" + match.Groups[2].Value).ToList();
            }
        }

        private static object RegistryValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TelemetryConsentConstants.TelemetryRegKey))
            {
                return key?.GetValue(name);
            }
        }
    }
}
