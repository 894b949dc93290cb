/*
 * Maps the operation type of a result to the acknowledged response it represents (new, update or
 * remove). Any other type throws ArgumentException, so UserActivated never comes from this
 * mapping.
 */
using NGA.Manager.Interfaces;
using System;

namespace NGA.NotificationPlugin
{
    internal static class OperationResultExtension
    {
        public static LatestResponseType GetLatestResponseType(this IOperationResult operationResult)
        {
            var latestResponseType = operationResult.NotificationOperationType switch
            {
                NotificationOperationType.NewOperation => LatestResponseType.NewAcknowledged,
                NotificationOperationType.UpdateOperation => LatestResponseType.UpdateAcknowledged,
                NotificationOperationType.RemoveOperation => LatestResponseType.RemoveAcknowledged,
                _ => throw new ArgumentException("Unknown NotificationOperationType"),
            };
            return latestResponseType;
        }
    }
}
