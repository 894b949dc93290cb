namespace LorveVan.ConfigPolicy
{
    /// <summary>
    /// Admin policies; each name is a value name under the ConfigPolicy registry key.
    /// </summary>
    public enum ConfigPolicyType
    {
        HeadlessMode,
        TelemetryConsent,
        DOUninstall
    }
}
