/*
 * Wraps an IBiosAttributes callee so its two calls each run inside a BeforeMethod and AfterMethod
 * pair of the Proxy base. The MethodInfo for each call is found once and kept in a static field of
 * this class, then passed to BeforeMethod before the call is forwarded.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using global::System;
    using global::System.Reflection;
    using global::System.Collections.Generic;
    using global::Torritix.Enterprise.Client.Framework.Contract.BiosAttributes;

    internal sealed class BiosAttributesProxy : Proxy<IBiosAttributes>, IBiosAttributes
    {
        public BiosAttributesProxy(Type callerContractType, IBiosAttributes calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        static MethodInfo _OnUserAction55987251;
        public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction55987251 == null)
            {
                _OnUserAction55987251 = GetMethodInfo(typeof(IBiosAttributes), "OnUserAction", new Type[] { typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
            }
            var scope = BeforeMethod(_OnUserAction55987251);
            // OnUserAction is reached through an IContract cast, which throws InvalidCastException
            // when the callee does not implement IContract; AfterMethod still runs because the
            // cast sits inside the try.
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
                _GetPluginState9129730 = GetMethodInfo(typeof(IBiosAttributes), "GetPluginState");
            }
            var scope = BeforeMethod(_GetPluginState9129730);
            // With the return inside the try, the callee's result is computed first, then
            // AfterMethod runs, then the value reaches the caller.
            try {
                return ((global::Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).GetPluginState();
            } finally {
                AfterMethod(scope);
            }
        }
    }
}
