using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace NGA.Manager.Interfaces
{
    /// <summary>Who sent a notification, its id, and the user (SID) it is for; null: every user.</summary>
    public class NotificationParameters
    {
        public NotificationParameters(Guid pluginId, Guid notificationId, string sid)
        {
            PluginId = pluginId;
            NotificationId = notificationId;
            Sid = sid;
        }

        public Guid PluginId { get; }
        public Guid NotificationId { get; }
        public string Sid { get; }
    }

    /// <summary>
    /// When a toast leaves the action center, and until when the notification is kept to be
    /// delivered (CacheDuration, a point in time).
    /// </summary>
    public class NotificationDuration
    {
        public NotificationDuration(DateTime expirationTime, DateTime cacheDuration)
        {
            ExpirationTime = expirationTime;
            CacheDuration = cacheDuration;
        }

        public DateTimeOffset ExpirationTime { get; }
        public DateTimeOffset CacheDuration { get; }
    }

    public class BodyParameters
    {
        public BodyParameters(string heading, string subHeading)
        {
            Heading = heading;
            SubHeading = subHeading;
        }

        public string Heading { get; }
        public string SubHeading { get; }
    }

    /// <summary>
    /// A toast button: either its arguments (and data) come back in the user's activation, or it
    /// launches a protocol link.
    /// </summary>
    public class ButtonParameters
    {
        public ButtonParameters(string text, string arguments, Dictionary<string, string> activationData = null)
            : this(text, arguments, activationData, null)
        {
        }

        public ButtonParameters(string text, Uri protocolUri)
            : this(text, null, null, protocolUri)
        {
        }

        [JsonConstructor]
        private ButtonParameters(string text, string arguments, Dictionary<string, string> activationData, Uri protocolUri)
        {
            Text = text;
            Arguments = arguments;
            ActivationData = activationData;
            ProtocolUri = protocolUri;
        }

        public string Text { get; }
        public string Arguments { get; }
        public Dictionary<string, string> ActivationData { get; }
        public Uri ProtocolUri { get; }
    }

    public class NewNotificationWithButtonsParameters
    {
        public NewNotificationWithButtonsParameters(BodyParameters bodyParameters, List<ButtonParameters> buttons)
        {
            BodyParameters = bodyParameters;
            Buttons = buttons;
        }

        public BodyParameters BodyParameters { get; }
        public List<ButtonParameters> Buttons { get; }
    }

    /// <summary>A toast with a progress bar: its status text and value (0 to 1).</summary>
    public class NewProgressBarParameters
    {
        public NewProgressBarParameters(BodyParameters bodyParameters, string status, double value)
        {
            BodyParameters = bodyParameters;
            Status = status;
            Value = value;
        }

        public BodyParameters BodyParameters { get; }
        public string Status { get; }
        public double Value { get; }
    }

    public class NewProgressBarWithButtonsParameters
    {
        public NewProgressBarWithButtonsParameters(NewProgressBarParameters progressBar, List<ButtonParameters> buttons)
        {
            ProgressBar = progressBar;
            Buttons = buttons;
        }

        public NewProgressBarParameters ProgressBar { get; }
        public List<ButtonParameters> Buttons { get; }
    }

    public class UpdateProgressBarParameters
    {
        public UpdateProgressBarParameters(string status, double value)
        {
            Status = status;
            Value = value;
        }

        public string Status { get; }
        public double Value { get; }
    }

    /// <summary>
    /// A request's parameters in the default language and per culture; the systray gets those of
    /// its culture, else of the culture's parent or grandparent, else the default.
    /// </summary>
    public abstract class LocaleParameters<T>
    {
        protected LocaleParameters(T defaultParameters, Dictionary<CultureInfo, T> localizedParameters)
        {
            DefaultParameters = defaultParameters;
            LocalizedParameters = localizedParameters;
        }

        public T DefaultParameters { get; }
        public Dictionary<CultureInfo, T> LocalizedParameters { get; }
    }

    public class LocaleBodyParameters : LocaleParameters<BodyParameters>
    {
        public LocaleBodyParameters(BodyParameters defaultParameters, Dictionary<CultureInfo, BodyParameters> localizedParameters)
            : base(defaultParameters, localizedParameters)
        {
        }
    }

    public class LocaleNewNotificationWithButtonsParameters : LocaleParameters<NewNotificationWithButtonsParameters>
    {
        public LocaleNewNotificationWithButtonsParameters(NewNotificationWithButtonsParameters defaultParameters, Dictionary<CultureInfo, NewNotificationWithButtonsParameters> localizedParameters)
            : base(defaultParameters, localizedParameters)
        {
        }
    }

    public class LocaleNewProgressBarParameters : LocaleParameters<NewProgressBarParameters>
    {
        public LocaleNewProgressBarParameters(NewProgressBarParameters defaultParameters, Dictionary<CultureInfo, NewProgressBarParameters> localizedParameters)
            : base(defaultParameters, localizedParameters)
        {
        }
    }

    public class LocaleNewProgressBarWithButtonsParameters : LocaleParameters<NewProgressBarWithButtonsParameters>
    {
        public LocaleNewProgressBarWithButtonsParameters(NewProgressBarWithButtonsParameters defaultParameters, Dictionary<CultureInfo, NewProgressBarWithButtonsParameters> localizedParameters)
            : base(defaultParameters, localizedParameters)
        {
        }
    }

    public class LocaleUpdateProgressBarParameters : LocaleParameters<UpdateProgressBarParameters>
    {
        public LocaleUpdateProgressBarParameters(UpdateProgressBarParameters defaultParameters, Dictionary<CultureInfo, UpdateProgressBarParameters> localizedParameters)
            : base(defaultParameters, localizedParameters)
        {
        }
    }

    /// <summary>A toast given as its XML template and the values bound into it, per culture.</summary>
    public class LocaleNewNotificationFromMetaData
    {
        public LocaleNewNotificationFromMetaData(string defaultXmlPayload, Dictionary<CultureInfo, string> localizedXmlPayload,
            Dictionary<string, string> defaultBindValues = null, Dictionary<CultureInfo, Dictionary<string, string>> localizedBindValues = null)
        {
            DefaultXmlPayload = defaultXmlPayload;
            LocalizedXmlPayload = localizedXmlPayload;
            DefaultBindValues = defaultBindValues;
            LocalizedBindValues = localizedBindValues;
        }

        public string DefaultXmlPayload { get; }
        public Dictionary<CultureInfo, string> LocalizedXmlPayload { get; }
        public Dictionary<string, string> DefaultBindValues { get; }
        public Dictionary<CultureInfo, Dictionary<string, string>> LocalizedBindValues { get; }
    }

    /// <summary>New values for the template of a toast made from metadata, per culture.</summary>
    public class LocaleUpdateNotificationFromMetaData
    {
        public LocaleUpdateNotificationFromMetaData(Dictionary<string, string> defaultBindValues, Dictionary<CultureInfo, Dictionary<string, string>> localizedBindValues)
        {
            DefaultBindValues = defaultBindValues;
            LocalizedBindValues = localizedBindValues;
        }

        public Dictionary<string, string> DefaultBindValues { get; }
        public Dictionary<CultureInfo, Dictionary<string, string>> LocalizedBindValues { get; }
    }

    /// <summary>Tells the systray that operations wait for it.</summary>
    public class NewNotificationOperationEventArgs : EventArgs
    {
        public NewNotificationOperationEventArgs(bool newOperationAvailable)
        {
            NewOperationAvailable = newOperationAvailable;
        }

        public bool NewOperationAvailable { get; }
    }
}
