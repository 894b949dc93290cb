/*
 * Wraps an ICollaborationTouchpad object so that every interface call passes through the
 * Proxy<ICollaborationTouchpad> hooks before it reaches that object. Each method follows one
 * pattern: fetch and cache the interface's MethodInfo, hand it to BeforeMethod, forward the call
 * to CalleeContract with its arguments unchanged, then pass the returned scope to AfterMethod in a
 * finally block. Return values come straight from the callee.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class CollaborationTouchpadProxy : Proxy<ICollaborationTouchpad>, ICollaborationTouchpad
    {
        /// <summary>
        /// All three arguments go to the base class untouched; this class holds no state beyond its
        /// static MethodInfo caches.
        /// </summary>
        public CollaborationTouchpadProxy(Type callerContractType, ICollaborationTouchpad calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        { }

        /// <summary>
        /// Static, so one lookup serves every instance of this proxy. It stays null until the first
        /// GetCurrentState call, and if the lookup yields null the next call tries again.
        /// </summary>
        private static MethodInfo _GetCurrentState24763832;
        public Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad.State GetCurrentState()
        {
            if (_GetCurrentState24763832 == null) { _GetCurrentState24763832 = GetMethodInfo(typeof(ICollaborationTouchpad), "GetCurrentState"); }
            // BeforeMethod runs outside the try, so if it throws, neither the callee nor
            // AfterMethod runs.
            var scope = BeforeMethod(_GetCurrentState24763832);
            try { return CalleeContract.GetCurrentState(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _IsSupportBiDirectionSwipe25356585;
        public bool IsSupportBiDirectionSwipe()
        {
            if (_IsSupportBiDirectionSwipe25356585 == null) { _IsSupportBiDirectionSwipe25356585 = GetMethodInfo(typeof(ICollaborationTouchpad), "IsSupportBiDirectionSwipe"); }
            var scope = BeforeMethod(_IsSupportBiDirectionSwipe25356585);
            try { return CalleeContract.IsSupportBiDirectionSwipe(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _IsCTPPresent34041019;
        public bool IsCTPPresent()
        {
            if (_IsCTPPresent34041019 == null) { _IsCTPPresent34041019 = GetMethodInfo(typeof(ICollaborationTouchpad), "IsCTPPresent"); }
            var scope = BeforeMethod(_IsCTPPresent34041019);
            try { return CalleeContract.IsCTPPresent(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _OnUserAction11436975;
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // The parameter type list selects the one-argument OnUserAction on the interface and
            // must track that method's signature.
            if (_OnUserAction11436975 == null) { _OnUserAction11436975 = GetMethodInfo(typeof(ICollaborationTouchpad), "OnUserAction", typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)); }
            var scope = BeforeMethod(_OnUserAction11436975);
            try { CalleeContract.OnUserAction(actionInfo); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetPluginState33952070;
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState33952070 == null) { _GetPluginState33952070 = GetMethodInfo(typeof(ICollaborationTouchpad), "GetPluginState"); }
            var scope = BeforeMethod(_GetPluginState33952070);
            // Same pattern as the other members, with no arguments in the lookup.
            try { return CalleeContract.GetPluginState(); }
            finally { AfterMethod(scope); }
        }
    }
}
