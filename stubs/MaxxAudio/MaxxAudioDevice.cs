// Stands in for the audio driver itself (a device, not here): the parameters and voice-signature chunks
// the controllers set and read, which it keeps over restarts (MaxxAudio.state in the devices folder),
// and the changes the driver reports to every initialized controller. SetParameter and Raise also
// let the device's side (a call starting, a new overlay style) be played, also from outside the
// process: the lines of the devices folder's MaxxAudio file (see stubs/DeviceControl), "set
// <MADevID> <number>" and "raise <DOAPIValueType> [value]".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using DeviceControl;
using MaxxAudioCommon;
using TorritixOptimizerCommon;

namespace MaxxAudioAPOShellFactory.Controller
{
    public static class MaxxAudioDevice
    {
        private static readonly object _Sync = new object();
        private static readonly List<Controller> _Controllers = new List<Controller>();

        /// <summary>
        /// A device with every feature: audio on, the background-noise filters, auto mute and voice
        /// isolation supported, dynamic volume fully available, the quiet-room profile chosen.
        /// </summary>
        private static readonly Dictionary<MADevID, double> _Parameters = new Dictionary<MADevID, double>
        {
            { MADevID.kAudioEnabled, 1 }, { MADevID.kLockAudioEnabled, 0 }, { MADevID.kAudio3DEffect, 0 },
            { MADevID.kCurrentEnvProfile, (double)DOEnvironmentProfile.QuietRoom }, { MADevID.kIsDOEnvironmentProfileSupported, 1 },
            { MADevID.kIsNXOSEnabled, 1 }, { MADevID.kShowJackNotification, 0 }, { MADevID.kLockShowJackNotification, 0 },
            { MADevID.kIsRenderingStream, 1 }, { MADevID.kIsCapturingStream, 0 }, { MADevID.kIsCaptureEffectSupported, 0 },
            { MADevID.kAutomuteEnabled, 0 }, { MADevID.kIsSupportAutomute, 1 }, { MADevID.kRecordingWithSupeNCIndicator, 1 },
            { MADevID.kSupeNCMIC, 0 }, { MADevID.kSupeNCSpeaker, 0 }, { MADevID.kIsSupportedSupeNCMIC, 1 }, { MADevID.kIsSupportedSupeNCSpeaker, 1 },
            { MADevID.kVoiceQualityMonitoring, 0 }, { MADevID.kVoiceIsolation, 0 }, { MADevID.kShowVoiceIsolationNotification, 1 },
            { MADevID.kGetSoloModeEnabled, (double)SoloMode_EnabledState.Enabled }, { MADevID.kSoloModeIsRecording, 0 },
            { MADevID.kIsDynamicLoudnessCanBeEnabled, 3 }, { MADevID.kDynamicLoudness, 0 }, { MADevID.kIsDOPlatform, 1 },
        };

        /// <summary>
        /// The parameters whose change the driver reports, under the reported name.
        /// </summary>
        private static readonly Dictionary<MADevID, DOAPIValueType> _Reported = new Dictionary<MADevID, DOAPIValueType>
        {
            { MADevID.kAudioEnabled, DOAPIValueType.State }, { MADevID.kLockAudioEnabled, DOAPIValueType.StateLock },
            { MADevID.kShowJackNotification, DOAPIValueType.JackNotification }, { MADevID.kLockShowJackNotification, DOAPIValueType.JackNotificationLock },
            { MADevID.kRecordingWithSupeNCIndicator, DOAPIValueType.RecordingNotificationPreference },
            { MADevID.kIsSupportedSupeNCMIC, DOAPIValueType.IsRemoveMyBackgroundNoiseSupported },
            { MADevID.kIsSupportedSupeNCSpeaker, DOAPIValueType.IsRemoveOthersBackgroundNoiseSupported },
            { MADevID.kVoiceQualityMonitoring, DOAPIValueType.VoiceQualityMonitoring },
            { MADevID.kIsCapturingStream, DOAPIValueType.VoipCallState },
            { MADevID.kIsDynamicLoudnessCanBeEnabled, DOAPIValueType.DynamicLoudnessEffectEnabledStateChanged },
        };

