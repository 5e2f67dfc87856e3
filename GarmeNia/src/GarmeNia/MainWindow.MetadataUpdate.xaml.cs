/*
 * Copies the main window's editing controls into the active clip's metadata and pushes the result
 * to the player. UpdateMetadata works through one control group at a time: satellite and split
 * points, lens style, color matrix, 3D offsets, white balance, image adjustments, reframing,
 * flips, curves, custom matrix and LUT text, masking ratio, 3D output format and demosaic choice.
 * It skips any group whose controls are still null. In the edit state, the keyframed groups also
 * rewrite or insert a keyframe at clipFrameIndex when their keyframe list already holds entries.
 * Shared state is currentMetadata plus the updateInhibit counter, which keeps re-entrant calls out
 * while the method runs; at the end the metadata goes to the source edit item or into the
 * storyboard asset's importer user data, and the presets list is refreshed.
 */
using Microsoft.Win32;
using System;
using System.IO.Ports;
using System.Security.Permissions;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using System.Drawing;
using System.Net.NetworkInformation;

using VelsaDex;
using Newtonsoft.Json;
using System.IO.Compression;
using Ionic.Zip;
namespace GarmeNia {
	public partial class MainWindow : Window {
		
		/// <summary>
		/// fromDoubleclickEvent forces the presets refresh at the end even while the left button
		/// reads as pressed. Nothing is done when updateInhibit is above zero, when a storyboard's
		/// asset playlist holds a non-video entry, or when a source clip has no video edit item;
		/// all three return before the counter is raised, so it stays balanced.
		/// </summary>
		private unsafe void UpdateMetadata(bool fromDoubleclickEvent) {
			// Set only by changes that need the edit UI redrawn: keyframe writes, curve changes,
			// parsed custom matrix or LUT values, and a changed masking ratio. Plain slider
			// changes on a group without keyframes leave it false.
			bool metaDataDirty = false;

			// Re-entry guard: a call arriving while an earlier call sits between the increment and
			// the decrement below returns here. Slider writes made inside this method, such as the
			// master gain, gamma and lift updates or the UpdateEditUI redraw, cannot start a
			// nested update through it.
			if (updateInhibit > 0) {
				return;
			}

			if (ActiveClipType.T_STORYBOARD == activeClipType) {
				// The runtime type must equal the video storyboard type exactly. A null
				// playListAssetEditing passes this check and is handled near the end of the
				// method.
				if (playListAssetEditing != null && ((object)playListAssetEditing).GetType() != typeof(CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged)) {
					//don't update metadata while sound is selected
					return;
				}
			} else if (ActiveClipType.T_SOURCE_CLIP == activeClipType) {
				if (currentEditItem == null || currentEditItem.itemType != EditItemType.Video) {
					//don't update metadata if the current edit item is not a video
					return;
				}
			}

			// Raised before any control is read and lowered only after UpdateEditUI, so that
			// redraw is also covered by the guard.
			updateInhibit++;

			if (channel != 0) {
				// Mirrored by ChannelsToDelta(3) near the end under the same condition. Every edit
				// in between works on the values as ChannelsToAbsolute leaves them, so both calls
				// must stay paired.
				currentMetadata.ChannelsToAbsolute(3);
			}

			// Satellite point
			bool changedSat;
			if (SatClipSlider != null) {
				// Satellite and split points are written only in the edit state; in other states
				// the comparison is made but the slider value is dropped.
				changedSat = !(currentMetadata.satClipPoint == SatClipSlider.Value);
				if (currentState == WorkflowState.S_EDIT) {
					if (changedSat) {
						currentMetadata.satClipPoint = SatClipSlider.Value;
					}
				}
			}

			// Stitch split point
			bool changedSplit;
			if (SplitSlider != null) {
				changedSplit = !(global.splitPoint == SplitSlider.Value);
				if (currentState == WorkflowState.S_EDIT) {
					if (changedSplit) {
						// The split point is kept in global rather than currentMetadata, so
						// UpdateOverrideMetadata is called after it changes. The slider's double
						// is narrowed to float.
						global.splitPoint = (float)SplitSlider.Value;
						UpdateOverrideMetadata();
					}
				}
			}

			// Lens style
			bool changedLens;
			if (LensStyleCombo != null) {
				// Unlike the two points above, lens style and color matrix are written in every
				// workflow state.
				changedLens = !(currentMetadata.lensStyleSel == LensStyleCombo.SelectedIndex);
				if (changedLens) {
					currentMetadata.lensStyleSel = LensStyleCombo.SelectedIndex;
				}
			}

			// Color matrix
			bool changedMatrix;
			if (MatrixCombo != null) {
				changedMatrix = !(currentMetadata.colorMatrixSel == MatrixCombo.SelectedIndex);
				if (changedMatrix) {
					// SelectedIndex is -1 when nothing is selected. Cast to uint and back to int
					// it stays -1, matches no case and leaves colorMatrix unchanged.
					currentMetadata.colorMatrixSel = (uint)MatrixCombo.SelectedIndex;
					switch ((int)(currentMetadata.colorMatrixSel)) {
						case 0:
							// Cases 0, 1 and 4 copy a whole stored matrix. Array.Copy treats the
							// two-dimensional arrays as flat row-major runs, so the source length
							// decides how many entries are replaced.
							Array.Copy(currentMetadata.unityMatrix, currentMetadata.colorMatrix, currentMetadata.unityMatrix.Length);
							break;
						case 1:
							Array.Copy(currentMetadata.defaultMatrix, currentMetadata.colorMatrix, currentMetadata.defaultMatrix.Length);
							break;
						case 2:
							// PAL to NTSC->Rec709
							currentMetadata.colorMatrix[0, 0] = 1.946;
							currentMetadata.colorMatrix[0, 1] = -0.783;
							currentMetadata.colorMatrix[0, 2] = -0.163;
							currentMetadata.colorMatrix[0, 3] = 0.0;
							
							currentMetadata.colorMatrix[1, 0] = -0.333;
							currentMetadata.colorMatrix[1, 1] = 1.295;
							currentMetadata.colorMatrix[1, 2] = 0.038;
							currentMetadata.colorMatrix[1, 3] = 0.0;
							
							currentMetadata.colorMatrix[2, 0] = -0.072;
							currentMetadata.colorMatrix[2, 1] = -0.927;
							currentMetadata.colorMatrix[2, 2] = 2.0;
							currentMetadata.colorMatrix[2, 3] = 0.0;
							break;
						case 3:
							// NTSC to Rec709->NTSC
							currentMetadata.colorMatrix[0, 0] = 1.375;
							currentMetadata.colorMatrix[0, 1] = -0.290;
							currentMetadata.colorMatrix[0, 2] = -0.085;
							currentMetadata.colorMatrix[0, 3] = 0.0;
							
							currentMetadata.colorMatrix[1, 0] = -0.224;
							currentMetadata.colorMatrix[1, 1] = 1.415;
							currentMetadata.colorMatrix[1, 2] = -0.191;
							currentMetadata.colorMatrix[1, 3] = 0.0;
							
							currentMetadata.colorMatrix[2, 0] = 0.083;
							currentMetadata.colorMatrix[2, 1] = -0.509;
							currentMetadata.colorMatrix[2, 2] = 1.426;
							currentMetadata.colorMatrix[2, 3] = 0.0;
							break;
						case 4:
							// Choosing custom copies customMatrix here. The matrix text boxes read
							// further down then overwrite colorMatrix on every call while the
							// selection stays 4.
							Array.Copy(currentMetadata.customMatrix, currentMetadata.colorMatrix, currentMetadata.customMatrix.Length);
							break;
				}
				}
			}

			// 3D Stereoscopic Offset: Vertical
			if (	HorizontalConvergenceSlider != null
				&&	VerticalConvergenceSlider != null
				&&	SkewSlider != null
				&&	DZoomSlider != null
				&&	KeystoneSlider != null
				&&	DepthTiltSlider != null
				&&	MaskLSlider != null
				&&	MaskRSlider != null
				) {
				bool changed3D;
				// Horizontal, vertical, skew, zoom, keystone and tilt are per channel, but both
				// masks are single values shared by every channel.
				changed3D	=	currentMetadata.horizontal[channel] != HorizontalConvergenceSlider.Value
							||	currentMetadata.vertical[channel] != VerticalConvergenceSlider.Value
							||	currentMetadata.skew[channel] != SkewSlider.Value;
				changed3D	|=	
								currentMetadata.dzoom[channel] != DZoomSlider.Value
							||	currentMetadata.keystone[channel] != KeystoneSlider.Value
							||	currentMetadata.depthtilt[channel] != DepthTiltSlider.Value
							||	currentMetadata.maskl != MaskLSlider.Value
							||	currentMetadata.maskr != MaskRSlider.Value;
				if (currentState == WorkflowState.S_EDIT) {
					if (changed3D) {
						// All eight values are written together when any one differs, and only in
						// the edit state.
						currentMetadata.horizontal[channel] = HorizontalConvergenceSlider.Value;
						currentMetadata.vertical[channel] = VerticalConvergenceSlider.Value;
						currentMetadata.skew[channel] = SkewSlider.Value;
						currentMetadata.dzoom[channel] = DZoomSlider.Value;
						currentMetadata.keystone[channel] = KeystoneSlider.Value;
						currentMetadata.depthtilt[channel] = DepthTiltSlider.Value;
						currentMetadata.maskl = MaskLSlider.Value;
						currentMetadata.maskr = MaskRSlider.Value;

						// Update the keyframe for the current frame
						if (currentMetadata.keyframes3D.Count > 0) {
							long pos = clipFrameIndex;
							bool inserted = false;

							foreach (KeyFrame k in currentMetadata.keyframes3D) {
								if (k.position == pos) {
									// Parameter order for this group is vertical, horizontal,
									// skew, zoom, keystone, tilt, left mask, right mask. Vertical
									// comes before horizontal, unlike the assignments above, and
									// the new-keyframe path below must use the same order.
									k.parameters[0] = currentMetadata.vertical[channel];
									k.parameters[1] = currentMetadata.horizontal[channel];
									k.parameters[2] = currentMetadata.skew[channel];
									k.parameters[3] = currentMetadata.dzoom[channel];
									k.parameters[4] = currentMetadata.keystone[channel];
									k.parameters[5] = currentMetadata.depthtilt[channel];
									k.parameters[6] = currentMetadata.maskl;
									k.parameters[7] = currentMetadata.maskr;
									inserted = true;
									metaDataDirty = true;
									break;
								}
							}
							// Add serially ordered
							if (!inserted && inhibitAddingKeyframes == 0 && currentMetadata.keyframes3D.Count < currentMetadata.KF_LIMIT) {
								KeyFrame k = new KeyFrame();
								k.position = pos;
								k.parameters[0] = currentMetadata.vertical[channel];
								k.parameters[1] = currentMetadata.horizontal[channel];
								k.parameters[2] = currentMetadata.skew[channel];
								k.parameters[3] = currentMetadata.dzoom[channel];
								k.parameters[4] = currentMetadata.keystone[channel];
								k.parameters[5] = currentMetadata.depthtilt[channel];
								k.parameters[6] = currentMetadata.maskl;
								k.parameters[7] = currentMetadata.maskr;
								int i = 0;
								// Inserts in front of the first keyframe positioned after pos,
								// keeping the list sorted by position. Example: with positions 10,
								// 20, 40 and pos 30, i reaches 2 and the list becomes 10, 20, 30,
								// 40. The loop leaves straight after Insert, so it never steps on
								// over the list it just changed.
								foreach (KeyFrame keyframe in currentMetadata.keyframes3D) {
									if (keyframe.position > pos) {
										currentMetadata.keyframes3D.Insert(i, k);
										inserted = true;
										metaDataDirty = true;
										break;
									}
									i++;
								}
								// No later keyframe was found, so i equals Count and Insert
								// appends. For example, pos 50 with positions 10, 20, 40 goes in
								// at index 3.
								if (!inserted) {
									// After last element
									currentMetadata.keyframes3D.Insert(i, k);
									metaDataDirty = true;
								}
							}
						}
					}
				}
			}

			// Color Temperature White Balance

			if (	KelvinSlider != null
				&&	TintSlider != null
				&&	RedWBSlider != null
				&&	GrnWBSlider != null
				&&	BluWBSlider != null
				) {
				bool changedWB;
				changedWB = false;

				// kelvinTintOrRGB picks which control set drives white balance for this channel: 1
				// means the R, G, B sliders, any other value means kelvin and tint. Only the
				// driving sliders are compared, so moving the other set alone changes nothing.
				if (currentMetadata.kelvinTintOrRGB[channel] == 1) {
					changedWB = (currentMetadata.wbR[channel] != RedWBSlider.Value) || (currentMetadata.wbG[channel] != GrnWBSlider.Value) || (currentMetadata.wbB[channel] != BluWBSlider.Value);
				} else {
					changedWB = (currentMetadata.kelvin[channel] != KelvinSlider.Value) || (currentMetadata.tint[channel] != TintSlider.Value);
				}

				if (currentState == WorkflowState.S_EDIT) {
					if (changedWB) {
						if (currentMetadata.kelvinTintOrRGB[channel] == 1) {
							currentMetadata.wbR[channel] = RedWBSlider.Value;
							currentMetadata.wbG[channel] = GrnWBSlider.Value;
							currentMetadata.wbB[channel] = BluWBSlider.Value;

							// The kelvin and tint slider values are passed by ref as starting
							// values. GetColorTempFromWB then writes back kelvin and tint computed
							// from the RGB sliders, so both representations are stored.
							double outK = KelvinSlider.Value;
							double outT = TintSlider.Value;

							Conversions.GetColorTempFromWB(ref outK, ref outT, RedWBSlider.Value, GrnWBSlider.Value, BluWBSlider.Value);

							currentMetadata.kelvin[channel] = outK;
							currentMetadata.tint[channel] = outT;
						} else {
							currentMetadata.kelvin[channel] = KelvinSlider.Value;
							currentMetadata.tint[channel] = TintSlider.Value;

							// The mirror of the RGB branch: the RGB slider values seed the ref
							// arguments, and GetWBFromColorTemp replaces them from kelvin and
							// tint. The sliders themselves are not moved.
							double outR = RedWBSlider.Value;
							double outG = GrnWBSlider.Value;
							double outB = BluWBSlider.Value;

							Conversions.GetWBFromColorTemp(ref outR, ref outG, ref outB, KelvinSlider.Value, TintSlider.Value);
							currentMetadata.wbR[channel] = outR;
							currentMetadata.wbG[channel] = outG;
							currentMetadata.wbB[channel] = outB;
						}

						// Update the keyframe for the current frame
						if (currentMetadata.keyframesWB.Count > 0) {
							long pos = clipFrameIndex;
							bool inserted = false;

							foreach (KeyFrame k in currentMetadata.keyframesWB) {
								if (k.position == pos) {
									// White balance keyframes hold five values in the order
									// kelvin, tint, R, G, B, with both representations kept
									// whatever the mode.
									k.parameters[0] = currentMetadata.kelvin[channel];
									k.parameters[1] = currentMetadata.tint[channel];
									k.parameters[2] = currentMetadata.wbR[channel];
									k.parameters[3] = currentMetadata.wbG[channel];
									k.parameters[4] = currentMetadata.wbB[channel];
									inserted = true;
									metaDataDirty = true;
									break;
								}
							}
							// Add serially ordered
							if (!inserted && inhibitAddingKeyframes == 0 && currentMetadata.keyframesWB.Count < currentMetadata.KF_LIMIT) {
								KeyFrame k = new KeyFrame();
								k.position = pos;
								k.parameters[0] = currentMetadata.kelvin[channel];
								k.parameters[1] = currentMetadata.tint[channel];
								k.parameters[2] = currentMetadata.wbR[channel];
								k.parameters[3] = currentMetadata.wbG[channel];
								k.parameters[4] = currentMetadata.wbB[channel];
								int i = 0;
								// Sorted insertion as in the 3D group, appending when no keyframe
								// lies after pos.
								foreach (KeyFrame keyframe in currentMetadata.keyframesWB) {
									if (keyframe.position > pos) {
										currentMetadata.keyframesWB.Insert(i, k);
										inserted = true;
										metaDataDirty = true;
										break;
									}
									i++;
								}
								if (!inserted) {
									// After last element
									currentMetadata.keyframesWB.Insert(i, k);
									metaDataDirty = true;
								}
							}
						}


					}
				}
			}

			// Image Manipulation

			if (	ExposureSlider != null
				&&	ContrastSlider != null
				&&	SaturationSlider != null
				&&	SharpenSlider != null
				&&	GainSlider != null
				&&	GainRSlider != null
				&&	GainGSlider != null
				&&	GainBSlider != null
				&&	GammaSlider != null
				&&	GammaRSlider != null
				&&	GammaGSlider != null
				&&	GammaBSlider != null
				&&	LiftSlider != null
				&&	LiftRSlider != null
				&&	LiftGSlider != null
				&&	LiftBSlider != null
				) {
				bool changedIM;
				// Each delta is the mean of the stored R, G, B values minus the master slider. A
				// nonzero delta means the master slider no longer matches the stored colors.
				double deltaG = 0, deltaGM = 0, deltaGMl = 0;

				changedIM = 		currentMetadata.exposure[channel] != ExposureSlider.Value
								||	currentMetadata.contrast[channel] != ContrastSlider.Value
								||	currentMetadata.saturation[channel] != SaturationSlider.Value
								||	currentMetadata.sharpen[channel] != SharpenSlider.Value;

				changedIM			|=	currentMetadata.primaries[channel,0] != GainRSlider.Value
								||	currentMetadata.primaries[channel,1] != GainGSlider.Value
								||	currentMetadata.primaries[channel,2] != GainBSlider.Value
								||	currentMetadata.primaries[channel,3] != GammaRSlider.Value
								||	currentMetadata.primaries[channel,4] != GammaGSlider.Value
								||	currentMetadata.primaries[channel,5] != GammaBSlider.Value
								||	currentMetadata.primaries[channel,6] != LiftRSlider.Value
								||	currentMetadata.primaries[channel,7] != LiftGSlider.Value
								||	currentMetadata.primaries[channel,8] != LiftBSlider.Value;
				// Example: stored gains 1.0, 1.2, 0.8 average 1.0. With GainSlider at 1.1, deltaG
				// is -0.1, so in the edit state GainSlider is reset to the mean of the three
				// per-color sliders. The master sliders are never stored, only derived.
				deltaG = (currentMetadata.primaries[channel,0] + currentMetadata.primaries[channel,1] + currentMetadata.primaries[channel,2]) / 3.0 - GainSlider.Value;
				deltaGM = (currentMetadata.primaries[channel,3] + currentMetadata.primaries[channel,4] + currentMetadata.primaries[channel,5]) / 3.0 - GammaSlider.Value;
				deltaGMl = (currentMetadata.primaries[channel,6] + currentMetadata.primaries[channel,7] + currentMetadata.primaries[channel,8]) / 3.0 - LiftSlider.Value;
				changedIM			|=	deltaG != 0
								||	deltaGM != 0
								||	deltaGMl != 0
								|| 	currentMetadata.lensStyleSel != LensStyleCombo.SelectedIndex;

				if (currentState == WorkflowState.S_EDIT) {
					if (changedIM) {
						if (deltaG != 0) {
							// Writing a master slider may raise its change handler; any call back
							// into this method stops at the updateInhibit guard.
							GainSlider.Value = (GainRSlider.Value + GainGSlider.Value + GainBSlider.Value) / 3.0;
						}
						if (deltaGM != 0) {
							GammaSlider.Value = (GammaRSlider.Value + GammaGSlider.Value + GammaBSlider.Value) / 3.0;
						}
						if (deltaGMl != 0) {
							LiftSlider.Value = (LiftRSlider.Value + LiftGSlider.Value + LiftBSlider.Value) / 3.0;
						}

						// The per-color sliders, not the masters, are stored. Primaries columns
						// 0-2 hold gain, 3-5 gamma and 6-8 lift, each for R, G, B.
						currentMetadata.exposure[channel] = ExposureSlider.Value;
						currentMetadata.contrast[channel] = ContrastSlider.Value;
						currentMetadata.saturation[channel] = SaturationSlider.Value;
						currentMetadata.sharpen[channel] = SharpenSlider.Value;
						currentMetadata.primaries[channel,0] = GainRSlider.Value;
						currentMetadata.primaries[channel,1] = GainGSlider.Value;
						currentMetadata.primaries[channel,2] = GainBSlider.Value;
						currentMetadata.primaries[channel,3] = GammaRSlider.Value;
						currentMetadata.primaries[channel,4] = GammaGSlider.Value;
						currentMetadata.primaries[channel,5] = GammaBSlider.Value;
						currentMetadata.primaries[channel,6] = LiftRSlider.Value;
						currentMetadata.primaries[channel,7] = LiftGSlider.Value;
						currentMetadata.primaries[channel,8] = LiftBSlider.Value;
						// Update the keyframe for the current frame
						if (currentMetadata.keyframesIM.Count > 0) {
							long pos = clipFrameIndex;
							bool inserted = false;

							foreach (KeyFrame k in currentMetadata.keyframesIM) {
								if (k.position == pos) {
									k.parameters[0] = currentMetadata.exposure[channel];
									k.parameters[1] = currentMetadata.contrast[channel];
									k.parameters[2] = currentMetadata.saturation[channel];
									k.parameters[3] = currentMetadata.sharpen[channel];
									// Keyframe layout: exposure, contrast, saturation and sharpen
									// at 0-3, then the nine primaries at 4-12 in the same column
									// order.
									for (int i=0; i<9; i++) {
										k.parameters[i+4] = currentMetadata.primaries[channel,i];
									}
									inserted = true;
									metaDataDirty = true;
									break;
								}
							}
							// Add serially ordered
							if (!inserted && inhibitAddingKeyframes == 0 && currentMetadata.keyframesIM.Count < currentMetadata.KF_LIMIT) {
								KeyFrame k = new KeyFrame();
								k.position = pos;
								k.parameters[0] = currentMetadata.exposure[channel];
								k.parameters[1] = currentMetadata.contrast[channel];
								k.parameters[2] = currentMetadata.saturation[channel];
								k.parameters[3] = currentMetadata.sharpen[channel];
								for (int i=0; i<9; i++) {
									k.parameters[i+4] = currentMetadata.primaries[channel,i];
								}
								// Named i2 because C# does not let a local in this block reuse the
								// name i already declared by the for loop just above.
								int i2 = 0;
								foreach (KeyFrame keyframe in currentMetadata.keyframesIM) {
									if (keyframe.position > pos) {
										currentMetadata.keyframesIM.Insert(i2, k);
										inserted = true;
										metaDataDirty = true;
										break;
									}
									i2++;
								}
								// Appends after the last keyframe when none lies after pos.
								if (!inserted) {
									// After last element
									currentMetadata.keyframesIM.Insert(i2, k);
									metaDataDirty = true;
								}
							}
						}
					}
				}
			}

			// Frame reframing

			if (	FrameOffsetZSlider != null
				&&	FrameOffsetXSlider != null
				&&	FrameOffsetYSlider != null
				&&	FrameOffsetRSlider != null
				&&	FrameOffsetHSlider != null
				&&	FrameOffsetDSlider != null
				&&	FrameOffsetDCenterSlider != null
				&&	FrameOffsetDWidthSlider != null
				&&	VignetteRSlider != null
				&&	VignetteWSlider != null
				&&	VignetteLSlider != null
				&&	FrameOffsetFSlider != null
				) {
				bool changedFR;
				// All twelve reframing and vignette values are single values rather than per
				// channel, so every channel shares them.
				changedFR = 		currentMetadata.offsetZ != FrameOffsetZSlider.Value
								||	currentMetadata.offsetX != FrameOffsetXSlider.Value
								||	currentMetadata.offsetY != FrameOffsetYSlider.Value
								||	currentMetadata.offsetR != FrameOffsetRSlider.Value
								||	currentMetadata.offsetH != FrameOffsetHSlider.Value
								||	currentMetadata.offsetD != FrameOffsetDSlider.Value
								||	currentMetadata.offsetDC != FrameOffsetDCenterSlider.Value
								||	currentMetadata.offsetDW != FrameOffsetDWidthSlider.Value
								||	currentMetadata.vignetteR != VignetteRSlider.Value
								||	currentMetadata.vignetteW != VignetteWSlider.Value
								||	currentMetadata.vignetteL != VignetteLSlider.Value
								||	currentMetadata.offsetF != FrameOffsetFSlider.Value;

				if (currentState == WorkflowState.S_EDIT) {
					if (changedFR) {
						// Written together, in the edit state only, when any one differs.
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

						// Update the keyframe for the current frame
						if (currentMetadata.keyframesFR.Count > 0) {
							long pos = clipFrameIndex;
							bool inserted = false;

							foreach (KeyFrame k in currentMetadata.keyframesFR) {
								if (k.position == pos) {
									// Keyframe layout: Z, X, Y, R, H, D, D center and D width
									// offsets at 0-7, vignette R, W, L at 8-10 and the F offset at
									// 11. The insertion path below repeats this order.
									k.parameters[0] = currentMetadata.offsetZ;
									k.parameters[1] = currentMetadata.offsetX;
									k.parameters[2] = currentMetadata.offsetY;
									k.parameters[3] = currentMetadata.offsetR;
									k.parameters[4] = currentMetadata.offsetH;
									k.parameters[5] = currentMetadata.offsetD;
									k.parameters[6] = currentMetadata.offsetDC;
									k.parameters[7] = currentMetadata.offsetDW;
									k.parameters[8] = currentMetadata.vignetteR;
									k.parameters[9] = currentMetadata.vignetteW;
						     		k.parameters[10] = currentMetadata.vignetteL;
									k.parameters[11] = currentMetadata.offsetF;
									inserted = true;
									metaDataDirty = true;
									break;
								}
							}
							// Add serially ordered
							if (!inserted && inhibitAddingKeyframes == 0 && currentMetadata.keyframesFR.Count < currentMetadata.KF_LIMIT) {
								KeyFrame k = new KeyFrame();
								k.position = pos;
								k.parameters[0] = currentMetadata.offsetZ;
								k.parameters[1] = currentMetadata.offsetX;
								k.parameters[2] = currentMetadata.offsetY;
								k.parameters[3] = currentMetadata.offsetR;
								k.parameters[4] = currentMetadata.offsetH;
								k.parameters[5] = currentMetadata.offsetD;
								k.parameters[6] = currentMetadata.offsetDC;
								k.parameters[7] = currentMetadata.offsetDW;
								k.parameters[8] = currentMetadata.vignetteR;
								k.parameters[9] = currentMetadata.vignetteW;
					     		k.parameters[10] = currentMetadata.vignetteL;
								k.parameters[11] = currentMetadata.offsetF;
								int i = 0;
								foreach (KeyFrame keyframe in currentMetadata.keyframesFR) {
									if (keyframe.position > pos) {
										currentMetadata.keyframesFR.Insert(i, k);
										inserted = true;
										metaDataDirty = true;
										break;
									}
									i++;
								}
								if (!inserted) {
									// After last element
									currentMetadata.keyframesFR.Insert(i, k);
									metaDataDirty = true;
								}
							}
						}
					}
				}
			}

			// Mirror/flip channels

			if (	VerticalFlipCheckBox != null 
				&&	HorizontalFlipCheckBox != null
				) {
				// Each channel has its own pair of bits, horizontal first: channel 0 uses 0x10 and
				// 0x20, channel 1 uses 0x01 and 0x02, channel 2 uses 0x04 and 0x08. Example:
				// channel 2 with both boxes checked gives 0x0C. Any other channel value leaves the
				// mask 0.
				int flipMask = 0;

				switch(channel) {
					case 0:
						// IsChecked is a nullable bool, so comparing it with true treats the
						// indeterminate state as unchecked.
						if (HorizontalFlipCheckBox.IsChecked == true) {
							flipMask |= 0x10;
						}
						if (VerticalFlipCheckBox.IsChecked == true) {
							flipMask |= 0x20;
						}
						break;
					
					case 1:
						if (HorizontalFlipCheckBox.IsChecked == true) {
							flipMask |= 0x01;
						}
						if (VerticalFlipCheckBox.IsChecked == true) {
							flipMask |= 0x02;
						}
						break;
					
					case 2:
						if (HorizontalFlipCheckBox.IsChecked == true) {
							flipMask |= 0x04;
						}
						if (VerticalFlipCheckBox.IsChecked == true) {
							flipMask |= 0x08;
						}
						break;
				}
				
				// Only this channel's slot is written, and it holds only this channel's bits. The
				// mask is written in every state and does not mark the metadata dirty.
				currentMetadata.flipMask[channel] = flipMask;
			}
			
			// Look-Up Table selection

			if (	LensStyleCombo != null
				) {
				// Writes the lens style again with no state check, matching what the earlier lens
				// style step already stored.
				currentMetadata.lensStyleSel = LensStyleCombo.SelectedIndex;
			}

			// Input and output curve selection

			if (	InputCurveComboBox != null
				&&	InputCurvePower != null
				) {
				// Only an index change rewrites the curve. Power and its enabled flag are both
				// derived from the index through Curve, so after a change they always follow the
				// selected index.
				if (currentMetadata.inputCurve != InputCurveComboBox.SelectedIndex) {
					currentMetadata.inputCurve = InputCurveComboBox.SelectedIndex;
					currentMetadata.inputCurvePower = Curve.Index2CurvePower(InputCurveComboBox.SelectedIndex);
					currentMetadata.inputCurvePowerEnabled = Curve.Index2CurvePowerEnabled(InputCurveComboBox.SelectedIndex);
					metaDataDirty = true;
				}
			}
			if (	OutputCurveComboBox != null
				&&	OutputCurvePower != null
				) {
				// Same rule as the input curve, for the output side.
				if (currentMetadata.outputCurve != OutputCurveComboBox.SelectedIndex) {
					currentMetadata.outputCurve = OutputCurveComboBox.SelectedIndex;
					currentMetadata.outputCurvePowerEnabled = Curve.Index2CurvePowerEnabled(OutputCurveComboBox.SelectedIndex);
					currentMetadata.outputCurvePower = Curve.Index2CurvePower(OutputCurveComboBox.SelectedIndex);
					metaDataDirty = true;
				}
			}

			// Custom Matrix Controls

			if (	MatrixCombo != null
				&&	currentMetadata.colorMatrixSel == 4	// Custom
				) { 
				// Each box is parsed with Double.Parse in the current culture. A box that fails to
				// parse throws at that point: entries already assigned keep their new values, the
				// rest keep the old ones, metaDataDirty is not set, and the exception is
				// swallowed.
				try {
					currentMetadata.colorMatrix[0,0] = Double.Parse(this.matrixRR.Text);
					currentMetadata.colorMatrix[0,1] = Double.Parse(this.matrixRG.Text);
					currentMetadata.colorMatrix[0,2] = Double.Parse(this.matrixRB.Text);
					currentMetadata.colorMatrix[0,3] = Double.Parse(this.matrixRO.Text);
			
					currentMetadata.colorMatrix[1,0] = Double.Parse(this.matrixGR.Text);
					currentMetadata.colorMatrix[1,1] = Double.Parse(this.matrixGG.Text);
					currentMetadata.colorMatrix[1,2] = Double.Parse(this.matrixGB.Text);
					currentMetadata.colorMatrix[1,3] = Double.Parse(this.matrixGO.Text);
			
					currentMetadata.colorMatrix[2,0] = Double.Parse(this.matrixBR.Text);
					currentMetadata.colorMatrix[2,1] = Double.Parse(this.matrixBG.Text);
					currentMetadata.colorMatrix[2,2] = Double.Parse(this.matrixBB.Text);
					currentMetadata.colorMatrix[2,3] = Double.Parse(this.matrixBO.Text);
					metaDataDirty = true;
				} catch {
				}
			}

			// Custom LUT Controls

			if (	LensStyleCombo != null
				&&	currentMetadata.lensStyleSel == 4	// Custom
				) { 
				// Six source and six destination values for the custom lens style. A bad entry
				// gives the same partial update as the custom matrix above.
				try {
					currentMetadata.lensCustomSRC[0] = Double.Parse(this.lensSA.Text);
					currentMetadata.lensCustomSRC[1] = Double.Parse(this.lensSB.Text);
					currentMetadata.lensCustomSRC[2] = Double.Parse(this.lensSC.Text);
					currentMetadata.lensCustomSRC[3] = Double.Parse(this.lensSD.Text);
					currentMetadata.lensCustomSRC[4] = Double.Parse(this.lensSE.Text);
					currentMetadata.lensCustomSRC[5] = Double.Parse(this.lensSF.Text);
			
					currentMetadata.lensCustomDST[0] = Double.Parse(this.lensDA.Text);
					currentMetadata.lensCustomDST[1] = Double.Parse(this.lensDB.Text);
					currentMetadata.lensCustomDST[2] = Double.Parse(this.lensDC.Text);
					currentMetadata.lensCustomDST[3] = Double.Parse(this.lensDD.Text);
					currentMetadata.lensCustomDST[4] = Double.Parse(this.lensDE.Text);
					currentMetadata.lensCustomDST[5] = Double.Parse(this.lensDF.Text);
			
					metaDataDirty = true;
				} catch {
				}
			}

			// Masking

			if (MaskingComboBox != null) {
				// The old ratio is kept so that metaDataDirty is set only when the selection
				// actually changes the stored value.
				double origMask = currentMetadata.imageFramingSample;
				switch (MaskingComboBox.SelectedIndex) {
					// Index 0 stores 0.0 and indexes 1-5 store fixed ratios, e.g. 16.0/9.0 is
					// about 1.778. An index outside 0-6, such as -1 with no selection, leaves the
					// ratio unchanged.
					case 0: currentMetadata.imageFramingSample = 0.0; break;
					case 1: currentMetadata.imageFramingSample = 4.0/3.0; break;
					case 2: currentMetadata.imageFramingSample = 1.5; break;
					case 3: currentMetadata.imageFramingSample = 16.0/9.0; break;
					case 4: currentMetadata.imageFramingSample = 1.85; break;
					case 5: currentMetadata.imageFramingSample = 2.39; break;
					case 6: {
						double den, num;
						// The custom ratio is numerator over denominator. The denominator must
						// parse and be above zero, otherwise 1.0 is stored. Example: 2.35 over 1
						// stores 2.35, while 4 over 0 or a blank box stores 1.0.
						if (Double.TryParse(MaskingDenominator.Text, out den) && den > 0.0 && Double.TryParse(MaskingNumerator.Text, out num)) {
							currentMetadata.imageFramingSample = num / den;
						} else {
							currentMetadata.imageFramingSample = 1.0;
						}
						break;
					} 
				}
				if (currentMetadata.imageFramingSample != origMask) {
					metaDataDirty = true;
				}
			}

			// 3D Pre-Formatted Output

			if (	PreformattedComboBox != null
				) {
				// Index 1 maps to preformat3D 2 and index 2 maps to 1, so index and stored value
				// differ. Any index not listed, including -1, falls through default to 0.
				switch (PreformattedComboBox.SelectedIndex) {
					default:
					case 0:	// Dual-stream CinemaDNG
						currentMetadata.preformat3D = 0;
						break;

					case 1:	// Side-by-side Left-right CinemaDNG
						currentMetadata.preformat3D = 2;
						break;
				
					case 2:	// Top/Bottom Right-left CinemaDNG
						currentMetadata.preformat3D = 1;
						break;
				}
			}

			// Demosaicing Algorithm

			if (	DemosaicComboBox != null
				&& 	currentMetadata.sourceType == GlobalMeta.GlobalMetaPropertiesSourceType.GM_RAW
			)
			{
				// The demosaic choice is only stored for RAW sources (GM_RAW).
				currentMetadata.demosaic = (uint) DemosaicComboBox.SelectedIndex;
			}
	
			// Runs while updateInhibit is still raised, so control changes made during the redraw
			// cannot re-enter.
			if (metaDataDirty) {
				UpdateEditUI (true);
			}

			// Lowered before any later return, so the storyboard early return below leaves the
			// guard balanced.
			updateInhibit--;

			// Channel mergers
			if (channel != 0) {
				// Mirrors the ChannelsToAbsolute(3) call at the top and runs before the metadata
				// is cloned or serialized below.
				currentMetadata.ChannelsToDelta(3);
			}

			// Changes were made, update the current imageprovider
			// If the main player is focused and the active clip is a storyboard, then the asset editing playlist is what this function
			// is supposed to update because it's what the user expects.
			if (playListAssetEditing == null) {
				if (activeClipType == ActiveClipType.T_SOURCE_CLIP) {
					System.Console.WriteLine ("Asset editing playlist not initialized.");
				}
			}
			else if (activeClipType == ActiveClipType.T_SOURCE_CLIP && currentEditItem != null) {
				// The edit item receives the result of Clone, not the currentMetadata reference
				// itself, then applies it through its own UpdateMetadata.
				currentEditItem.metadata = (ClipMetadata) currentMetadata.Clone();
				currentEditItem.UpdateMetadata();
			} else if (activeClipType == ActiveClipType.T_STORYBOARD && playListAssetEditing != null) {
				// as yields null for any other asset type; the method then returns without
				// refreshing the presets list.
				CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged rp = (object)playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
				if(rp == null)
					return;

				byte[] metadata = currentMetadata.ToByteArray();

				CFMediaPlayerImporterUserDataManaged userData = new CFMediaPlayerImporterUserDataManaged();
				// The byte array is pinned so the garbage collector cannot move it while the raw
				// pointer is in use. The handle is freed once SetImporterUserData has returned,
				// and the pointer must not be used after that.
				GCHandle pinnedArray = GCHandle.Alloc(metadata, GCHandleType.Pinned);
				IntPtr pointer = pinnedArray.AddrOfPinnedObject();

				userData.InitManagedToRalneRioActiveMetadata((byte*)pointer.ToPointer(), (ulong)metadata.Length);
				rp.SetImporterUserData(userData);

				pinnedArray.Free();
			}

			// While the left mouse button is held, for example during a slider drag, the presets
			// list is left alone. It is refreshed once the button is released, or at once for a
			// double-click.
			if (Mouse.LeftButton != MouseButtonState.Pressed || fromDoubleclickEvent) {
				//if mouse not still down, save as the last metadata change, otherwise keep saving until it is let go
				if (activeClipType == ActiveClipType.T_SOURCE_CLIP || activeClipType == ActiveClipType.T_STORYBOARD) {
					UpdateMetadataPresetsList();
				}
			}

		}
	}
}
