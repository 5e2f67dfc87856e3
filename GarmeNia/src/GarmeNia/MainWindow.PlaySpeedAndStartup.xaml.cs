/*
 * Ties the clip speed controls to the video asset being edited, and handles startup arguments. The
 * sliders, text boxes, step, halve and double buttons and the checkboxes all end in
 * UpdatePlaySpeedUI. With setChanges true it writes the control values into the asset; with
 * setChanges false it only reads the asset back into the controls. Handlers raise the shared
 * updateInhibit counter around their own control writes, so the change handlers those writes fire
 * return at once. Speed edits re-map in, out and playhead through source coordinates to keep them
 * on the same source positions, and command-line files are loaded by extension.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Media3D;
using System.Windows.Forms;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

using Microsoft.Win32;


using VelsaDex;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ionic.Zip;

namespace GarmeNia
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Pauses any playback, then syncs the speed controls with the asset being edited. Only
        /// storyboard source video assets go further than the pause and the undo step. With
        /// setChanges false it sets visibility, labels and checkbox states from the asset. With
        /// setChanges true it also writes slider and checkbox values into the asset. Each handler
        /// calls it after writing its own control, so the asset is changed from whatever the
        /// controls show at that moment.
        /// </summary>
        private unsafe void UpdatePlaySpeedUI(bool setChanges = false)
        {
            // Undo pushing is turned off for the whole call, so nothing run inside it pushes an
            // undo state on its own. The saved value decides at the end whether one state is
            // pushed, and is then restored.
            bool currentUndoPushingState = autoPushingUndoState;
            autoPushingUndoState = false;

            if (mediaPlayer != null)
            {
                int currentPlaySpeed = 1;
                // The player's current speed is written through a pointer into the local, which is
                // why the method is unsafe.
                mediaPlayer.GetPlaySpeed(&currentPlaySpeed);

                // Any nonzero speed means the player is running, so it is stopped and the Play
                // button is shown in place of Pause; every speed edit therefore leaves playback
                // paused.
                if(currentPlaySpeed != 0)
                {
                    mediaPlayer.SetPlaySpeed(0);
                    MediaPlayPause.Content = "Play";
                    MediaPauseButton.Visibility = Visibility.Hidden;
                    MediaPauseButton.IsEnabled = false;
                    MediaPlayPause.Visibility = Visibility.Visible;
                    MediaPlayPause.IsEnabled = true;
                    Playing = false;
                }
            }

            // The as-cast gives null for any asset that is not a storyboard source video, and then
            // the whole control update below is skipped.
            VelsaDex.CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged editingSourceStoryboardSourceVisualVideo =
                playListAssetEditing as VelsaDex.CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
            
            if (editingSourceStoryboardSourceVisualVideo != null)
            {
                // A count of 1 or less takes the no-ramp branches below.
                uint rampedSpeedControlPointsNum = 1;
                // When true, the play speed slider sets the asset's single speed. When false, it
                // sets the speed keyframe under the playhead and the ratio slider sets the
                // multiplier. It ends false only at a UI level above 0, with more than one ramp
                // node, on an entry not extracted from a template-locked playlist.
                bool useGlobalSpeedRatio = true;

                if(appSettings.UILevel > 0)
                {
                    useGlobalSpeedRatio = false;
                }

                editingSourceStoryboardSourceVisualVideo.GetRampedSpeedNodeCount(&rampedSpeedControlPointsNum);

                if(appSettings.UILevel > 0 &&
                    editingSourceStoryboardSourceVisualVideo.IsEditingEntryExtractedFromTemplateLockedPlayList())
                {
                    useGlobalSpeedRatio = true;
                    // Template-locked entries get neither the ratio nor the keyframe controls and
                    // always use the single speed.
                    VideoSpeedRatioStack.Visibility = VideoSpeedControlPointStack.Visibility = Visibility.Collapsed;

                    // Without setChanges the checkbox mirrors the asset. With setChanges it keeps
                    // the user's state, which is written back below.
                    if(editingSourceStoryboardSourceVisualVideo.TemplateEntryOptionalReplaceIgnoresSpeedRampConditional() && !setChanges)
                    {
                        IgnoreSpeedRampCheckBox.IsChecked = true;
                    }
                    else if(!setChanges)
                    {
                        IgnoreSpeedRampCheckBox.IsChecked = false;
                    }

                    // The ignore-ramp option is offered only when the entry has more than one ramp
                    // node.
                    if(editingSourceStoryboardSourceVisualVideo.IsEditingEntryExtractedFromTemplateLockedPlayList() &&
                        rampedSpeedControlPointsNum > 1)
                    {
                        IgnoreSpeedRampCheckBox.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        IgnoreSpeedRampCheckBox.Visibility = Visibility.Collapsed;
                    }

                    if(setChanges)
                    {
                        editingSourceStoryboardSourceVisualVideo.SetTemplateEntryOptionalReplaceIgnoresSpeedRamp(IgnoreSpeedRampCheckBox.IsChecked == true);
                    }
                }
                else if(appSettings.UILevel > 0)
                {
                    // For ordinary entries at a UI level above 0 the keyframe stack is always
                    // shown. The ratio stack and keyframe stepping are shown only when a ramp
                    // exists.
                    VideoSpeedControlPointStack.Visibility = Visibility.Visible;
                    IgnoreSpeedRampCheckBox.Visibility = Visibility.Collapsed;

                    if(rampedSpeedControlPointsNum > 1)
                    {
                        VideoSpeedRatioStack.Visibility = Visibility.Visible;
                        VideoSpeedPreviousKeyframeButton.IsEnabled = VideoSpeedNextKeyframeButton.IsEnabled = true;

                        // The add/remove button shows "-" when the playhead sits on a speed
                        // keyframe. AddRemoveVideoSpeedKeyframeButton_Click reads this label to
                        // choose between removing and adding.
                        if(editingSourceStoryboardSourceVisualVideo.CurrentPlayheadLocationIsSpeedKeyframeUnequivocal())
                        {
                            AddRemoveVideoSpeedKeyframeButton.Content = "-";
                        }
                        else
                        {
                            AddRemoveVideoSpeedKeyframeButton.Content = "+";
                        }
                    }
                    else
                    {
                        // With a single node there is no ramp to edit, so the global speed is used
                        // and the button falls back to "+".
                        useGlobalSpeedRatio = true;
                        VideoSpeedRatioStack.Visibility = Visibility.Collapsed;
                        VideoSpeedPreviousKeyframeButton.IsEnabled = VideoSpeedNextKeyframeButton.IsEnabled = false;
                        AddRemoveVideoSpeedKeyframeButton.Content = "+";
                    }
                }

                // Current model values are read first so that the writes below happen only when a
                // control value differs. Each query writes through a pointer into these locals.
                double speed = 1;
                double speedMultiplier = 1;
                double speedKeyframeAtCurrentPlayhead = 1;
                bool playbackBeginsInForwardDirection = true;
                editingSourceStoryboardSourceVisualVideo.GetSpeed(&speed);
                editingSourceStoryboardSourceVisualVideo.GetSpeedAtCurrentPlayheadLocationUnequivocal(&speedKeyframeAtCurrentPlayhead);
                editingSourceStoryboardSourceVisualVideo.GetSpeedMultiplier(&speedMultiplier);
                editingSourceStoryboardSourceVisualVideo.GetPlaybackBeginsInForwardDirection(&playbackBeginsInForwardDirection);

                if (setChanges)
                {
                    // The ratio slider's magnitude is turned into a multiplier by the log scale
                    // conversion. It is written only when the ramp controls are active and the
                    // value differs.
                    double actualSpeedMultiplierValue = Math.Abs(VideoSpeedRatioSlider.Value);
                    double speedMultiplierActual = Utils.LogSliderValueToMultiplier(actualSpeedMultiplierValue);
                    if (!useGlobalSpeedRatio && speedMultiplier != speedMultiplierActual)
                    {
                        editingSourceStoryboardSourceVisualVideo.SetSpeedMultiplier(speedMultiplierActual);
                    }

                    double actualPlaySpeedValue = Math.Abs(VideoPlaySpeedSlider.Value);
                    // The play speed slider gives an integer percentage, which is divided by 100
                    // into a speed factor; for example 250 becomes 2.5.
                    int playSpeedValueActual = Utils.LogSliderValueToPercentage(actualPlaySpeedValue);
                    double playSpeedActual = ((double)playSpeedValueActual)/100;
                    // A 0% setting is stored as 0.0001, so the clip never gets a speed of exactly
                    // zero.
                    if(playSpeedActual == 0)
                    {
                        playSpeedActual = .0001;
                    }

                    // These locals receive their values through pointers from the location queries
                    // below.
                    double currentSourceLocation = 0;
                    double inSourceLocation = 0;
                    double outSourceLocation = 0;
                    double currentPlaybackLocation = 0;
                    double inPlaybackLocation = 0;
                    double outPlaybackLocation = 0;

                    //Normalized playback locations are kept in playback playback location space vs ramped source playback locations.
                    ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).GetNormalizedPlayHeadLocation(&currentPlaybackLocation);
                    ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).GetNormalizedPointIn(&inPlaybackLocation);
                    ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).GetNormalizedPointOut(&outPlaybackLocation);

                    //Convert the working normalized playback locations into unramped source locations for management of delta changes upon the
                    //global speed slider. The normalized playback and the source playback locations will be different when speed ramping applies.
                    editingSourceStoryboardSourceVisualVideo.MapPlaybackLocationToSourceLocation(currentPlaybackLocation, &currentSourceLocation);
                    editingSourceStoryboardSourceVisualVideo.MapPlaybackLocationToSourceLocation(inPlaybackLocation, &inSourceLocation);
                    editingSourceStoryboardSourceVisualVideo.MapPlaybackLocationToSourceLocation(outPlaybackLocation, &outSourceLocation);

                    // Global mode compares against the asset's single speed, ramp mode against the
                    // keyframe speed at the playhead. In either case an unchanged value is not
                    // written.
                    if (useGlobalSpeedRatio && speed != playSpeedActual)
                    {
                        // The double-click flag redirects the value to the multiplier only for
                        // template-locked entries; for any other entry the plain speed still
                        // changes.
                        if (speedLabelDoubleClicked && editingSourceStoryboardSourceVisualVideo.IsEditingEntryExtractedFromTemplateLockedPlayList())
                        {
                            editingSourceStoryboardSourceVisualVideo.SetSpeedMultiplier(playSpeedActual); //Speed operations on clips folded into templates are relative to their configured speedMultipliers.
                        }
                        else
                        {
                            editingSourceStoryboardSourceVisualVideo.SetSpeed(playSpeedActual);
                        }
                    }
                    else if (!useGlobalSpeedRatio && speedKeyframeAtCurrentPlayhead != playSpeedActual)
                    {
                        editingSourceStoryboardSourceVisualVideo.SetSpeedKeyframeAtCurrentPlayheadLocationUnequivocal(playSpeedActual);
                    }

                    // The double-click flag is consumed by this one applied change, whichever
                    // branch ran.
                    speedLabelDoubleClicked = false;

                    if(setChanges)
                    {
                        // The optical flow checkbox state is passed to EngageKronos on each
                        // applied change, whether or not it changed.
                        editingSourceStoryboardSourceVisualVideo.EngageKronos(EnableOpticalFlowCheckBox.IsChecked == true);
                    }

                    //ONLY persist ReverseCheckBox changes with user interaction.
                    if(ReverseCheckBox.IsChecked == playbackBeginsInForwardDirection &&
                        setChanges != false)
                    {
                        editingSourceStoryboardSourceVisualVideo.SetPlaybackBeginsInForwardDirection(
                            (bool)!ReverseCheckBox.IsChecked);

                        // Template-locked entries skip the re-map, so the in and out written below
                        // are the playback locations read before the direction change.
                        if (!editingSourceStoryboardSourceVisualVideo.IsEditingEntryExtractedFromTemplateLockedPlayList())
                        {
                            //To maintain in/out at desired location in source coordinates after playback direction was changed.
                            editingSourceStoryboardSourceVisualVideo.MapSourceLocationToNormalizedPlaybackLocation(currentSourceLocation, &currentPlaybackLocation);
                            editingSourceStoryboardSourceVisualVideo.MapSourceLocationToNormalizedPlaybackLocation(inSourceLocation, &inPlaybackLocation);
                            editingSourceStoryboardSourceVisualVideo.MapSourceLocationToNormalizedPlaybackLocation(outSourceLocation, &outPlaybackLocation);
                        }
                    }
                    else
                    {   //To maintain in/out at desired location in source coordinates after ramped speed was changed.
                        editingSourceStoryboardSourceVisualVideo.MapSourceLocationToNormalizedPlaybackLocation(currentSourceLocation, &currentPlaybackLocation);
                        editingSourceStoryboardSourceVisualVideo.MapSourceLocationToNormalizedPlaybackLocation(inSourceLocation, &inPlaybackLocation);
                        editingSourceStoryboardSourceVisualVideo.MapSourceLocationToNormalizedPlaybackLocation(outSourceLocation, &outPlaybackLocation);
                    }

                    ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).SetNormalizedPointIn(inPlaybackLocation);
                    ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).SetNormalizedPointOut(outPlaybackLocation);

                    if (editingSourceStoryboardSourceVisualVideo.IsEditingEntryExtractedFromTemplateLockedPlayList())
                    {
                        //Allow given template entries to determine playhead termination by their in/out settings.
                        uint totalNumFramesPlayableForAsset = 1;
                        double deltaTermination = 0;
                        ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).GetNormalizedPointOut(&outPlaybackLocation);
                        ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).GetTotalNumPlayableFrames(&totalNumFramesPlayableForAsset);
                        if(totalNumFramesPlayableForAsset != 0)
                        {
                            // Two frames as a fraction of the normalized range: 200 playable
                            // frames give 0.01. A zero frame count leaves it at 0 instead of
                            // dividing by zero.
                            deltaTermination = 2.0 / totalNumFramesPlayableForAsset;
                        }

                        if (!setChanges)
                        {
                            if(currentPlaybackLocation <= outPlaybackLocation - deltaTermination)
                            {
                                ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).SetNormalizedPlayHeadLocation(currentPlaybackLocation);
                            }
                            else
                            {
                                double targetNormalizedPlayheadPos = inPlaybackLocation;
                                if(outPlaybackLocation - deltaTermination >= inPlaybackLocation)
                                {
                                    targetNormalizedPlayheadPos = outPlaybackLocation - deltaTermination;
                                }
                                ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).SetNormalizedPlayHeadLocation(targetNormalizedPlayheadPos);
                            }
                        }
                    }
                    else
                    {
                        ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).SetNormalizedPlayHeadLocation(currentPlaybackLocation);
                    }
                }
                
                // Runs on every call, not only with setChanges: the playlist frame under the
                // playhead is mapped to the asset's own frame index and kept in clipFrameIndex.
                uint currentPlaylistFrame = 0;
                ((VelsaDex.CFMediaPlayerPlayListManaged)playListAssetEditing).GetFrameIndexPlayHeadLocation(&currentPlaylistFrame);
                uint currentAssetFrame = 0;
                editingSourceStoryboardSourceVisualVideo.MapPlaybackFrameIndexToSourceFrameIndex(currentPlaylistFrame, &currentAssetFrame);
                clipFrameIndex = currentAssetFrame;

                // The video is refreshed after the model writes, so the shown frame follows the
                // new speed and playhead.
                if (mediaPlayer != null) mediaPlayer.RefreshVideo();

                //Now update GUI.
                if (playListUIControl != null)
                {
                    playListUIControl.RefreshBackPlate();
                    playListUIControl.Visualize();
                }

                //Now update GUI.
                sourceTemporalControl.SyncVisualHost();
                // The source timeline is redrawn, then
                // SourceTemporalControlSourcePropertiesUpdatedHandler runs so the dependent
                // controls pick up the changed properties.
                sourceTemporalControl.VisualizeCurrentState();
                SourceTemporalControlSourcePropertiesUpdatedHandler();

                //Set optical flow hidden at 100% play speed.
                double playSpeedSliderValue = Math.Abs(VideoPlaySpeedSlider.Value);
                // The slider is read again rather than the model, so the checkbox follows what the
                // control shows. A slider at 100% hides it; 99% or 101% shows it.
                int playSpeedSliderActual = Utils.LogSliderValueToPercentage(playSpeedSliderValue);
                if(playSpeedSliderActual != 100)
                {
                    EnableOpticalFlowCheckBox.Visibility = Visibility.Visible;
                }
                else
                {
                    EnableOpticalFlowCheckBox.Visibility = Visibility.Collapsed;
                }                
            }

            // Only the state on entry decides. If undo pushing was on when this call began, one
            // undo state is pushed for the program or source monitor, and only when the playlist
            // reports changed properties.
            if (currentUndoPushingState)
            {
                if (monitorState == MonitorState.Program ||
                    monitorState == MonitorState.Source)
                {
                    if (playList != null && playList.PropertiesHaveChanged()) //Only if playlist properties haved changed.
                    {
                        PushUndoState();
                    }
                }
            }

            // Restores the flag to its value on entry, also when no video asset was being edited.
            autoPushingUndoState = currentUndoPushingState;
        }

        /// <summary>
        /// Ignored when no player exists, or when another handler is already updating the controls.
        /// </summary>
        private void VideoPlaySpeedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (mediaPlayer == null)
            {
                return;
            }
            if (updateInhibit > 0)
            {
                return;
            }
            // Raised so that the text write below, which fires VideoPlaySpeedValue_TextChanged,
            // returns at once instead of applying the value twice.
            updateInhibit++;

            // The text box shows the slider position as a whole percentage.
            VideoPlaySpeedValue.Text = (Utils.LogSliderValueToPercentage(Math.Abs(VideoPlaySpeedSlider.Value))).ToString();

            UpdatePlaySpeedUI(true);

            updateInhibit--;
        }

        /// <summary>
        /// Steps down to the next lower "round" percentage. The step size depends on the range: 200
        /// above 1000, 100 above 500, 50 above 200, 10 above 30, 5 above 10, and 1 below that. For
        /// example, 1234 snaps to 1200, and 1200 goes to 1000.
        /// </summary>
        private void VideoPlaySpeedDecrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Raised so that the slider and text writes below do not re-enter through their change
            // handlers.
            updateInhibit++;
            int playSpeedPercentage = (Utils.LogSliderValueToPercentage(Math.Abs(VideoPlaySpeedSlider.Value)));
            // A value already on the grid drops to the previous grid point instead of staying
            // where it is.

            if(playSpeedPercentage > 1000)
            {
                // Subtracting the remainder leaves the value unchanged only when the remainder is
                // 0, that is, on the grid. 1000 is not above 1000, so it uses the 100 step of the
                // next range and goes to 900.
                if(playSpeedPercentage - (playSpeedPercentage % 200) == playSpeedPercentage)
                {
                    playSpeedPercentage -= 200;
                }
                else
                {
                    playSpeedPercentage -= (playSpeedPercentage % 200);
                }
            }
            else if(playSpeedPercentage > 500)
            {
                // Example: 700 is on the grid and drops to 600; 655 snaps to 600.
                if(playSpeedPercentage - (playSpeedPercentage % 100) == playSpeedPercentage)
                {
                    playSpeedPercentage -= 100;
                }
                else
                {
                    playSpeedPercentage -= (playSpeedPercentage % 100);
                }
            }
            else if(playSpeedPercentage > 200) 
            {
                // The thresholds use >, so 500 is stepped here by 50 to 450, while 501 falls to
                // 500 in the branch above.
                if(playSpeedPercentage - (playSpeedPercentage % 50) == playSpeedPercentage)
                {
                    playSpeedPercentage -= 50;
                }
                else
                {
                    playSpeedPercentage -= (playSpeedPercentage % 50);
                }
            }
            else if(playSpeedPercentage > 30)
            {
                // Example: 200 lands here and drops 10 to 190; 47 snaps to 40.
                if(playSpeedPercentage - (playSpeedPercentage % 10) == playSpeedPercentage)
                {
                    playSpeedPercentage -= 10;
                }
                else
                {
                    playSpeedPercentage -= (playSpeedPercentage % 10);
                }
            }
            else if(playSpeedPercentage > 10) 
            {
                // 30 itself uses the 5 step here, so 30 goes to 25 and 12 snaps to 10.
                if(playSpeedPercentage - (playSpeedPercentage % 5) == playSpeedPercentage)
                {
                    playSpeedPercentage -= 5;
                }
                else
                {
                    playSpeedPercentage -= (playSpeedPercentage % 5);
                }
            }
            else if(playSpeedPercentage > 0)
            {
                // From 10 down to 1 the value drops by exactly 1, so 10 goes to 9.
                --playSpeedPercentage;
            }
            else if(playSpeedPercentage == 0)
            {
                // 0 stays 0, so 0% is the lowest setting these buttons reach.
                playSpeedPercentage = 0;
            }

            // The slider is moved first and the text second. Both change handlers are muted by
            // updateInhibit, so UpdatePlaySpeedUI below is the single place the value is applied.
            VideoPlaySpeedSlider.Value = Utils.LogSliderPercentageToValue(playSpeedPercentage);
            VideoPlaySpeedValue.Text = playSpeedPercentage.ToString();

            UpdatePlaySpeedUI(true);

            updateInhibit--;
        }

        /// <summary>
        /// This mirrors the decrement. The value is raised to the next multiple of the step for
        /// its range. For example, 1000 goes to 1200, and 45 goes to 50.
        /// </summary>
        private void VideoPlaySpeedIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        { 
            updateInhibit++;
            int playSpeedPercentage = (Utils.LogSliderValueToPercentage(Math.Abs(VideoPlaySpeedSlider.Value)));

            // Increment thresholds use >=, unlike the decrement's >, so a boundary value steps up
            // by the larger step: 1000 goes up by 200 but down by 100.
            if(playSpeedPercentage >= 1000)
            {
                // Adding the step minus the remainder rounds up to the next multiple. On the grid
                // the remainder is 0 and a full step is added, so 1400 becomes 1600. Off the grid,
                // 1234 has a remainder of 34, gains 166 and becomes 1400.
                if(playSpeedPercentage + 200 - (playSpeedPercentage % 200) == playSpeedPercentage)
                {
                    playSpeedPercentage += 200;
                }
                else
                {
                    playSpeedPercentage += (200 - (playSpeedPercentage % 200));
                }
            }
            else if(playSpeedPercentage >= 500) 
            {
                // Example: 500 rises to 600, and 555 rises to 600.
                if(playSpeedPercentage + 100 - (playSpeedPercentage % 100) == playSpeedPercentage)
                {
                    playSpeedPercentage += 100;
                }
                else
                {
                    playSpeedPercentage += (100 - (playSpeedPercentage % 100));
                }
            }
            else if(playSpeedPercentage >= 200)
            {
                // Example: 200 rises to 250, and 210 rises to 250.
                if(playSpeedPercentage + 50 - (playSpeedPercentage % 50) == playSpeedPercentage)
                {
                    playSpeedPercentage += 50;
                }
                else
                {
                    playSpeedPercentage += (50 - (playSpeedPercentage % 50));
                }
            }
            else if(playSpeedPercentage >= 30) 
            {
                // Example: 30 rises to 40, and 33 rises to 40.
                if(playSpeedPercentage + 10 - (playSpeedPercentage % 10) == playSpeedPercentage)
                {
                    playSpeedPercentage += 10;
                }
                else
                {
                    playSpeedPercentage += (10 - (playSpeedPercentage % 10));
                }
            }
            else if(playSpeedPercentage >= 10)
            {
                // Example: 10 rises to 15, and 12 rises to 15.
                if(playSpeedPercentage + 5 - (playSpeedPercentage % 5) == playSpeedPercentage)
                {
                    playSpeedPercentage += 5;
                }
                else
                {
                    playSpeedPercentage += (5 - (playSpeedPercentage % 5));
                }
            }
            else if(playSpeedPercentage >= 0) 
            {
                // Values 0 through 9 rise by 1.
                ++playSpeedPercentage;
            }

            VideoPlaySpeedSlider.Value = Utils.LogSliderPercentageToValue(playSpeedPercentage);
            VideoPlaySpeedValue.Text = playSpeedPercentage.ToString();

            UpdatePlaySpeedUI(true);
            
            updateInhibit--;
        }

        private void VideoSpeedRatioSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (mediaPlayer == null)
            {
                return;
            }

            if (updateInhibit > 0)
            {
                return;
            }
            updateInhibit++;
            // The ratio box shows the multiplier with two decimals. Its TextChanged handler is
            // muted by updateInhibit, so this write does not apply the value again.
            VideoSpeedRatioValue.Text = Utils.LogSliderValueToMultiplier(Math.Abs(VideoSpeedRatioSlider.Value)).ToString("0.00");

            UpdatePlaySpeedUI(true);
            updateInhibit--;
        }

        private void VideoSpeedRatioValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (updateInhibit > 0)
            {
                return;
            }

            updateInhibit++;

            int newVideoSpeedRatioValueText = 100;
            try //to convert underlying system value to local cast.
            {
                // The typed multiplier is scaled by 100 to a whole percentage, so "1.5" becomes
                // 150 and "0.333" rounds to 33.
                newVideoSpeedRatioValueText = (int)Math.Round(Convert.ToDouble(VideoSpeedRatioValue.Text) * 100);
            }
            catch
            {
                // Text that cannot be read as a number, such as an empty box, falls back to 100, a
                // multiplier of 1.00.
                newVideoSpeedRatioValueText = 100;
            }

            // Clamping to 0 through 10000 limits the multiplier to 0.00 through 100.00.
            if (newVideoSpeedRatioValueText > 10000) //(10000-FinalProductArtificialLimit)/100
            {
                newVideoSpeedRatioValueText = 10000;
            }
            if (newVideoSpeedRatioValueText < 0)
            {
                newVideoSpeedRatioValueText = 0;
            }

            // Setting the slider fires VideoSpeedRatioSlider_ValueChanged, which returns at once
            // because the counter is raised; UpdatePlaySpeedUI below applies the value instead.
            VideoSpeedRatioSlider.Value = Utils.LogSliderPercentageToValue(newVideoSpeedRatioValueText);

            UpdatePlaySpeedUI(true);
            mediaPlayerRefreshVideo();
            
            updateInhibit--;
        }

        /// <summary>
        /// Same stepping as the play speed decrement.
        /// For example, 1200 % 200 is 0, so it drops to 1000. 1234 snaps to 1200.
        /// </summary>
        private void VideoSpeedRatioDecrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            updateInhibit++;
            // Uses the same counter guard and steps as the play speed buttons. The ratio is
            // handled as a percentage, so 150 means a multiplier of 1.50.
            int videoSpeedRatio = (Utils.LogSliderValueToPercentage(Math.Abs(VideoSpeedRatioSlider.Value)));

            if (videoSpeedRatio > 1000)
            {
                if (videoSpeedRatio - (videoSpeedRatio % 200) == videoSpeedRatio)
                {
                    videoSpeedRatio -= 200;
                }
                else
                {
                    videoSpeedRatio -= (videoSpeedRatio % 200);
                }
            }
            else if (videoSpeedRatio > 500)
            {
                if (videoSpeedRatio - (videoSpeedRatio % 100) == videoSpeedRatio)
                {
                    videoSpeedRatio -= 100;
                }
                else
                {
                    videoSpeedRatio -= (videoSpeedRatio % 100);
                }
            }
            else if (videoSpeedRatio > 200)
            {
                if (videoSpeedRatio - (videoSpeedRatio % 50) == videoSpeedRatio)
                {
                    videoSpeedRatio -= 50;
                }
                else
                {
                    videoSpeedRatio -= (videoSpeedRatio % 50);
                }
            }
            else if (videoSpeedRatio > 30)
            {
                if (videoSpeedRatio - (videoSpeedRatio % 10) == videoSpeedRatio)
                {
                    videoSpeedRatio -= 10;
                }
                else
                {
                    videoSpeedRatio -= (videoSpeedRatio % 10);
                }
            }
            else if (videoSpeedRatio > 10)
            {
                if (videoSpeedRatio - (videoSpeedRatio % 5) == videoSpeedRatio)
                {
                    videoSpeedRatio -= 5;
                }
                else
                {
                    videoSpeedRatio -= (videoSpeedRatio % 5);
                }
            }
            else if (videoSpeedRatio > 0)
            {
                --videoSpeedRatio;
            }
            else if (videoSpeedRatio == 0)
            {
                videoSpeedRatio = 0;
            }

            VideoSpeedRatioSlider.Value = Utils.LogSliderPercentageToValue(videoSpeedRatio);
            // Shown as the multiplier with two decimals: 95 becomes "0.95".
            VideoSpeedRatioValue.Text = (((double)(videoSpeedRatio)) / 100).ToString("0.00");

            UpdatePlaySpeedUI(true);

            updateInhibit--;
        }

        /// <summary>
        /// Same stepping as the play speed increment. For example, 1000 %
        /// 200 is 0, so 200 is added, which gives 1200. 1001 gives 1200.
        /// </summary>
        private void VideoSpeedRatioIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            updateInhibit++;
            // At the low end, 0 rises to 1, which is shown as "0.01".
            int videoSpeedRatio = (Utils.LogSliderValueToPercentage(Math.Abs(VideoSpeedRatioSlider.Value)));

            if (videoSpeedRatio >= 1000)
            {
                if (videoSpeedRatio + 200 - (videoSpeedRatio % 200) == videoSpeedRatio)
                {
                    videoSpeedRatio += 200;
                }
                else
                {
                    videoSpeedRatio += (200 - (videoSpeedRatio % 200));
                }
            }
            else if (videoSpeedRatio >= 500)
            {
                if (videoSpeedRatio + 100 - (videoSpeedRatio % 100) == videoSpeedRatio)
                {
                    videoSpeedRatio += 100;
                }
                else
                {
                    videoSpeedRatio += (100 - (videoSpeedRatio % 100));
                }
            }
            else if (videoSpeedRatio >= 200)
            {
                if (videoSpeedRatio + 50 - (videoSpeedRatio % 50) == videoSpeedRatio)
                {
                    videoSpeedRatio += 50;
                }
                else
                {
                    videoSpeedRatio += (50 - (videoSpeedRatio % 50));
                }
            }
            else if (videoSpeedRatio >= 30)
            {
                if (videoSpeedRatio + 10 - (videoSpeedRatio % 10) == videoSpeedRatio)
                {
                    videoSpeedRatio += 10;
                }
                else
                {
                    videoSpeedRatio += (10 - (videoSpeedRatio % 10));
                }
            }
            else if (videoSpeedRatio >= 10)
            {
                if (videoSpeedRatio + 5 - (videoSpeedRatio % 5) == videoSpeedRatio)
                {
                    videoSpeedRatio += 5;
                }
                else
                {
                    videoSpeedRatio += (5 - (videoSpeedRatio % 5));
                }
            }
            else if (videoSpeedRatio >= 0)
            {
                ++videoSpeedRatio;
            }

            VideoSpeedRatioSlider.Value = Utils.LogSliderPercentageToValue(videoSpeedRatio);
            VideoSpeedRatioValue.Text = (((double)(videoSpeedRatio)) / 100).ToString("0.00");

            UpdatePlaySpeedUI(true);

            updateInhibit--;
        }

        private void TemplateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (TemplateComboBox.SelectedIndex)
            {
                case (int)TemplateComboBoxIndeces.TitleTemplate:
                    break;
                case (int)TemplateComboBoxIndeces.NoTemplate:
                    break;
                default:
                    break; 
            }
        }

        public void ProcessCommandArgs()
        {
            // Element 0 of the returned array is the program path, so the overload only acts on
            // element 1.
            string[] args = Environment.GetCommandLineArgs();
            ProcessCommandArgs(args);
        }

        public void ProcessCommandArgs(string[] args)
        {
            // Blocks the calling thread, polling every 100 ms, until the playlist control reports
            // it has loaded; nothing below runs before that.
            while (!bPlaylistUIControlLoaded)
            {
                Thread.Sleep(100);
            }

            // Only args[1] is used, and any further arguments are ignored. The extension tests are
            // case-sensitive and the file must exist; otherwise nothing is loaded, but autosave is
            // still configured at the end.
            if (args.Length > 1)
            {
                MessageBoxResult result;

                string arg = args[1];
                if (arg.EndsWith(".gcs") && File.Exists(arg))
                {
                    // The prompt appears only when clips, edits, queued conversions or storyboard
                    // entries exist.
                    if (clipList.Count > 0 ||
                        editList.Count > 0 ||
                        conversionQueue.Count > 0 ||
                        (playList != null && !playList.IsEmpty())) //Only ask when changes were made.
                    {
                        result = System.Windows.MessageBox.Show("Do you wish to save your existing project first?", "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                        // Cancel, or a save that returns false, leaves without loading and without
                        // the ConfigureAutoSave call at the end.
                        if (result == MessageBoxResult.Cancel)
                        {
                            return;
                        }

                        if (result == MessageBoxResult.Yes)
                        {
                            if (!SaveProject())
                            {
                                return;
                            }
                        }
                    }

                    // The loading window and the project load both run through the window's
                    // Dispatcher, and the window is closed once LoadProjectFilesJSON returns.
                    Dispatcher.Invoke(() =>
                    {
                        //Display Loading Window
                        LoadingProgressWindow lpw = new LoadingProgressWindow();
                        lpw.Show();

                        LoadProjectFilesJSON(arg);

                        //Close Window Once Complete
                        lpw.Close();
                    });                   
                }
                else if (arg.EndsWith(".tmp") && File.Exists(arg))
                {
                    //now loading a temporary file locked to this session that backs up import state. 
                    LoadImporterJSONFile(arg);
                }
                else if (arg.EndsWith(".gpt") && File.Exists(arg))
                {
                    // Same loading window pattern as the project branch, here for a template file.
                    Dispatcher.Invoke(() =>
                    {
                        //Display Loading Window
                        LoadingProgressWindow lpw = new LoadingProgressWindow();
                        lpw.Show();

                        LoadTemplateFile(arg);

                        //Close Window Once Complete
                        lpw.Close();
                    });
                }
                else if (arg.EndsWith(".gptz") && File.Exists(arg))
                {
                    Dispatcher.Invoke(() =>
                    {

                        Process process = new Process();
                        // The file is handed to Process.Start by its path.
                        process.StartInfo.FileName = arg;
                        process.Start();

                        //wait a max of 2 seconds for the unzip to complete
                        for (int i = 0; !process.HasExited && i < 20; i++)
                            Thread.Sleep(100);

                        // LoadTemplate runs whether or not the process has exited within those 20
                        // polls.
                        LoadTemplate();
                    });
                }
            }
            else
            {
                //Try to load up autosave file
                CheckForExistingAutoSaveFile();
            }

            // Reached after any load, after an unrecognized or missing file, and after the
            // autosave check.
            ConfigureAutoSave(true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The prompts depend on the workflow state at load time. The import state shows the
            // start prompt and tutorial, and the edit state may open the template browser.
            if (WorkflowState.S_IMPORT == currentState)
            {
                if (bShowGdaPrompt)
                {
                    Process[] localByName = Process.GetProcessesByName("Quik");
                    // The start prompt appears only when no process with that name is running. Its
                    // dialog is modal and owned by this window, and its don't-show option clears
                    // bShowGdaPrompt.
                    if (localByName.Length == 0)
                    {
                        //prompt to instruct user to load GDA
                        GetStartedJalteTorWindow g = new GetStartedJalteTorWindow();
                        g.Owner = this;
                        g.ShowDialog();

                        if (g.DontShowAgain)
                        {
                            bShowGdaPrompt = false;
                        }
                    }
                }

                if (bShowImportTutorial)
                {
                    ShowImportTutorial();
                }
            }

            if (WorkflowState.S_EDIT == currentState)
            {
                // The browser opens only when it is enabled and has not yet been shown.
                if (bShowTemplateBrowser && !bHasShownTemplateBrowser)
                {
                    LoadTemplate();
                }
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {

        }

        private void VideoPlaySpeedValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (updateInhibit > 0)
            {
                return;
            }
            updateInhibit++;

            int newVideoPlaySpeedValueText = 100;
            try //to convert underlying system value to local cast.
            {
                // Integer-only parse: text such as "1.5" or an empty box falls back to 100%.
                newVideoPlaySpeedValueText = Convert.ToInt32(VideoPlaySpeedValue.Text);
            }
            catch
            {
                newVideoPlaySpeedValueText = 100;
            }

            // Clamped to 0 through 10000 percent before the slider moves. The slider's change
            // handler is muted by the counter.
            if (newVideoPlaySpeedValueText > 10000) //(10000-FinalProductArtificialLimit)/100
            {
                newVideoPlaySpeedValueText = 10000;
            }
            if (newVideoPlaySpeedValueText < 0)
            {
                newVideoPlaySpeedValueText = 0;
            }

            VideoPlaySpeedSlider.Value = Utils.LogSliderPercentageToValue(newVideoPlaySpeedValueText);
            UpdatePlaySpeedUI(true);
            mediaPlayerRefreshVideo();
            
            updateInhibit--;
        }

        private void VideoAudioLevelValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }

        private void VideoAudioFadeInSlider_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }

        private void sourceTemporalControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any left press on the source timeline stops playback first.
            if (Playing)
            {
                StopPlay();
            }
        }

        private void SpeedHalf_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            double value = Math.Abs(VideoPlaySpeedSlider.Value);
            updateInhibit++;
            // The raw slider position is turned into a percentage inline as 10 to the power of the
            // position, times 10, rounded, minus 10. A position of 1 would give 90, so positions
            // from 1 up to 1.05 are forced to exactly 100.
            int valuer = (int)(Math.Pow(10, value) * 10 + 0.5) - 10;
            if (value >= 1 && value < 1.05)
            {
                valuer = 100;
            }
            // Ranges around common settings snap to fixed halves: 10 to 14 give 5, 20 to 36 give
            // 10, 40 to 66 give 25, and 80 to 126 give 50, so 100% halves to 50%.
            if (valuer >= 10 && valuer < 15)
            {
                valuer = 5;
            }
            else if (valuer >= 20 && valuer < 37)
            {
                valuer = 10;
            }
            else if (valuer >= 40 && valuer < 67)
            {
                valuer = 25;
            }
            else if (valuer >= 80 && valuer < 127)
            {
                valuer = 50;
            }
            else if (valuer >= 400)
            {
                // From 400% up, the value is rounded to the nearest hundred and halved: 450
                // becomes 5 hundreds, then 250; 1234 becomes 12 hundreds, then 600.
                valuer += 50;
                valuer /= 100;
                valuer *= 50;
            }
            else
            {
                // Every other value is halved with integer division: 150 gives 75, 17 gives 8, and
                // 1 gives 0.
                valuer /= 2;
            }

            VideoPlaySpeedSlider.Value = Utils.LogSliderPercentageToValue(valuer);
            VideoPlaySpeedValue.Text = valuer.ToString();

            UpdatePlaySpeedUI(true);
            updateInhibit--;
            mediaPlayerRefreshVideo();
        }

        private void SpeedDouble_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            updateInhibit++;
            double value = Math.Abs(VideoPlaySpeedSlider.Value);
            // Unlike SpeedHalf, the percentage comes from Utils.LogSliderValueToPercentage. A
            // position from 1 up to 1.05 is still forced to 100.
            int valuer = Utils.LogSliderValueToPercentage(value);

            if (value >= 1 && value < 1.05)
            {
                valuer = 100;
            }
            // 0 goes to 1 rather than staying at 0. 4 jumps to 10, 10 to 14 go to 25, 20 to 29 go
            // to 50, and 40 to 59 go to 100.
            if (valuer == 0)
            {
                valuer = 1;
            }
            else if (valuer == 4)
            {
                valuer = 10;
            }
            else if (valuer >= 10 && valuer < 15)
            {
                valuer = 25;
            }
            else if (valuer >= 20 && valuer < 30)
            {
                valuer = 50;
            }
            else if (valuer >= 40 && valuer < 60)
            {
                valuer = 100;
            }
            else if (valuer >= 200)
            {
                // From 200% up, the value is rounded to the nearest hundred and doubled: 250
                // becomes 3 hundreds, then 600; 200 becomes 400.
                valuer += 50;
                valuer /= 100;
                valuer *= 200;
            }
            else
            {
                // Every other value simply doubles: 75 gives 150, and 3 gives 6.
                valuer *= 2;
            }

            // Capped at 10000, so 6000 first becomes 12000 and is then cut to 10000.
            if (valuer > 10000)
            {
                valuer = 10000;
            }
            VideoPlaySpeedSlider.Value = Utils.LogSliderPercentageToValue(valuer);
            VideoPlaySpeedValue.Text = valuer.ToString();

            UpdatePlaySpeedUI(true);
            updateInhibit--;
            mediaPlayerRefreshVideo();
        }

        private void EnableOpticalFlowCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox carries no value of its own here. UpdatePlaySpeedUI(true) reads every
            // checkbox and slider, so each click reapplies all the speed controls.
            updateInhibit++;

            UpdatePlaySpeedUI(true);
             
            updateInhibit--;
            mediaPlayerRefreshVideo();
        }

        private void ReverseCheckBox_Click(object sender, RoutedEventArgs e)
        {
            updateInhibit++;

            // UpdatePlaySpeedUI reads the reverse box itself and writes the direction only when
            // the box and the model disagree.
            UpdatePlaySpeedUI(true);
            
            updateInhibit--;
            mediaPlayerRefreshVideo();
        }        

        private void IgnoreSpeedRampCheckBox_Click(object sender, RoutedEventArgs e)
        {
            updateInhibit++;

            // The ignore-ramp state is written inside UpdatePlaySpeedUI, and only for
            // template-locked entries.
            UpdatePlaySpeedUI(true);

            updateInhibit--;
            mediaPlayerRefreshVideo();
        }        

        private void ClearStoryboardMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The prompt appears only when the storyboard has entries. Cancel, or a save that
            // returns false, leaves the storyboard as it is.
            if (playList != null && !playList.IsEmpty()) //Only ask when changes were made.
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("This will clear your storyboard and cannot be undone.\nDo you wish to save your existing project first?", "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }

                if (result == MessageBoxResult.Yes)
                {
                    if (!SaveProject())
                    {
                        return;
                    }
                }
            }

            ClearStoryboard();
        }

        private void LoopToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) state counts as not looping.
            looping = LoopToggleButton.IsChecked == true;
        }

        private void VideoSpeedNextKeyframeButton_Click(object sender, RoutedEventArgs e)
        {
            MoveToSubsequentSpeedKeyframe((int)MoveKeyframeDirection.FORWARD);
        }

        private void VideoSpeedPreviousKeyframeButton_Click(object sender, RoutedEventArgs e)
        {
            MoveToSubsequentSpeedKeyframe((int)MoveKeyframeDirection.REVERSE);
        }

        private void AddRemoveVideoSpeedKeyframeButton_Click(object sender, RoutedEventArgs e)
        {
            // The label set by UpdatePlaySpeedUI is the state: "+" adds a keyframe at the
            // playhead, and any other label removes the keyframe there.
            if (((string)AddRemoveVideoSpeedKeyframeButton.Content) == "+")
            {
                VideoSpeedAddKeyframe();
            }
            else
            {
                VideoSpeedRemoveKeyframe();
            }
        }

        private void ResetSpeedKeyframesButton_Click(object sender, RoutedEventArgs e)
        {
            VideoSpeedKeyframesReset();
        }

        private void VideoSpeedKeyframesReset()
        {
            // The player is paused before the ramp is touched; for a non-video asset the method
            // stops with the player left paused.
            if (mediaPlayer != null)
            {
                mediaPlayer.SetPlaySpeed(0);
            }
            VelsaDex.CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged editingSourceStoryboardSourceVisualVideo =
                playListAssetEditing as VelsaDex.CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
            if (editingSourceStoryboardSourceVisualVideo == null) return;

            // After the reset, UpdatePlaySpeedUI(true) writes the current slider and checkbox
            // values back into the reset asset.
            editingSourceStoryboardSourceVisualVideo.ResetRampedSpeedToDefault();
            UpdatePlaySpeedUI(true);
        }

        private unsafe void VideoSpeedAddKeyframe()
        {
            // Adds or replaces the speed keyframe under the playhead, keeping playhead, in and out
            // on the same source locations.
            if (mediaPlayer != null)
            {
                mediaPlayer.SetPlaySpeed(0);
            }

            VelsaDex.CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged editingSourceStoryboardSourceVisualVideo =
                playListAssetEditing as VelsaDex.CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
            if (editingSourceStoryboardSourceVisualVideo == null) return;

            double currentSourceLocation = 0;
            double inSourceLocation = 0;
            double outSourceLocation = 0;
            double currentNormalizedPlaybackLocation = 0;
            double inNormalizedPlaybackLocation = 0;
            double outNormalizedPlaybackLocation = 0;
            // The keyframe value comes from the play speed slider, read through the multiplier
            // conversion.
            double speedMultiplierActual = Utils.LogSliderValueToMultiplier(VideoPlaySpeedSlider.Value);

            ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).GetNormalizedPlayHeadLocation(&currentNormalizedPlaybackLocation);
            ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).GetNormalizedPointIn(&inNormalizedPlaybackLocation);
            ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).GetNormalizedPointOut(&outNormalizedPlaybackLocation);
            // Positions are captured in source coordinates before the keyframe changes the ramp,
            // because the playback-to-source mapping changes with it.
            editingSourceStoryboardSourceVisualVideo.MapPlaybackLocationToSourceLocation(currentNormalizedPlaybackLocation, &currentSourceLocation);
            editingSourceStoryboardSourceVisualVideo.MapPlaybackLocationToSourceLocation(inNormalizedPlaybackLocation, &inSourceLocation);
            editingSourceStoryboardSourceVisualVideo.MapPlaybackLocationToSourceLocation(outNormalizedPlaybackLocation, &outSourceLocation);

            editingSourceStoryboardSourceVisualVideo.SetSpeedKeyframeAtCurrentPlayheadLocationUnequivocal(speedMultiplierActual);

            // Each position is mapped back through the new ramp, so it lands on the same source
            // location it had before the keyframe was set.
            editingSourceStoryboardSourceVisualVideo.MapSourceLocationToNormalizedPlaybackLocation(currentSourceLocation, &currentNormalizedPlaybackLocation);
            editingSourceStoryboardSourceVisualVideo.MapSourceLocationToNormalizedPlaybackLocation(inSourceLocation, &inNormalizedPlaybackLocation);
            editingSourceStoryboardSourceVisualVideo.MapSourceLocationToNormalizedPlaybackLocation(outSourceLocation, &outNormalizedPlaybackLocation);
            ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).SetNormalizedPlayHeadLocation(currentNormalizedPlaybackLocation);
            ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).SetNormalizedPointIn(inNormalizedPlaybackLocation);
            ((VelsaDex.CFMediaPlayerPlayListManaged)editingSourceStoryboardSourceVisualVideo).SetNormalizedPointOut(outNormalizedPlaybackLocation);

            playListUIControl.RefreshBackPlate();
            playListUIControl.Visualize();
            sourceTemporalControl.VisualizeCurrentState();

            mediaPlayer.RefreshVideo();
            // The controls are refreshed with setChanges false, so the asset is only read back
            // into the controls and no slider value is written into it.
            UpdatePlaySpeedUI();
            UpdateVideoUI();
        }
    }
}
