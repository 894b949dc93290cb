namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// Represents plugin settings events exposure interface for C# code.
    /// </summary>    
    public interface IPluginSettingsWirable : IPluginSettings
    {
        /// <summary>
        /// Occurs when value changes are being applied.
        /// </summary>
        event ValueChangingEventHandler ValueChanging;

        /// <summary>
        /// Occurs when value changes are applied internally.
        /// </summary>
        event ValueChangedEventHandler ValueChanged;

        /// <summary>
        /// Occurs when metadata changes are being applied.
        /// </summary>
        event MetadataChangingEventHandler MetadataChanging;

        /// <summary>
        /// Occurs when metadata changes are applied internally.
        /// </summary>
        event MetadataChangedEventHandler MetadataChanged;

        /// <summary>
        /// Occurs on the value change diagnostic.
        /// </summary>
        event ValueChangeDiagnosticEventHandler ValueChangeDiagnostic;
    }
}
