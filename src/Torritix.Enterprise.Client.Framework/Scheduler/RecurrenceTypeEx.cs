/*
 * Converts recurrence types between the scheduler library enum and the plugin enum in both
 * directions. One EnumConverter type pair is used, and overload resolution on the argument type
 * selects the direction.
 */
namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    internal static class RecurrenceTypeEx
    {
        public static PluginRecurrenceType Translate(this Obviria.Scheduler.RecurrenceType value)
        {
            return Obviria.FrameworkCore.EnumConverter<Obviria.Scheduler.RecurrenceType, PluginRecurrenceType>.Translate(value);
        }


        public static Obviria.Scheduler.RecurrenceType Translate(this PluginRecurrenceType value)
        {
            return Obviria.FrameworkCore.EnumConverter<Obviria.Scheduler.RecurrenceType, PluginRecurrenceType>.Translate(value);
        }
    }
}
