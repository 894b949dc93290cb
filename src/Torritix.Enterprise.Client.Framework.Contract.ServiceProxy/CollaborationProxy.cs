/*
 * Forwards both calls of an ICollaboration implementation to the callee held by the Proxy base,
 * wrapping each one in the same sequence. Each method looks up its interface MethodInfo the first
 * time and caches it in a static field. It then passes that MethodInfo to BeforeMethod, invokes
 * the callee, and gives the object BeforeMethod returned to AfterMethod inside a finally block.
 * The constructor hands the caller contract type, callee and activation callback to the base
 * unchanged.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using Torritix.Enterprise.Client.Framework.Contract.Collaboration;
    using System.Reflection;

    /// <summary>
    /// Intercepting client collaboration contract
    /// </summary>
    internal sealed class CollaborationProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.Collaboration.ICollaboration>, Torritix.Enterprise.Client.Framework.Contract.Collaboration.ICollaboration, IContract
    {
        /// <summary>
        /// Static, so one cached lookup serves every CollaborationProxy instance; it stays null
        /// until the first OnUserAction call.
        /// </summary>
        private static MethodInfo _OnUserAction25889493;
        private static MethodInfo _GetPluginState43698650;
        /// <summary>
        /// CollaborationProxy Constructor
        /// </summary>
        public CollaborationProxy(Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.Collaboration.ICollaboration calleeContract, System.Action<Type> activateCallee) : 
                base(callerContractType, calleeContract, activateCallee)
        {
        }
        
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // Cache the MethodInfo object
            if ((_OnUserAction25889493 == null))
            {
                // The parameter type array ties the lookup to the signature that takes a single
                // ActionInfo.
                _OnUserAction25889493 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Collaboration.ICollaboration), "OnUserAction", new System.Type[] {
                            typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            object scope = BeforeMethod(_OnUserAction25889493);
            try
            {
                ((IContract)(CalleeContract)).OnUserAction(actionInfo);
            }
            finally
            {
                // Runs whether the callee returns or throws, so every BeforeMethod scope reaches
                // AfterMethod.
                AfterMethod(scope);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            // Cache the MethodInfo object
            if ((_GetPluginState43698650 == null))
            {
                // No type array here, as GetPluginState takes no parameters.
                _GetPluginState43698650 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Collaboration.ICollaboration), "GetPluginState");
            }
            object scope = BeforeMethod(_GetPluginState43698650);
            try
            {
                // The callee is called through IContract; if it does not implement that interface,
                // the cast throws InvalidCastException inside the try, and AfterMethod still runs.
                return ((IContract)(CalleeContract)).GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
}
