/*
 * Tracks the new, update and remove operations of a single notification and decides which of them
 * a given user session still has to receive. It can be rebuilt from a persisted
 * OperationHistoryState, which is checked for operation types and a shared NotificationId, or it
 * can start from a new operation alone and grow through AddOperation. Only the latest update is
 * kept, and at most one remove. GetUnsentOperations takes the last acknowledged response for a SID
 * and picks the operations to send next; an operation applies to a session when its Sid is null or
 * equals that session's SID. ToOperationHistoryState returns the three operations for storage.
 */
using NGA.Manager.Interfaces;
using System;
using System.Collections.Generic;

namespace NGA.NotificationPlugin
{
    internal class OperationHistory
    {
        private INotificationOperation NewOperation { get; }
        private INotificationOperation UpdateOperation { get; set; }
        private INotificationOperation RemoveOperation { get; set; }

        /// <summary>
        /// Throws InvalidOperationException when the new operation is missing or has the wrong
        /// type, when the update or remove operation has the wrong type, or when either names a
        /// different NotificationId than the new one.
        /// </summary>
        public OperationHistory(OperationHistoryState state)
        {
            NewOperation = state.NewOperation;
            UpdateOperation = state.UpdateOperation;
            RemoveOperation = state.RemoveOperation;

            if (NewOperation == null)
            {
                throw new InvalidOperationException("NewOperation cannot be null");
            }

            if (NewOperation.NotificationOperationType != NotificationOperationType.NewOperation)
            {
                throw new InvalidOperationException("NewOperation should be of type NewOperation");
            }

            if (UpdateOperation != null)
            {
                if (UpdateOperation.NotificationOperationType != NotificationOperationType.UpdateOperation)
                {
                    throw new InvalidOperationException("UpdateOperation should be of type UpdateOperation");
                }
            }

            if (RemoveOperation != null)
            {
                if (RemoveOperation.NotificationOperationType != NotificationOperationType.RemoveOperation)
                {
                    throw new InvalidOperationException("RemoveOperation should be of type RemoveOperation");
                }
            }

            if (UpdateOperation != null && NewOperation.NotificationParameters.NotificationId != UpdateOperation.NotificationParameters.NotificationId)
            {
                throw new InvalidOperationException("UpdateOperation should have the same NotificationId as NewOperation");
            }

            if (RemoveOperation != null && NewOperation.NotificationParameters.NotificationId != RemoveOperation.NotificationParameters.NotificationId)
            {
                throw new InvalidOperationException("RemoveOperation should have the same NotificationId as NewOperation");
            }
        }

        /// <summary>
        /// Accepts only a NewOperation; the update and remove slots start null.
        /// </summary>
        public OperationHistory(INotificationOperation notificationOperation)
        {
            if (notificationOperation.NotificationOperationType != NotificationOperationType.NewOperation)
            {
                throw new InvalidOperationException("Expecting operation of NewOperation type");
            }

            NewOperation = notificationOperation;
        }

        /// <summary>
        /// Throws for a second new operation or a second remove. A later update replaces any
        /// earlier one, and any other operation type leaves the history unchanged. The
        /// NotificationId of the added operation is not compared here.
        /// </summary>
        public void AddOperation(INotificationOperation notificationOperation)
        {
            if (notificationOperation.NotificationOperationType == NotificationOperationType.NewOperation)
            {
                throw new InvalidOperationException("NewOperation already exists for the notificationId");
            }
            else if (notificationOperation.NotificationOperationType == NotificationOperationType.UpdateOperation)
            {
                UpdateOperation = notificationOperation;
            }
            else if (notificationOperation.NotificationOperationType == NotificationOperationType.RemoveOperation)
            {
                if (RemoveOperation != null)
                {
                    throw new InvalidOperationException("RemoveOperation already exists for the notificationId");
                }

                RemoveOperation = notificationOperation;
            }
        }

