/*
 * Carries the old and new PluginStateInfo of a plugin state change; PluginManager's state waits
 * read ValueTo. The obsolete constructor wraps bare PluginState values in PluginStateInfo objects.
 */
using System;
using Torritix.Enterprise.Client.Framework.Contract.Common;

namespace Torritix.Enterprise.Client.Framework.Agent
{
	public class PluginStateChangedEventArgs : EventArgs
	{
		public PluginStateInfo ValueFrom { get; }
		public PluginStateInfo ValueTo { get; }

		[Obsolete("This constructor will be removed soon. Please use the other one taking PluginStateInfo values.")]
		public PluginStateChangedEventArgs(PluginState valueFrom, PluginState valueTo) :
			this(new PluginStateInfo(valueFrom), new PluginStateInfo(valueTo))
		{
		}

		public PluginStateChangedEventArgs(PluginStateInfo valueFrom, PluginStateInfo valueTo)
		{
			ValueFrom = valueFrom;
			ValueTo = valueTo;
		}
	}
}
