/*
 * Forwards every ISample and IContract call made on the proxy to a wrapped callee contract,
 * bracketing each call with hooks inherited from Proxy<ISample>. Each member first gets its
 * reflection MethodInfo. The first call fetches it through GetMethodInfo and keeps it in a static
 * field shared by all proxy instances. The member then passes it to BeforeMethod, invokes the same
 * member on CalleeContract inside a try, and hands the scope that BeforeMethod returned to
 * AfterMethod in a finally. Arguments and return values pass through untouched, so the proxy adds
 * the bracketing without changing what the caller sends or receives.
 */
using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Sample;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    /// <summary>
    /// Being sealed, the class cannot be derived from, so the forwarding members below are
    /// everything it does. Declaring both ISample and IContract lets a caller holding either
    /// interface reach the callee through the same bracketing.
    /// </summary>
    sealed class SampleProxy : Proxy<ISample>, ISample, IContract
    {
      
        /// <summary>
        /// All three arguments go straight to the Proxy&lt;ISample&gt; base constructor and nothing
        /// is stored here. CalleeContract, BeforeMethod, AfterMethod and GetMethodInfo, used by
        /// every member below, come from that base, so this type keeps no per-instance state of its
        /// own.
        /// </summary>
        public SampleProxy(Type callerContractType, ISample calleeContract, System.Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee)
        {
        }

        /// <summary>
        /// The ?? assignment runs the reflection lookup only while the static field is still null:
        /// the first call stores the MethodInfo, and later calls on any instance reuse it. If
        /// GetMethodInfo returns null, nothing is cached and the lookup repeats on the next call.
        /// If it throws, the exception leaves before BeforeMethod or the callee run.
        /// Array.Empty&lt;Type&gt;() describes a parameterless member without allocating a new
        /// array.
        /// </summary>
        public void Initialize() { var methodInfo = _Initialize41296969 ?? (_Initialize41296969 = GetMethodInfo(typeof(ISample), nameof(Initialize), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { CalleeContract.Initialize(); } finally { AfterMethod(scope); } }
        /// <summary>
        /// BeforeMethod sits outside the try, so if it throws, neither the callee nor AfterMethod
        /// runs. Once it returns, the finally makes AfterMethod receive its scope whether the
        /// callee returns or throws, and a callee exception still reaches the caller unchanged. New
        /// members must keep this order for the pairing to hold.
        /// </summary>
        public bool SampleMethod(bool sampleFlag) { var methodInfo = _SampleMethod56625839 ?? (_SampleMethod56625839 = GetMethodInfo(typeof(ISample), nameof(SampleMethod), new[] { typeof(bool) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SampleMethod(sampleFlag); } finally { AfterMethod(scope); } }
        /// <summary>
        /// The type array lists the parameter types in declared order, here a single string, so the
        /// lookup describes exactly this ISample signature. It must change whenever the interface
        /// signature changes.
        /// </summary>
        public bool HelloToast(string friendlyName) { var methodInfo = _HelloToast11574055 ?? (_HelloToast11574055 = GetMethodInfo(typeof(ISample), nameof(HelloToast), new[] { typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.HelloToast(friendlyName); } finally { AfterMethod(scope); } }
        /// <summary>
        /// The new[] array on the right of ?? is built only while the cached field is null, because
        /// ?? skips its right side otherwise. Once the field is filled, the allocation does not
        /// repeat on later calls.
        /// </summary>
        public bool RemoveToastFromActionCenterByFriendlyName(string friendlyName) { var methodInfo = _RemoveToastFromActionCenterByFriendlyName24573680 ?? (_RemoveToastFromActionCenterByFriendlyName24573680 = GetMethodInfo(typeof(ISample), nameof(RemoveToastFromActionCenterByFriendlyName), new[] { typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.RemoveToastFromActionCenterByFriendlyName(friendlyName); } finally { AfterMethod(scope); } }
        /// <summary>
        /// The return inside the try still runs the finally before the value reaches the caller.
        /// AfterMethod therefore executes after the callee has produced its bool, and the bool
        /// itself is handed back unchanged.
        /// </summary>
        public bool SendRebootToast() { var methodInfo = _SendRebootToast27182924 ?? (_SendRebootToast27182924 = GetMethodInfo(typeof(ISample), nameof(SendRebootToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendRebootToast(); } finally { AfterMethod(scope); } }
        public bool SendAppPerformanceRebootToast() { var methodInfo = _SendAppPerformanceRebootToast64830842 ?? (_SendAppPerformanceRebootToast64830842 = GetMethodInfo(typeof(ISample), nameof(SendAppPerformanceRebootToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendAppPerformanceRebootToast(); } finally { AfterMethod(scope); } }
        /// <summary>
        /// friendlyName is forwarded as given, including null or empty. The proxy performs no
        /// argument checking of its own, so any rules on accepted values belong to the callee.
        /// </summary>
        public bool SendSuppressionToast(string friendlyName) { var methodInfo = _SendSuppressionToast46011066 ?? (_SendSuppressionToast46011066 = GetMethodInfo(typeof(ISample), nameof(SendSuppressionToast), new[] { typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendSuppressionToast(friendlyName); } finally { AfterMethod(scope); } }
        public bool SendSystemSnoozeAndDismissToast(string friendlyName) { var methodInfo = _SendSystemSnoozeAndDismissToast13666380 ?? (_SendSystemSnoozeAndDismissToast13666380 = GetMethodInfo(typeof(ISample), nameof(SendSystemSnoozeAndDismissToast), new[] { typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendSystemSnoozeAndDismissToast(friendlyName); } finally { AfterMethod(scope); } }
        public bool SendCustomSnoozeAndDismissToast(string friendlyName) { var methodInfo = _SendCustomSnoozeAndDismissToast66348911 ?? (_SendCustomSnoozeAndDismissToast66348911 = GetMethodInfo(typeof(ISample), nameof(SendCustomSnoozeAndDismissToast), new[] { typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendCustomSnoozeAndDismissToast(friendlyName); } finally { AfterMethod(scope); } }
        /// <summary>
        /// The signature has mixed types (string, string, bool), so the lookup array repeats that
        /// exact order. For example, swapping toastHeader and suppressPopup in ISample would also
        /// require swapping typeof(string) and typeof(bool) here.
        /// </summary>
        public bool SendToastWithHeaderAndSuppressPopup(string friendlyName, string toastHeader, bool suppressPopup) { var methodInfo = _SendToastWithHeaderAndSuppressPopup63373669 ?? (_SendToastWithHeaderAndSuppressPopup63373669 = GetMethodInfo(typeof(ISample), nameof(SendToastWithHeaderAndSuppressPopup), new[] { typeof(string), typeof(string), typeof(bool) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendToastWithHeaderAndSuppressPopup(friendlyName, toastHeader, suppressPopup); } finally { AfterMethod(scope); } }
        /// <summary>
        /// scenarioOption and displayDuration travel as strings. The proxy never parses them, so
        /// what values they may take is decided entirely by the callee.
        /// </summary>
        public bool SendScenarioAndDurationToast(string friendlyName, string scenarioOption, string displayDuration) { var methodInfo = _SendScenarioAndDurationToast53489517 ?? (_SendScenarioAndDurationToast53489517 = GetMethodInfo(typeof(ISample), nameof(SendScenarioAndDurationToast), new[] { typeof(string), typeof(string), typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendScenarioAndDurationToast(friendlyName, scenarioOption, displayDuration); } finally { AfterMethod(scope); } }
        /// <summary>
        /// Five string parameters give five typeof(string) entries. The count of entries must match
        /// the parameter count, even when every type is the same.
        /// </summary>
        public bool SendToastWithLogoAndHeroImage(string friendlyName, string header, string heroImage, string logoImage, string logoHintCrop) { var methodInfo = _SendToastWithLogoAndHeroImage17781447 ?? (_SendToastWithLogoAndHeroImage17781447 = GetMethodInfo(typeof(ISample), nameof(SendToastWithLogoAndHeroImage), new[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendToastWithLogoAndHeroImage(friendlyName, header, heroImage, logoImage, logoHintCrop); } finally { AfterMethod(scope); } }
        /// <summary>
        /// This is the longest signature. The fifth entry is typeof(double) to match value, and
        /// isUpdate's typeof(bool) comes last. Reordering these parameters in ISample requires
        /// reordering the array the same way, or the lookup describes a different signature.
        /// </summary>
        public bool SendToastWithProgressBar(string friendlyName, string toastTitle, string titleInProgressBar, string status, double value, string valueString, bool isUpdate) { var methodInfo = _SendToastWithProgressBar545971 ?? (_SendToastWithProgressBar545971 = GetMethodInfo(typeof(ISample), nameof(SendToastWithProgressBar), new[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(double), typeof(string), typeof(bool) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendToastWithProgressBar(friendlyName, toastTitle, titleInProgressBar, status, value, valueString, isUpdate); } finally { AfterMethod(scope); } }
        public bool SendToastWithComplexLayout(string friendlyName) { var methodInfo = _SendToastWithComplexLayout24159856 ?? (_SendToastWithComplexLayout24159856 = GetMethodInfo(typeof(ISample), nameof(SendToastWithComplexLayout), new[] { typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendToastWithComplexLayout(friendlyName); } finally { AfterMethod(scope); } }
        public bool SendToastWithDifferentFontStyle1(string friendlyName) { var methodInfo = _SendToastWithDifferentFontStyle156377664 ?? (_SendToastWithDifferentFontStyle156377664 = GetMethodInfo(typeof(ISample), nameof(SendToastWithDifferentFontStyle1), new[] { typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendToastWithDifferentFontStyle1(friendlyName); } finally { AfterMethod(scope); } }
        public bool SendToastWithDifferentFontStyle2(string friendlyName) { var methodInfo = _SendToastWithDifferentFontStyle230058082 ?? (_SendToastWithDifferentFontStyle230058082 = GetMethodInfo(typeof(ISample), nameof(SendToastWithDifferentFontStyle2), new[] { typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendToastWithDifferentFontStyle2(friendlyName); } finally { AfterMethod(scope); } }
        public bool SendToastWithDifferentFontStyle3(string friendlyName) { var methodInfo = _SendToastWithDifferentFontStyle349536790 ?? (_SendToastWithDifferentFontStyle349536790 = GetMethodInfo(typeof(ISample), nameof(SendToastWithDifferentFontStyle3), new[] { typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendToastWithDifferentFontStyle3(friendlyName); } finally { AfterMethod(scope); } }
        /// <summary>
        /// toastPriority is passed as a plain string alongside friendlyName, with no conversion in
        /// the proxy.
        /// </summary>
        public bool SendToastWithDifferentPriority(string friendlyName, string toastPriority) { var methodInfo = _SendToastWithDifferentPriority45448348 ?? (_SendToastWithDifferentPriority45448348 = GetMethodInfo(typeof(ISample), nameof(SendToastWithDifferentPriority), new[] { typeof(string), typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendToastWithDifferentPriority(friendlyName, toastPriority); } finally { AfterMethod(scope); } }
        public bool SendProximityExternalMonitorSettingToast() { var methodInfo = _SendProximityExternalMonitorSettingToast18847796 ?? (_SendProximityExternalMonitorSettingToast18847796 = GetMethodInfo(typeof(ISample), nameof(SendProximityExternalMonitorSettingToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendProximityExternalMonitorSettingToast(); } finally { AfterMethod(scope); } }
        /// <summary>
        /// Parameterless members like this one differ from the rest only in which callee member
        /// they call and which static slot caches their MethodInfo.
        /// </summary>
        public bool SendAnalysisWorkloadCompleteToast() { var methodInfo = _SendAnalysisWorkloadCompleteToast2216733 ?? (_SendAnalysisWorkloadCompleteToast2216733 = GetMethodInfo(typeof(ISample), nameof(SendAnalysisWorkloadCompleteToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendAnalysisWorkloadCompleteToast(); } finally { AfterMethod(scope); } }
        public bool SendSystemAnalysisCompleteToast() { var methodInfo = _SendSystemAnalysisCompleteToast5789337 ?? (_SendSystemAnalysisCompleteToast5789337 = GetMethodInfo(typeof(ISample), nameof(SendSystemAnalysisCompleteToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendSystemAnalysisCompleteToast(); } finally { AfterMethod(scope); } }
        public bool SendDiscoverabilityToast() { var methodInfo = _SendDiscoverabilityToast16307175 ?? (_SendDiscoverabilityToast16307175 = GetMethodInfo(typeof(ISample), nameof(SendDiscoverabilityToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendDiscoverabilityToast(); } finally { AfterMethod(scope); } }
        public bool SendWalkAwayLockEnablementAwarenessToast() { var methodInfo = _SendWalkAwayLockEnablementAwarenessToast48202823 ?? (_SendWalkAwayLockEnablementAwarenessToast48202823 = GetMethodInfo(typeof(ISample), nameof(SendWalkAwayLockEnablementAwarenessToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendWalkAwayLockEnablementAwarenessToast(); } finally { AfterMethod(scope); } }
        public bool SendToastWithoutLookingUpAppResourceDictionary() { var methodInfo = _SendToastWithoutLookingUpAppResourceDictionary45885689 ?? (_SendToastWithoutLookingUpAppResourceDictionary45885689 = GetMethodInfo(typeof(ISample), nameof(SendToastWithoutLookingUpAppResourceDictionary), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendToastWithoutLookingUpAppResourceDictionary(); } finally { AfterMethod(scope); } }
        /// <summary>
        /// ssid is relayed unchanged. Its handling, including null or empty input, is left to the
        /// callee.
        /// </summary>
        public bool SendBetterNetworkSsidToast(string ssid) { var methodInfo = _SendBetterNetworkSsidToast39783228 ?? (_SendBetterNetworkSsidToast39783228 = GetMethodInfo(typeof(ISample), nameof(SendBetterNetworkSsidToast), new[] { typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendBetterNetworkSsidToast(ssid); } finally { AfterMethod(scope); } }
        public bool SendWoaEventToast() { var methodInfo = _SendWoaEventToast19266642 ?? (_SendWoaEventToast19266642 = GetMethodInfo(typeof(ISample), nameof(SendWoaEventToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendWoaEventToast(); } finally { AfterMethod(scope); } }
        public bool SendBatteryExtenderChangeToast() { var methodInfo = _SendBatteryExtenderChangeToast59331962 ?? (_SendBatteryExtenderChangeToast59331962 = GetMethodInfo(typeof(ISample), nameof(SendBatteryExtenderChangeToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendBatteryExtenderChangeToast(); } finally { AfterMethod(scope); } }
        public bool SendDynamicChargeModeChangeToast() { var methodInfo = _SendDynamicChargeModeChangeToast29947892 ?? (_SendDynamicChargeModeChangeToast29947892 = GetMethodInfo(typeof(ISample), nameof(SendDynamicChargeModeChangeToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendDynamicChargeModeChangeToast(); } finally { AfterMethod(scope); } }
        /// <summary>
        /// The single bool argument is forwarded as is, and the lookup array holds typeof(bool) to
        /// match it.
        /// </summary>
        public bool SendPrivacyDiscoverabilityToast(bool isCameraOrMicrophonePrivacySupported) { var methodInfo = _SendPrivacyDiscoverabilityToast28921088 ?? (_SendPrivacyDiscoverabilityToast28921088 = GetMethodInfo(typeof(ISample), nameof(SendPrivacyDiscoverabilityToast), new[] { typeof(bool) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendPrivacyDiscoverabilityToast(isCameraOrMicrophonePrivacySupported); } finally { AfterMethod(scope); } }
        /// <summary>
        /// The four update members that follow share one shape: a parameterless lookup, the
        /// bracketing hooks, and the callee's bool returned directly.
        /// </summary>
        public bool SendUpdateAvailableToast() { var methodInfo = _SendUpdateAvailableToast61883869 ?? (_SendUpdateAvailableToast61883869 = GetMethodInfo(typeof(ISample), nameof(SendUpdateAvailableToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendUpdateAvailableToast(); } finally { AfterMethod(scope); } }
        public bool SendUpdateInProgressToast() { var methodInfo = _SendUpdateInProgressToast43146189 ?? (_SendUpdateInProgressToast43146189 = GetMethodInfo(typeof(ISample), nameof(SendUpdateInProgressToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendUpdateInProgressToast(); } finally { AfterMethod(scope); } }
        public bool SendUpdateCompletedToast() { var methodInfo = _SendUpdateCompletedToast50302991 ?? (_SendUpdateCompletedToast50302991 = GetMethodInfo(typeof(ISample), nameof(SendUpdateCompletedToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendUpdateCompletedToast(); } finally { AfterMethod(scope); } }
        public bool SendUpdateFailureToast() { var methodInfo = _SendUpdateFailureToast27290595 ?? (_SendUpdateFailureToast27290595 = GetMethodInfo(typeof(ISample), nameof(SendUpdateFailureToast), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendUpdateFailureToast(); } finally { AfterMethod(scope); } }
        public bool SendAudioBackgroundNoiseRemovalEnabledNotification() { var methodInfo = _SendAudioBackgroundNoiseRemovalEnabledNotification9633929 ?? (_SendAudioBackgroundNoiseRemovalEnabledNotification9633929 = GetMethodInfo(typeof(ISample), nameof(SendAudioBackgroundNoiseRemovalEnabledNotification), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SendAudioBackgroundNoiseRemovalEnabledNotification(); } finally { AfterMethod(scope); } }
        /// <summary>
        /// The proxy returns the callee's list reference itself without copying it. IReadOnlyList
        /// only narrows what the caller can do through that reference; it does not shield the items
        /// from changes made elsewhere.
        /// </summary>
        public IReadOnlyList<SettingsItem> GetCompleteItemList() { var methodInfo = _GetCompleteItemList66578241 ?? (_GetCompleteItemList66578241 = GetMethodInfo(typeof(ISample), nameof(GetCompleteItemList), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.GetCompleteItemList(); } finally { AfterMethod(scope); } }
        /// <summary>
        /// If the callee throws here, the proxy supplies no default result. AfterMethod runs and
        /// the exception propagates to the caller.
        /// </summary>
        public bool AddSamplePerformanceFeed() { var methodInfo = _AddSamplePerformanceFeed27214154 ?? (_AddSamplePerformanceFeed27214154 = GetMethodInfo(typeof(ISample), nameof(AddSamplePerformanceFeed), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.AddSamplePerformanceFeed(); } finally { AfterMethod(scope); } }
        public bool AddAudioMissingDriverPerformanceFeed() { var methodInfo = _AddAudioMissingDriverPerformanceFeed64337894 ?? (_AddAudioMissingDriverPerformanceFeed64337894 = GetMethodInfo(typeof(ISample), nameof(AddAudioMissingDriverPerformanceFeed), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return CalleeContract.AddAudioMissingDriverPerformanceFeed(); } finally { AfterMethod(scope); } }
        /// <summary>
        /// The int result is relayed as is. This proxy adds no check on argument beyond the
        /// BeforeMethod and AfterMethod calls that every member shares.
        /// </summary>
        public int SecuredMethod(string argument) { var methodInfo = _SecuredMethod55671892 ?? (_SecuredMethod55671892 = GetMethodInfo(typeof(ISample), nameof(SecuredMethod), new[] { typeof(string) })); var scope = BeforeMethod(methodInfo); try { return CalleeContract.SecuredMethod(argument); } finally { AfterMethod(scope); } }
        /// <summary>
        /// The callee is cast to IContract before the call. If the object held as CalleeContract
        /// does not implement IContract, the cast throws InvalidCastException inside the try, and
        /// AfterMethod still runs. The MethodInfo lookup passes typeof(ISample), the same type
        /// every other member uses.
        /// </summary>
        public void OnUserAction(ActionInfo actionInfo) { var methodInfo = _OnUserAction51093783 ?? (_OnUserAction51093783 = GetMethodInfo(typeof(ISample), nameof(OnUserAction), new[] { typeof(ActionInfo) })); var scope = BeforeMethod(methodInfo); try { ((IContract)CalleeContract).OnUserAction(actionInfo); } finally { AfterMethod(scope); } }
        /// <summary>
        /// This uses the same IContract cast as OnUserAction. The PluginStateInfo the callee
        /// returns is passed back to the caller unchanged.
        /// </summary>
        public PluginStateInfo GetPluginState() { var methodInfo = _GetPluginState21222768 ?? (_GetPluginState21222768 = GetMethodInfo(typeof(ISample), nameof(GetPluginState), Array.Empty<Type>())); var scope = BeforeMethod(methodInfo); try { return ((IContract)CalleeContract).GetPluginState(); } finally { AfterMethod(scope); } }

        /// <summary>
        /// Each forwarded member has one static cache slot, written only by that member's ??
        /// assignment. Being static, the slots are shared by every SampleProxy instance, so the
        /// first call from any instance fills the slot for all. The writes are not synchronized, so
        /// concurrent first calls can each run GetMethodInfo and store a result, and the last store
        /// remains.
        /// </summary>
        private static System.Reflection.MethodInfo _Initialize41296969;
        private static System.Reflection.MethodInfo _SampleMethod56625839;
        private static System.Reflection.MethodInfo _HelloToast11574055;
        private static System.Reflection.MethodInfo _RemoveToastFromActionCenterByFriendlyName24573680;
        private static System.Reflection.MethodInfo _SendRebootToast27182924;
        private static System.Reflection.MethodInfo _SendAppPerformanceRebootToast64830842;
        private static System.Reflection.MethodInfo _SendSuppressionToast46011066;
        private static System.Reflection.MethodInfo _SendSystemSnoozeAndDismissToast13666380;
        private static System.Reflection.MethodInfo _SendCustomSnoozeAndDismissToast66348911;
        private static System.Reflection.MethodInfo _SendToastWithHeaderAndSuppressPopup63373669;
        private static System.Reflection.MethodInfo _SendScenarioAndDurationToast53489517;
        private static System.Reflection.MethodInfo _SendToastWithLogoAndHeroImage17781447;
        private static System.Reflection.MethodInfo _SendToastWithProgressBar545971;
        private static System.Reflection.MethodInfo _SendToastWithComplexLayout24159856;
        /// <summary>
        /// The three font-style slots have near-identical names, so each method must read and write
        /// its own slot in both halves of its ?? expression. A mixed-up field would cache one
        /// member's MethodInfo and hand it to BeforeMethod for another.
        /// </summary>
        private static System.Reflection.MethodInfo _SendToastWithDifferentFontStyle156377664;
        private static System.Reflection.MethodInfo _SendToastWithDifferentFontStyle230058082;
        private static System.Reflection.MethodInfo _SendToastWithDifferentFontStyle349536790;
        private static System.Reflection.MethodInfo _SendToastWithDifferentPriority45448348;
        private static System.Reflection.MethodInfo _SendProximityExternalMonitorSettingToast18847796;
        private static System.Reflection.MethodInfo _SendAnalysisWorkloadCompleteToast2216733;
        private static System.Reflection.MethodInfo _SendSystemAnalysisCompleteToast5789337;
        private static System.Reflection.MethodInfo _SendDiscoverabilityToast16307175;
        private static System.Reflection.MethodInfo _SendWalkAwayLockEnablementAwarenessToast48202823;
        private static System.Reflection.MethodInfo _SendToastWithoutLookingUpAppResourceDictionary45885689;
        private static System.Reflection.MethodInfo _SendBetterNetworkSsidToast39783228;
        private static System.Reflection.MethodInfo _SendWoaEventToast19266642;
        private static System.Reflection.MethodInfo _SendBatteryExtenderChangeToast59331962;
        private static System.Reflection.MethodInfo _SendDynamicChargeModeChangeToast29947892;
        private static System.Reflection.MethodInfo _SendPrivacyDiscoverabilityToast28921088;
        private static System.Reflection.MethodInfo _SendUpdateAvailableToast61883869;
        private static System.Reflection.MethodInfo _SendUpdateInProgressToast43146189;
        private static System.Reflection.MethodInfo _SendUpdateCompletedToast50302991;
        private static System.Reflection.MethodInfo _SendUpdateFailureToast27290595;
        private static System.Reflection.MethodInfo _SendAudioBackgroundNoiseRemovalEnabledNotification9633929;
        /// <summary>
        /// This slot caches the MethodInfo for GetCompleteItemList, whose return type differs from
        /// the bool most members return. It holds only the reflection data, never a returned list.
        /// </summary>
        private static System.Reflection.MethodInfo _GetCompleteItemList66578241;
        private static System.Reflection.MethodInfo _AddSamplePerformanceFeed27214154;
        private static System.Reflection.MethodInfo _AddAudioMissingDriverPerformanceFeed64337894;
        private static System.Reflection.MethodInfo _SecuredMethod55671892;
        /// <summary>
        /// These last two slots belong to the members routed through the IContract cast, yet they
        /// are filled from a typeof(ISample) lookup like every other slot.
        /// </summary>
        private static System.Reflection.MethodInfo _OnUserAction51093783;
        private static System.Reflection.MethodInfo _GetPluginState21222768;
    }
}
