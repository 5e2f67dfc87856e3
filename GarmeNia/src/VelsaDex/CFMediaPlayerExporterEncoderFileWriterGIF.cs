/*
 * Writes exported frames into an animated GIF through an AnimatedGifEncoder. Start opens the
 * encoder on FileName with the current delay and loop settings, EncodeAndWrite adds each frame,
 * and Stop, Cancel and ErrorOut finish the file and release the encoder. Each frame is copied out
 * of native memory, wrapped as a WPF bitmap, saved as BMP in memory and reloaded as a
 * System.Drawing bitmap for the encoder. The getters report BGRA with the GreyScale depth value
 * plus fixed audio values, while SupportsAudio returns false.
 */
using System;
using Gif.Components;

namespace VelsaDex
{
    internal class CFMediaPlayerExporterEncoderFileWriterGIF : CFMediaPlayerExporterEncoderFileWriterDotNetStubObject
    {
        public String FileName {
            get { return fileName; }
            set { fileName = value; } }

        /// <summary>
        /// Read only by Start, so changing it after Start does not affect the file being written;
        /// the same holds for Loop.
        /// </summary>
        public int DelayMilliseconds {
            get { return delayMilliseconds; }
            set { delayMilliseconds = value; } }

        /// <summary>
        /// set to true to enable infinite looping -- this is the default
        /// </summary>
        public Boolean Loop
        {
            // The field holds the value passed to SetRepeat: 0 loops forever and -1 turns looping
            // off. The field starts at 0, which makes looping the default.
            get
            {
                if (loop == -1) return false;
                return true;
            }
            set
            {
                if (value)
                {
                    loop = 0;
                }
                else
                {
                    loop = -1;
                }
            }
        }


        String fileName = "";
        /// <summary>
        /// palette used to convert the BGRA to 256 color palette;
        /// can be adapted as necessary
        /// </summary>        
        System.Windows.Media.Imaging.BitmapPalette myPalette = System.Windows.Media.Imaging.BitmapPalettes.WebPalette;

        int delayMilliseconds = 100;
        int loop;

        Gif.Components.AnimatedGifEncoder animatedGifEncoder;

        /// <summary>
        /// Finishes any encoder left over from an earlier run before creating a new one. Returns 1
        /// when the file cannot be started; otherwise it applies delay and repeat and returns 0.
        /// </summary>
        public int Start()
        {
            if (animatedGifEncoder != null)
            {
                animatedGifEncoder.Finish();
            }
            animatedGifEncoder = null;
            animatedGifEncoder = new Gif.Components.AnimatedGifEncoder();
            if (animatedGifEncoder == null) return 1;
            if (!animatedGifEncoder.Start(fileName)) return 1;
            animatedGifEncoder.SetDelay(delayMilliseconds);
            animatedGifEncoder.SetRepeat(loop);
            return 0;
        }

        /// <summary>
        /// Stop, Cancel and ErrorOut perform the same finish-and-release and return 0; each uses
        /// the encoder directly, so each must follow a successful Start.
        /// </summary>
        public int Stop()
        {
            animatedGifEncoder.Finish();
            animatedGifEncoder = null;
            return 0;
        }

        public int Cancel()
        {
            animatedGifEncoder.Finish();
            animatedGifEncoder = null;
            return 0;
        }

        public int ErrorOut(int explicitError)
        {
            animatedGifEncoder.Finish();
            animatedGifEncoder = null;
            return 0;
        }

        /// <summary>
        /// Returns 1 when not started, when the buffer is null, or when the format is anything but
        /// BGRA with the GreyScale depth value, the pair the getters below advertise. The audio
        /// arguments are ignored.
        /// </summary>
        public unsafe int EncodeAndWrite(void* pixelBuffer, UInt32 width, UInt32 height, int cSpcEnum, int bdEnum,
            UInt32 numAC, UInt64 pixelBufferSize, void* audioBuffer, UInt32 numFrames, UInt32 numChannels, UInt32 sampleRate, int audioBdEnum, int audioEndianEnum, Int64 audioBufferSize)
        {
            if (animatedGifEncoder == null) return 1;
            if (pixelBuffer == null) return 1;
            if(cSpcEnum!=(int)ColorSpace.BGRA || bdEnum != (int)PixelFormat.GreyScale) return 1;
            System.IntPtr ip = new System.IntPtr(pixelBuffer);
            // Four bytes per pixel, e.g. 640 wide gives a stride of 2560; pixelBufferSize must
            // cover at least stride times height for BitmapSource.Create to accept the buffer.
            int stride = ((int)width) * 4;
            byte[] buffer = new byte[pixelBufferSize];
            System.Runtime.InteropServices.Marshal.Copy(ip, buffer, 0, (int)pixelBufferSize);
            System.Windows.Media.Imaging.BitmapSource bms = 
                System.Windows.Media.Imaging.BitmapSource.Create((int)width, (int)height, 96, 96,
                System.Windows.Media.PixelFormats.Bgra32, myPalette,
                buffer, stride);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();            
            // The in-memory BMP round trip converts the WPF bitmap into the System.Drawing.Bitmap
            // that AddFrame takes; both the bitmap and the stream are disposed once the frame is
            // added.
            System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bms));
            encoder.Save(ms);
            System.Drawing.Bitmap bm = new System.Drawing.Bitmap(ms);
            animatedGifEncoder.AddFrame(bm);
            bm.Dispose();
            ms.Dispose();
            return 0;
        }

        public unsafe int GetColorSpace(int* cSpc)
        {
            if (cSpc == null) return 1;
            (*cSpc) = (int)ColorSpace.BGRA;
            return 0;
        }

        public unsafe int GetBitDepth(int* bd)
        {
            if (bd == null) return 1;
            (*bd) = (int)PixelFormat.GreyScale;
            return 0;
        }

        public unsafe int GetAudioBitDepth(int* bd)
        {
            if (bd == null) return 1;
            (*bd) = (int)16;
            return 0;
        }

        public unsafe int GetAudioNumTracks(UInt32* numTracks)
        {
            if (numTracks == null) return 1;
            (*numTracks) = 1u;
            return 0;
        }

        public unsafe int GetAudioNumChannels(UInt32* numChannels)
        {
            if (numChannels == null) return 1;
            (*numChannels) = 2u;
            return 0;
        }

        public unsafe int GetAudioEndian(int* endian)
        {
            if (endian == null) return 1;
            (*endian) = (int)Endian.Little;
            return 0;
        }

        public Boolean SupportsAudio()
        {
            return false;
        }
    }
}
