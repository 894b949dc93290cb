namespace NGA.Manager.Interfaces
{
    /// <summary>Which systray plugin kind shows a custom operation, or which kind a removal ends.</summary>
    public enum NotificationType
    {
        CustomNotification,
        Popup
    }

    /// <summary>The request that made an operation, and so which payload it carries.</summary>
    public enum NotificationSourceType
    {
        NewNotification,
        NewNotificationWithButtons,
        NewProgressBarNotification,
        NewProgressBarNotificationWithButtons,
        UpdateProgressBarNotification,
        NewNotificationFromMetaData,
        UpdateFromMetaData,
        CustomNotification,
        CustomPopup,
        Remove
    }

    /// <summary>What an operation does to its notification. New and NewOperation are one value.</summary>
    public enum NotificationOperationType
    {
        New,
        NewOperation = New,
        UpdateOperation,
        RemoveOperation
    }

    /// <summary>
    /// The latest answer of a user's systray about a notification. ActivatedHistory and
    /// UserActivated are one value.
    /// </summary>
    public enum LatestResponseType
    {
        NewAcknowledged,
        UpdateAcknowledged,
        RemoveAcknowledged,
        ActivatedHistory,
        UserActivated = ActivatedHistory
    }

    /// <summary>How the systray carried out an operation.</summary>
    public enum ResultType
    {
        Succeeded,
        Failed
    }

    public enum ProtocolVersion
    {
        Unknown,
        Version1
    }

    public static class LatestResponseTypeExtensions
    {
        /// <summary>
        /// A notification's answers follow its operations: any answer may come first (null); the
        /// acknowledgements then go New, Update (again for each update), Remove; an activation may
        /// follow New or Update. After a Remove or an activation nothing more is sent, so nothing
        /// may follow.
        /// </summary>
        public static bool IsValidateTransition(this LatestResponseType? current, LatestResponseType next)
        {
            switch (current)
            {
                case null:
                    return true;
                case LatestResponseType.NewAcknowledged:
                case LatestResponseType.UpdateAcknowledged:
                    return next != LatestResponseType.NewAcknowledged;
                default:
                    return false;
            }
        }
    }
}
