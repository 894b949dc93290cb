using System;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    /// <summary>
    /// A block of unmanaged memory that is freed on Dispose. It converts to its address, which is
    /// IntPtr.Zero for an empty block.
    /// </summary>
    public abstract class UnmanagedBuffer : IDisposable
    {
        protected IntPtr Pointer { get; private set; }

        protected UnmanagedBuffer(IntPtr pointer)
        {
            Pointer = pointer;
        }

        public static implicit operator IntPtr(UnmanagedBuffer buffer)
        {
            return buffer == null ? IntPtr.Zero : buffer.Pointer;
        }

        protected abstract void Free(IntPtr pointer);

        public void Dispose()
        {
            if (Pointer != IntPtr.Zero)
            {
                Free(Pointer);
                Pointer = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        ~UnmanagedBuffer()
        {
            if (Pointer != IntPtr.Zero)
            {
                Free(Pointer);
            }
        }
    }

    /// <summary>
    /// Memory from the global heap; a size of 0 allocates nothing.
    /// </summary>
    public class HGlobalBuffer : UnmanagedBuffer
    {
        public HGlobalBuffer(int size) : base(size > 0 ? Marshal.AllocHGlobal(size) : IntPtr.Zero) { }

        public HGlobalBuffer(byte[] content) : this(content.Length)
        {
            if (content.Length > 0)
            {
                Marshal.Copy(content, 0, this, content.Length);
            }
        }

        protected HGlobalBuffer(IntPtr pointer) : base(pointer) { }

        protected override void Free(IntPtr pointer)
        {
            Marshal.FreeHGlobal(pointer);
        }
    }

    /// <summary>
    /// A zero-terminated Unicode copy of a string.
    /// </summary>
    public sealed class HGlobalString : HGlobalBuffer
    {
        public HGlobalString(string value) : base(Marshal.StringToHGlobalUni(value)) { }
    }
}
