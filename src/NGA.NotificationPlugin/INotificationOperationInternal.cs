/*
 * Extends INotificationOperation with the parameters an operation carries. For each kind (body,
 * notification with buttons, progress bar, progress bar with buttons, progress bar update, XML
 * payload, bind values) there is a Default property and a matching Localized dictionary keyed by
 * CultureInfo.
 */
using NGA.Manager.Interfaces;
using System.Collections.Generic;
using System.Globalization;

namespace NGA.NotificationPlugin
{
    public interface INotificationOperationInternal : INotificationOperation
    {
        BodyParameters DefaultBodyParameters { get; }
        NewNotificationWithButtonsParameters DefaultNewNotificationWithButtonsParameters { get; }
        NewProgressBarParameters DefaultNewProgressBarParameters { get; }
        NewProgressBarWithButtonsParameters DefaultNewProgressBarWithButtonsParameters { get; }
        UpdateProgressBarParameters DefaultUpdateProgressBarParameters { get; }
        string DefaultXmlPayload { get; }
        /// <summary>
        /// Bind values are a string-to-string map, so the localized form nests one such map per
        /// culture.
        /// </summary>
        Dictionary<string, string> DefaultBindValues { get; }

        Dictionary<CultureInfo, BodyParameters> LocalizedBodyParameters { get; }
        Dictionary<CultureInfo, NewNotificationWithButtonsParameters> LocalizedNewNotificationWithButtonsParameters { get; }
        Dictionary<CultureInfo, NewProgressBarParameters> LocalizedNewProgressBarParameters { get; }
        Dictionary<CultureInfo, NewProgressBarWithButtonsParameters> LocalizedNewProgressBarWithButtonsParameters { get; }
        Dictionary<CultureInfo, UpdateProgressBarParameters> LocalizedUpdateProgressBarParameters { get; }
        Dictionary<CultureInfo, string> LocalizedXmlPayload { get; }
        Dictionary<CultureInfo, Dictionary<string, string>> LocalizedBindValues { get; }
    }
}
