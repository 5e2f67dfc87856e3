/*
 * Handles the primary colour grading controls: gain, gamma and lift, each with a master slider and
 * red, green and blue sliders, plus single sliders for saturation clip and split tone, and resets
 * for the input curve and colour matrix. Most handlers end with UpdateMetadata and then
 * RefreshVideo, so a control change goes to the metadata and then to the picture. Resets read row
 * 0 of currentMetadata.primaries, where columns 0 to 2 hold gain, 3 to 5 gamma and 6 to 8 lift, or
 * fall back to 1 for gain and gamma and 0 for lift when channel is not above zero. Writes that
 * touch several sliders are wrapped in a matching updateInhibit increment and decrement. The gamma
 * and lift masters are kept at the mean of their channels by shifting all three channels by the
 * master's offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarmeNia
{
    public partial class MainWindow : Window
    {
        #region "Color Timeline"

        #region Premiere Color Controls

        #region Color Points
        /// <summary>
        /// Steps the three gain channels and the gain master down by the same amount. updateInhibit
        /// stays raised across all four slider writes and drops back to its entry value before the
        /// explicit UpdateMetadata and RefreshVideo at the end. Each Slider clamps its Value to its
        /// own Minimum and Maximum, so near a limit a channel can move less than the full step.
        /// </summary>
        private void GainDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            updateInhibit++;
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // Holding either Shift key selects the large step. The channels move first and
                // the master last by the same amount, so GainSlider_ValueChanged finds the master
                // at the channel mean and does not move the channels again.
                GainRSlider.Value -= COLOR_INCREMENT_LARGE;
                GainGSlider.Value -= COLOR_INCREMENT_LARGE;
                GainBSlider.Value -= COLOR_INCREMENT_LARGE;
                GainSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                GainRSlider.Value -= COLOR_INCREMENT_SMALL;
                GainGSlider.Value -= COLOR_INCREMENT_SMALL;
                GainBSlider.Value -= COLOR_INCREMENT_SMALL;
                GainSlider.Value -= COLOR_INCREMENT_SMALL;
            }
            // The counter is lowered before the commit, so UpdateMetadata and RefreshVideo see the
            // same updateInhibit value they would have seen before the click.
            updateInhibit--;
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Mirror of GainDecrementButton_Click with the sign reversed. For channels 1.0, 1.2 and
        /// 0.8 with master 1.0 and a step s, the result is 1.0+s, 1.2+s and 0.8+s, whose mean 1.0+s
        /// equals the new master.
        /// </summary>
        private void GainIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            updateInhibit++;
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GainRSlider.Value += COLOR_INCREMENT_LARGE;
                GainGSlider.Value += COLOR_INCREMENT_LARGE;
                GainBSlider.Value += COLOR_INCREMENT_LARGE;
                GainSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                GainRSlider.Value += COLOR_INCREMENT_SMALL;
                GainGSlider.Value += COLOR_INCREMENT_SMALL;
                GainBSlider.Value += COLOR_INCREMENT_SMALL;
                GainSlider.Value += COLOR_INCREMENT_SMALL;
            }
            updateInhibit--;
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Restores the red gain slider. When channel is above zero it takes the value held in
        /// primaries[0,0], otherwise it uses 1. The master is then set to the plain mean of the
        /// three channels rather than a fixed default, so green and blue keep their values. Returns
        /// without any change while currentMetadata is null.
        /// </summary>
        private void GainRReset()
        {
            if (currentMetadata == null)
                return;
            updateInhibit++;
            if (channel > 0)
            {
                GainRSlider.Value = currentMetadata.primaries[0,0];
            }
            else
            {
                GainRSlider.Value = 1;
            }
            // Example: red reset to 1, green at 1.3 and blue at 0.8 give a master of 3.1 / 3,
            // about 1.033.
            GainSlider.Value = (GainRSlider.Value + GainGSlider.Value + GainBSlider.Value) / 3.0;
            updateInhibit--;
        }
        /// <summary>
        /// The reset changes only the sliders, so the commit and redraw happen here. This path
        /// passes true to UpdateMetadata, while the slider and button handlers call it with no
        /// argument.
        /// </summary>
        private void GainRLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GainRReset();
            UpdateMetadata(true);
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws when the mouse button is released over the red gain slider, the same
        /// work the value-change handler does.
        /// </summary>
        private void GainRSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on each red gain value change. It does not read updateInhibit
        /// itself, so it runs for programmatic writes as well as for drags.
        /// </summary>
        private void GainRSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Red-only step: the large step with either Shift key held, otherwise the small one. It
        /// does not raise updateInhibit, does not call UpdateMetadata or RefreshVideo, and leaves
        /// GainSlider as it is.
        /// </summary>
        private void GainRDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GainRSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                GainRSlider.Value -= COLOR_INCREMENT_SMALL;
            }
        }

        /// <summary>
        /// Red-only upward step, the counterpart of GainRDecrementButton_Click.
        /// </summary>
        private void GainRIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GainRSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                GainRSlider.Value += COLOR_INCREMENT_SMALL;

            }
        }

        /// <summary>
        /// Green version of GainRReset. It reads primaries[0,1] when channel is above zero,
        /// otherwise it uses 1, then sets the master to the channel mean.
        /// </summary>
        private void GainGReset()
        {
            if (currentMetadata == null)
                return;
            updateInhibit++;
            if (channel > 0)
            {
                GainGSlider.Value = currentMetadata.primaries[0, 1];
            }
            else
            {
                GainGSlider.Value = 1;
            }
            GainSlider.Value = (GainRSlider.Value + GainGSlider.Value + GainBSlider.Value) / 3.0;
            updateInhibit--;
        }
        /// <summary>
        /// Resets green gain, then commits with UpdateMetadata(true) and redraws.
        /// </summary>
        private void GainGLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GainGReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Commits and redraws on mouse release over the green gain slider.
        /// </summary>
        private void GainGSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on each green gain change, with no updateInhibit check.
        /// </summary>
        private void GainGSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Green-only step down. Shift picks the large step. No explicit commit follows.
        /// </summary>
        private void GainGDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GainGSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                GainGSlider.Value -= COLOR_INCREMENT_SMALL;
            }
        }

        /// <summary>
        /// Green-only step up, the same pattern as the red buttons.
        /// </summary>
        private void GainGIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GainGSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                GainGSlider.Value += COLOR_INCREMENT_SMALL;
            }
        }

        /// <summary>
        /// Blue version of GainRReset. It reads primaries[0,2] when channel is above zero,
        /// otherwise it uses 1, then sets the master to the three-channel mean.
        /// </summary>
        private void GainBReset()
        {
            if (currentMetadata == null)
                return;
            updateInhibit++;
            if (channel > 0)
            {
                GainBSlider.Value = currentMetadata.primaries[0, 2];
            }
            else
            {
                GainBSlider.Value = 1;
            }
            GainSlider.Value = (GainRSlider.Value + GainGSlider.Value + GainBSlider.Value) / 3.0;
            updateInhibit--;
        }
        /// <summary>
        /// Resets blue gain, then commits with UpdateMetadata(true) and redraws.
        /// </summary>
        private void GainBLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GainBReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Commits and redraws on mouse release over the blue gain slider.
        /// </summary>
        private void GainBSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on each blue gain change.
        /// </summary>
        private void GainBSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Blue-only step down. It leaves GainSlider and updateInhibit untouched.
        /// </summary>
        private void GainBDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GainBSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                GainBSlider.Value -= COLOR_INCREMENT_SMALL;
            }

        }

        /// <summary>
        /// Blue-only step up, the counterpart of GainBDecrementButton_Click.
        /// </summary>
        private void GainBIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GainBSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                GainBSlider.Value += COLOR_INCREMENT_SMALL;
            }
        }

        /// <summary>
        /// Resets all gamma values. Does nothing while currentMetadata is null.
        /// </summary>
        private void GammaReset()
        {
            if (currentMetadata == null)
                return;
            updateInhibit++;
            // The stored gamma values are set to 1 before the branch, so the channel > 0 branch
            // also reads 1 back. The two branches differ only in how the sliders reach that value.
            currentMetadata.primaries[0, 3] = 1;
            currentMetadata.primaries[0, 4] = 1;
            currentMetadata.primaries[0, 5] = 1;
            if (channel > 0)
            {
                GammaRSlider.Value = currentMetadata.primaries[0, 3];
                GammaGSlider.Value = currentMetadata.primaries[0, 4];
                GammaBSlider.Value = currentMetadata.primaries[0, 5];
                // Gives the mean of the three stored values, 1 here, so the master's change
                // handler finds a zero delta and leaves the channels alone.
                GammaSlider.Value = (currentMetadata.primaries[0, 3] + currentMetadata.primaries[0, 4] + currentMetadata.primaries[0, 5]) / 3.0;
            }
            else
            {
                // Setting GammaSlider to the value it already holds raises no ValueChanged, so a
                // master already at 1 needs the channels set directly. Otherwise only the master
                // moves, and GammaSlider_ValueChanged shifts the channels by the same amount while
                // keeping their spread. Channels 1.2, 1.0 and 1.1 with master 1.1 become 1.1, 0.9
                // and 1.0, and a second reset, with the master now at 1, sets all three to 1.
                if (GammaSlider.Value == 1)
                {
                    GammaRSlider.Value = 1;
                    GammaGSlider.Value = 1;
                    GammaBSlider.Value = 1;
                }
                GammaSlider.Value = 1;
            }
            updateInhibit--;
        }
        /// <summary>
        /// Resets gamma, then commits with UpdateMetadata(true) and redraws.
        /// </summary>
        private void GammaLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GammaReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Commits and redraws on mouse release over the gamma master.
        /// </summary>
        private void GammaSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Keeps the gamma master equal to the mean of its three channels by adding the master's
        /// offset from that mean to each channel. Channels 1.2, 1.0 and 0.8 (mean 1.0) with the
        /// master moved to 1.1 give a delta of 0.1 and channels 1.3, 1.1 and 0.9, whose mean is
        /// 1.1. When the master is written to exactly the channel mean, as the resets and step
        /// buttons do, the delta is 0.
        /// </summary>
        private void GammaSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Returns before touching updateInhibit, so with no metadata loaded the master can
            // move alone and the channels stay unchanged.
            if (currentMetadata == null)
                return;
            updateInhibit++;
            try
            {
                // The delta is taken from the current channel mean, not from the master's previous
                // value, so any earlier gap between master and mean is closed by this one shift.
                double delta = GammaSlider.Value - (GammaRSlider.Value + GammaGSlider.Value + GammaBSlider.Value) / 3.0;
                // Each channel write is clamped by that slider's range and fires that channel's
                // own change handler.
                GammaRSlider.Value += delta;
                GammaGSlider.Value += delta;
                GammaBSlider.Value += delta;
            }
            catch
            {
                // not initialize, ignore
            }
            // Lowered after the try/catch, so the counter returns to its entry value even when a
            // channel write throws.
            updateInhibit--;
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Same pattern as the gain step buttons: four slider writes while updateInhibit is raised,
        /// then one explicit commit and redraw after it is lowered.
        /// </summary>
        private void GammaDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            updateInhibit++;
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // Holding Shift selects the large step. The channels are stepped first and the
                // master last, so GammaSlider_ValueChanged finds a zero delta and does not step
                // them again.
                GammaRSlider.Value -= COLOR_INCREMENT_LARGE;
                GammaGSlider.Value -= COLOR_INCREMENT_LARGE;
                GammaBSlider.Value -= COLOR_INCREMENT_LARGE;
                GammaSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                GammaRSlider.Value -= COLOR_INCREMENT_SMALL;
                GammaGSlider.Value -= COLOR_INCREMENT_SMALL;
                GammaBSlider.Value -= COLOR_INCREMENT_SMALL;
                GammaSlider.Value -= COLOR_INCREMENT_SMALL;
            }
            updateInhibit--;
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Upward counterpart of GammaDecrementButton_Click. The channels are stepped before the
        /// master for the same zero-delta reason.
        /// </summary>
        private void GammaIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            updateInhibit++;
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GammaRSlider.Value += COLOR_INCREMENT_LARGE;
                GammaGSlider.Value += COLOR_INCREMENT_LARGE;
                GammaBSlider.Value += COLOR_INCREMENT_LARGE;
                GammaSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                GammaRSlider.Value += COLOR_INCREMENT_SMALL;
                GammaGSlider.Value += COLOR_INCREMENT_SMALL;
                GammaBSlider.Value += COLOR_INCREMENT_SMALL;
                GammaSlider.Value += COLOR_INCREMENT_SMALL;
            }
            updateInhibit--;
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Restores red gamma from primaries[0,3] when channel is above zero, otherwise sets 1.
        /// Unlike GammaReset, it does not write the stored value, so with channel &gt; 0 it brings
        /// back whatever primaries[0,3] currently holds.
        /// </summary>
        private void GammaRReset()
        {
            if (currentMetadata == null)
                return;
            updateInhibit++;
            if (channel > 0)
            {
                GammaRSlider.Value = currentMetadata.primaries[0, 3];
            }
            else
            {
                GammaRSlider.Value = 1;
            }
            // Setting the master to the exact channel mean makes GammaSlider_ValueChanged compute
            // a zero delta, so green and blue keep their values. Channels 1, 1.2 and 0.9 give a
            // master of about 1.033.
            GammaSlider.Value = (GammaRSlider.Value + GammaGSlider.Value + GammaBSlider.Value) / 3.0;
            updateInhibit--;
        }
        /// <summary>
        /// Resets red gamma, then commits with UpdateMetadata(true) and redraws.
        /// </summary>
        private void GammaRLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GammaRReset();
            UpdateMetadata(true);
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on mouse release over the red gamma slider.
        /// </summary>
        private void GammaRSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on each red gamma change.
        /// </summary>
        private void GammaRSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Red gamma step down. It does not update GammaSlider, so the master is not recalculated
        /// here.
        /// </summary>
        private void GammaRDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GammaRSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                GammaRSlider.Value -= COLOR_INCREMENT_SMALL;
            }
        }
        /// <summary>
        /// Red gamma step up, with Shift selecting the large step.
        /// </summary>
        private void GammaRIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GammaRSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                GammaRSlider.Value += COLOR_INCREMENT_SMALL;
            }
        }
        /// <summary>
        /// Green gamma reset from primaries[0,4], or 1 when channel is not above zero. The master
        /// is then set to the channel mean.
        /// </summary>
        private void GammaGReset()
        {
            if (currentMetadata == null)
                return;
            updateInhibit++;
            if (channel > 0)
            {
                GammaGSlider.Value = currentMetadata.primaries[0, 4];
            }
            else
            {
                GammaGSlider.Value = 1;
            }
            GammaSlider.Value = (GammaRSlider.Value + GammaGSlider.Value + GammaBSlider.Value) / 3.0;
            updateInhibit--;
        }
        /// <summary>
        /// Resets green gamma, then commits with UpdateMetadata(true) and redraws.
        /// </summary>
        private void GammaGLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GammaGReset();
            UpdateMetadata(true);
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on mouse release over the green gamma slider.
        /// </summary>
        private void GammaGSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on each green gamma change.
        /// </summary>
        private void GammaGSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Green gamma step down, without raising updateInhibit.
        /// </summary>
        private void GammaGDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GammaGSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                GammaGSlider.Value -= COLOR_INCREMENT_SMALL;
            }
        }

        /// <summary>
        /// Green gamma step up, the counterpart of the button above.
        /// </summary>
        private void GammaGIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GammaGSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                GammaGSlider.Value += COLOR_INCREMENT_SMALL;
            }
        }

        /// <summary>
        /// Blue gamma reset from primaries[0,5], or 1 when channel is not above zero. The master is
        /// then set to the channel mean.
        /// </summary>
        private void GammaBReset()
        {
            if (currentMetadata == null)
                return;
            updateInhibit++;
            if (channel > 0)
            {
                GammaBSlider.Value = currentMetadata.primaries[0, 5];
            }
            else
            {
                GammaBSlider.Value = 1;
            }
            GammaSlider.Value = (GammaRSlider.Value + GammaGSlider.Value + GammaBSlider.Value) / 3.0;
            updateInhibit--;
        }
        /// <summary>
        /// Resets blue gamma, then commits with UpdateMetadata(true) and redraws.
        /// </summary>
        private void GammaBLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GammaBReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Commits and redraws on mouse release over the blue gamma slider.
        /// </summary>
        private void GammaBSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on each blue gamma change.
        /// </summary>
        private void GammaBSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Blue gamma step down, with Shift selecting the large step.
        /// </summary>
        private void GammaBDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GammaBSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                GammaBSlider.Value -= COLOR_INCREMENT_SMALL;
            }
        }

        /// <summary>
        /// Blue gamma step up.
        /// </summary>
        private void GammaBIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GammaBSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                GammaBSlider.Value += COLOR_INCREMENT_SMALL;
            }
        }


        /// <summary>
        /// Lift counterpart of GammaReset. It uses 0 as the default and primaries columns 6 to 8,
        /// and sets the stored lift values to 0 before updating any slider.
        /// </summary>
        private void LiftReset()
        {
            if (currentMetadata == null)
                return;
            updateInhibit++;
            currentMetadata.primaries[0, 6] = 0;
            currentMetadata.primaries[0, 7] = 0;
            currentMetadata.primaries[0, 8] = 0;
            if (channel > 0)
            {
                LiftRSlider.Value = currentMetadata.primaries[0, 6];
                LiftGSlider.Value = currentMetadata.primaries[0, 7];
                LiftBSlider.Value = currentMetadata.primaries[0, 8];
                LiftSlider.Value = (currentMetadata.primaries[0, 6] + currentMetadata.primaries[0, 7] + currentMetadata.primaries[0, 8]) / 3.0;
            }
            else
            {
                // As with gamma, a master already at 0 raises no change event, so the channels are
                // zeroed directly. Otherwise the master's move to 0 shifts every channel by the
                // same amount: channels 0.1, 0.0 and -0.04 with master 0.02 become 0.08, -0.02 and
                // -0.06, and a second reset zeroes them.
                if (LiftSlider.Value == 0)
                {
                    LiftRSlider.Value = 0;
                    LiftGSlider.Value = 0;
                    LiftBSlider.Value = 0;
                }
                LiftSlider.Value = 0;
            }
            updateInhibit--;
        }
        /// <summary>
        /// Resets lift, then commits with UpdateMetadata(true) and redraws.
        /// </summary>
        private void LiftLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LiftReset();
            UpdateMetadata(true);
            RefreshVideo();
        }

        /// <summary>
        /// Commits and redraws on mouse release over the lift master.
        /// </summary>
        private void LiftSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Same mean-tracking as GammaSlider_ValueChanged, for lift values that sit around 0 and
        /// can go negative. Channels 0.05, 0.0 and -0.02 (mean 0.01) with the master moved to 0.04
        /// give a delta of 0.03 and channels 0.08, 0.03 and 0.01. Returns early with no metadata
        /// loaded.
        /// </summary>
        private void LiftSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (currentMetadata == null)
                return;
            updateInhibit++;
            try
            {
                double delta = LiftSlider.Value - (LiftRSlider.Value + LiftGSlider.Value + LiftBSlider.Value) / 3.0;
                LiftRSlider.Value += delta;
                LiftGSlider.Value += delta;
                LiftBSlider.Value += delta;
            }
            catch
            {
                // not initialize, ignore
            }
            // Lowered after the catch so that a failed channel write still leaves the counter
            // balanced.
            updateInhibit--;
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Lift steps are a quarter of the gain and gamma steps. They are applied to the three
        /// channels first and the master last, so the master lands on the new channel mean and its
        /// handler finds a zero delta.
        /// </summary>
        private void LiftDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            updateInhibit++;
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                LiftRSlider.Value -= COLOR_INCREMENT_LARGE / 4.0;
                LiftGSlider.Value -= COLOR_INCREMENT_LARGE / 4.0;
                LiftBSlider.Value -= COLOR_INCREMENT_LARGE / 4.0;
                LiftSlider.Value -= COLOR_INCREMENT_LARGE / 4.0;
            }
            else
            {
                LiftRSlider.Value -= COLOR_INCREMENT_SMALL / 4.0;
                LiftGSlider.Value -= COLOR_INCREMENT_SMALL / 4.0;
                LiftBSlider.Value -= COLOR_INCREMENT_SMALL / 4.0;
                LiftSlider.Value -= COLOR_INCREMENT_SMALL / 4.0;
            }
            updateInhibit--;
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Upward counterpart of LiftDecrementButton_Click, also using quarter-size steps.
        /// </summary>
        private void LiftIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            updateInhibit++;
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                LiftRSlider.Value += COLOR_INCREMENT_LARGE / 4.0;
                LiftGSlider.Value += COLOR_INCREMENT_LARGE / 4.0;
                LiftBSlider.Value += COLOR_INCREMENT_LARGE / 4.0;
                LiftSlider.Value += COLOR_INCREMENT_LARGE / 4.0;
            }
            else
            {
                LiftRSlider.Value += COLOR_INCREMENT_SMALL / 4.0;
                LiftGSlider.Value += COLOR_INCREMENT_SMALL / 4.0;
                LiftBSlider.Value += COLOR_INCREMENT_SMALL / 4.0;
                LiftSlider.Value += COLOR_INCREMENT_SMALL / 4.0;
            }
            updateInhibit--;
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Restores red lift from primaries[0,6] when channel is above zero, otherwise sets 0. The
        /// master is then set to the exact mean so the other channels are not shifted.
        /// </summary>
        private void LiftRReset()
        {
            if (currentMetadata == null)
                return;
            updateInhibit++;
            if (channel > 0)
            {
                LiftRSlider.Value = currentMetadata.primaries[0, 6];
            }
            else
            {
                LiftRSlider.Value = 0;
            }
            LiftSlider.Value = (LiftRSlider.Value + LiftGSlider.Value + LiftBSlider.Value) / 3.0;
            updateInhibit--;
        }

        /// <summary>
        /// Resets red lift, then commits with UpdateMetadata(true) and redraws.
        /// </summary>
        private void LiftRLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LiftRReset();
            UpdateMetadata(true);
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on mouse release over the red lift slider.
        /// </summary>
        private void LiftRSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on each red lift change.
        /// </summary>
        private void LiftRSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Quarter-size step on red lift only, matching the lift master buttons.
        /// </summary>
        private void LiftRDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                LiftRSlider.Value -= COLOR_INCREMENT_LARGE / 4.0;
            }
            else
            {
                LiftRSlider.Value -= COLOR_INCREMENT_SMALL / 4.0;
            }
        }
        /// <summary>
        /// Quarter-size upward step on red lift only.
        /// </summary>
        private void LiftRIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                LiftRSlider.Value += COLOR_INCREMENT_LARGE / 4.0;
            }
            else
            {
                LiftRSlider.Value += COLOR_INCREMENT_SMALL / 4.0;
            }
        }
        /// <summary>
        /// Green lift reset from primaries[0,7], or 0 when channel is not above zero. The master is
        /// then set to the channel mean.
        /// </summary>
        private void LiftGReset()
        {
            if (currentMetadata == null)
                return;
            updateInhibit++;
            if (channel > 0)
            {
                LiftGSlider.Value = currentMetadata.primaries[0, 7];
            }
            else
            {
                LiftGSlider.Value = 0;
            }
            LiftSlider.Value = (LiftRSlider.Value + LiftGSlider.Value + LiftBSlider.Value) / 3.0;
            updateInhibit--;
        }
        /// <summary>
        /// Resets green lift, then commits with UpdateMetadata(true) and redraws.
        /// </summary>
        private void LiftGLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LiftGReset();
            UpdateMetadata(true);
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on mouse release over the green lift slider.
        /// </summary>
        private void LiftGSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on each green lift change.
        /// </summary>
        private void LiftGSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Quarter-size step down on green lift.
        /// </summary>
        private void LiftGDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                LiftGSlider.Value -= COLOR_INCREMENT_LARGE / 4.0;
            }
            else
            {
                LiftGSlider.Value -= COLOR_INCREMENT_SMALL / 4.0;
            }
        }
        /// <summary>
        /// Quarter-size step up on green lift.
        /// </summary>
        private void LiftGIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                LiftGSlider.Value += COLOR_INCREMENT_LARGE / 4.0;
            }
            else
            {
                LiftGSlider.Value += COLOR_INCREMENT_SMALL / 4.0;
            }
        }
        /// <summary>
        /// Blue lift reset from primaries[0,8], or 0 when channel is not above zero. The master is
        /// then set to the channel mean.
        /// </summary>
        private void LiftBReset()
        {
            if (currentMetadata == null)
                return;
            updateInhibit++;
            if (channel > 0)
            {
                LiftBSlider.Value = currentMetadata.primaries[0, 8];
            }
            else
            {
                LiftBSlider.Value = 0;
            }
            LiftSlider.Value = (LiftRSlider.Value + LiftGSlider.Value + LiftBSlider.Value) / 3.0;
            updateInhibit--;
        }
        /// <summary>
        /// Resets blue lift, then commits with UpdateMetadata(true) and redraws.
        /// </summary>
        private void LiftBLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LiftBReset();
            UpdateMetadata(true);
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on mouse release over the blue lift slider.
        /// </summary>
        private void LiftBSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Commits and redraws on each blue lift change.
        /// </summary>
        private void LiftBSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        /// <summary>
        /// Quarter-size step down on blue lift.
        /// </summary>
        private void LiftBDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                LiftBSlider.Value -= COLOR_INCREMENT_LARGE / 4.0;
            }
            else
            {
                LiftBSlider.Value -= COLOR_INCREMENT_SMALL / 4.0;
            }
        }
        /// <summary>
        /// Quarter-size step up on blue lift.
        /// </summary>
        private void LiftBIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                LiftBSlider.Value += COLOR_INCREMENT_LARGE / 4.0;
            }
            else
            {
                LiftBSlider.Value += COLOR_INCREMENT_SMALL / 4.0;
            }
        }

        /// <summary>
        /// Runs the frame offset, vignette, flip, lens style and masking resets in the order
        /// listed, then commits and redraws once. It calls UpdateMetadata with no argument, unlike
        /// the label resets, which pass true.
        /// </summary>
        private void DefaultFR_Click(object sender, RoutedEventArgs e)
        {
            FrameOffsetXReset();
            FrameOffsetYReset();
            FrameOffsetRReset();
            FrameOffsetFReset();
            FrameOffsetHReset();
            FrameOffsetDReset();
            FrameOffsetDCenterReset();
            FrameOffsetDWidthReset();
            FrameOffsetZReset();
            VignetteRReset();
            VignetteWReset();
            VignetteLReset();
            FrameFlipReset();
            LensStyleReset();
            MaskingReset();

            UpdateMetadata();
            RefreshVideo();
        }
        #endregion
        #region Saturation Clip
        /// <summary>
        /// Commits and redraws on mouse release over the saturation clip slider.
        /// </summary>
        private void SatClipSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Commits and redraws on each saturation clip change.
        /// </summary>
        private void SatClipSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Raises saturation clip by the large step with Shift held, otherwise by the small one.
        /// Any commit is left to the slider's change handling.
        /// </summary>
        private void SatClipIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                SatClipSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                SatClipSlider.Value += COLOR_INCREMENT_SMALL;
            }
        }

        /// <summary>
        /// Lowers saturation clip by the large step with Shift held, otherwise by the small one.
        /// </summary>
        private void SatClipDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                SatClipSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                SatClipSlider.Value -= COLOR_INCREMENT_SMALL;
            }
		}
		#endregion
        #region Split Tone
        /// <summary>
        /// Commits and redraws on mouse release over the split tone slider.
        /// </summary>
        private void SplitSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Commits and redraws on each split tone change.
        /// </summary>
        private void SplitSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        /// <summary>
        /// Raises split tone by the large or small step, depending on whether either Shift key is
        /// held.
        /// </summary>
        private void SplitIncrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                SplitSlider.Value += COLOR_INCREMENT_LARGE;
            }
            else
            {
                SplitSlider.Value += COLOR_INCREMENT_SMALL;
            }
        }

        /// <summary>
        /// Lowers split tone by the large or small step, depending on the Shift keys.
        /// </summary>
        private void SplitDecrementButton_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                SplitSlider.Value -= COLOR_INCREMENT_LARGE;
            }
            else
            {
                SplitSlider.Value -= COLOR_INCREMENT_SMALL;
            }
        }
        #endregion
        #region Input Curve

        /// <summary>
        /// Copies the three default input curve values in currentMetadata over the current ones,
        /// then mirrors them into the combo box, the power text box and its visibility, all while
        /// updateInhibit is raised. Does nothing while currentMetadata is null.
        /// </summary>
        private void InputCurveReset()
        {
            if (currentMetadata == null) return;
            updateInhibit++;
            // The metadata is restored before the controls, so the visibility test below reads the
            // restored default flag rather than the old one.
            currentMetadata.inputCurve = currentMetadata.defaultInputCurve;
            currentMetadata.inputCurvePower = currentMetadata.defaultInputCurvePower;
            currentMetadata.inputCurvePowerEnabled = currentMetadata.defaultInputCurvePowerEnabled;

            // The stored curve value is used directly as the combo box index.
            InputCurveComboBox.SelectedIndex = currentMetadata.defaultInputCurve;
            // Formats the default power with TextBoxFormatStringXpt0. This equals the value just
            // restored into inputCurvePower.
            InputCurvePower.Text = String.Format(TextBoxFormatStringXpt0, currentMetadata.defaultInputCurvePower);
            // The power box is shown only when the restored flag is set. Collapsed also removes it
            // from the layout.
            if (currentMetadata.inputCurvePowerEnabled)
                InputCurvePower.Visibility = Visibility.Visible;
            else InputCurvePower.Visibility = Visibility.Collapsed;
            updateInhibit--;
        }

        /// <summary>
        /// Resets the input curve, then commits with UpdateMetadata(true) and redraws.
        /// </summary>
        private void InputCurveLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            InputCurveReset();
            UpdateMetadata(true);
            RefreshVideo();
        }
        #endregion


        #region Color Matrix

        /// <summary>
        /// Resets the colour matrix choice to 0 on currentEditItem.metadata, not on
        /// currentMetadata, and moves MatrixCombo to index 0 to match. Returns early when there is
        /// no edit item or it has no metadata. When MatrixCombo is null, only the stored choice
        /// changes. It neither commits nor redraws.
        /// </summary>
        private void ColorMatrixReset()
        {
            if (currentEditItem == null || currentEditItem.metadata == null) return;
            updateInhibit++;
            currentEditItem.metadata.colorMatrixSel = 0;
            if (MatrixCombo != null) MatrixCombo.SelectedIndex = 0;
            updateInhibit--;
        }
        #endregion
        #endregion

        #endregion
    }
}
