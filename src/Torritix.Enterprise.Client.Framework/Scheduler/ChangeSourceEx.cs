/*
 * Converts the scheduler library's change-source enum to the plugin-facing enum and back. Both
 * directions go through the same EnumConverter type pair, and the argument's static type picks the
 * overload.
 */
namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    internal static class ChangeSourceEx
    {
        public static PluginChangeSource Translate(this Obviria.Scheduler.ChangeSource value)
        {
            return Obviria.FrameworkCore.EnumConverter<Obviria.Scheduler.ChangeSource, PluginChangeSource>.Translate(value);
        }


        public static Obviria.Scheduler.ChangeSource Translate(this PluginChangeSource value)
        {
            return Obviria.FrameworkCore.EnumConverter<Obviria.Scheduler.ChangeSource, PluginChangeSource>.Translate(value);
        }
    }
}
