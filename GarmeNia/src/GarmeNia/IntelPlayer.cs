/*
 * Wraps a native preview player object, which is created and initialized in each constructor.
 * Every method except LoadFile returns early when the player is null, so after Close they do
 * nothing until LoadFile recreates it. Loading a file plays, pauses and rewinds it to position 0.
 * Seeks with waiting on are throttled to one per 100 ms, and a seek after frame stepping first
 * runs play and pause again.
 */
using System;
using ManagedPreviewPlayer;

namespace GarmeNia
{
    public class IntelPlayer
    {
        private String name;

        /// <summary>
        /// Time of the last seek that went through, used for the 100 ms throttle.
        /// </summary>
        private DateTime last;

        /// <summary>
        /// Set by StepFrames and cleared by the next seek that passes the throttle.
        /// </summary>
        private Boolean lastStepped;

        public String filename { get { return name; } }

        public IntPtr windowPointer;

        private ManagedPlayer myPlayer;

        public IntelPlayer()
        {
            myPlayer = new ManagedPlayer();
            myPlayer.initManaged();
            last = DateTime.Now;
        }

        public unsafe IntelPlayer(IntPtr hwnd)
        {
            windowPointer = hwnd;
            myPlayer = new ManagedPlayer();
            myPlayer.initManaged();
            myPlayer.SetWindow(hwnd.ToPointer());
            last = DateTime.Now;
        }

        public IntelPlayer(String fileName)
        {
            name = fileName;
            myPlayer = new ManagedPlayer();
            myPlayer.initManaged();
            myPlayer.LoadFile(name);
            last = DateTime.Now;
        }

        /// <summary>
        /// Recreates the player if Close has disposed it. On a successful load, it plays, pauses,
        /// seeks to 0 and calls TagValue(0, 0). Any exception gives false, with name already
        /// updated.
        /// </summary>
        public Boolean LoadFile(String fileName)
        {
            try
            {
                name = fileName;
                if (myPlayer == null)
                {
                    myPlayer = new ManagedPlayer();
                    myPlayer.initManaged();
                }
                if(myPlayer.LoadFile(name))
                {
                    myPlayer.Play();
                    myPlayer.Pause();
                    myPlayer.SetPosition(0L);
                    myPlayer.TagValue(0, 0);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;   
            }
            
        }

        public void CloseFile()
        {
            if (myPlayer == null)
                return;
            myPlayer.CloseFile();
        }

        /// <summary>
        /// windowPointer is stored even when the player is gone, but LoadFile does not apply it to
        /// a recreated player.
        /// </summary>
        public unsafe void UpdateWindow(IntPtr hwnd)
        {
            windowPointer = hwnd;
            if (myPlayer == null)
                return;
            myPlayer.SetWindow(hwnd.ToPointer());
        }

        public void SeekToPosition(long pos)
        {
            SeekToPosition(pos, true);
        }

        /// <summary>
        /// With wait true, a seek within 100 ms of the last accepted one is dropped, not queued;
        /// e.g. seeks at 0, 40 and 120 ms keep the first and third. Passing false skips the
        /// throttle but still updates last.
        /// </summary>
        public void SeekToPosition(long pos, Boolean wait)
        {
            if (myPlayer == null)
                return;
            if ((wait) && (DateTime.Now < (last.AddMilliseconds(100))))
                return;
            if (lastStepped)
            {
                lastStepped = false;
                myPlayer.Play();
                myPlayer.Pause();
            }
            myPlayer.SetPosition(pos);
            last = DateTime.Now;
        }

        /// <summary>
        /// Both values are truncated to int for the native call.
        /// </summary>
        public void TagValue(long tag, long value)
        {
            if (myPlayer == null)
                return;
            myPlayer.TagValue((int)tag, (int)value);
        }

        /// <summary>
        /// frames is cast to uint, so a negative count wraps to a large positive value.
        /// </summary>
        public void StepFrames(long frames)
        {
            if (myPlayer == null)
                return;
            myPlayer.StepFrame((uint)frames);
            lastStepped = true;
        }

        public unsafe long GetPosition()
        {
            if (myPlayer == null)
                return 0;
            long pos = 0;
            myPlayer.GetPosition(&pos);
            return pos;
        }

        public unsafe double GetNormalizedPosition()
        {
            if (myPlayer == null)
                return 0.0;
            double pos = 0.0;
            myPlayer.GetNormalizedPosition(&pos);
            return pos;
        }
        public unsafe long GetDuration()
        {
            if (myPlayer == null)
                return 0;
            long duration = 0;
            myPlayer.GetDuration(&duration);
            return duration;
        }

        public unsafe double GetPlayRate()
        {
            if (myPlayer == null)
                return 0.0;
            double rate;
            myPlayer.GetPlaySpeed(&rate);
            return rate;
        }

        public void SetPlayRate(double spd)
        {
            if (myPlayer == null)
                return;
            myPlayer.SetPlaySpeed(spd);
        }


        public void Play()
        {
            if (myPlayer == null)
                return;
            myPlayer.Play();
        }

        public void Pause()
        {
            if (myPlayer == null)
                return;
            myPlayer.Pause();
        }

        public void Stop()
        {
            if (myPlayer == null)
                return;
            myPlayer.Stop();
        }

        /// <summary>
        /// Stops, disposes and nulls the player, turning every guarded method into a no-op until
        /// LoadFile builds a new one.
        /// </summary>
        public void Close()
        {
            if (myPlayer == null)
                return;
            myPlayer.Stop();
            myPlayer.Dispose();
            myPlayer = null;
        }


        // volume is a scalar value between 0.0 (silence) and 1.0 (loudest)
        // this function converts the (vol) scalar to a 
        // player volume value, where 0 := silence (-10,000) and 1 := loudest (0);

        public void SetVolume(double vol)
        {
            if (myPlayer == null)
                return;
            double volume;

            // e.g. 0.25 gives (1 - 0.5) * -5000 = -2500 and 1.0 gives 0, while tiny positive
            // values approach -5000; only 0 or less jumps to -10000. Values above 1 turn positive,
            // e.g. 4 gives 5000.
            if (vol > 0)
            {
                // y = (1-sqrt(x)) * -5000   from (0,1] to (-5000,0]
                volume = (1 - Math.Sqrt(vol)) * -5000;
            }
            else
            {
                volume = -10000;
            }

            myPlayer.SetVolume((int)volume);
        }


        public void Mute(Boolean mute)
        {
            if (myPlayer == null)
                return;
            myPlayer.Mute(mute);
        }

        public void RefreshVideo()
        {
            if (myPlayer == null)
                return;
            myPlayer.OnSize();
        }

        public void ResizeVideo(int width, int height)
        {
            if (myPlayer == null)
                return;
            myPlayer.Resize(width, height);
        }
        /// <summary>
        /// After flipping, it re-seeks to the current position with the throttle off, which also
        /// clears any pending step state.
        /// </summary>
        public void FlipVideo(bool flip)
        {
            if (myPlayer == null)
                return;

            myPlayer.FlipVideo(flip);

            SeekToPosition(this.GetPosition(), false);
        }
    }
}
