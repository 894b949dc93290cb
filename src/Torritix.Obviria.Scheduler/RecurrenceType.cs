namespace Torritix.Obviria.Scheduler
{
    public enum RecurrenceType
    {
        OneTimeOnly = 0,
        EveryNumberOfDays = 1,
        Weekly = 2,
        Monthly = 3
    }
}
