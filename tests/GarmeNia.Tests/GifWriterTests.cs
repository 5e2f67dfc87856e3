using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using VelsaDex;
using Xunit;

namespace GarmeNia.Tests
{
    /// <summary>
    /// The GIF writer makes its frames through WPF imaging (PresentationCore), which Mono does not
    /// have, so its test runs only on .NET Framework.
    /// </summary>
    public sealed class NotOnMonoFactAttribute : FactAttribute
    {
        public NotOnMonoFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
                Skip = "needs PresentationCore, which Mono does not have";
        }
    }

    public class GifWriterTests : IDisposable
    {
        readonly string file = Path.Combine(Path.GetTempPath(), "gif-" + Guid.NewGuid().ToString("N") + ".gif");

        public void Dispose()
        {
            File.Delete(file);
        }

        // The export hands the writer one BGRA frame at a time in the format it asked for.
        [NotOnMonoFact]
        public unsafe void ExportWritesTheDrawnFramesAsAnAnimatedGif()
        {
            Color[] colours = { Color.Red, Color.Lime, Color.Blue };
            CFMediaPlayerExporterEncoderFileWriterGIF writer = new CFMediaPlayerExporterEncoderFileWriterGIF();
            writer.FileName = file;
            writer.DelayMilliseconds = 200;
            writer.Loop = true;
            int colorSpace, bitDepth;
            writer.GetColorSpace(&colorSpace);
            writer.GetBitDepth(&bitDepth);

            Assert.Equal(0, writer.Start());
            foreach (Color colour in colours)
            {
                using (Bitmap frame = new Bitmap(40, 30, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    using (Graphics g = Graphics.FromImage(frame))
                    {
                        g.Clear(colour);
                        g.FillRectangle(Brushes.White, 10, 10, 10, 10);
                    }
                    BitmapData data = frame.LockBits(new Rectangle(0, 0, 40, 30), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    int result = writer.EncodeAndWrite(data.Scan0.ToPointer(), 40, 30, colorSpace, bitDepth, 0, (ulong)(data.Stride * 30),
                        null, 0, 2, 48000, 0, 0, 0);
                    frame.UnlockBits(data);
                    Assert.Equal(0, result);
                }
            }
            Assert.Equal(0, writer.Stop());

            using (Image gif = Image.FromFile(file))
            {
                Assert.Equal(ImageFormat.Gif.Guid, gif.RawFormat.Guid);
                Assert.Equal(colours.Length, gif.GetFrameCount(FrameDimension.Time));
                // The first frame's delay in hundredths of a second; loop count 0 is forever.
                byte[] delays = gif.GetPropertyItem(0x5100).Value;
                Assert.Equal(20, BitConverter.ToInt32(delays, 0));
                Assert.Equal(0, BitConverter.ToInt16(gif.GetPropertyItem(0x5101).Value, 0));
                for (int i = 0; i < colours.Length; i++)
                {
                    gif.SelectActiveFrame(FrameDimension.Time, i);
                    using (Bitmap shown = new Bitmap(gif))
                    {
                        Assert.Equal(colours[i].ToArgb(), shown.GetPixel(2, 2).ToArgb());
                        Assert.Equal(Color.White.ToArgb(), shown.GetPixel(15, 15).ToArgb());
                    }
                }
            }
        }
    }
}
