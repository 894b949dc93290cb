using System;
using Newtonsoft.Json;

namespace Torritix.GalveVex.Sdk.Common.Identifiers
{
    /// <summary>
    /// An identifier that is a GUID, compared by value and written as "{...}" (in JSON too).
    /// </summary>
    [JsonConverter(typeof(IdentifierJsonConverter))]
    public abstract class GuidIdentifier<T> : IEquatable<GuidIdentifier<T>> where T : GuidIdentifier<T>
    {
        /// <summary>Parses a GUID in any of its formats; anything else is an ArgumentException.</summary>
        protected GuidIdentifier(string value)
        {
            if (!Guid.TryParse(value, out Guid guid))
            {
                throw new ArgumentException($"'{value}' is not a GUID", nameof(value));
            }

            Value = guid;
        }

        public Guid Value { get; }

        /// <summary>A new identifier of a new GUID.</summary>
        public static T New() => (T)Activator.CreateInstance(typeof(T), Guid.NewGuid().ToString());

        public bool Equals(GuidIdentifier<T> other) => other is not null && Value == other.Value;

        public override bool Equals(object obj) => Equals(obj as GuidIdentifier<T>);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString("B");

        public static bool operator ==(GuidIdentifier<T> left, GuidIdentifier<T> right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(GuidIdentifier<T> left, GuidIdentifier<T> right) => !(left == right);
    }

    /// <summary>Writes an identifier as its string and reads it back through its (string) constructor.</summary>
    public sealed class IdentifierJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            reader.Value == null ? null : Activator.CreateInstance(objectType, reader.Value.ToString());

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(value.ToString());
    }

    public sealed class ClientAppId : GuidIdentifier<ClientAppId>
    {
        public ClientAppId(string value) : base(value)
        {
        }
    }

    public sealed class DatatypeId : GuidIdentifier<DatatypeId>
    {
        public DatatypeId(string value) : base(value)
        {
        }
    }

    public sealed class TransmissionId : GuidIdentifier<TransmissionId>
    {
        public TransmissionId(string value) : base(value)
        {
        }
    }

    public sealed class SecureFileId : GuidIdentifier<SecureFileId>
    {
        public SecureFileId(string value) : base(value)
        {
        }
    }

    public sealed class AlertId : GuidIdentifier<AlertId>
    {
        public AlertId(string value) : base(value)
        {
        }
    }

    public sealed class AnalysisId : GuidIdentifier<AnalysisId>
    {
        public AnalysisId(string value) : base(value)
        {
        }
    }

    public sealed class CollectionId : GuidIdentifier<CollectionId>
    {
        public CollectionId(string value) : base(value)
        {
        }
    }

    public sealed class CollectionRequestId : GuidIdentifier<CollectionRequestId>
    {
        public CollectionRequestId(string value) : base(value)
        {
        }
    }

    public sealed class CommodityEventSubscriptionId : GuidIdentifier<CommodityEventSubscriptionId>
    {
        public CommodityEventSubscriptionId(string value) : base(value)
        {
        }
    }

    public sealed class CommodityInterfaceId : GuidIdentifier<CommodityInterfaceId>
    {
        public CommodityInterfaceId(string value) : base(value)
        {
        }
    }

    public sealed class CustomAlertRequestId : GuidIdentifier<CustomAlertRequestId>
    {
        public CustomAlertRequestId(string value) : base(value)
        {
        }
    }

    public sealed class DatatypeSubscriptionId : GuidIdentifier<DatatypeSubscriptionId>
    {
        public DatatypeSubscriptionId(string value) : base(value)
        {
        }
    }

    public sealed class ProfileId : GuidIdentifier<ProfileId>
    {
        public ProfileId(string value) : base(value)
        {
        }
    }
}
