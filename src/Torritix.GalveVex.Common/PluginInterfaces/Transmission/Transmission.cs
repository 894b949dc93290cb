using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Torritix.GalveVex.Datatypes;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Common.PluginInterfaces.Transmission
{
    public enum TransmissionState
    {
        Queued,
        Completed,
        DroppedOrIgnored,
        Deferred
    }

    public sealed class TransmissionStatus
    {
        public TransmissionStatus(TransmissionId transmissionId, Transmitter transmitter, TransmissionState state)
        {
            TransmissionId = transmissionId;
            Transmitter = transmitter;
            State = state;
        }

        public TransmissionId TransmissionId { get; }
        public Transmitter Transmitter { get; }
        public TransmissionState State { get; }
    }

    /// <summary>What the transmission manager does with a data unit after a send.</summary>
    public interface ITransmissionResultAction
    {
    }

    public static class TransmissionAction
    {
        /// <summary>Sent: the unit is removed.</summary>
        public sealed class Success : ITransmissionResultAction
        {
        }

        /// <summary>Not to be sent: the unit is dropped.</summary>
        public sealed class Ignore : ITransmissionResultAction
        {
        }

        /// <summary>Send again at once.</summary>
        public sealed class RetryImmediately : ITransmissionResultAction
        {
            public bool RefreshProxy { get; set; }
        }

        /// <summary>Queue again, to be sent no sooner than the wait.</summary>
        public sealed class RetryLater : ITransmissionResultAction
        {
            public bool RefreshProxy { get; set; }
            public TimeSpan MinimumWaitTime { get; set; }
        }
    }

    /// <summary>A plugin that sends data units to one kind of server.</summary>
    public interface ITransmitter
    {
        Transmitter TransmitterSupport { get; }

        void Initialize(SystemEnvelope envelope);

        Task<ITransmissionResultAction> TransmitDataAsync(TransmissionDataUnit dataUnit, IWebProxy proxy, CancellationToken ct);
    }

    /// <summary>Queues client data for sending and reports its state.</summary>
    public interface ITransmissionManager
    {
        Task<TransmissionId> TransmitDataAsync(TransmissionData data, CancellationToken ct);

        Task SubscribeForNotificationsAsync(ClientAppId clientAppId, IObserver<TransmissionStatus> observer, CancellationToken ct);

        Task UnsubscribeForNotificationsAsync(ClientAppId clientAppId, CancellationToken ct);

        Task<IEnumerable<TransmissionStatus>> GetCurrentTransmissionStatusAsync(ClientAppId clientAppId, CancellationToken ct);

        Task<TransmissionStatus> QueryCurrentTransmissionStatusAsync(ClientAppId clientAppId, TransmissionId transmissionId, CancellationToken ct);
    }

    /// <summary>The transmission sub-agent's face to its client applications: a plugin of its agent.</summary>
    public interface IClientRequestHandler : ITransmissionManager, Torritix.Client.Framework.Interfaces.IAgentPlugin
    {
    }
}

namespace Torritix.GalveVex.Common.PluginInterfaces.Transmission.Interfaces
{
    /// <summary>The servers the transmitters talk to: (telemetry server, device-manager server).</summary>
    public interface IAstraServerConfig
    {
        (Uri, Uri) GetServerUri();
    }
}
