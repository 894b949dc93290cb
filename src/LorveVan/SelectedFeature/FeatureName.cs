namespace LorveVan.SelectedFeature
{
    /// <summary>
    /// Features chosen at install; each name is a value name under the Features registry key.
    /// </summary>
    public enum FeatureName
    {
        Analytics,
        Applications,
        Audio,
        Network,
        Power,
        PresenceDetection,
        Collaboration
    }
}
