namespace LorveVan.SelectedFeature
{
    /// <summary>
    /// Install-time selection of a feature, parsed from the registry text.
    /// </summary>
    public enum FeatureValue
    {
        NotFound,
        Selected,
        False
    }
}
