/*
 * Handles the main window's clip-metadata copy and paste, the framing offset controls, opening the
 * export dialog, stereo eye-swap toggles, help and manual launching, and list-box key shortcuts.
 * Copy fills the shared metadataCopyBuffer from the current clip and clears copyBufferEmpty. Paste
 * and CustomPaste later write that buffer onto every selected edit item, field group by field
 * group, under a bit mask, so a successful Copy in edit state must come first. Export stops
 * playback and shrinks the player's render pipeline before showing the modal ExportWindow, then
 * sets the render-ahead depth again from the active playlist's frame size and rate. Most slider,
 * checkbox and button handlers end with UpdateMetadata and RefreshVideo so the change reaches the
 * displayed image.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Diagnostics;
using FirmwareUpdaterLib;
using System.IO;
using System.IO.Compression;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Automation;
using Microsoft.Win32;
using VelsaDex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;




namespace GarmeNia
{
    public partial class MainWindow : Window
    {
        #region Copy and Paste Support

        /// <summary>
        /// Handles the copy command and copys the selected metadata. If in the storyboard in program monitor then copy will
        ///       copy the whole storyboard.
        /// </summary>
        private void Copy()
        {
            // Copy only acts in the edit workflow state. In any other state the command does
            // nothing and the buffer keeps whatever an earlier copy put in it.
            if (currentState == WorkflowState.S_EDIT)
            {
                // With the storyboard active, the whole storyboard is copied through the playlist
                // control, and the clip buffer and copyBufferEmpty are not touched.
                if (ActiveClipType.T_STORYBOARD == activeClipType)
                {
                    // Copy the entire storyboard
                    PlayListUIControlWindowCopy();
                    return;
                }

                // A source-clip copy needs a current clip's metadata and a media player. Either
                // missing one returns before copyBufferEmpty is cleared, so a failed copy never
                // enables paste.
                if (ActiveClipType.T_SOURCE_CLIP == activeClipType)
                {
                    if (currentMetadata == null)
                        return;

                    if (mediaPlayer == null)
                        return;

                    // Convert primary, secondary and tertiary metadata to delta values
                    currentMetadata.ChannelsToDelta(3);

                    // Copy only specified metadata properties to a local copy buffer
                    for (int i = 0; i < 3; i++)
                    {
                        // Global image transformation Parameters:
                        metadataCopyBuffer.vertical[i] = currentMetadata.vertical[i];
                        // Each per-channel array is indexed 0 to 2, one slot per channel. The
                        // buffer gets the values as they stand after ChannelsToDelta(3). Paste
                        // calls ChannelsToDelta(3) on every target before writing, so source and
                        // target are in the same form.
                        metadataCopyBuffer.horizontal[i] = currentMetadata.horizontal[i];
                        metadataCopyBuffer.skew[i] = currentMetadata.skew[i];
                        metadataCopyBuffer.dzoom[i] = currentMetadata.dzoom[i];
                        metadataCopyBuffer.keystone[i] = currentMetadata.keystone[i];
                        metadataCopyBuffer.depthtilt[i] = currentMetadata.depthtilt[i];

                        // Global color management Parameters:
                        metadataCopyBuffer.kelvin[i] = currentMetadata.kelvin[i];
                        metadataCopyBuffer.tint[i] = currentMetadata.tint[i];
                        metadataCopyBuffer.wbR[i] = currentMetadata.wbR[i];
                        metadataCopyBuffer.wbG[i] = currentMetadata.wbG[i];
                        metadataCopyBuffer.wbB[i] = currentMetadata.wbB[i];
                        metadataCopyBuffer.kelvinTintOrRGB[i] = currentMetadata.kelvinTintOrRGB[i];

                        metadataCopyBuffer.exposure[i] = currentMetadata.exposure[i];
                        metadataCopyBuffer.contrast[i] = currentMetadata.contrast[i];
                        metadataCopyBuffer.saturation[i] = currentMetadata.saturation[i];
                        metadataCopyBuffer.sharpen[i] = currentMetadata.sharpen[i];

                        // Global image grading Parameters:
                        for (int j = 0; j < 9; j++)
                        {
                            // primaries is a three-by-nine table with one row per channel. Paste
                            // reads each row as three groups of three columns: 0–2 gain, 3–5 gamma
                            // and 6–8 lift. Copy takes all nine columns.
                            metadataCopyBuffer.primaries[i, j] = currentMetadata.primaries[i, j];
                        }
                    }

                    // From here on the fields are single values for the whole clip, not
                    // per-channel arrays. Paste copies them regardless of which channel flags are
                    // set.
                    metadataCopyBuffer.maskl = currentMetadata.maskl;
                    metadataCopyBuffer.maskr = currentMetadata.maskr;
                    metadataCopyBuffer.satClipPoint = currentMetadata.satClipPoint;

                    // Global frame offset and reprojection Parameters:
                    metadataCopyBuffer.offsetZ = currentMetadata.offsetZ;
                    metadataCopyBuffer.offsetX = currentMetadata.offsetX;
                    metadataCopyBuffer.offsetY = currentMetadata.offsetY;
                    metadataCopyBuffer.offsetR = currentMetadata.offsetR;
                    metadataCopyBuffer.offsetH = currentMetadata.offsetH;
                    metadataCopyBuffer.offsetD = currentMetadata.offsetD;
                    metadataCopyBuffer.offsetDC = currentMetadata.offsetDC;
                    metadataCopyBuffer.offsetDW = currentMetadata.offsetDW;

                    // Global vignette Parameters:
                    metadataCopyBuffer.vignetteR = currentMetadata.vignetteR;
                    metadataCopyBuffer.vignetteW = currentMetadata.vignetteW;
                    metadataCopyBuffer.vignetteL = currentMetadata.vignetteL;

                    // Global framing Parameters:
                    metadataCopyBuffer.offsetF = currentMetadata.offsetF;

                    // Global flip Parameters:
                    metadataCopyBuffer.flipMask = currentMetadata.flipMask;

                    // Global 3D Parameters:
                    metadataCopyBuffer.swapLR = currentMetadata.swapLR;

                    // The natural-framing flag and the image framing sample values travel
                    // together. Paste restores them as one group under the LBMASK flag.
                    metadataCopyBuffer.naturalFraming = currentMetadata.naturalFraming;

                    metadataCopyBuffer.imageFramingSampleX = currentMetadata.imageFramingSampleX;
                    metadataCopyBuffer.imageFramingSampleY = currentMetadata.imageFramingSampleY;
                    metadataCopyBuffer.imageFramingSample = currentMetadata.imageFramingSample;

                    // Global enables and settings:
                    metadataCopyBuffer.Enable3D = currentMetadata.Enable3D;
                    metadataCopyBuffer.EnableWB = currentMetadata.EnableWB;
                    metadataCopyBuffer.EnableIM = currentMetadata.EnableIM;
                    metadataCopyBuffer.EnableFR = currentMetadata.EnableFR;
                    metadataCopyBuffer.EnableLK = currentMetadata.EnableLK;

                    // Paste sets preformat3D together with Enable3D and swapLR under ORIENT.
                    // demosaic goes under WORKSPACE, and only onto RAW targets.
                    metadataCopyBuffer.preformat3D = currentMetadata.preformat3D;
                    metadataCopyBuffer.demosaic = currentMetadata.demosaic;

                    // Look And Curves, all channel ganged    
                    metadataCopyBuffer.lookName = currentMetadata.lookName;
                    // The look is stored as a name plus a CRC. Paste copies both together with
                    // EnableLK under the LOOK flag.
                    metadataCopyBuffer.lookCRC = currentMetadata.lookCRC;

                    metadataCopyBuffer.inputCurveNegative = currentMetadata.inputCurveNegative;
                    metadataCopyBuffer.inputCurve = currentMetadata.inputCurve;
                    metadataCopyBuffer.outputCurve = currentMetadata.outputCurve;

                    // The curve power values and their enable flags are copied here. Paste
                    // restores them alongside the input and output curves under WORKSPACE.
                    metadataCopyBuffer.inputCurvePower = currentMetadata.inputCurvePower;
                    metadataCopyBuffer.outputCurvePower = currentMetadata.outputCurvePower;

                    metadataCopyBuffer.inputCurvePowerEnabled = currentMetadata.inputCurvePowerEnabled;
                    metadataCopyBuffer.outputCurvePowerEnabled = currentMetadata.outputCurvePowerEnabled;

                    metadataCopyBuffer.colorMatrixSel = currentMetadata.colorMatrixSel;

                    metadataCopyBuffer.lensStyleSel = currentMetadata.lensStyleSel;

                    // Array.Copy writes element by element into the buffer's own arrays, so later
                    // edits to the clip do not change the buffer. This needs the buffer's arrays
                    // to be at least as long as the clip's, or Array.Copy throws.
                    Array.Copy(currentMetadata.lensCustomSRC, metadataCopyBuffer.lensCustomSRC, currentMetadata.lensCustomSRC.Length);
                    Array.Copy(currentMetadata.lensCustomDST, metadataCopyBuffer.lensCustomDST, currentMetadata.lensCustomDST.Length);

                    // fileUFRMbase is the only buffered field that Paste writes onto every target
                    // unconditionally, whatever flags are passed.
                    metadataCopyBuffer.fileUFRMbase = currentMetadata.fileUFRMbase;

                    // Custom matrices:
                    Array.Copy(currentMetadata.customMatrix, metadataCopyBuffer.customMatrix, currentMetadata.customMatrix.Length);
                    // The custom and colour matrices are copied as values, like the lens tables.
                    // Paste restores them with colorMatrixSel under WORKSPACE.
                    Array.Copy(currentMetadata.colorMatrix, metadataCopyBuffer.colorMatrix, currentMetadata.colorMatrix.Length);

                    // Return primary, secondary and tertiary metadata to absolute values
                    if (channel > 0)
                        currentMetadata.ChannelsToAbsolute(channel);

                    // This is cleared last, after every field has been written. Paste and
                    // CustomPaste check it before reading the buffer.
                    copyBufferEmpty = false;
                }
            }
        }

        /// <summary>
        /// Handles paste command, paste the metadata into the selected clips, keeping any clip specific metadata the same
        /// </summary>
        private void Paste(uint flags)
        {
            // Paste has the same gating as Copy. It only runs in edit state, and the storyboard
            // case goes to the playlist control's own paste.
            if (currentState == WorkflowState.S_EDIT)
            {
                if (ActiveClipType.T_STORYBOARD == activeClipType)
                {
                    // This is a storyboard paste the whole storyboard
                    PlayListUIControlWindowPaste();
                    return;
                }

                // The flags decide which field groups are written. Paste with all bits set
                // restores everything, while CustomPaste passes only the bits the user chose.
                if (ActiveClipType.T_SOURCE_CLIP == activeClipType)
                {

                    // If nothing has been copied yet, the paste does nothing, so targets are never
                    // filled with an unpopulated buffer.
                    if (copyBufferEmpty == false)
                    {

                        // The paste needs a selection, a current edit item and a player. Any one
                        // missing ends it before any clip is changed.
                        if (EditListBox.SelectedItem == null)
                            return;

                        if (currentEditItem == null)
                            return;

                        if (mediaPlayer == null)
                            return;

                        // Every selected edit item gets the same buffer contents, not just the
                        // current item.
                        foreach (EditItem item in EditListBox.SelectedItems)
                        {
                            // The target is converted to delta form first, matching the form the
                            // buffer was captured in, before any per-channel value is overwritten.
                            item.metadata.ChannelsToDelta(3);
                            item.metadata.fileUFRMbase = metadataCopyBuffer.fileUFRMbase;

                            // WORKSPACE covers the saturation clip point, the input and output
                            // curves with their powers, demosaic and the colour matrices.
                            if ((flags & CustomCopy.CopyPasteMask.WORKSPACE) != 0)
                            {
                                item.metadata.satClipPoint = metadataCopyBuffer.satClipPoint;
                                item.metadata.inputCurveNegative = metadataCopyBuffer.inputCurveNegative;
                                item.metadata.inputCurve = metadataCopyBuffer.inputCurve;
                                item.metadata.outputCurve = metadataCopyBuffer.outputCurve;
                                item.metadata.inputCurvePower = metadataCopyBuffer.inputCurvePower;
                                item.metadata.outputCurvePower = metadataCopyBuffer.outputCurvePower;
                                item.metadata.inputCurvePowerEnabled = metadataCopyBuffer.inputCurvePowerEnabled;
                                item.metadata.outputCurvePowerEnabled = metadataCopyBuffer.outputCurvePowerEnabled;

                                // Demosaic is pasted only onto RAW clips. Every
                                // other clip keeps its own demosaic setting.
                                if (item.metadata.sourceType == GlobalMeta.GlobalMetaPropertiesSourceType.GM_RAW)
                                    item.metadata.demosaic = metadataCopyBuffer.demosaic;

                                // colorMatrixSel and both matrix arrays are written together, so
                                // the selection and its matrix data stay consistent on the target.
                                item.metadata.colorMatrixSel = metadataCopyBuffer.colorMatrixSel;
                                Array.Copy(metadataCopyBuffer.customMatrix, item.metadata.customMatrix, metadataCopyBuffer.customMatrix.Length);
                                Array.Copy(metadataCopyBuffer.colorMatrix, item.metadata.colorMatrix, metadataCopyBuffer.colorMatrix.Length);
                            }

                            // ORIENT restores the 3D enable, the left/right swap and the 3D
                            // preformat as one group.
                            if ((flags & CustomCopy.CopyPasteMask.ORIENT) != 0)
                            {
                                item.metadata.Enable3D = metadataCopyBuffer.Enable3D;
                                item.metadata.swapLR = metadataCopyBuffer.swapLR;
                                item.metadata.preformat3D = metadataCopyBuffer.preformat3D;
                            }

                            // Each of the three channels is written only if its own flag is set:
                            // MASTER for channel 0, LEFT for channel 1 and RGHT for channel 2. For
                            // example, flags MASTER|EXPOSURE write exposure[0] only and leave
                            // exposure[1] and exposure[2] as they were.
                            for (int i = 0; i < 3; i++)
                            {
                                // && binds tighter than ||, so each channel flag is paired only
                                // with its own index.
                                if ((((flags & CustomCopy.CopyPasteMask.MASTER) != 0) && (i == 0) ||
                                     ((flags & CustomCopy.CopyPasteMask.LEFT) != 0) && (i == 1) ||
                                     ((flags & CustomCopy.CopyPasteMask.RGHT) != 0) && (i == 2)))
                                {
                                    // Inside a selected channel, each adjustment flag copies just
                                    // that channel's slot of the matching array.
                                    if ((flags & CustomCopy.CopyPasteMask.VERT) != 0)
                                    {
                                        item.metadata.vertical[i] = metadataCopyBuffer.vertical[i];
                                    }

                                    if ((flags & CustomCopy.CopyPasteMask.HORI) != 0)
                                    {
                                        item.metadata.horizontal[i] = metadataCopyBuffer.horizontal[i];
                                    }

                                    if ((flags & CustomCopy.CopyPasteMask.SKEW) != 0)
                                    {
                                        item.metadata.skew[i] = metadataCopyBuffer.skew[i];
                                    }

                                    if ((flags & CustomCopy.CopyPasteMask.ZOOM) != 0)
                                    {
                                        item.metadata.dzoom[i] = metadataCopyBuffer.dzoom[i];
                                    }

                                    // KEYT writes both keystone and depth tilt, so those two
                                    // always paste together.
                                    if ((flags & CustomCopy.CopyPasteMask.KEYT) != 0)
                                    {
                                        item.metadata.keystone[i] = metadataCopyBuffer.keystone[i];
                                        item.metadata.depthtilt[i] = metadataCopyBuffer.depthtilt[i];
                                    }

                                    // EXPOSURE, CONTRAST, SATURATION and SHARPEN each copy a
                                    // single per-channel value.
                                    if ((flags & CustomCopy.CopyPasteMask.EXPOSURE) != 0)
                                    {
                                        item.metadata.exposure[i] = metadataCopyBuffer.exposure[i];
                                    }

                                    if ((flags & CustomCopy.CopyPasteMask.CONTRAST) != 0)
                                    {
                                        item.metadata.contrast[i] = metadataCopyBuffer.contrast[i];
                                    }

                                    if ((flags & CustomCopy.CopyPasteMask.SATURATION) != 0)
                                    {
                                        item.metadata.saturation[i] = metadataCopyBuffer.saturation[i];
                                    }

                                    if ((flags & CustomCopy.CopyPasteMask.SHARPEN) != 0)
                                    {
                                        item.metadata.sharpen[i] = metadataCopyBuffer.sharpen[i];
                                    }

                                    // The gain, gamma and lift blocks each copy one three-column
                                    // slice of the channel's primaries row.
                                    if ((flags & CustomCopy.CopyPasteMask.GAIN) != 0)
                                    {
                                        // With GAIN_INDEX 0 the loop runs j = 0..2. Gamma (index
                                        // 1) gives 3..5 and lift (index 2) gives 6..8, so the
                                        // three flags together cover all nine columns.
                                        const int GAIN_INDEX = 0;

                                        for (int j = (GAIN_INDEX * 3); j < (GAIN_INDEX + 1) * 3; j++)
                                        {
                                            item.metadata.primaries[i, j] = metadataCopyBuffer.primaries[i, j];
                                        }
                                    }

                                    if ((flags & CustomCopy.CopyPasteMask.GAMMA) != 0)
                                    {
                                        const int GAMMA_INDEX = 1;

                                        for (int j = (GAMMA_INDEX * 3); j < (GAMMA_INDEX + 1) * 3; j++)
                                        {
                                            item.metadata.primaries[i, j] = metadataCopyBuffer.primaries[i, j];
                                        }
                                    }

                                    if ((flags & CustomCopy.CopyPasteMask.LIFT) != 0)
                                    {
                                        const int LIFT_INDEX = 2;

                                        for (int j = (LIFT_INDEX * 3); j < (LIFT_INDEX + 1) * 3; j++)
                                        {
                                            item.metadata.primaries[i, j] = metadataCopyBuffer.primaries[i, j];
                                        }
                                    }

                                    // WHITEBAL writes the kelvin, tint, RGB gains and the
                                    // kelvin-or-RGB selector for this channel. Its enable flag is
                                    // handled after the loop.
                                    if ((flags & CustomCopy.CopyPasteMask.WHITEBAL) != 0)
                                    {
                                        item.metadata.kelvin[i] = metadataCopyBuffer.kelvin[i];
                                        item.metadata.tint[i] = metadataCopyBuffer.tint[i];
                                        item.metadata.wbR[i] = metadataCopyBuffer.wbR[i];
                                        item.metadata.wbG[i] = metadataCopyBuffer.wbG[i];
                                        item.metadata.wbB[i] = metadataCopyBuffer.wbB[i];
                                        item.metadata.kelvinTintOrRGB[i] = metadataCopyBuffer.kelvinTintOrRGB[i];
                                    }
                                }
                            }

                            // EnableIM is written whenever PRIMARIES is set, even if no channel
                            // flag is set, so the enable can change without any grading values
                            // being pasted.
                            if ((flags & CustomCopy.CopyPasteMask.PRIMARIES) != 0)
                            {
                                item.metadata.EnableIM = metadataCopyBuffer.EnableIM;
                            }

                            // EnableWB follows WHITEBAL in the same way. It is outside the channel
                            // loop, so it is written at most once per item.
                            if ((flags & CustomCopy.CopyPasteMask.WHITEBAL) != 0)
                            {
                                item.metadata.EnableWB = metadataCopyBuffer.EnableWB;
                            }

                            // The left and right masks are written as a pair under MASK.
                            if ((flags & CustomCopy.CopyPasteMask.MASK) != 0)
                            {
                                item.metadata.maskl = metadataCopyBuffer.maskl;
                                item.metadata.maskr = metadataCopyBuffer.maskr;
                            }

                            // Under FRAMING the lens style and both lens tables are always
                            // written. The offset, dynamic, vignette, flip and natural-framing
                            // groups below each also need their own flag.
                            if ((flags & CustomCopy.CopyPasteMask.FRAMING) != 0)
                            {
                                item.metadata.lensStyleSel = metadataCopyBuffer.lensStyleSel;
                                Array.Copy(metadataCopyBuffer.lensCustomSRC, item.metadata.lensCustomSRC, metadataCopyBuffer.lensCustomSRC.Length);
                                Array.Copy(metadataCopyBuffer.lensCustomDST, item.metadata.lensCustomDST, metadataCopyBuffer.lensCustomDST.Length);

                                // XYZROT includes offsetF along with the Z, X, Y and R offsets.
                                // The remaining offset fields belong to DYNAMIC.
                                if ((flags & CustomCopy.CopyPasteMask.XYZROT) != 0)
                                {
                                    item.metadata.offsetZ = metadataCopyBuffer.offsetZ;
                                    item.metadata.offsetX = metadataCopyBuffer.offsetX;
                                    item.metadata.offsetY = metadataCopyBuffer.offsetY;
                                    item.metadata.offsetR = metadataCopyBuffer.offsetR;
                                    item.metadata.offsetF = metadataCopyBuffer.offsetF;
                                }

                                if ((flags & CustomCopy.CopyPasteMask.DYNAMIC) != 0)
                                {
                                    item.metadata.offsetH = metadataCopyBuffer.offsetH;
                                    item.metadata.offsetD = metadataCopyBuffer.offsetD;
                                    item.metadata.offsetDC = metadataCopyBuffer.offsetDC;
                                    item.metadata.offsetDW = metadataCopyBuffer.offsetDW;
                                }

                                if ((flags & CustomCopy.CopyPasteMask.VIGNETTE) != 0)
                                {
                                    item.metadata.vignetteR = metadataCopyBuffer.vignetteR;
                                    item.metadata.vignetteW = metadataCopyBuffer.vignetteW;
                                    item.metadata.vignetteL = metadataCopyBuffer.vignetteL;
                                }

                                // FLIPS writes the whole flip mask, so vertical and horizontal
                                // flips are pasted together.
                                if ((flags & CustomCopy.CopyPasteMask.FLIPS) != 0)
                                {
                                    item.metadata.flipMask = metadataCopyBuffer.flipMask;
                                }

                                if ((flags & CustomCopy.CopyPasteMask.LBMASK) != 0)
                                {
                                    item.metadata.naturalFraming = metadataCopyBuffer.naturalFraming;
                                    item.metadata.imageFramingSample = metadataCopyBuffer.imageFramingSample;
                                    item.metadata.imageFramingSampleX = metadataCopyBuffer.imageFramingSampleX;
                                    item.metadata.imageFramingSampleY = metadataCopyBuffer.imageFramingSampleY;
                                }

                                // EnableFR is written whenever FRAMING is set, even if none of the
                                // framing sub-groups above were chosen.
                                item.metadata.EnableFR = metadataCopyBuffer.EnableFR;
                            }

                            // LOOK writes the look's name, its CRC and its enable flag together.
                            if ((flags & CustomCopy.CopyPasteMask.LOOK) != 0)
                            {
                                // Look
                                item.metadata.lookName = metadataCopyBuffer.lookName;
                                item.metadata.lookCRC = metadataCopyBuffer.lookCRC;

                                // Enable
                                item.metadata.EnableLK = metadataCopyBuffer.EnableLK;
                            }

                            // Each item is updated right after its fields are written, before the
                            // next selected item is processed.
                            item.UpdateMetadata();

                            // For the clip currently open in the editor, the working copy is
                            // replaced with a clone of the pasted metadata. The monitor and edit
                            // controls are then refreshed to show the pasted values.
                            if (item == currentEditItem)
                            {
                                // Cloning keeps currentMetadata a separate object from the list
                                // item's metadata.
                                currentMetadata = (ClipMetadata)item.metadata.Clone();
                                currentMetadata.UpdateClipMetadata();
                                RefreshVideo();
                                UpdateEditUI(false);
                            }
                        }

                        // Return primary, secondary and tertiary metadata to absolute values
                        if (channel > 0)
                            currentEditItem.metadata.ChannelsToAbsolute(channel);
                    }

                }

            }
        }


        /// <summary>
        /// Called when custom paste button is pressed. Allows user to select exactly what metadata is to be copied from last copied clip
        /// </summary>
        private void CustomPaste()
        {
            // The custom paste dialog opens only in edit state with a filled buffer, a selection,
            // a current edit item and a player. These are the same conditions Paste checks.
            if (currentState == WorkflowState.S_EDIT)
            {
                if (copyBufferEmpty == false)
                {
                    if (EditListBox.SelectedItem == null)
                        return;

                    if (currentEditItem == null)
                        return;

                    if (mediaPlayer == null)
                        return;
                    
                    // New instance of custompaste window
                    if (copyWindow == null || copyWindow.open == false)
                    {
                        // A new dialog is built only when none exists or the last one is no longer
                        // open. customPasteFlags is passed in, so it carries the user's previous
                        // choice of groups.
                        copyWindow = new CustomCopy(1, customPasteFlags);
                    }
                    
                    // ShowDialog blocks until the user closes the custom paste window.
                    if (copyWindow != null)
                        copyWindow.ShowDialog();


                    // A zero mask from the dialog means nothing is pasted, and the stored choice
                    // is kept for next time.
                    if (copyWindow.retFlags != 0)
                    {
                        // The chosen mask is remembered before pasting, so the next CustomPaste
                        // builds its dialog from it.
                        customPasteFlags = copyWindow.retFlags;
                        Paste(customPasteFlags);
                    }

                 }

            }
        }

        #endregion

        #region Frame Offset Control

        /// <summary>
        /// Reset the adjustment to 0
        /// </summary>
        private void FrameOffsetYLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the label resets the offset. UpdateMetadata is called with true
            // here, unlike the plain calls from the slider handlers, and the video is then
            // redrawn.
            FrameOffsetYReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Reset the adjustment to 0
        /// </summary>
        private void FrameOffsetXLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameOffsetXReset();
            UpdateMetadata(true);
            RefreshVideo();

        }

        /// <summary>
        /// Every change to the slider value, including changes made by the increment buttons,
        /// pushes the new offset into the metadata and redraws the frame.
        /// </summary>
        private void FrameOffsetXSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Releasing the mouse also updates and redraws, even when the value did not change.
        /// </summary>
        private void FrameOffsetXSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void FrameOffsetXDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            // The step grows with the slider's span. A span under 10 uses a factor of 1, under 100
            // uses 10, and 100 or more uses 100. For example, Minimum -50 and Maximum 50 give a
            // span of 100, so a plain click moves by FRAMING_INCREMENT_SMALL × 100.
            double rangeX = FrameOffsetXSlider.Maximum - FrameOffsetXSlider.Minimum;

            if (rangeX < 10.0) rangeX = 1.0;
            else if (rangeX < 100.0) rangeX = 10.0;
            else rangeX = 100.0; 

            // Holding either Shift key switches to the large increment. The slider coerces the
            // result to its own Minimum and Maximum.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // The handler changes only the slider value. The resulting ValueChanged event
                // updates the metadata and redraws.
                FrameOffsetXSlider.Value -= FRAMING_INCREMENT_LARGE * rangeX;
            }
            else
            {
                FrameOffsetXSlider.Value -= FRAMING_INCREMENT_SMALL * rangeX;
            }

        }

        /// <summary>
        /// This mirrors the decrement handler: same span-based factor and Shift rule, but it adds
        /// instead of subtracting.
        /// </summary>
        private void FrameOffsetXIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            double rangeX = FrameOffsetXSlider.Maximum - FrameOffsetXSlider.Minimum;

            if (rangeX < 10.0) rangeX = 1.0;
            else if (rangeX < 100.0) rangeX = 10.0;
            else rangeX = 100.0;

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetXSlider.Value += FRAMING_INCREMENT_LARGE * rangeX;
            }
            else
            {
                FrameOffsetXSlider.Value += FRAMING_INCREMENT_SMALL * rangeX;
            }

        }

        /// <summary>
        /// The Y slider handlers match the X ones. Both release and value change push metadata and
        /// redraw.
        /// </summary>
        private void FrameOffsetYSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void FrameOffsetYSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// This uses the Y slider's own span for the factor. The variable keeps the name rangeX.
        /// </summary>
        private void FrameOffsetYIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            double rangeX = FrameOffsetYSlider.Maximum - FrameOffsetYSlider.Minimum;

            if (rangeX < 10.0) rangeX = 1.0;
            else if (rangeX < 100.0) rangeX = 10.0;
            else rangeX = 100.0;

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetYSlider.Value += FRAMING_INCREMENT_LARGE * rangeX;
            }
            else
            {
                FrameOffsetYSlider.Value += FRAMING_INCREMENT_SMALL * rangeX;
            }

        }

        /// <summary>
        /// Y decrement uses the same span-based factor and Shift rule as the other offset buttons.
        /// </summary>
        private void FrameOffsetYDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            double rangeX = FrameOffsetYSlider.Maximum - FrameOffsetYSlider.Minimum;

            if (rangeX < 10.0) rangeX = 1.0;
            else if (rangeX < 100.0) rangeX = 10.0;
            else rangeX = 100.0;

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetYSlider.Value -= FRAMING_INCREMENT_LARGE * rangeX;
            }
            else
            {
                FrameOffsetYSlider.Value -= FRAMING_INCREMENT_SMALL * rangeX;
            }

        }

        /// <summary>
        /// Shows template export replace entries window
        /// </summary>
        /// <param name="numEntries"></param>
        private void ShowTemplateExportReplaceEntriesWindow(uint numEntries)
        {
            // The entry count comes in as a uint and is cast to int for the dialog.
            ExportTemplateReplaceEntries replaceEntriesWindow = new ExportTemplateReplaceEntries((int)numEntries);

            replaceEntriesWindow.ShowDialog();

            // Only a confirmed dialog moves focus to the first entry marked as needing replacement
            // and refreshes the video. Cancelling leaves everything as it was.
            if (replaceEntriesWindow.DialogResult == true)
            {
                if (this.playListUIControl != null)
                {
                    playListUIControl.GiveFirstReplacementRequiredEntryFocus();
                }

                if (this.mediaPlayer != null)
                {
                    mediaPlayer.RefreshVideo();
                }
            }
        }

        // Helper function to dim the background of the app, open the export window, and then undim the background of the app
        private void OpenExportWindowAndDimBackground()
        {
            // The mask goes on before the modal export window and comes off only after it returns.
            // ShowDialog blocks in between, so the background stays dimmed for the whole dialog,
            // including the early-return paths.
            EnableFullScreenOpacityMask();

            OpenExportWindow();
            
            DisableFullScreenOpacityMask();
        }
           
        #region EXPORT WINDOW
        // Building the export window if possible
        private unsafe void OpenExportWindow()
        {
            // Before exporting, playback is stopped and the player's pipeline is reduced. This
            // happens only when a player exists.
            if (mediaPlayer != null)
            {
                // Save off playlist play speed
                int prevPlaySpeed = 0;
                // unsafe is needed because the player and playlist calls return values through
                // pointers to locals.
                mediaPlayer.GetPlaySpeed(&prevPlaySpeed);

                mediaPlayer.SetPlaySpeed(0);

                // Set play speed to 0 so that write async export doesn't steal buffer slots from monitors
                if (prevPlaySpeed != 0)
                {
                    // Titles are cleared only if the player was actually playing.
                    mediaPlayer.ClearTitles();
                }

                // Clear out any available images
                mediaPlayer.FlushAvailableImages();

                // Calculate the num images to render ahead async
                mediaPlayer.SetAsyncRenderPipelineQueueDepth(0);

                // Calculate the num images to pre-buffer
                mediaPlayer.SetImageManagerTargetImageQuantity(5);
            }

            // result holds the status from the playlist entry count query. Only a status of 0 is
            // trusted.
            int result = 0;

            // Quit file would have already shown the multi-save only on windows
            SaveApplicationSettings();

            // The clip count stays 0 unless a branch below sets it.
            uint numVideoClipsInExport = 0;
            try
            {
                // Any exception from building or showing the export window is caught. Execution
                // then continues to the settings save and pipeline setup below.
                ExportWindow exportWindow = new ExportWindow(this.appSettings, analyticsManager, fluxEnabled);

                // Set the playlist
                if (monitorState == MonitorState.SourceBin)
                {
                    // In the source bin the asset being edited is exported. Without one, the user
                    // is told and nothing is exported.
                    if (playListAssetEditing == null)
                    {
                        MessageBox.Show("Nothing selected for export. Select a clip in your media bin or your main storyboard to export.", "Cannot Export", MessageBoxButton.OK);
                        return;
                    }
                    else
                    {
                        // First check if this playlist can be exported before proceeding
                        if (playListAssetEditing.AllRequirementsSatisfiedForExportability() == false)
                        {
                            uint numEntries = 0;
                            // If the playlist is not ready to export, the user is shown how many
                            // entries still need replacing, and the export window is not opened.
                            playListAssetEditing.GetNumberOfEntriesMarkedAsReplacementRequired(&numEntries);
                            
                            ShowTemplateExportReplaceEntriesWindow(numEntries);
                            
                            return;
                        }

                        // A bin export always counts as one video clip, and no clip count is
                        // passed to the export window in this branch.
                        numVideoClipsInExport = 1;
                        exportWindow.SetPlayList(playListAssetEditing);
                    }

                }
                else if (monitorState == MonitorState.Source || monitorState == MonitorState.Program)
                {
                    if (playList == null)
                    {
                        MessageBox.Show("There is nothing in your storyboard to export.", "Cannot Export", MessageBoxButton.OK);
                        return;
                    }
                    else
                    {
                        // First check if this playlist can be exported before proceeding
                        if (playList.AllRequirementsSatisfiedForExportability() == false)
                        {
                            uint numEntries = 0;
                            playList.GetNumberOfEntriesMarkedAsReplacementRequired(&numEntries);
                            
                            ShowTemplateExportReplaceEntriesWindow(numEntries);                            

                            return;
                        }

                        // Get the amount of clips in the playlist
                        uint numClipsInPlaylist;
                        // The count comes from visual track 0. It is added only when the query
                        // returns 0, so a failed query leaves the count at 0.
                        result = playList.GetNumberOfEntriesInPlayListTrackVisual(0, &numClipsInPlaylist);
                        if (result == 0)
                        {
                            numVideoClipsInExport += numClipsInPlaylist;
                        }

                        // Subtract to account for beginning and end logo
                        if (string.IsNullOrEmpty(currentTemplateFile) == false)
                        {
                            // With a template file loaded, the two logo entries at the start and
                            // end are removed from the count.
                            numVideoClipsInExport -= 2;
                        }

                        exportWindow.SetPlayList(playList);
                        exportWindow.SetNumVideoClipsInExport(numVideoClipsInExport);

                        // The template name is passed on only while a template is being edited. It
                        // is the file name without folder or extension.
                        if (bIsEditingTemplate)
                        {
                            exportWindow.SetTemplateName(System.IO.Path.GetFileNameWithoutExtension(currentTemplateFile));
                        }
                    }

                }
                else
                {
                    MessageBox.Show("Nothing selected for export. Select a clip in your media bin or your main storyboard to export.", "Cannot Export", MessageBoxButton.OK);
                    return;
                }

                // Decide on whether we allow bitrate selection
                ComboBoxItem selectedFormat = DisplayFormatComboBox.SelectedItem as ComboBoxItem;

                // A format item without a Tag, or no selection at all, passes null. Otherwise the
                // Tag's text is the format string.
                if (selectedFormat == null || selectedFormat.Tag == null)
                {
                    // No specific export format
                    exportWindow.SetFormat(null);
                }
                else
                {
                    exportWindow.SetFormat(selectedFormat.Tag.ToString());
                }

                // modalWindow points at the export window while it is shown.
                modalWindow = exportWindow;
                exportWindow.ShowDialog();
                // The export window's flux setting is read back after the dialog closes, so the
                // next export starts with it.
                fluxEnabled = exportWindow.FluxEnabled;

            }
            catch { }

            // Activate brings the main window back to the foreground after the modal export window
            // closes.
            Activate();

            // This will also get called upon return from settings and then again to ensure saving of other settings
            SaveApplicationSettings();

            // After export, the render-ahead settings are rebuilt. The storyboard playlist is used
            // first, then the bin asset. If neither exists, the method returns with queue depth 0
            // and target quantity 5 left in place.
            if (mediaPlayer != null)
            {
                uint frameWidth = 0;
                uint frameHeight = 0;
                uint frameRate = 0;
                uint frameScale = 0;

                // To make sure that the memory usage is within 4gb, limit render-ahead based on max resolution - based on 4k
                if (playList != null)
                {
                    playList.GetFrameDimensions(&frameWidth, &frameHeight);
                    playList.GetPlayRateAndScale(&frameRate, &frameScale);
                }
                else if (playListAssetEditing != null)
                {
                    playListAssetEditing.GetFrameDimensions(&frameWidth, &frameHeight);
                    playListAssetEditing.GetPlayRateAndScale(&frameRate, &frameScale);
                }
                else
                {
                    return; // nothing to export if we haven't returned yet
                }

                // Frames above the async size limits, or a frame rate of 0, which would make the
                // division fail, keep the queue depth at 0. Otherwise frameScale / frameRate is a
                // uint division done before the double multiply. For example, scale 48 and rate 1
                // give a depth of 24 and a target of 72. Any scale smaller than the rate gives a
                // quotient of 0, so both values become 0.
                if (frameWidth > maxRenderWidthUsingAsyncRenderer || frameHeight > maxRenderHeightUsingAsyncRenderer || frameRate == 0)
                {
                    // Keep this zero for 4k resolutions
                    mediaPlayer.SetAsyncRenderPipelineQueueDepth(0);
                }
                else
                {
                    // Calculate the num images to render ahead async
                    mediaPlayer.SetAsyncRenderPipelineQueueDepth((uint)(frameScale / frameRate * 0.5));

                    // Calculate the num images to pre-buffer
                    mediaPlayer.SetImageManagerTargetImageQuantity((uint)(frameScale / frameRate * 1.5));
                }

                // The failure cancel threshold is set to 2 on every path that gets here, that is,
                // whenever a playlist or bin asset exists.
                mediaPlayer.SetAsyncFailureCancelThreshold(2);
            }
        }
        #endregion
        #endregion

        #region Internal/Expert Swap Channels

        /// <summary>
        /// The interlaced checkbox and the internal menu item mirror each other. Each handler
        /// copies its own check state to the other and passes it to the primary visualizer.
        /// </summary>
        private void SwapChannels_Interlaced_Internal_Click(object sender, RoutedEventArgs e)
        {
            if (visualizer != null)
            {
                bool swap = SwapChannels_Interlaced_Internal.IsChecked;
                visualizer.SwapEyes(swap);
                InternalSwapChannelsMenuItem.IsChecked = SwapChannels_Interlaced_Internal.IsChecked;
                mediaPlayer.RefreshVideo();

            }
        }

        /// <summary>
        /// The secondary fullscreen visualizer has only this menu item, so there is no partner
        /// control to keep in sync.
        /// </summary>
        private void SecondarySwapChannelsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (visualizerSecondaryFullscreen != null)
            {
                bool swap = SecondarySwapChannelsMenuItem.IsChecked;
                visualizerSecondaryFullscreen.SwapEyes(swap);
                mediaPlayer.RefreshVideo();

            }
        }

        /// <summary>
        /// This is the menu side of the internal swap. It copies its state to the checkbox, applies
        /// the swap and redraws.
        /// </summary>
        private void InternalSwapChannelsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (visualizer != null)
            {
                bool swap = InternalSwapChannelsMenuItem.IsChecked;
                SwapChannels_Interlaced_Internal.IsChecked = InternalSwapChannelsMenuItem.IsChecked;
                visualizer.SwapEyes(swap);
                mediaPlayer.RefreshVideo();

            }
        }
        #endregion

        #region Help Button
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Help()
        {


            // The help address is passed to Process.Start, which opens it in whatever program the
            // system uses for such addresses.
            Process help = new Process
            {
                StartInfo = new ProcessStartInfo("http://support.example/help")
            };
            help.Start();

        }

        private void UserManualMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The manual is looked for first in the product directory, then in three edition-named
            // folders, and last by a search of the tools directory's parent folder. The first
            // existing path is used.
            string installDirPath = System.IO.Path.Combine(productDirectory, "Studio Manual.pdf");
            // GetDirectoryName takes the parent of toolsDirectory, so the edition folders are
            // looked up next to it, not inside it.
            string toolsDirPath = System.IO.Path.GetDirectoryName(toolsDirectory);

            if (!File.Exists(installDirPath))
            {
                installDirPath = System.IO.Path.Combine(toolsDirPath, "JalteTor Studio/Studio Manual.pdf");
            }

            if (!File.Exists(installDirPath))
            {
                installDirPath = System.IO.Path.Combine(toolsDirPath, "JalteTor Studio Premium/Studio Manual.pdf");
            }

            if (!File.Exists(installDirPath))
            {
                installDirPath = System.IO.Path.Combine(toolsDirPath, "JalteTor Studio Professional/Studio Manual.pdf");
            }

            // The search helper may return null, which the check below treats the same as a
            // missing file.
            if (!File.Exists(installDirPath)) //Search through tools directory
            {
                installDirPath = Utils.FindFileNameInDirectory(toolsDirPath, "Studio Manual.pdf");
            }

            // If every location fails, the user is told to reinstall and nothing is launched.
            if ((installDirPath == null) || !File.Exists(installDirPath))
            {
                MessageBox.Show("Cannot find user manual on disk. Please re-install JalteTor Studio.");
                return;
            }

            // The PDF path is passed to Process.Start, so the system's PDF viewer opens the
            // manual.
            Process process = new Process
            {
                StartInfo = new ProcessStartInfo(installDirPath)
            };
            process.Start();
        }

        /// <summary>
        /// Both flip checkboxes only push the new state into the metadata and redraw. The flip
        /// values are read inside UpdateMetadata.
        /// </summary>
        private void VerticalFlipCheckBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void HorizontalFlipCheckBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        #endregion


        #region Keyboard Shortcuts

        private void MediaSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        #region Key handling

        private void EditListBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
                        
            // If the back or delete key is pressed remove the selected item from the list box
            if(e.Key.Equals(Key.Back) || e.Key.Equals(Key.Delete))
            {
                // Back or Delete removes the selected clip when a source clip is active, and
                // deletes the selected storyboard entries when the storyboard is active.
                if (ActiveClipType.T_SOURCE_CLIP == activeClipType)
                {
                    // Clip edit monitor
                    if (editList.Count == 0 || EditListBox.SelectedItem == null)
                    {
                        // With an empty edit list or no selection, the method returns before
                        // setting Handled, so the key keeps routing.
                        return;
                    }
                    // RemoveSelectedEditClip removes the selected edit clip from the list.
                    RemoveSelectedEditClip();
                }
                else if (ActiveClipType.T_STORYBOARD == activeClipType)
                {
                    // Program monitor delete on list
                    // Remove all the selected states so all are removed
                    playListUIControl.DeleteSelected();
                }

                // Back and Delete are marked handled in every case that gets here, even when
                // neither clip type matched. This keeps the list box from processing them further.
                e.Handled = true;
                return;
            }

            // Handle other key shortcuts
            HandleKeyDown(sender, e);
        }

        private void ConversionListBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Space toggles playback but leaves Handled false, so the key keeps routing to later
            // handlers.
            if(e.Key == Key.Space)
            {
                TogglePlay();
                e.Handled = false;
                return;
            }

            // Handle other key shortcuts
            HandleKeyDown(sender, e);
        }

        /// <summary>
        /// The import list box uses the same Space rule as the conversion list. All other keys go
        /// to the shared shortcut handler.
        /// </summary>
        private void ImportListBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == Key.Space)
            {
                TogglePlay();
                e.Handled = false;
                return;
            }

            // Handle other key shortcuts
            HandleKeyDown(sender, e);
        }

        private void MediaSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        
        /// <summary>
        /// The layout root forwards every key to HandleKeyDown. Preview events tunnel from the root
        /// down, so this runs before the list-box preview handlers.
        /// </summary>
        void LayoutRoot_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            HandleKeyDown(sender, e);
        }

        #endregion
        #endregion
    }
}
