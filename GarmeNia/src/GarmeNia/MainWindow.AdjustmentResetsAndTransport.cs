/*
 * Resets, steps and moves the picture adjustments and the media playhead of the main window. Each
 * *Reset method writes a default or channel-dependent value into one slider, mostly with
 * updateInhibit raised. Label double-click handlers follow a reset with UpdateMetadata(true) and
 * RefreshVideo, and ResetAll chains the resets before a single UpdateMetadata call and an optional
 * undo push. Increment and decrement buttons move a slider by a small step, or by a large one
 * while either Shift key is down. Transport methods branch on currentState: in import they move
 * MediaSlider and importPlayer, and in edit they move the playhead of playList (Program monitor)
 * or playListAssetEditing, then refresh the player, the playlist view and the clip-frame thread in
 * a fixed order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms;
using VelsaDex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarmeNia
{
    public partial class MainWindow
    {
        // Alignment
        private void VerticalReset()
        {
            // Restores vertical convergence. When channel is above 0 it takes element 0 of
            // currentMetadata.vertical, for channel 0 or below it takes defaultVertical, and with
            // no metadata it sets 0. updateInhibit is incremented and decremented rather than set,
            // so a call made while another caller has it raised leaves it raised.
            updateInhibit++;
            if (currentMetadata != null)
            {
                if (channel > 0)
                {
                    VerticalConvergenceSlider.Value = currentMetadata.vertical[0];
                }
                else
                {
                    VerticalConvergenceSlider.Value = currentMetadata.defaultVertical;
                }
            }
            else { VerticalConvergenceSlider.Value = 0; }
            updateInhibit--;
        }

        private void VerticalLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The reset only sets the slider. This handler then calls UpdateMetadata with true and
            // redraws with RefreshVideo, the same three steps every label double-click handler in
            // this file uses.
            VerticalReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        private void VerticalDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            // Either Shift key selects ALIGN_INCREMENT_LARGE. WPF coerces Slider.Value into
            // Minimum..Maximum, so repeated presses stop at the slider's end. Unlike the
            // horizontal buttons, these handlers neither raise updateInhibit nor call
            // UpdateMetadata or RefreshVideo.
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                VerticalConvergenceSlider.Value -= ALIGN_INCREMENT_LARGE;
                return;
            }
            VerticalConvergenceSlider.Value -= ALIGN_INCREMENT_SMALL;

        }

        private void VerticalIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the decrement handler with the sign reversed.
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                VerticalConvergenceSlider.Value += ALIGN_INCREMENT_LARGE;
                return;
            }
            VerticalConvergenceSlider.Value += ALIGN_INCREMENT_SMALL;
        }

        // Horizontal alignment controls
        private void HorizontalReset()
        {
            // Same rules as VerticalReset, reading currentMetadata.horizontal[0] or
            // defaultHorizontal, or 0 with no metadata.
            updateInhibit++;
            if (currentMetadata != null)
            {
                if (channel > 0)
                {
                    HorizontalConvergenceSlider.Value = currentMetadata.horizontal[0];
                }
                else
                {
                    HorizontalConvergenceSlider.Value = currentMetadata.defaultHorizontal;
                }
            }
            else { HorizontalConvergenceSlider.Value = 0; }
            updateInhibit--;
        }

        private void HorizontalLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            HorizontalReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        private void HorizontalDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            // The slider changes while updateInhibit is raised. After lowering it, this handler
            // calls UpdateMetadata and RefreshVideo once itself.
            updateInhibit++;

            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                HorizontalConvergenceSlider.Value -= ALIGN_INCREMENT_LARGE;
            }
            else
            {
                HorizontalConvergenceSlider.Value -= ALIGN_INCREMENT_SMALL;
            }
            updateInhibit--;
            UpdateMetadata();
            RefreshVideo();
        }

        private void HorizontalIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same as the decrement handler with the sign reversed, including the explicit
            // UpdateMetadata and RefreshVideo after the change.
            updateInhibit++;
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                HorizontalConvergenceSlider.Value += ALIGN_INCREMENT_LARGE;
            }
            else
            {
                HorizontalConvergenceSlider.Value += ALIGN_INCREMENT_SMALL;
            }
            updateInhibit--;
            UpdateMetadata();
            RefreshVideo();
        }

        // Framing
        private void FrameOffsetXReset()
        {
            // X, Y, R and F offsets reset to 0, H, D and Z reset to 1, and DCenter resets to 0.5.
            // None of these resets call UpdateMetadata or RefreshVideo; that is left to the
            // caller.
            updateInhibit++;
            FrameOffsetXSlider.Value = 0;
            updateInhibit--;
        }

        private void FrameOffsetYReset()
        {
            updateInhibit++;
            FrameOffsetYSlider.Value = 0;
            updateInhibit--;
        }

        private void FrameOffsetRReset()
        {
            updateInhibit++;
            FrameOffsetRSlider.Value = 0;
            updateInhibit--;
        }

        private void FrameOffsetFReset()
        {
            updateInhibit++;
            FrameOffsetFSlider.Value = 0;
            updateInhibit--;
        }

        private void FrameOffsetHReset()
        {
            updateInhibit++;
            FrameOffsetHSlider.Value = 1;
            updateInhibit--;
        }

        private void DynamicControlsUpdate()
        {
            // If either D detail stack is null the method returns before reaching the vignette
            // part as well, so neither group's visibility changes.
            if (FrameOffsetDCenterStack == null || FrameOffsetDWidthStack == null)
            { return; }
            // The D detail rows are shown only when the D slider is off its reset value of 1 and
            // the D stack itself is not collapsed. For example, a value of 0.8 with
            // FrameOffsetDStack visible shows them, and 1 hides them.
            if (FrameOffsetDSlider.Value == 1 || this.FrameOffsetDStack.Visibility == System.Windows.Visibility.Collapsed)
            {
                FrameOffsetDCenterStack.Visibility = Visibility.Collapsed;
                FrameOffsetDWidthStack.Visibility = Visibility.Collapsed;
            }
            else
            {
                FrameOffsetDCenterStack.Visibility = Visibility.Visible;
                FrameOffsetDWidthStack.Visibility = Visibility.Visible;
            }

            // VignetteRadiusStack is only tested for null; its own visibility is never changed
            // here.
            if (VignetteRadiusStack == null || VignetteWidthStack == null || VignetteLevelStack == null)
            { return; }
            // A vignette radius of 0, the value VignetteRReset writes, hides the width and level
            // rows.
            if (VignetteRSlider.Value == 0)
            {
                VignetteWidthStack.Visibility = Visibility.Collapsed;
                VignetteLevelStack.Visibility = Visibility.Collapsed;
            }
            else
            {
                VignetteWidthStack.Visibility = Visibility.Visible;
                VignetteLevelStack.Visibility = Visibility.Visible;
            }
        }

        private void VignetteRReset()
        {
            // Calls DynamicControlsUpdate so the width and level rows collapse as soon as the
            // radius returns to 0.
            updateInhibit++;
            VignetteRSlider.Value = 0;
            DynamicControlsUpdate();
            updateInhibit--;
        }

        private void VignetteWReset()
        {

            updateInhibit++;
            // Width resets to 0.3, not 0.
            VignetteWSlider.Value = 0.3;
            DynamicControlsUpdate();
            updateInhibit--;
        }

        private void VignetteLReset()
        {

            updateInhibit++;
            VignetteLSlider.Value = 0;
            updateInhibit--;
        }

        private void FrameOffsetDReset()
        {

            // D resets to 1, the value at which DynamicControlsUpdate hides the center and width
            // rows. This reset does not call DynamicControlsUpdate itself.
            updateInhibit++;
            FrameOffsetDSlider.Value = 1;
            updateInhibit--;
        }

        private void FrameOffsetZReset()
        {
            updateInhibit++;
            // Z resets to 1 while updateInhibit is raised. ResetAll calls this before the other
            // frame offsets.
            FrameOffsetZSlider.Value = 1;
            updateInhibit--;
        }

        private void FrameOffsetDCenterReset()
        {
            updateInhibit++;
            FrameOffsetDCenterSlider.Value = 0.5;
            updateInhibit--;
        }

        private void FrameOffsetDWidthReset()
        {
            updateInhibit++;
            FrameOffsetDWidthSlider.Value = 0;
            updateInhibit--;
        }

        // Color Balance

        private void KelvinReset()
        {
            // Without metadata nothing changes. When channel is above 0 the slider takes
            // kelvin[0]; otherwise kelvinDefault is indexed by channel itself. Unlike most resets
            // here, this one and TintReset set the slider without raising updateInhibit.
            if (currentMetadata == null) return;
            if (channel > 0)
            {
                KelvinSlider.Value = currentMetadata.kelvin[0];
            }
            else
            {
                KelvinSlider.Value = currentMetadata.kelvinDefault[channel];
            }
        }

        private void TintReset()
        {
            if (currentMetadata == null) return;
            // tintDefault is indexed by channel for every channel, with no separate case for
            // channel above 0.
            TintSlider.Value = currentMetadata.tintDefault[channel];
        }

        //Flip Image

        private void FrameOffsetZLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameOffsetZReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        private void FrameFlipReset()
        {
            // Unchecks both flip boxes and applies the change at once with UpdateMetadata and
            // RefreshVideo. FlipImageLabel's handler therefore runs each of those twice.
            HorizontalFlipCheckBox.IsChecked = false;
            VerticalFlipCheckBox.IsChecked = false;
            UpdateMetadata();
            RefreshVideo();
        }

        private void LensStyleReset()
        {
            // Selects the first lens style entry and applies it immediately.
            LensStyleCombo.SelectedIndex = 0;
            UpdateMetadata();
            RefreshVideo();
        }

        private void FlipImageLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameFlipReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        private void FrameOffsetZSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Releasing the mouse on the zoom slider reapplies metadata and redraws. ValueChanged
            // below does the same on every value change, including drags and the increment
            // buttons, without checking updateInhibit in this handler.
            UpdateMetadata();
            RefreshVideo();
        }

        private void FrameOffsetZSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void FrameOffsetZDecrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Step size scales with the slider's span, bucketed to 1, 10 or 100: a span of 2.5
            // gives 1, 40 gives 10 and 250 gives 100. A plain click moves by
            // FRAMING_INCREMENT_SMALL × 10 × bucket and a Shift click by FRAMING_INCREMENT_LARGE ×
            // 20 × bucket, so with a span of 40 a plain click moves by FRAMING_INCREMENT_SMALL ×
            // 100.
            double framingRange = FrameOffsetZSlider.Maximum - FrameOffsetZSlider.Minimum;
            if (framingRange < 10) framingRange = 1;
            else if (framingRange < 100) framingRange = 10.0;
            else framingRange = 100.0;
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetZSlider.Value -= FRAMING_INCREMENT_LARGE * 20.0 * framingRange; return;
            }
            FrameOffsetZSlider.Value -= FRAMING_INCREMENT_SMALL * 10.0 * framingRange;
        }

        private void FrameOffsetZIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same bucketing and multipliers as the decrement handler. The resulting ValueChanged
            // event applies the change.
            double framingRange = FrameOffsetZSlider.Maximum - FrameOffsetZSlider.Minimum;
            if (framingRange < 10) framingRange = 1;
            else if (framingRange < 100) framingRange = 10.0;
            else framingRange = 100.0;
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetZSlider.Value += FRAMING_INCREMENT_LARGE * 20.0 * framingRange; return;
            }
            FrameOffsetZSlider.Value += FRAMING_INCREMENT_SMALL * 10.0 * framingRange;
        }

        private void ExposureReset()
        {
            // With no metadata this returns without touching the slider, whereas VerticalReset
            // sets 0. When channel is above 0 the slider takes exposure[0]; otherwise exposure
            // resets to 1.
            if (currentMetadata == null) return;
            updateInhibit++;
            if (channel > 0)
            {
                ExposureSlider.Value = currentMetadata.exposure[0];
            }
            else
            {
                ExposureSlider.Value = 1;
            }
            updateInhibit--;
        }

        private void ExposureLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ExposureReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        private void ExposureDecrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Uses COLOR_INCREMENT_LARGE with Shift and COLOR_INCREMENT_SMALL otherwise. Like the
            // vertical buttons, it changes only the slider; the contrast and saturation buttons
            // below work the same way.
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                ExposureSlider.Value -= COLOR_INCREMENT_LARGE;
                return;
            }
            ExposureSlider.Value -= COLOR_INCREMENT_SMALL;
        }

        private void ExposureIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                ExposureSlider.Value += COLOR_INCREMENT_LARGE;
                return;
            }
            ExposureSlider.Value += COLOR_INCREMENT_SMALL;
        }

        private void ContrastReset()
        {
            // Same pattern as ExposureReset, taking contrast[0] when channel is above 0 and 1
            // otherwise.
            if (currentMetadata == null) return;
            updateInhibit++;
            if (channel > 0)
            {
                ContrastSlider.Value = currentMetadata.contrast[0];
            }
            else
            {
                ContrastSlider.Value = 1;
            }
            updateInhibit--;
        }

        private void ContrastLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ContrastReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        private void ContrastDecrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                ContrastSlider.Value -= COLOR_INCREMENT_LARGE;
                return;
            }
            ContrastSlider.Value -= COLOR_INCREMENT_SMALL;
        }

        private void ContrastIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                ContrastSlider.Value += COLOR_INCREMENT_LARGE;
                return;
            }
            ContrastSlider.Value += COLOR_INCREMENT_SMALL;
        }

        private void SaturationReset()
        {
            // Same pattern as ExposureReset, taking saturation[0] when channel is above 0 and 1
            // otherwise.
            if (currentMetadata == null) return;
            updateInhibit++;
            if (channel > 0)
            {
                SaturationSlider.Value = currentMetadata.saturation[0];
            }
            else
            {
                SaturationSlider.Value = 1;
            }
            updateInhibit--;
        }

        private void SaturationLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SaturationReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        private void SaturationDecrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                SaturationSlider.Value -= COLOR_INCREMENT_LARGE;
                return;
            }
            SaturationSlider.Value -= COLOR_INCREMENT_SMALL;
        }

        private void SaturationIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift))
            {
                SaturationSlider.Value += COLOR_INCREMENT_LARGE;
                return;
            }
            SaturationSlider.Value += COLOR_INCREMENT_SMALL;
        }

        private void VolumeDownButton_Click(object sender, RoutedEventArgs e)
        {
            // Volume moves by the slider's own LargeChange, with no Shift variant. WPF clamps the
            // result to the slider's range.
            VolumeSlider.Value -= VolumeSlider.LargeChange;
        }

        private void VolumeUpButton_Click(object sender, RoutedEventArgs e)
        {
            VolumeSlider.Value += VolumeSlider.LargeChange;
        }


        // Media Transport Controls
        private void MediaRewind_Click(object sender, RoutedEventArgs e)
        {
            Rewind();
        }

        private void MediaFastFwd_Click(object sender, RoutedEventArgs e)
        {
            FastForward();
        }

        private void MediaForward_Click(object sender, RoutedEventArgs e)
        {
            StepForward();
        }

        private void MediaBack_Click(object sender, RoutedEventArgs e)
        {
            StepBack();
        }

        private void Rewind()
        {
            // Rewind does nothing while importing or exporting. When stopped it starts play and
            // still calls DecreaseSpeedRatio, so one press both starts play and lowers the speed.
            if (currentState == WorkflowState.S_IMPORT || currentState == WorkflowState.S_EXPORT)
            {
                return;
            }
            if (!Playing)
            {
                StartPlay();
            }

            DecreaseSpeedRatio();
        }

        private void FastForward()
        {
            // Unlike Rewind, a press while stopped only starts play. IncreaseSpeedRatio runs only
            // when play is already running.
            if (currentState == WorkflowState.S_IMPORT || currentState == WorkflowState.S_EXPORT)
            {
                return;
            }
            if (!Playing)
            {
                StartPlay();
                return;
            }
            IncreaseSpeedRatio();
        }

        private unsafe void StepForward()
        {
            // Moves one frame forward, or ten with Shift. In import it moves MediaSlider and
            // importPlayer. In edit it moves the playhead of playList or playListAssetEditing,
            // chosen by monitorState. Other states are ignored.
            if (currentState == WorkflowState.S_IMPORT)
            {
                // In import, while playing, step forward acts as fast-forward. Shift steps by
                // 10 frames.
                if (importPlayer == null || importPlayer.filename == null) { return; }
                if (Playing) { IncreaseSpeedRatio(); return; }
                int increment = 1;
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift)) { increment = 10; }
                // .jpg files only move the slider, without raising updateInhibit, and StepFrames
                // is not called. For other files the slider moves under updateInhibit and the
                // player is stepped directly by the same count.
                if (importPlayer.filename.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)) { MediaSlider.Value += increment; return; }
                updateInhibit++;
                MediaSlider.Value += increment;
                updateInhibit--;
                importPlayer.StepFrames(increment);
                // The timecode label is derived from the slider value, not from the player, using
                // currentFrameRate.
                CurrentTimeLabel.Content = Utils.GetTimecodeFromFrames((long)MediaSlider.Value, currentFrameRate);
                return;
            }
            if (currentState == WorkflowState.S_EDIT)
            {
                // Requires both mediaPlayer and playListUIControl. Playback is stopped before the
                // playhead is read.
                if (mediaPlayer == null || playListUIControl == null) { return; }
                if (Playing) { StopPlay(); }
                uint _playListFrameIndex = 0;
                double _playListNormalizedPlayHeadLocation = 0;
                if (MonitorState.Program == monitorState)
                {
                    // In the Program monitor, the entry under the playhead is selected before the
                    // playhead is read. A normalized location of 1 or more marks the end, and the
                    // step is skipped entirely.
                    playListUIControl.SelectPlayListEntryUnderPlayHead(); // Sets the play head
                    if (playList == null) { return; }
                    playList.GetNormalizedPlayHeadLocation(&_playListNormalizedPlayHeadLocation);
                    if (_playListNormalizedPlayHeadLocation >= 1) { return; }
                    playList.GetFrameIndexPlayHeadLocation(&_playListFrameIndex);
                    clipFrameIndex = _playListFrameIndex;
                }
                else
                {
                    // In the Source monitor the asset being edited supplies the playhead, and a
                    // null asset ends the step.
                    if (playListAssetEditing == null) { return; }
                    playListAssetEditing.GetNormalizedPlayHeadLocation(&_playListNormalizedPlayHeadLocation);
                    if (_playListNormalizedPlayHeadLocation >= 1) { return; }
                    playListAssetEditing.GetFrameIndexPlayHeadLocation(&_playListFrameIndex);
                    clipFrameIndex = _playListFrameIndex;

                }
                // clipFrameIndex was just set equal to the local index, so both end up the same;
                // for example 120 becomes 121, or 130 with Shift.
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift)) { clipFrameIndex += 10; _playListFrameIndex += 10; }
                else { clipFrameIndex ++; _playListFrameIndex ++; }
                // The new index is stored in playListFrameIndex and written back to whichever
                // playlist it was read from. The source branch also redraws sourceTemporalControl.
                playListFrameIndex = _playListFrameIndex;
                if (MonitorState.Program == monitorState) { playList.SetFrameIndexPlayHeadLocation(playListFrameIndex); }
                else { playListAssetEditing.SetFrameIndexPlayHeadLocation(playListFrameIndex); sourceTemporalControl.VisualizeCurrentState(); }
                // After the playhead moves, the player is redrawn and the entry under the playhead
                // is reselected in Program. The playlist control is then redrawn, and
                // clipFrameRefreshThreadAutoResetEvent is set so one waiting thread proceeds.
                // UpdateEditUI(true) runs last. SeekToBeginning and SeekToEnd use the same
                // sequence.
                mediaPlayer.RefreshVideo();
                if (MonitorState.Program == monitorState) { playListUIControl.SelectPlayListEntryUnderPlayHead(); }
                playListUIControl.Visualize();
                clipFrameRefreshThreadAutoResetEvent.Set();
                UpdateEditUI(true);
           }
        }
            

        private unsafe void StepBack()
        {
            if (currentState == WorkflowState.S_IMPORT)
            {
                // In import, stepping back is ignored while playing and only moves MediaSlider, by
                // 1 or by 10 with Shift. importPlayer is not called here, and the slider stops at
                // its Minimum.
                if (importPlayer == null || importPlayer.filename == null) { return; }
                if (Playing) { return; }
                double increment = 1; // one of the rare cases we cast as double b/c it compares against MediaSlider.Value
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift)) { MediaSlider.Value -= 10 * increment; return; }
                MediaSlider.Value -= increment;
                return;
            }
            if (currentState == WorkflowState.S_EDIT)
            {
                // Same checks and playhead read as StepForward, except there is no end test, and a
                // null playlist leaves the index at 0.
                if (mediaPlayer == null || playListUIControl == null) { return; }
                if (Playing) { StopPlay(); }
                uint _playListFrameIndex = 0;
                if (MonitorState.Program == monitorState)
                {
                    playListUIControl.SelectPlayListEntryUnderPlayHead(); // Sets the play head
                    if (playList != null) { playList.GetFrameIndexPlayHeadLocation(&_playListFrameIndex); }
                }
                else
                {
                    if (playListAssetEditing != null) { playListAssetEditing.GetFrameIndexPlayHeadLocation(&_playListFrameIndex); }
                }
                // The subtraction is done in int and clamped to 0 before casting back to uint. For
                // example, frame 4 minus 10 gives -6, which is clamped to 0, so the index never
                // wraps to a huge unsigned value.
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift)) { clipFrameIndex = (uint)Math.Max(0, (int)_playListFrameIndex - 10); _playListFrameIndex = (uint)Math.Max(0, (int)_playListFrameIndex - 10); }
                else { clipFrameIndex = (uint)Math.Max(0, (int)_playListFrameIndex - 1); _playListFrameIndex = (uint)Math.Max(0, (int)_playListFrameIndex - 1); }
                playListFrameIndex = _playListFrameIndex;
                // Null playlists are skipped here as well; in that case only the refresh sequence
                // below runs.
                if (MonitorState.Program == monitorState) { if (playList != null) { playList.SetFrameIndexPlayHeadLocation(playListFrameIndex); } }
                else { if (playListAssetEditing != null) { playListAssetEditing.SetFrameIndexPlayHeadLocation(playListFrameIndex); sourceTemporalControl.VisualizeCurrentState(); } }
                mediaPlayer.RefreshVideo();
                if (MonitorState.Program == monitorState) { playListUIControl.SelectPlayListEntryUnderPlayHead(); }
                playListUIControl.Visualize();
                clipFrameRefreshThreadAutoResetEvent.Set();
                UpdateEditUI(true);
            }
        }

        private unsafe void SeekToBeginning()
        {
            // In edit, this stops playback, sets the active playlist's normalized playhead to 0
            // and reads its frame index back into clipFrameIndex. It then runs the same refresh
            // sequence as StepForward.
            if (currentState == WorkflowState.S_EDIT)
            {
                if (mediaPlayer == null) { return; }
                if (Playing) { StopPlay(); }
                // Stays 0 when the relevant playlist is null, so clipFrameIndex becomes 0.
                uint _playListFrameIndex = 0;
                if (MonitorState.Program == monitorState)
                {
                    if (playListUIControl != null && MonitorState.Program == monitorState) { playListUIControl.SelectPlayListEntryUnderPlayHead(); } // Jump thumbnail gallery to asset
                    if (playList != null)
                    {
                        playList.SetNormalizedPlayHeadLocation(0); // Jump timeline play head to left
                        playList.GetFrameIndexPlayHeadLocation(&_playListFrameIndex);
                    }
                }
                else
                {
                    if (playListAssetEditing != null)
                    {
                        playListAssetEditing.SetNormalizedPlayHeadLocation(0); // Jump timeline play head to left
                        sourceTemporalControl.VisualizeCurrentState();
                        playListAssetEditing.GetFrameIndexPlayHeadLocation(&_playListFrameIndex);
                    }
                }
                clipFrameIndex = _playListFrameIndex;
                mediaPlayer.RefreshVideo();
                if (MonitorState.Program == monitorState) { playListUIControl.SelectPlayListEntryUnderPlayHead(); }
                playListUIControl.Visualize();
                clipFrameRefreshThreadAutoResetEvent.Set();
                UpdateEditUI(true);
            }
 
            // Not an else: this part also runs after the edit branch, and in any state except
            // import with no file loaded. It stops playback, sets MediaSlider to 0 and restarts
            // play only if it had been running.
            if (currentState == WorkflowState.S_IMPORT && (importPlayer == null || importPlayer.filename == null))
            {
                return;
            }
            bool playing = false;
            if (Playing)
            {
                playing = true;
                StopPlay();
            }
            MediaSlider.Value = 0;
            if (playing)
            {
                StartPlay();
            }
        }

        private unsafe void SeekToEnd()
        {
            // The edit branch mirrors SeekToBeginning, using a normalized location of 1.0.
            if (currentState == WorkflowState.S_EDIT)
            {
                if (mediaPlayer == null) { return; }
                if (Playing) { StopPlay(); }
                uint _playListFrameIndex = 0;
                if (MonitorState.Program == monitorState)
                {
                    if (playListUIControl != null && MonitorState.Program == monitorState) { playListUIControl.SelectPlayListEntryUnderPlayHead(); }
                    if (playList != null)
                    {
                        playList.SetNormalizedPlayHeadLocation(1.0);
                        playList.GetFrameIndexPlayHeadLocation(&_playListFrameIndex);
                    }
                }
                else
                {
                    if (playListAssetEditing != null)
                    {
                        playListAssetEditing.SetNormalizedPlayHeadLocation(1.0);
                        sourceTemporalControl.VisualizeCurrentState();
                        playListAssetEditing.GetFrameIndexPlayHeadLocation(&_playListFrameIndex);
                    }
                }
                clipFrameIndex = _playListFrameIndex;
                mediaPlayer.RefreshVideo();
                if (MonitorState.Program == monitorState) { playListUIControl.SelectPlayListEntryUnderPlayHead(); }
                playListUIControl.Visualize();
                clipFrameRefreshThreadAutoResetEvent.Set();
                UpdateEditUI(true);
            }
         
            // Playback is stopped in every state and, unlike in SeekToBeginning, not restarted.
            if (Playing) { StopPlay(); }
            if (currentState == WorkflowState.S_IMPORT && (importPlayer != null && importPlayer.filename != null))
            {
                // In import, the slider is set to Maximum while updateInhibit is raised. The
                // player is then sought separately to GetDuration() minus 100 rather than to the
                // duration itself.
                updateInhibit++;
                MediaSlider.Value = MediaSlider.Maximum;
                updateInhibit--;
                importPlayer.SeekToPosition(importPlayer.GetDuration() - 100);
            }
        }

        private unsafe void IncreaseSpeedRatio()
        {
            // Speed is an integer ratio, with negative values meaning reverse, and this does
            // nothing in import. Forward speeds double (1, 2, 4, 8), reverse speeds halve toward
            // zero by integer division, and -1 or 0 jumps straight to 1: -8, -4, -2, -1, 1, 2.
            if (currentState == WorkflowState.S_IMPORT) { return; }
            if (currentState == WorkflowState.S_EDIT)
            {
                if (mediaPlayer == null) { return; }
                int speedRatio = 1;
                mediaPlayer.GetPlaySpeed(&speedRatio);
                if (speedRatio > 0)
                {
                    mediaPlayer.SetPlaySpeed(speedRatio * 2);
                }
                else if (speedRatio >= -1)
                {
                    mediaPlayer.SetPlaySpeed(1);
                }
                else
                {
                    mediaPlayer.SetPlaySpeed(speedRatio / 2);

                }
            }
        }

        private void ResetSpeedRatio()
        {
            // Edit sets the mediaPlayer speed to 1. Import sets the importPlayer rate to 1.0 when
            // a player exists. Other states are untouched.
            if (currentState == WorkflowState.S_EDIT)
            {
                mediaPlayer.SetPlaySpeed(1);

            }

            else if (currentState == WorkflowState.S_IMPORT)
            {
                if (importPlayer == null) { return; }
                importPlayer.SetPlayRate(1.0);
            }
        }

        private unsafe void DecreaseSpeedRatio()
        {
            // Reverse of IncreaseSpeedRatio: forward speeds above 1 halve, 1 and 0 jump to -1, and
            // reverse speeds double in magnitude. Starting from 4 the sequence is 4, 2, 1, -1, -2;
            // a speed of 3 gives 1 because of integer division.
            if (currentState == WorkflowState.S_IMPORT) { return; }
            if (currentState == WorkflowState.S_EDIT)
            {
                if (mediaPlayer == null) { return; }
                int speedRatio = 1;
                mediaPlayer.GetPlaySpeed(&speedRatio);
                if (speedRatio > 1)
                {
                    mediaPlayer.SetPlaySpeed(speedRatio / 2);
                }
                else if (speedRatio <= -1)
                {
                    mediaPlayer.SetPlaySpeed(speedRatio * 2);
                }
                else
                {
                    mediaPlayer.SetPlaySpeed(-1);
                }
            }
        }

        // General Controls
        private void ResetAll(bool allowPopup)
        {
            // The confirmation dialog appears only when the caller allows it and bConfirm is still
            // true. ShowDialog returns bool?, and only an explicit false cancels; a null result
            // continues with the reset. Ticking dontAsk sets bConfirm to false, so later calls
            // skip the dialog. modalWindow points at the dialog only while it is open.
            if (allowPopup && bConfirm)
            {
                ResetAllConfirmWindow dlg = new ResetAllConfirmWindow();
                modalWindow = dlg;
                bool ? result = dlg.ShowDialog();
                if (false == result) { modalWindow = null; return; }
                bConfirm = !dlg.dontAsk;
                modalWindow = null;
            }
            // autoPushingUndoState is cleared while the resets run and set back afterwards. The
            // only undo push made by this method is the single PushUndoState below.
            autoPushingUndoState = false;
            SplitReset();
            Reset3DKeyframes();
            ResetAllKeyFrames();
            VerticalReset();
            HorizontalReset();
            SkewReset();
            FrameOffsetZReset();
            FrameOffsetXReset();
            FrameOffsetYReset();
            FrameOffsetRReset();
            FrameOffsetFReset();
            FrameOffsetHReset();
            FrameOffsetDReset();
            FrameOffsetDCenterReset();
            FrameOffsetDWidthReset();
            VignetteRReset();
            VignetteWReset();
            VignetteLReset();
            KelvinReset();
            TintReset();
            ExposureReset();
            ContrastReset();
            SaturationReset();
            SharpenReset();
            FrameFlipReset();
            LensStyleReset();
            ColorMatrixReset();
            GainReset();
            GammaReset();
            LiftReset();
            MaskingReset();
            MaskingReset();
            DZoomReset();
            RedWBReset();
            GrnWBReset();
            BluWBReset();
            GainRReset();
            GainGReset();
            GainBReset();
            GammaRReset();
            GammaGReset();
            GammaBReset();
            LiftRReset();
            LiftGReset();
            LiftBReset();
            InputCurveReset();
            OutputCurveReset();
            SatClipReset();
            KeystoneReset();
            DepthTiltReset();
            MaskLReset();
            MaskRReset();
            LKReset();
            PresetsReset();
            // UpdateMetadata runs once, after the slider resets, followed by the video, audio and
            // title resets.
            UpdateMetadata();
            ResetVideo();
            ResetAudio();
            ResetTitle();

            // An undo state is pushed only in the Program or Source monitor, and only when
            // playList reports that its properties changed.
            if (MonitorState.Program == monitorState || MonitorState.Source == monitorState)
            {
                if (playList != null && true == playList.PropertiesHaveChanged())
                {
                    PushUndoState();
                }
            }
            autoPushingUndoState = true;

            RefreshVideo(); // Makes button more responsive
        }

        private void ResetAdjustmentsButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes true, so the confirmation dialog may appear.
            ResetAll(true);
        }
    }
}
