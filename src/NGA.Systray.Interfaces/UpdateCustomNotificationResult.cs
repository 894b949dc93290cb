namespace NGA.Systray.Interfaces
{
    using System.Collections.Generic;

    using Microsoft;

    /// <summary>
    /// Result of the custom notification UPDATE request.
    /// </summary>
    public class UpdateCustomNotificationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateCustomNotificationResult"/> class.
        /// </summary>
        /// <param name="bindValues">database of bind name - values with data to update the custom notification.</param>
        public UpdateCustomNotificationResult(Dictionary<string, string> bindValues)
        {
            // Unlike the NEW result, an update always carries a dictionary, since bind values are
            // its only content; an empty one updates nothing.
            Requires.NotNull(bindValues, nameof(bindValues));

            // The caller's dictionary is stored by reference, so later changes to it show through
            // this result.
            this.BindValues = bindValues;
        }

        /// <summary>
        /// Gets the database of bind name - values to be updated for the specified notification.
        /// </summary>
        public Dictionary<string, string> BindValues { get; }
    }
}
