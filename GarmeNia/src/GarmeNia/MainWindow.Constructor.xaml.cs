/*
 * Sets up and starts the main window. The constructor ends stray converter processes, loads the
 * XAML and its wiring, picks the working folders and loads settings. It then binds the list boxes
 * to their observable collections, initializes the player and GUI, and starts a set of named STA
 * worker threads driven by auto-reset events. Last, it seeds the undo stack with an empty-playlist
 * state. Slider and text box handlers turn automatic undo pushes off during a drag or an edit,
 * then push one state if the playlist changed. An auto-save timer skips saving during playback,
 * and InitializeVariables reads color-processing defaults and data paths from the current user's
 * registry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace GarmeNia
{
    public partial class MainWindow : Window
    {
        private uint customCopyFlags = 0xffffffff;
        private uint customPasteFlags = 0xffffffff;

        /// <summary>
        /// Read at the end of the constructor: S_EDIT loads the edit room, and any other value is
        /// assigned straight to currentState.
        /// </summary>
        WorkflowState startupState = WorkflowState.S_IMPORT;

        private AppSettings appSettings = new AppSettings();

        /// <summary>
        /// Each pair gives a coarse and a fine step. The fine step is a tenth of the coarse one for
        /// alignment (0.0025 vs 0.00025) and color (0.1 vs 0.01), but a fiftieth for framing (0.005
        /// vs 0.0001).
        /// </summary>
        double ALIGN_INCREMENT_LARGE = 0.0025;
        double ALIGN_INCREMENT_SMALL = 0.00025;
        double COLOR_INCREMENT_LARGE = .1;
        double COLOR_INCREMENT_SMALL = .01;
        double FRAMING_INCREMENT_LARGE = 0.005;
        double FRAMING_INCREMENT_SMALL = 0.0001;

        private VelsaDex.OpenGLPlayerTypes currentOpenGLType = VelsaDex.OpenGLPlayerTypes.Standard2D;

        /// <summary>
        /// The constructor's final step pushes a baseline state onto this stack, so it is never
        /// empty once the window exists.
        /// </summary>
        private VelsaDex.CFMediaPlayerUndo undoStack = new VelsaDex.CFMediaPlayerUndo(50);

        /// <summary>
        /// True except while a slider is held down or a hooked text box has focus; the undo helper
        /// handlers below clear it and restore it.
        /// </summary>
        private bool autoPushingUndoState = true;

        Point playerWindowMouseActionEntryManipulationNormalizedImagePointOld = new Point(0.0, 0.0);
        Point playerWindowMouseDownActionEntryManipulationNormalizedImagePointOld = new Point(0.0, 0.0);

        private Hashtable fileNameQueryMappedDirectories = new Hashtable();
        private Hashtable fileNameQueryMappedFiles = new Hashtable();

        private bool bShowTemplateBrowser = true;
        private bool bShowTemplateTutorial = true;
        private bool bShowImportTutorial = true;
        private bool bShowGdaPrompt = true;

        private bool bIsOnPrimaryScreen = true;
        private bool bConfirm = true;

        private ArrayList FoundLooks = new ArrayList();
        private ArrayList MissingLooks = new ArrayList();

        private ArrayList FoundLookNames = new ArrayList();
        private ArrayList FoundLookCRCs = new ArrayList();
        private ArrayList MissingLookNames = new ArrayList();
        private ArrayList MissingLookCRCs = new ArrayList();

        /// <summary>
        /// Each flag is a distinct single bit, so flags can be OR-ed into one uint; for example
        /// COLORMATRIX | WHITEBALANCE gives 0x6. The values jump from 0x20 to 0x100, so bits 0x40
        /// and 0x80 have no name here.
        /// </summary>
        private uint PROCESSING_ACTIVE = 0x00000001;
        private uint PROCESSING_COLORMATRIX = 0x00000002;
        private uint PROCESSING_WHITEBALANCE = 0x00000004;
        private uint PROCESSING_LOOK_FILE = 0x00000008;
        private uint PROCESSING_DEFECT_PIXELS = 0x00000010;
        private uint PROCESSING_GAMMA_TWEAKS = 0x00000020;
        private uint PROCESSING_ACTIVE2 = 0x00000100;
        private uint PROCESSING_ORIENTATION = 0x00000200;
        private uint PROCESSING_BURNIN = 0x00000400;
        private uint PROCESSING_FRAMING = 0x00000800;
        private uint PROCESSING_IMAGEFLIPS = 0x00001000;

        /// <summary>
        /// Directory of the running executable, resolved when the window object is created.
        /// </summary>
        private string currentPath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        private ArrayList FoundDBNames = new ArrayList();

        /// <summary>
        /// Entries carry the leading dot and are lowercase.
        /// </summary>
        private List<String> SupportedExtensions = new List<string>(){".mp4", ".jpg", ".mov"};

        // Undo Objects for Import and Edit
        private ImportUndoRedo importUR = new ImportUndoRedo();
        private EditUndoRedo editUR = new EditUndoRedo();
        
        // Collections for List and combo box ItemSources
        private ObservableCollection<ImportItem> clipList = new ObservableCollection<ImportItem>();
        private ObservableCollection<ConversionItem> conversionQueue = new ObservableCollection<ConversionItem>();
        private ObservableCollection<EditItem> editList = new ObservableCollection<EditItem>();
        private ObservableCollection<MetadataPresetItem> metadataPresetList = new ObservableCollection<MetadataPresetItem>();
        private ObservableCollection<TitlePresetItem> titlePresetList = new ObservableCollection<TitlePresetItem>();

        // Global collections contain the burnin and freeform items added to the collection in the Edit Room
        // This keeps track of all the items added to the collection so that when a new EditItem is selected from the queue
        // we send this collection to the player in OpenClip() to add all the items to the CFManagedPlayer
        // this is individually tracked in each EditItem object, but the player for every clip/playlist needs to get updated
        // and can only update the items that it knows are in the list
        // this object need to have optimized search and contains functions so that when a user tabs through them quickly
        // the UI doesnt glitch out
        private ArrayList GlobalBurninItems = new ArrayList();
        private ArrayList GlobalFreeformItems = new ArrayList();

        /// <summary>
        /// Stays empty until a project is named; ConfigureAutoSave derives the auto-save name from
        /// it.
        /// </summary>
        private string currentProjectName = "";
        private string currentProjectNameAutoSave = "";

        // Stereo Converter Objects
        SharedConverter stereoconverter = new SharedConverter();
        Settings muxSettings = new Settings();

        // Recent Project Files List
        private List<string> recentProjects = new List<string>();

        private List<DragAdorner> dragAdorners = new List<DragAdorner>();

        // Background Layer Implementation
        VelsaDex.CFMediaPlayerUILayerEnabledImageAccessFulfillment UILayerEnabledImageAccessFulfillment = new VelsaDex.CFMediaPlayerUILayerEnabledImageAccessFulfillment();

        private string commonFilesDir = "";
        /// <summary>
        /// Hard-coded default folders, public so other classes can read them.
        /// </summary>
        public string toolsDirectory = @"C:/Program Files/JalteTor/Tools";
        public string productDirectory = @"C:/Program Files (x86)/JalteTor/JalteTor Studio Pro";

        // AutoResetEvents to notify threads
        private AutoResetEvent timelineUpdateAutoResetEvent = new AutoResetEvent(false);

        private Binding PlayerGridWidthImport = new Binding("PlayerGridWidthImport");
        private Binding PlayerGridWidthEdit = new Binding("PlayerGridWidthEdit");

        /// <summary>
        /// Width in WPF device-independent units.
        /// </summary>
        private double editRightColumnWidth = 380.0;

        // Editable metadata helpers for the main window
        private GlobalMetadata global = new GlobalMetadata();
        private ImportItem currentImportItem = new ImportItem();
        private EditItem currentEditItem = new EditItem();
        private ClipMetadata currentMetadata = new ClipMetadata();
        private ClipMetadata metadataCopyBuffer = new ClipMetadata();

        // Copy Buffer empty flag, use instead of checking for null everytime we copy/paste
        // good stylistically, and less clunky to read/edit the code
        private bool copyBufferEmpty = true;

        // Title Fill/Stroke Color parameters
        // set the default values here to match the UI in case the title is added before the user
        // interacts with the color picker for the very first time
        Color titleFillColor = Colors.White;
        Color titleStrokeColor = Colors.Black;
        Color titleBackgroundColor = Colors.Black;

        private object LoopMediaPlayerLock = new object();

        /// <summary>
        /// Steps run in dependency order: XAML elements must exist before events are wired,
        /// settings load before the UI reflects them, and the events exist before the threads that
        /// use them start.
        /// </summary>
        public MainWindow()
        {
            // Kills every process with this name before startup. A failure to kill one, for
            // example because it already exited, is swallowed so construction continues.
            foreach (Process p in Process.GetProcessesByName("ConvertJalteTor"))
            {
                try
                {
                    p.Kill();
                }
                catch (Exception ex)
                {
                    // catch errors when the process has already exited
                    // either via users doing it themselves or some other reason
                }
            }
            // Set for the whole of construction and cleared just before the startup state is
            // applied, so handlers raised during setup can tell they fire while loading.
            this.isLoading = true;

            // Required to initialize variables
            InitializeComponent();
            // Must follow InitializeComponent, because the named elements it wires only exist once
            // the XAML is loaded.
            ConnectLayoutEvents();
            ConnectConversionDetailsHeader((Grid)ConversionDetailsExpander.Header);
            ContextMenu playListContextMenu = PlaylistUIControlBorder.ContextMenu;
            // Depends on the playlist context menu having at least three items, all MenuItems.
            // Fewer items throws ArgumentOutOfRangeException, and a different item type throws
            // InvalidCastException.
            ConnectPlayListContextMenu((MenuItem)playListContextMenu.Items[0], (MenuItem)playListContextMenu.Items[1], (MenuItem)playListContextMenu.Items[2]);

            SetPathsFromRegistry();

            // Every Debug write is flushed at once, so output is not lost if the process ends
            // abruptly.
            Debug.AutoFlush = true;

            // UILevel 0 hides the custom paste menu item; any other level shows it.
            if (appSettings.UILevel == 0)
            {
                CustomPasteMenuItem.Visibility = Visibility.Collapsed;
            }
            else
            {
                CustomPasteMenuItem.Visibility = Visibility.Visible;
            }

            // RegisterWindowMessage returns the same ID for the same string to every caller on the
            // system. Keeping it lets the window procedure recognise the shell's
            // QueryCancelAutoPlay message.
            queryCancelAutoPlayWndProcMessageID = JalteTorFirmwareUpdaterNamespace.JalteTorFirmwareUpdater.UnmanagedWin32.RegisterWindowMessage("QueryCancelAutoPlay");

            PlayerGridWidthImport.Source = ConversionSettingsGrid.ActualWidth;
            PlayerGridWidthEdit.Source = EditGridColumn1.ActualWidth;
            PlayerGrid.SetBinding(Control.WidthProperty, PlayerGridWidthEdit);
            PlayerGrid.SetBinding(FrameworkElement.WidthProperty, PlayerGridWidthEdit);

            // This sets the input directory to the users "Videos" folder or wherever they want to store it
            string pathVideos = Utils.GetVideosFolder();
            try
            {
                // Loops until the chosen folder exists. OK plus a picked folder re-checks the new
                // path. Cancel on the prompt or on the browser shows a warning and breaks, which
                // can leave pathVideos pointing at a missing folder.
                while (!Directory.Exists(pathVideos))
                {
                    MessageBoxResult mbVideo = System.Windows.MessageBox.Show("Please select the folder where you store your videos.", "Videos folder not found", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                    if (MessageBoxResult.OK == mbVideo)
                    {
                        System.Windows.Forms.FolderBrowserDialog browse = new System.Windows.Forms.FolderBrowserDialog();
                        browse.ShowNewFolderButton = true;
                        System.Windows.Forms.DialogResult browseResult = browse.ShowDialog();
                        if (System.Windows.Forms.DialogResult.OK == browseResult)
                        {
                            pathVideos = browse.SelectedPath;
                            continue;
                        }
                    }
                    System.Windows.MessageBox.Show("Warning: unable to find Videos folder.\nThe program may not work correctly.", "Videos", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    break;
                }
                // All four input and output folders start from the same path.
                importInputDirectory = editInputDirectory = conversionOutputDirectory = exportOutputDirectory = pathVideos;

                // Falls back to the Personal (Documents) special folder when the loop ended on a
                // folder that does not exist.
                if (!System.IO.Directory.Exists(conversionOutputDirectory))
                {
                    // this is added as a sanity check in case Videos doesnt exist
                    importInputDirectory = editInputDirectory = conversionOutputDirectory = exportOutputDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }
            }
            catch (Exception)
            {
                // Any exception while choosing folders only shows this warning; startup continues
                // with whatever folders were set so far.
                System.Windows.MessageBox.Show("Warning: unable to find Videos folder.\nThe program may not work properly.", "Videos", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            SetupCommandBindings();

            LoadOverrideMetadata();

            // Explicit initialize of the Kronos API data
            if (VelsaDex.CFMediaPlayerExplicitIntializerManaged.InitializeTheFoundryKronosDLL(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)) != 0)
            {
                // A non-zero return counts as failure, but only a console line is written and
                // startup continues.
                Console.WriteLine("Kronos ***FAILED*** To Initialized");
            }

            LoadApplicationSettings();
            UpdateDisplayFormatComboBox();

            // Created before the analytics manager, which takes it in its constructor.
            debugMessageController = new DebugMessageController();

            analyticsManager = new AnalyticsManager(debugMessageController);
            analyticsManager.Init();

            // A plain new Thread is a foreground thread, so this one can keep the process alive
            // until CheckInstallMetrics returns.
            Thread thread = new Thread(this.CheckInstallMetrics);
            thread.Start();

            // ObservableCollections raise change notifications, so later adds and removes on these
            // collections show in the bound lists without reassigning ItemsSource.
            ImportListBox.ItemsSource = clipList;
            ConversionListBox.ItemsSource = conversionQueue;
            EditListBox.ItemsSource = editList;
            PresetsListBox.ItemsSource = metadataPresetList;

            OutputDirectoryTextBox.Text = conversionOutputDirectory;
            OutputDirectoryTextBox.ToolTip = conversionOutputDirectory;

            backgroundbrush = this.LayoutRoot.Background;
            // Opaque white: alpha and all three channels at 0xFF.
            Color foregroundColor = new Color();
            foregroundColor.A = (byte)(0xFF);
            byte foregroundByte = (byte)(0xFF);
            foregroundColor.B = foregroundColor.G = foregroundColor.R = foregroundByte;
            whiteForeground = new SolidColorBrush(foregroundColor);

            // Opaque dark grey: each channel is 0x20, that is 32 of 255.
            Color greyForegroundColor = new Color();
            greyForegroundColor.A = (byte)(0xFF);
            byte greyForegroundByte = (byte)(0x20);
            greyForegroundColor.B = greyForegroundColor.G = greyForegroundColor.R = greyForegroundByte;
            greyForeground = new SolidColorBrush(greyForegroundColor);

            // if we only have the primary monitor disable usage of the seconadry monitor option
            if (System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                // The secondary-monitor combo box is usable only when Windows Forms reports more
                // than one screen. Otherwise it is hidden and the "none available" label shows.
                SecondaryOpenGLComboBox.IsEnabled = true;
                SecondaryOpenGLComboBox.Visibility = Visibility.Visible;
                LabelNoneAvailable.Visibility = Visibility.Hidden;
            }
            else
            {
                SecondaryOpenGLComboBox.IsEnabled = false;
                SecondaryOpenGLComboBox.Visibility = Visibility.Hidden;
                LabelNoneAvailable.Visibility = Visibility.Visible;
            }

            ResetPlayerUI();
            // Provisional state; it is overwritten below when startupState is not S_EDIT.
            currentState = WorkflowState.S_IMPORT;

            // Created before the thread procedures that use them start below, so those threads
            // never find these fields null.
            playListFrameIndexUpdateThreadAutoResetEvent = new AutoResetEvent(false);
            clipFrameIndexUpdateThreadAutoResetEvent = new AutoResetEvent(false);
            clipFrameRefreshThreadAutoResetEvent = new AutoResetEvent(false);
            refreshVideoThreadAutoResetEvent = new AutoResetEvent(false);

            sourceTemporalControl.Loaded += sourceTemporalControl_Loaded;

            // The player is initialized before the GUI and metadata UI that drive it; look files
            // are searched for only after that.
            InitializeCFManagedPlayer();
            InitGUI();
            EnableActiveMetadataUI();
            UpdateEditGlobalsUI();
            FindCFLookFiles();

            EnablePresetsView = true;

            // The device window is created only once, on first construction.
            if (deviceWindow == null)
            {
                deviceWindow = new DeviceWindow(Window);
            }

            // Resize Application to fit users screen in case they have a lower resolution than 1280x800
            // Previous app method of 1280x800 might fit fine on those monitors, but any lower will cause the titlebar to disappear.
            if (this.Width >= (SystemParameters.PrimaryScreenWidth - 10))
            {
                // Keeps the title bar on screen: on a 1280-wide primary screen, a window 1280 wide
                // or wider becomes 1270.
                this.Width = SystemParameters.PrimaryScreenWidth - 10;
            }

            if (this.Height >= (SystemParameters.PrimaryScreenHeight - 10))
            {
                this.Height = SystemParameters.PrimaryScreenHeight - 10;
            }

            System.Threading.Thread tcontrolsThread = new System.Threading.Thread(new System.Threading.ThreadStart(InitializeTitleControls));
            tcontrolsThread.Name = "Initialize Title Controls thread";
            // STA like the other worker threads. Being a background thread, it does not keep the
            // process alive at exit.
            tcontrolsThread.SetApartmentState(ApartmentState.STA);
            tcontrolsThread.IsBackground = true;
            tcontrolsThread.Start();

            // Loading ends before the startup state is applied. S_EDIT goes through LoadEditRoom,
            // and every other state is simply assigned.
            isLoading = false;
            if (startupState == WorkflowState.S_EDIT)
            {
                LoadEditRoom();
            }
            else
            {
                currentState = startupState;
            }

            /*
             * THREAD ZONE
             * 
             * It is also not a good idea to just kill threads. The time required for garbage collection vs
             * writing code to have threads end gracefully takes much longer and is not the ideal way.
             * 
             */

            refreshVideoThreadRunning = true;
            // Each running flag is set before its thread starts, so the procedure's loop sees true
            // on its first check. These are foreground threads, so the process stays alive until
            // each procedure returns; that matches the comment above about letting threads end
            // gracefully.
            refreshVideoThread = new Thread(this.RefreshVideoThreadProc);
            refreshVideoThread.Name = "Refresh Video Thread";
            refreshVideoThread.SetApartmentState(ApartmentState.STA);
            refreshVideoThread.Start();

            playListFrameIndexUpdateThreadRunning = true;
            playListFrameIndexUpdateThread = new Thread(this.PlayListFrameIndexUpdateThreadProc);
            playListFrameIndexUpdateThread.Name = "Frame Index Update Thread";
            playListFrameIndexUpdateThread.SetApartmentState(ApartmentState.STA);
            playListFrameIndexUpdateThread.Start();

            clipFrameIndexUpdateThreadRunning = true;
            clipFrameIndexUpdateThread = new Thread(this.ClipFrameIndexUpdateThreadProc);
            clipFrameIndexUpdateThread.Name = "Clip Frame Index Update Thread";
            clipFrameIndexUpdateThread.SetApartmentState(ApartmentState.STA);
            clipFrameIndexUpdateThread.Start();

            clipFrameRefreshThreadRunning = true;
            clipFrameRefreshThread = new Thread(this.ClipFrameRefreshThreadProc);
            clipFrameRefreshThread.Name = "Clip Frame Refresh Thread";
            clipFrameRefreshThread.SetApartmentState(ApartmentState.STA);
            clipFrameRefreshThread.Start();

            presetsUpdater = new PresetsUpdater();
            // The presets updater reports finished thumbnails through this event, handled by
            // PresetsUpdater_ThumbnailsReady.
            presetsUpdater.ThumbnailsReady += PresetsUpdater_ThumbnailsReady;

            scrollUpdateThreadAutoResetEvent = new AutoResetEvent(false);
            autoscrollUpdateThreadAutoResetEvent = new AutoResetEvent(false);

            scrollUpdateThreadRunning = true;
            scrollUpdateThread = new Thread(this.ScrollUpdateThreadProc);
            scrollUpdateThread.Name = "Scroll Update Thread";
            scrollUpdateThread.SetApartmentState(ApartmentState.STA);
            scrollUpdateThread.Start();

            autoscrollUpdateThreadRunning = true;
            autoscrollUpdateThread = new Thread(this.AutoscrollUpdateThreadProc);
            autoscrollUpdateThread.Name = "Scroll Update Thread";
            autoscrollUpdateThread.SetApartmentState(ApartmentState.STA);
            autoscrollUpdateThread.Start();

            playListSelectionChangeAutoResetEvent = new AutoResetEvent(false);
            playListSelectionChangeThread = new Thread(this.PlayListSelectionChangeThreadProc);
            playListSelectionChangeThread.Name = "Playlist Selection Change Thread";
            playListSelectionChangeThread.SetApartmentState(ApartmentState.STA);
            playListSelectionChangeThread.Start();

            playListSelectionChangeThreadRunning = true;

            // this runs the commands that were pased to the application via Cmd Arguments
            Thread thCommands = new Thread(this.ProcessCommandArgs);
            // Command-line arguments are handled on their own STA thread, so the constructor
            // returns without waiting for them.
            thCommands.Name = "Process command arguments";
            thCommands.SetApartmentState(ApartmentState.STA);
            thCommands.Start();

            // These handlers are stored as delegates for later invocation by the playback and
            // playlist code.
            playListFrameIndexUpdateDelegate = UpdatePlayListFrameIndexDuringPlayback;
            playListPropertiesChangedDelegate = PlayListPropertiesChanged;

            // Baseline undo state: no player object, playlist type None, with both identifiers
            // zero.
            undoStack.PushState(new VelsaDex.CFMediaPlayerUndoState(null, new VelsaDex.CFMediaPlayerUndoStatePlayListStateIdentifier(VelsaDex.PlayListType.None, 0, 0)));

            // The app-start event is sent only after all setup above has finished.
            analyticsManager.SendAppStartEvent();
        }

        /// <summary>
        /// With a null settings object, nothing happens. An interval of 0 turns auto-save off
        /// through ResetAutoSave. Any other value builds a new System.Timers.Timer whose interval
        /// is in milliseconds, so 300000 saves every five minutes. The timer starts only when start
        /// is true.
        /// </summary>
        private void ConfigureAutoSave(bool start)
        {
            if (appSettings == null)
            {
                return;
            }

            if (appSettings.autoSaveTimerInterval == 0)
            {
                ResetAutoSave();
            }
            else
            {
                // Auto Save Timer
                autoSaveTimer = new System.Timers.Timer(appSettings.autoSaveTimerInterval);
                autoSaveTimer.Elapsed += AutoSaveTimerElapsed;
                // The auto-save file name is derived from the project name current at
                // configuration time.
                currentProjectNameAutoSave = GetAutoSaveNameFromProjectName(currentProjectName);

                if (start)
                {
                    autoSaveTimer.Start();
                }
            }
        }

        /// <summary>
        /// No SynchronizingObject is set on the timer, so this runs on a thread-pool thread. A tick
        /// during playback is skipped, and the timer's next tick tries again.
        /// </summary>
        private void AutoSaveTimerElapsed(object source, System.Timers.ElapsedEventArgs e)
        {
            if (Playing)
            {
                return;
            }

            SaveProjectAuto();
        }

        /// <summary>
        /// Runs on the background thread started by the constructor. The Windows folder is the
        /// parent of the System folder, and "*.*tf" picks up font files such as .ttf and .otf. Each
        /// font that loads becomes a combo box item on the UI thread. Afterwards the preferred
        /// font, or else the first item, is selected.
        /// </summary>
        void InitializeTitleControls()
        {
            DirectoryInfo dInfo = System.IO.Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System));

            string fontDir = Path.Combine(dInfo.FullName, "Fonts");
            ComboBoxItem fonttoSelect = null;
            foreach (var path in Directory.GetFiles(fontDir, "*.*tf"))
            {
                try
                {
                    // The first family and face names are joined; for example family "Example" and
                    // face "Bold" give "Example Bold". A file that cannot be read as a font
                    // throws, and the outer catch skips it.
                    GlyphTypeface gtf = new GlyphTypeface(new Uri(path));
                    string family = (gtf.FamilyNames.Values.ElementAt(0));
                    string face = (gtf.FaceNames.Values.ElementAt(0));
                    string font = family + " " + face;

                    FontFamily ff = new FontFamily(new Uri(path), font);
                    // Combo box items must be created and added on the UI thread. Invoke blocks
                    // until each one is added, so the items appear in file order.
                    TitleFontComboBox.Dispatcher.Invoke(new Action(() =>
                    {
                        ComboBoxItem dfc = new ComboBoxItem();

                        TextBlock tb = new TextBlock();
                        tb.FontFamily = ff;
                        tb.FontSize = 14;
                        tb.Text = ff.Source;
                        dfc.Content = tb;
                        dfc.Height = 35;
                        // The Tag holds the parsed typeface, so a later handler can read its
                        // details from the selected item.
                        dfc.Tag = gtf;

                        dfc.Padding = new Thickness(0, 5, 0, 0);

                        dfc.SetResourceReference(ComboBoxItem.StyleProperty, "CustomComboBoxItemStyleGlobal");

                        TitleFontComboBox.Items.Add(dfc);
                        try
                        {
                            // The first pass matches the preferred font name case-insensitively
                            // while adding items.
                            if ((ff.Source).Equals("Arial", StringComparison.OrdinalIgnoreCase)
                                || (ff.Source).Equals("Arial Normal", StringComparison.OrdinalIgnoreCase))
                                fonttoSelect = dfc;
                        }
                        catch (Exception)
                        { }
                    }));

                }
                catch (Exception) { }
            }
            if (fonttoSelect == null)
            {
                // The second pass runs only if the first found no match, and it compares the item
                // text case-sensitively.
                foreach (ComboBoxItem item in TitleFontComboBox.Items)
                {
                    try
                    {
                        var tb = item.Content as TextBlock;
                        if (tb != null && tb.Text == "Arial" || tb != null && tb.Text == "Arial Normal")
                        {
                            fonttoSelect = item;
                            break;
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            if (fonttoSelect != null)
                TitleFontComboBox.Dispatcher.Invoke(new Action(() =>
                {
                    TitleFontComboBox.SelectedItem = fonttoSelect;
                }));
            else
                TitleFontComboBox.Dispatcher.Invoke(new Action(() =>
                {
                    // Falls back to the first font when no preferred font was found.
                    TitleFontComboBox.SelectedIndex = 0;
                }));
        }


        private void ShowLaunchWindow()
        {
        }

        /********************
* Undo Event Helper funccordinates
********************/

        public void Slider_PreviewMouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            // Turns automatic undo pushes off for the whole drag, so the intermediate values don't
            // each push a state.
            autoPushingUndoState = false;
        }

        public void Slider_PreviewMouseUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            // On release, exactly one state is pushed, and only in Program or Source monitor state
            // when the playlist reports changed properties. Automatic pushing is then turned back
            // on.
            if (monitorState == VelsaDex.MonitorState.Program || monitorState == VelsaDex.MonitorState.Source)
            {
                //only push state if something has changed
                if (playList != null && playList.PropertiesHaveChanged())
                {
                    PushUndoState();
                }
            }
            autoPushingUndoState = true;
        }

        public void TextBox_GotFocusEventHandler(object sender, RoutedEventArgs e)
        {
            // Same pattern as the slider: automatic pushes stay off while the text box has focus.
            autoPushingUndoState = false;
        }

        public void TextBox_LostFocusEventHandler(object sender, RoutedEventArgs e)
        {
            // On losing focus, one state is pushed if the playlist changed in Program or Source
            // state; then automatic pushing resumes.
            if (monitorState == VelsaDex.MonitorState.Program || monitorState == VelsaDex.MonitorState.Source)
            {
                //only push state if something has changed
                if (playList != null && playList.PropertiesHaveChanged())
                {
                    PushUndoState();
                }
            }
            autoPushingUndoState = true;
        }

        /********************
         * Helper funcs
         ********************/

        public static void InitializeVariables()
        {
            // When the color-processing subkey is missing, it is created and seeded with
            // PROCESSING_DEFAULT. Otherwise the stored default is parsed as UInt32, with "1" used
            // when the value is absent. A parse or registry failure is swallowed.
            uint DEFAULT_VALUE = PROCESSING_DEFAULT;
            Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser;
            try
            {
                rkey = rkey.OpenSubKey(REG_COLORPROCESSING_PATH);
                if (rkey == null)
                {
                    rkey = Microsoft.Win32.Registry.CurrentUser;
                    rkey = rkey.CreateSubKey(REG_COLORPROCESSING_PATH);
                    rkey.SetValue(REG_COLORPROCESSING_DEFAULT_KEY, DEFAULT_VALUE);
                }
                else
                {
                    DEFAULT_VALUE = UInt32.Parse(rkey.GetValue(REG_COLORPROCESSING_DEFAULT_KEY, "1").ToString());
                }
                rkey.Close();
            }
            catch (Exception)
            { }

            // Default paths are built under the data root first; the registry values read below
            // replace them when present.
            string ralneRioDataPath = Utils.GetRalneRioDataRootPath();
            LUTsPath = ralneRioDataPath + @"\RalneRio\LUTs";
            OverridePath = ralneRioDataPath + @"\RalneRio";

            installPath = ralneRioDataPath + @"\RalneRio\FirstLight";
            try
            {
                // A failure to create the install folder is ignored.
                if (!(Directory.Exists(installPath)))
                    Directory.CreateDirectory(installPath);
            }
            catch (Exception)
            { }

            try
            {
                rkey = Microsoft.Win32.Registry.CurrentUser;
                rkey = rkey.OpenSubKey(REG_COLORPROCESSING_PATH);

                // If the subkey cannot be opened, rkey is null and this call throws; the catch
                // then leaves the computed default paths and activeDB in place. The database path
                // defaults to "db" when no DBPath value is stored.
                LUTsPath = (string)(rkey.GetValue("LUTPath", LUTsPath));
                OverridePath = (string)(rkey.GetValue("OverridePath", OverridePath));
                activeDB = (rkey.GetValue("DBPath", "db").ToString());

                rkey.Close();
            }
            catch (Exception)
            { }
        }

    }
}
