namespace LorveVan.ConfigPolicy
{
    /// <summary>
    /// Values of a config policy, parsed from the registry text. Callers name the same value
    /// differently per policy, so those names share one value.
    /// </summary>
    public enum ConfigPolicyValue
    {
        NotFound = 0,
        Undefined = NotFound,
        True = 1,
        Enabled = True,
        Done = True,
        Set = True,
        Disabled = 2
    }
}
