using System;
using Torritix.GalveVex.Datatypes;
using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Plugins
{
    /// <summary>
    /// Represents information about a camera device.
    /// </summary>
    public class CameraDataEx
    {
        /// <summary>
        /// Gets or sets the unique identifier for the camera.
        /// </summary>
        public ItemId ItemId { get; set; }
        /// <summary>
        /// Gets or sets the time when the camera data was collected.
        /// </summary>
        public DateTimeOffset CollectionTime { get; set; }

        /// <summary>
        /// Gets or sets the information about the camera device.
        /// </summary>
        public CameraInfo Data { get; set; }
    }
}
