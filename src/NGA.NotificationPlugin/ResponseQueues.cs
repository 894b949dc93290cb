/*
 * Pairs a queue of user actions with a queue of operation results; both are created with the
 * object and cannot be replaced.
 */
using NGA.Manager.Interfaces;
using System.Collections.Generic;

namespace NGA.NotificationPlugin
{
    internal class ResponseQueues
    {
        public Queue<UserAction> UserActions { get; } = new Queue<UserAction>();

        public Queue<OperationResult> OperationResults { get; } = new Queue<OperationResult>();
    }
}
