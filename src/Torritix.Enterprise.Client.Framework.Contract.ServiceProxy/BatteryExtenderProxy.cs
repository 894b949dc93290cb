/*
 * Forwards the BatteryExtender contract's OverridePersona call and the IContract members
 * OnUserAction and GetPluginState to a callee object. Each method resolves its MethodInfo once
 * into a static field and wraps the callee call in BeforeMethod and AfterMethod. AfterMethod sits
 * in a finally block, so the scope closes even when the callee throws.
 */
#pragma warning disable
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
	using System;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using global::Serialize.Linq.Serializers;
	using global::Serialize.Linq.Nodes;

	/// <summary>
	/// Implements IBatteryExtender and IContract, so it can be passed where either interface is
	/// expected.
	/// </summary>
	internal sealed class BatteryExtenderProxy : Proxy<global::Torritix.Enterprise.Client.Framework.Contract.BatteryExtender.IBatteryExtender>, global::Torritix.Enterprise.Client.Framework.Contract.BatteryExtender.IBatteryExtender, IContract
	{
		/// <summary>
		/// Keeps no state of its own; the three constructor arguments go to the Proxy base.
		/// </summary>
		public BatteryExtenderProxy(Type callerContractType, global::Torritix.Enterprise.Client.Framework.Contract.BatteryExtender.IBatteryExtender calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee) { }


		#region OverridePersona Interface Method
		private static MethodInfo _OverridePersona61398092;


		/// <summary>
		/// BatteryExtender Override persona
		/// </summary>
		/// <param name="persona">(String) </param>
		/// <returns>Bool return</returns>
		public Boolean OverridePersona(System.String persona)
		{
			// The single String in the Type array describes the persona parameter.
			if( _OverridePersona61398092 == null )
				_OverridePersona61398092 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.BatteryExtender.IBatteryExtender), nameof(CalleeContract.OverridePersona), new Type[] { typeof (System.String) });
			
			var scope = BeforeMethod(_OverridePersona61398092);
			try
			{
				// persona is forwarded without any check, so null or an empty string reaches the
				// callee, whose Boolean is returned as is.
				return CalleeContract.OverridePersona(persona);
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region OnUserAction Interface Method
		private static MethodInfo _OnUserAction55987251;


		/// <summary>
		/// BatteryExtender Notification of User Action Event
		/// </summary>
		/// <param name="actionInfo">(ActionInfo) The action information from user performed action for BatteryExtender.</param>
		public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
		{
			// Same string-name lookup as in the other proxies, resolved here against
			// IBatteryExtender.
			if( _OnUserAction55987251 == null )
				_OnUserAction55987251 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.BatteryExtender.IBatteryExtender), "OnUserAction", new Type[] { typeof (global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
			
			var scope = BeforeMethod(_OnUserAction55987251);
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
		private static MethodInfo _GetPluginState9129730;


		/// <summary>
		/// BatteryExtender Get plugin loading state
		/// </summary>
		/// <returns>PluginStateInfo return</returns>
		public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
		{
			if( _GetPluginState9129730 == null )
				_GetPluginState9129730 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.BatteryExtender.IBatteryExtender), "GetPluginState");
			
			var scope = BeforeMethod(_GetPluginState9129730);
			try
			{
				// The PluginStateInfo comes from the callee through its IContract implementation.
				return ((IContract)CalleeContract).GetPluginState();
			}
			finally
			{
				// Closes the scope opened above, on normal return and on exception alike.
				AfterMethod(scope);
			}
		}
		#endregion


	}
}
#pragma warning restore
