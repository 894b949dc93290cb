using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    /// <summary>Client configuration which has the information about Device Profile, Folder path and HTTP timeout</summary>
    public class ClientConfiguration
    {
        /// <summary>
        /// Zero or negative values are replaced by TimeOut_Default (90) on both set and get.
        /// </summary>
        private int _timeout;
        private string _serverURL;

        //SDK Type
        public const string SDKType = "Astra.Transmission";
        //Timeout default value  90
        public const int TimeOut_Default = 90;

        /// <summary>
        /// Device profile for Windows machine
        /// </summary>
        public DeviceProfile DeviceProfile { get; set; }

        /// <summary>
        /// SDK type
        /// </summary>
        public string SdkType { get; set; } = SDKType;

        /// <summary>
        /// Connection timeout
        /// </summary>
        public int Timeout
        {
            get
            {
                // Covers an instance whose setter was never called, where the field is still 0.
                if (_timeout <= 0)
                {
                    _timeout = TimeOut_Default;
                }

                return _timeout;
            }
            set
            {
                _timeout = value;
                if (_timeout <= 0)
                    _timeout = TimeOut_Default;
            }
        }

        /// <summary>
        /// True only when a folder path is set and a device profile is present.
        /// </summary>
        public bool IsValidConfiguration
        {
            get
            {
                return !string.IsNullOrEmpty(FolderPath) && DeviceProfile != null;
            }
        }

        /// <summary>User proxy setting</summary>
        public ProxySettings UserProxy { get; set; }

        /// <summary>Incident Report Azure storage path</summary>
        public string FolderPath { get; set; }

        /// <summary>
        /// SDK log configuration
        /// </summary>
        public SDKLogConfiguration SDKLogConfig { get; set; }

        /// <summary>
        /// When set, SDK exceptions are meant to reach the caller instead of being reported only in
        /// results.
        /// </summary>
        public bool BubbleSdkExceptions { get; set; }

        /// <summary>
        /// Retry configuration
        /// </summary>
        public RetryEntities RetryEntities { get; set; }

        /// <summary>
        /// This property holds the server based URL
        /// </summary>
        public string ServerURL
        {
            set
            {
                _serverURL = value;
            }
            get
            {
                return _serverURL;
            }
        }

        /// <summary>
        /// This Property holds the Domain Name of Server URL
        /// </summary>
        public string DomainName
        {
            get
            {
                // Throws if ServerURL is null or not an absolute URI.
                Uri tempUri = new Uri(ServerURL);
                return tempUri.Host;
            }
        }

        /// <summary>
        /// Client configuration constructor
        /// </summary>
        public ClientConfiguration() { }
    }
}
