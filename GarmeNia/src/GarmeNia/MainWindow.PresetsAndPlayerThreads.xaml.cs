/*
 * Handles preset files, vignette and matrix controls, media relinking and player-driven background
 * threads for the main editing window. Title and metadata presets are written as files under
 * PresetsPath, with one extension for title presets and another for metadata presets; deleting one
 * removes the file and rebuilds the matching list while updateInhibit is raised. Player callbacks
 * only store an index or signal an AutoResetEvent, and dedicated loops wake on that event,
 * recompute playhead state and marshal UI work onto the dispatcher. UpdateMonitorState switches
 * the player between the program playlist and the asset-editing playlist, and monitorState is
 * assigned only after the switch completes.
 */
namespace GarmeNia
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Management;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using VelsaDex;
    using FirmwareUpdaterLib;
    using Microsoft.Win32;    

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region titlegen

        #region presets
        /// <summary>
        /// Builds a title preset from the current title controls, adds it to titlePresetList and
        /// saves it as PresetsPath\presetName.gpcftp. When no font is selected, the font path and
        /// name stay empty strings.
        /// </summary>
        private void CreateNewTitlePreset(string presetName){
			string FontFilePath = "";
			string FontName = "";
			TitlePresetItem newPreset;

			if (TitleFontComboBox != null && TitleFontComboBox.SelectedItem != null) {
				ComboBoxItem CbxF = (ComboBoxItem)TitleFontComboBox.SelectedItem;

				// The combo items carry their GlyphTypeface in Tag. The display name joins the
				// first family name and the first face name, so "Arial" and "Bold" give "Arial
				// Bold".
				GlyphTypeface typeFace = CbxF.Tag as GlyphTypeface;
				FontFilePath = typeFace.FontUri.AbsolutePath;
				FontName = typeFace.FamilyNames.Values.ElementAt (0) + " " + typeFace.FaceNames.Values.ElementAt (0);
			}

			newPreset = new TitlePresetItem (presetName, FontFilePath, TitleSizeSlider.Value, titleFillColor, titleStrokeColor, titleBackgroundColor, 
				TitleStrokeWidthSlider.Value, TitleOpacitySlider.Value, TitleBaselineSlider.Value, TitleKerningSlider.Value);
			// fontName is set after construction because the TitlePresetItem constructor takes
			// only the font file path.
			newPreset.fontName = FontName;
			titlePresetList.Add(newPreset);

			// The preset name becomes the file's base name. NewPresetNameText strips invalid
			// characters as the user types, which keeps names from that box usable here.
			string newPresetFile = PresetsPath + "\\" + presetName + ".gpcftp";
            SerialTitlePresetItem serial = new SerialTitlePresetItem(newPreset);
			serial.SaveToFile (newPresetFile);
		}

        /// <summary>
        /// Deletes the preset file for whichever preset list the list box is currently bound to,
        /// then rebuilds that list. If nothing is selected, the name typed in NewPresetNameText is
        /// used instead, so typing a name and pressing delete removes that file.
        /// </summary>
        private void DeletePresetButton_Click(object sender, RoutedEventArgs e){

            String presetBaseName = "";
            if( PresetsListBox.ItemsSource == metadataPresetList ) {
                MetadataPresetItem presetItem = (MetadataPresetItem)PresetsListBox.SelectedItem;
                if ( presetItem != null ) {
                    presetBaseName = presetItem.presetName;
                }
                else {
                    presetBaseName = NewPresetNameText.Text;
                }
                // Metadata presets use the .gpcfsp extension. File.Delete does not throw when the
                // file is already absent, so deleting an unsaved name only rebuilds the list.
                String presetFile = PresetsPath + "\\" + presetBaseName + ".gpcfsp";
                File.Delete(presetFile);

                // updateInhibit is a counter rather than a flag, so nested raises stay balanced.
                // It is non-zero only while the preset is removed and the list is rebuilt.
                updateInhibit++;
                RemovePreset(presetBaseName);
                UpdateMetadataPresetsList();
                updateInhibit--;
            }
            else if (PresetsListBox.ItemsSource == titlePresetList) {
				TitlePresetItem presetItem = (TitlePresetItem)PresetsListBox.SelectedItem;
				if (presetItem != null) {
					presetBaseName = presetItem.presetName;
				}
				else {
					presetBaseName = NewPresetNameText.Text;
				}
				// Title presets use .gpcftp, so the same base name can exist once for each kind of
				// preset without clashing.
				String presetFile = PresetsPath + "\\" + presetBaseName + ".gpcftp";
				File.Delete(presetFile);

				updateInhibit++;
                UpdateTitlePresetsList();
				updateInhibit--;
			}

	        // The name box is cleared after either branch, and also when the list box is bound to
	        // neither list.
	        NewPresetNameText.Text = "";
        }

        #endregion presets And Presets UI methods


        #region vignette

        /// <summary>
        /// Serializes the given clip metadata into PresetsPath\presetName.gpcfsp. Unlike
        /// CreateNewTitlePreset, it adds nothing to an in-memory list; the metadata list is rebuilt
        /// elsewhere.
        /// </summary>
        private void CreateNewPresetFromMetadata(ClipMetadata metadata, string presetName)
        {
            string newPresetFile = PresetsPath + "\\" + presetName + ".gpcfsp";
            SerialMetadataPresetItem serial = new SerialMetadataPresetItem(metadata);
            serial.SaveToFile(newPresetFile);
        }

        /// <summary>
        /// Double-clicking the label resets the split value. Metadata is then updated from the
        /// reset value before the video is redrawn.
        /// </summary>
        private void SplitLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e){
            SplitReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Rewrites the box's text with invalid characters removed. Typing "My:Preset?" leaves
        /// "MyPreset". Assigning Text raises this handler again, but on that pass there is nothing
        /// left to remove.
        /// </summary>
        private void NewPresetNameText_TextChanged(object sender, TextChangedEventArgs e) {
            NewPresetNameText.Text = MakeFileAndPathSafe(NewPresetNameText.Text);
        }

        /// <summary>
        /// Removes every character that is invalid in a file name, then every character invalid in
        /// a path. Each character is deleted rather than replaced, so an input made only of invalid
        /// characters returns an empty string.
        /// </summary>
        private string MakeFileAndPathSafe(string input) {
            string output = input;

            char[] badFNChars = Path.GetInvalidFileNameChars();
            foreach (char charpoint in badFNChars) {
                output = output.Replace(charpoint.ToString(), "");
            }

            char[] badPathChars = Path.GetInvalidPathChars();
            foreach (char charpoint in badPathChars) {
                output = output.Replace(charpoint.ToString(), "");
            }

            return output;
        }

        #endregion

        #region framing sliders

        /// <summary>
        /// The three label double-click handlers each reset one vignette slider, push the change
        /// into the metadata, and refresh the video.
        /// </summary>
        private void VignetteRLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e){
            VignetteRReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        private void VignetteWLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e){

            VignetteWReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        private void VignetteLLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            VignetteLReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Steps the slider by a constant scaled to its range. A range under 10 scales by 1, under
        /// 100 by 10, and otherwise by 100; for a 0..50 slider each click moves
        /// FRAMING_INCREMENT_SMALL × 10, or FRAMING_INCREMENT_LARGE × 10 while either Shift key is
        /// held.
        /// </summary>
        private void VignetteRDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            double incrementMultiplier = (VignetteRSlider.Maximum - VignetteRSlider.Minimum);
            if (incrementMultiplier < 10.0)
            {
                incrementMultiplier = 1.0;
            }
            else if (incrementMultiplier < 100.0)
            {
                incrementMultiplier = 10.0;
            }
            else
            {
                incrementMultiplier = 100.0;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // Slider clamps Value to Minimum..Maximum, so a step past either end stops at the
                // limit. A changed value raises ValueChanged, which updates metadata and refreshes
                // the video.
                VignetteRSlider.Value -= (FRAMING_INCREMENT_LARGE * incrementMultiplier);
            }
            else
            {
                VignetteRSlider.Value -= (FRAMING_INCREMENT_SMALL * incrementMultiplier);
            }
            // DynamicControlsUpdate runs after the R slider's value changes. The W and L step
            // handlers rely on their ValueChanged handlers alone.
            DynamicControlsUpdate();
        }

        /// <summary>
        /// Same range-based step as the decrement handler, in the other direction; Shift selects
        /// the large increment.
        /// </summary>
        private void VignetteRIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            double incrementMultiplier = (VignetteRSlider.Maximum - VignetteRSlider.Minimum);
            if (incrementMultiplier < 10.0)
            {
                incrementMultiplier = 1.0;
            }
            else if (incrementMultiplier < 100.0)
            {
                incrementMultiplier = 10.0;
            }
            else
            {
                incrementMultiplier = 100.0;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                VignetteRSlider.Value += (FRAMING_INCREMENT_LARGE * incrementMultiplier);
            }
            else
            {
                VignetteRSlider.Value += (FRAMING_INCREMENT_SMALL * incrementMultiplier);
            }
            DynamicControlsUpdate();
        }

        /// <summary>
        /// Range-scaled step for the W slider. The video update comes from
        /// VignetteWSlider_ValueChanged, which fires when the value actually changes.
        /// </summary>
        private void VignetteWDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            double incrementMultiplier = (VignetteWSlider.Maximum - VignetteWSlider.Minimum);
            if (incrementMultiplier < 10.0)
            {
                incrementMultiplier = 1.0;
            }
            else if (incrementMultiplier < 100.0)
            {
                incrementMultiplier = 10.0;
            }
            else
            {
                incrementMultiplier = 100.0;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                VignetteWSlider.Value -= (FRAMING_INCREMENT_LARGE * incrementMultiplier);
            }
            else
            {
                VignetteWSlider.Value -= (FRAMING_INCREMENT_SMALL * incrementMultiplier);
            }
        }

        private void VignetteWIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            double incrementMultiplier = (VignetteWSlider.Maximum - VignetteWSlider.Minimum);
            if (incrementMultiplier < 10.0)
            {
                incrementMultiplier = 1.0;
            }
            else if (incrementMultiplier < 100.0)
            {
                incrementMultiplier = 10.0;
            }
            else
            {
                incrementMultiplier = 100.0;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                VignetteWSlider.Value += (FRAMING_INCREMENT_LARGE * incrementMultiplier);
            }
            else
            {
                VignetteWSlider.Value += (FRAMING_INCREMENT_SMALL * incrementMultiplier);
            }
        }

        /// <summary>
        /// Range-scaled step for the L slider, with the same thresholds of 10 and 100 as the R and
        /// W handlers.
        /// </summary>
        private void VignetteLDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            double incrementMultiplier = (VignetteLSlider.Maximum - VignetteLSlider.Minimum);
            if (incrementMultiplier < 10.0)
            {
                incrementMultiplier = 1.0;
            }
            else if (incrementMultiplier < 100.0)
            {
                incrementMultiplier = 10.0;
            }
            else
            {
                incrementMultiplier = 100.0;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                VignetteLSlider.Value -= (FRAMING_INCREMENT_LARGE * incrementMultiplier);
            }
            else
            {
                VignetteLSlider.Value -= (FRAMING_INCREMENT_SMALL * incrementMultiplier);
            }
        }
        
        private void VignetteLIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            double incrementMultiplier = (VignetteLSlider.Maximum - VignetteLSlider.Minimum);
            if (incrementMultiplier < 10.0)
            {
                incrementMultiplier = 1.0;
            }
            else if (incrementMultiplier < 100.0)
            {
                incrementMultiplier = 10.0;
            }
            else
            {
                incrementMultiplier = 100.0;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                VignetteLSlider.Value += (FRAMING_INCREMENT_LARGE * incrementMultiplier);
            }
            else
            {
                VignetteLSlider.Value += (FRAMING_INCREMENT_SMALL * incrementMultiplier);
            }
        }

        /// <summary>
        /// On release, the same update chain as a value change runs again: dynamic controls, then
        /// metadata, then the video refresh.
        /// </summary>
        private void VignetteRSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DynamicControlsUpdate();

            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Runs for every value change, including programmatic ones from the step buttons and
        /// resets, so each change triggers a metadata update and a redraw.
        /// </summary>
        private void VignetteRSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DynamicControlsUpdate();

            UpdateMetadata();
            RefreshVideo();
        }

        private void VignetteWSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void VignetteWSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void VignetteLSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void VignetteLSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        #endregion framing sliders


        #region color matrix

        /// <summary>
        /// A matrix selection change updates the metadata first so that UpdateEditUI(true) and the
        /// redraw both see the new matrix.
        /// </summary>
        private void MatrixCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateMetadata();
            UpdateEditUI(true);
            RefreshVideo();
        }

        private void MatrixPresetCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmSaveMatrixButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CommitSaveMatrix_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cm_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void lens_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Matrix text edits are committed when focus leaves, and also on Return or Tab in
        /// matrix_KeyUp; the TextChanged handlers themselves do nothing.
        /// </summary>
        private void CMLostFocus(object sender, RoutedEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        #endregion cameramatrix

        #region special ui events

        private void LaunchWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowLaunchWindow();
        }

        /// <summary>
        /// Closes the launch window on that window's own dispatcher and waits for it to finish. If
        /// Invoke throws, the exception is discarded and launchWindow keeps its reference, so a
        /// later call tries again.
        /// </summary>
        public void CloseLaunchWindow()
        {
            if (launchWindow != null)
            {
                try
                {
                    launchWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        launchWindow.Close();
                    }));
                    launchWindow = null;
                }
                catch (Exception)
                {
                }

            }
        }

        /// <summary>
        /// Return or Tab commits a matrix edit the same way losing focus does.
        /// </summary>
        private void matrix_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                UpdateMetadata();
                RefreshVideo();
            }
        }

        /// <summary>
        /// For Left, Right and either Shift key, raises a fresh KeyDown event on this window with a
        /// timestamp of 0. That event carries the same keyboard device, input source and key, so
        /// window-level KeyDown handlers receive these keys even while the presets scroller has
        /// focus.
        /// </summary>
        private void PresetsScroller_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Left == e.Key ||
                Key.LeftShift == e.Key ||
                Key.Right == e.Key ||
                Key.RightShift == e.Key)
            {
                KeyEventArgs DownEvent = new KeyEventArgs(e.KeyboardDevice, e.InputSource, 0, e.Key);
                DownEvent.RoutedEvent = KeyDownEvent;
                this.RaiseEvent(DownEvent);

                // Handled stays false, so the original preview event also continues routing to the
                // scroller.
                e.Handled = false;
            }
        }

        #endregion

        #region MediaFoldersChangedWatcher

        /// <summary>
        /// Thumbnail readiness is reported on some other thread. The handler hops to the UI thread
        /// with a synchronous Invoke, so the raising thread waits until UpdatePresetsListboxAsync
        /// returns.
        /// </summary>
        private void PresetsUpdater_ThumbnailsReady(object sender, EventArgs e)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                (Action)(() =>
                {
                    UpdatePresetsListboxAsync();
                }));
        }

        #endregion MediaFoldersChangedWatcher
        #endregion titlegen
        #region delegates_threads

        #region playerdelegates
        
        /// <summary>
        /// The frame index argument is ignored. This only wakes PlayListFrameIndexUpdateThreadProc,
        /// which reads the playhead itself. Because the event is an AutoResetEvent, several Set
        /// calls before the thread wakes cause a single wake-up.
        /// </summary>
        public void UpdatePlayListFrameIndexDuringPlayback(uint fi)
        {
            if (playListFrameIndexUpdateThreadAutoResetEvent != null)
            {
                playListFrameIndexUpdateThreadAutoResetEvent.Set();
            }
        }


        /// <summary>
        /// Loop for the playlist frame index thread. Each wake-up reads the playlist playhead into
        /// playListFrameIndex, updates the timecode, refreshes the edit UI on the dispatcher, and
        /// rebuilds the metadata presets list only when the player is stopped.
        /// </summary>
        private unsafe void PlayListFrameIndexUpdateThreadProc()
        {
            while (playListFrameIndexUpdateThreadRunning)
            {
                playListFrameIndexUpdateThreadAutoResetEvent.WaitOne();

                // The running flag is checked again after waking, so a shutdown that clears the
                // flag and then sets the event ends the thread without touching the player.
                if (playListFrameIndexUpdateThreadRunning == false)
                {
                    return;
                }

                if (playListAssetEditing != null && playList != null)
                {
                    uint assetIndex = 0;
                    uint newIndex = 0;
                    // The pointer calls are why the method is unsafe; each call writes the index
                    // into the local variable.
                    playListAssetEditing.GetFrameIndexPlayHeadLocation(&assetIndex);

                    playList.GetFrameIndexPlayHeadLocation(&newIndex);
                    playListFrameIndex = newIndex;
                }

                UpdateTimecode();

                // Invoke blocks this worker until UpdateEditUI finishes on the UI thread, so the
                // next wake-up cannot overlap a UI update still in progress.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            UpdateEditUI(true);
                        }));
                }
                else
                {
                    UpdateEditUI(true);
                }

                int playSpeed = 0;
                this.mediaPlayer.GetPlaySpeed(&playSpeed);
                // Play speed 0 means stopped or paused. The presets list is rebuilt only then, not
                // on every frame during playback.
                if (playSpeed == 0)
                {
                    if (!Dispatcher.CheckAccess())
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                UpdateMetadataPresetsList();
                            }));
                    }
                    else
                    {
                        UpdateMetadataPresetsList();
                    }
                }
            }
        }

        /// <summary>
        /// In Source or SourceBin mode, stores the reported frame as clipFrameIndex. The worker is
        /// woken only while playlistUIControlMouseMove is false, so frames reported while the
        /// playlist control is being dragged do not trigger updates;
        /// PlayListSelectionChangeThreadProc clears that flag once it has handled the drag.
        /// </summary>
        public void UpdateClipFrameIndexDuringPlayback(uint fi)
        {
            if (MonitorState.Source == monitorState || MonitorState.SourceBin == monitorState)
            {
                clipFrameIndex = fi;
            }
            if (this.clipFrameIndexUpdateThreadAutoResetEvent != null)
            {
                if (!this.playlistUIControlMouseMove)
                {
                    this.clipFrameIndexUpdateThreadAutoResetEvent.Set();
                }
            }
        }

        /// <summary>
        /// Loop for the clip frame index thread. It uses clipFrameIndex as already set by
        /// UpdateClipFrameIndexDuringPlayback, then updates the timecode and UI. It rebuilds the
        /// presets list only when play speed is 0, as the playlist loop does.
        /// </summary>
        private unsafe void ClipFrameIndexUpdateThreadProc()
        {
            while (this.clipFrameIndexUpdateThreadRunning)
            {
                this.clipFrameIndexUpdateThreadAutoResetEvent.WaitOne();

                if (!this.clipFrameIndexUpdateThreadRunning)
                {
                    return;
                }

                UpdateTimecode();

                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            UpdateEditUI(true);
                        }));
                }
                else
                {
                    UpdateEditUI(true);
                }

                int playSpeed = 0;

                this.mediaPlayer.GetPlaySpeed(&playSpeed);
                if (playSpeed == 0)
                {
                    if (!Dispatcher.CheckAccess())
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                UpdateMetadataPresetsList();
                            }));
                    }
                    else
                    {
                        UpdateMetadataPresetsList();
                    }
                }
            }
        }


        /// <summary>
        /// Loop that redraws the current frame on demand. A cleared running flag breaks the loop,
        /// and a null mediaPlayer ends the thread. Unlike the other loops, it calls
        /// UpdateMetadataPresetsList directly on this worker thread, not through the dispatcher.
        /// </summary>
        private void ClipFrameRefreshThreadProc()
        {
            while (this.clipFrameRefreshThreadRunning)
            {
                this.clipFrameRefreshThreadAutoResetEvent.WaitOne();

                if (!this.clipFrameRefreshThreadRunning)
                {
                    break;
                }
                if (this.mediaPlayer == null)
                {
                    return;
                }

                UpdateTimecode();

                this.mediaPlayer.RefreshVideo();

                this.UpdateMetadataPresetsList();
            }
        }
        
        /// <summary>
        /// Each signal of refreshVideoThreadAutoResetEvent runs one mediaPlayerRefreshVideo call on
        /// this thread. The running flag is only tested before each wait, not after waking.
        /// </summary>
        private void RefreshVideoThreadProc()
        {
            while (this.refreshVideoThreadRunning)
            {
                this.refreshVideoThreadAutoResetEvent.WaitOne();

                mediaPlayerRefreshVideo();
            }
        }

        /// <summary>
        /// Handles the end of a playlist control drag. It releases mouse capture, maps the asset
        /// playhead back to a source frame, reads the playlist playhead, then clears the drag flag
        /// and rebuilds presets for the clip's file at that frame.
        /// </summary>
        private unsafe void PlayListSelectionChangeThreadProc()
        {
            while (this.playListSelectionChangeThreadRunning)
            {
                this.playListSelectionChangeAutoResetEvent.WaitOne();

                if (this.playListSelectionChangeThreadRunning == false)
                {
                    return;
                }
                // Mouse capture on the border element is released on the UI thread.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        this.PlaylistUIControlBorder.ReleaseMouseCapture();
                    }));

                // Only a wake-up that follows a drag does any work. Otherwise the event only
                // releases mouse capture.
                if (this.playlistUIControlMouseMove == true)
                {
                    CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged visualVideoAssetEditing = this.playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;

                    if (this.playListAssetEditing != null)
                    {
                        uint assetIndex = 0;
                        uint newIndex = 0;
                        if (visualVideoAssetEditing != null)
                        {
                            this.playListAssetEditing.GetFrameIndexPlayHeadLocation(&assetIndex);

                            uint newClipIndex = 0;
                            // The asset's playback frame index is converted into a frame index of
                            // the source file. That source index is what clipFrameIndex and the
                            // presets lookup use, rather than the playhead position inside the
                            // asset.
                            visualVideoAssetEditing.MapPlaybackFrameIndexToSourceFrameIndex(assetIndex, &newClipIndex);
                            this.clipFrameIndex = newClipIndex;
                        }

                        if (this.playList != null)
                        {
                            this.playList.GetFrameIndexPlayHeadLocation(&newIndex);
                            this.playListFrameIndex = newIndex;
                        }
                        
                        UpdateTimecode();
                    }
                    // Clearing the flag re-enables the wake-ups that
                    // UpdateClipFrameIndexDuringPlayback suppresses during a drag.
                    this.playlistUIControlMouseMove = false;
                    if (visualVideoAssetEditing != null)
                    {
                        string fileName = null;
                        visualVideoAssetEditing.GetFileName(ref fileName);

                        UpdatePresetsList(fileName, this.clipFrameIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the player stops by itself. With looping on, a new STA thread restarts
        /// playback and the method returns before the playlist control is redrawn. Otherwise it
        /// marks playback stopped, flips the play/pause button on the UI thread and redraws the
        /// current frame.
        /// </summary>
        public void MediaPlayerPlaybackStoppedInternally()
        {
            if (looping)
            {
                Thread loopThread = new Thread(LoopMediaPlayer);
                loopThread.Name = "Loop Media Player Thread";
                loopThread.SetApartmentState(ApartmentState.STA);
                loopThread.Start();
                return;
            }
            else if (mediaPlayer != null)
            {
                Playing = false;

                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            TogglePlayPauseButtonState();
                        }));
                }
                else
                {
                    TogglePlayPauseButtonState();
                }

                mediaPlayer.RefreshVideo();
            }

            if (playListUIControl != null)
            {
                playListUIControl.Visualize();
            }
        }

        /// <summary>
        /// Restarts playback at the end it is moving away from. A forward speed jumps to position
        /// 0.0, and a reverse speed such as -2 jumps to 1.0 and keeps -2. A reported speed of 0 is
        /// treated as 1. The lock keeps two loop threads from interleaving the seek and the speed
        /// change.
        /// </summary>
        private unsafe void LoopMediaPlayer()
        {
            if (this.mediaPlayer == null)
                return;
            lock (LoopMediaPlayerLock)
            {
                int playSpeed = 1;
                mediaPlayer.GetPlaySpeed(&playSpeed);
                if (playSpeed == 0)
                    playSpeed = 1;

                if (playSpeed > 0)
                    mediaPlayer.SetNormalizedPlayHeadLocation(0.0);
                else
                    mediaPlayer.SetNormalizedPlayHeadLocation(1.0);

                mediaPlayer.SetPlaySpeed(playSpeed);
            }
        }
        #endregion playerdelegates

        #region filenamequerydelegate

        /// <summary>
        /// Resolves a media path referenced by a template. Directories already mapped are reused;
        /// otherwise the path is placed under the current template's Media folder and that mapping
        /// is recorded. If the file is missing, the .mov/.avi twin is tried, and null is returned
        /// if neither exists.
        /// </summary>
        public void TemplateFileNameQuery(String fileName, ref String newFileName)
        {
            String fileDirectory = null;
            bool validFileName = false;

            try
            {
                fileDirectory = System.IO.Path.GetDirectoryName(fileName);

                validFileName = true;
            }
            catch
            {
                validFileName = false;
            }

            // fileNameQueryMappedDirectories is looked up by the original directory, so every file
            // from one directory resolves to the same mapped target.
            if ((validFileName) && (fileNameQueryMappedDirectories.Contains(fileDirectory)))
            {
                string fileNameOnly = System.IO.Path.GetFileName(fileName);

                newFileName = fileNameQueryMappedDirectories[fileDirectory] as String;
                newFileName = System.IO.Path.Combine(newFileName, fileNameOnly);
            }
            else
            {
                // For "clips\a.mov" and template directory T, the result is T\Media\clips\a.mov,
                // and "clips" is mapped to T\Media\clips. Path.Combine returns its second argument
                // when that argument is rooted, so an absolute fileName is used unchanged.
                string mediaDirectory = System.IO.Path.Combine(currentTemplateDirectory, "Media");
                newFileName = System.IO.Path.Combine(mediaDirectory, fileName);

                String dirName = System.IO.Path.GetDirectoryName(newFileName);
                fileNameQueryMappedDirectories.Add(fileDirectory, dirName);
            }

            // The swap tests the extension of the original fileName and changes only the extension
            // of the candidate, so "a.mov" becomes "...\a.avi" and the reverse.
            if (System.IO.File.Exists(newFileName) == false)
            {
                if (System.IO.Path.GetExtension(fileName).Equals(".mov", StringComparison.OrdinalIgnoreCase) == true)
                {
                    newFileName = System.IO.Path.ChangeExtension(newFileName, ".avi");
                }
                else if (System.IO.Path.GetExtension(fileName).Equals(".avi", StringComparison.OrdinalIgnoreCase) == true)
                {
                    newFileName = System.IO.Path.ChangeExtension(newFileName, ".mov");
                }
            }

            if (System.IO.File.Exists(newFileName) == false)
            {
                newFileName = null;
            }
        }

        /// <summary>
        /// Relinks a moved media path. It tries a directory already mapped, then a template path
        /// under AppData\Roaming mapped to the current user's ApplicationData\JalteTor\Templates,
        /// and finally FindMissingFile. A mapping is recorded only when the rewritten file exists.
        /// </summary>
        public void FileNameQuery(String fileName, ref String newFileName)
        {
            String fileDirectory = null;
            bool validFileName = false;
            
            try
            {
                fileDirectory = System.IO.Path.GetDirectoryName(fileName);

                validFileName = true;
            }
            catch
            {
                validFileName = false;
            }

            // A directory mapped by an earlier call wins over every other rule, so each file after
            // the first from that directory skips the search.
            if ((validFileName) && (fileNameQueryMappedDirectories.Contains(fileDirectory)))
            {
                string fileNameOnly = System.IO.Path.GetFileName(fileName);
                
                newFileName = fileNameQueryMappedDirectories[fileDirectory] as String;
                newFileName = System.IO.Path.Combine(newFileName, fileNameOnly);
            }
            else if ( (validFileName) && (fileDirectory.ToUpper().Contains("\\AppData\\Roaming\\JalteTor\\Templates".ToUpper())) )
            {
                // For a directory ending in Templates\Set\Media, the parent is ...\Templates\Set
                // and its parent is ...\Templates. That prefix is replaced by the templates folder
                // in the current user's roaming application data.
                DirectoryInfo dirInfoCurrentPath = System.IO.Directory.GetParent(fileDirectory);
                string PotentialAppDataRoamingPath = dirInfoCurrentPath.Parent.FullName;
                string PotentialProgramDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"JalteTor\Templates");
                string potentialFileName = fileName.Replace(PotentialAppDataRoamingPath, PotentialProgramDataPath);
                if(System.IO.File.Exists(potentialFileName))
                {
                    string directoryPath = fileDirectory.Replace(PotentialAppDataRoamingPath, PotentialProgramDataPath);
                    fileNameQueryMappedDirectories.Add(fileDirectory, directoryPath);
                    newFileName = potentialFileName;
                }
            }

            // newFileName may still hold the caller's incoming value if no branch assigned it.
            // File.Exists returns false for null or empty paths, so any unresolved case falls
            // through to FindMissingFile with the current mappings.
            if (System.IO.File.Exists(newFileName) == false)
            {
                bool ignored = false;
                newFileName = FindMissingFile(fileName, fileNameQueryMappedDirectories, null, ref ignored);
            }
        }

        #endregion fildnamequerydelegate

        #region font_path_query_delegate

        /// <summary>
        /// Maps a stored font path to a font installed on this system. It takes the text after the
        /// last '/' and before the first '.', so "/C:/Windows/Fonts/arial.ttf" yields "arial". It
        /// builds a FontFamily from that name and reports the first typeface's font file. The
        /// OS-specific token is always returned empty.
        /// </summary>
        private void FontPropertiesQuery(String fontPath, String OSSpecificFontToken, ref String newFontPath, ref String newOSSpecificFontToken)
        {
            newFontPath = fontPath;
            newOSSpecificFontToken = "";

            string[] slashArray = fontPath.Split(new char[] { '/' });
            string fontName = "";

            if (slashArray.Length > 0)
            {
                fontName = slashArray[slashArray.Length - 1];
                slashArray = fontName.Split(new char[] { '.' });
                if (slashArray.Length > 0)
                {
                    fontName = slashArray[0];
                }
            }
            else
            {
                fontName = "Arial Black";
            }

            // If no glyph typeface is obtained, newFontPath keeps the incoming fontPath set at the
            // top of the method.
            if (fontName.Length > 0)
            {
                FontFamily fontFamily = new FontFamily(fontName);
                ICollection<Typeface> typefaces = fontFamily.GetTypefaces();
                Typeface typeface = typefaces.First();
                GlyphTypeface glyphTypeface = null;
                if (typeface.TryGetGlyphTypeface(out glyphTypeface))
                {
                    newFontPath = glyphTypeface.FontUri.AbsolutePath;
                }
            }
		}

        #endregion font_path_query_delegate

        #endregion delegates_threads

        #region source_temporal_control

        /// <summary>
        /// Wires the source temporal control to the player and playlist control and registers its
        /// callbacks. It then forces the initial Program state and subscribes to the control's
        /// mouse events.
        /// </summary>
        private void sourceTemporalControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.sourceTemporalControl.SetupVisualDimensions(10, 11, 9, 5);

            this.sourceTemporalControl.MediaPlayer = mediaPlayer;
            this.sourceTemporalControl.PlayListUIControl = playListUIControl;

            this.sourceTemporalControl.UpdateMonitorStateHandler = this.UpdateMonitorState;

            this.sourceTemporalControl.SourcePropertiesUpdatedHandler = this.SourceTemporalControlSourcePropertiesUpdatedHandler;
            
            // default monitor state is program
            if (playListAssetEditing != null)
            {
                sourceTemporalControl.PlayListAssetEditing = playListAssetEditing;

                // monitorState is set to Source first because UpdateMonitorState returns early
                // when asked for the state it is already in. Without this, the request for Program
                // would do nothing and the program playlist would never be loaded.
                monitorState = MonitorState.Source;

                UpdateMonitorState(MonitorState.Program);

                SourceTemporalControlSourcePropertiesUpdatedHandler();
            }

            this.sourceTemporalControl.SourceTemporalControlMouseUp += new SourceTemporalControl.SourceTemporalControlMouseUpHandler(this.SourceTemporalControl_MouseUp);
            this.sourceTemporalControl.SourceTemporalControlMouseDown += new SourceTemporalControl.SourceTemporalControlMouseDownHandler(this.SourceTemporalControl_MouseDown);
            this.sourceTemporalControl.SourceTemporalControlMouseMove += new SourceTemporalControl.SourceTemporalControlMouseMoveHandler(this.SourceTemporalControl_MouseMove);
        }
        
        /// <summary>
        /// Switches what the monitor shows. A null player, temporal control or playlist control
        /// makes it return without change. Program and Source requests for the current state are
        /// ignored, and Source or SourceBin requires an asset-editing playlist.
        /// </summary>
        private void UpdateMonitorState(MonitorState state)
        {
            if (mediaPlayer == null)
            {
                return;
            }
            if (sourceTemporalControl == null)
            {
                return;
            }
            if (playListUIControl == null)
            {
                return;
            }

            switch (state)
            {
                case MonitorState.Program:
                    if (state == monitorState)
                    {
                        return;
                    }
                    break;
                case MonitorState.Source:
                    if (state == monitorState)
                    {
                        return;
                    }
                    if (playListAssetEditing == null)
                    {
                        return;
                    }
                    // Asking for Source while in SourceBin keeps SourceBin. A SourceBin request is
                    // processed even when already in SourceBin, which reruns the full setup.
                    if (monitorState == MonitorState.SourceBin)
                    {
                        state = MonitorState.SourceBin;
                    }
                    break;
                case MonitorState.SourceBin:
                    if (playListAssetEditing == null)
                    {
                        return;
                    }
                    break;
            }

            //stop playback
            mediaPlayer.SetPlaySpeed(0);

            //setup the recently set monitor state
            sourceTemporalControl.SetupMonitorState(state);
            sourceTemporalControl.VisualizeCurrentState();
            // The playlist control takes the monitor state as its integer value, so the enum's
            // numeric values are shared with that control.
            playListUIControl.SetMonitorState((int) state);
            playListUIControl.Visualize();
            setAspectControl();
            
            switch (state)
            {
                case MonitorState.Program:
                    {
                        // Program mode plays the full playlist. When title caching is on, the
                        // titles are cleared and prepared again after the playlist change, and
                        // before the redraw and duration update.
                        this.mediaPlayer.SetPlayList(this.playList);
                        if (this.useTitleCaching == true)
                        {
                            this.mediaPlayer.ClearTitles();
                            this.mediaPlayer.PrepareTitles();
                        }
                        this.mediaPlayer.RefreshVideo();
                        playListUIControl.Visualize();
                        setAspectControl();

                        UpdateTotalDuration();
                    }
                    break;
                case MonitorState.Source:
                case MonitorState.SourceBin:
                    {
                        // Both source modes play the asset-editing playlist and repeat the same
                        // title caching, redraw and duration steps as Program mode.
                        this.mediaPlayer.SetPlayList(this.playListAssetEditing);
                        if (this.useTitleCaching == true)
                        {
                            this.mediaPlayer.ClearTitles();
                            this.mediaPlayer.PrepareTitles();
                        }
                        this.mediaPlayer.RefreshVideo();
                        playListUIControl.Visualize();
                        setAspectControl();
                        this.UpdateTotalDuration();
                    }
                    break;
            }
            // monitorState changes only after the switch is complete. Every early return above
            // leaves the previous state in place.
            monitorState = state;
        }
        #endregion source_temporal_control
    }
}
