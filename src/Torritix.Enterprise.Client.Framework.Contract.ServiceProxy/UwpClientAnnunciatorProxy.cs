/*
 * Forwards the two IUwpClientAnnunciator calls to the callee through the Proxy bracket. Each
 * MethodInfo is cached in a static field on first use, and each call disposes the request context
 * in a finally block.
 */
using System;
using System.Reflection;

using Torritix.Enterprise.Client.Framework.Contract.UwpClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.Common;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class UwpClientAnnunciatorProxy : Proxy<IUwpClientAnnunciator>, IUwpClientAnnunciator
    {
        private static MethodInfo _OnUserAction12885506;
        private static MethodInfo _GetPluginState41652709;

        public UwpClientAnnunciatorProxy(Type callerContractType, IUwpClientAnnunciator calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            if (_OnUserAction12885506 == null)
            {
                // If the resolved method's declaring type is IContract, BeforeMethod skips
                // activation and only creates the request context.
                _OnUserAction12885506 = GetMethodInfo(typeof(IUwpClientAnnunciator), "OnUserAction", typeof(ActionInfo));
            }
            var scope = BeforeMethod(_OnUserAction12885506);
            try
            {
                CalleeContract.OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(scope);
            }
        }
        public PluginStateInfo GetPluginState()
        {
            if (_GetPluginState41652709 == null)
            {
                // The parameterless lookup searches IUwpClientAnnunciator and then its inherited
                // interfaces; the callee's PluginStateInfo is returned as is.
                _GetPluginState41652709 = GetMethodInfo(typeof(IUwpClientAnnunciator), "GetPluginState");
            }
            var scope = BeforeMethod(_GetPluginState41652709);
            try
            {
                return CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
}
