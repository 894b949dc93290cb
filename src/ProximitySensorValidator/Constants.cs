namespace ProximitySensorValidator
{
    internal static class Constants
    {
        /// <summary>
        /// The commands the validator takes, spelled as the command line gives them.
        /// </summary>
        internal enum ArgumentList
        {
            PLATFORM,
            SERVICE,
            SENSOR,
            INTERNALSENSORTYPE,
            EXTERNALSENSORTYPE,
            IPFVERSION,
            HELP
        }

        internal enum Platform
        {
            WHLU,
            CMLU,
            CMLH,
            TGL,
            ADL,
            ADLPlus,
            Others
        }

        internal enum ServiceType
        {
            None,
            IUAS,
            ICSS,
            ICST
        }

        internal enum SensorCategory
        {
            Internal,
            External,
            InternalExternal,
            None
        }

        internal enum InternalSensorType
        {
            ToF,
            Vision,
            ToFVision,
            None
        }

        internal enum ExternalSensorType
        {
            ToF,
            Vision,
            ToFVision,
            None
        }

        /// <summary>
        /// Return codes of the IPF core SDK.
        /// </summary>
        internal enum ReturnCodes : int
        {
            ESIF_OK = 0
        }
    }
}
