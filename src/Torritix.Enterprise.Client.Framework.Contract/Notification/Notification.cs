using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.Notification
{
    /// <summary>
    /// A plugin that takes events other plugins send through the command router.
    /// </summary>
    public interface IPluginNotificationHandler
    {
        void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args);
    }

    /// <summary>
    /// One named value sent with an event.
    /// </summary>
    public sealed class NotificationArgument
    {
        public string Name { get; }

        public object Value { get; }

        public NotificationArgument(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// Event arguments written as { { name, value }, ... }.
    /// </summary>
    public sealed class NotificationArgumentList : List<NotificationArgument>
    {
        public void Add(string name, object value)
        {
            Add(new NotificationArgument(name, value));
        }
    }

    public static class NotificationArgumentListExtension
    {
        /// <summary>
        /// Lets a plain list take { name, value } initializers too.
        /// </summary>
        public static void Add(this List<NotificationArgument> list, string name, object value)
        {
            list.Add(new NotificationArgument(name, value));
        }
    }
}
