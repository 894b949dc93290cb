namespace LorveVan.Market
{
    /// <summary>
    /// Holds the LorveVan.Market namespace that callers import; nothing in it is called.
    /// </summary>
    internal static class MarketNamespace
    {
    }
}
