/*
 * Handles each firing of the daily telemetry timer. Scheduler_EventExpired passes the plugin
 * instance into the static OnECTelemetryTimerEvent. That method flushes collected telemetry
 * through the external service, then re-checks the notification pipe against the service boot
 * counter. Re-registering the one-shot timer is left to the caller.
 */
namespace NetworkPlugin
{
	using System.IO.Pipes;
	using System.Security.Principal;
	using System.ServiceProcess;
	using Torritix.Enterprise.Client.Framework;
	using Torritix.Enterprise.Client.Framework.Agent;
	using Torritix.Enterprise.Client.Framework.Configuration;
	using Contract = Torritix.Enterprise.Client.Framework.Contract.Common;
	using Torritix.Enterprise.Client.Framework.Contract.Common;
	using Torritix.Enterprise.Client.Framework.Contract.Network;
	using Torritix.Enterprise.Client.Framework.Contract.Toast;
	using Torritix.Enterprise.Client.Framework.Request;
	using Torritix.Enterprise.Client.Framework.Scheduler;
	using Torritix.Enterprise.Client.Framework.Settings;
	using Torritix.Enterprise.Client.Framework.Contract.Settings;
	using Torritix.Obviria.Configuration;

	using static Torritix.Enterprise.Client.Framework.Request.ClientPermission;
	using static Torritix.Enterprise.Client.Framework.Request.ClientPermissionLevel;

	using runtimeconfig = NetworkPlugin.Settings.Settings;

	using IntelConnect = IntelConnectApi;

	/// <summary>
	/// Provides basic implementation of the most of ICommandRouter methods 
	/// and forces samples to implement some important methods like request processing, user action processing and other
	/// </summary>
	public sealed partial class Network
	{
		private static void OnECTelemetryTimerEvent(object source, PluginSchedulerEventArgs e, Network myThis)
		{
			if (myThis == null) {
				_Logger.Warn($"OnECTelemetryTimerEvent: {e.ScheduledEvent.LastTriggeredTime} - myThis is null!");
				return;
			}
			if (myThis._ExternalService != null) {
				// Retries fetching the gains interface when OnActivate could not get it. SetIGains
				// only logs a failure, so polling still goes ahead.
				if (_Gains == null) {
					myThis.SetIGains();
				}

				_Logger?.Info($"OnECTelemetryTimerEvent: {e.ScheduledEvent.LastTriggeredTime} {myThis} - calling PollSendECNS_Telemetry()");
				myThis._ExternalService.PollSendECNS_Telemetry(false, true);
			} else {
				_Logger.Warn($"OnECTelemetryTimerEvent: {e.ScheduledEvent.LastTriggeredTime} {myThis} - _ExternalService is null!");
			}

			_Logger?.Info($"OnECTelemetryTimerEvent: {e.ScheduledEvent.LastTriggeredTime} {myThis} - calling CheckAndResetECAPiForNotification()");
			// Runs even when the external service is null. Without force, it only rebinds the
			// notification client while the stored boot counter matches the live one, and rebuilds
			// the connection when they differ.
			myThis.CheckAndResetECAPiForNotification();
		}
	}
}
