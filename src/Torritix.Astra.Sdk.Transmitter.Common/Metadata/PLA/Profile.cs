namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata.PLA
{
    /// <summary>
    /// Public Model used to host deserialized Profile data
    /// Must maintain public scope for serializer logic.
    /// </summary>
    public class Profile
    {
        #region Public Fields

        /// <summary>
        /// Gets or Sets the date the profile is last saved
        /// </summary>
        public string lastSavedDateTime;
        /// <summary>
        /// Gets or sets the profile for the PE device
        /// </summary>
        public DeviceProfile Device;
        #endregion Public Fields
    }
}
