/*
 * Queue of notification operations: Add puts one in, GetNext returns the next.
 */
using NGA.Manager.Interfaces;

namespace NGA.NotificationPlugin
{
    internal interface IOperationQueue
    {
        void Add(INotificationOperation notificationOperation);
        INotificationOperation GetNext();
    }
}
