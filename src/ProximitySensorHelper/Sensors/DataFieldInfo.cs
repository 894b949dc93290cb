/*
 * Pairs a PropertyKey with an arbitrary value and gives the pair value equality, so two instances
 * match only when both the key and the value match. The hash code and both Equals overloads use
 * the same two parts, which keeps hashing consistent with equality for use as a dictionary key or
 * in a set. A default instance has a default key and a null value.
 */
using ProximitySensorHelper.Common;
using System;

namespace ProximitySensorHelper.Sensors 
{
    /// <summary>
    /// Wraps the field change event key and associated value.
    /// </summary>
    public struct DataFieldInfo : IEquatable<DataFieldInfo>
    {
        private PropertyKey _propKey;
        private object _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFieldInfo" /> struct.
        /// </summary>
        public DataFieldInfo(PropertyKey propKey, object value)
        {
            _propKey = propKey;
            _value = value;
        }

        /// <summary>
        /// Property(Field) key.
        /// </summary>
        public PropertyKey Key { get { return _propKey; } }
        public object Value { get { return _value; } }

        #region implement IEquatable<DataFieldInfo> which set for dictory DataField type
        public override int GetHashCode()
        {
            // A null value adds 0, so a pair with a null value hashes the same as its key alone.
            int valueHashCode = this._value != null ? this._value.GetHashCode() : 0;
            return this._propKey.GetHashCode() ^ valueHashCode;
        }

        public override bool Equals(object obj)
        {
            DataFieldInfo other;
            if (obj is DataFieldInfo)
            {
                other = (DataFieldInfo)obj;
            }
            else
            {
                return false;
            }

            // object.Equals treats two null values as equal and otherwise defers to the value's
            // own Equals, so boxed numbers compare by content.
            return object.Equals(this._value, other._value) && this._propKey.Equals(other._propKey);
        }

        public bool Equals(DataFieldInfo other)
        {
            return object.Equals(this._value, other._value) && this._propKey.Equals(other._propKey);
        }

        /// <summary>
        /// Both operators use the typed Equals overload, so comparing with == or != does not box
        /// either struct.
        /// </summary>
        public static bool operator ==(DataFieldInfo a, DataFieldInfo b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(DataFieldInfo a, DataFieldInfo b)
        {
            return !a.Equals(b);
        }
        #endregion
    }
}
