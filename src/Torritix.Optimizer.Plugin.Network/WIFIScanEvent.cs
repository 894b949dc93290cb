/*
 * Exposes a fixed Guid that identifies the profiled WiFi scan changed event.
 */
using System;

public static class WIFIScanEvent
{
    public static readonly Guid ProfiledScanChanged = new Guid("83AE6953-AD0E-4898-9B99-AA978CD05420");
}
