/*
 * Turns hardware-upgrade notifications from the Intel Connect service into saved records.
 * OnIntelConnectNotification passes an UpgradeAP or UpgradeAdapter event to
 * BuildTelemtryKVP_HardwareUpgrade, along with the matching SaveEvent_ method. The builder splits
 * the comma-joined event fields into key/value pairs and hands the parts to that method. Each save
 * method composes a readable description and appends a SavedIntelConnectEvent to the static
 * _Saved_EC_Hardware_Upgrade list under its lock.
 */
namespace NetworkPlugin
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO.Pipes;
	using System.Runtime.InteropServices;
	using System.Security.Principal;
	using System.ServiceProcess;
	using Torritix.Enterprise.Client.Framework;
	using Torritix.Enterprise.Client.Framework.Agent;
	using Torritix.Enterprise.Client.Framework.Configuration;
	using Contract = Torritix.Enterprise.Client.Framework.Contract.Common;
	using Torritix.Enterprise.Client.Framework.Contract.Network;
	using Torritix.Enterprise.Client.Framework.Contract.Toast;
	using Torritix.Enterprise.Client.Framework.Request;
	using Torritix.Enterprise.Client.Framework.Settings;
	using Torritix.Enterprise.Client.Framework.Contract.Settings;
	using Torritix.Obviria.Configuration;

	using static Torritix.Enterprise.Client.Framework.Request.ClientPermission;
	using static Torritix.Enterprise.Client.Framework.Request.ClientPermissionLevel;

	using runtimeconfig = NetworkPlugin.Settings.Settings;
	using KillerNetworkServiceLib;

	using IntelConnect = IntelConnectApi;

	/// <summary>
	/// Provides basic implementation of the most of ICommandRouter methods 
	/// and forces samples to implement some important methods like request processing, user action processing and other
	/// </summary>
	public sealed partial class Network
	{
		private void BuildTelemtryKVP_HardwareUpgrade(IntelConnect.IntelConnectEvent ECEvent,
			ref List<KeyValuePair<string, string>> keyValuePairs,
			bool SaveEvent, Func<IntelConnect.IntelConnectEvent, string, string, string, string, string, string, int> SaveEvent_method)
		{
			// The caller's list is emptied first, so it holds only this event's eight pairs.
			keyValuePairs.Clear();

			string Adapter_uid = ECEvent.evtData1;
			string Adapter_Description = ECEvent.evtData1;
			// Splits at the first comma only: "id1,Adapter A,2" gives uid "id1" and description
			// "Adapter A,2". With no comma, both fields get the whole string. evtData2 and
			// evtData5 follow the same rule below.
			int ind0 = ECEvent.evtData1.IndexOf(",");
			if (ind0 >= 0) {
				Adapter_uid = ECEvent.evtData1.Substring(0, ind0);
				Adapter_Description = ECEvent.evtData1.Substring(ind0 + 1);
			}

			string AP_bssid = ECEvent.evtData2;
			string AP_ssid = ECEvent.evtData2;
			int ind1 = ECEvent.evtData2.IndexOf(",");
			if (ind1 >= 0) {
				AP_bssid = ECEvent.evtData2.Substring(0, ind1);
				AP_ssid = ECEvent.evtData2.Substring(ind1 + 1);
			}
			string AP_score = ECEvent.evtData3;
			string AP_link_speed_mbps = ECEvent.evtData4;
			// Class is CSV containing AdapterClass + APClass
			string Adapter_Class = ECEvent.evtData5;
			string AP_Class = ECEvent.evtData5;
			int ind2 = ECEvent.evtData5.IndexOf(",");
			if (ind2 >= 0) {
				Adapter_Class = ECEvent.evtData5.Substring(0, ind2);
				AP_Class = ECEvent.evtData5.Substring(ind2 + 1);
			}

			keyValuePairs.Add(new KeyValuePair<string, string>("Adapter-Desc", Adapter_Description));
			keyValuePairs.Add(new KeyValuePair<string, string>("Adapter-Guid", Adapter_uid));
			keyValuePairs.Add(new KeyValuePair<string, string>("Adapter-Class", Adapter_Class));
			keyValuePairs.Add(new KeyValuePair<string, string>("AP-Class", AP_Class));
			keyValuePairs.Add(new KeyValuePair<string, string>("AP-Ssid", AP_ssid));
			keyValuePairs.Add(new KeyValuePair<string, string>("AP-Bssid", AP_bssid));
			keyValuePairs.Add(new KeyValuePair<string, string>("AP-Score", AP_score));
			keyValuePairs.Add(new KeyValuePair<string, string>("Link-Speed-tx-rx-mbps", AP_link_speed_mbps));

			// With SaveEvent true, the delegate gets the parsed parts in the order score, SSID, AP
			// class, adapter class, description, link speed, matching both SaveEvent_ methods.
			if (SaveEvent) {
				SaveEvent_method(ECEvent, AP_score, AP_ssid, AP_Class, Adapter_Class, Adapter_Description, AP_link_speed_mbps);
			}
		}
		private void Save_Hardware_Upgrade_Event(SavedIntelConnectEvent saveE)
		{
			try {
				// The list is static and shared by every instance and notification thread, so
				// appends go under _Saved_EC_Hardware_Upgrade_Lock. Nothing here removes or merges
				// entries, so each repeated event adds another record.
				lock (_Saved_EC_Hardware_Upgrade_Lock) {
					try {
						_Saved_EC_Hardware_Upgrade.Add(saveE);
					} catch (Exception e) {
						_Logger?.Error($"Save_Hardware_Upgrade_Event: Inner - Exception {e.Message}");
					}
				}
			} catch (Exception e) {
				_Logger?.Error($"Save_Hardware_Upgrade_Event: Exception {e.Message}");
			}
		}

		private int SaveEvent_UpgradeAdapter(IntelConnect.IntelConnectEvent ECEvent, string AP_Score, string AP_ssid, string APClass, string AdapterClass, string AdapterDescription, string link_speed)
		{
			var saveE = new SavedIntelConnectEvent(ECEvent);

			// Class names are expanded by GetFull_802_11_HardwareClassName: "ac" becomes
			// "802.11ac" and a bare "11" becomes "802.11".
			saveE.Description = "Upgrade Adapter hardware class from " + GetFull_802_11_HardwareClassName(AdapterClass) + " (" + AdapterDescription + ")"
				+ "[linkspeed(tx,rx kbps) = " + link_speed + "]"
				+ " to match AP (" + AP_ssid + ", Score = " + AP_Score + ") hardware class, along with associated Security Standards" + GetFull_802_11_HardwareClassName(APClass);
			saveE.AP_ssid = AP_ssid;
			saveE.APClass = APClass;
			saveE.AdapterClass = AdapterClass;
			saveE.AdapterDescription = AdapterDescription;
			Save_Hardware_Upgrade_Event(saveE);

			// Always returns 0; the value carries no status.
			return 0;
		}

		private int SaveEvent_UpgradeAP(IntelConnect.IntelConnectEvent ECEvent, string AP_Score, string AP_ssid, string APClass, string AdapterClass, string AdapterDescription, string link_speed)
		{
			var saveE = new SavedIntelConnectEvent(ECEvent);

			// Example: SSID "Home", score "80", AP class "n" and adapter class "ax" give "Upgrade
			// AP (Home, Score = 80) hardware class from 802.11n to match Adapter's 802.11ax
			// (...)".
			saveE.Description = "Upgrade AP (" + AP_ssid + ", Score = " + AP_Score + ") hardware class from " + GetFull_802_11_HardwareClassName(APClass) + " to match Adapter's " + GetFull_802_11_HardwareClassName(AdapterClass) + " (" + AdapterDescription + ")"
				+ "[linkspeed(tx,rx kbps) = " + link_speed + "]"
				+ ", along with associated Security Standards";
			saveE.AP_ssid = AP_ssid;
			saveE.APClass = APClass;
			saveE.AdapterClass = AdapterClass;
			saveE.AdapterDescription = AdapterDescription;
			Save_Hardware_Upgrade_Event(saveE);

			// Unlike SaveEvent_UpgradeAdapter, this path also records the description in
			// Network.log through WriteTelemetryLog, which takes the log-file lock itself.
			WriteTelemetryLog(saveE.Description);

			return 0;
		}
	}
}
