namespace NetworkPlugin
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.IO.Pipes;
	using System.ServiceProcess;
	using System.Reflection;
	using System.Reflection.Emit;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization.Json;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Principal;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;
	using Torritix.Enterprise.Client.Framework;
	using Torritix.Enterprise.Client.Framework.Agent;
	using Torritix.Enterprise.Client.Framework.Request;
	using Contract = Torritix.Enterprise.Client.Framework.Contract;
	using Torritix.Enterprise.Client.Framework.Contract;
	using Torritix.Enterprise.Client.Framework.Contract.Common;
	using Torritix.Enterprise.Client.Framework.Contract.Network;
	using Torritix.Enterprise.Client.Framework.Contract.Notification;
	using Torritix.Enterprise.Client.Framework.Contract.Toast;
	using Torritix.Enterprise.Client.Framework.Scheduler;
	using Torritix.Obviria.Configuration;
	using Torritix.Obviria.Logger;

	using static Torritix.Enterprise.Client.Framework.Request.ClientPermission;
	using static Torritix.Enterprise.Client.Framework.Request.ClientPermissionLevel;

	using runtimeconfig = NetworkPlugin.Settings.Settings;
	using ProxySettings = NetworkPlugin.Settings.ProxySettings;

	using IntelConnect = IntelConnectApi;

	/// <summary>
	/// Provides basic implementation of the most of ICommandRouter methods 
	/// and forces samples to implement some important methods like request processing, user action processing and other
	/// </summary>
	[PluginInfo("D44CE895-55C5-4209-9D7F-510A2FBBBE86", "Network",
		Version = "3.2", Description = "Intel Network plugin that integrates with Torritix Optimizer.")]
	public sealed partial class Network : Plugin<Network>, Torritix.Enterprise.Client.Framework.Contract.Network.INetwork, IntelConnect.IIntelConnectNotifyClient
	{
		internal static readonly Torritix.Obviria.Logger.ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(Network));
		internal static readonly int TelemetryWindowSecsAfterMidnight = 5;

		internal static readonly string _ecnsdriver = "IntcCoSvc"; // Network Service driver
		internal static readonly string _dbwmsvc = "idbwm";       // Dynamic Bandwidth Manager service

		internal static readonly string _ecNetworkService = "Intel Connectivity Network Service";
		internal static readonly string _ecAPSService = "IntelConnectService";
		internal static System.IO.StreamWriter _TelemetryLog = null;
		internal static System.IO.StreamWriter _TelemetryStreamCSV = null;
		internal static System.IO.StreamWriter _TelemetrySystemCSV = null;
		internal static System.IO.StreamWriter _TelemetryPerformanceCSV = null;

		// Machine GUID
		internal static string _MachineGUID = "{00000000-0000-0000-0000-000000000000}";

		internal static IntelConnect.IIntelConnect _IntelConnect = null;
		internal static Mutex _IntelConnectMutex = new Mutex();

		internal static bool NotificationClient_is_set = false;
		internal static string _BootCounterString = "0";

		internal static System.Collections.Generic.IDictionary<string, ECNotificationEventTracker> _EC_EventDictionary = new System.Collections.Generic.Dictionary<string, ECNotificationEventTracker>();
		internal static System.Collections.Generic.List<SavedIntelConnectEvent> _Saved_EC_Hardware_Upgrade = new List<SavedIntelConnectEvent>();
		internal static readonly object _Saved_EC_Hardware_Upgrade_Lock = new Object();
		internal static int _AP_Switch_Info_Score_GainPct = 0;
		internal static string _AP_Switch_Info_New_NetworkName = "";
		internal static string _AP_Switch_Old_Info_NetworkName = "";
		internal static readonly object _Saved_AP_Switch_Info_Lock = new Object();

		internal static Torritix.Enterprise.Client.Framework.Contract.Telemetry.ITelemetry _Telemetry = null;
		internal static Torritix.Enterprise.Client.Framework.Contract.Gains.IGains _Gains = null;

		public static readonly uint DEFAULT_TelemetryTimerIntervalHours = 24;  // default is once every 24 hours
		internal static uint _TelemetryTimerIntervalHours = DEFAULT_TelemetryTimerIntervalHours;

		internal static readonly object _Telemetry_LogFile_Lock = new Object();
		internal static string  _TelemetryLogFileName= "";
		internal static string _TelemetryLogFileName0= "";
		internal static string _TelemetryLogFileName_Temp = "";

		internal static readonly object _Telemetry_StreamsFile_Lock = new Object();
		internal static readonly string _TelemetryStreamCSVHeader= "ID,NAME,DESCRIPTION,CATEGORY,PRIORITY,STARTTIME,STOPTIME,DURATION,TYPE";
		internal static string _TelemetryStreamsCSVFileName = "";
		internal static string _TelemetryStreamsCSVFileName_Temp = "";

		internal static readonly object _Telemetry_SystemFile_Lock = new Object();
		internal static readonly string _Telemetry_SystemCSVHeader= "GUID,Country,SystemModel,SystemManufacturer";
		internal static string _TelemetrySystemCSVFileName = "";
		internal static string _TelemetrySystemCSVFileName_Temp = "";

		internal static readonly object _Telemetry_PerformanceFile_Lock = new Object();
		internal static readonly string _Telemetry_PerformanceCSVHeader= "Timestamp,NumberTimesPrioritizedData,NumberTimesBW90,NumberTimesVM,NumberTimesSwitchAP,NumberTimesSwitchNetwork";
		internal static string _TelemetryPerformanceCSVFileName = "";
		internal static string _TelemetryPerformanceCSVFileName_Temp = "";

		internal static string _TelemetryConnectionsCSVFileName = "";

		internal static string _ApplicationDataPath = "";
		internal static string _NetworkTelemetryFolderPath = "";
		internal static string _DOPath = "";

		internal static System.Collections.Generic.IDictionary<string, APEntry> _AllowedNetworksJsonForUI_Dict = new System.Collections.Generic.Dictionary<string, APEntry>();
		internal static System.Collections.Generic.IDictionary<string, int> _ProfiledNetworks_Dict = new System.Collections.Generic.Dictionary<string, int>();
		internal static System.Collections.Generic.IDictionary<string, int> _Allowlist_Dict = new System.Collections.Generic.Dictionary<string, int>();

		internal static readonly string[] _DefaultNetworkTrafficCategoriesByPriorityList = new string[] {"Conference", "Streaming", "Cloud"};
		internal static readonly int[] _DefaultNetworkTrafficCategoryPriorityAssignmentList = new int[]{2, 3, 4}; // lower value == higher priority
		internal static bool _ICMMode = false;

		private static IntelConnect.IntelConnectEvent _Early_ConnectionStatus_connected = null;

		private External.ExternalService _ExternalService;
		private Torritix.Enterprise.Client.Framework.Contract.Network.NetworkContext last_ctx1;
		private readonly string APSuggestionToastFriendlyName = "BetterScoringNetwork";
		// Scheduler id of the daily telemetry timer.
		private readonly Torritix.Obviria.Scheduler.EventID eventId = (Torritix.Obviria.Scheduler.EventID)SchedulerEvent.OneTimeAction;

		[Flags]
		public enum NLM_CONNECTION_COST_FLAGS : int
		{
			UNKNOWN                      = 0x00,
			UNRESTRICTED                 = 0x01,
			FIXED                        = 0x02,
			VARIABLE                     = 0x04,
			OVERDATALIMIT                = 0x00010000,
			CONGESTED                    = 0x00020000,
			ROAMING                      = 0x00040000,
			APPROACHINGDATALIMIT         = 0x00080000,
		}
		[Flags]
		public enum NetworkInterfaceType_Flags : int
		{
			NETWORKINTERFACETYPE_TYPE_UNKNOWN      = 0x00, // Type is not known or is not associated with a network interface.
			NETWORKINTERFACETYPE_TYPE_WIRED        = 0x01, // Type is a wired network interface.
			NETWORKINTERFACETYPE_TYPE_WIRELESS     = 0x02, // Type is a wireless network interface.
			NETWORKINTERFACETYPE_TYPE_WIRELESS_11AC = 0x04, // Type is a Wi-Fi 11AC network interface.
			NETWORKINTERFACETYPE_TYPE_WIRELESS_11AD = 0x08, // Type is a Wi-Fi 11AD network interface.
			NETWORKINTERFACETYPE_TYPE_WIRELESS_LTE  = 0x10, // Type is a LTE (WWAN) network interface
			NETWORKINTERFACETYPE_TYPE_WIRELESS_PPP  = 0x20, // Type is a PPP network interface
			NETWORKINTERFACETYPE_TYPE_WIRELESS_2_4GHZ = 0x40, // Type is a Wi-Fi 2.4GHz band network interface
			NETWORKINTERFACETYPE_TYPE_WIRELESS_5GHZ = 0x80, // Type is a Wi-Fi 5GHz band network interface
		}

		/// <summary>
		/// Parses two CSV score records (at least six fields each, field 0 like "Score 42", field 5
		/// the network name) and returns the gain of new over old as a rounded percentage. It
		/// returns true once both scores parse and the old score is not negative, even when there
		/// is no gain.
		/// </summary>
		internal static bool ComputeAPSwitchPercentGainAndSave(bool isAutoSwitch, string[] NewCSVItems, string[] OldCSVItems,
			ref bool noOldScoreGiven, ref int PercentGain)
		{
			bool ret = false;
			// PercentGain is reset up front, so every early exit and every failed parse reports 0.
			PercentGain = 0;
			try {
				if (NewCSVItems.Length >= 6 && OldCSVItems.Length >= 6) {
					if (NewCSVItems[0].StartsWith("Score ") &&
					    OldCSVItems[0].StartsWith("Score ")) {
						// Substring(6) skips the "Score " prefix checked above. A non-numeric
						// remainder throws, and the outer catch turns that into a false return.
						int newval = int.Parse(NewCSVItems[0].Substring(6));
						int oldval = int.Parse(OldCSVItems[0].Substring(6));
						// A negative old score means no previous score was supplied. The caller
						// learns this through noOldScoreGiven, and nothing is saved.
						if (oldval < 0) {
							noOldScoreGiven = true;
						} else {
							if (newval > oldval && oldval > 0) {
								// Worked example: old 40, new 50 gives (50-40)/40*100 = 25. A drop,
								// no change or an old score of 0 (no percentage of it) leaves
								// PercentGain at 0, and no gains entry is sent.
								PercentGain = (int)Math.Round((double)(newval - oldval) / (double)oldval * 100);
								// _Gains is fetched from the CommandRouter in SetIGains and may
								// still be null here. In that case the percentage is still
								// computed and saved, just not reported.
								if (_Gains != null) {
									try {
										_Gains.SendGainsData(new Contract.Gains.Entry.NetworkScoreEntry { NetworkScore = PercentGain});
										_Logger?.Info($"ComputeAPSwitchPercentGainAndSave: Network._Gains.SendGainsData NetworkScoreEntry [{PercentGain}] sent");
										Network.WriteTelemetryLog($"ComputeAPSwitchPercentGainAndSave: Network._Gains.SendGainsData NetworkScoreEntry [{PercentGain}] sent");
									} catch (System.Exception e) {
										_Logger?.Error($"ComputeAPSwitchPercentGainAndSave: Network._Gains.SendGainsData(NetworkScoreEntry): Exception {e.Message}");
									}
								}
							}
							ret = true;
							// save "To" SSID, "From" SSID, and Score Percentage gain
							if (isAutoSwitch) {
								SaveAPSwitchInfo(PercentGain, NewCSVItems[5].Trim(), OldCSVItems[5].Trim());
							}
						}
					} else {
						_Logger?.Error($"ComputeAPSwitchPercentGainAndSave: Bad Score strings: new '{NewCSVItems[0]}', old '{OldCSVItems[0]}'");
					}
				}
			} catch (System.Exception e) {
				_Logger?.Error($"ComputeAPSwitchPercentGainAndSave: Score Exception {e.Message}");
			}

			return ret;
		}
		/// <summary>
		/// Updates the in-memory AP switch info and its persisted cache together under one lock.
		/// This lets the constructor restore the same values after a restart.
		/// </summary>
		internal static void SaveAPSwitchInfo(int gainPct, string newname, string oldname)
		{
			try {
				lock (_Saved_AP_Switch_Info_Lock) {
					_AP_Switch_Info_Score_GainPct = gainPct;
					_AP_Switch_Info_New_NetworkName = newname;
					_AP_Switch_Old_Info_NetworkName = oldname;
					runtimeconfig.CacheOfGetAPSwitchGainInfoGain.Value = gainPct;
					runtimeconfig.CacheOfGetAPSwitchGainInfoTo.Value = newname;
					runtimeconfig.CacheOfGetAPSwitchGainInfoFrom.Value = oldname;
					// Persisting inside the lock keeps the saved settings consistent with the
					// three fields written just above.
					Persist.PullAndSaveSettings();
				}
			} catch (System.Exception e) {
				_Logger?.Error($"Save_Hardware_Upgrade_Event: Exception {e.Message}");
			}
		}

		/// <summary>
		/// Sample commands constructor
		/// </summary>
		/// <param name="agent"></param>
		public Network(Torritix.Client.Framework.Interfaces.IAgent agent)
			: base(agent)
		{
			// ICM mode is decided once, at construction. In ICM mode no IntelConnect object is
			// created, so every later _IntelConnect use must check _ICMMode first.
			_ICMMode = NetworkPlugin.Settings.ProxySettings.ICMMode();
			if (!_ICMMode) {
				_IntelConnect = IntelConnect.IntelConnectFactory.CreateIntelConnect
					(External.Art.Make(null), External.Art.Make(null),External.Art.Strobe);
			}

			// Persist must be initialised before the cached AP switch values below are read from
			// runtimeconfig.
			Persist.Initialize();

			// Restore score pct gain value for telemetry pop after restart
			lock (_Saved_AP_Switch_Info_Lock) {
				_AP_Switch_Info_Score_GainPct = runtimeconfig.CacheOfGetAPSwitchGainInfoGain.Value;
				_AP_Switch_Info_New_NetworkName = runtimeconfig.CacheOfGetAPSwitchGainInfoTo.Value;
				_AP_Switch_Old_Info_NetworkName = runtimeconfig.CacheOfGetAPSwitchGainInfoFrom.Value;
			}

			// This relies on _IntelConnect from above. In ICM mode the call does nothing.
			SetTorritixOptimizerInIntelConnectService();
			// File names must be set before rotation, because RotateTelemetryLogFiles works on
			// _TelemetryLogFileName and _TelemetryLogFileName0.
			SetTelemetryLogFileName();
			// Each construction keeps exactly one previous log: Network.log becomes Network0.log,
			// replacing any older Network0.log.
			RotateTelemetryLogFiles();
		}

		/// <summary>
		/// CreateConfigurationHandler() will only be invoked during the construction of Plugin<T> expecting that the instance of FailableConfigurationHandler will always be needed. So the settings should be loaded after Plugin<T>.Initialize(...). 
		/// </summary>
		/// <returns></returns>
		protected override IConfigurationHandler CreateConfigurationHandler()
		{
			_Logger?.Error("Network: CreateConfigurationHandler");

			return new ConfigurationHandler<IntelConnectConfig>();
		}
		protected override Torritix.Enterprise.Client.Framework.Settings.ISettingsLocalization CreateSettingsLocalization()
		{
			_Logger?.Error("Network: CreateSettingsLocalization");

			return null; // If the samples need to support localization or need to initialize something at the time when overriden CreateSettingsLocalization() method is called, you can perform it here. This method will only be invoked once during the construction of Plugin<T> expecting that the instance of ISettingsLocalization will always be needed.
		}

		protected override Torritix.Enterprise.Client.Framework.Settings.SettingsRequestHandler[] CreateSettingsHandler()
		{
			return new Torritix.Enterprise.Client.Framework.Settings.SettingsRequestHandler[] // This method will only be invoked once during the construction of Plugin<T> expecting that the instance of SettingsRequestHandler list will always be needed.
			{
				new Torritix.Enterprise.Client.Framework.Settings.ProxySettingsHandler(NetworkPlugin.Settings.ProxySettings.Create(() => _ExternalService)),

				new Torritix.Enterprise.Client.Framework.Settings.StaticSettingsHandler<NetworkPlugin.Settings.Settings>(true) // Enable default, no client service interface would contain AllowSet() method from this instance of SettingsHandler to be called to grand access to use the Set() method but would call PluginSettings.TrySet(...) method to set values themselves manually in plugin permessively.
			};
		}

		/// <summary>
		/// Builds every telemetry path. The text log goes under ProgramData; the CSV files go under
		/// the framework's local data folder in "network_telemetry".
		/// </summary>
		private static void SetTelemetryLogFileName()
		{
			try {
				_ApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				string DO_PGDATA_FOLDER_GUID = GetDO_PGDATA_FOLDER_GUID();
				// An empty result from the registry lookup selects the default
				// "Torritix\TorritixOptimizer" folder.
				if (DO_PGDATA_FOLDER_GUID.Length > 0) {
					// the data folder name is read from the "DataFolderName" registry value
					_DOPath = Path.Combine(_ApplicationDataPath, DO_PGDATA_FOLDER_GUID + "\\TorritixOptimizer");

				} else {
					// Default for a release version of DO gives us a folder like this in ProgramData
					_DOPath = Path.Combine(_ApplicationDataPath,"Torritix\\TorritixOptimizer");
				}

				_TelemetryLogFileName = _DOPath + "\\Network.log";
				_TelemetryLogFileName0 = _DOPath + "\\Network0.log";
				_TelemetryLogFileName_Temp = _DOPath + "\\Network_Temp.log";

				_Logger?.Info($"SetTelemetryLogFileName: Set: _TelemetryLogFileName = {_TelemetryLogFileName}, _TelemetryLogFileName0 = {_TelemetryLogFileName0}");

				// set network_telemetry folder path in local data folder
				_NetworkTelemetryFolderPath = Path.Combine(Torritix.Enterprise.Client.Framework.Configuration.ApplicationData.LocalFolder, "network_telemetry");
				// CreateDirectory does nothing when the folder already exists, so calling this on
				// every start is harmless.
				Directory.CreateDirectory(_NetworkTelemetryFolderPath);

				_TelemetryStreamsCSVFileName = _NetworkTelemetryFolderPath + "\\NetworkStreams.csv";
				_TelemetryStreamsCSVFileName_Temp = _NetworkTelemetryFolderPath + "\\NetworkStreams_Temp.csv";
				_TelemetrySystemCSVFileName = _NetworkTelemetryFolderPath + "\\NetworkSystem.csv";
				_TelemetrySystemCSVFileName_Temp = _NetworkTelemetryFolderPath + "\\NetworkSystem_Temp.csv";
				_TelemetryPerformanceCSVFileName = _NetworkTelemetryFolderPath + "\\NetworkPerformance.csv";
				_TelemetryPerformanceCSVFileName_Temp = _NetworkTelemetryFolderPath + "\\NetworkPerformance_Temp.csv";

				_TelemetryConnectionsCSVFileName = _NetworkTelemetryFolderPath + "\\NetworkConnections.csv";

			} catch (System.Exception e) {
				string logmessage = $"SetTelemetryLogFileName: Exception - {e.Message} [Failed to set _TelemetryLogFileName/_TelemetryLogFileName0]";
				_Logger?.Error(logmessage);
			}
		}

		internal static void RemoveTelemetryFileFolder()
		{
			try {
				Directory.Delete(_NetworkTelemetryFolderPath, true);
			} catch (System.Exception e) {
				_Logger?.Error($"RemoveTelemetryFileFolder: Failed to remove dir {_NetworkTelemetryFolderPath} - Exception {e.Message}");
			}
		}

		/// <summary>
		/// Must run under _Telemetry_LogFile_Lock, because WriteTelemetryLog holds the same lock
		/// while it may have Network.log open.
		/// </summary>
		private static void RotateTelemetryLogFiles()
		{
			lock (_Telemetry_LogFile_Lock) {
				try {
					// Delete & Move Logs, otherwise just rename
					try {
						_Logger?.Info($"RotateTelemetryLogFiles: MOVE FILE: {_TelemetryLogFileName} --> {_TelemetryLogFileName0}");

						// Delete first, because File.Move throws when the destination already
						// exists. A missing Network.log makes Move throw, which is logged as "no
						// previous file".
						File.Delete(_TelemetryLogFileName0);
						File.Move(_TelemetryLogFileName, _TelemetryLogFileName0);

					} catch (System.Exception) {
						// don't care
						_Logger?.Info($"InitTelemetryLog: MOVE FILE: no previous file");
					}
				} catch (Exception e) {
					string logmessage = $"RotateTelemetryLogFiles: Failed to rotate Network log files - {e.Message}";
					_Logger?.Error(logmessage);
				}
			}
		}

		internal static bool FileExists(string filename)
		{
			try {
				return File.Exists(filename);
			} catch (System.Exception e) {
				string logmessage = $"FileExists: Failed checking {filename} - {e.Message}";
				_Logger?.Error(logmessage);
			}

			return false;
		}
		internal static long FileSize(string filename)
		{
			try {
				FileInfo fi = new FileInfo(filename);
				return fi.Length;
			} catch (System.Exception e) {
				string logmessage = $"FileSize: Failed checking {filename} - {e.Message}";
				_Logger?.Error(logmessage);
			}

			return 0;
		}
		private static void DeleteTelemetryFile(string filename)
		{
			try {
				File.Delete(filename);
			} catch (Exception e) {
				string logmessage = $"DeleteTelemetryFile: Failed to delete {filename} - {e.Message}";
				_Logger?.Error(logmessage);
			}
		}

		/// <summary>
		/// Opens the writer in append mode only when none is open yet, so repeated calls reuse the
		/// same handle. On failure sw stays null.
		/// </summary>
		internal static void OpenTelemetryStreamWriter(ref System.IO.StreamWriter sw, string filename)
		{
			try {
				if (sw == null) {
					// Open new stream 
					sw = File.AppendText(filename);
				}
			} catch (Exception e) {
				string logmessage = $"OpenTelemetryStreamWriter:[filename {filename}] Exception - {e.Message}";
				_Logger?.Error(logmessage);
			}
		}

		/// <summary>
		/// A size limit of 0 means "no logging": the writer is closed, the file is deleted, and
		/// true is returned. For any other limit nothing is touched and false is returned.
		/// </summary>
		internal static bool CheckAndDeleteTelemetryFile(ref System.IO.StreamWriter sw, string filename, uint sizelimitMB)
		{
			// This always takes the System CSV lock, whatever file is passed in. Callers for other
			// files also hold their own file lock around the call.
			lock (_Telemetry_SystemFile_Lock) {
				try {
					if (sizelimitMB == 0) {
						// 1) DELETE ORIG_FILE
						if (sw != null) {
							sw.Flush();
							sw.Close();
							sw = null;
						}
						DeleteTelemetryFile(filename);

						return true;
					}
				} catch (System.Exception e) {
					string logmessage = $"CheckAndDeleteTelemetryFile:[filename {filename}] Exception - {e.Message}";
					_Logger?.Error(logmessage);
				}
			}

			// The return value depends only on sizelimitMB, so it stays true for a zero limit even
			// if the delete failed.
			return (sizelimitMB == 0);
		}
		/// <summary>
		/// Keeps only the newest data once the file exceeds the limit. The tail is copied to
		/// tempfile behind a fresh header, and tempfile then replaces the original.
		/// </summary>
		internal static void TrimTelemetryFile(ref System.IO.StreamWriter sw, string filename, string tempfile, string csvheader, uint sizelimitMB)
		{
			if (CheckAndDeleteTelemetryFile(ref sw, filename, sizelimitMB))
				return; // done, we just deleted the file (when limit = zero)

			// 1) CLOSE ORIG_FILE
			if (sw != null) {
				sw.Flush();
				sw.Close();
				sw = null;
			}

			// 2) TRIM ORIG_FILE
			long sizelimitbytes = (long)sizelimitMB * (long)1000000;
			// The header is rewritten in front of the kept tail, so its length comes out of the
			// budget. Worked example: limit 1 MB with the 87-character streams header gives
			// 1,000,000 - 87 = 999,913 bytes kept from the end.
			sizelimitbytes -= csvheader.Length;
			try {
				FileInfo fi = new FileInfo(filename);
				// A file at or under the limit is left as it is. A limit of 1 or more is always
				// larger than any header here, so the seek offset stays positive.
				if (fi.Length > sizelimitbytes) {
					// a) FILE_stream: open for read at end - sizelimit
					try {
						FileStream fsf = new FileStream(filename, FileMode.Open, FileAccess.Read);

						// The seek lands at an arbitrary byte, possibly inside a line.
						fsf.Seek(-(sizelimitbytes), SeekOrigin.End);
						StreamReader rd = new StreamReader(fsf);

						StreamWriter sw1 = new StreamWriter(tempfile);

						long byteswritten = 0;
						// The first line read after the seek is dropped, because it may be only
						// part of a line.
						string line;
						// skip first (possibly partial) line in rd
						line = rd.ReadLine();

						// write tempfile with header + remaining lines in rd
						sw1.WriteLine(csvheader);
						// byteswritten counts characters without line breaks, so it is only a
						// rough figure for the log.
						while ((line = rd.ReadLine()) != null) {
							sw1.WriteLine(line);
							byteswritten += line.Length;
						}
						sw1.Flush();
						sw1.Close();

						rd.Close();

						// MOVE / RENAME - Overwrite previous csv_orig with csv_temp, delete csv_temp
						File.Delete(filename);
						File.Move(tempfile, filename);

						_Logger?.Info(string.Format($"TrimTelemetryFile: Trimmed File Bytes: {byteswritten}"));
					} catch (System.Exception f) {
						// don't care
						_Logger?.Error($"TrimTelemetryFile: File Exception - {f.Message}");
					}
				}
			} catch (System.Exception e) {
				string logmessage = $"TrimTelemetryFile: Exception - {e.Message}";
				_Logger?.Error(logmessage);
			}
		}

		/* Write to logfile uses string to represent all log messages
		*/
		internal static void WriteLineTelemetry(ref System.IO.StreamWriter sw, uint sizelimitMB, string filename, string tempfile, string csvheader, string line, bool addts = true, bool trim = true)
		{
			try {
				// Open Telemetry log for write if not already open
				OpenTelemetryStreamWriter(ref sw, filename);

				// Guard against having logsize set to 0 (no logging)
				if (CheckAndDeleteTelemetryFile(ref sw, filename, sizelimitMB))
					return; // done, we just deleted the file (when limit = zero)

				if (sw == null) {
					_Logger?.Error($"WriteLineTelemetry: sw is null [abort] {filename}");
					return;
				}
				// The timestamp prefix is used for the text log. The CSV writers pass addts=false
				// so that every row keeps the header's columns.
				if (addts) {
					string nowstr = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff");
					sw.WriteLine("[" + nowstr + "] " + line);
				} else {
					sw.WriteLine(line);
				}
				// Flushing after every line keeps the file size that the trim check reads up to
				// date.
				sw.Flush();
			} catch (Exception e) {
				string logmessage = $"WriteLineTelemetry: Exception - {e.Message}";
				_Logger?.Error(logmessage);
			}

			// Trimming runs even when the write failed, so an oversized file is still cut back.
			if (trim) {
				// Check if it is time to see if we have passed the expected limit
				TrimTelemetryFile(ref sw, filename, tempfile, csvheader, sizelimitMB);
			}
		}
		internal static void WriteTelemetryLog(string line, bool addts = true, bool trim = true)
		{
			lock (_Telemetry_LogFile_Lock) {
				// The text log has no header, so an empty string is passed and the trimmed copy
				// starts straight with data.
				WriteLineTelemetry(ref _TelemetryLog,
					(uint)runtimeconfig.TelemetryLogFileSizeMB.Value,
					_TelemetryLogFileName, _TelemetryLogFileName_Temp, "",
					line, addts, trim);
			}
		}

		internal static void WriteStreamsCSV(string line, bool trim = true)
		{
			lock (_Telemetry_StreamsFile_Lock) {
				WriteLineTelemetry(ref _TelemetryStreamCSV,
					(uint)runtimeconfig.TelemetryStreamCSVFileSizeMB.Value,
					_TelemetryStreamsCSVFileName, _TelemetryStreamsCSVFileName_Temp, _TelemetryStreamCSVHeader,
					line, false, trim);
			}
		}

		internal static void WriteSystemCSV(string line, bool trim = true)
		{
			lock (_Telemetry_SystemFile_Lock) {
				WriteLineTelemetry(ref _TelemetrySystemCSV,
					(uint)runtimeconfig.TelemetrySystemCSVFileSizeMB.Value,
					_TelemetrySystemCSVFileName, _TelemetrySystemCSVFileName_Temp, _Telemetry_SystemCSVHeader,
					line, false, trim);
			}
		}

		internal static bool SystemCSVExists()
		{
			return FileExists(_TelemetrySystemCSVFileName);
		}
		internal static long SystemCSVSize()
		{
			return FileSize(_TelemetrySystemCSVFileName);
		}

		internal static bool PerformanceCSVExists()
		{
			return FileExists(_TelemetryPerformanceCSVFileName);
		}
		internal static long PerformanceCSVSize()
		{
			return FileSize(_TelemetryPerformanceCSVFileName);
		}

		internal static bool StreamsCSVExists()
		{
			return FileExists(_TelemetryStreamsCSVFileName);
		}
		internal static long StreamsCSVSize()
		{
			return FileSize(_TelemetryStreamsCSVFileName);
		}

		internal static bool ConnectionsCSVExists()
		{
			return FileExists(_TelemetryConnectionsCSVFileName);
		}
		internal static long ConnectionsCSVSize()
		{
			return FileSize(_TelemetryConnectionsCSVFileName);
		}
		internal static void DeleteSystemCSV()
		{
			// Passing 0 as the limit reuses the zero-limit branch to close the writer and delete
			// the file.
			CheckAndDeleteTelemetryFile(ref _TelemetrySystemCSV, _TelemetrySystemCSVFileName, 0);
		}

		internal void CloseECAPINotification()
		{
			if (NotificationClient_is_set) {
				_Logger?.Info("CloseECAPINotification:[NotificationClient_is_set=true, set to false] Disconnecting Notification client");

				// Assigning UpdateArt before each access to _IntelConnect follows the pattern used
				// everywhere in this class.
				_IntelConnect.UpdateArt = External.Art.Make(null); // need to update recipient with wPipe eligible socket handle
				_IntelConnect.NotificationClient = null;
				// Bye(1) is the code used for a disconnect followed by possible reconnect here and
				// in OnDeactivate. OnStop uses Bye(0).
				_IntelConnect.Bye(1);
				NotificationClient_is_set = false;
			} else {
				_Logger?.Info("CloseECAPINotification:[NotificationClient_is_set=false] do nothing");
			}
		}

		/// <summary>
		/// Keeps a single live notification registration with the service. If the service's boot
		/// counter still matches the one last reported over the pipe, only the client is
		/// re-attached. Otherwise, or when forced, the API object is rebuilt.
		/// </summary>
		private void CheckAndResetECAPiForNotification(bool force=false)
		{
			if (_ICMMode) {
				return;
			}

			// NOTE: BOOT COUNTER IS SAME IN SERVICE, ALL CLIENTS
			_IntelConnectMutex.WaitOne();
			try {
				if (!force) {
					// _BootCounterString is updated from the "IPC_Connected" notification. A different
					// live value means the service restarted and the old pipe is stale.
					if (_BootCounterString == _IntelConnect.BootCounter.ToString()) {
						if (!NotificationClient_is_set) {
							// send log telemetry even if we don't set client
							WriteTelemetryLog($"Network.CheckAndResetECAPiForNotification _BootCounterString = {_BootCounterString} == live {_IntelConnect.BootCounter.ToString()}, AdvancedCommandsEnabled={ProxySettings.AdvancedCommandsEnabled()}, [IsRunning={_IntelConnect.IsRunning}]");

							NotificationClient_is_set = true;

							_IntelConnect.UpdateArt = External.Art.Make(null); // need to update recipient with wPipe eligible socket handle
							_IntelConnect.NotificationClient = this;
						} else {
							// send log telemetry even if we don't set client
							WriteTelemetryLog($"Network.CheckAndResetECAPiForNotification [NotificationClient_is_set/thread check] _BootCounterString = {_BootCounterString} == live {_IntelConnect.BootCounter.ToString()}, AdvancedCommandsEnabled={ProxySettings.AdvancedCommandsEnabled()}, [IsRunning={_IntelConnect.IsRunning}]");
							_IntelConnect.UpdateArt = External.Art.Make(null); // need to update recipient with wPipe eligible socket handle
							_IntelConnect.NotificationClient = this;
						}
						return;
					}
				}
				// send log telemetry even if we don't reconnect
				if (force) {
					WriteTelemetryLog($"Network.CheckAndResetECAPiForNotification[force] _BootCounterString = {_BootCounterString}, {_IntelConnect.BootCounter.ToString()}, AdvancedCommandsEnabled={ProxySettings.AdvancedCommandsEnabled()} [re-initializing pipe api], [IsRunning={_IntelConnect.IsRunning}]");
				} else {
					WriteTelemetryLog($"Network.CheckAndResetECAPiForNotification _BootCounterString = {_BootCounterString} != live {_IntelConnect.BootCounter.ToString()}, AdvancedCommandsEnabled={ProxySettings.AdvancedCommandsEnabled()} [re-initializing pipe api], [IsRunning={_IntelConnect.IsRunning}]");
				}

				// Unregister before dropping the old instance so that the service stops sending to it.
				CloseECAPINotification();

				// Try to force C# object to be released
				_IntelConnect = null;
				// Forcing a collection and finalizers lets the old object's resources go before a new
				// connection is opened.
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();

				// Open new socket and register to connection again 
				_IntelConnect = IntelConnect.IntelConnectFactory.CreateIntelConnect
					(External.Art.Make(null), External.Art.Make(null),External.Art.Strobe);

				_Logger?.Info($"Network.CheckAndResetECAPiForNotification [set NotificationClient_is_set=true] reconnecting Notification client, [IsRunning={_IntelConnect.IsRunning}]");

				// The flag is set before attaching so that OnStart does not register a second time.
				NotificationClient_is_set = true;

				_IntelConnect.UpdateArt = External.Art.Make(null); // need to update recipient with wPipe eligible socket handle
				_IntelConnect.NotificationClient = this;

				// A new connection may belong to a restarted service, so Optimizer mode is sent again.
				SetTorritixOptimizerInIntelConnectService();

			} finally {
				_IntelConnectMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Throws if the GUID cannot be read or is still the all-zero placeholder. Callers catch
		/// the exception so that activation continues without it.
		/// </summary>
		private void LoadMachineGUID()
		{
			if (_ICMMode) {
				return;
			}

			try {
				_MachineGUID = _ExternalService.SystemGuidValue;

				_Logger?.Info($"LoadMachineGUID: Machine GUID (from EC) = {_MachineGUID}");
			} catch (Exception e) {
				string logmessage = $"LoadMachineGUID: Failed read Machine GUID, EXCEPTION {e.Message}";
				_Logger?.Error(logmessage);
				throw;
			}

			// The placeholder is the initial value of _MachineGUID, so still having it means the
			// lookup produced nothing usable.
			if (_MachineGUID == "{00000000-0000-0000-0000-000000000000}") {
				throw new System.Exception("Failed to get Machine GUID from database");
			}

			string successmessage = $"LoadMachineGUID: Success - _MachineGUID = {_MachineGUID}";
			_Logger?.Info(successmessage);
		}

		/// <summary>
		/// Retried on each notification until a real GUID is loaded. After that the check skips the
		/// lookup.
		/// </summary>
		private void CheckAndLoadMachineGUID()
		{
			if (_ICMMode) {
				return;
			}

			if (_MachineGUID == "{00000000-0000-0000-0000-000000000000}") {
				try {
					LoadMachineGUID();
				} catch (Exception e) {
					string logmessage = $"CheckAndLoadMachineGUID: Failed read Machine GUID, EXCEPTION {e.Message}";
					_Logger?.Error(logmessage);
				}
			}
		}

		/// <summary>
		/// Command activation occurs upon explicit user action
		/// </summary>
		/// <see cref="Command.OnActivate">For more details please look at original API documenation</see>
		protected override void OnActivate()
		{
			lock (_Saved_AP_Switch_Info_Lock) {
				_Logger?.Info($"OnActivate:[_ICMMode={_ICMMode}] Restored AP Switch Gain Info: Gain = {_AP_Switch_Info_Score_GainPct}, To = {_AP_Switch_Info_New_NetworkName}, From = {_AP_Switch_Old_Info_NetworkName}");
			}

			// _ExternalService survives deactivate/activate cycles and is created only once.
			if (_ExternalService == null) {
				_ExternalService = new External.ExternalService(_Logger);
			}
			if (_ExternalService == null) {
				string logmessage = $"OnActivate: Failed to create ExternalService";
				_Logger?.Error(logmessage);

				PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ExternalInitializationFailure, "Failed to create ExternalService");
				return;
			}

			_Logger?.Info($"OnActivate: _ExternalService.OnActivate() - AdvancedCommandsEnabled={ProxySettings.AdvancedCommandsEnabled()} -=> _ExternalService.OnActivate()");
			_ExternalService.OnActivate();
			// Forced so that every activation starts with a newly built notification connection.
			CheckAndResetECAPiForNotification(force:true);

			/* ON_ACTIVATE STAGE 1: check Service and Driver dependencies (not ICM)
			 */
			if (runtimeconfig.CacheOfNetworkState.Value) {
				/* ON_ACTIVATE STAGE 2: check Intel Connectivity Network Service dependency
				 */
				if (!_ExternalService.GetSettingValue<bool>("ServiceAvailable")) {
					string logmessage = $"OnActivate: Intel Connectivity Network Services is not available";
					_Logger?.Error(logmessage);

					// Every dependency failure stops the external service and reports a soft
					// dependency failure with its own code. The plugin state then tells which
					// check failed.
					_ExternalService.OnStop(false);
					PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ExternalFeatureInitFailCode01, $"Intel Connectivity Network Optimizer Services not available");
					return;
				}

				// After a restart, push the cached traffic priority into the service
				_Logger?.Info($"OnActivate: calling HandleChangingTrafficPriority({runtimeconfig.CacheOfTrafficPriority.Value})");
				// e is null here, so a bad cached value is only logged and cannot cancel anything.
				HandleChangingTrafficPriority(runtimeconfig.CacheOfTrafficPriority.Value, null);

				/* ON_ACTIVATE STAGE 3: check Driver dependency (not ICM)
				 */
				ServiceController c = new ServiceController(Network._ecnsdriver);
				try {
					switch (c.Status) {
					case ServiceControllerStatus.Running:
						_Logger?.Info($"OnActivate: found running driver: {Network._ecnsdriver}");
						break;
					case ServiceControllerStatus.StopPending:
					case ServiceControllerStatus.Stopped:
					case ServiceControllerStatus.ContinuePending:
					case ServiceControllerStatus.Paused:
					default:
						// NOTE: May be disabled & marked for deletion, in either case, we can't use driver...
						string logmessage = $"OnActivate: Network Service Driver '{Network._ecnsdriver}' not running - {c.Status}";
						_Logger?.Error(logmessage);

						_ExternalService.OnStop(false);
						PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ExternalFeatureInitFailCode03, $"Network Service Driver not running");

						c?.Dispose();
						return;
					}
				} catch (System.Exception) {
					string logmessage = $"OnActivate: Network Service Driver {Network._ecnsdriver} not found";
					_Logger?.Error(logmessage);

					_ExternalService.OnStop(false);
					PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ExternalFeatureInitFailCode04, $"Network Service Driver not found");

					c?.Dispose();
					return;
				}
				c?.Dispose();

				/* ON_ACTIVATE STAGE 4: check DBWM Service dependency (not ICM)
				 */

				ServiceController sd = new ServiceController(Network._dbwmsvc);
				try {
					switch (sd.Status) {
					case ServiceControllerStatus.Running:
						_Logger?.Info($"OnActivate: Dynamic bandwidth manager service, {Network._dbwmsvc}, is running");
						break;
					// Unlike the driver, this service counts as usable while it is still starting.
					case ServiceControllerStatus.StartPending:
						_Logger?.Info($"OnActivate: Dynamic bandwidth manager service, {Network._dbwmsvc}, is starting...");
						break;
					case ServiceControllerStatus.StopPending:
					case ServiceControllerStatus.Stopped:
					case ServiceControllerStatus.Paused:
					default:
						string logmessage = $"OnActivate: Dynamic bandwidth manager service, {Network._dbwmsvc}, is not running - {sd.Status}";
						_Logger?.Error(logmessage);

						_ExternalService.OnStop(false);
						PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ExternalFeatureInitFailCode05, $"Dynamic bandwidth manager service is not running");

						sd?.Dispose();
						return;
					}
				} catch (System.Exception) {
					string logmessage = $"OnActivate: Dynamic bandwidth manager service, {Network._dbwmsvc}, not found";
					_Logger?.Error(logmessage);

					_ExternalService.OnStop(false);
					PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ExternalFeatureInitFailCode06, $"Dynamic bandwidth manager service not found");

					sd?.Dispose();
					return;
				}
				sd?.Dispose();
			}

			if (!_ICMMode) {
				string nsdbDir = "";
				string nsdbPath = "";
				try {
					nsdbDir = AppDomain.CurrentDomain.BaseDirectory;
					nsdbPath = nsdbDir + "Plugins\\IntelConnectApi.dll";
					// Reading the API DLL's version also proves that the file exists. A missing
					// file is reported as a dependency failure.
					FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(nsdbPath);
					_Logger?.Info(string.Format("OnActivate: Network Plugin version: {0}, IntelConnectApi.dll version = {1}", typeof(Network).Assembly.GetName().Version, fileInfo.FileVersion));
				} catch (Exception e) {
					string logmessage = $"OnActivate: Failed to validate Network Service Database from dir = {nsdbDir}, path = {nsdbPath}, EXCEPTION {e.Message}";
					_Logger?.Error(logmessage);

					_ExternalService.OnStop(false);
					PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ExternalFeatureInitFailCode07, $"Failed to validate Network Service Database");
					return;
				}
			}

			if (!_ICMMode) {
				try {
					// Failure is logged only. CheckAndLoadMachineGUID retries on later
					// notifications.
					LoadMachineGUID();
				} catch (Exception e) {
					string logmessage = $"OnActivate: Failed read Machine GUID, EXCEPTION {e.Message}";
					_Logger?.Error(logmessage);
				}
			}

			SetIGains();

			// Get _Telemetry object - BEFORE we send telemetry
			try {
				// _Telemetry must be set before the first telemetry send, and also before a
				// buffered connection event is replayed.
				_Telemetry = ((PluginPrinciple)this).CommandRouter.Get<Contract.Telemetry.ITelemetry>();

				_ExternalService.PollSendECNS_Telemetry(true, ProxySettings.FlushToTorritixOnActivate());

				// if event has been saved send it now - Telemetry.MachineGUID is now set
				if (_Early_ConnectionStatus_connected != null) {
					_ExternalService.SendTelemetryConnectionStatus_Connected(_Early_ConnectionStatus_connected.evtData1, _Early_ConnectionStatus_connected.evtData4);
					_Early_ConnectionStatus_connected = null;
				}

			} catch (Exception e) {
				_Logger?.Error("OnActivate: Failed to send telemetry data " + e.Message);
				// Outside ICM mode, failing to send telemetry fails activation. In ICM mode it is
				// only logged.
				if (!_ICMMode) {
					_ExternalService.OnStop(false);
					PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.AnalyticsDataCollectionFailure, "Failed to send telemetry data");
					return;
				}
			}

			if (!_ICMMode) {
				Scheduler.EventExpired += this.Scheduler_EventExpired;

				// Registers the daily timer only if it is not already scheduled. An interval of 0
				// disables it.
				if (Scheduler.GetEvents().FirstOrDefault(e => e.EventID == eventId) == null && _TelemetryTimerIntervalHours != 0) {
					// Desired midnight is NEXT DAY - so add 24 hours (86400 sec) to current seconds into day
					DateTime now = DateTime.Now;
					TimeSpan nowtimespan = new TimeSpan(now.Hour, now.Minute, now.Second);
					 // plus additional X (default 5) seconds after midnight
					double adjustedSecs = (86400.0 - nowtimespan.TotalSeconds);
					DateTime nextmidnight = DateTime.Now.AddSeconds(adjustedSecs + TelemetryWindowSecsAfterMidnight);
					Scheduler.RegisterOneTimeEvent(eventId, nextmidnight);

					_Logger?.Info($"OnActivate: {now.ToString()} - Scheduled Telemetry Timer event {nextmidnight.ToString()}");
				}
			}

			((PluginPrinciple)this).PluginSettings.ValueChanging += this.PluginSettings_ValueChanging;
			((PluginPrinciple)this).PluginSettings.ValueChanged += this.PluginSettings_ValueChanged;
			// Busy is the state reported once activation succeeds. The "State" setting toggles it
			// with Active.
			PluginStateInfo = PluginStateInfo.Busy;
		}
		/// <summary>
		/// Command deactivation occurs when the command should pause or end performing its function.
		/// </summary>
		/// <see cref="Command.OnDeactivate">For more details please look at original API documenation</see>
		protected override void OnDeactivate()
		{
			if (!_ICMMode) {
				_Logger?.Info($"OnDeactivate - [ENTRY] stopping timer");

				Scheduler.EventExpired -= this.Scheduler_EventExpired;
			} else {
				_Logger?.Info($"OnDeactivate - [ENTRY][ICM]");
			}

			((PluginPrinciple)this).PluginSettings.ValueChanging -= this.PluginSettings_ValueChanging;
			((PluginPrinciple)this).PluginSettings.ValueChanged -= this.PluginSettings_ValueChanged;

			// Telemetry is sent one last time before the external service shuts down.
			if (_ExternalService != null) {
				// unconditionally send telemetry
				_ExternalService.PollSendECNS_Telemetry(false, false);
				// physical shutdown...
				_ExternalService.OnDeactivate();
			}

			_Telemetry = null;

			if (!_ICMMode) {
				_IntelConnect.UpdateArt = External.Art.Make(null); // need to update recipient with wPipe eligible socket handle
				_IntelConnect.NotificationClient = null;
				_IntelConnect.Bye(1);
			}
			NotificationClient_is_set = false;

			try {
				lock (_Telemetry_LogFile_Lock) {
					// CheckAndDeleteTelemetryFile closes and deletes the file only for a zero
					// limit. Otherwise the writer is closed here. A writer that was never opened
					// is null, and the resulting exception is logged by the catch.
					if (!CheckAndDeleteTelemetryFile(ref _TelemetryLog, _TelemetryLogFileName, (uint)runtimeconfig.TelemetryLogFileSizeMB.Value)) {
						_TelemetryLog.Flush();
						_TelemetryLog.Close();
						_TelemetryLog = null;
					}
				}
			} catch (System.Exception e) {
				_Logger?.Error($"OnDeactivate: Closing Telemetry Log file: EXCEPTION - {e.Message}");
			}

			try {
				lock (_Telemetry_StreamsFile_Lock) {
					if (!CheckAndDeleteTelemetryFile(ref _TelemetryStreamCSV, _TelemetryStreamsCSVFileName, (uint)runtimeconfig.TelemetryStreamCSVFileSizeMB.Value)) {
						_TelemetryStreamCSV.Flush();
						_TelemetryStreamCSV.Close();
						_TelemetryStreamCSV = null;
					}
				}
			} catch (System.Exception e) {
				_Logger?.Error($"OnDeactivate: Closing Telemetry Streams file: EXCEPTION - {e.Message}");
			}

			try {
				lock (_Telemetry_SystemFile_Lock) {
					if (!CheckAndDeleteTelemetryFile(ref _TelemetrySystemCSV, _TelemetrySystemCSVFileName, (uint)runtimeconfig.TelemetrySystemCSVFileSizeMB.Value)) {
						_TelemetrySystemCSV.Flush();
						_TelemetrySystemCSV.Close();
						_TelemetrySystemCSV = null;
					}
				}
			} catch (System.Exception e) {
				_Logger?.Error($"OnDeactivate: Closing Telemetry System file: EXCEPTION - {e.Message}");
			}
		}
		/// <summary>
		/// Command start is dedicated to prepare and startup all additional resources after command activation  
		/// </summary>
		/// <see cref="Command.OnStart">For more details please look at original API documenation</see>
		protected override void OnStart()
		{
			if (_ExternalService != null) {
				_ExternalService.OnStart();
			}

			if (!_ICMMode) {
				if (!NotificationClient_is_set) {
					_Logger?.Error("OnStart - registering for EC Notifications");

					NotificationClient_is_set = true;

					_IntelConnect.UpdateArt = External.Art.Make(null); // need to update recipient with wPipe eligible socket handle
					_IntelConnect.NotificationClient = this;
				} else {
					_Logger?.Error("OnStart");
				}
			}

			// A recalibration requested by the external service while the plugin was stopped is
			// applied on start.
			CheckNeedTimerRecalibration();

			base.OnStart();
		}
		/// <summary>
		/// This command allows the plugin to release / undo all resources that were used by the plugin. 
		/// Things like killing threads and closing files would be a good example. 
		/// </summary>
		/// <see cref="Command.OnStop">For more details please look at original API documenation</see>
		protected override void OnStop()
		{
			DateTime now = DateTime.Now;
			_Logger?.Info($"OnStop - ENTRY - {now.ToString("yyyy.MM.dd HH:mm:ss.fff")}");

			// Each shutdown step has its own try block, so base.OnStop still runs if an earlier
			// step throws.
			try {
				try {
					// Bye(0) is used on final stop, unlike Bye(1) in the reconnect and deactivate
					// paths.
					if (!_ICMMode && NotificationClient_is_set) {
						_IntelConnect.UpdateArt = External.Art.Make(null); // need to update recipient with wPipe eligible socket handle
						_Logger?.Info($"OnStop - after Art");
						_IntelConnect.NotificationClient = null;
						_Logger?.Info($"OnStop - after NotificationClient = null");
						_IntelConnect.Bye(0);
						NotificationClient_is_set = false;
						DateTime now2 = DateTime.Now;
						_Logger?.Info($"{"OnStop"} - AFTER DEREG Notification Client - {now2.ToString("yyyy.MM.dd HH:mm:ss.fff")} - {(now2-now).TotalSeconds} secs since ENTRY");
					}
				} catch (System.Exception e) {
					string logmessage = $"OnStop: Exception closing notification pipe: {e.Message}";
					_Logger?.Error(logmessage);
				}

				try {
					if (_ExternalService != null) {
						_ExternalService.OnStop(true);
						DateTime now2 = DateTime.Now;
						_Logger?.Info($"{"OnStop"} - AFTER _ExternalService.OnStop - {now2.ToString("yyyy.MM.dd HH:mm:ss.fff")} - {(now2-now).TotalSeconds} secs since ENTRY");
					}
				} catch (System.Exception e) {
					string logmessage = $"OnStop: _ExternalService.OnStop -- Exception: {e.Message}";
					_Logger?.Error(logmessage);
				}
				try {
					_Logger?.Info($"OnStop - calling base.OnStop()");

					base.OnStop();
					DateTime now2 = DateTime.Now;
					_Logger?.Info($"{"OnStop"} - AFTER base.OnStop - {now2.ToString("yyyy.MM.dd HH:mm:ss.fff")} - {(now2-now).TotalSeconds} secs since ENTRY");
				} catch (System.Exception e) {
					string logmessage = $"OnStop: base.OnStop -- Exception: {e.Message}";
					_Logger?.Error(logmessage);
				}

			} catch (System.Exception e) {
				string logmessage = $"OnStop: outer Exception: {e.Message}";
				_Logger?.Error(logmessage);
			}

			DateTime now3 = DateTime.Now;
			_Logger?.Info($"{"OnStop"} - EXIT - {now3.ToString("yyyy.MM.dd HH:mm:ss.fff")} - {(now3-now).TotalSeconds} secs since ENTRY");
		}

		/// <summary>
		/// Schedules the next telemetry timer at 5 seconds past a midnight.
		/// </summary>
		private void RecalibrateTimerTarget()
		{
			if (_TelemetryTimerIntervalHours > 0) {
				// Intervals under 48 hours are rounded to one day. Worked example: 72 hours gives
				// 3 days, so the target moves 2 more days past the next midnight. 36 hours still
				// fires every midnight.
				double intervalDays = _TelemetryTimerIntervalHours < 48 ? 1 : (double)_TelemetryTimerIntervalHours/24;

				// Desired midnight is NEXT DAY - so add 24 hours (86400 sec) to current seconds into day
				DateTime now = DateTime.Now;
				TimeSpan nowtimespan = new TimeSpan(now.Hour, now.Minute, now.Second);
					 // plus additional X (default 5) seconds after midnight
				double adjustedSecs = (86400.0 - nowtimespan.TotalSeconds);
				DateTime nextmidnight = DateTime.Now.AddSeconds(adjustedSecs + TelemetryWindowSecsAfterMidnight);
				if (intervalDays > 1) {
					nextmidnight = nextmidnight.AddDays(intervalDays-1);
				}
				Scheduler.RegisterOneTimeEvent(eventId, nextmidnight);

				_Logger?.Info($"RecalibrateTimerTarget: {now.ToString()} - Scheduled next Telemetry Timer event for midnight {nextmidnight.ToString()}");
			}
		}
		private void Scheduler_EventExpired(object source, PluginSchedulerEventArgs e)
		{
			_Logger?.Info(string.Format("Event {0} triggered for {1}", e.ScheduledEvent.EventID, e.ScheduledFor));
			// Other plugin events share the scheduler and are ignored here.
			if (e.ScheduledEvent.EventID == eventId) {
				try {
					OnECTelemetryTimerEvent(source, e, this);
				} finally {
					// The event is one-shot, so it must be registered again after each firing,
					// even a failed one, unless the interval has been set to 0.
					if (_TelemetryTimerIntervalHours != 0) {
						RecalibrateTimerTarget();
					}
				}
			}
		}

		private void CheckNeedTimerRecalibration()
		{
			if (_ICMMode) {
				return;
			}

			// The flag is cleared before recalibrating, so one request causes exactly one
			// reschedule.
			if (_ExternalService != null && _ExternalService._NeedTimerRecalibration) {
				_ExternalService._NeedTimerRecalibration = false;
				RecalibrateTimerTarget();
			}
		}

		private void SetIGains()
		{
			try {
				_Gains = ((PluginPrinciple)this).CommandRouter.Get<Contract.Gains.IGains>();
				_Logger?.Info("SetIGains: Got _Gains");
			} catch (System.Exception e) {
				string logmessage = $"SetIGains: Failed to get _Gains {e.Message}";
				_Logger?.Error(logmessage);
			}
		}

		/// <summary>
		/// The check is exact and case-sensitive. Only "Conference", "Streaming" and "Cloud" pass.
		/// </summary>
		internal static bool IsInDefaultTorritixCategoryArray(string CategoryName)
		{
			foreach (string category in Network._DefaultNetworkTrafficCategoriesByPriorityList) {
				if (category == CategoryName) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Maps these category names to the external service's rule names. Unknown names fall into
		/// "Default", just like "Cloud".
		/// </summary>
		private string BWCCategoryFromECCategory(string ECTrafficCategory)
		{
			switch (ECTrafficCategory) {
			case "Conference":
				return "RealTime";
			case "Streaming":
				return "Streaming";
			case "Cloud":
			default:
				return "Default";
			}
		}

		/// <summary>
		/// Applies a JSON array of exactly three known category names, in priority order, to the
		/// external service. When e is supplied, invalid input cancels the pending setting change.
		/// </summary>
		private void HandleChangingTrafficPriority(string jsonArrayOfString, Torritix.Enterprise.Client.Framework.Settings.ValueChangingEventArgs e)
		{
			try {
				var DeserializeSer = new DataContractJsonSerializer(typeof(string[]));
				// UTF-16 bytes are passed in, and DataContractJsonSerializer detects that
				// encoding. Malformed JSON throws and is only logged, without cancelling.
				var ms = new MemoryStream(Encoding.Unicode.GetBytes(jsonArrayOfString));
				var arrayOfnames = (string[])DeserializeSer.ReadObject(ms);

				if (arrayOfnames != null) {
					if (arrayOfnames.Length == 3) {
						bool errorOccured = false;
						// Every name is checked before any rule is applied, so a bad entry never
						// leaves a half-applied ordering.
						foreach (string name in arrayOfnames) {
							if (!IsInDefaultTorritixCategoryArray(name)) {
								errorOccured = true;
								if (e != null) {
									e.Cancel = true;
								}
								_Logger?.Error($"HandleChangingTrafficPriority: Error: unrecognized name: {name}");
								break;
							}
						}
						if (!errorOccured) {
							int index = 0;
							foreach (string name in arrayOfnames) {
								// Worked example: ["Streaming","Conference","Cloud"] gives
								// Streaming=2, RealTime=3, Default=4. Lower values mean higher
								// priority.
								_ExternalService.SetCategoryRule(BWCCategoryFromECCategory(name), _DefaultNetworkTrafficCategoryPriorityAssignmentList[index]);
								++index;
								// The clamp keeps the index inside the three-slot table. With the
								// length fixed at 3 it never takes effect.
								if (index >= _DefaultNetworkTrafficCategoryPriorityAssignmentList.Length) {
									index = _DefaultNetworkTrafficCategoryPriorityAssignmentList.Length-1;
								}
							}
							if (_Logger != null) {
								string BWC_traffic_categorybyrank = _ExternalService.GetSettingValue<string>("CategoryListBWCJson");
								_Logger?.Info($"HandleChangingTrafficPriority: set: {jsonArrayOfString}");
								_Logger?.Info($"HandleChangingTrafficPriority: cat pri: {BWC_traffic_categorybyrank}");
							}
						}
					} else {
						if (e != null) {
							e.Cancel = true;
						}
						_Logger?.Error($"{"HandleChangingTrafficPriority"}: Error: array length {arrayOfnames.Length} != 3");
					}
				} else {
					if (e != null) {
						e.Cancel = true;
					}
					_Logger?.Error("HandleChangingTrafficPriority: Error: arrayOfnames is null");
				}

			} catch (Exception ex) {
				_Logger?.Error("HandleChangingTrafficPriority: EXCEPTION - " + ex.Message);
			}
		}

		private void PluginSettings_ValueChanged(object sender, Torritix.Enterprise.Client.Framework.Settings.ValueChangedEventArgs e)
		{
			bool tempBool;
			_Logger?.Info($"{"PluginSettings_ValueChanged"}: Value of the property \"{e.Name}\" is changed to \"{e.ValueTo}\"");
			// A "Reset" value of true requests a reset. The switch below still runs on the last
			// name part.
			if (e.Name == (Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName)"Reset" && bool.TryParse(e.ValueTo.ToString(), out tempBool) && tempBool) {
				PluginStateInfo = Contract.Common.PluginStateInfo.ResetRequested;
			}

			CheckNeedTimerRecalibration();

			switch (e.Name.LastPart) {
			case "State":
				if (bool.TryParse(e.ValueTo.ToString(), out tempBool)) {
					if (tempBool) {
						_Logger?.Info("PluginSettings_ValueChanged: PluginStateInfo = PluginStateInfo.Busy");
						PluginStateInfo = PluginStateInfo.Busy;
						CheckAndResetECAPiForNotification(force: true);
					} else {
						_Logger?.Info("PluginSettings_ValueChanged: PluginStateInfo = PluginStateInfo.Busy");
						// Switching the state off reports Active, even though the log text above
						// says Busy.
						PluginStateInfo = PluginStateInfo.Active;
					}
				}
				break;
			case "TrafficPriority":
				try {
					string jsonOfString = e.ValueTo.ToString();
					// By this point the new value is already committed, so null is passed and
					// there is nothing to cancel.
					HandleChangingTrafficPriority(jsonOfString, null);
					_Logger?.Info($"{"PluginSettings_ValueChanged"}: SET {e.Name}. CacheOfTrafficPriority={runtimeconfig.CacheOfTrafficPriority.Value}, EXTERNAL TrafficPriority={_ExternalService.GetSettingValue<string>("TrafficPriority")}");
				} catch (System.Exception ex) {
					_Logger?.Error($"{"PluginSettings_ValueChanged"}:[{e.Name}]: EXCEPTION - {ex.Message}");
				}
				break;
			case "TelemetryTimerIntervalHours":
				uint tempUint;
				if (uint.TryParse(e.ValueTo.ToString(), out tempUint)) {
					HandleChangeTelemetryTimerInterval(tempUint);
				}
				break;

			case "TelemetryConnectionsCSVFileSizeMB":
				ulong tempULong;
				if (ulong.TryParse(e.ValueTo.ToString(), out tempULong)) {
					if (!_ICMMode) {
						_IntelConnect.UpdateArt = External.Art.Make(null); // need to update recipient with wPipe eligible socket handle
						// This is forwarded directly to the service. In ICM mode the setting has
						// no effect.
						_IntelConnect.TelemetryConnectionsCSVFileSizeMB = tempULong;
					}
				}
				break;

			default:
				_Logger?.Error($"{"PluginSettings_ValueChanged"}: {e.Name} to {e.ValueTo} -- do nothing");
				break;
			}

			// Every change is persisted, including ones the switch ignored.
			Persist.PullAndSaveSettings();
		}

		private void PluginSettings_ValueChanging(object sender, Torritix.Enterprise.Client.Framework.Settings.ValueChangingEventArgs e)
		{
			_Logger?.Info($"{"PluginSettings_ValueChanging"}: Value of the property \"{e.Name}\" is about to changed to \"{e.ValueTo}\"");

			// The traffic priority settings are deliberately not validated here. Validation
			// happens in SetNetworkTrafficPriorityStringArray and HandleChangingTrafficPriority.
			switch (e.Name.LastPart) {
			case "TrafficPriority":
			case "CacheOfTrafficPriority":
				_Logger?.Error($"PluginSettings_ValueChanging:[{e.Name}]: IGNORE(break)");
				break;
			default:
				break;

			}
		}

		/// <summary>
		/// This and the following pass-through getters return null, or for the SSID lists an empty
		/// list, when activation has not yet created _ExternalService.
		/// </summary>
		public List<string> GetConnectedNetworkSSID()
		{
			if (_ExternalService != null) {
				return _ExternalService.GetConnectedNetworkSSID();
			}
			return null;
		}

		public bool IsDBSCapable()
		{
			return _ExternalService != null && _ExternalService.IsDBSCapable() == true;
		}

		public bool IsICM()
		{
			return _ICMMode;
		}

		public List<IntelConnect.Candidate> GetCandidatesList()
		{
			if (_ExternalService != null) {
				return _ExternalService.GetCandidatesList();
			}
			return null;
		}
		public List<IntelConnect.Candidate> GetNonCandidatesList()
		{
			if (_ExternalService != null) {
				return _ExternalService.GetNonCandidatesList();
			}
			return null;
		}

		public List<IntelConnect.DenylistEntry> GetDenyList()
		{
			if (_ExternalService != null) {
				return _ExternalService.GetDenyList();
			}
			return null;
		}
		public void SetDenylist(ref List<IntelConnect.DenylistEntry> list)
		{
			if (_ExternalService != null) {
				_ExternalService.SetDenylist(ref list);
			}
		}
		public List<IntelConnect.AllowlistEntry> GetAllowList()
		{
			if (_ExternalService != null) {
				return _ExternalService.GetAllowList();
			}
			return null;
		}
		public void SetAllowlist(ref List<IntelConnect.AllowlistEntry> list)
		{
			if (_ExternalService != null) {
				_ExternalService.SetAllowlist(ref list);
			}
		}

		public bool isLocationServicesToggleOn()
		{
			return IntelConnectPrivacy.LocationPrivacyHelper.isLocationServicesToggleOn();
		}
		public bool isOS_24H2()
		{
			return IntelConnectPrivacy.LocationPrivacyHelper.isOS_24H2();
		}

		/// <summary>
		/// Implements GetNetworkSSID_PreferredList method from INetwork interface to be remotely callable
		/// </summary>
		/// <returns>List of Strings from settings if Operation succeeded else an empty list </returns>
		public List<string> GetNetworkSSIDPreferredList()
		{
			if (_ExternalService != null) { 
				// A new list is returned, so callers cannot change the array held by the external
				// service.
				return new List<string>(_ExternalService.GetNetworkSSIDPreferredList());
			}
			return new List<string>();
		}

		/// <summary>
		/// Called when the console / Intel Connect Service changes the list of allowed APs in settings
		/// </summary>
		/// <param name="preferredSSIDList"></param>
		public bool SetNetworkSSIDPreferredList(List<string> preferredSSIDList)
		{
			// A null list throws ArgumentNullException from ToArray.
			return (_ExternalService != null && _ExternalService.SetNetworkSSIDPreferredList(preferredSSIDList.ToArray()));
		}

		public List<string> GetNetworkSSIDOutOfRangeList()
		{
			if (_ExternalService != null) {
				return new List<string>(_ExternalService.GetNetworkSSIDOutOfRangeList());
			}
			return new List<string>();
		}

		public List<string> GetNetworkSSIDWithinRangeList()
		{
			if (_ExternalService != null) {
				return new List<string>(_ExternalService.GetNetworkSSIDWithinRangeList());
			}
			return new List<string>();
		}

		private Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType TrafficPriorityNameToEnumType(string name)
		{
			switch (name) {
			case "Conference":
				return Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType.RealTime;
			case "Streaming":
				return Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType.Streaming;
			case "Cloud":
			default:
				return Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType.Default;
			}
		}
		/// <summary>
		/// Returns a three-slot array. Null input or fewer than three names gives the default order
		/// RealTime, Streaming, Default. Extra entries are ignored.
		/// </summary>
		private Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType[] TrafficPriorityStringArrayToEnumArray(string[] stringarray)
		{
			if (stringarray != null && stringarray.Length >= 3) {
				return new Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType[] {
					TrafficPriorityNameToEnumType(stringarray[0]),
					TrafficPriorityNameToEnumType(stringarray[1]),
					TrafficPriorityNameToEnumType(stringarray[2])
				};
			} else {
				return new Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType[]{
					Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType.RealTime, 
					Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType.Streaming, 
					Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType.Default };
			}
		}

		/// <summary>
		/// Called when the console / Intel Connect Service requests the current descending order network traffic categories in priority from the settings 
		/// </summary>
		public List<Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType> GetNetworkTrafficPriority()
		{
			Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType[] strpritypearray =  TrafficPriorityStringArrayToEnumArray(GetNetworkTrafficPriorityStringArray());

			return new System.Collections.Generic.List<Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType>(strpritypearray);
		}

		/// <summary>
		/// Called when the console / Intel Connect Service requests an array of strings as a list of the current descending order network traffic categories in priority from the settings 
		/// </summary>
		public string[] GetNetworkTrafficPriorityStringArray()
		{
			// Reads the cached JSON directly. Malformed JSON throws to the caller, and only a JSON
			// null falls back to the default order.
			string jsonOfArray = runtimeconfig.CacheOfTrafficPriority.Value;
			var DeserializeSer = new DataContractJsonSerializer(typeof(string[]));
			var ms = new MemoryStream(Encoding.Unicode.GetBytes(jsonOfArray));
			var strpriorityarray = (string[])DeserializeSer.ReadObject(ms);
			if (strpriorityarray != null) {
				return strpriorityarray;
			} else {
				return new string[]{ "Conference", "Streaming", "Cloud" };
			}
		}

		private string TrafficPriorityEnumToNameType(Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType traffictype)
		{
			switch (traffictype) {
			case Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType.RealTime:
				return "Conference";
			case Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType.Streaming:
				return "Streaming";
			case Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType.Default:
			default:
				return "Cloud";
			}
		}
		/// <summary>
		/// Converts up to the first three types and keeps the count, so
		/// SetNetworkTrafficPriorityStringArray can apply its rules for lengths 0, 1 and 2.
		/// </summary>
		private string[] StringArrayToTrafficPriorityArray(Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType[] trafficpriorityarray)
		{
			if (trafficpriorityarray.Length >= 3) {
				return new string[] {
					TrafficPriorityEnumToNameType(trafficpriorityarray[0]),
					TrafficPriorityEnumToNameType(trafficpriorityarray[1]),
					TrafficPriorityEnumToNameType(trafficpriorityarray[2])
				};
			}
			if (trafficpriorityarray.Length == 2) {
				return new string[] {
					TrafficPriorityEnumToNameType(trafficpriorityarray[0]),
					TrafficPriorityEnumToNameType(trafficpriorityarray[1])
				};
			}
			if (trafficpriorityarray.Length == 1) {
				return new string[] {
					TrafficPriorityEnumToNameType(trafficpriorityarray[0])
				};
			}
			return new string[]{};
		}

		/// <summary>
		/// Called when the console / Intel Connect Service changes the list of enabled network traffic categories in the settings 
		/// </summary>
		public void SetNetworkTrafficPriority(List<Torritix.Enterprise.Client.Framework.Contract.Network.TrafficType> trafficTypeOrderedList)
		{
			SetNetworkTrafficPriorityStringArray(StringArrayToTrafficPriorityArray(trafficTypeOrderedList.ToArray()));
		}

		/// <summary>
		/// Called when the console / Intel Connect Service changes the list of enabled network traffic categories in the settings 
		/// </summary>
		public void SetNetworkTrafficPriorityStringArray(string[] TrafficPriorityList)
		{
			// Both the network state and the OptimizeTraffic setting must be on, and each is
			// rejected with a different fail code.
			if (! runtimeconfig.CacheOfNetworkState.Value) {
				string logmessage = $"Cannot change network setting when Network State is false";
				_Logger?.Error(logmessage);
				throw new NetworkPlugin.Settings.PluginSettingException(FailCode.UnableConnectService, logmessage);
			}
			if (!_ExternalService.GetSettingValue<bool>("OptimizeTraffic")) {
				string logmessage = $"Cannot change network setting when Network OptimizeTraffic is false";
				_Logger?.Error(logmessage);
				throw new NetworkPlugin.Settings.PluginSettingException(FailCode.NotSupported, logmessage);
			}
			if (TrafficPriorityList.Length == 0) {
				// do nothing - special case for setting empty (to restore ordered list on next restart)
				return;
			}
			if (TrafficPriorityList.Length == 2) {
				string logmessage = "SetNetworkTrafficPriority: invalid input (must be array containing 1 or 3 of the prescribed names)";
				_Logger?.Error(logmessage);
				throw new NetworkPlugin.Settings.PluginSettingException(FailCode.InvalidArgument, logmessage);
			}
			if (TrafficPriorityList.Length == 1) {
				if (! IsInDefaultTorritixCategoryArray(TrafficPriorityList[0])) {
					string logmessage = $"SetNetworkTrafficPriority: invalid category name: {TrafficPriorityList[0]}";
					_Logger?.Error(logmessage);
					throw new NetworkPlugin.Settings.PluginSettingException(FailCode.InvalidArgument, logmessage);
				}
				// Worked example: ["Cloud"] builds ["Cloud","Conference","Streaming"]. The
				// remaining names keep their order from the default list.
				string jsonOfArray = "[\"" + TrafficPriorityList[0] + "\"";
				foreach (string item in _DefaultNetworkTrafficCategoriesByPriorityList) {
					if (item != TrafficPriorityList[0]) {
						jsonOfArray += ",\"" + item + "\"";
					}
				}
				jsonOfArray += "]";
				// The cache is written before it is applied. If apply fails, the cache still holds
				// the new order and is re-applied on the next activation.
				runtimeconfig.CacheOfTrafficPriority.Value = jsonOfArray;
				HandleChangingTrafficPriority(jsonOfArray, null);
				Persist.PullAndSaveSettings();
				return;
			}

			// OK, here we have to check that the strings are legit, and all unique
			var jsonString = "[";
			bool needsep = false;
			var list = new List<string>();
			foreach (string ss in TrafficPriorityList) {
				if (! IsInDefaultTorritixCategoryArray(ss)) {
					string logmessage = $"SetNetworkTrafficPriority: invalid category name: {ss}";
					_Logger?.Error(logmessage);
					throw new NetworkPlugin.Settings.PluginSettingException(FailCode.InvalidArgument, logmessage);
				}

				// The duplicate check makes three entries a true permutation of the three
				// categories.
				if (list.Contains(ss)) {
					string logmessage = $"SetNetworkTrafficPriority: invalid duplicate category name: {ss}";
					_Logger?.Error(logmessage);
					throw new NetworkPlugin.Settings.PluginSettingException(FailCode.InvalidArgument, logmessage);
				}

				if (needsep) {
					jsonString += ",";
				}
				jsonString += "\"" + ss + "\"";
				list.Add(ss);
				needsep = true;
			}
			jsonString += "]";

			runtimeconfig.CacheOfTrafficPriority.Value = jsonString;
			HandleChangingTrafficPriority(jsonString, null);
			Persist.PullAndSaveSettings();
		}

		/// <summary>
		/// Implements GetNetworkWiFiDiags method from INetwork interface to be remotely callable
		/// </summary>
		/// <returns>Network diagnostic about WiFi if Operation succeeded </returns>
		public string GetNetworkWiFiDiags()
		{
			if (_ExternalService != null) {
				External.InspectWifiLinkResult result = null;
				bool txtraffic = false;
				return _ExternalService.DoDiag1(ref result, ref txtraffic, true);
			}

			string logmessage = $"unable to perform test, External service is unavailable";
			_Logger?.Error(logmessage);
			throw new NetworkPlugin.Settings.PluginSettingException(FailCode.UnableConnectService, logmessage);
		}
		private bool InspectWifiLink(ref External.InspectWifiLinkResult result)
		{
			return (_ExternalService != null && _ExternalService.InspectWifiLink(ref result));
		}

		public Torritix.Enterprise.Client.Framework.Contract.Network.APSwitchGainInfo GetAPSwitchGainInfo()
		{
			lock (_Saved_AP_Switch_Info_Lock) {
				var retinfo = new Torritix.Enterprise.Client.Framework.Contract.Network.APSwitchGainInfo{
					ToName = _AP_Switch_Info_New_NetworkName,
					FromName = _AP_Switch_Old_Info_NetworkName,
					GainPercentage = _AP_Switch_Info_Score_GainPct
				};
				return retinfo;
			}
		}

		private void HandleChangeTelemetryTimerInterval(uint hours)
		{
			// uint.MaxValue is ignored, as is a value equal to the current one.
			if (_TelemetryTimerIntervalHours != hours && hours < UInt32.MaxValue) {
				_TelemetryTimerIntervalHours = hours;
				if (_TelemetryTimerIntervalHours == 0) {
					Scheduler.UnregisterEvent(eventId);
					_Logger?.Info($"HandleChangeTelemetryTimerInterval: SET _TelemetryTimerIntervalHours to {_TelemetryTimerIntervalHours} [Timer is stopped]");
				} else {
					// A non-zero change takes effect only when the pending timer next fires and
					// RecalibrateTimerTarget runs.
					_Logger?.Info($"HandleChangeTelemetryTimerInterval: SET _TelemetryTimerIntervalHours to {_TelemetryTimerIntervalHours} [do nothing now, will be retuned at next midnight timer pop]");
				}
			} else {
				_Logger?.Info($"HandleChangeTelemetryTimerInterval: IGNORE value {hours}, _TelemetryTimerIntervalHours still {_TelemetryTimerIntervalHours}");
			}
		}
		public void SetTelemetryTimerIntervalHours(uint hours)
		{
			// The value is persisted before it is applied, so a restart keeps it.
			runtimeconfig.TelemetryTimerIntervalHours.Value = hours;
			Persist.PullAndSaveSettings();
			HandleChangeTelemetryTimerInterval(hours);
		}

		public void SetTelemetrySendAPConnectionEvents(bool value)
		{
			runtimeconfig.TelemetrySendAPConnectionEvents.Value = value;
			Persist.PullAndSaveSettings();
		}
		public void SetTelemetrySendAutoSwitchEvents(bool value)
		{
			runtimeconfig.TelemetrySendAutoSwitchEvents.Value = value;
			Persist.PullAndSaveSettings();
		}
		public void SetTelemetrySendPerformanceDataEvents(bool value)
		{
			runtimeconfig.TelemetrySendPerformanceDataEvents.Value = value;
			Persist.PullAndSaveSettings();
		}
		public void SetAllTelemetrySendEnables(bool value)
		{
			runtimeconfig.TelemetrySendAPConnectionEvents.Value = value;
			runtimeconfig.TelemetrySendAutoSwitchEvents.Value = value;
			runtimeconfig.TelemetrySendPerformanceDataEvents.Value = value;
			Persist.PullAndSaveSettings();
		}

		/// <summary>
		/// Implements HelloToast method from INetwork interface to be remotely callable
		/// </summary>
		/// <param name="friendlyName">Specifies friendly name for your instance of Toast Message</param>
		/// <returns>true if toast message added successfully else false</returns>
		public bool HelloToast(string friendlyName)
		{
			// An empty friendly name is rejected, because toasts are later found and removed by
			// that name.
			if (string.IsNullOrEmpty(friendlyName)) {
				return false;
			}

			var toastTitle = "Sample_Toast_Title"; // In production sample, localized values need to be used instead inplace of toastTitle 
			var toastDescription = "Sample_Toast_Description"; // In production sample, localized values need to be used instead inplace of toastDescription 

			var dropDownTitle = "Sample_Dropdown_Title"; // In production sample, localized values need to be used instead inplace of dropDownTitle 
			var dropdown1_text_1 = "Sample_Dropdown_Item_1"; // In production sample, localized values need to be used instead inplace of dropdown 1_text_1
			var dropdown1_text_2 = "Sample_Dropdown_Item_2"; // In production sample, localized values need to be used instead inplace of dropdown 1_text_2

			var dropDownTitle2 = "Sample_Dropdown_Title_2"; // In production sample, localized values need to be used instead inplace of dropDownTitle 
			var dropdown2_text_1 = "Sample_Dropdown_Item_2_1"; // In production sample, localized values need to be used instead inplace of dropdown 2_text_1
			var dropdown2_text_2 = "Sample_Dropdown_Item_2_2"; // In production sample, localized values need to be used instead inplace of dropdown 2_text_2

			// Toast Definition, We recommanded to define all values which do not dynamically change to define as a variable instead of inline value
			var toastDefinition = new GenericActionCenterTemplate(friendlyName /*friendly name*/, nameof(INetwork) /*PluginGuid*/, toastTitle, toastDescription);

			var textBoxTitle = "Sample_TextBox_Title"; // In production sample, localized values need to be used instead inplace of textBoxTitle 
			var textBoxWateromark = "Sample_TextBox_Placeholder"; // In production sample, localized values need to be used instead inplace of textBoxTitle 

			toastDefinition.AddTextBox(textBoxTitle, SampleToastInputKey.HelloTextBoxKey.ToString(), textBoxWateromark);

			toastDefinition.AddDropdown(dropDownTitle, SampleToastInputKey.HelloTextDropdownKey.ToString(), SampleToastDropdownItemKey.HelloDropdownItem2.ToString(), /*Dropdown items*/
				(SampleToastDropdownItemKey.HelloDropdownItem1.ToString(), dropdown1_text_1),
				(SampleToastDropdownItemKey.HelloDropdownItem2.ToString(), dropdown1_text_2));

			toastDefinition.AddDropdown(dropDownTitle2, SampleToastInputKey.HelloTextDropdown2Key.ToString(), SampleToastDropdownItemKey.HelloDropdownItem2Hyphen1.ToString(), /*Dropdown items*/
				(SampleToastDropdownItemKey.HelloDropdownItem2Hyphen1.ToString(), dropdown2_text_1),
				(SampleToastDropdownItemKey.HelloDropdownItem2Hyphen2.ToString(), dropdown2_text_2));

			var toastButtonTitle1 = "Ok"; // In production sample, localized values need to be used instead inplace of toastButtonTitle1 
			toastDefinition.AddButton(toastButtonTitle1, SampleToastAction.HelloOk.ToString());

			var toastButtonTitle2 = "Cancel"; // In production sample, localized values need to be used instead inplace of toastButtonTitle2 
			toastDefinition.AddButton(toastButtonTitle2, SampleToastAction.HelloCancel.ToString());

			var toastContextMenuItemtitle = "Sample_Context_Menu_Item"; // In production sample, localized values need to be used instead inplace of toastContextMenuItemtitle 
			toastDefinition.AddContextMenuItem(toastContextMenuItemtitle, SampleToastAction.HelloContextMenu1.ToString());

			// Get Toast Instance from CommandRouter
			var toast = ((PluginPrinciple)this).CommandRouter.Get<IToast>();

			// Make Toast instance of Toast Definition and add to toast notification 
			return (toast.Add(toastDefinition.ToToast()) == ToastAddRemoveResult.Success);
		}

		public bool SendBetterNetworkSsidToast(string ssid)
		{
			_Logger?.Info($"START - SendBetterNetworkSsidToast()");

			// The SSID goes into the text directly and is also registered for {%ssid%}
			// substitution below.
			string toastDescription = "'" + ssid + "' appears to be a better network connection. Set up your network settings."; // In production sample, localized values need to be used instead inplace of toastDescription 
			// Toast Definition, We recommanded to define all values which do not dynamically change to define as a variable instead of inline value
			var toastDefinition = new TwoButtonToastTemplate(APSuggestionToastFriendlyName , nameof(INetwork) /* PluginGuid */, string.Empty, toastDescription,
				IntelConnectToastAction.LaunchNetworkSettingPage.ToString(), "Configure",
				IntelConnectToastAction.CancelSuggested.ToString(), "Cancel");

			// Substitute {%ssid%} with actual string
			toastDefinition.WordingTokenDictionary.Add("{%ssid%}", ssid);

			// Get Toast Instance from CommandRouter
			IToast toast = ((PluginPrinciple)this).CommandRouter.Get<IToast>();

			// Make Toast instance of Toast Definition and add to toast notification 
			var addresult = toast.Add(toastDefinition.ToToast());
			// Only Success counts. Any other add result is reported as false.
			var retval = (addresult == ToastAddRemoveResult.Success);
			_Logger?.Info($"END - SendBetterNetworkSsidToast({ssid}) - toast.Add() ==>{addresult.ToString()}, returning {retval}");
			return retval;
		}

		/// <summary>
		/// Implements SuggestionAccessPointToast method from INetwork interface to be remotely callable
		/// </summary>
		/// <param name="friendlyName">Specifies friendly name for your instance of Toast Message</param>
		/// <returns>true if toast message added successfully else false</returns>
		public bool SuggestAccessPointToast(string friendlyName, string toast_title, string toast_description)
		{
			if (string.IsNullOrEmpty(friendlyName)) {
				return false;
			}

			_Logger?.Info($"START SuggestAccessPointToast()");

			var toastTitle = "Suggest_AP"; // In production sample, localized values need to be used instead inplace of toastTitle 
			var toastDescription = "Recommend_better_AP_for_connection"; // In production sample, localized values need to be used instead inplace of toastDescription 

			var toastDefinition = new GenericActionCenterTemplate(friendlyName, typeof(INetwork).Name, toastTitle, toastDescription);

			var textBoxTitle = toast_title; // In production sample, localized values need to be used instead inplace of textBoxTitle 
			var textBoxWateromark = toast_description; // In production sample, localized values need to be used instead inplace of textBoxTitle 

			toastDefinition.AddTextBox(textBoxTitle, IntelConnectToastInputKey.HelloTextBoxKey.ToString(), textBoxWateromark);

			var toastButtonTitle1 = "Configure"; // In production sample, localized values need to be used instead inplace of toastButtonTitle1 
			toastDefinition.AddButton(toastButtonTitle1, IntelConnectToastAction.LaunchNetworkSettingPage.ToString());

			var toastButtonTitle2 = "Cancel"; // In production sample, localized values need to be used instead inplace of toastButtonTitle2 
			toastDefinition.AddButton(toastButtonTitle2, IntelConnectToastAction.CancelSuggested.ToString());

			var toastContextMenuItemtitle = "AP Suggestion"; // In production sample, localized values need to be used instead inplace of toastContextMenuItemtitle 
			toastDefinition.AddContextMenuItem(toastContextMenuItemtitle, IntelConnectToastAction.APSuggestionContextMenu1.ToString());

			// Get Toast Instance from CommandRouter
			var toast = ((PluginPrinciple)this).CommandRouter.Get<IToast>();

			// Make Toast instance of Toast Definition and add to toast notification 
			var addresult = toast.Add(toastDefinition.ToToast());
			var retval = (addresult == ToastAddRemoveResult.Success);
			_Logger?.Info($"DONE SuggestAccessPointToast() - [addresult={addresult.ToString()}] return result={retval}");
			return retval;
		}

		public bool RemoveToastFromActionCenterByFriendlyName(string friendlyName)
		{
			if (string.IsNullOrEmpty(friendlyName)) {
				return false;
			}
			return (((PluginPrinciple)this).CommandRouter.Get<IToast>().RemoveToastFromActionCenterByFriendlyName(friendlyName) == ToastAddRemoveResult.Success);
		}

		public bool SendRebootToast()
		{
			// Toast Definition, We recommanded to define all values which do not dynamically change to define as a variable instead of inline value
			var toastDefinition = new RebootRequiredTemplate(nameof(INetwork));

			// Get Toast Instance from CommandRouter
			var toast = ((PluginPrinciple)this).CommandRouter.Get<IToast>();

			// Make Toast instance of Toast Definition and add to toast notification 
			var addresult = toast.Add(toastDefinition.ToToast());
			var retval = (addresult == ToastAddRemoveResult.Success);
			return retval;
		}

		public bool SendAppPerformanceRebootToast()
		{
			// Toast Definition, We recommanded to define all values which do not dynamically change to define as a variable instead of inline value
			var toastDefinition = new RebootRequiredTemplate("IAppPerformance");

			// Get Toast Instance from CommandRouter
			var toast = ((PluginPrinciple)this).CommandRouter.Get<IToast>();

			// Make Toast instance of Toast Definition and add to toast notification 
			var addresult = toast.Add(toastDefinition.ToToast());
			var retval = (addresult == ToastAddRemoveResult.Success);
			return retval;
		}

		public bool SendSuppressionToast(string friendlyName)
		{
			if (string.IsNullOrEmpty(friendlyName)) {
				return false;
			}

			var toastDefinition = new SuppressionToastTemplate(friendlyName, nameof(INetwork), null, null);

			// Get Toast Instance from CommandRouter
			var toast = ((PluginPrinciple)this).CommandRouter.Get<IToast>();

			// Make Toast instance of Toast Definition and add to toast notification 
			var addresult = toast.Add(toastDefinition.ToToast());
			var retval = (addresult == ToastAddRemoveResult.Success);
			return retval;
		}

		/// <summary>
		/// Implements GetCompleteItemList method to be remotely callable.
		/// </summary>
		/// <returns>Copy of the list containing definitions of all settings which are possible to be read or written. </returns>
		public IReadOnlyList<Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem> GetCompleteItemList()
		{
			return ((PluginPrinciple)this).CommandRouter.Get<Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings>().GetItemList();
		}

		public bool AddNetworkPerformanceFeed()
		{
			return true;
		}

		/// <summary>
		/// Sample of remotely callable method, restricted to be executed by local client or external client with administrative level only.
		/// </summary>
		/// <param name="argument">This is just some example of argument to be passed to the method. It is not used anywhere.</param>
		/// <returns> Length of argument or zero if argument==null</returns>
		public int SecuredMethod(string argument)
		{
			if (RequestContext.IsExternal(out var context)) {
				var level = context.PermissionLevel;
			}

			Demand(Administrator);

			return (argument?.Length ?? 0);
		}

		/// <summary>
		/// OnUserAction is raised when the user interacts with the toast messages in the action center. This methodology enables you to react on user actions 
		/// or the user wants to perform recovery actions on an error that appeared in the command.
		/// </summary>
		/// <param name="actionInfo">Specifies information related to user action (user action and input values are include in this parameter). </param>
		protected override void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
		{
			// Names that do not parse as IntelConnectToastAction are dropped before any handling.
			if (!Enum.TryParse(actionInfo.Action, out IntelConnectToastAction toastAction)) {
				_Logger?.Error("OnUserAction: Invalid action");
				return;
			}

			if (toastAction == IntelConnectToastAction.LaunchNetworkSettingPage) {
				_Logger?.Info("OnUserAction: User Click Configure");
			} else if (toastAction == IntelConnectToastAction.ConnectSuggested) {
				_Logger?.Info("OnUserAction: User Click ConnectSuggested");
				if (!_ICMMode) {
					_IntelConnect.UpdateArt = External.Art.Make(null); // need to update recipient with wPipe eligible socket handle
					// Accepting always applies to the first entry in APS.
					_IntelConnect.APS[0].AcceptAPSuggestion = true;
				}
			} else if (toastAction == IntelConnectToastAction.CancelSuggested) {
				// two cancels permanently disable "suggest AP" toasting
				runtimeconfig.NumAPCancels.Value = (uint)runtimeconfig.NumAPCancels.Value + 1u;
				RemoveToastFromActionCenterByFriendlyName(APSuggestionToastFriendlyName);
				if (runtimeconfig.NumAPCancels.Value >= 2) {
					runtimeconfig.EnableToasting.Value = false;
					Persist.PullAndSaveSettings();
					_Logger?.Info($"{"OnUserAction"}: User Click CancelSuggested - NumAPCancels={runtimeconfig.NumAPCancels.Value} - Set EnableToasting to false");
				} else {
					Persist.PullAndSaveSettings();
					_Logger?.Info($"{"OnUserAction"}: User Click CancelSuggested - NumAPCancels={runtimeconfig.NumAPCancels.Value}");
				}
			} else if (toastAction == IntelConnectToastAction.APSuggestionContextMenu1) {
				_Logger?.Info("OnUserAction: User Click APSuggestionContextMenu1");
			}

			if (toastAction == IntelConnectToastAction.HelloOk) {
				_Logger?.Info("OnUserAction: User Click OK");
			} else if (toastAction == IntelConnectToastAction.HelloCancel) {
				_Logger?.Info("OnUserAction: User Click Cancel");
			} else if (toastAction == IntelConnectToastAction.HelloContextMenu1) {
				_Logger?.Info("OnUserAction: User Click HelloContextMenu1");
			}

			if (actionInfo.UserInput != null) {
				foreach (var keyValue in actionInfo.UserInput) {
					// TryParse accepts any number, so IsDefined is also needed to reject values
					// outside the enum.
					if (!Enum.TryParse(keyValue.Key, out IntelConnectToastInputKey inputKey) || !Enum.IsDefined(typeof(IntelConnectToastInputKey), inputKey)) {
						_Logger?.Error("OnUserAction: Invalid User Input Key " + keyValue.Key);
					}
					else if (inputKey == IntelConnectToastInputKey.HelloTextBoxKey) {
						_Logger?.Info("OnUserAction: User types " + keyValue.Value + " in TextBox");
					}
					else {
						if (inputKey == IntelConnectToastInputKey.HelloTextDropdownKey) {
							_Logger?.Info("OnUserAction: SelectionBox 1");
						} else {
							_Logger?.Info("OnUserAction: SelectionBox 2");
						}

						if (!Enum.TryParse(keyValue.Value, out IntelConnectToastDropdownItemKey item) || !Enum.IsDefined(typeof(IntelConnectToastDropdownItemKey), item)) {
							_Logger?.Error("OnUserAction: Invalid User dropdown value " + keyValue.Value);
						} else if (item == IntelConnectToastDropdownItemKey.HelloDropdownItem1) {
							_Logger?.Info("OnUserAction: User selects item 1 in SelectionBox 1");
						} else if (item == IntelConnectToastDropdownItemKey.HelloDropdownItem2) {
							_Logger?.Info("OnUserAction: User selects item 2 in SelectionBox 1");
						} else if (item == IntelConnectToastDropdownItemKey.HelloDropdownItem2Hyphen1) {
							_Logger?.Info("OnUserAction: User selects item 1 in SelectionBox 1");
						} else {
							_Logger?.Info("OnUserAction: User selects item 2 in SelectionBox 2");
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike the pass-through getters, this throws instead of returning null when no external
		/// service exists.
		/// </summary>
		private External.IExternalService GetExternalInstance([System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null)
		{
			if (_ExternalService != null) {
				return _ExternalService;
			}

			string message = $"Unable to call {nameof(INetwork)}.{callerMemberName} because a channel to the update service module was not initialized";
			_Logger?.Error(message);
			throw new PluginInvocationException(message);
		}

		public void SetTorritixOptimizerInIntelConnectService()
		{
			if (!_ICMMode) {
				try {
					// Written only when the mode is 0, which avoids a pipe write on every
					// notification. Errors, including a service that is not running, are only
					// logged.
					if (_IntelConnect.TorritixOptimizerMode == 0) {
						_IntelConnect.UpdateArt = External.Art.Make(null); // need to update recipient with wPipe eligible socket handle
						_Logger.Warn($"SetTorritixOptimizerInIntelConnectService: SET _IntelConnect.TorritixOptimizerMode = 1");
						_IntelConnect.TorritixOptimizerMode = 1;
					}
				} catch (Exception) {
					_Logger.Warn("IntelConnect Service is not available.");
				}
			}
		}

		/// <summary>
		/// "11" alone means plain 802.11. Any other code is appended, so "ac" gives "802.11ac".
		/// </summary>
		internal string GetFull_802_11_HardwareClassName(string shortname)
		{
			if (shortname == "11") {
				return "802.11";
			}

			return "802.11" + shortname;
		}

		/// <summary>
		/// Receives the notification events of the Intel Connect service
		/// </summary>
		public void OnIntelConnectNotification(IntelConnect.IntelConnectEvent ECEvent)
		{
			_Logger?.Info($"OnIntelConnectNotification: GOT EVENT: {ECEvent.evtNamespace} {ECEvent.evtCategory} {ECEvent.evtType} {ECEvent.evtTimestamp} {ECEvent.evtState}");

			// These three run for every event before the ICM and namespace filters. This gives the
			// mode, GUID and timer repeated chances to recover.
			SetTorritixOptimizerInIntelConnectService();
			CheckAndLoadMachineGUID();
			CheckNeedTimerRecalibration();

			if (_ICMMode) {
				return;
			}

			// Only the two namespaces handled below are processed. Other namespaces are dropped
			// silently.
			if (ECEvent.evtNamespace != "ExpressConnect" && ECEvent.evtNamespace != "ICPS") {
				return;
			}

			string dataInfo = $"data1={ECEvent.evtData1}, data2={ECEvent.evtData2}, Reason={ECEvent.evtData3}, data4={ECEvent.evtData4}, data5={ECEvent.evtData5}";

			switch (ECEvent.evtCategory) {
			case "BluetoothActivity": {
				WriteTelemetryLog($"Notification Pipe [BluetoothActivity]: [state={ECEvent.evtState}] bps={ECEvent.evtData1}, data2={ECEvent.evtData2}, data3={ECEvent.evtData3}, data4={ECEvent.evtData4}, data5={ECEvent.evtData5}");
				var transferArgs = new NetworkFileTransferEventContextEventArgs(new NetworkFileTransferEventContext("BluetoothTransfer", ECEvent.evtState));
				((PluginPrinciple)this).CommandRouter.NotifyAll(NetworkFileTransferEvent.DownloadEvent, "Description",
					new List<NotificationArgument> { new NotificationArgument("NetworkFileTransferEventContext", transferArgs) });
				break;
			}
			case "DownloadDetect": {
				WriteTelemetryLog($"Notification Pipe [DownloadDetect]: [state={ECEvent.evtState}] data1={ECEvent.evtData1}, gateway={ECEvent.evtData2}, mbps={ECEvent.evtData3}, dlbw={ECEvent.evtData4}, data5={ECEvent.evtData5}");
				var transferArgs = new NetworkFileTransferEventContextEventArgs(new NetworkFileTransferEventContext("NetworkDownload", ECEvent.evtState));
				((PluginPrinciple)this).CommandRouter.NotifyAll(NetworkFileTransferEvent.DownloadEvent, "Description",
					new List<NotificationArgument> { new NotificationArgument("NetworkFileTransferEventContext", transferArgs) });
				break;
			}
			case "WIFI":
				if (ECEvent.evtType == "ProfiledScanChange") {
					_Logger?.Info($"OnExpressConnectNotification:[type={ECEvent.evtType}]: {dataInfo}");
					WriteTelemetryLog($"Notification Pipe [type={ECEvent.evtType}]: {dataInfo}");
					var scanArgs = new WiFiScanContextEventArgs(new WiFiScanContext(ECEvent.evtData3));
					((PluginPrinciple)this).CommandRouter.NotifyAll(WIFIScanEvent.ProfiledScanChanged, "Description",
						new List<NotificationArgument> { new NotificationArgument("WiFiScanContext", scanArgs) });
				}
				break;
			case "LocationPrivacyToggle":
				_Logger?.Info($"OnExpressConnectNotification:[type={ECEvent.evtType}]: {dataInfo}");
				WriteTelemetryLog($"Notification Pipe [type={ECEvent.evtType}]: {dataInfo}");
				if (!IntelConnectPrivacy.LocationPrivacyHelper.isLocationServicesToggleOn() && IntelConnectPrivacy.LocationPrivacyHelper.isOS_24H2()) {
					var privacyArgs = new LocationPrivacyToggleChangedContextEventArgs(new LocationPrivacyToggleContext(false));
					((PluginPrinciple)this).CommandRouter.NotifyAll(LocationPrivacyToggleEvent.LocationPrivacyToggleChanged, "Description",
						new List<NotificationArgument> { new NotificationArgument("LocationPrivacyToggleChangedContext", privacyArgs) });
				}
				break;
			case "ACM":
				if (ECEvent.evtType == "BestInterface" || ECEvent.evtType == "SecondaryInterface") {
					string interfaceInfo = $"{ECEvent.evtData1}, MAC={ECEvent.evtData2}, CostHex={ECEvent.evtData3}, TLinkS={ECEvent.evtData4}, Unused={ECEvent.evtData5}";
					// "none" means no interface, so the cost is not parsed.
					if (ECEvent.evtData2 == "none") {
						_Logger?.Info($"OnExpressConnectNotification:[{ECEvent.evtType}][MAC NONE]: {interfaceInfo}");
						WriteTelemetryLog($"Notification Pipe [{ECEvent.evtType}][MAC NONE]: {interfaceInfo}");
						break;
					}

					// If parsing fails, TryParse sets netCost to 0. The uint.MaxValue start value
					// matters only as the "unknown" marker in the check below.
					uint netCost = uint.MaxValue;
					if (!uint.TryParse(ECEvent.evtData3, NumberStyles.HexNumber, null, out netCost)) {
						_Logger?.Info($"OnExpressConnectNotification:[{ECEvent.evtType}][NetCost Parse Failed]: {interfaceInfo}");
						WriteTelemetryLog($"Notification Pipe [{ECEvent.evtType}][NetCost Parse Failed]: {interfaceInfo}");
						break;
					}

					string costTag;
					bool restricted = false;
					if (netCost == uint.MaxValue) {
						costTag = $"NetCost Unknown 0x{netCost:X8}";
					} else if ((netCost & (uint)NLM_CONNECTION_COST_FLAGS.FIXED) != 0 || (netCost & (uint)NLM_CONNECTION_COST_FLAGS.VARIABLE) != 0) {
						costTag = $"NetCost 0x{netCost:X8} - RESTRICTED";
						restricted = true;
					} else if (netCost == 0) {
						costTag = $"NetCost 0x{netCost:X8} - UNKNOWN/0";
					} else if ((netCost & (uint)NLM_CONNECTION_COST_FLAGS.UNRESTRICTED) != 0) {
						costTag = $"NetCost 0x{netCost:X8} - UNRESTRICTED";
					} else {
						costTag = $"NetCost 0x{netCost:X8} - Level Unknown";
					}

					_Logger?.Info($"OnExpressConnectNotification:[{ECEvent.evtType}][{costTag}]: {interfaceInfo}");
					WriteTelemetryLog($"Notification Pipe [{ECEvent.evtType}][{costTag}]: {interfaceInfo}");

					// The data limit flags are reported only for restricted connections.
					if (restricted) {
						if ((netCost & (uint)NLM_CONNECTION_COST_FLAGS.APPROACHINGDATALIMIT) != 0) {
							_Logger?.Info($"OnExpressConnectNotification:[{ECEvent.evtType}][{costTag}]: APPROACHING DATA LIMIT");
							WriteTelemetryLog($"Notification Pipe [{ECEvent.evtType}][{costTag}]: APPROACHING DATA LIMIT");
						}
						if ((netCost & (uint)NLM_CONNECTION_COST_FLAGS.OVERDATALIMIT) != 0) {
							_Logger?.Info($"OnExpressConnectNotification:[{ECEvent.evtType}][{costTag}]: OVER DATA LIMIT");
							WriteTelemetryLog($"Notification Pipe [{ECEvent.evtType}][{costTag}]: OVER DATA LIMIT");
						}
					}
				}
				break;
			case "IPC_Connected":
				if (ECEvent.evtType == "Pipe") {
					if (ECEvent.evtState) {
						_Logger?.Info("OnIntelConnectNotification: NOTIFICATION PIPE CONNECTED - boot " + ECEvent.evtData1);
						WriteTelemetryLog("Notification Pipe connected - boot " + ECEvent.evtData1);
						// Records the service boot counter that CheckAndResetECAPiForNotification
						// compares with the live value.
						_BootCounterString = ECEvent.evtData1;
					} else {
						_Logger?.Info("OnIntelConnectNotification: NOTIFICATION PIPE DISCONNECTED - boot " + ECEvent.evtData1);
						WriteTelemetryLog("Notification Pipe disconnected - boot " + ECEvent.evtData1);
					}
				}
				break;
			case "SetDLBW": {
				string dlbwInfo = $"reason = {ECEvent.evtType}, G={ECEvent.evtData1}, {ECEvent.evtData2} mbps";
				if (ECEvent.evtState) {
					_Logger?.Info("OnIntelConnectNotification: Set DLBW: " + dlbwInfo);
				} else {
					_Logger?.Info("OnIntelConnectNotification: Restore DLBW: " + dlbwInfo);
				}
				WriteTelemetryLog("SetDLBW: " + dlbwInfo);
				break;
			}
			case "System":
				if (ECEvent.evtType == "ProfiledNetworksJson") {
					_Logger?.Info("OnIntelConnectNotification:[ProfiledNetworksJson] Profiled APs list has changed.");
				}
				break;
			case "ConnectionHistory":
				if (ECEvent.evtType == "HistoryUpdate") {
					HandleConnectionHistoryEvent(ECEvent);
				}
				break;
			case "ConnectionStatus":
				_Logger?.Info($"OnIntelConnectNotification: ConnectionStatus: reason {ECEvent.evtType}, AP [{ECEvent.evtData1}], interface mac {ECEvent.evtData3}, Adapter {ECEvent.evtData4}");
				WriteTelemetryLog($"ConnectionStatus: reason {ECEvent.evtType}, AP [{ECEvent.evtData1}], interface mac {ECEvent.evtData3}, Adapter {ECEvent.evtData4}");
				if (runtimeconfig.TelemetrySendAPConnectionEvents.Value && ECEvent.evtType == "Connected") {
					// The event counts as Wi-Fi by evtData5, or else by having a non-empty AP name
					// other than "None".
					if (ECEvent.evtData5 == "WiFi" || (ECEvent.evtData1.Length > 0 && ECEvent.evtData1 != "None")) {
						if (_ExternalService != null) {
							_ExternalService.SendTelemetryConnectionStatus_Connected(ECEvent.evtData1, ECEvent.evtData4);
						} else {
							// keep the event until the external service is available
							_Early_ConnectionStatus_connected = ECEvent;
						}
					}
				}
				break;
			case "ConnectionChange":
				HandleConnectionChangeEvent(ECEvent);
				break;
			case "Suggestion":
				if (ECEvent.evtType == "AP") {
					string suggestionInfo = $"ssid {ECEvent.evtData1}, NEW AP [{ECEvent.evtData2}], OLD AP [{ECEvent.evtData3}], interface {ECEvent.evtData4}, Adapter {ECEvent.evtData5}";
					if (ECEvent.evtState) {
						_Logger?.Info("OnIntelConnectNotification: Suggest AP: " + suggestionInfo);
						WriteTelemetryLog("Suggest AP: " + suggestionInfo);
					} else {
						_Logger?.Info("OnIntelConnectNotification: REMOVE AP Suggestion: " + suggestionInfo);
						WriteTelemetryLog("REMOVE AP suggestion: " + suggestionInfo);
					}

					if (runtimeconfig.EnableToasting.Value) {
						if (ECEvent.evtState) {
							try {
								// Any earlier suggestion toast is removed first, so at most one is
								// shown.
								RemoveToastFromActionCenterByFriendlyName(APSuggestionToastFriendlyName);
								// evtData1 arrives escaped. The unescaped form is displayed, and
								// the Unicode conversion is only logged.
								string ssid = Regex.Unescape(ECEvent.evtData1);
								string unicodeSsid = _IntelConnect.ToUnicodeString(ECEvent.evtData1);
								if (SendBetterNetworkSsidToast(ssid)) {
									_Logger?.Info($"OnIntelConnectNotification: SendBetterNetworkSsidToast(orig={ECEvent.evtData1}, uni = {unicodeSsid} / {ssid}) succeeded");
								} else {
									_Logger?.Info($"OnIntelConnectNotification: SendBetterNetworkSsidToast(orig={ECEvent.evtData1}, uni = {unicodeSsid} / {ssid}) failed");
								}
							} catch (System.Exception e) {
								_Logger?.Error("OnIntelConnectNotification: AP Suggestion - Exception " + e.Message);
							}
						} else {
							RemoveToastFromActionCenterByFriendlyName(APSuggestionToastFriendlyName);
						}
					}
				}
				break;
			case "Hardware":
				if (ECEvent.evtType == "UpgradeAP") {
					var keyValuePairs = new List<KeyValuePair<string, string>>();
					BuildTelemtryKVP_HardwareUpgrade(ECEvent, ref keyValuePairs, true, SaveEvent_UpgradeAP);
				} else if (ECEvent.evtType == "UpgradeAdapter") {
					var keyValuePairs = new List<KeyValuePair<string, string>>();
					BuildTelemtryKVP_HardwareUpgrade(ECEvent, ref keyValuePairs, true, SaveEvent_UpgradeAdapter);
				}
				break;
			case "StreamDetect":
				if (ECEvent.evtType == "RTAudio") {
					string timestamp = ECEvent.evtTimestamp;
					string streamId = ECEvent.evtData1;
					try {
						// validates the timestamp
						DateTime.Parse(timestamp, null, DateTimeStyles.RoundtripKind);
						if (ECEvent.evtState) {
							WriteTelemetryLog("CONFERENCE-START " + streamId + " " + timestamp);
						} else {
							WriteTelemetryLog("CONFERENCE-STOP " + streamId + " " + timestamp);
						}
					} catch (System.Exception e) {
						_Logger.Warn("OnIntelConnectNotification - [RTAudio] EXCEPTION - " + e.Message);
					}
				}
				break;
			default:
				_Logger?.Info("OnIntelConnectNotification:[ignore] " + ECEvent.evtTimestamp + ", " + ECEvent.ToString());
				break;
			}
		}

		/// <summary>
		/// Sends NetworkChanged unless ctx1 has the same NetworkID as the previous event's ctx1. A
		/// disconnected ctx1 becomes null, so the next connection always notifies.
		/// </summary>
		private void HandleConnectionHistoryEvent(IntelConnect.IntelConnectEvent ECEvent)
		{
			string historyInfo = $"[{ECEvent.evtType}] data1 {ECEvent.evtData1}, data2 {ECEvent.evtData2}, data3 {ECEvent.evtData3}, data4 {ECEvent.evtData4}";
			_Logger?.Info("OnIntelConnectNotification: ConnectionHistory: " + historyInfo);
			WriteTelemetryLog("ConnectionHistory: " + historyInfo);

			NetworkContext ctx1 = null;
			NetworkContext ctx2 = null;

			// An empty evtData2 means there is no current network context, so the whole event is
			// dropped and last_ctx1 keeps its value.
			if (ECEvent.evtData2.Length > 0) {
				string name1 = Regex.Unescape(ECEvent.evtData1);
				ctx1 = _ExternalService.ExtractNetworkContext(name1, ECEvent.evtData2, true,
					out string media1, out string reserved1, out string tag1, out string netType1, out string time1, out string is1, out string hi1);
				string ctx1Info = $"[{name1}][T={tag1}][M={media1}][t={time1}][NT={netType1}][is={is1}][hi={hi1}][N=true]";
				if (media1 != "Disconnected") {
					WriteTelemetryLog("ConnectionHistory: ctx1: " + ctx1Info);
				} else {
					WriteTelemetryLog("ConnectionHistory: DISCONNECTED ctx1: " + ctx1Info + ", SENDING null for ctx1");
					_Logger?.Info("OnIntelConnectNotification: ConnectionHistory: DISCONNECTED ctx1 - sending null for ctx1");
					ctx1 = null;
				}
			} else {
				WriteTelemetryLog("ConnectionHistory:ABORTING EVENT: INVALID ctx1 (cannot proceed)");
				_Logger?.Info("OnIntelConnectNotification: ConnectionHistory:ABORTING EVENT: INVALID ctx1 (cannot proceed)");
				return;
			}

			if (ECEvent.evtData4.Length > 0) {
				// ctx2 stays null when evtData4 is empty. Unlike ctx1, a disconnected ctx2 is
				// still passed on.
				string name2 = Regex.Unescape(ECEvent.evtData3);
				ctx2 = _ExternalService.ExtractNetworkContext(name2, ECEvent.evtData4, false,
					out string media2, out string reserved2, out string tag2, out string netType2, out string time2, out string is2, out string hi2);
				string ctx2Info = $"[{name2}][T={tag2}][M={media2}][t={time2}][NT={netType2}][is={is2}][hi={hi2}][N=false]";
				if (media2 != "Disconnected") {
					WriteTelemetryLog("ConnectionHistory: ctx2: " + ctx2Info);
				} else {
					WriteTelemetryLog("ConnectionHistory: DISCONNECTED ctx2: " + ctx2Info);
				}
			}

			if (last_ctx1 != null && ctx1 != null && last_ctx1.NetworkID == ctx1.NetworkID) {
				WriteTelemetryLog("ConnectionHistory: SKIP calling CommandRouter.NotifyAll, ctx1.NetworkId = " + ctx1.NetworkID);
				_Logger?.Info("OnIntelConnectNotification: ConnectionHistory: SKIP calling CommandRouter.NotifyAll, ctx1.NetworkId = " + ctx1.NetworkID);
			} else {
				string notifyInfo = "calling CommandRouter.NotifyAll(NetworkContextEvent.NetworkChanged=" + NetworkContextEvent.NetworkChanged.ToString() + " ...)";
				WriteTelemetryLog("ConnectionHistory: " + notifyInfo);
				_Logger?.Info("OnIntelConnectNotification: ConnectionHistory: " + notifyInfo);
				var contextArgs = new NetworkContextEventArgs(ctx1, ctx2);
				((PluginPrinciple)this).CommandRouter.NotifyAll(NetworkContextEvent.NetworkChanged, "Description",
					new List<NotificationArgument> { new NotificationArgument("NetworkContext", contextArgs) });
			}
			// Updated even when the notification was skipped or ctx1 is null, so a null resets
			// duplicate suppression.
			last_ctx1 = ctx1;
		}

		private void HandleConnectionChangeEvent(IntelConnect.IntelConnectEvent ECEvent)
		{
			if (ECEvent.evtType == "ExternalDisconnect") {
				string changeInfo = $"ConnectionChange: reason {ECEvent.evtType}, interface mac {ECEvent.evtData3}, Adapter {ECEvent.evtData4}";
				_Logger?.Info("OnIntelConnectNotification: " + changeInfo);
				WriteTelemetryLog(changeInfo);
			} else if (ECEvent.evtType == "ExternalConnect" && ECEvent.evtData2 == "Unknown") {
				string changeInfo = $"ConnectionChange: reason {ECEvent.evtType}, NEW AP [{ECEvent.evtData1}], interface mac {ECEvent.evtData3}, Adapter {ECEvent.evtData4}";
				_Logger?.Info("OnIntelConnectNotification: " + changeInfo);
				WriteTelemetryLog(changeInfo);
			} else {
				string changeInfo = $"ConnectionChange: reason {ECEvent.evtType}, NEW AP [{ECEvent.evtData1}], OLD AP [{ECEvent.evtData2}], interface mac {ECEvent.evtData3}, Adapter {ECEvent.evtData4}";
				_Logger?.Info("OnIntelConnectNotification: " + changeInfo);
				WriteTelemetryLog(changeInfo);

				if (ECEvent.evtType == "Autoswitch") {
					if (_Gains == null) {
						SetIGains();
					}
					if (_ExternalService != null) {
						_ExternalService.SendTelemetryAutoswitch(ECEvent.evtData1, ECEvent.evtData2, ECEvent.evtData4);
					} else {
						// Without the external service the gain is computed locally, from
						// comma-separated score records, where field 0 is the score and field 5
						// the network name.
						try {
							string[] newItems = ECEvent.evtData1.Split(new char[]{','});
							string[] oldItems = ECEvent.evtData2.Split(new char[]{','});
							bool noOldScoreGiven = false;
							int percentGain = 0;
							ComputeAPSwitchPercentGainAndSave(true, newItems, oldItems, ref noOldScoreGiven, ref percentGain);
						} catch (System.Exception e) {
							_Logger?.Error("OnIntelConnectNotification: Score Gain computation - Exception " + e.Message);
						}
					}
				}
			}
		}

		internal static string NetworkInterfaceType2String(int value)
		{
			try {
				// The type sits in the bits above the low byte. Worked example: 0x0302 gives 3,
				// which is then shown by its enum name. A value with no enum member prints as the
				// number, and no exception is thrown.
				var interfaceType = (KillerNetworkServiceLib.NetworkInterfaceType_Type)((value & ~0xFF) >> 8);
				return interfaceType.ToString();
			} catch (System.Exception e) {
				_Logger.Warn($"NetworkInterfaceType2String({value}) - EXCEPTION - {e.Message}");
			}
			return "UNDEFINED";
		}

		internal static string GetDO_PGDATA_FOLDER_GUID()
		{
			Microsoft.Win32.RegistryKey key = null;
			try {
				// A missing key in the chain makes OpenSubKey return null and the next call throw.
				// The catch then falls through to return "".
				key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Torritix").OpenSubKey("TorritixOptimizer");
				if (key != null) {
					object value = key.GetValue("DataFolderName");
					if (value != null) {
						string folderName = (string)value;
						key.Close();
						return folderName;
					}
				}
			} catch (System.Exception e) {
				Console.WriteLine("GetDO_PGDATA_FOLDER_GUID: Exception " + e.Message);
			}

			// The key is closed on every path that does not return the folder name.
			if (key != null) {
				key.Close();
			}
			return "";
		}

		public IReadOnlyList<NetworkContext> GetConnectedNetworks()
		{
			if (_ExternalService != null) {
				return _ExternalService.GetConnectedNetworks();
			}
			return null;
		}

		public IReadOnlyList<NetworkContext> GetNetworkContextHistory()
		{
			if (_ExternalService != null) {
				return _ExternalService.GetNetworkContextHistory();
			}
			return null;
		}

		public void ClearNetworkContextHistory()
		{
			if (_ExternalService != null) {
				_ExternalService.ClearNetworkContextHistory();
				return;
			}
			string logmessage = "External Service unavailable while trying to Clear Network History";
			_Logger?.Error(logmessage);
		}

		public bool RemoveNetworkContext(string NetworkID)
		{
			return _ExternalService != null && _ExternalService.RemoveNetworkContext(NetworkID);
		}
	}
}
