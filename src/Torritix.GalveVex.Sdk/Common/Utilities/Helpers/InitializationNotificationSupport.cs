using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>A named condition a plugin needs before it is ready.</summary>
    public sealed class InitializationNotificationCondition
    {
        public InitializationNotificationCondition(string name, Func<bool> condition)
        {
            Name = name;
            Condition = condition;
        }

        public string Name { get; }

        public Func<bool> Condition { get; }
    }

    /// <summary>
    /// Keeps a plugin's readiness: the plugin checks its conditions and signals once they hold;
    /// callers wait for that signal, and subscribers hear of it (with the plugin as sender).
    /// </summary>
    public sealed class InitializationNotificationSupport
    {
        private readonly object _owner;
        private readonly IDtpLog _log;
        private readonly InitializationNotificationCondition[] _conditions;
        private readonly TaskCompletionSource<bool> _started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public InitializationNotificationSupport(object owner, IDtpLog log, Func<bool>[] conditions)
            : this(owner, log, conditions.Select((c, i) => new InitializationNotificationCondition($"Condition {i + 1}", c)).ToArray())
        {
        }

        public InitializationNotificationSupport(object owner, IDtpLog log, InitializationNotificationCondition[] conditions)
        {
            _owner = owner;
            _log = log;
            _conditions = conditions;
        }

        public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

        /// <summary>True when every condition holds; the ones that do not are traced.</summary>
        public bool InitializationConditionsMet()
        {
            InitializationNotificationCondition[] unmet = _conditions.Where(c => !c.Condition()).ToArray();
            foreach (InitializationNotificationCondition condition in unmet)
            {
                _log?.Trace($"{_owner?.GetType().Name} not ready: {condition.Name}");
            }

            return unmet.Length == 0;
        }

        /// <summary>Marks the plugin initialized and tells the waiters and subscribers, once.</summary>
        public void SignalInitialization()
        {
            if (!_started.TrySetResult(true))
            {
                return;
            }

            _log?.Trace($"{_owner?.GetType().Name} initialized");
            InitializationStateNotification?.Invoke(_owner, new InitializationStateEventArgs(InitializationState.Initialized));
        }

        public ValueTask<InitializationState> GetCurrentInitializationStateAsync() =>
            new ValueTask<InitializationState>(_started.Task.IsCompleted ? InitializationState.Initialized : InitializationState.NotInitialized);

        /// <summary>Returns once the plugin is initialized; throws OperationCanceledException when cancelled first.</summary>
        public async Task WaitForStartAsync(CancellationToken ct)
        {
            var cancelled = new TaskCompletionSource<bool>();
            using (ct.Register(() => cancelled.TrySetCanceled()))
            {
                await await Task.WhenAny(_started.Task, cancelled.Task);
            }
        }
    }
}
