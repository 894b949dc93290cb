/*
 * Wraps an IToastAdapter object so that each of its calls passes through the Proxy<IToastAdapter>
 * hooks. Each method caches the interface's MethodInfo in a static field, opens a scope with
 * BeforeMethod, forwards the call to CalleeContract, and closes the scope with AfterMethod in a
 * finally block.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.ToastAdapter;
using Torritix.Enterprise.Client.Framework;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class ToastAdapterProxy : Proxy<IToastAdapter>, IToastAdapter
    {
        public ToastAdapterProxy(Type callerContractType, IToastAdapter calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        { }

        /// <summary>
        /// Shared across all instances of this proxy and filled on the first Awake call.
        /// </summary>
        private static MethodInfo _Awake47099317;
        public void Awake()
        {
            if (_Awake47099317 == null) { _Awake47099317 = GetMethodInfo(typeof(IToastAdapter), "Awake"); }
            var scope = BeforeMethod(_Awake47099317);
            // Awake returns nothing, so AfterMethod is the last step whether the call completes or
            // throws.
            try { CalleeContract.Awake(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _OnUserAction11436975;
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // Resolved against IToastAdapter, not another interface, so it picks up this
            // contract's OnUserAction.
            if (_OnUserAction11436975 == null) { _OnUserAction11436975 = GetMethodInfo(typeof(IToastAdapter), "OnUserAction", typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)); }
            var scope = BeforeMethod(_OnUserAction11436975);
            try { CalleeContract.OnUserAction(actionInfo); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetPluginState33952070;
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState33952070 == null) { _GetPluginState33952070 = GetMethodInfo(typeof(IToastAdapter), "GetPluginState"); }
            var scope = BeforeMethod(_GetPluginState33952070);
            // The plugin state object is returned exactly as the callee produced it.
            try { return CalleeContract.GetPluginState(); }
            finally { AfterMethod(scope); }
        }
    }
}
