// Stands in for the video engine (VelsaDex CFMediaPlayer): the exporter and its encoder file writers.
// Nothing is rendered or encoded. The exporter checks it has a playlist and a writer, then on its own thread
// reports progress over the playlist's frames and finishes with Success (or Cancelled), as the engine reports.
// A .NET writer object (the editor's GIF writer) is asked its pixel format, started, handed one blank frame per
// frame of the playlist at the playlist's frame size, and stopped, where the engine would do so.
using System;
using System.Collections.Generic;
using System.Threading;

namespace VelsaDex
{
    /// <summary>A writer implemented in .NET that the exporter drives. Methods return 0 on success.</summary>
    public interface CFMediaPlayerExporterEncoderFileWriterDotNetStubObject
    {
        int Start();
        int Stop();
        int Cancel();
        int ErrorOut(int explicitError);
        unsafe int GetColorSpace(int* cSpc);
        unsafe int GetBitDepth(int* bd);
        unsafe int EncodeAndWrite(void* pixelBuffer, UInt32 width, UInt32 height, int cSpcEnum, int bdEnum,
            UInt32 numAC, UInt64 pixelBufferSize, void* audioBuffer, UInt32 numFrames, UInt32 numChannels, UInt32 sampleRate, int audioBdEnum, int audioEndianEnum, Int64 audioBufferSize);
    }

    public class CFMediaPlayerExporterEncoderFileWriterManaged : IDisposable
    {
        public enum CFMediaPlayerExporterVideoCodecManaged
        {
            kCFMediaPlayerExporterVideoCodec_h264_AVCHigh41 = 1,
            kCFMediaPlayerExporterVideoCodec_CFHD = 2
        }

        public enum CFMediaPlayerExporterAudioCodecManaged
        {
            kCFMediaPlayerExporterAudioCodec_mpeg4_AAC = 1
        }

        internal string fileName;
        internal int videoCodec, renderRequirements, resolution;

        public int InitManagedToH264MP4(int videoCodecArg, int audioCodec, uint videoBitrate, uint gopLength, int audioBitrate)
        {
            videoCodec = videoCodecArg;
            return 0;
        }

        public int InitManagedToCFHDIntermediateAVI(int videoCodecArg, int a, int b, int quality, int bitDepth, int audioChannels, int c, int d)
        {
            videoCodec = videoCodecArg;
            return 0;
        }

        public int InitManagedToCFHDIntermediateMOV(int videoCodecArg, int a, int b, int quality, int bitDepth, int audioChannels, int c, int d)
        {
            videoCodec = videoCodecArg;
            return 0;
        }

        public int SetFileName(string fileNameArg) { fileName = fileNameArg; return string.IsNullOrEmpty(fileNameArg) ? 1 : 0; }
        public int SetRenderRequirements(int requirements) { renderRequirements = requirements; return 0; }
        public int SetResolution(int resolutionArg) { resolution = resolutionArg; return 0; }
        public void Dispose() { }
    }

    public class CFMediaPlayerExporterEncoderFileWriterDotNetStubManaged : IDisposable
    {
        internal CFMediaPlayerExporterEncoderFileWriterDotNetStubObject stubObject;
        internal string fileName;
        internal int renderRequirements, resolution;

        public int InitManaged() { return 0; }
        public int SetStubObject(CFMediaPlayerExporterEncoderFileWriterDotNetStubObject stub) { stubObject = stub; return stub == null ? 1 : 0; }
        public int SetFileName(string fileNameArg) { fileName = fileNameArg; return string.IsNullOrEmpty(fileNameArg) ? 1 : 0; }
        public int SetRenderRequirements(int requirements) { renderRequirements = requirements; return 0; }
        public int SetResolution(int resolutionArg) { resolution = resolutionArg; return 0; }
        public void Dispose() { stubObject = null; }
    }

    public class CFMediaPlayerExporterManaged : IDisposable
    {
        public enum CFMediaPlayerExportFinishedCodeManaged
        {
            kCFMediaPlayerExportFinishedCode_Success = 0,
            kCFMediaPlayerExportFinishedCode_Cancelled = 1,
            kCFMediaPlayerExportFinishedCode_CouldNotBeginExport = 2
        }

        // Progress is reported in this many steps, a few milliseconds apart.
        const int ProgressSteps = 100;

        CFMediaPlayerPlayListStoryboardManaged playList;
        CFMediaPlayerExporterEncoderFileWriterManaged writer;
        CFMediaPlayerExporterEncoderFileWriterDotNetStubManaged stubWriter;
        readonly List<CFMediaPlayer_double_ProcedureDelegate> progressRequests = new List<CFMediaPlayer_double_ProcedureDelegate>();
        readonly List<CFMediaPlayer_uint32_t_ProcedureDelegate> finishedRequests = new List<CFMediaPlayer_uint32_t_ProcedureDelegate>();
        Thread exportThread;
        volatile bool cancelled;

