/*
 * Wraps an ISystemPowerConfiguration object so that each battery, peak shift, charge, fan and BIOS
 * alert call goes through the Proxy<ISystemPowerConfiguration> hooks. Every method caches the
 * interface's MethodInfo in its own static field on first use and opens a scope with BeforeMethod.
 * It then forwards the call to CalleeContract and closes the scope with AfterMethod in a finally
 * block, so the scope is closed whether the callee returns or throws. Arguments and results,
 * including ErrorEnum codes and collections, pass through unchanged; the proxy never inspects
 * them.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    internal sealed class SystemPowerConfigurationProxy : Proxy<ISystemPowerConfiguration>, ISystemPowerConfiguration
    {
        /// <summary>
        /// The caller type, callee and activation callback are only handed to the base class.
        /// </summary>
        public SystemPowerConfigurationProxy(Type callerContractType, ISystemPowerConfiguration calleeContract, Action<Type> activateCallee)
            : base(callerContractType, calleeContract, activateCallee)
        { }

        /// <summary>
        /// Each static cache belongs to this class alone and is shared by all its instances; it
        /// stays null until the first call of its method.
        /// </summary>
        private static MethodInfo _GetPeakShiftInformation18186141;
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.PeakShift GetPeakShiftInformation()
        {
            if (_GetPeakShiftInformation18186141 == null) { _GetPeakShiftInformation18186141 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetPeakShiftInformation"); }
            var scope = BeforeMethod(_GetPeakShiftInformation18186141);
            // The try starts only after BeforeMethod has returned a scope, so AfterMethod is never
            // given a scope that was not opened.
            try { return CalleeContract.GetPeakShiftInformation(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _SetPeakShiftInformation24468358;
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetPeakShiftInformation(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.PeakShift peakshift)
        {
            // The lookup names the PeakShift parameter type, so it finds the interface method with
            // exactly that signature; a change to the signature needs the same change here.
            if (_SetPeakShiftInformation24468358 == null) { _SetPeakShiftInformation24468358 = GetMethodInfo(typeof(ISystemPowerConfiguration), "SetPeakShiftInformation", typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.PeakShift)); }
            var scope = BeforeMethod(_SetPeakShiftInformation24468358);
            // The ErrorEnum from the callee is returned as is; the proxy adds no error mapping of
            // its own.
            try { return CalleeContract.SetPeakShiftInformation(peakshift); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetBatteryInfo16954929;
        public Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.BatteryInfo GetBatteryInfo()
        {
            if (_GetBatteryInfo16954929 == null) { _GetBatteryInfo16954929 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetBatteryInfo"); }
            var scope = BeforeMethod(_GetBatteryInfo16954929);
            try { return CalleeContract.GetBatteryInfo(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetAllBatteryInfo27176671;
        /// <summary>
        /// The list is returned as received from the callee, not wrapped or copied by the proxy.
        /// </summary>
        public IList<Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.BatteryInfo> GetAllBatteryInfo()
        {
            if (_GetAllBatteryInfo27176671 == null) { _GetAllBatteryInfo27176671 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetAllBatteryInfo"); }
            var scope = BeforeMethod(_GetAllBatteryInfo27176671);
            try { return CalleeContract.GetAllBatteryInfo(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _SetBatteryCustomChargeMode27241678;
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetBatteryCustomChargeMode(Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.CustomChargeModeSettings customSetting)
        {
            // Lookup by name plus CustomChargeModeSettings type, matching the one parameter
            // forwarded below.
            if (_SetBatteryCustomChargeMode27241678 == null) { _SetBatteryCustomChargeMode27241678 = GetMethodInfo(typeof(ISystemPowerConfiguration), "SetBatteryCustomChargeMode", typeof(Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.CustomChargeModeSettings)); }
            var scope = BeforeMethod(_SetBatteryCustomChargeMode27241678);
            try { return CalleeContract.SetBatteryCustomChargeMode(customSetting); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetFanFailureMode58089279;
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.FanFailureModesEnum GetFanFailureMode()
        {
            if (_GetFanFailureMode58089279 == null) { _GetFanFailureMode58089279 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetFanFailureMode"); }
            var scope = BeforeMethod(_GetFanFailureMode58089279);
            // The enum value is returned unchanged; any exception from the callee surfaces to the
            // caller after AfterMethod has run.
            try { return CalleeContract.GetFanFailureMode(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetAdvancedChargeInformation57851251;
        public Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.AdvancedCharge GetAdvancedChargeInformation()
        {
            if (_GetAdvancedChargeInformation57851251 == null) { _GetAdvancedChargeInformation57851251 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetAdvancedChargeInformation"); }
            var scope = BeforeMethod(_GetAdvancedChargeInformation57851251);
            try { return CalleeContract.GetAdvancedChargeInformation(); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _SetAdvancedChargeInformation61408936;
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetAdvancedChargeInformation(Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.AdvancedCharge advancedCharge)
        {
            // Uses its own static field, separate from the getter's, because the two methods have
            // different signatures.
            if (_SetAdvancedChargeInformation61408936 == null) { _SetAdvancedChargeInformation61408936 = GetMethodInfo(typeof(ISystemPowerConfiguration), "SetAdvancedChargeInformation", typeof(Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.AdvancedCharge)); }
            var scope = BeforeMethod(_SetAdvancedChargeInformation61408936);
            try { return CalleeContract.SetAdvancedChargeInformation(advancedCharge); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _RestoreBIOSAlerts32948767;
        public bool RestoreBIOSAlerts(List<string> exceptionFriendlyNames)
        {
            // The type must be List<string> exactly, matching the declared parameter; a lookup
            // with another collection type would not select this method.
            if (_RestoreBIOSAlerts32948767 == null) { _RestoreBIOSAlerts32948767 = GetMethodInfo(typeof(ISystemPowerConfiguration), "RestoreBIOSAlerts", typeof(List<string>)); }
            var scope = BeforeMethod(_RestoreBIOSAlerts32948767);
            // The list, null included, goes to the callee as given; the proxy neither reads nor
            // alters it.
            try { return CalleeContract.RestoreBIOSAlerts(exceptionFriendlyNames); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _HideBIOSAlert2604824;
        public bool HideBIOSAlert(string friendlyName)
        {
            if (_HideBIOSAlert2604824 == null) { _HideBIOSAlert2604824 = GetMethodInfo(typeof(ISystemPowerConfiguration), "HideBIOSAlert", typeof(string)); }
            var scope = BeforeMethod(_HideBIOSAlert2604824);
            // A null or empty name is forwarded without any check here.
            try { return CalleeContract.HideBIOSAlert(friendlyName); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetAllDisabledBIOSAlerts37426388;
        public List<string> GetAllDisabledBIOSAlerts()
        {
            if (_GetAllDisabledBIOSAlerts37426388 == null) { _GetAllDisabledBIOSAlerts37426388 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetAllDisabledBIOSAlerts"); }
            var scope = BeforeMethod(_GetAllDisabledBIOSAlerts37426388);
            try { return CalleeContract.GetAllDisabledBIOSAlerts(); }
            finally { AfterMethod(scope); }
        }

        /// <summary>
        /// Same field name as in the other proxies, but it is a separate static of this class and
        /// is resolved against ISystemPowerConfiguration.
        /// </summary>
        private static MethodInfo _OnUserAction11436975;
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            if (_OnUserAction11436975 == null) { _OnUserAction11436975 = GetMethodInfo(typeof(ISystemPowerConfiguration), "OnUserAction", typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)); }
            var scope = BeforeMethod(_OnUserAction11436975);
            // No return value, so the finally only closes the scope before control returns or the
            // callee's exception propagates.
            try { CalleeContract.OnUserAction(actionInfo); }
            finally { AfterMethod(scope); }
        }

        private static MethodInfo _GetPluginState33952070;
        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if (_GetPluginState33952070 == null) { _GetPluginState33952070 = GetMethodInfo(typeof(ISystemPowerConfiguration), "GetPluginState"); }
            var scope = BeforeMethod(_GetPluginState33952070);
            // Last member; it follows the same lookup, scope and forward order as the rest.
            try { return CalleeContract.GetPluginState(); }
            finally { AfterMethod(scope); }
        }
    }
}
