using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Notification;

namespace Torritix.Enterprise.Client.Framework.Notification
{
    /// <summary>
    /// Represents event manager interface.
    /// </summary>
    public interface IEventManager
    {
        /// <summary>
        /// Registers plugin to receive all events.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        void RegisterAlways<T>(T plugin) where T : IContract, IPluginNotificationHandler;

        /// <summary>
        /// Registers plugin to receive all events except the specified ones.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="eventIdArray">The excluded event IDs.</param>
        void RegisterExcluding<T>(T plugin, params Guid[] eventIdArray) where T : IContract, IPluginNotificationHandler;

        /// <summary>
        /// Registers plugin to receive all events except the specified ones.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="eventIdList">The excluded event IDs.</param>
        void RegisterExcluding<T>(T plugin, IEnumerable<Guid> eventIdList) where T : IContract, IPluginNotificationHandler;

        /// <summary>
        /// Registers plugin to receive only the specified events.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="eventIdArray">The included event IDs.</param>
        void RegisterIncluding<T>(T plugin, params Guid[] eventIdArray) where T : IContract, IPluginNotificationHandler;

        /// <summary>
        /// Registers plugin to receive only the specified events.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="eventIdList">The included event IDs.</param>
        void RegisterIncluding<T>(T plugin, IEnumerable<Guid> eventIdList) where T : IContract, IPluginNotificationHandler;

        /// <summary>
        /// Unregisters plugin.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        void Unregister<T>(T plugin) where T : IContract, IPluginNotificationHandler;

        /// <summary>
        /// Notifies the plugin about an event.
        /// </summary>
        void Notify<T>(T plugin, Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args) where T : IContract;

        /// <summary>
        /// Notifies the group of plugins about an event.
        /// </summary>
        void NotifyGroup<T>(IEnumerable<T> pluginList, Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args) where T : IContract;

        /// <summary>
        /// Notifies all registered plugins about an event.
        /// </summary>
        void NotifyAll(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args);
    }
}
