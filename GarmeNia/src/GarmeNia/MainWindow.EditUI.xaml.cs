/*
 * Refreshes the main window's clip-editing panel from the current clip's metadata. UpdateEditUI
 * first picks which control groups are visible, based on the UI level, display format, stereo
 * layout and eye selection. For each of the 3D, white-balance, image and frame groups it then
 * calls currentMetadata.InterpKeyframes at one captured frame index and loads either interpolated
 * or stored values into the sliders, writing the slider values back into the metadata. After that
 * it sets the lens, flip, masking, preformat and demosaic controls and calls UpdateLook. If the
 * edited asset is a storyboard visual video, it also fills the playback-speed controls.
 * Programmatic control writes are bracketed by the updateInhibit and inhibitAddingKeyframes
 * counters, and for a non-zero channel the metadata goes through ChannelsToAbsolute(3) before
 * values are read and ChannelsToDelta(3) at the end.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Management;
using Newtonsoft.Json.Linq;

using VelsaDex;
using Microsoft.Win32;
namespace GarmeNia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Does nothing unless both a media player and metadata exist. For each keyframed group
        /// whose InterpKeyframes call returns true, interpKeyframes chooses what the sliders show:
        /// true shows the interpolated values, false loads the stored values into paramsInterp and
        /// passes them through that group's AddRemove...KeyFrame(false) call.
        /// </summary>
        private unsafe void UpdateEditUI(bool interpKeyframes)
        {
            // Both guards return before anything is shown, so EditControlsStack keeps whatever
            // visibility it had.
            if (null == mediaPlayer)
            {
                return;
            }

			if (null == currentMetadata)
			{
				return;
			}

            EditControlsStack.Visibility = Visibility.Visible;

			// Only a positive channel is converted here, with channel itself as the argument; the
			// second conversion below uses a fixed argument of 3 for any non-zero channel.
			if (channel > 0)
			{
				currentMetadata.ChannelsToAbsolute(channel);
			}

            // Display format indices 0 and 1 hide the 3D expander, and any other index, e.g. 2,
            // shows it; the hide is written only while the expander is currently visible.
            if (DisplayFormatComboBox.SelectedIndex < 2)
            {
                if (Expand3D.Visibility == System.Windows.Visibility.Visible)
                {
                    Expand3D.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                Expand3D.Visibility = System.Windows.Visibility.Visible;
            }

			// At UI level 1 the eye selector appears only for side-by-side stereo clips. Every
			// other level hides it and resets it to index 0, so the
			// EyeControlComboBox.SelectedIndex == 0 block further down always runs at those
			// levels.
			if (appSettings.UILevel == 1)
			{
				if (currentMetadata.clipChannels == GlobalMeta.GlobalMetaPropertiesInputFrameFormat.GM_STEREO_SBS)
				{
					EyeControlStackPanel.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					EyeControlStackPanel.Visibility = System.Windows.Visibility.Collapsed;
				}

				// The full control set is shown when the first eye entry is selected or the clip
				// is not side-by-side stereo; the preformatted panel is added only for clips that
				// are not side-by-side stereo.
				if (EyeControlComboBox.SelectedIndex == 0 || currentMetadata.clipChannels != GlobalMeta.GlobalMetaPropertiesInputFrameFormat.GM_STEREO_SBS)
				{
					ExpandWS.Visibility = System.Windows.Visibility.Visible;
					ExpandLK.Visibility = System.Windows.Visibility.Visible;

					HorizontalControlPointStack.Visibility = System.Windows.Visibility.Visible;
					Professional3D.Visibility = System.Windows.Visibility.Visible;

					SwapEyesCheckBox.Visibility = System.Windows.Visibility.Visible;
					AutoZoomCheckBox.Visibility = System.Windows.Visibility.Visible;

					WBControlPointStack.Visibility = System.Windows.Visibility.Visible;
					ImageControlPointStack.Visibility = System.Windows.Visibility.Visible;
					FrameControlPointStack.Visibility = System.Windows.Visibility.Visible;
					MaskingStackPanel.Visibility = System.Windows.Visibility.Visible;

					DefaultFRStackPanel.Visibility = System.Windows.Visibility.Visible;

					if (currentMetadata.clipChannels != GlobalMeta.GlobalMetaPropertiesInputFrameFormat.GM_STEREO_SBS)
					{
						PreformattedStackPanel.Visibility = System.Windows.Visibility.Visible;
					}
				}
				else
				{
					// The collapse runs only while ExpandWS is still visible, so repeated
					// refreshes with the same eye selection leave the panels as they are. Swap and
					// auto-zoom use Hidden rather than Collapsed, so they keep their layout space.
					if (ExpandWS.Visibility == Visibility.Visible)
					{
						ExpandWS.Visibility = System.Windows.Visibility.Collapsed;
						ExpandLK.Visibility = System.Windows.Visibility.Collapsed;
						HorizontalControlPointStack.Visibility = System.Windows.Visibility.Collapsed;
						Professional3D.Visibility = System.Windows.Visibility.Collapsed;

						SwapEyesCheckBox.Visibility = System.Windows.Visibility.Hidden;
						AutoZoomCheckBox.Visibility = System.Windows.Visibility.Hidden;

						WBControlPointStack.Visibility = System.Windows.Visibility.Collapsed;
						ImageControlPointStack.Visibility = System.Windows.Visibility.Collapsed;
						FrameControlPointStack.Visibility = System.Windows.Visibility.Collapsed;
						MaskingStackPanel.Visibility = System.Windows.Visibility.Collapsed;

						// DefaultFRStackPanel is made visible in every branch of this visibility
						// block.
						DefaultFRStackPanel.Visibility = System.Windows.Visibility.Visible;

						PreformattedStackPanel.Visibility = System.Windows.Visibility.Collapsed;
					}
				}
			}
			else
			{ 
				// Resetting the eye selector to 0 here is what later routes UI levels other than 1
				// into the eye-0 visibility block.
				EyeControlStackPanel.Visibility = System.Windows.Visibility.Collapsed;
				EyeControlComboBox.SelectedIndex = 0;

				ExpandWS.Visibility = System.Windows.Visibility.Collapsed;
				ExpandLK.Visibility = System.Windows.Visibility.Collapsed;
                Professional3D.Visibility = System.Windows.Visibility.Collapsed;

				MaskingStackPanel.Visibility = System.Windows.Visibility.Collapsed;

                DefaultFRStackPanel.Visibility = System.Windows.Visibility.Visible;

                PreformattedStackPanel.Visibility = System.Windows.Visibility.Collapsed;

				SwapEyesCheckBox.Visibility = System.Windows.Visibility.Visible;
				AutoZoomCheckBox.Visibility = System.Windows.Visibility.Visible;
			}
			
			// Opens the outer updateInhibit bracket, which is closed by the last decrement after
			// the speed block. The counter nests, so the inner increment and decrement pairs below
			// leave it raised throughout.
			updateInhibit++;

			// Pairs with ChannelsToDelta(3) at the end of the method under the same condition, so
			// everything between is read and written in the form this call leaves the metadata in.
			if (channel != 0)
			{
				currentMetadata.ChannelsToAbsolute(3);
			}

			// Captured once so that all four InterpKeyframes calls below use the same frame.
			long frameIndex = clipFrameIndex;

            // The group enable flags are copied into their checkboxes while updateInhibit is
            // raised.
            ControlsCheckBox3D.IsChecked = currentMetadata.Enable3D;
			ControlsCheckBoxWB.IsChecked = currentMetadata.EnableWB;
			ControlsCheckBoxIM.IsChecked = currentMetadata.EnableIM;
			ControlsCheckBoxFR.IsChecked = currentMetadata.EnableFR;
			ControlsCheckBoxLK.IsChecked = currentMetadata.EnableLK;

			updateInhibit++;
			// Skipped when SplitSlider is null; its value comes from the shared global split
			// point, not from the clip metadata.
			if (null != SplitSlider)
			{
				SplitSlider.Value = @global.splitPoint;
			}
			updateInhibit--;

			// The curve, demosaic, saturation-clip and colour-matrix controls are refreshed only
			// at UI level 1; at other levels they keep their previous contents.
			if (appSettings.UILevel == 1)
			{
				// Combo indices are written only when they differ from the metadata value.
				if (currentMetadata.inputCurve != InputCurveComboBox.SelectedIndex)
				{
					InputCurveComboBox.SelectedIndex = currentMetadata.inputCurve;
				}

				if (currentMetadata.outputCurve != OutputCurveComboBox.SelectedIndex)
				{
					OutputCurveComboBox.SelectedIndex = currentMetadata.outputCurve;
				}

				// The power box is shown only for curves that Curve.Index2CurvePowerEnabled
				// accepts; otherwise it is Hidden and keeps its layout slot. The format string
				// depends on the magnitude: 12.0 uses TextBoxFormatStringXpt0, 2.2 uses Xpt1 and
				// 0.45 uses Xpt2.
				if (Curve.Index2CurvePowerEnabled(currentMetadata.inputCurve))
				{
					if (currentMetadata.inputCurvePower >= 10.0)
					{
						InputCurvePower.Text = string.Format(TextBoxFormatStringXpt0, currentMetadata.inputCurvePower);
					}
					else if (currentMetadata.inputCurvePower >= 1.0)
					{
						InputCurvePower.Text = string.Format(TextBoxFormatStringXpt1, currentMetadata.inputCurvePower);
					}
					else
					{
						InputCurvePower.Text = string.Format(TextBoxFormatStringXpt2, currentMetadata.inputCurvePower);
					}

					InputCurvePower.Visibility = Visibility.Visible;
				}
				else if (!Curve.Index2CurvePowerEnabled(currentMetadata.inputCurve))
				{
					InputCurvePower.Visibility = Visibility.Hidden;
				}

				// Applies the same magnitude-based formatting and visibility rule as the input
				// curve, here to the output curve.
				if (Curve.Index2CurvePowerEnabled(currentMetadata.outputCurve))
				{
					if (currentMetadata.outputCurvePower >= 10.0)
					{
						OutputCurvePower.Text = string.Format(TextBoxFormatStringXpt0, currentMetadata.outputCurvePower);
					}
					else if (currentMetadata.outputCurvePower >= 1.0)
					{
						OutputCurvePower.Text = string.Format(TextBoxFormatStringXpt1, currentMetadata.outputCurvePower);
					}
					else
					{
						OutputCurvePower.Text = string.Format(TextBoxFormatStringXpt2, currentMetadata.outputCurvePower);
					}
					
					OutputCurvePower.Visibility = Visibility.Visible;
				}
				else if (!Curve.Index2CurvePowerEnabled(currentMetadata.outputCurve))
				{
					OutputCurvePower.Visibility = Visibility.Hidden;
				}

				// Demosaic options apply only to GM_RAW sources; any other source type collapses
				// the panel.
				if (currentMetadata.sourceType == GlobalMeta.GlobalMetaPropertiesSourceType.GM_RAW)
				{
					DemosaicStackPanel.Visibility = Visibility.Visible;
				}
				else
				{
					DemosaicStackPanel.Visibility = Visibility.Collapsed;
				}

				updateInhibit++;
				SatClipSlider.Value = currentMetadata.satClipPoint;
				updateInhibit--;

				// colorMatrixSel is compared to the combo index directly and cast to int for the
				// write.
				if (MatrixCombo.SelectedIndex != currentMetadata.colorMatrixSel)
				{
					MatrixCombo.SelectedIndex = (int)currentMetadata.colorMatrixSel;
				}

				// The matrix boxes are filled only while the working-space expander is visible;
				// when it is not, CustomMatrix keeps its previous visibility. Selection 4 shows
				// the custom 3×4 matrix: row r carries the R, G and B coefficients in columns 0 to
				// 2, and column 3 feeds the ..O box, e.g. colorMatrix[1, 3] goes to matrixGO.
				if (ExpandWS.Visibility == System.Windows.Visibility.Visible)
				{
					if (currentMetadata.colorMatrixSel == 4)
					{
						updateInhibit++;
						matrixRR.Text = string.Format(TextBoxFormatString3, currentMetadata.colorMatrix[0, 0]);
						matrixRG.Text = string.Format(TextBoxFormatString3, currentMetadata.colorMatrix[0, 1]);
						matrixRB.Text = string.Format(TextBoxFormatString3, currentMetadata.colorMatrix[0, 2]);
						matrixRO.Text = string.Format(TextBoxFormatString3, currentMetadata.colorMatrix[0, 3]);
						matrixGR.Text = string.Format(TextBoxFormatString3, currentMetadata.colorMatrix[1, 0]);
						matrixGG.Text = string.Format(TextBoxFormatString3, currentMetadata.colorMatrix[1, 1]);
						matrixGB.Text = string.Format(TextBoxFormatString3, currentMetadata.colorMatrix[1, 2]);
						matrixGO.Text = string.Format(TextBoxFormatString3, currentMetadata.colorMatrix[1, 3]);
						matrixBR.Text = string.Format(TextBoxFormatString3, currentMetadata.colorMatrix[2, 0]);
						matrixBG.Text = string.Format(TextBoxFormatString3, currentMetadata.colorMatrix[2, 1]);
						matrixBB.Text = string.Format(TextBoxFormatString3, currentMetadata.colorMatrix[2, 2]);
						matrixBO.Text = string.Format(TextBoxFormatString3, currentMetadata.colorMatrix[2, 3]);
						updateInhibit--;
						CustomMatrix.Visibility = Visibility.Visible;
					}
					else
					{
						CustomMatrix.Visibility = Visibility.Collapsed;
					}
				}
			}

			// Sets the 3D alignment panels when the first eye entry is selected. For side-by-side
			// stereo, vertical alignment and skew are always shown, and the premium and
			// professional groups appear only at UI level 1. For other clips, vertical alignment
			// and skew appear only when preformat3D is not NO_PREFORMAT, together with the premium
			// and professional groups at UI level 1; the preformat selector itself shows at UI
			// level 1 regardless.
			if (EyeControlComboBox.SelectedIndex == 0)
			{
				if (currentMetadata.clipChannels == GlobalMeta.GlobalMetaPropertiesInputFrameFormat.GM_STEREO_SBS)
				{
					VerticalAlignmentStackPanel.Visibility = Visibility.Visible;
					SkewStackPanel.Visibility = Visibility.Visible;
					if (appSettings.UILevel == 1)
					{
						Premium3D.Visibility = Visibility.Visible;
						PreformattedStackPanel.Visibility = Visibility.Collapsed;
					}
					else
					{
						Premium3D.Visibility = Visibility.Collapsed;
						PreformattedStackPanel.Visibility = Visibility.Collapsed;
					}

					if (appSettings.UILevel == 1)
					{
						Professional3D.Visibility = Visibility.Visible;
					}
					else
					{
						Professional3D.Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					VerticalAlignmentStackPanel.Visibility = Visibility.Collapsed;
					SkewStackPanel.Visibility = Visibility.Collapsed;
					if (appSettings.UILevel == 1)
					{
						PreformattedStackPanel.Visibility = Visibility.Visible;

						if (currentMetadata.preformat3D != GlobalMeta.GlobalMetaConstants.NO_PREFORMAT)
						{
							Premium3D.Visibility = Visibility.Visible;
							Professional3D.Visibility = Visibility.Visible;
							VerticalAlignmentStackPanel.Visibility = Visibility.Visible;
							SkewStackPanel.Visibility = Visibility.Visible;
						}
						else
						{
							Premium3D.Visibility = Visibility.Collapsed;
							Professional3D.Visibility = Visibility.Collapsed;
							VerticalAlignmentStackPanel.Visibility = Visibility.Collapsed;
							SkewStackPanel.Visibility = Visibility.Collapsed;
						}
					}
					else
					{
						PreformattedStackPanel.Visibility = Visibility.Collapsed;
						if (currentMetadata.preformat3D != GlobalMeta.GlobalMetaConstants.NO_PREFORMAT)
						{
							Premium3D.Visibility = Visibility.Collapsed;
							Professional3D.Visibility = Visibility.Collapsed;
							VerticalAlignmentStackPanel.Visibility = Visibility.Visible;
							SkewStackPanel.Visibility = Visibility.Visible;
						}
						else
						{
							Premium3D.Visibility = Visibility.Collapsed;
							Professional3D.Visibility = Visibility.Collapsed;
							VerticalAlignmentStackPanel.Visibility = Visibility.Collapsed;
							SkewStackPanel.Visibility = Visibility.Collapsed;
						}
					}
				}
			}

            // This is the 3D group. When InterpKeyframes returns true for keyframes3D, the code
            // reads startkf, endkf and onKeyframe from currentMetadata for the previous, next and
            // add/remove buttons, and reads paramsInterp for the sliders. Slot order is 0
            // vertical, 1 horizontal, 2 skew, 3 dzoom, 4 keystone, 5 depthtilt, 6 maskl and 7
            // maskr.
            if (currentMetadata.InterpKeyframes(currentMetadata.keyframes3D, frameIndex))
            {
                Previous3DKeyframe.IsEnabled = !currentMetadata.startkf;
                Next3DKeyframe.IsEnabled = !currentMetadata.endkf;

                // With interpKeyframes false, slots 0 to 6 are loaded from the stored per-channel
                // values instead of the interpolation, and AddRemove3DKeyFrame(false) is called
                // before onKeyframe is read.
                if (!interpKeyframes)
                {
                    currentMetadata.paramsInterp[0] = currentMetadata.vertical[channel];
                    currentMetadata.paramsInterp[1] = currentMetadata.horizontal[channel];
                    currentMetadata.paramsInterp[2] = currentMetadata.skew[channel];
                    currentMetadata.paramsInterp[3] = currentMetadata.dzoom[channel];
                    currentMetadata.paramsInterp[4] = currentMetadata.keystone[channel];
                    currentMetadata.paramsInterp[5] = currentMetadata.depthtilt[channel];
                    currentMetadata.paramsInterp[6] = currentMetadata.maskl;

                    AddRemove3DKeyFrame(false);
                }

                // On a keyframe the button offers removal with "-". Off a keyframe it offers
                // adding with "+", but it is disabled once keyframes3D already holds KF_LIMIT
                // entries.
                if (currentMetadata.onKeyframe)
                {
                    AddRemove3DKeyframeButton.Content = "-";
                    AddRemove3DKeyframeButton.IsEnabled = true;
                }
                else
                {
                    if (currentMetadata.keyframes3D.Count < currentMetadata.KF_LIMIT)
                    {
                        AddRemove3DKeyframeButton.Content = "+";
                        AddRemove3DKeyframeButton.IsEnabled = true;
                    }
                    else
                    {
                        AddRemove3DKeyframeButton.Content = "+";
                        AddRemove3DKeyframeButton.IsEnabled = false;
                    }
                }

                // Reset is enabled whenever InterpKeyframes returned true, whether or not the
                // frame sits on a keyframe.
                Reset3DKeyframe.IsEnabled = true;

                // The first three sliders are written only when their value differs from the slot.
                // Each write is bracketed by both counters, which are lowered again right after so
                // they stay balanced.
                if (currentMetadata.paramsInterp[0] != VerticalConvergenceSlider.Value)
                    {
                        updateInhibit++;
                        inhibitAddingKeyframes++;
                        VerticalConvergenceSlider.Value = currentMetadata.paramsInterp[0];
                        inhibitAddingKeyframes--;
                        updateInhibit--;
                    }

                if (currentMetadata.paramsInterp[1] != HorizontalConvergenceSlider.Value)
                    {
                        updateInhibit++;
                        inhibitAddingKeyframes++;
                        HorizontalConvergenceSlider.Value = currentMetadata.paramsInterp[1];
                        inhibitAddingKeyframes--;
                        updateInhibit--;
                    }

                if (currentMetadata.paramsInterp[2] != SkewSlider.Value)
                    {
                        updateInhibit++;
                        inhibitAddingKeyframes++;
                        SkewSlider.Value = currentMetadata.paramsInterp[2];
                        inhibitAddingKeyframes--;
                        updateInhibit--;
                    }

                // The remaining 3D sliders are written unconditionally inside one shared bracket.
                updateInhibit++;
                inhibitAddingKeyframes++;

                DZoomSlider.Value = currentMetadata.paramsInterp[3];
                KeystoneSlider.Value = currentMetadata.paramsInterp[4];
                DepthTiltSlider.Value = currentMetadata.paramsInterp[5];
                MaskLSlider.Value = currentMetadata.paramsInterp[6];
                MaskRSlider.Value = currentMetadata.paramsInterp[7];

                inhibitAddingKeyframes--;
                updateInhibit--;

                // Values are read back from the sliders, not from paramsInterp. A WPF slider
                // coerces Value into its Minimum to Maximum range, so the metadata stores what the
                // slider holds; e.g. an interpolated 1.2 on a slider whose Maximum is 1.0 is
                // stored as 1.0.
                currentMetadata.vertical[channel] = VerticalConvergenceSlider.Value;
                currentMetadata.horizontal[channel] = HorizontalConvergenceSlider.Value;
                currentMetadata.skew[channel] = SkewSlider.Value;
                currentMetadata.dzoom[channel] = DZoomSlider.Value;
                currentMetadata.keystone[channel] = KeystoneSlider.Value;
                currentMetadata.depthtilt[channel] = DepthTiltSlider.Value;
                currentMetadata.maskl = MaskLSlider.Value;
                currentMetadata.maskr = MaskRSlider.Value;
            }
            else
            {
                // When InterpKeyframes returns false, the sliders show the stored per-channel
                // values directly; adding stays enabled, and navigation and reset are disabled.
                updateInhibit++;
                inhibitAddingKeyframes++;

                HorizontalConvergenceSlider.Value = currentMetadata.horizontal[channel];
                SkewSlider.Value = currentMetadata.skew[channel];
                VerticalConvergenceSlider.Value = currentMetadata.vertical[channel];
                DZoomSlider.Value = currentMetadata.dzoom[channel];
                KeystoneSlider.Value = currentMetadata.keystone[channel];
                DepthTiltSlider.Value = currentMetadata.depthtilt[channel];
                MaskLSlider.Value = currentMetadata.maskl;
                MaskRSlider.Value = currentMetadata.maskr;

                inhibitAddingKeyframes--;
                updateInhibit--;

                AddRemove3DKeyframeButton.Content = "+";
                AddRemove3DKeyframeButton.IsEnabled = true;
                Previous3DKeyframe.IsEnabled = false;
                Next3DKeyframe.IsEnabled = false;
                Reset3DKeyframe.IsEnabled = false;
            }

			// The white-balance group follows the same pattern as the 3D group, with slots 0
			// kelvin, 1 tint, 2 wbR, 3 wbG and 4 wbB; every slider here is written only when it
			// differs from its slot.
			if (currentMetadata.InterpKeyframes(currentMetadata.keyframesWB, frameIndex))
			{
				PreviousWBKeyframe.IsEnabled = !currentMetadata.startkf;
				NextWBKeyframe.IsEnabled = !currentMetadata.endkf;

				// Stored white-balance values replace the interpolation before
				// AddRemoveWBKeyFrame(false) is called.
				if (!interpKeyframes)
				{
					currentMetadata.paramsInterp[0] = currentMetadata.kelvin[channel];
					currentMetadata.paramsInterp[1] = currentMetadata.tint[channel];
					currentMetadata.paramsInterp[2] = currentMetadata.wbR[channel];
					currentMetadata.paramsInterp[3] = currentMetadata.wbG[channel];
					currentMetadata.paramsInterp[4] = currentMetadata.wbB[channel];

					AddRemoveWBKeyFrame(false);
				}

				if (currentMetadata.onKeyframe)
				{
					AddRemoveWBKeyframeButton.Content = "-";
					AddRemoveWBKeyframeButton.IsEnabled = true;
				}
				else
				{
					// The add button follows the same KF_LIMIT rule as the 3D group, here applied
					// to keyframesWB.
					if (currentMetadata.keyframesWB.Count < currentMetadata.KF_LIMIT)
					{
						AddRemoveWBKeyframeButton.Content = "+";
						AddRemoveWBKeyframeButton.IsEnabled = true;
					}
					else
					{
						AddRemoveWBKeyframeButton.Content = "+";
						AddRemoveWBKeyframeButton.IsEnabled = false;
					}
				}

				ResetWBKeyframe.IsEnabled = true;

				if (currentMetadata.paramsInterp[0] != KelvinSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					KelvinSlider.Value = currentMetadata.paramsInterp[0];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[1] != TintSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					TintSlider.Value = currentMetadata.paramsInterp[1];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[2] != RedWBSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					RedWBSlider.Value = currentMetadata.paramsInterp[2];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[3] != GrnWBSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					GrnWBSlider.Value = currentMetadata.paramsInterp[3];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[4] != BluWBSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					BluWBSlider.Value = currentMetadata.paramsInterp[4];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				// White-balance values are read back from the sliders so that the stored values
				// include any range coercion.
				currentMetadata.kelvin[channel] = KelvinSlider.Value;
				currentMetadata.tint[channel] = TintSlider.Value;
				currentMetadata.wbR[channel] = RedWBSlider.Value;
				currentMetadata.wbG[channel] = GrnWBSlider.Value;
				currentMetadata.wbB[channel] = BluWBSlider.Value;
			}
			else
			{
				// Stored white-balance values go straight to the sliders, and only adding a
				// keyframe is offered.
				updateInhibit++;
				inhibitAddingKeyframes++;

				KelvinSlider.Value = currentMetadata.kelvin[channel];
				TintSlider.Value = currentMetadata.tint[channel];
				RedWBSlider.Value = currentMetadata.wbR[channel];
				GrnWBSlider.Value = currentMetadata.wbG[channel];
				BluWBSlider.Value = currentMetadata.wbB[channel];
				
				inhibitAddingKeyframes--;
				updateInhibit--;

				AddRemoveWBKeyframeButton.Content = "+";
				AddRemoveWBKeyframeButton.IsEnabled = true;
				PreviousWBKeyframe.IsEnabled = false;
				NextWBKeyframe.IsEnabled = false;
				ResetWBKeyframe.IsEnabled = false;
			}

			// The image group uses slots 0 exposure, 1 contrast, 2 saturation and 3 sharpen, then
			// slots 4 to 12 for the channel's nine primaries, laid out as gain R, G, B, gamma R,
			// G, B and lift R, G, B.
			if (currentMetadata.InterpKeyframes(currentMetadata.keyframesIM, frameIndex))
			{
				PreviousImageKeyframe.IsEnabled = !currentMetadata.startkf;
				NextImageKeyframe.IsEnabled = !currentMetadata.endkf;

				if (!interpKeyframes)
				{
					currentMetadata.paramsInterp[0] = currentMetadata.exposure[channel];
					currentMetadata.paramsInterp[1] = currentMetadata.contrast[channel];
					currentMetadata.paramsInterp[2] = currentMetadata.saturation[channel];
					currentMetadata.paramsInterp[3] = currentMetadata.sharpen[channel];
					// primaries[channel, i] for i from 0 to 8 maps to paramsInterp[4 + i], e.g.
					// primaries[channel, 6], lift R, goes to slot 10.
					for (int i = 0; i < 9; i++)
					{
						currentMetadata.paramsInterp[4 + i] = currentMetadata.primaries[channel, i];
					}

					AddRemoveImageKeyFrame(false);
				}

				if (currentMetadata.onKeyframe)
				{
					AddRemoveImageKeyframeButton.Content = "-";
					AddRemoveImageKeyframeButton.IsEnabled = true;
				}
				else
				{
					if (currentMetadata.keyframesIM.Count < currentMetadata.KF_LIMIT)
					{
						AddRemoveImageKeyframeButton.Content = "+";
						AddRemoveImageKeyframeButton.IsEnabled = true;
					}
					else
					{
						AddRemoveImageKeyframeButton.Content = "+";
						AddRemoveImageKeyframeButton.IsEnabled = false;
					}
				}

				ResetImageKeyframe.IsEnabled = true;

				if (currentMetadata.paramsInterp[0] != ExposureSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					ExposureSlider.Value = currentMetadata.paramsInterp[0];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[1] != ContrastSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					ContrastSlider.Value = currentMetadata.paramsInterp[1];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[2] != SaturationSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					SaturationSlider.Value = currentMetadata.paramsInterp[2];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[3] != SharpenSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					SharpenSlider.Value = currentMetadata.paramsInterp[3];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				updateInhibit++;
				inhibitAddingKeyframes++;

				GainRSlider.Value = currentMetadata.paramsInterp[4];
				GainGSlider.Value = currentMetadata.paramsInterp[5];
				GainBSlider.Value = currentMetadata.paramsInterp[6];
				GammaRSlider.Value = currentMetadata.paramsInterp[7];
				GammaGSlider.Value = currentMetadata.paramsInterp[8];
				GammaBSlider.Value = currentMetadata.paramsInterp[9];
				LiftRSlider.Value = currentMetadata.paramsInterp[10];
				LiftGSlider.Value = currentMetadata.paramsInterp[11];
				LiftBSlider.Value = currentMetadata.paramsInterp[12];

				// Each master gain, gamma and lift slider is the mean of its three channel
				// sliders, e.g. gains 1.0, 1.2 and 0.8 give a master of 1.0. The masters are set
				// after the channel sliders, so the mean uses the values those sliders actually
				// hold.
				GainSlider.Value = (GainRSlider.Value + GainGSlider.Value + GainBSlider.Value) / 3.0;
				GammaSlider.Value = (GammaRSlider.Value + GammaGSlider.Value + GammaBSlider.Value) / 3.0;
				LiftSlider.Value = (LiftRSlider.Value + LiftGSlider.Value + LiftBSlider.Value) / 3.0;

				inhibitAddingKeyframes--;
				updateInhibit--;

				// Exposure, contrast, saturation and sharpen are read back from their sliders, but
				// the primaries are copied from paramsInterp, so range coercion by the gain, gamma
				// and lift sliders is not stored back.
				currentMetadata.exposure[channel] = ExposureSlider.Value;
				currentMetadata.contrast[channel] = ContrastSlider.Value;
				currentMetadata.saturation[channel] = SaturationSlider.Value;
				currentMetadata.sharpen[channel] = SharpenSlider.Value;

				for (int i = 0; i < 9; i++)
				{
					currentMetadata.primaries[channel, i] = currentMetadata.paramsInterp[4 + i];
				}
			}
			else
			{
				// Stored image values go straight to the sliders. Here the masters are computed
				// from the stored primaries rather than from the sliders, e.g. lift primaries 0.1,
				// 0.0 and -0.1 give a master lift of 0.0.
				updateInhibit++;
				inhibitAddingKeyframes++;

				ExposureSlider.Value = currentMetadata.exposure[channel];
				ContrastSlider.Value = currentMetadata.contrast[channel];
				SaturationSlider.Value = currentMetadata.saturation[channel];
			    SharpenSlider.Value = currentMetadata.sharpen[channel];

				GainRSlider.Value = currentMetadata.primaries[channel, 0];
				GainGSlider.Value = currentMetadata.primaries[channel, 1];
				GainBSlider.Value = currentMetadata.primaries[channel, 2];
				GainSlider.Value = (currentMetadata.primaries[channel, 0] + currentMetadata.primaries[channel, 1] + currentMetadata.primaries[channel, 2]) / 3.0;

				GammaRSlider.Value = currentMetadata.primaries[channel, 3];
				GammaGSlider.Value = currentMetadata.primaries[channel, 4];
				GammaBSlider.Value = currentMetadata.primaries[channel, 5];
                GammaSlider.Value = (currentMetadata.primaries[channel, 3] + currentMetadata.primaries[channel, 4] + currentMetadata.primaries[channel, 5]) / 3.0;

				LiftRSlider.Value = currentMetadata.primaries[channel, 6];
				LiftGSlider.Value = currentMetadata.primaries[channel, 7];
				LiftBSlider.Value = currentMetadata.primaries[channel, 8];
                LiftSlider.Value = (currentMetadata.primaries[channel, 6] + currentMetadata.primaries[channel, 7] + currentMetadata.primaries[channel, 8]) / 3.0;

				inhibitAddingKeyframes--;
				updateInhibit--;

				AddRemoveImageKeyframeButton.Content = "+";
				AddRemoveImageKeyframeButton.IsEnabled = true;
				PreviousImageKeyframe.IsEnabled = false;
				NextImageKeyframe.IsEnabled = false;
				ResetImageKeyframe.IsEnabled = false;
			}

			// The frame group follows the same pattern with slots 0 offsetZ, 1 offsetX, 2 offsetY,
			// 3 offsetR, 4 offsetH, 5 offsetD, 6 offsetDC, 7 offsetDW, 8 vignetteR, 9 vignetteW,
			// 10 vignetteL and 11 offsetF; unlike the other groups, these fields are not indexed
			// by channel.
			if (currentMetadata.InterpKeyframes(currentMetadata.keyframesFR, frameIndex))
			{
				PreviousFrameKeyframe.IsEnabled = !currentMetadata.startkf;
				NextFrameKeyframe.IsEnabled = !currentMetadata.endkf;

				if (!interpKeyframes)
				{
					currentMetadata.paramsInterp[0] = currentMetadata.offsetZ;
					currentMetadata.paramsInterp[1] = currentMetadata.offsetX;
					currentMetadata.paramsInterp[2] = currentMetadata.offsetY;
					currentMetadata.paramsInterp[3] = currentMetadata.offsetR;
					currentMetadata.paramsInterp[4] = currentMetadata.offsetH;
					currentMetadata.paramsInterp[5] = currentMetadata.offsetD;
					currentMetadata.paramsInterp[6] = currentMetadata.offsetDC;
					currentMetadata.paramsInterp[7] = currentMetadata.offsetDW;
					currentMetadata.paramsInterp[8] = currentMetadata.vignetteR;
					currentMetadata.paramsInterp[9] = currentMetadata.vignetteW;
					currentMetadata.paramsInterp[10] = currentMetadata.vignetteL;
					currentMetadata.paramsInterp[11] = currentMetadata.offsetF;

					// Stored frame values replace the interpolation before
					// AddRemoveFrameKeyFrame(false) is called.
					AddRemoveFrameKeyFrame(false);
				}
				
				if (currentMetadata.onKeyframe)
				{
					AddRemoveFrameKeyframeButton.Content = "-";
					AddRemoveFrameKeyframeButton.IsEnabled = true;
				}
				else
				{
					if (currentMetadata.keyframesFR.Count < currentMetadata.KF_LIMIT)
					{
						AddRemoveFrameKeyframeButton.Content = "+";
						AddRemoveFrameKeyframeButton.IsEnabled = true;
					}
					else
					{
						AddRemoveFrameKeyframeButton.Content = "+";
						AddRemoveFrameKeyframeButton.IsEnabled = false;
					}
				}

				ResetFrameKeyframe.IsEnabled = true;

				// Each of the twelve frame sliders is written only when it differs from its slot,
				// inside its own counter bracket.
				if (currentMetadata.paramsInterp[0] != FrameOffsetZSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					FrameOffsetZSlider.Value = currentMetadata.paramsInterp[0];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[1] != FrameOffsetXSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					FrameOffsetXSlider.Value = currentMetadata.paramsInterp[1];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[2] != FrameOffsetYSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					FrameOffsetYSlider.Value = currentMetadata.paramsInterp[2];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[3] != FrameOffsetRSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					FrameOffsetRSlider.Value = currentMetadata.paramsInterp[3];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[4] != FrameOffsetHSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					FrameOffsetHSlider.Value = currentMetadata.paramsInterp[4];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[5] != FrameOffsetDSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					FrameOffsetDSlider.Value = currentMetadata.paramsInterp[5];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[6] != FrameOffsetDCenterSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					FrameOffsetDCenterSlider.Value = currentMetadata.paramsInterp[6];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[7] != FrameOffsetDWidthSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					FrameOffsetDWidthSlider.Value = currentMetadata.paramsInterp[7];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[8] != VignetteRSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					VignetteRSlider.Value = currentMetadata.paramsInterp[8];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[9] != VignetteWSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					VignetteWSlider.Value = currentMetadata.paramsInterp[9];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[10] != VignetteLSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					VignetteLSlider.Value = currentMetadata.paramsInterp[10];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				if (currentMetadata.paramsInterp[11] != FrameOffsetFSlider.Value)
				{
					updateInhibit++;
					inhibitAddingKeyframes++;
					FrameOffsetFSlider.Value = currentMetadata.paramsInterp[11];
					inhibitAddingKeyframes--;
					updateInhibit--;
				}

				// Frame values are read back from the sliders so that the stored values match the
				// slider ranges.
				currentMetadata.offsetZ = FrameOffsetZSlider.Value;
				currentMetadata.offsetX = FrameOffsetXSlider.Value;
				currentMetadata.offsetY = FrameOffsetYSlider.Value;
				currentMetadata.offsetR = FrameOffsetRSlider.Value;
				currentMetadata.offsetH = FrameOffsetHSlider.Value;
				currentMetadata.offsetD = FrameOffsetDSlider.Value;
				currentMetadata.offsetDC = FrameOffsetDCenterSlider.Value;
				currentMetadata.offsetDW = FrameOffsetDWidthSlider.Value;

				currentMetadata.vignetteR = VignetteRSlider.Value;
				currentMetadata.vignetteW = VignetteWSlider.Value;
				currentMetadata.vignetteL = VignetteLSlider.Value;
				currentMetadata.offsetF = FrameOffsetFSlider.Value;
			}
			else
			{
				// Stored frame values go straight to the sliders; the lens-style block below may
				// then override offsetH, offsetD and vignetteR in the metadata.
				updateInhibit++;
				inhibitAddingKeyframes++;

				FrameOffsetZSlider.Value = currentMetadata.offsetZ;
				FrameOffsetXSlider.Value = currentMetadata.offsetX;
				FrameOffsetYSlider.Value = currentMetadata.offsetY;
				FrameOffsetRSlider.Value = currentMetadata.offsetR;
				FrameOffsetHSlider.Value = currentMetadata.offsetH;
				FrameOffsetDSlider.Value = currentMetadata.offsetD;
				FrameOffsetDCenterSlider.Value = currentMetadata.offsetDC;
				FrameOffsetDWidthSlider.Value = currentMetadata.offsetDW;

				VignetteRSlider.Value = currentMetadata.vignetteR;
				VignetteWSlider.Value = currentMetadata.vignetteW;
				VignetteLSlider.Value = currentMetadata.vignetteL;
				FrameOffsetFSlider.Value = currentMetadata.offsetF;
				
				inhibitAddingKeyframes--;
				updateInhibit--;

				AddRemoveFrameKeyframeButton.Content = "+";
				AddRemoveFrameKeyframeButton.IsEnabled = true;
				PreviousFrameKeyframe.IsEnabled = false;
				NextFrameKeyframe.IsEnabled = false;
				ResetFrameKeyframe.IsEnabled = false;
			}

			LensStyleCombo.SelectedIndex = currentMetadata.lensStyleSel;

			// The style index is written unconditionally, and this check reads it back from the
			// combo box. Style 4 shows the custom lens: lensCustomSRC[0] to [5] feed lensSA to
			// lensSF, and lensCustomDST[0] to [5] feed lensDA to lensDF.
			if (LensStyleCombo.SelectedIndex == 4)
			{
				updateInhibit++;
				lensSA.Text = string.Format(TextBoxFormatString3, currentMetadata.lensCustomSRC[0]);
				lensSB.Text = string.Format(TextBoxFormatString3, currentMetadata.lensCustomSRC[1]);
				lensSC.Text = string.Format(TextBoxFormatString3, currentMetadata.lensCustomSRC[2]);
				lensSD.Text = string.Format(TextBoxFormatString3, currentMetadata.lensCustomSRC[3]);
				lensSE.Text = string.Format(TextBoxFormatString3, currentMetadata.lensCustomSRC[4]);
				lensSF.Text = string.Format(TextBoxFormatString3, currentMetadata.lensCustomSRC[5]);

				lensDA.Text = string.Format(TextBoxFormatString3, currentMetadata.lensCustomDST[0]);
				lensDB.Text = string.Format(TextBoxFormatString3, currentMetadata.lensCustomDST[1]);
				lensDC.Text = string.Format(TextBoxFormatString3, currentMetadata.lensCustomDST[2]);
				lensDD.Text = string.Format(TextBoxFormatString3, currentMetadata.lensCustomDST[3]);
				lensDE.Text = string.Format(TextBoxFormatString3, currentMetadata.lensCustomDST[4]);
				lensDF.Text = string.Format(TextBoxFormatString3, currentMetadata.lensCustomDST[5]);
				updateInhibit--;
				CustomLens.Visibility = Visibility.Visible;
			}
			else
			{
				CustomLens.Visibility = Visibility.Collapsed;
			}

			// Opens an updateInhibit bracket that covers the checkboxes, the lens-style labels,
			// DynamicControlsUpdate and the masking block; it is closed after the masking block
			// whether or not playback is running.
			updateInhibit++;
			// Only a value of 1 checks these boxes; 0 or any other value, e.g. 2, leaves them
			// unchecked.
			SwapEyesCheckBox.IsChecked = currentMetadata.swapLR == 1 ? true : false;
			AutoZoomCheckBox.IsChecked = currentMetadata.autoZoom == 1 ? true : false;
			// Each flip box is checked when masking this channel's flipMask with its bit gives
			// anything other than flipbitsNOWAY.
			HorizontalFlipCheckBox.IsChecked = (currentMetadata.flipMask[channel] & flipbits.H) != flipbits.flipbitsNOWAY;
			VerticalFlipCheckBox.IsChecked = (currentMetadata.flipMask[channel] & flipbits.V) != flipbits.flipbitsNOWAY;

			// Styles 1 to 5 are treated as spherical. X and Y become angle controls, and the warp
			// and vignette controls are hidden. H scale (except in style 3), D and vignette radius are forced to
			// neutral values (1, 1, 0) so hidden settings cannot still affect the image. Style 3
			// shows a radius control in place of zoom, rotation and F.
			if (currentMetadata.lensStyleSel > 0 && currentMetadata.lensStyleSel < 6)
			{
				FrameOffsetXLabel.Content = "PHI";
				FrameOffsetYLabel.Content = "THETA";

				if (LensStyleCombo.SelectedIndex == 3)
				{
					FrameOffsetFStack.Visibility = Visibility.Collapsed;
					FrameOffsetHLabel.Content = "RHO";
					FrameOffsetHStack.Visibility = Visibility.Visible;
					FrameOffsetZStack.Visibility = Visibility.Collapsed;
					FrameOffsetRStack.Visibility = Visibility.Collapsed;
				}
				else
				{
					FrameOffsetFStack.Visibility = Visibility.Visible;
					FrameOffsetHLabel.Content = "H.SCALE";
					FrameOffsetHStack.Visibility = Visibility.Collapsed;
					FrameOffsetZStack.Visibility = Visibility.Visible;
					FrameOffsetRStack.Visibility = Visibility.Visible;
				}

                FrameOffsetDStack.Visibility = Visibility.Collapsed;
                VignetteControlsStack.Visibility = Visibility.Collapsed;

                if (LensStyleCombo.SelectedIndex != 3)
                {
                    currentMetadata.offsetH = 1.0;
                }
				// These resets change only the metadata fields; the frame sliders filled earlier
				// in this method are not rewritten. They run on every refresh with a style from 1
				// to 5, so they replace any keyframed D or vignette radius value just loaded.
				currentMetadata.offsetD = 1.0;
				currentMetadata.vignetteR = 0.0;
			}
			else
			{
				// Any style outside 1 to 5 restores the planar labels and shows every frame
				// control except the F stack.
				FrameOffsetXLabel.Content = "HORIZONTAL";
				FrameOffsetYLabel.Content = "VERTICAL";
				FrameOffsetHLabel.Content = "H.SCALE";
				FrameOffsetZStack.Visibility = Visibility.Visible;
				FrameOffsetRStack.Visibility = Visibility.Visible;
				FrameOffsetFStack.Visibility = Visibility.Collapsed;
				FrameOffsetHStack.Visibility = Visibility.Visible;
				FrameOffsetDStack.Visibility = Visibility.Visible;
				VignetteControlsStack.Visibility = Visibility.Visible;
			}

            // Called after all group values, labels and visibilities have been set.
            DynamicControlsUpdate();

			// Framing is recalculated only while not playing. It starts at 16:9 and is replaced by
			// the source clip's aspect when that is non-zero, or by the playlist frame aspect for
			// a storyboard. A positive naturalFraming then overrides both; e.g. a source clip with
			// clipSrcAspect 2.0 also sets naturalFraming to 2.0.
			if (!Playing)
			{
				double framing = 16.0 / 9.0;
				if (activeClipType == ActiveClipType.T_SOURCE_CLIP)
				{
					if (currentMetadata.clipSrcAspect != 0)
					{
						framing = currentMetadata.naturalFraming = currentMetadata.clipSrcAspect;
					}
				}
				else if (activeClipType == ActiveClipType.T_STORYBOARD)
				{
					// The playlist returns width and height through pointers, which is why the
					// method is declared unsafe; 1920 by 1080 gives a framing of about 1.778.
					uint w = new uint();
                    uint h = new uint();
					playListUIControl.GetPlayListFrameAspectRatio(&w, &h);
                    framing = ((float)w) / ((float)h);
				}

				if (currentMetadata.naturalFraming > 0)
				{
					framing = currentMetadata.naturalFraming;
				}

				// A pending sample is converted to an aspect ratio once, and both inputs are
				// cleared afterwards. Y divides the framing and X multiplies it, with X winning
				// when both are set. With framing 16/9, Y = 1.2 gives about 1.481 and X = 0.75
				// gives about 1.333.
				if (framing > 0)
				{
					if (currentMetadata.imageFramingSampleY > 0)
					{
						currentMetadata.imageFramingSample = framing / currentMetadata.imageFramingSampleY;
					}
					if (currentMetadata.imageFramingSampleX > 0)
					{
						currentMetadata.imageFramingSample = framing * currentMetadata.imageFramingSampleX;
					}
					currentMetadata.imageFramingSampleX = 0;
					currentMetadata.imageFramingSampleY = 0;
				}

				// Presets are matched in order with Near. A sample of 0, or one equal to the
				// framing, selects index 0 even when it also equals a listed ratio; e.g. sample
				// 16/9 with framing 16/9 gives 0, not 3. Ratios 4:3, 1.5, 16:9, 1.85 and 2.39
				// select 1 to 5, and anything else selects the custom entry 6.
				if (Near(currentMetadata.imageFramingSample, 0.0) || Near(currentMetadata.imageFramingSample, framing))
				{
					MaskingComboBox.SelectedIndex = 0;
				}
				else if (Near(currentMetadata.imageFramingSample, 4.0 / 3.0))
				{
					MaskingComboBox.SelectedIndex = 1;
				}
				else if (Near(currentMetadata.imageFramingSample, 1.5))
				{
					MaskingComboBox.SelectedIndex = 2;
				}
				else if (Near(currentMetadata.imageFramingSample, 16.0 / 9.0))
				{
					MaskingComboBox.SelectedIndex = 3;
				}
				else if (Near(currentMetadata.imageFramingSample, 1.85))
				{
					MaskingComboBox.SelectedIndex = 4;
				}
				else if (Near(currentMetadata.imageFramingSample, 2.39))
				{
					MaskingComboBox.SelectedIndex = 5;
				}
				else
				{
					MaskingComboBox.SelectedIndex = 6;
				}

				// The custom ratio is shown as sample over 1 when the sample is at least 1, and as
				// 1 over 1/sample below 1; e.g. 2.0 shows 2.0 over 1, and 0.8 shows 1 over 1.25.
				if (MaskingComboBox.SelectedIndex == 6)
				{
					if (currentMetadata.imageFramingSample <= 0)
					{
						currentMetadata.imageFramingSample = 0;
					}
					if (currentMetadata.imageFramingSample >= 1)
					{
						MaskingNumerator.Text = string.Format(TextBoxFormatString3, currentMetadata.imageFramingSample);
						MaskingDenominator.Text = string.Format(TextBoxFormatString3, "1");
					}
					else
					{
						MaskingNumerator.Text = string.Format(TextBoxFormatString3, "1");
						MaskingDenominator.Text = string.Format(TextBoxFormatString3, 1 / currentMetadata.imageFramingSample);
					}
				}
			}

			// Closes the bracket that was opened before the checkboxes were set.
			updateInhibit--;

			if (null != PreformattedComboBox)
			{
				updateInhibit++;				
				// Only NO_PREFORMAT, OU_HALF and SBS_HALF have their own entries; any other
				// preformat3D value falls into the default case and selects index 0.
				switch (currentMetadata.preformat3D)
				{
					case GlobalMeta.GlobalMetaConstants.NO_PREFORMAT:
					default:
						PreformattedComboBox.SelectedIndex = 0;
						break;
					case GlobalMeta.GlobalMetaConstants.OU_HALF:
						PreformattedComboBox.SelectedIndex = 1;
						break;
					case GlobalMeta.GlobalMetaConstants.SBS_HALF:
						PreformattedComboBox.SelectedIndex = 2;
						break;
				}
				updateInhibit--;
			}

			if (null != DemosaicComboBox)
			{
				updateInhibit++;
				// The demosaic enum is cast straight to the combo index, so each enum value's
				// integer is the item position it selects.
				DemosaicComboBox.SelectedIndex = (int)currentMetadata.demosaic;
				updateInhibit--;
			}

			updateInhibit++;
            // UpdateLook runs with updateInhibit raised one level above the outer bracket.
            UpdateLook();
			updateInhibit--;

			// Clears any preset selection once the controls have been reloaded.
			PresetsListBox.SelectedItem = null;

            InOutSplitStack.Visibility = System.Windows.Visibility.Visible;

            bool speedInhibited = false;
            // Speed controls are filled only when the edited asset is a storyboard visual video;
            // the as cast yields null for any other type, and the block is skipped. Any exception
            // in the block is caught and discarded.
            try
            {
                CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged playListAssetEditingStoryboardSourceVisualVideo =
                    playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;

                if (null != playListAssetEditingStoryboardSourceVisualVideo)
                {
                    updateInhibit++;
                    // speedInhibited records that updateInhibit was raised, so the catch lowers it
                    // only in that case.
                    speedInhibited = true;

                    LUI_RESULT_TYPE lres = LUI_RESULT_TYPE.LUI_RESULT_TYPE_OK;
                    // The count starts at 1 and lres is not checked. A count of 1 or a
                    // template-locked entry takes the single GetSpeed path below; any other count
                    // reads the speed at the playhead.
                    uint numOfRampedSpeedNodes = 1;
                    lres = playListAssetEditingStoryboardSourceVisualVideo.GetRampedSpeedNodeCount(ref numOfRampedSpeedNodes);

                    bool isStoryboardSegmentThatPointsToMontageSegment = false;
                    if ((1 == numOfRampedSpeedNodes) || (playListAssetEditingStoryboardSourceVisualVideo.IsEditingEntryExtractedFromTemplateLockedPlayList()))
                    {
                        isStoryboardSegmentThatPointsToMontageSegment = true;
                    }

                    if (!isStoryboardSegmentThatPointsToMontageSegment)
                    {
                        // The text box shows the multiplier as a rounded percentage, e.g. 1.25
                        // gives "125" and 0.333 gives "33", and the slider value comes from
                        // Utils.LogSliderMultiplierToValue. On a speed keyframe the button offers
                        // removal with "-", and elsewhere it offers adding with "+".
                        double uiPlayheadSpeed = 1.0;
                        LUI_RESULT_TYPE lres2 = playListAssetEditingStoryboardSourceVisualVideo.GetSpeedAtCurrentPlayheadLocationUnequivocal(ref uiPlayheadSpeed);

                        // if lres2 is not ok we still used a safe default inited value of 1.0 and so we can still continue from here
                        if (playListAssetEditingStoryboardSourceVisualVideo.CurrentPlayheadLocationIsSpeedKeyframeUnequivocal())
                        {
                            // CheckAccess reports whether this thread owns the dispatcher. If it
                            // does, the controls are set directly; otherwise the same writes run
                            // synchronously through Dispatcher.Invoke.
                            if (VideoPlaySpeedValue.Dispatcher.CheckAccess() == true)
                            {
                                VideoPlaySpeedValue.Text = ((int)Math.Round(uiPlayheadSpeed * 100)).ToString();
                                VideoPlaySpeedSlider.Value = Utils.LogSliderMultiplierToValue(uiPlayheadSpeed);
                                AddRemoveVideoSpeedKeyframeButton.Content = "-";
                            }
                            else
                            {
                                // The speed is copied to a local for the lambda to capture.
                                double speedForLambda = uiPlayheadSpeed;
                                VideoPlaySpeedValue.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                    new Action(() => { VideoPlaySpeedValue.Text = ((int)Math.Round(speedForLambda * 100)).ToString(); VideoPlaySpeedSlider.Value = Utils.LogSliderMultiplierToValue(speedForLambda); AddRemoveVideoSpeedKeyframeButton.Content = "-"; }));
                            }
                        }
                        else
                        {
                            if (VideoPlaySpeedValue.Dispatcher.CheckAccess() == true)
                            {
                                VideoPlaySpeedValue.Text = ((int)Math.Round(uiPlayheadSpeed * 100)).ToString();
                                VideoPlaySpeedSlider.Value = Utils.LogSliderMultiplierToValue(uiPlayheadSpeed);
                                AddRemoveVideoSpeedKeyframeButton.Content = "+";
                            }
                            else
                            {
                                double speedForLambda = uiPlayheadSpeed;
                                VideoPlaySpeedValue.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                    new Action(() => { VideoPlaySpeedValue.Text = ((int)Math.Round(speedForLambda * 100)).ToString(); VideoPlaySpeedSlider.Value = Utils.LogSliderMultiplierToValue(speedForLambda); AddRemoveVideoSpeedKeyframeButton.Content = "+"; }));
                            }
                        }
                    }
                    else
                    {
                        // In the single-speed case the segment speed is shown, and the keyframe
                        // button label is left unchanged.
                        double uiPlayheadSpeed = 1.0;
                        LUI_RESULT_TYPE lres2 = playListAssetEditingStoryboardSourceVisualVideo.GetSpeed(ref uiPlayheadSpeed);

                        // if lres2 is not ok we still used a safe default inited value of 1.0 and so we can still continue from here

                        if (VideoPlaySpeedValue.Dispatcher.CheckAccess() == true)
                        {
                            VideoPlaySpeedValue.Text = ((int)Math.Round(uiPlayheadSpeed * 100)).ToString();
                            VideoPlaySpeedSlider.Value = Utils.LogSliderMultiplierToValue(uiPlayheadSpeed);
                        }
                        else
                        {
                            double speedForLambda = uiPlayheadSpeed;
                            VideoPlaySpeedValue.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                new Action(() => { VideoPlaySpeedValue.Text = ((int)Math.Round(speedForLambda * 100)).ToString(); VideoPlaySpeedSlider.Value = Utils.LogSliderMultiplierToValue(speedForLambda);}));
                        }
                    }

                    updateInhibit--;
                }
            }
            catch (System.Exception)
            {
                // If an exception is thrown after the speed bracket was opened, the counter is
                // lowered here so it stays balanced.
                if (speedInhibited)
                {
                    updateInhibit--;
                }
            }

            // Closes the outer bracket that was opened before the checkboxes were loaded.
            updateInhibit--;

			// Pairs with the ChannelsToAbsolute(3) call made before the values were read, under
			// the same channel != 0 condition.
			if (channel != 0)
			{
				currentMetadata.ChannelsToDelta(3);
			}
        }
    }
}
