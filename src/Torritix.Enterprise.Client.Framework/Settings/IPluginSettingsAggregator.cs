namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// Represents plugin settings exposure interface for C# code.
    /// </summary>
    public interface IPluginSettingsAggregator
    {
        /// <summary>
        /// Returns contract name.
        /// </summary>
        string ContractName { get; }

        /// <summary>
        /// Returns settings root name.
        /// </summary>
        string RootName { get; }

        /// <summary>
        /// Returns settings item builder.
        /// </summary>
        SettingsItemBuilder SettingsItemBuilder { get; }

        /// <summary>
        /// Adds handler.
        /// </summary>
        void AddHandler(SettingsRequestHandler handler);

        /// <summary>
        /// Removes handler.
        /// </summary>
        bool RemoveHandler(SettingsRequestHandler handler);
    }
}
