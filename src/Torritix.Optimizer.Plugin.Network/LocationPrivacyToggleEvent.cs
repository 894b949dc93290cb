/*
 * Exposes a fixed Guid that identifies the location privacy toggle changed event.
 */
using System;

public static class LocationPrivacyToggleEvent
{
    public static readonly Guid LocationPrivacyToggleChanged = new Guid("B7DE591F-3C41-4434-9315-CDE49E8C4817");
}
