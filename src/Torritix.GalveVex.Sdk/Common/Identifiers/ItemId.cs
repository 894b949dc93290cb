using System;
using Newtonsoft.Json;

namespace Torritix.GalveVex.Sdk.Common.Identifiers
{
    /// <summary>
    /// Names one item of a datatype (an adapter, a camera, ...); <see cref="All"/> stands for every
    /// item. Compared by value.
    /// </summary>
    [JsonConverter(typeof(IdentifierJsonConverter))]
    public sealed class ItemId : IEquatable<ItemId>
    {
        private const string AllValue = "*";

        public static readonly ItemId All = new ItemId(AllValue);

        public ItemId(string value)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public string Value { get; }

        public bool IsAll => Value == AllValue;

        public bool Equals(ItemId other) => other is not null && Value == other.Value;

        public override bool Equals(object obj) => Equals(obj as ItemId);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value;

        public static bool operator ==(ItemId left, ItemId right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ItemId left, ItemId right) => !(left == right);
    }
}
