/*
 * Manages OperationQueue instances keyed by sid: create, remove, test and fetch them by sid, add
 * an operation to one sid's queue or to all, and read UserCount.
 */
using NGA.Manager.Interfaces;

namespace NGA.NotificationPlugin
{
    internal interface IOperationQueueBySid
    {
        void RemoveOperationQueue(string sid);
        void AddToAllOperationQueues(INotificationOperation notificationOperation);
        bool AddToOperationQueueBySid(string sid, INotificationOperation notificationOperation);
        OperationQueue GetOperationQueue(string sid);
        bool Contains(string sid);
        int UserCount { get; }

        void AddNewOperationQueue(string sid);
    }
}
