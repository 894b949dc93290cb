namespace NGA.Systray.Interfaces
{
    using System.Collections.Generic;

    using Microsoft;

    /// <summary>
    /// Result of the custom notification NEW request.
    /// </summary>
    public class NewCustomNotificationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewCustomNotificationResult"/> class, supporting both cases with or without the binding facility.
        /// </summary>
        /// <param name="xmlPayload">The XML payload generated, suitable to be sent to the NotificationProvider.</param>
        /// <param name="bindValues">The optional database of bind name - values for use with the created raw notification.</param>
        public NewCustomNotificationResult(string xmlPayload, Dictionary<string, string>? bindValues = null)
        {
            // Only null is rejected; an empty payload passes, so the notification provider
            // receives whatever the plugin produced.
            Requires.NotNull(xmlPayload, nameof(xmlPayload));

            this.XmlPayload = xmlPayload;
            // Null here means no binding is used, which differs from an empty dictionary; readers
            // must check for null before looking up bind names.
            this.BindValues = bindValues;
        }

        /// <summary>
        /// Gets the XML payload generated, suitable to be sent to the NotificationProvider.
        /// </summary>
        public string XmlPayload { get; }

        /// <summary>
        /// Gets the optional database of bind name - values for use with the created raw notification.
        /// </summary>
        public Dictionary<string, string>? BindValues { get; }
    }
}
