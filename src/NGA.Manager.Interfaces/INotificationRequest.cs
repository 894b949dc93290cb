using System;
using System.Threading;
using System.Threading.Tasks;

namespace NGA.Manager.Interfaces
{
    /// <summary>
    /// Sends notifications to the systray of one user (sid) or of every user (ForAllSids). pluginId
    /// names the sender: the user's answers go to its <see cref="INotificationResponse"/>. New
    /// requests return the notification's id, which updates and removals name.
    /// </summary>
    public interface INotificationRequest
    {
        Task<Guid> NewNotificationForAllSidsAsync(Guid pluginId, LocaleBodyParameters localeBodyParameters, NotificationDuration notificationDuration, CancellationToken cancellationToken);
        Task<Guid> NewNotificationAsync(Guid pluginId, LocaleBodyParameters localeBodyParameters, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);
        Task<Guid> NewNotificationWithButtonsForAllSidsAsync(Guid pluginId, LocaleNewNotificationWithButtonsParameters localeNewNotificationWithButtonsParameters, NotificationDuration notificationDuration, CancellationToken cancellationToken);
        Task<Guid> NewNotificationWithButtonsAsync(Guid pluginId, LocaleNewNotificationWithButtonsParameters localeNewNotificationWithButtonsParameters, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);
        Task<Guid> NewProgressBarNotificationForAllSidsAsync(Guid pluginId, LocaleNewProgressBarParameters localeNewProgressBarParameters, NotificationDuration notificationDuration, CancellationToken cancellationToken);
        Task<Guid> NewProgressBarNotificationAsync(Guid pluginId, LocaleNewProgressBarParameters localeNewProgressBarParameters, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);
        Task<Guid> NewProgressBarNotificationWithButtonsForAllSidsAsync(Guid pluginId, LocaleNewProgressBarWithButtonsParameters localeNewProgressBarWithButtonsParameters, NotificationDuration notificationDuration, CancellationToken cancellationToken);
        Task<Guid> NewProgressBarNotificationWithButtonsAsync(Guid pluginId, LocaleNewProgressBarWithButtonsParameters localeNewProgressBarWithButtonsParameters, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);
        Task UpdateProgressBarNotificationForAllSidsAsync(Guid pluginId, Guid notificationId, LocaleUpdateProgressBarParameters localeUpdateProgressBarParameters, CancellationToken cancellationToken);
        Task UpdateProgressBarNotificationAsync(Guid pluginId, Guid notificationId, LocaleUpdateProgressBarParameters localeUpdateProgressBarParameters, string sid, CancellationToken cancellationToken);
        Task<Guid> NewNotificationFromMetaDataForAllSidsAsync(Guid pluginId, LocaleNewNotificationFromMetaData localeNewNotificationFromMetaData, NotificationDuration notificationDuration, CancellationToken cancellationToken);
        Task<Guid> NewNotificationFromMetaDataAsync(Guid pluginId, LocaleNewNotificationFromMetaData localeNewNotificationFromMetaData, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);
        Task UpdateNotificationFromMetaDataForAllSidsAsync(Guid pluginId, Guid notificationId, LocaleUpdateNotificationFromMetaData localeUpdateNotificationFromMetaData, CancellationToken cancellationToken);
        Task UpdateNotificationFromMetaDataAsync(Guid pluginId, Guid notificationId, LocaleUpdateNotificationFromMetaData localeUpdateNotificationFromMetaData, string sid, CancellationToken cancellationToken);
        Task<Guid> NewCustomNotificationForAllSidsAsync(Guid pluginId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, CancellationToken cancellationToken);
        Task<Guid> NewCustomNotificationAsync(Guid pluginId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);
        Task UpdateCustomNotificationForAllSidsAsync(Guid pluginId, Guid notificationId, Guid sysTrayPluginId, string customNotification, CancellationToken cancellationToken);
        Task UpdateCustomNotificationAsync(Guid pluginId, Guid notificationId, Guid sysTrayPluginId, string customNotification, string sid, CancellationToken cancellationToken);
        Task RemoveNotificationForAllSidsAsync(Guid pluginId, Guid notificationId, CancellationToken cancellationToken);
        Task RemoveNotificationAsync(Guid pluginId, Guid notificationId, string sid, CancellationToken cancellationToken);
        Task<Guid> NewCustomPopupForAllSidsAsync(Guid pluginId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, CancellationToken cancellationToken);
        Task<Guid> NewCustomPopupAsync(Guid pluginId, Guid sysTrayPluginId, string customNotification, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken);
        Task UpdateCustomPopupForAllSidsAsync(Guid pluginId, Guid notificationId, Guid sysTrayPluginId, string customNotification, CancellationToken cancellationToken);
        Task UpdateCustomPopupAsync(Guid pluginId, Guid notificationId, Guid sysTrayPluginId, string customNotification, string sid, CancellationToken cancellationToken);
        Task RemoveCustomPopupForAllSidsAsync(Guid pluginId, Guid notificationId, CancellationToken cancellationToken);
        Task RemoveCustomPopupAsync(Guid pluginId, Guid notificationId, string sid, CancellationToken cancellationToken);
    }
}
