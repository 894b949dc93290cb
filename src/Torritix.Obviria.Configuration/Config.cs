using System;
using System.Runtime.CompilerServices;
using Torritix.Obviria.FrameworkCore.IO;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Base of a config class: each static property gets its setting through Get/Of and stores it
    /// through Set, named after the property unless a name is given. Where the values are kept is set
    /// by <see cref="ConfigManager.Configure"/>; until then they live in memory.
    /// </summary>
    public abstract class Config<T> : IConfig
        where T : Config<T>
    {
        public static ConfigValue<TValue> Get<TValue>(TValue defaultValue, [CallerMemberName] string name = null)
        {
            return new ConfigValue<TValue>(new ConfigSlot(typeof(T), name, typeof(TValue), defaultValue, null));
        }

        /// <summary>
        /// The same as Get(defaultValue, name), for callers that write Get(Default: ...). The
        /// trailing params only tells the two apart; positional calls bind to the other one.
        /// </summary>
        public static ConfigValue<TValue> Get<TValue>(TValue Default, [CallerMemberName] string Name = null, params object[] _)
        {
            return Get(Default, Name);
        }

        public static ConfigItem<TValue> Get<TValue>(TValue defaultValue, ConfigMetadata metadata, [CallerMemberName] string name = null)
        {
            return new ConfigItem<TValue>(new ConfigSlot(typeof(T), name, typeof(TValue), defaultValue, metadata));
        }

        /// <summary>
        /// The same as Get(defaultValue, metadata, name), for callers that write
        /// Get(Default: ..., Metadata: ...).
        /// </summary>
        public static ConfigItem<TValue> Get<TValue>(TValue Default, ConfigMetadata Metadata, [CallerMemberName] string Name = null, params object[] _)
        {
            return Get(Default, Metadata, Name);
        }

        /// <summary>
        /// For a property initializer: the value is bound once and reads the storage on each use.
        /// </summary>
        public static ConfigValue<TValue> Of<TValue>(TValue defaultValue = default(TValue), [CallerMemberName] string name = null)
        {
            return Get(defaultValue, name);
        }

        public static ConfigItem<TValue> Of<TValue>(TValue defaultValue, ConfigMetadata metadata, [CallerMemberName] string name = null)
        {
            return Get(defaultValue, metadata, name);
        }

        /// <summary>
        /// Stores the value; <see cref="ConfigValue{T}.Default"/> puts the setting back to its default.
        /// </summary>
        public static void Set<TValue>(ConfigValue<TValue> value, [CallerMemberName] string name = null)
        {
            var slot = new ConfigSlot(typeof(T), name, typeof(TValue), null, null);
            if (value == null || value.IsDefault)
            {
                slot.Reset();
            }
            else
            {
                slot.Write(value.Value);
            }
        }

        public static void Set<TValue>(TValue value, [CallerMemberName] string name = null)
        {
            new ConfigSlot(typeof(T), name, typeof(TValue), null, null).Write(value);
        }

        /// <summary>
        /// True when a setting of this class (or of a nested config class, "Nested.Name") has the path.
        /// </summary>
        public static bool Exists(Path<Dot> path)
        {
            return ConfigManager.Find(typeof(T), path.ToString()) != null;
        }

        public static object GetValue(Path<Dot> path)
        {
            return ConfigManager.Get(typeof(T), path.ToString()).Slot.Read();
        }

        /// <summary>
        /// Converts the value to the setting's type and stores it. A ConfigValue property without a
        /// setter, or with a private one, is read-only here. Failures throw; the result is always null.
        /// </summary>
        public static object SetValue(Path<Dot> path, object value)
        {
            var entry = ConfigManager.Get(typeof(T), path.ToString());
            if (entry.IsReadOnly)
            {
                throw new ReadOnlyPropertyException("\"" + path + "\" of " + typeof(T).FullName + " is read-only.");
            }
            entry.Slot.Write(ValueConverter.Convert(value, entry.Slot.ValueType));
            return null;
        }

        public static ConfigMetadata GetMetadata(Path<Dot> path)
        {
            return ConfigManager.Get(typeof(T), path.ToString()).Slot.Metadata;
        }

        /// <summary>
        /// Replaces the setting's metadata; the result is always null.
        /// </summary>
        public static object SetMetadata(Path<Dot> path, ConfigMetadata metadata)
        {
            ConfigManager.Get(typeof(T), path.ToString()).Slot.Metadata = metadata;
            return null;
        }
    }
}
