/*
 * Wraps an IBiosAlert callee, and also answers as an IDtpCallback, so its three calls each run
 * between BeforeMethod and AfterMethod of the Proxy base. Each call resolves its MethodInfo once
 * per class into a static field and opens a scope with it. It then forwards to the callee, cast to
 * the interface that declares the call, and closes the scope in a finally block.
 */
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using global::System;
    using global::System.Reflection;
    using global::System.Collections.Generic;
    using global::Torritix.Enterprise.Client.Framework.Contract.BiosAlert;

    internal sealed class BiosAlertProxy : Proxy<IBiosAlert>, IBiosAlert, global::Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.IDtpCallback
    {
        public BiosAlertProxy(Type callerContractType, IBiosAlert calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        /// <summary>
        /// Set on the first call and read on later ones; the null check takes no lock, so
        /// simultaneous first calls may each run the lookup, and the last store stays.
        /// </summary>
        static MethodInfo _OnUserAction55987251;
        public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction55987251 == null)
            {
                _OnUserAction55987251 = GetMethodInfo(typeof(IBiosAlert), "OnUserAction", new Type[] { typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
            }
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
                _GetPluginState9129730 = GetMethodInfo(typeof(IBiosAlert), "GetPluginState");
            }
            var scope = BeforeMethod(_GetPluginState9129730);
            try {
                return ((global::Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).GetPluginState();
            } finally {
                AfterMethod(scope);
            }
        }

        static MethodInfo _ReceiveSubscriptionData46473188;
        public void ReceiveSubscriptionData(List<global::Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.StampedDatatypeItem> items)
        {
            if (_ReceiveSubscriptionData46473188 == null)
            {
                // The lookup names IBiosAlert as the declaring type, while the forward below goes
                // through IDtpCallback; the parameter type array picks the overload taking a list
                // of StampedDatatypeItem.
                _ReceiveSubscriptionData46473188 = GetMethodInfo(typeof(IBiosAlert), "ReceiveSubscriptionData", new Type[] { typeof(List<global::Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.StampedDatatypeItem>) });
            }
            var scope = BeforeMethod(_ReceiveSubscriptionData46473188);
            // The callee is cast to IDtpCallback here, so a callee that does not implement it
            // fails with InvalidCastException after BeforeMethod has run, and the finally still
            // runs AfterMethod.
            try {
                ((global::Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.IDtpCallback)CalleeContract).ReceiveSubscriptionData(items);
            } finally {
                AfterMethod(scope);
            }
        }
    }
}
