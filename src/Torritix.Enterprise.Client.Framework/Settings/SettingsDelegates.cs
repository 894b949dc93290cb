using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// Represents the method that will handle the MetadataChanging events of settings.
    /// </summary>
    public delegate void MetadataChangingEventHandler(object sender, MetadataChangingEventArgs e);

    /// <summary>
    /// Represents the method that will handle the MetadataChanged events of settings.
    /// </summary>
    public delegate void MetadataChangedEventHandler(object sender, MetadataChangedEventArgs e);

    /// <summary>
    /// Represents the method that will handle the ValueChanging events of settings.
    /// </summary>
    public delegate void ValueChangingEventHandler(object sender, ValueChangingEventArgs e);

    /// <summary>
    /// Represents the method that will handle the ValueChanged events of settings.
    /// </summary>
    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);

    /// <summary>
    /// Represents the method that will handle the ValueChangeDiagnostic events of settings.
    /// </summary>
    public delegate void ValueChangeDiagnosticEventHandler(object sender, ValueChangeDiagnosticEventArgs e);

    /// <summary>
    /// Represents the method that will handle the IsActive events of settings.
    /// </summary>
    /// <returns>True if settings is active, otherwise false.</returns>
    public delegate bool IsActivePropertyDelegate();

    /// <summary>
    /// Represents the method that will handle the Value events of settings.
    /// </summary>
    public delegate object GetProxyValueDelegate();

    /// <summary>
    /// Represents the method that will handle the SetProxyValue events of settings.
    /// </summary>
    public delegate Result SetProxyValueDelegate(object value);

    /// <summary>
    /// Represents the method that will handle the SetProxyValue dynamic events of settings.
    /// </summary>
    public delegate void SimpleSetProxyValueDelegate(object value);

    /// <summary>
    /// Represents the method that will handle the settings change flags.
    /// </summary>
    /// <returns>True if settings flag is processed, otherwise false.</returns>
    internal delegate bool FlagHandler(SettingsModifierContext context);

    /// <summary>
    /// Represents the method that will handle the settings Value flags.
    /// </summary>
    /// <returns>Value of settings flag.</returns>
    internal delegate object ValueHandler(SettingsModifierContext context);

    /// <summary>
    /// Represents the method that will handle the settings Validation flags.
    /// </summary>
    /// <returns>True if settings flag is processed, otherwise false if flag is skipped, and null if flag failed.</returns>
    internal delegate bool? ValidationHandler(object value);
}
