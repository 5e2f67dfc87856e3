/*
 * The window keeps the current workflow step, folder and slider-display properties, a background
 * queue watcher, a window-message hook and the preset lists shown in PresetsListBox. Setting
 * currentState stops playback when the step changes and then switches the step UI. Setting running
 * to true starts a thread that loops: on the UI dispatcher it records the exit result of the
 * previous mux process, configures stereoconverter for the next waiting ConversionItem and
 * launches the external tool, then samples progress after a one-second sleep. Metadata presets go
 * from UpdateMetadataPresetsList through UpdatePresetsDataAsync into presetsUpdater, whose queued
 * items UpdatePresetsListboxAsync merges into metadataPresetList. Several methods raise
 * updateInhibit around selection changes they make in code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Linq;
using VelsaDex;
using FirmwareUpdaterLib;
using Microsoft.Win32;
using Newtonsoft.Json;

using Ionic.Zip;
using Newtonsoft.Json.Linq;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Workflow step. The setter stops playback only when the step really changes, but it
        /// re-runs the matching EnableStepNUI every time, so assigning the same step again
        /// refreshes the UI without interrupting playback.
        /// </summary>
        private WorkflowState currentState
        {
            get
            {
                return _currentState;
            }
            set
            {
                if (_currentState != value)
                {
                    StopPlay();
                }
                _currentState = value;

                // Each known step maps to its own UI method. Any other value falls back to the
                // step 1 (import) UI, the same as S_IMPORT.
                switch (value)
                {
                    case WorkflowState.S_IMPORT:
                        EnableStep1UI();
                        break;

                    case WorkflowState.S_EDIT:
                        EnableStep2UI();
                        break;

                    case WorkflowState.S_EXPORT:
                        EnableStep3UI();
                        break;

                    default:
                        EnableStep1UI();
                        break;
                }
            }
        }

        /// <summary>
        /// The folder and base-name properties below are plain auto-properties with no checks;
        /// whatever is assigned, including null, is returned unchanged.
        /// </summary>
        private string importInputDirectory
        {
            get;
            set;
        }
        private string editInputDirectory
        {
            get;
            set;
        }
        private string conversionOutputDirectory
        {
            get;
            set;
        }
        private string conversionOutputBaseName
        {
            get;
            set;
        }
        private string exportOutputDirectory
        {
            get;
            set;
        }
        private string exportBaseName
        {
            get;
            set;
        }
        private string currentTemplateDirectory
        {
            get;
            set;
        }
        /// <summary>
        /// Width left for the right-hand column once the first two edit grid columns are subtracted
        /// from the window width. For example, a 1280 window with columns of 300 and 500 gives 480.
        /// It goes negative if those columns are wider than the window.
        /// </summary>
        private double maxRightColumnWidth
        {
            get
            {
                return this.ActualWidth - (EditGridColumn0.ActualWidth + EditGridColumn1.ActualWidth);
            }
        }

        /// <summary>
        /// The "00.000" custom format gives at least two integer digits and exactly three decimals,
        /// using the current culture's decimal separator. For example, 1.5 becomes "01.500" and
        /// -3.25 becomes "-03.250".
        /// </summary>
        public string horizontalString { get { return HorizontalConvergenceSlider.Value.ToString("00.000"); } }
        public string verticalString { get { return VerticalConvergenceSlider.Value.ToString("00.000"); } }
        public string exposureString { get { return ExposureSlider.Value.ToString("00.000"); } }
        public string contrastString { get { return ContrastSlider.Value.ToString("00.000"); } }
        public string saturationString { get { return SaturationSlider.Value.ToString("00.000"); } }
        public string sharpenString { get { return SharpenSlider.Value.ToString("00.000"); } }

        /// <summary>
        /// These thirteen values all share TextBoxFormatString3, so changing that one format string
        /// changes every slider text below at once.
        /// </summary>
        public string horizontalConvergenceValue { get { return String.Format(TextBoxFormatString3, HorizontalConvergenceSlider.Value); } }
        public string verticalConvergenceValue { get { return String.Format(TextBoxFormatString3, VerticalConvergenceSlider.Value); } }
        public string skewValue { get { return String.Format(TextBoxFormatString3, SkewSlider.Value); } }
        public string dZoomValue { get { return String.Format(TextBoxFormatString3, DZoomSlider.Value); } }
        public string keystoneValue { get { return String.Format(TextBoxFormatString3, KeystoneSlider.Value); } }
        public string depthTiltValue { get { return String.Format(TextBoxFormatString3, DepthTiltSlider.Value); } }
        public string maskLValue { get { return String.Format(TextBoxFormatString3, MaskLSlider.Value); } }
        public string maskRValue { get { return String.Format(TextBoxFormatString3, MaskRSlider.Value); } }
        public string kelvinValue { get { return String.Format(TextBoxFormatString3, KelvinSlider.Value); } }
        public string tintValue { get { return String.Format(TextBoxFormatString3, TintSlider.Value); } }
        public string redWBValue { get { return String.Format(TextBoxFormatString3, RedWBSlider.Value); } }
        public string grnWBValue { get { return String.Format(TextBoxFormatString3, GrnWBSlider.Value); } }
        public string bluWBValue { get { return String.Format(TextBoxFormatString3, BluWBSlider.Value); } }

        /// <summary>
        /// Layout height minus a fixed 400 units. For example, 900 gives 500. The value is negative
        /// whenever LayoutRoot is shorter than 400.
        /// </summary>
        public double MaxGridHeight { get { return LayoutRoot.ActualHeight - 400; } }

        /// <summary>
        /// Only stores bShowTemplateBrowser. Setting it raises no change notification and does not
        /// show or hide anything by itself.
        /// </summary>
        public bool ShowTemplateBrowser
        {
            get
            {
                return bShowTemplateBrowser;
            }
            set
            {
                bShowTemplateBrowser = value;
            }
        }

        /// <summary>
        /// Comparison delegate that orders EditItems by their position in editList, with nulls
        /// first. For example, x at index 3 and y at index 1 gives 3.CompareTo(1) = 1, so x sorts
        /// after y. An item not in editList gets IndexOf -1 and sorts before every listed item.
        /// Each comparison scans the list twice, so sorting costs grow with list length.
        /// </summary>
        private int CompareEditItems(EditItem x, EditItem y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (y == null)
                {
                    return 1;
                }
                else
                {
                    int iIndexX = this.editList.IndexOf(x);
                    int iIndexY = this.editList.IndexOf(y);
                    return iIndexX.CompareTo(iIndexY);
                }
            }
        }

        /// <summary>
        /// Presets share the LUT folder. The metadata preset scan reads *.gpcfsp from here, and the
        /// title preset scan starts here.
        /// </summary>
        public static string PresetsPath
        {
            get
            {
                return MainWindow.LUTsPath;
            }
        }

        /// <summary>
        /// The slider display properties below are fixed. Each margin get returns a new Thickness
        /// of left 78, top 0, right 90 and bottom -5.
        /// </summary>
        public Visibility showSliderValue
        {
            get
            {
                return System.Windows.Visibility.Visible;
            }
        }
        public Thickness sliderMargin
        {
            get
            {
                return new Thickness(78, 0, 90, -5);
            }
        }

        public Visibility showSliderAlwaysValue
        {
            get
            {
                return System.Windows.Visibility.Visible;
            }
        }
        public Thickness sliderAlwaysMargin
        {
            get
            {
                return new Thickness(78, 0, 90, -5);
            }
        }
        public Visibility templateMenuItemVisibility
        {
            get
            {
                return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// True while a watcher thread object is stored. Setting false stops the watcher and the
        /// external mux process. Setting true creates and starts a new watcher thread, and it does
        /// so each time true is assigned.
        /// </summary>
        public bool running
        {
            get
            {
                return (null != queueWatcherThread);
            }
            set
            {
                if ((queueWatcherThread != null) && (false == value))
                {
                    // destroy thread
                    try
                    {
                        // Items caught mid-conversion are put back to Waiting, so a later start of
                        // the watcher tries them again.
                        List<ConversionItem> items = new List<ConversionItem>();
                        foreach (ConversionItem item in this.conversionQueue)
                        {
                            if (item.status == ConversionItem.MuxStatus.Processing)
                            {
                                items.Add(item);
                            }
                        }
                        foreach (ConversionItem item in items)
                        {
                            int index = this.conversionQueue.IndexOf(item);
                            item.status = ConversionItem.MuxStatus.Waiting;
                        }
                        // The whole stop sequence sits in one catch-all, so an exception here
                        // still lets the mux process cleanup below run.
                        queueWatcherThread.Abort();
                        queueWatcherThread = null;
                        UpdateQueue();
                    }
                    catch (Exception)
                    {
                        
                    }

                    // CloseMainWindow is tried first and Kill only if the process is still alive
                    // afterwards. Each step has its own catch so a failure in one still lets
                    // muxProcess be cleared.
                    try
                    {
                        if ((muxProcess != null) && (!muxProcess.HasExited))
                        {
                            // close the process
                            try
                            {
                                muxProcess.CloseMainWindow();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        if ((muxProcess != null) && (!muxProcess.HasExited))
                        {
                            // kill the process
                            try
                            {
                                muxProcess.Kill();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        muxProcess = null;
                    }
                    catch (Exception e)
                    {
                        muxProcess = null;
                    }
                }

                // Each pass of the thread's endless loop makes one synchronous dispatcher visit,
                // then sleeps and samples progress.
                if (value)
                {
                    // create thread
                    queueWatcherThread = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            // uiTimeout counts consecutive samples where progress is at least 100
                            // and unchanged. Both counters live outside the loop, so they carry
                            // across passes.
                            int uiTimeout = 0;
                            float prevProgress = 0;
                            while (true)
                            {
                                // complete is reset every pass. The dispatcher callback sets it
                                // true before Invoke returns, so the do-while below normally runs
                                // its body once per pass, giving one queue check per second.
                                bool complete = false;

                                // Invoke blocks this thread until the callback finishes on the UI
                                // thread, so the queue, muxProcess and the edit list are only
                                // touched from the UI thread here.
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, new QueueDelegate(() =>
                                {
                                    // Nothing happens to the items while a mux process is still
                                    // running; the pass only refreshes the queue display below.
                                    if ((this.muxProcess == null) || (this.muxProcess.HasExited))
                                    {
                                        // When there was no process at all, exitcode stays 0, so
                                        // any item still marked Processing is recorded as
                                        // Complete.
                                        int exitcode = 0;
                                        if (this.muxProcess != null)
                                        {
                                            exitcode = this.muxProcess.ExitCode;
                                        }

                                        // Items are scanned in queue order. A Processing item is
                                        // settled first and a Waiting item may then be started.
                                        // The break after a successful launch ends the scan, so at
                                        // most one item starts per pass.
                                        foreach (ConversionItem convertItem in this.conversionQueue)
                                        {
                                            if (convertItem.status == ConversionItem.MuxStatus.Processing)
                                            {
                                                // Exit codes 1 to 5 each map to a specific
                                                // graph-stage message. Any other nonzero code is
                                                // reported as an unknown error.
                                                switch (exitcode)
                                                {
                                                    case 0:
                                                        convertItem.status = ConversionItem.MuxStatus.Complete;
                                                        convertItem.errorMsg = "";
                                                        break;
                                                    case 1:
                                                        convertItem.status = ConversionItem.MuxStatus.Error;
                                                        convertItem.errorMsg = "Error Details: Could not create the conversion graph";
                                                        break;
                                                    case 2:
                                                        convertItem.status = ConversionItem.MuxStatus.Error;
                                                        convertItem.errorMsg = "Error Details: Could not build the conversion graph";
                                                        break;
                                                    case 3:
                                                        convertItem.status = ConversionItem.MuxStatus.Error;
                                                        convertItem.errorMsg = "Error Details: Could not start the conversion graph";
                                                        break;
                                                    case 4:
                                                        convertItem.status = ConversionItem.MuxStatus.Error;
                                                        convertItem.errorMsg = "Error Details: Could not stop the conversion graph";
                                                        break;
                                                    case 5:
                                                        convertItem.errorMsg = "Error Details: Could not destroy the conversion graph";
                                                        convertItem.status = ConversionItem.MuxStatus.Error;
                                                        break;
                                                    default:
                                                        convertItem.errorMsg = "Error Details: An unknown error occurred.";
                                                        convertItem.status = ConversionItem.MuxStatus.Error;
                                                        break;
                                                }
                                            }
                                            if ((muxProcess != null) && (false == value) && (muxProcess.ExitCode != 0))
                                            {
                                                queueWatcherThread.Abort();
                                                queueWatcherThread = null;
                                                UpdateQueue();
                                                return;
                                            }
                                            // A Canceled item is turned back to Waiting and falls
                                            // straight into the start check below in the same
                                            // pass.
                                            if (convertItem.status == ConversionItem.MuxStatus.Canceled)
                                            {
                                                convertItem.status = ConversionItem.MuxStatus.Waiting;
                                            }
                                            if (convertItem.status == ConversionItem.MuxStatus.Waiting)
                                            {
                                                try
                                                {
                                                    // Checks that apply only when the output file
                                                    // already exists: free space first, then the
                                                    // overwrite flag, then removal of edit items that
                                                    // point at the file.
                                                    if (System.IO.File.Exists(convertItem.fileNameOut))
                                                    {
                                                        // On a failed space check the message box is shown
                                                        // and break ends the whole scan for this pass, so
                                                        // later items are left as they are.
                                                        if (!Utils.WillItFit(convertItem))
                                                        {
                                                            convertItem.status = ConversionItem.MuxStatus.Error;
                                                            convertItem.errorMsg = "Not enough space on destination drive.";
                                                            System.Windows.MessageBox.Show("There is not enough space on the destination drive to continue.\nPlease clear some space or change the destination drive to continue conversions.");
                                                            break;
                                                        }
                                                        else if (!convertItem.mySettings.bOverwriteExisting)
                                                        {
                                                            // continue leaves this item in Error and moves on to
                                                            // the next queue item.
                                                            convertItem.status = ConversionItem.MuxStatus.Error;
                                                            convertItem.errorMsg = "File already exists; will not overwrite.";
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            // file does exist and we've been give the go ahead to overwrite it.
                                                            // so delete any edititems that refer to it first before proceeding.
                                                            bool bDontKill = true;
                                                            // Only the first EditItem whose file name matches
                                                            // the output, ignoring case, is handled. Each
                                                            // removal is followed at once by break, so the
                                                            // enumeration never moves on after editList has
                                                            // changed.
                                                            foreach (EditItem editItem in editList)
                                                            {
                                                                if (editItem.fileName.Equals(convertItem.fileNameOut, System.StringComparison.OrdinalIgnoreCase))
                                                                {
                                                                    // Only a clip that is in the edit step and selected
                                                                    // triggers a prompt. OK removes it and carries on.
                                                                    // Cancel marks the conversion as Error and clears
                                                                    // bDontKill so the item is skipped.
                                                                    if ((currentState == WorkflowState.S_EDIT) && (EditListBox.SelectedItem == editItem))
                                                                    {
                                                                        MessageBoxResult mbr = System.Windows.MessageBox.Show("The current clip is about to be overwritten for a new conversion. Continue?", "File Overwrite", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                                                                        if (mbr == MessageBoxResult.OK)
                                                                        {
                                                                            RemoveEditItem(editItem);
                                                                            break;
                                                                        }
                                                                        convertItem.status = ConversionItem.MuxStatus.Error;
                                                                        convertItem.errorMsg = "File already exists; will not overwrite.";
                                                                        bDontKill = false;
                                                                        break;
                                                                    }
                                                                    // Matching clips that are not being edited are
                                                                    // removed without a prompt, using the overload with
                                                                    // false.
                                                                    RemoveEditItem(editItem, false);
                                                                    break;
                                                                }
                                                            }
                                                            // The user declined overwriting the open clip, so
                                                            // this item is not started.
                                                            if (!bDontKill)
                                                            {
                                                                continue;
                                                            }
                                                        }
                                                    }
                                                    
                                                    // stereoconverter is reset and fully configured from
                                                    // the item and its settings before the external
                                                    // process is launched, so nothing from the previous
                                                    // item carries over.
                                                    stereoconverter.active = true;
                                                    stereoconverter.Reset();
                                                    stereoconverter.SetFileNames(convertItem.fileNameL, convertItem.fileNameR, convertItem.fileNameOut);
                                                    stereoconverter.SetQuality(convertItem.mySettings.quality);
                                                    // In and out points are passed twice: as whole
                                                    // milliseconds (the ulong cast drops fractions) and
                                                    // as seconds. For example, an in point of 1.5 s
                                                    // gives 1500 and 1.5.
                                                    stereoconverter.SetInOutPoints((ulong)(convertItem.inPoint.TotalMilliseconds), (ulong)(convertItem.outPoint.TotalMilliseconds));
                                                    stereoconverter.SetInOutPoints(convertItem.inPoint.TotalSeconds, convertItem.outPoint.TotalSeconds);
                                                    // End trimming is on only when the out point is
                                                    // before the clip's end. For example, a 60 s clip
                                                    // with a 45 s out point gives true. An out point
                                                    // equal to the duration gives false.
                                                    if (convertItem.videoDuration > convertItem.outPoint)
                                                    {
                                                        stereoconverter.SetTrimEnd(true);
                                                    }
                                                    else
                                                    {
                                                        stereoconverter.SetTrimEnd(false);
                                                    }
                                                    // The source dimensions are cast to uint alongside
                                                    // the target size from settings.
                                                    stereoconverter.SetScale(convertItem.mySettings.bScale,
                                                                             (uint)convertItem.videoWidth,
                                                                             (uint)convertItem.videoHeight,
                                                                             convertItem.mySettings.newWidth,
                                                                             convertItem.mySettings.newHeight);
                                                    stereoconverter.SetFieldOptions(convertItem.mySettings.bProgressive,
                                                                                    convertItem.mySettings.bDeinterlace,
                                                                                    convertItem.mySettings.bRemovePulldown);
                                                    stereoconverter.SetVideoTimelapse(convertItem.mySettings.bVideoToTimelapse,
                                                                                      convertItem.mySettings.dropFrames,
                                                                                      convertItem.mySettings.bFrameBlend);
                                                    stereoconverter.SetDeflicker(convertItem.mySettings.bDeflicker);
                                                    stereoconverter.SetAutoDevelop(convertItem.mySettings.bAutoDevelop);
                                                    stereoconverter.SetLensCorrectMode(convertItem.mySettings.lensCorrectMode);
                                                    stereoconverter.SetLensCorrectFOV(convertItem.mySettings.lensCorrectFOV);
                                                    bool bMaintainPitch = convertItem.mySettings.bMaintainPitch;
                                                    // The rate override is given the source item's frame
                                                    // rate as its starting rate.
                                                    stereoconverter.SetRate(convertItem.mySettings.bOverrideRate, convertItem.mySettings.newRate, convertItem.mySettings.bMaintainPitch, convertItem.sourceItem.videoFrameRate);
                                                    stereoconverter.SetAudio(convertItem.mySettings.bLeftEyeAudio, false);
                                                    // The single bFlipImage setting is passed for both
                                                    // rotate arguments.
                                                    stereoconverter.SetRotate(convertItem.mySettings.bFlipImage, convertItem.mySettings.bFlipImage  );

                                                    // The tool is started from toolsDirectory with a
                                                    // hidden window and no arguments. Its exit code is
                                                    // read on a later pass once HasExited is true.
                                                    string UseThisMuxer = toolsDirectory + "\\ConvertJalteTor.exe";
                                                    muxProcess = new System.Diagnostics.Process();
                                                    muxProcess.StartInfo.FileName = UseThisMuxer;
                                                    muxProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                                    muxProcess.Start();
                                                    // The status becomes Processing only after Start
                                                    // succeeds. The break then stops the scan for this
                                                    // pass.
                                                    convertItem.status = ConversionItem.MuxStatus.Processing;
                                                    break;
                                                }
                                                catch (Exception e)
                                                {
                                                    // Any failure while starting the item, including a
                                                    // missing ConvertJalteTor.exe, lands here. The item
                                                    // keeps its current status, so it is tried again on
                                                    // the next pass.
                                                    muxProcess = null;
                                                    System.Windows.MessageBox.Show("Unable to start mux; possible corrupt installation. Please re-install.");
                                                }
                                            }
                                        }
                                        
                                    }
                                    // Runs on every pass, including passes where the mux is still
                                    // running, so the queue display stays current.
                                    UpdateQueue();
                                    complete = true;
                                }));

                                try
                                {
                                    do
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                        float progress = stereoconverter.GetProgress();
                                        // Stall check: a sample counts only if progress is at
                                        // least 100 and equal to the previous sample. Any change
                                        // resets the count. After 41 such samples in a row,
                                        // uiTimeout is 41 and the process is stopped below.
                                        if ((progress >= 100) && (prevProgress == progress))
                                        {
                                            uiTimeout++;
                                        }
                                        else
                                        {
                                            uiTimeout = 0;
                                        }

                                        // IsComplete also ends this pass's polling.
                                        if (stereoconverter.IsComplete())
                                        {
                                            complete = true;
                                        }

                                        prevProgress = progress;
                                        // When stalled, the window is closed first and the process
                                        // killed only if it is still alive. muxProcess is cleared,
                                        // so the next pass sees no process and marks the
                                        // Processing item Complete with exit code 0.
                                        if (uiTimeout > 40)
                                        {
                                            if (muxProcess != null)
                                            {
                                                try
                                                {
                                                    muxProcess.CloseMainWindow();
                                                }
                                                catch (Exception)
                                                {
                                                }
                                                try
                                                {
                                                    if ((muxProcess != null) && (!muxProcess.HasExited))
                                                    {
                                                        muxProcess.Kill();
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                }
                                                muxProcess = null;
                                            }
                                            complete = true;
                                            uiTimeout = 0;
                                        }
                                    }
                                    while (complete == false);
                                }
                                catch (Exception)
                                {
                                    // if we end up here, the thread's been terminated for some reason.
                                }
                            } // end of while(true)
                        }
                        catch (Exception)
                        {
                        }
                    });
                    // The thread is named so it can be identified; the queue is refreshed right
                    // after start so the display reflects the new state.
                    this.queueWatcherThread.Name = "QueueWatcher";
                    this.queueWatcherThread.Start();
                    UpdateQueue();
                }
            }
        }

        /// <summary>
        /// Window-message hook. WM_DEVICECHANGE opens the device window the first time and
        /// refreshes its list on later messages. The message whose ID is held in
        /// queryCancelAutoPlayWndProcMessageID is answered with 1. Both are marked handled, so WPF
        /// does not pass them on.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam,
                               IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                if (deviceWindow == null)
                {
                    deviceWindow = new DeviceWindow();
                }
                else
                {
                    deviceWindow.RefreshDeviceList();
                }
                handled = true;
            }
            else if (msg == queryCancelAutoPlayWndProcMessageID)
            {
                // This is the only message that gets a nonzero reply; all others return
                // IntPtr.Zero.
                handled = true;
                return new IntPtr(1);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The HwndSource exists only once the window handle is created, which is why the hook is
        /// added here and not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        /// <summary>
        /// Clears the preset selection with updateInhibit raised for the change. The counter is
        /// incremented and decremented rather than set, so these brackets can nest.
        /// </summary>
        private void PresetsReset()
        {
            updateInhibit++;
            PresetsListBox.SelectedIndex = -1;
            updateInhibit--;
        }

        /// <summary>
        /// Selects the first preset in whichever list is bound whose name matches, ignoring case.
        /// If nothing matches, or another source is bound, the selection is left unchanged.
        /// </summary>
        private void SelectPreset(string presetName)
        {
            if (PresetsListBox.ItemsSource == titlePresetList)
            {
                int cnt = titlePresetList.Count;
                for (int index = 0; index < cnt; index++)
                {
                    TitlePresetItem presetItem = titlePresetList.ElementAt(index);
                    if (presetItem.presetName.Equals(presetName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        PresetsListBox.SelectedIndex = index;
                        break;
                    }
                }
            }
            else if (PresetsListBox.ItemsSource == metadataPresetList)
            {
                int cnt = metadataPresetList.Count;
                for (int index = 0; index < cnt; index++)
                {
                    MetadataPresetItem presetItem = metadataPresetList.ElementAt(index);
                    if (presetItem.presetName.Equals(presetName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        PresetsListBox.SelectedIndex = index;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the title preset list from *.gpcftp files and binds it to PresetsListBox.
        /// </summary>
        private void UpdateTitlePresetsList()
        {
            titlePresetList.Clear();
            // The list box is detached while the list is rebuilt and reattached at the end. If the
            // user cancels the folder prompt, it stays detached with ItemsSource null.
            PresetsListBox.ItemsSource = null;
            String presetsdir = MainWindow.PresetsPath;
            try
            {
                // Keeps asking until an existing folder is known. A folder picked here is used
                // only for this scan and is not stored back into PresetsPath.
                while (!Directory.Exists(presetsdir))
                {
                    string message = string.Format("Title presets folder {0} not found.", presetsdir);
                    MessageBoxResult result = System.Windows.MessageBox.Show(message, "Presets folder not found.",
                        MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);

                    if (result != MessageBoxResult.OK)
                    {
                        return;
                    }
                    // If the folder dialog is cancelled, presetsdir is unchanged and the loop
                    // shows the not-found prompt again.
                    System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                    fbd.ShowNewFolderButton = true;
                    System.Windows.Forms.DialogResult dlgRes = fbd.ShowDialog();
                    if (dlgRes == System.Windows.Forms.DialogResult.OK)
                    {                        
                        presetsdir = fbd.SelectedPath;  
                    }
                }                
            }
            catch (Exception)
            {
            }
            // Each file is read into a serial form first and then wrapped as a TitlePresetItem for
            // display.
            foreach (string filePath in Directory.GetFiles(presetsdir, "*.gpcftp"))
            {
                SerialTitlePresetItem sPresetItem = new SerialTitlePresetItem();
                sPresetItem.LoadFromFile(filePath);
                TitlePresetItem preset = new TitlePresetItem(sPresetItem);
                titlePresetList.Add(preset);
                
            }
           
            PresetsListBox.ItemsSource = titlePresetList;            
            PresetsListBox.SelectedItem = null;
        }

        /// <summary>
        /// Finds the video file and frame for the active clip and passes them to UpdatePresetsList,
        /// then clears the preset selection on the UI thread.
        /// </summary>
        private unsafe void UpdateMetadataPresetsList()
        {
            string videofilename = null;
            // Storyboard mode reads the file name and play-head position from the current playlist
            // asset. Mode not matched by either branch only clears the selection.
            if (ActiveClipType.T_STORYBOARD == activeClipType)
            {
                try
                {
                    if (this.playListAssetEditing != null)
                    {
                        CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged sourceVideo = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
                        if (sourceVideo != null)
                        {
                            // The native calls write through pointers to these stack locals, which
                            // is why the method is unsafe.
                            sourceVideo.GetFileName(ref videofilename);
                            uint playbackFrameIndex = 0;
                            uint sourceFrameIndex = 0;
                            sourceVideo.GetFrameIndexPlayHeadLocation(&playbackFrameIndex);
                            // The play-head frame is mapped from playback numbering to source
                            // numbering and kept in clipFrameIndex for later calls.
                            sourceVideo.MapPlaybackFrameIndexToSourceFrameIndex(playbackFrameIndex, &sourceFrameIndex);
                            clipFrameIndex = sourceFrameIndex;
                            UpdatePresetsList(videofilename, clipFrameIndex);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (ActiveClipType.T_SOURCE_CLIP == activeClipType)
            {
                try
                {
                    // The selected edit item is read on its own dispatcher, directly or through
                    // Invoke.
                    if (EditListBox.Dispatcher.CheckAccess())
                    {
                        if (EditListBox.SelectedItems.Count > 0)
                        {
                            EditItem selectedItem = (EditItem)EditListBox.SelectedItem;
                            if (selectedItem.itemType != EditItemType.Video)
                            {
                                // This return leaves the whole method, so the selection clearing
                                // at the end is skipped. The same return inside the Invoke lambda
                                // below only ends the lambda.
                                return; // silently exit, this operation has no meaning to non-real source files
                            }
                            videofilename = ((EditItem)EditListBox.SelectedItem).fileName;
                        }
                    }
                    else
                    {
                        EditListBox.Dispatcher.Invoke(new System.Action(() =>
                        {
                            if (EditListBox.SelectedItems.Count > 0)
                            {
                                EditItem selectedItem = (EditItem)EditListBox.SelectedItem;
                                if (selectedItem.itemType != EditItemType.Video)
                                {
                                    return;
                                }
                                videofilename = ((EditItem)EditListBox.SelectedItem).fileName;
                            }
                        }), new object[] { });
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // File.Exists is false for null, so an empty selection or a non-video item
                    // skips the update. This branch reuses whatever clipFrameIndex already holds.
                    if (System.IO.File.Exists(videofilename))
                    {
                        UpdatePresetsList(videofilename, clipFrameIndex);
                    }
                }
                catch (Exception)
                {
                }
            }
            // The selection is cleared on the list box's own thread, whether this runs on the UI
            // thread or not.
            try
            {
                if (PresetsListBox.Dispatcher.CheckAccess())
                {
                    PresetsListBox.SelectedIndex = -1;
                }
                else
                {
                    PresetsListBox.Dispatcher.Invoke(new System.Action(() =>
                    {
                        PresetsListBox.SelectedIndex = -1;
                    }), new object[] { });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Convenience overload that starts at frame 0.
        /// </summary>
        private void UpdatePresetsList(String videofilename)
        {
            UpdatePresetsList(videofilename, 0);
        }

        private void UpdatePresetsList(String videofilename, uint frame)
        {
            // Calls UpdatePresetsDataAsync directly on the calling thread; this method itself
            // starts no task.
            UpdatePresetsDataAsync(videofilename, frame);
        }

        /// <summary>
        /// Shows the preset panel, then hands presetsUpdater the selected preset name, the file,
        /// the frame and every *.gpcfsp file. Storyboard mode updates from currentMetadata in
        /// memory; other modes update from the file.
        /// </summary>
        private void UpdatePresetsDataAsync(String videofilename, uint frame)
        {
            EnablePresetsView = true;
            try
            {
                // For source clips on the UI thread, a non-video selection ends the method here,
                // after the panel has already been shown.
                if (ActiveClipType.T_SOURCE_CLIP == activeClipType)
                {
                    if (EditListBox.Dispatcher.CheckAccess())
                    {
                        if ((EditListBox.SelectedItem != null) && (EditListBox.SelectedItems.Count > 0) &&
                            (EditListBox.SelectedItems[0] is EditItem) && ((EditItem)EditListBox.SelectedItem).itemType != EditItemType.Video)
                        {
                            return; // silently exit, this operation has no meaning to non-real source files
                        }
                    }
                    else
                    {
                        // Off the UI thread, the item type is read but not acted on, so processing
                        // continues for any selected item.
                        EditListBox.Dispatcher.Invoke(new System.Action(() =>
                        {
                                if ((EditListBox.SelectedItem != null) && (EditListBox.SelectedItems.Count > 0))
                                {
                                    EditItemType type = ((EditItem)EditListBox.SelectedItem).itemType;
                                }
                        }), new object[] { });
                    }
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (PresetsListBox.Dispatcher.CheckAccess())
                {
                    if (PresetsListBox.SelectedItem != null)
                    {
                        // The cast expects metadata presets to be bound. Any exception here jumps
                        // to the catch below and skips all the updater setup that follows.
                        presetsUpdater.SelectedPresetName = ((MetadataPresetItem)PresetsListBox.SelectedItem).presetName;
                    }
                    else
                    {
                        // An empty name means nothing is selected. UpdatePresetsListboxAsync reads
                        // this value to choose between the Add and Delete buttons.
                        presetsUpdater.SelectedPresetName = "";
                    }
                }
                else
                {
                    PresetsListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                    {
                        if (PresetsListBox.SelectedItem != null)
                        {
                            presetsUpdater.SelectedPresetName = ((MetadataPresetItem)PresetsListBox.SelectedItem).presetName;
                        }
                        else
                        {
                            presetsUpdater.SelectedPresetName = "";
                        }
                    }));
                }
                presetsUpdater.VideoFilePath = videofilename;
                presetsUpdater.FrameIndex = frame;
                // Metadata presets are always read from PresetsPath, not from a folder picked in
                // the title preset prompt.
                string[] files = System.IO.Directory.GetFiles(PresetsPath, "*.gpcfsp");
                presetsUpdater.AddPresets(files);
                if (ActiveClipType.T_STORYBOARD == activeClipType)
                {
                    presetsUpdater.localMetadata = currentMetadata;
                    presetsUpdater.UpdatePresetsFromLocalMetadata();
                }
                else
                {
                    presetsUpdater.UpdatePresets();
                }
            }
            catch (Exception)
            {
            }
        }

        // This is the final step in communicating with the library, need to
        // handle the results and the "bussing control" here for any new
        // incoming presets
        private void UpdatePresetsListboxAsync()
        {
            // With nothing queued, the method returns without touching the list, the name box or
            // the buttons.
            if (presetsUpdater.Items < 1)
            {
                return;
            }
            this.updateInhibit++;

            // The selection is saved by index and restored after the merge. An insert before it
            // shifts which preset ends up selected. For example, with index 2 selected, inserting
            // a new "none" at 0 leaves index 2 on the item that was at 1.
            int selectedIndex = PresetsListBox.SelectedIndex;

            try
            {                
                MetadataPresetItem podPreset = null;
                // Pulls items from presetsUpdater until its count reaches zero.
                while(presetsUpdater.Items>0)
                {
                    presetsUpdater.GetItem(ref podPreset);
                    bool added = false;
                    // A preset without a name takes its file name without extension, so a path
                    // ending in Vivid.gpcfsp becomes "Vivid".
                    if (podPreset.presetName == null)
                    {
                        podPreset.presetName = System.IO.Path.GetFileNameWithoutExtension(podPreset.presetPath);
                    }
                    // A preset with the same name replaces the old entry in place: insert at its
                    // index, then remove the old copy, which has moved to index+1. For example,
                    // [none, Protune, A] with A updated becomes [none, Protune, A', A], then
                    // [none, Protune, A'].
                    for (int metIdx = 0; metIdx < metadataPresetList.Count; ++metIdx)
                    {
                        MetadataPresetItem item = metadataPresetList.ElementAt(metIdx);
                        if (0 == item.presetName.CompareTo(podPreset.presetName))
                        {
                            metadataPresetList.Insert(metIdx, podPreset);
                            metadataPresetList.RemoveAt(metIdx + 1);
                            added = true;
                            break;
                        }
                    }
                    if (!added)
                    {
                        // A new "none" goes first, a new "Protune" goes second and any other
                        // preset is appended. Insert at 1 needs at least one entry already
                        // present; on an empty list it throws, and the catch ends the loop.
                        if (0 == podPreset.presetName.CompareTo("none"))
                        {
                            metadataPresetList.Insert(0, podPreset);
                        }
                        else if (0 == podPreset.presetName.CompareTo("Protune"))
                        {
                            metadataPresetList.Insert(1, podPreset);
                        }
                        else
                        {
                            metadataPresetList.Add(podPreset);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Restored inside the updateInhibit bracket, like the list changes above it.
            PresetsListBox.SelectedIndex = selectedIndex;
            this.updateInhibit--;
           

            // The name box shows the selected preset. With none selected, only Add is shown;
            // otherwise only Delete.
            NewPresetNameText.Text = presetsUpdater.SelectedPresetName;
            if (presetsUpdater.SelectedPresetName == "")
            {
                AddNewPresetButton.Visibility = Visibility.Visible;
                DeletePresetButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                AddNewPresetButton.Visibility = Visibility.Collapsed;
                DeletePresetButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Removes the first metadata preset whose name matches exactly, using string CompareTo.
        /// The name box and buttons are reset to the add state whether or not a match was found.
        /// </summary>
        public void RemovePreset(string presetRemove)
        {
            this.updateInhibit++;

            try
            {
                for (int metIdx = 0; metIdx < metadataPresetList.Count; ++metIdx)
                {
                    MetadataPresetItem item = metadataPresetList.ElementAt(metIdx);
                    if (0 == item.presetName.CompareTo(presetRemove))
                    {
                        metadataPresetList.RemoveAt(metIdx);
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            this.updateInhibit--;

            NewPresetNameText.Text = "";
            AddNewPresetButton.Visibility = Visibility.Visible;
            DeletePresetButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stores the flag, then shows or hides the lower splitter and stack on the UI thread.
        /// Invoke waits for that, so the panel state matches when the setter returns.
        /// </summary>
        public bool EnablePresetsView
        {
            get
            {
                return bEnablePresetsView;
            }
            set
            {
                bEnablePresetsView = value;
                Dispatcher.Invoke(new System.Action(() =>
                {
                    if (value)
                {
                        gridSplitterLower.Visibility = Visibility.Visible;
                        LowerStack.Visibility = Visibility.Visible;
                }
                else
                {
                        gridSplitterLower.Visibility = Visibility.Collapsed;
                        LowerStack.Visibility = Visibility.Collapsed;
                }
                }), new object[] { });
            }
        }

        
       
        /// <summary>
        /// Frame rate of the active clip. A source clip uses the current edit item's stored rate. A
        /// storyboard asks the playlist asset for its play rate. The result is 0 when no item or
        /// asset is available, or for any other clip type.
        /// </summary>
        private unsafe double GetCurrentFrameRate()
        {
            double fps = 0;
            if (ActiveClipType.T_SOURCE_CLIP == activeClipType)
            {
                if (currentEditItem != null)
                {
                    fps = currentEditItem.videoFrameRate;
                }
            }
            else if (ActiveClipType.T_STORYBOARD == activeClipType)
            {
                if (this.playListAssetEditing == null)
                {
                    return 0;
                }
                else
                {
                    CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged sourceVideo = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
                    if (sourceVideo == null)
                    {
                        return 0;
                    }
                    else
                    {
                        // GetPlayRate writes the rate straight into fps through its address.
                        sourceVideo.GetPlayRate(&fps);
                    }
                }
            }
            return fps;
        }
    }
}
