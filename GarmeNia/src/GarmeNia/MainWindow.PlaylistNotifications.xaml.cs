/*
 * Turns media player notifications into window state and UI updates. A selected playlist entry
 * becomes one asset-editing object, and the window's controls are set up to match its entry type.
 * That object is also released and its video metadata reset here, and a newly loaded storyboard
 * playlist replaces the current one and sets the player's render queue. The shared fields
 * playList, playListAssetEditing and monitorState are changed on the dispatcher thread;
 * notifications from other threads are first marshalled there with a blocking Invoke. Scrolling
 * uses two worker loops: the scroll bar handler stores scrollX/scrollY and signals one loop, which
 * applies them to the playlist control, while autoscroll notifications store
 * autoscrollX/autoscrollY and signal the other loop, which copies them back into the scroll bars.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using VelsaDex;

namespace GarmeNia
{
    /// <summary>
    /// 재생/편집/타임라인을 호스팅하는 메인 윈도우 클래스
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Playlist Asset Editing

        /// <summary>
        /// playlist 의 asset editing 요청을 수신.
        /// playListType 에 따라 UI 에 대응 패널이 표시됩니다.
        ///
        /// playListType -> UI action 매핑:
        ///   10 = Video                -> UpdateVideoUI + EnableActiveMetadataUI + UpdateEditUI
        ///   13 = SolidColor           -> EnableSolidColorUI
        ///   11 = Title                -> EnableTitleUI + UpdateTitleUI (+ PropertyEditingControls)
        ///   12 = TitleOnStoryboard    -> EnableTitleUI + UpdateTitleUI (SetInButton=true, SetOutButton=true)
        ///   15 = Audio                -> EnableAudioControlUI + UpdateAudioUI
        ///   16 = AudioSilence         -> EnableAudioControlUI + UpdateAudioUI
        ///   17 = Transition           -> EnableTransitionUI
        ///   14 / 그 외                -> return (no UI action)
        /// </summary>
        private unsafe void ExtractAssetEditingPlayListNotification(void* primaryEntryAddress, int playListType)
        {
            // This check runs on the calling thread, before any marshalling, so a notification
            // that arrives while no playlist is loaded changes nothing at all.
            if (playList == null)
                return;

            // The call re-enters itself on the dispatcher thread and blocks until that run
            // finishes, so all the field changes below happen on the UI thread.
            if (!sourceTemporalControl.Dispatcher.CheckAccess()) {
                sourceTemporalControl.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => ExtractAssetEditingPlayListNotification(primaryEntryAddress, playListType)));
                return;
            }

            // The active clip is marked as a storyboard clip before the new editing object exists,
            // so this holds even when extraction later fails.
            activeClipType = ActiveClipType.T_STORYBOARD;

            // Clearing the list selection and modifyingTitleEditItem means no edit-list item stays
            // marked as the one being edited while a storyboard entry takes over the panels.
            if (EditListBox.Dispatcher.CheckAccess()) {
                EditListBox.SelectedItem = null;
            } else {
                this.EditListBox.Dispatcher.Invoke(new Action(() => { EditListBox.SelectedItem = null; }));
            }
            modifyingTitleEditItem = false;

            if (sourceTemporalControl.Dispatcher.CheckAccess()) {
                // 기존 editing 해제
                if (playListAssetEditing != null) {
                    // The previous editing object is released through the current playlist before
                    // a new one is built, so the window holds at most one at a time.
                    playList.ReleaseAssetEditingPlayList(playListAssetEditing);
                    playListAssetEditing = null;
                }

                // playListType 에 맞는 asset editing 생성
                switch (playListType) {
                // The entry type picks the managed editing class. Any type not listed (for example
                // 14) leaves playListAssetEditing null, and that null is still passed to
                // ExtractAssetEditingPlayList below.
                case EntryType.VideoSourceFixedLength:
                    playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged();
                    break;
                case EntryType.VisualColorGeneratorVariable:
                    playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualSolidColorManaged();
                    break;
                case EntryType.VisualTextMarqueeSourceVariable:
                    playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged();
                    break;
                case EntryType.VisualPathMarqueeSourceVariable:
                    playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrackManaged();
                    break;
                case EntryType.AudioSource:
                    playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged();
                    break;
                case 16:
                    playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleSilenceManaged();
                    break;
                case EntryType.Transition:
                    playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged();
                    break;
                }

                // The editing object is filled from the native entry address. A nonzero result
                // counts as failure: the object is released and cleared, so the source temporal
                // control below receives null.
                int ret = playList.ExtractAssetEditingPlayList((IntPtr)primaryEntryAddress, playListType, playListAssetEditing);
                if (ret != 0 && playListAssetEditing != null) {
                    if (playList != null)
                        playList.ReleaseAssetEditingPlayList(playListAssetEditing);
                    playListAssetEditing = null;
                }

                // On failure this sets null, which is also what the later type switch tests for
                // the video case.
                sourceTemporalControl.PlayListAssetEditing = playListAssetEditing;
                // These controls are enabled for every type, including the default case that
                // returns before UpdateInOut.
                EditControlsStack.IsEnabled = InOutSplitStack.IsEnabled =
                                               EditSplitButton.IsEnabled = MediaButtonsGrid.IsEnabled = MediaPlayPause.IsEnabled = true;

                // monitorState is flipped and UpdateMonitorState gets the value it had before. For
                // example, Source becomes Program and UpdateMonitorState(MonitorState.Source) is
                // called.
                if (monitorState == MonitorState.Source) {
                    monitorState = MonitorState.Program;
                    UpdateMonitorState(MonitorState.Source);
                } else {
                    monitorState = MonitorState.Source;
                    UpdateMonitorState(MonitorState.Program);
                }

                // This runs after the editing object has been assigned to the control, so the
                // handler sees the new entry (or null on failure).
                SourceTemporalControlSourcePropertiesUpdatedHandler();

                switch (playListType) {
                case EntryType.VideoSourceFixedLength:
                    // The video-specific setup needs a successful extraction, but
                    // EnableActiveMetadataUI and UpdateEditUI after this block run either way.
                    if (playListAssetEditing != null) {
                        CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged pemav =
                            playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
                        // Returning here skips UpdateInOut and the mediaPlayerBorder visibility
                        // step at the end.
                        if (pemav == null) return;
                        // The entry's importer user data bytes become a fresh ClipMetadata. The
                        // kelvin and tint defaults are taken from the current slider positions and
                        // set before the byte stream is loaded.
                        CFMediaPlayerImporterUserDataManaged imuVideo = new CFMediaPlayerImporterUserDataManaged();
                        pemav.GetImporterUserData(ref imuVideo);
                        byte[] encodeMetadataVideo = imuVideo.Data();
                        currentMetadata = new ClipMetadata();
                        currentMetadata.setKelvinDefault(KelvinSlider.Value);
                        currentMetadata.setTintDefault(TintSlider.Value);
                        currentMetadata.LoadByteStreamMetadata(encodeMetadataVideo);

                        // With two or more video streams, clipChannels is set to 2. Zero or one
                        // stream leaves the ClipMetadata default.
                        uint numEncodedVideoStreams = 0;
                        pemav.GetNumberOfVideoStreams(&numEncodedVideoStreams);
                        if (numEncodedVideoStreams > 1)
                            currentMetadata.clipChannels = 2;

                        // This registers the playlist frame-index delegate on the video editing
                        // object, so playhead moves inside this entry reach the same callback that
                        // the storyboard playlist uses.
                        pemav.AddFrameIndexPlayHeadLocationNotificationRequest(playListFrameIndexUpdateDelegate);

                        // The presets list is rebuilt only when playlistUIControlMouseMove is
                        // false.
                        if (!playlistUIControlMouseMove)
                            UpdateMetadataPresetsList();

                        // The playhead is read into a local through a pointer and then copied into
                        // the playListFrameIndex field.
                        uint playListFrameIndexRet = 0;
                        pemav.GetFrameIndexPlayHeadLocation(&playListFrameIndexRet);
                        playListFrameIndex = playListFrameIndexRet;

                        UpdateVideoUI();
                        // Receptiveness to property editing switches the property controls, the
                        // lower stack, and the in/out/split buttons together, all on or all off.
                        if (pemav.IsReceptiveToPropertyEditing()) {
                            EnablePropertyEditingControls();
                            LowerStack.Visibility = Visibility.Visible;
                            SetInButton.IsEnabled = SetOutButton.IsEnabled = EditSplitButton.IsEnabled = true;
                        } else {
                            DisablePropertyEditingControls();
                            LowerStack.Visibility = Visibility.Collapsed;
                            SetInButton.IsEnabled = SetOutButton.IsEnabled = EditSplitButton.IsEnabled = false;
                        }
                    }
                    EnableActiveMetadataUI();
                    UpdateEditUI(true);
                    break;

                // Solid colour entries only enable their panel. They skip the receptiveness check
                // and leave the in/out buttons as they were.
                case EntryType.VisualColorGeneratorVariable:
                    EnableSolidColorUI();
                    break;

                // Title UI is set up before the cast, so a failed cast still leaves the title
                // panel enabled but skips UpdateInOut.
                case EntryType.VisualTextMarqueeSourceVariable:
                    EnableTitleUI();
                    UpdateTitleUI();
                    CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged pemat =
                        playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged;
                    if (pemat == null) return;
                    // A receptive title gets only an out point. SetInButton stays disabled and
                    // SetOutButton is enabled.
                    if (pemat.IsReceptiveToPropertyEditing()) {
                        EnablePropertyEditingControls();
                        LowerStack.Visibility = Visibility.Visible;
                        SetInButton.IsEnabled = false;
                        SetOutButton.IsEnabled = true;
                    } else {
                        DisablePropertyEditingControls();
                        LowerStack.Visibility = Visibility.Collapsed;
                        SetInButton.IsEnabled = SetOutButton.IsEnabled = false;
                    }
                    break;

                // Title-on-storyboard entries get both in and out buttons without any
                // receptiveness check.
                case EntryType.VisualPathMarqueeSourceVariable:
                    EnableTitleUI();
                    UpdateTitleUI();
                    SetInButton.IsEnabled = SetOutButton.IsEnabled = true;
                    break;

                case EntryType.AudioSource:
                    EnableAudioControlUI();
                    UpdateAudioUI();
                    break;

                // Type 16 is handled exactly like AudioSource: both use the audio control panel.
                case 16:
                    EnableAudioControlUI();
                    UpdateAudioUI();
                    break;

                case EntryType.Transition:
                    EnableTransitionUI();
                    break;

                // The default case returns before UpdateInOut and the border step, although the
                // edit controls were already enabled above.
                default:
                    // playlistType 14 or unknown
                    return;
                }

                // UpdateInOut runs for each handled type that did not return early.
                UpdateInOut();
            } else {
                // Non-UI thread: Dispatcher.Invoke 로 전체 처리
                sourceTemporalControl.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    if (playListAssetEditing != null) {
                        playList.ReleaseAssetEditingPlayList(playListAssetEditing);
                        playListAssetEditing = null;
                    }

                    switch (playListType) {
                    case EntryType.VideoSourceFixedLength:
                        playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged(); break;
                    case EntryType.VisualColorGeneratorVariable:
                        playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualSolidColorManaged(); break;
                    case EntryType.VisualTextMarqueeSourceVariable:
                        playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged(); break;
                    case EntryType.VisualPathMarqueeSourceVariable:
                        playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrackManaged(); break;
                    case EntryType.AudioSource:
                        playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged(); break;
                    case 16:
                        playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleSilenceManaged(); break;
                    case EntryType.Transition:
                        playListAssetEditing = new CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged(); break;
                    default: return;
                    }

                    int ret = playList.ExtractAssetEditingPlayList((IntPtr)primaryEntryAddress, playListType, playListAssetEditing);
                    if (ret != 0 && playListAssetEditing != null) {
                        if (playList != null)
                            playList.ReleaseAssetEditingPlayList(playListAssetEditing);
                        playListAssetEditing = null;
                    }

                    CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged pemat =
                        playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged;
                    if (pemat != null) {
                        string textBSTR = "";
                        pemat.GetTitleString(ref textBSTR);
                        CFMediaPlayerStringAttributeManaged p_ce_stringattrib_pr_normal = new CFMediaPlayerStringAttributeManaged();
                        pemat.GetStringAttribute(ref p_ce_stringattrib_pr_normal);
                        float r = 1.0f, g = 1.0f, b = 1.0f, a = 1.0f;
                        float outlineR = 1.0f, outlineG = 1.0f, outlineB = 1.0f, outlineA = 1.0f;
                        p_ce_stringattrib_pr_normal.GetInnerColor(&r, &g, &b, &a);
                        p_ce_stringattrib_pr_normal.GetOutlineColor(&outlineR, &outlineG, &outlineB, &outlineA);
                    }

                    sourceTemporalControl.PlayListAssetEditing = playListAssetEditing;

                    if (monitorState == MonitorState.Source) {
                        monitorState = MonitorState.Program;
                        UpdateMonitorState(MonitorState.Source);
                    } else {
                        monitorState = MonitorState.Source;
                        UpdateMonitorState(MonitorState.Program);
                    }

                    SourceTemporalControlSourcePropertiesUpdatedHandler();
                }));
                // The Invoke above is synchronous, so UpdateInOut runs after the editing object
                // and monitor state have been updated.
                UpdateInOut();
            }

            // Calls from other threads are dispatched at the start, so this runs on the UI
            // thread.
            if (mediaPlayerBorder.Visibility == Visibility.Hidden)
                mediaPlayerBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// asset editing playlist 해제 요청을 수신하여 자원을 정리합니다.
        /// </summary>
        private void ReleaseAssetEditingPlayListNotification()
        {
            // The branches match, except that this one also checks that playList is non-null
            // before releasing.
            if (sourceTemporalControl.Dispatcher.CheckAccess()) {
                if (playList != null && playListAssetEditing != null) {
                    playList.ReleaseAssetEditingPlayList(playListAssetEditing);
                    playListAssetEditing = null;
                }
                // The control's editing reference is cleared even when no editing object was held.
                sourceTemporalControl.ClearPlayListAssetEditingWithDelayedRedraw();

                // Only Program switches back: the field becomes Source and
                // UpdateMonitorState(MonitorState.Program) is called. A Source state is left
                // unchanged, unlike the toggle in ExtractAssetEditingPlayListNotification.
                if (monitorState == MonitorState.Program) {
                    monitorState = MonitorState.Source;
                    UpdateMonitorState(MonitorState.Program);
                }
                // This handler runs after the release, so it sees the control with no editing
                // playlist.
                SourceTemporalControlSourcePropertiesUpdatedHandler();
            } else {
                sourceTemporalControl.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    if (playListAssetEditing != null) {
                        playList.ReleaseAssetEditingPlayList(playListAssetEditing);
                        playListAssetEditing = null;
                    }
                    sourceTemporalControl.ClearPlayListAssetEditingWithDelayedRedraw();

                    if (monitorState == MonitorState.Program) {
                        monitorState = MonitorState.Source;
                        UpdateMonitorState(MonitorState.Program);
                    }
                    SourceTemporalControlSourcePropertiesUpdatedHandler();
                }));
            }
        }

        /// <summary>
        /// RalneRio metadata "default" 명령을 수신.
        /// 현재 video asset editing 의 메타데이터를 기본값으로 리셋합니다.
        /// </summary>
        private unsafe void SetRalneRioMetadataToDefaultNotification()
        {
            // Only an asset-editing playlist of type EntryType.VideoSourceFixedLength gets
            // reset, and the cast below must also yield the video editing type or the method
            // returns without touching metadata.
            if (playListAssetEditing != null && ((CFMediaPlayerPlayListManaged)playListAssetEditing).GetType() == EntryType.VideoSourceFixedLength) {
                // The entry-type check alone is not enough: the object must also cast to the video
                // editing class, otherwise nothing is reset.
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged pemav =
                    playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
                if (pemav == null) return;

                // A default-constructed ClipMetadata is serialized as is. Unlike
                // ExtractAssetEditingPlayListNotification, it does not take kelvin or tint
                // defaults from the sliders.
                currentMetadata = new ClipMetadata();
                byte[] encodeMetadata = currentMetadata.ToByteArray();

                CFMediaPlayerImporterUserDataManaged imu = new CFMediaPlayerImporterUserDataManaged();
                // The byte array stays pinned from before InitManagedToRalneRioActiveMetadata
                // receives its raw pointer until after SetImporterUserData returns, so the garbage
                // collector cannot move it during those calls.
                GCHandle pinnedMetadata = GCHandle.Alloc(encodeMetadata, GCHandleType.Pinned);
                IntPtr encodeMetadataAddress = pinnedMetadata.AddrOfPinnedObject();
                imu.InitManagedToRalneRioActiveMetadata((byte*)(encodeMetadataAddress.ToPointer()), (ulong)encodeMetadata.Length);
                pemav.SetImporterUserData(imu);
                pinnedMetadata.Free();

                // The video is refreshed only when a player exists. The edit UI is updated in any
                // case.
                if (mediaPlayer != null)
                    mediaPlayer.RefreshVideo();

                UpdateEditUI(true);
            }
        }

        #endregion

        #region Cursor / PlayList Changed / UI Controls

        /// <summary>
        /// MediaPlayerManaged SDK 의 cursor update 요청을 수신
        /// </summary>
        private void CursorUpdated(uint cursorType)
        {
            // Values 2 and 3 both map to the horizontal resize cursor. Any value above 3 falls
            // back to the arrow, as 0 does.
            switch (cursorType) {
            case 0: // Arrow
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                break;
            case 1: // Hand
                this.Cursor = System.Windows.Input.Cursors.Hand;
                break;
            case 2:
            case 3:
                this.Cursor = System.Windows.Input.Cursors.SizeWE;
                break;
            default:
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                break;
            }
        }

        /// <summary>
        /// playlist 변경 통지.
        /// 새 playlist 를 로드하고 재생 정책 (async renderer queue depth 등) 을 재설정합니다.
        /// </summary>
        private unsafe void PlayListChanged(void* newPlayList)
        {
            // The call re-enters on the dispatcher thread and blocks until done, so the work below
            // always runs on the UI thread.
            if (!sourceTemporalControl.Dispatcher.CheckAccess()) {
                sourceTemporalControl.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => PlayListChanged(newPlayList)));
                return;
            }
            if (sourceTemporalControl.Dispatcher.CheckAccess()) {
                // Playback is stopped before anything is detached, so the player is not running
                // while its playlist is swapped out.
                mediaPlayer.SetPlaySpeed(0);

                // The editing object is removed from the control first and then released through
                // the old playList, which has to happen before playList is replaced.
                if (playListAssetEditing != null) {
                    sourceTemporalControl.ClearPlayListAssetEditingWithDelayedRedraw();
                    if (playList != null)
                        playList.ReleaseAssetEditingPlayList(playListAssetEditing);
                    playListAssetEditing = null;
                }
                // The player drops its reference to the old playlist before the field is
                // overwritten.
                mediaPlayer.SetPlayList(null);

                playList = null;
                playList = new CFMediaPlayerPlayListStoryboardManaged();
                // A new storyboard wrapper is initialised from the native playlist pointer. Its
                // validity is checked next.
                playList.InitManaged(newPlayList);
                // When the playlist is invalid, playList becomes null, export is disabled and the
                // method returns. The player is left with no playlist, and the final
                // ExportMenuItem step is skipped.
                if (!playList.IsValid()) {
                    playList = null;
                    ExportMenuItem.IsEnabled = false;
                    return;
                }

                // The size and the rate fraction are read through pointers into locals, starting
                // from zero.
                uint renderWidth = 0, renderHeight = 0;
                uint playRateNumerator = 0, playRateDenominator = 0;
                playList.GetFrameDimensions(&renderWidth, &renderHeight);
                playList.GetPlayRateAndScale(&playRateNumerator, &playRateDenominator);

                // If either dimension is above its limit, the queue depth is set to 0 and the
                // image target quantity is left unchanged.
                if (renderWidth > maxRenderWidthUsingAsyncRenderer ||
                    renderHeight > maxRenderHeightUsingAsyncRenderer) {
                    mediaPlayer.SetAsyncRenderPipelineQueueDepth(0);
                } else {
                    // Both rate values are uint, so the division truncates before the multiply,
                    // and the numerator must be nonzero. For example, 30000/1001 gives 29, so the
                    // depth is (uint)14.5 = 14 and the quantity is (uint)43.5 = 43. If the
                    // numerator is larger than the denominator, both are 0.
                    mediaPlayer.SetAsyncRenderPipelineQueueDepth((uint)(playRateDenominator / playRateNumerator * 0.5));
                    mediaPlayer.SetImageManagerTargetImageQuantity((uint)(playRateDenominator / playRateNumerator * 1.5));
                }
                // This threshold is set the same way whether or not the async pipeline is used.
                mediaPlayer.SetAsyncFailureCancelThreshold(2);

                // Both delegates are registered on the new playlist object after it has passed the
                // validity check.
                playList.AddFrameIndexPlayHeadLocationNotificationRequest(playListFrameIndexUpdateDelegate);
                playList.AddPlayListPropertiesChangedNotificationRequest(playListPropertiesChangedDelegate);

                uint playListFrameIndexRet = 0;
                playList.GetFrameIndexPlayHeadLocation(&playListFrameIndexRet);
                playListFrameIndex = playListFrameIndexRet;

                // In Program state the titles are rebuilt (when useTitleCaching is set) and the
                // video is refreshed. In Source state the playlist is only attached.
                if (monitorState == MonitorState.Program) {
                    mediaPlayer.SetPlayList(playList);
                    if (useTitleCaching) {
                        mediaPlayer.ClearTitles();
                        mediaPlayer.PrepareTitles();
                    }
                    mediaPlayer.RefreshVideo();
                } else {
                    mediaPlayer.SetPlayList(playList);
                }
            } else {
                // Not reached: calls from other threads are dispatched at the start.
                scrollBarPlayListUIControlHorizontal.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    mediaPlayer.SetPlaySpeed(0);
                    if (playListAssetEditing != null) {
                        sourceTemporalControl.ClearPlayListAssetEditingWithDelayedRedraw();
                        if (playList != null)
                            playList.ReleaseAssetEditingPlayList(playListAssetEditing);
                        playListAssetEditing = null;
                    }
                    mediaPlayer.SetPlayList(null);

                    playList = null;
                    playList = new CFMediaPlayerPlayListStoryboardManaged();
                    playList.InitManaged(newPlayList);
                    if (!playList.IsValid()) {
                        playList = null;
                        ExportMenuItem.IsEnabled = false;
                        return;
                    }

                    if (monitorState == MonitorState.Source) {
                        mediaPlayer.SetPlayList(playList);
                    } else {
                        mediaPlayer.SetPlayList(playList);
                        if (useTitleCaching) {
                            mediaPlayer.ClearTitles();
                            mediaPlayer.PrepareTitles();
                        }
                        mediaPlayer.RefreshVideo();
                    }
                }));
            }

            // Calls from other threads are dispatched at the start, so an invalid playlist always
            // returns early before this line.
            ExportMenuItem.IsEnabled = (newPlayList != null);
        }

        #endregion

        #region PlayList UI Control

        /// <summary>
        /// horizontal scroll bar 의 min/max/thumb 를 PlaylistUIControl 의 전체 visualization 크기에 맞춰 계산.
        /// </summary>
        private unsafe void UpdatePlayListUIControlScrollBarMinMaxAndThumb()
        {
            // Without a playlist control the scroll bar keeps its previous range and visibility.
            if (playListUIControl == null)
                return;

            uint playListUIControlVisualizationWidth = 0, playListUIControlVisualizationHeight = 0;
            // Both sizes are fetched, but only the width is used here.
            playListUIControl.GetFullPlayListVisualizationSizeForScroll(
                &playListUIControlVisualizationWidth, &playListUIControlVisualizationHeight);

            // The width is a uint, so this test only catches 0, which becomes 1.
            if (playListUIControlVisualizationWidth <= 0)
                playListUIControlVisualizationWidth = 1;

            double MinValue, MaxValue;
            MinValue = 0.0;
            // The maximum is the content width minus the visible width. For example, 2000 minus a
            // border 800 wide gives 1200, with a viewport of 800 and a large change of (uint)(720
            // + 0.5) = 720.
            MaxValue = MinValue + playListUIControlVisualizationWidth - PlaylistUIControlBorder.ActualWidth;
            // Content narrower than the border would give a negative maximum. It is clamped to 0,
            // which hides the bar.
            if (MaxValue < 0.0)
                MaxValue = 0.0;

            double ViewportSize = PlaylistUIControlBorder.ActualWidth;

            if (MaxValue == 0.0)
                scrollBarPlayListUIControlHorizontal.Visibility = Visibility.Hidden;
            else
                scrollBarPlayListUIControlHorizontal.Visibility = Visibility.Visible;

            scrollBarPlayListUIControlHorizontal.Minimum = MinValue;
            scrollBarPlayListUIControlHorizontal.Maximum = MaxValue;
            scrollBarPlayListUIControlHorizontal.ViewportSize = ViewportSize;
            scrollBarPlayListUIControlHorizontal.SmallChange = 10;
            // The large change is 90% of the visible width, rounded to the nearest whole number.
            scrollBarPlayListUIControlHorizontal.LargeChange = (uint)((0.9 * PlaylistUIControlBorder.ActualWidth) + 0.5);
        }

        /// <summary>
        /// PlaylistUIControl 의 visualization 높이에 맞춰 vertical scroll bar 계산.
        /// </summary>
        private unsafe void UpdatePlayListUIControlScrollBarVerticalMinMaxAndThumb()
        {
            // Without a playlist control the vertical bar keeps its previous range and visibility.
            if (playListUIControl == null)
                return;

            uint playListUIControlVisualizationWidth = 0, playListUIControlVisualizationHeight = 0;
            playListUIControl.GetFullPlayListVisualizationSizeForScroll(
                &playListUIControlVisualizationWidth, &playListUIControlVisualizationHeight);

            // The height is a uint, so only 0 is caught and replaced by 1.
            if (playListUIControlVisualizationHeight <= 0)
                playListUIControlVisualizationHeight = 1;

            double maxScroll;
            // For example, a height of 900 with a border 300 high gives maxScroll 600, so the bar
            // runs from -600 up to 0 with a viewport of 300.
            maxScroll = playListUIControlVisualizationHeight - PlaylistUIControlBorder.ActualHeight;
            if (maxScroll < 0.0)
                maxScroll = 0.0;

            // The vertical bar uses a mirrored range, with 0 at the top, so its value has to be
            // negated wherever it is turned into a control scroll offset.
            double minScroll = -maxScroll;
            double ViewportSize = PlaylistUIControlBorder.ActualHeight;

            if (maxScroll == 0.0)
                scrollBarPlayListUIControlVertical.Visibility = Visibility.Hidden;
            else
                scrollBarPlayListUIControlVertical.Visibility = Visibility.Visible;

            // vertical scroll 범위는 음수에서 0 까지
            scrollBarPlayListUIControlVertical.Minimum = minScroll;
            scrollBarPlayListUIControlVertical.Maximum = 0.0;
            scrollBarPlayListUIControlVertical.ViewportSize = ViewportSize;
            scrollBarPlayListUIControlVertical.SmallChange = 10;
            // The large change is 90% of the visible height, rounded to the nearest whole number.
            scrollBarPlayListUIControlVertical.LargeChange = (uint)((0.9 * PlaylistUIControlBorder.ActualHeight) + 0.5);
        }

        /// <summary>
        /// UI 스크롤바 변경 handler.
        /// 새 스크롤 위치를 저장하고 scroll worker thread 를 깨웁니다.
        /// </summary>
        private void scrollBarPlayListUIControlVertical_ValueChanged(
            object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Both offsets are stored: X is read from the horizontal bar itself and Y comes from
            // this event, so one wake-up carries a consistent pair. A vertical value of -600
            // becomes scrollY 600.
            if (playListUIControl != null) {
                scrollX = (int)scrollBarPlayListUIControlHorizontal.Value;
                // vertical scroll 값은 부호 반전
                scrollY = (int)(-e.NewValue);
                // If the event has not been created, the offsets are stored but not applied until
                // a later Set.
                if (scrollUpdateThreadAutoResetEvent != null)
                    scrollUpdateThreadAutoResetEvent.Set();
            }
        }

        /// <summary>
        /// PlaylistUIControl visualization 크기 변경 통지.
        /// 두 스크롤바를 재계산하고 visualization 을 새로 그립니다.
        /// </summary>
        private void PlayListBoundingBoxUpdated()
        {
            // Horizontal, then vertical, then redraw, all on the dispatcher thread. The off-thread
            // path blocks until that sequence has finished.
            if (scrollBarPlayListUIControlHorizontal.Dispatcher.CheckAccess()) {
                UpdatePlayListUIControlScrollBarMinMaxAndThumb();
                UpdatePlayListUIControlScrollBarVerticalMinMaxAndThumb();
                playListUIControlRefreshVisualization();
            } else {
                scrollBarPlayListUIControlHorizontal.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    UpdatePlayListUIControlScrollBarMinMaxAndThumb();
                    UpdatePlayListUIControlScrollBarVerticalMinMaxAndThumb();
                    playListUIControlRefreshVisualization();
                }));
            }
        }

        #endregion

        #region ClipBoard Operations

        /// <summary>
        /// EditListBox 에서 선택된 항목들의 clipboard 표현을 직렬화하여 목록으로 반환합니다.
        /// </summary>
        private unsafe CFMediaPlayerClipboardArrayList GetSelectedListBoxSourceItems()
        {
            // With nothing selected the result is null, which is different from the empty list
            // returned on serialization failure.
            IList itemsSelected = EditListBox.SelectedItems;
            if (itemsSelected.Count == 0)
                return null;

            // Cast<EditItem> throws if any selected item is not an EditItem. The sort means the
            // clipboard order follows CompareEditItems, not the order in which items were
            // selected.
            List<EditItem> selectedItemsList = new List<EditItem>(itemsSelected.Cast<EditItem>());
            selectedItemsList.Sort(CompareEditItems);

            CFMediaPlayerClipboardArrayList clipboardArrayList = new CFMediaPlayerClipboardArrayList();
            if (clipboardArrayList == null)
                return null;

            for (int j = 0; j < selectedItemsList.Count; j++) {
                EditItem editItem = selectedItemsList[j];
                // Items without an asset-editing playlist are skipped and leave no entry in the
                // result.
                if (editItem != null && editItem.assetEditingPlaylist != null) {
                    CFMediaPlayerSerializationObjectManaged playListSerializationObject =
                        new CFMediaPlayerSerializationObjectManaged();
                    ArrayList serializationList = new ArrayList();
                    CFMediaPlayerClipboardRepresentationPlayListEntryManaged playListClipboardRepresentation =
                        new CFMediaPlayerClipboardRepresentationPlayListEntryManaged();
                    bool gotRepresentation = true;

                    // The switch uses the entry type returned by the playlist's own GetType, and a
                    // failed cast or failed call only clears gotRepresentation for that item.
                    switch (((CFMediaPlayerPlayListManaged)editItem.assetEditingPlaylist).GetType()) {
                    case EntryType.VideoSourceFixedLength:
                        CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged pemav =
                            editItem.assetEditingPlaylist as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
                        if (pemav == null) { gotRepresentation = false; break; }

                        // The item's metadata bytes are pinned while the importer user data wraps
                        // their address. The pin is released after GetClipboardRepresentation,
                        // whatever its result.
                        CFMediaPlayerImporterUserDataManaged imu = new CFMediaPlayerImporterUserDataManaged();
                        byte[] encodeMetadata = editItem.metadata.ToByteArray();
                        GCHandle pinnedMetadata = GCHandle.Alloc(encodeMetadata, GCHandleType.Pinned);
                        IntPtr encodeMetadataAddress = pinnedMetadata.AddrOfPinnedObject();
                        imu.InitManagedToRalneRioActiveMetadata((byte*)(encodeMetadataAddress.ToPointer()),
                                                                (ulong)encodeMetadata.Length);

                        // The false argument is passed as is. A nonzero result drops only this
                        // item.
                        if (pemav.GetClipboardRepresentation(imu, false, ref playListClipboardRepresentation) != 0)
                            gotRepresentation = false;
                        pinnedMetadata.Free();
                        break;

                    case EntryType.VisualTextMarqueeSourceVariable:
                        CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged pemat =
                            editItem.assetEditingPlaylist as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged;
                        if (pemat == null) { gotRepresentation = false; break; }

                        if (pemat.GetClipboardRepresentation(ref playListClipboardRepresentation) != 0)
                            gotRepresentation = false;
                        break;

                    // Solid colour entries keep gotRepresentation true without filling the
                    // representation, so their default-constructed representation object is
                    // serialized.
                    case EntryType.VisualColorGeneratorVariable:
                        CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualSolidColorManaged pemac =
                            editItem.assetEditingPlaylist as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualSolidColorManaged;
                        if (pemac == null) { gotRepresentation = false; break; }
                        break;

                    case EntryType.AudioSource:
                        CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged pema =
                            editItem.assetEditingPlaylist as CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged;
                        if (pema == null) { gotRepresentation = false; break; }

                        if (pema.GetClipboardRepresentation(ref playListClipboardRepresentation) != 0)
                            gotRepresentation = false;
                        break;

                    // Title-on-storyboard, silence, transition and unknown types add nothing to
                    // the list.
                    default:
                        gotRepresentation = false;
                        break;
                    }

                    if (gotRepresentation == true) {
                        // A failure to serialize or to convert any single item empties the whole
                        // list and returns it, so items already added are discarded.
                        if (playListClipboardRepresentation.Serialize(ref playListSerializationObject) != 0) {
                            clipboardArrayList.Clear();
                            return clipboardArrayList;
                        }

                        if (playListSerializationObject.GetArrayList(ref serializationList) != 0) {
                            clipboardArrayList.Clear();
                            return clipboardArrayList;
                        }

                        // Each successful item adds one ArrayList, in sorted order.
                        clipboardArrayList.Add(serializationList);
                    }
                }
            }

            return clipboardArrayList;
        }

        #endregion

        #region Scroll/AutoScroll Update Threads

        /// <summary>
        /// PlayListUI scroll worker thread proc.
        /// UI 이벤트 handler 에서 저장한 scroll 위치를 적용한 후 다시 redraw 합니다.
        /// </summary>
        private void ScrollUpdateThreadProc()
        {
            // The running flag is checked again after each wake-up, so clearing it and then
            // calling Set ends the loop without applying a scroll.
            while (scrollUpdateThreadRunning == true) {
                // With an AutoResetEvent, several Set calls made before this wait returns count as
                // one wake-up, so only the latest scrollX/scrollY values are applied.
                scrollUpdateThreadAutoResetEvent.WaitOne();
                if (scrollUpdateThreadRunning == false)
                    return;

                if (playListUIControl != null) {
                    // This runs on the worker thread: the scroll is applied, and then the back
                    // plate is refreshed before visualizing.
                    playListUIControl.SetScroll(scrollX, scrollY);
                    playListUIControl.RefreshBackPlate();
                    playListUIControl.VisualizeWithBackPlateRefresh();
                }
            }
        }

        /// <summary>
        /// AutoScroll 통지.
        /// 현재 scroll 위치를 읽어 autoscroll worker thread 를 깨웁니다.
        /// </summary>
        private unsafe void AutoscrollNotification()
        {
            // The control's current scroll is read into locals through pointers and then stored in
            // the shared fields for the worker loop.
            int autoscrollXTemp = 0, autoscrollYTemp = 0;
            playListUIControl.GetScroll(&autoscrollXTemp, &autoscrollYTemp);
            autoscrollX = autoscrollXTemp;
            autoscrollY = autoscrollYTemp;

            // If the event has not been created, the values are stored but no update of the scroll
            // bars is triggered.
            if (autoscrollUpdateThreadAutoResetEvent != null)
                autoscrollUpdateThreadAutoResetEvent.Set();
        }

        /// <summary>
        /// AutoScroll worker thread proc.
        /// 새 scroll 값이 들어오면 UI 스크롤바를 업데이트합니다 (값 변화 시에만).
        /// </summary>
        private void AutoscrollUpdateThreadProc()
        {
            // The loop checks the running flag the same way as ScrollUpdateThreadProc, so shutdown
            // needs the flag cleared and the event set.
            while (autoscrollUpdateThreadRunning == true) {
                autoscrollUpdateThreadAutoResetEvent.WaitOne();
                if (autoscrollUpdateThreadRunning == false)
                    return;

                // The fields are copied once per wake-up, so each dispatched lambda works with a
                // fixed pair. Y is negated for the vertical bar's range: a control offset of 600
                // becomes -600.
                int scrollXTemp = autoscrollX;
                int scrollYTemp = -autoscrollY;

                // The worker is normally not the dispatcher thread, so this usually takes the
                // blocking Invoke path.
                if (scrollBarPlayListUIControlHorizontal.Dispatcher.CheckAccess()) {
                    // The value is assigned only when it differs from the bar's current value.
                    if (scrollBarPlayListUIControlHorizontal.Value != scrollXTemp)
                        scrollBarPlayListUIControlHorizontal.Value = scrollXTemp;
                } else {
                    scrollBarPlayListUIControlHorizontal.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                        if (scrollBarPlayListUIControlHorizontal.Value != scrollXTemp)
                            scrollBarPlayListUIControlHorizontal.Value = scrollXTemp;
                    }));
                }

                if (scrollBarPlayListUIControlVertical.Dispatcher.CheckAccess()) {
                    // autoscrollY comes from GetScroll and is negated above to match the vertical
                    // bar's negative range.
                    if (scrollBarPlayListUIControlVertical.Value != scrollYTemp)
                        scrollBarPlayListUIControlVertical.Value = scrollYTemp;
                } else {
                    // WPF range controls coerce Value into Minimum..Maximum, so an offset outside
                    // the range computed by the vertical sizing method ends up clamped.
                    scrollBarPlayListUIControlVertical.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                        if (scrollBarPlayListUIControlVertical.Value != scrollYTemp)
                            scrollBarPlayListUIControlVertical.Value = scrollYTemp;
                    }));
                }
            }
        }

        #endregion

        #region XAML-wired handlers

        /// <summary>
        /// These handlers have empty bodies, so raising them has no effect.
        /// </summary>
        private void OverlayEnableCheckBox_Click(object sender, RoutedEventArgs e) { }
        private void OTL_Click(object sender, RoutedEventArgs e) { }
        private void OTC_Click(object sender, RoutedEventArgs e) { }
        private void OTR_Click(object sender, RoutedEventArgs e) { }
        private void OCL_Click(object sender, RoutedEventArgs e) { }
        private void OCC_Click(object sender, RoutedEventArgs e) { }
        private void OCR_Click(object sender, RoutedEventArgs e) { }
        private void OBL_Click(object sender, RoutedEventArgs e) { }
        private void OBC_Click(object sender, RoutedEventArgs e) { }
        private void OBR_Click(object sender, RoutedEventArgs e) { }

        #endregion
    }
}
