/*
 * Gives objects a Guid identity, so equality, hashing and the == and != operators compare only
 * that id. Deserialization restores the stored "id", so a round-tripped object equals its source.
 */
using Newtonsoft.Json;
using System;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    public class RegisteredObject : IEquatable<RegisteredObject>
    {
        /// <summary>
        /// The attribute makes Json.NET write and read this private field under "id".
        /// </summary>
        [JsonProperty("id")]
        private readonly Guid _id;

        internal RegisteredObject()
        {
            _id = Guid.NewGuid();
        }

        [JsonConstructor]
        internal RegisteredObject(Guid id)
        {
            _id = id;
        }

        public override bool Equals(Object o)
        {
            if(o == null)
            {
                return false;
            }

            // Any subclass instance passes this cast, so objects of different derived types with
            // the same id compare equal.
            RegisteredObject ro = o as RegisteredObject;

            if(ro == null)
            {
                return false;
            }

            return _id == ro._id;
        }

        public bool Equals(RegisteredObject ro)
        {
            if (ro is null)
            {
                return false;
            }
            return _id == ro._id;
        }

        /// <summary>
        /// Hashing only _id keeps this consistent with both Equals overloads.
        /// </summary>
        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        /// <summary>
        /// Two nulls are equal. A null lhs with a non-null rhs is unequal. Otherwise Equals handles
        /// a null rhs.
        /// </summary>
        public static bool operator ==(RegisteredObject? lhs, RegisteredObject? rhs)
        {
            if (lhs is null)
            {
                return rhs is null;
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(RegisteredObject? lhs, RegisteredObject? rhs)
        {
            return !(lhs == rhs);
        }
    }
}
