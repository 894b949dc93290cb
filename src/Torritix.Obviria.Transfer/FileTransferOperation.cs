using System;
using System.ComponentModel;
using System.Net;
using System.Threading;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// An HTTP download to a file through <see cref="WebClient"/>.
    /// </summary>
    internal sealed class FileTransferOperation : IFileTransferOperation
    {
        private readonly Uri _Source;
        private readonly string _DestinationPath;
        private readonly IProgress<IFileTransferOperation> _Progress;
        private readonly WebClient _Client = new WebClient();
        private readonly Timer _Watchdog;
        private bool _TimedOut;

        public TransferOperationStatus TransferStatus { get; private set; } = TransferOperationStatus.Pending;

        public IWebProxy Proxy
        {
            get { return _Client.Proxy; }
            set { _Client.Proxy = value; }
        }

        public int NoProgressTimeout { get; set; }

        public Exception Exception { get; private set; }

        public FileTransferOperation(Uri source, string destinationPath, IProgress<IFileTransferOperation> progress)
        {
            _Source = source;
            _DestinationPath = destinationPath;
            _Progress = progress;
            _Watchdog = new Timer(state =>
            {
                _TimedOut = true;
                _Client.CancelAsync();
            });
            _Client.DownloadProgressChanged += (sender, e) =>
            {
                RestartWatchdog();
                _Progress?.Report(this);
            };
            _Client.DownloadFileCompleted += OnCompleted;
        }

        public void Start()
        {
            SetStatus(TransferOperationStatus.Running);
            RestartWatchdog();
            _Client.DownloadFileAsync(_Source, _DestinationPath);
        }

        public void Cancel()
        {
            if (TransferStatus == TransferOperationStatus.Pending)
            {
                SetStatus(TransferOperationStatus.Canceled);
            }
            else
            {
                _Client.CancelAsync();
            }
        }

        private void OnCompleted(object sender, AsyncCompletedEventArgs e)
        {
            _Watchdog.Dispose();
            if (_TimedOut)
            {
                Exception = new TimeoutException("No progress for " + NoProgressTimeout + " seconds: " + _Source);
                SetStatus(TransferOperationStatus.Failed);
            }
            else if (e.Cancelled)
            {
                SetStatus(TransferOperationStatus.Canceled);
            }
            else if (e.Error != null)
            {
                Exception = e.Error;
                SetStatus(TransferOperationStatus.Failed);
            }
            else
            {
                SetStatus(TransferOperationStatus.Completed);
            }
            _Client.Dispose();
        }

        private void RestartWatchdog()
        {
            if (NoProgressTimeout > 0)
            {
                _Watchdog.Change(TimeSpan.FromSeconds(NoProgressTimeout), Timeout.InfiniteTimeSpan);
            }
        }

        private void SetStatus(TransferOperationStatus status)
        {
            TransferStatus = status;
            _Progress?.Report(this);
        }
    }
}
