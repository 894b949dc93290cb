namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// Who changed the scheduled events: this scheduler's own calls are Internal.
    /// </summary>
    public enum ChangeSource
    {
        Undefined = 0,
        Internal = 1,
        External = 2
    }
}
