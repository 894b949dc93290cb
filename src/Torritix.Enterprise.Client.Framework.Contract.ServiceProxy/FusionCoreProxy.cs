/*
 * Delegates the three calls of an IFusionCore implementation to the callee held by the Proxy base,
 * wrapping each call in BeforeMethod and AfterMethod. Every method resolves its interface
 * MethodInfo once, keeps it in a static field, and hands it to BeforeMethod. The scope object
 * BeforeMethod returns goes to AfterMethod from a finally block, so the pair completes whether the
 * callee returns or throws. GetServiceVersion is called on the typed callee, while OnUserAction
 * and GetPluginState are reached through IContract.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using Torritix.Enterprise.Client.Framework.Contract.FusionCore;
    using System.Reflection;

    /// <summary>
    /// Intercepting client FusionCore contract
    /// </summary>
    internal sealed class FusionCoreProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.FusionCore.IFusionCore>, Torritix.Enterprise.Client.Framework.Contract.FusionCore.IFusionCore, IContract
    {
        /// <summary>
        /// Static, so all FusionCoreProxy instances share this cached lookup; it is set on the
        /// first GetServiceVersion call.
        /// </summary>
        private static MethodInfo _GetServiceVersion12704051;
        private static MethodInfo _OnUserAction25889493;
        private static MethodInfo _GetPluginState43698650;
        /// <summary>
        /// FusionCoreProxy Constructor
        /// </summary>
        public FusionCoreProxy(Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.FusionCore.IFusionCore calleeContract, System.Action<Type> activateCallee) : 
                base(callerContractType, calleeContract, activateCallee)
        {
        }
        
        public System.Version GetServiceVersion()
        {
            // Cache the MethodInfo object
            if ((_GetServiceVersion12704051 == null))
            {
                // Name-only lookup with no type array, matching the parameterless
                // GetServiceVersion.
                _GetServiceVersion12704051 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.FusionCore.IFusionCore), "GetServiceVersion");
            }
            object scope = BeforeMethod(_GetServiceVersion12704051);
            try
            {
                // Called on the IFusionCore-typed callee directly, with no cast, unlike the two
                // members below.
                return CalleeContract.GetServiceVersion();
            }
            finally
            {
                // Always reached, pairing with the BeforeMethod call above even if
                // GetServiceVersion throws.
                AfterMethod(scope);
            }
        }

        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // Cache the MethodInfo object
            if ((_OnUserAction25889493 == null))
            {
                // The ActionInfo parameter type pins the resolved method to the one-argument
                // OnUserAction.
                _OnUserAction25889493 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.FusionCore.IFusionCore), "OnUserAction", new System.Type[] {
                            typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            object scope = BeforeMethod(_OnUserAction25889493);
            try
            {
                ((IContract)(CalleeContract)).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            // Cache the MethodInfo object
            if ((_GetPluginState43698650 == null))
            {
                _GetPluginState43698650 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.FusionCore.IFusionCore), "GetPluginState");
            }
            object scope = BeforeMethod(_GetPluginState43698650);
            try
            {
                // If the callee does not implement IContract, the cast throws inside the try, and
                // AfterMethod still runs before the exception leaves.
                return ((IContract)(CalleeContract)).GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
}
