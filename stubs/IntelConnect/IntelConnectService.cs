// Stands in for the Intel Connectivity Network Service at the other end of the API's pipe, with
// the Wi-Fi device it drives: it keeps the settings, lists and network contexts its clients set,
// connects adapters to access points in range, suggests better ones, and sends the notifications
// of these to every client that set a NotificationClient (on one delivery thread, in order; a
// client that unsets it gets none of those still queued, once the one in hand is delivered). The
// device's side is played through Profiles, InRange, Connect and BetterNetworkFound, also from
// outside the process: the lines of the devices folder's IntelConnect file (see
// stubs/DeviceControl), "profile <ssid>", "inrange <ssid> <bssid> <score> [Public|Private|Corporate]",
// "outofrange <ssid>", "connect <ssid>" and "better <ssid>".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DeviceControl;

namespace IntelConnectApi
{
	/// <summary>An access point the device sees.</summary>
	public class AccessPoint
	{
		public string Ssid;
		public string Bssid;
		public int Score;
		public int Channel = 36;
		public ulong LinkRateKbps = 866000;
		/// <summary>Public, Private or Corporate.</summary>
		public string NetworkType = "Private";
		public bool Secured = true;
		/// <summary>802.11 class of the access point (n, ac, ax).</summary>
		public string PhyClass = "ax";

		/// <summary>The service's CSV of an AP: score, bssid, signal quality, channel, max rate, ssid.</summary>
		internal string Csv => $"Score {Score}, {Bssid}, SQ {Score}, Channel {Channel}, Max datarate {LinkRateKbps / 1000}, {Ssid}";
	}

	public static class IntelConnectService
	{
		internal static readonly object Sync = new object();
		private static readonly object _delivering = new object();
		private static readonly BlockingCollection<Action> _deliveries = new BlockingCollection<Action>();
		private static readonly Dictionary<IntelConnectClient, IIntelConnectNotifyClient> _clients = new Dictionary<IntelConnectClient, IIntelConnectNotifyClient>();
		private static readonly Dictionary<string, TelemtrySummaryStatsPerDay> _stats = new Dictionary<string, TelemtrySummaryStatsPerDay>();
		private static Thread _deliveryThread;

		/// <summary>The service has run since this boot.</summary>
		internal const ulong BootCounter = 1;
		/// <summary>SSIDs the system has a profile for.</summary>
		public static List<string> Profiles { get; } = new List<string>();
		/// <summary>Access points in range.</summary>
		public static List<AccessPoint> InRange { get; } = new List<AccessPoint>();
		internal static List<Adapter> Adapters { get; } = new List<Adapter>();
		internal static List<NetworkContext> History { get; } = new List<NetworkContext>();
		internal static string SystemGuid = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";

		internal static ulong TorritixOptimizerMode, ServiceEnable = 1, CBTEnable, DBWMProbeMonthBudgetMB = 500, RTAudioModeMbps = 2,
			TelemetryConnectionsCSVFileSizeMB = 1, BT1MKbps = 1000, ScoreDiffPercentage = 10;
		internal static bool DBWMEnable, RTAudioMode = true;

		static IntelConnectService()
		{
			Reset();
			DeviceFolder.Watch("IntelConnect", (command, arguments) =>
			{
				switch (command)
				{
					case "profile" when arguments.Length == 1:
						lock (Sync)
						{
							Profiles.Add(arguments[0]);
						}
						break;
					case "inrange" when arguments.Length == 3 || arguments.Length == 4:
						var ap = new AccessPoint { Ssid = arguments[0], Bssid = arguments[1], Score = int.Parse(arguments[2]) };
						ap.NetworkType = arguments.Length == 4 ? arguments[3] : ap.NetworkType;
						lock (Sync)
						{
							InRange.Add(ap);
						}
						break;
					case "outofrange" when arguments.Length == 1:
						lock (Sync)
						{
							InRange.RemoveAll(a => a.Ssid == arguments[0]);
						}
						break;
					case "connect" when arguments.Length == 1:
						Connect(arguments[0]);
						break;
					case "better" when arguments.Length == 1:
						BetterNetworkFound(arguments[0]);
						break;
					default:
						throw DeviceFolder.Unknown(command);
				}
			});
		}

