using Torritix.Astra.Sdk.Transmitter.Common.Exceptions;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;
using System;
using System.Text;

namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    /// <summary>Return result object from AstraSDK method execution</summary>
    public class UploadResult
    {
        private Exception _exception;

        /// <summary>
        /// Event identifier for the upload.
        /// </summary>
        public Guid EUID { get; set; }

        /// <summary>Indicates the execution status. True is success and False is failure message</summary>
        public bool Success { get; set; }

        /// <summary>Indicates the Transmission Action(Pause/Stop/Proceed) which is returned by the service</summary>
        public TransmissionActionResult TransmissionAction { get; set; } =
            TransmissionActionResult.FailureIgnore;

        /// <summary>Indicates whether the policy needs to be refreshed</summary>
        public bool RefreshPolicy { get; set; }

        /// <summary>Indicates Upload result message</summary>
        public StringBuilder Message { get; set; } = new StringBuilder();

        /// <summary>Indicates payload/metadata upload type</summary>
        public string UploadType { get; set; }

        /// <summary>Indicates the exception</summary>
        public Exception Exception
        {
            get { return _exception; }
            // Every exception stored here first passes through HideSensitiveData, so the stored
            // object may not be the one assigned.
            set { _exception = ExceptionAnalyzer.HideSensitiveData(value); }
        }
    }
}
