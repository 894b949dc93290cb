/*
 * Carries the three operations of a notification history as plain data; the constructor checks
 * nothing, and the rules are enforced when OperationHistory is built from it.
 */
using NGA.Manager.Interfaces;

namespace NGA.NotificationPlugin
{
    internal class OperationHistoryState
    {
        public INotificationOperation NewOperation { get; }
        public INotificationOperation UpdateOperation { get; }
        public INotificationOperation RemoveOperation { get; }

        public OperationHistoryState(
            INotificationOperation newOperation,
            INotificationOperation updateOperation = null,
            INotificationOperation removeOperation = null)
        {
            NewOperation = newOperation;
            UpdateOperation = updateOperation;
            RemoveOperation = removeOperation;
        }
    }
}
