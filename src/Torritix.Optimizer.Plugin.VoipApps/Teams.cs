using Torritix.Enterprise.Client.Framework.Contract.VoipApps;

namespace Torritix.Optimizer.Plugin.VoipAppsPlugin
{
    /// <summary>
    /// Microsoft Teams. It holds its calls in its own processes, which show nothing of them: Teams
    /// is seen running (Idle) or exited.
    /// </summary>
    internal sealed class Teams : VoipApplication, IVoipApplication
    {
        public Teams()
            : base(VoipAppProvider.Teams, new[] { "ms-teams", "Teams", "teams" }, new string[0])
        {
        }
    }
}
