/*
 * Forwards the two IDtpAudioProxy calls to a callee contract supplied at construction. Each
 * forward sits between the base class's BeforeMethod and AfterMethod. Each method resolves the
 * interface's MethodInfo for itself once and passes it to BeforeMethod. It then calls the callee
 * and hands the scope object from BeforeMethod to AfterMethod, whether the callee returns or
 * throws.
 */
using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.DtpAudioProxy;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.Common;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
	internal sealed class DtpAudioProxyProxy : Proxy<IDtpAudioProxy>, IDtpAudioProxy, IContract
	{
		/// <summary>
		/// Static, so one lookup per method is shared by every instance of this proxy; null means
		/// it has not been resolved yet.
		/// </summary>
		private static MethodInfo _OnUserAction55987251;
		private static MethodInfo _GetPluginState9129730;
		/// <summary>
		/// Initializes a new instance of the <see cref="DtpAudioProxyProxy"/> class.
		/// </summary>
		/// <param name="callerContractType">Caller contract type.</param>
		/// <param name="calleeContract">Callee contract.</param>
		/// <param name="activateCallee">Activate callee.</param>
		public DtpAudioProxyProxy(
			Type callerContractType,
			IDtpAudioProxy calleeContract,
			Action<Type> activateCallee)
			: base(callerContractType, calleeContract, activateCallee)
		{
		}
		public void OnUserAction(
			ActionInfo actionInfo)
		{
			if (
				(DtpAudioProxyProxy._OnUserAction55987251) == null)
			{
				// Looked up on typeof(IDtpAudioProxy) with the exact parameter types, so the
				// cached MethodInfo describes the interface member, not this class's
				// implementation.
				DtpAudioProxyProxy._OnUserAction55987251 = base.GetMethodInfo(
					typeof(IDtpAudioProxy),
					"OnUserAction",
					new Type[] { typeof(ActionInfo) });
			}

			object scope = base.BeforeMethod(
				DtpAudioProxyProxy._OnUserAction55987251);
			try
			{
				((IContract)this.CalleeContract).OnUserAction(
					actionInfo);
			}
			finally
			{
				// In finally, so the scope from BeforeMethod reaches AfterMethod even when the
				// callee throws; the exception still propagates to the caller.
				base.AfterMethod(scope);
			}
		}
		public PluginStateInfo GetPluginState()
		{
			if (
				(DtpAudioProxyProxy._GetPluginState9129730) == null)
			{
				DtpAudioProxyProxy._GetPluginState9129730 = base.GetMethodInfo(
					typeof(IDtpAudioProxy),
					"GetPluginState",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				DtpAudioProxyProxy._GetPluginState9129730);
			try
			{
				// The callee's result is returned as is, after AfterMethod has run.
				return ((IContract)this.CalleeContract).GetPluginState();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
	}
}