		/// <summary>
		/// Back to one Wi-Fi adapter, no profiles, nothing in range and no history; the settings and
		/// the connected clients stay.
		/// </summary>
		public static void Reset()
		{
			lock (Sync)
			{
				_stats.Clear();
				Profiles.Clear();
				InRange.Clear();
				History.Clear();
				Adapters.Clear();
				Adapters.Add(new Adapter());
			}
		}

		/// <summary>Connects adapter 0 to the access point of that SSID in range, as Windows would.</summary>
		public static void Connect(string ssid)
		{
			lock (Sync)
			{
				ConnectLocked(Adapters[0], FindInRange(ssid), false);
			}
		}

		/// <summary>
		/// AP selection found a better access point (of that SSID, in range) for adapter 0: with AP
		/// selection on (ServiceEnable) it switches to it, otherwise it suggests it.
		/// </summary>
		public static void BetterNetworkFound(string ssid)
		{
			lock (Sync)
			{
				Adapter adapter = Adapters[0];
				AccessPoint ap = FindInRange(ssid);
				if (ServiceEnable != 0)
				{
					ConnectLocked(adapter, ap, true);
					return;
				}
				adapter.Suggested = ap;
				Send("Suggestion", "AP", true, Regex.Escape(ap.Ssid), ap.Csv, adapter.Current?.Csv ?? "", adapter.AdapterMac, adapter.AdapterDescription);
			}
		}

		private static void Notify(IntelConnectEvent e)
		{
			lock (Sync)
			{
				foreach (var client in _clients.Values)
				{
					Deliver(client, e);
				}
			}
		}

		internal static void Accept(Adapter adapter)
		{
			lock (Sync)
			{
				AccessPoint ap = adapter.Suggested;
				if (ap == null)
				{
					return;
				}
				adapter.Suggested = null;
				Send("Suggestion", "AP", false, Regex.Escape(ap.Ssid), ap.Csv, adapter.Current?.Csv ?? "", adapter.AdapterMac, adapter.AdapterDescription);
				ConnectLocked(adapter, ap, true);
			}
		}

		private static AccessPoint FindInRange(string ssid)
		{
			return InRange.Where(a => a.Ssid == ssid).OrderByDescending(a => a.Score).FirstOrDefault()
				?? throw new InvalidOperationException($"'{ssid}' is not in range");
		}

		private static void ConnectLocked(Adapter adapter, AccessPoint ap, bool autoswitch)
		{
			AccessPoint old = adapter.Current;
			adapter.Current = ap;
			string now = DateTime.Now.ToString("o");

			NetworkContext ctx = History.FirstOrDefault(c => c.NetworkID == ap.Ssid);
			if (ctx == null)
			{
				ctx = new NetworkContext { NetworkID = ap.Ssid, IsNew = "True" };
				History.Add(ctx);
			}
			else
			{
				ctx.IsNew = "False";
			}
			ctx.NetworkType = ap.NetworkType;
			ctx.IsSecured = ap.Secured ? "True" : "False";
			ctx.TimeOfLastConnection = now;

			if (autoswitch)
			{
				TelemtrySummaryStatsPerDay day = Today();
				if (old != null && old.Ssid == ap.Ssid)
				{
					day.NumberOfTimes_SwitchedToBetterAP++;
				}
				else
				{
					day.NumberOfTimes_SwitchedToBetterNetwork++;
				}
			}

			Send("ConnectionChange", autoswitch ? "Autoswitch" : "ExternalConnect", true, ap.Csv, old?.Csv ?? "Unknown", adapter.AdapterMac, adapter.AdapterDescription, "WiFi");
			Send("ConnectionStatus", "Connected", true, ap.Csv, "", adapter.AdapterMac, adapter.AdapterDescription, "WiFi");
			string oldName = old == null ? "" : Regex.Escape(old.Ssid);
			string oldCsv = old == null ? "" : ContextCsv("Disconnected", adapter, old, now);
			Send("ConnectionHistory", "HistoryUpdate", true, Regex.Escape(ap.Ssid), ContextCsv("Connected", adapter, ap, now), oldName, oldCsv, "");
		}

