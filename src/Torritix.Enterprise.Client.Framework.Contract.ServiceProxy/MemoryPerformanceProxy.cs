/*
 * Places an interception layer in front of an IMemoryPerformance implementation for its two calls,
 * forwarding each to the callee held by the Proxy base. Each method resolves the interface
 * MethodInfo on first use and caches it statically, then passes it to BeforeMethod. It invokes the
 * callee and returns its result. A finally block calls AfterMethod with the scope BeforeMethod
 * produced, so this pairing holds on both normal and exceptional exits.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using Torritix.Enterprise.Client.Framework.Contract.MemoryPerformance;
    using System.Reflection;

    /// <summary>
    /// Intercepting client memoryRegulation contract
    /// </summary>
    internal sealed class MemoryPerformanceProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.MemoryPerformance.IMemoryPerformance>, Torritix.Enterprise.Client.Framework.Contract.MemoryPerformance.IMemoryPerformance, IContract
    {
        /// <summary>
        /// Each proxy class declares its own statics, so this cache is shared only among
        /// MemoryPerformanceProxy instances.
        /// </summary>
        private static MethodInfo _OnUserAction21036991;
        private static MethodInfo _GetPluginState33572147;
        /// <summary>
        /// MemoryPerformanceProxy Constructor
        /// </summary>
        public MemoryPerformanceProxy(Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.MemoryPerformance.IMemoryPerformance calleeContract, System.Action<Type> activateCallee) : 
                base(callerContractType, calleeContract, activateCallee)
        {
        }
        
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // Cache the MethodInfo object
            if ((_OnUserAction21036991 == null))
            {
                // Passing ActionInfo as the sole parameter type selects the one-argument
                // OnUserAction.
                _OnUserAction21036991 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.MemoryPerformance.IMemoryPerformance), "OnUserAction", new System.Type[] {
                            typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            object scope = BeforeMethod(_OnUserAction21036991);
            try
            {
                ((IContract)(CalleeContract)).OnUserAction(actionInfo);
            }
            finally
            {
                // The scope from BeforeMethod comes back here on every exit path from the try.
                AfterMethod(scope);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            // Cache the MethodInfo object
            if ((_GetPluginState33572147 == null))
            {
                _GetPluginState33572147 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.MemoryPerformance.IMemoryPerformance), "GetPluginState");
            }
            object scope = BeforeMethod(_GetPluginState33572147);
            try
            {
                // The callee is cast to IContract inside the try; a failing cast still triggers
                // AfterMethod in the finally.
                return ((IContract)(CalleeContract)).GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
}
