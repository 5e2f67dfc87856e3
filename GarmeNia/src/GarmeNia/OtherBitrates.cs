/*
 * Declares eight named bitrate numbers.
 */
namespace GarmeNia
{
    public enum OtherBitrates
    {
        SD360Standard = 3,
        SD480Standard = 8,
        HD720Standard = 11,
        HD1080Standard = 22,
        /// <summary>
        /// The last four members all equal 50, so they compare equal as enum values.
        /// </summary>
        HD720High = 50,
        HD1080High = 50,
        GP27K = 50,
        GPUHD = 50,
    }
}
