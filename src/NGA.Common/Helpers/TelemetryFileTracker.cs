using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Torritix.Client.Framework.Common;

namespace NGA.Common.Helpers
{
    /// <summary>What the OOBE telemetry files tell about the telemetry choice.</summary>
    public enum TelemetryParseResponse
    {
        /// <summary>The files cannot be read.</summary>
        Unknown,

        /// <summary>The user agreed to share usage data during the setup.</summary>
        Consent,

        /// <summary>The user declined during the setup.</summary>
        NoConsent,

        /// <summary>The setup kept the preference an earlier installation had set, and asked nothing.</summary>
        PreferenceSet,

        /// <summary>No file holds a choice: there are none, or the setup did not ask.</summary>
        NoPreference
    }

    /// <summary>
    /// Reads the telemetry choice the first setup of the machine (OOBE) left in its JSON files, in
    /// the OOBE folder: the ESRoot file (ESRoot.json) and the global file (Global.json), in this
    /// order; the first file that tells decides. A file is a JSON object whose
    /// "TelemetryConsent" (true or false) is the user's answer, and whose
    /// "TelemetryPreferenceSet": true tells that the setup kept an earlier preference.
    /// </summary>
    public static class TelemetryFileTracker
    {
        /// <summary>The OOBE folder: Torritix\OOBE in the common application data folder.</summary>
        public static string DefaultFolder { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "OOBE");

        internal static string[] FileNames { get; } = { "ESRoot.json", "Global.json" };

        /// <param name="log">Logger of the caller.</param>
        /// <param name="path">The folder of the files; null for <see cref="DefaultFolder"/>.</param>
        public static TelemetryParseResponse ParseTelemetryFiles(ILog log, string path = null)
        {
            string folder = path ?? DefaultFolder;
            try
            {
                foreach (string name in FileNames)
                {
                    string file = Path.Combine(folder, name);
                    if (!File.Exists(file))
                    {
                        continue;
                    }

                    JObject oobe = JObject.Parse(File.ReadAllText(file));
                    if ((bool?)oobe["TelemetryPreferenceSet"] == true)
                    {
                        return TelemetryParseResponse.PreferenceSet;
                    }

                    bool? consent = (bool?)oobe["TelemetryConsent"];
                    if (consent != null)
                    {
                        log.Info($"{nameof(ParseTelemetryFiles)}: {file} holds the telemetry choice");
                        return consent.Value ? TelemetryParseResponse.Consent : TelemetryParseResponse.NoConsent;
                    }
                }

                log.Info($"{nameof(ParseTelemetryFiles)}: no OOBE file in {folder} holds a telemetry choice");
                return TelemetryParseResponse.NoPreference;
            }
            catch (Exception e)
            {
                log.Error(e, $"{nameof(ParseTelemetryFiles)}: cannot read the OOBE files in {folder}");
                return TelemetryParseResponse.Unknown;
            }
        }
    }
}
