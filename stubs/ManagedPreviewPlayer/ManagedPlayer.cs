// Stand-in for ManagedPreviewPlayer.ManagedPlayer, the native preview player that the editor's
// IntelPlayer wraps for the import room. A player is not rebuilt here: nothing is decoded or drawn.
// It keeps the loaded file, window, position, speed, volume, mute and flip; while playing, the
// position runs on with the clock at the play speed up to the file's duration. Positions are in
// reference time (100 ns units), as IntelPlayer's callers use them; the duration and the frame
// length come from the .mp4/.mov header (mvhd, and the video track's mdhd and stts).
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ManagedPreviewPlayer
{
    public class ManagedPlayer : IDisposable
    {
        private const long Second = 10000000L;

        private string fileName;
        private IntPtr window;
        private long position;
        private long duration;
        private long frameLength;
        private double speed = 1.0;
        private int volume;
        private bool muted;
        private bool flipped;
        private int width;
        private int height;
        private readonly Stopwatch clock = new Stopwatch();

        public void initManaged()
        {
        }

        public unsafe void SetWindow(void* hwnd)
        {
            window = new IntPtr(hwnd);
        }

        /// <summary>
        /// Returns false if the file does not exist or cannot be read.
        /// </summary>
        public bool LoadFile(string file)
        {
            CloseFile();
            try
            {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        ReadMovieHeader(fs);
                    }
                    catch (EndOfStreamException)
                    {
                        // Not an .mp4/.mov, or cut short: the file plays with what was read.
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            fileName = file;
            return true;
        }

        public void CloseFile()
        {
            Stop();
            fileName = null;
            position = duration = frameLength = 0;
        }

        public void Play()
        {
            if (fileName != null && !clock.IsRunning)
                clock.Restart();
        }

        public void Pause()
        {
            position = CurrentPosition();
            clock.Reset();
        }

        public void Stop()
        {
            Pause();
        }

        public void SetPosition(long pos)
        {
            bool playing = clock.IsRunning;
            position = Clamp(pos);
            if (playing)
                clock.Restart();
        }

        public unsafe void GetPosition(long* pos)
        {
            *pos = CurrentPosition();
        }

        public unsafe void GetNormalizedPosition(double* pos)
        {
            *pos = duration > 0 ? (double)CurrentPosition() / duration : 0.0;
        }

        public unsafe void GetDuration(long* dur)
        {
            *dur = duration;
        }

        public void StepFrame(uint frames)
        {
            Pause();
            position = Clamp(position + frames * frameLength);
        }

        /// <summary>
        /// Tags mark positions for the native player's own overlay; with nothing drawn there is
        /// nothing to mark.
        /// </summary>
        public void TagValue(int tag, int value)
        {
        }

        public unsafe void GetPlaySpeed(double* spd)
        {
            *spd = speed;
        }

        public void SetPlaySpeed(double spd)
        {
            bool playing = clock.IsRunning;
            Pause();
            speed = spd;
            if (playing)
                Play();
        }

        /// <summary>
        /// Volume from -10000 (silence) to 0 (loudest).
        /// </summary>
        public void SetVolume(int vol)
        {
            volume = vol;
        }

        public void Mute(bool mute)
        {
            muted = mute;
        }

        public void FlipVideo(bool flip)
        {
            flipped = flip;
        }

        public void Resize(int w, int h)
        {
            width = w;
            height = h;
        }

        public void OnSize()
        {
        }

        public void Dispose()
        {
            CloseFile();
            window = IntPtr.Zero;
        }

        private long CurrentPosition()
        {
            if (!clock.IsRunning)
                return position;
            return Clamp(position + (long)(clock.Elapsed.Ticks * speed));
        }

        private long Clamp(long pos)
        {
            if (pos < 0)
                return 0;
            return pos > duration ? duration : pos;
        }

        /// <summary>
        /// Reads the movie duration from mvhd and the frame length of the first video track from
        /// its mdhd time scale and first stts entry. Other files keep a duration of 0.
        /// </summary>
        private void ReadMovieHeader(Stream s)
        {
            BinaryReader r = new BinaryReader(s);
            long moovEnd;
            long moov = FindBox(r, 0, s.Length, "moov", out moovEnd);
            if (moov < 0)
                return;
            long end;
            long mvhd = FindBox(r, moov, moovEnd, "mvhd", out end);
            if (mvhd >= 0)
            {
                ulong scale, units;
                ReadTimeHeader(r, mvhd, out scale, out units);
                if (scale > 0)
                    duration = (long)(units * (double)Second / scale);
            }
            long trakEnd;
            for (long trak = FindBox(r, moov, moovEnd, "trak", out trakEnd); trak >= 0; trak = FindBox(r, trakEnd, moovEnd, "trak", out trakEnd))
            {
                long mdiaEnd, hdlrEnd, mdhdEnd, minfEnd, stblEnd = 0, sttsEnd;
                long mdia = FindBox(r, trak, trakEnd, "mdia", out mdiaEnd);
                if (mdia < 0)
                    continue;
                long hdlr = FindBox(r, mdia, mdiaEnd, "hdlr", out hdlrEnd);
                if (hdlr < 0)
                    continue;
                s.Position = hdlr + 8;
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "vide")
                    continue;
                long mdhd = FindBox(r, mdia, mdiaEnd, "mdhd", out mdhdEnd);
                long minf = FindBox(r, mdia, mdiaEnd, "minf", out minfEnd);
                long stbl = minf < 0 ? -1 : FindBox(r, minf, minfEnd, "stbl", out stblEnd);
                long stts = stbl < 0 ? -1 : FindBox(r, stbl, stblEnd, "stts", out sttsEnd);
                if (mdhd < 0 || stts < 0)
                    return;
                ulong scale, units;
                ReadTimeHeader(r, mdhd, out scale, out units);
                s.Position = stts + 4;
                if (scale > 0 && ReadUInt32(r) > 0)
                {
                    ReadUInt32(r);
                    frameLength = (long)(ReadUInt32(r) * (double)Second / scale);
                }
                return;
            }
        }

        /// <summary>
        /// Finds the first box of the given type between start and end and returns where its
        /// contents begin, or -1.
        /// </summary>
        private static long FindBox(BinaryReader r, long start, long end, string type, out long boxEnd)
        {
            long at = start;
            while (at + 8 <= end)
            {
                r.BaseStream.Position = at;
                ulong size = ReadUInt32(r);
                string name = Encoding.ASCII.GetString(r.ReadBytes(4));
                long header = 8;
                if (size == 1)
                {
                    size = ((ulong)ReadUInt32(r) << 32) | ReadUInt32(r);
                    header = 16;
                }
                else if (size == 0)
                {
                    size = (ulong)(end - at);
                }
                if (size < (ulong)header)
                    break;
                boxEnd = at + (long)size;
                if (name == type)
                    return at + header;
                at = boxEnd;
            }
            boxEnd = end;
            return -1;
        }

        /// <summary>
        /// Reads the time scale and duration of an mvhd or mdhd box (version 0 or 1).
        /// </summary>
        private static void ReadTimeHeader(BinaryReader r, long at, out ulong scale, out ulong units)
        {
            r.BaseStream.Position = at;
            byte version = r.ReadByte();
            r.ReadBytes(3);
            if (version == 1)
            {
                r.ReadBytes(16);
                scale = ReadUInt32(r);
                units = ((ulong)ReadUInt32(r) << 32) | ReadUInt32(r);
            }
            else
            {
                r.ReadBytes(8);
                scale = ReadUInt32(r);
                units = ReadUInt32(r);
            }
        }

        private static uint ReadUInt32(BinaryReader r)
        {
            byte[] b = r.ReadBytes(4);
            if (b.Length < 4)
                throw new EndOfStreamException();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }
    }
}
