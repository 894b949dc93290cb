using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// A size in bytes. An int converts to it implicitly, a long explicitly.
    /// </summary>
    [Serializable]
    public struct SizeUnit : IEquatable<SizeUnit>
    {
        private readonly long _Bytes;

        public SizeUnit(long bytes)
        {
            _Bytes = bytes;
        }

        public static implicit operator SizeUnit(int bytes)
        {
            return new SizeUnit(bytes);
        }

        public static explicit operator SizeUnit(long bytes)
        {
            return new SizeUnit(bytes);
        }

        public static explicit operator long(SizeUnit size)
        {
            return size._Bytes;
        }

        public bool Equals(SizeUnit other)
        {
            return _Bytes == other._Bytes;
        }

        public override bool Equals(object obj)
        {
            return obj is SizeUnit other && Equals(other);
        }

        public override int GetHashCode()
        {
            return _Bytes.GetHashCode();
        }

        public override string ToString()
        {
            return _Bytes.ToString();
        }
    }
}
