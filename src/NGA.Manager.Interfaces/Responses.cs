using System;
using System.Collections.Generic;

namespace NGA.Manager.Interfaces
{
    /// <summary>
    /// A user's click on a notification or one of its buttons, as the systray reports it; Guid
    /// identifies the report.
    /// </summary>
    public class UserAction
    {
        public Guid Guid { get; set; } = Guid.NewGuid();
        public Guid PluginId { get; set; }
        public Guid NotificationId { get; set; }
        public string Sid { get; set; }

        /// <summary>The arguments and data of the button clicked.</summary>
        public Dictionary<string, string> ActivationData { get; set; }
    }

    public interface IOperationResult
    {
        Guid Guid { get; }
        Guid PluginId { get; }
        Guid NotificationId { get; }
        string Sid { get; }
        NotificationOperationType NotificationOperationType { get; }
        ResultType ResultType { get; }
    }

    /// <summary>
    /// The systray's acknowledgement of an operation it received; Guid identifies the report.
    /// </summary>
    public class OperationResult : IOperationResult
    {
        public Guid Guid { get; set; } = Guid.NewGuid();
        public Guid PluginId { get; set; }
        public Guid NotificationId { get; set; }
        public string Sid { get; set; }
        public NotificationOperationType NotificationOperationType { get; set; }
        public ResultType ResultType { get; set; }
    }

    /// <summary>Stored user preference {BBCD730C-10AC-4B40-8365-72AC9BE5155D}.</summary>
    public class NotificationPreference
    {
        public bool ReceiveNotifications { get; set; }
    }

    /// <summary>Stored user preference {E458696A-…}.</summary>
    public class TelemetryPreference
    {
        public bool CustomerExperienceImprovement { get; set; }
    }

    /// <summary>Stored system preference {82C4B570-…}.</summary>
    public class TelemetryConsentPreference
    {
        public bool ConsentConfirmed { get; set; }
    }
}
