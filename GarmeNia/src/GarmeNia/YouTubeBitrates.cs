/*
 * Declares ten named bitrate numbers in standard and high tiers.
 */
using System.Windows.Forms;
using System.Windows;

namespace GarmeNia
{
    public enum YouTubeBitrates
    {
        SD360Standard = 1,
        SD480Standard = 3,
        HD720Standard = 5,
        HD1080Standard = 8,
        HD1440Standard = 10,
        UHD4KStandard = 45,
        /// <summary>
        /// SD360High and HD720Standard both equal 5, so the two compare equal.
        /// </summary>
        SD360High = 5,
        SD480High = 15,
        HD720High = 30,
        HD1080High = 50
    }
}
