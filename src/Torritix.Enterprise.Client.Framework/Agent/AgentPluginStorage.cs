/*
 * Implements IPluginStorage by forwarding every call to the wrapped agent and casting between
 * IAgentPlugin and IContract. LoadPlugins is the one method with its own logic: it turns each
 * source into a directory entry on a builder, builds the source list, and hands that list to the
 * agent to load. The lookup, start, activation, event-registration and manager/scheduler getter
 * and setter methods each pass straight through to the agent or to its plugin manager.
 */
using Torritix.Enterprise.Client.Framework.Agent.ObjectExtension;
using System.Linq;

namespace Torritix.Enterprise.Client.Framework.Agent
{
public sealed class AgentPluginStorage : IPluginStorage
{
private readonly Torritix.Client.Framework.Interfaces.IAgent _Agent;
public AgentPluginStorage(Torritix.Client.Framework.Interfaces.IAgent agent)
{
_Agent = agent;
}
/// <summary>
/// Only DirectoryPluginSource entries are accepted. Any other type throws
/// ArgumentOutOfRangeException inside the loop, which is before the agent is called, so nothing
/// from that list gets loaded.
/// </summary>
public System.Collections.Generic.List<Contract.IContract> LoadPlugins(System.Collections.Generic.IEnumerable<Torritix.Enterprise.Client.Framework.PluginSource> sourceList)
{
// The builder is given a null log.
var builder = new Torritix.Client.Framework.Common.PluginSource.PluginSourcesBuilder<Torritix.Client.Framework.Interfaces.IAgentPlugin>((Torritix.Client.Framework.Common.ILog)null);
foreach (Torritix.Enterprise.Client.Framework.PluginSource item in sourceList)
{
var directorySource = item as DirectoryPluginSource;
if (directorySource == null)
{
throw new System.ArgumentOutOfRangeException("item", "Unexpected plugin source type");
}
builder.AddDirectory(directorySource.Directory, directorySource.Wildcards, directorySource.ExternalInterfaceType);
}
var sources = Enumerable.AsEnumerable<Torritix.Client.Framework.Common.IPluginSource>(builder.Build());
// The agent's result is treated as a non-generic sequence and each element is cast to IContract.
// An element that does not implement IContract throws InvalidCastException when ToList runs.
return ((System.Collections.IEnumerable)_Agent.LoadPlugins<Torritix.Client.Framework.Interfaces.IAgentPlugin>(sources)).Cast<Contract.IContract>().ToList();
}
public bool StartPlugin(Contract.IContract agentPlugin)
{
// The cast throws InvalidCastException if the contract object is not an IAgentPlugin.
return _Agent.StartPlugin((Torritix.Client.Framework.Interfaces.IAgentPlugin)agentPlugin);
}
public Contract.IContract FindPluginByType(System.Type type)
{
return (Contract.IContract)_Agent.FindPluginByType(type);
}
public System.Collections.Generic.IEnumerable<Contract.IContract> FindPluginsByType(System.Type type)
{
return ((System.Collections.IEnumerable)_Agent.FindPluginsByType(type)).Cast<Contract.IContract>();
}
public Contract.IContract FindPluginByType(System.Type type, bool throwException)
{
return (Contract.IContract)_Agent.FindPluginByType(type, throwException);
}
public Contract.IContract FindPluginByContractName(string contractName, bool throwException)
{
return (Contract.IContract)_Agent.FindPluginByContractName(contractName, throwException);
}
public void RegisterForEvent(string eventName, Torritix.Client.Framework.Common.EventManagerHandler handler)
{
_Agent.RegisterForEvent(eventName, handler);
}
/// <summary>
/// The plugin manager is fetched from the agent on every call, so a manager replaced through
/// SetPluginManager takes effect on the next activation.
/// </summary>
public bool TryActivatePlugin(System.Type contractType, out Torritix.Enterprise.Client.Framework.IManagedPlugin managedPlugin)
{
return _Agent.GetPluginManager().TryActivatePlugin(contractType, out managedPlugin);
}
public Torritix.Enterprise.Client.Framework.IManagedPlugin ActivatePlugin(System.Type contractType)
{
return _Agent.GetPluginManager().ActivatePlugin(contractType);
}
public Torritix.Enterprise.Client.Framework.IPluginManager GetPluginManager()
{
return _Agent.GetPluginManager();
}
public Torritix.Enterprise.Client.Framework.Notification.IEventManager GetEventManager()
{
return _Agent.GetEventManager();
}
public Torritix.Obviria.Scheduler.IScheduler GetScheduler()
{
return _Agent.GetScheduler();
}
public void SetPluginManager(Torritix.Enterprise.Client.Framework.IPluginManager pluginManager)
{
_Agent.SetPluginManager(pluginManager);
}
public void SetEventManager(Torritix.Enterprise.Client.Framework.Notification.IEventManager eventManager)
{
_Agent.SetEventManager(eventManager);
}
public void SetScheduler(Torritix.Obviria.Scheduler.IScheduler scheduler)
{
_Agent.SetScheduler(scheduler);
}
}
}
