using Torritix.Enterprise.Client.Framework.Contract.VoipApps;

namespace Torritix.Optimizer.Plugin.VoipAppsPlugin
{
    /// <summary>
    /// Zoom; its meeting host process runs during a meeting.
    /// </summary>
    internal sealed class Zoom : VoipApplication, IVoipApplication
    {
        public Zoom()
            : base(VoipAppProvider.Zoom, new[] { "Zoom", "zoom" }, new[] { "CptHost" })
        {
        }
    }
}
