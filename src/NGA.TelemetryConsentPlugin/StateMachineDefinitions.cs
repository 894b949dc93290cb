/*
 * Declares the two enumerations for the telemetry consent plugin's state machine: one names each
 * step of the consent flow from Start to Stop, the other names the triggers used to move between
 * those steps.
 */
namespace NGA.TelemetryConsentPlugin
{
    internal static class StateMachineDefinitions
    {
        public enum TelemetryConsentPluginStates
        {
            /// <summary>
            /// None is the first member and so takes the value zero, which is the default value of
            /// this enum type.
            /// </summary>
            None,
            Start,                                          //Initialization
            EvaluateTelemetryConsent,                       //Registered CAS dependency, choose path
            EvaluateConsentConfirmedRegistryValue,          //Used for Desktop Agent availability checks
            ParseOOBEFiles,                                 //Parse * both Global and ESRoot OOBE json file
            UpdateTelemetryConsent,
            EvaluateOverrideConsentRegistryValue,
            UpdateTelemetryConsentOverride,
            ListenForOverrideConsentRegistryValueChanged,
            PreferencePluginNotRunning,
            Stop
        }

        public enum Triggers
        {
            /// <summary>
            /// As the first member, None takes the value zero and is the default value of a
            /// Triggers variable.
            /// </summary>
            None,
            Start,
            GoToRunning,
            GoToNotRunning,
            GoToEvaluateConsentConfirmedRegistryValue,
            GoToParseOOBEFiles,
            GoToUpdateTelemetryConsent,
            GoToEvaluateOverrideConsentRegistryValue,
            GoToUpdateTelemetryConsentFromOverrideValue,
            GoToListenForOverrideConsentRegistryChanges,
            GoToStop
        }
    }
}
