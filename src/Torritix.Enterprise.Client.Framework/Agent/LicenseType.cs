namespace Torritix.Enterprise.Client.Framework.Agent
{
    /// <summary>
    /// Represents the license type.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// Trial license.
        /// </summary>
        Trial = 0,

        /// <summary>
        /// Premium license.
        /// </summary>
        Premium = 1
    }
}
