using System.Collections;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// A setting's value. Got from <see cref="Config{T}"/> it reads the storage each time it is used;
    /// made from a plain T (by conversion) it only carries that T, for example into Set.
    /// </summary>
    public sealed class ConfigValue<T> : IConfigHandle
    {
        private readonly ConfigSlot _Slot;
        private readonly T _Value;

        internal ConfigValue(ConfigSlot slot)
        {
            this._Slot = slot;
        }

        private ConfigValue(T value, bool isDefault)
        {
            this._Value = value;
            this.IsDefault = isDefault;
        }

        /// <summary>
        /// Handed to Set, puts the setting back to its default value.
        /// </summary>
        public static ConfigValue<T> Default { get; } = new ConfigValue<T>(default(T), true);

        public T Value
        {
            get { return _Slot == null ? _Value : (T)_Slot.Read(); }
        }

        internal bool IsDefault { get; }

        ConfigSlot IConfigHandle.Slot
        {
            get { return _Slot; }
        }

        public T GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Enumerates a value that is a collection (such as a string[]), so foreach can go through it.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)Value).GetEnumerator();
        }

        public static implicit operator T(ConfigValue<T> value)
        {
            return ReferenceEquals(value, null) ? default(T) : value.Value;
        }

        public static implicit operator ConfigValue<T>(T value)
        {
            return new ConfigValue<T>(value, false);
        }

        public override string ToString()
        {
            return Value?.ToString() ?? string.Empty;
        }
    }
}
