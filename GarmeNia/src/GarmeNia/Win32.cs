using System;
using System.Runtime.InteropServices;

namespace GarmeNia
{
    /// <summary>
    /// The kernel32 calls that SharedExporter, SharedConverter and SharedTemplateConverter use for
    /// their named shared memory blocks.
    /// </summary>
    public static class Win32
    {
        public static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        public const uint FILE_MAP_WRITE = 0x0002;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, IntPtr dwNumberOfBytesToMap);
    }
}
