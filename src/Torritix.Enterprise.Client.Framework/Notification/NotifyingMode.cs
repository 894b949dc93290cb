/*
 * Base for the notify-mode types. Its protected constructor means only derived classes create
 * instances.
 */
namespace Torritix.Enterprise.Client.Framework.Notification
{
public class NotifyingMode
{
protected NotifyingMode() {}
}
}
