using System;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// One setting of a config class: the storage name it is kept under, its type and its defaults.
    /// Values go through the selector that <see cref="ConfigManager"/> holds for the class.
    /// </summary>
    internal sealed class ConfigSlot
    {
        /// <summary>
        /// The config class whose Get made the slot.
        /// </summary>
        public Type Owner { get; }

        /// <summary>
        /// The name within the owner.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The name in storage: the names of the nested config classes down from the outermost one,
        /// then Name, so nested classes sharing one storage keep apart.
        /// </summary>
        public string Key { get; }

        public Type ValueType { get; }

        public object DefaultValue { get; }

        public ConfigMetadata DefaultMetadata { get; }

        public ConfigSlot(Type owner, string name, Type valueType, object defaultValue, ConfigMetadata defaultMetadata)
        {
            this.Owner = owner;
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.ValueType = valueType;
            this.DefaultValue = defaultValue;
            this.DefaultMetadata = defaultMetadata;

            var key = name;
            for (var type = owner; type.DeclaringType != null && typeof(IConfig).IsAssignableFrom(type.DeclaringType); type = type.DeclaringType)
            {
                key = type.Name + "." + key;
            }
            this.Key = key;
        }

        public ConfigMetadata Metadata
        {
            get { return ConfigManager.GetMetadata(Owner, Key) ?? DefaultMetadata; }
            set { ConfigManager.SetMetadata(Owner, Key, value); }
        }

        public bool TryRead(out object value)
        {
            return ConfigManager.GetSelector(Owner).TryRead(Key, ValueType, out value);
        }

        public object Read()
        {
            return TryRead(out var value) ? value : DefaultValue;
        }

        /// <summary>
        /// A null value is not stored: the setting reads its default again.
        /// </summary>
        public void Write(object value)
        {
            if (value == null)
            {
                Reset();
            }
            else
            {
                ConfigManager.GetSelector(Owner).Write(Key, value);
            }
        }

        public void Reset()
        {
            ConfigManager.GetSelector(Owner).Remove(Key);
        }
    }

    /// <summary>
    /// A value or item bound to its slot.
    /// </summary>
    internal interface IConfigHandle
    {
        ConfigSlot Slot { get; }
    }
}
