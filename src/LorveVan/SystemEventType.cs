namespace LorveVan
{
    /// <summary>
    /// Kinds of system events raised by SystemEventsListener. Callers use both names for the sleep
    /// event.
    /// </summary>
    public enum SystemEventType
    {
        Sleep,
        SleepStatus = Sleep
    }
}
