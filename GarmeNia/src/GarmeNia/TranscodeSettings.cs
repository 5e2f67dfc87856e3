/*
 * Groups three private boolean switches in a value type; each defaults to false.
 */
using System.Windows;

namespace GarmeNia
{   
    public struct TranscodeSettings
    {
        private bool removePulldown;
        private bool scale;
        private bool ratechange;
    }
}
