namespace LorveVan
{
    /// <summary>
    /// Win32_SystemEnclosure.ChassisTypes codes.
    /// </summary>
    public enum ChassisTypes : ushort
    {
        Other = 1,
        Portable = 8,
        Laptop = 9,
        Notebook = 10,
        Handheld = 11,
        SubNotebook = 14,
        Tablet = 30,
        Convertible = 31,
        Detachable = 32
    }
}
