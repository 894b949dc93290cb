using Torritix.Enterprise.Client.Framework.Contract.VoipApps;

namespace Torritix.Optimizer.Plugin.VoipAppsPlugin
{
    /// <summary>
    /// Webex; its meeting manager process runs during a meeting.
    /// </summary>
    internal sealed class Webex : VoipApplication, IVoipApplication
    {
        public Webex()
            : base(VoipAppProvider.Webex, new[] { "CiscoCollabHost", "webex", "Webex" }, new[] { "atmgr" })
        {
        }
    }
}
