/*
 * Declares nine window state values, numbered implicitly from 0 (S_UpdateAvailable) to 8
 * (S_UpdateWriteFailed).
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace GarmeNia
{
    /// <summary>
    /// Its default value 0 is S_UpdateAvailable.
    /// </summary>
    public enum FirmwareWindowState
    {
        S_UpdateAvailable,
        S_UpdateDownloading,
        S_UpdateCopying,
        S_UpdateInProgress,
        S_UpdateComplete,
        S_UpdateCanceled,
        S_CannotEject,
        S_UpdateFailed,
        S_UpdateWriteFailed,
    }
}
