/*
 * Counts the minutes of VoIP calls during which noise removal or voice quality monitoring is on,
 * keeps those counts in persisted settings, and sends them as telemetry on a day-based schedule.
 * InitializeVoIPTelemetryEvent starts a one-minute timer whose ticks add to the counters while a
 * call runs. It also registers a recurring scheduler event whose expiry drives both send paths. A
 * successful send resets its counter and date. A failed send schedules a one-time retry event five
 * minutes later, which the same expiry handler picks up. The settings values and AudioConfig flags
 * are the only state shared between the timer and the scheduler paths.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Enterprise.Client.Framework.Contract.Gains;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Scheduler;
using Torritix.Optimizer.Plugin.Audio.DOUINotififer;
using Torritix.Optimizer.Plugin.Audio.Manager;
using Torritix.Optimizer.Plugin.Audio.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Torritix.Optimizer.Plugin.Audio.Telemetry
{
    /// <summary>
    /// Must be started through InitializeVoIPTelemetryEvent; the constructor alone only stores
    /// dependencies.
    /// </summary>
    public class TelemetryHelper
    {
        /// <summary>
        /// Values are cast to int and EventID to act as scheduler event ids, so
        /// TelemetryIntervalDay is 1, PeriodicRemoveNoiseExpiredTelemetry is 2 and
        /// PeriodicVQMExpiredTelemetry is 3.
        /// </summary>
        private enum SchedulerEvent
        {
            Undefined = 0,
            /// <summary>
            /// Every configured number of days.
            /// </summary>
            TelemetryIntervalDay,
            /// <summary>
            /// Try to send expired event.
            /// </summary>
            PeriodicRemoveNoiseExpiredTelemetry,
            /// <summary>
            /// One-time retry for a VQM send that failed or threw.
            /// </summary>
            PeriodicVQMExpiredTelemetry,
        };

        /// <summary>
        /// Delay before a failed send is retried as a one-time scheduler event.
        /// </summary>
        readonly double PeriodicTelemetryEventTimeoutInMinutes = 5;//minutes
        readonly double VoIPTimerInMilliseconds = 1000 * 60; // 60,000 ms = 1 minute

        private ExternalService _ExternalService;
        private IPluginScheduler _PluginScheduler;
        private ILog _Logger;
        private IDOUINotifier _DOUINotifier;

        private Timer voipStateCheckTimer;

        public TelemetryHelper(IExternalService externalService, ILog logger, IPluginScheduler pluginScheduler, IDOUINotifier doUINotifier)
        {
            // The cast throws InvalidCastException if the passed service is not an
            // ExternalService.
            _ExternalService = (ExternalService)externalService;
            _PluginScheduler = pluginScheduler;
            _Logger = logger;
            _DOUINotifier = doUINotifier;
        }

        public void InitializeVoIPTelemetryEvent()
        {
            InitializeCheckVoipTimer();
            InitializeDOTelemetryScheduler();
        }

        private bool IsSchedulerRunning(int targetEventId)
        {
            // Lets the recurring event be registered only when the scheduler does not already hold
            // one with the same id.
            return _PluginScheduler.GetEvents()
                .Select(x => x.EventID)
                .Contains((EventID)targetEventId);
        }

        private void TryToSendRemoveNoiseTelemetryEvent(EventID eventID)
        {
            _Logger.Info($"TryToSendRemoveNoiseTelemetryEvent EventID {eventID} AudioTelemetryNoiseReductionState  {AudioConfig.AudioTelemetryNoiseReductionState}");
            //no voip  event trigger by other schedule task intervaltimer,  tyr no voip send event again
            if (eventID == (EventID)SchedulerEvent.TelemetryIntervalDay || eventID == (EventID)SchedulerEvent.PeriodicRemoveNoiseExpiredTelemetry)
            {
                try
                {
                    _Logger.Info($"TryToSendRemoveNoiseTelemetryEvent VoIPTelemetryMinutes {Settings.Settings.VoIPTelemetryMinutes.Value} VoIPTelemetryCreationDate {Settings.Settings.VoIPTelemetryCreationDate.Value}");
                    if (AudioConfig.AudioTelemetryNoiseReductionState)
                    {
                        if (eventID == (EventID)SchedulerEvent.TelemetryIntervalDay)
                        {
                            // Gains data goes out only on the interval event, so a later retry
                            // does not send it again.
                            SendGainsData();
                        }

                        ITelemetry telemetry = _DOUINotifier?.DOCommandRouter?.Get<ITelemetry>();

                        EventTag eventTag = new EventTag("DO-AudioTelemetry");

                        List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>()
                        {
                            new KeyValuePair<string, string>("AudioFilteredNoiseMinutes", Settings.Settings.VoIPTelemetryMinutes.Value.ToString()),
                            new KeyValuePair<string, string>("AudioFilteredNoiseDate",Settings.Settings.VoIPTelemetryCreationDate.Value.ToString())
                        };

                        // Send returns a nullable result here; a missing router or telemetry
                        // service yields null and is treated as a failure, which schedules a
                        // retry.
                        if (true == telemetry?.Send(new ComplexEvent(eventTag, parameters)))
                        {
                            _Logger.Info("Waves audio plugin remove noise telemetry event sent");
                            ResetVoIPTelemetryValue();
                        }
                        else
                        {
                            _Logger.Warn("Audio: Unable to send remove noise telemetry event");
                            _PluginScheduler.RegisterOneTimeEvent(((int)SchedulerEvent.PeriodicRemoveNoiseExpiredTelemetry), DateTime.Now.AddMinutes(PeriodicTelemetryEventTimeoutInMinutes));
                        }
                    }
                    else
                    {
                        _Logger.Info("Waves audio plugin ResetVoIPTelemetryValue");
                        // With the feature off, accumulated minutes are discarded rather than kept
                        // for a later send.
                        ResetVoIPTelemetryValue();
                    }

                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to send remove noise telemetry event", ex);
                    // An exception anywhere in the send path also falls back to the five-minute
                    // retry.
                    _PluginScheduler.RegisterOneTimeEvent(((int)SchedulerEvent.PeriodicRemoveNoiseExpiredTelemetry), DateTime.Now.AddMinutes(PeriodicTelemetryEventTimeoutInMinutes));
                }
            }
        }

        private void TryToSendVQMTelemetryEvent(EventID eventID)
        {
            _Logger.Info($"TryToSendVQMTelemetryEvent EventID {eventID} AudioTelemetryVoiceMonitoringState  {AudioConfig.AudioTelemetryVoiceMonitoringState}");
            //no voip  event trigger by other schedule task intervaltimer,  tyr no voip send event again
            if (eventID == (EventID)SchedulerEvent.TelemetryIntervalDay || eventID == (EventID)SchedulerEvent.PeriodicVQMExpiredTelemetry)
            {
                try
                {
                    _Logger.Info($"TryToSendVQMTelemetryEvent VoiceMonitoringMinutes {Settings.Settings.VoiceMonitoringMinutes.Value} VoiceMonitoringDate {Settings.Settings.VoiceMonitoringDate.Value}");
                    //build will trigger upload when at the first time enable Audio Telemetry, that's kind of waste resource 
                    if (AudioConfig.AudioTelemetryVoiceMonitoringState && Settings.Settings.VoiceMonitoringMinutes.Value > 0)
                    {
                        ITelemetry telemetry = _DOUINotifier?.DOCommandRouter?.Get<ITelemetry>();

                        EventTag eventTag = new EventTag("DO-AudioTelemetry");

                        List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>()
                        {
                            new KeyValuePair<string, string>("AudioVoiceMonitoringMinutes", Settings.Settings.VoiceMonitoringMinutes.Value.ToString()),
                            new KeyValuePair<string, string>("AudioVoiceMonitoringDate",Settings.Settings.VoiceMonitoringDate.Value.ToString())
                        };

                        // As above, a null telemetry service counts as a failed send.
                        if (true == telemetry?.Send(new ComplexEvent(eventTag, parameters)))
                        {
                            _Logger.Info("Waves audio plugin VQM telemetry event sent");
                            ResetVQMTelemetryValue();
                        }
                        else
                        {
                            _Logger.Warn("Audio: Unable to send VQM telemetry event");
                            _PluginScheduler.RegisterOneTimeEvent(((int)SchedulerEvent.PeriodicVQMExpiredTelemetry), DateTime.Now.AddMinutes(PeriodicTelemetryEventTimeoutInMinutes));
                        }
                    }
                    else
                    {
                        _Logger.Info("Waves audio plugin ResetVQMTelemetryValue");
                        ResetVQMTelemetryValue();
                    }

                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to send VQM telemetry event", ex);
                    _PluginScheduler.RegisterOneTimeEvent(((int)SchedulerEvent.PeriodicVQMExpiredTelemetry), DateTime.Now.AddMinutes(PeriodicTelemetryEventTimeoutInMinutes));
                }
            }
        }

        private void ResetVoIPTelemetryValue()
        {
            Settings.Settings.VoIPTelemetryMinutes.Value = 0;
            // Stores the string "00:00:00" as the cleared date.
            Settings.Settings.VoIPTelemetryCreationDate.Value = new TimeSpan(0, 0, 0).ToString();
        }

        private void ResetVQMTelemetryValue()
        {
            Settings.Settings.VoiceMonitoringMinutes.Value = 0;
            // Same cleared date string as the VoIP reset.
            Settings.Settings.VoiceMonitoringDate.Value = new TimeSpan(0, 0, 0).ToString();
        }

        private void SendGainsData()
        {
            int VoIPTelemetryMinutes = Settings.Settings.VoIPTelemetryMinutes.Value;
            _Logger.Info($"SendGainsData VoIPTelemetryMinutes = {VoIPTelemetryMinutes}");
            // Skips the gains call when no minutes were counted.
            if (VoIPTelemetryMinutes != 0)
            {
                AudioEntry audioEntry = new AudioEntry();
                // The TimeSpan constructor carries overflow into hours, so 90 minutes becomes 1
                // hour 30 minutes.
                audioEntry.NoiseFilteringTime = new TimeSpan(0, VoIPTelemetryMinutes, 0);
                IGains gains = _DOUINotifier?.DOCommandRouter?.Get<IGains>();
                // Any failure to reach the gains service is silent here, and the counter is not
                // touched.
                gains?.SendGainsData(audioEntry);
            }
        }

        /// <summary>
        /// Runs on each timer tick, so every tick during a call adds one minute. A 30-minute call
        /// with noise removal on adds about 30.
        /// </summary>
        private void CheckingVoIPTelemetryEvent(Object source, ElapsedEventArgs e)
        {
            if (true == _ExternalService?.IsVoipCallRunning())
            {
                CheckRemoveNoiseTelemetry();
                CheckVQMTelemetry();
            }
        }

        private void CheckRemoveNoiseTelemetry()
        {
            // Either noise setting is enough, and a tick adds one minute even when both are on.
            if (_ExternalService.GetSettingValue<bool>("RemoveMyBackgroundNoise") || _ExternalService.GetSettingValue<bool>("RemoveOthersBackgroundNoise"))
            {
                // The first minute after a reset stamps the date, so the date marks the start of
                // the current accumulation period.
                if (Settings.Settings.VoIPTelemetryMinutes.Value == 0)
                {
                    // Uses the full culture-formatted date and time, unlike the VQM date.
                    Settings.Settings.VoIPTelemetryCreationDate.Value = DateTime.Now.ToString();
                }
                Settings.Settings.VoIPTelemetryMinutes.Value++;
            }

        }

        private void CheckVQMTelemetry()
        {
            if (_ExternalService.GetSettingValue<bool>("VoiceQualityMonitoring"))
            {
                if (Settings.Settings.VoiceMonitoringMinutes.Value == 0)
                {
                    // Date only, in a fixed year-month-day format.
                    Settings.Settings.VoiceMonitoringDate.Value = DateTime.Now.ToString("yyyy-MM-dd");
                }
                Settings.Settings.VoiceMonitoringMinutes.Value++;
            }
        }

        private void InitializeCheckVoipTimer()
        {
            _Logger.Info("InitializeCheckVoipTimer");
            // A System.Timers.Timer repeats by default and raises Elapsed on a thread-pool thread.
            voipStateCheckTimer = new Timer();
            voipStateCheckTimer.Elapsed += new ElapsedEventHandler(CheckingVoIPTelemetryEvent);
            voipStateCheckTimer.Interval = VoIPTimerInMilliseconds;
            voipStateCheckTimer.Start();
        }

        private void InitializeDOTelemetryScheduler()
        {
            _Logger.Info("InitializeDOTelemetryScheduler");
            bool isRunning = IsSchedulerRunning((int)SchedulerEvent.TelemetryIntervalDay);
            _Logger.Info($"Waves audio plugin InitializeVoIPTelemetryEvent IsSchedulerRunning {isRunning} AudioConfig.AudioTelemetryTimerInDays {AudioConfig.AudioTelemetryTimerInDays}");
            // With a non-positive day count, nothing is registered or handled, yet the timer still
            // counts minutes.
            if (AudioConfig.AudioTelemetryTimerInDays > 0)
            {
                if (!isRunning)
                {
                    // Registers the recurring event every configured number of days, at a time of
                    // day of zero.
                    _PluginScheduler.RegisterEveryNumberOfDaysEvent(((int)SchedulerEvent.TelemetryIntervalDay), AudioConfig.AudioTelemetryTimerInDays, new TimeSpan(0, 0, 0));//12am
                }

                // Retry events are handled only through this subscription, so retries also depend
                // on a positive day count.
                _PluginScheduler.EventExpired += VoIPTelemetryExpired;
            }
        }

        private void VoIPTelemetryExpired(object sender, PluginSchedulerEventArgs e)
        {
            // Both senders see every expired event, and each filters by event id itself.
            TryToSendRemoveNoiseTelemetryEvent(e.ScheduledEvent.EventID);
            TryToSendVQMTelemetryEvent(e.ScheduledEvent.EventID);
        }
    }
}
