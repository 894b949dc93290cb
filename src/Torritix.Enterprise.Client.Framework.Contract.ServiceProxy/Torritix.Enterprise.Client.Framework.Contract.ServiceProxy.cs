/*
 * Three sealed proxy classes each implement a contract interface: privacy, power manager and power
 * management. Each forwards every call shown to the CalleeContract held by the generic Proxy base.
 * Every forwarding method takes the same path. It looks up the interface method's MethodInfo by
 * name and parameter types once and keeps it in a static field. It passes that MethodInfo to
 * BeforeMethod to get a scope, calls the same method on the callee with the same arguments, and
 * hands the scope to AfterMethod in a finally block. Return values and exceptions from the callee
 * reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    /// <summary>
    /// Implements IPrivacy by sending each member below through the base's BeforeMethod/AfterMethod
    /// pair to the callee; the proxy adds no logic of its own between the two calls.
    /// </summary>
    internal sealed class PrivacyProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.Privacy.IPrivacy>, Torritix.Enterprise.Client.Framework.Contract.Privacy.IPrivacy, IContract
    {
        /// <summary>
        /// Static, so one cached MethodInfo serves every PrivacyProxy instance; it stays null until
        /// the first call to IsCameraOrMicrophonePrivacySupported fills it.
        /// </summary>
        private static MethodInfo _IsCameraOrMicrophonePrivacySupported39330626;

        private static MethodInfo _IsSafeScreenSupported52911790;

        private static MethodInfo _IsSetSafeScreenSupported65848252;

        private static MethodInfo _GetCapabilities21683629;

        /// <summary>
        /// PowerManagerProxy and PowerManagementProxy declare fields with this exact name, but
        /// static fields belong to their declaring class, so each class caches the OnUserAction of
        /// its own interface and none overwrites another's.
        /// </summary>
        private static MethodInfo _OnUserAction21036991;

        /// <summary>
        /// Like the OnUserAction cache, this field is private to PrivacyProxy and holds IPrivacy's
        /// GetPluginState, even though the other proxies use the same field name.
        /// </summary>
        private static MethodInfo _GetPluginState33572147;

        /// <summary>
        /// The constructor does no work of its own; all three arguments, including the
        /// activateCallee delegate, go to the Proxy base unchanged, and the methods below reach the
        /// callee through the base's CalleeContract member.
        /// </summary>
        public PrivacyProxy(Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.Privacy.IPrivacy calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }
        /// <summary>
        /// This is the pattern every method in this document repeats with its own field and
        /// arguments: resolve and cache the MethodInfo, open a scope with BeforeMethod, forward to
        /// the callee, and close the scope with AfterMethod whatever the outcome.
        /// </summary>
        public bool IsCameraOrMicrophonePrivacySupported()
        {
            // The null check means the reflection lookup runs only on the first call;
            // Array.Empty<Type>() asks for the overload with no parameters, so if the interface
            // method gains parameters this array must change to match.
            if (_IsCameraOrMicrophonePrivacySupported39330626 == null)
                _IsCameraOrMicrophonePrivacySupported39330626 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Privacy.IPrivacy), "IsCameraOrMicrophonePrivacySupported", Array.Empty<Type>());

            // BeforeMethod runs before the try, so if it throws, the callee is never called and
            // AfterMethod does not run for this call; only a scope that was actually returned is
            // passed to AfterMethod.
            var scope = BeforeMethod(_IsCameraOrMicrophonePrivacySupported39330626);
            try
            {
                // The callee's value is returned as is; the finally block still runs before the
                // value reaches the caller.
                return CalleeContract.IsCameraOrMicrophonePrivacySupported();
            }
            finally
            {
                // Placed in finally so the scope is handed back both on a normal return and when
                // the callee throws; the exception is not caught here and continues to the caller.
                AfterMethod(scope);
            }
        }

        public bool IsSafeScreenSupported()
        {
            // Each forwarded member has its own cache field, so one method's MethodInfo is never
            // reused for another.
            if (_IsSafeScreenSupported52911790 == null)
                _IsSafeScreenSupported52911790 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Privacy.IPrivacy), "IsSafeScreenSupported", Array.Empty<Type>());

            var scope = BeforeMethod(_IsSafeScreenSupported52911790);
            try
            {
                return CalleeContract.IsSafeScreenSupported();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// IsSetSafeScreenSupported and IsSafeScreenSupported are separate interface members with
        /// separate caches, and each is forwarded to the callee method of the same name.
        /// </summary>
        public bool IsSetSafeScreenSupported()
        {
            if (_IsSetSafeScreenSupported65848252 == null)
                _IsSetSafeScreenSupported65848252 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Privacy.IPrivacy), "IsSetSafeScreenSupported", Array.Empty<Type>());

            var scope = BeforeMethod(_IsSetSafeScreenSupported65848252);
            try
            {
                return CalleeContract.IsSetSafeScreenSupported();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// The list comes straight from the callee without being copied or filtered, so the caller
        /// gets whatever list object the callee returned.
        /// </summary>
        public List<Torritix.Enterprise.Client.Framework.Contract.Privacy.PrivacyCapabilities> GetCapabilities()
        {
            if (_GetCapabilities21683629 == null)
                _GetCapabilities21683629 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Privacy.IPrivacy), "GetCapabilities", Array.Empty<Type>());

            var scope = BeforeMethod(_GetCapabilities21683629);
            try
            {
                return CalleeContract.GetCapabilities();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// Nothing is returned here, but the try/finally still makes AfterMethod run if the
        /// callee's OnUserAction throws.
        /// </summary>
        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // The parameter array names ActionInfo from the Toast contract namespace, so the
            // lookup matches OnUserAction(ActionInfo); if the interface changes that parameter
            // type, this array must change too.
            if (_OnUserAction21036991 == null)
                _OnUserAction21036991 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Privacy.IPrivacy), "OnUserAction", new[] { typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });

            var scope = BeforeMethod(_OnUserAction21036991);
            try
            {
                CalleeContract.OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            // The first argument is typeof(IPrivacy), so the lookup targets the interface
            // declaration rather than this proxy class.
            if (_GetPluginState33572147 == null)
                _GetPluginState33572147 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Privacy.IPrivacy), "GetPluginState", Array.Empty<Type>());

            var scope = BeforeMethod(_GetPluginState33572147);
            try
            {
                return CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
    /// <summary>
    /// Implements IPowerManager with the same cached-lookup and scoped-forwarding pattern as
    /// PrivacyProxy, over a smaller set of members.
    /// </summary>
    internal sealed class PowerManagerProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.PowerManager.IPowerManager>, Torritix.Enterprise.Client.Framework.Contract.PowerManager.IPowerManager, IContract
    {
        /// <summary>
        /// Static cache for IPowerManager.GetPowerPlanGuidByName, filled on its first call and
        /// shared by every instance of this class.
        /// </summary>
        private static MethodInfo _GetPowerPlanGuidByName32255087;

        private static MethodInfo _OnUserAction21036991;

        private static MethodInfo _GetPluginState33572147;

        /// <summary>
        /// As in the other proxies, the constructor only passes its arguments on to the Proxy base.
        /// </summary>
        public PowerManagerProxy(Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.PowerManager.IPowerManager calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }
        /// <summary>
        /// powerPlanName is forwarded unchanged, with no null or empty check here, so what a
        /// missing or unknown name produces is decided by the callee.
        /// </summary>
        public Guid GetPowerPlanGuidByName(string powerPlanName)
        {
            // new[] { typeof(string) } selects the overload that takes exactly one string; a
            // different parameter list would need a matching array here.
            if (_GetPowerPlanGuidByName32255087 == null)
                _GetPowerPlanGuidByName32255087 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManager.IPowerManager), "GetPowerPlanGuidByName", new[] { typeof(string) });

            // The scope that BeforeMethod returns for this call is kept in a local, so the finally
            // block below closes the same scope that was opened.
            var scope = BeforeMethod(_GetPowerPlanGuidByName32255087);
            try
            {
                return CalleeContract.GetPowerPlanGuidByName(powerPlanName);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // The interface type here is IPowerManager, not IPrivacy; when copying a method
            // between proxies, this argument must name the contract the class implements.
            if (_OnUserAction21036991 == null)
                _OnUserAction21036991 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManager.IPowerManager), "OnUserAction", new[] { typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });

            var scope = BeforeMethod(_OnUserAction21036991);
            try
            {
                CalleeContract.OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            // This cache is separate from the same-named fields in the other two proxies and holds
            // IPowerManager's GetPluginState.
            if (_GetPluginState33572147 == null)
                _GetPluginState33572147 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManager.IPowerManager), "GetPluginState", Array.Empty<Type>());

            var scope = BeforeMethod(_GetPluginState33572147);
            try
            {
                return CalleeContract.GetPluginState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }
    }
    /// <summary>
    /// Implements IPowerManagement, covering battery, thermal, peak shift, screen time and keyboard
    /// illumination members, each forwarded with the same cached MethodInfo and
    /// BeforeMethod/AfterMethod scope.
    /// </summary>
    internal sealed class PowerManagementProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement>, Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement, IContract
    {
        /// <summary>
        /// Each static field below caches the MethodInfo of the member whose name it carries, and
        /// each is filled on that member's first call.
        /// </summary>
        private static MethodInfo _GetAllBatteryInformation59722231;

        private static MethodInfo _GetBatteryHealthInformation41900515;

        private static MethodInfo _GetBatteryProperty47282592;

        private static MethodInfo _GetBatteryReport43098736;

        private static MethodInfo _IsSystemPluggedIn12014994;

        private static MethodInfo _EnableAdvancedCharge24288326;

        private static MethodInfo _SetBatteryAdvancedChargeMode26806220;

        private static MethodInfo _SetBatteryChargingMode20099428;

        private static MethodInfo _SetBatteryCustomChargingMode19348045;

        private static MethodInfo _GetUsttInformation707529;

        private static MethodInfo _SetUsttInformation34281239;

        private static MethodInfo _GetPeakShiftInformation66868599;

        private static MethodInfo _SetPeakShiftInformation25577513;

        private static MethodInfo _GetScreenTimeStatistics40974444;

        private static MethodInfo _GetKeyboardIlluminationFeatureInformation51574658;

        private static MethodInfo _GetKeyboardIlluminationCurrentState64741034;

        private static MethodInfo _OnUserAction21036991;

        private static MethodInfo _GetPluginState33572147;

        /// <summary>
        /// Arguments pass straight to the base; the interface type comes from the generic argument
        /// of Proxy.
        /// </summary>
        public PowerManagementProxy(Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }
        /// <summary>
        /// An IList is returned exactly as the callee produced it, so its contents and whether it
        /// may be changed are up to the callee.
        /// </summary>
        public IList<Torritix.Enterprise.Client.Framework.Contract.PowerManagement.BatteryInformation> GetAllBatteryInformation()
        {
            if (_GetAllBatteryInformation59722231 == null)
                _GetAllBatteryInformation59722231 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "GetAllBatteryInformation", Array.Empty<Type>());

            var scope = BeforeMethod(_GetAllBatteryInformation59722231);
            try
            {
                return CalleeContract.GetAllBatteryInformation();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// systemIndex is forwarded without a range check, so any int, including a negative one,
        /// reaches the callee as given.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.BatteryHealth GetBatteryHealthInformation(int systemIndex)
        {
            // new[] { typeof(int) } matches the single-int overload; the battery methods below use
            // the same lookup array.
            if (_GetBatteryHealthInformation41900515 == null)
                _GetBatteryHealthInformation41900515 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "GetBatteryHealthInformation", new[] { typeof(int) });

            var scope = BeforeMethod(_GetBatteryHealthInformation41900515);
            try
            {
                return CalleeContract.GetBatteryHealthInformation(systemIndex);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.BatteryProperty GetBatteryProperty(int systemIndex)
        {
            if (_GetBatteryProperty47282592 == null)
                _GetBatteryProperty47282592 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "GetBatteryProperty", new[] { typeof(int) });

            var scope = BeforeMethod(_GetBatteryProperty47282592);
            try
            {
                return CalleeContract.GetBatteryProperty(systemIndex);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.BatteryReport GetBatteryReport(int systemIndex)
        {
            if (_GetBatteryReport43098736 == null)
                _GetBatteryReport43098736 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "GetBatteryReport", new[] { typeof(int) });

            var scope = BeforeMethod(_GetBatteryReport43098736);
            try
            {
                return CalleeContract.GetBatteryReport(systemIndex);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public bool IsSystemPluggedIn()
        {
            if (_IsSystemPluggedIn12014994 == null)
                _IsSystemPluggedIn12014994 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "IsSystemPluggedIn", Array.Empty<Type>());

            var scope = BeforeMethod(_IsSystemPluggedIn12014994);
            try
            {
                return CalleeContract.IsSystemPluggedIn();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// The ErrorEnum result is returned without inspection, so the proxy turns no error value
        /// into an exception.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum EnableAdvancedCharge(bool enabled)
        {
            if (_EnableAdvancedCharge24288326 == null)
                _EnableAdvancedCharge24288326 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "EnableAdvancedCharge", new[] { typeof(bool) });

            var scope = BeforeMethod(_EnableAdvancedCharge24288326);
            try
            {
                return CalleeContract.EnableAdvancedCharge(enabled);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// The AdvancedChargeMode value is forwarded unchanged, and its type is the one entry in
        /// the lookup array.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetBatteryAdvancedChargeMode(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.AdvancedChargeMode advancedChargeMode)
        {
            if (_SetBatteryAdvancedChargeMode26806220 == null)
                _SetBatteryAdvancedChargeMode26806220 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "SetBatteryAdvancedChargeMode", new[] { typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.AdvancedChargeMode) });

            var scope = BeforeMethod(_SetBatteryAdvancedChargeMode26806220);
            try
            {
                return CalleeContract.SetBatteryAdvancedChargeMode(advancedChargeMode);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetBatteryChargingMode(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.BatteryChargeModeEnum mode, int systemIndex)
        {
            if (_SetBatteryChargingMode20099428 == null)
                _SetBatteryChargingMode20099428 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "SetBatteryChargingMode", new[] { typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.BatteryChargeModeEnum), typeof(int) });

            var scope = BeforeMethod(_SetBatteryChargingMode20099428);
            try
            {
                return CalleeContract.SetBatteryChargingMode(mode, systemIndex);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// No checks are made here; a call with (0, 40, 80) reaches the callee as systemIndex 0,
        /// startChargingLimit 40 and stopChargingLimit 80, and a start above the stop is forwarded
        /// just the same.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetBatteryCustomChargingMode(int systemIndex, int startChargingLimit, int stopChargingLimit)
        {
            // Three typeof(int) entries match by count and type only, so the lookup cannot tell
            // the three ints apart; their order is kept by the call below.
            if (_SetBatteryCustomChargingMode19348045 == null)
                _SetBatteryCustomChargingMode19348045 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "SetBatteryCustomChargingMode", new[] { typeof(int), typeof(int), typeof(int) });

            var scope = BeforeMethod(_SetBatteryCustomChargingMode19348045);
            try
            {
                return CalleeContract.SetBatteryCustomChargingMode(systemIndex, startChargingLimit, stopChargingLimit);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// ThermalTables is returned exactly as the callee gives it.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ThermalTables GetUsttInformation()
        {
            if (_GetUsttInformation707529 == null)
                _GetUsttInformation707529 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "GetUsttInformation", Array.Empty<Type>());

            var scope = BeforeMethod(_GetUsttInformation707529);
            try
            {
                return CalleeContract.GetUsttInformation();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// newValue and aacValue share the type ThermalModeEnum, so the compiler would not catch
        /// them being swapped; they are forwarded in the order received.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetUsttInformation(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ThermalModeEnum newValue, Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ThermalModeEnum aacValue)
        {
            if (_SetUsttInformation34281239 == null)
                _SetUsttInformation34281239 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "SetUsttInformation", new[] { typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ThermalModeEnum), typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ThermalModeEnum) });

            var scope = BeforeMethod(_SetUsttInformation34281239);
            try
            {
                return CalleeContract.SetUsttInformation(newValue, aacValue);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.PeakShift GetPeakShiftInformation()
        {
            if (_GetPeakShiftInformation66868599 == null)
                _GetPeakShiftInformation66868599 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "GetPeakShiftInformation", Array.Empty<Type>());

            var scope = BeforeMethod(_GetPeakShiftInformation66868599);
            try
            {
                return CalleeContract.GetPeakShiftInformation();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// The PeakShift argument goes to the callee as received, and the callee's ErrorEnum is
        /// returned unchanged.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ErrorEnum SetPeakShiftInformation(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.PeakShift newValue)
        {
            if (_SetPeakShiftInformation25577513 == null)
                _SetPeakShiftInformation25577513 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "SetPeakShiftInformation", new[] { typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.PeakShift) });

            var scope = BeforeMethod(_SetPeakShiftInformation25577513);
            try
            {
                return CalleeContract.SetPeakShiftInformation(newValue);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// durationInDays is not validated; a value of 7 reaches the callee as 7, and zero or
        /// negative values are passed along too.
        /// </summary>
        public IList<Torritix.Enterprise.Client.Framework.Contract.PowerManagement.ScreenTimeStatistic> GetScreenTimeStatistics(int durationInDays)
        {
            if (_GetScreenTimeStatistics40974444 == null)
                _GetScreenTimeStatistics40974444 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "GetScreenTimeStatistics", new[] { typeof(int) });

            var scope = BeforeMethod(_GetScreenTimeStatistics40974444);
            try
            {
                return CalleeContract.GetScreenTimeStatistics(durationInDays);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// Keyboard illumination feature details come from the callee unchanged.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.KeyboardIlluminationFeatureInformation GetKeyboardIlluminationFeatureInformation()
        {
            if (_GetKeyboardIlluminationFeatureInformation51574658 == null)
                _GetKeyboardIlluminationFeatureInformation51574658 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "GetKeyboardIlluminationFeatureInformation", Array.Empty<Type>());

            var scope = BeforeMethod(_GetKeyboardIlluminationFeatureInformation51574658);
            try
            {
                return CalleeContract.GetKeyboardIlluminationFeatureInformation();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        /// <summary>
        /// The current illumination state is read from the callee on each call; the proxy caches
        /// only the MethodInfo, never the result.
        /// </summary>
        public Torritix.Enterprise.Client.Framework.Contract.PowerManagement.KeyboardIlluminationCurrentState GetKeyboardIlluminationCurrentState()
        {
            if (_GetKeyboardIlluminationCurrentState64741034 == null)
                _GetKeyboardIlluminationCurrentState64741034 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "GetKeyboardIlluminationCurrentState", Array.Empty<Type>());

            var scope = BeforeMethod(_GetKeyboardIlluminationCurrentState64741034);
            try
            {
                return CalleeContract.GetKeyboardIlluminationCurrentState();
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public void OnUserAction(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
        {
            // Uses typeof(IPowerManagement), so the cached MethodInfo is this interface's
            // OnUserAction even though the field name matches those in the other proxies.
            if (_OnUserAction21036991 == null)
                _OnUserAction21036991 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "OnUserAction", new[] { typeof(Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });

            var scope = BeforeMethod(_OnUserAction21036991);
            try
            {
                CalleeContract.OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(scope);
            }
        }

        public Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            // The last cached lookup in the class, following the same first-call fill as the
            // others.
            if (_GetPluginState33572147 == null)
                _GetPluginState33572147 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.PowerManagement.IPowerManagement), "GetPluginState", Array.Empty<Type>());

            var scope = BeforeMethod(_GetPluginState33572147);
            try
            {
                return CalleeContract.GetPluginState();
            }
            finally
            {
                // As in every method here, AfterMethod gets the scope from this call's
                // BeforeMethod, whether GetPluginState returns or throws.
                AfterMethod(scope);
            }
        }
    }
}