        /// <summary>
        /// A null response type means the session has acknowledged nothing yet. RemoveAcknowledged
        /// and UserActivated both yield an empty list, and any unlisted enum value throws.
        /// </summary>
        public List<INotificationOperation> GetUnsentOperations(LatestResponseType? latestResponseType, string sid)
        {
            if (latestResponseType != null)
            {
                var unsentOperations = latestResponseType switch
                {
                    LatestResponseType.NewAcknowledged => GetUnsentOperationsForNewAcknowledged(sid),
                    LatestResponseType.UpdateAcknowledged => GetUnsentOperationsForUpdateAcknowledged(sid),
                    LatestResponseType.RemoveAcknowledged => GetUnsentOperationsForRemoveAcknowledged(),
                    LatestResponseType.UserActivated => GetUnsentOperationsForUserActivated(),
                    _ => throw new InvalidOperationException("Unknown LatestResponseType."),
                };
                return unsentOperations;
            }

            return GetUnsentOperationsForNull(sid);
        }

        public OperationHistoryState ToOperationHistoryState()
        {
            return new OperationHistoryState(NewOperation, UpdateOperation, RemoveOperation);
        }

        /// <summary>
        /// When an applicable remove exists, an empty list comes back, so neither the new nor the
        /// update is sent. Otherwise the new operation comes first and then the update, each only
        /// if it applies. Example: new with Sid null, update with Sid "S-1", asked for "S-2": the
        /// result is [new].
        /// </summary>
        private List<INotificationOperation> GetUnsentOperationsForNull(string sid)
        {
            var unsentOperations = new List<INotificationOperation>();

            if (RemoveOperation != null)
            {
                if (IsOperationApplicable(RemoveOperation, sid))
                {
                    return unsentOperations;
                }
            }

            if (IsOperationApplicable(NewOperation, sid))
            {
                unsentOperations.Add(NewOperation);
            }

            if (UpdateOperation != null)
            {
                if (IsOperationApplicable(UpdateOperation, sid))
                {
                    unsentOperations.Add(UpdateOperation);
                }
            }

            return unsentOperations;
        }

        /// <summary>
        /// The new operation is already acknowledged, so only one follow-up is returned: the remove
        /// when it applies, else the update when it applies. A remove aimed at another SID falls
        /// through to the update check.
        /// </summary>
        private List<INotificationOperation> GetUnsentOperationsForNewAcknowledged(string sid)
        {
            var unsentOperations = new List<INotificationOperation>();

            if (RemoveOperation != null && IsOperationApplicable(RemoveOperation, sid))
            {
                unsentOperations.Add(RemoveOperation);
            }
            else if (UpdateOperation != null)
            {
                if (IsOperationApplicable(UpdateOperation, sid))
                {
                    unsentOperations.Add(UpdateOperation);
                }
            }

            return unsentOperations;
        }

        /// <summary>
        /// Requires an update to exist and throws otherwise. An applicable remove still takes
        /// priority; failing that, the stored update is returned again when it applies.
        /// </summary>
        private List<INotificationOperation> GetUnsentOperationsForUpdateAcknowledged(string sid)
        {
            var unsentOperations = new List<INotificationOperation>();
            if (RemoveOperation != null && IsOperationApplicable(RemoveOperation, sid))
            {
                unsentOperations.Add(RemoveOperation);
            }
            else
            {
                if (UpdateOperation == null)
                {
                    throw new InvalidOperationException("UpdateNotificationOperation should not be null");
                }

                if (IsOperationApplicable(UpdateOperation, sid))
                {
                    unsentOperations.Add(UpdateOperation);
                }
            }

            return unsentOperations;
        }

        /// <summary>
        /// Nothing remains to send once a remove is acknowledged, but a missing remove throws
        /// because the history does not match the response.
        /// </summary>
        private List<INotificationOperation> GetUnsentOperationsForRemoveAcknowledged()
        {
            var unsentOperations = new List<INotificationOperation>();
            if (RemoveOperation == null)
            {
                throw new InvalidOperationException("RemoveNotificationOperation should not be null");
            }

            return unsentOperations;
        }

        private static List<INotificationOperation> GetUnsentOperationsForUserActivated()
        {
            var unsentOperations = new List<INotificationOperation>();

            return unsentOperations;
        }

        /// <summary>
        /// A null Sid targets every session; otherwise the match is ordinal and case-sensitive, so
        /// "S-1" and "s-1" differ.
        /// </summary>
        private static bool IsOperationApplicable(INotificationOperation operation, string sid)
            => operation.NotificationParameters.Sid == null || string.Equals(operation.NotificationParameters.Sid, sid);
    }
}
