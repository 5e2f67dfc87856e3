using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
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

        // The export hands the writer one BGRA frame at a time in the format it asked for, wired as
        // MediaPlayerExportWindow.PrepareToExportGIF wires it; the engine draws nothing, so the frames are blank.
        [NotOnMonoFact]
        public void ExportWritesEachFrameOfThePlayListIntoAnAnimatedGif()
        {
            CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualSolidColorManaged colour = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualSolidColorManaged();
            colour.SetDurationSeconds(0.6);
            CFMediaPlayerPlayListStoryboardManaged playList = new CFMediaPlayerPlayListStoryboardManaged();
            // 40x30 at 5 fps: 0.6 s gives 3 frames of 200 ms.
            Assert.Equal(0, playList.InitManaged(colour, 40, 30, 1, 5, 48000, 1.0));
            CFMediaPlayerExporterEncoderFileWriterGIF writer = new CFMediaPlayerExporterEncoderFileWriterGIF();
            writer.FileName = file;
            writer.DelayMilliseconds = 200;
            writer.Loop = true;
            CFMediaPlayerExporterEncoderFileWriterDotNetStubManaged stub = new CFMediaPlayerExporterEncoderFileWriterDotNetStubManaged();
            stub.InitManaged();
            Assert.Equal(0, stub.SetStubObject(writer));
            uint finished = uint.MaxValue;
            using (ManualResetEvent done = new ManualResetEvent(false))
            using (CFMediaPlayerExporterManaged exporter = new CFMediaPlayerExporterManaged())
            {
                exporter.InitManaged();
                exporter.SetEncoderFileWriterDotNetStub(stub);
                exporter.SetPlayList(playList);
                exporter.AddExportFinishedNotificationRequest(code => { finished = code; done.Set(); });
                Assert.Equal(0, exporter.Export());
                Assert.True(done.WaitOne(30000));
            }
            Assert.Equal((uint)CFMediaPlayerExporterManaged.CFMediaPlayerExportFinishedCodeManaged.kCFMediaPlayerExportFinishedCode_Success, finished);

            using (Image gif = Image.FromFile(file))
            {
                Assert.Equal(ImageFormat.Gif.Guid, gif.RawFormat.Guid);
                Assert.Equal(new Size(40, 30), gif.Size);
                Assert.Equal(3, gif.GetFrameCount(FrameDimension.Time));
                // The first frame's delay in hundredths of a second; loop count 0 is forever.
                byte[] delays = gif.GetPropertyItem(0x5100).Value;
                Assert.Equal(20, BitConverter.ToInt32(delays, 0));
                Assert.Equal(0, BitConverter.ToInt16(gif.GetPropertyItem(0x5101).Value, 0));
            }
        }
    }
}
