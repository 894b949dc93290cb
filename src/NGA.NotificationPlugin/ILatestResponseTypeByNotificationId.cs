/*
 * Maps notification ids to a latest response type; the lookup is nullable, and RestoreFromStorage
 * accepts one per-sid inner dictionary of the kind ILastestResponseTypeStorage.GetAllAsync
 * returns.
 */
using NGA.Manager.Interfaces;
using System;
using System.Collections.Generic;

namespace NGA.NotificationPlugin
{
    internal interface ILatestResponseTypeByNotificationId
    {
        bool AddOrUpdate(Guid notificationId, LatestResponseType latestResponseType);
        void Remove(Guid notificationId);
        LatestResponseType? GetLatestResponseType(Guid notificationId);
        void RestoreFromStorage(Dictionary<Guid, LatestResponseType> dictionary);
    }
}
