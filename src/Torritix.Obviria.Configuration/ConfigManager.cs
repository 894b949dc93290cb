using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Binds config classes to their storage and moves their settings in and out. The bool of each
    /// call takes the nested classes of the type along.
    /// </summary>
    public static class ConfigManager
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ConfigManager));
        private static readonly object _Lock = new object();
        private static readonly Dictionary<Type, ConfigSelector> _Selectors = new Dictionary<Type, ConfigSelector>();
        private static readonly Dictionary<Type, Dictionary<string, ConfigMetadata>> _Metadata = new Dictionary<Type, Dictionary<string, ConfigMetadata>>();

        public static void Configure(Type type, ConfigSelector selector, bool recursive)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            lock (_Lock)
            {
                foreach (var configType in TypeAndNested(type, recursive))
                {
                    _Selectors[configType] = selector;
                }
            }
        }

        /// <summary>
        /// Forgets the storage and the metadata set for the type: its settings read their defaults
        /// from a new in-memory storage. Stored files are left as they are.
        /// </summary>
        public static void ResetAll(Type type, bool recursive)
        {
            lock (_Lock)
            {
                foreach (var configType in TypeAndNested(type, recursive))
                {
                    _Selectors.Remove(configType);
                    _Metadata.Remove(configType);
                }
            }
        }

        /// <summary>
        /// Stores each imported value whose name is a setting of the type, read-only ones included;
        /// other names are skipped.
        /// </summary>
        public static void Import(Type type, IConfigImporter importer, bool recursive)
        {
            var entries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in Entries(type, string.Empty, recursive))
            {
                entries[entry.Path] = entry;
            }

            for (var item = importer.Read(); item != null; item = importer.Read())
            {
                if (entries.TryGetValue(item.Name, out var entry))
                {
                    entry.Slot.Write(item.GetValue(entry.Slot.ValueType));
                }
                else
                {
                    _Logger.Debug("Import: \"" + item.Name + "\" is no setting of " + type.FullName);
                }
            }
        }

        public static void Export(Type type, IConfigExporter exporter, bool recursive)
        {
            exporter.Start();
            ExportScope(type, exporter, recursive);
            exporter.Finish();
        }

        private static void ExportScope(Type type, IConfigExporter exporter, bool recursive)
        {
            exporter.EnterScope(type.Name);
            foreach (var entry in Entries(type, string.Empty, false))
            {
                var slot = entry.Slot;
                var isDefault = !slot.TryRead(out var value);
                exporter.Add(slot.Name, slot.ValueType, isDefault ? slot.DefaultValue : value, isDefault, slot.Metadata);
            }
            if (recursive)
            {
                foreach (var nested in Nested(type))
                {
                    ExportScope(nested, exporter, true);
                }
            }
            exporter.ExitScope(type.Name);
        }

        internal static ConfigSelector GetSelector(Type type)
        {
            lock (_Lock)
            {
                if (!_Selectors.TryGetValue(type, out var selector))
                {
                    selector = new FirstReadLastWriteSelector(new InMemoryStorage());
                    _Selectors.Add(type, selector);
                }
                return selector;
            }
        }

        internal static ConfigMetadata GetMetadata(Type type, string key)
        {
            lock (_Lock)
            {
                return _Metadata.TryGetValue(type, out var metadata) && metadata.TryGetValue(key, out var result) ? result : null;
            }
        }

        internal static void SetMetadata(Type type, string key, ConfigMetadata value)
        {
            lock (_Lock)
            {
                if (!_Metadata.TryGetValue(type, out var metadata))
                {
                    _Metadata.Add(type, metadata = new Dictionary<string, ConfigMetadata>());
                }
                metadata[key] = value;
            }
        }

        internal static Entry Find(Type type, string path)
        {
            return Entries(type, string.Empty, true).FirstOrDefault(entry => string.Equals(entry.Path, path, StringComparison.OrdinalIgnoreCase));
        }

        internal static Entry Get(Type type, string path)
        {
            return Find(type, path) ?? throw new ArgumentException("\"" + path + "\" is no setting of " + type.FullName, nameof(path));
        }

        /// <summary>
        /// The settings of a class: its static ConfigValue and ConfigItem properties, read once each
        /// to learn the name they store under.
        /// </summary>
        private static IEnumerable<Entry> Entries(Type type, string prefix, bool recursive)
        {
            foreach (var property in type.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var kind = property.PropertyType.IsGenericType ? property.PropertyType.GetGenericTypeDefinition() : null;
                if ((kind != typeof(ConfigValue<>) && kind != typeof(ConfigItem<>)) || property.GetIndexParameters().Length != 0)
                {
                    continue;
                }

                var slot = (property.GetValue(null) as IConfigHandle)?.Slot;
                if (slot != null)
                {
                    var isReadOnly = kind == typeof(ConfigValue<>) && (property.SetMethod == null || property.SetMethod.IsPrivate);
                    yield return new Entry(prefix + slot.Name, slot, isReadOnly);
                }
            }

            if (recursive)
            {
                foreach (var nested in Nested(type))
                {
                    foreach (var entry in Entries(nested, prefix + nested.Name + ".", true))
                    {
                        yield return entry;
                    }
                }
            }
        }

        private static IEnumerable<Type> Nested(Type type)
        {
            return type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic).Where(nested => !nested.IsGenericTypeDefinition);
        }

        private static IEnumerable<Type> TypeAndNested(Type type, bool recursive)
        {
            yield return type;
            if (recursive)
            {
                foreach (var nested in Nested(type).SelectMany(nested => TypeAndNested(nested, true)))
                {
                    yield return nested;
                }
            }
        }

        /// <summary>
        /// A setting found on a class: its path below the class, and whether clients may write it.
        /// </summary>
        internal sealed class Entry
        {
            public string Path { get; }
            public ConfigSlot Slot { get; }
            public bool IsReadOnly { get; }

            public Entry(string path, ConfigSlot slot, bool isReadOnly)
            {
                Path = path;
                Slot = slot;
                IsReadOnly = isReadOnly;
            }
        }
    }
}
