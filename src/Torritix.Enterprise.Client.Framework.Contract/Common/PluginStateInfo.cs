namespace Torritix.Enterprise.Client.Framework.Contract.Common
{
    /// <summary>
    /// A plugin state with the reason for it. The named states are shared instances, so a
    /// plugin may compare against them by reference.
    /// </summary>
    public class PluginStateInfo
    {
        public static readonly PluginStateInfo Inactive = new PluginStateInfo(PluginState.Inactive);
        public static readonly PluginStateInfo Active = new PluginStateInfo(PluginState.Active);
        public static readonly PluginStateInfo Busy = new PluginStateInfo(PluginState.Busy);
        public static readonly PluginStateInfo Blocked = new PluginStateInfo(PluginState.Blocked, "The plugin is blocked by configuration");
        public static readonly PluginStateInfo IgnoredOnStart = new PluginStateInfo(PluginState.OnStartIgnored, "OnStart timed out");
        public static readonly PluginStateInfo IgnoredOnActivate = new PluginStateInfo(PluginState.OnActivateIgnored, "OnActivate timed out");

        /// <summary>
        /// Asks the plugin manager to reset the plugin (deactivate, then activate) on its next
        /// round.
        /// </summary>
        public static readonly PluginStateInfo ResetRequested = new PluginStateInfo(PluginState.PluginActionsFailed, "Reset requested");

        public PluginState State { get; }

        public string Reason { get; }

        public PluginStateInfo(PluginState state)
            : this(state, null)
        {
        }

        public PluginStateInfo(PluginState state, string reason)
        {
            State = state;
            Reason = reason;
        }

        /// <summary>
        /// A dependency the plugin cannot work without failed: the plugin stays failed.
        /// </summary>
        public static PluginStateInfo HardDependencyFailure(DependencyFailCode failCode, string reason = null)
        {
            return new DependencyFailurePluginStateInfo(PluginState.Failed, failCode, reason);
        }

        /// <summary>
        /// A dependency failed that may come back: the plugin manager resets the plugin later.
        /// </summary>
        public static PluginStateInfo SoftDependencyFailure(DependencyFailCode failCode, string reason = null)
        {
            return new DependencyFailurePluginStateInfo(PluginState.PluginActionsFailed, failCode, reason);
        }

        public override string ToString()
        {
            return Reason == null ? State.ToString() : State + " (" + Reason + ")";
        }
    }

    public sealed class DependencyFailurePluginStateInfo : PluginStateInfo
    {
        public DependencyFailCode FailCode { get; }

        public DependencyFailurePluginStateInfo(PluginState state, DependencyFailCode failCode, string reason)
            : base(state, reason ?? "Dependency failure: " + failCode)
        {
            FailCode = failCode;
        }
    }
}
