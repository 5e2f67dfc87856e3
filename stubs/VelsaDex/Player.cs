// Stands in for the video engine (VelsaDex CFMediaPlayer): the player, its visualizer and audiblizer, their
// init arguments, images, normalization helpers and the engine's start-up and shut-down calls.
// Nothing is decoded or drawn. The player keeps its playlist and speed, and while the speed is not zero a
// clock moves the play head at the playlist's frame rate and calls the play-head callbacks, as playback would.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace VelsaDex
{
    public class CFMediaPlayerManaged : IDisposable
    {
        public const int OK = 0;
        /// <summary>Returned where a decoded picture would be needed.</summary>
        internal const int NoPicture = 1;

        CFMediaPlayerPlayListManaged playList;
        int playSpeed;
        uint resolution;
        readonly List<CFMediaPlayerVisualizerManaged> visualizers = new List<CFMediaPlayerVisualizerManaged>();
        readonly List<CFMediaPlayerPlayListUIControlStoryboardOpenGLManaged> uiControls = new List<CFMediaPlayerPlayListUIControlStoryboardOpenGLManaged>();
        CFMediaPlayerAudiblizerManaged audiblizer;
        readonly List<CFMediaPlayer_uint32_t_ProcedureDelegate> frameIndexRequests = new List<CFMediaPlayer_uint32_t_ProcedureDelegate>();
        readonly List<CFMediaPlayerProcedureDelegate> stoppedInternallyRequests = new List<CFMediaPlayerProcedureDelegate>();
        readonly object sync = new object();
        Timer clock;
        volatile bool ticking;

        public static void AcquireStatics() { }
        public static void ReleaseStatics() { }

        public void InitManaged() { }
        public void SetResolution(uint resolutionArg) { resolution = resolutionArg; }
        public void SetAsyncFailureCancelThreshold(int threshold) { }
        public void SetAsyncRenderPipelineQueueDepth(uint depth) { }
        public void SetImageManagerTargetImageQuantity(uint quantity) { }

        public void SetPlayList(CFMediaPlayerPlayListManaged playListArg)
        {
            SetPlaySpeed(0);
            lock (sync) { playList = playListArg; }
        }

        public unsafe void GetPlaySpeed(int* speed) { *speed = playSpeed; }

        /// <summary>A non-zero speed starts the clock; zero stops it. Callbacks run outside the lock.</summary>
        public void SetPlaySpeed(int speed)
        {
            CFMediaPlayerPlayListManaged list;
            int started = -1;
            lock (sync)
            {
                list = playList;
                playSpeed = list == null ? 0 : speed;
                if (playSpeed == 0 && clock != null)
                {
                    clock.Dispose();
                    clock = null;
                    started = 0;
                }
                else if (playSpeed != 0 && clock == null)
                {
                    double fps = list.FramesPerSecond > 0.0 ? list.FramesPerSecond : 30.0;
                    int period = Math.Max(1, (int)Math.Round(1000.0 / fps));
                    clock = new Timer(Tick, null, period, period);
                    started = 1;
                }
            }
            if (list != null && started >= 0)
                list.CallPlayHeadStateCallbacks((uint)started);
        }

        void Tick(object unused)
        {
            CFMediaPlayerPlayListManaged list;
            bool stopped = false;
            lock (sync)
            {
                list = playList;
                if (list == null || playSpeed == 0 || ticking) return;
                ticking = true;
                uint frames = list.PlayableFrames;
                double location = list.playHead + (frames > 1 ? (double)playSpeed / (frames - 1) : Math.Sign(playSpeed));
                if (location >= 1.0 || location <= 0.0)
                {
                    location = CFMediaPlayerPlayListManaged.Clamp(location);
                    stopped = true;
                }
                list.SetNormalizedPlayHeadLocation(location, false);
            }
            try
            {
                list.CallPlayHeadLocationCallbacks();
                CallFrameIndexCallbacks(list);
                if (stopped)
                {
                    SetPlaySpeed(0);
                    foreach (CFMediaPlayerProcedureDelegate d in stoppedInternallyRequests.ToArray()) d();
                }
            }
            finally
            {
                ticking = false;
            }
        }

        void CallFrameIndexCallbacks(CFMediaPlayerPlayListManaged list)
        {
            if (list == null) return;
            uint frame = list.PlayHeadFrame;
            foreach (CFMediaPlayer_uint32_t_ProcedureDelegate d in frameIndexRequests.ToArray()) d(frame);
        }

        public void SetNormalizedPlayHeadLocation(double location)
        {
            CFMediaPlayerPlayListManaged list = playList;
            if (list == null) return;
            list.SetNormalizedPlayHeadLocation(location, true);
            CallFrameIndexCallbacks(list);
        }

        public void CallPlayHeadLocationCallbacks()
        {
            CFMediaPlayerPlayListManaged list = playList;
            if (list == null) return;
            list.CallPlayHeadLocationCallbacks();
            CallFrameIndexCallbacks(list);
        }

        public void AddFrameIndexPlayHeadLocationNotificationRequest(CFMediaPlayer_uint32_t_ProcedureDelegate request) { if (request != null) frameIndexRequests.Add(request); }
        public void AddPlaybackStoppedInternallyNotificationRequest(CFMediaPlayerProcedureDelegate request) { if (request != null) stoppedInternallyRequests.Add(request); }
        public void RemovePlaybackStoppedInternallyNotificationRequest(CFMediaPlayerProcedureDelegate request) { stoppedInternallyRequests.Remove(request); }

        public int AddMediaPlayerVisualizer(CFMediaPlayerVisualizerManaged visualizer) { if (visualizer == null) return 1; visualizers.Add(visualizer); return OK; }
        public void RemoveMediaPlayerVisualizer(CFMediaPlayerVisualizerManaged visualizer) { visualizers.Remove(visualizer); }
        public int SetMediaPlayerAudiblizer(CFMediaPlayerAudiblizerManaged audiblizerArg) { audiblizer = audiblizerArg; return OK; }
        public void AddPlayListUIControlOpenGL(CFMediaPlayerPlayListUIControlStoryboardOpenGLManaged control) { if (control != null) uiControls.Add(control); }
        public void RemovePlayListUIControlOpenGL(CFMediaPlayerPlayListUIControlStoryboardOpenGLManaged control) { uiControls.Remove(control); }

        // Nothing is drawn or heard, so these have nothing to refresh or release.
        public void RefreshVideo() { }
        public void RefreshAudio() { }
        public void ClearVideo() { }
        public void ClearTitles() { }
        public void PrepareTitles() { }
        public void FlushAvailableImages() { }
        public void CloseAllFiles() { SetPlaySpeed(0); }

        /// <summary>Reading a colour needs a decoded picture, which there is none of.</summary>
        public int GetNormalizedRGB(double x, double y, uint width, int renderRequirements, out double r, out double g, out double b, bool colorCorrection)
        {
            r = g = b = 0.0;
            return NoPicture;
        }

        /// <summary>White-balance gains that make the picked colour neutral, relative to green.</summary>
        public static int GetWBFromNormalizedRGB(double r, double g, double b, out double wbR, out double wbG, out double wbB)
        {
            wbR = wbG = wbB = 1.0;
            if (r <= 0.0 || g <= 0.0 || b <= 0.0) return 1;
            wbR = g / r;
            wbB = g / b;
            return OK;
        }

        /// <summary>Nothing is drawn, so the frame is a blank BGRA picture at the playlist's frame size.</summary>
        public static int GetFrame(CFMediaPlayerPlayListStoryboardManaged playListArg, uint frameIndex, int quality, int bitDepth, int channelDepth, CFMediaPlayerImageManaged image) { return image.Fill(playListArg); }
        public static int GetSubframe(CFMediaPlayerPlayListStoryboardManaged playListArg, double location, int quality, int bitDepth, int channelDepth, CFMediaPlayerImageManaged image) { return image.Fill(playListArg); }
        public static void GetThumbnail(string fileName, uint frameIndex, uint width, uint height, uint formatId, uint flags, CFMediaPlayerImageManaged image) { }
        public static void GetThumbnail(string fileName, uint frameIndex, uint width, uint height, uint formatId, uint flags, CFMediaPlayerImporterUserDataManaged userData, CFMediaPlayerImageManaged image) { }

        public void Dispose()
        {
            SetPlaySpeed(0);
            visualizers.Clear();
            uiControls.Clear();
            frameIndexRequests.Clear();
            stoppedInternallyRequests.Clear();
        }
    }

    /// <summary>An image the engine fills: a pinned 8-bit BGRA buffer, rows packed; empty (no buffer, zero size) until filled.</summary>
    public class CFMediaPlayerImageManaged : IDisposable
    {
        GCHandle pixels;
        uint width, height;

        internal int Fill(CFMediaPlayerPlayListManaged playList)
        {
            if (playList == null || !playList.IsValid()) return CFMediaPlayerManaged.NoPicture;
            Dispose();
            width = playList.frameWidth;
            height = playList.frameHeight;
            pixels = GCHandle.Alloc(new byte[(long)width * 4 * height], GCHandleType.Pinned);
            return CFMediaPlayerManaged.OK;
        }

        public unsafe void* Buffer() { return pixels.IsAllocated ? (void*)pixels.AddrOfPinnedObject() : null; }
        public unsafe void GetWidth(uint* widthArg) { *widthArg = width; }
        public unsafe void GetHeight(uint* heightArg) { *heightArg = height; }
        public unsafe void GetPitch(uint* pitch) { *pitch = width * 4; }

        public void Dispose()
        {
            if (pixels.IsAllocated) pixels.Free();
            width = height = 0;
        }
    }

    public class CFMediaPlayerManagedOpenGLSuppliedWindowInitArg
    {
        internal IntPtr instance, window;
        public CFMediaPlayerManagedOpenGLSuppliedWindowInitArg(IntPtr instanceArg, IntPtr windowArg) { instance = instanceArg; window = windowArg; }
    }

    public class CFMediaPlayerManagedOpenGLPrepackagedInitArg
    {
        internal IntPtr instance;
        public CFMediaPlayerManagedOpenGLPrepackagedInitArg(IntPtr instanceArg) { instance = instanceArg; }
    }

    public class CFMediaPlayerVisualizerWindowsDefaultInitArgsManaged
    {
        internal IntPtr instance, window;
        public CFMediaPlayerVisualizerWindowsDefaultInitArgsManaged(IntPtr instanceArg, IntPtr windowArg) { instance = instanceArg; window = windowArg; }
    }

    /// <summary>Where the player would draw; it keeps its window and display type and maps window points to the image.</summary>
    public class CFMediaPlayerVisualizerManaged : IDisposable
    {
        IntPtr window;
        int renderType;
        bool swapEyes, letterbox = true;

        [StructLayout(LayoutKind.Sequential)]
        struct RECT { public int left, top, right, bottom; }

        [DllImport("user32.dll")]
        static extern bool GetClientRect(IntPtr hWnd, out RECT rect);

        public int InitManagedToOpenGLPlayer(int displayType, CFMediaPlayerManagedOpenGLSuppliedWindowInitArg args)
        {
            if (args == null || args.window == IntPtr.Zero) return 1;
            window = args.window;
            renderType = displayType;
            return 0;
        }

        public int InitManagedToOpenGLPlayer(OpenGLPlayerTypes displayType, CFMediaPlayerManagedOpenGLPrepackagedInitArg args, int windowPlacement)
        {
            return InitManagedToOpenGLPlayer(displayType, args, windowPlacement, 0);
        }

        public int InitManagedToOpenGLPlayer(OpenGLPlayerTypes displayType, CFMediaPlayerManagedOpenGLPrepackagedInitArg args, int windowPlacement, int zoom)
        {
            if (args == null) return 1;
            renderType = (int)displayType;
            return 0;
        }

        public int InitManagedToWindowsDefault(CFMediaPlayerVisualizerWindowsDefaultInitArgsManaged args)
        {
            if (args == null || args.window == IntPtr.Zero) return 1;
            window = args.window;
            renderType = (int)OpenGLPlayerTypes.Standard2D;
            return 0;
        }

        public int RenderType() { return renderType; }
        public void SwapEyes(bool swap) { swapEyes = swap; }
        public void SetLetterboxSuggestion(bool letterboxArg) { letterbox = letterboxArg; }
        public void ShowWindow() { }

        /// <summary>Maps a window pixel to 0..1 image coordinates, the image being fitted into the window's client area.</summary>
        public int WindowPointToNormalizedImagePoint(double x, double y, uint frameWidth, uint frameHeight, double pixelAspectRatio, out double nx, out double ny)
        {
            nx = ny = 0.0;
            RECT r;
            if (window == IntPtr.Zero || frameWidth == 0 || frameHeight == 0 || !GetClientRect(window, out r)) return 1;
            double ww = r.right - r.left, wh = r.bottom - r.top;
            if (ww <= 0 || wh <= 0) return 1;
            double imageAspect = frameWidth * (pixelAspectRatio > 0.0 ? pixelAspectRatio : 1.0) / frameHeight;
            double iw = ww, ih = wh;
            if (ww / wh > imageAspect) iw = wh * imageAspect; else ih = ww / imageAspect;
            nx = (x - (ww - iw) / 2.0) / iw;
            ny = (y - (wh - ih) / 2.0) / ih;
            return 0;
        }

        public void Dispose() { window = IntPtr.Zero; }
    }

    /// <summary>Where the player would play sound; it keeps its volume.</summary>
    public class CFMediaPlayerAudiblizerManaged : IDisposable
    {
        double volume = 1.0;
        public int InitManagedToOpenAL() { return 0; }
        public void SetNormalizedVolume(double volumeArg) { volume = volumeArg; }
        public void Dispose() { }
    }

    public static class CFMediaPlayerMediaFoundationSupportManaged
    {
        public static void Initialize() { }
        public static void Terminate() { }
    }

    public static class CFMediaPlayerExplicitIntializerManaged
    {
        /// <summary>There is no optical-flow library to load; 0 tells the editor start-up went on.</summary>
        public static int InitializeTheFoundryKronosDLL(string directory) { return 0; }
    }

    /// <summary>Keeps the editor's image callbacks, which the engine would call to load still images.</summary>
    public static class CFMediaPlayerUILayerEnabledImageAccessManaged
    {
        static CFMediaPlayer_ImagePropertiesQuery_ProcedureDelegate imagePropertiesQuery;
        static CFMediaPlayer_ImageLoadPixelData_ProcedureDelegate imageLoadPixelData;

        public static void AcquireStatics() { }
        public static void ReleaseStatics() { imagePropertiesQuery = null; imageLoadPixelData = null; }
        public static void SetImagePropertiesQueryDelegate(CFMediaPlayer_ImagePropertiesQuery_ProcedureDelegate d) { imagePropertiesQuery = d; }
        public static void SetImageLoadPixelDataDelegate(CFMediaPlayer_ImageLoadPixelData_ProcedureDelegate d) { imageLoadPixelData = d; }
    }

    public static class CFMediaPlayerNormalizationManaged
    {
        public static double Normalize(double value, double maximum) { return maximum == 0.0 ? 0.0 : value / maximum; }
        public static double Denormalize(double normalized, double maximum) { return normalized * maximum; }
        /// <summary>Slider position for a value when the slider follows value = maximum × position^power.</summary>
        public static double NormalizeUsingPowerCurve(double value, double maximum, int power) { return maximum <= 0.0 || value <= 0.0 ? 0.0 : Math.Pow(value / maximum, 1.0 / power); }
        public static double DenormalizeUsingPowerCurve(double normalized, double maximum, int power) { return normalized <= 0.0 ? 0.0 : Math.Pow(normalized, power) * maximum; }
    }
}
