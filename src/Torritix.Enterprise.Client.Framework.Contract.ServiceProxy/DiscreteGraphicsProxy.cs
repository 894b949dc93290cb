/*
 * Wraps an IDiscreteGraphics implementation and passes each of its two calls through to the callee
 * kept by the Proxy base. On every call, the method fetches the interface MethodInfo once and
 * keeps it in a static field, then calls BeforeMethod with it. It forwards the arguments to the
 * callee and returns its result. In a finally block it calls AfterMethod with the scope object
 * from BeforeMethod, so the before and after steps stay paired even when the callee throws.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    using Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics;
    using System.Reflection;

    /// <summary>
    /// Intercepting client discrete graphics contract
    /// </summary>
    internal sealed class DiscreteGraphicsProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics.IDiscreteGraphics>, Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics.IDiscreteGraphics, IContract
    {
        /// <summary>
        /// Belongs to this class only, separate from the same-named field in the other proxy
        /// classes, and is shared by all DiscreteGraphicsProxy instances.
        /// </summary>
        private static MethodInfo _OnUserAction25889493;
        private static MethodInfo _GetPluginState43698650;
        /// <summary>
        /// DiscreteGraphicsProxy Constructor
        /// </summary>
        public DiscreteGraphicsProxy(Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics.IDiscreteGraphics calleeContract, System.Action<Type> activateCallee) : 
                base(callerContractType, calleeContract, activateCallee)
        {
        }
        
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // Cache the MethodInfo object
            if ((_OnUserAction25889493 == null))
            {
                // Naming ActionInfo as the parameter type selects the one-argument OnUserAction
                // signature on the interface.
                _OnUserAction25889493 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics.IDiscreteGraphics), "OnUserAction", new System.Type[] {
                            typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            // The scope returned here is the only link to the matching AfterMethod call below.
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
                _GetPluginState43698650 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics.IDiscreteGraphics), "GetPluginState");
            }
            object scope = BeforeMethod(_GetPluginState43698650);
            try
            {
                // The cast to IContract is inside the try, so a failed cast still leads to
                // AfterMethod.
                return ((IContract)(CalleeContract)).GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
}
