using System;

namespace Torritix.Obviria.Interop
{
    public static class Global
    {
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
    }
}
