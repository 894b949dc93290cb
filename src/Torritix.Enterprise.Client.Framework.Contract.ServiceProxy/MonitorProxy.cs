/*
 * Forwards the two calls of an IMonitor implementation to the callee stored by the Proxy base,
 * bracketing each call with BeforeMethod and AfterMethod. The interface MethodInfo is looked up on
 * the first call and kept in a static field for later calls. BeforeMethod receives that MethodInfo
 * and returns a scope object, which the finally block passes to AfterMethod after the callee
 * returns or throws.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using Torritix.Enterprise.Client.Framework.Contract.Monitor;
    using System.Reflection;

    /// <summary>
    /// Intercepting client monitor contract
    /// </summary>
    internal sealed class MonitorProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor>, Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor, IContract
    {
        /// <summary>
        /// Shared across all MonitorProxy instances; null until the first OnUserAction call fills
        /// it.
        /// </summary>
        private static MethodInfo _OnUserAction21036991;
        private static MethodInfo _GetPluginState33572147;
        /// <summary>
        /// MonitorProxy Constructor
        /// </summary>
        public MonitorProxy(Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor calleeContract, System.Action<Type> activateCallee) : 
                base(callerContractType, calleeContract, activateCallee)
        {
        }
        
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // Cache the MethodInfo object
            if ((_OnUserAction21036991 == null))
            {
                // The type array naming ActionInfo fixes which OnUserAction signature is resolved.
                _OnUserAction21036991 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "OnUserAction", new System.Type[] {
                            typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            object scope = BeforeMethod(_OnUserAction21036991);
            try
            {
                ((IContract)(CalleeContract)).OnUserAction(actionInfo);
            }
            finally
            {
                // Reached whether or not the forwarded call throws.
                AfterMethod(scope);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            // Cache the MethodInfo object
            if ((_GetPluginState33572147 == null))
            {
                _GetPluginState33572147 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor), "GetPluginState");
            }
            object scope = BeforeMethod(_GetPluginState33572147);
            try
            {
                // Called through IContract; an InvalidCastException from a callee without that
                // interface still passes through the finally.
                return ((IContract)(CalleeContract)).GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
}
