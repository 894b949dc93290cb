namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// The texts a client shows for a setting in its language; a text left null shows as is.
    /// </summary>
    public sealed class LocalizedSettingsItem
    {
        public string Name { get; }

        public string Description { get; }

        /// <summary>In the order of the setting's supported values.</summary>
        public string[] SupportedValues { get; }

        public LocalizedSettingsItem(string name, string description, string[] supportedValues)
        {
            Name = name;
            Description = description;
            SupportedValues = supportedValues;
        }
    }
}
