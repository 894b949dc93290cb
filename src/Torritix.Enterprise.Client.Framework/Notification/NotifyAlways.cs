/*
 * A NotifyingMode subclass with no data; its type alone is the signal.
 */
namespace Torritix.Enterprise.Client.Framework.Notification
{
public sealed class NotifyAlways : NotifyingMode
{
}
}
