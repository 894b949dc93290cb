/*
 * Holds the identifier, cache duration and creation time of one notification, and refuses empty or
 * default values at construction so that a stored detail always carries all three.
 */
using Microsoft;
using System;

namespace NGA.NotificationPlugin
{
    internal class NotificationDetail
    {
        public Guid NotificationId { get; }
        public DateTimeOffset CacheDuration { get; }
        public DateTime CreateDateTime { get; }
        public NotificationDetail(
            Guid notificationId,
            DateTimeOffset  cacheDuration,
            DateTime createDateTime)
        {
            // Each of these three checks throws before any property is set, so a failed check
            // never leaves a partly filled object; an empty Guid or a default DateTimeOffset or
            // DateTime is rejected.
            Requires.NotEmpty(notificationId, nameof(notificationId));
            Requires.NotDefault(cacheDuration, nameof(cacheDuration));
            Requires.NotDefault(createDateTime, nameof(createDateTime));
            NotificationId = notificationId;
            CacheDuration = cacheDuration;
            CreateDateTime = createDateTime;
        }
    }
}
