/*
 * Manages undo and redo for the playlist editor, the removal and navigation of speed keyframes,
 * and a few preference and display handlers. PushUndoState and PlayListPropertiesChanged store a
 * new playlist initialised from the live one, together with the current selection, on undoStack.
 * RetrieveUndoState and RetrieveRedoState pull a stored state, and RestoreState rebuilds playList
 * from it, rescales the play head to the new frame rate, re-registers notifications, reselects an
 * entry and hands the list to the media player. Programmatic changes to UI controls are wrapped in
 * increments and decrements of the shared updateInhibit counter.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Media;
using VelsaDex;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Removes the speed keyframe at the play head, if one is there, and keeps the play head on
        /// the same source frame.
        /// </summary>
        void VideoSpeedRemoveKeyframe()
        {
            if (mediaPlayer != null)
            {
                // Sets the play speed to 0 before the storyboard is edited.
                mediaPlayer.SetPlaySpeed(0);
            }
            CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged assetSourceVideoEditingStoryboard = (playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged);
            if (assetSourceVideoEditingStoryboard != null)
            {
                // First map the asset frame index to the editing frame index using the old speed.
                // Normally you would call Playlist.GetNormalizedPlayHead.  However, Speed Keyframes
                // can only be set within a Source asset so we need to map it to source space.
                double playListFrameIndex = 0.0;
                // The source-space frame is the value kept fixed across the removal. The
                // playback-space index is derived from it again afterward.
                double assetFrameIndex = 0.0;
                assetSourceVideoEditingStoryboard.GetNormalizedPlayHeadLocation(out playListFrameIndex);
                assetSourceVideoEditingStoryboard.MapPlaybackLocationToSourceLocation(playListFrameIndex, out assetFrameIndex);

                if (assetSourceVideoEditingStoryboard.CurrentPlayheadLocationIsSpeedKeyframeUnequivocal())
                {
                    assetSourceVideoEditingStoryboard.RemoveSpeedKeyframeAtCurrentPlayheadLocationUnequivocal();
                    // After removal there is no keyframe at the play head, so the button offers to
                    // add one.
                    AddRemoveVideoSpeedKeyframeButton.Content = "+";

                    uint speedNodeCount = 0;
                    assetSourceVideoEditingStoryboard.GetRampedSpeedNodeCount(out speedNodeCount);
                    // With at most one ramp node left there is no ramp, so the multiplier is reset
                    // to 1.0 (normal speed).
                    if (speedNodeCount <= 1)
                    {
                        assetSourceVideoEditingStoryboard.SetSpeedMultiplier(1.0);
                    }
                }

                // Finally map back the asset frame index to the edited frame index using the new
                // speed.  Normally you would call Playlist.SetNormalizedPlayHead.  However, Speed
                // Keyframes can only be set within a Source asset so we need to map it to source
                // space.
                assetSourceVideoEditingStoryboard.MapSourceLocationToNormalizedPlaybackLocation(assetFrameIndex, out playListFrameIndex);
                assetSourceVideoEditingStoryboard.SetNormalizedPlayHeadLocation(playListFrameIndex);
                playListUIControl.RefreshBackPlate();
                playListUIControl.Visualize();
                sourceTemporalControl.VisualizeCurrentState();

                mediaPlayer.RefreshVideo();

                UpdatePlaySpeedUI(false);
                UpdateVideoUI();
            }
        }

        /// <summary>
        /// Jumps the play head to the adjacent speed keyframe. The direction argument is passed
        /// straight to the storyboard, then the speed readouts are synced to the speed at the new
        /// location.
        /// </summary>
        void MoveToSubsequentSpeedKeyframe(int direction)
        {
            CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged assetSourceVideoEditingStoryboard = (playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged);
            if (assetSourceVideoEditingStoryboard != null)
            {
                double playListFrameIndex = 0.0;
                assetSourceVideoEditingStoryboard.GetNormalizedPlaybackLocationOfNextSpeedKeyframeUnequivocal(direction, out playListFrameIndex);
                assetSourceVideoEditingStoryboard.SetNormalizedPlayHeadLocation(playListFrameIndex, true);
                playListUIControl.RefreshBackPlate();
                playListUIControl.Visualize();
                sourceTemporalControl.VisualizeCurrentState();

                double playbackSpeedMultiplier = 1.0;
                assetSourceVideoEditingStoryboard.GetSpeedAtCurrentPlayheadLocationUnequivocal(out playbackSpeedMultiplier);
                // Increments and decrements are paired, so the counter returns to its prior value
                // and nested brackets stack.
                updateInhibit++;
                // Shown as a whole percentage. For example, a multiplier of 1.5 gives 150 and
                // 0.333 gives 33.
                VideoPlaySpeedValue.Text = ((uint)Math.Round(playbackSpeedMultiplier * 100.0)).ToString();
                // The slider uses a logarithmic scale, so Utils converts the multiplier to the
                // slider's value.
                VideoPlaySpeedSlider.Value = Utils.LogSliderMultiplierToValue(playbackSpeedMultiplier);
                updateInhibit--;

                mediaPlayer.RefreshVideo();
                UpdatePlaySpeedUI(false);
            }
        }

        void VideoSpeedRatioLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the label resets the ratio slider to 1.0.
            VideoSpeedRatioSlider.Value = 1.0;
        }

        void LoadTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            LoadTemplate();
        }

        void PushUndoState()
        {
            // Without forcing, a snapshot is stored only if the playlist reports changed
            // properties.
            PushUndoState(false);
        }
        /// <summary>
        /// Stores a snapshot only in Source or Program monitor state with a playlist present.
        /// forceStatePush pushes even when nothing is flagged as changed.
        /// </summary>
        void PushUndoState(bool forceStatePush)
        {
            StopPlay(true, false);

            switch (monitorState)
            {
                case MonitorState.Source:
                case MonitorState.Program:
                    if (playList != null)
                    {
                        if (forceStatePush || playList.PropertiesHaveChanged())
                        {
                            int listType = 0;
                            UInt32 trackIndex = 0;
                            UInt32 entryIndex = 0;
                            if (playListAssetEditing != null)
                            {
                                // Records the current selection so that a later restore can
                                // reselect the same entry.
                                playListAssetEditing.GetSelectionIdentifiers(out listType, out trackIndex, out entryIndex, true);
                            }
                            // The changed flag is cleared before pushing, so the next push needs a
                            // fresh change or a forced call.
                            playList.ClearPropertiesHaveChanged();

                            CFMediaPlayerPlayListStoryboardManaged playListCopy = new CFMediaPlayerPlayListStoryboardManaged();
                            playListCopy.InitManaged(playList);
                            // The snapshot is a separate playlist instance initialised from the
                            // live one, paired with the selection identifiers.
                            undoStack.PushState(new CFMediaPlayerUndoState(playListCopy, new CFMediaPlayerUndoStatePlayListStateIdentifier((PlayListType)listType, trackIndex, entryIndex)));
                        }
                    }
                    break;
                // In SourceBin state no snapshot is stored, forced or not.
                case MonitorState.SourceBin:
                    // Unsupported for now
                    break;
            }
        }
        void RetrieveUndoState()
        {
            StopPlay(true, true);

            // A null result means the stack has nothing to undo, and the user hears a beep
            // instead.
            CFMediaPlayerUndoState state = undoStack.RetrieveUndoState();
            if (state != null)
            {
                RestoreState(state, RestoreType.Undo);
            }
            else
            {
                SystemSounds.Beep.Play();
            }
        }
        void RetrieveRedoState()
        {
            StopPlay(true, true);

            // Same as undo, but in the redo direction. A null result also beeps.
            CFMediaPlayerUndoState state = undoStack.RetrieveRedoState();
            if (state != null)
            {
                RestoreState(state, RestoreType.Redo);
            }
            else
            {
                SystemSounds.Beep.Play();
            }
        }
        /// <summary>
        /// Replaces the live playlist with the one held in an undo state. States whose identifier
        /// is not a playlist identifier are ignored.
        /// </summary>
        void RestoreState(CFMediaPlayerUndoState state, RestoreType restoreType)
        {
            if (state == null)
            {
                return;
            }

            CFMediaPlayerUndoStatePlayListStateIdentifier playListState = state.StateIdentifier() as CFMediaPlayerUndoStatePlayListStateIdentifier;
            if (playListState != null)
            {
                CFMediaPlayerPlayListStoryboardManaged playListCopy = state.State() as CFMediaPlayerPlayListStoryboardManaged;
                // A null stored state is accepted and restores to having no playlist at all.
                if (playListCopy != null || state.State() == null)
                {
                    int listType = 0;
                    UInt32 trackIndex = 0;
                    UInt32 entryIndex = 0;
                    UInt32 oldPlayRate = 0;
                    UInt32 oldPlayScale = 0;
                    UInt32 newPlayRate = 0;
                    UInt32 newPlayScale = 0;
                    UInt32 frameIndex = 0;
                    UInt32 totalNumPlayableFrames = 0;
                    if (playListAssetEditing != null)
                    {
                        // Captures the selection before the editing playlist is released, for the
                        // Undo branch below.
                        playListAssetEditing.GetSelectionIdentifiers(out listType, out trackIndex, out entryIndex, true);
                    }
                    // The editing playlist belongs to the current playList, so it is detached from
                    // the temporal control and released before playList is replaced.
                    if (playListAssetEditing != null)
                    {
                        sourceTemporalControl.PlayListAssetEditing = null;
                        if (playList != null)
                        {
                            playList.ReleaseAssetEditingPlayList(playListAssetEditing);
                        }
                        playListAssetEditing = null;
                    }
                    if (playList != null)
                    {
                        // Rate, scale and play head come from the list being replaced. If there is
                        // none, they stay 0.
                        playList.GetPlayRateAndScale(out oldPlayRate, out oldPlayScale);
                        playList.GetFrameIndexPlayHeadLocation(out frameIndex);
                    }

                    // Held so it can be disposed only after the media player has been given the
                    // new list.
                    CFMediaPlayerPlayListStoryboardManaged oldPlayList = playList;

                    if (playListCopy != null)
                    {
                        playList = new CFMediaPlayerPlayListStoryboardManaged();
                        playList.InitManaged(playListCopy);
                        playList.GetPlayRateAndScale(out newPlayRate, out newPlayScale);
                        playList.GetTotalNumPlayableFrames(out totalNumPlayableFrames);

                        // Scale the play head to compensate for different frame rates
                        if (newPlayRate != oldPlayRate || newPlayScale != oldPlayScale)
                        {
                            if (newPlayScale != 0 || oldPlayScale != 0)
                            {   
                                // Rescales the frame index by the ratio of old to new frame
                                // duration (rate/scale), rounding to nearest. Example: frame 300 at
                                // 30 fps (rate 1000, scale 30000) is 10 s; in a 24 fps list (rate
                                // 1000, scale 24000) it becomes 300 * (1000/30000) * (24000/1000) +
                                // 0.5 = 240.5, truncated to 240.
                                frameIndex = (uint)(frameIndex * (((double)oldPlayRate / (double)oldPlayScale) * ((double)newPlayScale / (double)newPlayRate)) + 0.5);
                            }
                        }
                        // Clamps to the last playable frame. For example, 240 with 200 playable
                        // frames becomes 199. With 0 playable frames the index is left unchanged.
                        if (frameIndex >= totalNumPlayableFrames && totalNumPlayableFrames > 0)
                        {
                            frameIndex = (totalNumPlayableFrames - 1);
                        }
                        playList.SetFrameIndexPlayHeadLocation(frameIndex, true);

                        // The new instance gets its own registrations so that play head and
                        // property updates keep arriving.
                        playList.AddFrameIndexPlayHeadLocationNotificationRequest(playListFrameIndexUpdateDelegate);
                        playList.AddPlayListPropertiesChangedNotificationRequest(playListPropertiesChangedDelegate);
                    }
                    else
                    {
                        playList = null;
                    }

                    // The player is given no list while the UI control swaps lists and reselects,
                    // and receives the new list only after the selection is set.
                    mediaPlayer.SetPlayList(null);
                    playListUIControl.SetPlayListWithoutNewEntrySelection(playList);
                    switch (restoreType)
                    {
                        // Undo first tries the selection captured before the restore, then falls
                        // back to the identifiers stored with the state.
                        case RestoreType.Undo:
                            {
                                int result = 0;
                                // Attempt to restore the previously selected entry
                                result = playListUIControl.SelectEntry(listType, trackIndex, entryIndex, false);
                                if (result != 0)
                                {
                                    // If that fails, at least restore the last selected asset
                                    playListUIControl.SelectEntry((int)playListState.PlayListType(), playListState.TrackIndex(), playListState.EntryIndex(), false);
                                }
                                break;
                            }
                        case RestoreType.Redo:
                            // Redo always selects the entry stored with the state.
                            playListUIControl.SelectEntry((int)playListState.PlayListType(), playListState.TrackIndex(), playListState.EntryIndex(), false);
                            break;
                    }
                    mediaPlayer.SetPlayList(playList);
                    mediaPlayer.RefreshVideo();

                    if (oldPlayList != null)
                    {
                        // Explicit dispose in case media player doesn't expire shortly
                        oldPlayList.Dispose();
                        oldPlayList = null;
                    }
                }
            }
        }
        /// <summary>
        /// Handles property-change notifications from the playlist. It pushes an undo snapshot
        /// automatically only when autoPushingUndoState is set, and only for a flagged change in
        /// Source or Program state.
        /// </summary>
        void PlayListPropertiesChanged()
        {
            if (autoPushingUndoState)
            {
                StopPlay(true, false);

                switch (monitorState)
                {
                    case MonitorState.Source:
                    case MonitorState.Program:
                        if (playList != null)
                        {
                            if (playList.PropertiesHaveChanged())
                            {
                                int listType = 0;
                                UInt32 trackIndex = 0;
                                UInt32 entryIndex = 0;
                                if (playListAssetEditing != null)
                                {
                                    // Passes false as the last argument, where PushUndoState
                                    // passes true.
                                    playListAssetEditing.GetSelectionIdentifiers(out listType, out trackIndex, out entryIndex, false);
                                }
                                playList.ClearPropertiesHaveChanged();

                                CFMediaPlayerPlayListStoryboardManaged playListCopy = new CFMediaPlayerPlayListStoryboardManaged();
                                playListCopy.InitManaged(playList);
                                undoStack.PushState(new CFMediaPlayerUndoState(playListCopy, new CFMediaPlayerUndoStatePlayListStateIdentifier((PlayListType)listType, trackIndex, entryIndex)));
                            }
                        }
                        break;
                    case MonitorState.SourceBin:
                        break;
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order search of the visual tree below obj, which is itself not tested.
        /// Each child is checked before its own subtree, so the first match in that order wins. For
        /// example, with children A (containing a match) and B (a match), the match inside A is
        /// returned. Returns null if nothing matches.
        /// </summary>
        childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Restores the audio level, fade-in and fade-out to their defaults.
        /// </summary>
        void DefaultAP_Click(object sender, RoutedEventArgs e)
        {
            ResetAudioLevel();
            ResetAudioFadeIn();
            ResetAudioFadeOut();
        }

        void PreferencesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenPreferencesWindow();
        }

        /// <summary>
        /// ShowDialog blocks until the preferences window closes. The auto-save timer is then
        /// stopped and reconfigured so changed settings take effect, and the settings are saved.
        /// </summary>
        void OpenPreferencesWindow()
        {
            PreferencesWindow preferencesWindow = new PreferencesWindow(appSettings);
            preferencesWindow.ShowDialog();
            preferencesWindow.Close();

            if (autoSaveTimer != null)
            {
                autoSaveTimer.Stop();
            }
            ConfigureAutoSave(true);

            SaveApplicationSettings();
        }

        /// <summary>
        /// Maps the combo box index to a frame aspect ratio. Any other index, including -1 for no
        /// selection, falls back to 16:9.
        /// </summary>
        private void AspectComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UInt32 num = 16;
            UInt32 den = 9;
            // Selection events can fire while the window is still being built, before the named
            // control is assigned.
            if (AspectComboBox == null)
            {
                return;
            }
            switch (AspectComboBox.SelectedIndex)
            {
                case 0: num = 1; den = 1; break;
                case 1: num = 4; den = 3; break;
                case 2: num = 3; den = 2; break;
                case 3: num = 5; den = 3; break;
                case 4: num = 16; den = 9; break;
                case 5: num = 17; den = 9; break;
                case 6: num = 2; den = 1; break;
                case 7: num = 12; den = 5; break;
                case 8: num = 8; den = 3; break;
                default: num = 16; den = 9; break;
            }
            if (playListUIControl != null)
            {
                UInt32 currenNum;
                UInt32 currenDen;
                playListUIControl.GetPlayListFrameAspectRatio(out currenNum, out currenDen);
                // The playlist and metadata are updated only when the ratio actually changes.
                // Selecting the current ratio again does nothing.
                if (currenDen != den || currenNum != num)
                {
                    updateInhibit++;
                    playListUIControl.SetPlayListFrameAspectRatio(num, den);
                    // After the ratio changes, the playlist is rescanned and its properties
                    // updated, and then the override metadata and video are refreshed.
                    playListUIControl.ScanPlayListAndUpdatePlayListPropertiesAsNeeded();
                    UpdateOverrideMetadata();
                    RefreshVideo();
                    updateInhibit--;
                }
            }
        }

        /// <summary>
        /// Redraws the timeline whenever the canvas is resized.
        /// </summary>
        void CanvasTimeline_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            DrawImportRoomTimeline();
        }

        /// <summary>
        /// A double-click on the label resets the lens style, forces a metadata update and
        /// refreshes the video.
        /// </summary>
        void LensStyleLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LensStyleReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// After a lens style change, metadata is updated first so that the edit UI and the video
        /// refresh reflect the new style.
        /// </summary>
        void LensStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateMetadata();
            UpdateEditUI(true);
            RefreshVideo();
        }
    }
}
