/*
 * Starts the systray sub-agent through the sub-agent control plugin when a launch is requested or
 * when the operation cache reports restored notifications. LaunchSystray resolves and caches the
 * control plugin and asks for its current condition. When the plugin is running, it reads the
 * systray id from the registry and starts the sub-agent if it is not already running. When the
 * plugin is not running, it subscribes once to the plugin's condition changes and retries on the
 * next change. The _isLaunchRequired flag, shared by all three entry points, records whether a
 * launch is still owed. Dispose removes both event subscriptions.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.UnifiedAgent.SubAgentControl.Interfaces;
using Microsoft;
using System;
using System.IO;
using System.Security;
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    internal class SystrayLauncher : ISystrayLauncher
    {
        private readonly ILog _log;
        private readonly IAgent _agent;
        private readonly IOperationCache _operationCache;
        /// <summary>
        /// Reads from the local-machine registry, so the systray id is shared by every user on the
        /// machine.
        /// </summary>
        private readonly IRegistryLocalMachine registryWrapper = RegistryWrapper.LocalMachine;
        /// <summary>
        /// Found once and then reused. A failed look-up leaves it null, so the next launch tries
        /// again.
        /// </summary>
        private ISubAgentControl _subAgentControlPlugin;
        private IFrameworkPluginConditionNotification _subAgentPluginCondition;
        /// <summary>
        /// Set before each attempt and cleared only when the systray is running; the
        /// condition-change handler retries only while it is true.
        /// </summary>
        private bool _isLaunchRequired = false;
        private bool _subAgentPluginConditionRegistered = false;

        private bool _disposed;

        public SystrayLauncher(IAgent agent, ILog log, IOperationCache operationCache)
        {
            Requires.NotNull(agent, nameof(agent));
            Requires.NotNull(operationCache, nameof(operationCache));
            _log = log;
            _agent = agent;
            _operationCache = operationCache;
            // Subscribed in the constructor and removed in Dispose; disposing removes the handler
            // so the cache no longer holds this launcher.
            _operationCache.NewNotificationsRestored += HandleRestoredNotifications;
        }

        /// <summary>
        /// Returns false rather than throwing on failure, since LaunchSystray catches and logs
        /// every exception. After a false result a later condition change may still start the
        /// systray.
        /// </summary>
        public async Task<bool> LaunchAsync()
        {
            _log.Info("LaunchAsync started");
            _isLaunchRequired = true;
            var isSystrayRunning = await LaunchSystray();
            _isLaunchRequired = !isSystrayRunning;
            return isSystrayRunning;
        }

        #region IDisposable

        /// <summary>
        /// Performs resource cleanup.
        /// </summary>

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable

        /// <summary>
        /// An async void event handler; it needs no try block because LaunchSystray catches its own
        /// exceptions.
        /// </summary>
        private async void HandleRestoredNotifications(object sender, EventArgs e)
        {
            _log.Info("HandleRestoredNotifications started");
            _isLaunchRequired = true;
            var isSystrayRunning = await LaunchSystray();
            _isLaunchRequired = !isSystrayRunning;
        }

        /// <summary>
        /// Subscribes at most once. If the control plugin does not support condition notification,
        /// the method returns without setting the registered flag, so a later call tries again.
        /// </summary>
        private void RegisterSubAgentPluginStateChange()
        {
            _log.Info("RegisterSubAgentPluginStateChange started");
            if (!_subAgentPluginConditionRegistered)
            {
                _subAgentPluginCondition = _subAgentControlPlugin as IFrameworkPluginConditionNotification;
                if (_subAgentPluginCondition == null)
                {
                    return;
                }
                _subAgentPluginCondition.PluginConditionChangeHandler += SubAgentPluginCondition_PluginConditionChangeHandler;
                _subAgentPluginConditionRegistered = true;
            }
        }

        /// <summary>
        /// Returns true once a plugin has been found, using the cached instance on later calls. The
        /// search has no started-only filter, so it may return a plugin that is not running yet;
        /// LaunchSystray checks that next.
        /// </summary>
        private bool ResolveSubAgentControlPlugin()
        {
            _log.Info("ResolveSubAgentControlPlugin started");

            if (_subAgentControlPlugin == null)
            {
                _subAgentControlPlugin = ((IPluginManagerExposer)_agent).PluginManager
                    .FindPluginByType(typeof(ISubAgentControl)) as ISubAgentControl;
                if (_subAgentControlPlugin == null)
                {
                    _log.Trace($"ResolveSubAgentControlPlugin failed: ISubAgentControl plugin not found");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An async void handler, so the try/catch keeps an exception from escaping to the event
        /// source.
        /// </summary>
        private async void SubAgentPluginCondition_PluginConditionChangeHandler(object sender, EventArgs e)
        {
            _log.Info("SubAgentPluginCondition_PluginConditionChangeHandler started");
            try
            {
                if (_isLaunchRequired)
                {
                    var isSystrayRunning = await LaunchSystray();
                    _isLaunchRequired = !isSystrayRunning;
                }
            }
            catch (Exception exception)
            {
                var msgFormat = $"SubAgentPluginCondition_PluginConditionChangeHandler failed: {exception.Message}";
                _log.Error(exception, msgFormat);
            }
        }

        /// <summary>
        /// Every failure path returns false. A plugin without condition notification fails the cast
        /// below with InvalidCastException, and a malformed registry id makes the Guid constructor
        /// throw FormatException; both are caught here.
        /// </summary>
        private async Task<bool> LaunchSystray()
        {
            _log.Info($"LaunchSystray started");
            var isSystrayRunning = false;
            try
            {
                if (ResolveSubAgentControlPlugin() && _subAgentControlPlugin != null)
                {
                    var condition = await ((IFrameworkPluginConditionNotification)_subAgentControlPlugin).CurrentConditionAsync();
                    if (condition is PluginRunningCondition)
                    {
                        isSystrayRunning = await LaunchIfNotRunning();
                    }
                    else
                    {
                        _log.Trace($"LaunchAsync failed: ISubAgentControl plugin not running");
                        // The retry depends on this subscription plus _isLaunchRequired staying
                        // true.
                        RegisterSubAgentPluginStateChange();
                    }
                }
            }
            catch (Exception exception)
            {
                var msgFormat = $"LaunchAsync failed: {exception.Message}";
                _log.Error(exception, msgFormat);
            }
            finally
            {
                _log.Trace($"{nameof(LaunchAsync)} Systray Running status : {isSystrayRunning}");
            }

            return isSystrayRunning;
        }

        /// <summary>
        /// Returns false when no systray id is configured. Otherwise it asks whether the sub-agent
        /// runs and starts it only if not, so a running systray is never started twice.
        /// </summary>
        private async Task<bool> LaunchIfNotRunning()
        {
            _log.Info($"LaunchIfNotRunning started");
            var isSystrayRunning = false;
            if (_subAgentControlPlugin == null)
            {
                return isSystrayRunning;
            }

            var systrayId = GetSystrayId();
            if (string.IsNullOrWhiteSpace(systrayId))
            {
                _log.Info("LaunchIfNotRunning Systray Id in registry not found. Can't launch Systray");
                return isSystrayRunning;
            }

            var systrayGuid = new Guid(systrayId);
            isSystrayRunning = await _subAgentControlPlugin.IsSubAgentRunningAsync(systrayGuid);
            if (!isSystrayRunning)
            {
                _log.Trace("LaunchIfNotRunning starting Systray");
                isSystrayRunning = await _subAgentControlPlugin.StartSubAgentAsync(systrayGuid);
            }
            else
            {
                _log.Trace($"LaunchIfNotRunning Systray already running");
            }

            return isSystrayRunning;
        }

        /// <summary>
        /// Walks the product subkeys under the ProtocolURIs key and reads SystrayAgentId from the
        /// first one that exists. Missing keys, a missing value or any exception give an empty
        /// string, which the caller treats as nothing to launch.
        /// </summary>
        private string GetSystrayId()
        {
            var result = string.Empty;
            var notificationRegistryPath = Path.Combine("SOFTWARE\\Torritix\\Notification Manager", "ProtocolURIs");
            try
            {
                if (!registryWrapper.SubKeyExists(notificationRegistryPath))
                {
                    _log?.Info("GetSystrayId : Protocol URI registry entry not found");
                    return result;
                }

                var listAgentId = registryWrapper.GetSubKeys(notificationRegistryPath);
                if (listAgentId == null)
                {
                    _log?.Info("GetSystrayId : No installed product found");
                    return result;
                }

                foreach (var agentId in listAgentId)
                {
                    var productPath = Path.Combine(notificationRegistryPath, agentId);
                    var value = "SystrayAgentId";

                    if (!registryWrapper.SubKeyExists(productPath))
                    {
                        continue;
                    }

                    result = registryWrapper.GetRegKeyString(productPath, value, "");
                    // Stops at the first existing product key even when its value is empty, so
                    // later products are not consulted.
                    break;
                }
            }
            catch (SecurityException exception)
            {
                _log?.Error(exception, "GetSystrayId failed: No User privilege for reading sytray id for installed product");
            }
            catch (Exception exception)
            {
                _log?.Error(exception, "GetSystrayId failed: Error in reading sytray id for installed product");
            }

            return result;
        }

        /// <summary>
        /// Runs once because of _disposed. The condition handler is removed only if it was
        /// registered, which happens only when _subAgentPluginCondition was set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _operationCache.NewNotificationsRestored -= HandleRestoredNotifications;
                    if (_subAgentPluginCondition != null)
                    {
                        _subAgentPluginCondition.PluginConditionChangeHandler -= SubAgentPluginCondition_PluginConditionChangeHandler;
                    }
                }
                _disposed = true;
            }
        }
    }
}
