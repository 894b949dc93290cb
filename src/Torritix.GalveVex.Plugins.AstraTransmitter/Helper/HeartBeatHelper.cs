/*
 * Sends an Astra heartbeat at most once per 24 hours. StartHeartBeatScheduler stores the
 * transmitter and profile, sends one heartbeat synchronously, and starts a single static 30-minute
 * timer that repeats the same check. The send time is kept in the persistent store injected
 * through PersistentStore, which must be set before the scheduler starts; without it no heartbeat
 * is sent. A heartbeat also needs one of two upload-configuration registry values to exist. All
 * state is static and shared by every caller.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.GalveVex.Common.Utilities.Helpers;
using Microsoft.Win32;

namespace Torritix.GalveVex.Plugins.Helper
{
	internal static class HeartBeatHelper
	{
		/// <summary>
		/// 30 minutes is 1,800,000 ms, well within int range.
		/// </summary>
		private static readonly int HeartBeatTriggerInterval = (int)TimeSpan.FromMinutes(30).TotalMilliseconds;
		private static Timer _startTimer;
		private static ApplicationProfile _applicationProfile;
		private static IMessageTransmitter _messageTransmitter;
		private static DateTimePersistentStore _dateTimePersistentStore;
		private const string HeartbeatSentTimeKey = "HeartbeatSentTime";

		internal static DateTimePersistentStore PersistentStore
		{
			set
			{
				 _dateTimePersistentStore = value;
			}
		}

		public static void StartHeartBeatScheduler(IMessageTransmitter messageTransmitter, ApplicationProfile appProfile)
		{
			try
			{
				SDKLogger.Info("AstraTransmitter: StartHeartBeatScheduler");
				_messageTransmitter = messageTransmitter;
				_applicationProfile = appProfile;

				// Blocks until the first heartbeat attempt finishes; SendHeartBeat catches its own
				// errors.
				SyncHelper.Synchronize(SendInitialHeartbeat());

				StartScheduler();
			}
			catch (Exception e)
			{
				SDKLogger.Error($"AstraTransmitterHeartBeat: An exception occurred while sending the heart beat. {e?.Message}");
			}
		}

		private static async Task SendInitialHeartbeat()
		{
			if (null == _dateTimePersistentStore)
			{
				SDKLogger.Info("HB error: persistent storage unavialable");
				return;
			}

			await SendHeartBeat();
		}

		private static async Task SendHeartBeat()
        {
		    try
		    {
			    // The 24-hour and registry checks run before the token request, so no token is
			    // fetched when nothing will be sent.
			    if ((_messageTransmitter is not null) && NeedToSendHeartbeat())
			    {
				    Message message = new() { Token = await AuthHelper.GetTokenAsync() };

				    if (null == _dateTimePersistentStore)
				    {
						SDKLogger.Info("HB error: persistent storage unavialable");
						return;
				    }
				    
				    // The time is stored only on success, so a failed send is tried again on the
				    // next timer tick, 30 minutes later.
				    if (_messageTransmitter.SendHeartBeat(message.Token, _applicationProfile))
				    {
					    _dateTimePersistentStore.SetTimeInfo(HeartbeatSentTimeKey, DateTime.UtcNow);
				    }
			    }
		    }
		    catch (Exception ex)
		    {
			    SDKLogger.Error($"Failed to send heart beat: {ex?.Message}");
		    }
		}

		private static void StartScheduler()
        {
            // One time trigger of Timer scheduler
            if (_startTimer is null)
            {
                // Created only once. Later calls to StartHeartBeatScheduler replace the
                // transmitter and profile but keep using this timer.
                _startTimer = new System.Timers.Timer();
                _startTimer.Enabled = true;
                _startTimer.Interval = HeartBeatTriggerInterval; // (30 minutes in Milliseconds)
                _startTimer.Elapsed += StartTimer_Elapsed;
                _startTimer.Start();

				SDKLogger.Info("AstraTransmitterScheduler: Heart Beat Scheduler Started");
            }
        }

        private static void StartTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Runs on a thread-pool thread for each tick and waits synchronously for the send
                // to finish.
                SyncHelper.Synchronize(SendHeartBeat());
            }
            catch (Exception ex)
            {
				SDKLogger.Error($"Failed to start heart beat scheduler: {ex?.Message}");
            }
        }

        private static bool NeedToSendHeartbeat()
        {
			// Example: last send at 10:00 UTC; a tick at 09:30 the next day is 23.5 hours, so it
			// returns false. The 10:30 tick is 24.5 hours and goes on to the registry check.
			if (DateTime.UtcNow - _dateTimePersistentStore.GetTimeInfo(HeartbeatSentTimeKey) < TimeSpan.FromHours(24))
			{
				return false;
			}
			
			using (RegistryKey key = RegistryHelper.OpenRegistryKeyFromFullName(@"HKEY_LOCAL_MACHINE\SOFTWARE\TORRITIX\Torritix.DataVault.DataCollector.SubAgent\UploadConfiguration"))
            {
                // Either value being present, with any content, is enough. A missing key gives
                // null and so false.
                return key?.GetValue("SendDailyData") != null || key?.GetValue("SendHighPriorityAlerts") != null;
            }
        }
    }
}
