using System;
using System.Threading.Tasks;
using NGA.Common;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;

namespace NGA.ThickClient.PreferencesPlugin.Services
{
    /// <summary>
    /// Reaches a plugin of the notification manager through the interface the manager publishes
    /// to user sessions, which the console's plugin manager hands out once it is connected, and
    /// follows the plugin's condition.
    /// </summary>
    /// <typeparam name="TPlugin">The published interface.</typeparam>
    public abstract class PluginServiceBase<TPlugin> : IDisposable where TPlugin : class
    {
        /// <summary>
        /// The user of the console's session, whose SID keys the user preferences.
        /// </summary>
        private static readonly Lazy<string> UserSid = new Lazy<string>(() => SessionHelper.GetSidForSessionId(Platform.Instance.GetActiveUserSessionId()));

        private readonly IConsole _console;
        private readonly object _lock = new object();
        private TPlugin _plugin;

        protected PluginServiceBase(IConsole console, ILog log)
        {
            _console = console;
            Log = log;
            FindPlugin();
        }

        protected ILog Log { get; }

        protected static string Sid => UserSid.Value;

        /// <summary>The plugin; throws while the console has not got it.</summary>
        protected TPlugin Plugin => FindPlugin() ?? throw new InvalidOperationException($"{typeof(TPlugin).Name} is not available");

        /// <summary>
        /// Running while the plugin is there and, when it reports its condition, reports running.
        /// </summary>
        protected async Task<PluginCondition> GetConditionAsync()
        {
            TPlugin plugin = FindPlugin();
            if (plugin == null)
            {
                return new PluginErrorCondition();
            }

            return plugin is IFrameworkPluginConditionNotification notification ? await notification.CurrentConditionAsync() : new PluginRunningCondition();
        }

        /// <summary>The plugin reported a new condition.</summary>
        protected abstract void OnConditionChanged(PluginCondition condition);

        /// <summary>The plugin has just been found; hook its events here.</summary>
        protected virtual void OnPluginFound(TPlugin plugin)
        {
        }

        public virtual void Dispose()
        {
            if (_plugin is IFrameworkPluginConditionNotification notification)
            {
                notification.PluginConditionChangeHandler -= PluginConditionChangeHandler;
            }
        }

        /// <summary>Looks the plugin up until the console has it; null before.</summary>
        private TPlugin FindPlugin()
        {
            lock (_lock)
            {
                if (_plugin == null && (_plugin = _console.PluginManager.FindPluginByType<TPlugin>()) != null)
                {
                    Log.Info($"{typeof(TPlugin).Name} found");
                    if (_plugin is IFrameworkPluginConditionNotification notification)
                    {
                        notification.PluginConditionChangeHandler += PluginConditionChangeHandler;
                    }

                    OnPluginFound(_plugin);
                }

                return _plugin;
            }
        }

        private async void PluginConditionChangeHandler(object sender, EventArgs e)
        {
            try
            {
                OnConditionChanged(await GetConditionAsync());
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Cannot read the condition of {typeof(TPlugin).Name}");
            }
        }
    }
}
