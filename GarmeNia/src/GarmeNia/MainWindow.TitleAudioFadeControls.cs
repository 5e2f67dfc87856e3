/*
 * Wires the editor's title, audio, video-fade and clip-navigation controls to their handlers on
 * the main window. Nearly every control follows one pattern: arrow buttons step a slider,
 * double-clicking a label resets it to a default, and the slider's ValueChanged handler calls
 * UpdateTitle, UpdateAudio or UpdateVideo so the change takes effect. The three title colors live
 * in the fields titleFillColor, titleStrokeColor and titleBackgroundColor, so code that changes
 * them must refresh the matching swatch rectangle and call UpdateTitle itself. The Prev, Split and
 * Next buttons branch on currentState and monitorState, then pass the work to playListUIControl or
 * to the in and out point methods.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using VelsaDex;
using System.Windows.Interop;
using System.Diagnostics.CodeAnalysis;

using GarmeNia;

using System.Windows.Threading;

namespace GarmeNia
{
    public partial class MainWindow : Window
    {
        private void OverlaySizeSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void OverlayAlphaSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void OverlayAlphaSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void OverlaySizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }     
   
        private void OverlayFormatText_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Every title handler in this file calls UpdateTitle with no arguments, so UpdateTitle has
        /// to read the current text, font, slider values and color fields itself rather than take
        /// the changed value from the event.
        /// </summary>
        private void TitleTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateTitle();
        }

        private void TitleFontComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTitle();
        }

        private void TitleStrokeWidthSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTitle();
        }

        /// <summary>
        /// The arrow buttons only move the slider; the refresh comes from
        /// TitleSizeSlider_ValueChanged, which WPF raises because of this assignment. The slider
        /// clamps Value to its Minimum and Maximum, so pressing at either end leaves it there and
        /// raises no event.
        /// </summary>
        private void TitleSizeDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleSizeSlider.Value -= TitleSizeSlider.SmallChange;
        }

        private void TitleSizeIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleSizeSlider.Value += TitleSizeSlider.SmallChange;
        }

        /// <summary>
        /// Raised both by dragging and by the step buttons and reset methods, because each of them
        /// assigns Value.
        /// </summary>
        private void TitleSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTitle();
        }

        private void TitleOpacityDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleOpacitySlider.Value -= TitleOpacitySlider.SmallChange;
        }

        private void TitleOpacityIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleOpacitySlider.Value += TitleOpacitySlider.SmallChange;
        }

        private void TitleOpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTitle();
        }

        private void TitleFadeOutSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTitle();
        }

        private void TitleFadeOutDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleFadeOutSlider.Value -= TitleFadeOutSlider.SmallChange;
        }

        private void TitleFadeOutIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleFadeOutSlider.Value += TitleFadeOutSlider.SmallChange;
        }

        private void TitleFadeInSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTitle();
        }

        private void TitleFadeInDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleFadeInSlider.Value -= TitleFadeInSlider.SmallChange;
        }

        private void TitleFadeInIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleFadeInSlider.Value += TitleFadeInSlider.SmallChange;
        }

        private void TitleStrokeWidthDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleStrokeWidthSlider.Value -= TitleStrokeWidthSlider.SmallChange;
        }

        private void TitleStrokeWidthIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleStrokeWidthSlider.Value += TitleStrokeWidthSlider.SmallChange;
        }

        /// <summary>
        /// Opens the color picker at the mouse, stores the chosen color in titleFillColor, repaints
        /// the swatch and refreshes the title. The stroke and background buttons below follow the
        /// same steps with their own field, swatch and dialog title.
        /// </summary>
        private void TitleFillColorButton_Click(object sender, RoutedEventArgs e)
        {
            CustomControls.ColorPickerDialog cpd = new CustomControls.ColorPickerDialog();
            CustomControls.ColorPicker cp = (CustomControls.ColorPicker)cpd.FindName("cPicker");
            // FindResource throws if no resource has this key, and the cast fails if it is not a
            // Style, so the picker style must be defined where the dialog can reach it.
            cp.Style = (Style)cpd.FindResource("JalteTorColorPicker");
            cpd.StartingColor = this.titleFillColor;
            cpd.WindowStartupLocation = WindowStartupLocation.Manual;
            // The dialog is placed 500 units to the left of the mouse, but no closer than 50 to
            // the left edge. With the mouse at X 620 it opens at Left 120; at X 300 the result is
            // -200, which is raised to 50.
            System.Windows.Point mPos = Mouse.GetPosition(Application.Current.MainWindow);
            double dLeft = mPos.X - 500;
            if (dLeft < 50)
                dLeft = 50;
            cpd.Left = dLeft;
            cpd.Top = mPos.Y;
            cpd.Title = "Select Fill Color";
            // ShowDialog blocks until the picker closes, so the lines after it run only once the
            // user has finished with the dialog.
            cpd.ShowDialog();
            this.titleFillColor = cpd.SelectedColor;
            // The field and the swatch are separate, so both are updated here; the swatch gets a
            // new brush instead of an edited one.
            TitleFillColorRectangle.Fill = new SolidColorBrush(this.titleFillColor);
            // Changing a field raises no control event, so this is the only call that redraws the
            // title with the new color.
            UpdateTitle();
        }

        private void TitleStrokeColorButton_Click(object sender, RoutedEventArgs e)
        {
            CustomControls.ColorPickerDialog cpd = new CustomControls.ColorPickerDialog();
            CustomControls.ColorPicker cp = (CustomControls.ColorPicker)cpd.FindName("cPicker");
            cp.Style = (Style)cpd.FindResource("JalteTorColorPicker");
            cpd.StartingColor = this.titleStrokeColor;
            cpd.WindowStartupLocation = WindowStartupLocation.Manual;
            System.Windows.Point mPos = Mouse.GetPosition(Application.Current.MainWindow);
            double dLeft = mPos.X - 500;
            if (dLeft < 50)
                dLeft = 50;
            cpd.Left = dLeft;
            cpd.Top = mPos.Y;
            cpd.Title = "Select Stroke Color";
            cpd.ShowDialog();
            this.titleStrokeColor = cpd.SelectedColor;
            TitleStrokeColorRectangle.Fill = new SolidColorBrush(this.titleStrokeColor);
            UpdateTitle();
        }

        private void TitleBackgroundColorButton_Click(object sender, RoutedEventArgs e)
        {
            CustomControls.ColorPickerDialog cpd = new CustomControls.ColorPickerDialog();
            CustomControls.ColorPicker cp = (CustomControls.ColorPicker)cpd.FindName("cPicker");
            // Only the background picker uses the style with an alpha channel, so only the
            // background color can be made partly transparent here.
            cp.Style = (Style)cpd.FindResource("JalteTorColorPickerWithAlpha");
            cpd.StartingColor = this.titleBackgroundColor;
            cpd.WindowStartupLocation = WindowStartupLocation.Manual;
            System.Windows.Point mPos = Mouse.GetPosition(Application.Current.MainWindow);
            double dLeft = mPos.X - 500;
            if (dLeft < 50)
                dLeft = 50;
            cpd.Left = dLeft;
            cpd.Top = mPos.Y;
            cpd.Title = "Select Background Color";
            cpd.ShowDialog();
            this.titleBackgroundColor = cpd.SelectedColor;
            TitleBackgroundColorRectangle.Fill = new SolidColorBrush(this.titleBackgroundColor);
            UpdateTitle();
        }

        private void TitleBaselineSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTitle();
        }

        private void TitleBaselineDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleBaselineSlider.Value -= TitleBaselineSlider.SmallChange;
        }

        private void TitleBaselineIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleBaselineSlider.Value += TitleBaselineSlider.SmallChange;
        }

        private void TitleKerningSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTitle();
        }

        private void TitleKerningDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleKerningSlider.Value -= TitleKerningSlider.SmallChange;
        }

        private void TitleKerningIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleKerningSlider.Value += TitleKerningSlider.SmallChange;
        }
        
        /// <summary>
        /// Double-clicking a label calls a Reset method. Resets that set a slider value rely on
        /// that slider's ValueChanged handler to refresh the title, so if the slider already holds
        /// the default, no event fires and nothing is redrawn.
        /// </summary>
        private void TitleStrokeWidthLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetTitleStrokeWidth();
        }

        /// <summary>
        /// The default stroke width is 10 here, but ResetTitleStrokeColor sets the width to 1, so
        /// the two resets leave different widths.
        /// </summary>
        private void ResetTitleStrokeWidth()
        {
            TitleStrokeWidthSlider.Value = 10;
        }

        private void TitleOpacityLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetTitleOpacity();
        }

        /// <summary>
        /// Full opacity is 100, which suggests a 0 to 100 scale on this slider rather than the 0 to
        /// 1 scale of WPF Opacity.
        /// </summary>
        private void ResetTitleOpacity()
        {
            TitleOpacitySlider.Value = 100;
        }
        
        private void TitleFadeInLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetTitleFadeIn();
        }

        private void ResetTitleFadeIn()
        {
            TitleFadeInSlider.Value = 0;
        }

        private void TitleFadeOutLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetTitleFadeOut();
        }

        private void ResetTitleFadeOut()
        {
            TitleFadeOutSlider.Value = 0;
        }

        private void TitleBaselineLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetTitleBaseline();
        }
        
        /// <summary>
        /// The baseline default is 1.0, not 0, unlike kerning, parallax and the fades.
        /// </summary>
        private void ResetTitleBaseline()
        {
            TitleBaselineSlider.Value = 1.0;
        }

        private void TitleKerningLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetTitleKerning();
        }

        private void ResetTitleKerning()
        {
            TitleKerningSlider.Value = 0.0;
        }

        private void TitleFillLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetTitleFillColor();
        }

        /// <summary>
        /// Unlike the slider resets, the color resets write the field directly, so each one must
        /// repaint its swatch and call UpdateTitle itself.
        /// </summary>
        private void ResetTitleFillColor()
        {
            titleFillColor = Colors.White;
            TitleFillColorRectangle.Fill = new SolidColorBrush(titleFillColor);
            UpdateTitle();
        }

        private void TitleStrokeColorLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetTitleStrokeColor();
        }

        /// <summary>
        /// Also changes the stroke width. That assignment raises
        /// TitleStrokeWidthSlider_ValueChanged, so UpdateTitle can run twice during one reset when
        /// the width was not already 1.
        /// </summary>
        private void ResetTitleStrokeColor()
        {
            titleStrokeColor = Colors.Black;
            TitleStrokeColorRectangle.Fill = new SolidColorBrush(titleStrokeColor);
            // if the stroke is the same color as the fill, nothing will show up
            TitleStrokeWidthSlider.Value = 1; // small stroke/outline
            UpdateTitle();
        }
       
        private void TitleBackgroundColorLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetTitleBackgroundColor();
        }

        private void ResetTitleBackgroundColor()
        {
            titleBackgroundColor = Colors.Black;
            TitleBackgroundColorRectangle.Fill = new SolidColorBrush(titleBackgroundColor);
            UpdateTitle();
        }
      
        private void TitleSizeLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetTitleSize();
        }

        private void ResetTitleSize()
        {
            // The default title size is 144, in whatever units UpdateTitle applies to the slider
            // value.
            TitleSizeSlider.Value = 144;
        }

        private void FontNameLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetTitleFont();
        }

        private void ResetTitleFont()
        {
            // Selecting the first font in the list raises TitleFontComboBox_SelectionChanged, and
            // that handler refreshes the title; if index 0 is already selected, no event fires.
            TitleFontComboBox.SelectedIndex = 0;
        }

        private void TitleParallaxLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetTitleParallax();
        }

        private void ResetTitleParallax()
        {
            TitleParallaxSlider.Value = 0;
        }

        private void TitleParallaxSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTitle();
        }

        /// <summary>
        /// Parallax and the audio controls step by LargeChange, while the other title sliders step
        /// by SmallChange, so a single click moves these sliders further.
        /// </summary>
        private void TitleParallaxDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleParallaxSlider.Value -= TitleParallaxSlider.LargeChange;
        }

        private void TitleParallaxIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            TitleParallaxSlider.Value += TitleParallaxSlider.LargeChange;
        }

        private void AudioLevelLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetAudioLevel();
        }

        /// <summary>
        /// The audio resets return each slider to 0. Its ValueChanged handler then calls
        /// UpdateAudio.
        /// </summary>
        private void ResetAudioLevel()
        {
            AudioLevelSlider.Value = 0;
        }

        private void AudioFadeInLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetAudioFadeIn();
        }

        private void ResetAudioFadeIn()
        {
            AudioFadeInSlider.Value = 0;
        }

        private void AudioFadeOutLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResetAudioFadeOut();
        }

        private void ResetAudioFadeOut()
        {
            AudioFadeOutSlider.Value = 0;
        }

        /// <summary>
        /// Each of the three audio sliders calls UpdateAudio with no arguments, so UpdateAudio
        /// reads all three slider values at once.
        /// </summary>
        private void AudioFadeInSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateAudio();
        }

        private void AudioFadeOutSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateAudio();
        }

        private void AudioLevelSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateAudio();
        }

        /// <summary>
        /// The step lands on the slider's Value; AudioLevelSlider_ValueChanged then calls
        /// UpdateAudio.
        /// </summary>
        private void AudioLevelDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            AudioLevelSlider.Value -= AudioLevelSlider.LargeChange;
        }

        private void AudioLevelIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            AudioLevelSlider.Value += AudioLevelSlider.LargeChange;
        }

        private void AudioFadeInDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            AudioFadeInSlider.Value -= AudioFadeInSlider.LargeChange;
        }

        private void AudioFadeInIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            AudioFadeInSlider.Value += AudioFadeInSlider.LargeChange;
        }

        private void AudioFadeOutDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            AudioFadeOutSlider.Value -= AudioFadeOutSlider.LargeChange;
        }

        private void AudioFadeOutIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            AudioFadeOutSlider.Value += AudioFadeOutSlider.LargeChange;
        }

        /// <summary>
        /// In S_EDIT the button moves to the previous clip or break; in S_IMPORT it jumps to the in
        /// point. In any other workflow state it does nothing.
        /// </summary>
        private void EditPrevButton_Click(object sender, RoutedEventArgs e)
        {
            // EditPrev has its own branch on monitorState, so in S_EDIT the result still depends
            // on which monitor is active.
            if (currentState == WorkflowState.S_EDIT) EditPrev(); // Prev Clip/Break
            else if (currentState == WorkflowState.S_IMPORT) GoToInPoint(); // Set In
        }

        /// <summary>
        /// Unlike Prev and Next, Split does not check the workflow state.
        /// </summary>
        private void EditSplitButton_Click(object sender, RoutedEventArgs e)
        {
            EditSplit(); // Split Clip/Break
        }

        private void EditNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (currentState == WorkflowState.S_EDIT) EditNext(); // Next Clip/Break
            else if (currentState == WorkflowState.S_IMPORT) GoToOutPoint(); // Set Out
        }

        /// <summary>
        /// With the Program or Source monitor active it steps the playlist; with SourceBin active
        /// it goes to the in point. Any other monitor state does nothing. EditPrev passes 1 to
        /// MoveTo and EditNext passes 0, so those two values set the direction.
        /// </summary>
        private void EditPrev()
        {
            if (monitorState == MonitorState.Program || monitorState == MonitorState.Source)
            {
                // The playlist control may not exist yet, and then the call returns quietly
                // instead of throwing.
                if (playListUIControl == null) return;
                playListUIControl.MoveTo(1);
            }
            else if (monitorState == MonitorState.SourceBin)
            {
                GoToInPoint();
            }
        }

        /// <summary>
        /// Acts on the playlist's selected entry, so there must be a selection to split; a null
        /// control is skipped.
        /// </summary>
        private void EditSplit()
        {
            if (playListUIControl == null) return;
            playListUIControl.SplitSelectedEntry();
        }

        /// <summary>
        /// Mirrors EditPrev: 0 goes to MoveTo, and in the SourceBin monitor state it goes to the
        /// out point.
        /// </summary>
        private void EditNext()
        {
            if (monitorState == MonitorState.Program || monitorState == MonitorState.Source)
            {
                if (playListUIControl == null) return;
                playListUIControl.MoveTo(0);
            }
            else if (monitorState == MonitorState.SourceBin)
            {
                GoToOutPoint();
            }
        }

        /// <summary>
        /// SetResourceReference stores a dynamic reference instead of a fixed brush, so a later
        /// change to InOutGrayHoverBrush in the resources reaches the button. Leave restores
        /// InOutGrayTextBrush; the Split and Next pairs below do the same.
        /// </summary>
        private void EditPrevButton_MouseEnter(object sender, MouseEventArgs e)
        {
            EditPrevButton.SetResourceReference(Control.ForegroundProperty, "InOutGrayHoverBrush");
        }

        private void EditPrevButton_MouseLeave(object sender, MouseEventArgs e)
        {
            EditPrevButton.SetResourceReference(Control.ForegroundProperty, "InOutGrayTextBrush");
        }

        private void EditSplitButton_MouseEnter(object sender, MouseEventArgs e)
        {
            EditSplitButton.SetResourceReference(Control.ForegroundProperty, "InOutGrayHoverBrush");
        }

        private void EditSplitButton_MouseLeave(object sender, MouseEventArgs e)
        {
            EditSplitButton.SetResourceReference(Control.ForegroundProperty, "InOutGrayTextBrush");
        }

        private void EditNextButton_MouseEnter(object sender, MouseEventArgs e)
        {
            EditNextButton.SetResourceReference(Control.ForegroundProperty, "InOutGrayHoverBrush");
        }

        private void EditNextButton_MouseLeave(object sender, MouseEventArgs e)
        {
            EditNextButton.SetResourceReference(Control.ForegroundProperty, "InOutGrayTextBrush");
        }

        /// <summary>
        /// The video fade buttons step by LargeChange. The refresh comes from the slider's
        /// ValueChanged handler, which calls UpdateVideo.
        /// </summary>
        private void VideoFadeInDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            VideoFadeInSlider.Value -= VideoFadeInSlider.LargeChange;
        }

        private void VideoFadeInIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            VideoFadeInSlider.Value += VideoFadeInSlider.LargeChange;
        }

        private void VideoFadeOutDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            VideoFadeOutSlider.Value -= VideoFadeOutSlider.LargeChange;
        }

        private void VideoFadeOutIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            VideoFadeOutSlider.Value += VideoFadeOutSlider.LargeChange;
        }

        private void VideoAudioLevelLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            VideoAudioLevelSlider.Value = 0;
        }

        private void VideoAudioLevelSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Besides calling UpdateVideo, this handler writes the raw value into the text block with
        /// the current culture's default format, with no rounding, so a value of 2.5 shows as 2.5
        /// and any fractional step shows in full.
        /// </summary>
        private void VideoAudioLevelSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double dValue = VideoAudioLevelSlider.Value;
            VideoAudioLevelValue.Text = dValue.ToString();
            UpdateVideo();
        }

        /// <summary>
        /// Stepping through the handler above updates both the text and the video settings.
        /// </summary>
        private void VideoAudioLevelDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            VideoAudioLevelSlider.Value -= VideoAudioLevelSlider.LargeChange;
        }

        private void VideoAudioLevelIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            VideoAudioLevelSlider.Value += VideoAudioLevelSlider.LargeChange;
        }

        /// <summary>
        /// These video resets go to the slider's Minimum, taken from the slider itself, while the
        /// audio level resets to a fixed 0.
        /// </summary>
        private void VideoAudioFadeInLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            VideoAudioFadeInSlider.Value = VideoAudioFadeInSlider.Minimum;
        }

        private void VideoAudioFadeInSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void VideoAudioFadeInSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            VideoAudioFadeInSlider.Value = VideoAudioFadeInSlider.Minimum;
        }

        private void VideoAudioFadeInDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            VideoAudioFadeInSlider.Value -= VideoAudioFadeInSlider.LargeChange;
        }

        private void VideoAudioFadeInIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            VideoAudioFadeInSlider.Value += VideoAudioFadeInSlider.LargeChange;
        }

        private void VideoAudioFadeOutLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            VideoAudioFadeOutSlider.Value = VideoAudioFadeOutSlider.Minimum;
        }

        private void VideoAudioFadeOutSilder_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// The video fade sliders and the audio fade-out slider all call UpdateVideo, so
        /// UpdateVideo has to read every one of these sliders itself.
        /// </summary>
        private void VideoAudioFadeOutSilder_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateVideo();
        }

        private void VideoAudioFadeOutDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            VideoAudioFadeOutSlider.Value -= VideoAudioFadeOutSlider.LargeChange;
        }

        private void VideoAudioFadeOutIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            VideoAudioFadeOutSlider.Value += VideoAudioFadeOutSlider.LargeChange;
        }

        private void VideoFadeInLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            VideoFadeInSlider.Value = VideoFadeInSlider.Minimum;
        }

        private void VideoFadeInSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void VideoFadeInSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateVideo();
        }

        private void VideoFadeOutLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            VideoFadeOutSlider.Value = VideoFadeOutSlider.Minimum;
        }
       
        private void VideoFadeOutSilder_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void VideoFadeOutSilder_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateVideo();
        }

        /// <summary>
        /// No UpdateVideo call is made here; each assignment relies on its slider's ValueChanged
        /// handler. Sliders that already hold these values raise no event.
        /// </summary>
        private void DefaultAF_Click(object sender, RoutedEventArgs e)
        {
            VideoAudioFadeInSlider.Value    = VideoAudioFadeInSlider.Minimum;
            VideoAudioFadeOutSlider.Value   = VideoAudioFadeOutSlider.Minimum;
            VideoAudioLevelSlider.Value     = 0;
        }

        /// <summary>
        /// Restores every video setting at once: both fades, both speed sliders, reverse and
        /// optical flow.
        /// </summary>
        private void DefaultVF_Click(object sender, RoutedEventArgs e)
        {
            // The counter is raised around the batch of assignments, each of which can raise its
            // own change event. Because it counts up and down, rather than being set and cleared,
            // a raise by an outer caller is not undone here.
            updateInhibit++;

            VideoFadeInSlider.Value             = VideoFadeInSlider.Minimum;
            VideoFadeOutSlider.Value            = VideoFadeOutSlider.Minimum;
            VideoPlaySpeedSlider.Value          = 1;
            VideoSpeedRatioSlider.Value         = 1;
            ReverseCheckBox.IsChecked           = false;
            EnableOpticalFlowCheckBox.IsChecked = false;

            // Lowered before the explicit refresh, so UpdateVideo runs with updateInhibit back at
            // the level it had on entry and applies every reset value together.
            updateInhibit--;
            UpdateVideo();
            // The speed and edit UIs are refreshed after the video settings so they reflect the
            // reset speed, reverse and optical flow values. The true argument is passed the same
            // way to both calls.
            UpdatePlaySpeedUI(true);
            UpdateEditUI(true);
        }

        private void VideoAudioFadeInSilder_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            UpdateVideo();

        }

        private void VideoPlaySpeedLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The flag is set before the slider value changes, so any code run by that
            // assignment's ValueChanged event can already see that the change came from this
            // double-click.
            speedLabelDoubleClicked = true;
            VideoPlaySpeedSlider.Value = 1;
        }

    }
}
