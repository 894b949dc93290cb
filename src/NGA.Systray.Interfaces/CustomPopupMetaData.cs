namespace NGA.Systray.Interfaces
{
    using System.Windows;

    using Microsoft;

    /// <summary>
    /// Metamodel class for requesting a custom notification.
    /// </summary>
    public sealed class CustomPopupMetaData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref = "CustomPopupMetaData" /> class.
        /// </summary>
        /// <param name="title">The title of the notification popup.</param>
        /// <param name="customContent">The custom content requested.</param>
        public CustomPopupMetaData(string title, UIElement customContent)
        {
            // Title must be non-null and non-empty; an empty string fails here just like null, so
            // every popup reaches the tray with a visible caption.
            Requires.NotNullOrEmpty(title, nameof(title));
            // The element is kept as given, not copied, so a UIElement belongs to one visual
            // parent and should not be reused across popups.
            Requires.NotNull(customContent, nameof(customContent));

            // Both values are fixed at construction; only the close, stay-open and timeout
            // settings can change afterwards.
            this.Title = title;
            this.CustomContent = customContent;
        }

        /// <summary>
        /// Gets the title of the notification popup.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Gets the custom content requested.
        /// </summary>
        public UIElement CustomContent { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the notification allows the user to close it by its own.
        /// If enabled, the notification is responsible for sending a Closed message.
        /// </summary>
        /// <value>
        /// <c>True</c> if the notification allows the user to close it; otherwise, <c>false</c>.
        /// </value>
        public bool ShowCloseButton { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the Notifications client should automatically close the notification.
        /// Default value is True. If the notification is responsible for closing (StayOpen = false),
        /// the user should be able to close it (ShowCloseButton = true).
        /// </summary>
        /// <value>
        ///   <c>True</c> if StayOpen; otherwise, <c>false</c>.
        /// </value>
        public bool StayOpen { get; set; } = true;

        /// <summary>
        /// Gets or sets the value in seconds the pop/up should be displayed (15 seconds default).
        /// If the popup has to stay open for indefinite amount of time, StayOpen property must be set to 'false'
        /// </summary>
        /// <value>
        /// Timeout value in seconds.
        /// </value>
        public int TimeoutValue { get; set; } = 15;
    }
}
