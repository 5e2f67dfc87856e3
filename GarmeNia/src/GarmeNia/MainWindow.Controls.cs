/*
 * Handles the main window's editing controls: curve and clip controls, framing sliders and step
 * buttons, overlay-tool settings, eye selection, the presets list, menu commands and still export.
 * The shared counter updateInhibit is raised around any code that sets controls itself, so
 * handlers that check it ignore those changes. Most handlers write a value into currentMetadata or
 * into @global and then call UpdateMetadata or UpdateOverrideMetadata, followed by RefreshVideo.
 * Reset methods only set controls under the inhibit, so their caller must then call
 * UpdateMetadata(true) and RefreshVideo, as the label double-click handlers do.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using VelsaDex;
using System.Windows.Media;

namespace GarmeNia
{
    // Control UI interaction.
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Moves the split slider back to 0 with updateInhibit raised, so handlers that check the
        /// counter ignore the change and the caller decides when to push metadata.
        /// </summary>
        private void SplitReset()
        {
            updateInhibit++;
            SplitSlider.Value = 0;
            updateInhibit--;
        }

        /// <summary>
        /// Returns the saturation clip slider to 1 under the same inhibit pattern as SplitReset. It
        /// does not update metadata itself.
        /// </summary>
        private void SatClipReset()
        {
            updateInhibit++;
            SatClipSlider.Value = 1;
            updateInhibit--;
        }

        /// <summary>
        /// Like every label double-click reset in this file, this passes true to UpdateMetadata,
        /// while slider and combo handlers call it with no argument.
        /// </summary>
        private void SatClipLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SatClipReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Copies the three default output-curve fields of currentMetadata into the live fields and
        /// mirrors them into the combo box, the power text box and its visibility. It does nothing
        /// until a clip's metadata exists.
        /// </summary>
        private void OutputCurveReset()
        {
            if (currentMetadata == null)
            {
                return;
            }
            updateInhibit++;
            currentMetadata.outputCurve = currentMetadata.defaultOutputCurve;
            currentMetadata.outputCurvePower = currentMetadata.defaultOutputCurvePower;
            currentMetadata.outputCurvePowerEnabled = currentMetadata.defaultOutputCurvePowerEnabled;
            OutputCurveComboBox.SelectedIndex = currentMetadata.defaultOutputCurve;
            // The default power always uses the Xpt0 format here, while OutputCurveLostFocus picks
            // one of three formats by magnitude.
            OutputCurvePower.Text = String.Format(TextBoxFormatStringXpt0, currentMetadata.defaultOutputCurvePower);
            // The power box is shown only when the power curve is enabled. Hidden, unlike
            // Collapsed, keeps the box's layout space, so the surrounding controls do not move.
            if (currentMetadata.outputCurvePowerEnabled)
            {
                OutputCurvePower.Visibility = Visibility.Visible;
            }
            else
            {
                OutputCurvePower.Visibility = Visibility.Hidden;
            }
            updateInhibit--;
        }

        private void OutputCurveLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OutputCurveReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Combo selection changes go straight to UpdateMetadata and RefreshVideo. This handler has
        /// no updateInhibit check of its own.
        /// </summary>
        private void InputCurveComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void OutputCurveComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void InputCurveText_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void InputCurveKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Commits the typed input-curve power when the box loses focus, but only when no inhibit
        /// is active. Text that does not parse becomes 0, so the starting value 1 is always
        /// replaced. The value is then reformatted by size: 10 or more uses Xpt0, from 1 up to 10
        /// uses Xpt1, and anything below 1, including 0 and negatives, uses Xpt2. For example,
        /// typing "abc" yields 0 and takes the Xpt2 branch.
        /// </summary>
        private void InputCurveLostFocus(object sender, RoutedEventArgs e)
        {
            if (InputCurvePower != null && updateInhibit == 0)
            {
                // Raised while the text is rewritten, so any handler that checks the counter
                // ignores the rewrite. It is lowered again before the metadata update and the
                // refresh run.
                updateInhibit++;
                double value = 1;
                try
                {
                    // Double.Parse uses the current culture, so the decimal separator the user
                    // types must match it.
                    value = Double.Parse(InputCurvePower.Text);
                }
                catch (System.Exception)
                {
                    value = 0;
                }
                if (value >= 10)
                {
                    InputCurvePower.Text = String.Format(TextBoxFormatStringXpt0, value);
                }
                else if (value >= 1)
                {
                    InputCurvePower.Text = String.Format(TextBoxFormatStringXpt1, value);
                }
                else
                {
                    InputCurvePower.Text = String.Format(TextBoxFormatStringXpt2, value);
                }
                // The formatted text is parsed back rather than storing the raw value, so the
                // stored power carries the same rounding the user sees.
                currentMetadata.inputCurvePower = Double.Parse(InputCurvePower.Text);
                updateInhibit--;
                UpdateMetadata();
                RefreshVideo();
            }
        }
      
        private void OutputCurveKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Works the same way as InputCurveLostFocus, with the same three magnitude bands and the
        /// same fallback to 0, but writes outputCurvePower.
        /// </summary>
        private void OutputCurveLostFocus(object sender, RoutedEventArgs e)
        {
            if (OutputCurvePower != null && updateInhibit == 0)
            {
                updateInhibit++;
                double value = 1;
                try
                {
                    value = Double.Parse(OutputCurvePower.Text);
                }
                catch (System.Exception)
                {
                    value = 0;
                }
                if (value >= 10)
                {
                    OutputCurvePower.Text = String.Format(TextBoxFormatStringXpt0, value);
                }
                else if (value >= 1)
                {
                    OutputCurvePower.Text = String.Format(TextBoxFormatStringXpt1, value);
                }
                else
                {
                    OutputCurvePower.Text = String.Format(TextBoxFormatStringXpt2, value);
                }
                currentMetadata.outputCurvePower = Double.Parse(OutputCurvePower.Text);
                updateInhibit--;
                UpdateMetadata();
                RefreshVideo();
            }
        }

        private void OutputCurveText_TextChanged(object sender, TextChangedEventArgs e)
        {
        }


        /// <summary>
        /// Calls LKReset and then pushes metadata without the true argument that the label
        /// double-click resets pass.
        /// </summary>
        private void DefaultLK_Click(object sender, RoutedEventArgs e)
        {
            LKReset();
            UpdateMetadata();
            RefreshVideo();
        }

        private void DefaultWS_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuBackgroundRectangle_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void MainMenu_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// When the focused element's exact runtime type is TextBox (a subclass would not match),
        /// the key is left unhandled so typing reaches the box. Any other key goes to
        /// HandleKeyDown.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.FocusedElement.GetType() == (new TextBox()).GetType())
            {
                e.Handled = false;
                return;
            }
            HandleKeyDown(sender, e);

        }

        /// <summary>
        /// Applies the same TextBox exception as Window_KeyDown, so keys pressed while the slider
        /// has focus reach the shared shortcut handling.
        /// </summary>
        private void MediaSlider_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.FocusedElement.GetType() == (new TextBox()).GetType())
            {
                e.Handled = false;
                return;
            }
            HandleKeyDown(sender, e);
        }

        private void ExportBaseNameTextBox_KeyDown(object sender, KeyEventArgs e)
        {

        }
   
        private void OutputBaseNameTextBox_KeyDown(object sender, KeyEventArgs e)
        {

        }
 
        /// <summary>
        /// Unlike the curve combos, this also calls UpdateEditUI(true) between the metadata update
        /// and the refresh, so the edit controls are rebuilt after the format changes.
        /// </summary>
        private void PreformattedComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateMetadata();
            UpdateEditUI(true);
            RefreshVideo();
        }
    
        /// <summary>
        /// Uses the same three-step sequence as PreformattedComboBox_SelectionChanged.
        /// </summary>
        private void DemosaicComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateMetadata();
            UpdateEditUI(true);
            RefreshVideo();
        }

        /// <summary>
        /// Maps the combo index onto the look list. Index 0 means no look, stored as the name
        /// "None" with CRC 0, and index n means FoundLooks element n-1. For example, SelectedIndex
        /// 3 takes FoundLooks[2].
        /// </summary>
        private void LookComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (currentMetadata == null || updateInhibit > 0)
            {
                return;
            }
            try
            {
                // A negative index, which means no selection, returns from inside the try block
                // and so skips the metadata update below.
                if (LookComboBox.SelectedIndex < 0)
                {
                    return;
                }
                LookComboBox.IsEnabled = true;
                if (LookComboBox.SelectedIndex == 0)
                {
                    currentMetadata.lookName = "None";
                    currentMetadata.lookCRC = 0;
                }
                else
                {
                    // The index is shifted by one because combo slot 0 is the "None" entry.
                    CFLook look = (CFLook)FoundLooks.ToArray().ElementAt(LookComboBox.SelectedIndex - 1);
                    currentMetadata.lookName = look.name;
                    currentMetadata.lookCRC = look.crc;
                }
            }
            catch
            {
            }
            // Any exception in the lookup is swallowed above, and the update then runs with
            // whatever look fields were already stored.
            UpdateMetadata();
            RefreshVideo();
        }

        private void UpdateEditGlobalsUI()
        {
            if (mediaPlayer == null)
            {
                return;
            }
            updateInhibit++;
            ToolsEnabledEye.IsChecked = @global.tools;
            if (ToolsComboBox.SelectedIndex < @global.max_tools)
            {
                ToolEnabled.IsChecked = @global.toolActive[ToolsComboBox.SelectedIndex];
                // Placement is compared against the sum of two flags, while the corner click
                // handlers store a bitwise OR. The two agree whenever the flag values share no
                // bits. Any value that matches none of the first three cases checks BL.
                if (@global.toolPlacement[ToolsComboBox.SelectedIndex] == @global.PLACE_TOP + @global.PLACE_LEFT)
                {
                    TL.IsChecked = true;
                }
                else if (@global.toolPlacement[ToolsComboBox.SelectedIndex] == @global.PLACE_TOP + @global.PLACE_RIGHT)
                {
                    TR.IsChecked = true;
                }
                else if (@global.toolPlacement[ToolsComboBox.SelectedIndex] == @global.PLACE_BOTTOM + @global.PLACE_RIGHT)
                {
                    BR.IsChecked = true;
                }
                else
                {
                    BL.IsChecked = true;
                }
                ToolSizeSlider.Value = @global.toolSize[ToolsComboBox.SelectedIndex];
                ToolAlphaSlider.Value = @global.toolAlpha[ToolsComboBox.SelectedIndex];
                ToolAlphaNum.Content = @global.toolAlpha[ToolsComboBox.SelectedIndex].ToString();
                // Tool index 3 shows its size in tenths of a percent: 55 displays as "5.5%". The
                // value 100 is special-cased so it reads "10%" rather than the "10.0%" the format
                // would give. Every other tool shows its raw integer size.
                if (ToolsComboBox.SelectedIndex == 3)
                {
                    if (@global.toolSize[ToolsComboBox.SelectedIndex] == 100)
                    {
                        ToolSizeNum.Content = "10%";
                    }
                    else
                    {
                        ToolSizeNum.Content = (@global.toolSize[ToolsComboBox.SelectedIndex] / 10.0).ToString("0.0") + "%";
                    }
                }
                else
                {
                    ToolSizeNum.Content = @global.toolSize[ToolsComboBox.SelectedIndex].ToString();
                }
            }
            updateInhibit--;
        }

        /// <summary>
        /// Switching tools reloads that tool's stored settings into the shared controls.
        /// </summary>
        private void ToolsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateEditGlobalsUI();
        }

        /// <summary>
        /// Stores the bottom-right flag pair for the selected tool and pushes the override
        /// metadata. The video is refreshed only when a clip's metadata is loaded. BL, TR and TL
        /// differ only in their flags.
        /// </summary>
        private void BR_Click(object sender, RoutedEventArgs e)
        {
            if (ToolsComboBox.SelectedIndex < @global.max_tools)
            {
                @global.toolPlacement[ToolsComboBox.SelectedIndex] = @global.PLACE_BOTTOM | @global.PLACE_RIGHT;
            }
            UpdateOverrideMetadata();
            if (currentMetadata != null)
            {
                RefreshVideo();
            }
        }

        private void BL_Click(object sender, RoutedEventArgs e)
        {
            if (ToolsComboBox.SelectedIndex < @global.max_tools)
            {
                @global.toolPlacement[ToolsComboBox.SelectedIndex] = @global.PLACE_BOTTOM | @global.PLACE_LEFT;
            }
            UpdateOverrideMetadata();
            if (currentMetadata != null)
            {
                RefreshVideo();
            }
        }

        private void TR_Click(object sender, RoutedEventArgs e)
        {
            if (ToolsComboBox.SelectedIndex < @global.max_tools)
            {
                @global.toolPlacement[ToolsComboBox.SelectedIndex] = @global.PLACE_TOP | @global.PLACE_RIGHT;
            }
            UpdateOverrideMetadata();
            if (currentMetadata != null)
            {
                RefreshVideo();
            }
        }

        private void TL_Click(object sender, RoutedEventArgs e)
        {
            if (ToolsComboBox.SelectedIndex < @global.max_tools)
            {
                @global.toolPlacement[ToolsComboBox.SelectedIndex] = @global.PLACE_TOP | @global.PLACE_LEFT;
            }
            UpdateOverrideMetadata();
            if (currentMetadata != null)
            {
                RefreshVideo();
            }
        }

        private void ToolEnableCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (ToolsComboBox.SelectedIndex < @global.max_tools)
            {
                @global.toolActive[ToolsComboBox.SelectedIndex] = ToolEnabled.IsChecked == true ? true : false;
                if (ToolEnabled.IsChecked == true && ToolsEnabledEye.IsChecked == false)
                {
                    ToolsEnabledEye.IsChecked = true;
                    @global.tools = true;
                }
                else
                {
                    int n = 0;
                    for (int i = 0; i < @global.max_tools; i++)
                    {
                        n += @global.toolActive[i] ? 1 : 0;
                    }
                    if (n == 0)
                    {
                        @global.tools = false;
                        ToolsEnabledEye.IsChecked = false;
                    }
                }
            }
            UpdateOverrideMetadata();
            if (currentMetadata != null)
            {
                RefreshVideo();
            }
        }

        /// <summary>
        /// The slider value is truncated by the int cast, so 37.8 is stored as 37.
        /// UpdateEditGlobalsUI then rewrites the labels under the inhibit.
        /// </summary>
        private void ToolSizeSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (updateInhibit > 0)
            {
                return;
            }
            if (ToolsComboBox.SelectedIndex < @global.max_tools)
            {
                @global.toolSize[ToolsComboBox.SelectedIndex] = (int)ToolSizeSlider.Value;
            }
            UpdateEditGlobalsUI();
            UpdateOverrideMetadata();
            if (currentMetadata != null)
            {
                RefreshVideo();
            }
        }

        /// <summary>
        /// Does the same as ToolSizeSlider_MouseUp, but for the alpha value.
        /// </summary>
        private void ToolAlphaSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (updateInhibit > 0)
            {
                return;
            }
            if (ToolsComboBox.SelectedIndex < @global.max_tools)
            {
                @global.toolAlpha[ToolsComboBox.SelectedIndex] = (int)ToolAlphaSlider.Value;
            }
            UpdateEditGlobalsUI();
            UpdateOverrideMetadata();
            if (currentMetadata != null)
            {
                RefreshVideo();
            }
        }

        /// <summary>
        /// Turning the master on when no tool is active re-enables tool 0. Its checkbox is ticked
        /// only if tool 0 is the one on screen. Turning the master off leaves each toolActive flag
        /// unchanged, so turning it back on restores the same set.
        /// </summary>
        private void ToolsEnabledEye_Click(object sender, RoutedEventArgs e)
        {
            if (ToolsEnabledEye.IsChecked == true)
            {
                @global.tools = true;
                int numEnabled = 0;
                for (int i = 0; i < @global.max_tools; i++)
                {
                    numEnabled += @global.toolActive[i] ? 1 : 0;
                }
                if (numEnabled == 0)
                {
                    // All were disabled.  Turn the first one back on
                    @global.toolActive[0] = true;
                    if (ToolsComboBox.SelectedIndex == 0)
                    {
                        ToolEnabled.IsChecked = true;
                    }
                }
                UpdateOverrideMetadata();
                if (currentMetadata != null)
                {
                    RefreshVideo();
                }
            }
            else
            {
                @global.tools = false;
            }
            // This push-and-refresh runs on both branches, after the one already done in the "on"
            // branch.
            UpdateOverrideMetadata();
            if (currentMetadata != null)
            {
                RefreshVideo();
            }
        }

        /// <summary>
        /// The inhibit check breaks the loop formed by the UpdateEditGlobalsUI call below, which
        /// sets this slider's Value again with updateInhibit raised.
        /// </summary>
        private void ToolAlphaSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (updateInhibit > 0)
            {
                return;
            }
            if (ToolsComboBox.SelectedIndex < @global.max_tools)
            {
                @global.toolAlpha[ToolsComboBox.SelectedIndex] = (int)ToolAlphaSlider.Value;
            }
            UpdateEditGlobalsUI();
            UpdateOverrideMetadata();
            if (currentMetadata != null)
            {
                RefreshVideo();
            }
        }

        /// <summary>
        /// Applies the same inhibit-guarded commit as the alpha handler, for toolSize. A drag fires
        /// this on every change, and MouseUp repeats the final write.
        /// </summary>
        private void ToolSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (updateInhibit > 0)
            {
                return;
            }
            if (ToolsComboBox.SelectedIndex < @global.max_tools)
            {
                @global.toolSize[ToolsComboBox.SelectedIndex] = (int)ToolSizeSlider.Value;
            }
            UpdateEditGlobalsUI();
            UpdateOverrideMetadata();
            if (currentMetadata != null)
            {
                RefreshVideo();
            }
        }

        /// <summary>
        /// Resets the centre offset and pushes metadata with the true argument, like the other
        /// label resets.
        /// </summary>
        private void FrameOffsetDCenterLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameOffsetDCenterReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        private void FrameOffsetDWidthLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameOffsetDWidthReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Every value change, including one made by the step buttons below, pushes metadata and
        /// refreshes the video.
        /// </summary>
        private void FrameOffsetDCenterSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void FrameOffsetDCenterSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void FrameOffsetDWidthSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void FrameOffsetDWidthSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// The step size follows the slider span: a span under 10 gives 1, under 100 gives 10, and
        /// otherwise 100. That base is multiplied by FRAMING_INCREMENT_LARGE when either Shift key
        /// is held and by FRAMING_INCREMENT_SMALL otherwise. For example, Minimum -50 and Maximum
        /// 50 give a span of 100, so the base is 100. The WPF slider clamps the result to its
        /// range, and its ValueChanged handler commits it.
        /// </summary>
        private void FrameOffsetDCenterDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            double range = FrameOffsetDCenterSlider.Maximum - FrameOffsetDCenterSlider.Minimum;
            if (range < 10)
            {
                range = 1;
            }
            else if (range < 100)
            {
                range = 10;
            }
            else
            {
                range = 100;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetDCenterSlider.Value -= FRAMING_INCREMENT_LARGE * range;
            }
            else
            {
                FrameOffsetDCenterSlider.Value -= FRAMING_INCREMENT_SMALL * range;
            }
        }

        /// <summary>
        /// Uses the same span buckets and Shift rule as the decrement button, but adds the step.
        /// </summary>
        private void FrameOffsetDCenterIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            double range = FrameOffsetDCenterSlider.Maximum - FrameOffsetDCenterSlider.Minimum;
            if (range < 10)
            {
                range = 1;
            }
            else if (range < 100)
            {
                range = 10;
            }
            else
            {
                range = 100;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetDCenterSlider.Value += FRAMING_INCREMENT_LARGE * range;
            }
            else
            {
                FrameOffsetDCenterSlider.Value += FRAMING_INCREMENT_SMALL * range;
            }
        }

        /// <summary>
        /// Uses the same bucketing as the centre buttons, applied to the width slider's own span.
        /// </summary>
        private void FrameOffsetDWidthDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            double range = FrameOffsetDWidthSlider.Maximum - FrameOffsetDWidthSlider.Minimum;
            if (range < 10)
            {
                range = 1;
            }
            else if (range < 100)
            {
                range = 10;
            }
            else
            {
                range = 100;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetDWidthSlider.Value -= FRAMING_INCREMENT_LARGE * range;
            }
            else
            {
                FrameOffsetDWidthSlider.Value -= FRAMING_INCREMENT_SMALL * range;
            }
        }

        /// <summary>
        /// Uses the same span buckets and Shift rule as the width decrement button, but adds the
        /// step.
        /// </summary>
        private void FrameOffsetDWidthIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            double range = FrameOffsetDWidthSlider.Maximum - FrameOffsetDWidthSlider.Minimum;
            if (range < 10)
            {
                range = 1;
            }
            else if (range < 100)
            {
                range = 10;
            }
            else
            {
                range = 100;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                FrameOffsetDWidthSlider.Value += FRAMING_INCREMENT_LARGE * range;
            }
            else
            {
                FrameOffsetDWidthSlider.Value += FRAMING_INCREMENT_SMALL * range;
            }
        }

        /// <summary>
        /// Changes which eye is edited. ChannelsToDelta(3) runs before the channel field changes,
        /// and ChannelsToAbsolute runs with the new channel afterwards. Index 0 selects channel 0,
        /// index 2 selects channel 2, and index 1 or any other value selects channel 1. When
        /// DisplayFormatComboBox's index is below 2, a single eye sets channelActive to 1 and both
        /// eyes set it to 2; channelMix is cleared in both cases.
        /// </summary>
        private void EyeControlComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (currentMetadata == null || updateInhibit > 0)
            {
                return;
            }
            currentMetadata.ChannelsToDelta(3);
            switch (EyeControlComboBox.SelectedIndex)
            {
                case 0:
                    // left
                    if (DisplayFormatComboBox.SelectedIndex < 2)
                    {
                        @global.channelActive = 1;
                        @global.channelMix = 0;
                        UpdateDisplayFormatComboBox();
                    }
                    channel = 0;
                    break;
                case 1:
                // The default label shares case 1, so an unexpected index such as -1 falls back to
                // channel 1.
                default:
                    // right
                    if (DisplayFormatComboBox.SelectedIndex < 2)
                    {
                        @global.channelActive = 1;
                        @global.channelMix = 0;
                        UpdateDisplayFormatComboBox();
                    }
                    channel = 1;
                    break;
                case 2:
                    // both
                    if (DisplayFormatComboBox.SelectedIndex < 2)
                    {
                        @global.channelActive = 2;
                        @global.channelMix = 0;
                        UpdateDisplayFormatComboBox();
                    }
                    channel = 2;
                    break;
            }
            currentMetadata.ChannelsToAbsolute(channel);
            UpdateOverrideMetadata();
            UpdateEditUI(true);
            RefreshVideo();
        }

        /// <summary>
        /// One list box serves two preset lists, and comparing ItemsSource by reference decides
        /// which branch runs. In the metadata branch, a selected preset is applied to
        /// currentMetadata, and for a source-bin asset the clip metadata is updated too. Clearing
        /// the selection only resets the name box and shows the Add button.
        /// </summary>
        private void PresetsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PresetsListBox.ItemsSource == metadataPresetList)
            {
                // Custom color presets
                if (currentMetadata == null || updateInhibit > 0)
                {
                    return;
                }
                try
                {
                    if (PresetsListBox.SelectedIndex < 0)
                    {
                        NewPresetNameText.Text = "";
                        AddNewPresetButton.Visibility = Visibility.Visible;
                        DeletePresetButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        SerialMetadataPresetItem preset = ((MetadataPresetItem)PresetsListBox.SelectedItem).Serialized();
                        NewPresetNameText.Text = preset.presetName;
                        AddNewPresetButton.Visibility = Visibility.Collapsed;
                        DeletePresetButton.Visibility = Visibility.Visible;
                        currentMetadata.ApplyPreset(preset);
                        if (playListAssetEditing != null && playListAssetEditing.RepresentsSourceBinAsset())
                        {
                            currentMetadata.UpdateClipMetadata();
                        }
                    }
                }
                catch (System.Exception)
                {

                }
                // Rebuilding the list can change the selection, which re-enters this handler. The
                // raised counter makes that re-entry return at the check above.
                updateInhibit++;
                UpdateMetadataPresetsList();
                updateInhibit--;
                // inhibitAddingKeyframes stays raised across the UI rebuild, the playback stop and
                // the metadata update, and is lowered before the refresh.
                inhibitAddingKeyframes++;
                UpdateEditUI(true);
                StopPlay(true, true);
                UpdateMetadata();
                inhibitAddingKeyframes--;
                RefreshVideo();
            }
            else if (PresetsListBox.ItemsSource == titlePresetList)
            {
                // Title Presets
                TitlePresetItem preset = (TitlePresetItem)PresetsListBox.SelectedItem;
                // A null selection in the title list only resets the name box and buttons. No
                // title field is touched.
                if (preset == null)
                {
                    // No preset
                    // Reset any UI that needs to be affected by No Preset being selected.
                    NewPresetNameText.Text = "";
                    AddNewPresetButton.Visibility = Visibility.Visible;
                    DeletePresetButton.Visibility = Visibility.Collapsed;
                    return;
                }
                try
                {
                    if (PresetsListBox.SelectedIndex < 0)
                    {
                        NewPresetNameText.Text = "";
                        AddNewPresetButton.Visibility = Visibility.Visible;
                        DeletePresetButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        NewPresetNameText.Text = preset.presetName;
                        AddNewPresetButton.Visibility = Visibility.Collapsed;
                        DeletePresetButton.Visibility = Visibility.Visible;
                    }
                }
                catch (System.Exception)
                {

                }
                // The preset's size, colours, stroke, opacity, baseline and kerning are copied
                // into the title controls while the inhibit is raised. UpdateTitle runs once after
                // the counter is lowered.
                updateInhibit++;

                // font size
                TitleSizeSlider.Value = preset.fontSize;

                // fill color
                titleFillColor = preset.fillColor;
                TitleFillColorRectangle.Fill = new SolidColorBrush(titleFillColor);

                // stroke color
                titleStrokeColor = preset.strokeColor;
                TitleStrokeColorRectangle.Fill = new SolidColorBrush(titleStrokeColor);

                // background color
                titleBackgroundColor = preset.backgroundColor;
                TitleBackgroundColorRectangle.Fill = new SolidColorBrush(titleBackgroundColor);

                // stroke width
                TitleStrokeWidthSlider.Value = preset.strokeWidth;

                // opacity
                TitleOpacitySlider.Value = preset.opacity;

                // baseline
                TitleBaselineSlider.Value = preset.baseline;

                // kerning
                TitleKerningSlider.Value = preset.kerning;

                // fontPath
                string tmpPath = preset.fontPath.Replace('\\', '/');
                // Finds the font entry whose GlyphTypeface FontUri.AbsolutePath equals the
                // preset's font path, ignoring case. Backslashes are turned into forward slashes
                // first because a URI path uses forward slashes. If no entry matches, the index
                // stays -1 and the font selection is cleared.
                int count = TitleFontComboBox.Items.Count;
                ComboBoxItem comboBoxItem = null;
                int Index = -1;
                for (int i = 0; i < count; ++i)
                {
                    comboBoxItem = (ComboBoxItem)TitleFontComboBox.Items.GetItemAt(i);

                    if (comboBoxItem.Tag != null && tmpPath != null)
                    {
                        GlyphTypeface ttfTag = comboBoxItem.Tag as GlyphTypeface;
                        string tagStr = ttfTag.FontUri.AbsolutePath;

                        if (tagStr.Equals(tmpPath, StringComparison.OrdinalIgnoreCase))
                        {
                            Index = i;
                            break;
                        }
                    }
                }
                TitleFontComboBox.SelectedIndex = Index;

                updateInhibit--;

                UpdateTitle(false);

            }
        }

        /// <summary>
        /// Returns every edit setting to its default. Each reset shown in this file only sets
        /// controls under the inhibit, and a single metadata update and refresh follow. Clearing
        /// the preset selection comes last. If a preset was selected, this raises SelectionChanged,
        /// and when the metadata list is shown with a clip loaded, that handler restores the name
        /// box and buttons and runs its own update sequence.
        /// </summary>
        private void ResetPresetButton_Click(object sender, RoutedEventArgs e)
        {
            VerticalReset();
            HorizontalReset();
            SkewReset();
            FrameOffsetZReset();
            FrameOffsetXReset();
            FrameOffsetYReset();
            FrameOffsetRReset();
            FrameOffsetFReset();
            FrameOffsetHReset();
            FrameOffsetDReset();
            FrameOffsetDCenterReset();
            FrameOffsetDWidthReset();
            VignetteRReset();
            VignetteWReset();
            VignetteLReset();
            KelvinReset();
            TintReset();
            ExposureReset();
            ContrastReset();
            SaturationReset();
            SharpenReset();
            FrameFlipReset();
            LensStyleReset();
            MaskingReset();
            DZoomReset();
            RedWBReset();
            GrnWBReset();
            BluWBReset();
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
            InputCurveReset();
            OutputCurveReset();
            SatClipReset();
            KeystoneReset();
            DepthTiltReset();
            MaskLReset();
            MaskRReset();
            LKReset();
            PresetsReset();
            UpdateMetadata();
            RefreshVideo();
            PresetsListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// The flag is set before the call, so the tutorial is shown.
        /// </summary>
        private void LaunchImportTutorialMenuItem_Click(object sender, RoutedEventArgs e)
        {
            bShowImportTutorial = true;
            ShowImportTutorial();
        }

        /// <summary>
        /// Sets the template tutorial flag before LoadTemplate runs.
        /// </summary>
        private void LaunchEditTutorialMenuItem_Click(object sender, RoutedEventArgs e)
        {
            bShowTemplateTutorial = true;
            LoadTemplate();
        }

        private void DeviceListMenuItem_Click(object sender, RoutedEventArgs e)
        {
            LaunchDeviceWindow();
        }

        /// <summary>
        /// The export window opens only in the S_EDIT workflow state; in any other state the
        /// command does nothing.
        /// </summary>
        private void ExportMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (currentState == WorkflowState.S_EDIT)
            {
                OpenExportWindow();
            }
        }

        private void ExportStillImageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ExportStillImage();
        }

        /// <summary>
        /// Chooses what to export from the monitor state. Source and source-bin export the asset
        /// being edited, and Program exports the whole playlist. A playlist that fails its
        /// exportability check gets the count of entries that need replacing, shows the replacement
        /// window and exports nothing. Any other state, or a missing asset or playlist, returns
        /// without showing the dialog.
        /// </summary>
        private unsafe void ExportStillImage()
        {
            ExportStillWindow exportWindow = new ExportStillWindow(appSettings);
            if (monitorState == MonitorState.Source || monitorState == MonitorState.SourceBin)
            {
                if (playListAssetEditing == null)
                {
                    return;
                }
                exportWindow.SetPlayListAssetEditing(playListAssetEditing);
            }
            else if (monitorState == MonitorState.Program)
            {
                if (playList == null)
                {
                    return;
                }
                if (!playList.AllRequirementsSatisfiedForExportability())
                {
                    uint count = 0;
                    // The count comes back through a pointer to a local variable, which is why the
                    // method is marked unsafe.
                    playList.GetNumberOfEntriesMarkedAsReplacementRequired(&count);
                    ShowTemplateExportReplaceEntriesWindow(count);
                    return;
                }
                exportWindow.SetPlayList(playList);
            }
            else
            {
                return;
            }
            exportWindow.ShowDialog();
            // The dialog receives appSettings, and the settings are saved once the dialog closes.
            SaveApplicationSettings();
        }

        /// <summary>
        /// Creates the device window once and reuses it on later calls. When the calling thread is
        /// not the window's dispatcher thread, Show and Activate run through Dispatcher.Invoke,
        /// which waits for them to finish. Any exception is swallowed, so a failure leaves no
        /// message.
        /// </summary>
        private void LaunchDeviceWindow()
        {
            try
            {
                if (deviceWindow == null)
                {
                    deviceWindow = new DeviceWindow();
                    deviceWindow.SetParentWindow(Window);
                }
                if (deviceWindow.Dispatcher.CheckAccess())
                {
                    deviceWindow.Show();
                    deviceWindow.Activate();
                }
                else
                {
                    deviceWindow.Dispatcher.Invoke(new Action (() =>
                        {
                            deviceWindow.Show();
                            deviceWindow.Activate();
                        }
                        )
                    );
                }
            }
            catch (System.Exception)
            {

            }
            
        }

        /// <summary>
        /// With channel above 0 (right or both eyes) the slider takes sharpen[0], and with channel
        /// 0 it takes 0. Like the other resets, it does nothing without currentMetadata.
        /// </summary>
        private void SharpenReset()
        {
          if (currentMetadata == null) {
            return;
          }
          updateInhibit++;
          if (channel > 0) {
            SharpenSlider.Value = currentMetadata.sharpen[0];
          } else {
            SharpenSlider.Value = 0;
          }
          updateInhibit--;
        }

        private void SharpenLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
          SharpenReset();
          UpdateMetadata(true);
          RefreshVideo();
        }

        private void SharpenSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
          UpdateMetadata();
          RefreshVideo();
        }

        private void SharpenSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
          UpdateMetadata();
          RefreshVideo();
        }

        /// <summary>
        /// Steps by COLOR_INCREMENT_LARGE when either Shift key is held and by
        /// COLOR_INCREMENT_SMALL otherwise. The slider clamps the result, and its ValueChanged
        /// handler commits it.
        /// </summary>
        private void SharpenDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                SharpenSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                SharpenSlider.Value -= COLOR_INCREMENT_SMALL;
            }
        }

        private void SharpenIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                SharpenSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                SharpenSlider.Value += COLOR_INCREMENT_SMALL;
            }
        }

        /// <summary>
        /// A preset is created only when the name is non-empty and PresetsPath is set. It goes into
        /// whichever list the box is showing, and only the metadata list is rebuilt here.
        /// SelectPreset is called with the typed name even when nothing was created. The whole
        /// sequence runs with updateInhibit raised, so the metadata branch of
        /// PresetsListBox_SelectionChanged returns early if the selection changes during it.
        /// </summary>
        private void AddNewPresetButton_Click(object sender, RoutedEventArgs e)
        {
            updateInhibit++;
            if (NewPresetNameText.Text != null && PresetsPath != null && NewPresetNameText.Text.Length > 0)
            {
                if (PresetsListBox.ItemsSource == metadataPresetList)
                {
                    CreateNewPresetFromMetadata(currentMetadata, NewPresetNameText.Text);
                    UpdateMetadataPresetsList();
                }
                else if (PresetsListBox.ItemsSource == titlePresetList)
                {
                    CreateNewTitlePreset(NewPresetNameText.Text);
                }
            }
            // The name box is cleared only after SelectPreset has used its text.
            SelectPreset(NewPresetNameText.Text);
            NewPresetNameText.Text = "";
            updateInhibit--;
        }
    }

}
