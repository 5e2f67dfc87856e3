/*
 * Declares a four-step transcoding status and a six-level quality value, both starting at 0.
 */
using System.Windows.Threading;
using System.Windows;

namespace GarmeNia
{
    public enum TranscodingStatus
    {
        Waiting,
        Processing,
        Complete,
        Error,
    }

    public enum Quality
    {
        Q_NONE,
        Q_LOW,
        Q_MEDIUM,
        Q_HIGH,
        Q_FS1,
        Q_FS2,
    }
}