        private static readonly List<VoiceSignatureInfoData> _Enrolled = new List<VoiceSignatureInfoData>();

        private static readonly List<VoiceSignatureInfoData> _UnEnrolled = new List<VoiceSignatureInfoData>
        {
            new VoiceSignatureInfoData { EndpointId = "{0.0.1.00000000}.{internal-microphone}", EndpointShortName = "Microphone", EndpointLongName = "Internal Microphone Array", EndpointConnectionState = 1 },
        };

        public static Version Version { get; } = new Version(13, 0, 0, 0);

        private static string StatePath => Path.Combine(DeviceFolder.Path, "MaxxAudio.state");

        static MaxxAudioDevice()
        {
            if (File.Exists(StatePath))
            {
                using (var stream = File.OpenRead(StatePath))
                {
                    var state = (State)new DataContractJsonSerializer(typeof(State)).ReadObject(stream);
                    foreach (var parameter in state.Parameters)
                    {
                        _Parameters[(MADevID)Enum.Parse(typeof(MADevID), parameter.Key)] = parameter.Value;
                    }
                    _Enrolled.AddRange(state.Enrolled);
                    _UnEnrolled.Clear();
                    _UnEnrolled.AddRange(state.UnEnrolled);
                }
            }

            DeviceFolder.Watch("MaxxAudio", (command, arguments) =>
            {
                switch (command)
                {
                    case "set" when arguments.Length == 2:
                        SetParameter((MADevID)Enum.Parse(typeof(MADevID), arguments[0]), double.Parse(arguments[1], CultureInfo.InvariantCulture));
                        break;
                    case "raise" when arguments.Length == 1 || arguments.Length == 2:
                        Raise((DOAPIValueType)Enum.Parse(typeof(DOAPIValueType), arguments[0]), arguments.Length == 2 ? arguments[1] : null);
                        break;
                    default:
                        throw DeviceFolder.Unknown(command);
                }
            });
        }

        /// <summary>
        /// What the device finds of the voice it records; it decides the enrollment's final result too.
        /// </summary>
        public static EnrollmentValidationStatus RecordingResult { get; set; } = EnrollmentValidationStatus.VerificationSuccessful;

        public static bool GetParameter(MADevID parameterId, out double value)
        {
            lock (_Sync)
            {
                return _Parameters.TryGetValue(parameterId, out value);
            }
        }

        /// <summary>
        /// Stores a value, or runs a command parameter (recording start and stop); a changed value is
        /// reported when the driver reports that parameter.
        /// </summary>
        public static bool SetParameter(MADevID parameterId, double value)
        {
            switch (parameterId)
            {
                case MADevID.kStartSoloModeRecording:
                    Store(MADevID.kSoloModeIsRecording, 1);
                    return true;
                case MADevID.kStopSoloModeRecording:
                case MADevID.kStopSoloModeRecordingByUser:
                    if (Store(MADevID.kSoloModeIsRecording, 0))
                    {
                        Raise(DOAPIValueType.SoloModeRecordingStopped, RecordingResult);
                    }
                    return true;
            }

            if (Store(parameterId, value) && _Reported.TryGetValue(parameterId, out DOAPIValueType reported))
            {
                Raise(reported, value);
            }
            return true;
        }

        /// <summary>
        /// Reports a change to every initialized controller.
        /// </summary>
        public static void Raise(DOAPIValueType parameter, object value)
        {
            Controller[] controllers;
            lock (_Sync)
            {
                controllers = _Controllers.ToArray();
            }
            foreach (Controller controller in controllers)
            {
                controller.Notify(parameter, value);
            }
        }

        internal static void Attach(Controller controller)
        {
            lock (_Sync)
            {
                _Controllers.Remove(controller);
                _Controllers.Add(controller);
            }
        }

        internal static void Detach(Controller controller)
        {
            lock (_Sync)
            {
                _Controllers.Remove(controller);
            }
        }

