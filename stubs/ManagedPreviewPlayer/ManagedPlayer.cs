// Stand-in for ManagedPreviewPlayer.ManagedPlayer, the native preview player that the editor's
// IntelPlayer wraps for the import room. A player is not rebuilt here: nothing is decoded or drawn.
// It keeps the loaded file, window, position, speed, volume, mute and flip; while playing, the
// position runs on with the clock at the play speed up to the file's duration. Positions are in
// reference time (100 ns units), as IntelPlayer's callers use them; the duration and the frame
// length are what the engine's file-info probe (stubs/VelsaDex) reads from the file's header.
using System;
using System.Diagnostics;
using VelsaDex;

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
        public unsafe bool LoadFile(string file)
        {
            CloseFile();
            using (CFMediaPlayerFileInfoManaged info = new CFMediaPlayerFileInfoManaged())
            {
                if (info.InitManaged(file) != 0)
                    return false;
                uint rate, scale, frames;
                if (info.GetVideoFrameRateAndScale(&rate, &scale) == 0 && info.GetVideoNumberOfFrames(&frames) == 0 && scale > 0)
                {
                    frameLength = (long)((double)rate * Second / scale);
                    duration = (long)((double)frames * rate * Second / scale);
                }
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
    }
}
