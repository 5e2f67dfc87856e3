/*
 * Turns mouse input over the video preview and the geometry, white balance and gain controls into
 * edits of the current metadata and the edited asset. A mouse-down converts the pointer to device
 * pixels and then to normalized image coordinates through the visualizer. It then does one of
 * three things: samples a white balance, lets the playlist UI pick a title under the pointer, or
 * chooses a frame pan, zoom or rotate mode from the Ctrl and Shift keys. Mouse-move applies the
 * normalized delta since the last event to a title origin or to the frame offset sliders. Mouse-up
 * clears that state and may push an undo state. Slider, button and label handlers funnel into
 * UpdateMetadata and RefreshVideo, and resets wrap slider writes in updateInhibit so handlers that
 * check that counter skip their work.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using VelsaDex;

namespace GarmeNia
{
    public partial class MainWindow : Window
    {
        #region Player Window Entry Manipulation

        /// <summary>
        /// Starts a drag, or completes a pending white balance pick. It leaves early when the left
        /// button is not down, a required object is null, the point cannot be mapped, or the point
        /// falls off the image; in those cases the mouse is not captured and no manipulation
        /// begins.
        /// </summary>
        private void VideoBackground_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Make sure left mouse button was used to move entry associated with mouse-down.
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                return;

            if (visualizer == null)
                return;

            // Verify assumptions.
            if (mediaPlayer == null)
                return;
            if (playListAssetEditing == null)
                return;

            // Get the point the mouse is at in window coordinates.
            Point p = e.GetPosition(VideoBackground);

            // Convert to D1 pixel coordinates
            var m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            // TransformToDevice holds the DPI scale on its diagonal, so this turns WPF
            // device-independent units into physical pixels; at 150% scaling a point at (100, 50)
            // becomes (150, 75), which is the space WindowPointToNormalizedImagePoint is given.
            double dpiX = m.M11, dpiY = m.M22;
            p.X *= dpiX;
            p.Y *= dpiY;

            // Clears any mode left over from an earlier press, so only the modifier keys held
            // during this press choose the mode.
            isPointingImage = false;
            isZoomingImage = false;
            isRotatingImage = false;

            // Get the frame dimensions and pixel aspect ratio for the present asset
            // from the CFMP.
            UInt32 frameSizeX = 0, frameSizeY = 0;
            double pixelAspectRatio = 1.0;
            // The Program monitor measures against the whole playlist's frame; every other monitor
            // state measures against the asset being edited. The same choice must be made in the
            // move handler, or deltas would be computed in a different frame.
            if ((playList != null) && (monitorState == MonitorState.Program))
            {
                playList.GetFrameDimensions(out frameSizeX, out frameSizeY);
                playList.GetPixelAspectRatio(out pixelAspectRatio);
            }
            else
            {
                playListAssetEditing.GetFrameDimensions( out frameSizeX, out frameSizeY);
                playListAssetEditing.GetPixelAspectRatio(out pixelAspectRatio);
            }

            // Convert to normalized image coordinates.
            double x, y;
            // A nonzero return is treated as failure: the press is logged and dropped.
            if (visualizer.WindowPointToNormalizedImagePoint(p.X, p.Y,
                frameSizeX, frameSizeY, pixelAspectRatio,
                out x, out y) != 0)
            {
                Console.WriteLine("WindowPointToNormalizedImagePoint failed.");
                return;
            }

            // Log entry move beginning only if it is within the proper image bounds.
            if (x < 0.0 || x > 1.0 || y < 0.0 || y > 1.0)
            {
                // Reached when either coordinate is outside 0 to 1, for example x = 1.2 when the
                // click lands in a bar to the right of the picture; the press is ignored.
                Console.WriteLine("Mouse down occured outside of image proper.");
                return;
            }

            // Reset auto pushing of undo state if needed.
            autoPushingUndoState = false;

            // Both points start at the press position. The move handler only reads and advances
            // the first one, while the second keeps the press point until mouse-up zeroes both.
            playerWindowMouseActionEntryManipulationNormalizedImagePointOld = new Point(x, y);
            playerWindowMouseDownActionEntryManipulationNormalizedImagePointOld = new Point(x, y);

            // This is where we trap for the picking of white balance.
            if (isPickingWB)
            {
                double r, g, b;
                UInt32 w = 3;
                bool colorCorrectionFlag = true;
                CFMediaPlayerRenderRequirements r1 = CFMediaPlayerRenderRequirements.UserDefined;
                // On failure this returns before isPickingWB is cleared, so picking mode stays on
                // and the next press samples again.
                if (mediaPlayer.GetNormalizedRGB(x, y, w, (int)r1, out r, out g, out b, colorCorrectionFlag) != 0)
                {
                    Console.WriteLine("GetNormalizedRGB failed");
                    return;
                }

                // These next lines prevent the trap from saturate on pure black because trap clip level is too low.
                if(r < 0.02) r = 0.02;
                // Green and blue get the same 0.02 floor as red, so a sample of (0.0, 0.5, 0.01)
                // is passed on as (0.02, 0.5, 0.02). No component reaches the conversion as zero.
                if(g < 0.02) g = 0.02;
                if(b < 0.02) b = 0.02;

                double targetWB_r, targetWB_g, targetWB_b;

                // A failed conversion also returns with picking mode still on.
                if (CFMediaPlayerManaged.GetWBFromNormalizedRGB( r, g, b,
                    out targetWB_r, out targetWB_g, out targetWB_b) != 0)
                {
                    Console.WriteLine("GetWBFromNormalizedRGB failed");
                    return;
                }

                // Set new white balance if trap result is sane.
                if (targetWB_r >= 0.4 && targetWB_g >= 0.4 && targetWB_b >= 0.4)
                {
                    // Only runs when all three derived gains are at least 0.4; otherwise the
                    // sample is discarded but picking mode still ends below. The 6500 and 0 are
                    // passed by ref, so they are the values going in and the results come back in
                    // the same variables.
                    double kelvin = 6500.0, tint = 0.0;
                    Conversions.GetColorTempFromWB(ref kelvin, ref tint, targetWB_r, targetWB_g, targetWB_b);

                    // Update metadata with new WB.
                    currentMetadata.kelvin[channel] = kelvin;
                    currentMetadata.tint[channel] = tint;
                    // 0 marks kelvin and tint as the active white balance source for this channel;
                    // the RGB slider handlers below set 1 instead.
                    currentMetadata.kelvinTintOrRGB[channel] = 0;

                    // The edit UI is refreshed from the new kelvin and tint before the metadata is
                    // pushed and the video redrawn, and the presets list is rebuilt last.
                    UpdateEditUI(true);
                    UpdateMetadata();
                    RefreshVideo();

                    UpdateMetadataPresetsList();
                }

                // Reset flag and video window cursor.
                isPickingWB = false;
                // Picking is one-shot: after any completed pick, applied or discarded, the cursor
                // returns to the arrow and the next press manipulates normally.
                VideoBackground.Cursor = System.Windows.Input.Cursors.Arrow;

                // Capturing here makes sure the matching mouse-up still reaches this element,
                // which clears state and releases capture. No manipulation flag is set, so moves
                // during this press only track the point.
                VideoBackground.CaptureMouse();
                return;
            }

            // Send the screen-space mouse point down to the playListUI and
            // ask for the top-most entry in the present asset.
            if (playListUIControl == null)
                return;

            int imageRenderType = 0;
            if (visualizer != null)
                imageRenderType = visualizer.RenderType();

            // Check to see if present asset in "Source Bin".
            CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged sourceVisualTitleStoryboardAssetEditing =
                playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged;
            // True only for a visual title asset that reports itself as a Source Bin asset; such
            // assets skip selection and frame geometry modes, but the manipulation below still
            // begins.
            bool presentAssetIsInSourceBin = sourceVisualTitleStoryboardAssetEditing != null &&
                sourceVisualTitleStoryboardAssetEditing.RepresentsSourceBinAsset();

            // Pick the source visual under the mouse; if none is hit, the frame itself is manipulated.
            if (!presentAssetIsInSourceBin)
            {
                // In the Program monitor the playlist UI first tries to select a source visual at
                // the normalized point; a nonzero return, meaning nothing was selected, falls
                // through to frame geometry. In other monitor states frame geometry is always
                // used. Geometry modes also require UILevel above 0.
                if (monitorState != MonitorState.Program ||
                    playListUIControl.ClickSelectAssetEditingPlayListSourceVisual(
                    x, y, imageRenderType) != 0)
                {
                    // Apply dynamic geometry adjustments to the frame.
                    if (appSettings.UILevel > 0)
                    {
                        // Ctrl and Shift are tested independently, so holding both turns on rotate
                        // and zoom together.
                        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                        {
                            isRotatingImage = true;
                        }
                        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                        {
                            isZoomingImage = true;
                        }
                        // With neither modifier held the drag pans the frame.
                        if (!isZoomingImage && !isRotatingImage)
                        {
                            isPointingImage = true;
                        }
                    }
                }
            }

            // Begin entry manipulation.
            playerWindowMouseActionEntryManipulationUnderway = true;
            playerWindowMouseActionEntryManipulationNormalizedImagePointOld = new Point(x, y);

            // Force immediate refresh.
            if (mediaPlayer != null)
                mediaPlayer.RefreshVideo();

            // Capture keeps move and up events coming to this element even when the pointer leaves
            // it mid-drag.
            VideoBackground.CaptureMouse();
        }

        /// <summary>
        /// Runs on any button release, whether or not a drag was started, and resets the drag state
        /// unconditionally.
        /// </summary>
        private void VideoBackground_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Reset all values used to move normalized image point below to done state.
            playerWindowMouseActionEntryManipulationUnderway = false;

            // Reset dynamic geometry controls.
            isPointingImage = false;
            isZoomingImage = false;
            isRotatingImage = false;
            // Zeroing the stored points means a later move before a new press computes its delta
            // from the image origin, but nothing is applied because the underway flag is now
            // false.
            playerWindowMouseActionEntryManipulationNormalizedImagePointOld = new Point(0.0, 0.0);
            playerWindowMouseDownActionEntryManipulationNormalizedImagePointOld = new Point(0.0, 0.0);

            VideoBackground.ReleaseMouseCapture();

            // An undo state is pushed only when the playlist reports changed properties and the
            // Source Bin monitor is not active. autoPushingUndoState stays off from a valid press
            // until this point and is re-enabled afterwards.
            if (playList != null &&
                playList.PropertiesHaveChanged() &&
                monitorState != MonitorState.SourceBin)
            {
                PushUndoState();
            }

            // Enable auto pushing of undo state if needed.
            autoPushingUndoState = true;
        }

        /// <summary>
        /// Applies the pointer movement since the previous event to whatever the press chose. The
        /// UI level check runs before the button check, so a changed level rebuilds the GUI on any
        /// hover, not only during a drag.
        /// </summary>
        private void VideoBackground_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // UILevelLast is updated after InitGUI, so the rebuild happens once per level change.
            if (appSettings.UILevel != appSettings.UILevelLast)
            {
                InitGUI();
                appSettings.UILevelLast = appSettings.UILevel;
            }

            // Make sure left mouse button was used to move entry associated with mouse-down.
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                return;

            if (visualizer == null)
                return;

            // Verify assumptions.
            if (playListAssetEditing == null)
                return;

            // Get the point the mouse is at in window coordinates.
            Point p = e.GetPosition(VideoBackground);

            // Convert to D1 pixel coordinates
            var m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            double dpiX = m.M11, dpiY = m.M22;
            p.X *= dpiX;
            p.Y *= dpiY;

            // Get the frame dimensions and pixel aspect ratio for the present asset
            // from the CFMP.
            UInt32 frameSizeX = 0, frameSizeY = 0;
            double pixelAspectRatio = 1.0;
            if ((playList != null) && (monitorState == MonitorState.Program))
            {
                playList.GetFrameDimensions(out frameSizeX, out frameSizeY);
                playList.GetPixelAspectRatio(out pixelAspectRatio);
            }
            else
            {
                playListAssetEditing.GetFrameDimensions(out frameSizeX, out frameSizeY);
                playListAssetEditing.GetPixelAspectRatio(out pixelAspectRatio);
            }

            // Move the entry under the mouse point.
            double x, y;
            // Unlike mouse-down, there is no 0 to 1 bounds check here, so a drag may carry x and y
            // past the image edges.
            if (visualizer.WindowPointToNormalizedImagePoint(p.X, p.Y,
                frameSizeX, frameSizeY, pixelAspectRatio,
                out x, out y) != 0)
            {
                Console.WriteLine("WindowPointToNormalizedImagePoint failed.");
                return;
            }

            // Returning here also skips updating the stored point, so the next delta is measured
            // from an older position.
            if (playListUIControl == null)
                return;

            // first get the difference between the old and current image point
            double dx = x - playerWindowMouseActionEntryManipulationNormalizedImagePointOld.X;
            // The delta is per event, not per drag: with a stored x of 0.40 and a current x of
            // 0.42, dx is 0.02, and then 0.42 becomes the new stored x.
            double dy = y - playerWindowMouseActionEntryManipulationNormalizedImagePointOld.Y;

            // Outside an active drag nothing is edited, but the stored point is still advanced at
            // the end.
            if (playerWindowMouseActionEntryManipulationUnderway)
            {
                if (playListAssetEditing != null)
                {
                    // This is the asset's own GetType, which returns an int type code compared
                    // against the enum values, not the .NET runtime type.
                    switch (playListAssetEditing.GetType())
                    {
                        // Text Asset
                        case (int)CFMediaPlayerPlayListAssetEditingType.Text:
                            {
                                // Text assets are not moved, though the video is still refreshed
                                // and the point advanced.
                                break;
                            }

                        // Visual Title asset
                        case (int)CFMediaPlayerPlayListAssetEditingType.StoryboardSourceVisualTitle:
                            {
                                // A failed cast returns before the point is advanced or the video
                                // refreshed.
                                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged playListAssetEditingStoryboardSourceVisualTitle = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged;
                                if (playListAssetEditingStoryboardSourceVisualTitle == null) return;

                                double originX = 0.0;
                                double originY = 0.0;
                                playListAssetEditingStoryboardSourceVisualTitle.GetOrigin(out originX, out originY);

                                // The origin is kept in denormalized units, so each axis delta is
                                // passed to Denormalize together with that axis's frame size
                                // before being added. Dragging therefore shifts the title by the
                                // same fraction of the frame that the pointer moved.
                                playListAssetEditingStoryboardSourceVisualTitle.SetOrigin(
                                    originX + CFMediaPlayerNormalizationManaged.Denormalize(dx,frameSizeX),
                                    originY + CFMediaPlayerNormalizationManaged.Denormalize(dy, frameSizeY));

                                break;
                            }

                        // Visual Title On Top Track asset
                        case (int)CFMediaPlayerPlayListAssetEditingType.StoryboardSourceVisualTitleOnStoryboardTrack:
                            {
                                // Same origin update as the visual title case, for the on-track
                                // variant of the asset.
                                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrackManaged playListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrack = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrackManaged;
                                if (playListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrack == null) return;

                                double originX = 0.0;
                                double originY = 0.0;
                                playListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrack.GetOrigin(out originX, out originY);
                                playListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrack.SetOrigin(
                                    originX + CFMediaPlayerNormalizationManaged.Denormalize(dx, frameSizeX),
                                    originY + CFMediaPlayerNormalizationManaged.Denormalize(dy, frameSizeY));

                                break;
                            }

                        default:
                            {
                                // Pan moves the offset sliders by a quarter of the normalized
                                // delta: dx = 0.04 adds 0.01 to FrameOffsetXSlider. Setting Value
                                // raises each slider's ValueChanged, where the edit takes effect.
                                if (isPointingImage)
                                {
                                    FrameOffsetXSlider.Value += dx * 0.25;
                                    FrameOffsetYSlider.Value += dy * 0.25;
                                }

                                if (isZoomingImage || isRotatingImage)
                                {
                                    // Both vectors are measured from the image centre (0.5, 0.5),
                                    // with y flipped so up is positive. The first vector goes to
                                    // the current point and the second to the current point
                                    // shifted again by this event's delta.
                                    double downpx = x - 0.5;
                                    double downpy = 0.5 - y;
                                    double movepx = x + dx - 0.5;
                                    double movepy = 0.5 - (y + dy);

                                    if (isZoomingImage)
                                    {
                                        // Zoom is the change in distance from the centre, doubled.
                                        // At x = 0.75, y = 0.5 and dx = 0.05, the distances are
                                        // 0.25 and 0.30, so the zoom slider gains 0.1. Moving
                                        // outward zooms in and moving inward zooms out.
                                        double sqrtdown = Math.Sqrt((downpx * downpx) + (downpy * downpy));
                                        double sqrtmove = Math.Sqrt((movepx * movepx) + (movepy * movepy));

                                        FrameOffsetZSlider.Value += ((sqrtmove * 2.0) - (sqrtdown * 2.0)); // * 2.0 to make zoom a little more sensitive
                                    }

                                    if (isRotatingImage)
                                    {
                                        double atan2down = 0.0;
                                        double atan2move = 0.0;

                                        // Dividing Atan2 by pi gives angles in half-turns, in the
                                        // range -1 to 1, with the seam on the negative x axis.
                                        atan2down = Math.Atan2(downpy, downpx) / 3.14159;
                                        atan2move = Math.Atan2(movepy, movepx) / 3.14159;

                                        // A jump larger than one half-turn means the pointer
                                        // crossed the seam, so negative angles are moved to the
                                        // range 1 to 2. From 0.95 to -0.95 the raw change would be
                                        // -1.9; after unwrapping it is 1.05 - 0.95 = +0.1.
                                        if (Math.Abs(atan2down - atan2move) > 1.0)
                                        {
                                            if (atan2move < 0.0)
                                                atan2move = (2.0 + atan2move);

                                            if (atan2down < 0.0)
                                                atan2down = (2.0 + atan2down);
                                        }

                                        // The rotate slider receives the angle change in
                                        // half-turns; counter-clockwise movement around the centre
                                        // is positive.
                                        FrameOffsetRSlider.Value += (atan2move - atan2down) * 1.0;
                                    }
                                }

                                break;
                            }
                    } // End of switch (playListAssetEditing.GetType())
                }

                // Force immediate refresh.
                if (mediaPlayer != null)
                    mediaPlayer.RefreshVideo();
            }

            // The current point becomes the base for the next event's delta, whether or not a drag
            // is underway.
            playerWindowMouseActionEntryManipulationNormalizedImagePointOld = new Point(x, y);
        }

        #endregion Player Window Entry Manipulation        

        #region Single 3D Stabilizer Control Callbacks

        #region DZoom Callbacks

        /// <summary>
        /// Every 3D stabilizer slider below uses the same pair of handlers: ValueChanged pushes
        /// metadata and redraws on each change during a drag, and MouseUp does it once more on
        /// release.
        /// </summary>
        private void DZoomSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Unlike the white balance handlers, this one does not check updateInhibit before
        /// updating.
        /// </summary>
        private void DZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Shift selects the large step. Writing Value raises ValueChanged, which performs the
        /// update, and WPF keeps the value within the slider's Minimum and Maximum, so repeated
        /// clicks stop at the end of the range.
        /// </summary>
        private void DZoomDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                DZoomSlider.Value -= ALIGN_INCREMENT_LARGE;
            }
            else
            {
                DZoomSlider.Value -= ALIGN_INCREMENT_SMALL;
            }
        }

        private void DZoomIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                DZoomSlider.Value += ALIGN_INCREMENT_LARGE;
            }
            else
            {
                DZoomSlider.Value += ALIGN_INCREMENT_SMALL;
            }
        }
        #endregion DZoom Callbacks

        #region Skew Callbacks

        /// <summary>
        /// Skew controls follow the same slider and button pattern as DZoom.
        /// </summary>
        private void SkewSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void SkewSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void SkewDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                SkewSlider.Value -= ALIGN_INCREMENT_LARGE;
            }
            else
            {
                SkewSlider.Value -= ALIGN_INCREMENT_SMALL;
            }
        }

        private void SkewIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                SkewSlider.Value += ALIGN_INCREMENT_LARGE;
            }
            else
            {
                SkewSlider.Value += ALIGN_INCREMENT_SMALL;
            }
        }
        #endregion Skew Callbacks

        #region Keystone Callbacks

        /// <summary>
        /// Keystone controls follow the same slider and button pattern as DZoom.
        /// </summary>
        private void KeystoneSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void KeystoneSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void KeystoneDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                KeystoneSlider.Value -= ALIGN_INCREMENT_LARGE;
            }
            else
            {
                KeystoneSlider.Value -= ALIGN_INCREMENT_SMALL;
            }
        }

        private void KeystoneIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                KeystoneSlider.Value += ALIGN_INCREMENT_LARGE;
            }
            else
            {
                KeystoneSlider.Value += ALIGN_INCREMENT_SMALL;
            }
        }
        #endregion Keystone Callbacks

        #region Depth Tilt Callbacks

        /// <summary>
        /// Depth tilt controls follow the same slider and button pattern as DZoom.
        /// </summary>
        private void DepthTiltSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void DepthTiltSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void DepthTiltDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                DepthTiltSlider.Value -= ALIGN_INCREMENT_LARGE;
            }
            else
            {
                DepthTiltSlider.Value -= ALIGN_INCREMENT_SMALL;
            }
        }

        private void DepthTiltIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                DepthTiltSlider.Value += ALIGN_INCREMENT_LARGE;
            }
            else
            {
                DepthTiltSlider.Value += ALIGN_INCREMENT_SMALL;
            }
        }
        #endregion Depth Tilt Callbacks

        #region Mask L Callbacks

        /// <summary>
        /// Left mask controls follow the same slider and button pattern as DZoom.
        /// </summary>
        private void MaskLSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void MaskLSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void MaskLDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                MaskLSlider.Value -= ALIGN_INCREMENT_LARGE;
            }
            else
            {
                MaskLSlider.Value -= ALIGN_INCREMENT_SMALL;
            }
        }

        private void MaskLIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                MaskLSlider.Value += ALIGN_INCREMENT_LARGE;
            }
            else
            {
                MaskLSlider.Value += ALIGN_INCREMENT_SMALL;
            }
        }
        #endregion Mask L Callbacks

        #region Mask R Callbacks

        /// <summary>
        /// Right mask controls follow the same slider and button pattern as DZoom.
        /// </summary>
        private void MaskRSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void MaskRSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void MaskRDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                MaskRSlider.Value -= ALIGN_INCREMENT_LARGE;
            }
            else
            {
                MaskRSlider.Value -= ALIGN_INCREMENT_SMALL;
            }
        }

        private void MaskRIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                MaskRSlider.Value += ALIGN_INCREMENT_LARGE;
            }
            else
            {
                MaskRSlider.Value += ALIGN_INCREMENT_SMALL;
            }
        }
        #endregion Mask R Callbacks


        #region Reset Callbacks

        // Method to be called from both 3D Stabilizer DZoom label callback, and the "Default"
        //   button callback (Default3D_Click).
        private void DZoomReset()
        {
            // With no metadata the slider is left as it is. The double-click handler still calls
            // UpdateMetadata(true) and RefreshVideo afterwards.
            if (currentMetadata == null) return;

            updateInhibit++;
            // Secondary channels reset to channel 0's current dzoom rather than to a fixed
            // default, so they match the primary; only channel 0 returns to 1.0.
            if (channel > 0)
            {
                DZoomSlider.Value = currentMetadata.dzoom[0]; // new reset for secondary channels !!!
            }
            else
            {
                DZoomSlider.Value = 1.0; // reset to default
            }
            updateInhibit--;
        }

        /// <summary>
        /// The reset writes the slider with updateInhibit raised, so the metadata push is done
        /// explicitly here with UpdateMetadata(true) and then a redraw.
        /// </summary>
        private void DZoomLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DZoomReset();
            UpdateMetadata(true);
            RefreshVideo(); // RefreshPreview() will not work in this instance since RenderOnce being called instead immediately afterwards
        }

        /// <summary>
        /// Same scheme as DZoomReset, with 0.0 as channel 0's default and channel 0's skew as the
        /// value for other channels.
        /// </summary>
        private void SkewReset()
        {
            if (currentMetadata == null) return;

            updateInhibit++;
            if (channel > 0)
            {
                SkewSlider.Value = currentMetadata.skew[0]; // new reset for secondary channels !!!
            }
            else
            {
                SkewSlider.Value = 0.0; // reset to default
            }
            updateInhibit--;
        }

        private void SkewLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SkewReset();
            UpdateMetadata(true);
            RefreshVideo(); // RefreshPreview() will not work in this instance since RenderOnce being called instead immediately afterwards
        }

        /// <summary>
        /// Same scheme as DZoomReset, using keystone values and 0.0 as the default.
        /// </summary>
        private void KeystoneReset()
        {
            if (currentMetadata == null) return;

            updateInhibit++;
            if (channel > 0)
            {
                KeystoneSlider.Value = currentMetadata.keystone[0]; // new reset for secondary channels !!!
            }
            else
            {
                KeystoneSlider.Value = 0.0; // reset to default
            }
            updateInhibit--;
        }

        private void KeystoneLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            KeystoneReset();
            UpdateMetadata(true);
            RefreshVideo(); // RefreshPreview() will not work in this instance since RenderOnce being called instead immediately afterwards
        }

        /// <summary>
        /// Same scheme as DZoomReset, using depth tilt values and 0.0 as the default.
        /// </summary>
        private void DepthTiltReset()
        {
            if (currentMetadata == null) return;

            updateInhibit++;
            if (channel > 0)
            {
                DepthTiltSlider.Value = currentMetadata.depthtilt[0]; // new reset for secondary channels !!!
            }
            else
            {
                DepthTiltSlider.Value = 0.0; // reset to default
            }
            updateInhibit--;
        }

        private void DepthTiltLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DepthTiltReset();
            UpdateMetadata(true);
            RefreshVideo(); // RefreshPreview() will not work in this instance since RenderOnce being called instead immediately afterwards
        }

        /// <summary>
        /// Mask resets have no metadata check and no per-channel branch; every channel goes to 0.0.
        /// </summary>
        private void MaskLReset()
        {
            updateInhibit++;
            MaskLSlider.Value = 0.0;
            updateInhibit--;
        }

        private void MaskLLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MaskLReset();
            UpdateMetadata(true);
            RefreshVideo(); // RefreshPreview() will not work in this instance since RenderOnce being called instead immediately afterwards
        }

        private void MaskRReset()
        {
            updateInhibit++;
            MaskRSlider.Value = 0.0;
            updateInhibit--;
        }

        private void MaskRLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MaskRReset();
            UpdateMetadata(true);
            RefreshVideo(); // RefreshPreview() will not work in this instance since RenderOnce being called instead immediately afterwards
        }

        /// <summary>
        /// Resets the look to none, both in the combo box and directly in the metadata.
        /// </summary>
        private void LKReset()
        {
            if (currentMetadata == null) return;

            updateInhibit++;
            // Selecting index 0 under updateInhibit keeps the combo box's own handling from
            // reacting; the metadata fields are then written by hand.
            LookComboBox.SelectedIndex = 0; // "None" is always index 0   
            updateInhibit--;

            // The name and CRC are set directly, since the inhibited selection change does not
            // update them.
            currentMetadata.lookName = "None";
            currentMetadata.lookCRC = 0;            
        }
        #endregion Reset Callbacks

        #endregion Single 3D Stabilizer Control Callbacks

        #region Red WB
        /// <summary>
        /// Both branches read index 0, so every channel resets red to channel 0's default. No
        /// updateInhibit is raised, so if the value changes, RedWBSlider_ValueChanged runs and
        /// marks the channel as using RGB.
        /// </summary>
        private void RedWBReset()
        {
            if (currentMetadata == null) return;

            if (channel == 0)
            {
                RedWBSlider.Value = currentMetadata.wbRdefault[channel];
            }
            else
            {
                RedWBSlider.Value = currentMetadata.wbRdefault[0]; // new reset for secondary channels !!!
            }
        }

        private void RedWBLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RedWBReset();
        }
        #endregion
        #region Green WB
        /// <summary>
        /// Unlike red and blue, green resets to the default stored for the current channel, not
        /// channel 0's.
        /// </summary>
        private void GrnWBReset()
        {
            if (currentMetadata == null) return;

            GrnWBSlider.Value = currentMetadata.wbGdefault[channel];
        }

        private void GrnWBLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GrnWBReset();
        }

        #endregion
        #region Blue WB
        /// <summary>
        /// Same behaviour as RedWBReset, applied to blue.
        /// </summary>
        private void BluWBReset()
        {
            if (currentMetadata == null) return;

        if (channel == 0)
        {
            BluWBSlider.Value = currentMetadata.wbBdefault[channel];
        }
        else
        {
            BluWBSlider.Value = currentMetadata.wbBdefault[0]; // new reset for secondary channels !!!
        }
        }

        private void BluWBLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BluWBReset();
        }

        /// <summary>
        /// On release the red handler pushes metadata and redraws but, unlike green and blue, does
        /// not refresh the edit UI.
        /// </summary>
        private void RedWBSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();  // took away param to obey UpdateMetadata() delayed refresh policy, which is used for drag slider standard dynamics in UI
        }
        
        /// <summary>
        /// Any user-driven change switches the channel's white balance source to RGB (1). Writes
        /// made with updateInhibit raised skip this, so programmatic slider updates do not flip the
        /// mode.
        /// </summary>
        private void RedWBSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (currentMetadata == null) return;

            // UpdateEditUI runs after the mode change so the rest of the panel reflects RGB mode.
            if (updateInhibit == 0)
            {
                currentMetadata.kelvinTintOrRGB[channel] = 1; // 1 because using RGB sliders
                UpdateMetadata();
                UpdateEditUI(true);
                RefreshVideo();
            }
        }

        private void RedWBDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            // The non-short-circuit | evaluates both key checks, but the result is the same as
            // with ||. The COLOR steps are used here instead of the ALIGN steps.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) | System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                RedWBSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                RedWBSlider.Value -= COLOR_INCREMENT_SMALL;
            }
        }

        private void RedWBIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) | System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                RedWBSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                RedWBSlider.Value += COLOR_INCREMENT_SMALL;
            }
        }

        #endregion

        #region Green WB
        /// <summary>
        /// On release, green pushes metadata, refreshes the edit UI and redraws.
        /// </summary>
        private void GrnWBSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            UpdateEditUI(true);
            RefreshVideo();  // took away param to obey UpdateMetadata() delayed refresh policy, which is used for drag slider standard dynamics in UI
        }

        /// <summary>
        /// Same RGB-mode switch as the red handler, for the green gain.
        /// </summary>
        private void GrnWBSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (currentMetadata == null) return;

            if (updateInhibit == 0)
            {
                currentMetadata.kelvinTintOrRGB[channel] = 1; // 1 because using RGB sliders
                UpdateMetadata();
                UpdateEditUI(true);
                RefreshVideo();
            }
        }

        private void GrnWBDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) | System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                GrnWBSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                GrnWBSlider.Value -= COLOR_INCREMENT_SMALL;
            }
        }

        private void GrnWBIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) | System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                GrnWBSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                GrnWBSlider.Value += COLOR_INCREMENT_SMALL;
            }
        }
    #endregion

        #region Blue WB
        private void BluWBSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            UpdateEditUI(true);
            RefreshVideo();  // took away param to obey UpdateMetadata() delayed refresh policy, which is used for drag slider standard dynamics in UI
        }

        private void BluWBSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (currentMetadata == null) return;

            if (updateInhibit == 0)
            {
                currentMetadata.kelvinTintOrRGB[channel] = 1; // 1 because using RGB sliders
                UpdateMetadata();
                UpdateEditUI(true);
                RefreshVideo();
            }
        }

        private void BluWBDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) | System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                BluWBSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                BluWBSlider.Value -= COLOR_INCREMENT_SMALL;
            }
        }

        private void BluWBIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) | System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                BluWBSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                BluWBSlider.Value += COLOR_INCREMENT_SMALL;
            }
        }
        #endregion

        #region Common Reset to Default
        /// <summary>
        /// Each reset only sets its slider or state; one UpdateMetadata and one RefreshVideo at the
        /// end then apply the whole batch.
        /// </summary>
        private void Default3D_Click(object sender, RoutedEventArgs e)
        {
            MaskingReset();

            DZoomReset();
            SkewReset();
            KeystoneReset();
            DepthTiltReset();
            MaskLReset();
            MaskRReset();
            VerticalReset();
            HorizontalReset();
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Kelvin and tint are reset first and the RGB gains last.
        /// </summary>
        private void DefaultWB_Click(object sender, RoutedEventArgs e)
        {
            KelvinReset();
            TintReset();
            // The RGB resets do not raise updateInhibit, so any slider they actually move runs its
            // ValueChanged handler, which sets the channel's mode to RGB.
            RedWBReset();
            GrnWBReset();
            BluWBReset();
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Resets exposure, contrast, saturation, sharpen and the gain, gamma and lift groups, then
        /// pushes and redraws once.
        /// </summary>
        private void DefaultPR_Click(object sender, RoutedEventArgs e)
        {
            ExposureReset();
            ContrastReset();
            SaturationReset();
            SharpenReset();
            GainReset();
            GainRReset();
            GainGReset();
            GainBReset();
            GammaReset();
            GammaRReset();
            GammaGReset();
            GammaBReset();
            LiftReset();
            LiftRReset();
            LiftGReset();
            LiftBReset();
            UpdateMetadata();
            RefreshVideo();
        }
        #endregion

        #region Pri Gains
        /// <summary>
        /// Writes 1.0 into the three entries of row 0 of primaries whatever the current channel,
        /// then brings the sliders back to match.
        /// </summary>
        private void GainReset()
        {
            if (currentMetadata == null) return;

            updateInhibit++;
            currentMetadata.primaries[0, 0] = 1.0; // default
            currentMetadata.primaries[0, 1] = 1.0; // default
            currentMetadata.primaries[0, 2] = 1.0; // default
            // For secondary channels the three sliders are loaded from those entries and the
            // master is set to their mean, which is 1.0.
            if (channel > 0)
            {
                GainRSlider.Value = currentMetadata.primaries[0, 0];
                GainGSlider.Value = currentMetadata.primaries[0, 1];
                GainBSlider.Value = currentMetadata.primaries[0, 2];
                GainSlider.Value = (currentMetadata.primaries[0, 0] + currentMetadata.primaries[0, 1] + currentMetadata.primaries[0, 2]) / 3.0;
            }
            else
            {
                // Setting the master to the value it already has raises no ValueChanged, so the
                // channel sliders would stay untouched. When the master is already 1.0, they are
                // therefore set directly.
                if (GainSlider.Value == 1.0)
                {
                    GainRSlider.Value = 1.0;
                    GainGSlider.Value = 1.0;
                    GainBSlider.Value = 1.0;
                }
                // When the master is not 1.0, this assignment raises GainSlider_ValueChanged,
                // which ignores updateInhibit and shifts R, G and B together. The spread between
                // them is kept: channels of 1.2, 1.1 and 1.0 under a master of 1.1 become 1.1, 1.0
                // and 0.9.
                GainSlider.Value = 1.0;
            }
            updateInhibit--;
        }

        private void GainLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GainReset();
            UpdateMetadata(true);
            RefreshVideo(); // RefreshPreview() will not work in this instance since RenderOnce being called instead immediately afterwards
        }

        private void GainSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo(); // RefreshPreview() will not work in this instance since RenderOnce being called instead immediately afterwards
        }

        /// <summary>
        /// Keeps the mean of the R, G and B gain sliders equal to the master. Moving the master
        /// from 1.0 to 1.2 over channels at 1.0 gives a delta of 0.2, so each channel moves to 1.2.
        /// </summary>
        private void GainSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (currentMetadata == null) return;

            // The counter is raised while the channel sliders are moved, so their ValueChanged
            // handlers, if they check it, do not feed back into the master.
            updateInhibit++;

            try
            {
                //  If the the single channel is being updated, delta should be zero.
                if ((GainSlider.Value - ((GainRSlider.Value + GainGSlider.Value + GainBSlider.Value) / 3.0)) != 0)
                {
                    // Otherwise, traverse through each channel and update.
                    double delta = GainSlider.Value - ((GainRSlider.Value + GainGSlider.Value + GainBSlider.Value) / 3.0);
                    // A slider clamped at its Minimum or Maximum takes less than the full delta,
                    // so the resulting mean can fall short of the master.
                    GainRSlider.Value += delta;
                    GainGSlider.Value += delta;
                    GainBSlider.Value += delta;
                }
            }
            catch
            {
                // do nothing on catch.
            }

            // Any exception from the channel updates is swallowed, so the counter is still
            // lowered.
            updateInhibit--;
            // Metadata is pushed and the video redrawn on every master change, including ones
            // raised by GainReset.
            UpdateMetadata();
            RefreshVideo();  // RedSlider, Green, Blue is updating this slider in this current implementation. RefreshPreview() will not work in this instance since RenderOnce being called instead immediately afterwards
        }
        #endregion
    }
}
