using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract
{
    /// <summary>
    /// Base of every plugin contract: the members each plugin answers whatever its state.
    /// </summary>
    public interface IContract
    {
        void OnUserAction(ActionInfo actionInfo);

        PluginStateInfo GetPluginState();
    }
}
