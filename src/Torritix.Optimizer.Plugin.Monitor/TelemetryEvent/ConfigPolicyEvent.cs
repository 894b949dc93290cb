/*
 * Builds a telemetry event tagged "DO-Policy" that carries the headless-mode and telemetry-consent
 * policy values as text pairs.
 */
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using LorveVan.ConfigPolicy;
using System.Collections.Generic;

namespace Torritix.Optimizer.Plugin.Monitor.TelemetryEvent
{
    internal sealed class ConfigPolicyEvent : ComplexEvent
    {
        public ConfigPolicyValue HeadlessMode { get; }

        public ConfigPolicyValue TelemetryConsent { get; }

        public ConfigPolicyEvent(ConfigPolicyValue headlessMode, ConfigPolicyValue telemetryConsent) : 
            base(new EventTag("DO-Policy"), new List<KeyValuePair<string, string>>())
        {
            HeadlessMode = headlessMode;
            TelemetryConsent = telemetryConsent;

            // The base class gets an empty list, and the pairs are added afterwards with keys
            // taken from the property names; each value is the enum's ToString() text.
            KeyValuePairs.Add(new KeyValuePair<string, string>(nameof(HeadlessMode), HeadlessMode.ToString()));
            KeyValuePairs.Add(new KeyValuePair<string, string>(nameof(TelemetryConsent), TelemetryConsent.ToString()));
        }

    }
}
