/*
 * Intercepts the two calls of an IDynamicCharge implementation, delegating each to the callee
 * stored by the Proxy base. Each method caches its interface MethodInfo in a static field on first
 * use and passes it to BeforeMethod. It then calls the callee with the same arguments and, in
 * finally, gives BeforeMethod's returned scope to AfterMethod. Return values and exceptions from
 * the callee reach the caller unchanged, after AfterMethod has run.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using Torritix.Enterprise.Client.Framework.Contract.DynamicCharge;
    using System.Reflection;

    /// <summary>
    /// Intercepting client DynamicCharge contract
    /// </summary>
    internal sealed class DynamicChargeProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.DynamicCharge.IDynamicCharge>, Torritix.Enterprise.Client.Framework.Contract.DynamicCharge.IDynamicCharge, IContract
    {
        /// <summary>
        /// Static cache, filled by the first OnUserAction call on any DynamicChargeProxy and reused
        /// afterwards.
        /// </summary>
        private static MethodInfo _OnUserAction25889493;
        private static MethodInfo _GetPluginState43698650;
        /// <summary>
        /// DynamicChargeProxy Constructor
        /// </summary>
        public DynamicChargeProxy(Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.DynamicCharge.IDynamicCharge calleeContract, System.Action<Type> activateCallee) : 
                base(callerContractType, calleeContract, activateCallee)
        {
        }
        
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // Cache the MethodInfo object
            if ((_OnUserAction25889493 == null))
            {
                // The single ActionInfo entry in the type array identifies which OnUserAction
                // signature to resolve.
                _OnUserAction25889493 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.DynamicCharge.IDynamicCharge), "OnUserAction", new System.Type[] {
                            typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            object scope = BeforeMethod(_OnUserAction25889493);
            try
            {
                ((IContract)(CalleeContract)).OnUserAction(actionInfo);
            }
            finally
            {
                // Paired with BeforeMethod through the scope object, and reached on both normal
                // return and exception.
                AfterMethod(scope);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            // Cache the MethodInfo object
            if ((_GetPluginState43698650 == null))
            {
                _GetPluginState43698650 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.DynamicCharge.IDynamicCharge), "GetPluginState");
            }
            object scope = BeforeMethod(_GetPluginState43698650);
            try
            {
                // Goes through IContract rather than the typed callee; a callee lacking that
                // interface fails the cast inside the try.
                return ((IContract)(CalleeContract)).GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
}
