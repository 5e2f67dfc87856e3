/*
 * Runs a WPF dialog that turns a playlist into an export: the user picks a preset, container,
 * frame size, frame rate, bitrate or quality, 3D layout and GIF options, and the dialog hands them
 * to a MediaPlayerExportWindow. The caller constructs it and then calls one of the two SetPlayList
 * overloads, which copy the source frame count, rate ratio and suggested size into the native
 * fields, fit the Full HD, HD and SD sizes to the source aspect and reapply the checked preset.
 * Preset radio handlers set combo selections and panel visibility, and GetParameters converts
 * whatever is selected into an ExportParameters object. Frame rates are kept as scale/rate pairs,
 * with fps = scale / rate. The initialized flag makes handlers raised while the XAML loads return
 * early. ExportButton_Click saves the choices, asks for a file and prepares and runs the export;
 * wide optical-flow MP4 exports first write a temporary intermediate AVI and then encode it to
 * H.264 in a second modal pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using System.Diagnostics;

using Microsoft.Win32;
using Newtonsoft.Json;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Cache;

using VelsaDex;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for ExportWindow.xaml
    /// </summary>
    public partial class ExportWindow : Window
    {
        /// <summary>
        /// Persisted preferences. The parameterless constructor reads them from disk and the other
        /// constructor receives them; ExportButton_Click writes the chosen export settings and
        /// output folder back into this object, so it must be non-null by the time the export
        /// button is pressed.
        /// </summary>
        AppSettings appSettings { get; set; }
        /// <summary>
        /// Receives the start, cancel and complete events from ExportButton_Click; only the
        /// three-argument constructor assigns it.
        /// </summary>
        AnalyticsManager analyticsManager { get; set; }
        public string exportOutputDirectory;
        public bool initialized;

        /// <summary>
        /// Target path. Both constructors seed it with untitled.mp4 in the saved output folder, and
        /// ExportButton_Click replaces it with the dialog's choice before Is4KFluxImport and the
        /// export switch read its extension.
        /// </summary>
        private string outputFileName = null;

        // source media poperties
        uint nativeWidth = 1920;
        /// <summary>
        /// After SetPlayList these hold the playlist's suggested optimal size, not its raw frame
        /// dimensions; largerThanHD, aspect16x9, the Source scale item, its label and the preset
        /// bitrate ladders all read them.
        /// </summary>
        uint nativeHeight = 1080;
        /// <summary>
        /// calcAspectRatios refits the FHD, HD and SD pairs below but never touches this UHD pair,
        /// so the ScaleItemAspectUHD4K item always yields 3840x2160.
        /// </summary>
        uint aspectWidthUHD = 3840;
        uint aspectHeightUHD = 2160;
        uint aspectWidthFHD = 1920;
        uint aspectHeightFHD = 1080;
        uint aspectWidthHD = 1280;
        uint aspectHeightHD = 720;
        uint aspectWidthSD = 640;
        uint aspectHeightSD = 360;

        /// <summary>
        /// Only one of the two playlists is expected to be set. Every query and export path in this
        /// class tests playList first, so if both were set the storyboard would win.
        /// </summary>
        private CFMediaPlayerPlayListStoryboardManaged playList;
        private CFMediaPlayerPlayListAssetEditingManaged playListAssetEditing;

        int updateInhibit = 0;

        /// <summary>
        /// Frame count behind the duration used in TargetFileSize: the total playable frames for a
        /// storyboard, or the in/out span for an asset edit. It stays 0 until SetPlayList succeeds,
        /// which makes the size estimate 0 MB.
        /// </summary>
        uint totalFrames = 0;
        /// <summary>
        /// Set in ScaleComboBox_SelectionChanged; of the two, only outputHeight is consumed, by the
        /// intermediate file size estimate.
        /// </summary>
        uint outputWidth = 1920;
        uint outputHeight = 1080;
        /// <summary>
        /// Frame rate as a ratio, fps = nativeScale / nativeRate. The defaults 30000/1001 give
        /// 29.97 fps until SetPlayList reads the playlist's own values.
        /// </summary>
        uint nativeRate = 1001;
        uint nativeScale = 30000;

        /// <summary>
        /// Set when the playlist reports exactly two video streams; it gates the 3D layout choices
        /// in every preset, in the custom sub-panels and in ExportButton_Click.
        /// </summary>
        bool isPlaylist3D = false;

        /// <summary>
        /// Empty until SetTemplateName is called. Analytics receives it unchanged, and
        /// CheckTemplateVersionString switches to a clip-count form of its request while it is
        /// empty.
        /// </summary>
        private string templateName = String.Empty;

        private double templateVersion = 1.0;

        /// <summary>
        /// Clip count sent with the export start event; CheckTemplateVersionString uses it to
        /// choose between a one-clip and a many-clip marker when no template is named.
        /// </summary>
        private int numVideoEntriesInExport = 1;

        /// <summary>
        /// Path of the temporary intermediate AVI. PerformInterimCFExport sets it,
        /// PerformCFtoH264Export reads it back later, deletes the file and clears it after its
        /// dialog closes.
        /// </summary>
        private string tmpOutputFileName;

        /* some small helpers */
        private bool largerThanHD {
            // True when either dimension exceeds 1920x1080; for example 2048x858 qualifies by
            // width and 1440x1080 does not. Under limitResolution the Source scale item uses this
            // to switch to the fitted Full HD size.
            get { return (nativeHeight > 1080) || (nativeWidth > 1920) ? true : false; }
        }

        private bool aspect16x9 {
            // The ratio must lie strictly between 1.7 and 1.8: 1920x1080 gives 1.778 and passes,
            // while 1440x1080 (1.333) and 2048x858 (2.387) fail. Presets use it to choose a fixed
            // standard size over an aspect-fitted one.
            get { return ((double)nativeWidth / (double)nativeHeight > 1.7) && ((double)nativeWidth / (double)nativeHeight < 1.8) ? true : false; }
        }

        public bool FluxEnabled {
            // Reflects the optical-flow checkbox, which HideOpticalFlowSettings clears whenever
            // the playlist does not suggest optical flow.
            get { return OpticalFlowCheckBox.IsChecked.Value; }
        }

        // frame rate scale after reducing high frame rates for the selected preset
        private uint adjustedScale {
            get {
                // The 48-to-24 rule needs all three: the flag, the 720p radio checked, and a
                // source between 47 and 49 fps. Example: 48000/1001 = 47.95 fps returns 24000,
                // which gives 23.976 fps.
                if (force48to24 && PresetRadio_HD720p.IsChecked == true && ((double)nativeScale / (double)nativeRate > 47.0) && ((double)nativeScale / (double)nativeRate < 49.0))
                    return nativeScale / 2;

                // The tests use integer division, so 60000/1001 counts as 59 and 60/1 as 60, which
                // is not above 60. With limitFrameRate the divisor brings fast sources down to
                // about 30 fps: 59.94 fps returns 30000, 119.88 fps (counted as 119) returns 30000
                // by the /4 case, and 239.76 fps returns 30000 by the /8 case.
                if (limitFrameRate)
                {
                    if (nativeScale / nativeRate > 120)
                        return nativeScale / 8;
                    if (nativeScale / nativeRate > 60)
                        return nativeScale / 4;
                    if (nativeScale / nativeRate > 30)
                        return nativeScale / 2;
                }
                else
                {
                    // Without the cap the target is about 60 fps: 119.88 fps returns 60000 (59.94)
                    // and 239.76 fps returns 60000 by the /4 case, while 59.94 and lower pass
                    // through unchanged.
                    if (nativeScale / nativeRate > 120)
                        return nativeScale / 4;
                    if (nativeScale / nativeRate > 60)
                        return nativeScale / 2;
                }
                // Rates at or below every threshold keep the native scale, so 23.976, 25 and 29.97
                // fps sources are never reduced.
                return nativeScale;
            }
        }

        private uint roundedFrameRateInt {
            get {
                // Rounds the possibly reduced rate to a whole number, for example 30000/1001 =
                // 29.97 gives 30 and 24000/1001 gives 24. correctFrameRateItem, the decimal rules
                // below and the Source GOP length all depend on it.
                double frameRate = (double)adjustedScale / (double)nativeRate;
                return (uint)Math.Round(frameRate);
            }
        }

        private double roundedFrameRateDouble {
            get {
                double frameRate = (double)adjustedScale / (double)nativeRate;
                // Multiples of 24 keep three decimals, so 23.976 and 47.952 survive intact; other
                // rates keep two, which is exact for 29.97 and 59.94.
                if (roundedFrameRateInt % 24 == 0)
                    return Math.Round(frameRate, 3);
                return Math.Round(frameRate, 2);
            }
        }

        private double nativeFrameRateDouble {
            get {
                double frameRate = (double)nativeScale / (double)nativeRate;
                // The decimal count follows the adjusted rate, not the native one. Example: a
                // 47.952 fps source under the 720p preset adjusts to 23.976, which rounds to 24,
                // so the native value is still shown with three decimals.
                if (roundedFrameRateInt % 24 == 0)
                    return Math.Round(frameRate, 3);
                return Math.Round(frameRate, 2);
            }
        }

        private double outputFrameRateDouble {
            get {
                double frameRate = roundedFrameRateDouble;
                // Source resolves to the native rate and each fixed item to its nominal rate; with
                // nothing matched the adjusted rate stands. Only TargetFileSize reads this, to
                // scale the intermediate estimate.
                if (RateComboBox.SelectedItem == RateItemSource)
                    frameRate = nativeFrameRateDouble;
                else if (RateComboBox.SelectedItem == RateItem12FPS)
                    frameRate = 12.0;
                else if (RateComboBox.SelectedItem == RateItem15FPS)
                    frameRate = 15.0;
                else if (RateComboBox.SelectedItem == RateItem24p)
                    frameRate = 23.976;
                else if (RateComboBox.SelectedItem == RateItem25p)
                    frameRate = 25.0;
                else if (RateComboBox.SelectedItem == RateItem30p)
                    frameRate = 29.97;
                else if (RateComboBox.SelectedItem == RateItem48p)
                    frameRate = 47.952;
                else if (RateComboBox.SelectedItem == RateItem50p)
                    frameRate = 50.0;
                else if (RateComboBox.SelectedItem == RateItem60p)
                    frameRate = 59.94;
                return frameRate;
            }
        }

        // rate item matching the source media, or the source item if none matches
        private ComboBoxItem correctFrameRateItem {
            get {
                // Matching uses the rounded adjusted rate, so 29.97 and 30 both select the 30p
                // item and 23.976 selects 24p; any other rounding, such as 12 or 15, falls back to
                // the Source item.
                switch (roundedFrameRateInt)
                {
                    case 24:
                        return RateItem24p;
                    case 25:
                        return RateItem25p;
                    case 30:
                        return RateItem30p;
                    case 48:
                        return RateItem48p;
                    case 50:
                        return RateItem50p;
                    case 60:
                        return RateItem60p;
                    default:
                        return RateItemSource;
                }
            }
        }

        /// <summary>
        /// Set by each UpdateSettings_ method. limitFrameRate selects the stronger reduction in
        /// adjustedScale; limitResolution makes the Source scale item cap sources above Full HD in
        /// GetParameters.
        /// </summary>
        bool limitFrameRate = false;
        bool limitResolution = false;
        bool force48to24 = false;

        public ExportWindow()
        {
            this.InitializeComponent();

            // Set only after InitializeComponent, so Checked and SelectionChanged handlers raised
            // while the XAML builds the controls hit their initialized guards and return before
            // all named controls are connected.
            initialized = true;

            // Insert code required on object creation below this point.
            // Add the bindings for the CustomCommands
            this.CommandBindings.Add(new CommandBinding(EnableGIFCommand, CommandExecuted, CommandCanExecuteGIF));

            // Add the input gestures for these Commands
            this.InputBindings.Add(new InputBinding(EnableGIFCommand, new KeyGesture(Key.G, ModifierKeys.Control | ModifierKeys.Shift)));

            // Any failure while reading the settings file is swallowed; appSettings then stays
            // null and the window keeps its XAML defaults with no message.
            try
            {
                // open existing app settings if it exists
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\JalteTor\\appsettings";
                // Without the file, appSettings stays null and the window keeps its XAML defaults.
                if (System.IO.File.Exists(path))
                {
                    FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                    if (fs == null)
                        return;
                    StreamReader reader = new StreamReader(fs);
                    if (reader == null)
                        return;

                    try
                    {
                        string json = reader.ReadToEnd();
                        // A deserialization error or a missing exportVideoSettings lands in the
                        // empty catch below, skipping the settings restore and the default file
                        // name; the reader and stream are still closed afterwards.
                        appSettings = JsonConvert.DeserializeObject<AppSettings>(json);

                        LoadExportVideoSettings(appSettings.exportVideoSettings);
                        // Path.Combine throws on a null directory, and the same catch absorbs that
                        // too.
                        outputFileName = System.IO.Path.Combine(appSettings.exportOutputDirectory, "untitled.mp4");
                    }
                    catch { }
                    reader.Close();
                    fs.Close();
                }
            }
            catch (Exception exception)
            { }
        }

        /// <summary>
        /// Receives the shared settings and analytics objects instead of reading from disk. Callers
        /// then call SetPlayList, which reapplies the preset and may clear the optical-flow box
        /// that this constructor sets from fluxEnabled.
        /// </summary>
        public ExportWindow(AppSettings _appSettings, AnalyticsManager _analyticsManager, bool fluxEnabled)
        {
            this.InitializeComponent();

            initialized = true;

            // Insert code required on object creation below this point.
            // Add the bindings for the CustomCommands
            this.CommandBindings.Add(new CommandBinding(EnableGIFCommand, CommandExecuted, CommandCanExecuteGIF));
  
            // Add the input gestures for these Commands
            this.InputBindings.Add(new InputBinding(EnableGIFCommand, new KeyGesture(Key.G, ModifierKeys.Control | ModifierKeys.Shift)));

            analyticsManager = _analyticsManager;
            appSettings      = _appSettings;

            try
            {

                // A null appSettings or exportVideoSettings throws here and is swallowed, leaving
                // the XAML defaults; the optical-flow assignment below still runs.
                LoadExportVideoSettings(appSettings.exportVideoSettings);
                outputFileName = System.IO.Path.Combine(appSettings.exportOutputDirectory, "untitled.mp4");
            }
            catch (Exception exception)
            { }

             // if opt flux was enabled on editing window
            OpticalFlowCheckBox.IsChecked = fluxEnabled;
        }

        /// <summary>
        /// Static, so all instances share one command object; each window binds its own handler in
        /// its constructor and maps Ctrl+Shift+G to it.
        /// </summary>
        public static RoutedCommand EnableGIFCommand = new RoutedCommand();

        // event handlers for Commands
        void CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == EnableGIFCommand)
            {
                EnableGIF();
            }
        }

        // Enumerate the Commands and assess the validity of each of them.
        void CommandCanExecuteGIF(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always executable, so the shortcut works whatever the window's state.
            e.CanExecute = true;
        }

        private void EnableGIF()
        {
            // Checking Custom first runs UpdateSettings_Custom through the Checked handler when it
            // was not already checked, which shows the format grid. Selecting GIF then raises
            // FileFormatComboBox_SelectionChanged, which swaps in the GIF controls.
            PresetRadio_Custom.IsChecked = true;
            FormatGIFItem.Visibility = Visibility.Visible;
            FileFormatComboBox.SelectedItem = FormatGIFItem;
        }

        /// <summary>
        /// Checking a radio raises its Checked handler, which applies that preset's selections; the
        /// saved indices then overwrite them, and the final UpdateSettings applies the preset
        /// again. The net result is that fixed presets end on their own format, size, rate and
        /// bitrate, Custom keeps the saved format, size and rate, Archive keeps the saved bitrate,
        /// and every preset keeps the saved quality because none of them sets it.
        /// </summary>
        private void LoadExportVideoSettings(ExportVideoSettings settings)
        {
            // An unknown preset value checks nothing and leaves whichever radio the XAML had
            // checked.
            if (settings.selectedPreset == ExportVideoPreset.YouTube)
                PresetRadio_YouTube.IsChecked = true;
            else if (settings.selectedPreset == ExportVideoPreset.Vimeo)
                PresetRadio_Vimeo.IsChecked = true;
            else if (settings.selectedPreset == ExportVideoPreset.MobileDevice)
                PresetRadio_Mobile.IsChecked = true;
            else if (settings.selectedPreset == ExportVideoPreset.HD720p)
                PresetRadio_HD720p.IsChecked = true;
            else if (settings.selectedPreset == ExportVideoPreset.HD1080p)
                PresetRadio_1080p.IsChecked = true;
            else if (settings.selectedPreset == ExportVideoPreset.UHD4K)
                PresetRadio_UHD4K.IsChecked = true;

            else if (settings.selectedPreset == ExportVideoPreset.Archive)
                PresetRadio_Archive.IsChecked = true;
            else if (settings.selectedPreset == ExportVideoPreset.Custom)
                PresetRadio_Custom.IsChecked = true;

            // Each assignment raises its SelectionChanged handler: the format one switches the
            // custom sub-panels and the others refresh the size estimate.
            FileFormatComboBox.SelectedIndex = settings.selectedFormatIndex;
            ScaleComboBox.SelectedIndex = settings.selectedScaleIndex;
            RateComboBox.SelectedIndex = settings.selectedRateIndex;
            QualityComboBox.SelectedIndex = settings.selectedQualityIndex;
            Format3DComboBox.SelectedIndex = settings.selected3DIndex;
            // In Mbps, the unit that GetParameters multiplies by 1024 and that the H.264 size
            // estimate divides by 8.
            BitrateSlider.Value = settings.bitrate;

            UpdateSettings();
        }

        /// <summary>
        /// Fits the source aspect into three boxes, 1920x1080, 1280x720 and 640x360, filling the
        /// FHD, HD and SD pairs. Heights are masked to even values and widths to multiples of 16,
        /// and a fitted height within 3 of the box height snaps up to it. SetPlayList calls it
        /// before the scale labels and the preset are refreshed.
        /// </summary>
        public void calcAspectRatios(uint w, uint h)
        {
            uint hdWidth  = 1920;
            uint hdHeight = 1080;
            uint ydWidth  = 1280;
            uint ydHeight = 720;
            uint sdWidth  = 640;
            uint sdHeight = 360;

            // Example: 2048x858 gives an aspect of 2.387, and 1440x1920 portrait gives 0.75.
            double aspect = (double)w / (double)h;

            // Only sources larger than Full HD in some dimension are scaled; smaller ones keep
            // their own size in the FHD pair.
            if((w > hdWidth) || (h > hdHeight))
            {
                // Width-first fit: width 1920, height 1920 / aspect. For 2048x858 that is 804.4,
                // truncated to 804 and already even, so the result is 1920x804. If the height
                // comes out above 1080, the fit flips to height-first.
                if(w > hdWidth)
                {
                    aspectWidthFHD = hdWidth;
                    // 0xFFFE clears the low bit to force an even height, so 805 becomes 804.
                    aspectHeightFHD = (0xFFFE & (uint)(hdWidth / aspect));
                    if(aspectHeightFHD > hdHeight)
                    {
                        aspectHeightFHD = hdHeight;
                        // 0xFFF0 rounds the width down to a multiple of 16, so 1450 becomes 1440.
                        aspectWidthFHD = (0xFFF0 & (uint)(hdHeight * aspect));
                    }
					else if (aspectHeightFHD > hdHeight - 4)
					{
						// Snaps a height that lands just under the box, for example a fitted 1078,
						// up to exactly 1080, absorbing the truncation and the even mask.
						aspectHeightFHD = hdHeight;
					}
                }
                else if(h > hdHeight)
                {
                    // Height-first fit for tall sources no wider than 1920. For 1440x1920 portrait
                    // the width is 1080 x 0.75 = 810, masked to 800, giving 800x1080.
                    aspectHeightFHD = hdHeight;
                    aspectWidthFHD = (0xFFF0 & (uint)(hdHeight * aspect));
                    if(aspectWidthFHD > hdWidth)
                    {
                        aspectWidthFHD = hdWidth;
                        aspectHeightFHD = (0xFFFE & (uint)(hdWidth / aspect));
                    }
                }
            }
            else
            {
                aspectWidthFHD = w;
                aspectHeightFHD = h;
            }

            // The HD and SD pairs repeat the fit against 1280x720 and 640x360. Here the
            // width-first branch runs for any source wider than the box or shorter than its
            // height, so short sources are fitted to the box width as well; for example 640x360
            // becomes 1280x720 after the snap.
            if((w > ydWidth) || (h < ydHeight))
            {
                aspectWidthHD = ydWidth;
                aspectHeightHD = (0xFFFE & (uint)(ydWidth / aspect));
                if(aspectHeightHD > ydHeight)
                {
                    aspectHeightHD = ydHeight;
                    aspectWidthHD = (0xFFF0 & (uint)(ydHeight * aspect));
                }
				else if (aspectHeightHD > ydHeight - 4)
				{
					aspectHeightHD = ydHeight;
				}
            }
            else if(h > ydHeight)
            {
                aspectHeightHD = ydHeight;
                aspectWidthHD = (0xFFF0 & (uint)(ydHeight * aspect));
                if (aspectWidthHD > ydWidth)
                {
                    aspectWidthHD = ydWidth;
                    aspectHeightHD = (0xFFFE & (uint)(ydWidth / aspect));
                }
            }
            else
            {
                aspectWidthHD = w;
                aspectHeightHD = h;
            }

            // SD fit: 1920x1080 gives 640x360, and 2048x858 gives 640 by 268, since 640 / 2.387 =
            // 268.1.
            if((w > sdWidth) || (h < sdHeight))
            {
                aspectWidthSD = sdWidth;
                aspectHeightSD = (0xFFFE & (uint)(sdWidth / aspect));
                if(aspectHeightSD > sdHeight)
                {
                    aspectHeightSD = sdHeight;
                    aspectWidthSD = (0xFFF0 & (uint)(sdHeight * aspect));
                }
                else if (aspectHeightSD > sdHeight - 4)
                {
                    aspectHeightSD = sdHeight;
                }
            }
            else if(h > sdHeight)
            {
                aspectHeightSD = sdHeight;
                aspectWidthSD = (0xFFF0 & (uint)(sdHeight * aspect));
                if(aspectWidthSD > sdWidth)
                {
                    aspectWidthSD = sdWidth;
                    aspectHeightSD = (0xFFFE & (uint)(sdWidth / aspect));
                }
            }
            else
            {
                aspectWidthSD = w;
                aspectHeightSD = h;
            }

        }

        /// <summary>
        /// Copies the storyboard's frame count, rate and size into the native fields, refits the
        /// scale items, configures the 3D and optical-flow controls and relabels the combos, then
        /// reapplies the checked preset so its size, rate and bitrate follow the new source. Each
        /// playlist query returns 0 on success; a failed query leaves the previous field value in
        /// place.
        /// </summary>
        public void SetPlayList(CFMediaPlayerPlayListStoryboardManaged _playList)
        {
            playList = _playList;

            try
            {
                // update signal properties
                uint numFrames = 0;
                uint rateNum = 1001;
                uint rateDen = 30000;
                uint width = 1920;
                uint height = 1080;
                if (playList.GetTotalNumPlayableFrames(out numFrames) == 0)
                {
                    totalFrames = numFrames;
                }
                // The rate comes back as rate then scale, so fps = rateDen / rateNum; for example
                // 1001 and 30000 give 29.97.
                if (playList.GetPlayRateAndScale(out rateNum, out rateDen) == 0)
                {
                    nativeRate = rateNum;
                    nativeScale = rateDen;
                }
                // Builds the duration from these locals rather than the fields, so the timecode
                // uses the count and rate just queried.
                StatusTextBlock.Text = Utils.GetTimecodeFromFrames(numFrames, (double)rateDen / (double)rateNum);
                if (playList.GetFrameDimensions(out width, out height) == 0) 
                {
                    uint suggestedWidth;
                    uint suggestedHeight;
                    uint suggestedPixelAspectNum;
                    uint suggestedPixelAspectDen;
                    uint suggestedExtra;
                    double suggestedMaxFrameRate;
                    bool suggestedOpticalFlow;
                    // The native size becomes the suggested optimal size, not the raw frame
                    // dimensions, which changes what the Source scale item and the bitrate ladders
                    // see.
                    playList.SuggestOptimalPlayListProperties(width, height, out suggestedWidth, out suggestedHeight, out suggestedPixelAspectNum, out suggestedPixelAspectDen, out suggestedExtra, out suggestedMaxFrameRate, out suggestedOpticalFlow);
					nativeWidth  = width  = suggestedWidth;
					nativeHeight = height = suggestedHeight;

                }
                // The fitted sizes must exist before the labels below and before UpdateSettings,
                // which both read the aspect pairs.
                calcAspectRatios (width, height );
                // This estimate still reflects the previous selections; the selection changes that
                // UpdateSettings makes at the end raise handlers that refresh it again.
                UpdateFileSizeEstimate();

                // update possible 3D modes
                uint numStreams = 1;
                if (playList.GetNumberOfVideoStreams(out numStreams) == 0)
                {
                    // Exactly two streams count as stereo; any other count, or a failed query,
                    // hides and disables the 3D layout controls.
                    if (numStreams == 2)
                    {
                        Format3DGrid.Visibility = Visibility.Visible;
                        Format3DComboBox.IsEnabled = true;
                        isPlaylist3D = true;
                    }
                    else
                    {
                        Format3DGrid.Visibility = Visibility.Collapsed;
                        Format3DComboBox.IsEnabled = false;
                    }
                }
                else
                {
                    Format3DGrid.Visibility = Visibility.Collapsed;
                    Format3DComboBox.IsEnabled = false;
                }

                // Hiding the optical-flow settings also unchecks the box, overriding the value the
                // constructor copied in.
                if (playList.PlayListVisualContentsSuggestOpticalFlowProcessing())
                    ShowOpticalFlowSettings();
                else
                    HideOpticalFlowSettings();

                // update scale combo labels
                ScaleItemSource.Content = "Source (" + nativeWidth.ToString() + "x" + nativeHeight.ToString() + ")";
                ScaleItemAspectUHD4K.Content = "UHD 4K (" + aspectWidthUHD.ToString() + "x" + aspectHeightUHD.ToString() + ")";
                ScaleItemAspectFHD.Content = "Full HD (" + aspectWidthFHD.ToString() + "x" + aspectHeightFHD.ToString() + ")";
                ScaleItemAspectHD.Content = "HD (" + aspectWidthHD.ToString() + "x" + aspectHeightHD.ToString() + ")";
                ScaleItemAspectSD.Content = "Mobile (" + aspectWidthSD.ToString() + "x" + aspectHeightSD.ToString() + ")";

                // update rate combo labels
                RateItemSource.Content = "Source (" + nativeFrameRateDouble.ToString() + "fps)";
            }
            catch (Exception exception)
            { }

            // Runs even when a query threw, so the preset is reapplied against whatever values
            // were read.
            UpdateSettings();
        }
        /// <summary>
        /// Same steps as the storyboard overload, but for an asset-editing playlist: the frame
        /// count is the span between its in and out points, and the status line shows that span.
        /// </summary>
        public void SetPlayList(CFMediaPlayerPlayListAssetEditingManaged _playListAssetEditing)
        {
            playListAssetEditing = _playListAssetEditing;

            try
            {
                // update signal properties
                uint numFrames = 0;
                uint inFrame = 0;
                uint outFrame = 0;
                uint rateNum = 1001;
                uint rateDen = 30000;
                uint width = 1920;
                uint height = 1080;
                // All three queries must succeed, evaluated left to right with short-circuiting;
                // otherwise totalFrames keeps its old value.
                if ((playListAssetEditing.GetTotalNumPlayableFrames(out numFrames) == 0)
                    && (playListAssetEditing.GetFrameIndexPointIn(out inFrame) == 0) 
                    && (playListAssetEditing.GetFrameIndexPointOut(out outFrame) == 0))
                {
                    // The span is taken in either order: in 100 with out 400, and in 400 with out
                    // 100, both give 300 frames.
                    if (outFrame > inFrame)
                        totalFrames = outFrame - inFrame;
                    else
                        totalFrames = inFrame - outFrame;
                }
                if (playListAssetEditing.GetPlayRateAndScale(out rateNum, out rateDen) == 0)
                {
                    nativeRate = rateNum;
                    nativeScale = rateDen;
                }
                if (playListAssetEditing.GetFrameDimensions(out width, out height) == 0)
                {
                    uint suggestedWidth;
                    uint suggestedHeight;
                    uint suggestedPixelAspectNum;
                    uint suggestedPixelAspectDen;
                    uint suggestedExtra;
                    double suggestedMaxFrameRate;
                    bool suggestedOpticalFlow;
                    playListAssetEditing.SuggestOptimalPlayListProperties(width, height, out suggestedWidth, out suggestedHeight, out suggestedPixelAspectNum, out suggestedPixelAspectDen, out suggestedExtra, out suggestedMaxFrameRate, out suggestedOpticalFlow);
					nativeWidth = width = suggestedWidth;
					nativeHeight = height = suggestedHeight;
                }
                calcAspectRatios (width, height );
                
                // Unlike the storyboard overload, this shows the totalFrames field, so a failed
                // span query displays the previous span.
                StatusTextBlock.Text = Utils.GetTimecodeFromFrames(totalFrames, (double)rateDen / (double)rateNum);

                UpdateFileSizeEstimate();

                // update possible 3D modes
                uint numStreams = 1;
                if (playListAssetEditing.GetNumberOfVideoStreams(out numStreams) == 0)
                {
                    if (numStreams == 2)
                    {
                        Format3DGrid.Visibility = Visibility.Visible;
                        Format3DComboBox.IsEnabled = true;
                        isPlaylist3D = true;
                    }
                    else
                    {
                        Format3DGrid.Visibility = Visibility.Collapsed;
                        Format3DComboBox.IsEnabled = false;
                    }
                }
                else
                {
                    Format3DGrid.Visibility = Visibility.Collapsed;
                    Format3DComboBox.IsEnabled = false;
                }

                if (playListAssetEditing.PlayListVisualContentsSuggestOpticalFlowProcessing())
                    ShowOpticalFlowSettings();
                else
                    HideOpticalFlowSettings();

                // update scale combo labels
                ScaleItemSource.Content = "Source (" + nativeWidth.ToString() + "x" + nativeHeight.ToString() + ")";
                ScaleItemAspectUHD4K.Content = "UHD 4K (" + aspectWidthUHD.ToString() + "x" + aspectHeightUHD.ToString() + ")";
                ScaleItemAspectFHD.Content = "Full HD (" + aspectWidthFHD.ToString() + "x" + aspectHeightFHD.ToString() + ")";
                ScaleItemAspectHD.Content = "HD (" + aspectWidthHD.ToString() + "x" + aspectHeightHD.ToString() + ")";
                ScaleItemAspectSD.Content = "Mobile (" + aspectWidthSD.ToString() + "x" + aspectHeightSD.ToString() + ")";

                // update rate combo labels
                RateItemSource.Content = "Source (" + nativeFrameRateDouble.ToString() + "fps)";
            }
            catch (Exception exception)
            { }

            UpdateSettings();
        }

        /// <summary>
        /// Stores the name used by analytics and by the version request; an empty string selects
        /// the clip-count form of that request.
        /// </summary>
        public void SetTemplateName(string name)
        {
            templateName = name;
            return;
        }

        public void SetFormat(string formatString)
        {

        }

        public void SetNumVideoClipsInExport(uint num)
        {
            // Convert.ToInt32 throws OverflowException for counts above int.MaxValue.
            numVideoEntriesInExport = Convert.ToInt32(num);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Dispatches to the checked preset and does nothing when no radio is checked. Each target
        /// repeats the initialized guard, so calls made during XAML loading are ignored.
        /// </summary>
        private void UpdateSettings()
        {
            if (PresetRadio_YouTube.IsChecked == true)
                UpdateSettings_YouTube();
            else if (PresetRadio_Vimeo.IsChecked == true)
                UpdateSettings_Vimeo();
            else if (PresetRadio_UHD4K.IsChecked == true)
                UpdateSettings_UHD4K();
            else if (PresetRadio_1080p.IsChecked == true)
                UpdateSettings_HD1080();
            else if (PresetRadio_HD720p.IsChecked == true)
                UpdateSettings_HD720();
            else if (PresetRadio_Mobile.IsChecked == true)
                UpdateSettings_Mobile();
            else if (PresetRadio_Archive.IsChecked == true)
                UpdateSettings_Archive();
            else if (PresetRadio_Custom.IsChecked == true)
                UpdateSettings_Custom();
        }

        private void ExportCancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds an ExportParameters object from the current selections. It only reads controls
        /// and fields, so ExportButton_Click, Is4KFluxImport and both intermediate steps can each
        /// build a fresh copy with matching values. It returns null until the constructor has
        /// finished InitializeComponent.
        /// </summary>
        private ExportParameters GetParameters()
        {
            if (!initialized)
                return null;

            ExportParameters exportParameters = new ExportParameters();

            // frame scale
            if (ScaleComboBox.SelectedItem == ScaleItemAspectUHD4K)
            {
                // Aspect items use the pairs from calcAspectRatios; the fixed items below use
                // their standard sizes whatever the source's shape.
                exportParameters.videoHeight = aspectHeightUHD;
                exportParameters.videoWidth  = aspectWidthUHD;
            }
            if (ScaleComboBox.SelectedItem == ScaleItemAspectFHD)
            {
                exportParameters.videoHeight = aspectHeightFHD;
                exportParameters.videoWidth  = aspectWidthFHD;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItemAspectHD)
            {
                exportParameters.videoHeight = aspectHeightHD;
                exportParameters.videoWidth = aspectWidthHD;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItemAspectSD)
            {
                exportParameters.videoHeight = aspectHeightSD;
                exportParameters.videoWidth = aspectWidthSD;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItemUHD4K)
            {
                exportParameters.videoHeight = 2160;
                exportParameters.videoWidth = 3840;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItem1080p)
            {
                exportParameters.videoHeight = 1080;
                exportParameters.videoWidth = 1920;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItem720p)
            {
                exportParameters.videoHeight = 720;
                exportParameters.videoWidth = 1280;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItem576p)
            {
                exportParameters.videoHeight = 576;
                exportParameters.videoWidth = 1024;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItem480p)
            {
                exportParameters.videoHeight = 480;
                exportParameters.videoWidth = 848;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItem360p)
            {
                exportParameters.videoHeight = 360;
                exportParameters.videoWidth = 640;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItemSource)
            {
                // Source applies limitResolution only to sources above Full HD; for example
                // 3840x2160 yields the fitted 1920x1080 while 1280x720 stays unchanged.
                if (limitResolution)
                {
                    if (largerThanHD)
                    {
                        exportParameters.videoWidth = aspectWidthFHD;
                        exportParameters.videoHeight = aspectHeightFHD;
                    }
                    else
                    {
                        exportParameters.videoWidth = nativeWidth;
                        exportParameters.videoHeight = nativeHeight;
                    }
                }
                else
                {
                    exportParameters.videoWidth = nativeWidth;
                    exportParameters.videoHeight = nativeHeight;
                }
            }

            // frame rate
            if (RateComboBox.SelectedItem == RateItem12FPS)
            {
                // The scale/rate pair gives fps = scale / rate, for example 12000/1001 = 11.99
                // fps; the GOP length starts at about one second of frames.
                exportParameters.videoScale = 12000;
                exportParameters.videoRate  = 1001;
                exportParameters.gopLength = 12;
            }
            if (RateComboBox.SelectedItem == RateItem15FPS)
            {
                exportParameters.videoScale = 15000;
                exportParameters.videoRate  = 1001;
                exportParameters.gopLength = 15;
            }
            else if (RateComboBox.SelectedItem == RateItem24p)
            {
                exportParameters.videoScale = 24000;
                exportParameters.videoRate  = 1001;
                exportParameters.gopLength = 24;
            }
            else if (RateComboBox.SelectedItem == RateItem25p)
            {
                exportParameters.videoScale = 25000;
                exportParameters.videoRate  = 1000;
                exportParameters.gopLength = 25;
            }
            else if (RateComboBox.SelectedItem == RateItem30p)
            {
                exportParameters.videoScale = 30000;
                exportParameters.videoRate  = 1001;
                exportParameters.gopLength = 30;
            }
            else if (RateComboBox.SelectedItem == RateItem48p)
            {
                exportParameters.videoScale = 48000;
                exportParameters.videoRate  = 1001;
                exportParameters.gopLength = 48;
            }
            else if (RateComboBox.SelectedItem == RateItem50p)
            {
                exportParameters.videoScale = 50000;
                exportParameters.videoRate  = 1000;
                exportParameters.gopLength = 50;
            }
            else if (RateComboBox.SelectedItem == RateItem60p)
            {
                exportParameters.videoScale = 60000;
                exportParameters.videoRate  = 1001;
                exportParameters.gopLength = 60;
            }
            else if (RateComboBox.SelectedItem == RateItemSource)
            {
                // Archive keeps the exact native ratio; other presets use the reduced scale. For
                // example, 119.88 fps under Vimeo becomes 30000/1001 with a GOP of 30, while under
                // YouTube it becomes 60000/1001 with a GOP of 60, halved to 30 below.
                if (PresetRadio_Archive.IsChecked == true)
                    exportParameters.videoScale = nativeScale;
                else
                    exportParameters.videoScale = adjustedScale;
                exportParameters.videoRate = nativeRate;
                exportParameters.gopLength = roundedFrameRateInt;
            }
            // Every preset except Mobile and Vimeo halves the GOP, giving a keyframe about every
            // half second. Example: 30 becomes 15. The halving also applies to GIF and RalneRio
            // parameters.
            if (PresetRadio_Mobile.IsChecked != true && PresetRadio_Vimeo.IsChecked != true) 
            {
                exportParameters.gopLength /= 2;
            }

            // quality
            if (QualityComboBox.SelectedItem == QualityItemNone)
            {
                // None and Medium both map to 2, and Low through FS2 run from 1 to 5; with nothing
                // matched, videoQuality is left unset here.
                exportParameters.videoQuality = 2;
            }
            else if (QualityComboBox.SelectedItem == QualityItemLow)
            {
                exportParameters.videoQuality = 1;
            }
            else if (QualityComboBox.SelectedItem == QualityItemMedium)
            {
                exportParameters.videoQuality = 2;
            }
            else if (QualityComboBox.SelectedItem == QualityItemHigh)
            {
                exportParameters.videoQuality = 3;
            }
            else if (QualityComboBox.SelectedItem == QualityItemFS1)
            {
                exportParameters.videoQuality = 4;
            }
            else if (QualityComboBox.SelectedItem == QualityItemFS2)
            {
                exportParameters.videoQuality = 5;
            }

            // bitrate
            exportParameters.videoBitrate = (uint)BitrateSlider.Value * 1024;

            // audio
            exportParameters.audioChannels = 2;
            // The bitrate above truncates the slider value before scaling, so 7.6 Mbps becomes 7 x
            // 1024 = 7168. Audio is fixed at two channels, 48 kHz and 16-bit for every format.
            exportParameters.audioRate = 48000;
            exportParameters.audioBitDepth = 16;

            // GIF properties
            exportParameters.loopGIF = GIFLoopCheckBox.IsChecked.GetValueOrDefault() && (GIFLoopCheckBox.IsChecked == true);
            // GIF frame rate
            if (FileFormatComboBox.SelectedItem == FormatGIFItem)
            {
                // GIF replaces the rate and size chosen above: fps = scale / 1, 15 by default, and
                // 256x144 unless another size item is selected. The GOP length computed from the
                // main rate combo is left as it is.
                exportParameters.videoRate = 1;
                exportParameters.videoScale = 15;
                if (GIFRateComboBox.SelectedItem == GIFRateItem5FPS)
                {
                    exportParameters.videoScale = 5;
                }
                else if (GIFRateComboBox.SelectedItem == GIFRateItem10FPS)
                {
                    exportParameters.videoScale = 10;
                }
                else if (GIFRateComboBox.SelectedItem == GIFRateItem15FPS)
                {
                    exportParameters.videoScale = 15;
                }
                else if (GIFRateComboBox.SelectedItem == GIFRateItem20FPS)
                {
                    exportParameters.videoScale = 20;
                }
                else if (GIFRateComboBox.SelectedItem == GIFRateItem25FPS)
                {
                    exportParameters.videoScale = 25;
                }
                else if (GIFRateComboBox.SelectedItem == GIFRateItem30FPS)
                {
                    exportParameters.videoScale = 30;
                }
                // GIF size
                exportParameters.videoWidth = 256;
                exportParameters.videoHeight = 144;
                if (GIFSizeComboBox.SelectedItem == GIFSizeLargeItem)
                {
                    exportParameters.videoWidth = 640;
                    exportParameters.videoHeight = 360;
                }
                else if (GIFSizeComboBox.SelectedItem == GIFSizeMediumItem)
                {
                    exportParameters.videoWidth = 256;
                    exportParameters.videoHeight = 144;
                }
                else if (GIFSizeComboBox.SelectedItem == GIFSizeSmallItem)
                {
                    exportParameters.videoWidth = 128;
                    exportParameters.videoHeight = 72;
                }
            }

            // Reads the checkbox as it stands, which is false whenever optical flow was hidden for
            // this playlist.
            exportParameters.enableOpticalFlow = OpticalFlowCheckBox.IsChecked.Value;

            return exportParameters;
        }

        /// <summary>
        /// Saves the choices, asks for the output file, prepares the export on a new
        /// MediaPlayerExportWindow and runs it modally. This window is hidden during the run and
        /// closed at the end, whether preparation succeeded or not; dismissing the save dialog
        /// returns early and leaves this window open.
        /// </summary>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // store those peferences chosen by user
            if (null == appSettings.exportVideoSettings)
                appSettings.exportVideoSettings = new ExportVideoSettings(this);
            else
                appSettings.exportVideoSettings.UpdateSettings(this);

            // choose where to save export file
            SaveFileDialog dialog = new SaveFileDialog();

            // Opens in the folder of the previous export, which is stored below from the chosen
            // file.
            dialog.InitialDirectory = appSettings.exportVideoSettings.exportVideoDirectory;

            dialog.AddExtension = true;

            // Only the selected format's filter is offered, and AddExtension appends its default
            // extension when the user types none; if no format matches, the dialog has no filter.
            if (FileFormatComboBox.SelectedItem == FormatH264)
            {
                dialog.Filter = "MP4 Video File (*.mp4)|*.mp4";
                dialog.DefaultExt = ".mp4";
            }
            else if (FileFormatComboBox.SelectedItem == FormatAVIItem)
            {
                dialog.Filter = "AVI Video File (*.avi)|*.avi";
                dialog.DefaultExt = ".avi";
            }
            else if (FileFormatComboBox.SelectedItem == FormatMOVItem)
            {
                dialog.Filter = "MOV Video File (*.mov)|*.mov";
                dialog.DefaultExt = ".mov";
            }
            else if (FileFormatComboBox.SelectedItem == FormatGIFItem)
            {
                dialog.Filter = "GIF File (*.gif)|*.gif";
                dialog.DefaultExt = ".gif";
            }

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // Is4KFluxImport and the export switch both read this field, so it must be assigned
            // before they run.
            outputFileName = dialog.FileName;
            appSettings.exportVideoSettings.exportVideoDirectory = System.IO.Path.GetDirectoryName(outputFileName);

            // start checking the template version
            Thread templateVersionThread = new Thread(new ThreadStart(CheckTemplateVersionString));
            // Starts the version request on its own thread without waiting for it; nothing it
            // reads affects the export.
            templateVersionThread.Start();          

            // 0 means preparation succeeded, the convention every PrepareToExport call below
            // returns.
            int success = 0;

            // export with media player
            MediaPlayerExportWindow mediaPlayerExportWindow = new MediaPlayerExportWindow();

            // setup 3d mode
            RenderResolution renderRes = RenderResolution.FullRes;
            // Non-stereo playlists render with the left-eye setting; stereo ones map the 3D combo
            // item and keep left-eye when nothing matches.
            CFMediaPlayerRenderRequirements renderRequirements = CFMediaPlayerRenderRequirements.ExplicitCodecSettingLeftEye;
            if (isPlaylist3D)
            {
                if (Format3DComboBox.SelectedItem == Format_LeftEye)
                    renderRequirements = CFMediaPlayerRenderRequirements.ExplicitCodecSettingLeftEye;
                else if (Format3DComboBox.SelectedItem == Format_SideBySide)
                    renderRequirements = CFMediaPlayerRenderRequirements.ExplicitCodecSettingSideBySide;
                else if (Format3DComboBox.SelectedItem == Format_OverUnder)
                    renderRequirements = CFMediaPlayerRenderRequirements.ExplicitCodecSettingOverUnder;
                else if (Format3DComboBox.SelectedItem == Format_Anaglyph)
                    renderRequirements = CFMediaPlayerRenderRequirements.ExplicitCodecSettingAnaglyphRedCyan;
                else if (Format3DComboBox.SelectedItem == Format_CurrentFormat)
                    renderRequirements = CFMediaPlayerRenderRequirements.UserDefined;
                else if (Format3DComboBox.SelectedItem == Format_Full3D)
                    renderRequirements = CFMediaPlayerRenderRequirements.DualFrame3D;
            }

            // Computed once here for the direct paths; the intermediate paths call GetParameters
            // again themselves.
            ExportParameters exportParameters = GetParameters();

			// always export CF intermediate for 4K Flux
			bool bSpecial4KFluxImport = Is4KFluxImport();

			// Only MP4 output at least 2700 pixels wide with Flux-suggested content takes this
			// path. It renders a RalneRio AVI to a temporary file first, and PerformCFtoH264Export
			// encodes the H.264 file from it later.
			if (bSpecial4KFluxImport )
			{

				// kick off RalneRio Intermediate echport
				// chain H.264 export until intermediate complete and then start it
				//
				success = PerformInterimCFExport(mediaPlayerExportWindow, outputFileName, renderRes, renderRequirements);
			}
			else
			{

				// default operation, straight export of H.264 or CF intermediate
				//
				switch (Path.GetExtension(outputFileName))
				{
					// Extensions are matched case-sensitively against lowercase literals, so an
					// extension in another case, like any other unlisted extension, goes to the
					// default branch, shows an error and counts as a failure.
					case ".mp4":
						if (playList != null)
						{
							success = mediaPlayerExportWindow.PrepareToExportH264(playList, outputFileName, renderRes, renderRequirements, exportParameters);
						}
						else if (playListAssetEditing != null)
						{
							success = mediaPlayerExportWindow.PrepareToExportH264(playListAssetEditing, outputFileName, renderRes, renderRequirements, exportParameters);
						}
						break;

					// Both .avi and .mov go to the intermediate preparation with the chosen file
					// name.
					case ".avi":
					case ".mov":
						if (playList != null)
						{
							success = mediaPlayerExportWindow.PrepareToExportRalneRioIntermediate(playList, outputFileName, renderRes, renderRequirements, exportParameters);
						}
						else if (playListAssetEditing != null)
						{
							success = mediaPlayerExportWindow.PrepareToExportRalneRioIntermediate(playListAssetEditing, outputFileName, renderRes, renderRequirements, exportParameters);
						}
						break;

					case ".gif":
						if (playList != null)
						{
							success = mediaPlayerExportWindow.PrepareToExportGIF(playList, outputFileName, renderRes, renderRequirements, exportParameters);
						}
						else if (playListAssetEditing != null)
						{
							success = mediaPlayerExportWindow.PrepareToExportGIF(playListAssetEditing, outputFileName, renderRes, renderRequirements, exportParameters);
						}
						break;
					default:
						success = 1; MessageBox.Show("Unexpected Error");
						break;
				}   
			}

            // Hidden rather than closed, so it stays alive as the export dialog's Owner and its
            // controls stay readable for the chained H.264 step.
            this.Hide(); // hide export window

            if (success == 0)
            {
              
                bool bIsFluxExport = IsFluxExport();
                
                // The start event carries the template name, clip count, audio presence,
                // optical-flow use, the exported frame size, the saved slider bitrate in Mbps and
                // the preset name.
                analyticsManager.SendExportStartEvent(templateName,
                                                      numVideoEntriesInExport,
                                                      IsAudioAddedToExport(),
                                                      bIsFluxExport,
                                                      string.Format("{0}x{1}", exportParameters.videoWidth, exportParameters.videoHeight),
                                                      string.Format("{0} Mbps", appSettings.exportVideoSettings.bitrate),
                                                      appSettings.exportVideoSettings.selectedPreset.ToString());

                mediaPlayerExportWindow.Owner = this;
                mediaPlayerExportWindow.ShowDialog(); // blocking
                
                // Any run not flagged as cancelled is reported as complete.
                if(mediaPlayerExportWindow.Cancelled == true )
                {
                    analyticsManager.SendExportCancelEvent();
                }
                else
                {
                    analyticsManager.SendExportCompleteEvent();
                }


                // the ShowDialog stops here until MediaPlayerExportWindow is closed

                 // Chain H.264 Export after intermediate RalneRio file is complete
				if (bSpecial4KFluxImport && !mediaPlayerExportWindow.Cancelled)
					PerformCFtoH264Export(renderRes, renderRequirements);
            
            
            }
            else // if there was an error
            {
                // Shown for a failed preparation and also after an unknown extension, which has
                // already shown its own message.
                System.Windows.MessageBox.Show("Error Preparing ExporterEncoderFileWriter");
            }

            Close();
        }

        /// <summary>
        /// H.264 at source size with no frame-rate cap, so only rates above 60 fps are reduced, and
        /// a bitrate picked from the source height. Every field ends up hidden, leaving only the
        /// bitrate details and info panels.
        /// </summary>
        private void UpdateSettings_YouTube()
        {
            if (!initialized)
                return;

            limitResolution = false;
            limitFrameRate = false;

            // config UI so YouTube is selected
            FormatH264.Visibility = Visibility.Visible;
            FormatAVIItem.Visibility = FormatMOVItem.Visibility = Visibility.Collapsed;
            // Selecting the format first raises FileFormatComboBox_SelectionChanged; the
            // visibility assignments that follow in this method then override its H.264 panel
            // settings.
            FileFormatComboBox.SelectedItem = FormatH264;

            LoopGIFGrid.Visibility = Visibility.Collapsed;
            GIFRateComboBox.Visibility = Visibility.Collapsed;
            GIFSizeComboBox.Visibility = Visibility.Collapsed;

            if (limitResolution)
            {
                if (aspect16x9)
                {
                    ScaleComboBox.SelectedItem = ScaleItem1080p;
                }
                else
                {
                    ScaleComboBox.SelectedItem = ScaleItemAspectFHD;
                }
            }
            else
            {
                ScaleComboBox.SelectedItem = ScaleItemSource;
            }
            RateComboBox.SelectedItem = correctFrameRateItem; // set to match source media, unless its not EXACTLY 24, 25, 30, 48, 50, or 60
            BitrateGrid.Visibility = Visibility.Visible;
            QualityGrid.Visibility = Visibility.Collapsed;
            // Full 3D is not offered for this preset. The bitrate ladder below keys on native
            // height: 2160 and up gets 45 Mbps, 1440 gets 10, 1080 gets 8, 720 gets 5, 480 gets 3,
            // 360 gets 1, and anything shorter falls back to 8.
            Format_Full3D.Visibility = Visibility.Collapsed;

            // set the initial bitrate to a reasonable value
            if (nativeHeight >= 2160)
                BitrateSlider.Value = 45;
            else if (nativeHeight >= 1440)
                BitrateSlider.Value = 10;
            else if (nativeHeight >= 1080)
                BitrateSlider.Value = 8;
            else if (nativeHeight >= 720)
                BitrateSlider.Value = 5;
            else if (nativeHeight >= 480)
                BitrateSlider.Value = 3;
            else if (nativeHeight >= 360)
                BitrateSlider.Value = 1;
            else BitrateSlider.Value = 8;

            // set initial 3d format
            if (isPlaylist3D)
            {
                // Stereo sources default to side by side here, replacing any restored 3D choice.
                Format3DComboBox.SelectedItem = Format_SideBySide;
            }
            // The later assignment wins: BitrateGrid, made visible above, ends up collapsed along
            // with the other fields, so the user cannot change this preset's values.
            FileFormatGrid.Visibility = FrameSizeGrid.Visibility = FrameRateGrid.Visibility = BitrateGrid.Visibility = Visibility.Collapsed;
            BitrateDetailsStack.Visibility = Visibility.Visible;
            InfoGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Like YouTube but capped: rates above 30 fps are reduced, 16:9 sources use the fixed
        /// 1080p item (so a 1280x720 source is enlarged to 1920x1080), and other shapes use the
        /// fitted Full HD size. GetParameters keeps Vimeo's GOP at about a full second.
        /// </summary>
        private void UpdateSettings_Vimeo()
        {
            if (!initialized)
                return;

            limitResolution = true;
            limitFrameRate = true;

            // config UI so Vimeo is selected
            FormatH264.Visibility = Visibility.Visible;
            FormatAVIItem.Visibility = FormatMOVItem.Visibility = Visibility.Collapsed;
            FileFormatComboBox.SelectedItem = FormatH264;

            LoopGIFGrid.Visibility = Visibility.Collapsed;
            GIFRateComboBox.Visibility = Visibility.Collapsed;
            GIFSizeComboBox.Visibility = Visibility.Collapsed;

            // limitResolution was just set to true, so this always takes the capped branch.
            if (limitResolution)
            {
                if (aspect16x9)
                {
                    ScaleComboBox.SelectedItem = ScaleItem1080p;
                }
                else
                {
                    ScaleComboBox.SelectedItem = ScaleItemAspectFHD;
                }
            }
            else
            {
                ScaleComboBox.SelectedItem = ScaleItemSource;
            }
            RateComboBox.SelectedItem = correctFrameRateItem; // set to match source media, unless its not EXACTLY 24, 25, 30, 48, 50, or 60
            BitrateGrid.Visibility = Visibility.Visible;
            QualityGrid.Visibility = Visibility.Collapsed;
            // The ladder below keys on native height: 1080 and up gets 10 Mbps, 720 gets 5, 480
            // gets 3, 360 gets 2, and anything shorter gets 10.
            Format_Full3D.Visibility = Visibility.Collapsed;

            // set the initial bitrate to a reasonable value
            if (nativeHeight >= 1080)
                BitrateSlider.Value = 10;
            else if (nativeHeight >= 720)
                BitrateSlider.Value = 5;
            else if (nativeHeight >= 480)
                BitrateSlider.Value = 3;
            else if (nativeHeight >= 360)
                BitrateSlider.Value = 2;
            else BitrateSlider.Value = 10;

            // set initial 3d format
            if (isPlaylist3D)
            {
                // Stereo sources default to red/cyan anaglyph for this preset.
                Format3DComboBox.SelectedItem = Format_Anaglyph;
            }

            FileFormatGrid.Visibility = FrameSizeGrid.Visibility = FrameRateGrid.Visibility = BitrateGrid.Visibility = Visibility.Collapsed;
            BitrateDetailsStack.Visibility = Visibility.Visible;
            InfoGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 4K H.264 with rates capped near 30 fps and 50 Mbps. Non-16:9 sources select the aspect
        /// item, which still holds 3840x2160 because calcAspectRatios never refits it.
        /// </summary>
        private void UpdateSettings_UHD4K()
        {
            if (!initialized)
                return;

            limitResolution = false;
            limitFrameRate = true;

            // config UI so GP media format is selected
            FormatH264.Visibility = Visibility.Visible;
            FormatAVIItem.Visibility = FormatMOVItem.Visibility = Visibility.Collapsed;
            FileFormatComboBox.SelectedItem = FormatH264;
            if (aspect16x9)
            {
                ScaleComboBox.SelectedItem = ScaleItemUHD4K;
            }
            else
            {
                ScaleComboBox.SelectedItem = ScaleItemAspectUHD4K;
            }
            RateComboBox.SelectedItem = correctFrameRateItem; // set to match source media, unless its not EXACTLY 24, 25, 30, 48, 50, or 60
            BitrateGrid.Visibility = Visibility.Visible;
            QualityGrid.Visibility = Visibility.Collapsed;
            Format_Full3D.Visibility = Visibility.Collapsed;
            LoopGIFGrid.Visibility = Visibility.Collapsed;
            GIFRateComboBox.Visibility = Visibility.Collapsed;
            GIFSizeComboBox.Visibility = Visibility.Collapsed;

            // set the initial bitrate to a reasonable value
            BitrateSlider.Value = 50; // 50 Mbps

            // set initial 3d format
            if (isPlaylist3D)
            {
                Format3DComboBox.SelectedItem = Format_SideBySide;
            }

            FileFormatGrid.Visibility = FrameSizeGrid.Visibility = FrameRateGrid.Visibility = BitrateGrid.Visibility = Visibility.Collapsed;
            BitrateDetailsStack.Visibility = Visibility.Visible;
            InfoGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 1080p H.264 with rates above 30 fps reduced and 22 Mbps: 1920x1080 for 16:9 sources, the
        /// fitted Full HD size otherwise.
        /// </summary>
        private void UpdateSettings_HD1080()
        {
            if (!initialized)
                return;

            limitResolution = true;
            limitFrameRate = true;

            // config UI so GP media format is selected
            FormatH264.Visibility = Visibility.Visible;
            FormatAVIItem.Visibility = FormatMOVItem.Visibility = Visibility.Collapsed;
            FileFormatComboBox.SelectedItem = FormatH264;
            if (aspect16x9)
            {
                ScaleComboBox.SelectedItem = ScaleItem1080p;
            }
            else
            {
                ScaleComboBox.SelectedItem = ScaleItemAspectFHD;
            }
            RateComboBox.SelectedItem = correctFrameRateItem; // set to match source media, unless its not EXACTLY 24, 25, 30, 48, 50, or 60
            BitrateGrid.Visibility = Visibility.Visible;
            QualityGrid.Visibility = Visibility.Collapsed;
            Format_Full3D.Visibility = Visibility.Collapsed;
            LoopGIFGrid.Visibility = Visibility.Collapsed;
            GIFRateComboBox.Visibility = Visibility.Collapsed;
            GIFSizeComboBox.Visibility = Visibility.Collapsed;

            // set the initial bitrate to a reasonable value
            BitrateSlider.Value = 22;
    
            // set initial 3d format
            if (isPlaylist3D)
            {
                Format3DComboBox.SelectedItem = Format_SideBySide;
            }
            FileFormatGrid.Visibility = FrameSizeGrid.Visibility = FrameRateGrid.Visibility = BitrateGrid.Visibility = Visibility.Collapsed;
            BitrateDetailsStack.Visibility = Visibility.Visible;
            InfoGrid.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 720p at 11 Mbps. 48 fps material drops to 24 fps, and rates above 60 are halved.
        /// force48to24 is never cleared here, but it only applies while this preset is checked.
        /// </summary>
        private void UpdateSettings_HD720()
        {
            if (!initialized)
                return;

            limitResolution = true;
            limitFrameRate = false;

            force48to24 = true;

            // config UI so GP media format is selected
            FormatH264.Visibility = Visibility.Visible;
            FormatAVIItem.Visibility = FormatMOVItem.Visibility = Visibility.Collapsed;
            FileFormatComboBox.SelectedItem = FormatH264;
            if (aspect16x9)
            {
                // 16:9 sources get a fixed 1280x720; other shapes get the fitted HD size from
                // calcAspectRatios.
                ScaleComboBox.SelectedItem = ScaleItem720p;
            }
            else
            {
                ScaleComboBox.SelectedItem = ScaleItemAspectHD;
            }
            RateComboBox.SelectedItem = correctFrameRateItem; // set to match source media, unless its not EXACTLY 24, 25, 30, 48, 50, or 60
            BitrateGrid.Visibility = Visibility.Visible;
            QualityGrid.Visibility = Visibility.Collapsed;
            Format_Full3D.Visibility = Visibility.Collapsed;
            LoopGIFGrid.Visibility = Visibility.Collapsed;
            GIFRateComboBox.Visibility = Visibility.Collapsed;
            GIFSizeComboBox.Visibility = Visibility.Collapsed;

            // set the initial bitrate to a reasonable value
            BitrateSlider.Value = 11; // 11 Mbps

            // set initial 3d format
            if (isPlaylist3D)
            {
                Format3DComboBox.SelectedItem = Format_SideBySide;
            }

            FileFormatGrid.Visibility = FrameSizeGrid.Visibility = FrameRateGrid.Visibility = BitrateGrid.Visibility = Visibility.Collapsed;
            BitrateDetailsStack.Visibility = Visibility.Visible;
            InfoGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Mobile H.264: 640x360 or the fitted SD size, rates capped near 30 fps, and 3 Mbps.
        /// GetParameters keeps its GOP at about a full second.
        /// </summary>
        private void UpdateSettings_Mobile()
        {
            if (!initialized)
                return;

            limitResolution = true;
            limitFrameRate = true;

            // config UI so GP media format is selected
            FormatH264.Visibility = Visibility.Visible;
            FormatAVIItem.Visibility = FormatMOVItem.Visibility = Visibility.Collapsed;
            FileFormatComboBox.SelectedItem = FormatH264;
            if (aspect16x9)
            {
                ScaleComboBox.SelectedItem = ScaleItem360p;
            }
            else
            {
                ScaleComboBox.SelectedItem = ScaleItemAspectSD;
            }
            RateComboBox.SelectedItem = correctFrameRateItem; // set to match source media, unless its not EXACTLY 24, 25, 30, 48, 50, or 60
            BitrateGrid.Visibility = Visibility.Visible;
            QualityGrid.Visibility = Visibility.Collapsed;
            Format_Full3D.Visibility = Visibility.Collapsed;
            LoopGIFGrid.Visibility = Visibility.Collapsed;
            GIFRateComboBox.Visibility = Visibility.Collapsed;
            GIFSizeComboBox.Visibility = Visibility.Collapsed;

            // set the initial bitrate to a reasonable value
            BitrateSlider.Value = 3; // 3Mbps

            // set initial 3d format
            if (isPlaylist3D)
            {
                Format3DComboBox.SelectedItem = Format_SideBySide;
            }

            FileFormatGrid.Visibility = FrameSizeGrid.Visibility = FrameRateGrid.Visibility = BitrateGrid.Visibility = Visibility.Collapsed;
            BitrateDetailsStack.Visibility = Visibility.Visible;
            InfoGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// RalneRio AVI at source size and exact source rate with quality controls. Full 3D is
        /// allowed here and selected for stereo sources.
        /// </summary>
        private void UpdateSettings_Archive()
        {
            if (!initialized)
                return;

            limitResolution = false;
            limitFrameRate = false;

            // config UI so GP media format is selected
            FormatH264.Visibility = Visibility.Collapsed;
            FormatAVIItem.Visibility = FormatMOVItem.Visibility = Visibility.Visible;
            // AVI is the default and MOV stays selectable; the selection runs
            // ShowCFHDCustomSettings through the format handler.
            FileFormatComboBox.SelectedItem = FormatAVIItem;
            FormatH264.Visibility = Visibility.Collapsed;
            ScaleComboBox.SelectedItem = ScaleItemSource;
            RateComboBox.SelectedItem = RateItemSource;
            // Quality, not bitrate, governs this format, and the restored quality index survives
            // because no preset sets it.
            BitrateGrid.Visibility = Visibility.Collapsed;
            QualityGrid.Visibility = Visibility.Visible;
            LoopGIFGrid.Visibility = Visibility.Collapsed;
                GIFRateComboBox.Visibility = Visibility.Collapsed;
                GIFSizeComboBox.Visibility = Visibility.Collapsed;

            if (isPlaylist3D)
            {
                Format3DComboBox.SelectedItem = Format_Full3D;
            }
            Format_Full3D.Visibility = Visibility.Visible;

            // Unlike the H.264 presets, the quality grid stays visible while the format, size and
            // rate fields are hidden.
            FileFormatGrid.Visibility = FrameSizeGrid.Visibility = FrameRateGrid.Visibility = Visibility.Collapsed;
            BitrateDetailsStack.Visibility = Visibility.Collapsed;
            InfoGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Unlocks format, size and rate but leaves the current selections alone, which is how the
        /// indices restored by LoadExportVideoSettings survive. The sub-panel shown follows the
        /// current format.
        /// </summary>
        private void UpdateSettings_Custom()
        {
            if (!initialized)
                return;

            limitResolution = false;
            limitFrameRate = false;

            FormatH264.Visibility = Visibility.Visible;
            FormatAVIItem.Visibility = FormatMOVItem.Visibility = Visibility.Visible;

            FileFormatGrid.Visibility = FrameSizeGrid.Visibility = FrameRateGrid.Visibility = Visibility.Visible;
            FileFormatGrid.IsEnabled = FrameSizeGrid.IsEnabled = FrameRateGrid.IsEnabled = true;

            if (FileFormatComboBox.SelectedItem == FormatH264)
            {
                ShowH264CustomSettings();
            }
            else if (FileFormatComboBox.SelectedItem == FormatAVIItem || FileFormatComboBox.SelectedItem == FormatMOVItem)
            {
                ShowCFHDCustomSettings();
            }
            else if (FileFormatComboBox.SelectedItem == FormatGIFItem)
            {
                ShowGIFCustomSettings();
            }
            InfoGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each radio's Checked handler applies its preset; Checked fires only when a radio changes
        /// into the checked state, so clicking the already checked radio does nothing.
        /// </summary>
        private void PresetRadio_YouTube_Checked(object sender, RoutedEventArgs e)
        {
            UpdateSettings_YouTube();
        }

        private void PresetRadio_Vimeo_Checked(object sender, RoutedEventArgs e)
        {
            UpdateSettings_Vimeo();
        }

        private void PresetRadio_Mobile_Checked(object sender, RoutedEventArgs e)
        {
            UpdateSettings_Mobile();
        }

        private void PresetRadio_HD720p_Checked(object sender, RoutedEventArgs e)
        {
            UpdateSettings_HD720();
        }
        
        private void PresetRadio_UHD4K_Checked(object sender, RoutedEventArgs e)
        {
            UpdateSettings_UHD4K();
        }

        private void PresetRadio_1080p_Checked(object sender, RoutedEventArgs e)
        {
            UpdateSettings_HD1080();
        }

        private void PresetRadio_Archive_Checked(object sender, RoutedEventArgs e)
        {
            UpdateSettings_Archive();
        }

        private void PresetRadio_Custom_Checked(object sender, RoutedEventArgs e)
        {
            UpdateSettings_Custom();
        }

        /// <summary>
        /// H.264 sub-panel: bitrate and the size estimate are shown, quality and GIF controls are
        /// hidden. Full 3D is not offered, so a stereo selection of it falls back to side by side.
        /// </summary>
        private void ShowH264CustomSettings()
        {
            BitrateGrid.Visibility = Visibility.Visible;
            QualityGrid.Visibility = Visibility.Collapsed;
            GIFSizeComboBox.Visibility = Visibility.Collapsed;
            GIFRateComboBox.Visibility = Visibility.Collapsed;
            ScaleComboBox.Visibility = Visibility.Visible;
            RateComboBox.Visibility = Visibility.Visible;
            LoopGIFGrid.Visibility = Visibility.Collapsed;
            FileSizeStack.Visibility = Visibility.Visible;
            if (isPlaylist3D)
            {
                if (Format3DComboBox.SelectedItem == Format_Full3D)
                    Format3DComboBox.SelectedItem = Format_SideBySide;
            }
            Format_Full3D.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Intermediate sub-panel: quality replaces bitrate, and stereo sources switch to full 3D,
        /// which TargetFileSize counts as double size.
        /// </summary>
        private void ShowCFHDCustomSettings()
        {
            BitrateGrid.Visibility = Visibility.Collapsed;
            QualityGrid.Visibility = Visibility.Visible;
            GIFSizeComboBox.Visibility = Visibility.Collapsed;
            GIFRateComboBox.Visibility = Visibility.Collapsed;
            ScaleComboBox.Visibility = Visibility.Visible;
            RateComboBox.Visibility = Visibility.Visible;
            LoopGIFGrid.Visibility = Visibility.Collapsed;
            FileSizeStack.Visibility = Visibility.Visible;
            if (isPlaylist3D)
            {
                Format3DComboBox.SelectedItem = Format_Full3D;
            }
            Format_Full3D.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// GIF sub-panel: the GIF rate, size and loop controls replace the main size and rate
        /// combos, and no size estimate is shown. Stereo sources switch to full 3D here as well.
        /// </summary>
        private void ShowGIFCustomSettings()
        {
            BitrateGrid.Visibility = Visibility.Collapsed;
            QualityGrid.Visibility = Visibility.Collapsed;
            GIFSizeComboBox.Visibility = Visibility.Visible;
            GIFRateComboBox.Visibility = Visibility.Visible;
            ScaleComboBox.Visibility = Visibility.Collapsed;
            RateComboBox.Visibility = Visibility.Collapsed;
            LoopGIFGrid.Visibility = Visibility.Visible;
            FileSizeStack.Visibility = Visibility.Collapsed;
            if (isPlaylist3D)
            {
                Format3DComboBox.SelectedItem = Format_Full3D;
            }
            Format_Full3D.Visibility = Visibility.Visible;
        }

        private void ShowOpticalFlowSettings()
        {
            OpticalFlowGrid.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Unchecking matters because GetParameters, FluxEnabled and IsFluxExport read the box even
        /// while it is hidden.
        /// </summary>
        private void HideOpticalFlowSettings()
        {
            OpticalFlowGrid.Visibility = Visibility.Collapsed;
            OpticalFlowCheckBox.IsChecked = false;
        }

        /// <summary>
        /// Also raised when presets set the format, so the sub-panel chosen here can be overridden
        /// by the preset's own visibility assignments that follow the selection.
        /// </summary>
        private void FileFormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!initialized)
                return;

            if (FileFormatComboBox.SelectedItem == FormatH264)
            {
                ShowH264CustomSettings();
            }
            else if (FileFormatComboBox.SelectedItem == FormatAVIItem || FileFormatComboBox.SelectedItem == FormatMOVItem)
            {
                ShowCFHDCustomSettings();
            }
            else if (FileFormatComboBox.SelectedItem == FormatGIFItem)
            {
                ShowGIFCustomSettings();
            }
            UpdateFileSizeEstimate();
        }

        private void UpdateFileSizeEstimate()
        {
            if (!initialized)
                return;

            // Shown as whole MB, truncated.
            FileSizeText.Text = TargetFileSize.ToString() + " MB";
        }

        /// <summary>
        /// Estimated output size in MB of 1,048,576 bytes. Duration is totalFrames divided by the
        /// native rate, so 1800 frames at 29.97 fps last 60.06 seconds.
        /// </summary>
        private ulong TargetFileSize
        {
            get
            {
                double seconds = totalFrames / nativeFrameRateDouble;

                if (FileFormatComboBox.SelectedItem == FormatH264)
                {
                    // Bitrate in Mbps divided by 8 gives MB per second, plus 16384 bytes per
                    // second (0.015625 MB) for audio. Example: 8 Mbps for 60 s gives (1 +
                    // 0.015625) x 60 = 60.94, shown as 60 MB. Every format other than H.264, GIF
                    // included, uses the intermediate formula below.
                    return (ulong)(((BitrateSlider.Value/8.0) + (16384.0 / 1048576.0)) * seconds);
                }
                else
                {
                    double audioPerSecond = 192000.0 / 1048576.0; // uncompressed 48kHz 16-bit stereo audio in MB per second

                    // RalneRio size comes from the output height, frame count and quality index,
                    // in whole MB after integer division.
                    ulong B = Utils.GetEstimatedCFHDOutputSizeInBytes(outputHeight, totalFrames, QualityComboBox.SelectedIndex) / 1048576; // size of video in MB

                    // if we are changing frame rate
                    if (RateComboBox.SelectedItem != RateItemSource)
                    {
                        // Scales by output rate over native rate: 500 MB at 59.94 fps exported at
                        // 29.97 becomes 250 MB. After the 3D doubling, audio is added at 0.183 MB
                        // per second, so 60 s gives 250 + 10.99, returned as 260.
                        B = (ulong)((B) * (outputFrameRateDouble / nativeFrameRateDouble));
                    }

                    // if its stereo3D we double B
                    if (Format3DGrid.Visibility == Visibility.Visible)
                    {
                        // Doubled only when the 3D grid is shown and full 3D is selected.
                        if (Format3DComboBox.SelectedItem == Format_Full3D)
                        {
                            B *= 2;
                        }
                    }
   
                    // return video + audio
                    return (ulong)(B + audioPerSecond * seconds);
                }
            }
        }

        private void BitrateSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!initialized)
                return;

            // Only the H.264 formula depends on the slider, but the refresh runs for every format.
            UpdateFileSizeEstimate();
        }

        private void QualityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!initialized)
                return;

            // The quality index feeds only the intermediate estimate.
            UpdateFileSizeEstimate();
        }


        private void UpdateAvailable3DDisplayModes()
        {
            UInt32 numStreams = 0;
            if (playList != null)
            {
                playList.GetNumberOfVideoStreams(out numStreams);

            }
            else if (playListAssetEditing != null)
            {
                playListAssetEditing.GetNumberOfVideoStreams(out numStreams);
            }
        }

        /// <summary>
        /// Shared by the normal and GIF size combos. It tracks the output size used by the RalneRio
        /// estimate; anything not matched counts as 1920x1080.
        /// </summary>
        private void ScaleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Source uses the suggested native size from SetPlayList. This handler has no
            // initialized guard; it only assigns fields before calling UpdateFileSizeEstimate,
            // which has one.
            if (ScaleComboBox.SelectedItem == ScaleItemSource)
            {
                outputWidth = nativeWidth;
                outputHeight = nativeHeight;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItemAspectFHD)
            {
                outputWidth = aspectWidthFHD;
                outputHeight = aspectHeightFHD;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItemAspectHD)
            {
                outputWidth = aspectWidthHD;
                outputHeight = aspectHeightHD;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItemAspectSD)
            {
                outputWidth = aspectWidthSD;
                outputHeight = aspectHeightSD;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItem1080p)
            {
                outputWidth = 1920;
                outputHeight = 1080;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItem720p)
            {
                outputWidth = 1280;
                outputHeight = 720;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItem576p)
            {
                outputWidth = 1024;
                outputHeight = 576;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItem480p)
            {
                outputWidth = 848;
                outputHeight = 480;
            }
            else if (ScaleComboBox.SelectedItem == ScaleItem360p)
            {
                outputWidth = 640;
                outputHeight = 360;
            }
            else
            {
                outputWidth = 1920;
                outputHeight = 1080;
            }

            UpdateFileSizeEstimate();
        }

        /// <summary>
        /// Fetches a small version text for the current template over HTTP, bypassing caches, on
        /// the thread that ExportButton_Click starts. When no template is named, a one-clip or
        /// many-clip marker takes the template's place in the requested name. The body is read into
        /// a local builder and any network error is swallowed.
        /// </summary>
        private void CheckTemplateVersionString()
        {
            // get version number from net
            string numVideoClips = "";
            if(templateName == String.Empty)
            {
                if(numVideoEntriesInExport == 1)
                    numVideoClips = "1.";
                else
                    numVideoClips = "n.";

            }
            string url = string.Format("http://software.jaltetor.example/templates/{0}.{1}ver.txt", templateName, numVideoClips);

            StringBuilder htmlSB = new StringBuilder();
            byte[] buf = new byte[8192];
            
            try
            {
                HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
             
                HttpWebRequest request  = (HttpWebRequest)WebRequest.Create(url);
                request.CachePolicy     = noCachePolicy;
                
                HttpWebResponse response = (HttpWebResponse)request.GetResponse(); 
                Stream resStream = response.GetResponseStream();  
                string tempString = null; 
                int count = 0;
                // Read returns 0 at end of stream, which ends the loop. Decoding each chunk
                // separately is fine with ASCII because every byte is one character.
                do { 
                  count = resStream.Read(buf, 0, buf.Length);  
                  if( count != 0) { 
                    tempString = Encoding.ASCII.GetString(buf, 0, count);
                    htmlSB.Append(tempString);  
                  } 
                } while (count > 0); 
            }
            catch(Exception)
            {
            }
        }

        private void RateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rate changes alter the intermediate estimate through outputFrameRateDouble.
            UpdateFileSizeEstimate();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        { 
            // #DragWindow
            base.OnMouseLeftButtonDown(e);
            // Lets the window be dragged by a left press anywhere that raises this event; DragMove
            // requires the left button to be down, which this event provides.
            this.DragMove();
        }

        private void OpticalFlowTextBlockLearnMore_MouseDown(object sender, EventArgs e)
        {
           // Opens the help page by passing its address to Process.Start as the file name.
           Process proc = new Process();
           proc.StartInfo.FileName = "http://jaltetor.example/support/articles/what-is-studio-flux-and-how-does-it-work?from=studio25"; 
           proc.Start(); 

        }

        /// <summary>
        /// True only for a .mp4 target whose computed width reaches 2700 and whose playlist
        /// suggests optical flow; the checkbox is not consulted. Example: the UHD4K preset gives a
        /// width of 3840 and qualifies, while a 1920-wide export does not.
        /// </summary>
        private bool Is4KFluxImport()
        {
            bool bSpecial4KFluxImport = false;

            // Reads the field, so ExportButton_Click must assign outputFileName first.
            string outputExtension = Path.GetExtension(this.outputFileName);

            switch (outputExtension)
            {
                case ".mp4":
                    ExportParameters exportParam = GetParameters();
                    if (playList != null)
                    {
                        if ((exportParam.videoWidth >= 2700) && playList.PlayListVisualContentsSuggestOpticalFlowProcessing())
                            bSpecial4KFluxImport = true;
                    }
                    else if (playListAssetEditing != null)
                    {
                        if ((exportParam.videoWidth >= 2700) && playListAssetEditing.PlayListVisualContentsSuggestOpticalFlowProcessing())
                            bSpecial4KFluxImport = true;
                    }                  
                    break;
                    
            }
            return bSpecial4KFluxImport;
        }

		/// <summary>
		/// Writes the RalneRio pass to the temp folder as "tmp" plus the output name with its
		/// extension replaced by ".avi". Example: clip.mp4 becomes %TEMP%\tmpclip.avi. The final
		/// path is passed along through SetExportingFileName. It returns the preparation's result,
		/// or 0 when no playlist is set.
		/// </summary>
		private int PerformInterimCFExport(MediaPlayerExportWindow mediaPlayerExportWindow, string outputFileName, RenderResolution renderRes, CFMediaPlayerRenderRequirements renderRequirements)
		{
			// for Flux imports, H.264 export to a RalneRio Intermediate
			// this process will then trigger the H.264 export after it is complete.
			//
			string extension = Path.GetExtension(outputFileName);
			string filename = Path.GetFileName(outputFileName);
			string tempPath = Path.GetTempPath();
			// Kept in a field because PerformCFtoH264Export runs only after the first dialog
			// closes and reads it back.
			this.tmpOutputFileName = tempPath + "tmp" + filename.Replace(extension, ".avi");

			// warning this is a flag to the process to then export to the original file
			// as H.264
			int result = 0;
			if (playList != null)
			{
				result = mediaPlayerExportWindow.PrepareToExportRalneRioIntermediate(playList, tmpOutputFileName, renderRes, renderRequirements, GetParameters());
				mediaPlayerExportWindow.SetExportingFileName(outputFileName);

			}
			else if (playListAssetEditing != null)
			{
				result = mediaPlayerExportWindow.PrepareToExportRalneRioIntermediate(playListAssetEditing, tmpOutputFileName, renderRes, renderRequirements, GetParameters());
				mediaPlayerExportWindow.SetExportingFileName(outputFileName);
			}
			return result;
		}

		/// <summary>
		/// Second pass: wraps the temporary intermediate file as a new asset-editing clip, adding
		/// audio when the file has any, prepares an H.264 export of it to outputFileName with the
		/// current parameters and runs it modally. Any invalid entry returns early without a
		/// message.
		/// </summary>
		private void PerformCFtoH264Export(RenderResolution renderRes, CFMediaPlayerRenderRequirements renderRequirements)
		{
			MediaPlayerExportWindow mediaPlayerExportWindow = new MediaPlayerExportWindow();
			int success = 0;

			CFMediaPlayerPlayListEntryVisualVideoManaged visualEntry = null;
			CFMediaPlayerPlayListEntryAudibleAudioManaged audibleEntry = null;

			visualEntry = new CFMediaPlayerPlayListEntryVisualVideoManaged();
			visualEntry.InitManaged(this.tmpOutputFileName);
			if (!visualEntry.IsValid()) { return; }
			CFMediaPlayerFileInfoManaged fileInfo = new CFMediaPlayerFileInfoManaged();
			fileInfo.InitManaged(tmpOutputFileName);
			if (fileInfo.HasAudio())
			{
				audibleEntry = new CFMediaPlayerPlayListEntryAudibleAudioManaged();
				audibleEntry.InitManaged(tmpOutputFileName, 0);
				if (!audibleEntry.IsValid()) { return; }
			}

			var sourceVideoClip = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged();
			sourceVideoClip.InitManagedWithSourceBinAsset(visualEntry, audibleEntry);
			if (!sourceVideoClip.IsValid())
			{ return; }
			this.playListAssetEditing = sourceVideoClip;

			// Only .mp4 is handled here, matching Is4KFluxImport, which admits no other extension
			// into this path.
			switch (Path.GetExtension(this.outputFileName))
			{
				case ".mp4":
					// GetParameters still reads this window's controls, which are hidden but not
					// yet closed.
					success = mediaPlayerExportWindow.PrepareToExportH264(sourceVideoClip, outputFileName, renderRes, renderRequirements, GetParameters());
					break;
			}

			// cleanup references
			if (fileInfo != null)
				fileInfo.Dispose();
			fileInfo = null;

			if (visualEntry != null)
				visualEntry.Dispose();
			visualEntry = null;
			if (audibleEntry != null)
				audibleEntry.Dispose();
			audibleEntry = null;


			if (success == 0)
			{
				mediaPlayerExportWindow.Owner = this;
				mediaPlayerExportWindow.ShowDialog(); // blocking

				// The temporary file is removed once the encode dialog has closed.
				if (System.IO.File.Exists(this.tmpOutputFileName))
				{
					System.IO.File.Delete(this.tmpOutputFileName);
				}

				this.tmpOutputFileName = String.Empty;
			}
		}

        /// <summary>
        /// True when audible track 1 or track 2 of whichever playlist is set holds any entry; false
        /// when neither playlist is set.
        /// </summary>
        private bool IsAudioAddedToExport()
        {
            bool bIsAudioAdded = false;

            UInt32 numAudioClips = 0;

            if (playList != null)
            {
                numAudioClips = 0;
                playList.GetNumberOfEntriesInPlayListTrackAudible(1, out numAudioClips);
                if (numAudioClips > 0)
                    bIsAudioAdded = true;
                numAudioClips = 0;
                playList.GetNumberOfEntriesInPlayListTrackAudible(2, out numAudioClips);
                if (numAudioClips > 0)
                    bIsAudioAdded = true;
            }
            else if (playListAssetEditing != null)
            {
                numAudioClips = 0;
                playListAssetEditing.GetNumberOfEntriesInPlayListTrackAudible(1, out numAudioClips);
                if (numAudioClips > 0)
                    bIsAudioAdded = true;
                numAudioClips = 0;
                playListAssetEditing.GetNumberOfEntriesInPlayListTrackAudible(2, out numAudioClips);
                if (numAudioClips > 0)
                    bIsAudioAdded = true;
            }

            return bIsAudioAdded;
        }

        /// <summary>
        /// Requires the checkbox to be checked and the playlist to suggest optical flow;
        /// Convert.ToBoolean treats an indeterminate checkbox as false.
        /// </summary>
        private bool IsFluxExport()
        {
            if (!Convert.ToBoolean(OpticalFlowCheckBox.IsChecked))
                return false;

            bool bIsFlux = false;

            if (playList != null)
            {

                if (playList.PlayListVisualContentsSuggestOpticalFlowProcessing())
                    bIsFlux = true;
            }
            else if (playListAssetEditing != null)
            {
                if (playListAssetEditing.PlayListVisualContentsSuggestOpticalFlowProcessing())
                    bIsFlux = true;
            }
            return bIsFlux;
        }
    }
}