        public int InitManaged() { return 0; }
        public int InitManaged(int renderQuality) { return 0; }
        public int SetEncoderFileWriter(CFMediaPlayerExporterEncoderFileWriterManaged writerArg) { writer = writerArg; return 0; }
        public int SetEncoderFileWriterDotNetStub(CFMediaPlayerExporterEncoderFileWriterDotNetStubManaged stub) { stubWriter = stub; return 0; }
        public int SetPlayList(CFMediaPlayerPlayListStoryboardManaged playListArg) { playList = playListArg; return 0; }
        public void AddNormalizedExportProgressNotificationRequest(CFMediaPlayer_double_ProcedureDelegate request) { if (request != null) progressRequests.Add(request); }
        public void AddExportFinishedNotificationRequest(CFMediaPlayer_uint32_t_ProcedureDelegate request) { if (request != null) finishedRequests.Add(request); }

        /// <summary>Returns 0 once the export has begun; the outcome arrives through the finished notification.</summary>
        public unsafe int Export()
        {
            if (playList == null || !playList.IsValid() || (writer == null && (stubWriter == null || stubWriter.stubObject == null)) || exportThread != null)
                return (int)CFMediaPlayerExportFinishedCodeManaged.kCFMediaPlayerExportFinishedCode_CouldNotBeginExport;
            cancelled = false;
            CFMediaPlayerExporterEncoderFileWriterDotNetStubObject stub = stubWriter == null ? null : stubWriter.stubObject;
            // The only pixel format made is 8-bit BGRA, which is what the enums name.
            int colorSpace = 0, bitDepth = 0;
            if (stub != null && (stub.GetColorSpace(&colorSpace) != 0 || stub.GetBitDepth(&bitDepth) != 0
                                 || colorSpace != (int)ColorSpace.BGRA || bitDepth != (int)PixelFormat.GreyScale || stub.Start() != 0))
                return (int)CFMediaPlayerExportFinishedCodeManaged.kCFMediaPlayerExportFinishedCode_CouldNotBeginExport;
            CFMediaPlayerPlayListStoryboardManaged list = playList;
            exportThread = new Thread(() => Run(list, stub));
            exportThread.IsBackground = true;
            exportThread.Start();
            return 0;
        }

        /// <summary>Each progress step hands the writer the frames that fall within it, in the format it asked for; every frame is the same blank picture.</summary>
        unsafe void Run(CFMediaPlayerPlayListStoryboardManaged list, CFMediaPlayerExporterEncoderFileWriterDotNetStubObject stub)
        {
            uint frames = list.PlayableFrames, width = list.frameWidth, height = list.frameHeight, handed = 0;
            byte[] blank = new byte[stub == null ? 0 : (long)width * 4 * height];
            int written = 0;
            fixed (byte* pixels = blank)
                for (int step = 1; step <= ProgressSteps && !cancelled && written == 0; step++)
                {
                    Thread.Sleep(10);
                    for (uint due = (uint)((ulong)frames * (uint)step / ProgressSteps); stub != null && handed < due && !cancelled && written == 0; handed++)
                        written = stub.EncodeAndWrite(pixels, width, height, (int)ColorSpace.BGRA, (int)PixelFormat.GreyScale, 0, (ulong)blank.Length, null, 0, 0, list.audioRate, 0, 0, 0);
                    foreach (CFMediaPlayer_double_ProcedureDelegate d in progressRequests.ToArray()) d((double)step / ProgressSteps);
                }
            CFMediaPlayerExportFinishedCodeManaged code = cancelled ? CFMediaPlayerExportFinishedCodeManaged.kCFMediaPlayerExportFinishedCode_Cancelled
                                                                    : CFMediaPlayerExportFinishedCodeManaged.kCFMediaPlayerExportFinishedCode_Success;
            if (stub != null)
            {
                if (cancelled) stub.Cancel();
                else if (written != 0) { stub.ErrorOut(written); code = (CFMediaPlayerExportFinishedCodeManaged)3; }
                else if (stub.Stop() != 0) code = (CFMediaPlayerExportFinishedCodeManaged)3;
            }
            foreach (CFMediaPlayer_uint32_t_ProcedureDelegate d in finishedRequests.ToArray()) d((uint)code);
        }

        public void CancelExport() { cancelled = true; }

        public void Dispose()
        {
            cancelled = true;
            Thread t = exportThread;
            if (t != null && t != Thread.CurrentThread) t.Join(2000);
            progressRequests.Clear();
            finishedRequests.Clear();
        }
    }
}
