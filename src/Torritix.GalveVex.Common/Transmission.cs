using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Common
{
    public enum Priority
    {
        Low,
        Normal,
        High
    }

    /// <summary>Which application sends the data.</summary>
    public sealed class ClientInformation
    {
        public ClientAppId ClientAppId { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }

        public override string ToString() => $"{ApplicationName} {ApplicationVersion} ({ClientAppId})";
    }

    /// <summary>How the data is to be sent.</summary>
    public sealed class TransmissionConfiguration
    {
        public int SchemaId { get; set; }
        public int SchemaVersion { get; set; }
        public int DataClassificationId { get; set; }
        public Priority Priority { get; set; }

        public override string ToString() => $"schema {SchemaId} v{SchemaVersion}, classification {DataClassificationId}, priority {Priority}";
    }

    /// <summary>One piece of the data to send.</summary>
    public sealed record PayloadUnit(string Data);

    public static class PayloadUnitExtensions
    {
        /// <summary>The unit as one line of JSON, as the data manager stores it.</summary>
        public static string SerializeForDb(this PayloadUnit unit) => JsonConvert.SerializeObject(unit, Formatting.None);

        public static PayloadUnit DeserializeFromDb(this string line) => JsonConvert.DeserializeObject<PayloadUnit>(line);
    }

    /// <summary>Data a client application hands over for sending.</summary>
    public class TransmissionData
    {
        public TransmissionData(ClientInformation clientInfo, TransmissionConfiguration configuration, IEnumerable<PayloadUnit> payloadUnits)
        {
            ClientInfo = clientInfo;
            Configuration = configuration;
            PayloadUnits = payloadUnits;
        }

        public ClientInformation ClientInfo { get; }
        public TransmissionConfiguration Configuration { get; }
        public IEnumerable<PayloadUnit> PayloadUnits { get; }
    }

    /// <summary>Transmission data as queued: with its id and the time it was handed over.</summary>
    public class TransmissionDataUnit : TransmissionData
    {
        public TransmissionDataUnit(TransmissionData data, TransmissionId id, DateTimeOffset creationTime)
            : base(data.ClientInfo, data.Configuration, data.PayloadUnits)
        {
            Id = id;
            CreationTime = creationTime;
        }

        public TransmissionId Id { get; }
        public DateTimeOffset CreationTime { get; }
    }

    /// <summary>A queued data unit with the time it is due.</summary>
    public sealed record StoredQueueItem(DateTimeOffset ActionTime, TransmissionDataUnit DataUnit);

    /// <summary>A kind of sender, compared by name; written in JSON as its name.</summary>
    [JsonConverter(typeof(TransmitterJsonConverter))]
    public class Transmitter : IEquatable<Transmitter>
    {
        public static readonly Transmitter Astra = new Astra();

        public Transmitter(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Equals(Transmitter other) => other is not null && Name == other.Name;

        public override bool Equals(object obj) => Equals(obj as Transmitter);

        public override int GetHashCode() => Name.GetHashCode();

        public override string ToString() => Name;
    }

    public sealed class Astra : Transmitter
    {
        public Astra() : base(nameof(Astra))
        {
        }
    }

    public sealed class TransmitterJsonConverter : JsonConverter<Transmitter>
    {
        public override Transmitter ReadJson(JsonReader reader, Type objectType, Transmitter existingValue, bool hasExistingValue, JsonSerializer serializer) =>
            reader.Value == null ? null : new Transmitter(reader.Value.ToString());

        public override void WriteJson(JsonWriter writer, Transmitter value, JsonSerializer serializer) => writer.WriteValue(value.Name);
    }

    /// <summary>
    /// Keeps the transmission queue across restarts: a plugin of the transmission agent. It tells
    /// when it is ready through its own initialization members.
    /// </summary>
    public interface IDataManager : Torritix.Client.Framework.Interfaces.IAgentPlugin, Torritix.GalveVex.Sdk.Common.PluginInterfaces.IInitializationNotificationSupport
    {
        Task PersistQueueItemAsync(DateTimeOffset actionTime, TransmissionDataUnit dataUnit, CancellationToken cancellationToken);

        Task RemoveQueueItemAsync(TransmissionId id, CancellationToken cancellationToken);

        Task<IEnumerable<StoredQueueItem>> ReadPersistedQueueAsync(CancellationToken cancellationToken);

        ValueTask<TimeSpan> GetRetentionDurationAsync();
    }
}
