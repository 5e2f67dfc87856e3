/*
 * Connects a playlist strip, drawn by a native control inside a hosted child window, to the WPF
 * main window. On load the host and the control are created, notification callbacks are registered
 * and the playlist is handed over. Mouse, drag-and-drop, clipboard and scroll input is then
 * forwarded to that control, with positions converted to physical pixels measured up from the
 * bottom edge. A press pauses playback and captures the mouse until release, so a drag that ends
 * off the strip can delete the selection. A separate handler fills the edit panel's in, out and
 * duration fields from the asset being edited and enables or disables the trim buttons.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using Ionic.Zip;
using System.Runtime.Remoting.Messaging;
using System.Runtime.InteropServices;

using VelsaDex;



namespace GarmeNia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fills the edit panel's In, Out and segment-duration texts and enables Set In, Set Out
        /// and Split for the asset currently open for editing. The type code picks which editing
        /// interface to cast to. Each branch only fills locals, and the UI is written once at the
        /// end, either directly or through the dispatcher, so the handler can be called from a
        /// non-UI thread.
        /// </summary>
        public unsafe void SourceTemporalControlSourcePropertiesUpdatedHandler ()
        {
            // With no asset open the handler returns at once, so the panel keeps its previous
            // values.
            if (playListAssetEditing == null)
                return;

            string pointInStr = null;
            string pointOutStr = null;
            string durationStr = null;
            // The flags default to true. A type code with no matching case therefore ends with
            // null texts and all three buttons enabled, apart from the SourceBin rule below.
            bool setInEnabled = true;
            bool setOutEnabled = true;
            bool splitEnabled = true;

            switch (playListAssetEditing.GetType())
            {
                // Fixed-length visual source: in point, out point and playable length are all read
                // from the asset, and both trim points can be set.
                case 10:
                    {
                        CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualFixedLengthManaged assetEditing = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualFixedLengthManaged;
                        if (assetEditing == null)
                            return;

                        assetEditing.GetPointIn(1, ref pointInStr);
                        assetEditing.GetPointOut(1, ref pointOutStr);
                        assetEditing.GetNumPlayablePlayListFrames(1, ref durationStr);
                        setInEnabled = setOutEnabled = true;
                        // For an entry from a template-locked playlist, the split button is turned
                        // off on the UI thread at once. The template restriction then decides all
                        // three flags: value 0 or ReplacementOptional enables them, and any other
                        // value disables them. The final UI block assigns splitEnabled to the same
                        // button, so that value is what remains.
                        if (playListAssetEditing.IsEditingEntryExtractedFromTemplateLockedPlayList() == true)
                        {
                            this.Dispatcher.Invoke((Action)(() => EditSplitButton.IsEnabled = false));
                            TemplateRestriction xts = TemplateRestriction.None;
                            // The restriction is written as an int into the enum local through its
                            // address.
                            assetEditing.GetTemplateRestriction((int*)&xts);
                            if (((int)xts == 0) || (xts == TemplateRestriction.ReplacementOptional))
                            {
                                splitEnabled = setOutEnabled = setInEnabled = true;
                            }
                            else
                            {
                                splitEnabled = setOutEnabled = setInEnabled = false;
                            }
                        }
                        // Still export is enabled in every handled case and is not part of the
                        // flags computed here.
                        this.Dispatcher.Invoke((Action)(() => EnableStillExport()));
                        break;
                    }
                // Audible fixed-length source, with the same reads and the same template rules as
                // the visual fixed-length case.
                case 15:
                    {
                        CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleFixedLengthManaged assetEditing = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleFixedLengthManaged;
                        if (assetEditing == null)
                            return;

                        assetEditing.GetPointIn(1, ref pointInStr);
                        assetEditing.GetPointOut(1, ref pointOutStr);
                        assetEditing.GetNumPlayablePlayListFrames(1, ref durationStr);
                        setInEnabled = setOutEnabled = true;
                        if (playListAssetEditing.IsEditingEntryExtractedFromTemplateLockedPlayList() == true)
                        {
                            this.Dispatcher.Invoke((Action)(() => EditSplitButton.IsEnabled = false));
                            TemplateRestriction xts = TemplateRestriction.None;
                            assetEditing.GetTemplateRestriction((int*)&xts);
                            if (((int)xts == 0) || (xts == TemplateRestriction.ReplacementOptional))
                            {
                                splitEnabled = setOutEnabled = setInEnabled = true;
                            }
                            else
                            {
                                splitEnabled = setOutEnabled = setInEnabled = false;
                            }
                        }
                        this.Dispatcher.Invoke((Action)(() => EnableStillExport()));
                        break;
                    }
                // Variable-length visual sources expose only a duration, so the span is shown from
                // zero to that duration and Set In is off. For example, a duration string D gives
                // In = 00:00:00.00, Out = D and segment duration = D.
                case 11:
                case 12:
                case 13:
                case 14:
                    { 
                        CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged assetEditing = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVariableLengthManaged;
                        if (assetEditing == null)
                            return;

                        assetEditing.GetDuration(1, ref durationStr);
                        pointInStr = "00:00:00.00";
                        pointOutStr = durationStr;
                        setInEnabled = false;
                        setOutEnabled = true;
                        // In this branch a permissive template restriction also turns Set In back
                        // on, overriding the false set just above.
                        if (playListAssetEditing.IsEditingEntryExtractedFromTemplateLockedPlayList() == true)
                        {
                            this.Dispatcher.Invoke((Action)(() => EditSplitButton.IsEnabled = false));
                            TemplateRestriction xts = TemplateRestriction.None;
                            assetEditing.GetTemplateRestriction((int*)&xts);
                            if (((int)xts == 0) || (xts == TemplateRestriction.ReplacementOptional))
                            {
                                splitEnabled = setOutEnabled = setInEnabled = true;
                            }
                            else
                            {
                                splitEnabled = setOutEnabled = setInEnabled = false;
                            }
                        }
                        this.Dispatcher.Invoke((Action)(() => EnableStillExport()));
                        break;
                    }
                // A visual transition is shown like a variable-length source, but there is no
                // template check, so its flags stay as set here.
                case 17:
                    {
                        CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged assetEditing = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardTransitionVisualManaged;
                        if (assetEditing == null)
                            return;

                        assetEditing.GetDuration(1, ref durationStr);
                        pointInStr = "00:00:00.00";
                        pointOutStr = durationStr;
                        setInEnabled = false;
                        setOutEnabled = true;
                        this.Dispatcher.Invoke((Action)(() => EnableStillExport()));
                        break;
                    }
            }
            // In the SourceBin monitor state split is disabled, whatever the branch decided.
            if (monitorState == MonitorState.SourceBin)
            {
                splitEnabled = false;
            }

            // CheckAccess tells whether this is the dispatcher thread. If it is not, the same
            // assignments run through a synchronous Invoke at Send, the highest priority, so the
            // panel is updated before the handler returns.
            if (this.Dispatcher.CheckAccess())
            {
                InText.Text = pointInStr;
                OutText.Text = pointOutStr;
                SegmentDurationText.Text = durationStr;
                SetInButton.IsEnabled = setInEnabled;
                SetOutButton.IsEnabled = setOutEnabled;
                EditSplitButton.IsEnabled = splitEnabled;
                UpdateTotalDuration();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() =>
                {
                    InText.Text = pointInStr;
                    OutText.Text = pointOutStr;
                    SegmentDurationText.Text = durationStr;
                    SetInButton.IsEnabled = setInEnabled;
                    SetOutButton.IsEnabled = setOutEnabled;
                    EditSplitButton.IsEnabled = splitEnabled;
                    UpdateTotalDuration();
                }));
            }
        }



        /// <summary>
        /// On high-DPI displays this resizes the grid holding the strip. With a vertical scale s
        /// above 1 the height is 216 / s + 8 * s units: s = 1.5 gives 144 + 12 = 156, and s = 2
        /// gives 108 + 16 = 124. At s of 1 or below the XAML height is kept.
        /// </summary>
        private void PlaylistUIControlGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // TransformToDevice maps device-independent units to physical pixels. M11 and M22 are
            // the horizontal and vertical scale factors, which are 1.0 at 96 DPI.
            Matrix transformToDevice = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            double viewScalingX = transformToDevice.M11;
            double viewScalingY = transformToDevice.M22;

            if (viewScalingY > 1.0)
                PlaylistUIControlGrid.Height = (108.0 * 2.0) / viewScalingY + 8.0 * viewScalingY;
        }



        /// <summary>
        /// Builds the native playlist view once the hosting window has loaded. The steps run in a
        /// fixed order. The host window must exist before the init argument can carry its handle,
        /// and the control is initialized before its callbacks are registered. The playlist is
        /// handed over and drawn only after that. bPlaylistUIControlLoaded is set last, once all of
        /// this has run.
        /// </summary>
        private unsafe void PlayListUIControlWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Matrix transformToDevice = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            double viewScalingX = transformToDevice.M11;
            double viewScalingY = transformToDevice.M22;

            // The host is sized in physical pixels, the border's actual size times the scale
            // factors. It receives playListUIControlRefreshVisualization as its redraw callback.
            playListUIControlWindowHost = new WindowHost(PlaylistUIControlBorder.ActualWidth * viewScalingX, PlaylistUIControlBorder.ActualHeight * viewScalingY, playListUIControlRefreshVisualization);

            PlaylistUIControlBorder.Child = playListUIControlWindowHost;

            // The init argument pairs this assembly's module instance handle with the host's
            // picture-control window handle, which is what the control is given to draw into.
            CFMediaPlayerManagedOpenGLSuppliedWindowInitArg initArg = new CFMediaPlayerManagedOpenGLSuppliedWindowInitArg(Marshal.GetHINSTANCE(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0]), playListUIControlWindowHost.hwndPictureControl);

            try
            {
                playListUIControl = new CFMediaPlayerPlayListUIControlStoryboardOpenGLManaged();

                string appResourcesDirectory = AppDomain.CurrentDomain.BaseDirectory;

                if (appResourcesDirectory.EndsWith("Tools\\", StringComparison.CurrentCultureIgnoreCase))
                {
                    appResourcesDirectory += "AppResources";  //Allow developers to run from a debug build in the build folder
                }
                else
                {
                    appResourcesDirectory += @"..\..\..\..\..\jaltetor-lib-cfmediaplayerg2\AppResources";  //Allow developers to run from a debug build in the main source folder
                }

                // A non-zero result is only logged. Setup continues, and the callbacks are still
                // registered.
                Int32 result = playListUIControl.InitManaged(initArg, appResourcesDirectory);
                if (result != 0)
                {
                    Console.WriteLine("PlayListUIControl failed to be initialized");
                }

                // Each delegate handed to the native control is kept in a field. A managed
                // reference to it then lives as long as the window, so it is not garbage-collected
                // while native code can still call it.
                playListBoundingBoxUpdatedDelegate = new CFMediaPlayerProcedureDelegate(PlayListBoundingBoxUpdated);
                playListUIControl.AddPlayListBoundingBoxChangedNotificationRequest(playListBoundingBoxUpdatedDelegate);

                cursorUpdatedDelegate = new CFMediaPlayer_uint32_t_ProcedureDelegate(CursorUpdated);
                playListUIControl.AddCursorChangedNotificationRequest(cursorUpdatedDelegate);

                autoscrollDelegate = new CFMediaPlayerProcedureDelegate(AutoscrollNotification);
                playListUIControl.AddAutoscrollNotificationRequest(autoscrollDelegate);

                playListChangedDelegate = new CFMediaPlayer_voidptr_ProcedureDelegate(PlayListChanged);
                playListUIControl.AddPlayListChangedNotificationRequest(playListChangedDelegate);

                extractAssetEditingPlayListNotificationDelegate = new CFMediaPlayer_ExtractAssetEditingPlayListNotification_ProcedureDelegate(ExtractAssetEditingPlayListNotification);
                playListUIControl.SetExtractAssetEditingPlayListNotificationRequest(extractAssetEditingPlayListNotificationDelegate);

                releaseAssetEditingPlayListNotificationDelegate = new CFMediaPlayerProcedureDelegate(ReleaseAssetEditingPlayListNotification);
                playListUIControl.SetReleaseAssetEditingPlayListNotificationRequest(releaseAssetEditingPlayListNotificationDelegate);

                setRalneRioMetadataToDefaultNotificationDelegate = new CFMediaPlayerProcedureDelegate(SetRalneRioMetadataToDefaultNotification);
                playListUIControl.SetRalneRioMetadataToDefaultNotificationRequest(setRalneRioMetadataToDefaultNotificationDelegate);

                // The source temporal control is given the same playlist control, so both act on
                // one native instance.
                sourceTemporalControl.PlayListUIControl = playListUIControl;
            }
            catch (System.Exception ex)
            {
                // Setup exceptions are only logged. If construction succeeded before the throw,
                // playListUIControl is non-null and the block below still runs.
                Console.WriteLine("PlayListUIControl Exception: " + ex.ToString());
            }

            // Hands over the playlist, draws it, and sets the aspect and both scroll bars from the
            // new content.
            if (playListUIControl != null)
            {
                playListUIControl.SetPlayList(playList);
                playListUIControl.Visualize();
                setAspectControl();
                UpdatePlayListUIControlScrollBarMinMaxAndThumb();
                UpdatePlayListUIControlScrollBarVerticalMinMaxAndThumb();
            }

            if (mediaPlayer != null)
            {
                mediaPlayer.AddPlayListUIControlOpenGL(playListUIControl);
            }
            // The bounding-box handler is called directly once, so its work is done at load and
            // not only on the first native notification.
            PlayListBoundingBoxUpdated();
            bPlaylistUIControlLoaded = true;
        }



        /// <summary>
        /// Keeps the native child window the same size as the border, in physical pixels,
        /// truncated: 300.5 × 1.25 = 375.625 becomes 375. Before Loaded has created the host, the
        /// event is only marked handled.
        /// </summary>
        private void PlayListUIControlWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (playListUIControlWindowHost != null)
            {
                Matrix transformToDevice = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                double viewScalingX = transformToDevice.M11;
                double viewScalingY = transformToDevice.M22;

                playListUIControlWindowHost.SetWindowSize((int)(PlaylistUIControlBorder.ActualWidth * viewScalingX), (int)(PlaylistUIControlBorder.ActualHeight * viewScalingY));
            }
            e.Handled = true;
        }



        /// <summary>
        /// Left and right presses share one path. The button is told apart later from the event's
        /// button states.
        /// </summary>
        private void PlayListUIControlWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PlayListUIControlWindowMouseDown(e);
        }



        private void PlayListUIControlWindow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            PlayListUIControlWindowMouseDown(e);
        }



        /// <summary>
        /// Prepares for any press on the strip. It stops playback, switches the monitor to Program
        /// and passes the press to the native control in its coordinates. It then captures the
        /// mouse, so moves and the release still arrive here when the pointer leaves the strip.
        /// PlayListUIControlWindowMouseUp releases that capture.
        /// </summary>
        private unsafe void PlayListUIControlWindowMouseDown(MouseButtonEventArgs e)
        {
            if (mediaPlayer != null)
            {
                // Speed 0 means stopped. Any other speed is set to 0, and the transport buttons
                // switch to their paused look, with Play shown and enabled.
                int mediaPlayerSpeed = 1;
                mediaPlayer.GetPlaySpeed(&mediaPlayerSpeed);

                if (mediaPlayerSpeed != 0)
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

            // A press on the strip always switches the monitor to the Program state.
            UpdateMonitorState(MonitorState.Program);

            if (playListUIControl != null)
            {
                // Converts to the control's coordinates: Y is flipped to count up from the bottom
                // edge, then both axes are scaled to physical pixels. With a 100-unit-high border,
                // a press 30 units from the top at scale 1.5 becomes Y = (100 - 30) × 1.5 = 105.
                Point position = e.GetPosition(PlaylistUIControlBorder);
                position.Y = PlaylistUIControlBorder.ActualHeight - position.Y;

                Matrix transformToDevice = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                double viewScalingX = transformToDevice.M11;
                double viewScalingY = transformToDevice.M22;

                position.X *= viewScalingX;
                position.Y *= viewScalingY;

                // If both buttons are down, Left wins. If neither is reported as pressed, None is
                // passed.
                PlayListUIControlEnums.MouseButton mouseButton = PlayListUIControlEnums.MouseButton.None;
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    mouseButton = PlayListUIControlEnums.MouseButton.Left;
                }
                else if (e.RightButton == MouseButtonState.Pressed)
                {
                    mouseButton = PlayListUIControlEnums.MouseButton.Right;
                }

                playListUIControl.MouseDown((int)mouseButton, (float)position.X, (float)position.Y);

                //to prevent update until the mouse moves again (after the mouse down to change a selection we do update)
                playlistUIControlMouseMove = true;
            }

            PlaylistUIControlBorder.CaptureMouse();
            // Keyboard focus moves to the native host after the press.
            playListUIControlWindowHost.Focus();
        }



        private void PlayListUIControlWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PlayListUIControlWindowMouseUp(e);
        }



        private void PlayListUIControlWindow_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            PlayListUIControlWindowMouseUp(e);
        }


        
        /// <summary>
        /// Finishes a press on the strip. If the release is above or below the strip and the press
        /// had selected deletable items, the selection is deleted and no normal release is sent;
        /// otherwise MouseUp is forwarded. Either way the back plate and view are redrawn, the
        /// arrow cursor and normal rendering come back, and the selection-change event is
        /// signalled.
        /// </summary>
        private void PlayListUIControlWindowMouseUp(MouseButtonEventArgs e)
        {
            if (playListUIControl != null)
            {
                bool currentMouseDownSelectedDeletables = playListUIControl.CurrentMouseDownSelectedDeletables();
                bool deletedMouseDownDeletables = false;

                Point position = e.GetPosition(PlaylistUIControlBorder);
                position.Y = PlaylistUIControlBorder.ActualHeight - position.Y;

                Matrix transformToDevice = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                double viewScalingX = transformToDevice.M11;
                double viewScalingY = transformToDevice.M22;

                position.X *= viewScalingX;
                position.Y *= viewScalingY;

                // Off-strip test in physical pixels: after the flip, Y below 0 is under the strip
                // and Y above height × scale is over it. It can be met only because the mouse was
                // captured on the press.
                if ((position.Y < 0.0) || (position.Y > PlaylistUIControlBorder.ActualHeight * viewScalingY))
                {
                    if (currentMouseDownSelectedDeletables == true)
                    {
                        playListUIControl.DeleteSelected();
                        deletedMouseDownDeletables = true;
                    }
                }

                if (deletedMouseDownDeletables == false)
                {
                    playListUIControl.MouseUp();
                }

                playListUIControl.RefreshBackPlate();
                playListUIControl.Visualize();
                this.Cursor = this.Cursor = Cursors.Arrow;
                playListUIControl.RenderSelectedItemsAsPendingDeletion(false);
            }

            // Wakes one thread waiting on this auto-reset event. This happens on every release,
            // including when no playlist control exists.
            playListSelectionChangeAutoResetEvent.Set();
            // This matches the CaptureMouse in PlayListUIControlWindowMouseDown. Until capture is
            // released, the cursor change below does not take effect.
            PlaylistUIControlBorder.ReleaseMouseCapture();

            //since we captured the mouse we will have an arrow cursor until we release the mouse
            this.Cursor = Cursors.Arrow;
        }



        /// <summary>
        /// Ends a drag on the source temporal control. An undo state is pushed only when the
        /// playlist reports changed properties and the monitor is not in the SourceBin state.
        /// Automatic undo pushing is then switched back on, after SourceTemporalControl_MouseDown
        /// switched it off for the drag.
        /// </summary>
        private void SourceTemporalControl_MouseUp(object sender, EventArgs e)
        {
            if (playList != null)
            {
                if (playList.PropertiesHaveChanged())
                {
                    if (monitorState != MonitorState.SourceBin)
                    {
                        PushUndoState();
                    }
                }
            }

            autoPushingUndoState = true;
            MonitorState monitorStateForUpdate = monitorState;

            UpdateMonitorState(monitorStateForUpdate);
        }



        /// <summary>
        /// Turns automatic undo pushing off while the temporal control is dragged. The mouse-up
        /// handler restores it after deciding on a single undo push for the whole drag.
        /// </summary>
        private void SourceTemporalControl_MouseDown(object sender, System.EventArgs e)
        {
            autoPushingUndoState = false;
        }



        /// <summary>
        /// Tracks the playhead while the temporal control is dragged. clipFrameIndex gets the
        /// source frame under the asset's playhead, mapped from the playback index, and
        /// playListFrameIndex gets the playlist's playhead. The timecode is then updated.
        /// </summary>
        private unsafe void SourceTemporalControl_MouseMove(object sender, System.EventArgs e)
        {
            if (playListAssetEditing != null)
            {
                UInt32 frameIndexPlayHeadLocation = 0;
                UInt32 playListFrameIndexPlayHeadLocation = 0;
                playListAssetEditing.GetFrameIndexPlayHeadLocation(&frameIndexPlayHeadLocation);

                // For assets that are not video the cast gives null, and clipFrameIndex keeps its
                // previous value.
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged svv = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
                if (svv != null)
                {
                    UInt32 sourceFrameIndex = 0;
                    svv.MapPlaybackFrameIndexToSourceFrameIndex(frameIndexPlayHeadLocation, &sourceFrameIndex);
                    clipFrameIndex = sourceFrameIndex;
                }

                if (playList != null)
                {
                    playList.GetFrameIndexPlayHeadLocation(&playListFrameIndexPlayHeadLocation);
                    playListFrameIndex = playListFrameIndexPlayHeadLocation;
                }

                UpdateTimecode();
            }

            // Clears the flag set in PlayListUIControlWindowMouseDown. The presets list and edit
            // UI are refreshed on every move, even when no asset is being edited.
            playlistUIControlMouseMove = false;
            UpdateMetadataPresetsList();
            UpdateEditUI(true);
        }



        /// <summary>
        /// Forwards pointer moves over the strip to the native control in physical, bottom-up
        /// coordinates, and previews the deletion of a dragged selection.
        /// </summary>
        private unsafe void PlayListUIControlWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if (mediaPlayer != null)
            {
                int mediaPlayerSpeed = 0;
                mediaPlayer.GetPlaySpeed(&mediaPlayerSpeed);

                // While playback runs, moves are not passed on at all, so hover and drag feedback
                // only happen when the player is stopped. PlayListUIControlWindowMouseDown stops
                // playback before it forwards the press.
                if (mediaPlayerSpeed != 0)
                {
                    return;
                }
            }

            if (playListUIControl != null)
            {
                Point position = e.GetPosition(PlaylistUIControlBorder);
                position.Y = PlaylistUIControlBorder.ActualHeight - position.Y;

                Matrix transformToDevice = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                double viewScalingX = transformToDevice.M11;
                double viewScalingY = transformToDevice.M22;

                position.X *= viewScalingX;
                position.Y *= viewScalingY;

                bool currentMouseDownSelectedDeletables = playListUIControl.CurrentMouseDownSelectedDeletables();

                // This uses the same off-strip test as PlayListUIControlWindowMouseUp. The No
                // cursor and the pending-deletion rendering show ahead of time what a release at
                // this point would do.
                if ((position.Y < 0.0) || (position.Y > PlaylistUIControlBorder.ActualHeight * viewScalingY))
                {
                    if (currentMouseDownSelectedDeletables == true)
                    {
                        this.Cursor = this.Cursor = Cursors.No;
                        playListUIControl.RenderSelectedItemsAsPendingDeletion(true);
                    }
                    else
                    {
                        this.Cursor = this.Cursor = Cursors.Arrow;
                        playListUIControl.RenderSelectedItemsAsPendingDeletion(false);
                    }
                }
                else
                {
                    this.Cursor = this.Cursor = Cursors.Arrow;
                    playListUIControl.RenderSelectedItemsAsPendingDeletion(false);
                }

                // The move is forwarded after the preview is set, on every move that passes the
                // playback check.
                playListUIControl.MouseMoved((float)position.X, (float)position.Y);
            }
        }



        /// <summary>
        /// Restores the arrow when the pointer leaves, for instance after the No cursor was shown
        /// during a move.
        /// </summary>
        private void PlayListUIControlWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }



        /// <summary>
        /// Starts a drag from the edit list over the strip. Only EditItemDragFormat payloads are
        /// accepted; that entry holds a DataObject whose DragData carries the clipboard list. The
        /// control receives the modifier flags and monitor state before DragEntered, and the drag
        /// adorners are then repositioned.
        /// </summary>
        private unsafe void PlayListUIControlWindow_DragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;  // Pretty sure we need to do this as otherwise this happens twice
            if (!e.Data.GetDataPresent("EditItemDragFormat"))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            if (playListUIControl == null)
            {
                return;
            }

            // Find whatever position we need
            Point position = e.GetPosition(PlaylistUIControlBorder);
            position.Y = PlaylistUIControlBorder.ActualHeight - position.Y;
            Matrix transformToDevice = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            double viewScalingX = transformToDevice.M11;
            double viewScalingY = transformToDevice.M22;
            position.X *= viewScalingX;
            position.Y *= viewScalingY;

            if (!e.Data.GetDataPresent("EditItemDragFormat"))
                return;

            DragData dragData;
            try
            {
                DataObject data = e.Data.GetData("EditItemDragFormat") as DataObject;
                // The DragData type is looked up by its runtime name, where '+' is the CLR
                // separator for a nested type, here DragData inside MainWindow.
                dragData = (DragData)data.GetData(Type.GetType("GarmeNia.MainWindow+DragData"));
            }
            catch (Exception exc)  // Exception e would cause a compile error
            {
                System.Console.WriteLine(String.Format("Error extracting drag and drop data: {0}", exc.ToString()));

                return;
            }

            CFMediaPlayerClipboardArrayList nleData = dragData.nleData;

            // A missing or empty list refuses the drop and leaves the control untouched.
            if ((nleData == null) || (nleData.Count <= 0))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            // Flag value 4 is passed while either Alt key is held, and 0 otherwise. DragOver and
            // Drop repeat this test, so pressing or releasing the key during the drag is picked
            // up.
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                playListUIControl.SetModifierKeyFlags(4);
            }
            else
            {
                playListUIControl.SetModifierKeyFlags(0);
            }

            playListUIControl.SetMonitorState(3);

            // add the visual media to the monitor
            playListUIControl.DragEntered((float)position.X, (float)position.Y, nleData);

            // Get the initial position
            Point pos = e.GetPosition(EditListBox);
            // And find how far away from the original location we can go.
            double x = pos.X - dragStartPosition.X;
            double y = pos.Y;

            // Adorners are placed from the horizontal distance since the drag started and the
            // current Y over the edit list, each 10 units right and down from the one before. With
            // pos = (200, 80) and a start X of 50, three adorners land at (150, 80), (160, 90) and
            // (170, 100).
            for (int i = 0; i < dragAdorners.Count; i++)
            {
                dragAdorners[i].SetOffsets(x, y);
                x += 10.0;
                y += 10.0;
            }

            e.Effects = DragDropEffects.Copy;
        }



        /// <summary>
        /// Runs repeatedly while a drag is over the strip. The effect is None unless the payload
        /// format matches; then Copy is reported and the new position and modifier flags go to the
        /// control. The payload itself is not unpacked here.
        /// </summary>
        private void PlayListUIControlWindow_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;

            if (playListUIControl == null)
            {
                return;
            }

            if (e.Data.GetDataPresent("EditItemDragFormat"))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                return;
            }

            // Find whatever position we need
            Point position = e.GetPosition(PlaylistUIControlBorder);
            position.Y = PlaylistUIControlBorder.ActualHeight - position.Y;
            Matrix transformToDevice = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            double viewScalingX = transformToDevice.M11;
            double viewScalingY = transformToDevice.M22;
            position.X *= viewScalingX;
            position.Y *= viewScalingY;

            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                playListUIControl.SetModifierKeyFlags(4);
            }
            else
            {
                playListUIControl.SetModifierKeyFlags(0);
            }

            playListUIControl.DragContinued((float)position.X, (float)position.Y);
        }



        /// <summary>
        /// Clears the drag state when the pointer leaves: the modifier flags are reset, the control
        /// is told the drag left, and the strip is redrawn.
        /// </summary>
        private void PlayListUIControlWindow_DragLeave(object sender, DragEventArgs e)
        {
            if (playListUIControl == null)
            {
                return;
            }

            playListUIControl.SetModifierKeyFlags(0);
            playListUIControl.DragExited();
            playListUIControl.Visualize();
        }



        /// <summary>
        /// Completes a drop. The payload is unpacked as in DragEnter and given to the control with
        /// the drop position in physical pixels. The drag is then ended, the views are redrawn and
        /// focus moves to the strip.
        /// </summary>
        private void PlayListUIControlWindow_Drop(object sender, DragEventArgs e)
        {
            if (playListUIControl == null)
            {
                return;
            }

            Point position = e.GetPosition(PlaylistUIControlBorder);
            position.Y = PlaylistUIControlBorder.ActualHeight - position.Y;

            Matrix transformToDevice = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            double viewScalingX = transformToDevice.M11;
            double viewScalingY = transformToDevice.M22;

            position.X *= viewScalingX;
            position.Y *= viewScalingY;

            if (!e.Data.GetDataPresent("EditItemDragFormat"))
                return;

            DragData dragData;
            try
            {
                DataObject data = e.Data.GetData("EditItemDragFormat") as DataObject;
                dragData = (DragData)data.GetData(Type.GetType("GarmeNia.MainWindow+DragData"));
            }
            catch (Exception exc)  // Exception e would cause a compile error
            {
                System.Console.WriteLine(String.Format("Error extracting drag and drop data: {0}", exc.ToString()));

                return;
            }

            CFMediaPlayerClipboardArrayList nleData = dragData.nleData;

            if ((nleData == null) || (nleData.Count <= 0))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                playListUIControl.SetModifierKeyFlags(4);
            }
            else
            {
                playListUIControl.SetModifierKeyFlags(0);
            }

            // A non-zero result is logged and an exception is ignored. In both cases DragCompleted
            // still runs, so the drag is ended on the control.
            try
            {
                if (playListUIControl.SetClipboardArrayList((ArrayList)nleData, (float)position.X, (float)position.Y) != 0)
                {
                    Console.WriteLine("Error dropping");
                }
            }
            catch (Exception)
            {
                
            }

            playListUIControl.DragCompleted();

            // The video is refreshed only when a media player exists.
            if (mediaPlayer != null)
                mediaPlayer.RefreshVideo();
            playListUIControl.RefreshBackPlate();
            playListUIControl.Visualize();

            // Modifier flags are cleared last, so later input starts without them.
            playListUIControlWindowHost.Focus();
            playListUIControl.SetModifierKeyFlags(0);
        }



		// Same as pressing Ctrl-X while the current playlist has focus
        private void PlayListUIControlWindowCut()
        {
            // Copies the selection to the system clipboard, then deletes it. DeleteSelected is
            // reached only after the clipboard is set, so a failed GetClipboardArrayList returns
            // with nothing deleted.
            if (playListUIControl == null)
            {
                return;
            }

            CFMediaPlayerClipboardArrayList mediaPlayerClipboardArrayList = new CFMediaPlayerClipboardArrayList();
            if (mediaPlayerClipboardArrayList == null)
            {
                return;
            }

            // The clipboard list is filled through its ArrayList form, and the DataObject is then
            // keyed by its runtime type. That is the key PlayListUIControlWindowPaste looks up.
            ArrayList dataClipboardArrayList = (ArrayList)mediaPlayerClipboardArrayList;
            if (dataClipboardArrayList == null)
            {
                return;
            }

            // The control fills the list with the selected items. A non-zero result ends the
            // operation.
            if (playListUIControl.GetClipboardArrayList(ref dataClipboardArrayList) != 0)
            {
                return;
            }

            DataObject dataObject = new DataObject(dataClipboardArrayList.GetType(), dataClipboardArrayList);
            if (dataObject == null)
            {
                return;
            }

            // Clearing first leaves this single data object as the clipboard's only content.
            Clipboard.Clear();
            Clipboard.SetDataObject(dataObject);

            playListUIControl.DeleteSelected();
        }



        /// <summary>
        /// The context-menu entries route to the same methods as the keyboard shortcuts.
        /// </summary>
        private void PlayListUIControlWindowContextualMenuItemCut_Click(object sender, RoutedEventArgs e)
        {
            PlayListUIControlWindowCut();
        }



		// Same as pressing Ctrl-C while the current playlist has focus
        private void PlayListUIControlWindowCopy()
        {
            // Follows the same steps as PlayListUIControlWindowCut but deletes nothing. The
            // clipboard entry is keyed by the list's runtime type, which Paste looks up.
            if (playListUIControl == null)
            {
                return;
            }
            
            CFMediaPlayerClipboardArrayList mediaPlayerClipboardArrayList = new CFMediaPlayerClipboardArrayList();
            if (mediaPlayerClipboardArrayList == null)
            {
                return;
            }

            ArrayList dataClipboardArrayList = (ArrayList)mediaPlayerClipboardArrayList;
            if (dataClipboardArrayList == null)
            {
                return;
            }

            if (playListUIControl.GetClipboardArrayList(ref dataClipboardArrayList) != 0)
            {
                return;
            }

            DataObject dataObject = new DataObject(dataClipboardArrayList.GetType(), dataClipboardArrayList);
            if (dataObject == null)
            {
                return;
            }

            Clipboard.Clear();
            Clipboard.SetDataObject(dataObject);
        }



        private void PlayListUIControlWindowContextualMenuItemCopy_Click(object sender, RoutedEventArgs e)
        {
            PlayListUIControlWindowCopy();
        }



		// Same as pressing Ctrl-V while the current playlist has focus
        private void PlayListUIControlWindowPaste()
        {
            // Both the control and the media player are needed, since the video is refreshed after
            // the paste.
            if ((playListUIControl == null) || (mediaPlayer == null))
            {
                return;
            }

            CFMediaPlayerClipboardArrayList mediaPlayerClipboardArrayList = null;
            // Clipboard access can throw. The exception is only logged and the list stays null, so
            // the check below ends the paste.
            try
            {
                IDataObject dataObject = Clipboard.GetDataObject();
                if (dataObject == null)
                    return;

                if (!dataObject.GetDataPresent(typeof(CFMediaPlayerClipboardArrayList)))
                {
                    return;
                }
                else
                {
                    mediaPlayerClipboardArrayList = dataObject.GetData(typeof(CFMediaPlayerClipboardArrayList)) as CFMediaPlayerClipboardArrayList;
                    if (mediaPlayerClipboardArrayList == null)
                        return;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            if ((mediaPlayerClipboardArrayList == null) || (mediaPlayerClipboardArrayList.Count <= 0))
            {
                return;
            }

            // Unlike a drop, no position is passed here.
            if (playListUIControl.SetClipboardArrayList((ArrayList)mediaPlayerClipboardArrayList) != 0)
            {
                Console.WriteLine("Error pasting");
            }

            // The video is refreshed even when SetClipboardArrayList reports an error.
            mediaPlayer.RefreshVideo();
        }



        private void PlayListUIControlWindowContextualMenuItemPaste_Click(object sender, RoutedEventArgs e)
        {
            PlayListUIControlWindowPaste();
        }



        /// <summary>
        /// Stores both scroll offsets and wakes whatever waits on scrollUpdateThreadAutoResetEvent.
        /// The vertical bar's current value is read here, so one wake-up carries both offsets. The
        /// vertical value is negated and both are truncated: horizontal 12.7 and vertical 40 give
        /// scrollX = 12 and scrollY = -40. With no playlist control nothing is stored or signalled.
        /// </summary>
        private void scrollBarPlayListUIControlHorizontal_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (playListUIControl != null)
            {
                scrollX = (int)e.NewValue;
                scrollY = (int)-scrollBarPlayListUIControlVertical.Value;

                if (scrollUpdateThreadAutoResetEvent != null)
                {
                    scrollUpdateThreadAutoResetEvent.Set();
                }
            }
        }



        /// <summary>
        /// Redraw callback given to the WindowHost in PlayListUIControlWindow_Loaded. It redraws
        /// the playlist and reapplies the aspect setting, and does nothing before the control
        /// exists.
        /// </summary>
        private void playListUIControlRefreshVisualization()
        {
            if (playListUIControl != null)
            {
                playListUIControl.Visualize();
                setAspectControl();
            }
        }



        /// <summary>
        /// This parameterless form passes true to UpdateTitle.
        /// </summary>
        private void UpdateTitle()
        {
            UpdateTitle(true);
        }

    }
}
