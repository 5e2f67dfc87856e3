/*
 * Drives media playback, the 3D conversion queue and window shutdown for the main window. In the
 * edit workflow, play and stop go through a media player whose play speed is set to 1 or 0. In the
 * import workflow they go through an import player, and the Playing property runs a worker thread
 * that polls position and duration and pushes them to the UI. Slider moves seek the import player
 * while the shared updateInhibit counter is zero; code that moves the slider itself raises that
 * counter first. The Convert and Start/Stop buttons build ConversionItem entries with unique
 * output names in conversionQueue, then switch the shared running flag. Closing the window tears
 * down players, visualizers and threads in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using VelsaDex;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Windows.Forms; //Used for dialogs
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using FirmwareUpdaterLib;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;


namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {

        public void MediaPlayerTimelineUpdate (double normal)
        {
            // Stores the normalized timeline position and then wakes the timeline thread. Without
            // the Set, the thread stays blocked in WaitOne.
            timelineLocation = normal;

            // The event may not exist yet, so the position is still stored but no thread is
            // signalled.
            if (null != timelineUpdateAutoResetEvent)
            {
                timelineUpdateAutoResetEvent.Set();
            }

            return;
        }

        private void TimelineUpdateThreadProc ()
        {
            // Each pass blocks until MediaPlayerTimelineUpdate or Window_Closing signals the
            // event. After waking, the flag is checked again, so the Set in Window_Closing ends
            // the thread once timelineThreadRunning is false.
            while (true == timelineThreadRunning)
            {
                timelineUpdateAutoResetEvent.WaitOne ();
                if ( false == timelineThreadRunning )
                {
                    return;
                }
            }

        }

        public void MediaPlayerTimelineUpdate(UInt32 frame)
        {
        }

        protected bool Playing
        {
            // Playback counts as active exactly while a polling thread is held in updateThread, so
            // every path that stops playback has to clear that field.
            get { return updateThread == null ? false : true; }
            set
            {
                // Any running poller is aborted before a new one starts or playback stops, so at
                // most one poller is held in updateThread. A failed abort is ignored.
                if (updateThread != null)
                {
                    try
                    {
                        updateThread.Abort();
                    }
                    catch (System.Exception)
                    {
                    }
                }

                if (value == true)
                {
                    updateThread = new Thread(new ThreadStart(delegate
                        {
                            try
                            {
                                // The worker loops until it is aborted. The abort comes from
                                // setting Playing to false, which StopPlay does when the end is
                                // reached.
                                while (true)
                                {
                                    bool complete = false;
                                    // Position and duration are read on the worker thread, and
                                    // only the UI work is sent to the dispatcher.
                                    Int64 position = importPlayer.GetPosition();
                                    Int64 duration = importPlayer.GetDuration();

                                    // Dispatcher.Invoke is synchronous, so the UI update finishes
                                    // before the worker goes on to the wait below. In the edit
                                    // state the delegate only marks itself complete.
                                    Dispatcher.Invoke(DispatcherPriority.Normal, new TimelineRefreshDelegate(() =>
                                    {
                                        if (importPlayer != null && currentState == WorkflowState.S_IMPORT)
                                        {
                                            try
                                            {
                                                // Playback ends when either the player reaches its
                                                // duration or the slider hits its maximum. For
                                                // example, with duration 1000 and position 1000,
                                                // StopPlay runs and the cursor is not moved.
                                                if (position >= duration || MediaSlider.Value >= MediaSlider.Maximum)
                                                {
                                                    StopPlay();
                                                    updateThread = null;
                                                    return;
                                                }
                                                UpdateCTI(position);
                                            }
                                            catch (System.Exception)
                                            {
                                            }
                                        }
                                        // Set on every path except the early return. The worker
                                        // waits on this flag before it polls again.
                                        complete = true;
                                    }));

                                    try
                                    {
                                        // Sleeps at least 10 ms between polls, which keeps the
                                        // cursor refresh rate at most around 100 per second.
                                        do
                                        {
                                            System.Threading.Thread.Sleep(10);
                                        }
                                        while (!complete);
                                    }
                                    catch (System.Exception)
                                    {
                                    }
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }));
                    // The name makes this thread recognizable in a debugger's thread list.
                    updateThread.Name = "Timeline Updater";
                    updateThread.Start();
                }
                else
                {
                    updateThread = null;
                }
            }
        }

        private void MediaPlayPause_Click(object sender, RoutedEventArgs e)
        {
            // The single play/pause button toggles based on whether a poller thread exists, not on
            // what either player reports.
            TogglePlay();
            return;
        }

        private void TogglePlay ()
        {
            // Uses the Playing property, which is true whenever updateThread is set, for both the
            // edit and import workflows.
            if ( Playing )
            {
                StopPlay();
            }
            else
            {
                StartPlay ();
            }
        }

        private void TogglePlayPauseButtonState()
        {
            // Play and pause are two separate buttons. Only one is visible and enabled at a time,
            // chosen from the current Playing value.
            if (Playing)
            {
                MediaPlayPause.Content = "Pause";
                MediaPauseButton.Visibility = System.Windows.Visibility.Visible;
                MediaPauseButton.IsEnabled = true;
                MediaPlayPause.Visibility = System.Windows.Visibility.Hidden;
                MediaPlayPause.IsEnabled = false;
            }
            else
            {
                MediaPlayPause.Content = "Play";
                MediaPauseButton.Visibility = System.Windows.Visibility.Hidden;
                MediaPauseButton.IsEnabled = false;
                MediaPlayPause.Visibility = System.Windows.Visibility.Visible;
                MediaPlayPause.IsEnabled = true;
            }
        }

        private void StopPlay ()
        {
            // The default stop updates the buttons and reselects the playlist entry under the
            // playhead.
            StopPlay (true, true);

            return;
        }

        private void StopPlay (bool changeButtons, bool selectEntryUnderPlayheadHint)
        {
            // The poller is stopped first so that it cannot push another cursor update while the
            // players are being paused.
            Playing = false;
            // Callers that only move the playhead, such as the slider handler, pass false so the
            // button stays as it is.
            if (changeButtons)
            {
                TogglePlayPauseButtonState();
            }

            if (currentState == WorkflowState.S_EDIT)
            {
                try
                {
                    // stop playprogram CF media player playback
                    if (mediaPlayer != null)
                    {
                        mediaPlayer.SetPlaySpeed(0);		// 0, as oppsed to 1, is stop

                        // TITLE FROM HEADER
                        if (!useTitleCaching)
                        {
                            mediaPlayer.ClearTitles();	// clear any titles still active
                        }
                    }

                    // if there was a trim attribute selected, update the UI for the active operation
                    if (ActiveClipType.T_SOURCE_CLIP == activeClipType &&
                        EditListBox.SelectedItems.Count > 0)
                    {
                        // The cast assumes the edit list holds EditItem objects. The metadata
                        // presets refresh only for video items and only when the buttons are being
                        // changed.
                        EditItem currentEI = (EditItem)EditListBox.SelectedItem;
                        if (changeButtons)
                        {
                            if (currentEI.itemType == EditItemType.Video)
                            {
                                UpdateMetadataPresetsList();
                            }
                        }
                    }

                    if (playListUIControl != null && monitorState == VelsaDex.MonitorState.Program)
                    {
                        //
                        // Once we are done playing with the timeline, we must make sure the current cti is under the track entry.
                        // this can (and sometimes does) happen if we play backwards. if we right-click the monitor and select preview
                        // at the asset's cti, the playlist cti gets set to the same place the asset cti is so we begin play from there.
                        // when we play backwards, the player stops at that cti proper. instead, now that we are done playing, we 
                        // select anything under the cti and keep focus back to the monitor.
                        //
                        if (selectEntryUnderPlayheadHint == true)
                        {
                            // Callers can skip this reselection by passing false for
                            // selectEntryUnderPlayheadHint.
                            playListUIControl.SelectPlayListEntryUnderPlayHead();
                        }
                    }
                }
                catch (System.Exception)
                {
                }

                // Runs after the try block, so the edit UI refreshes even if stopping the player
                // threw.
                UpdateEditUI (true);	// update current source (usually updates trim by now)
            }
            else if (currentState == WorkflowState.S_IMPORT)
            {
                if (importPlayer != null)
                {
                    // The import player is paused rather than stopped, so the position is kept and
                    // the next Play resumes from there.
                    importPlayer.Pause();
                }
            }
        }

        private void StartPlay()
        {
            if (currentState == WorkflowState.S_EDIT)
            {
                // scan any media not scanned yet
                if (playListUIControl != null && playList != null)
                {
                    // Scanning is skipped only for a playlist that is template-locked and also a
                    // pure template. Every other playlist is scanned before each play.
                    if (playList.IsTemplateLocked() == false ||
                        (playList.IsTemplateLocked() == true && playList.IsPureTemplate (true) == false))
                    {
                        playListUIControl.ScanPlayListAndUpdatePlayListPropertiesAsNeeded ();	// when play is requested
                    }
                }

                // begin playing in cf media player
                if (mediaPlayer != null)
                {
                    // TITLE FROM HEADER
                    if (!useTitleCaching)
                    {
                        // With title caching on, titles are not prepared per play. StopPlay
                        // likewise clears them only when caching is off.
                        mediaPlayer.PrepareTitles();	// prepare any titles we will need
                    }

                    switch (monitorState)
                    {
                        case MonitorState.Program:
                        {
                            if (playList != null)
                            {
                                // get the current playlist timeline position
                                int result = 0;;
                                double lp = 0;;
                                unsafe
                                {
                                    // The location comes back through a pointer, and a result of 0
                                    // is taken as success. A failed read leaves lp at 0, so no
                                    // rewind happens.
                                    result = playList.GetNormalizedPlayHeadLocation(&lp);
                                }
                                // if playhead is at the end, reset it to the beginning
                                if (result == 0 && lp >= 1.0)
                                {
                                    // A playhead at normalized 1.0 or beyond rewinds to 0.0, so
                                    // pressing play at the end restarts from the start instead of
                                    // stopping at once.
                                    playList.SetNormalizedPlayHeadLocation(0.0);
                                }
                            }
                        }
                        break;

                        // Source and source-bin monitoring both play the asset-editing playlist,
                        // with the same rewind-at-end rule as the program playlist.
                        case MonitorState.Source:
                        case MonitorState.SourceBin:
                        {
                            if (playListAssetEditing != null)
                            {
                                // get the current playlist timeline position
                                int result = 0;;
                                double lp = 0;;
                                unsafe
                                {
                                    result = playListAssetEditing.GetNormalizedPlayHeadLocation(&lp);
                                }
                                // if playhead is at the end, reset it to the beginning
                                if (result == 0 && lp >= 1.0)
                                {
                                    playListAssetEditing.SetNormalizedPlayHeadLocation(0.0);
                                }
                            }		
                            
                        }
                        break;
                    }

                    // start playback
                    mediaPlayer.SetPlaySpeed(1);	// start playback
                }
                else
                {
                    // Without a media player the method returns before setting Playing, so no
                    // poller starts and the button keeps showing Play.
                    return;
                }
            }
            else if (currentState == WorkflowState.S_IMPORT)
            {
                if (importPlayer != null)
                {
                    // At the end, the slider is set to 0. Because updateInhibit is zero, this
                    // raises MediaSlider_ValueChanged, which seeks the import player to frame 0
                    // before Play.
                    if (importPlayer.GetPosition() >= importPlayer.GetDuration() ||
                        MediaSlider.Value >= MediaSlider.Maximum)
                    {
                        MediaSlider.Value = 0;
                    }
                    importPlayer.Play();
                }
                else
                {
                    return;
                }
            }

            // Reached only when a player was present. Setting Playing starts the poller thread,
            // and then the buttons switch to Pause.
            Playing = true;
            TogglePlayPauseButtonState();
        }

        private int GetCFMediaPlayerSpeed()
        {
            // Stays 0 when there is no media player, which matches the stopped speed used by
            // SetPlaySpeed(0).
            int result = 0;

            if (mediaPlayer != null)
            {
                unsafe
                {
                    // The speed is written through a pointer into the local, which is why this
                    // needs an unsafe block.
                    mediaPlayer.GetPlaySpeed(&result);
                }
            }

             return result;
        }

        private void Flip(bool flip)
        {
            // The flip is stored on the selected import item, in the shared mux settings used by
            // later queue entries, and on the live player, so preview and conversion agree.
            if (ImportListBox.SelectedItem != null)
            {
                ((ImportItem)ImportListBox.SelectedItem).bFlip = flip;
            }

            muxSettings.bFlipImage = flip;

            if (importPlayer != null)
            {
                importPlayer.FlipVideo(flip);
                // Flipping alone does not repaint a paused frame, so the video is refreshed right
                // away.
                importPlayer.RefreshVideo();
            }

            // the conversion items need to be updated
            if ((string)ConvertButton.Tag == "CONVERT")
            {
                UpdateConversionDetails((ImportItem)ImportListBox.SelectedItem);
            }
            else
            {
                UpdateConversionDetails((ConversionItem)ConversionListBox.SelectedItem);
            }
        }

        private void MediaSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            // A positive updateInhibit means the code itself is moving the slider, for example
            // while ImportListBox_SelectionChanged loads a file. That move must not seek or record
            // positions.
            if (updateInhibit > 0)
            {
                return;
            }

            if (Playing)
            {
                // Playback stops without touching the buttons, and bRestartPlayback records that
                // playback was running when the user dragged.
                StopPlay(false/*changeButtons*/, true /*selectEntryUnderPlayheadHint*/);
                bRestartPlayback = true;

                if (currentState == WorkflowState.S_IMPORT)
                {
                    if (updateInhibit == 0)
                    {
                        // The slider value is a frame number, so it is converted to reference time
                        // with the current frame rate before seeking.
                        importPlayer.SeekToPosition(Utils.FramesToReferenceTime(MediaSlider.Value, currentFrameRate));
                    }

                    MediaPlayPause.Content = "Play";
                }
            }
            else
            {
                if (currentState == WorkflowState.S_IMPORT)
                {
                    if (importPlayer != null && updateInhibit == 0)
                    {
                        // When paused, the player seeks to the new frame, and the value is saved
                        // as lastPosition on whichever list's selection matches the button mode.
                        importPlayer.SeekToPosition(Utils.FramesToReferenceTime(MediaSlider.Value, currentFrameRate));
                    }

                    if ((string)ConvertButton.Tag == "CONVERT" && ImportListBox.SelectedItem != null && updateInhibit == 0)
                    {
                        ((ImportItem)ImportListBox.SelectedItem).lastPosition = (UInt64)MediaSlider.Value;
                    }
                    else if ((string)ConvertButton.Tag == "UPDATE" && ConversionListBox.SelectedItem != null && updateInhibit == 0)
                    {
                        ((ConversionItem)ConversionListBox.SelectedItem).lastPosition = (UInt64)MediaSlider.Value;
                    }

                    // Paused import scrubbing updates the time label straight from the slider
                    // frame. While playing, the label is updated elsewhere.
                    CurrentTimeLabel.Content = Utils.GetTimecodeFromFrames((Int64)MediaSlider.Value, currentFrameRate);
                }
                else if (currentState == WorkflowState.S_EDIT)
                {
                    // lets handle the selection change message because for some reason we can't
                    // catch it on the MediaSliderChange.
                    if (selectionChanged == true)
                    {
                        // The edit list selection change is handled here, guarded by the
                        // selectionChanged flag, before the edit UI refresh.
                        handleEditBoxSelectionChange();
                    }

                    UpdateEditUI (true);
                }
            }
        }

        private void UpdateTimecode()
        {
            // A frame rate of 0 means none is known yet, so it is fetched once. If it is still 0,
            // the method returns rather than build a timecode from a zero rate.
            if (0.0 == currentFrameRate)
            {
                currentFrameRate = GetCurrentFrameRate ();
                if (0.0 == currentFrameRate)
                {
                    return;
                }
            }
            // The storyboard shows the playlist frame index, and any other clip type shows the
            // clip frame index.
            UInt32 frameIndex = ActiveClipType.T_STORYBOARD == activeClipType ? playListFrameIndex : clipFrameIndex;
            // This may be called off the UI thread. In that case the label update is sent through
            // the dispatcher, otherwise it is set directly.
            if (CurrentTimeLabel.Dispatcher.CheckAccess())
            {
                CurrentTimeLabel.Content = Utils.GetTimecodeFromFrames(Convert.ToInt64(frameIndex), currentFrameRate);
            }
            else
            {
                CurrentTimeLabel.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { CurrentTimeLabel.Content = Utils.GetTimecodeFromFrames(Convert.ToInt64(frameIndex), currentFrameRate); }));
            }
        }

        private void MediaSlider_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        void MediaSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }
        private void ImportListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // isLoading is set by ConvertButton_Click while items are being queued, and selection
            // changes during that time are ignored.
            if (isLoading || updateInhibit > 0)
            {
                return;
            }

            // With no clips loaded, the slider, the label and the details reset to zero. The label
            // shows "00:00.00".
            if (clipList.Count == 0)
            {
                MediaSlider.Value = 0;
                CurrentTimeLabel.Content = "00:00.00";
                ResetConversionDetails();
                return;
            }

            // LoadFile runs with updateInhibit raised, so the slider moves it causes do not seek
            // the player or overwrite the item's lastPosition.
            updateInhibit++;
            LoadFile(((ImportItem)ImportListBox.SelectedItem));
            // With more than one item selected, the add-multiple text replaces the save and update
            // clip texts.
            if ( ImportListBox.SelectedItems.Count > 1 )
            {
                AddMultipleText.Visibility = System.Windows.Visibility.Visible;
                SaveClipText.Visibility = System.Windows.Visibility.Collapsed;
                UpdateClipText.Visibility = System.Windows.Visibility.Collapsed;
            }

            updateInhibit--;
            UpdateConversionDetails(((ImportItem)ImportListBox.SelectedItem));
        }

        private void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            // A button with no tag has no mode, so the click does nothing.
            if (ConvertButton.Tag == null)
            {
                return;
            }

            // isLoading stays true while items are added, so selection changes made meanwhile do
            // not reload files. It is reset on every exit path.
            isLoading = true;

            conversionOutputBaseName = OutputBaseNameTextBox.Text;
            if ((string)ConvertButton.Tag == "CONVERT")
            {
                bool autoAddSuffix = true;
                if (ImportListBox.SelectedItem == null)
                {
                    isLoading = false;
                    return;
                }

                // If the typed base name matches the left or right source file name, ignoring
                // extension and case, false is passed as customName, and the output name comes
                // from the source file. For example, source "clip_L.mov" with the text "clip_L"
                // uses the derived name.
                if (Path.GetFileNameWithoutExtension(conversionOutputBaseName).Equals(Path.GetFileNameWithoutExtension(((ImportItem)ImportListBox.SelectedItem).fileNameL), StringComparison.OrdinalIgnoreCase) ||
                    Path.GetFileNameWithoutExtension(conversionOutputBaseName).Equals(Path.GetFileNameWithoutExtension(((ImportItem)ImportListBox.SelectedItem).fileNameR), StringComparison.OrdinalIgnoreCase))
                {
                    autoAddSuffix = false;
                }

                // Every selected import item is queued with the same naming choice.
                foreach (ImportItem ii in ImportListBox.SelectedItems)
                {

                    AddItemToConversionQueue(ii, autoAddSuffix);
                }
            }
            else
            {
                if (ConversionListBox.SelectedItem != null)
                {
                    // Finished or in-progress entries are not edited. A new queue entry is added
                    // in their place, and other entries are updated where they are.
                    if (((ConversionItem)ConversionListBox.SelectedItem).status == ConversionItem.MuxStatus.Complete || ((ConversionItem)ConversionListBox.SelectedItem).status == ConversionItem.MuxStatus.Processing)
                    {
                        AddItemToConversionQueue(((ConversionItem)ConversionListBox.SelectedItem));
                    }
                    else
                    {
                        UpdateCurrentQueueItem();
                    }
                }
            }
            isLoading = false;
        }

        private void UpdateCurrentQueueItem()
        {
            if (((ConversionItem)ConversionListBox.SelectedItem) == null)
            {
                return;
            }

            ConversionItem currentEI = (ConversionItem)ConversionListBox.SelectedItem;
            // An entry that is being processed is left as it is. Otherwise its settings are
            // replaced and it goes back to Waiting.
            if (currentEI.status == ConversionItem.MuxStatus.Processing)
            {
                return;
            }

            conversionOutputBaseName = OutputBaseNameTextBox.Text;
            string name = "";
            string ext = currentEI.fileExtension;

            if (!conversionOutputBaseName.EndsWith(".avi", StringComparison.OrdinalIgnoreCase) && !conversionOutputBaseName.EndsWith(".mov", StringComparison.OrdinalIgnoreCase))
            {
                name = conversionOutputBaseName + ext;
            }
            else if (conversionOutputBaseName.EndsWith(".mov", StringComparison.OrdinalIgnoreCase) && !bQuickTimePresent)
            {
                name = Path.ChangeExtension(conversionOutputBaseName, ".avi");
            }
            name = Path.Combine(conversionOutputDirectory, name);

            // The entry gets the current shared mux settings and is marked Waiting, so the next
            // queue start converts it again.
            currentEI.UpdateSettings(muxSettings);
            currentEI.status = ConversionItem.MuxStatus.Waiting;

            UpdateConversionDetails((ConversionItem)ConversionListBox.SelectedItem);

            // After a queue change, the proceed button is hidden and the start/stop button is
            // shown.
            ProceedToStep2Button.IsEnabled = false;
            ProceedToStep2Button.Visibility = System.Windows.Visibility.Hidden;

            ConversionStartStopButton.IsEnabled = true;
            ConversionStartStopButton.Visibility = System.Windows.Visibility.Visible;

            // While converting, the stop controls are shown. Otherwise the process-for-3D controls
            // are shown.
            if (running == true)
            {
                AutoAddCheckBox.Visibility = System.Windows.Visibility.Hidden;
                StopConversionGrid.Visibility = System.Windows.Visibility.Visible;
                ProcessFor3DGrid.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                StopConversionGrid.Visibility = System.Windows.Visibility.Hidden;
                ProcessFor3DGrid.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void AddItemToConversionQueue(ImportItem currentItem, bool customName)
        {
            ConversionItem item;
            string name = "";
            // The default extension is ".avi" unless QuickTime is present and the format is not
            // AVI, in which case it is ".mov".
            string ext = bQuickTimePresent == true ? ((muxSettings.format == FileFormat.F_AVI) ? ".avi" : ".mov") : ".avi";

            // If the output directory is missing, the user can cancel, which adds nothing, or pick
            // a folder. If the dialog is dismissed, the method goes on with the old path.
            if (Directory.Exists(conversionOutputDirectory) == false)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("The selected output directory does not exist. Please select a valid output directory.", "Invalid output directory.", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
                System.Windows.Forms.FolderBrowserDialog d = new System.Windows.Forms.FolderBrowserDialog();
                d.ShowNewFolderButton = true;
                d.SelectedPath = conversionOutputDirectory;

                if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    conversionOutputDirectory = d.SelectedPath;
                    // Long paths are shortened for display, and the full path goes in the tooltip.
                    // For example, a 50-character path shows "..." followed by its last 30
                    // characters.
                    if (conversionOutputDirectory.Length <= 35)
                    {
                        OutputDirectoryTextBox.Text = conversionOutputDirectory;
                    }
                    else
                    {
                        OutputDirectoryTextBox.Text = "..." + conversionOutputDirectory.Substring(conversionOutputDirectory.Length - 30);
                    }
                    OutputDirectoryTextBox.ToolTip = conversionOutputDirectory;
                }
            }

            // With a custom name, an explicit ".avi" is kept. A ".mov" becomes ".avi" when
            // QuickTime is absent. A name with neither gets the default extension appended.
            if (customName)
            {
                name = conversionOutputBaseName;
                if (conversionOutputBaseName.EndsWith(".avi", StringComparison.OrdinalIgnoreCase))
                {
                    ext = ".avi";
                    
                }
                else
                    if (conversionOutputBaseName.EndsWith(".mov", StringComparison.OrdinalIgnoreCase))
                    {
                        if (bQuickTimePresent)
                        {
                            ext = ".mov";
                        }
                        else
                        {
                            ext = ".avi";
                            name = Path.ChangeExtension(conversionOutputBaseName, ".avi");
                        }
                    }
                    else
                    {
                        name = name + ext;
                    }
                name = Path.Combine(conversionOutputDirectory, name);
            }
            else
            {
                // The derived name starts from the right-eye file. A "3D_R" or "3D_L" prefix has
                // its underscore letter dropped, for example "3D_RCLIP" becomes "3D_CLIP".
                name = Path.GetFileNameWithoutExtension(currentItem.fileNameR);
                if (name.StartsWith("3D_R", StringComparison.OrdinalIgnoreCase))
                {
                    name = name.Replace("_R", "_");
                }
                if (name.StartsWith("3D_L", StringComparison.OrdinalIgnoreCase))
                {
                    name = name.Replace("_L", "_");
                }
                // For 3D items ending in R or L, Replace acts on every matching letter, not only
                // the last. For example, "CLIPR" becomes "CLIP_3D".
                if (name.EndsWith("R", StringComparison.OrdinalIgnoreCase) && currentItem.is3D == true)
                {
                    name = name.Replace("R", "_3D");
                }
                else if (name.EndsWith("L", StringComparison.OrdinalIgnoreCase) && currentItem.is3D == true)
                {
                    name = name.Replace("L", "_3D");
                }

                name += ext;
                name = Path.Combine(conversionOutputDirectory, name);
            }

            TimeSpan inPoint;
            TimeSpan outPoint;
            // if the in/out range is set, update the conversion item to those settings
            if (currentItem.outPoint > currentItem.inPoint)
            {
                // The in and out points are stored in milliseconds. If out is not after in, for
                // example both are 0, the whole clip from zero to its duration is used.
                inPoint = TimeSpan.FromMilliseconds(currentItem.inPoint);
                outPoint = TimeSpan.FromMilliseconds(currentItem.outPoint);
            }
            else
            {
                inPoint = new TimeSpan(0);
                outPoint = currentItem.videoDuration;
            }

            // The new entry copies the source's frame rate and timecode, the 12-value color matrix
            // and the 4-value white balance into its own arrays.
            item = new ConversionItem(currentItem, name, inPoint, outPoint, currentItem.framesSinceMidnight);

            item.sourceItem = currentItem;
            item.videoFrameRate = currentItem.videoFrameRate;
            item.videoTimecode = currentItem.videoTimecode;
            item.videoTimecodeBase = currentItem.videoTimecodeBase;
            for (int i = 0; i < 12; i++)
            {
                item.videoColorMatrix[i] = currentItem.videoColorMatrix[i];
            }
            for (int i = 0; i < 4; i++)
            {
                item.videoWhiteBalance[i] = currentItem.videoWhiteBalance[i];
            }

            // The current shared mux settings, including flip, are copied into the entry when it
            // is queued.
            item.UpdateSettings(muxSettings);

            bool conversionCheck = false;
            int conversionCount = 1;
            bool autoname = true;

            // name for conversion items should be unique.
            if (item.fileNameOut.Length < 4)
            {
                item.fileNameOut = System.IO.Path.ChangeExtension(item.fileNameL, item.fileExtension);
            }
            // The last four characters are taken as the extension. For example, "C:\out\clip.avi"
            // gives the base "C:\out\clip", and a first collision gives "C:\out\clip-001.avi".
            string baseName = item.fileNameOut.Substring(0, item.fileNameOut.Length - 4);

            if (string.Compare(item.fileNameOut, item.fileNameL, StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(item.fileNameOut, item.fileNameR, StringComparison.OrdinalIgnoreCase) == 0)
            {
                autoname = true;
            }
            // While a file with that name exists on disk, a counter suffix is added: -001, then
            // -002, and so on. The same counter is used in the queue check below.
            while (autoname && File.Exists(item.fileNameOut))
            {
                // if the filename already exists... add -001 suffix... increment and check again...
                item.fileNameOut = baseName + string.Format("-{0:000}", conversionCount) + ext;
                conversionCount++;
            }

            while (conversionCheck == false)
            {
                // Each queue entry is compared once, ignoring case. Each match moves the name to
                // the next counter suffix.
                foreach (ConversionItem currentEI in conversionQueue)
                {
                    if (currentEI.fileNameOut.Equals(item.fileNameOut, StringComparison.OrdinalIgnoreCase))
                    {
                        item.fileNameOut = baseName + string.Format("-{0:000}", conversionCount) + ext;
                        conversionCount++;
                    }
                }
                conversionCheck = true;
            }

            // The entry is checked for disk space on its own. If it does not fit, the user is told
            // and it is not queued, but the button states below still change.
            if (Utils.WillItFit(item) == false)
            {
                System.Windows.MessageBox.Show("There is not enough space on the destination drive to convert " + item.fileNameR + ".\nPlease free up some space on drive " + System.IO.Path.GetPathRoot(item.fileNameOut) + " or choose another destination.");

            }
            else
            {
                conversionQueue.Add(item);
            }

            ProceedToStep2Button.IsEnabled = false;
            ProceedToStep2Button.Visibility = System.Windows.Visibility.Hidden;

            ConversionStartStopButton.IsEnabled = true;
            ConversionStartStopButton.Visibility = System.Windows.Visibility.Visible;

            if (running == true)
            {
                AutoAddCheckBox.Visibility = System.Windows.Visibility.Hidden;
                StopConversionGrid.Visibility = System.Windows.Visibility.Visible;
                ProcessFor3DGrid.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                StopConversionGrid.Visibility = System.Windows.Visibility.Hidden;
                ProcessFor3DGrid.Visibility = System.Windows.Visibility.Visible;
            }
        }


        private void AddItemToConversionQueue(ConversionItem currentEI)
        {
            if (currentEI == null)
            {
                return;
            }

            string name = "";
            // The re-queued copy keeps the extension of the entry it copies. The custom name
            // follows the same ".mov" to ".avi" rule as when adding an import item.
            string ext = currentEI.fileExtension;

            if (CustomNameButton.IsChecked == true)
            {
                if (!conversionOutputBaseName.EndsWith(".avi", StringComparison.OrdinalIgnoreCase) && !conversionOutputBaseName.EndsWith(".mov", StringComparison.OrdinalIgnoreCase))
                {
                    name = conversionOutputBaseName + ext;
                }
                else if (conversionOutputBaseName.EndsWith(".mov", StringComparison.OrdinalIgnoreCase) && !bQuickTimePresent)
                {
                    name = Path.ChangeExtension(conversionOutputBaseName, ".avi");
                }
                else
                {
                    name = conversionOutputBaseName;
                }
                name = Path.Combine(conversionOutputDirectory, name);

            }
            else
            {
                // The derived name comes from the left-eye file: "CLIP_L" becomes "CLIP_3D", and
                // "3D_LCLIP" becomes "3D_CLIP" by removing the character at index 3.
                name = Path.GetFileNameWithoutExtension(currentEI.fileNameL);
                if (name.EndsWith("_L", StringComparison.OrdinalIgnoreCase))
                {
                    name = name.Substring(0, name.Length - 1) + "3D";
                }
                else if (name.StartsWith("3D_L", StringComparison.OrdinalIgnoreCase))
                {
                    name = name.Remove(3, 1);
                }
                name += ext;
                name = Path.Combine(conversionOutputDirectory, name);
            }

            // The copy uses the window's current inPoint and outPoint, in milliseconds, instead of
            // the copied entry's range, and it points to the same source item.
            ConversionItem newCI = new ConversionItem(currentEI.sourceItem, (name), TimeSpan.FromMilliseconds(inPoint), TimeSpan.FromMilliseconds(outPoint), currentEI.framesSinceMidnight);
            newCI.videoFrameRate = currentEI.videoFrameRate;
            newCI.videoTimecode = currentEI.videoTimecode;
            newCI.videoTimecodeBase = currentEI.videoTimecodeBase;
            for (int i = 0; i < 12; i++)
            {
                newCI.videoColorMatrix[i] = currentEI.videoColorMatrix[i];
            }
            for (int i = 0; i < 4; i++)
            {
                newCI.videoWhiteBalance[i] = currentEI.videoWhiteBalance[i];
            }

            newCI.UpdateSettings(muxSettings);

            // The copy is marked as not yet added and Waiting, then selected, so the details panel
            // shows it.
            newCI.status = ConversionItem.MuxStatus.Waiting;
            newCI.alreadyAdded = false;
            conversionQueue.Add(newCI);
            ConversionListBox.SelectedItem = newCI;
            UpdateConversionDetails((ConversionItem)ConversionListBox.SelectedItem);

            ProceedToStep2Button.IsEnabled = false;
            ProceedToStep2Button.Visibility = System.Windows.Visibility.Hidden;

            ConversionStartStopButton.IsEnabled = true;
            ConversionStartStopButton.Visibility = System.Windows.Visibility.Visible;

            if (running == true)
            {
                AutoAddCheckBox.Visibility = System.Windows.Visibility.Hidden;
                StopConversionGrid.Visibility = System.Windows.Visibility.Visible;
                ProcessFor3DGrid.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                StopConversionGrid.Visibility = System.Windows.Visibility.Hidden;
                ProcessFor3DGrid.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing during a conversion needs confirmation. Cancel keeps the window open.
            if (running == true)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("You currently have a conversion in progress. If you close the application now, all current and pending conversions will be canceled.\nAre you sure you want to close the application?", "Conversion in progress", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Cancel || result == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // For an unsaved project, Yes saves and cancels the close if the save fails, No closes
            // without saving, and Cancel keeps the window open.
            if (IsCurrentProjectDirty())
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("Your current project has not been saved since the last changes.\nWould you like to save before closing?\n", "Project has not been saved", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                else if (result == MessageBoxResult.Yes)
                {
                    if ( SaveProject() == false )
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // These termination hooks run before any player is disposed.
            sourceTemporalControl.PrepareForAppTermination ();
            UILayerEnabledImageAccessFulfillment.PrepareForAppTermination ();

            // The teardown order matters: stop playback, detach and dispose the visualizers and
            // the audiblizer, detach the playlist layer and the stop notification, dispose the
            // player, then release the playlist control and Media Foundation support.
            if (mediaPlayer != null)
			{
				// stop play
				mediaPlayer.SetPlaySpeed (0);	// 0, as oppsed to 1, is stop

				// remove the cf media visualizer from view
				mediaPlayer.RemoveMediaPlayerVisualizer (visualizer);

				if (visualizer != null)
				{
					visualizer.Dispose ();
					visualizer = null;
				}
                if (visualizerSecondaryFullscreen != null)
                {
                    mediaPlayer.RemoveMediaPlayerVisualizer(visualizerSecondaryFullscreen);
                    if (visualizerSecondaryFullscreen != null)
                    {
                        visualizerSecondaryFullscreen.Dispose();
                        visualizerSecondaryFullscreen = null;
                    }
                }
				mediaPlayer.SetMediaPlayerAudiblizer (null);

				if (audiblizer != null)
				{
					audiblizer.Dispose ();
					audiblizer = null;
				}
				
				// remove CF media playlist view layer from view
				mediaPlayer.RemovePlayListUIControlOpenGL (playListUIControl);

                mediaPlayer.RemovePlaybackStoppedInternallyNotificationRequest(mediaPlayerPlaybackStoppedInternallyDelegate);

				// dispose the media media player
				mediaPlayer.Dispose ();
				mediaPlayer = null;

				// dispose of playlist control
                if (playListUIControl != null)
                {
                    playListUIControl.RemoveAllPlayListBoundingBoxChangedNotificationRequests();
                    playListUIControl.RemoveAllCursorChangedNotificationRequests();
                    playListUIControl.ClearExtractAssetEditingPlayListNotificationRequest();
                    playListUIControl.ClearReleaseAssetEditingPlayListNotificationRequest();
                    playListUIControl.Dispose();
                    playListUIControl = null;
                }

                VelsaDex.CFMediaPlayerMediaFoundationSupportManaged.Terminate();
			}

			// The flag is cleared before the event is set, so the woken timeline thread sees false
			// and returns.
			if (timelineUpdateThread != null)
			{
				timelineThreadRunning = false;
				timelineUpdateAutoResetEvent.Set ();
				timelineUpdateThread = null;
			}

			// allow CF media player statics to be released
			VelsaDex.CFMediaPlayerManaged.ReleaseStatics ();

        	// The import player is stopped and closed only after the media player statics are
        	// released.
        	if (importPlayer != null)
			{
				// dispose the import media player
				importPlayer.Stop ();
				importPlayer.Close ();
				importPlayer = null;
			}

            // A running conversion is stopped so the converter process is killed before the
            // settings are saved and analytics shut down.
            if (running == true)
            {
                StopQueue();
            }

            SaveApplicationSettings();

            analyticsManager.SendAppFinishedEvent();
            analyticsManager.Shutdown();
		}

        /// <summary>
        /// Invoked when the Window is closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Cleanup errors are ignored, so the application shutdown below always runs.
            try
            {
                // stop the auto save timer
                if (autoSaveTimer != null)
                {
                    autoSaveTimer.Stop();
                }

                // Delete old version of autosave file, if existing
                if (System.IO.File.Exists(currentProjectNameAutoSave))
                {
                    System.IO.File.Delete(currentProjectNameAutoSave);
                }
            }
            catch (Exception)
            {

            }
            // After the normal shutdown, the process is killed, which ends it even if other
            // threads are still running.
            System.Windows.Application.Current.Shutdown();
            Process.GetCurrentProcess().Kill();
        }

        private void StartQueue()
        {
            bool hasWaitingNow = false;

            // Starting needs at least one Waiting entry.
            foreach (ConversionItem currentEI in conversionQueue)
            {
                if (currentEI.status == ConversionItem.MuxStatus.Waiting)
                {
                    hasWaitingNow = true;
                    break;
                }
            }

            // With nothing Waiting, entries left in Processing go back to Waiting, and running
            // stays false.
            if (!hasWaitingNow)
            {
                foreach (ConversionItem currentEI in conversionQueue)
                {
                    if (currentEI.status == ConversionItem.MuxStatus.Processing)
                    {
                        currentEI.status = ConversionItem.MuxStatus.Waiting;
                    }
                }
                return;
            }

            running = true;
        }

        private void StopQueue ()
        {
            running = false;
            // running is cleared before the converter is killed, so a loop that checks it can
            // stop.
            stereoconverter.Kill();

            // Allow loop to finish and save indexes before writing moov
            Thread.Sleep (500);

            // The progress text and bar reset once the queue is stopped.
            ConversionProgressLabel.Text = "";
            ConversionProgressBar.Value = 0;
        }


        private bool CanStartConversion()
        {
            // The whole queue is checked for space first, so a shortage blocks starting even if
            // only some entries are Waiting.
            if (Utils.WillTheyFit(conversionQueue.ToArray()) == false)
            {
                System.Windows.MessageBox.Show("There is not enough space available to convert all the files selected.\nPlease either clear some space on the drive or choose another destination.");
                return false;
            }

            foreach (ConversionItem item in conversionQueue)
            {
                if (item.status == ConversionItem.MuxStatus.Waiting)
                {
                    return true;
                }
            }
            return false;
        }


        private void StartStopButton_Click(object sender, RoutedEventArgs e)
        {
            // One button stops a running queue or starts an idle one, and the visible control grid
            // swaps to match.
            if (running == true)
            {
                StopQueue();
                StopConversionGrid.Visibility = System.Windows.Visibility.Hidden;
                ProcessFor3DGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                if (CanStartConversion() == true)
                {
                    StartQueue();
                    ProcessFor3DGrid.Visibility = System.Windows.Visibility.Hidden;
                    StopConversionGrid.Visibility = System.Windows.Visibility.Visible;

                    // The analytics counts cover only Waiting entries. For example, a queue of 5
                    // with 2 Complete reports 3 conversions.
                    int numConversions = conversionQueue.Count;
                    int numCustomTrims = 0;
                    int numLensCorrect = 0;
                    int numWithTags = 0;
                    int numWithoutTags = 0;
                    foreach (ConversionItem conv in conversionQueue)
                    {
                        if (conv.status != ConversionItem.MuxStatus.Waiting)
                        {
                            numConversions--;
                            continue;
                        }

                        // A trim is any range that does not start at zero or does not end at the
                        // full duration. Only trimmed entries are split into tagged and untagged
                        // counts.
                        if (conv.inPoint != TimeSpan.Zero || conv.outPoint != conv.videoDuration)
                        {
                            numCustomTrims++;
                            if (conv.sourceItem.hilightTags.Count > 0)
                            {
                                numWithTags++;
                            }
                            else
                            {
                                numWithoutTags++;
                            }
                        }

                        // Lens correction is counted for every Waiting entry whose mode is not
                        // off, trimmed or not.
                        if (conv.mySettings.lensCorrectMode != LensCorrection.LENSCORRECT_OFF)
                        {
                            numLensCorrect++;
                        }
                    }

                    analyticsManager.SendStudioImportConversionEvent(numConversions, numLensCorrect, numWithTags, numWithoutTags);
                }
            }
        }
    }
}
