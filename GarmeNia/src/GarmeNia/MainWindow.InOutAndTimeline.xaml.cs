/*
 * Drives the in/out point, timeline and duration displays of the main window in two workflow
 * states. In import, in and out points are millisecond fields taken from the frame slider and
 * copied onto the selected import or conversion item. In edit, they live in the playlist asset
 * being edited and are read and written through its storyboard objects. Setting an out point
 * changes the stored value first, then refreshes text boxes, drawn markers and duration labels,
 * with UpdateInOut as the shared refresh path. UpdateInOut and UpdateTotalDuration check the
 * Dispatcher before writing to controls, so they can be called from a non-UI thread.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using VelsaDex;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Clipboard;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using ThreadState = System.Threading.ThreadState;
using UserControl = System.Windows.Controls.UserControl;

#endregion

namespace GarmeNia
{
    #region

    using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
    using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

    #endregion

    /// <summary>
    ///     Interaction logic for Window.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region handlers on buttons


        // Handle SET button to set current out point.
        unsafe void SetOutPointToCurrent_Edit()
        {
            // Both the player and an asset under edit are needed; without an asset there is no
            // point to move, so nothing is touched or refreshed.
            if (mediaPlayer == null || playListAssetEditing == null)
                return;

            // Stays empty for variable-length and transition entries, which have no out-point
            // string here, so OutText is cleared for them below.
            string outString = "";
            
            // Each entry type has its own storyboard class, and the matching cast must succeed
            // before any point is changed; a failed cast leaves the asset as it was.
            switch (playListAssetEditing.GetType())
            {
                case EntryType.VideoSourceFixedLength:
                    {
                        {
                            var videoStoryboard = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
                            if (videoStoryboard != null)
                            {
                                // A template-locked entry keeps its span: the whole in/out range
                                // is shifted so the out point lands on the playhead, instead of
                                // the out point alone being moved.
                                if (videoStoryboard.IsEditingEntryExtractedFromTemplateLockedPlayList())
                                {
                                    double playHead = 0.0;
                                    double pointOut = 0.0;
                                    // The locals are passed by address, which unsafe code allows
                                    // without pinning because they live on the stack.
                                    videoStoryboard.GetNormalizedPlayHeadLocation(&playHead);
                                    videoStoryboard.GetNormalizedPointOut(&pointOut);
                                    // The shift is the distance from the out point to the
                                    // playhead, for example playhead 0.6 and out point 0.4 give
                                    // 0.2.
                                    videoStoryboard.TransposeTemplateLockedNormalizedTerminalPoints(playHead - pointOut);
                                    // The out point is read again because the transpose has moved
                                    // it, and the playhead is then placed on the new value.
                                    videoStoryboard.GetNormalizedPointOut(&pointOut);
                                    videoStoryboard.SetNormalizedPlayHeadLocation(pointOut);
                                    if (playListUIControl != null)
                                        playListUIControl.PlayHeadToThresholdScrollConditional(5);
                                }
                                else
                                {
                                    double pointIn = 0.0;
                                    double playHead = 0.0;
                                    videoStoryboard.GetNormalizedPointIn(&pointIn);
                                    videoStoryboard.GetNormalizedPlayHeadLocation(&playHead);
                                    // If the playhead is at or before the in point, the in point
                                    // is reset to the start so the new out point cannot fall
                                    // before it. For example, in 0.5 and playhead 0.3 give in 0.0
                                    // and out 0.3.
                                    if (playHead <= pointIn)
                                        videoStoryboard.SetNormalizedPointIn(0.0);
                                    videoStoryboard.SetPointOutToCurrentPlayHeadLocation();
                                }
                                videoStoryboard.GetPointOut(2, ref outString);
                            }

                            break;
                        }
                    }

                // Audio entries follow the same in-point guard as unlocked video, with no
                // template-locked case.
                case EntryType.AudioSource:
                    {
                        {
                            var audioStoryboard = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged;
                            if (audioStoryboard != null)
                            {
                                {
                                    double pointIn = 0.0;
                                    double playHead = 0.0;
                                    audioStoryboard.GetNormalizedPointIn(&pointIn);
                                    audioStoryboard.GetNormalizedPlayHeadLocation(&playHead);
                                    if (playHead <= pointIn)
                                        audioStoryboard.SetNormalizedPointIn(0.0);
                                    audioStoryboard.SetPointOutToCurrentPlayHeadLocation();
                                    audioStoryboard.GetPointOut(2, ref outString);
                                }
                            }
                            break;
                        }
                    }

                // These four variable-length visual types have no fixed source; SET trims their
                // duration to the playhead instead of moving an out point.
                case EntryType.VisualImageSourceVariable:
                case EntryType.VisualColorGeneratorVariable:
                case EntryType.VisualPathMarqueeSourceVariable:
                case EntryType.VisualTextMarqueeSourceVariable:
                    {
                        {
                            var variableLength = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged;
                            if (variableLength != null)
                                variableLength.SetDurationToCurrentPlayHeadLocation();
                            break;
                        }
                    }

                // Transitions are handled like variable-length sources, and their duration ends at
                // the playhead.
                case EntryType.Transition:
                    {
                        {
                            var transition = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged;
                            if (transition != null)
                                transition.SetDurationToCurrentPlayHeadLocation();
                            break;
                        }
                    }
            } /* end switch */

            OutText.Text = outString;

            // After the asset changes, the video frame, playlist back plate and source timeline
            // are redrawn. The properties handler then runs so other views pick up the new out
            // point.
            if (mediaPlayer != null)
                mediaPlayer.RefreshVideo();
            if (playListUIControl != null)
            {
                playListUIControl.RefreshBackPlate();
                playListUIControl.Visualize();
            }
            sourceTemporalControl.VisualizeCurrentState();
            SourceTemporalControlSourcePropertiesUpdatedHandler();
        }

        /// <summary>
        /// Sets the import-room out point from the media slider's current frame, then copies the
        /// in/out pair onto whichever list item the conversion workflow is using.
        /// </summary>
        void SetOutPointToCurrent_Import()
        {
            if (importPlayer == null)
                return;

            // Only the import room uses these fields; the call does nothing in other states.
            if (currentState != WorkflowState.S_IMPORT)
                return;

            // The selected file's extension must be MP4, MOV or JPG, compared without case, so
            // "clip.mov" passes and "clip.avi" returns. The import list is checked first and the
            // conversion list only when nothing is selected there.
            if (ImportListBox.SelectedItem != null)
            {
                if (!System.IO.Path.GetExtension(((ImportItem)ImportListBox.SelectedItem).fileNameR).Equals(".MP4",
                            StringComparison.OrdinalIgnoreCase)
                    && !System.IO.Path.GetExtension(((ImportItem)ImportListBox.SelectedItem).fileNameR).Equals(".MOV",
                              StringComparison.OrdinalIgnoreCase)
                    && !System.IO.Path.GetExtension(((ImportItem)ImportListBox.SelectedItem).fileNameR).Equals(".JPG",
                                    StringComparison.OrdinalIgnoreCase))
                    return;
            }
            else
            {
                // If neither list has a selection, no extension check applies and the method goes
                // on.
                if (((ConversionItem)ConversionListBox.SelectedItem) != null)
                {

                    if (!System.IO.Path.GetExtension(((ConversionItem)ConversionListBox.SelectedItem).fileNameR).Equals(".MP4",
                            StringComparison.OrdinalIgnoreCase)
                        && !System.IO.Path.GetExtension(((ConversionItem)ConversionListBox.SelectedItem).fileNameR).Equals(".MOV",
                              StringComparison.OrdinalIgnoreCase)
                        && !System.IO.Path.GetExtension(((ConversionItem)ConversionListBox.SelectedItem).fileNameR).Equals(".JPG",
                                    StringComparison.OrdinalIgnoreCase))
                        return;
                }
                
            }


            SetOutButton.Tag = "SET";
            SetOutButton.SetResourceReference(ForegroundProperty, "InOutBlueTextBrush");
            // The slider value is a frame number and is converted with the current frame rate into
            // the millisecond units that inPoint and outPoint use.
            outPoint = (ulong)Utils.FramesToMilliseconds(MediaSlider.Value, currentFrameRate);

            // Both points are unsigned, so an in point at or after the new out point is reset to
            // zero. This keeps outPoint - inPoint from wrapping; in 5000 and out 3000 become in 0
            // and a 3000 duration.
            if (inPoint >= outPoint)
                inPoint = 0;

            UpdateInOut();

            // The CONVERT tag means the import list drives the workflow and its items take raw
            // milliseconds. Otherwise the conversion list drives it and its items take TimeSpan
            // values.
            if (currentState == WorkflowState.S_IMPORT && (string)ConvertButton.Tag == "CONVERT")
            {
                if (ImportListBox.SelectedItem != null)
                {
                    ((ImportItem)ImportListBox.SelectedItem).inPoint = inPoint;
                    ((ImportItem)ImportListBox.SelectedItem).outPoint = outPoint;
                }
            } else {
                if (currentState == WorkflowState.S_IMPORT && ConversionListBox.SelectedItem != null)
                {
                    ((ConversionItem)ConversionListBox.SelectedItem).inPoint = TimeSpan.FromMilliseconds(inPoint);
                    ((ConversionItem)ConversionListBox.SelectedItem).outPoint = TimeSpan.FromMilliseconds(outPoint);
                }
            }

            if ((string)ConvertButton.Tag == "CONVERT")
            {
                UpdateConversionDetails((ImportItem)ImportListBox.SelectedItem);
            }
            else
            {
                UpdateConversionDetails((ConversionItem)ConversionListBox.SelectedItem);
                // updateInhibit is raised only for the queue update and lowered right after; the
                // increment and decrement must stay paired so the count returns to its earlier
                // value.
                updateInhibit++;
                UpdateCurrentQueueItem();
                updateInhibit--;
            }

            // The duration is formatted with a zero third argument, unlike UpdateInOut, which
            // passes framesSinceMidnight for the in and out texts.
            SegmentDurationText.Text = Utils.GetTimecodeFromMilliseconds(outPoint - inPoint, currentFrameRate, 0);
        }

        /// <summary>
        /// The slider value is scaled by its maximum to a 0–1 level, so 75 of 100 gives 0.75. The
        /// same level goes to the import player and, when both exist, the edit audiblizer.
        /// </summary>
        void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (importPlayer != null)
            {
                importPlayer.SetVolume(VolumeSlider.Value / VolumeSlider.Maximum);
            }

            if ((mediaPlayer != null) && (audiblizer != null))
            {
                audiblizer.SetNormalizedVolume(VolumeSlider.Value / VolumeSlider.Maximum);
            }
        }
        void MuteButton_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #region UI Update
        /// <summary>
        /// Moves the slider and time label to a given reference-time position in the import room,
        /// for example a position reported by the player.
        /// </summary>
        void UpdateCTI(long pos)
        {
            // Update UI and CTI from video monitor
            if (currentState == WorkflowState.S_IMPORT && importPlayer != null)
            {
                // updateInhibit stays raised while the slider value is set, so code reading it
                // during that change sees a nonzero count.
                updateInhibit++;
                long frameNum = Utils.ReferenceTimeToFrames(pos, currentFrameRate);
                MediaSlider.Value = Convert.ToDouble(frameNum);
                updateInhibit--;

                CurrentTimeLabel.Content = Utils.GetTimecodeFromReferenceTime(pos, currentFrameRate);
            }
        }

        /// <summary>
        /// Same as the overload above, but the position comes from the import player.
        /// </summary>
        void UpdateCTI()
        {
            // Update UI and CTI from video monitor
            if (currentState == WorkflowState.S_IMPORT && importPlayer != null)
            {
                updateInhibit++;
                long frameNum = Utils.ReferenceTimeToFrames(importPlayer.GetPosition(), currentFrameRate);
                MediaSlider.Value = Convert.ToDouble(frameNum);
                updateInhibit--;

                CurrentTimeLabel.Content = Utils.GetTimecodeFromReferenceTime(importPlayer.GetPosition(), currentFrameRate);
            }
        }

        /// <summary>
        /// Tolerance test with open bounds of 0.001 on each side: Near(1.0005, 1.0) is true, while
        /// Near(1.001, 1.0) and Near(1.002, 1.0) are false.
        /// </summary>
        bool Near(double A, double B)
        {
            if (A > (B - 0.001) && A < (B + 0.001))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Redraws the import-room timeline as one segment bar for the in/out range plus one thin
        /// mark per highlight tag of the current import item.
        /// </summary>
        private void DrawImportRoomTimeline()
        {
            if (currentImportItem == null || currentState != WorkflowState.S_IMPORT)
                return;
            // for import - just update the in/out markers
            double width = CanvasTimeline.ActualWidth;
            // In and out are turned into frame numbers and then into fractions of the slider's
            // frame range. For example, maximum 1000, in frame 250 and out frame 750 on a
            // 600-pixel canvas give 150 and 450 pixels.
            double inPos = Utils.MillisecondsToFrames(inPoint, currentFrameRate) / MediaSlider.Maximum;
            double outPos = Utils.MillisecondsToFrames(outPoint, currentFrameRate) / MediaSlider.Maximum;
            double inPix = inPos * width;
            double outPix = outPos * width;
            // The out position and the segment width are clamped to the canvas width so the bar
            // cannot run past the right edge.
            if (outPix > width) outPix = width;
            // make the segment indicator
            var segment = new Rectangle();
            Color segmentColor = Color.FromArgb(255, 66, 66, 66);
            segment.Stroke = new SolidColorBrush(segmentColor);
            segment.Fill = new SolidColorBrush(segmentColor);
            var segmentWidth = outPix - inPix;
            if (segmentWidth > width) segmentWidth = width;
            segment.Width = segmentWidth;
            segment.Height = 14;
            // Clearing before adding keeps a single segment on the canvas across repeated redraws.
            CanvasTimeline.Children.Clear();
            Canvas.SetLeft(segment, inPix);
            Canvas.SetRight(segment, outPix);
            Canvas.SetTop(segment, 0);
            CanvasTimeline.Children.Add(segment);

            // Tag marks live on their own canvas and are rebuilt from scratch each time.
            CanvasTagMarks.Children.Clear();

            foreach (uint tag in currentImportItem.hilightTags)
            {
                // Tags are placed with the item's own video frame rate and frame count, not the
                // slider maximum. The double cast keeps the division from truncating to zero.
                var tagFrame = Utils.MillisecondsToFrames(tag, currentImportItem.videoFrameRate);
                var tagPos = tagFrame / (double)currentImportItem.videoFrames;
                var tagPix = tagPos * width;

                // make the tag indicator
                var tagMark = new Rectangle();
                Color tagcolor = Color.FromArgb(255, 255, 229, 9);
                tagMark.Stroke = new SolidColorBrush(tagcolor);
                tagMark.Fill = new SolidColorBrush(tagcolor);
                tagMark.Width = 2;
                tagMark.Height = 14;
                Canvas.SetLeft(tagMark, tagPix);
                Canvas.SetTop(tagMark, 0);
                tagMark.ToolTip = "HiLight";

                CanvasTagMarks.Children.Add(tagMark);
            }
        }

        /// <summary>
        /// Refreshes the in, out and duration texts for the active workflow state, and in import
        /// also the SET button look and the timeline drawing.
        /// </summary>
        private void UpdateInOut()
        {
            if (currentState == WorkflowState.S_IMPORT)
            {
                InText.Text = Utils.GetTimecodeFromMilliseconds(inPoint, currentFrameRate, framesSinceMidnight);
                OutText.Text = Utils.GetTimecodeFromMilliseconds(outPoint, currentFrameRate, framesSinceMidnight);
                SegmentDurationText.Text = Utils.GetTimecodeFromMilliseconds(outPoint - inPoint, currentFrameRate, 0);

                // An in point of zero is the default, so the SET-in button shows the gray style;
                // any moved in point shows blue.
                if (inPoint == 0)
                {
                    SetInButton.Tag = "";
                    SetInButton.SetResourceReference(ForegroundProperty, "InOutGrayTextBrush");
                }
                else
                {
                    SetInButton.Tag = "SET";
                    SetInButton.SetResourceReference(ForegroundProperty, "InOutBlueTextBrush");
                }

                // An out point at or beyond the last frame (Maximum - 1, for example frame 999 of
                // 1000) counts as unset and shows gray.
                if (outPoint >= (ulong)Utils.FramesToMilliseconds((MediaSlider.Maximum - 1), currentFrameRate))
                {
                    SetOutButton.Tag = "";
                    SetOutButton.SetResourceReference(ForegroundProperty, "InOutGrayTextBrush");
                }
                else
                {
                    SetOutButton.Tag = "SET";
                    SetOutButton.SetResourceReference(ForegroundProperty, "InOutBlueTextBrush");
                }


                DrawImportRoomTimeline();
                
                return;
            }
			else if (currentState == WorkflowState.S_EDIT)
            {
                // The edit branch reads the asset's own formatted strings instead of the
                // millisecond fields used in import.
                if (playListAssetEditing == null)
                    return;

                string inText = "";
                string outText = "";
                string durText = "";

                switch (playListAssetEditing.GetType())
                {
                    case EntryType.VideoSourceFixedLength:
                        {
                            var videoStoryboard = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
                            if (videoStoryboard != null)
                            {
                                videoStoryboard.GetPointIn(2, ref inText);
                                videoStoryboard.GetPointOut(2, ref outText);
                                videoStoryboard.GetNumPlayablePlayListFrames(1, ref durText);
                            }

                            break;
                        }

                    case EntryType.AudioSource:
                        {
                            var audioStoryboard = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged;
                            if (audioStoryboard != null)
                            {
                                audioStoryboard.GetPointIn(2, ref inText);
                                audioStoryboard.GetPointOut(2, ref outText);
                                audioStoryboard.GetNumPlayablePlayListFrames(1, ref durText);
                            }

                            break;
                        }

                    // Variable-length entries and transitions have no in point: the in text is a
                    // fixed zero timecode, and duration equals the out text. A failed cast returns
                    // before any text is written.
                    case EntryType.VisualImageSourceVariable:
                    case EntryType.VisualColorGeneratorVariable:
                    case EntryType.VisualPathMarqueeSourceVariable:
                    case EntryType.VisualTextMarqueeSourceVariable:
                        {
                            var variableLength = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged;
                            if (variableLength == null)
                                return;
                            variableLength.GetDuration(1, ref outText);
                            inText = "00:00:00.00";
                            durText = outText;

                            break;
                        }

                    case EntryType.Transition:
                        {
                            var transition = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged;
                            if (transition == null)
                                return;
                            transition.GetDuration(1, ref outText);
                            inText = "00:00:00.00";
                            durText = outText;
                            break;
                        }
                } /* end switch */

                // The total-duration label follows the playlist only in Program and Source monitor
                // states, so it is refreshed only then.
                if (monitorState == MonitorState.Program || monitorState == MonitorState.Source)
                    UpdateTotalDuration();

                // When called off the UI thread, the text writes are sent to it synchronously with
                // Invoke. The lambda captures the three strings already read.
                if (Dispatcher.CheckAccess())
                {
                    InText.Text = inText;
                    OutText.Text = outText;
                    SegmentDurationText.Text = durText;
                }
                else
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)(() =>
                            {
                                InText.Text = inText;
                                OutText.Text = outText;
                                SegmentDurationText.Text = durText;
                            })
                    );
                }

                return;
            }
        }

        /// <summary>
        /// Sets the total-duration label and its tooltip from either the whole storyboard or the
        /// single clip under edit, depending on the monitor state.
        /// </summary>
        private unsafe void UpdateTotalDuration()
        {
            uint totalFrames = 0;
            uint playRate = 0;
            uint playScale = 0;
            string durString = "";
            string durToolTip = "";

            // Source and Program measure the entire playlist, while SourceBin measures only the
            // asset being edited. Other states leave both strings empty and clear the label.
            switch (monitorState)
            {
                case MonitorState.Source:
                case MonitorState.Program:
                    {
                        {
                            durToolTip = "Total duration of storyboard";
                            if (playList != null)
                            {
                                playList.GetTotalNumPlayableFrames(&totalFrames);
                                playList.GetPlayRateAndScale(&playRate, &playScale);
                                // Frames are converted to time with a frames-per-second value of
                                // scale / rate. For example, rate 1001 and scale 30000 give about 29.97
                                // frames per second. A zero rate would make this divide by zero in
                                // floating point.
                                durString = Utils.GetTimecodeFromFrames(totalFrames, playScale / (double)playRate) ;
                            }

                            break;
                        }
                    }
                case MonitorState.SourceBin:
                    {
                        {
                            durToolTip = "Total duration of clip";
                            if (playListAssetEditing != null)
                            {
                                // Variable-length entries and transitions report a ready-made
                                // duration string. Every other entry type is measured from its
                                // playable frame count and rate in the same way as the playlist.
                                switch (playListAssetEditing.GetType())
                                {
                                    case EntryType.VisualImageSourceVariable:
                                    case EntryType.VisualColorGeneratorVariable:
                                    case EntryType.VisualPathMarqueeSourceVariable:
                                    case EntryType.VisualTextMarqueeSourceVariable:
                                        {
                                            {
                                                var variableLength = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged;
                                                // A failed cast returns before the label is written,
                                                // so the previous total stays shown.
                                                if (variableLength == null)
                                                    return;
                                                variableLength.GetDuration(1, ref durString);
                                                break;
                                            }
                                        }
                                    case EntryType.Transition:
                                        {
                                            {
                                                var transition = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged;
                                                if (transition == null)
                                                    return;
                                                transition.GetDuration(1, ref durString);
                                                break;
                                            }
                                        }
                                    default:
                                        {
                                            {
                                                playListAssetEditing.GetTotalNumPlayableFrames(&totalFrames);
                                                playListAssetEditing.GetPlayRateAndScale(&playRate, &playScale);
                                                durString = Utils.GetTimecodeFromFrames(totalFrames, playScale / (double)playRate);
                                                break;
                                            }
                                        }
                                }
                            }

                            break;
                        }
                    }
            }

            // The label's own dispatcher decides whether to write directly or to marshal the write
            // through Invoke with an empty argument array.
            if (TotalDurationLabel.Dispatcher.CheckAccess())
            {
                TotalDurationLabel.Content = durString;
                TotalDurationLabel.ToolTip = durToolTip;
            }
            else
            {
                TotalDurationLabel.Dispatcher.Invoke((Action)(() =>
                {
                    TotalDurationLabel.Content = durString;
                    TotalDurationLabel.ToolTip = durToolTip;
                }), new object[0]);
            }
        }

        /// <summary>
        /// Copies import settings (flip, output base name and directory) into their controls and
        /// refreshes the conversion details for the list that drives the workflow.
        /// </summary>
        private void UpdateUI()
        {
            if (currentState == WorkflowState.S_IMPORT && importPlayer != null)
            {
                FlipCheckbox.IsChecked = bFlipImage;
                OutputBaseNameTextBox.Text = conversionOutputBaseName;
                OutputDirectoryTextBox.Text = conversionOutputDirectory;

                // if we are ready to convert - the main workflow is on right list - import room thumbnails
                // if we are ready to upload - the main workflow is on left list - convert room thumbnails
                if ((string)ConvertButton.Tag == "CONVERT")
                {
                    UpdateConversionDetails((ImportItem)ImportListBox.SelectedItem);
                }
                else
                {
                    UpdateConversionDetails((ConversionItem)ConversionListBox.SelectedItem);
                }
            }
            else if (currentState == WorkflowState.S_EDIT)
            {
                // The edit room has nothing to refresh in this method.
                return;
            }
        }
		#endregion
    }
}