        internal static bool GetChunk(uint chunkType, IntPtr buffer, ref ulong size)
        {
            VoiceSignatureInfoData[] list;
            lock (_Sync)
            {
                switch ((DOChunkValueType)chunkType)
                {
                    case DOChunkValueType.ENROLLMENT_DEVICE_INFO: list = _Enrolled.ToArray(); break;
                    case DOChunkValueType.UNENROLLMENT_DEVICE_INFO: list = _UnEnrolled.ToArray(); break;
                    default: return false;
                }
            }

            if (buffer == IntPtr.Zero)
            {
                size = (ulong)list.Length;
                return true;
            }
            int count = (int)Math.Min(size, (ulong)list.Length);
            int itemSize = Marshal.SizeOf(typeof(VoiceSignatureInfoData));
            for (int index = 0; index < count; index++)
            {
                Marshal.StructureToPtr(list[index], new IntPtr(buffer.ToInt64() + (long)index * itemSize), false);
            }
            size = (ulong)count;
            return true;
        }

        /// <summary>
        /// A new enrollment is kept when the recorded voice was valid, and the final result is reported
        /// either way; a deleted one goes back to the endpoints without signature, and voice isolation
        /// goes off with the last one.
        /// </summary>
        internal static bool SetChunk(uint chunkType, IntPtr buffer, ulong size)
        {
            if (buffer == IntPtr.Zero || size < (ulong)Marshal.SizeOf(typeof(VoiceSignatureInfoData)))
            {
                return false;
            }
            VoiceSignatureInfoData data = Marshal.PtrToStructure<VoiceSignatureInfoData>(buffer);

            switch ((DOChunkValueType)chunkType)
            {
                case DOChunkValueType.NEW_ENROLLMENT_DEVICE_INFO:
                    bool verified = RecordingResult == EnrollmentValidationStatus.VerificationSuccessful;
                    if (verified)
                    {
                        lock (_Sync)
                        {
                            _UnEnrolled.RemoveAll(item => item.EndpointId == data.EndpointId);
                            _Enrolled.RemoveAll(item => item.EndpointId == data.EndpointId);
                            _Enrolled.Add(data);
                            Save();
                        }
                    }
                    Raise(DOAPIValueType.SoloModeFinalResult, verified);
                    return true;
                case DOChunkValueType.ENROLLMENT_DEVICE_INFO_TO_DELETE:
                    bool lastRemoved;
                    lock (_Sync)
                    {
                        if (_Enrolled.RemoveAll(item => item.EndpointId == data.EndpointId) == 0)
                        {
                            return false;
                        }
                        _UnEnrolled.Add(data);
                        lastRemoved = _Enrolled.Count == 0;
                        Save();
                    }
                    if (lastRemoved)
                    {
                        SetParameter(MADevID.kVoiceIsolation, 0);
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns whether the value changed.
        /// </summary>
        private static bool Store(MADevID parameterId, double value)
        {
            lock (_Sync)
            {
                bool changed = !_Parameters.TryGetValue(parameterId, out double old) || old != value;
                _Parameters[parameterId] = value;
                if (changed)
                {
                    Save();
                }
                return changed;
            }
        }

        /// <summary>
        /// Writes what the driver keeps; called under the lock.
        /// </summary>
        private static void Save()
        {
            Directory.CreateDirectory(DeviceFolder.Path);
            var state = new State { Parameters = _Parameters.ToDictionary(parameter => parameter.Key.ToString(), parameter => parameter.Value), Enrolled = _Enrolled.ToList(), UnEnrolled = _UnEnrolled.ToList() };
            using (var stream = File.Create(StatePath))
            {
                new DataContractJsonSerializer(typeof(State)).WriteObject(stream, state);
            }
        }

        [DataContract]
        private sealed class State
        {
            [DataMember]
            public Dictionary<string, double> Parameters { get; set; }

            [DataMember]
            public List<VoiceSignatureInfoData> Enrolled { get; set; }

            [DataMember]
            public List<VoiceSignatureInfoData> UnEnrolled { get; set; }
        }
    }
}
