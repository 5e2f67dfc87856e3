using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace WellaRen
{
    public static class Utils
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        #region CopyFileEx

        public enum CopyProgressResult : uint
        {
            PROGRESS_CONTINUE = 0,
            PROGRESS_CANCEL = 1
        }

        public enum CopyProgressCallbackReason : uint
        {
            CALLBACK_CHUNK_FINISHED = 0x00000000,
            CALLBACK_STREAM_SWITCH = 0x00000001
        }

        public delegate CopyProgressResult CopyProgressRoutine(long TotalFileSize, long TotalBytesTransferred, long StreamSize, long StreamBytesTransferred, uint dwStreamNumber, CopyProgressCallbackReason dwCallbackReason, IntPtr hSourceFile, IntPtr hDestinationFile, IntPtr lpData);

        /// <summary>
        /// Copies a file, calling lpProgressRoutine as it goes; a nonzero pbCancel stops the copy.
        /// Returns false on failure or cancel, with the reason in the last Win32 error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CopyFileEx(string lpExistingFileName, string lpNewFileName, CopyProgressRoutine lpProgressRoutine, IntPtr lpData, ref int pbCancel, uint dwCopyFlags);

        #endregion

        /// <summary>
        /// The HERO and HERO2 have no MISC\version.txt; their card is known by its DCIM folder
        /// holding the camera's GOPR-named media.
        /// </summary>
        public static bool IsHeroOrHero2(string deviceId, string drivePath)
        {
            if (string.IsNullOrEmpty(drivePath))
            {
                return false;
            }

            try
            {
                string mediaPath = Path.Combine(drivePath, "DCIM");
                if (!Directory.Exists(mediaPath))
                {
                    return false;
                }
                return Directory.EnumerateFiles(mediaPath, "GOPR*", SearchOption.AllDirectories).Any();
            }
            catch (Exception)
            {
                // A drive that is not ready cannot be read.
                return false;
            }
        }
    }
}
