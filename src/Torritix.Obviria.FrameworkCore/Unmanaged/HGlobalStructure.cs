using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    /// <summary>
    /// A structure marshalled into global memory. The size field that the selector names is set to
    /// the structure's unmanaged size before it is written, as Win32 structures expect.
    /// </summary>
    public sealed class HGlobalStructure<T> : HGlobalBuffer where T : struct
    {
        private readonly FieldInfo _SizeField;

        public HGlobalStructure(Expression<Func<T, int>> sizeField, T value) : this(sizeField, ref value) { }

        public HGlobalStructure(Expression<Func<T, int>> sizeField, ref T value) : base(Marshal.SizeOf(typeof(T)))
        {
            _SizeField = (FieldInfo)((MemberExpression)sizeField.Body).Member;
            Update(ref value);
        }

        /// <summary>
        /// For a structure without a size field.
        /// </summary>
        public HGlobalStructure(ref T value) : base(Marshal.SizeOf(typeof(T)))
        {
            Update(ref value);
        }

        public T AsStructure()
        {
            return (T)Marshal.PtrToStructure(this, typeof(T));
        }

        /// <summary>
        /// Writes the value (with its size field set) over the memory, and sets the size in the
        /// caller's copy too.
        /// </summary>
        public void Update(ref T value)
        {
            if (_SizeField != null)
            {
                object boxed = value;
                _SizeField.SetValue(boxed, Marshal.SizeOf(typeof(T)));
                value = (T)boxed;
            }

            Marshal.StructureToPtr(value, this, false);
        }
    }
}
