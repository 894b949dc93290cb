/*
 * Decides which plugins receive an event and calls their notification handler. A plugin is
 * registered in one of two modes. In exclusion mode it receives every event except a listed set,
 * where an empty set means all events. In inclusion mode it receives only listed events, which are
 * indexed by event id, with a reverse map kept so the entries can be undone. Every register call
 * first clears the plugin's previous registration, so each plugin sits in only one mode. All map
 * access is under a single lock, and handlers are invoked after that lock is released.
 */
using System.Linq;

namespace Torritix.Enterprise.Client.Framework.Notification
{
public sealed class EventManager : IEventManager
{
/// <summary>
/// Maps a handler to the event ids it does not want. An empty set means it receives every event.
/// </summary>
private readonly System.Collections.Generic.Dictionary<Contract.Notification.IPluginNotificationHandler, System.Collections.Generic.HashSet<System.Guid>> _ExclusionNotifyMap;
/// <summary>
/// Maps an event id to the handlers registered to receive it. An id is removed once its set becomes
/// empty.
/// </summary>
private readonly System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.HashSet<Contract.Notification.IPluginNotificationHandler>> _InclusionNotifyMap;
/// <summary>
/// Reverse index of the inclusion registrations. DoUnregister uses it to find every event id entry
/// it must clean up.
/// </summary>
private readonly System.Collections.Generic.Dictionary<Contract.Notification.IPluginNotificationHandler, System.Collections.Generic.HashSet<System.Guid>> _PluginToGuidSetMap;
private readonly object _RootSync = new object();
public EventManager()
{
_ExclusionNotifyMap = new System.Collections.Generic.Dictionary<Contract.Notification.IPluginNotificationHandler, System.Collections.Generic.HashSet<System.Guid>>();
_InclusionNotifyMap = new System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.HashSet<Contract.Notification.IPluginNotificationHandler>>();
_PluginToGuidSetMap = new System.Collections.Generic.Dictionary<Contract.Notification.IPluginNotificationHandler, System.Collections.Generic.HashSet<System.Guid>>();
}
public void RegisterAlways<T>(T plugin)
where T : Contract.IContract, Contract.Notification.IPluginNotificationHandler
{
lock (_RootSync)
{
DoUnregister(plugin);
// An empty exclusion set passes the check in both Notify and NotifyAll for any event id.
_ExclusionNotifyMap.Add(plugin, new System.Collections.Generic.HashSet<System.Guid>());
}
}
public void RegisterExcluding<T>(T plugin, params System.Guid[] eventIdArray)
where T : Contract.IContract, Contract.Notification.IPluginNotificationHandler
{
RegisterExcluding(plugin, (System.Collections.Generic.IEnumerable<System.Guid>)eventIdArray);
}
public void RegisterExcluding<T>(T plugin, System.Collections.Generic.IEnumerable<System.Guid> eventIdList)
where T : Contract.IContract, Contract.Notification.IPluginNotificationHandler
{
lock (_RootSync)
{
DoUnregister(plugin);
// Duplicate ids in the list collapse into a single entry in the set.
_ExclusionNotifyMap.Add(plugin, new System.Collections.Generic.HashSet<System.Guid>(eventIdList));
}
}
public void RegisterIncluding<T>(T plugin, params System.Guid[] eventIdArray)
where T : Contract.IContract, Contract.Notification.IPluginNotificationHandler
{
RegisterIncluding(plugin, (System.Collections.Generic.IEnumerable<System.Guid>)eventIdArray);
}
public void RegisterIncluding<T>(T plugin, System.Collections.Generic.IEnumerable<System.Guid> eventIdList)
where T : Contract.IContract, Contract.Notification.IPluginNotificationHandler
{
lock (_RootSync)
{
DoUnregister(plugin);
// Ids are deduplicated first, so the throw below fires only when the two inclusion maps already
// disagree about this plugin.
var eventIdSet = new System.Collections.Generic.HashSet<System.Guid>(eventIdList);
_PluginToGuidSetMap.Add(plugin, eventIdSet);
foreach (System.Guid eventId in eventIdSet)
{
System.Collections.Generic.HashSet<Contract.Notification.IPluginNotificationHandler> handlerSet;
if (_InclusionNotifyMap.TryGetValue(eventId, out handlerSet))
{
if (!handlerSet.Add(plugin))
{
throw new System.InvalidOperationException("Suspected data integrity issue when adding an event id for a plugin which was added before");
}
}
else
{
_InclusionNotifyMap.Add(eventId, new System.Collections.Generic.HashSet<Contract.Notification.IPluginNotificationHandler> { plugin });
}
}
}
}
public void Unregister<T>(T plugin)
where T : Contract.IContract, Contract.Notification.IPluginNotificationHandler
{
lock (_RootSync)
{
DoUnregister(plugin);
}
}
/// <summary>
/// A registered plugin is notified if the inclusion index lists it for this event, or if its
/// exclusion set lacks the event. For example, with exclusion set {A}, event A is skipped and event
/// B is delivered. An unregistered plugin gets nothing. A plugin that does not implement
/// IPluginNotificationHandler throws ArgumentException.
/// </summary>
public void Notify<T>(T plugin, System.Guid eventId, string source, string eventType, System.Collections.Generic.IReadOnlyList<Torritix.Enterprise.Client.Framework.Contract.Notification.NotificationArgument> args)
where T : Contract.IContract
{
var handler = plugin as Contract.Notification.IPluginNotificationHandler;
if (handler == null)
{
throw new System.ArgumentException("Contract \"" + typeof(T).Name + "\" implementer should also implement IPluginNotificationHandler");
}
bool shouldNotify;
lock (_RootSync)
{
System.Collections.Generic.HashSet<Contract.Notification.IPluginNotificationHandler> handlerSet;
System.Collections.Generic.HashSet<System.Guid> excludedIds;
shouldNotify = (_InclusionNotifyMap.TryGetValue(eventId, out handlerSet) && handlerSet.Contains(handler))
|| (_ExclusionNotifyMap.TryGetValue(handler, out excludedIds) && !excludedIds.Contains(eventId));
}
if (shouldNotify)
{
handler.OnNotification(eventId, source, eventType, args);
}
}
/// <summary>
/// Each plugin goes through Notify separately. An exception from one plugin, either the type check
/// or its handler, stops the plugins after it.
/// </summary>
public void NotifyGroup<T>(System.Collections.Generic.IEnumerable<T> pluginList, System.Guid eventId, string source, string eventType, System.Collections.Generic.IReadOnlyList<Torritix.Enterprise.Client.Framework.Contract.Notification.NotificationArgument> args)
where T : Contract.IContract
{
foreach (T plugin in pluginList)
{
Notify(plugin, eventId, source, eventType, args);
}
}
/// <summary>
/// Recipients are copied to a list under the lock, then called outside it, so registration changes
/// made during callbacks do not affect this round. Because registration keeps each plugin in only
/// one map, each handler is called at most once.
/// </summary>
public void NotifyAll(System.Guid eventId, string source, string eventType, System.Collections.Generic.IReadOnlyList<Torritix.Enterprise.Client.Framework.Contract.Notification.NotificationArgument> args)
{
System.Collections.Generic.List<Contract.Notification.IPluginNotificationHandler> handlers;
lock (_RootSync)
{
System.Collections.Generic.HashSet<Contract.Notification.IPluginNotificationHandler> handlerSet;
System.Collections.Generic.IEnumerable<Contract.Notification.IPluginNotificationHandler> included;
if (_InclusionNotifyMap.TryGetValue(eventId, out handlerSet))
{
included = handlerSet;
}
else
{
included = Enumerable.Empty<Contract.Notification.IPluginNotificationHandler>();
}
handlers = included
.Concat(_ExclusionNotifyMap.Where(item => !item.Value.Contains(eventId)).Select(item => item.Key))
.ToList();
}
foreach (var handler in handlers)
{
handler.OnNotification(eventId, source, eventType, args);
}
}
/// <summary>
/// Callers hold _RootSync. If the exclusion removal succeeds, the plugin had no inclusion entries,
/// so that cleanup is skipped. Otherwise the plugin is removed from each listed id's set, emptied
/// ids are dropped, and then its reverse entry is dropped. Unknown plugins are a no-op.
/// </summary>
private void DoUnregister<T>(T plugin)
where T : Contract.IContract, Contract.Notification.IPluginNotificationHandler
{
System.Collections.Generic.HashSet<System.Guid> eventIdSet;
if (!_ExclusionNotifyMap.Remove(plugin) && _PluginToGuidSetMap.TryGetValue(plugin, out eventIdSet))
{
foreach (System.Guid eventId in eventIdSet)
{
System.Collections.Generic.HashSet<Contract.Notification.IPluginNotificationHandler> handlerSet;
if (_InclusionNotifyMap.TryGetValue(eventId, out handlerSet) && handlerSet.Remove(plugin) && handlerSet.Count == 0)
{
_InclusionNotifyMap.Remove(eventId);
}
}
_PluginToGuidSetMap.Remove(plugin);
}
}
}
}
