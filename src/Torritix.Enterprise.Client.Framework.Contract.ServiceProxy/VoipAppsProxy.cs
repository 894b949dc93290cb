/*
 * Wraps an IVoipApps object so that calls for initialization, button control, meeting state and
 * app state each pass through the Proxy<IVoipApps> hooks. Every method caches the interface's
 * MethodInfo in a static field of this class on first use, opens a scope with BeforeMethod,
 * forwards the call to CalleeContract, and closes the scope with AfterMethod in a finally block.
 * Arguments reach the callee in declared order, and results, including the read-only dictionaries,
 * are returned as received. The proxy itself imposes no call order, so nothing here prevents
 * button calls before Initialize.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Torritix.Enterprise.Client.Framework;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class VoipAppsProxy : Proxy<IVoipApps>, IVoipApps
    {
        /// <summary>
        /// Constructor arguments are only passed to the base class; this class adds no instance
        /// state.
        /// </summary>
        public VoipAppsProxy(Type callerContractType, IVoipApps calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        { }

        private static MethodInfo _Initialize50461422;
        public bool Initialize()
        {
            // Lookup with no parameter types, matching the parameterless Initialize.
            if (_Initialize50461422 == null) { _Initialize50461422 = GetMethodInfo(typeof(IVoipApps), "Initialize"); }
            var scope = BeforeMethod(_Initialize50461422);
            // The bool from the callee is returned unchanged; the proxy does not record whether
            // initialization succeeded.
            try { return CalleeContract.Initialize(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _UnInitialize23490884;
        public bool UnInitialize()
        {
            if (_UnInitialize23490884 == null) { _UnInitialize23490884 = GetMethodInfo(typeof(IVoipApps), "UnInitialize"); }
            var scope = BeforeMethod(_UnInitialize23490884);
            // UnInitialize is forwarded even if Initialize was never called, since the proxy
            // tracks no such state.
            try { return CalleeContract.UnInitialize(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _SetButtonOn28202924;
        public IReadOnlyDictionary<Torritix.Enterprise.Client.Framework.Contract.VoipApps.VoipAppProvider, bool> SetButtonOn(Torritix.Enterprise.Client.Framework.Contract.VoipApps.ButtonID buttonId, bool buttonOn, bool onlyActiveApp, string TelemetryProvider)
        {
            // The four types listed, ButtonID, bool, bool and string, must match the interface
            // signature in order; if that signature changes, this list must change with it.
            if (_SetButtonOn28202924 == null) { _SetButtonOn28202924 = GetMethodInfo(typeof(IVoipApps), "SetButtonOn", typeof(Torritix.Enterprise.Client.Framework.Contract.VoipApps.ButtonID), typeof(bool), typeof(bool), typeof(string)); }
            var scope = BeforeMethod(_SetButtonOn28202924);
            // All four arguments are forwarded positionally, so the two bool flags keep their
            // places; TelemetryProvider is passed on even when null.
            try { return CalleeContract.SetButtonOn(buttonId, buttonOn, onlyActiveApp, TelemetryProvider); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetButtonOn1478502;
        public IReadOnlyDictionary<Torritix.Enterprise.Client.Framework.Contract.VoipApps.VoipAppProvider, bool> GetButtonOn(Torritix.Enterprise.Client.Framework.Contract.VoipApps.ButtonID buttonId, bool onlyActiveApp)
        {
            // Same lookup scheme as SetButtonOn, with ButtonID and one bool as the parameter
            // types.
            if (_GetButtonOn1478502 == null) { _GetButtonOn1478502 = GetMethodInfo(typeof(IVoipApps), "GetButtonOn", typeof(Torritix.Enterprise.Client.Framework.Contract.VoipApps.ButtonID), typeof(bool)); }
            var scope = BeforeMethod(_GetButtonOn1478502);
            // The dictionary keyed by provider comes back as the callee built it, empty or not.
            try { return CalleeContract.GetButtonOn(buttonId, onlyActiveApp); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _ToggleButton59802034;
        public Torritix.Enterprise.Client.Framework.Contract.VoipApps.ToggleButtonState ToggleButton(Torritix.Enterprise.Client.Framework.Contract.VoipApps.ButtonID buttonId)
        {
            if (_ToggleButton59802034 == null) { _ToggleButton59802034 = GetMethodInfo(typeof(IVoipApps), "ToggleButton", typeof(Torritix.Enterprise.Client.Framework.Contract.VoipApps.ButtonID)); }
            var scope = BeforeMethod(_ToggleButton59802034);
            // The ToggleButtonState result is returned without interpretation.
            try { return CalleeContract.ToggleButton(buttonId); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetMeetingState45031375;
        public Torritix.Enterprise.Client.Framework.Contract.VoipApps.MeetingState GetMeetingState()
        {
            // Lookup runs at most once for a non-null result; later calls reuse the cached
            // MethodInfo.
            if (_GetMeetingState45031375 == null) { _GetMeetingState45031375 = GetMethodInfo(typeof(IVoipApps), "GetMeetingState"); }
            var scope = BeforeMethod(_GetMeetingState45031375);
            try { return CalleeContract.GetMeetingState(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetButtonsState62120703;
        public IReadOnlyDictionary<Torritix.Enterprise.Client.Framework.Contract.VoipApps.ButtonID, Torritix.Enterprise.Client.Framework.Contract.VoipApps.ButtonState> GetButtonsState()
        {
            if (_GetButtonsState62120703 == null) { _GetButtonsState62120703 = GetMethodInfo(typeof(IVoipApps), "GetButtonsState"); }
            var scope = BeforeMethod(_GetButtonsState62120703);
            // The ButtonID to ButtonState map is returned as received, not copied by the proxy.
            try { return CalleeContract.GetButtonsState(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _IsVoipAppsAvailable62639233;
        public bool IsVoipAppsAvailable()
        {
            if (_IsVoipAppsAvailable62639233 == null) { _IsVoipAppsAvailable62639233 = GetMethodInfo(typeof(IVoipApps), "IsVoipAppsAvailable"); }
            var scope = BeforeMethod(_IsVoipAppsAvailable62639233);
            // Any exception from the callee still reaches the caller, after AfterMethod closes the
            // scope.
            try { return CalleeContract.IsVoipAppsAvailable(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetVoipAppState17589653;
        public IReadOnlyDictionary<Torritix.Enterprise.Client.Framework.Contract.VoipApps.VoipAppProvider, Torritix.Enterprise.Client.Framework.Contract.VoipApps.VoipAppState> GetVoipAppState()
        {
            if (_GetVoipAppState17589653 == null) { _GetVoipAppState17589653 = GetMethodInfo(typeof(IVoipApps), "GetVoipAppState"); }
            var scope = BeforeMethod(_GetVoipAppState17589653);
            // Provider to VoipAppState map, returned unchanged.
            try { return CalleeContract.GetVoipAppState(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _SyncUpVoipAppState8437627;
        public bool SyncUpVoipAppState()
        {
            if (_SyncUpVoipAppState8437627 == null) { _SyncUpVoipAppState8437627 = GetMethodInfo(typeof(IVoipApps), "SyncUpVoipAppState"); }
            var scope = BeforeMethod(_SyncUpVoipAppState8437627);
            // The bool result is passed through as is.
            try { return CalleeContract.SyncUpVoipAppState(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _OnUserAction11436975;
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // Same field name as in the other proxies, but this static belongs to this class and
            // is resolved against IVoipApps.
            if (_OnUserAction11436975 == null) { _OnUserAction11436975 = GetMethodInfo(typeof(IVoipApps), "OnUserAction", typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)); }
            var scope = BeforeMethod(_OnUserAction11436975);
            try { CalleeContract.OnUserAction(actionInfo); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetPluginState33952070;
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState33952070 == null) { _GetPluginState33952070 = GetMethodInfo(typeof(IVoipApps), "GetPluginState"); }
            var scope = BeforeMethod(_GetPluginState33952070);
            // Final member; it uses the same cache, scope and forward steps as the others.
            try { return CalleeContract.GetPluginState(); }
            finally { AfterMethod(scope); }
        }
    }
}
