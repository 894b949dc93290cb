namespace LorveVan
{
    /// <summary>
    /// Payload of a SystemEventType.Sleep event. Callers use both names for the resume.
    /// </summary>
    public enum SleepStatus
    {
        Resume,
        ResumeSuspend = Resume
    }
}
