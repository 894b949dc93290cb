using System;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.IO
{
    /// <summary>
    /// The separator a <see cref="Path{T}"/> joins its parts with.
    /// </summary>
    public abstract class PathSeparator
    {
        internal abstract char Separator { get; }
    }

    public sealed class BackSlash : PathSeparator
    {
        internal override char Separator
        {
            get { return '\\'; }
        }
    }

    public sealed class Dot : PathSeparator
    {
        internal override char Separator
        {
            get { return '.'; }
        }
    }

    /// <summary>
    /// A key and the value name under it, joined by the separator of T, such as a registry key
    /// and one of its values.
    /// </summary>
    public sealed class Path<T> where T : PathSeparator, new()
    {
        private static readonly char _Separator = new T().Separator;

        public String Key { get; }

        public String Value { get; }

        public Path(String key, String value)
        {
            Key = key ?? throw new ArgumentNullException(nameof(key));
            Value = value;
        }

        /// <summary>
        /// Splits a full path at its last separator: the part before is the key, the rest the value.
        /// </summary>
        public Path(String fullPath)
        {
            if (fullPath == null)
            {
                throw new ArgumentNullException(nameof(fullPath));
            }

            int index = fullPath.LastIndexOf(_Separator);
            Key = index < 0 ? String.Empty : fullPath.Substring(0, index);
            Value = index < 0 ? fullPath : fullPath.Substring(index + 1);
        }

        /// <summary>
        /// The path without its first parts, e.g. "A.B.C" from 1 on is "B.C".
        /// </summary>
        public Path<T> Subpath(int start)
        {
            return new Path<T>(String.Join(_Separator.ToString(), ToString().Split(_Separator).Skip(start)));
        }

        public override string ToString()
        {
            return String.IsNullOrEmpty(Key) ? Value : Key + _Separator + Value;
        }
    }
}
