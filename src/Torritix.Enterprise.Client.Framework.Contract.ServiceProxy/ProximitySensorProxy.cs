/*
 * Forwards each IProximitySensor member, plus the IContract members OnUserAction and
 * GetPluginState, to a callee contract passed to the constructor. Every method follows the same
 * path. On first use it resolves the interface MethodInfo by name and parameter types and caches
 * it in a static field. It then opens a scope with BeforeMethod and calls the callee with the
 * arguments unchanged. Finally it passes the scope to AfterMethod in a finally block. The proxy
 * keeps no per-call state of its own. Return values, including the Task from StopODSnooze and the
 * settings dictionaries, go back to the caller exactly as the callee produced them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
	/// <summary>
	/// Implements both IProximitySensor and IContract so that callers holding either interface go
	/// through the same wrappers.
	/// </summary>
	internal sealed class ProximitySensorProxy : Proxy<IProximitySensor>, IProximitySensor, IContract
	{
		/// <summary>
		/// Each static field caches one interface MethodInfo and stays null until its method is
		/// first called on any instance.
		/// </summary>
		private static MethodInfo _SetOnboardingCompletionStatus46529834;
		private static MethodInfo _GetSensorType7352699;
		private static MethodInfo _GetPlatform12481470;
		private static MethodInfo _GetService49279283;
		private static MethodInfo _GetSensorCategory51109657;
		private static MethodInfo _IsDPeMInstalled25066162;
		private static MethodInfo _GetDPeMPath64358717;
		private static MethodInfo _IsODSnoozeEnabled44029946;
		private static MethodInfo _StopODSnooze6634537;
		private static MethodInfo _StartODSnooze29922057;
		private static MethodInfo _IsOnlookerPaused46285276;
		private static MethodInfo _IsAdaptiveDimmingPaused16627169;
		private static MethodInfo _GetOnlookerNBCPActiveSettings55993432;
		private static MethodInfo _GetAdaptiveDimmingNBCPActiveSettings41208449;
		private static MethodInfo _UpdateOnlookerNBCPActiveSetting42691995;
		private static MethodInfo _UpdateAdaptiveDimmingNBCPActiveSetting36952808;
		private static MethodInfo _GetSystemInfo40609703;
		private static MethodInfo _OnUserAction11436975;
		private static MethodInfo _GetPluginState33952070;
		/// <summary>
		/// Initializes a new instance of the <see cref="ProximitySensorProxy"/> class.
		/// </summary>
		/// <param name="callerContractType">Caller contract type.</param>
		/// <param name="calleeContract">Callee contract.</param>
		/// <param name="activateCallee">Activate callee.</param>
		public ProximitySensorProxy(
			Type callerContractType,
			IProximitySensor calleeContract,
			Action<Type> activateCallee)
			: base(callerContractType, calleeContract, activateCallee)
		{
		}
		public void SetOnboardingCompletionStatus(
			Boolean value)
		{
			if (
				(ProximitySensorProxy._SetOnboardingCompletionStatus46529834) == null)
			{
				// The Type array lists typeof(Boolean) to match the single bool parameter; a
				// mismatch would make the lookup miss the member.
				ProximitySensorProxy._SetOnboardingCompletionStatus46529834 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"SetOnboardingCompletionStatus",
					new Type[] { typeof(Boolean) });
			}

			// BeforeMethod always receives the cached MethodInfo, never one resolved per call
			// after the first.
			object scope = base.BeforeMethod(
				ProximitySensorProxy._SetOnboardingCompletionStatus46529834);
			try
			{
				// The bool value is forwarded unchanged; the proxy applies no check on it.
				this.CalleeContract.SetOnboardingCompletionStatus(
					value);
			}
			finally
			{
				// Paired with BeforeMethod even when the callee throws.
				base.AfterMethod(scope);
			}
		}
		public SensorType GetSensorType()
		{
			if (
				(ProximitySensorProxy._GetSensorType7352699) == null)
			{
				ProximitySensorProxy._GetSensorType7352699 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"GetSensorType",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._GetSensorType7352699);
			try
			{
				// The enum value is returned straight from the callee.
				return this.CalleeContract.GetSensorType();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public PlatformType GetPlatform()
		{
			if (
				(ProximitySensorProxy._GetPlatform12481470) == null)
			{
				ProximitySensorProxy._GetPlatform12481470 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"GetPlatform",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._GetPlatform12481470);
			try
			{
				// Any exception from the callee propagates after AfterMethod has run.
				return this.CalleeContract.GetPlatform();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public ServiceType GetService()
		{
			if (
				(ProximitySensorProxy._GetService49279283) == null)
			{
				ProximitySensorProxy._GetService49279283 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"GetService",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._GetService49279283);
			try
			{
				// The method has no parameters, so it is looked up with an empty Type array.
				return this.CalleeContract.GetService();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public SensorCategory GetSensorCategory()
		{
			if (
				(ProximitySensorProxy._GetSensorCategory51109657) == null)
			{
				ProximitySensorProxy._GetSensorCategory51109657 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"GetSensorCategory",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._GetSensorCategory51109657);
			try
			{
				// The result is evaluated before finally runs, so AfterMethod sees the call as
				// completed.
				return this.CalleeContract.GetSensorCategory();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public Boolean IsDPeMInstalled()
		{
			if (
				(ProximitySensorProxy._IsDPeMInstalled25066162) == null)
			{
				ProximitySensorProxy._IsDPeMInstalled25066162 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"IsDPeMInstalled",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._IsDPeMInstalled25066162);
			try
			{
				// The bool is returned unchanged from the callee.
				return this.CalleeContract.IsDPeMInstalled();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public String GetDPeMPath()
		{
			if (
				(ProximitySensorProxy._GetDPeMPath64358717) == null)
			{
				ProximitySensorProxy._GetDPeMPath64358717 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"GetDPeMPath",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._GetDPeMPath64358717);
			try
			{
				// The string is returned as the callee gives it, including null or empty.
				return this.CalleeContract.GetDPeMPath();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public Boolean IsODSnoozeEnabled()
		{
			if (
				(ProximitySensorProxy._IsODSnoozeEnabled44029946) == null)
			{
				ProximitySensorProxy._IsODSnoozeEnabled44029946 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"IsODSnoozeEnabled",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._IsODSnoozeEnabled44029946);
			try
			{
				// The bool is returned unchanged from the callee.
				return this.CalleeContract.IsODSnoozeEnabled();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public Task StopODSnooze()
		{
			if (
				(ProximitySensorProxy._StopODSnooze6634537) == null)
			{
				ProximitySensorProxy._StopODSnooze6634537 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"StopODSnooze",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._StopODSnooze6634537);
			try
			{
				// StopODSnooze is not async here, so AfterMethod runs as soon as the Task object
				// is returned, not when the stopping work completes; faults inside the Task are
				// not seen by this wrapper.
				return this.CalleeContract.StopODSnooze();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public Boolean StartODSnooze()
		{
			if (
				(ProximitySensorProxy._StartODSnooze29922057) == null)
			{
				// StartODSnooze returns a bool rather than a Task, so its whole call lies inside
				// the BeforeMethod/AfterMethod scope.
				ProximitySensorProxy._StartODSnooze29922057 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"StartODSnooze",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._StartODSnooze29922057);
			try
			{
				return this.CalleeContract.StartODSnooze();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public Boolean IsOnlookerPaused()
		{
			if (
				(ProximitySensorProxy._IsOnlookerPaused46285276) == null)
			{
				ProximitySensorProxy._IsOnlookerPaused46285276 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"IsOnlookerPaused",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._IsOnlookerPaused46285276);
			try
			{
				// Query only; the callee's bool is passed back as is.
				return this.CalleeContract.IsOnlookerPaused();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public Boolean IsAdaptiveDimmingPaused()
		{
			if (
				(ProximitySensorProxy._IsAdaptiveDimmingPaused16627169) == null)
			{
				ProximitySensorProxy._IsAdaptiveDimmingPaused16627169 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"IsAdaptiveDimmingPaused",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._IsAdaptiveDimmingPaused16627169);
			try
			{
				// Query only; the callee's bool is passed back as is.
				return this.CalleeContract.IsAdaptiveDimmingPaused();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public Dictionary<String, Boolean> GetOnlookerNBCPActiveSettings()
		{
			if (
				(ProximitySensorProxy._GetOnlookerNBCPActiveSettings55993432) == null)
			{
				ProximitySensorProxy._GetOnlookerNBCPActiveSettings55993432 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"GetOnlookerNBCPActiveSettings",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._GetOnlookerNBCPActiveSettings55993432);
			try
			{
				// The dictionary instance from the callee is returned as is, so changes the caller
				// makes to it act on that same instance.
				return this.CalleeContract.GetOnlookerNBCPActiveSettings();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public Dictionary<String, Boolean> GetAdaptiveDimmingNBCPActiveSettings()
		{
			if (
				(ProximitySensorProxy._GetAdaptiveDimmingNBCPActiveSettings41208449) == null)
			{
				ProximitySensorProxy._GetAdaptiveDimmingNBCPActiveSettings41208449 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"GetAdaptiveDimmingNBCPActiveSettings",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._GetAdaptiveDimmingNBCPActiveSettings41208449);
			try
			{
				// Same pass-through as the Onlooker settings, keyed by string with bool values.
				return this.CalleeContract.GetAdaptiveDimmingNBCPActiveSettings();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public Boolean UpdateOnlookerNBCPActiveSetting(
			String ssid,
			Boolean activate)
		{
			if (
				(ProximitySensorProxy._UpdateOnlookerNBCPActiveSetting42691995) == null)
			{
				// Order matters: String then Boolean must match the ssid, activate parameter
				// order.
				ProximitySensorProxy._UpdateOnlookerNBCPActiveSetting42691995 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"UpdateOnlookerNBCPActiveSetting",
					new Type[] { typeof(String), typeof(Boolean) });
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._UpdateOnlookerNBCPActiveSetting42691995);
			try
			{
				// Both arguments are passed straight through; a null or unknown ssid is left for
				// the callee to handle.
				return this.CalleeContract.UpdateOnlookerNBCPActiveSetting(
					ssid,
					activate);
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public Boolean UpdateAdaptiveDimmingNBCPActiveSetting(
			String ssid,
			Boolean activate)
		{
			if (
				(ProximitySensorProxy._UpdateAdaptiveDimmingNBCPActiveSetting36952808) == null)
			{
				ProximitySensorProxy._UpdateAdaptiveDimmingNBCPActiveSetting36952808 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"UpdateAdaptiveDimmingNBCPActiveSetting",
					new Type[] { typeof(String), typeof(Boolean) });
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._UpdateAdaptiveDimmingNBCPActiveSetting36952808);
			try
			{
				// Same forwarding as the Onlooker update, with the bool result returned unchanged.
				return this.CalleeContract.UpdateAdaptiveDimmingNBCPActiveSetting(
					ssid,
					activate);
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public SystemInfo GetSystemInfo()
		{
			if (
				(ProximitySensorProxy._GetSystemInfo40609703) == null)
			{
				ProximitySensorProxy._GetSystemInfo40609703 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"GetSystemInfo",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._GetSystemInfo40609703);
			try
			{
				// The SystemInfo object from the callee is returned as is.
				return this.CalleeContract.GetSystemInfo();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public void OnUserAction(
			ActionInfo actionInfo)
		{
			if (
				(ProximitySensorProxy._OnUserAction11436975) == null)
			{
				// Resolved from typeof(IProximitySensor), so the MethodInfo reflects the member as
				// this interface exposes it.
				ProximitySensorProxy._OnUserAction11436975 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"OnUserAction",
					new Type[] { typeof(ActionInfo) });
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._OnUserAction11436975);
			try
			{
				((IContract)this.CalleeContract).OnUserAction(
					actionInfo);
			}
			finally
			{
				// Runs on normal return or exception, like every wrapper here.
				base.AfterMethod(scope);
			}
		}
		public PluginStateInfo GetPluginState()
		{
			if (
				(ProximitySensorProxy._GetPluginState33952070) == null)
			{
				ProximitySensorProxy._GetPluginState33952070 = base.GetMethodInfo(
					typeof(IProximitySensor),
					"GetPluginState",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				ProximitySensorProxy._GetPluginState33952070);
			try
			{
				// The cast to IContract routes the call to that interface's GetPluginState.
				return ((IContract)this.CalleeContract).GetPluginState();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
	}
}
