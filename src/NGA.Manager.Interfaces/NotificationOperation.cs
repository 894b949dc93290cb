using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NGA.Manager.Interfaces
{
    /// <summary>
    /// One step of a notification's life (new, update, remove) as the systray receives it.
    /// </summary>
    public interface INotificationOperation
    {
        NotificationParameters NotificationParameters { get; }

        /// <summary>Set on new operations only.</summary>
        NotificationDuration NotificationDuration { get; }

        NotificationSourceType NotificationSourceType { get; }
        NotificationOperationType NotificationOperationType { get; }
        DateTime CreateDateTime { get; }
    }

    /// <summary>
    /// A notification operation with its payload: each kind sets its own payload property and
    /// leaves the others null. Custom notifications and popups are rendered by the systray plugin
    /// <see cref="SysTrayPluginId"/> from <see cref="CustomNotification"/>.
    /// </summary>
    public class NotificationOperation : INotificationOperation
    {
        [JsonProperty]
        public NotificationParameters NotificationParameters { get; protected set; }

        [JsonProperty]
        public NotificationDuration NotificationDuration { get; protected set; }

        [JsonProperty]
        public NotificationSourceType NotificationSourceType { get; protected set; }

        [JsonProperty]
        public NotificationOperationType NotificationOperationType { get; protected set; }

        [JsonProperty]
        public DateTime CreateDateTime { get; protected set; }

        [JsonProperty]
        public BodyParameters BodyParameters { get; protected set; }

        [JsonProperty]
        public NewNotificationWithButtonsParameters NewNotificationWithButtonsParameters { get; protected set; }

        [JsonProperty]
        public NewProgressBarParameters NewProgressBarParameters { get; protected set; }

        [JsonProperty]
        public NewProgressBarWithButtonsParameters NewProgressBarWithButtonsParameters { get; protected set; }

        [JsonProperty]
        public UpdateProgressBarParameters UpdateProgressBarParameters { get; protected set; }

        [JsonProperty]
        public string XmlPayload { get; protected set; }

        [JsonProperty]
        public Dictionary<string, string> BindValues { get; protected set; }

        [JsonProperty]
        public NotificationType? NotificationType { get; protected set; }

        [JsonProperty]
        public Guid SysTrayPluginId { get; protected set; }

        [JsonProperty]
        public string CustomNotification { get; protected set; }

        /// <summary>For Json.NET.</summary>
        [JsonConstructor]
        protected NotificationOperation()
        {
        }

        public NotificationOperation(NotificationParameters notificationParameters, BodyParameters bodyParameters,
            NotificationDuration notificationDuration, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.NewOperation, NotificationSourceType.NewNotification, notificationDuration, createDateTime)
        {
            BodyParameters = bodyParameters;
        }

        public NotificationOperation(NotificationParameters notificationParameters, NewNotificationWithButtonsParameters parameters,
            NotificationDuration notificationDuration, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.NewOperation, NotificationSourceType.NewNotificationWithButtons, notificationDuration, createDateTime)
        {
            NewNotificationWithButtonsParameters = parameters;
        }

        public NotificationOperation(NotificationParameters notificationParameters, NewProgressBarParameters parameters,
            NotificationDuration notificationDuration, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.NewOperation, NotificationSourceType.NewProgressBarNotification, notificationDuration, createDateTime)
        {
            NewProgressBarParameters = parameters;
        }

        public NotificationOperation(NotificationParameters notificationParameters, NewProgressBarWithButtonsParameters parameters,
            NotificationDuration notificationDuration, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.NewOperation, NotificationSourceType.NewProgressBarNotificationWithButtons, notificationDuration, createDateTime)
        {
            NewProgressBarWithButtonsParameters = parameters;
        }

        public NotificationOperation(NotificationParameters notificationParameters, UpdateProgressBarParameters parameters,
            DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.UpdateOperation, NotificationSourceType.UpdateProgressBarNotification, null, createDateTime)
        {
            UpdateProgressBarParameters = parameters;
        }

        public NotificationOperation(NotificationParameters notificationParameters, string xmlPayload,
            NotificationDuration notificationDuration, Dictionary<string, string> bindValues, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.NewOperation, NotificationSourceType.NewNotificationFromMetaData, notificationDuration, createDateTime)
        {
            XmlPayload = xmlPayload;
            BindValues = bindValues;
        }

        public NotificationOperation(NotificationParameters notificationParameters, Dictionary<string, string> bindValues,
            DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.UpdateOperation, NotificationSourceType.UpdateFromMetaData, null, createDateTime)
        {
            BindValues = bindValues;
        }

        /// <summary>A new custom notification or popup.</summary>
        public NotificationOperation(NotificationParameters notificationParameters, Guid sysTrayPluginId, string customNotification,
            NotificationDuration notificationDuration, NotificationType notificationType)
            : this(notificationParameters, NotificationOperationType.NewOperation, SourceOf(notificationType), notificationDuration, null)
        {
            SetCustom(sysTrayPluginId, customNotification, notificationType);
        }

        /// <summary>An update of a custom notification or popup.</summary>
        public NotificationOperation(NotificationParameters notificationParameters, Guid sysTrayPluginId, string customNotification,
            NotificationType notificationType)
            : this(notificationParameters, NotificationOperationType.UpdateOperation, SourceOf(notificationType), null, null)
        {
            SetCustom(sysTrayPluginId, customNotification, notificationType);
        }

        /// <summary>The removal of a notification (toast or custom) or of a popup.</summary>
        public NotificationOperation(NotificationParameters notificationParameters, NotificationType notificationType)
            : this(notificationParameters, NotificationOperationType.RemoveOperation, NotificationSourceType.Remove, null, null)
        {
            NotificationType = notificationType;
        }

        private NotificationOperation(NotificationParameters notificationParameters, NotificationOperationType operationType,
            NotificationSourceType sourceType, NotificationDuration notificationDuration, DateTime? createDateTime)
        {
            NotificationParameters = notificationParameters;
            NotificationOperationType = operationType;
            NotificationSourceType = sourceType;
            NotificationDuration = notificationDuration;
            CreateDateTime = createDateTime ?? DateTime.Now;
        }

        private static NotificationSourceType SourceOf(NotificationType notificationType) =>
            notificationType == Interfaces.NotificationType.Popup ? NotificationSourceType.CustomPopup : NotificationSourceType.CustomNotification;

        private void SetCustom(Guid sysTrayPluginId, string customNotification, NotificationType notificationType)
        {
            SysTrayPluginId = sysTrayPluginId;
            CustomNotification = customNotification;
            NotificationType = notificationType;
        }
    }

    public static class NotificationOperationExtensions
    {
        /// <summary>A new operation whose cache duration has passed.</summary>
        public static bool IsExpiredNewOperation(this INotificationOperation operation) =>
            operation.NotificationOperationType == NotificationOperationType.NewOperation
            && operation.NotificationDuration != null
            && DateTimeOffset.Now > operation.NotificationDuration.CacheDuration;
    }
}
