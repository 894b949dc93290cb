/*
 * Wraps an IDtpPowerProxy callee so that its OnUserAction and GetPluginState calls pass through
 * the base class's BeforeMethod/AfterMethod pair. On the first call to a method, its MethodInfo is
 * fetched from the interface by name and parameter types and kept in a static field. The scope
 * object that BeforeMethod returns for that MethodInfo is given back to AfterMethod in a finally
 * block around the forwarded call.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.DtpPowerProxy;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.Common;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
	internal sealed class DtpPowerProxyProxy : Proxy<IDtpPowerProxy>, IDtpPowerProxy, IContract
	{
		/// <summary>
		/// Null until the first OnUserAction call on any instance; after that, all instances reuse
		/// it.
		/// </summary>
		private static MethodInfo _OnUserAction55987251;
		private static MethodInfo _GetPluginState9129730;
		/// <summary>
		/// Initializes a new instance of the <see
		/// cref="DtpPowerProxyProxy"/> class.
		/// </summary>
		/// <param name="callerContractType">Caller contract type.</param>
		/// <param name="calleeContract">Callee contract.</param>
		/// <param name="activateCallee">Activate callee.</param>
		public DtpPowerProxyProxy(
			Type callerContractType,
			IDtpPowerProxy calleeContract,
			Action<Type> activateCallee)
			: base(callerContractType, calleeContract, activateCallee)
		{
		}
		public void OnUserAction(
			ActionInfo actionInfo)
		{
			if (
				(DtpPowerProxyProxy._OnUserAction55987251) == null)
			{
				// The Type array must match the interface signature, here one ActionInfo, for the
				// lookup to find the member.
				DtpPowerProxyProxy._OnUserAction55987251 = base.GetMethodInfo(
					typeof(IDtpPowerProxy),
					"OnUserAction",
					new Type[] { typeof(ActionInfo) });
			}

			object scope = base.BeforeMethod(
				DtpPowerProxyProxy._OnUserAction55987251);
			try
			{
				((IContract)this.CalleeContract).OnUserAction(
					actionInfo);
			}
			finally
			{
				// Runs on both normal return and exception, closing what BeforeMethod opened.
				base.AfterMethod(scope);
			}
		}
		public PluginStateInfo GetPluginState()
		{
			if (
				(DtpPowerProxyProxy._GetPluginState9129730) == null)
			{
				DtpPowerProxyProxy._GetPluginState9129730 = base.GetMethodInfo(
					typeof(IDtpPowerProxy),
					"GetPluginState",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				DtpPowerProxyProxy._GetPluginState9129730);
			try
			{
				// Both members from IContract are reached through a cast to that interface.
				return ((IContract)this.CalleeContract).GetPluginState();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
	}
}
