using System;

public static class NetworkContextEvent
{
    /// <summary>
    /// Sent when the connected network changes; subscribers match on this Guid.
    /// </summary>
    public static readonly Guid NetworkChanged = new Guid("6C0F7E2A-4B1D-4E58-9A3C-2D7B1E5F8A90");
}
