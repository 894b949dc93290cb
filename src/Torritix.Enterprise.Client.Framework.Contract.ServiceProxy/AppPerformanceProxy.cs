/*
 * Forwards every call on the AppPerformance contract to a callee object, wrapping each call
 * between BeforeMethod and AfterMethod of the Proxy base class. Each forwarding method resolves
 * the MethodInfo of the contract method it stands for and caches it in a static field of this
 * class. It then hands that MethodInfo to BeforeMethod, calls the callee, and passes the returned
 * scope to AfterMethod in a finally block. Members that come from IContract and IDtpCallback are
 * forwarded by casting the callee to those interfaces, while their MethodInfo is still looked up
 * on the IAppPerformance type by a name string.
 */
#pragma warning disable
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using global::Serialize.Linq.Serializers;
	using global::Serialize.Linq.Nodes;

	/// <summary>
	/// Because it implements the contract interface, IContract and IDtpCallback, the proxy can be
	/// passed anywhere one of these interface types is expected, and each member forwards with the
	/// same before and after wrapping.
	/// </summary>
	internal sealed class AppPerformanceProxy : Proxy<global::Torritix.Enterprise.Client.Framework.Contract.AppPerformance.IAppPerformance>, global::Torritix.Enterprise.Client.Framework.Contract.AppPerformance.IAppPerformance, IContract, global::Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.IDtpCallback
	{
		/// <summary>
		/// The constructor body is empty: the caller's contract type, the callee and the activation
		/// callback are handed unchanged to the Proxy base constructor.
		/// </summary>
		public AppPerformanceProxy(Type callerContractType, global::Torritix.Enterprise.Client.Framework.Contract.AppPerformance.IAppPerformance calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee) { }


		#region RestoreToDefault Interface Method
		/// <summary>
		/// Static, so one lookup is shared by all AppPerformanceProxy instances; it stays null
		/// until the first RestoreToDefault call resolves it.
		/// </summary>
		private static MethodInfo _RestoreToDefault29846772;


		/// <summary>
		/// AppPerformance Restore to Default
		/// </summary>
		/// <returns>Result of restore</returns>
		public global::Torritix.Enterprise.Client.Framework.Contract.Result RestoreToDefault()
		{
			// If GetMethodInfo throws, the field is left null and the next call tries the lookup
			// again. No parameter types are passed because RestoreToDefault takes none.
			if( _RestoreToDefault29846772 == null )
				_RestoreToDefault29846772 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.AppPerformance.IAppPerformance), nameof(CalleeContract.RestoreToDefault));
			
			// BeforeMethod runs outside the try, so if it throws, AfterMethod is not called for
			// this invocation and the callee is never reached.
			var scope = BeforeMethod(_RestoreToDefault29846772);
			try
			{
				// The callee's Result is returned as is; AfterMethod still runs after this
				// expression is evaluated and before the caller receives the value.
				return CalleeContract.RestoreToDefault();
			}
			finally
			{
				// Runs whether the callee returns normally or throws, so each scope that entered
				// the try reaches AfterMethod; a callee exception continues to the caller
				// afterwards unless AfterMethod itself throws and replaces it.
				AfterMethod(scope);
			}
		}
		#endregion


		#region SetForegroundProcessChanged Interface Method
		private static MethodInfo _SetForegroundProcessChanged39121107;


		/// <summary>
		/// AppPerformance Set Foreground Process Changed
		/// </summary>
		/// <param name="processId">(Int32)</param>
		public void SetForegroundProcessChanged(System.Int32 processId)
		{
			// The Type array lists Int32 so the lookup describes the one-parameter signature of
			// SetForegroundProcessChanged.
			if( _SetForegroundProcessChanged39121107 == null )
				_SetForegroundProcessChanged39121107 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.AppPerformance.IAppPerformance), nameof(CalleeContract.SetForegroundProcessChanged), new Type[] { typeof (System.Int32) });
			
			var scope = BeforeMethod(_SetForegroundProcessChanged39121107);
			try
			{
				// processId is forwarded unchanged; the proxy applies no range check, so zero or
				// negative values reach the callee as given.
				CalleeContract.SetForegroundProcessChanged(processId);
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region IsPrestos3Supported Interface Method
		private static MethodInfo _IsPrestos3Supported53522229;


		/// <summary>
		/// AppPerformance Get Prestos 3.0 enablement state
		/// </summary>
		/// <returns>Enablement status</returns>
		public Boolean IsPrestos3Supported()
		{
			if( _IsPrestos3Supported53522229 == null )
				_IsPrestos3Supported53522229 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.AppPerformance.IAppPerformance), nameof(CalleeContract.IsPrestos3Supported));
			
			var scope = BeforeMethod(_IsPrestos3Supported53522229);
			try
			{
				// The Boolean comes straight from the callee; the proxy does not cache the answer,
				// so each call asks the callee again.
				return CalleeContract.IsPrestos3Supported();
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region OnUserAction Interface Method
		private static MethodInfo _OnUserAction50857892;


		/// <summary>
		/// AppPerformance Click on Action Event
		/// </summary>
		/// <param name="actionInfo">(ActionInfo) The action information from user performed action for AppPerformance.</param>
		public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
		{
			// The name is a string literal rather than nameof, and the lookup is made on the
			// IAppPerformance type even though the call below goes through IContract.
			if( _OnUserAction50857892 == null )
				_OnUserAction50857892 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.AppPerformance.IAppPerformance), "OnUserAction", new Type[] { typeof (global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
			
			var scope = BeforeMethod(_OnUserAction50857892);
			// The callee is cast to IContract to reach OnUserAction; the cast of actionInfo is to
			// its own declared type and leaves the argument unchanged.
			try
			{
				((IContract)CalleeContract).OnUserAction(((global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)(actionInfo)));
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region GetPluginState Interface Method
		private static MethodInfo _GetPluginState62084661;


		/// <summary>
		/// AppPerformance GetPluginState
		/// </summary>
		/// <returns>Return Plugin state info type</returns>
		public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
		{
			if( _GetPluginState62084661 == null )
				_GetPluginState62084661 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.AppPerformance.IAppPerformance), "GetPluginState");
			
			var scope = BeforeMethod(_GetPluginState62084661);
			try
			{
				// GetPluginState is reached the same way, through an IContract cast of the callee,
				// and the returned PluginStateInfo is passed back untouched.
				return ((IContract)CalleeContract).GetPluginState();
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region ReceiveSubscriptionData Interface Method
		private static MethodInfo _ReceiveSubscriptionData6321271;


		/// <summary>
		/// AppPerformance Receive Subscription Data
		/// </summary>
		/// <param name="items">The datatype items.</param>
		public void ReceiveSubscriptionData(System.Collections.Generic.List<global::Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.StampedDatatypeItem> items)
		{
			// The lookup names a List of StampedDatatypeItem as the single parameter type.
			if( _ReceiveSubscriptionData6321271 == null )
				_ReceiveSubscriptionData6321271 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.AppPerformance.IAppPerformance), "ReceiveSubscriptionData", new Type[] { typeof (System.Collections.Generic.List<global::Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.StampedDatatypeItem>) });
			
			var scope = BeforeMethod(_ReceiveSubscriptionData6321271);
			// The callee is cast to IDtpCallback before the call; if the callee object does not
			// implement that interface, the cast throws InvalidCastException inside the try, and
			// AfterMethod still runs.
			try
			{
				((global::Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.IDtpCallback)CalleeContract).ReceiveSubscriptionData(((System.Collections.Generic.List<global::Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.StampedDatatypeItem>)(items)));
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


	}
}
#pragma warning restore
