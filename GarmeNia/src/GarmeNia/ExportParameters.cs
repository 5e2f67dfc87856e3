using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace GarmeNia
{
    /// <summary>
    /// These are the values a new export starts with; each field can be overwritten before use.
    /// </summary>
    public class ExportParameters
    {
        //These are the actual default parameters.
        public uint format3D;
        //0x01 - 1080 p, 0x02 - 960x720 4:3, 0x03 - 720p, 0x04 - WVGA, 0x05 - VGA, 0x06 - QVGA, 0x07 - 2.7k, 0x08 - 4k, 0x09 - 720p 2D, 0x0A - 1440p, 0x0B - 240P //0x10 - 1080p60 (boost)
        public uint videoWidth = 1920;
        // 240P = 432x240
        public uint videoHeight = 1080;
        /// <summary>
        /// With videoScale this forms the ratio 30000/1001, about 29.97 frames per second.
        /// </summary>
        public uint videoRate = 1001;
        // 0x01A - 60fps, 0x01B - 50fps, 0x1C -> 30fps, 0x1D -> 25fps, 0x1E -> 48fps, 0x1F -> 24fps //0x20+ -> boost 120 fps, 240fps stuff.
        public uint videoScale = 30000;
        public uint videoQuality = 3;
        public uint audioRate = 48000;
        public uint audioChannels = 2;
        public uint audioBitDepth = 16;
        /// <summary>
        /// 10000 kbps is 10 Mbit/s.
        /// </summary>
        public uint videoBitrate = 10000; //kbps
        /// <summary>
        /// At about 29.97 fps, 15 frames span about half a second.
        /// </summary>
        public uint gopLength = 15;

        public bool loopGIF = true;
        public bool enableOpticalFlow = true; //Option to disable Optical Flow stabilization
    }
}
