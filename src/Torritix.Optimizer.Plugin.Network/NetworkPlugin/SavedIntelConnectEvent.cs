using IntelConnectApi;

namespace NetworkPlugin
{
    // Simple wrapper to add a description and access point / adapter details to an IntelConnect event.
    internal class SavedIntelConnectEvent : IntelConnectEvent
    {
        public string Description { get; set; }
        public string AP_ssid { get; set; }
        public string APClass { get; set; }
        public string AdapterClass { get; set; }
        public string AdapterDescription { get; set; }

        /// <summary>
        /// Copies Description alone; the AP and adapter fields are left null in the copy.
        /// </summary>
        public SavedIntelConnectEvent(SavedIntelConnectEvent other)
            : base(other)
        {
            Description = other.Description;
        }

        /// <summary>
        /// Wraps a base event with all added fields left null.
        /// </summary>
        public SavedIntelConnectEvent(IntelConnectEvent other)
            : base(other)
        {
        }
    }

} // namespace NetworkPlugin
