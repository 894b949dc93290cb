/*
 * Wraps an ITelemetry callee so that each of its calls is bracketed by the base Proxy's
 * BeforeMethod and AfterMethod hooks. Every method first looks up the interface MethodInfo for
 * itself on its first call and stores it in a static field. It then hands that MethodInfo to
 * BeforeMethod to get a scope object and forwards its arguments to CalleeContract. Any result is
 * returned unchanged, and the same scope is passed to AfterMethod in a finally block. OnUserAction
 * and GetPluginState reach the callee through an IContract cast rather than directly.
 */
using System;
using System.Reflection;

using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    /// <summary>
    /// ITelemetry proxy
    /// </summary>
    internal sealed class TelemetryProxy : Proxy<ITelemetry>, ITelemetry
    {
        /// <summary>
        /// Each field caches the ITelemetry MethodInfo for one wrapped method; being static, it is
        /// shared by all TelemetryProxy instances and stays null until that method is first called.
        /// </summary>
        private static MethodInfo _Send23523062 = null;
        private static MethodInfo _SendOneTimePingEvent60263784 = null;
        private static MethodInfo _SendHeartbeatEvent2045247 = null;
        private static MethodInfo _OnUserAction51093783 = null;
        private static MethodInfo _GetPluginState21222768 = null;

        /// <summary>
        /// Passes the caller's contract type, the ITelemetry implementation and the activation
        /// callback straight to Proxy&lt;ITelemetry&gt;; this class holds no instance state of its
        /// own.
        /// </summary>
        public TelemetryProxy(Type callerContractType,
                        ITelemetry calleeContract,
                        Action<Type> activateCallee) :
            base(callerContractType, calleeContract, activateCallee)
        {
        }

        public bool Send(Torritix.Enterprise.Client.Framework.Contract.Telemetry.Event @event)
        {
            // The lookup runs only while the cache is empty, so later calls skip reflection.
            if (_Send23523062 == null)
            {
                // The parameter type list makes the lookup match the Send signature taking one
                // Event, not just any member named Send.
                _Send23523062 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Telemetry.ITelemetry), "Send", typeof(Torritix.Enterprise.Client.Framework.Contract.Telemetry.Event));
            }

            // BeforeMethod runs outside the try, so if it throws, the callee is not invoked and
            // AfterMethod is not called; AfterMethod only ever receives a scope that BeforeMethod
            // returned.
            object scope = BeforeMethod(_Send23523062);

            try
            {
                return CalleeContract.Send(@event);
            }
            finally
            {
                // Runs whether the callee returns or throws, so the scope opened above is always
                // handed back; an exception from the callee still propagates after this.
                AfterMethod(scope);
            }
        }

        public bool SendOneTimePingEvent()
        {
            if (_SendOneTimePingEvent60263784 == null)
            {
                _SendOneTimePingEvent60263784 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Telemetry.ITelemetry), "SendOneTimePingEvent");
            }

            object scope = BeforeMethod(_SendOneTimePingEvent60263784);

            try
            {
                return CalleeContract.SendOneTimePingEvent();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public bool SendHeartbeatEvent()
        {
            if (_SendHeartbeatEvent2045247 == null)
            {
                _SendHeartbeatEvent2045247 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Telemetry.ITelemetry), "SendHeartbeatEvent");
            }

            object scope = BeforeMethod(_SendHeartbeatEvent2045247);

            try
            {
                return CalleeContract.SendHeartbeatEvent();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            if (_OnUserAction51093783 == null)
            {
                _OnUserAction51093783 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Telemetry.ITelemetry), "OnUserAction", typeof(ActionInfo));
            }

            object scope = BeforeMethod(_OnUserAction51093783);

            // The call goes through the IContract cast, while the MethodInfo given to BeforeMethod
            // was looked up on ITelemetry.
            try
            {
                ((Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public PluginStateInfo GetPluginState()
        {
            if (_GetPluginState21222768 == null)
            {
                _GetPluginState21222768 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Telemetry.ITelemetry), "GetPluginState");
            }

            object scope = BeforeMethod(_GetPluginState21222768);

            try
            {
                // The PluginStateInfo from the callee is returned as is, after AfterMethod has
                // run.
                return ((Torritix.Enterprise.Client.Framework.Contract.IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
}
