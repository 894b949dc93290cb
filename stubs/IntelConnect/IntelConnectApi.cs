// Stands in for the Intel connectivity API (IntelConnectApi.dll), the client side of the pipe to
// the Intel Connectivity Network Service: the types the Network plugin (017) uses. The service
// end is IntelConnectService in this folder.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IntelConnectApi
{
	/// <summary>Receives the service's notifications once set as NotificationClient.</summary>
	public interface IIntelConnectNotifyClient
	{
		void OnIntelConnectNotification(IntelConnectEvent ECEvent);
	}

	/// <summary>One notification of the service.</summary>
	public class IntelConnectEvent
	{
		public string evtNamespace = "";
		public string evtCategory = "";
		public string evtType = "";
		public string evtTimestamp = "";
		public bool evtState;
		public string evtData1 = "";
		public string evtData2 = "";
		public string evtData3 = "";
		public string evtData4 = "";
		public string evtData5 = "";

		public IntelConnectEvent()
		{
		}

		public IntelConnectEvent(IntelConnectEvent other)
		{
			evtNamespace = other.evtNamespace;
			evtCategory = other.evtCategory;
			evtType = other.evtType;
			evtTimestamp = other.evtTimestamp;
			evtState = other.evtState;
			evtData1 = other.evtData1;
			evtData2 = other.evtData2;
			evtData3 = other.evtData3;
			evtData4 = other.evtData4;
			evtData5 = other.evtData5;
		}

		public override string ToString()
		{
			return $"{evtNamespace}/{evtCategory}/{evtType} state={evtState} [{evtData1}] [{evtData2}] [{evtData3}] [{evtData4}] [{evtData5}]";
		}
	}

	/// <summary>The API object: the service's settings and its Wi-Fi adapters (APS).</summary>
	public interface IIntelConnect
	{
		IAPS[] APS { get; }
		ulong NumberWifiAdapters { get; }
		bool IsRunning { get; }
		ulong BootCounter { get; }
		string UpdateArt { get; set; }
		IIntelConnectNotifyClient NotificationClient { get; set; }
		void Bye(int reason);

		ulong TorritixOptimizerMode { get; set; }
		ulong ServiceEnable { get; set; }
		ulong CBTEnable { get; set; }
		bool DBWMEnable { get; set; }
		ulong DBWMProbeMonthBudgetMB { get; set; }
		bool RTAudioMode { get; set; }
		ulong RTAudioModeMbps { get; set; }
		ulong TelemetryConnectionsCSVFileSizeMB { get; set; }
		ulong BT1MKbps { get; set; }
		ulong ScoreDiffPercentage { get; set; }

		string SystemGuid { get; }
		string ProfiledNetworksJson { get; }
		string TelemtrySummaryStatsJson { get; }
		string DBSPrimaryAdapterGuid { get; }
		bool UsingDriverScoring { get; }
		bool VPNFound { get; }
		ulong APScoreMaxDefault { get; }
		ulong APScoreMaxDefault_AC { get; }
		ulong APScoreMaxDefault_Mid_AC { get; }
		ulong APScoreMaxDefault_Low_AC { get; }

		List<NetworkContext> ConnectedNetworkContext { get; }
		List<NetworkContext> ConnectionHistory { get; }
		void ClearNetworkContextHistory();
		bool RemoveNetworkContext(string networkID);

		string Diag1(int test, int adapterIndex, string options);
		string ToUnicodeString(string escaped);
	}

	/// <summary>One Wi-Fi adapter with its AP selection state and lists.</summary>
	public interface IAPS
	{
		string AdapterName { get; }
		string AdapterDescription { get; }
		string AdapterMac { get; }
		string AdapterHighestPHYClass { get; }
		bool Enabled { get; }
		bool RadioEnabled { get; }
		string CurrentConnectStatus { get; }
		string CurrentNetwork { get; }
		string CurrentNetworkSsid { get; }
		string CurrentNetworkBssid { get; }
		string SuggestedNetworkSSID { get; }
		string SuggestedNetworkBSSID { get; }
		ulong ConnectedLinkRateTX { get; }
		ulong ConnectedLinkRateRX { get; }
		ulong ScoreThreshold { get; set; }
		bool LatchToPrivateEnabled { get; set; }
		ulong ScanInterval { get; set; }
		List<Candidate> CandidatesList { get; }
		List<Candidate> NoProfileCandidatesList { get; }
		string CandidatesListJson { get; }
		string NoProfileCandidatesListJson { get; }
		string ProfiledNetworksInRangeJson { get; }
		List<DenylistEntry> Denylist { get; set; }
		string DenylistJson { get; set; }
		List<AllowlistEntry> Allowlist { get; set; }
		string AllowlistJson { get; set; }
		bool AcceptAPSuggestion { get; set; }
	}

	[DataContract]
	public class Candidate
	{
		[DataMember] public string ssid;
		[DataMember] public string bssid;
		[DataMember] public string score;
	}

	/// <summary>A denied network: ssid and the kind of match ("any" for every AP of it).</summary>
	public class DenylistEntry
	{
		public string ssid;
		public string kind = "any";
	}

	/// <summary>An allowed (preferred) network: ssid and the kind of match.</summary>
	public class AllowlistEntry
	{
		public string ssid;
		public string kind = "any";
	}

	/// <summary>A network the system was connected to, as the service reports it (all text).</summary>
	public class NetworkContext
	{
		public string NetworkID { get; set; }
		public string NetworkType { get; set; }
		public string IsNew { get; set; }
		public string IsSecured { get; set; }
		public string TimeOfLastConnection { get; set; }
	}

	/// <summary>Result of the link test (Diag1), sent as JSON.</summary>
	[DataContract]
	public class Diag1
	{
		[DataMember] public string status;
		[DataMember] public string apscore;
		[DataMember] public string blast;
		[DataMember] public string apclass;
		[DataMember] public string adapterclass;
	}

	[DataContract]
	public class TelemtrySummaryStats
	{
		[DataMember] public TelemtrySummaryStatsPerDay[] data_array;
	}

	[DataContract]
	public class TelemtrySummaryStatsPerDay
	{
		[DataMember] public string Timestamp;
		[DataMember] public ulong NumberOfTimes_TrafficShapedData;
		[DataMember] public ulong NumberOfTimes_PrioritizedData;
		[DataMember] public ulong NumberOfTimes_VoiceModeWithData;
		[DataMember] public ulong NumberOfTimes_SwitchedToBetterAP;
		[DataMember] public ulong NumberOfTimes_SwitchedToBetterNetwork;
	}

	public static class IntelConnectFactory
	{
		/// <summary>Opens a client of the service (the tokens and the art callback have no use here).</summary>
		public static IIntelConnect CreateIntelConnect(string token1, string token2, Func<string, string> strobe)
		{
			return new IntelConnectClient();
		}
	}
}
