/*
 * Passes every IGains member, including the IContract members OnUserAction and GetPluginState,
 * through to a callee contract given to the constructor. Each call follows the same sequence. It
 * resolves and caches the interface MethodInfo on first use and opens a scope with BeforeMethod.
 * It then invokes the callee with the caller's arguments unchanged and closes the scope with
 * AfterMethod in a finally block. Results, including lists and dates, are returned straight from
 * the callee with no copying or filtering here.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.Gains;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
	internal sealed class GainsProxy : Proxy<IGains>, IGains, IContract
	{
		/// <summary>
		/// One static cache per interface method; these fields are shared across all GainsProxy
		/// instances and set lazily by the method they belong to.
		/// </summary>
		private static MethodInfo _SendGainsData35293911;
		private static MethodInfo _Select16782060;
		private static MethodInfo _SelectGainsDataEntry9998194;
		private static MethodInfo _GetCumulativeGains57589163;
		private static MethodInfo _GetInstallationDate62874326;
		private static MethodInfo _OnUserAction55987251;
		private static MethodInfo _GetPluginState9129730;
		/// <summary>
		/// Initializes a new instance of the <see cref="GainsProxy"/> class.
		/// </summary>
		/// <param name="callerContractType">Caller contract type.</param>
		/// <param name="calleeContract">Callee contract.</param>
		/// <param name="activateCallee">Activate callee.</param>
		public GainsProxy(
			Type callerContractType,
			IGains calleeContract,
			Action<Type> activateCallee)
			: base(callerContractType, calleeContract, activateCallee)
		{
		}
		public void SendGainsData(
			GainsDataEntry gainsData)
		{
			if (
				(GainsProxy._SendGainsData35293911) == null)
			{
				// The lookup is not locked, so concurrent first calls may each resolve the
				// MethodInfo and store it; the later assignment replaces the earlier one.
				GainsProxy._SendGainsData35293911 = base.GetMethodInfo(
					typeof(IGains),
					"SendGainsData",
					new Type[] { typeof(GainsDataEntry) });
			}

			// BeforeMethod receives the interface MethodInfo, and its return value is kept only to
			// be passed back to AfterMethod.
			object scope = base.BeforeMethod(
				GainsProxy._SendGainsData35293911);
			try
			{
				this.CalleeContract.SendGainsData(
					gainsData);
			}
			finally
			{
				// Executes even if SendGainsData throws, so every BeforeMethod is paired with an
				// AfterMethod.
				base.AfterMethod(scope);
			}
		}
		public List<GainsResultItem> Select(
			ExpressionNode filter)
		{
			if (
				(GainsProxy._Select16782060) == null)
			{
				// Select and SelectGainsDataEntry both take one ExpressionNode, so the method name
				// is what tells the two lookups apart.
				GainsProxy._Select16782060 = base.GetMethodInfo(
					typeof(IGains),
					"Select",
					new Type[] { typeof(ExpressionNode) });
			}

			object scope = base.BeforeMethod(
				GainsProxy._Select16782060);
			try
			{
				// The filter is a Serialize.Linq expression node and is forwarded untouched; this
				// proxy does not evaluate it.
				return this.CalleeContract.Select(
					filter);
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public List<GainsDataEntry> SelectGainsDataEntry(
			ExpressionNode filter)
		{
			if (
				(GainsProxy._SelectGainsDataEntry9998194) == null)
			{
				GainsProxy._SelectGainsDataEntry9998194 = base.GetMethodInfo(
					typeof(IGains),
					"SelectGainsDataEntry",
					new Type[] { typeof(ExpressionNode) });
			}

			object scope = base.BeforeMethod(
				GainsProxy._SelectGainsDataEntry9998194);
			try
			{
				// The list is returned as the callee built it, whether empty, null or populated.
				return this.CalleeContract.SelectGainsDataEntry(
					filter);
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public List<GainsResultItem> GetCumulativeGains()
		{
			if (
				(GainsProxy._GetCumulativeGains57589163) == null)
			{
				GainsProxy._GetCumulativeGains57589163 = base.GetMethodInfo(
					typeof(IGains),
					"GetCumulativeGains",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				GainsProxy._GetCumulativeGains57589163);
			try
			{
				// The return value is computed before the finally block, so AfterMethod runs after
				// the callee finishes but before the caller receives the list.
				return this.CalleeContract.GetCumulativeGains();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public DateTime GetInstallationDate()
		{
			if (
				(GainsProxy._GetInstallationDate62874326) == null)
			{
				GainsProxy._GetInstallationDate62874326 = base.GetMethodInfo(
					typeof(IGains),
					"GetInstallationDate",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				GainsProxy._GetInstallationDate62874326);
			try
			{
				// DateTime is a value type, so the caller gets the callee's value directly.
				return this.CalleeContract.GetInstallationDate();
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
				(GainsProxy._OnUserAction55987251) == null)
			{
				GainsProxy._OnUserAction55987251 = base.GetMethodInfo(
					typeof(IGains),
					"OnUserAction",
					new Type[] { typeof(ActionInfo) });
			}

			// Same wrapping as the IGains members, keyed on the OnUserAction MethodInfo.
			object scope = base.BeforeMethod(
				GainsProxy._OnUserAction55987251);
			try
			{
				((IContract)this.CalleeContract).OnUserAction(
					actionInfo);
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
		public PluginStateInfo GetPluginState()
		{
			if (
				(GainsProxy._GetPluginState9129730) == null)
			{
				GainsProxy._GetPluginState9129730 = base.GetMethodInfo(
					typeof(IGains),
					"GetPluginState",
					new Type[] {});
			}

			object scope = base.BeforeMethod(
				GainsProxy._GetPluginState9129730);
			try
			{
				// The cast to IContract selects that interface's GetPluginState for the call.
				return ((IContract)this.CalleeContract).GetPluginState();
			}
			finally
			{
				base.AfterMethod(scope);
			}
		}
	}
}
