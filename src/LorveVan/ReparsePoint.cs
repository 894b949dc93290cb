/*
 * Reads and removes the reparse point on a file or directory by opening it with CreateFile and
 * sending DeviceIoControl requests. GetReparseTag opens the path without following the reparse
 * point, asks for its reparse data and returns the tag, or zero when the request fails. IsSymlink
 * accepts either the symbolic link tag or the mount point tag. Delete reopens the path and sends a
 * delete request carrying the current tag, throwing only when that request fails and the path
 * still reports a link tag. Each call opens its own handle, released at the end of its using
 * block.
 */
using Torritix.Obviria.FrameworkCore.Unmanaged;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace LorveVan
{
    public sealed class ReparsePoint
    {

        #region Privates

        /// <summary>
        /// Only the full path is kept; every operation reopens it, so the object holds no handle
        /// between calls.
        /// </summary>
        private readonly string _Path;

        /// <summary>
        /// Length of the trailing path bytes in REPARSE_DATA_BUFFER; it fixes the marshalled array
        /// size and so the output size given to DeviceIoControl.
        /// </summary>
        private const uint BUFFER_SIZE = 1024;
        private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
        private const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;
        private const int FSCTL_DELETE_REPARSE_POINT = 0x900AC;
        private const int FSCTL_GET_REPARSE_POINT = 0x900A8;

        #endregion Privates

        #region Constructors

        internal ReparsePoint(DirectoryInfo directoryInfo)
        {
            _Path = directoryInfo.FullName;
        }

        internal ReparsePoint(FileInfo fileInfo)
        {
            _Path = fileInfo.FullName;
        }

        #endregion Constructors

        #region Public API

        public bool IsSymlink()
        {
            uint tag = GetReparseTag();

            // Mount points count as links too, so directory junctions are treated the same as
            // symbolic links.
            return tag == IO_REPARSE_TAG_SYMLINK || tag == IO_REPARSE_TAG_MOUNT_POINT;
        }

        public void Delete()
        {
            // BackupSemantics lets a directory be opened, and OpenReparsePoint opens the link
            // itself instead of its target.
            using (var handle = new SafeFileHandle(CreateFile(
                _Path, EDesiredAccess.GenericWrite,
                EShareMode.FileShareRead | EShareMode.FileShareWrite | EShareMode.FileShareDelete,
                IntPtr.Zero, ECreationDisposition.OpenExisting,
                EFlagsAndAttributes.BackupSemantics | EFlagsAndAttributes.OpenReparsePoint, IntPtr.Zero), true))
            {
                // The delete request names the tag being removed; the data length stays zero
                // because no reparse data is sent. GetReparseTag opens a second handle here, which
                // the write share flag on both opens allows.
                var reparseData = new REPARSE_DATA_BUFFER
                {
                    ReparseTag = GetReparseTag(),
                    ReparseDataLength = 0,
                    PathBuffer = new byte[BUFFER_SIZE]
                };

                bool ioControl = false;
                using (var buffer = new HGlobalStructure<REPARSE_DATA_BUFFER>(ref reparseData))
                {
                    // Only 8 bytes go in: the tag, the data length and the reserved field, which
                    // form the header the delete request reads.
                    ioControl = DeviceIoControl(handle.DangerousGetHandle(), FSCTL_DELETE_REPARSE_POINT,
                        buffer, 8, IntPtr.Zero, 0, out _, IntPtr.Zero);
                }

                // A failed request throws only if the path still carries a symlink or mount point
                // tag; a path with no reparse point, whose tag reads as zero, passes silently.
                if (!ioControl)
                {
                    if (IsSymlink())
                    {
                        throw new Win32Exception();
                    }
                }
            }
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr CreateFile(string lpFileName, EDesiredAccess dwDesiredAccess, EShareMode dwShareMode,
            IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition, EFlagsAndAttributes dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        #endregion Public API

        #region Privates

        /// <summary>
        /// Values passed straight to CreateFile, matching the Win32 constants.
        /// </summary>
        [Flags]
        private enum EDesiredAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000
        }

        // ReSharper restore InconsistentNaming

        [Flags]
        private enum EShareMode : uint
        {
            // ReSharper disable InconsistentNaming

            FileShareNone = 0x0,
            FileShareRead = 0x1,
            FileShareWrite = 0x2,
            FileShareDelete = 0x4,

            // ReSharper restore InconsistentNaming
        }

        private enum ECreationDisposition : uint
        {
            // ReSharper disable InconsistentNaming

            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5,

            // ReSharper restore InconsistentNaming
        }

        // ReSharper restore UnusedMember.Local

        [Flags]
        private enum EFlagsAndAttributes : uint
        {
            // ReSharper disable InconsistentNaming

            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000,
            // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// Managed mirror of the Win32 reparse header: tag, data length, reserved field, the name
        /// offsets and lengths, then a fixed PathBuffer.
        /// </summary>
        private struct REPARSE_DATA_BUFFER
        {
            // ReSharper restore ConvertToConstant.Local
            // ReSharper restore FieldCanBeMadeReadOnly.Local

            public uint ReparseTag;
            public ushort ReparseDataLength;
            public ushort Reserved;
            public ushort SubstituteNameOffset;
            public ushort SubstituteNameLength;
            public ushort PrintNameOffset;
            public ushort PrintNameLength;

            /// <summary>
            /// ByValArray makes PathBuffer an inline array, so the marshalled size is 16 header
            /// bytes plus 1024, or 1040.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)BUFFER_SIZE)]
            public byte[] PathBuffer;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr InBuffer, int nInBufferSize,
            IntPtr OutBuffer, int nOutBufferSize, out int pBytesReturned, IntPtr lpOverlapped);

        private uint GetReparseTag()
        {
            uint tag = 0x0;

            using (var handle = new SafeFileHandle(CreateFile(
                _Path, EDesiredAccess.GenericWrite,
                EShareMode.FileShareRead | EShareMode.FileShareWrite | EShareMode.FileShareDelete,
                IntPtr.Zero, ECreationDisposition.OpenExisting,
                EFlagsAndAttributes.BackupSemantics | EFlagsAndAttributes.OpenReparsePoint, IntPtr.Zero), true))
            {
                REPARSE_DATA_BUFFER reparseData = new REPARSE_DATA_BUFFER();
                using (var buffer = new HGlobalStructure<REPARSE_DATA_BUFFER>(ref reparseData))
                {
                    // The output length is the full marshalled structure; if the request fails,
                    // for example on a path with no reparse point, the tag stays zero.
                    if (DeviceIoControl(handle.DangerousGetHandle(), FSCTL_GET_REPARSE_POINT,
                        IntPtr.Zero, 0, buffer, Marshal.SizeOf(typeof (REPARSE_DATA_BUFFER)), out _, IntPtr.Zero))
                    {
                        // Only the tag is read back; the name offsets and path bytes are ignored.
                        tag = buffer.AsStructure().ReparseTag;
                    }
                }
            }

            return tag;
        }

        #endregion Privates
    }
}
