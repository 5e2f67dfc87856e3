// Replacement for Gif.Components.AnimatedGifEncoder (the animated GIF encoder that the editor's GIF
// export writer calls). Only the members the editor calls are here; the encoding itself is handed
// on to SixLabors.ImageSharp, which writes a real animated GIF with a palette of its own per frame.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;

namespace Gif.Components
{
    public class AnimatedGifEncoder
    {
        private FileStream fs;
        private Image<Bgra32> gif;
        // Frame delay in hundredths of a second, as a GIF stores it.
        private int delay = 0;
        // -1 writes no loop block (play once); 0 loops forever; n repeats n times.
        private int repeat = -1;

        /// <summary>
        /// Opens the output file. Returns false if it cannot be created.
        /// </summary>
        public bool Start(string file)
        {
            try
            {
                fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None);
            }
            catch (IOException)
            {
                fs = null;
            }
            catch (UnauthorizedAccessException)
            {
                fs = null;
            }
            return fs != null;
        }

        /// <summary>
        /// Delay between frames in milliseconds, applied to the frames added after this call.
        /// </summary>
        public void SetDelay(int ms)
        {
            delay = (int)Math.Round(ms / 10.0f);
        }

        public void SetRepeat(int iter)
        {
            if (iter >= 0)
            {
                repeat = iter;
            }
        }

        /// <summary>
        /// Adds one frame. The first frame sets the size of the GIF; later frames must have the same
        /// size. Returns false if Start has not succeeded or the frame is null.
        /// </summary>
        public bool AddFrame(Bitmap im)
        {
            if (im == null || fs == null)
            {
                return false;
            }
            Image<Bgra32> frame = ToImage(im);
            frame.Frames.RootFrame.Metadata.GetGifMetadata().FrameDelay = delay;
            if (gif == null)
            {
                gif = frame;
            }
            else
            {
                gif.Frames.AddFrame(frame.Frames.RootFrame);
                frame.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Encodes the frames added so far into the file and closes it. Returns false if nothing
        /// was started or no frame was added.
        /// </summary>
        public bool Finish()
        {
            if (fs == null)
            {
                return false;
            }
            bool ok = false;
            try
            {
                if (gif != null)
                {
                    // ImageSharp counts plays: 1 writes no loop block, 0 loops forever.
                    gif.Metadata.GetGifMetadata().RepeatCount = (ushort)(repeat < 0 ? 1 : repeat);
                    gif.SaveAsGif(fs, new GifEncoder { ColorTableMode = GifColorTableMode.Local });
                    ok = true;
                }
            }
            finally
            {
                fs.Close();
                fs = null;
                if (gif != null)
                {
                    gif.Dispose();
                    gif = null;
                }
            }
            return ok;
        }

        private static Image<Bgra32> ToImage(Bitmap im)
        {
            int w = im.Width;
            int h = im.Height;
            // 32bpp ARGB lies in memory as B, G, R, A, which is Bgra32.
            BitmapData data = im.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                byte[] pixels = new byte[w * 4 * h];
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), pixels, y * w * 4, w * 4);
                }
                return SixLabors.ImageSharp.Image.LoadPixelData<Bgra32>(pixels, w, h);
            }
            finally
            {
                im.UnlockBits(data);
            }
        }
    }
}
