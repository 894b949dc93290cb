namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// A setting with its metadata; its Value reads and writes the storage each time it is used.
    /// </summary>
    public sealed class ConfigItem<T> : IConfigHandle
    {
        private readonly ConfigSlot _Slot;

        internal ConfigItem(ConfigSlot slot)
        {
            this._Slot = slot;
        }

        public T Value
        {
            get { return (T)_Slot.Read(); }
            set { _Slot.Write(value); }
        }

        /// <summary>
        /// The metadata given to Get, until other metadata is set for the setting.
        /// </summary>
        public ConfigMetadata Metadata
        {
            get { return _Slot.Metadata; }
            set { _Slot.Metadata = value; }
        }

        ConfigSlot IConfigHandle.Slot
        {
            get { return _Slot; }
        }

        public T GetValue()
        {
            return Value;
        }
    }
}
