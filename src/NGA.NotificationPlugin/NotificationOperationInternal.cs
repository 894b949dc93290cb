/*
 * Extends the base notification operation so it also keeps the default content and its per-culture
 * variants for one kind of notification content: plain body, body with buttons, new progress bar,
 * progress bar with buttons, progress bar update, raw XML payload, or bind values alone. Each
 * public constructor passes the default content to the matching base constructor and records that
 * default with its localized dictionary, so only the pair for the chosen kind is set and every
 * other Default and Localized property stays null. The properties carry JsonProperty with
 * protected setters, and a protected parameterless JsonConstructor exists, so Newtonsoft.Json can
 * rebuild a stored operation by filling those setters after creating an empty instance.
 */
using Newtonsoft.Json;
using NGA.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NGA.NotificationPlugin
{
    public class NotificationOperationInternal : NotificationOperation, INotificationOperationInternal
    {
        /// <summary>
        /// Set only by the plain-body constructor; the other constructors leave it null, as they do
        /// for each sibling Default property.
        /// </summary>
        [JsonProperty]
        public BodyParameters DefaultBodyParameters { get; protected set; }

        [JsonProperty]
        public NewNotificationWithButtonsParameters DefaultNewNotificationWithButtonsParameters { get; protected set; }

        [JsonProperty]
        public NewProgressBarParameters DefaultNewProgressBarParameters { get; protected set; }

        [JsonProperty]
        public NewProgressBarWithButtonsParameters DefaultNewProgressBarWithButtonsParameters { get; protected set; }

        [JsonProperty]
        public UpdateProgressBarParameters DefaultUpdateProgressBarParameters { get; protected set; }

        [JsonProperty]
        public string DefaultXmlPayload { get; protected set; }

        [JsonProperty]
        public Dictionary<string, string> DefaultBindValues { get; protected set; }

        /// <summary>
        /// Keyed by CultureInfo; the constructors store the caller's dictionary reference as given,
        /// which may be null.
        /// </summary>
        [JsonProperty]
        public Dictionary<CultureInfo, BodyParameters> LocalizedBodyParameters { get; protected set; }

        [JsonProperty]
        public Dictionary<CultureInfo, NewNotificationWithButtonsParameters> LocalizedNewNotificationWithButtonsParameters { get; protected set; }

        [JsonProperty]
        public Dictionary<CultureInfo, NewProgressBarParameters> LocalizedNewProgressBarParameters { get; protected set; }

        [JsonProperty]
        public Dictionary<CultureInfo, NewProgressBarWithButtonsParameters> LocalizedNewProgressBarWithButtonsParameters { get; protected set; }

        [JsonProperty]
        public Dictionary<CultureInfo, UpdateProgressBarParameters> LocalizedUpdateProgressBarParameters { get; protected set; }

        [JsonProperty]
        public Dictionary<CultureInfo, string> LocalizedXmlPayload { get; protected set; }

        [JsonProperty]
        public Dictionary<CultureInfo, Dictionary<string, string>> LocalizedBindValues { get; protected set; }

        /// <summary>
        /// Used only when Newtonsoft.Json deserializes; it sets nothing, so the marked properties
        /// and the base state come from the JSON alone.
        /// </summary>
        [JsonConstructor]
        protected NotificationOperationInternal()
        {
        }


        public NotificationOperationInternal(
            NotificationParameters notificationParameters,
            BodyParameters bodyParameters,
            NotificationDuration notificationDuration,
            Dictionary<CultureInfo, BodyParameters> localizedBodyParameters,
            DateTime? createDateTime = null)
            : base(notificationParameters, bodyParameters, notificationDuration, createDateTime)
        {
            // The same body object goes to the base constructor and to this property, so the base
            // content and the default here refer to one instance.
            DefaultBodyParameters = bodyParameters;
            LocalizedBodyParameters = localizedBodyParameters;
        }

        public NotificationOperationInternal(
            NotificationParameters notificationParameters,
            NewNotificationWithButtonsParameters parameters,
            NotificationDuration notificationDuration,
            Dictionary<CultureInfo, NewNotificationWithButtonsParameters> localizedNewNotificationWithButtonsParameters,
            DateTime? createDateTime = null)
            : base(notificationParameters, parameters, notificationDuration, createDateTime)
        {
            DefaultNewNotificationWithButtonsParameters = parameters;
            LocalizedNewNotificationWithButtonsParameters = localizedNewNotificationWithButtonsParameters;
        }

        public NotificationOperationInternal(
            NotificationParameters notificationParameters,
            NewProgressBarParameters parameters,
            NotificationDuration notificationDuration,
            Dictionary<CultureInfo, NewProgressBarParameters> localizedNewProgressBarParameters,
            DateTime? createDateTime = null)
            : base(notificationParameters, parameters, notificationDuration, createDateTime)
        {
            DefaultNewProgressBarParameters = parameters;
            LocalizedNewProgressBarParameters = localizedNewProgressBarParameters;
        }

        public NotificationOperationInternal(
            NotificationParameters notificationParameters,
            NewProgressBarWithButtonsParameters parameters,
            NotificationDuration notificationDuration,
            Dictionary<CultureInfo, NewProgressBarWithButtonsParameters> localizedNewProgressBarWithButtonsParameters,
            DateTime? createDateTime = null)
            : base(notificationParameters, parameters, notificationDuration, createDateTime)
        {
            DefaultNewProgressBarWithButtonsParameters = parameters;
            LocalizedNewProgressBarWithButtonsParameters = localizedNewProgressBarWithButtonsParameters;
        }

        /// <summary>
        /// The progress-bar update overload takes no NotificationDuration and calls the base
        /// constructor without one, unlike the other content kinds.
        /// </summary>
        public NotificationOperationInternal(
            NotificationParameters notificationParameters,
            UpdateProgressBarParameters parameters,
            Dictionary<CultureInfo, UpdateProgressBarParameters> localizedUpdateProgressBarParameters,
            DateTime? createDateTime = null)
            : base(notificationParameters, parameters, createDateTime)
        {
            DefaultUpdateProgressBarParameters = parameters;
            LocalizedUpdateProgressBarParameters = localizedUpdateProgressBarParameters;
        }

        /// <summary>
        /// The only overload that fills both the XML payload and the bind values; both bind-value
        /// arguments are optional, so omitting them leaves DefaultBindValues and
        /// LocalizedBindValues null.
        /// </summary>
        public NotificationOperationInternal(
             NotificationParameters notificationParameters,
             string xmlPayload,
             NotificationDuration notificationDuration,
             Dictionary<CultureInfo, string> localizedXmlPayload,
             Dictionary<string, string> bindValues = null,
             Dictionary<CultureInfo, Dictionary<string, string>> localizedBindValues = null,
             DateTime? createDateTime = null)
            : base(notificationParameters, xmlPayload, notificationDuration, bindValues, createDateTime)
        {
            DefaultXmlPayload = xmlPayload;
            DefaultBindValues = bindValues;
            LocalizedXmlPayload = localizedXmlPayload;
            LocalizedBindValues = localizedBindValues;
        }

        /// <summary>
        /// Carries bind values without any payload; the base receives only the notification
        /// parameters, the bind values and the optional creation time.
        /// </summary>
        public NotificationOperationInternal(
            NotificationParameters notificationParameters,
            Dictionary<string, string> bindValues,
            Dictionary<CultureInfo, Dictionary<string, string>> localizedBindValues,
            DateTime? createDateTime = null)
            : base(notificationParameters, bindValues, createDateTime)
        {
            DefaultBindValues = bindValues;
            LocalizedBindValues = localizedBindValues;
        }

    }
}
