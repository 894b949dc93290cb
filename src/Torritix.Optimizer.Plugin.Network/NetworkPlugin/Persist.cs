/*
 * Keeps a JSON file of the network plugin's settings in step with the live values in
 * NetworkPlugin.Settings.Settings, using one shared PersistedSettings instance between the two.
 * Initialize builds the file path, loads the file into that instance (or falls back to a new one)
 * and then syncs in two directions. Fields the file does not list are filled from the live
 * settings, and fields it does list are pushed into the live settings. PullAndSaveSettings goes
 * the other way: it copies every live value into the instance and rewrites the whole file as a
 * single JSON line. Initialize must run first, because before it the path is empty and the
 * instance is null, and the save steps only log an error and return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace NetworkPlugin
{
    internal class Persist
    {
        /// <summary>
        /// Shares the logger held by Network, and most uses check it for null first.
        /// </summary>
        private static readonly Torritix.Obviria.Logger.ILog _Logger = Network._Logger;

        /// <summary>
        /// The Open helpers open the writer and reader only when needed, and both are set back to
        /// null after each write or read, so every call works on a freshly opened file.
        /// </summary>
        internal static StreamWriter _Persist_wr = null;
        internal static StreamReader _Persist_rd = null;
        /// <summary>
        /// Full path of the JSON file, empty until Initialize sets it.
        /// </summary>
        internal static string _PersistFileName = "";
        internal static readonly object _Persist_Lock = new object();
        /// <summary>
        /// The in-memory copy of all persisted values. It is null until LoadSettings runs, and
        /// every path through LoadSettings leaves it non-null.
        /// </summary>
        private static PersistedSettings _settings = null;


        /// <summary>
        /// Sets up the file path, loads the file and pushes its values into the live settings. Call
        /// it before PullAndSaveSettings or GetSettings.
        /// </summary>
        public static void Initialize()
        {
            string specialFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            string folder;
            string PGDATA_FOLDER_GUID = Network.GetDO_PGDATA_FOLDER_GUID();
            // With a non-empty folder value V the folder is
            // <CommonApplicationData>\V\TorritixOptimizer\, and otherwise
            // <CommonApplicationData>\Torritix\TorritixOptimizer\. The trailing backslash lets the
            // file name be appended by plain concatenation.
            if (PGDATA_FOLDER_GUID.Length > 0)
                folder = System.IO.Path.Combine(specialFolder,PGDATA_FOLDER_GUID+@"\TorritixOptimizer\");
            else
                folder = System.IO.Path.Combine(specialFolder, @"Torritix\TorritixOptimizer\");
            // The folder must already exist, because File.CreateText does not create directories.
            // Its exception is logged by OpenPersistStreamWriter, which then leaves the writer
            // null.
            _PersistFileName = folder + "NetworkPluginSettings.json";
            // Order matters here. The path must be set before LoadSettings reads the file, and
            // SyncPersistWithSettings needs the _settings that LoadSettings creates.
            LoadSettings();
            SyncPersistWithSettings();
        }


        /// <summary>
        /// Opens the file only when sw is null, so an already open writer is reused.
        /// File.CreateText creates the file or truncates an existing one. On failure sw stays null,
        /// and the caller must check it.
        /// </summary>
        internal static void OpenPersistStreamWriter(ref StreamWriter sw, String filename)
        {
            try
            {
                if (sw == null)
                    sw = File.CreateText(filename);
            }
            catch (Exception e)
            {
                String logstr = "Persist.OpenTelemetryStreamWriter:[filename " + filename + "] Exception - " + e.Message;
                if (_Logger != null)
                    _Logger.Error(logstr);
            }
        }


        /// <summary>
        /// Uses the same pattern for reading: it opens the file only when sr is null, and on
        /// failure it leaves sr null for the caller to check.
        /// </summary>
        internal static void OpenPersistStreamReader(ref StreamReader sr, String filename)
        {
            try
            {
                if (sr == null)
                    sr = File.OpenText(filename);
            }
            catch (Exception e)
            {
                String logstr = "Persist.OpenPersistStreamReader:[filename " + filename + "] Exception - " + e.Message;
                if (_Logger != null)
                    _Logger.Error(logstr);
            }
        }


        /// <summary>
        /// Replaces the whole content of the file with line plus a newline, since the writer is
        /// opened with truncation and closed after this single write.
        /// </summary>
        internal static void WriteToPersistenceFile(string line)
        {
            OpenPersistStreamWriter(ref _Persist_wr, _PersistFileName);

            if (_Persist_wr == null)
            {
                if (_Logger != null)
                    _Logger.Error("Persist.WriteToPersistenceFile: sw is null [abort] " + _PersistFileName);

                return;
            }

            try
            {
                // A failed WriteLine is only logged, and the writer is still flushed and closed
                // below.
                _Persist_wr.WriteLine(line);
            }
            catch (Exception e)
            {
                String logstr = "Persist.WriteToPersistenceFile: Writeline: Exception - " + e.Message;
                if (_Logger != null)
                    _Logger.Error(logstr);
            }

            try
            {
                _Persist_wr.Flush();
                _Persist_wr.Close();
            }
            catch (Exception e)
            {
                String logstr = "Persist.WriteToPersistenceFile: Exception - " + e.Message;
                if (_Logger != null)
                    _Logger.Error(logstr);
            }
            // Cleared even if Close threw, so the next call opens a new writer instead of reusing
            // a broken one.
            _Persist_wr = null;
        }


        /// <summary>
        /// Returns the whole text of the file, or an empty string if the reader cannot be opened or
        /// ReadToEnd fails. A missing file is reported by throwing instead.
        /// </summary>
        internal static string ReadFromPersistenceFile()
        {
            String ret = "";
            if (!Network.FileExists(_PersistFileName))
            {
                if (_Logger != null)
                    _Logger.Error("ReadFromPersistenceFile: file [" + _PersistFileName + "] does not exist.");

                // LoadSettings recognises this case by its exception type and skips error logging
                // for it, so a first run with no file stays quiet.
                throw new FileNotFoundException();
            }
            else
                if (_Logger != null)
                    _Logger.Error("ReadFromPersistenceFile: found file [" + _PersistFileName + "]");

            OpenPersistStreamReader(ref _Persist_rd, _PersistFileName);

            if (_Persist_rd == null)
            {
                if (_Logger != null)
                    _Logger.Error("ReadFromPersistenceFile: sr is null [abort] " + _PersistFileName);

                return ret;
            }

            try
            {
                ret = _Persist_rd.ReadToEnd();
            }
            catch (Exception e)
            {
                String logstr = "PersistReadFromPersistenceFile: ReadToEnd: Exception - " + e.Message;
                if (_Logger != null)
                    _Logger.Error(logstr);
            }

            try
            {
                _Persist_rd.Close();
            }
            catch (Exception e)
            {
                String logstr = "Persist.ReadFromPersistenceFile: Exception - " + e.Message;
                if (_Logger != null)
                    _Logger.Error(logstr);
            }

            // Cleared so that the next read opens the file again from the start.
            _Persist_rd = null;

            return ret;
        }


        // this gets the actual values for everything
        public static void PullAndSaveSettings()
        {
            // PULL must come first, because SaveSettings writes whatever _settings holds and PULL
            // refreshes it from the live settings. No try guards PULL, so an exception there skips
            // the save.
            PULL();
            SaveSettings();
        }


        // save actual values
        internal static void SaveSettings()
        {
            // Null only before LoadSettings has run.
            if (_settings == null)
            {
                _Logger.Error("Persist.SaveSettings: _settings is null!");
                return;
            }

            // FieldsSaved becomes a new list holding every name in AllFields. The next load then
            // treats each value in the file as valid and pushes it into the live settings.
            try
            {
                // Save off List of all available in the _settings FieldsSaved field
                _settings.FieldsSaved = new List<string>(_settings.AllFields);

                // PersistedSettings has no DataContract attribute, so the serializer handles it as
                // a plain type and uses its member names as the JSON keys.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(PersistedSettings));
                MemoryStream stream = new MemoryStream();
                ser.WriteObject(stream, _settings);
                // Rewind before reading, otherwise ReadToEnd starts at the end of the written JSON
                // and returns an empty string.
                stream.Position = 0;
                StreamReader sr = new StreamReader(stream);
                string streamString = sr.ReadToEnd();
                sr.Close();
                // The JSON arrives as one string and becomes the only line of the file, replacing
                // any earlier content.
                WriteToPersistenceFile(streamString);
            }
            catch (Exception e)
            {
                String logstr = "Persist.SaveSettings: Exception - " + e.Message;
                if (_Logger != null)
                    _Logger.Error(logstr);
            }
        }


        // load persisted values into _settings, then those values are PULLed into the real Settings and then the PUSH
        internal static void LoadSettings()
        {
            // A missing file, an empty string, unreadable JSON and a null deserialized result all
            // end in the catch below; a null result fails on the FieldsSaved access.
            try
            {
                string jsonString = ReadFromPersistenceFile();
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(PersistedSettings));
                MemoryStream stream = new MemoryStream(System.Text.ASCIIEncoding.ASCII.GetBytes( jsonString));
                _settings = (PersistedSettings) ser.ReadObject(stream);
                // An empty or absent FieldsSaved is only logged. SyncPersistWithSettings then
                // fills every field from the live settings and pushes nothing back.
                if ((_settings.FieldsSaved == null) || (_settings.FieldsSaved.Count == 0))
                {
                    if (_Logger != null)
                        _Logger.Info("Persist.LoadSettings: _settings.FieldsSaved is empty");
                }
            }
            catch (Exception e)
            {
                // This is an exact type comparison, so only FileNotFoundException itself stays
                // silent and any other failure is logged.
                if (e.GetType() != typeof(FileNotFoundException) )
                {
                    String logstr = "Persist.LoadSettings: Exception - " + e.Message;
                    if (_Logger != null)
                        _Logger.Error(logstr);
                }

                // A new instance has FieldsSaved null, so the sync that follows treats every field
                // as unsaved. For example, a first run with no file yields a default instance; the
                // sync copies all 20 live values into it and changes no live setting.
                _settings = new PersistedSettings();
            }
        }


        /// <summary>
        /// True only for a name listed in a non-empty FieldsSaved, so with FieldsSaved null or
        /// empty every name counts as unsaved. Matching is exact and case-sensitive.
        /// </summary>
        private static bool WasSavedToFile(string fieldname)
        {
            return ((_settings.FieldsSaved != null) && (_settings.FieldsSaved.Count > 0) && (_settings.FieldsSaved.Contains(fieldname)));
        }


        //1. PULL in values from Settings.cs
        private static void PULL()
        {

            // PULL copies all 20 live values into _settings without looking at FieldsSaved. A
            // property added to PersistedSettings needs a line here, as well as an AllFields entry
            // and a case in each switch of SyncPersistWithSettings.
            if (_settings == null)
            {
                String logstr = "Persist.PULL: _settings is null!";
                if (_Logger != null)
                    _Logger.Error(logstr);

                return;
            }

            //IntelConnect
            _settings.CacheOfLastDBID = (String)(NetworkPlugin.Settings.Settings.CacheOfLastDBID.Value);
            _settings.EnableToasting = (Boolean)(NetworkPlugin.Settings.Settings.EnableToasting.Value);
            _settings.NumAPCancels =(UInt32)(NetworkPlugin.Settings.Settings.NumAPCancels.Value);
                
            //Telemetry
            _settings.TelemetryTimerIntervalHours = (UInt32)(NetworkPlugin.Settings.Settings.TelemetryTimerIntervalHours.Value);
            _settings.TelemetryLogFileSizeMB = (UInt32)(NetworkPlugin.Settings.Settings.TelemetryLogFileSizeMB.Value);
            _settings.TelemetryStreamCSVFileSizeMB = (UInt32)(NetworkPlugin.Settings.Settings.TelemetryStreamCSVFileSizeMB.Value);
            _settings.TelemetrySystemCSVFileSizeMB = (UInt32)(NetworkPlugin.Settings.Settings.TelemetrySystemCSVFileSizeMB.Value);
            _settings.TelemetryConnectionsCSVFileSizeMB = (UInt32)(NetworkPlugin.Settings.Settings.TelemetryConnectionsCSVFileSizeMB.Value);
            _settings.TelemetryPerformanceCSVFileSizeMB = (UInt32)(NetworkPlugin.Settings.Settings.TelemetryPerformanceCSVFileSizeMB.Value);

            //CachedState
            _settings.CacheOfTrafficPriority = (String)(NetworkPlugin.Settings.Settings.CacheOfTrafficPriority.Value);
            _settings.CacheOfNetworkState = (Boolean)(NetworkPlugin.Settings.Settings.CacheOfNetworkState.Value);
            _settings.CacheOfOptimizeTraffic = (Boolean)(NetworkPlugin.Settings.Settings.CacheOfOptimizeTraffic.Value);
            _settings.CacheOfConferenceBandwidthPerformance = (Boolean)(NetworkPlugin.Settings.Settings.CacheOfConferenceBandwidthPerformance.Value);
            _settings.CacheOfNetworkAutoSwitch = (Boolean)(NetworkPlugin.Settings.Settings.CacheOfNetworkAutoSwitch.Value);
            _settings.CacheOfGetAPSwitchGainInfoTo = (String)(NetworkPlugin.Settings.Settings.CacheOfGetAPSwitchGainInfoTo.Value);
            _settings.CacheOfGetAPSwitchGainInfoFrom = (String)(NetworkPlugin.Settings.Settings.CacheOfGetAPSwitchGainInfoFrom.Value);
            _settings.CacheOfGetAPSwitchGainInfoGain = (Int32)(NetworkPlugin.Settings.Settings.CacheOfGetAPSwitchGainInfoGain.Value);

            //Telemetry Event Types
            _settings.TelemetrySendAPConnectionEvents = (Boolean)(NetworkPlugin.Settings.Settings.TelemetrySendAPConnectionEvents.Value);
            _settings.TelemetrySendAutoSwitchEvents = (Boolean)(NetworkPlugin.Settings.Settings.TelemetrySendAutoSwitchEvents.Value);
            _settings.TelemetrySendPerformanceDataEvents = (Boolean)(NetworkPlugin.Settings.Settings.TelemetrySendPerformanceDataEvents.Value);
        }


        //2. Loop through it calling the defined methods for each
        private static void SyncPersistWithSettings()
        {
            // Null only if LoadSettings was skipped.
            if (_settings == null)
            {
                String logstr = "Persist.SyncPersistWithSettings: _settings is null!";
                if (_Logger != null)
                    _Logger.Error(logstr);

                return;
            }

            //we want to make sure that any new values we add in the future that
            // were not saved into the json file are copied over now after the load
            foreach (string fieldname in _settings.AllFields)
            {
                // Example: a file saved before NumAPCancels existed lacks that name in
                // FieldsSaved. This loop copies Settings.NumAPCancels into _settings, so the next
                // save stores the live value instead of zero, and the second loop leaves the live
                // NumAPCancels alone.
                if (!WasSavedToFile(fieldname))
                {
                    switch (fieldname)
                    {
                        //Cache
                        //IntelConnect
                        case "CacheOfLastDBID": _settings.CacheOfLastDBID = (String)(NetworkPlugin.Settings.Settings.CacheOfLastDBID.Value); break;
                        case "EnableToasting": _settings.EnableToasting = (Boolean)(NetworkPlugin.Settings.Settings.EnableToasting.Value); break;
                        case "NumAPCancels": _settings.NumAPCancels = (uint)((NetworkPlugin.Settings.Settings.NumAPCancels.Value)); break;

                        //Telemetry
                        case "TelemetryTimerIntervalHours": _settings.TelemetryTimerIntervalHours = (UInt32)(NetworkPlugin.Settings.Settings.TelemetryTimerIntervalHours.Value); break;
                        case "TelemetryLogFileSizeMB": _settings.TelemetryLogFileSizeMB = (UInt32)(NetworkPlugin.Settings.Settings.TelemetryLogFileSizeMB.Value); break;
                        case "TelemetryStreamCSVFileSizeMB": _settings.TelemetryStreamCSVFileSizeMB = (UInt32)(NetworkPlugin.Settings.Settings.TelemetryStreamCSVFileSizeMB.Value); break;
                        case "TelemetrySystemCSVFileSizeMB": _settings.TelemetrySystemCSVFileSizeMB = (UInt32)(NetworkPlugin.Settings.Settings.TelemetrySystemCSVFileSizeMB.Value); break;
                        case "TelemetryConnectionsCSVFileSizeMB": _settings.TelemetryConnectionsCSVFileSizeMB = (UInt32)(NetworkPlugin.Settings.Settings.TelemetryConnectionsCSVFileSizeMB.Value); break;
                        case "TelemetryPerformanceCSVFileSizeMB": _settings.TelemetryPerformanceCSVFileSizeMB = (UInt32)(NetworkPlugin.Settings.Settings.TelemetryPerformanceCSVFileSizeMB.Value); break;

                        //CachedState
                        case "CacheOfTrafficPriority": _settings.CacheOfTrafficPriority = (String)(NetworkPlugin.Settings.Settings.CacheOfTrafficPriority.Value); break;
                        case "CacheOfNetworkState": _settings.CacheOfNetworkState = (Boolean)(NetworkPlugin.Settings.Settings.CacheOfNetworkState.Value); break;
                        case "CacheOfOptimizeTraffic": _settings.CacheOfOptimizeTraffic = (Boolean)(NetworkPlugin.Settings.Settings.CacheOfOptimizeTraffic.Value); break;
                        case "CacheOfConferenceBandwidthPerformance": _settings.CacheOfConferenceBandwidthPerformance = (Boolean)(NetworkPlugin.Settings.Settings.CacheOfConferenceBandwidthPerformance.Value); break;
                        case "CacheOfNetworkAutoSwitch": _settings.CacheOfNetworkAutoSwitch = (Boolean)(NetworkPlugin.Settings.Settings.CacheOfNetworkAutoSwitch.Value); break;
                        case "CacheOfGetAPSwitchGainInfoTo": _settings.CacheOfGetAPSwitchGainInfoTo = (String)(NetworkPlugin.Settings.Settings.CacheOfGetAPSwitchGainInfoTo.Value); break;
                        case "CacheOfGetAPSwitchGainInfoFrom": _settings.CacheOfGetAPSwitchGainInfoFrom = (String)(NetworkPlugin.Settings.Settings.CacheOfGetAPSwitchGainInfoFrom.Value); break;
                        case "CacheOfGetAPSwitchGainInfoGain": _settings.CacheOfGetAPSwitchGainInfoGain = (Int32)(NetworkPlugin.Settings.Settings.CacheOfGetAPSwitchGainInfoGain.Value); break; 


                        //Telemetry Event Types
                        case "TelemetrySendAPConnectionEvents": _settings.TelemetrySendAPConnectionEvents = (Boolean)(NetworkPlugin.Settings.Settings.TelemetrySendAPConnectionEvents.Value); break;
                        case "TelemetrySendAutoSwitchEvents": _settings.TelemetrySendAutoSwitchEvents = (Boolean)(NetworkPlugin.Settings.Settings.TelemetrySendAutoSwitchEvents.Value); break;
                        case "TelemetrySendPerformanceDataEvents": _settings.TelemetrySendPerformanceDataEvents = (Boolean)(NetworkPlugin.Settings.Settings.TelemetrySendPerformanceDataEvents.Value); break;

                        // Reached only for a name in AllFields that has no case here, and that
                        // field keeps its loaded or default value.
                        default:
                            if (_Logger != null)
                                _Logger.Info("SyncPersistWithSettings:[PULL] unknown fieldname: " + fieldname);
                            break;
                    }
                }
            }

            // This second phase pushes each field listed in the file into the live settings, and
            // with FieldsSaved null or empty no live setting changes. The names come from the
            // file, so a duplicate name is simply assigned twice.
            if ((_settings.FieldsSaved != null) && (_settings.FieldsSaved.Count > 0))
            {
                foreach (string fieldname in _settings.FieldsSaved)
                {
                    switch (fieldname)
                    {
                        //Cache
                        //IntelConnect
                        case "CacheOfLastDBID": NetworkPlugin.Settings.Settings.CacheOfLastDBID.Value = _settings.CacheOfLastDBID; break;
                        case "EnableToasting": NetworkPlugin.Settings.Settings.EnableToasting.Value = _settings.EnableToasting; break;
                        case "NumAPCancels": NetworkPlugin.Settings.Settings.NumAPCancels.Value = _settings.NumAPCancels; break;

                        //Telemetry
                        case "TelemetryTimerIntervalHours": NetworkPlugin.Settings.Settings.TelemetryTimerIntervalHours.Value = (UInt32)_settings.TelemetryTimerIntervalHours; break;  
                        case "TelemetryLogFileSizeMB": NetworkPlugin.Settings.Settings.TelemetryLogFileSizeMB.Value = (UInt32)_settings.TelemetryLogFileSizeMB; break;   
                        case "TelemetryStreamCSVFileSizeMB": NetworkPlugin.Settings.Settings.TelemetryStreamCSVFileSizeMB.Value = (UInt32)_settings.TelemetryStreamCSVFileSizeMB; break; 
                        case "TelemetrySystemCSVFileSizeMB": NetworkPlugin.Settings.Settings.TelemetrySystemCSVFileSizeMB.Value = (UInt32)_settings.TelemetrySystemCSVFileSizeMB; break; 
                        case "TelemetryConnectionsCSVFileSizeMB": NetworkPlugin.Settings.Settings.TelemetryConnectionsCSVFileSizeMB.Value = (UInt32)_settings.TelemetryConnectionsCSVFileSizeMB; break; 
                        case "TelemetryPerformanceCSVFileSizeMB": NetworkPlugin.Settings.Settings.TelemetryPerformanceCSVFileSizeMB.Value = (UInt32)_settings.TelemetryPerformanceCSVFileSizeMB; break; 

                        //CachedState
                        case "CacheOfTrafficPriority": NetworkPlugin.Settings.Settings.CacheOfTrafficPriority.Value = (String)_settings.CacheOfTrafficPriority; break;
                        case "CacheOfNetworkState": NetworkPlugin.Settings.Settings.CacheOfNetworkState.Value = _settings.CacheOfNetworkState; break;
                        case "CacheOfOptimizeTraffic": NetworkPlugin.Settings.Settings.CacheOfOptimizeTraffic.Value = _settings.CacheOfOptimizeTraffic; break;
                        case "CacheOfConferenceBandwidthPerformance": NetworkPlugin.Settings.Settings.CacheOfConferenceBandwidthPerformance.Value = (Boolean)(_settings.CacheOfConferenceBandwidthPerformance); break;
                        case "CacheOfNetworkAutoSwitch": NetworkPlugin.Settings.Settings.CacheOfNetworkAutoSwitch.Value = (Boolean)(_settings.CacheOfNetworkAutoSwitch); break;
                        case "CacheOfGetAPSwitchGainInfoTo": NetworkPlugin.Settings.Settings.CacheOfGetAPSwitchGainInfoTo.Value = (String)(_settings.CacheOfGetAPSwitchGainInfoTo); break;
                        case "CacheOfGetAPSwitchGainInfoFrom": NetworkPlugin.Settings.Settings.CacheOfGetAPSwitchGainInfoFrom.Value = (String)(_settings.CacheOfGetAPSwitchGainInfoFrom); break;
                        case "CacheOfGetAPSwitchGainInfoGain": NetworkPlugin.Settings.Settings.CacheOfGetAPSwitchGainInfoGain.Value = (Int32)(_settings.CacheOfGetAPSwitchGainInfoGain); break;


                        //Telemetry Event Types
                        case "TelemetrySendAPConnectionEvents": NetworkPlugin.Settings.Settings.TelemetrySendAPConnectionEvents.Value = (Boolean)(_settings.TelemetrySendAPConnectionEvents); break;
                        case "TelemetrySendAutoSwitchEvents": NetworkPlugin.Settings.Settings.TelemetrySendAutoSwitchEvents.Value = (Boolean)(_settings.TelemetrySendAutoSwitchEvents); break;
                        case "TelemetrySendPerformanceDataEvents": NetworkPlugin.Settings.Settings.TelemetrySendPerformanceDataEvents.Value = (Boolean)(_settings.TelemetrySendPerformanceDataEvents); break;

                        // Catches names stored in the file that no case knows, such as a renamed
                        // field. They are logged and their values are ignored.
                        default:
                            if (_Logger != null)
                                _Logger.Info("SyncPersistWithSettings:[PUSH] unknown fieldname: "  + fieldname);
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Returns the shared instance itself, not a copy, and null before LoadSettings has run.
        /// Changes a caller makes through it are overwritten by the next PullAndSaveSettings, which
        /// pulls every field before saving.
        /// </summary>
        public static PersistedSettings GetSettings()
        {
            return(_settings);
        }
    }


    /// <summary>
    /// The members are marked DataMember, so a data-contract serializer can read and write all
    /// three values even though their setters are private. The JSON keys equal the property names.
    /// </summary>
    [DataContract(Name = "ComplexItem")]
    internal sealed class ComplexItem
    {
        public ComplexItem(int intValue, double doubleValue, string stringValue)
        {
            IntValue = intValue;
            DoubleValue = doubleValue;
            StringValue = stringValue;
        }

        [DataMember(Name = "IntValue")]
        public int IntValue { get; private set; }

        [DataMember(Name = "DoubleValue")]
        public double DoubleValue { get; private set; }

        [DataMember(Name = "StringValue")]
        public string StringValue { get; private set; }
    }


    /// <summary>
    /// Carries one value per persisted setting plus two name lists. With no DataContract attribute,
    /// its member names are the JSON keys, so renaming a property changes the file format and
    /// leaves the stored value unread.
    /// </summary>
    public class PersistedSettings
    {
        //Cache
        public string CacheOfLastDBID { get; set; }
        public bool EnableToasting { get; set; }
        public UInt32 NumAPCancels { get; set; }

        public UInt32 TelemetryTimerIntervalHours { get; set; }
        public UInt32 TelemetryLogFileSizeMB { get; set; }
        public UInt32 TelemetryStreamCSVFileSizeMB { get; set; }
        public UInt32 TelemetrySystemCSVFileSizeMB { get; set; }
        public UInt32 TelemetryConnectionsCSVFileSizeMB { get; set; }
        public UInt32 TelemetryPerformanceCSVFileSizeMB { get; set; }

        //CachedState
        public string CacheOfTrafficPriority { get; set; }
        public Boolean CacheOfNetworkState { get; set; }
        public Boolean CacheOfOptimizeTraffic { get; set; }
        public Boolean CacheOfConferenceBandwidthPerformance { get; set; }
        public Boolean CacheOfNetworkAutoSwitch { get; set; }
        public String CacheOfGetAPSwitchGainInfoTo { get; set; }
        public String CacheOfGetAPSwitchGainInfoFrom { get; set; }
        public Int32 CacheOfGetAPSwitchGainInfoGain { get; set; }

        
        //Telemetry Event Types
        public Boolean TelemetrySendAPConnectionEvents { get; set; }
        public Boolean TelemetrySendAutoSwitchEvents { get; set; }
        public Boolean TelemetrySendPerformanceDataEvents { get; set; }


        /// <summary>
        /// Names that SyncPersistWithSettings iterates and that SaveSettings copies into
        /// FieldsSaved. Each must match a property name and a case string in both switches exactly,
        /// including letter case, or the field is logged as unknown.
        /// </summary>
        public readonly List<string> AllFields = new List<string>()
        {
            //Cache
            //IntelConnect
            "CacheOfLastDBID"
            ,"EnableToasting"
            
            //Telemetry
            ,"TelemetryTimerIntervalHours"
            ,"TelemetryLogFileSizeMB"
            ,"TelemetryStreamCSVFileSizeMB"
            ,"TelemetrySystemCSVFileSizeMB"
            ,"TelemetryConnectionsCSVFileSizeMB"
            ,"TelemetryPerformanceCSVFileSizeMB"

            //CachedState
            ,"CacheOfTrafficPriority"
            ,"CacheOfNetworkState"
            ,"CacheOfOptimizeTraffic"
            ,"CacheOfConferenceBandwidthPerformance"
            ,"CacheOfNetworkAutoSwitch"
            ,"CacheOfGetAPSwitchGainInfoTo"
            ,"CacheOfGetAPSwitchGainInfoFrom"
            ,"CacheOfGetAPSwitchGainInfoGain"


            //Telemetry Event Types
            ,"TelemetrySendAPConnectionEvents"
            ,"TelemetrySendAutoSwitchEvents"
            ,"TelemetrySendPerformanceDataEvents"
            ,"NumAPCancels"
            //MAKE SURE TO ADD ANYTHING NEW HERE INSIDE THE PARENTHESIS!
        };


        /// <summary>
        /// Null in a new instance, and SaveSettings fills it before writing. After a load it holds
        /// the names the file vouches for, and those decide which values are pushed to the live
        /// settings.
        /// </summary>
        public List<string> FieldsSaved = null;


    }
    
} // namespace NetworkPlugin
