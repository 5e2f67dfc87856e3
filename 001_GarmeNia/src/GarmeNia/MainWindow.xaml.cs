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
using BitMiracle.LibTiff.Classic;
using VelsaDex;
using ColorPicker;
using JalteTor.UpdaterLib;
using IGPLib;
using IGPLib.Curves;
using Ionic.Zip;
using LibCFRW;
using LibCFUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UpdaterLib;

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

        // Default code
        internal MainWindow Window;
        /// <summary>
        /// The fields from here on are the named elements of the window's XAML. Because the class
        /// implements IComponentConnector, they are filled in when the markup is connected, and
        /// they stay null until then.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.RowDefinition TopRow;
        internal System.Windows.Controls.RowDefinition CenterRow;
        internal System.Windows.Controls.RowDefinition BottomRow;
        internal System.Windows.Controls.ColumnDefinition LeftColumn;
        internal System.Windows.Controls.ColumnDefinition CenterColumn;
        internal System.Windows.Controls.ColumnDefinition RightColumn;

        // Header
        internal System.Windows.Controls.Button HelpButton;
        internal System.Windows.Controls.Grid HeaderGrid;
        internal System.Windows.Shapes.Rectangle MenuBackgroundRectangle;

        /// <summary>
        /// Main menu bar. The MenuItem fields below follow its submenu order.
        /// </summary>
        internal System.Windows.Controls.Menu MainMenu;

        // Menu Hierarchy
        internal System.Windows.Controls.MenuItem FileMenuItem;
        /// <summary>
        /// File menu entries.
        /// </summary>
        internal System.Windows.Controls.MenuItem NewProjectMenuItem;
        internal System.Windows.Controls.MenuItem OpenProjectMenuItem;
        internal System.Windows.Controls.MenuItem SaveProjectMenuItem;
        internal System.Windows.Controls.MenuItem SaveProjectAsMenuItem;
        internal System.Windows.Controls.MenuItem RecentProjectsMenuItem;
        internal System.Windows.Controls.MenuItem LoadTemplateMenuItem;
        internal System.Windows.Controls.MenuItem ExportMenuItem;
        internal System.Windows.Controls.MenuItem ExportMovieMenuItem;
        internal System.Windows.Controls.MenuItem ExportStillImageMenuItem;
        internal System.Windows.Controls.MenuItem ExitMenuItem;

        /// <summary>
        /// Edit menu entries.
        /// </summary>
        internal System.Windows.Controls.MenuItem EditMenuItem;
        internal System.Windows.Controls.MenuItem RedoMenuItem;
        internal System.Windows.Controls.MenuItem UndoMenuItem;
        internal System.Windows.Controls.MenuItem CopyMenuItem;
        internal System.Windows.Controls.MenuItem PasteMenuItem;
        internal System.Windows.Controls.MenuItem CustomPasteMenuItem;
        internal System.Windows.Controls.MenuItem SelectAllMenuItem;
        internal System.Windows.Controls.MenuItem ClearPlaylistMenuItem;
        internal System.Windows.Controls.MenuItem PreferencesMenuItem;


        /// <summary>
        /// Help menu entries.
        /// </summary>
        internal System.Windows.Controls.MenuItem HelpMenuItem;
        internal System.Windows.Controls.MenuItem LaunchWindowMenuItem;
        internal System.Windows.Controls.MenuItem LaunchImportTutorialMenuItem;
        internal System.Windows.Controls.MenuItem LaunchEditTutorialMenuItem;
        internal System.Windows.Controls.MenuItem UserManualMenuItem;
        internal System.Windows.Controls.MenuItem HelpPageMenuItem;
        internal System.Windows.Controls.MenuItem JalteTorAccountMenuItem;

        // Top menu button set
        internal System.Windows.Controls.Grid RoomButtonGrid;
        /// <summary>
        /// Step buttons for the three stages of the workflow, each with its canvas, texts and
        /// active arrow.
        /// </summary>
        internal System.Windows.Controls.StackPanel StateButtonStackPanel;
        internal System.Windows.Controls.Button Step1Button;
        internal System.Windows.Controls.Canvas Step1Canvas;
        internal System.Windows.Controls.TextBlock Step1Text;
        internal System.Windows.Controls.TextBlock ImportConvertText;
        internal System.Windows.Controls.Image Step1ArrowActive;

        internal System.Windows.Controls.Button Step2Button;
        internal System.Windows.Controls.Canvas Step2Canvas;
        internal System.Windows.Controls.TextBlock Step2Text;
        internal System.Windows.Controls.TextBlock Edit3DText;
        internal System.Windows.Controls.Image Step2ArrowActive;

        internal System.Windows.Controls.Button Step3Button;
        internal System.Windows.Controls.Canvas Step3Canvas;
        internal System.Windows.Controls.TextBlock Step3Text;
        internal System.Windows.Controls.TextBlock ExportText;
        internal System.Windows.Controls.Image Step3ArrowActive;

        internal System.Windows.Controls.Grid LogoGrid;
        internal System.Windows.Controls.Image JalteTorLogoV20;
        internal System.Windows.Controls.TextBlock UpperRightStatusText;
       
        #region Window upper-left UI
        /// <summary>
        /// Player area: mute button, in/out display and edit buttons.
        /// </summary>
        internal System.Windows.Controls.Grid PlayerGrid;
        internal System.Windows.Controls.Grid ControlsCanvas;
        internal System.Windows.Controls.Button MuteButton;
        internal System.Windows.Controls.StackPanel InOutSplitStack;
        internal System.Windows.Controls.StackPanel InOutStack;
        internal System.Windows.Controls.StackPanel InStack;
        internal System.Windows.Controls.TextBlock InLabel;
        internal System.Windows.Controls.TextBlock InText;
        internal System.Windows.Controls.StackPanel OutStack;
        internal System.Windows.Controls.TextBlock OutLabel;
        internal System.Windows.Controls.TextBlock OutText;
        internal System.Windows.Controls.StackPanel SegmentDurationStack;
        internal System.Windows.Controls.TextBlock SegmentDurationLabel;
        internal System.Windows.Controls.TextBlock SegmentDurationText;
        internal System.Windows.Controls.StackPanel EditControlsStack;
        internal System.Windows.Controls.Button EditSplitButton;
        internal System.Windows.Controls.Button EditPrevButton;
        internal System.Windows.Controls.Button EditNextButton;
        internal System.Windows.Controls.Button SetInButton;
        internal System.Windows.Controls.Button SetOutButton;
        internal System.Windows.Shapes.Rectangle InOutStackRectangle;

        /// <summary>
        /// Shows time pointed to by playhead
        /// </summary>
        internal System.Windows.Controls.Label CurrentTimeLabel;
        /// <summary>
        /// Total duration shown next to the current time.
        /// </summary>
        internal System.Windows.Controls.Label TotalDurationLabel;

        /// <summary>
        /// Holds both media control button sets
        /// </summary>
        internal System.Windows.Controls.Grid MediaButtonsGrid;

        #region Default (100%) set of media controls
        /// <summary>
        /// Transport buttons, loop toggle and volume controls of the default media control set.
        /// </summary>
        internal System.Windows.Controls.StackPanel MediaButtonsStackPanel;
        internal System.Windows.Controls.Button MediaRewind;
        internal System.Windows.Controls.Button MediaBack;
        internal System.Windows.Controls.Grid PlayPauseGrid;
        internal System.Windows.Controls.Button MediaPlayPause;
        internal System.Windows.Controls.Button MediaPauseButton;
        internal System.Windows.Controls.Button MediaForward;
        internal System.Windows.Controls.Button MediaFastFwd;
        internal System.Windows.Controls.Primitives.ToggleButton LoopToggleButton;
        internal System.Windows.Controls.Grid VolumeGrid;
        internal System.Windows.Controls.Button VolumeDownButton;
        internal System.Windows.Controls.Slider VolumeSlider;
        internal System.Windows.Controls.Button VolumeUpButton;
        #endregion

        /// <summary>
        /// The Media slider grid
        /// </summary>
        internal System.Windows.Controls.Grid MediaSliderGrid;

        /// <summary>
        /// Position slider, with canvases for chapter marks, timeline and tag marks layered on it.
        /// </summary>
        internal System.Windows.Controls.Slider MediaSlider;
        internal System.Windows.Controls.Canvas CanvasChapterMarks;
        internal System.Windows.Controls.Canvas CanvasTimeline;
        internal System.Windows.Controls.Canvas CanvasTagMarks;
        internal System.Windows.Controls.Button FullScreenButton;
        #region Player and canvas items
        /// <summary>
        /// Background rectangle behind the video, and the source temporal control.
        /// </summary>
        internal System.Windows.Shapes.Rectangle VideoBackground;
        internal VelsaDex.SourceTemporalControl sourceTemporalControl;
        #endregion
        #endregion
        #region Window top-right UI
        /// <summary>
        /// The command buttons and status area at top right
        /// </summary>
        internal System.Windows.Controls.Grid ConversionSettingsGrid;
        /// <summary>
        /// Convert button, output naming and flip settings.
        /// </summary>
        internal System.Windows.Controls.Canvas SettingsCanvas;
        internal System.Windows.Controls.Button ConvertButton;
        internal System.Windows.Controls.StackPanel SaveClipStackPanel;
        internal System.Windows.Controls.TextBlock SaveClipText;
        internal System.Windows.Controls.TextBlock AddMultipleText;
        internal System.Windows.Controls.TextBlock UpdateClipText;
        internal System.Windows.Controls.Canvas AddClipPlus;
        internal System.Windows.Controls.TextBlock OutputDirectoryTextBox;
        internal System.Windows.Controls.Button OutputDirectoryBrowseButton;
        internal System.Windows.Controls.TextBox OutputBaseNameTextBox;
        internal System.Windows.Controls.Button AdvancedSettingsButton;
        internal System.Windows.Controls.Button FlipImageButton;
        internal System.Windows.Controls.CheckBox FlipCheckbox;

        /// <summary>
        /// Import and conversion queue area.
        /// </summary>
        internal System.Windows.Controls.Grid ImportGrid;
        internal System.Windows.Controls.Border ImportBorder;
        internal System.Windows.Controls.Canvas ImportCanvas;
        internal System.Windows.Controls.Grid ConversionBinGrid;
        internal System.Windows.Controls.Border ExportBorder;
        internal System.Windows.Controls.TextBlock ConversionListText;
        internal System.Windows.Controls.ListBox ConversionListBox;
        internal System.Windows.Controls.Button ConversionStartStopButton;

        #region Console modalities
        /// <summary>
        /// Captions whose visibility switches between the process and stop states of the conversion
        /// button.
        /// </summary>
        internal System.Windows.Controls.Grid ProcessFor3DGrid;
        internal System.Windows.Controls.TextBlock ProcessText;
        internal System.Windows.Controls.TextBlock ForText;
        internal System.Windows.Controls.TextBlock ThreeDText;
        internal System.Windows.Controls.TextBlock ConvertText;
        internal System.Windows.Controls.Grid StopConversionGrid;
        internal System.Windows.Controls.TextBlock StopText;
        #endregion

        /// <summary>
        /// Buttons for deleting one queued conversion or clearing them all.
        /// </summary>
        internal System.Windows.Controls.StackPanel ExportLowerStack;
        internal System.Windows.Controls.StackPanel ExportQueueButtonsStack;
        internal System.Windows.Controls.Button DeleteConversionClipButton;
        internal System.Windows.Controls.Button ConversionClearAllButton;

        /// <summary>
        /// Labels and texts in the details expander for the selected conversion entry: source and
        /// destination size, rate, audio, quality and flip.
        /// </summary>
        internal System.Windows.Controls.Expander ConversionDetailsExpander;
        internal System.Windows.Controls.Label DetailsInLabel;
        internal System.Windows.Controls.Label DetailsOutLabel;
        internal System.Windows.Controls.Label DetailsOriginalLabel;
        internal System.Windows.Controls.Label DetailsOutputLabel;
        internal System.Windows.Controls.TextBlock DetailsInPointText;
        internal System.Windows.Controls.TextBlock DetailsOutPointText;
        internal System.Windows.Controls.StackPanel DetailsOriginStack;
        internal System.Windows.Controls.TextBlock DetailsInLeftText;
        internal System.Windows.Controls.TextBlock DetailsInRightText;
        internal System.Windows.Controls.TextBlock DetailsSrcFrameSizeLabel;

        internal System.Windows.Controls.TextBlock DetailsSrcFrameSizeText;
        internal System.Windows.Controls.Label DetailsSrcFrameRateLabel;
        internal System.Windows.Controls.TextBlock DetailsSrcFrameRateText;
        internal System.Windows.Controls.TextBlock DetailsAudioLabel;
        internal System.Windows.Controls.TextBlock DetailsDstAudioText;
        internal System.Windows.Controls.StackPanel DetailsOutStack;
        internal System.Windows.Controls.TextBlock DetailsOutNameText;
        internal System.Windows.Controls.TextBlock DetailsQualityLabel;
        internal System.Windows.Controls.TextBlock DetailsQualityText;

        internal System.Windows.Controls.TextBlock DetailsDstFrameSizeLabel;
        internal System.Windows.Controls.TextBlock DetailsDstFrameSizeText;
        internal System.Windows.Controls.TextBlock DetailsDstFrameRateLabel;
        internal System.Windows.Controls.TextBlock DetailsDstFrameRateText;
        internal System.Windows.Controls.TextBlock DetailsFlippedLabel;
        internal System.Windows.Controls.TextBlock DetailsFlippedText;
        /// <summary>
        /// Button for moving on to step two, with its caption parts.
        /// </summary>
        internal System.Windows.Controls.Button ProceedToStep2Button;
        internal System.Windows.Controls.TextBlock ProceedText;
        internal System.Windows.Controls.TextBlock ToStepText;
        internal System.Windows.Controls.TextBlock ColonText;
        internal System.Windows.Controls.TextBlock TwoText;
        internal System.Windows.Controls.Label DimensionsLabel;
        /// <summary>
        /// Two radio buttons that choose between the source name and a custom output name.
        /// </summary>
        internal System.Windows.Controls.RadioButton SourceNameRadio;
        internal System.Windows.Controls.RadioButton CustomNameButton;
        internal System.Windows.Controls.Image SaveAndAdd;

        /// <summary>
        /// Overall progress bar
        /// </summary>
        internal System.Windows.Controls.ProgressBar ConversionProgressBar;
        /// <summary>
        /// Text label shown beside the progress bar.
        /// </summary>
        internal System.Windows.Controls.TextBlock ConversionProgressLabel;
        #endregion
        #region Window left-pane UI
        /// <summary>
        /// Left pane import bin, its context menu entries and the auto-add option.
        /// </summary>
        internal System.Windows.Controls.Grid ImportBinGrid;
        internal System.Windows.Controls.Button ImportOpenFileButton;
        internal System.Windows.Controls.StackPanel ImportNewFiles;
        internal System.Windows.Controls.TextBlock SaveClipText2;
        internal System.Windows.Controls.Canvas AddClipPlus2;
        internal System.Windows.Controls.ListBox ImportListBox;
        internal System.Windows.Controls.MenuItem ImportListBoxImportFiles;
        internal System.Windows.Controls.MenuItem ImportListBoxManualImport;
        internal System.Windows.Controls.Button ImportClearAllButton;
        internal System.Windows.Controls.Button DeleteImportClipButton;
        internal System.Windows.Controls.CheckBox AutoAddCheckBox;
        #endregion
        #region Window right-pane UI
        /// <summary>
        /// Right pane: splitter and the adjustments grid, which is split into rows.
        /// </summary>
        internal System.Windows.Controls.GridSplitter RightGridSplitter;
        internal System.Windows.Controls.Grid RightColumnGrid;

        internal System.Windows.Controls.Grid AMControlsGrid;
        internal System.Windows.Controls.RowDefinition AMGlobalRow;
        internal System.Windows.Controls.RowDefinition AMImageControlsRow;
        internal System.Windows.Controls.RowDefinition AMPresetsRow;
        internal System.Windows.Controls.RowDefinition AMButtonRow;
        internal System.Windows.Controls.Border AdjustmentsBorder;
        internal System.Windows.Controls.Canvas AdjustmentsCanvas;
        /// <summary>
        /// Playback quality, aspect ratio and view-mode selectors.
        /// </summary>
        internal System.Windows.Controls.ScrollViewer ModeScroller;
        internal System.Windows.Controls.StackPanel AdjustmentsStackPanel;
        internal System.Windows.Controls.Grid PlaybackStackPanel;
        internal System.Windows.Controls.ComboBox QualityComboBox;
        internal System.Windows.Controls.ComboBoxItem AutoResComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem FullResComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem HalfResComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem QuarterResComboBoxItem;
        internal System.Windows.Controls.Grid AspectStackPanel;
        internal System.Windows.Controls.ComboBox AspectComboBox;
        internal System.Windows.Controls.ComboBoxItem Aspect1x1ComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem Aspect4x3ComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem Aspect3x2ComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem Aspect5x3ComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem Aspect16x9ComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem Aspect17x9ComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem Aspect2x1ComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem Aspect12x5ComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem Aspect8x3ComboBoxItem;
        internal System.Windows.Controls.Grid ViewStackPanel;
        internal System.Windows.Controls.ComboBox DisplayFormatComboBox;
        /// <summary>
        /// Swap-channels menu items inside the view and secondary display selectors.
        /// </summary>
        internal System.Windows.Controls.MenuItem InternalSwapChannelsMenuItem;
        internal System.Windows.Controls.ComboBoxItem ViewMode_LeftEye;
        internal System.Windows.Controls.ComboBoxItem ViewMode_RightEye;
        internal System.Windows.Controls.ComboBoxItem ViewMode_Anaglyph_RC;
        internal System.Windows.Controls.ComboBoxItem ViewMode_Anaglyph_RC_BW;
        internal System.Windows.Controls.ComboBoxItem ViewMode_Anaglyph_RC_Opt;
        internal System.Windows.Controls.ComboBoxItem ViewMode_Anaglyph_AB;
        internal System.Windows.Controls.ComboBoxItem ViewMode_Anaglyph_AB_BW;
        internal System.Windows.Controls.ComboBoxItem ViewMode_Anaglyph_GM;
        internal System.Windows.Controls.ComboBoxItem ViewMode_Anaglyph_GM_BW;
        internal System.Windows.Controls.ComboBoxItem ViewMode_Interlaced;
        internal System.Windows.Controls.MenuItem SwapChannels_Interlaced_Internal;
        internal System.Windows.Controls.ComboBoxItem ViewMode_OnionSkin;
        internal System.Windows.Controls.ComboBoxItem ViewMode_Difference;
        internal System.Windows.Controls.ComboBoxItem ViewMode_OverUnder;
        internal System.Windows.Controls.ComboBoxItem ViewMode_SxS;
        internal System.Windows.Controls.ComboBoxItem ViewMode_FreeView;
        internal System.Windows.Controls.ComboBoxItem ViewMode_PageFlip;
        internal System.Windows.Controls.Label View;
        internal System.Windows.Controls.Grid ExtDisplayStackPanel;
        /// <summary>
        /// Output mode selector for the secondary display, with the label shown when no display is
        /// available.
        /// </summary>
        internal System.Windows.Controls.ComboBox SecondaryOpenGLComboBox;
        internal System.Windows.Controls.MenuItem SecondarySwapChannelsMenuItem;
        internal System.Windows.Controls.ComboBoxItem SecondMonitorNone;
        internal System.Windows.Controls.ComboBoxItem SecondMonitorFull;
        internal System.Windows.Controls.ComboBoxItem SecondMonitorSBS;
        internal System.Windows.Controls.ComboBoxItem SecondMonitorHInterlace;
        internal System.Windows.Controls.ComboBoxItem SecondMonitorVInterlace;
        internal System.Windows.Controls.ComboBoxItem SecondMonitorNVidia;
        internal System.Windows.Controls.Label ExternalLabel;
        internal System.Windows.Controls.Label LabelNoneAvailable;
        internal System.Windows.Controls.Grid ToolsStackPanel;
        /// <summary>
        /// Scope tools with placement corners, size and opacity.
        /// </summary>
        internal System.Windows.Controls.ComboBox ToolsComboBox;
        internal System.Windows.Controls.ComboBoxItem WaveformComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem HistogramComboBoxItem;
        /// <summary>
        /// This is for the Vectorscope feature
        /// </summary>
        internal System.Windows.Controls.ComboBoxItem VectorscopeComboBoxItem;
        internal System.Windows.Controls.ComboBoxItem GridComboBoxItem;
        internal System.Windows.Controls.StackPanel ToolControlStackPanel;
        internal System.Windows.Controls.StackPanel Justification;
        internal System.Windows.Controls.CheckBox ToolEnabled;
        internal System.Windows.Controls.RadioButton TL;
        internal System.Windows.Controls.RadioButton TR;
        internal System.Windows.Controls.RadioButton BL;
        internal System.Windows.Controls.RadioButton BR;
        internal System.Windows.Controls.Label ToolSizeLabel;
        internal System.Windows.Controls.Slider ToolSizeSlider;
        internal System.Windows.Controls.Label ToolSizeNum;
        internal System.Windows.Controls.Label ToolAlphaLabel;
        internal System.Windows.Controls.Slider ToolAlphaSlider;
        internal System.Windows.Controls.Label ToolAlphaNum;
        internal System.Windows.Controls.Label ToolsLabel;
        internal System.Windows.Controls.CheckBox ToolsEnabledEye;
        /// <summary>
        /// Split position slider with step buttons.
        /// </summary>
        internal System.Windows.Controls.Grid SplitStackPanel;
        internal System.Windows.Controls.Label SplitLabel;
        internal System.Windows.Controls.Slider SplitSlider;
        internal System.Windows.Controls.Button SplitDecrementButton;
        internal System.Windows.Controls.Button SplitIncrementButton;
        /// <summary>
        /// Database selector and its new, branch, delete, import, export and sidecar buttons, with
        /// an inline panel for naming a new branch.
        /// </summary>
        internal System.Windows.Controls.Grid DatabaseStackPanel;
        internal System.Windows.Controls.ComboBox DatabaseComboBox;
        internal System.Windows.Controls.StackPanel DBStackPanel;
        internal System.Windows.Controls.StackPanel DBButtonStackPanel;
        internal System.Windows.Controls.Button NewDBButton;
        internal System.Windows.Controls.Button BranchDBButton;
        internal System.Windows.Controls.Button DeleteDBButton;
        internal System.Windows.Controls.StackPanel DBImportExportStack;
        internal System.Windows.Controls.Button ImportDBButton;
        internal System.Windows.Controls.Button ExportDBButton;
        internal System.Windows.Controls.Button SidecarDBButton;

        internal System.Windows.Controls.StackPanel NewBranchPanel;
        internal System.Windows.Controls.TextBox NewDBText;
        internal System.Windows.Controls.Button SaveDB;
        internal System.Windows.Controls.Button CancelDB;
        internal System.Windows.Controls.Label DatabaseLabel;
        internal System.Windows.Controls.Grid EyeControlStackPanel;
        /// <summary>
        /// Eye selector for 3D controls: both, left or right.
        /// </summary>
        internal System.Windows.Controls.ComboBox EyeControlComboBox;
        internal System.Windows.Controls.ComboBoxItem EyeControl_Both;
        internal System.Windows.Controls.ComboBoxItem EyeControl_LeftEye;
        internal System.Windows.Controls.ComboBoxItem EyeControl_RightEye;
        internal System.Windows.Controls.Label Controls3D;
        internal System.Windows.Controls.Grid TemplateStackPanel;
        /// <summary>
        /// Template on/off selector.
        /// </summary>
        internal System.Windows.Controls.ComboBox TemplateComboBox;
        internal System.Windows.Controls.ComboBoxItem TemplateOff;
        internal System.Windows.Controls.ComboBoxItem TemplateOn;
        internal System.Windows.Controls.Label TEMPLATE;
        internal System.Windows.Controls.GridSplitter gridSplitter;
        /// <summary>
        /// Title editor: text, font, size, fill, stroke, background, opacity, baseline, kerning,
        /// parallax and fades. Each numeric property pairs a slider, a value box and
        /// decrement/increment buttons.
        /// </summary>
        internal System.Windows.Controls.Grid TitleControlsGrid;
        internal System.Windows.Controls.Border TitleBorder;
        internal System.Windows.Controls.Canvas TitleCanvas;
        internal System.Windows.Controls.TextBlock TitleHeader;
        internal System.Windows.Controls.ScrollViewer TitleScroller;
        internal System.Windows.Controls.StackPanel titleScrollerStack;
        internal System.Windows.Controls.TextBox TitleTextBox;
        internal System.Windows.Controls.Grid TitleFontNameStack;
        internal System.Windows.Controls.Label FontNameLabel;
        internal System.Windows.Controls.ComboBox TitleFontComboBox;
        internal System.Windows.Controls.Grid TitleSizeStack;
        internal System.Windows.Controls.Label TitleSizeLabel;
        internal System.Windows.Controls.Slider TitleSizeSlider;
        internal System.Windows.Controls.TextBox TitleSizeValue;
        internal System.Windows.Controls.Button TitleSizeDecrementButton;
        internal System.Windows.Controls.Button TitleSizeIncrementButton;
        internal System.Windows.Controls.Grid TitleFillStack;
        internal System.Windows.Controls.ComboBox TitleFillColorComboBox;
        internal System.Windows.Controls.Button TitleFillColorButton;
        internal System.Windows.Shapes.Rectangle TitleFillColorRectangle;
        internal System.Windows.Controls.Label TitleFillLabel;
        internal System.Windows.Controls.Grid TitleStrokeColorStack;
        internal System.Windows.Controls.Grid TitleStrokeWidthStack;
        internal System.Windows.Controls.Slider TitleStrokeWidthSlider;
        internal System.Windows.Controls.TextBox TitleStrokeWidthValue;
        internal System.Windows.Controls.Button TitleSizeDecrementButton_Copy;
        internal System.Windows.Controls.Button TitleSizeIncrementButton_Copy;
        internal System.Windows.Controls.Button TitleStrokeColorButton;
        internal System.Windows.Shapes.Rectangle TitleStrokeColorRectangle;
        internal System.Windows.Controls.Label TitleStrokeColorLabel;
        internal System.Windows.Controls.Grid TitleBackgroundColorStack;
        internal System.Windows.Controls.Button TitleBackgroundColorButton;
        internal System.Windows.Shapes.Rectangle TitleBackgroundColorRectangle;
        internal System.Windows.Controls.Label TitleBackgroundColorLabel;
        internal System.Windows.Controls.Grid TitleOpacityStack;
        internal System.Windows.Controls.Label TitleOpacityLabel;
        internal System.Windows.Controls.Slider TitleOpacitySlider;
        internal System.Windows.Controls.TextBox TitleOpacityValue;
        internal System.Windows.Controls.Button TitleOpacityDecrementButton;
        internal System.Windows.Controls.Button TitleOpacityIncrementButton;
        internal System.Windows.Controls.Grid TitleBaselineStack;
        internal System.Windows.Controls.Label TitleBaselineLabel;
        internal System.Windows.Controls.Slider TitleBaselineSlider;
        internal System.Windows.Controls.TextBox TitleBaselineValue;
        internal System.Windows.Controls.Button TitleBaselineDecrementButton;
        internal System.Windows.Controls.Button TitleBaselineIncrementButton1;
        internal System.Windows.Controls.Grid TitleKerningStack;
        internal System.Windows.Controls.Label TitleKerningLabel;
        internal System.Windows.Controls.Slider TitleKerningSlider;
        internal System.Windows.Controls.TextBox TitleKerningValue;
        internal System.Windows.Controls.Button TitleKerningDecrementButton;
        internal System.Windows.Controls.Button TitleKerningIncrementButton;
        internal System.Windows.Controls.Grid TitleParallaxStack;
        internal System.Windows.Controls.Label TitleParallaxLabel;
        internal System.Windows.Controls.Slider TitleParallaxSlider;
        internal System.Windows.Controls.TextBox TitleParallaxValue;
        internal System.Windows.Controls.Button TitleParallaxDecrementButton;
        internal System.Windows.Controls.Button TitleParallaxIncrementButton;
        internal System.Windows.Controls.Grid TitleFadeInStack;
        internal System.Windows.Controls.Label TitleFadeInLabel;
        internal System.Windows.Controls.Slider TitleFadeInSlider;
        internal System.Windows.Controls.TextBox TitleFadeInValue;
        internal System.Windows.Controls.Button TitleFadeInDecrementButton;
        internal System.Windows.Controls.Button TitleFadeInIncrementButton;
        internal System.Windows.Controls.Grid TitleFadeOutStack;
        internal System.Windows.Controls.Label TitleFadeOutLabel;
        internal System.Windows.Controls.Slider TitleFadeOutSlider;
        internal System.Windows.Controls.TextBox TitleFadeOutValue;
        internal System.Windows.Controls.Button TitleFadeOutDecrementButton;
        internal System.Windows.Controls.Button TitleFadeOutIncrementButton;
        /// <summary>
        /// Audio level and fade controls for the audio track, using the same slider, value box and
        /// button pattern.
        /// </summary>
        internal System.Windows.Controls.Grid AudioGrid;
        internal System.Windows.Controls.Border AudioBorder;
        internal System.Windows.Controls.Canvas AudioCanvas;
        internal System.Windows.Controls.TextBlock AudioHeader;
        internal System.Windows.Controls.ScrollViewer AudioScroller;
        internal System.Windows.Controls.StackPanel AudioScrollerStack;
        internal System.Windows.Controls.Grid AudioLevelStack;
        internal System.Windows.Controls.Label AudioLevelLabel;
        internal System.Windows.Controls.Slider AudioLevelSlider;
        internal System.Windows.Controls.TextBox AudioLevelValue;
        internal System.Windows.Controls.Button AudioLevelDecrementButton;
        internal System.Windows.Controls.Button AudioLevelIncrementButton;
        internal System.Windows.Controls.Grid AudioFadeInStack;
        internal System.Windows.Controls.Label AudioFadeInLabel;
        internal System.Windows.Controls.Slider AudioFadeInSlider;
        internal System.Windows.Controls.TextBox AudioFadeInValue;
        internal System.Windows.Controls.Button TitleFadeInDecrementButton1;
        internal System.Windows.Controls.Button AudioFadeInIncrementButton;
        internal System.Windows.Controls.Grid AudioFadeOutStack;
        internal System.Windows.Controls.Label AudioFadeOutLabel;
        internal System.Windows.Controls.Slider AudioFadeOutSlider;
        internal System.Windows.Controls.TextBox AudioFadeOutValue;
        internal System.Windows.Controls.Button AudioFadeOutDecrementButton;
        internal System.Windows.Controls.Button AudioFadeOutIncrementButton;
        internal System.Windows.Controls.Grid DefaultAPStack;
        internal System.Windows.Controls.Button DefaultAP;
        /// <summary>
        /// Scrollable adjustment groups start here. Each expander has a checkbox in its header and
        /// a default button.
        /// </summary>
        internal System.Windows.Controls.Grid AMScrollerGrid;
        internal System.Windows.Controls.ScrollViewer AMScroller;
        internal System.Windows.Controls.StackPanel scrollerStack;
        internal System.Windows.Controls.Expander ExpandVF;
        internal System.Windows.Controls.Canvas VideoFadeCanvas;
        /// <summary>
        /// Buttons to halve or double the speed.
        /// </summary>
        internal System.Windows.Controls.Button SpeedHalfButton;
        internal System.Windows.Controls.Button SpeedDoubleButton;
        internal System.Windows.Controls.Grid VideoControlsGrid;
        internal System.Windows.Controls.StackPanel VideoControlsStack;
        /// <summary>
        /// Play speed, optical flow, speed-ramp, reverse and speed keyframe controls.
        /// </summary>
        internal System.Windows.Controls.Grid VideoPlaySpeedStack;
        internal System.Windows.Controls.Label VideoPlaySpeedLabel;
        internal System.Windows.Controls.Slider VideoPlaySpeedSlider;
        internal System.Windows.Controls.TextBox VideoPlaySpeedValue;
        internal System.Windows.Controls.Button VideoPlaySpeedDecrementButton;
        internal System.Windows.Controls.Button VideoPlaySpeedIncrementButton;
        internal System.Windows.Controls.StackPanel VideoCheckboxStack;
        internal System.Windows.Controls.CheckBox EnableOpticalFlowCheckBox;
        internal System.Windows.Controls.CheckBox IgnoreSpeedRampCheckBox;
        internal System.Windows.Controls.CheckBox ReverseCheckBox;
        internal System.Windows.Controls.Grid VideoSpeedControlPointStack;
        internal System.Windows.Controls.Label VideoSpeedKeyframesLabel;
        internal System.Windows.Controls.Button ResetSpeedKeyframesButton;
        internal System.Windows.Controls.Button VideoSpeedPreviousKeyframeButton;
        internal System.Windows.Controls.Button AddRemoveVideoSpeedKeyframeButton;
        internal System.Windows.Controls.Button VideoSpeedNextKeyframeButton;
        internal System.Windows.Controls.Grid VideoSpeedRatioStack;
        internal System.Windows.Controls.Label VideoSpeedRatioLabel;
        internal System.Windows.Controls.Slider VideoSpeedRatioSlider;
        internal System.Windows.Controls.TextBox VideoSpeedRatioValue;
        internal System.Windows.Controls.Button VideoSpeedRatioDecrementButton;
        internal System.Windows.Controls.Button VideoSpeedRatioIncrementButton;
        /// <summary>
        /// Fade-in and fade-out of the video.
        /// </summary>
        internal System.Windows.Controls.Grid VideoFadeInStack;
        internal System.Windows.Controls.Label VideoFadeInLabel;
        internal System.Windows.Controls.Slider VideoFadeInSlider;
        internal System.Windows.Controls.TextBox VideoFadeInValue;
        internal System.Windows.Controls.Button VideoFadeInDecrementButton;
        internal System.Windows.Controls.Button VideoFadeInIncrementButton;
        internal System.Windows.Controls.Grid VideoFadeOutStack;
        internal System.Windows.Controls.Label VideoFadeOutLabel;
        internal System.Windows.Controls.Slider VideoFadeOutSlider;
        internal System.Windows.Controls.TextBox VideoFadeOutValue;
        internal System.Windows.Controls.Button VideoFadeOutDecrementButton;
        internal System.Windows.Controls.Button VideoFadeOutIncrementButton;

        internal System.Windows.Controls.Grid DefaultVFStack;
        internal System.Windows.Controls.Button DefaultVF;
        internal System.Windows.Controls.Expander ExpandAF;
        internal System.Windows.Controls.Canvas AudioFadeCanvas;
        internal System.Windows.Controls.Grid AudioControlsGrid;
        /// <summary>
        /// Audio belonging to the video clip, which is separate from the audio track controls
        /// above.
        /// </summary>
        internal System.Windows.Controls.StackPanel VideoAudioFadeInOutStack;
        internal System.Windows.Controls.StackPanel VideoAudioFadeControlsStack;
        internal System.Windows.Controls.Grid VideoAudioLevelStack;
        internal System.Windows.Controls.Label VideoAudioLevelLabel;
        internal System.Windows.Controls.Slider VideoAudioLevelSlider;
        internal System.Windows.Controls.TextBox VideoAudioLevelValue;
        internal System.Windows.Controls.Button VideoAudioLevelDecrementButton;
        internal System.Windows.Controls.Button VideoAudioLevelIncrementButton;
        internal System.Windows.Controls.Grid VideoAudioFadeInStack;
        internal System.Windows.Controls.Label VideoAudioFadeInLabel;
        internal System.Windows.Controls.Slider VideoAudioFadeInSlider;
        internal System.Windows.Controls.TextBox VideoAudioFadeInValue;
        internal System.Windows.Controls.Button VideoAudioFadeInDecrementButton;
        internal System.Windows.Controls.Button VideoAudioFadeInIncrementButton;
        internal System.Windows.Controls.Grid VideoAudioFadeOutStack;
        internal System.Windows.Controls.Label VideoAudioFadeOutLabel;
        internal System.Windows.Controls.Slider VideoAudioFadeOutSlider;
        internal System.Windows.Controls.TextBox VideoAudioFadeOutValue;
        internal System.Windows.Controls.Button VideoAudioFadeOutDecrementButton;
        internal System.Windows.Controls.Button VideoAudioFadeOutIncrementButton;

        internal System.Windows.Controls.Grid DefaultAFStack;
        internal System.Windows.Controls.Button DefaultAF;
        internal System.Windows.Controls.Expander ExpandWS;
        internal System.Windows.Controls.Canvas WSControlsCanvas;
        internal System.Windows.Controls.StackPanel WSControlsStackPanel;
        /// <summary>
        /// Input curve selector, with a power value box for the custom entries.
        /// </summary>
        internal System.Windows.Controls.Grid InputCurveStackPanel;
        internal System.Windows.Controls.ComboBox InputCurveComboBox;
        internal System.Windows.Controls.ComboBoxItem InputCurveVideo;
        internal System.Windows.Controls.ComboBoxItem InputCurveProTune;
        internal System.Windows.Controls.ComboBoxItem InputCurveCineon;
        internal System.Windows.Controls.ComboBoxItem InputCurveCineon985;
        internal System.Windows.Controls.ComboBoxItem InputCurveLinear;
        internal System.Windows.Controls.ComboBoxItem InputCurveCustomLog;
        internal System.Windows.Controls.ComboBoxItem InputCurveCustomGamma;
        internal System.Windows.Controls.ComboBoxItem InputCurveCustomCineon;
        internal System.Windows.Controls.ComboBoxItem InputCurveCustomCineon985;
        internal System.Windows.Controls.ComboBoxItem InputCurveSI;
        internal System.Windows.Controls.ComboBoxItem InputCurveRSpace;
        internal System.Windows.Controls.ComboBoxItem InputCurveCStyle;
        internal System.Windows.Controls.ComboBoxItem InputCurveSLog;
        internal System.Windows.Controls.ComboBoxItem InputCurveLogC;
        internal System.Windows.Controls.Label InputCurveLabel;
        internal System.Windows.Controls.TextBox InputCurvePower;
        internal System.Windows.Controls.Grid OutputCurveStackPanel;
        /// <summary>
        /// Output curve selector. Its items carry the InputCurve...1 names, so a search by name
        /// finds entries in both lists.
        /// </summary>
        internal System.Windows.Controls.ComboBox OutputCurveComboBox;
        internal System.Windows.Controls.ComboBoxItem InputCurveVideo1;
        internal System.Windows.Controls.ComboBoxItem InputCurveProTune1;
        internal System.Windows.Controls.ComboBoxItem InputCurveCineon1;
        internal System.Windows.Controls.ComboBoxItem InputCurveCineon2;
        internal System.Windows.Controls.ComboBoxItem InputCurveLinear1;
        internal System.Windows.Controls.ComboBoxItem InputCurveCustomLog1;
        internal System.Windows.Controls.ComboBoxItem InputCurveCustomGamma1;
        internal System.Windows.Controls.ComboBoxItem InputCurveCustomCineon1;
        internal System.Windows.Controls.ComboBoxItem InputCurveCustomCineon2;
        internal System.Windows.Controls.ComboBoxItem InputCurveSI1;
        internal System.Windows.Controls.ComboBoxItem InputCurveRSpace1;
        internal System.Windows.Controls.ComboBoxItem InputCurveCStyle1;
        internal System.Windows.Controls.ComboBoxItem InputCurveSLog1;
        internal System.Windows.Controls.ComboBoxItem InputCurveLogC1;
        internal System.Windows.Controls.Label OutputCurveLabel;
        internal System.Windows.Controls.TextBox OutputCurvePower;
        /// <summary>
        /// Demosaic selector with ten numbered entries.
        /// </summary>
        internal System.Windows.Controls.Grid DemosaicStackPanel;
        internal System.Windows.Controls.ComboBox DemosaicComboBox;
        internal System.Windows.Controls.ComboBoxItem Demosaic0;
        internal System.Windows.Controls.TextBlock ___TextBlock___Default_;
        internal System.Windows.Controls.ComboBoxItem Demosaic1;
        internal System.Windows.Controls.ComboBoxItem Demosaic2;
        internal System.Windows.Controls.ComboBoxItem Demosaic3;
        internal System.Windows.Controls.ComboBoxItem Demosaic4;
        internal System.Windows.Controls.ComboBoxItem Demosaic5;
        internal System.Windows.Controls.ComboBoxItem Demosaic6;
        internal System.Windows.Controls.ComboBoxItem Demosaic7;
        internal System.Windows.Controls.ComboBoxItem Demosaic8;
        internal System.Windows.Controls.ComboBoxItem Demosaic9;
        internal System.Windows.Controls.Label DemosaicLabel;
        /// <summary>
        /// Saturation clip slider.
        /// </summary>
        internal System.Windows.Controls.Grid SatClipStackPanel;
        internal System.Windows.Controls.Label SatClipLabel;
        internal System.Windows.Controls.Slider SatClipSlider;
        internal System.Windows.Controls.TextBox SatClipValue;
        internal System.Windows.Controls.Button SatClipDecrementButton;
        internal System.Windows.Controls.Button SatClipIncrementButton;
        internal System.Windows.Controls.Grid DefaultWSStackPanel;
        internal System.Windows.Controls.Button DefaultWS;
        internal System.Windows.Controls.Grid ColorMatrixStackPanel;
        /// <summary>
        /// Colour matrix selector. The twelve text boxes hold a custom 3x4 matrix: three rows R, G
        /// and B, each with R, G and B columns plus an offset column.
        /// </summary>
        internal System.Windows.Controls.ComboBox MatrixCombo;
        internal System.Windows.Controls.ComboBoxItem MatrixComboItemNeutral;
        internal System.Windows.Controls.ComboBoxItem MatrixComboItemCamera;
        internal System.Windows.Controls.ComboBoxItem MatrixComboItemHERO3Silver;
        internal System.Windows.Controls.ComboBoxItem MatrixComboItemHERO3Black;
        internal System.Windows.Controls.ComboBoxItem MatrixComboItemCustom;
        internal System.Windows.Controls.Label ColorMatrixLabel;
        internal System.Windows.Controls.StackPanel CustomMatrix;
        internal System.Windows.Controls.Label CM_R_label;
        internal System.Windows.Controls.Label CM_G_label;
        internal System.Windows.Controls.Label CM_B_label;
        internal System.Windows.Controls.Label CM_O_label;
        internal System.Windows.Controls.TextBox matrixRR;
        internal System.Windows.Controls.TextBox matrixRG;
        internal System.Windows.Controls.TextBox matrixRB;
        internal System.Windows.Controls.TextBox matrixRO;
        internal System.Windows.Controls.TextBox matrixGR;
        internal System.Windows.Controls.TextBox matrixGG;
        internal System.Windows.Controls.TextBox matrixGB;
        internal System.Windows.Controls.TextBox matrixGO;
        internal System.Windows.Controls.TextBox matrixBR;
        internal System.Windows.Controls.TextBox matrixBG;
        internal System.Windows.Controls.TextBox matrixBB;
        internal System.Windows.Controls.TextBox matrixBO;
        internal System.Windows.Controls.Label CM_R_label_Copy;
        internal System.Windows.Controls.Label CM_G_label_Copy;
        internal System.Windows.Controls.Label CM_B_label_Copy;
        /// <summary>
        /// Saved matrix presets, and the panel for naming a new one.
        /// </summary>
        internal System.Windows.Controls.ComboBox MatrixPresets;
        internal System.Windows.Controls.ComboBoxItem MatrixPresetComboItem0;
        internal System.Windows.Controls.Button SaveMatrixButton;
        internal System.Windows.Controls.StackPanel SaveMatrix;
        internal System.Windows.Controls.Label SaveMatrixLabel;
        internal System.Windows.Controls.TextBox SaveMatrixNameTextbox;
        internal System.Windows.Controls.Button CommitSaveMatrix;

        /// <summary>
        /// The unified control for the 3D convergence system, panned rotation,
        /// keystone correction, depth tilt, and mask spacing
        /// </summary>
        internal System.Windows.Controls.Expander Expand3D;
        /// <summary>
        /// 3D controls: preformatted input, horizontal and vertical convergence, skew, then the
        /// premium and professional groups.
        /// </summary>
        internal System.Windows.Controls.Canvas ConvergenceControlsCanvas;
        internal System.Windows.Controls.CheckBox ControlsCheckBox3D;
        internal System.Windows.Controls.StackPanel Group3DControlsStackPanel;
        internal System.Windows.Controls.Grid PreformattedStackPanel;
        internal System.Windows.Controls.ComboBox PreformattedComboBox;
        internal System.Windows.Controls.ComboBoxItem Standard2D;
        internal System.Windows.Controls.ComboBoxItem SideBySide;
        internal System.Windows.Controls.ComboBoxItem OverUnder;
        internal System.Windows.Controls.Label PreformattedLabel;
        internal System.Windows.Controls.Grid HorizontalAlignmentStackPanel;
        internal System.Windows.Controls.Label HorizontalLabel;
        internal System.Windows.Controls.Slider HorizontalConvergenceSlider;
        internal System.Windows.Controls.TextBox HorizontalValue;
        internal System.Windows.Controls.Button HorizontalDecrementButton;
        internal System.Windows.Controls.Button HorizontalIncrementButton;
        internal System.Windows.Controls.Grid VerticalAlignmentStackPanel;
        internal System.Windows.Controls.Label VerticalLabel;
        internal System.Windows.Controls.Slider VerticalConvergenceSlider;
        internal System.Windows.Controls.TextBox VerticalValue;
        internal System.Windows.Controls.Button VerticalDecrementButton;
        internal System.Windows.Controls.Button VerticalIncrementButton;
        internal System.Windows.Controls.Grid SkewStackPanel;
        internal System.Windows.Controls.Label SkewLabel;
        internal System.Windows.Controls.Slider SkewSlider;
        internal System.Windows.Controls.TextBox SkewValue;
        internal System.Windows.Controls.Button SkewDecrementButton;
        internal System.Windows.Controls.Button SkewIncrementButton;
        internal System.Windows.Controls.StackPanel Premium3D;
        internal System.Windows.Controls.Grid DZoomStackPanel;
        internal System.Windows.Controls.Label DZoomLabel;
        internal System.Windows.Controls.Slider DZoomSlider;
        internal System.Windows.Controls.TextBox DZoomValue;
        internal System.Windows.Controls.Button DZoomDecrementButton;
        internal System.Windows.Controls.Button DZoomIncrementButton;
        internal System.Windows.Controls.StackPanel Professional3D;
        /// <summary>
        /// Keystone, depth tilt and the left and right mask sliders.
        /// </summary>
        internal System.Windows.Controls.Grid KeystoneStackPanel;
        internal System.Windows.Controls.Label KeystoneLabel;
        internal System.Windows.Controls.Slider KeystoneSlider;
        internal System.Windows.Controls.TextBox KeystoneValue;
        internal System.Windows.Controls.Button KeystoneDecrementButton;
        internal System.Windows.Controls.Button KeystoneIncrementButton;
        internal System.Windows.Controls.Grid DepthTiltStackPanel;
        internal System.Windows.Controls.Label DepthTiltLabel;
        internal System.Windows.Controls.Slider DepthTiltSlider;
        internal System.Windows.Controls.TextBox DepthTiltValue;
        internal System.Windows.Controls.Button DepthTiltDecrementButton;
        internal System.Windows.Controls.Button DepthTiltIncrementButton;
        internal System.Windows.Controls.Grid MaskLStackPanel;
        internal System.Windows.Controls.Label MaskLLabel;
        internal System.Windows.Controls.Slider MaskLSlider;
        internal System.Windows.Controls.TextBox MaskLValue;
        internal System.Windows.Controls.Button MaskLDecrementButton;
        internal System.Windows.Controls.Button MaskLIncrementButton;
        internal System.Windows.Controls.Grid MaskRStackPanel;
        internal System.Windows.Controls.Label MaskRLabel;
        internal System.Windows.Controls.Slider MaskRSlider;
        internal System.Windows.Controls.TextBox MaskRValue;
        internal System.Windows.Controls.Button MaskRDecrementButton;
        internal System.Windows.Controls.Button MaskRIncrementButton;

        // Default control
        internal System.Windows.Controls.Grid HorizontalControlPointStack;
        /// <summary>
        /// Previous, add/remove, next and reset buttons for 3D keyframes.
        /// </summary>
        internal System.Windows.Controls.Label KeyframesLabel;
        internal System.Windows.Controls.Button Reset3DKeyframe;
        internal System.Windows.Controls.Button Previous3DKeyframe;
        internal System.Windows.Controls.Button AddRemove3DKeyframeButton;
        internal System.Windows.Controls.Button Next3DKeyframe;
        internal System.Windows.Controls.Grid Default3DStackPanel;
        /// <summary>
        /// Swap-eyes and auto-zoom options, and the 3D default button.
        /// </summary>
        internal System.Windows.Controls.CheckBox SwapEyesCheckBox;
        internal System.Windows.Controls.CheckBox AutoZoomCheckBox;
        internal System.Windows.Controls.Button Default3D;


        /// <summary>
        /// The unified control to control white balance, including tint and kelvin
        /// </summary>
        internal Expander ExpandWB;
        /// <summary>
        /// From here on, types are written by short name. They resolve through the WPF using
        /// directives at the top of the file.
        /// </summary>
        internal Canvas WBControlsCanvas;
        internal CheckBox ControlsCheckBoxWB;
        internal StackPanel WBControlsStackPanel;
        /// <summary>
        /// Kelvin and tint, then the premium per-channel red, green and blue balance.
        /// </summary>
        internal Grid KelvinStackPanel;
        internal Label KelvinLabel;
        internal Slider KelvinSlider;
        internal TextBox KelvinValue;
        internal Button KelvinDecrementButton;
        internal Button KelvinIncrementButton;
        internal Grid TintStackPanel;
        internal Label TintLabel;
        internal Slider TintSlider;
        internal TextBox TintValue;
        internal Button TintDecrementButton;
        internal Button TintIncrementButton;
        internal StackPanel PremiumWB;
        internal Grid RedWBStackPanel;
        internal Label RedWBLabel;
        internal Slider RedWBSlider;
        internal TextBox RedWBValue;
        internal Button RedWBDecrementButton;
        internal Button RedWBIncrementButton;
        internal Grid GrnWBStackPanel;
        internal Label GrnWBLabel;
        internal Slider GrnWBSlider;
        internal TextBox GrnWBValue;
        internal Button GrnWBDecrementButton;
        internal Button GrnWBIncrementButton;
        internal Grid BluWBStackPanel;
        internal Label BluWBLabel;
        internal Slider BluWBSlider;
        internal TextBox BluWBValue;
        internal Button BluWBDecrementButton;
        internal Button BluWBIncrementButton;

        // Default control
        internal Grid WBControlPointStack;
        /// <summary>
        /// White balance keyframe navigation, default button and picker.
        /// </summary>
        internal Label KeyframesLabel3;
        internal Button ResetWBKeyframe;
        internal Button PreviousWBKeyframe;
        internal Button AddRemoveWBKeyframeButton;
        internal Button NextWBKeyframe;
        internal Grid DefaultWBStackPanel;
        internal Button DefaultWB;
        internal Button WBPickButton;


        /// <summary>
        /// The unified control to control the image controls including contrast,
        /// saturation, and sharpness.
        /// </summary>
        /// <remarks>
        /// Another grid is provided for professional controls. These include gain,
        /// gamma and lift, each overall and per red, green, and blue channel
        /// </remarks>
        internal Expander ExpandPR;
        internal Canvas ImageControlsCanvas;
        internal CheckBox ControlsCheckBoxIM;
        internal StackPanel ImageControlsStackPanel;
        /// <summary>
        /// Exposure, contrast, saturation and sharpen.
        /// </summary>
        internal Grid ExposureStackPanel;
        internal Label ExposureLabel;
        internal Slider ExposureSlider;
        internal TextBox ExposureValue;
        internal Button ExposureDecrementButton;
        internal Button ExposureIncrementButton;
        internal Grid ContrastStackPanel;
        internal Label ContrastLabel;
        internal Slider ContrastSlider;
        internal TextBox ContrastValue;
        internal Button ContrastDecrementButton;
        internal Button ContrastIncrementButton;
        internal Grid SaturationStackPanel;
        internal Label SaturationLabel;
        internal Slider SaturationSlider;
        internal TextBox SaturationValue;
        internal Button SaturationDecrementButton;
        internal Button SaturationIncrementButton;
        internal Grid SharpenStackPanel;
        internal Label SharpenLabel;
        internal Slider SharpenSlider;
        internal TextBox SharpenValue;
        internal Button SharpenDecrementButton;
        internal Button SharpenIncrementButton;

        // Premium UI
        internal StackPanel PremiumPR;

        /// <summary>
        /// Overall and per-channel gain.
        /// </summary>
        internal StackPanel GainPR;
        internal Grid Gain;
        internal Label GainLabel;
        internal Slider GainSlider;
        internal TextBox GainValue;
        internal Button GainDecrementButton;
        internal Button GainIncrementButton;

        internal Grid GainR;
        internal Label GainRLabel;
        internal Slider GainRSlider;
        internal TextBox GainRValue;
        internal Button GainRDecrementButton;
        internal Button GainRIncrementButton;

        internal Grid GainG;
        internal Label GainGLabel;
        internal Slider GainGSlider;
        internal TextBox GainGValue;
        internal Button GainGDecrementButton;
        internal Button GainGIncrementButton;

        internal Grid GainB;
        internal Label GainBLabel;
        internal Slider GainBSlider;
        /// <summary>
        /// This one is spelled GainBSValue, unlike its siblings, so any lookup by name has to use
        /// that exact spelling.
        /// </summary>
        internal TextBox GainBSValue;
        internal Button GainBDecrementButton;
        internal Button GainBIncrementButton;

        /// <summary>
        /// Overall and per-channel gamma.
        /// </summary>
        internal StackPanel GammaPR;
        internal Grid Gamma;
        internal Label GammaLabel;
        internal Slider GammaSlider;
        internal TextBox GammaValue;
        internal Button GammaDecrementButton;
        internal Button GammaIncrementButton;

        internal Grid GammaR;
        internal Label GammaRLabel;
        internal Slider GammaRSlider;
        internal TextBox GammaRValue;
        internal Button GammaRDecrementButton;
        internal Button GammaRIncrementButton;

        internal Grid GammaG;
        internal Label GammaGLabel;
        internal Slider GammaGSlider;
        internal TextBox GammaGValue;
        internal Button GammaGDecrementButton;
        internal Button GammaGIncrementButton;

        internal Grid GammaB;
        internal Label GammaBLabel;
        internal Slider GammaBSlider;
        internal TextBox GammaBValue;
        internal Button GammaBDecrementButton;
        internal Button GammaBIncrementButton;

        /// <summary>
        /// Overall and per-channel lift.
        /// </summary>
        internal StackPanel LiftPR;
        internal Grid Lift;
        internal Label LiftLabel;
        internal Slider LiftSlider;
        internal TextBox LiftValue;
        internal Button LiftDecrementButton;
        internal Button LiftIncrementButton;

        internal Grid LiftR;
        internal Label LiftRLabel;
        internal Slider LiftRSlider;
        internal TextBox LiftRValue;
        internal Button LiftRDecrementButton;
        internal Button LiftRIncrementButton;

        internal Grid LiftG;
        internal Label LiftGLabel;
        internal Slider LiftGSlider;
        internal TextBox LiftGValue;
        internal Button LiftGDecrementButton;
        internal Button LiftGIncrementButton;

        internal Grid LiftB;
        internal Label LiftBLabel;
        internal Slider LiftBSlider;
        internal TextBox LiftBValue;
        internal Button LiftBDecrementButton;
        internal Button LiftBIncrementButton;

        // Default control
        internal Grid ImageControlPointStack;
        /// <summary>
        /// Image keyframe navigation and default button.
        /// </summary>
        internal Label KeyframesLabel1;
        internal Button ResetImageKeyframe;
        internal Button PreviousImageKeyframe;
        internal Button AddRemoveImageKeyframeButton;
        internal Button NextImageKeyframe;
        internal Grid DefaultPRStackPanel;
        internal Button DefaultPR;

        /// <summary>
        /// The unified control to control framing, including controls for overall and detailed
        /// convergence control, flip, lens style and curve controls, mask aspect ratio, and
        /// vignette control
        /// </summary>
        internal Expander ExpandFR;
        /// <summary>
        /// Framing: lens style and the custom lens coefficients.
        /// </summary>
        internal Canvas FramingCanvas;
        internal CheckBox ControlsCheckBoxFR;
        internal StackPanel FramingStackPanel;
        internal Grid LensStyleStackPanel;
        internal ComboBox LensStyleCombo;
        internal ComboBoxItem LensStyle0;
        internal ComboBoxItem LensStyle1;
        internal ComboBoxItem LensStyle2;
        internal Label LensStyleLabel1;
        internal StackPanel CustomLens;
        internal Label CM_R_label2;
        internal Label CM_G_label2;
        internal Label CM_B_label2;
        internal Label CM_O_label2;
        internal Label CM_K_label2;
        internal Label CM_K5_label2;
        internal Label CM_K6_label2;
        /// <summary>
        /// Twelve lens coefficient boxes in two rows of six, S and D.
        /// </summary>
        internal TextBox lensSA;
        internal TextBox lensSB;
        internal TextBox lensSC;
        internal TextBox lensSD;
        internal TextBox lensSE;
        internal TextBox lensSF;
        internal TextBox lensDA;
        internal TextBox lensDB;
        internal TextBox lensDC;
        internal TextBox lensDD;
        internal TextBox lensDE;
        internal TextBox lensDF;

        internal Label CM_R_label_Copy2;
        internal Label CM_G_label_Copy2;
        /// <summary>
        /// Saved lens presets, and the panel for naming a new one.
        /// </summary>
        internal ComboBox MatrixPresets2;
        internal ComboBoxItem MatrixPresetComboItem02;
        internal Button SaveMatrixButton2;
        internal StackPanel SaveMatrix2;
        internal Label SaveMatrixLabel2;
        internal TextBox SaveMatrixNameTextbox2;
        internal Button CommitSaveMatrix2;

        internal StackPanel FramingControlsStack;
        /// <summary>
        /// Frame offset sliders, each with a value box and step buttons.
        /// </summary>
        internal Grid FrameOffsetZStack;
        internal Label FrameOffsetZLabel;
        internal Slider FrameOffsetZSlider;
        internal TextBox FrameOffsetZValue;
        internal Button FrameOffsetZDecrementButton;
        internal Button FrameOffsetZIncrementButton;
        internal Grid FrameOffsetXStack;
        internal Label FrameOffsetXLabel;
        internal Slider FrameOffsetXSlider;
        internal TextBox FrameOffsetXValue;
        internal Button FrameOffsetXDecrementButton;
        internal Button FrameOffsetXIncrementButton;
        internal Grid FrameOffsetYStack;
        internal Label FrameOffsetYLabel;
        internal Slider FrameOffsetYSlider;
        internal TextBox FrameOffsetYValue;
        internal Button FrameOffsetYDecrementButton;
        internal Button FrameOffsetYIncrementButton;
        internal Grid FrameOffsetRStack;
        internal Label FrameOffsetRLabel;
        internal Slider FrameOffsetRSlider;
        internal TextBox FrameOffsetRValue;
        internal Button FrameOffsetRDecrementButton;
        internal Button FrameOffsetRIncrementButton;
        internal Grid FrameOffsetHStack;
        internal Label FrameOffsetHLabel;
        internal Slider FrameOffsetHSlider;
        internal TextBox FrameOffsetHValue;
        internal Button FrameOffsetHDecrementButton;
        internal Button FrameOffsetHIncrementButton;
        internal Grid FrameOffsetDStack;
        internal Label FrameOffsetDLabel;
        internal Slider FrameOffsetDSlider;
        internal TextBox FrameOffsetDValue;
        internal Button FrameOffsetDDecrementButton;
        internal Button FrameOffsetDIncrementButton;
        internal Grid FrameOffsetDCenterStack;
        internal Label FrameOffsetDCenterLabel;
        internal Slider FrameOffsetDCenterSlider;
        internal TextBox FrameOffsetDCenterValue;
        internal Button FrameOffsetDCenterDecrementButton;
        internal Button FrameOffsetDCenterIncrementButton;
        internal Grid FrameOffsetDWidthStack;
        internal Label FrameOffsetDWidthLabel;
        internal Slider FrameOffsetDWidthSlider;
        internal TextBox FrameOffsetDWidthValue;
        internal Button FrameOffsetDWidthDecrementButton;
        internal Button FrameOffsetDWidthIncrementButton;
        internal Grid FrameOffsetFStack;
        internal Label FrameOffsetFLabel;
        internal Slider FrameOffsetFSlider;
        internal TextBox FrameOffsetFValue;
        internal Button FrameOffsetFDecrementButton;
        internal Button FrameOffsetFIncrementButton;

        // Premium
        internal StackPanel VignetteControlsStack;
        /// <summary>
        /// Vignette radius, width and level.
        /// </summary>
        internal Grid VignetteRadiusStack;
        internal Label VignetteRLabel;
        internal Slider VignetteRSlider;
        internal TextBox VignetteRValue;
        internal Button VignetteRDecrementButton;
        internal Button VignetteRIncrementButton;
        internal Grid VignetteWidthStack;
        internal Label VignetteWLabel;
        internal Slider VignetteWSlider;
        internal TextBox VignetteWValue;
        internal Button VignetteWDecrementButton;
        internal Button VignetteWIncrementButton;
        internal Grid VignetteLevelStack;
        internal Label VignetteLLabel;
        internal Slider VignetteLSlider;
        internal TextBox VignetteLValue;
        internal Button VignetteLDecrementButton;
        internal Button VignetteLIncrementButton;

        // Default
        internal Grid FrameControlPointStack;
        /// <summary>
        /// Framing keyframe navigation.
        /// </summary>
        internal Label KeyframesLabel2;
        internal Button ResetFrameKeyframe;
        internal Button PreviousFrameKeyframe;
        internal Button AddRemoveFrameKeyframeButton;
        internal Button NextFrameKeyframe;

        // Premium
        internal Grid ImageFlipStackPanel;
        /// <summary>
        /// Horizontal and vertical flip options.
        /// </summary>
        internal Label FlipImageLabel;
        internal CheckBox HorizontalFlipCheckBox;
        internal CheckBox VerticalFlipCheckBox;

        // Default
        internal Grid MaskingStackPanel;
        /// <summary>
        /// Mask aspect selector. The custom entry uses the numerator and denominator boxes, so
        /// 2.39:1 would be entered as 239 and 100.
        /// </summary>
        internal ComboBox MaskingComboBox;
        internal ComboBoxItem MaskingNone;
        internal ComboBoxItem Masking4x3;
        internal ComboBoxItem Masking3x2;
        internal ComboBoxItem Masking16x9;
        internal ComboBoxItem Masking185to1;
        internal ComboBoxItem Masking239to1;
        internal ComboBoxItem MaskingCustom;
        internal Label MaskingLabel;
        internal TextBox MaskingNumerator;
        internal Label ColonLabel;
        internal TextBox MaskingDenominator;
        internal Grid DefaultFRStackPanel;
        internal Button DefaultFR;

        /* end framing controls */

        /// <summary>
        /// The control to control look presets
        /// </summary>
        internal Expander ExpandLK;
        /// <summary>
        /// Look preset selector and default button.
        /// </summary>
        internal Canvas LKControlsCanvas;
        internal CheckBox ControlsCheckBoxLK;
        internal StackPanel LKControlsStackPanel;
        internal Grid LookStackPanel;
        internal ComboBox LookComboBox;
        internal Label LookLabel;
        internal Grid DefaultLKStackPanel;
        internal Button DefaultLK;
        internal GridSplitter gridSplitterLower;

        /// <summary>
        /// hooks related to presets
        /// </summary>
        internal Grid NewLookStack;
        /// <summary>
        /// Preset naming, add and delete buttons, and the preset list.
        /// </summary>
        internal TextBlock PresetsLabel;
        internal TextBox NewPresetNameText;
        internal Button DeletePresetButton;
        internal Button AddNewPresetButton;
        internal ScrollViewer PresetsScroller;
        internal StackPanel LowerStack;
        internal ListBox PresetsListBox;

        // Reset adjustments button
        internal Button ResetAdjustmentsButton;
        #endregion
        #region Edit/Output list controls
        /// <summary>
        /// Edit list area, split into three columns.
        /// </summary>
        internal Grid EditGrid;
        internal ColumnDefinition EditGridColumn0;
        internal ColumnDefinition EditGridColumn1;
        internal ColumnDefinition EditGridColumn2;

        internal Grid ConvertedClipsGrid;
        /// <summary>
        /// Buttons for adding media and titles to the edit list, with its context menu entries.
        /// </summary>
        internal Button EditOpenFileButton;
        internal TextBlock AddMediaTextBlock;
        internal Button EditAddTitleButton;
        internal TextBlock AddTitleTextBlock;
        internal Border EditBorder;
        internal Canvas EditListCanvas;
        internal Button EditClearAllButton;
        internal Button DeleteEditClipButton;
        internal ListBox EditListBox;
        internal MenuItem EditListBoxImportFiles;
        internal MenuItem EditListBoxAddTitle;
        internal Image RalneRioLogo;
        internal TextBlock SoftwareByText;
        #endregion
        #region Player and playlist UI controls
        /// <summary>
        /// This is the actual black background that is used for the card
        /// (covers the whole window since it is in full screen mode).
        /// </summary>
        internal System.Windows.Shapes.Rectangle FullScreenBackground ;

        /// <summary>
        /// Holds the media player for top window
        /// </summary>
        internal System.Windows.Controls.Border importMediaPlayerBorder;
        /// <summary>
        /// Player borders and the opacity rectangle used during export.
        /// </summary>
        internal System.Windows.Controls.Border mediaPlayerBorder;
        internal System.Windows.Shapes.Rectangle ExportOpacity;

        /// <summary>
        /// Container for the playlist UI control
        /// </summary>
        internal System.Windows.Controls.Grid PlaylistUIControlGrid;

        #region Template Info grid
        /// <summary>
        /// Template name, music and genre shown before a template is loaded.
        /// </summary>
        internal System.Windows.Controls.Grid TemplateInfoGrid;
        internal System.Windows.Controls.StackPanel TemplateInfoStack;
        internal System.Windows.Controls.TextBlock TemplateNameLabel;
        internal System.Windows.Controls.TextBlock TemplateNameText;
        internal System.Windows.Controls.TextBlock TemplateMusicLabel;
        internal System.Windows.Controls.TextBlock TemplateMusicText;
        internal System.Windows.Controls.TextBlock TemplateGenreLabel;
        internal System.Windows.Controls.TextBlock TemplateGenreText;
        internal System.Windows.Controls.Button LoadTemplateButton;
        #endregion

        /// <summary>
        /// Holds playlist UI control
        /// </summary>
        internal System.Windows.Controls.Border PlaylistUIControlBorder;
        /// <summary>
        /// Scroll bars for the play list control, and the fullscreen opacity mask.
        /// </summary>
        internal System.Windows.Controls.Primitives.ScrollBar scrollBarPlayListUIControlHorizontal;
        internal System.Windows.Controls.Primitives.ScrollBar scrollBarPlayListUIControlVertical;
        internal System.Windows.Shapes.Rectangle FullScreenOpacityMask;

        #endregion

        /// <summary>
        /// In WPF generated code this flag makes InitializeComponent load the markup only once,
        /// even if it is called again.
        /// </summary>
        private bool _contentLoaded;
    }
}
