/*
 * Holds the event ids for an including notify mode. Every constructor stores a sequence exactly as
 * given.
 */
namespace Torritix.Enterprise.Client.Framework.Notification
{
public sealed class NotifyIncluding : NotifyingMode
{
public System.Collections.Generic.IEnumerable<System.Guid> EventIdList {get;}
public NotifyIncluding(params System.Guid[] eventIdArray) : this((System.Collections.Generic.IEnumerable<System.Guid>)eventIdArray) {}
public NotifyIncluding(System.Collections.Generic.IEnumerable<System.Guid> eventIdList)
{
EventIdList = eventIdList;
}
/// <summary>
/// A single Guid argument binds to this overload, which wraps the id in a one-element sequence.
/// </summary>
public NotifyIncluding(System.Guid eventId)
{
EventIdList = System.Linq.Enumerable.Repeat(eventId, 1);
}
}
}