		/// <summary>media, adapter guid, interface type, network type, time, secured, internet.</summary>
		private static string ContextCsv(string media, Adapter adapter, AccessPoint ap, string time)
		{
			return $"{media},{adapter.Guid},WiFi,{ap.NetworkType},{time},{(ap.Secured ? "true" : "false")},true";
		}

		private static void Send(string category, string type, bool state, string d1, string d2, string d3, string d4, string d5)
		{
			Notify(new IntelConnectEvent
			{
				evtNamespace = "ExpressConnect", evtCategory = category, evtType = type, evtState = state,
				evtTimestamp = DateTime.Now.ToString("o"),
				evtData1 = d1, evtData2 = d2, evtData3 = d3, evtData4 = d4, evtData5 = d5
			});
		}

		private static TelemtrySummaryStatsPerDay Today()
		{
			string date = DateTime.Now.ToString("o").Substring(0, 10);
			if (!_stats.TryGetValue(date, out var day))
			{
				day = new TelemtrySummaryStatsPerDay { Timestamp = DateTime.Now.Date.ToString("o") };
				_stats[date] = day;
			}
			return day;
		}

		internal static string StatsJson()
		{
			lock (Sync)
			{
				return ToJson(new TelemtrySummaryStats { data_array = _stats.Values.ToArray() });
			}
		}

		internal static void Attach(IntelConnectClient client, IIntelConnectNotifyClient notifyClient)
		{
			if (notifyClient == null)
			{
				lock (Sync)
				{
					_clients.Remove(client);
				}
				// Waits for the event in hand, if any: after this the client gets no more.
				lock (_delivering)
				{
				}
				return;
			}
			lock (Sync)
			{
				_clients[client] = notifyClient;
				Deliver(notifyClient, new IntelConnectEvent
				{
					evtNamespace = "ExpressConnect", evtCategory = "IPC_Connected", evtType = "Pipe", evtState = true,
					evtTimestamp = DateTime.Now.ToString("o"), evtData1 = BootCounter.ToString()
				});
			}
		}

		internal static IIntelConnectNotifyClient ClientOf(IntelConnectClient client)
		{
			lock (Sync)
			{
				return _clients.TryGetValue(client, out var c) ? c : null;
			}
		}

		private static void Deliver(IIntelConnectNotifyClient client, IntelConnectEvent e)
		{
			if (_deliveryThread == null)
			{
				_deliveryThread = new Thread(() =>
				{
					foreach (Action delivery in _deliveries.GetConsumingEnumerable())
					{
						delivery();
					}
				}) { IsBackground = true, Name = "IntelConnect notifications" };
				_deliveryThread.Start();
			}
			var copy = new IntelConnectEvent(e);
			_deliveries.Add(() =>
			{
				lock (_delivering)
				{
					try
					{
						bool attached;
						lock (Sync)
						{
							attached = _clients.ContainsValue(client);
						}
						if (attached)
						{
							client.OnIntelConnectNotification(copy);
						}
					}
					catch (Exception ex)
					{
						Console.Error.WriteLine("IntelConnectService: notification client failed: " + ex.Message);
					}
				}
			});
		}

