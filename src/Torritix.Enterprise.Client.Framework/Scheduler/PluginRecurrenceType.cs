namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    /// <summary>
    /// Represents the recurrence type of a scheduled event.
    /// </summary>
    public enum PluginRecurrenceType
    {
        /// <summary>
        /// Event occurs only once.
        /// </summary>
        OneTimeOnly = 0,

        /// <summary>
        /// Event occurs every N number of days.
        /// </summary>
        EveryNumberOfDays = 1,

        /// <summary>
        /// Event occurs weekly.
        /// </summary>
        Weekly = 2,

        /// <summary>
        /// Event occurs monthly.
        /// </summary>
        Monthly = 3
    }
}
