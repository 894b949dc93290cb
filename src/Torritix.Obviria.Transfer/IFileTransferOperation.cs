using System;
using System.Net;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// One download of a file. Each change of state and each progress step is reported to the
    /// progress given when the operation was created.
    /// </summary>
    public interface IFileTransferOperation
    {
        TransferOperationStatus TransferStatus { get; }

        /// <summary>
        /// The proxy to download through; the system's proxy when not set.
        /// </summary>
        IWebProxy Proxy { get; set; }

        /// <summary>
        /// Seconds without progress after which the download fails; 0 waits for ever.
        /// </summary>
        int NoProgressTimeout { get; set; }

        /// <summary>
        /// Why the download failed, once it has.
        /// </summary>
        Exception Exception { get; }

        void Start();

        void Cancel();
    }
}
