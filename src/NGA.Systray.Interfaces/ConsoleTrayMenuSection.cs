namespace NGA.Systray.Interfaces
{
    /// <summary>
    /// Possible section where to add a new tray menu item.
    /// </summary>
    public enum ConsoleTrayMenuSection
    {
        /// <summary>
        /// Plugin section in the tray menu. Reserved for future use based on requirements.
        /// </summary>
        PluginSection,

        /// <summary>
        /// Base (main) section in the tray menu. Reserved for future use based on requirements.
        /// </summary>
        BaseSection,

        /// <summary>
        /// Close section in the tray menu. Reserved for future use based on requirements.
        /// </summary>
        CloseSection,
    }
}
