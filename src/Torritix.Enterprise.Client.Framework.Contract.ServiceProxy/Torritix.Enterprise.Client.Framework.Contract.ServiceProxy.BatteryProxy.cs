/*
 * Wraps an IBattery callee so that each of its two calls runs between BeforeMethod and AfterMethod
 * of the Proxy base. Each method looks up its MethodInfo on first use and keeps it in a static
 * field of this class. It passes that MethodInfo to BeforeMethod, forwards the arguments
 * unchanged, and hands the returned scope to AfterMethod in a finally block.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using global::System;
    using global::System.Reflection;
    using global::System.Collections.Generic;
    using global::Torritix.Enterprise.Client.Framework.Contract.Battery;

    internal sealed class BatteryProxy : Proxy<IBattery>, IBattery
    {
        public BatteryProxy(Type callerContractType, IBattery calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        /// <summary>
        /// Null until the first OnUserAction call stores the looked-up MethodInfo; later calls skip
        /// GetMethodInfo and reuse it.
        /// </summary>
        static MethodInfo _OnUserAction55987251;
        public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction55987251 == null)
            {
                _OnUserAction55987251 = GetMethodInfo(typeof(IBattery), "OnUserAction", new Type[] { typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
            }
            // BeforeMethod sits outside the try, so if it throws, AfterMethod is not called and
            // the callee is not reached.
            var scope = BeforeMethod(_OnUserAction55987251);
            try {
                ((global::Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).OnUserAction(actionInfo);
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _GetPluginState9129730;
        public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState9129730 == null)
            {
                _GetPluginState9129730 = GetMethodInfo(typeof(IBattery), "GetPluginState");
            }
            var scope = BeforeMethod(_GetPluginState9129730);
            try {
                return ((global::Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).GetPluginState();
            } finally {
                AfterMethod(scope);
            }
        }
    }
}
