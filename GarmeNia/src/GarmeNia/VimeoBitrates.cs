/*
 * Declares six named bitrate numbers, some sharing a value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;

namespace GarmeNia
{
    public enum VimeoBitrates
    {
        SD360Standard = 2,
        SD480Standard = 3,
        HD720Standard = 5,
        /// <summary>
        /// HD1080Standard and HD720High both equal 10 and compare equal.
        /// </summary>
        HD1080Standard = 10,
        HD720High = 10,
        HD1080High = 20,
    };
}
