using System;
using System.Threading.Tasks;
using Torritix.Client.Framework.Agent;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Sdk.Common.PluginInterfaces.ClientRequestHandler
{
    /// <summary>
    /// The registration face a client request handler offers its clients.
    /// </summary>
    public interface IAppRegistration
    {
    }

    /// <summary>
    /// Base of a sub-agent's client request handler: it serves its clients through the sub-agent's
    /// data manager <typeparamref name="T"/> and is initialized once that data manager is.
    /// </summary>
    public abstract class BaseClientRequestHandler<T> : IInitializationNotificationSupport where T : class
    {
        protected readonly IDtpLog _log;
        private readonly PluginDependencyHelper _dataManagerHelper;
        private readonly InitializationNotificationSupport _notificationSupport;

        protected BaseClientRequestHandler(string logId)
        {
            _log = DtpLog.Create(logId);
            _notificationSupport = new InitializationNotificationSupport(this, _log, new Func<bool>[] { () => DataManager != null });
            _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification?.Invoke(s, e);
            _dataManagerHelper = new PluginDependencyHelper(AgentInstance.Current, _log, typeof(T), e =>
            {
                if (e.CurrentState == InitializationState.Initialized && _notificationSupport.InitializationConditionsMet())
                {
                    _notificationSupport.SignalInitialization();
                }
            });
        }

        public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

        /// <summary>The sub-agent's data manager once it is ready, else null.</summary>
        protected T DataManager => _dataManagerHelper?.GetPlugin<T>();

        ValueTask<InitializationState> IInitializationNotificationSupport.GetCurrentInitializationStateAsync() =>
            _notificationSupport.GetCurrentInitializationStateAsync();
    }
}
