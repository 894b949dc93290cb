using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// A value that may be left out. default(Optional&lt;T&gt;) has no value; any T, null included,
    /// converts to an Optional that has one.
    /// </summary>
    [Serializable]
    public struct Optional<T>
    {
        private readonly T _Value;

        public bool HasValue { get; }

        public T Value
        {
            get
            {
                if (!HasValue)
                {
                    throw new InvalidOperationException("Optional has no value.");
                }
                return _Value;
            }
        }

        public Optional(T value)
        {
            _Value = value;
            HasValue = true;
        }

        public static implicit operator Optional<T>(T value)
        {
            return new Optional<T>(value);
        }

        /// <summary>
        /// The value, as <see cref="Value"/>: throws when there is none.
        /// </summary>
        public static implicit operator T(Optional<T> optional)
        {
            return optional.Value;
        }
    }
}
