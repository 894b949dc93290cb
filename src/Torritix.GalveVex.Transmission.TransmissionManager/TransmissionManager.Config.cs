/*
 * Reads the transmission settings from one registry key through IConfigurationManager and exposes
 * them as typed properties. Initialize must run before the properties are read. It creates the key
 * if needed and uses reflection to find each public property marked with
 * ConfigurationPropertyAttribute. For each one it records the default, writes that default into
 * the registry when the value is missing, and sets up a watch when asked. Each getter reads the
 * registry again on every access, so edits made outside the process show up on the next read.
 * Watches raise RuntimeConfigurationChanged, and Dispose releases the watch handles that are still
 * stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Sdk.Common;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.Utilities.Extensions;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;
using Newtonsoft.Json;

namespace Torritix.GalveVex.Transmission;

public partial class TransmissionManager
{
    private class TransmissionConfiguration : DebugExProperty, IDisposable
    {
        /// <summary>
        /// Set once in the constructor; every read, write and watch in this class targets this one
        /// key.
        /// </summary>
        private readonly string _transmissionConfigurationKey;
        [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
        private class ConfigurationPropertyAttribute : Attribute
        {
            // Whether or not we should watch the regkey for changes
            public bool Watch { get; init; } = false;
            /// <summary>
            /// A null default means Initialize neither records nor writes a value for the property,
            /// and it refuses to watch it.
            /// </summary>
            public object? DefaultValue { get; init; }
        }

        private readonly IConfigurationManager _configurationManager = new ConfigurationManager();

        /// <summary>
        /// Fallback routing that TransmitterRoutingConfiguration returns when the registry value is
        /// empty or whitespace.
        /// </summary>
        private readonly Dictionary<ClientAppId, Transmitter> _transmitterConfiguration = new()
        {
            [ApplicationContracts.ApplicationGuid("DDVLite")] = new Astra()
        };

        /// <summary>
        /// Keyed by value name and filled with Add, so a name can be registered only once.
        /// </summary>
        private Dictionary<string, IDisposable> _registryWatchHandles = new();
        /// <summary>
        /// Holds defaults only for properties with a non-null DefaultValue; GetValueByName throws
        /// for a name found neither here nor in the registry.
        /// </summary>
        private Dictionary<string, object> _defaultValues = new();

        public TransmissionConfiguration()
        {
            _transmissionConfigurationKey = Path.Join("HKEY_LOCAL_MACHINE\\SOFTWARE\\Torritix\\DTP.Transmission",
                "Configuration");
        }

        public void Initialize()
        {
            try
            {
                if (!_configurationManager.ExistsKey(_transmissionConfigurationKey))
                {
                    _configurationManager.CreateKey(_transmissionConfigurationKey);
                }

                // Pairs each property with its attribute and keeps only the annotated ones, so
                // TransmitterRoutingConfiguration is included but later skipped because it has no
                // default.
                var tuples = GetType().GetProperties().Select(p => (p, p.GetCustomAttributes(false).FirstOrDefault(x => x is ConfigurationPropertyAttribute) as ConfigurationPropertyAttribute)).Where(x => x.Item2 != null);
                foreach (var (propInfo, attribute) in tuples)
                {
                    if (attribute == null)
                    {
                        throw new InvalidOperationException($"Configuration property {propInfo.Name} has no {nameof(ConfigurationPropertyAttribute)}");
                    }
                    
                    if (attribute.DefaultValue == null)
                    {
                        if (attribute.Watch)
                        {
                            throw new InvalidOperationException(
                                $"Cannot watch property {propInfo.Name} without a default value");
                        }

                        continue;
                    }

                    // Recorded before the registry check so reads still have a fallback if the
                    // value is deleted later.
                    _defaultValues[propInfo.Name] = attribute.DefaultValue;
                    // Ensure there's an actual value to read
                    if (_configurationManager.GetValue(_transmissionConfigurationKey, propInfo.Name, null) == null)
                    {
                        // Values already in the registry are kept; only missing ones are seeded,
                        // e.g. QueueInterval becomes the string "00:15:00".
                        _configurationManager.SetValue(_transmissionConfigurationKey, propInfo.Name, attribute.DefaultValue);
                    }

                    // Add watches if requested
                    if (attribute?.Watch == true)
                    {
                        var kvp = AddWatch(propInfo.Name, attribute.DefaultValue);
                        _registryWatchHandles.Add(kvp.Key, kvp.Value);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A handler returning true removes that value's watch handle from the table.
        /// </summary>
        public delegate bool RuntimeConfigurationChangedCallback(string name);
        public event RuntimeConfigurationChangedCallback? RuntimeConfigurationChanged;

        /// <summary>
        /// The only watched property; the stored string is parsed on each read, and "00:15:00"
        /// gives 15 minutes.
        /// </summary>
        [ConfigurationProperty(Watch = true, DefaultValue = "00:15:00")]
        public TimeSpan QueueInterval => TimeSpan.Parse(GetValueByName<string>(nameof(QueueInterval)));

        [ConfigurationProperty(DefaultValue = "00:00:10")]
        public TimeSpan ImmediateRetryInterval => TimeSpan.Parse(GetValueByName<string>(nameof(ImmediateRetryInterval)));

        [ConfigurationProperty(DefaultValue = "00:15:00")]
        public TimeSpan TimeSpanBucketSize => TimeSpan.Parse(GetValueByName<string>(nameof(TimeSpanBucketSize)));

        /// <summary>
        /// Read through a direct cast, so the stored object must be an int; a string stored here
        /// throws InvalidCastException.
        /// </summary>
        [ConfigurationProperty(DefaultValue = 50)]
        public int BucketMaxTduCount => GetValueByName<int>(nameof(BucketMaxTduCount));

        [ConfigurationProperty(DefaultValue = 25)]
        public int MaxRetryCount => GetValueByName<int>(nameof(MaxRetryCount));
        
        [ConfigurationProperty]
        public Dictionary<ClientAppId, Transmitter> TransmitterRoutingConfiguration
        {
            get
            {
                // Deserialized from JSON on every access; a non-empty value that deserializes to
                // null throws.
                var serialized = GetNullableValueByName<string>(nameof(TransmitterRoutingConfiguration)) ?? "";
                if (string.IsNullOrWhiteSpace(serialized)) return _transmitterConfiguration;

                return JsonConvert.DeserializeObject<Dictionary<ClientAppId, Transmitter>>(serialized) ??
                       throw new InvalidOperationException("Failed to interpret the registry dictionary");
            }
        }

        /// <summary>
        /// Each character position is an hour, and any character other than '0' allows it; the
        /// default allows hours 0–6 and 19–23.
        /// </summary>
        [ConfigurationProperty(DefaultValue = "111111100000000000011111")]
        public int[] AllowedUploadHours => GetValueByName<string>(nameof(AllowedUploadHours)).Select((c, idx) => (c == '0' ? 0 : 1, idx)).Where(x => x.Item1 == 1).Select(x => x.Item2).ToArray();

        /// <summary>
        /// A value that does not parse, ignoring case, falls back to DotnetApi instead of throwing.
        /// </summary>
        [ConfigurationProperty(DefaultValue = "DotnetApi")]
        public INetworkHelper.AvailabilityCheckStrategy NetworkCheckStrategy =>
            Enum.TryParse<INetworkHelper.AvailabilityCheckStrategy>(GetValueByName<string>(nameof(NetworkCheckStrategy)),
                true, out var result)
                ? result
                : INetworkHelper.AvailabilityCheckStrategy.DotnetApi;

        /// <summary>
        /// TransmissionManager starts offloading when the queue count reaches this, and
        /// LowWatermark is the count it offloads down to.
        /// </summary>
        [ConfigurationProperty(DefaultValue = 100)]
        public int HighWatermark => GetValueByName<int>(nameof(HighWatermark));

        [ConfigurationProperty(DefaultValue = 25)]
        public int LowWatermark => GetValueByName<int>(nameof(LowWatermark));

        public void Dispose()
        {
            // Disposes only the handles still stored, since a true result from
            // RuntimeConfigurationChanged removes an entry.
            _registryWatchHandles.ForEach(kvp =>
            {
                kvp.Value.Dispose();
            });
        }

        // Get the value of the passed name. Requires that we've set default values or watches for it during Initialize
        private T GetValueByName<T>(string name)
        {
            // The registry value wins; the recorded default is used only when the registry returns
            // null.
            var value = _configurationManager.GetValue(_transmissionConfigurationKey, name, null);
            if (value != null)
            {
                return (T)value;
            }
            
            if (!_defaultValues.TryGetValue(name, out var defaultValue))
            {
                throw new InvalidOperationException($"No default exists for {name}");
            }
            return (T)defaultValue;

        }

        // Get the value of the passed name. This returns null if it's not found
        private T? GetNullableValueByName<T>(string name) where T: class
        {
            var value = _configurationManager.GetValue(_transmissionConfigurationKey, name, null);
            if (value != null)
            {
                // Uses as, so a type mismatch yields null instead of throwing.
                return value as T;
            }
            
            if (!_defaultValues.TryGetValue(name, out var defaultValue)) return null;
            return defaultValue as T;

        }
        private KeyValuePair<string, IDisposable> AddWatch(string valueName, object defaultValue)
        {
            // Ensure there's an actual value to read
            if (_configurationManager.GetValue(_transmissionConfigurationKey, valueName, null) == null)
            {
                _configurationManager.SetValue(_transmissionConfigurationKey, valueName, defaultValue);
            }
            // Returns the name with its handle so that Initialize can store the handle for
            // Dispose.
            return new KeyValuePair<string, IDisposable>(valueName, _configurationManager.Watch(_transmissionConfigurationKey,
                valueName, (_, _, _) =>
                {
                    // The watch is kept when there are no subscribers or the result is false; only
                    // an explicit true removes it.
                    if (RuntimeConfigurationChanged?.SafeInvoke<bool>(valueName) == true)
                    {
                        _registryWatchHandles.Remove(valueName);
                    }
                }));
        }
    }
}
