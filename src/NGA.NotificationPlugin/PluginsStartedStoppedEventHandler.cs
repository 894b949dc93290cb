/*
 * Reacts to the framework starting and stopping plugins. When plugins start, it first restores
 * state from storage if needed. It then subscribes to condition changes on each started
 * notification response plugin, draining the response cache at once when a plugin is already
 * running. Plugins collected in AlreadyStartedResponses are registered once, after the first
 * restore, minus any that were in that batch and so were already registered. A later condition
 * change to running drains the cache again, and stopped plugins are unsubscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;

namespace NGA.NotificationPlugin
{
    internal class PluginsStartedStoppedEventHandler
    {
        private ILog Log { get; }
        private IDrainResponseCache DrainResponseCache { get; }
        private IRestoreFromStorage RestoreFromStorage { get; }

        /// <summary>
        /// Plugins reported as already started, kept until the first restore registers them. A
        /// HashSet prevents one plugin from being listed twice.
        /// </summary>
        private HashSet<IFrameworkPlugin> AlreadyStartedResponses { get; } = new HashSet<IFrameworkPlugin>();

        public PluginsStartedStoppedEventHandler(ILog log, IDrainResponseCache drainResponseCache,
            IRestoreFromStorage restoreFromStorage)
        {
            Log = log;
            DrainResponseCache = drainResponseCache;
            RestoreFromStorage = restoreFromStorage;
        }

        public void AddAlreadyStartedResponses(List<IFrameworkPlugin> responses)
        {
            foreach (var response in responses)
            {
                AlreadyStartedResponses.Add(response);
            }
        }

        /// <summary>
        /// async void event handler: its caller cannot observe failures, so every exception is
        /// caught and logged here.
        /// </summary>
        public async void OnPluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            Log.Info($"{nameof(OnPluginsStarted)} started");

            try
            {
                // A true result makes this call handle the plugins collected in
                // AlreadyStartedResponses.
                var isFirst = await RestoreFromStorage.RestoreFromStorageAsyncIfNeeded();

                var bulkTasks = new List<Task>();

                foreach (var changedPlugin in e.ChangedPlugins.OfType<INotificationResponse>())
                {
                    if (isFirst)
                    {
                        // This plugin is registered in the loop, so it is taken out of the pending
                        // set to avoid subscribing the handler to it a second time.
                        RemoveFromAlreadyStartedPlugins(changedPlugin);
                    }

                    bulkTasks.Add(RegisterForPluginConditionChangeEvent(changedPlugin));
                }

                await Task.WhenAll(bulkTasks);

                if (isFirst)
                {
                    // Runs after the batch finishes, so only plugins that were not in this batch
                    // get registered here.
                    await ProcessAndClearAlreadyStartedPluginsAsync();
                }
            }
            catch (Exception exc)
            {
                var msg = $"{nameof(OnPluginsStarted)} failed: " + exc.Message;
                Log.Error(exc, msg);
            }
        }

        internal void OnPluginsStopped(object sender, PluginsStoppedEventArgs e)
        {
            Log.Info($"{nameof(OnPluginsStopped)} started");

            try
            {
                foreach (var changedPlugin in e.ChangedPlugins.OfType<INotificationResponse>())
                {
                    UnRegisterForPluginConditionChangeEvent(changedPlugin);
                }
            }
            catch (Exception exc)
            {
                var msg = $"{nameof(OnPluginsStopped)} failed: " + exc.Message;
                Log.Error(exc, msg);
            }
        }

        /// <summary>
        /// Plugins that do not report conditions are ignored. If the plugin is already running, the
        /// cache is drained before subscribing. Calling this twice for one plugin subscribes the
        /// handler twice, because C# events allow duplicate handlers.
        /// </summary>
        public async Task RegisterForPluginConditionChangeEvent(IFrameworkPlugin plugin)
        {
            Log.Info($"{nameof(RegisterForPluginConditionChangeEvent)} started");

            if (!(plugin is IFrameworkPluginConditionNotification conditionPlugin))
                return;

            if (await conditionPlugin.CurrentConditionAsync() is PluginRunningCondition)
            {
                Log.Debug("plugin is in running condition");
                await DrainResponseCache.DrainResponseCacheAsync();
            }

            conditionPlugin.PluginConditionChangeHandler += Plugin_PluginConditionChangeHandler;
        }

        /// <summary>
        /// Removes one subscription of the handler. A plugin without condition support is ignored.
        /// </summary>
        private void UnRegisterForPluginConditionChangeEvent(IFrameworkPlugin plugin)
        {
            Log.Info($"{nameof(RegisterForPluginConditionChangeEvent)} started");

            if (!(plugin is IFrameworkPluginConditionNotification conditionPlugin))
                return;

            conditionPlugin.PluginConditionChangeHandler -= Plugin_PluginConditionChangeHandler;
        }

        /// <summary>
        /// Drains only when the sender is a condition plugin whose current condition is running.
        /// Other senders and other conditions are ignored.
        /// </summary>
        private async void Plugin_PluginConditionChangeHandler(object? sender, EventArgs e)
        {
            Log.Info($"{nameof(Plugin_PluginConditionChangeHandler)} started");

            try
            {
                if (!(sender is IFrameworkPluginConditionNotification plugin))
                    return;

                if (await plugin.CurrentConditionAsync() is not PluginRunningCondition)
                    return;

                await DrainResponseCache.DrainResponseCacheAsync();
            }
            catch (Exception exc)
            {
                var msg = $"{nameof(Plugin_PluginConditionChangeHandler)} failed: " + exc.Message;
                Log.Error(exc, msg);
            }
        }

        private async Task ProcessAndClearAlreadyStartedPluginsAsync()
        {
            Log.Info($"{nameof(ProcessAndClearAlreadyStartedPluginsAsync)} started");

            // Registers all pending plugins concurrently and clears the set only after every
            // registration has completed.
            await Task.WhenAll(AlreadyStartedResponses.Select(RegisterForPluginConditionChangeEvent).ToList());

            AlreadyStartedResponses.Clear();
        }
        private void RemoveFromAlreadyStartedPlugins(INotificationResponse response)
        {
            Log.Info($"{nameof(RemoveFromAlreadyStartedPlugins)} started");

            if (AlreadyStartedResponses.Contains(response))
            {
                AlreadyStartedResponses.Remove(response);
            }
        }
    }
}
