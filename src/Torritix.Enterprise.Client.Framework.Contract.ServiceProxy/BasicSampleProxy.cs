/*
 * Forwards the BasicSample contract's Initialize and SampleMethod calls, and the IContract members
 * OnUserAction and GetPluginState, to a callee object. Each method lazily resolves its MethodInfo
 * into a static field, opens a scope with BeforeMethod and calls the callee. It then closes the
 * scope with AfterMethod in a finally block, so the scope is closed even when the callee throws.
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
	/// Implements IBasicSample and IContract, so it can stand wherever either interface is
	/// expected, with no members beyond the forwarding ones.
	/// </summary>
	internal sealed class BasicSampleProxy : Proxy<global::Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample>, global::Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample, IContract
	{
		/// <summary>
		/// The empty body means the proxy keeps no state of its own; the arguments go to the Proxy
		/// base constructor.
		/// </summary>
		public BasicSampleProxy(Type callerContractType, global::Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee) { }


		#region Initialize Interface Method
		private static MethodInfo _Initialize43288724;


		/// <summary>
		/// Adding this stub method for easy plugin development with testing.
		/// </summary>
		public void Initialize()
		{
			// Resolved once per class, not per instance, because the field is static.
			if( _Initialize43288724 == null )
				_Initialize43288724 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample), nameof(CalleeContract.Initialize));
			
			var scope = BeforeMethod(_Initialize43288724);
			try
			{
				// Initialize returns nothing, so the caller sees only completion or the callee's
				// exception.
				CalleeContract.Initialize();
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region SampleMethod Interface Method
		private static MethodInfo _SampleMethod25089399;


		/// <summary>
		/// Sampple method to show two way communication between client plugins.
		/// </summary>
		/// <param name="sampleFlag">The sample bool parameter.</param>
		/// <returns>The bool return value.</returns>
		public Boolean SampleMethod(System.Boolean sampleFlag)
		{
			// The Boolean in the Type array describes the sampleFlag parameter.
			if( _SampleMethod25089399 == null )
				_SampleMethod25089399 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample), nameof(CalleeContract.SampleMethod), new Type[] { typeof (System.Boolean) });
			
			var scope = BeforeMethod(_SampleMethod25089399);
			try
			{
				// The proxy does not derive the result from sampleFlag; both the flag and the
				// callee's answer pass through unchanged.
				return CalleeContract.SampleMethod(sampleFlag);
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
		/// BasicSample Notification of User Action Event
		/// </summary>
		/// <param name="actionInfo">(ActionInfo) The action information from user performed action for BasicSample.</param>
		public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
		{
			// The OnUserAction lookup is made on IBasicSample by string name, while the call below
			// goes through the IContract cast.
			if( _OnUserAction55987251 == null )
				_OnUserAction55987251 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample), "OnUserAction", new Type[] { typeof (global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
			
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
		/// BasicSample Get plugin loading state
		/// </summary>
		/// <returns>PluginStateInfo return</returns>
		public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
		{
			if( _GetPluginState9129730 == null )
				_GetPluginState9129730 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample), "GetPluginState");
			
			var scope = BeforeMethod(_GetPluginState9129730);
			try
			{
				// Returns the PluginStateInfo from the callee's IContract implementation as is.
				return ((IContract)CalleeContract).GetPluginState();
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
