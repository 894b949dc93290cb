using System;
using System.Runtime.InteropServices;

namespace ProximitySensorHelper.Common
{
    /// <summary>
    /// A property of the Windows property system: a format GUID and a property number.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PropertyKey : IEquatable<PropertyKey>
    {
        private readonly Guid _formatId;
        private readonly int _propertyId;

        public PropertyKey(Guid formatId, int propertyId)
        {
            _formatId = formatId;
            _propertyId = propertyId;
        }

        public Guid FormatId { get { return _formatId; } }
        public int PropertyId { get { return _propertyId; } }

        public bool Equals(PropertyKey other)
        {
            return _formatId == other._formatId && _propertyId == other._propertyId;
        }

        public override bool Equals(object obj)
        {
            return obj is PropertyKey && Equals((PropertyKey)obj);
        }

        public override int GetHashCode()
        {
            return _formatId.GetHashCode() ^ _propertyId;
        }
    }
}
