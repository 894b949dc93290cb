using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract
{
    /// <summary>
    /// Base of every plug-in contract: the members each plug-in answers whatever its state.
    /// </summary>
    public interface IContract
    {
        void OnUserAction(ActionInfo actionInfo);

        PluginStateInfo GetPluginState();
    }
}
