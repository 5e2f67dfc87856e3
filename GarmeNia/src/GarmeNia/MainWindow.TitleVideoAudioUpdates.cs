/*
 * Keeps the title, video and audio editing panels of the main window in step with the asset held
 * in playListAssetEditing. UpdateTitle, UpdateVideo and UpdateAudio read the panel controls and
 * write their values into the asset. UpdateTitleUI, UpdateVideoUI and UpdateAudioUI read the asset
 * and write its values into the controls. The Reset methods set the controls to defaults and then
 * call the matching writer once. All of them share the updateInhibit counter: code that is filling
 * in controls raises it, so any nested call to these methods returns at once instead of writing
 * half-set values back into the asset.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Interop;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Compression;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Runtime.Remoting.Contexts;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Windows.Point;
using Path = System.IO.Path;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.XPath;
using System.Collections.Concurrent;
using VelsaDex;

namespace GarmeNia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Pushes every title control into the edited title asset, pushes at most one undo state,
        /// and can rebuild the selected edit list entry. When resetPresetSelector is true (the
        /// default), the preset selection is cleared at the end, even after an exception. The early
        /// returns for a non-title asset are inside the try, so they skip that clearing.
        /// </summary>
        private void UpdateTitle(bool resetPresetSelector = true)
        {
            // If we're updating the controls from values in the project then we don't want to update the project from the controls.
            if (updateInhibit > 0)
            {
                return;
            }

            try
            {
                // grab a reference to the selected title
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged titleItem = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged;
                // Each as cast yields null when the asset is not of that type, so the type check
                // below decides which branch runs.
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrackManaged titleItemOnStoryboardTrack = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrackManaged;

                // Two Types of titles can be Edited so titteItem or titleItemOnStoryboardTrack will be NULL
                if (titleItem == null && titleItemOnStoryboardTrack  == null)
                {
                    // Returning here leaves autoPushingUndoState untouched, because it has not yet
                    // been changed.
                    return;
                }

                // update the title
                string fontName = "";
                string fontPath = "";
                // With no font selected, fontScale stays 1.0 and fontPath stays empty, so the size
                // slider value is used directly as the pixel height.
                double fontScale = 1.0;

                if (TitleFontComboBox !=  null && TitleFontComboBox.SelectedItem != null)
                {
                    ComboBoxItem comboBoxItem = ((ComboBoxItem)TitleFontComboBox.SelectedItem);
                    // Each font entry's Tag holds a GlyphTypeface, and fontPath takes its URI
                    // path. UpdateTitleUI compares against this same form when it looks for the
                    // entry again.
                    GlyphTypeface typeface = comboBoxItem.Tag as GlyphTypeface;

                    fontPath = typeface.FontUri.AbsolutePath;
                    // Height is the typeface's cell height relative to its em size. Pixel height
                    // is therefore slider × Height: a slider value of 72 with a Height of 1.2
                    // gives 86.4.
                    fontScale = typeface.Height;
                    double fontBaseline = typeface.Baseline;
                }

                // Get Origin is different for  Title VS TitleOnStoryboardTrack
                double originX = 0.0;
                // The origin is read before any change so that NewTitle, further down, can
                // recreate the edit item at the same place.
                double originY = 0.0;

                if( titleItem != null)
                {
                    titleItem.GetOrigin(ref originX, ref originY);
                }
                else if(titleItemOnStoryboardTrack != null)
                {
                    titleItemOnStoryboardTrack.GetOrigin(ref originX, ref originY);
                }  

                // Inhibits PushUndoState() when starting or ending editing
                bool pushUndoState = autoPushingUndoState;
                // The saved flag is restored further down, and only that saved value decides
                // whether this call pushes an undo state.
                autoPushingUndoState = false;
            
                if (titleItem != null)
                {
                    // Playback speed is set to 0 before the asset is changed; mediaPlayer may be
                    // null here.
                    if (mediaPlayer != null)
                        mediaPlayer.SetPlaySpeed(0);

                    // Carriage returns are stripped so the asset holds only line feeds between
                    // lines.
                    titleItem.SetTitleString(NormalizeTitleText(TitleTextBox.Text));
                    CFMediaPlayerStringAttributeManaged attr = new CFMediaPlayerStringAttributeManaged();
                    titleItem.GetStringAttribute(ref attr);
                    attr.GetFontName(ref fontName);

                    float height = 0.0f;
                    float widthOutline = 0.0f;
                    attr.GetPixelHeight(out height);
                    attr.GetPixelWidthOutline(out widthOutline);

                    CFMediaPlayerStringAttributeManaged attrOut = new CFMediaPlayerStringAttributeManaged();
                    // A new attribute is built entirely from the controls rather than edited in
                    // place. Fill and stroke come from the scRGB float channels of the stored
                    // colors. Stroke width in pixels is (size / 72) × stroke slider: size 144 with
                    // stroke 2 gives 4.0.
                    attrOut.InitManaged(fontPath,
                        titleFillColor.ScR, titleFillColor.ScG, titleFillColor.ScB, titleFillColor.ScA, (float)(TitleSizeSlider.Value * fontScale),
                        titleStrokeColor.ScR, titleStrokeColor.ScG, titleStrokeColor.ScB, titleStrokeColor.ScA, (float)((TitleSizeSlider.Value / 72.0) * TitleStrokeWidthSlider.Value));
                    attrOut.SetBaselineOffset((float)TitleBaselineSlider.Value);
                    attrOut.SetKerning((float)TitleKerningSlider.Value);

                    string pfontName = "";
                    attrOut.GetFontName(ref pfontName);

                    // The new attribute replaces the title's attribute before the opacity, fade
                    // and parallax setters run.
                    titleItem.SetStringAttribute(attrOut);
                    titleItem.SetOpacityFadeDuration(TitleFadeInSlider.Value, TitleFadeOutSlider.Value);
                    // The opacity slider is a percentage, and the asset takes a fraction: 100
                    // becomes 1.0 and 40 becomes 0.4.
                    titleItem.SetOpacity(TitleOpacitySlider.Value / 100.0);
                    titleItem.SetParallax(TitleParallaxSlider.Value);

                    // One background color goes to both the background and the backplate, and
                    // backplate rendering is switched on every time. UpdateTitleUI reads the color
                    // back only when the backplate is enabled.
                    titleItem.SetBackgroundColor(titleBackgroundColor.ScR,
                        titleBackgroundColor.ScG, titleBackgroundColor.ScB, titleBackgroundColor.ScA);
                    titleItem.SetExplicitColorBackplateColor(titleBackgroundColor.ScR,
                        titleBackgroundColor.ScG, titleBackgroundColor.ScB, titleBackgroundColor.ScA);
                    titleItem.RenderExplicitColorBackplate(true);

                    // When title caching is on, cached titles are cleared before the refresh so
                    // the player renders the new attributes. The video, the playlist backplate and
                    // the playlist view are then redrawn.
                    if (useTitleCaching == true)
                    {
                        mediaPlayer.ClearTitles();
                    }

                    mediaPlayer.RefreshVideo();
                    playListUIControl.RefreshBackPlate();
                    playListUIControl.Visualize();
                }
                else if (titleItemOnStoryboardTrack != null)
                {
                    // This branch repeats the plain title branch step for step, for the storyboard
                    // track title type.
                    if (mediaPlayer != null)
                        mediaPlayer.SetPlaySpeed(0);

                    titleItemOnStoryboardTrack.SetTitleString(NormalizeTitleText(TitleTextBox.Text));
                    CFMediaPlayerStringAttributeManaged attr = new CFMediaPlayerStringAttributeManaged();
                    titleItemOnStoryboardTrack.GetStringAttribute(ref attr);
                    attr.GetFontName(ref fontName);

                    float height = 0.0f;
                    float widthOutline = 0.0f;
                    attr.GetPixelHeight(out height);
                    attr.GetPixelWidthOutline(out widthOutline);

                    CFMediaPlayerStringAttributeManaged attrOut = new CFMediaPlayerStringAttributeManaged();
                    // As in the plain title branch, opacity is not folded into the alpha of the
                    // fill or the stroke here; it is set only with SetOpacity below.
                    attrOut.InitManaged(fontPath,
                        titleFillColor.ScR, titleFillColor.ScG, titleFillColor.ScB, titleFillColor.ScA, (float)(TitleSizeSlider.Value * fontScale),
                        titleStrokeColor.ScR, titleStrokeColor.ScG, titleStrokeColor.ScB, titleStrokeColor.ScA,  (float)((TitleSizeSlider.Value / 72.0) * TitleStrokeWidthSlider.Value));
                    attrOut.SetBaselineOffset((float)TitleBaselineSlider.Value);
                    attrOut.SetKerning((float)TitleKerningSlider.Value);

                    string pfontName = "";
                    attrOut.GetFontName(ref pfontName);

                    titleItemOnStoryboardTrack.SetStringAttribute(attrOut);
                    titleItemOnStoryboardTrack.SetOpacityFadeDuration(TitleFadeInSlider.Value, TitleFadeOutSlider.Value);
                    titleItemOnStoryboardTrack.SetOpacity(TitleOpacitySlider.Value / 100.0);
                    titleItemOnStoryboardTrack.SetParallax(TitleParallaxSlider.Value);

                    titleItemOnStoryboardTrack.SetBackgroundColor(titleBackgroundColor.ScR,
                        titleBackgroundColor.ScG, titleBackgroundColor.ScB, titleBackgroundColor.ScA);
                    titleItemOnStoryboardTrack.SetExplicitColorBackplateColor(titleBackgroundColor.ScR,
                        titleBackgroundColor.ScG, titleBackgroundColor.ScB, titleBackgroundColor.ScA);
                    titleItemOnStoryboardTrack.RenderExplicitColorBackplate(true);

                    if (useTitleCaching == true)
                    {
                        mediaPlayer.ClearTitles();
                    }

                    mediaPlayer.RefreshVideo();
                    playListUIControl.RefreshBackPlate();
                    playListUIControl.Visualize();
                }

                // Make sure state has actually changed before we push it.
                if (pushUndoState && playList != null && playList.PropertiesHaveChanged() && monitorState != VelsaDex.MonitorState.SourceBin)
                {
                    PushUndoState();
                }

                // Restores the caller's auto-push setting now that the single possible push has
                // happened.
                autoPushingUndoState = pushUndoState;

                // If we're modifying the current editItem, regenerate it. Clear it first to ensure it's recreated in the correct order relative to overlaps.
                if (modifyingTitleEditItem && EditListBox.SelectedItem != null && ((EditItem)EditListBox.SelectedItem).itemType == EditItemType.Title)
                {
                    // The counter is raised so that control changes made while the item is rebuilt
                    // do not re-enter UpdateTitle. The selected entry is removed, and NewTitle
                    // inserts a new one at the same index with the same text and origin.
                    updateInhibit++;
                    int sel_index = EditListBox.SelectedIndex;
                    editList.RemoveAt(sel_index);
                    NewTitle(NormalizeTitleText(TitleTextBox.Text), sel_index, originX, originY);
                    updateInhibit--;
                }
            }
            catch (Exception e2)
            {
            }

            if (resetPresetSelector)
            {
                // Clearing the preset selection shows that the controls were changed directly
                // rather than loaded from a preset.
                PresetsListBox.SelectedItem = null;
            }

        }

        /// <summary>
        /// Writes the video panel's audio gain, audio fades, opacity fades and optical flow
        /// checkbox into a video asset; speed and direction are not written here. RefreshVideo runs
        /// after the counter is lowered, even when the asset is not video or an exception was
        /// caught.
        /// </summary>
        private void UpdateVideo()
        {
            // If we're updating the controls from values in the project then we don't want to update the project from the controls.
            if (updateInhibit > 0)
            {
                return;
            }

            // Inhibit recursion
            updateInhibit++;

            try
            {
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged videoItem = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;

                if (videoItem != null)
                {
                    // update the volume
                    videoItem.SetNormalizedMasterGain(Utils.DBtoGain(VideoAudioLevelSlider.Value));
                    videoItem.SetGainFadeDuration(VideoAudioFadeInSlider.Value, VideoAudioFadeOutSlider.Value);

                    videoItem.SetOpacityFadeDuration(VideoFadeInSlider.Value, VideoFadeOutSlider.Value);

                    // IsChecked is nullable, so both unchecked and indeterminate pass false.
                    videoItem.EngageKronos(EnableOpticalFlowCheckBox.IsChecked == true);
                }
            }
            catch (Exception e2)
            {
            }

            updateInhibit--;
            // mediaPlayer is used here without the null check that UpdateTitle makes.
            mediaPlayer.RefreshVideo();
        }

        /// <summary>
        /// Fills the video panel from the asset while the counter is raised, so setting the sliders
        /// does not write back through UpdateVideo.
        /// </summary>
        private void UpdateVideoUI()
        {
            // If we're updating the controls from values in the project then we don't want to update the project from the controls.
            if (updateInhibit > 0)
            {
                return;
            }

            // Inhibit recursion
            updateInhibit++;

            try
            {
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged videoItem = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;

                if (videoItem != null)
                {
                    // dB receives the asset's linear gain and is converted to decibels when the
                    // slider is set.
                    double dB = 1.0;
                    double fadeInDuration = 0.0;
                    double fadeOutDuration = 0.0;
                    double speedMultiplierRaw = 1.0;
                    double speedAtCurrentPlayHead = 1.0;
                    double speedMultiplier;
                    double opacityFadeInDuration = 0.0;
                    double opacityFadeOutDuration = 0.0;   
                    bool playbackInForwardDirection = true;
                    bool kronosIsEngaged = false;

                    // update the controls to match the current effect
                    videoItem.GetNormalizedMasterGain(ref dB);
                    videoItem.GetGainFadeDuration(ref fadeInDuration, ref fadeOutDuration);
                    videoItem.GetOpacityFadeDuration(ref opacityFadeInDuration, ref opacityFadeOutDuration);
                    videoItem.GetSpeed(ref speedMultiplierRaw);
                    videoItem.GetSpeedMultiplier(out speedMultiplier);
                    videoItem.GetSpeedAtCurrentPlayheadLocationUnequivocal(out speedAtCurrentPlayHead);
                    videoItem.GetPlaybackBeginsInForwardDirection(out playbackInForwardDirection);
                    kronosIsEngaged = videoItem.KronosIsEngaged();

                    VideoAudioLevelSlider.Value = Utils.GaintoDB(dB);
                    VideoAudioFadeInSlider.Value = fadeInDuration;
                    VideoAudioFadeOutSlider.Value = fadeOutDuration;
                    // The play speed slider shows the speed at the current playhead position, not
                    // the stored speed. Its text is a rounded percentage: 0.5 shows "50" and 1.234
                    // shows "123".
                    VideoPlaySpeedSlider.Value = Utils.LogSliderMultiplierToValue(speedAtCurrentPlayHead);
                    VideoPlaySpeedValue.Text = ((uint)Math.Round(speedAtCurrentPlayHead * 100.0)).ToString();
                    VideoSpeedRatioSlider.Value = Utils.LogSliderMultiplierToValue(speedMultiplier);
                    // The ratio text keeps two decimals, so 1.5 shows "1.50".
                    VideoSpeedRatioValue.Text = speedMultiplier.ToString("0.00");

                    // The reverse box is the inverse of the forward flag: forward playback leaves
                    // it unchecked.
                    ReverseCheckBox.IsChecked = !playbackInForwardDirection;
                    EnableOpticalFlowCheckBox.IsChecked = kronosIsEngaged;

                    VideoFadeInSlider.Value = opacityFadeInDuration;
                    VideoFadeOutSlider.Value = opacityFadeOutDuration;

                    // Called with false while the counter is still raised; ResetVideo calls it
                    // with true.
                    UpdatePlaySpeedUI(false);
                }
            }
            catch (Exception e2)
            {
            }

            updateInhibit--;
        }

        /// <summary>
        /// Writes the audio panel's gain and fades into a fixed-length audible asset, and does
        /// nothing for any other asset type. Unlike UpdateVideo, it does not refresh the player.
        /// </summary>
        private void UpdateAudio()
        {
            // If we're updating the controls from values in the project then we don't want to update the project from the controls.
            if (updateInhibit > 0)
            {
                return;
            }

            // Inhibit recursion
            updateInhibit++;

            try
            {
                CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleFixedLengthManaged audioItem = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleFixedLengthManaged;

                if (audioItem != null)
                {
                    // The slider holds decibels, converted to linear gain here and back with
                    // GaintoDB in UpdateAudioUI.
                    audioItem.SetNormalizedMasterGain(Utils.DBtoGain(AudioLevelSlider.Value));
                    audioItem.SetFadeDuration(AudioFadeInSlider.Value, AudioFadeOutSlider.Value);
                }
            }
            catch (Exception e2)
            {
            }

            updateInhibit--;
        }

        /// <summary>
        /// Fills the audio panel from a fixed-length audible asset while the counter is raised, so
        /// that UpdateAudio does not run as the sliders change.
        /// </summary>
        private void UpdateAudioUI()
        {
            // If we're updating the controls from values in the project then we don't want to update the project from the controls.
            if (updateInhibit > 0)
            {
                return;
            }

            // Inhibit recursion
            updateInhibit++;

            try
            {
                CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleFixedLengthManaged audioItem = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleFixedLengthManaged;

                if (audioItem != null)
                {
                    double dB = 1.0;
                    double fadeInDuration = 0.0;
                    double fadeOutDuration = 0.0;

                    // update the controls to match the current effect
                    audioItem.GetNormalizedMasterGain(ref dB);
                    audioItem.GetFadeDuration(ref fadeInDuration, ref fadeOutDuration);

                    AudioLevelSlider.Value = Utils.GaintoDB(dB);
                    AudioFadeInSlider.Value = fadeInDuration;
                    AudioFadeOutSlider.Value = fadeOutDuration;
                }
            }
            catch (Exception e2)
            {
            }

            updateInhibit--;
        }

        /// <summary>
        /// Removes every carriage return, so "A\r\nB" becomes "A\nB". It is used both when writing
        /// the title and when rebuilding the edit item, so the two texts match.
        /// </summary>
        string NormalizeTitleText(string p)
        {
            return p.Replace("\r", "");
        }

        /// <summary>
        /// Fills every title control from the edited title asset and selects the font entry whose
        /// file path matches the asset's font name.
        /// </summary>
        private void UpdateTitleUI()
        {
            // If we're updating the controls from values in the project then we don't want to update the project from the controls.
            if (updateInhibit > 0)
            {
                return;
            }

            // Inhibit recursion
            updateInhibit++;

            try
            { 
                // grab a reference to the selected title
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged titleItem = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged;
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrackManaged titleItemOnStoryboardTrack = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleOnStoryboardTrackManaged;


                if (titleItem == null && titleItemOnStoryboardTrack == null)
                {
                    // This return is inside the try and skips the decrement at the end, so it must
                    // lower the counter itself.
                    updateInhibit--;
                    return;
                }

                // Create default values to initialize
                string fontName = "";
                string value = "";
                float pixelHeight = 300.0f;
                float pixelWidthOutline = 0.0f;
                float innerR = 0;
                float innerG = 0;
                float innerB = 0;
                float innerA = 0;
                float outlineR = 0;
                float outlineG = 0;
                float outlineB = 0;
                float outlineA = 0;
                // The background channels stay at zero, which is transparent black, when the asset
                // has no explicit backplate.
                double titleBackgroundA = 0;
                double titleBackgroundR = 0;
                double titleBackgroundG = 0;
                double titleBackgroundB = 0;
                float kerning = 0.0f;
                float baselineOffset = 0.0f;
                double opacity = 100.0;
                double opacityFadeDurationIn = 0.0;
                double opacityFadeDurationOut = 0.0;
                double parallax = 0.0;

                CFMediaPlayerStringAttributeManaged attr = new CFMediaPlayerStringAttributeManaged();

                if (titleItem != null)
                {
                    titleItem.GetTitleString(ref value);
                    titleItem.GetStringAttribute(ref attr);
                    titleItem.GetOpacity(out opacity);
                    titleItem.GetOpacityFadeDuration (out opacityFadeDurationIn, out opacityFadeDurationOut);
                    titleItem.GetParallax(out parallax);
     
                    if (titleItem.RenderExplicitColorBackplateEnabled() == true)
                    {
                        titleItem.GetExplicitColorBackplateColor(out titleBackgroundR, out titleBackgroundG, out titleBackgroundB, out titleBackgroundA);
                    }
                }
                else if(titleItemOnStoryboardTrack != null)
                {
                    titleItemOnStoryboardTrack.GetTitleString(ref value);
                    titleItemOnStoryboardTrack.GetStringAttribute(ref attr);
                    titleItemOnStoryboardTrack.GetOpacity(out opacity);
                    titleItemOnStoryboardTrack.GetOpacityFadeDuration (out opacityFadeDurationIn, out opacityFadeDurationOut);
                    titleItemOnStoryboardTrack.GetParallax(out parallax);
     
                    if (titleItemOnStoryboardTrack.RenderExplicitColorBackplateEnabled() == true)
                    {
                        titleItemOnStoryboardTrack.GetExplicitColorBackplateColor(out titleBackgroundR, out titleBackgroundG, out titleBackgroundB, out titleBackgroundA);
                    }
                }

                attr.GetFontName(ref fontName);
                // Backslashes become forward slashes so the name can be compared with
                // Uri.AbsolutePath; for example "a\b.ttf" becomes "a/b.ttf". The comparison below
                // ignores case.
                fontName = fontName.Replace('\\', '/');

                // Work out which font is being used
                int fontNameCount = TitleFontComboBox.Items.Count;
                System.Windows.Controls.ComboBoxItem comboBoxItem = null;
                // fontNameIndex stays -1 when no entry matches, and setting SelectedIndex to -1
                // leaves the combo box with no selection.
                int fontNameIndex = -1;
                for (int idx = 0; idx < fontNameCount; idx++)
                {
                    comboBoxItem = ((ComboBoxItem)TitleFontComboBox.Items.GetItemAt(idx));
                    if (comboBoxItem.Tag != null && fontName != null)
                    {
                        GlyphTypeface glyph_typeface = comboBoxItem.Tag as GlyphTypeface;
                        string testFontUri = glyph_typeface.FontUri.AbsolutePath;

                        if (testFontUri.Equals(fontName, StringComparison.OrdinalIgnoreCase))
                        {
                            fontNameIndex = idx;
                            break;
                        }
                    }
                }

                // Get More properties
                attr.GetInnerColor(out innerR, out innerG, out innerB, out innerA);
                attr.GetOutlineColor(out outlineR, out outlineG, out outlineB, out outlineA);
                attr.GetPixelHeight(out pixelHeight);
                attr.GetPixelWidthOutline(out pixelWidthOutline);
                attr.GetKerning(out kerning);
                attr.GetBaselineOffset(out baselineOffset);

                // Convert to color struct
                titleFillColor.ScA = innerA;
                titleFillColor.ScR = innerR;
                titleFillColor.ScG = innerG;
                titleFillColor.ScB = innerB;
                titleStrokeColor.ScA = outlineA;
                titleStrokeColor.ScR = outlineR;
                titleStrokeColor.ScG = outlineG;
                titleStrokeColor.ScB = outlineB;
                titleBackgroundColor.ScA = (float)titleBackgroundA;
                titleBackgroundColor.ScR = (float)titleBackgroundR;
                titleBackgroundColor.ScG = (float)titleBackgroundG;
                titleBackgroundColor.ScB = (float)titleBackgroundB;

                // Fill rectangles with appropriate colors
                TitleFillColorRectangle.Fill = new SolidColorBrush(titleFillColor);
                TitleStrokeColorRectangle.Fill = new SolidColorBrush(titleStrokeColor);
                TitleBackgroundColorRectangle.Fill = new SolidColorBrush(titleBackgroundColor);

                // The font is opened from the stored name to get its Height. If it cannot be
                // opened, the exception ends the method: the colors have been set by then, but the
                // text and the sliders keep their old values.
                GlyphTypeface typeface = new System.Windows.Media.GlyphTypeface(new Uri(fontName));

                // Update controls with new values
                TitleTextBox.Text = value;
                // This is the inverse of the size formula in UpdateTitle: 86.4 pixels with a
                // Height of 1.2 gives a slider value of 72.
                TitleSizeSlider.Value = pixelHeight / typeface.Height;
                if( TitleSizeSlider.Value > 0)
                    TitleStrokeWidthSlider.Value = (pixelWidthOutline + 0.01) / (TitleSizeSlider.Value / 72.0);
                TitleKerningSlider.Value = kerning;
                TitleBaselineSlider.Value = baselineOffset;

                // The asset stores a fraction and the slider shows a percentage: 0.4 becomes 40.
                TitleOpacitySlider.Value = opacity * 100.0;
                TitleFadeInSlider.Value = opacityFadeDurationIn;
                TitleFadeOutSlider.Value = opacityFadeDurationOut;
                TitleParallaxSlider.Value = parallax;

                // The font is selected last, once the slider values are already in place.
                TitleFontComboBox.SelectedIndex = fontNameIndex;
            }
            catch (Exception e3)
            {
            }

            updateInhibit--;

        }

        /// <summary>
        /// Sets the title controls to their defaults under the counter, so each change does not
        /// trigger its own update. A single UpdateTitle call then writes them all to the asset and
        /// clears the preset selection. Index 0 selects the first font in the list.
        /// </summary>
        private void ResetTitle()
        {
            updateInhibit++;
            TitleFontComboBox.SelectedIndex = 0;
            TitleSizeSlider.Value = 72.0;
            titleFillColor = Colors.White;
            titleStrokeColor = Colors.Black;
            titleBackgroundColor = Colors.Black;
            TitleFillColorRectangle.Fill = new SolidColorBrush(titleFillColor);
            TitleStrokeColorRectangle.Fill = new SolidColorBrush(titleStrokeColor);
            TitleBackgroundColorRectangle.Fill = new SolidColorBrush(titleBackgroundColor);
            TitleStrokeWidthSlider.Value = 1.0;
            TitleOpacitySlider.Value = 100.0;
            TitleFadeInSlider.Value = 0.0;
            TitleFadeOutSlider.Value = 0.0;
            TitleBaselineSlider.Value = 1.0;
            TitleKerningSlider.Value = 0.0;
            TitleParallaxSlider.Value = 0.0;
            updateInhibit--;

            UpdateTitle();
        }

        /// <summary>
        /// Sets the audio controls to defaults (0 dB, no fades) under the counter, then writes them
        /// to the asset with one UpdateAudio call.
        /// </summary>
        private void ResetAudio()
        {
            updateInhibit++;
            AudioLevelSlider.Value = 0.0;
            AudioFadeInSlider.Value = 0.0;
            AudioFadeOutSlider.Value = 0.0;
            updateInhibit--;

            UpdateAudio();
        }

        /// <summary>
        /// Sets the video controls to defaults under the counter, including the speed sliders and
        /// the direction and optical flow boxes. UpdatePlaySpeedUI(true) runs before the counter is
        /// lowered. The following UpdateVideo call writes the gain, fades and optical flow setting,
        /// but not the speed or direction.
        /// </summary>
        private void ResetVideo()
        {
            updateInhibit++;
            VideoAudioLevelSlider.Value = 0.0;
            VideoAudioFadeInSlider.Value = 0.0;
            VideoAudioFadeOutSlider.Value = 0.0;
            VideoPlaySpeedSlider.Value = 1.0;
            VideoSpeedRatioSlider.Value = 1.0;
            ReverseCheckBox.IsChecked = false;
            EnableOpticalFlowCheckBox.IsChecked = false;
            VideoFadeInSlider.Value = 0.0;
            VideoFadeOutSlider.Value = 0.0;
            UpdatePlaySpeedUI(true);
            updateInhibit--;

            UpdateVideo();
        }
    }
}