		internal static string ToJson<T>(T value)
		{
			using (var ms = new MemoryStream())
			{
				new DataContractJsonSerializer(typeof(T)).WriteObject(ms, value);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		internal static T FromJson<T>(string json)
		{
			using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
			{
				return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
			}
		}
	}

	/// <summary>A Wi-Fi adapter of the device.</summary>
	internal sealed class Adapter : IAPS
	{
		internal readonly string Guid = "{" + System.Guid.NewGuid().ToString().ToUpperInvariant() + "}";
		internal AccessPoint Current;
		internal AccessPoint Suggested;

		public string AdapterName => "Wi-Fi";
		public string AdapterDescription => "Wi-Fi adapter (stand-in)";
		public string AdapterMac => "02:00:00:00:00:01";
		public string AdapterHighestPHYClass => "ax";
		public bool Enabled => true;
		public bool RadioEnabled => true;
		public string CurrentConnectStatus => Current == null ? "Disconnected" : "Connected";
		public string CurrentNetwork => Current == null ? "" : $"{Current.Ssid} [Channel {Current.Channel}]";
		public string CurrentNetworkSsid => Current?.Ssid ?? "";
		public string CurrentNetworkBssid => Current?.Bssid ?? "";
		public string SuggestedNetworkSSID => Suggested?.Ssid ?? "";
		public string SuggestedNetworkBSSID => Suggested?.Bssid ?? "";
		public ulong ConnectedLinkRateTX => Current?.LinkRateKbps ?? 0;
		public ulong ConnectedLinkRateRX => Current?.LinkRateKbps ?? 0;
		public ulong ScoreThreshold { get; set; } = 10;
		public bool LatchToPrivateEnabled { get; set; }
		public ulong ScanInterval { get; set; } = 60;

		public List<Candidate> CandidatesList => Candidates(true);
		public List<Candidate> NoProfileCandidatesList => Candidates(false);
		public string CandidatesListJson => IntelConnectService.ToJson(CandidatesList);
		public string NoProfileCandidatesListJson => IntelConnectService.ToJson(NoProfileCandidatesList);

		public string ProfiledNetworksInRangeJson
		{
			get
			{
				lock (IntelConnectService.Sync)
				{
					return IntelConnectService.ToJson(IntelConnectService.InRange.Select(a => a.Ssid)
						.Where(IntelConnectService.Profiles.Contains).Distinct().ToList());
				}
			}
		}

		public List<DenylistEntry> Denylist { get; set; } = new List<DenylistEntry>();

		public string DenylistJson
		{
			get => IntelConnectService.ToJson(Denylist.Select(e => new[] { e.ssid, e.kind }).ToArray());
			set => Denylist = IntelConnectService.FromJson<string[][]>(value).Select(p => new DenylistEntry { ssid = p[0], kind = p.Length > 1 ? p[1] : "any" }).ToList();
		}

		public List<AllowlistEntry> Allowlist { get; set; } = new List<AllowlistEntry>();

		public string AllowlistJson
		{
			get => IntelConnectService.ToJson(Allowlist.Select(e => new[] { e.ssid, e.kind }).ToArray());
			set => Allowlist = IntelConnectService.FromJson<string[][]>(value).Select(p => new AllowlistEntry { ssid = p[0], kind = p.Length > 1 ? p[1] : "any" }).ToList();
		}

		/// <summary>Setting it true connects to the suggested access point.</summary>
		public bool AcceptAPSuggestion
		{
			get => false;
			set
			{
				if (value)
				{
					IntelConnectService.Accept(this);
				}
			}
		}

		/// <summary>Profiled (or not) access points in range that are not denied, best first.</summary>
		private List<Candidate> Candidates(bool profiled)
		{
			lock (IntelConnectService.Sync)
			{
				return IntelConnectService.InRange
					.Where(a => IntelConnectService.Profiles.Contains(a.Ssid) == profiled && !Denylist.Any(d => d.ssid == a.Ssid))
					.OrderByDescending(a => a.Score)
					.Select(a => new Candidate { ssid = a.Ssid, bssid = a.Bssid, score = a.Score.ToString() })
					.ToList();
			}
		}
	}

	/// <summary>The API object a client gets from IntelConnectFactory.</summary>
	internal sealed class IntelConnectClient : IIntelConnect
	{
		public IAPS[] APS
		{
			get
			{
				lock (IntelConnectService.Sync)
				{
					return IntelConnectService.Adapters.ToArray<IAPS>();
				}
			}
		}

		public ulong NumberWifiAdapters => (ulong)IntelConnectService.Adapters.Count;
		public bool IsRunning => true;
		public ulong BootCounter => IntelConnectService.BootCounter;
		public string UpdateArt { get; set; }

		public IIntelConnectNotifyClient NotificationClient
		{
			get => IntelConnectService.ClientOf(this);
			set => IntelConnectService.Attach(this, value);
		}

		public void Bye(int reason)
		{
			IntelConnectService.Attach(this, null);
		}

		public ulong TorritixOptimizerMode { get => IntelConnectService.TorritixOptimizerMode; set => IntelConnectService.TorritixOptimizerMode = value; }
		public ulong ServiceEnable { get => IntelConnectService.ServiceEnable; set => IntelConnectService.ServiceEnable = value; }
		public ulong CBTEnable { get => IntelConnectService.CBTEnable; set => IntelConnectService.CBTEnable = value; }
		public bool DBWMEnable { get => IntelConnectService.DBWMEnable; set => IntelConnectService.DBWMEnable = value; }
		public ulong DBWMProbeMonthBudgetMB { get => IntelConnectService.DBWMProbeMonthBudgetMB; set => IntelConnectService.DBWMProbeMonthBudgetMB = value; }
		public bool RTAudioMode { get => IntelConnectService.RTAudioMode; set => IntelConnectService.RTAudioMode = value; }
		public ulong RTAudioModeMbps { get => IntelConnectService.RTAudioModeMbps; set => IntelConnectService.RTAudioModeMbps = value; }
		public ulong TelemetryConnectionsCSVFileSizeMB { get => IntelConnectService.TelemetryConnectionsCSVFileSizeMB; set => IntelConnectService.TelemetryConnectionsCSVFileSizeMB = value; }
		public ulong BT1MKbps { get => IntelConnectService.BT1MKbps; set => IntelConnectService.BT1MKbps = value; }
		public ulong ScoreDiffPercentage { get => IntelConnectService.ScoreDiffPercentage; set => IntelConnectService.ScoreDiffPercentage = value; }

		public string SystemGuid => IntelConnectService.SystemGuid;

		public string ProfiledNetworksJson
		{
			get
			{
				lock (IntelConnectService.Sync)
				{
					return IntelConnectService.ToJson(IntelConnectService.Profiles.ToList());
				}
			}
		}

		public string TelemtrySummaryStatsJson => IntelConnectService.StatsJson();
		/// <summary>Dual-band simultaneous needs two adapters; the first is then the primary.</summary>
		public string DBSPrimaryAdapterGuid => IntelConnectService.Adapters.Count > 1 ? IntelConnectService.Adapters[0].Guid : "";
		public bool UsingDriverScoring => false;
		public bool VPNFound => false;
		public ulong APScoreMaxDefault => 100;
		public ulong APScoreMaxDefault_AC => 100;
		public ulong APScoreMaxDefault_Mid_AC => 80;
		public ulong APScoreMaxDefault_Low_AC => 60;

		public List<NetworkContext> ConnectedNetworkContext
		{
			get
			{
				lock (IntelConnectService.Sync)
				{
					return IntelConnectService.Adapters.Where(a => a.Current != null)
						.Select(a => IntelConnectService.History.First(c => c.NetworkID == a.Current.Ssid)).ToList();
				}
			}
		}

		public List<NetworkContext> ConnectionHistory
		{
			get
			{
				lock (IntelConnectService.Sync)
				{
					return IntelConnectService.History.ToList();
				}
			}
		}

		public void ClearNetworkContextHistory()
		{
			lock (IntelConnectService.Sync)
			{
				IntelConnectService.History.Clear();
			}
		}

		public bool RemoveNetworkContext(string networkID)
		{
			lock (IntelConnectService.Sync)
			{
				return IntelConnectService.History.RemoveAll(c => c.NetworkID == networkID) > 0;
			}
		}

		/// <summary>Link test of an adapter: the link's score and rate while connected.</summary>
		public string Diag1(int test, int adapterIndex, string options)
		{
			lock (IntelConnectService.Sync)
			{
				Adapter adapter = IntelConnectService.Adapters[adapterIndex];
				AccessPoint ap = adapter.Current;
				if (ap == null)
				{
					return IntelConnectService.ToJson(new Diag1 { status = "error, not connected", apscore = "-1", blast = "0", apclass = "unknown", adapterclass = adapter.AdapterHighestPHYClass });
				}
				return IntelConnectService.ToJson(new Diag1
				{
					status = "ok", apscore = ap.Score.ToString(), blast = (ap.LinkRateKbps / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture),
					apclass = ap.PhyClass, adapterclass = adapter.AdapterHighestPHYClass
				});
			}
		}

		public string ToUnicodeString(string escaped)
		{
			return Regex.Unescape(escaped);
		}
	}
}
