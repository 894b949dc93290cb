namespace LorveVan
{
    /// <summary>
    /// Product lines the config package is keyed by; the names are the LOB property names in the
    /// version config.
    /// </summary>
    public enum SystemModel
    {
        Unknown,
        TorritixChromebooks,
        TorritixDesktops,
        TorritixLaptops,
        TorritixPremiumLaptops,
        TorritixProDesktops,
        TorritixProLaptops,
        TorritixProMaxDesktops,
        TorritixProMaxLaptops,
        TorritixProRuggedLaptops,
        AlienM16,
        AlienM17,
        Orion15
    }
}
