/*
 * Routes keyboard shortcuts and edit-panel controls of the main window into the current clip's
 * settings, and keeps its image (IM) and framing (FR) keyframe lists. Control handlers write a
 * value into currentMetadata, then call UpdateMetadata before RefreshVideo, so the stored settings
 * change before the preview is redrawn. The add routines keep each keyframe list in ascending
 * position order. Previous/next navigation relies on that order: it copies a keyframe's parameters
 * back into currentMetadata and the sliders while updateInhibit is raised, then moves
 * clipFrameIndex and the playhead. The state shared across the handlers is currentState,
 * currentMetadata, channel, clipFrameIndex, updateInhibit and inhibitAddingKeyframes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;


using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Web;
using System.Management;
using System.Media;
using System.ServiceProcess;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization.Formatters.Binary;
using WinPoint = System.Windows.Point;





#endregion

namespace GarmeNia
{
    public partial class MainWindow : System.Windows.Window
    {

        void HandleKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.I)
            {
                SetInPointToCurrent();
                e.Handled = true;
                return;
            }
            else if (e.Key == System.Windows.Input.Key.O)
            {
                SetOutPointToCurrent();
                e.Handled = true;
                return;
            }
            else if (e.Key == System.Windows.Input.Key.Home)
            {
                SeekToBeginning();
                e.Handled = true;
                return;
            }
            else if (e.Key == System.Windows.Input.Key.End)
            {
                SeekToEnd();
                e.Handled = true;
                return;
            }
            else if (e.Key == System.Windows.Input.Key.Next)
            {
                EditNext();
                return;
            }
            else if (e.Key == System.Windows.Input.Key.Prior)
            {
                EditPrev();
                return;
            }
            else if (e.Key == System.Windows.Input.Key.Insert)
            {
                EditSplit();
                return;
            }
            else if (e.Key == System.Windows.Input.Key.J)
            {
                Rewind();
                e.Handled = true;
                return;
            }
            else if (e.Key == System.Windows.Input.Key.K)
            {
                StopPlay();
                e.Handled = true;
                return;
            }
            else if (e.Key == System.Windows.Input.Key.L)
            {
                FastForward();
                e.Handled = true;
                return;
            }
            else if (e.Key == System.Windows.Input.Key.Space)
            {
                TogglePlay();
                e.Handled = true;
                return;
            }
            else if ((e.Key == System.Windows.Input.Key.Back) ||
                    (e.Key == System.Windows.Input.Key.Delete))
            {
                // Backspace and Delete only delete in edit mode, and what they delete depends on
                // activeClipType: the selected source edit clip, or the selected storyboard items.
                if (currentState == WorkflowState.S_EDIT)
                {
                    if (ActiveClipType.T_SOURCE_CLIP == activeClipType)
                    {
                        // Removing a source clip needs both a non-empty edit list and a selected
                        // row in EditListBox; otherwise the key press does nothing but is still
                        // consumed below.
                        if ((editList.Count > 0) && (EditListBox.SelectedItem != null))
                        {
                            RemoveSelectedEditClip();
                        }
                    }
                    else if (ActiveClipType.T_STORYBOARD == activeClipType)
                    {
                        playListUIControl.DeleteSelected();
                    }
                }
                // The delete keys are marked handled in every workflow state, so they are consumed
                // even when nothing was removed.
                e.Handled = true;
                return;
            }
            // Keys with no mapping are explicitly left unhandled, so WPF keeps routing them to
            // other elements.
            e.Handled = false;
        }

        private void WSControlsCheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        /// <summary>
        /// IsChecked is a nullable bool, so the expression below gives true only for a checked box;
        /// unchecked and indeterminate both give false. This handler exits when currentEditItem is
        /// null, while the sibling checkbox handlers test currentMetadata instead.
        /// </summary>
        private void ControlsCheckBox3D_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currentEditItem == null)
            {
                return;
            }
            // The flag is written first, then UpdateMetadata and RefreshVideo run in that order,
            // so the redraw sees the new setting.
            currentMetadata.Enable3D = ControlsCheckBox3D.IsChecked.GetValueOrDefault() && ControlsCheckBox3D.IsChecked.HasValue;
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// The white-balance toggle follows the same pattern as the 3D toggle: it needs loaded
        /// metadata, stores true only for a checked box, then pushes metadata and redraws.
        /// </summary>
        private void ControlsCheckBoxWB_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currentMetadata == null)
            {
                return;
            }
            // A null IsChecked (indeterminate) disables the stage, the same as unchecked.
            currentMetadata.EnableWB = ControlsCheckBoxWB.IsChecked.GetValueOrDefault() && ControlsCheckBoxWB.IsChecked.HasValue;
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Turns the image-adjustment stage on or off for the current clip, and does nothing if no
        /// clip metadata is loaded.
        /// </summary>
        private void ControlsCheckBoxIM_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currentMetadata == null)
            {
                return;
            }
            currentMetadata.EnableIM = ControlsCheckBoxIM.IsChecked.GetValueOrDefault() && ControlsCheckBoxIM.IsChecked.HasValue;
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Turns the framing stage on or off; the FR keyframes managed further down feed this same
        /// stage's offsets.
        /// </summary>
        private void ControlsCheckBoxFR_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currentMetadata == null)
            {
                return;
            }
            currentMetadata.EnableFR = ControlsCheckBoxFR.IsChecked.GetValueOrDefault() && ControlsCheckBoxFR.IsChecked.HasValue;
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Same enable pattern, applied to the EnableLK flag.
        /// </summary>
        private void ControlsCheckBoxLK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currentMetadata == null)
            {
                return;
            }
            currentMetadata.EnableLK = ControlsCheckBoxLK.IsChecked.GetValueOrDefault() && ControlsCheckBoxLK.IsChecked.HasValue;
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Stores the eye-swap choice as an integer flag, 1 or 0, rather than a bool.
        /// </summary>
        private void SwapEyesCheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currentMetadata == null)
            {
                return;
            }
            // The double negation reduces to "IsChecked is true", so a checked box gives swapLR =
            // 1, while unchecked or indeterminate gives 0.
            if (!(!SwapEyesCheckBox.IsChecked.GetValueOrDefault() || !SwapEyesCheckBox.IsChecked.HasValue))
            {
                currentMetadata.swapLR = 1;
            }
            else
            {
                currentMetadata.swapLR = 0;
            }
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Stores auto-zoom as an integer flag using the same checked-means-1 rule as eye swap; an
        /// indeterminate box counts as off.
        /// </summary>
        private void AutoZoomCheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currentMetadata == null)
            {
                return;
            }
            if (!(!AutoZoomCheckBox.IsChecked.GetValueOrDefault() || !AutoZoomCheckBox.IsChecked.HasValue))
            {
                currentMetadata.autoZoom = 1;
            }
            else
            {
                currentMetadata.autoZoom = 0;
            }
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Double-clicking a framing label resets that one offset to its default, then commits it
        /// through UpdateMetadata(true) rather than the parameterless call that slider releases
        /// use.
        /// </summary>
        private void FrameOffsetDLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameOffsetDReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Resets the H offset on double-click, with the same commit-then-redraw sequence as the D
        /// label.
        /// </summary>
        private void FrameOffsetHLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameOffsetHReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Resets the R offset on double-click, then commits with UpdateMetadata(true) and redraws.
        /// </summary>
        private void FrameOffsetRLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameOffsetRReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// A slider commits to metadata and redraws when the mouse button is released over it, so
        /// one drag produces one commit at its end.
        /// </summary>
        private void FrameOffsetRSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Resets the F offset on double-click, then commits and redraws.
        /// </summary>
        private void FrameOffsetFLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameOffsetFReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Commits the F slider on mouse release.
        /// </summary>
        private void FrameOffsetFSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Commits the H slider on mouse release.
        /// </summary>
        private void FrameOffsetHSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// The D slider also runs DynamicControlsUpdate before the commit, matching the D jog
        /// buttons, so whatever that call adjusts is current when metadata is written.
        /// </summary>
        private void FrameOffsetDSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DynamicControlsUpdate();
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// The jog buttons scale their step by the slider's span, so one click moves a similar
        /// share of the range whether the slider covers a few units or hundreds. These buttons only
        /// change the slider's Value; they call neither UpdateMetadata nor RefreshVideo themselves.
        /// </summary>
        private void FrameOffsetRDecrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            double range;

            // manually work out a scaling factor to make shift-jog bigger
            range = FrameOffsetRSlider.Maximum - FrameOffsetRSlider.Minimum;
            // The span is bucketed into 1, 10 or 100. For example, a span of 2 gives 1, a span of
            // 20 gives 10, and a span of 360 gives 100. A span of exactly 10 falls in the middle
            // bucket and one of exactly 100 in the top bucket.
            if (range < 10) { range = 1; }
            else if (range < 100) { range = 10; }
            else { range = 100; }

            // Holding either Shift key selects FRAMING_INCREMENT_LARGE instead of
            // FRAMING_INCREMENT_SMALL. The WPF slider coerces Value into Minimum..Maximum, so a
            // step past either end stops at the limit.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetRSlider.Value -= FRAMING_INCREMENT_LARGE * range;
            }
            else
            {
                FrameOffsetRSlider.Value -= FRAMING_INCREMENT_SMALL * range;
            }
        }

        /// <summary>
        /// Increments the R offset using the same span-bucketed step as its decrement button.
        /// </summary>
        private void FrameOffsetRIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            double range;

            // manually work out a scaling factor to make shift-jog bigger
            range = FrameOffsetRSlider.Maximum - FrameOffsetRSlider.Minimum;
            if (range < 10) { range = 1; }
            else if (range < 100) { range = 10; }
            else { range = 100; }

            // Shift chooses the large increment; the result is clamped by the slider at Maximum.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetRSlider.Value += FRAMING_INCREMENT_LARGE * range;
            }
            else
            {
                FrameOffsetRSlider.Value += FRAMING_INCREMENT_SMALL * range;
            }
        }

        /// <summary>
        /// Decrements the F offset with the span-bucketed jog step; for a span of 50 the factor is
        /// 10, so a plain click subtracts FRAMING_INCREMENT_SMALL × 10.
        /// </summary>
        private void FrameOffsetFDecrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            double range;

            // manually work out a scaling factor to make shift-jog bigger
            range = FrameOffsetFSlider.Maximum - FrameOffsetFSlider.Minimum;
            if (range < 10) { range = 1; }
            else if (range < 100) { range = 10; }
            else { range = 100; }

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetFSlider.Value -= FRAMING_INCREMENT_LARGE * range;
            }
            else
            {
                FrameOffsetFSlider.Value -= FRAMING_INCREMENT_SMALL * range;
            }
        }

        /// <summary>
        /// Increments the F offset with the same bucketed factor as its decrement button.
        /// </summary>
        private void FrameOffsetFIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            double range;

            // manually work out a scaling factor to make shift-jog bigger
            range = FrameOffsetFSlider.Maximum - FrameOffsetFSlider.Minimum;
            if (range < 10) { range = 1; }
            else if (range < 100) { range = 10; }
            else { range = 100; }

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetFSlider.Value += FRAMING_INCREMENT_LARGE * range;
            }
            else
            {
                FrameOffsetFSlider.Value += FRAMING_INCREMENT_SMALL * range;
            }
        }

        /// <summary>
        /// Decrements the H offset with the span-bucketed jog step.
        /// </summary>
        private void FrameOffsetHDecrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            double range;

            // manually work out a scaling factor to make shift-jog bigger
            range = FrameOffsetHSlider.Maximum - FrameOffsetHSlider.Minimum;
            if (range < 10) { range = 1; }
            else if (range < 100) { range = 10; }
            else { range = 100; }

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetHSlider.Value -= FRAMING_INCREMENT_LARGE * range;
            }
            else
            {
                FrameOffsetHSlider.Value -= FRAMING_INCREMENT_SMALL * range;
            }
        }

        /// <summary>
        /// Increments the H offset with the span-bucketed jog step.
        /// </summary>
        private void FrameOffsetHIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            double range;

            // manually work out a scaling factor to make shift-jog bigger
            range = FrameOffsetHSlider.Maximum - FrameOffsetHSlider.Minimum;
            if (range < 10) { range = 1; }
            else if (range < 100) { range = 10; }
            else { range = 100; }

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetHSlider.Value += FRAMING_INCREMENT_LARGE * range;
            }
            else
            {
                FrameOffsetHSlider.Value += FRAMING_INCREMENT_SMALL * range;
            }
        }

        /// <summary>
        /// Decrements the D offset. Unlike the R, F and H buttons, the D buttons follow the change
        /// with DynamicControlsUpdate.
        /// </summary>
        private void FrameOffsetDDecrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            double range;

            // manually work out a scaling factor to make shift-jog bigger
            range = FrameOffsetDSlider.Maximum - FrameOffsetDSlider.Minimum;
            if (range < 10) { range = 1; }
            else if (range < 100) { range = 10; }
            else { range = 100; }

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetDSlider.Value -= FRAMING_INCREMENT_LARGE * range;
            }
            else
            {
                FrameOffsetDSlider.Value -= FRAMING_INCREMENT_SMALL * range;
            }
            // This runs after the new Value is set, so it sees the jogged D value.
            DynamicControlsUpdate();
        }

        /// <summary>
        /// Increments the D offset, then runs DynamicControlsUpdate like the decrement button.
        /// </summary>
        private void FrameOffsetDIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            double range;

            // manually work out a scaling factor to make shift-jog bigger
            range = FrameOffsetDSlider.Maximum - FrameOffsetDSlider.Minimum;
            if (range < 10) { range = 1; }
            else if (range < 100) { range = 10; }
            else { range = 100; }

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetDSlider.Value += FRAMING_INCREMENT_LARGE * range;
            }
            else
            {
                FrameOffsetDSlider.Value += FRAMING_INCREMENT_SMALL * range;
            }
            DynamicControlsUpdate();
        }

        /// <summary>
        /// Discards every image keyframe on the current clip.
        /// </summary>
        private void ResetImageKeyframe_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetIMKeyframes();
        }

        /// <summary>
        /// Clears the image keyframe list. When the list is already empty, or no metadata is
        /// loaded, it returns without touching the UI, metadata or video.
        /// </summary>
        private void ResetIMKeyframes()
        {
            if (currentMetadata == null)
            {
                return;
            }
            if (currentMetadata.keyframesIM.Count > 0)
            {
                currentMetadata.keyframesIM.Clear();
                UpdateEditUI(true);
                UpdateMetadata();
                RefreshVideo();
            }
        }

        /// <summary>
        /// Jumps back to the nearest earlier image keyframe and loads its values. It acts only in
        /// edit mode, with a media player and clip metadata present, and only while playback speed
        /// is zero.
        /// </summary>
        private void PreviousImageKeyframe_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currentState == WorkflowState.S_EDIT)
            {
                if (mediaPlayer == null)
                {
                    return;
                }
                if (currentMetadata == null)
                {
                    return;
                }
                if (GetCFMediaPlayerSpeed() == 0)
                {
                    long currentPos;
                    long targetPosition;
                    double[] saveVals;

                    // The -1 sentinel in targetPosition marks "no earlier keyframe found", and
                    // saveVals holds a copy of the matching keyframe's parameters.
                    currentPos = clipFrameIndex;
                    targetPosition = -1;
                    saveVals = new double[KeyFrame.MAX_KEYFRAMED_PARAMS];

                    if (currentMetadata.keyframesIM.Count > 0)
                    {
                        // The loop overwrites its result at every keyframe before the playhead, so
                        // it ends on the last such one; because the list is ascending, that is the
                        // nearest earlier keyframe. For example, with keys at 10, 40 and 90 and
                        // the playhead at 60, the result is 40. A keyframe exactly at the playhead
                        // is skipped.
                        foreach (KeyFrame k in currentMetadata.keyframesIM)
                        {
                            if (k.position < currentPos)
                            {
                                targetPosition = k.position;
                                for (int i = 0; i < KeyFrame.MAX_KEYFRAMED_PARAMS; i++)
                                {
                                    saveVals[i] = k.parameters[i];
                                }
                            }
                        }

                        // When no keyframe lies before the playhead, nothing changes.
                        if (targetPosition >= 0)
                        {
                            // Image keyframes are per channel: slots 0–3 hold exposure, contrast,
                            // saturation and sharpen, and slots 4–12 hold the nine primaries,
                            // which are restored into the current channel's row.
                            currentMetadata.exposure[channel] = saveVals[0];
                            currentMetadata.contrast[channel] = saveVals[1];
                            currentMetadata.saturation[channel] = saveVals[2];
                            currentMetadata.sharpen[channel] = saveVals[3];
                            for (int i = 0; i < 9; i++)
                            {
                                currentMetadata.primaries[channel, i] = saveVals[i + 4];
                            }
                            // The sliders are brought in line with the already-updated metadata
                            // while updateInhibit is raised. The counter is lowered again only
                            // after the playhead has moved.
                            updateInhibit++;
                            ExposureSlider.Value = saveVals[0];
                            ContrastSlider.Value = saveVals[1];
                            SaturationSlider.Value = saveVals[2];
                            SharpenSlider.Value = saveVals[3];

                            // Primaries are laid out as gain R, G, B in 0–2, gamma R, G, B in 3–5
                            // and lift R, G, B in 6–8.
                            GainRSlider.Value = currentMetadata.primaries[channel, 0];
                            GainGSlider.Value = currentMetadata.primaries[channel, 1];
                            GainBSlider.Value = currentMetadata.primaries[channel, 2];

                            GammaRSlider.Value = currentMetadata.primaries[channel, 3];
                            GammaGSlider.Value = currentMetadata.primaries[channel, 4];
                            GammaBSlider.Value = currentMetadata.primaries[channel, 5];

                            LiftRSlider.Value = currentMetadata.primaries[channel, 6];
                            LiftGSlider.Value = currentMetadata.primaries[channel, 7];
                            LiftBSlider.Value = currentMetadata.primaries[channel, 8];

                            // Each master slider shows the mean of its three components; gains of
                            // 1.0, 1.2 and 0.8 display as 1.0.
                            GainSlider.Value = (currentMetadata.primaries[channel, 0] + currentMetadata.primaries[channel, 1] + currentMetadata.primaries[channel, 2]) / 3.0;
                            GammaSlider.Value = (currentMetadata.primaries[channel, 3] + currentMetadata.primaries[channel, 4] + currentMetadata.primaries[channel, 5]) / 3.0;
                            LiftSlider.Value = (currentMetadata.primaries[channel, 6] + currentMetadata.primaries[channel, 7] + currentMetadata.primaries[channel, 8]) / 3.0;
                            // The keyframe position becomes the clip frame index;
                            // UpdatePlayHeadPosition then moves the visible playhead to match.
                            clipFrameIndex = (uint)targetPosition;
                            UpdatePlayHeadPosition();
                            updateInhibit--;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// With removeIfPresent true, this toggles an image keyframe at the playhead: it removes
        /// one that exists or adds one that doesn't. With false, it adds a keyframe or overwrites
        /// the one already there with the current channel's values. It works only in edit mode with
        /// metadata and a media player.
        /// </summary>
        private void AddRemoveImageKeyFrame(bool removeIfPresent)
        {
            if (currentState == WorkflowState.S_EDIT)
            {
                long currentPos;

                if (currentMetadata == null)
                {
                    return;
                }
                if (mediaPlayer == null)
                {
                    return;
                }
                currentPos = clipFrameIndex;
                if (currentMetadata.keyframesIM.Count > 0)
                {
                    // Removing from the list inside the foreach is followed straight away by
                    // return, so the enumeration never continues over the changed list.
                    foreach (KeyFrame k in currentMetadata.keyframesIM)
                    {
                        if (k.position == currentPos)
                        {
                            if (removeIfPresent)
                            {
                                currentMetadata.keyframesIM.Remove(k);
                                // inhibitAddingKeyframes stays raised while the UI, metadata and
                                // video refresh after a removal, and is lowered once they finish.
                                inhibitAddingKeyframes++;
                                UpdateEditUI(true);
                                UpdateMetadata();
                                RefreshVideo();
                                inhibitAddingKeyframes--;
                                return;
                            }
                        }
                    }
                }

                {
                    KeyFrame newKey;
                    // When the list already holds KF_LIMIT keyframes, nothing is added, but the UI
                    // and metadata are still refreshed below.
                    if (currentMetadata.keyframesIM.Count < currentMetadata.KF_LIMIT)
                    {
                        // The new keyframe snapshots the current channel into slot 0–3 scalars and
                        // slot 4–12 primaries, the same layout the navigation handlers read back.
                        newKey = new KeyFrame();
                        newKey.position = currentPos;
                        newKey.parameters[0] = currentMetadata.exposure[channel];
                        newKey.parameters[1] = currentMetadata.contrast[channel];
                        newKey.parameters[2] = currentMetadata.saturation[channel];
                        newKey.parameters[3] = currentMetadata.sharpen[channel];
                        for (int i = 0; i < 9; i++)
                        {
                            newKey.parameters[i + 4] = currentMetadata.primaries[channel, i];
                        }

                        // tpos counts the keyframes before the insertion point, which keeps the
                        // list ascending. For example, with keys at 10, 40 and 90 and the playhead
                        // at 60, tpos reaches 2 at key 90, so the list becomes 10, 40, 60, 90.
                        int tpos = 0;
                        foreach (KeyFrame k in currentMetadata.keyframesIM)
                        {
                            // A matching key can only reach this point when removeIfPresent is
                            // false, because the first loop already returned on a match otherwise.
                            // It is updated in place and the method returns without refreshing the
                            // UI.
                            if (k.position == currentPos)
                            {
                                if (!removeIfPresent)
                                {
                                    k.parameters[0] = currentMetadata.exposure[channel];
                                    k.parameters[1] = currentMetadata.contrast[channel];
                                    k.parameters[2] = currentMetadata.saturation[channel];
                                    k.parameters[3] = currentMetadata.sharpen[channel];
                                    for (int i = 0; i < 9; i++)
                                    {
                                        k.parameters[i + 4] = currentMetadata.primaries[channel, i];
                                    }
                                    return;
                                }
                            }
                            else if (k.position > currentPos)
                            {
                                // Inserting before the first later keyframe also ends the loop;
                                // this path refreshes the UI and metadata but not the video.
                                currentMetadata.keyframesIM.Insert(tpos, newKey);
                                UpdateEditUI(true);
                                UpdateMetadata();
                                return;
                            }
                            tpos++;
                        }
                        // Reached when no keyframe lies after the playhead, including an empty
                        // list where tpos is 0, so the new key is appended at the end.
                        currentMetadata.keyframesIM.Insert(tpos, newKey);
                    }
                    UpdateEditUI(true);
                    UpdateMetadata();
                }
            }

        }

        /// <summary>
        /// The button always uses toggle behaviour, removing an existing keyframe at the playhead.
        /// </summary>
        private void AddRemoveImageKeyFrame_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AddRemoveImageKeyFrame(true);
        }

        /// <summary>
        /// Jumps forward to the nearest later image keyframe under the same edit-mode, player,
        /// metadata and paused conditions as the previous-keyframe handler.
        /// </summary>
        private void NextImageKeyframe_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currentState == WorkflowState.S_EDIT)
            {
                if (mediaPlayer == null)
                {
                    return;
                }
                if (currentMetadata == null)
                {
                    return;
                }
                if (GetCFMediaPlayerSpeed() == 0)
                {
                    long currentPos;

                    currentPos = clipFrameIndex;
                    if (currentMetadata.keyframesIM.Count > 0)
                    {
                        foreach (KeyFrame k in currentMetadata.keyframesIM)
                        {
                            // In an ascending list the first keyframe past the playhead is the
                            // nearest one, and break stops there. With keys at 10, 40 and 90 and
                            // the playhead at 60, the target is 90; with no later key, nothing
                            // changes.
                            if (k.position > currentPos)
                            {
                                currentMetadata.exposure[channel] = k.parameters[0];
                                currentMetadata.contrast[channel] = k.parameters[1];
                                currentMetadata.saturation[channel] = k.parameters[2];
                                currentMetadata.sharpen[channel] = k.parameters[3];
                                for (int i = 0; i < 9; i++)
                                {
                                    currentMetadata.primaries[channel, i] = k.parameters[i + 4];
                                }
                                // The sliders are refreshed from the keyframe under updateInhibit,
                                // in the same order as the backward jump, before the playhead
                                // moves.
                                updateInhibit++;
                                ExposureSlider.Value = k.parameters[0];
                                ContrastSlider.Value = k.parameters[1];
                                SaturationSlider.Value = k.parameters[2];
                                SharpenSlider.Value = k.parameters[3];

                                GainRSlider.Value = currentMetadata.primaries[channel, 0];
                                GainGSlider.Value = currentMetadata.primaries[channel, 1];
                                GainBSlider.Value = currentMetadata.primaries[channel, 2];

                                GammaRSlider.Value = currentMetadata.primaries[channel, 3];
                                GammaGSlider.Value = currentMetadata.primaries[channel, 4];
                                GammaBSlider.Value = currentMetadata.primaries[channel, 5];

                                LiftRSlider.Value = currentMetadata.primaries[channel, 6];
                                LiftGSlider.Value = currentMetadata.primaries[channel, 7];
                                LiftBSlider.Value = currentMetadata.primaries[channel, 8];

                                // The master sliders again show the mean of each R, G, B triple.
                                GainSlider.Value = (currentMetadata.primaries[channel, 0] + currentMetadata.primaries[channel, 1] + currentMetadata.primaries[channel, 2]) / 3.0;
                                GammaSlider.Value = (currentMetadata.primaries[channel, 3] + currentMetadata.primaries[channel, 4] + currentMetadata.primaries[channel, 5]) / 3.0;
                                LiftSlider.Value = (currentMetadata.primaries[channel, 6] + currentMetadata.primaries[channel, 7] + currentMetadata.primaries[channel, 8]) / 3.0;
                                clipFrameIndex = (uint)k.position;
                                UpdatePlayHeadPosition();
                                updateInhibit--;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Discards every framing keyframe on the current clip.
        /// </summary>
        private void ResetFrameKeyframe_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetFRKeyframes();
        }

        /// <summary>
        /// Clears the framing keyframe list, doing nothing at all when it is already empty or no
        /// metadata is loaded.
        /// </summary>
        private void ResetFRKeyframes()
        {
            if (currentMetadata == null)
            {
                return;
            }
            if (currentMetadata.keyframesFR.Count > 0)
            {
                currentMetadata.keyframesFR.Clear();
                UpdateEditUI(true);
                UpdateMetadata();
                RefreshVideo();
            }
        }

        /// <summary>
        /// Jumps back to the nearest earlier framing keyframe, using the same search as the image
        /// version: the last position below the playhead wins because the list is ascending.
        /// </summary>
        private void PreviousFrameKeyframe_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currentState == WorkflowState.S_EDIT)
            {
                if (mediaPlayer == null)
                {
                    return;
                }
                if (currentMetadata == null)
                {
                    return;
                }
                if (GetCFMediaPlayerSpeed() == 0)
                {
                    long currentPos;
                    long targetPosition;
                    double[] saveVals;

                    currentPos = clipFrameIndex;
                    targetPosition = -1;
                    saveVals = new double[KeyFrame.MAX_KEYFRAMED_PARAMS];

                    if (currentMetadata.keyframesFR.Count > 0)
                    {
                        foreach (KeyFrame k in currentMetadata.keyframesFR)
                        {
                            if (k.position < currentPos)
                            {
                                targetPosition = k.position;
                                for (int i = 0; i < KeyFrame.MAX_KEYFRAMED_PARAMS; i++)
                                {
                                    saveVals[i] = k.parameters[i];
                                }
                            }
                        }

                        if (targetPosition >= 0)
                        {
                            // Framing keyframes are not per channel: slots 0–7 hold offsets Z, X,
                            // Y, R, H, D, DC and DW, slots 8–10 hold vignette R, W and L, and slot
                            // 11 holds offset F.
                            currentMetadata.offsetZ = saveVals[0];
                            currentMetadata.offsetX = saveVals[1];
                            currentMetadata.offsetY = saveVals[2];
                            currentMetadata.offsetR = saveVals[3];
                            currentMetadata.offsetH = saveVals[4];
                            currentMetadata.offsetD = saveVals[5];
                            currentMetadata.offsetDC = saveVals[6];
                            currentMetadata.offsetDW = saveVals[7];
                            currentMetadata.vignetteR = saveVals[8];
                            currentMetadata.vignetteW = saveVals[9];
                            currentMetadata.vignetteL = saveVals[10];
                            currentMetadata.offsetF = saveVals[11];
                            // Each slider receives the same slot it was restored from, with
                            // updateInhibit raised until the playhead update completes.
                            updateInhibit++;
                            FrameOffsetZSlider.Value = saveVals[0];
                            FrameOffsetXSlider.Value = saveVals[1];
                            FrameOffsetYSlider.Value = saveVals[2];
                            FrameOffsetRSlider.Value = saveVals[3];
                            FrameOffsetHSlider.Value = saveVals[4];
                            FrameOffsetDSlider.Value = saveVals[5];
                            FrameOffsetDCenterSlider.Value = saveVals[6];
                            FrameOffsetDWidthSlider.Value = saveVals[7];
                            VignetteRSlider.Value = saveVals[8];
                            VignetteWSlider.Value = saveVals[9];
                            VignetteLSlider.Value = saveVals[10];
                            FrameOffsetFSlider.Value = saveVals[11];
                            clipFrameIndex = (uint)targetPosition;
                            UpdatePlayHeadPosition();
                            updateInhibit--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Framing counterpart of AddRemoveImageKeyFrame, with the same toggle-or-overwrite rule,
        /// KF_LIMIT cap and sorted insertion, applied to keyframesFR.
        /// </summary>
        private void AddRemoveFrameKeyFrame(bool removeIfPresent)
        {
            if (currentState == WorkflowState.S_EDIT)
            {
                long currentPos;

                if (currentMetadata == null)
                {
                    return;
                }
                if (mediaPlayer == null)
                {
                    return;
                }
                currentPos = clipFrameIndex;
                if (currentMetadata.keyframesFR.Count > 0)
                {
                    foreach (KeyFrame k in currentMetadata.keyframesFR)
                    {
                        if (k.position == currentPos)
                        {
                            if (removeIfPresent)
                            {
                                // Removal is followed by return, so the foreach never continues
                                // over the shortened list.
                                currentMetadata.keyframesFR.Remove(k);
                                inhibitAddingKeyframes++;
                                UpdateEditUI(true);
                                UpdateMetadata();
                                RefreshVideo();
                                inhibitAddingKeyframes--;
                                return;
                            }
                        }
                    }
                }
                {
                    KeyFrame newKey;
                    // At KF_LIMIT keyframes, no new key is created; the refresh calls below still
                    // run.
                    if (currentMetadata.keyframesFR.Count < currentMetadata.KF_LIMIT)
                    {
                        newKey = new KeyFrame();
                        // The snapshot uses the twelve-slot framing layout read back by the
                        // navigation handlers, with offset F in the last slot.
                        newKey.position = currentPos;
                        newKey.parameters[0] = currentMetadata.offsetZ;
                        newKey.parameters[1] = currentMetadata.offsetX;
                        newKey.parameters[2] = currentMetadata.offsetY;
                        newKey.parameters[3] = currentMetadata.offsetR;
                        newKey.parameters[4] = currentMetadata.offsetH;
                        newKey.parameters[5] = currentMetadata.offsetD;
                        newKey.parameters[6] = currentMetadata.offsetDC;
                        newKey.parameters[7] = currentMetadata.offsetDW;
                        newKey.parameters[8] = currentMetadata.vignetteR;
                        newKey.parameters[9] = currentMetadata.vignetteW;
                        newKey.parameters[10] = currentMetadata.vignetteL;
                        newKey.parameters[11] = currentMetadata.offsetF;

                        // tpos marks where the new key goes, so later keys shift right and the
                        // list stays ascending.
                        int tpos = 0;
                        foreach (KeyFrame k in currentMetadata.keyframesFR)
                        {
                            if (k.position == currentPos)
                            {
                                // This branch is reachable only when removeIfPresent is false; it
                                // overwrites the existing key in place and returns without
                                // refreshing the UI.
                                if (!removeIfPresent)
                                {
                                    k.parameters[0] = currentMetadata.offsetZ;
                                    k.parameters[1] = currentMetadata.offsetX;
                                    k.parameters[2] = currentMetadata.offsetY;
                                    k.parameters[3] = currentMetadata.offsetR;
                                    k.parameters[4] = currentMetadata.offsetH;
                                    k.parameters[5] = currentMetadata.offsetD;
                                    k.parameters[6] = currentMetadata.offsetDC;
                                    k.parameters[7] = currentMetadata.offsetDW;
                                    k.parameters[8] = currentMetadata.vignetteR;
                                    k.parameters[9] = currentMetadata.vignetteW;
                                    k.parameters[10] = currentMetadata.vignetteL;
                                    k.parameters[11] = currentMetadata.offsetF;
                                    return;
                                }
                            }
                            else if (k.position > currentPos)
                            {
                                currentMetadata.keyframesFR.Insert(tpos, newKey);
                                UpdateEditUI(true);
                                UpdateMetadata();

                                return;
                            }
                            tpos++;
                        }
                        // Appends when every existing keyframe is at or before the playhead, or
                        // when the list is empty.
                        currentMetadata.keyframesFR.Insert(tpos, newKey);
                    }
                    UpdateEditUI(true);
                    UpdateMetadata();
                }
            }
        }

        /// <summary>
        /// The framing keyframe button always toggles.
        /// </summary>
        private void AddRemoveFrameKeyFrame_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AddRemoveFrameKeyFrame(true);
        }

        /// <summary>
        /// Jumps to the first framing keyframe after the playhead while paused in edit mode; with
        /// none later, nothing changes.
        /// </summary>
        private void NextFrameKeyframe_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currentState == WorkflowState.S_EDIT)
            {
                if (mediaPlayer == null)
                {
                    return;
                }
                if (currentMetadata == null)
                {
                    return;
                }
                if (GetCFMediaPlayerSpeed() == 0)
                {
                    long currentPos;

                    currentPos = clipFrameIndex;
                    if (currentMetadata.keyframesFR.Count > 0)
                    {
                        foreach (KeyFrame k in currentMetadata.keyframesFR)
                        {
                            if (k.position > currentPos)
                            {
                                currentMetadata.offsetZ = k.parameters[0];
                                currentMetadata.offsetX = k.parameters[1];
                                currentMetadata.offsetY = k.parameters[2];
                                currentMetadata.offsetR = k.parameters[3];
                                currentMetadata.offsetH = k.parameters[4];
                                currentMetadata.offsetD = k.parameters[5];
                                currentMetadata.offsetDC = k.parameters[6];
                                currentMetadata.offsetDW = k.parameters[7];
                                currentMetadata.vignetteR = k.parameters[8];
                                currentMetadata.vignetteW = k.parameters[9];
                                currentMetadata.vignetteL = k.parameters[10];
                                currentMetadata.offsetF = k.parameters[11];
                                // The slider writes mirror the slot mapping used when the keyframe
                                // was created, and updateInhibit is released only after
                                // UpdatePlayHeadPosition.
                                updateInhibit++;
                                FrameOffsetZSlider.Value = k.parameters[0];
                                FrameOffsetXSlider.Value = k.parameters[1];
                                FrameOffsetYSlider.Value = k.parameters[2];
                                FrameOffsetRSlider.Value = k.parameters[3];
                                FrameOffsetHSlider.Value = k.parameters[4];
                                FrameOffsetDSlider.Value = k.parameters[5];
                                FrameOffsetDCenterSlider.Value = k.parameters[6];
                                FrameOffsetDWidthSlider.Value = k.parameters[7];
                                VignetteRSlider.Value = k.parameters[8];
                                VignetteWSlider.Value = k.parameters[9];
                                VignetteLSlider.Value = k.parameters[10];
                                FrameOffsetFSlider.Value = k.parameters[11];
                                clipFrameIndex = (uint)k.position;
                                UpdatePlayHeadPosition();
                                updateInhibit--;
                                break;
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Clears the WB, IM, FR and 3D keyframe lists of the current clip. Unlike the single-list
        /// resets, it always refreshes the UI, metadata and video afterwards, even when every list
        /// was already empty.
        /// </summary>
        private void ResetAllKeyFrames()
        {
            if (currentMetadata == null)
            {
                return;
            }
            if (currentMetadata.keyframesWB.Count > 0)
            {
                currentMetadata.keyframesWB.Clear();
            }
            if (currentMetadata.keyframesIM.Count > 0)
            {
                currentMetadata.keyframesIM.Clear();
            }
            if (currentMetadata.keyframesFR.Count > 0)
            {
                currentMetadata.keyframesFR.Clear();
            }
            if (currentMetadata.keyframes3D.Count > 0)
            {
                currentMetadata.keyframes3D.Clear();
            }
            UpdateEditUI(true);
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Toggles white-balance picking mode, keeping isPickingWB and the cursor over
        /// VideoBackground in step: a cross cursor while picking, and the arrow again when a second
        /// click cancels.
        /// </summary>
        private void WhiteBalancePick_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!isPickingWB)
            {
                isPickingWB = true;
                VideoBackground.Cursor = System.Windows.Input.Cursors.Cross;
            }
            else
            {
                isPickingWB = false;
                VideoBackground.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }



        /// <summary>
        /// Double-clicking the Kelvin label resets it. The white-balance resets also call
        /// UpdateEditUI(true) between the metadata commit and the redraw, which the framing label
        /// resets do not.
        /// </summary>
        private void KelvinLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            KelvinReset();
            UpdateMetadata(true);
            UpdateEditUI(true);
            RefreshVideo();
        }

        /// <summary>
        /// Resets tint on double-click, with the same commit, UI refresh and redraw sequence as
        /// Kelvin.
        /// </summary>
        private void TintLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TintReset();
            UpdateMetadata(true);
            UpdateEditUI(true);
            RefreshVideo();
        }

        /// <summary>
        /// Commits the Kelvin value when the mouse is released, refreshing the edit UI before the
        /// redraw.
        /// </summary>
        private void KelvinSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            UpdateEditUI(true);
            RefreshVideo();
        }

        /// <summary>
        /// Commits the tint value on mouse release, in the same order as Kelvin.
        /// </summary>
        private void TintSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            UpdateEditUI(true);
            RefreshVideo();
        }


        /// <summary>
        /// The Kelvin jog uses fixed steps, 100 with Shift and 10 without, rather than the
        /// span-bucketed steps of the framing buttons. The slider clamps at Minimum. The handler
        /// refreshes only the edit UI and calls neither UpdateMetadata nor RefreshVideo.
        /// </summary>
        private void KelvinDecrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                KelvinSlider.Value -= 100;
            }
            else
            {
                KelvinSlider.Value -= 10;
            }
            UpdateEditUI(true);
        }


    }
}
