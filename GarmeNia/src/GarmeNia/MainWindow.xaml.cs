using System;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using VelsaDex;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace GarmeNia
{
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        /// <summary>
        /// Handle to Windows shell function that gets a system directory
        /// </summary>
        /// <param name="lpszPath">Return in which path is stored</param>
        /// <param name="nFolder">Which system directory</param>
        /// <param name="fCreate">Should it be created if missing</param>
        /// <returns>Boolean indicates success</returns>
        [DllImport("shell32.dll")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, 
            [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// Custom numeric formats for the value text boxes. They round half away from zero, so
        /// 0.125 shows as "0", "0.1", "0.13" and "0.125" under these four strings in order.
        /// </summary>
        private const string TextBoxFormatStringXpt0 = "{0:0}";
        private const string TextBoxFormatStringXpt1 = "{0:0.0}";
        private const string TextBoxFormatStringXpt2 = "{0:0.00}";
        private const string TextBoxFormatString3 = "{0:0.000}";

        /// <summary>
        /// Upper limit on the number of entries kept in the recent-projects list.
        /// </summary>
        private const int MAX_RECENT_PROJECTS = 10;

        /// <summary>
        /// The size below which we automatically revert to synchronous rendering for renders that are 15 frames or shorter.
        /// </summary>
        private const uint maxRenderWidthUsingAsyncRenderer = 3000;

        /// <summary>
        /// The size below which we automatically revert to synchronous rendering for renders that are 15 frames or shorter
        /// </summary>
        private const uint maxRenderHeightUsingAsyncRenderer = 2000;

        /// <summary>
        /// How many times should we attempt to reload the template?
        /// </summary>
        private const uint MaxNumTemplateReloadTries = 2;

        /* enum & const parameter for SHGetSpecialFolderPath */
        // CSIDL_FONTS:  windows\fonts
        private const int CSIDL_FONTS = 0x0014;

        /// <summary>
        /// Brings the given window to the foreground.
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns>true or false</returns>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Win32 ShowWindow. nCmdShow is a standard show command, and the result reports whether
        /// the window was visible before the call, not whether the call succeeded.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Handle to copy/paste window
        /// </summary>
        private CustomCopy copyWindow;

        /// <summary>
        /// Holds the current state of the workflow we are presenting to the user
        /// </summary>
        private WorkflowState _currentState;
        /// <summary>
        /// Starts out treating the active clip as the source clip until something assigns another
        /// ActiveClipType.
        /// </summary>
        private ActiveClipType activeClipType = ActiveClipType.T_SOURCE_CLIP;
        /// <summary>
        /// Managed wrappers around the native media player pieces. Each one is null until it is
        /// created, so code that runs before setup has to tolerate null.
        /// </summary>
        private VelsaDex.CFMediaPlayerManaged mediaPlayer;
        private VelsaDex.CFMediaPlayerVisualizerManaged visualizer;
        private VelsaDex.CFMediaPlayerVisualizerManaged visualizerSecondaryFullscreen;
        private VelsaDex.CFMediaPlayerPlayListStoryboardManaged playList;
        private VelsaDex.CFMediaPlayerPlayListAssetEditingStoryboardManaged playListAssetEditing;
        private VelsaDex.CFMediaPlayerAudiblizerManaged audiblizer;

        private VelsaDex.CFMediaPlayerPlayListUIControlStoryboardOpenGLManaged playListUIControl;

        /// <summary>
        /// Inhibit counters are kept as long rather than bool, so nested suppressions can be
        /// counted and each suppression is released separately.
        /// </summary>
        private long autosaveInhibit;
        private long updateInhibit;

        private VelsaDex.WindowHost mediaPlayerWindowHost;
        private VelsaDex.WindowHost playListUIControlWindowHost;

        /// <summary>
        /// Each background worker below uses the same three fields: the Thread, a bool that keeps
        /// its loop going, and an AutoResetEvent that wakes it. An AutoResetEvent releases one
        /// waiting thread and then resets itself, so several Set calls made before the worker wakes
        /// produce only one pass.
        /// </summary>
        private CFMediaPlayer_uint32_t_ProcedureDelegate playListFrameIndexUpdateDelegate;
        private Thread playListFrameIndexUpdateThread;
        private bool playListFrameIndexUpdateThreadRunning;
        private AutoResetEvent playListFrameIndexUpdateThreadAutoResetEvent;
        /// <summary>
        /// Frame indices are unsigned, so they cannot go below zero, and subtracting past zero
        /// wraps around to a very large value instead.
        /// </summary>
        private uint playListFrameIndex;

        private CFMediaPlayer_uint32_t_ProcedureDelegate clipFrameIndexUpdateDelegate;
        private Thread clipFrameIndexUpdateThread;
        private bool clipFrameIndexUpdateThreadRunning;
        private AutoResetEvent clipFrameIndexUpdateThreadAutoResetEvent;
        private uint clipFrameIndex;

        /// <summary>
        /// This running flag has no access modifier, so it is private like the rest.
        /// </summary>
        private Thread refreshVideoThread;
        bool refreshVideoThreadRunning;
        private AutoResetEvent refreshVideoThreadAutoResetEvent;

        private Thread clipFrameRefreshThread;
        private bool clipFrameRefreshThreadRunning;
        private AutoResetEvent clipFrameRefreshThreadAutoResetEvent;

        private Thread getPlayHeadLocationThread;
        private bool getPlayHeadLocationThreadRunning;
        private AutoResetEvent getPlayHeadLocationThreadAutoResetEvent;
        private Thread scrollUpdateThread;
        private bool scrollUpdateThreadRunning;
        private AutoResetEvent scrollUpdateThreadAutoResetEvent;
        /// <summary>
        /// The last scroll position handed to the scroll-update worker.
        /// </summary>
        private int scrollX;
        private int scrollY;
        private Thread autoscrollUpdateThread;
        private bool autoscrollUpdateThreadRunning;
        private AutoResetEvent autoscrollUpdateThreadAutoResetEvent;
        /// <summary>
        /// The last autoscroll position handed to the autoscroll worker, kept apart from the manual
        /// scroll values above.
        /// </summary>
        private int autoscrollX;
        private int autoscrollY;

        private Thread playListSelectionChangeThread;
        private bool playListSelectionChangeThreadRunning;
        private AutoResetEvent playListSelectionChangeAutoResetEvent;

        private CFMediaPlayerProcedureDelegate mediaPlayerPlaybackStoppedInternallyDelegate;
        private CFMediaPlayer_voidptr_ProcedureDelegate playListChangedDelegate;

        private CFMediaPlayer_FileNameQuery_ProcedureDelegate fileNameQueryDelegate;
        private CFMediaPlayer_FileNameQuery_ProcedureDelegate templatePathQueryDelegate;

        private CFMediaPlayer_uint32_t_ProcedureDelegate cursorUpdatedDelegate;
        private CFMediaPlayer_FontPropertiesQuery_ProcedureDelegate fontPropertiesQueryDelegate;

        private CFMediaPlayer_ExtractAssetEditingPlayListNotification_ProcedureDelegate extractAssetEditingPlayListNotificationDelegate;
        private CFMediaPlayerProcedureDelegate releaseAssetEditingPlayListNotificationDelegate;

        private CFMediaPlayerProcedureDelegate setRalneRioMetadataToDefaultNotificationDelegate;

        private CFMediaPlayerProcedureDelegate autoscrollDelegate;
        private CFMediaPlayerProcedureDelegate playListPropertiesChangedDelegate;

        /// <summary>
        /// Current monitor state of the player.
        /// </summary>
        private VelsaDex.MonitorState monitorState;
        /// <summary>
        /// Looping and channel start at false and 0 through C# field defaults.
        /// </summary>
        private bool looping;
        private int channel;
        private bool playerWindowMouseActionEntryManipulationUnderway;
        /// <summary>
        /// No import player exists until one is created. Callers must check for null.
        /// </summary>
        private IntelPlayer importPlayer = null;
        private VelsaDex.WindowHost importMediaPlayerWindowHost;

        /// <summary>
        /// License Object
        /// </summary>
        License myLicense;
        /// <summary>
        /// Secondary windows start as null and are created only when needed.
        /// </summary>
        private DeviceWindow deviceWindow = null;
        private ActivationWindow activationWindow = null;
        private LaunchWindow launchWindow = null;
        bool bLaunchWindow = true;//boolean flag to control whether launch-window will pop-up
        /// <summary>
        /// Set once the template browser has been shown, so the code can tell a first showing from
        /// a later one.
        /// </summary>
        bool bHasShownTemplateBrowser = false;
        bool bIsEditingTemplate;
        string currentTemplateFile;
        /// <summary>
        /// Being readonly, this message ID can only be assigned in a constructor or initializer, so
        /// it stays fixed for the life of the window.
        /// </summary>
        private readonly int queryCancelAutoPlayWndProcMessageID;
        private const int WM_DEVICECHANGE = 0x0219;
        private DebugMessageController debugMessageController;

        /// <summary>
        /// To determine if we need to flip the tag marks in the playlistUIControl.
        /// </summary>
        bool bFlipImage = false;
        /// <summary>
        /// Assumed present until shown otherwise.
        /// </summary>
        bool bQuickTimePresent = true;
        /// <summary>
        /// In and out points and the frame count start at 0 through their initializers. Being
        /// ulong, they are never negative.
        /// </summary>
        ulong inPoint = 0;
        ulong outPoint = 0;
        ulong framesSinceMidnight = 0;

        /// <summary>
        /// Loading, keyframe inhibition and fullscreen state all start at C# defaults: false, 0 and
        /// false.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// A count rather than a flag, so suppressions of automatic keyframe creation can nest.
        /// </summary>
        private long inhibitAddingKeyframes;
        private bool fullscreenVideo;
        private System.Windows.Media.Brush backgroundbrush;
        /// <summary>
        /// Remembers a window state so it can be restored later.
        /// </summary>
        private System.Windows.WindowState lastWindowState;
        private double currentFrameRate;
        /// <summary>
        /// Playback is not restarted unless this is set.
        /// </summary>
        private bool bRestartPlayback = false;
        /// <summary>
        /// Modes for mouse interaction on the image. They start false, so no tool is active by
        /// default.
        /// </summary>
        private bool isPickingWB;
        private bool isPointingImage;
        private bool isZoomingImage;
        private bool isRotatingImage;
        /// <summary>
        /// Starts false, meaning no title edit item is being changed.
        /// </summary>
        private bool modifyingTitleEditItem = false;
        private bool bPlaylistUIControlLoaded;
        /// <summary>
        /// Starts enabled, unlike most of the flags here.
        /// </summary>
        private bool fluxEnabled = true;

        /// <summary>
        /// Handle to modal window
        /// </summary>
        private Window modalWindow;

        /// <summary>
        /// Boolean if modal window is closing
        /// </summary>
        public bool modalWindowClosing;

        /// <summary>
        /// Title caching is off by default.
        /// </summary>
        private bool useTitleCaching = false;

        /// <summary>
        /// Protected, so a derived class can also reach the import thread. It is null until an
        /// import starts.
        /// </summary>
        protected System.Threading.Thread fileImportThread  = null;
        /// <summary>
        /// Queue watcher thread, null until it is started.
        /// </summary>
        System.Threading.Thread queueWatcherThread = null;

        /// <summary>
        /// Mouse position at start of drag operation
        /// </summary>
        private System.Windows.Point dragStartPosition;

        /// <summary>
        /// Records that the selection changed, so the change can be handled later.
        /// </summary>
        private bool selectionChanged;

        /// <summary>
        /// Two foreground brushes kept for switching text between white and grey.
        /// </summary>
        private System.Windows.Media.SolidColorBrush whiteForeground;
        private System.Windows.Media.SolidColorBrush greyForeground;
        /// <summary>
        /// Margin of the player window, kept so it can be put back later.
        /// </summary>
        private System.Windows.Thickness playerWindowMargin;

        /// <summary>
        /// Mux Process handle
        /// </summary>
        private Process muxProcess;

        #region Adorner data members
        /// <summary>
        /// Null until an adorner layer is obtained.
        /// </summary>
        private AdornerLayer adornerLayer;
        #endregion
        #region Presets Updater
        /// <summary>
        /// downloads latest presets if those are newer than local ones
        /// </summary>
        private PresetsUpdater presetsUpdater;
        #endregion

        /// <summary>
        /// Starts false, meaning no edit-list scroll is in progress.
        /// </summary>
        private bool editListBoxScrollInProgress = false;
        private bool playlistUIControlMouseMove;

        /// <summary>
        /// The object that handles the tracking of analytics,
        /// using the JalteTor analytics library
        /// </summary>
        private AnalyticsManager analyticsManager;
        /// <summary>
        /// The presets view is off by default.
        /// </summary>
        private bool bEnablePresetsView = false;

        /// <summary>
        /// Transcoding progress window used while a template is loaded.
        /// </summary>
        private TranscodingProgressWindow templateTranscodingProgress;
        /// <summary>
        /// Counter that starts at zero for template reload attempts. MaxNumTemplateReloadTries
        /// above holds the limit of 2.
        /// </summary>
        private uint templateReloadIter = 0;

        /// <summary>
        /// Will store the info about the templates
        /// </summary>
        private TemplateBrowserWindow tbw;

        /// <summary>
        /// The thread which does all of the UI updates while playing or scrubbing
        /// </summary>
        private Thread timelineUpdateThread;
        /// <summary>
        /// The value of the timeline updated by the thread that updates it
        /// </summary>
        private double timelineLocation;
        /// <summary>
        /// Controls whether the "update timeline" thread runs or not
        /// </summary>
        private bool timelineThreadRunning;

        /// <summary>
        /// Thread used for updates, null until it is started.
        /// </summary>
        private Thread updateThread;

        #region Auto-save
        /// <summary>
        /// Our AutoSave variables
        /// </summary>
        private static System.Timers.Timer autoSaveTimer = null;

        /// <summary>
        /// Delegate for the bounding-box-updated notification from the play list.
        /// </summary>
        private CFMediaPlayerProcedureDelegate playListBoundingBoxUpdatedDelegate;
        #endregion

        /// <summary>
        /// Flag indicating into which textbox the user double-clicked
        /// </summary>
        bool speedLabelDoubleClicked;
    }
}
