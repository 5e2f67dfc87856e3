/*
 * Window handlers for the white-balance keyframe controls, the framing and masking controls, and
 * the management of named metadata databases. The databases are subdirectories under LUTsPath, and
 * activeDB names the current one. White-balance keyframes live in currentMetadata.keyframesWB,
 * kept in ascending position order. Each keyframe stores Kelvin, tint and R/G/B gains in parameter
 * slots 0 to 4 for the current channel. Code that moves sliders from stored values raises
 * updateInhibit first, so the slider ValueChanged handlers don't write metadata back or refresh
 * the video. Databases move in and out as .cdb/.fdb files: a flat run of records, each a 60-byte
 * header followed by a file's bytes.
 */
using System;
using System.Linq;

namespace GarmeNia
{
	public partial class MainWindow : System.Windows.Window
	{
		#region RGB-WB Control Events
		/// <summary>
		/// Shift gives a coarse step of 100 instead of 10. KelvinSlider_ValueChanged fires on the
		/// slider change and does the metadata write and refresh.
		/// </summary>
		private void KelvinIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
				this.KelvinSlider.Value += 100.0;
			else
				this.KelvinSlider.Value += 10.0;
			UpdateEditUI(true);
		}

		private void ResetWBKeyframe_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			ResetWBKeyframes();
		}

		
		/// <summary>
		/// Drops every white-balance keyframe. The UI, metadata and video are refreshed only if
		/// there was at least one keyframe to remove.
		/// </summary>
		void ResetWBKeyframes()
		{
			if (currentMetadata == null)
				return;
			
			if (currentMetadata.keyframesWB.Count > 0)
			{
				currentMetadata.keyframesWB.Clear();
				
				UpdateEditUI(true);
				UpdateMetadata();
				RefreshVideo();
			}
		}

		/// <summary>
		/// Moves the playhead back to the nearest white-balance keyframe before the current frame
		/// and loads its values into the metadata and sliders. Does nothing outside edit state or
		/// while the player is running.
		/// </summary>
		private void PreviousWBKeyframe_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (currentState != WorkflowState.S_EDIT)
				return;

			// Ignore click if during playback
			if (this.mediaPlayer is null)
				return;

			if (currentMetadata == null)
				return;

			// A nonzero speed means playback is running; jumping then would fight the player for
			// the playhead.
			if (GetCFMediaPlayerSpeed() != 0)
				return;

			uint currentFrame = clipFrameIndex;
			// -1 marks that no earlier keyframe was found; a long holds every uint position as
			// well as this sentinel.
			long prevFrame = -1;

			double[] parameters = new double[GarmeNia.KeyFrame.MAX_KEYFRAMED_PARAMS];

			if (currentMetadata.keyframesWB.Count > 0)
			{
				foreach (KeyFrame key in currentMetadata.keyframesWB)
				{
					// Every earlier keyframe overwrites the previous pick. Because the list is
					// sorted, the last one kept is the closest. Example: keys at 10, 40, 80 with
					// the current frame at 60 leaves prevFrame = 40.
					if (key.position < currentFrame)
					{
						prevFrame = key.position;
						for (int i = 0; i < GarmeNia.KeyFrame.MAX_KEYFRAMED_PARAMS; i++)
						{
							parameters[i] = key.parameters[i];
						}
					}
				}

				if (prevFrame >= 0)
				{
					this.currentMetadata.kelvin[this.channel] = parameters[0];
					this.currentMetadata.tint[this.channel] = parameters[1];
					this.currentMetadata.wbR[this.channel] = parameters[2];
					this.currentMetadata.wbG[this.channel] = parameters[3];
					this.currentMetadata.wbB[this.channel] = parameters[4];
					// Raised before the sliders are set, so their ValueChanged handlers skip their
					// metadata and refresh work. The values were already written to
					// currentMetadata just above.
					this.updateInhibit++;
					this.KelvinSlider.Value = parameters[0];
					this.TintSlider.Value = parameters[1];
					this.RedWBSlider.Value = parameters[2];
					this.GrnWBSlider.Value = parameters[3];
					this.BluWBSlider.Value = parameters[4];
					this.clipFrameIndex = (uint)prevFrame;
					UpdatePlayHeadPosition();
					this.updateInhibit--;
				}
			}

		}

		/// <summary>
		/// Toggles or sets a white-balance keyframe at clipFrameIndex from the current channel's
		/// Kelvin, tint and RGB values. With removeIfPresent, an existing keyframe at that frame is
		/// deleted. Without it, the existing keyframe is overwritten. Otherwise a new keyframe is
		/// inserted in sorted position, if the count is below KF_LIMIT.
		/// </summary>
		void AddRemoveWBKeyFrame(bool removeIfPresent)
		{
			if (currentState != WorkflowState.S_EDIT)
				return;

			// Ignore click if during playback
			if (this.mediaPlayer == null)
				return;

			if (currentMetadata == null)
				return;

			uint index = clipFrameIndex;			
			int max = currentMetadata.KF_LIMIT;

			// If at same position, remove existing keyframe
			if (currentMetadata.keyframesWB.Count > 0)
			{
				foreach (KeyFrame key in currentMetadata.keyframesWB)
				{
					if ((uint)key.position == index)
					{
						// In set-only mode the match is left here and overwritten by the insertion
						// loop below.
						if (!removeIfPresent)
							continue;

						// The method returns right after Remove, so the foreach never continues
						// over the modified list.
						currentMetadata.keyframesWB.Remove(key);
						// Counter held up while the UI and video refresh after a removal. Code
						// that tests inhibitAddingKeyframes can then tell a refresh from a
						// removal.
						inhibitAddingKeyframes++;
						UpdateEditUI(true);
						UpdateMetadata();
						RefreshVideo();
						inhibitAddingKeyframes--;
						return;
					}
				}
			}

			// Check for room
			if (currentMetadata.keyframesWB.Count >= max)
			{
				UpdateEditUI(true);
				UpdateMetadata();
				return;
			}

			// Prepare for inserting a new keyframe
			KeyFrame keyframe = new KeyFrame();
			keyframe.position = index;
			keyframe.parameters[0] = currentMetadata.kelvin[channel];
			keyframe.parameters[1] = currentMetadata.tint[channel];
			keyframe.parameters[2] = currentMetadata.wbR[channel];
			keyframe.parameters[3] = currentMetadata.wbG[channel];
			keyframe.parameters[4] = currentMetadata.wbB[channel];
			

			// Search for insertion point. Match -> overwrite existing keyframe.
			uint count = 0;
			// count tracks the list index of the key being examined, so it becomes the insertion
			// index. Example: keys at 10 and 50, index 30: count is 1 when 50 is reached, and the
			// new key lands between them. For index 60 the loop ends with count 2, and the key is
			// appended.
			foreach (KeyFrame key in currentMetadata.keyframesWB)
			{
				if ((uint)key.position == index && !removeIfPresent)
				{
					key.parameters[0] = currentMetadata.kelvin[channel];
					key.parameters[1] = currentMetadata.tint[channel];
					key.parameters[2] = currentMetadata.wbR[channel];
					key.parameters[3] = currentMetadata.wbG[channel];
					key.parameters[4] = currentMetadata.wbB[channel];
					return;
				}
				else if (key.position > index)
				{
					// Insert
					this.currentMetadata.keyframesWB.Insert((int)count, keyframe);
					UpdateEditUI(true);
					UpdateMetadata();
					return;
				}
				count++;
			}

			// Insert at end
			this.currentMetadata.keyframesWB.Insert((int)count, keyframe);
			UpdateEditUI(true);
			UpdateMetadata();
		}

		private void AddRemoveWBKeyFrame_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			AddRemoveWBKeyFrame( true );
		}

		/// <summary>
		/// Mirror of PreviousWBKeyframe_Click. The first keyframe after the current frame is the
		/// nearest one, because the list is sorted. Its values are loaded and the playhead jumps to
		/// it. Nothing happens if no later keyframe exists.
		/// </summary>
		private void NextWBKeyframe_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (currentState != WorkflowState.S_EDIT)
				return;

			// Ignore click if during playback
			if (this.mediaPlayer == null)
				return;

			if (currentMetadata == null)
				return;

			if (GetCFMediaPlayerSpeed() != 0)
				return;

			uint currentFrame = clipFrameIndex;

			// First find either an exact match or place to insert
			if (currentMetadata.keyframesWB.Count > 0)
			{
				foreach (KeyFrame key in currentMetadata.keyframesWB)
				{
					if ((uint)key.position > currentFrame)
					{
						this.currentMetadata.kelvin[this.channel] = key.parameters[0];
						this.currentMetadata.tint[this.channel] = key.parameters[1];
						this.currentMetadata.wbR[this.channel] = key.parameters[2];
						this.currentMetadata.wbG[this.channel] = key.parameters[3];
						this.currentMetadata.wbB[this.channel] = key.parameters[4];
						this.updateInhibit++;
						this.KelvinSlider.Value = key.parameters[0];
						this.TintSlider.Value = key.parameters[1];
						this.RedWBSlider.Value = key.parameters[2];
						this.GrnWBSlider.Value = key.parameters[3];
						this.BluWBSlider.Value = key.parameters[4];
						this.clipFrameIndex = (uint)key.position;
						UpdatePlayHeadPosition();
						this.updateInhibit--;
						break;
					}
				}
			}
		}





		/// <summary>
		/// Runs only for user changes. When updateInhibit is nonzero, the values came from a
		/// keyframe jump, and currentMetadata already holds them.
		/// </summary>
		private void KelvinSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			if (currentMetadata == null)
				return;

			// Slider used to adjust Color
			if (this.updateInhibit == 0)
			{
				this.currentMetadata.kelvinTintOrRGB[this.channel] = 0; // used Kelvin, Tint to control WB, use those values
				this.UpdateMetadata();
				UpdateEditUI(true);
				this.RefreshVideo();
			}
		}

		private void TintSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			// Slider used to adjust Color
			if (this.currentMetadata == null)
				return;

			if (this.updateInhibit == 0)
			{
				this.currentMetadata.kelvinTintOrRGB[this.channel] = 0; // used Kelvin, Tint to control WB, use those values
				this.UpdateMetadata();
				UpdateEditUI(true);
				this.RefreshVideo();
			}

		}

		/// <summary>
		/// Framing offsets are read from the sliders by UpdateMetadata; no inhibit check, so
		/// programmatic changes also refresh.
		/// </summary>
		private void FrameOffsetRSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			this.UpdateMetadata();
			RefreshVideo();
		}

		private void FrameOffsetFSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			this.UpdateMetadata();
			this.RefreshVideo();
		}

		private void FrameOffsetHSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			this.UpdateMetadata();
			this.RefreshVideo();
		}

		private void FrameOffsetDSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			// Runs before UpdateMetadata so any dependent controls are adjusted before the
			// metadata is gathered.
			DynamicControlsUpdate();
			this.UpdateMetadata();
			this.RefreshVideo();
		}

		#endregion


		/// <summary>
		/// Shift gives a step of 10 instead of 1; TintSlider_ValueChanged does the metadata update
		/// and refresh.
		/// </summary>
		private void TintIncrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
				this.TintSlider.Value += 10.0;
			else
				this.TintSlider.Value += 1.0;
		}

		private void TintDecrementButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
				this.TintSlider.Value -= 10.0;
			else
				this.TintSlider.Value -= 1.0;
		}

		private void mediaPlayerBorder_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
		}

		private void VideoBackground_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			System.Windows.Point location = e.GetPosition(this.VideoBackground);
		}

		/// <summary>
		/// Clears the stored framing values and returns the masking combo to its first entry with
		/// the ratio boxes hidden. Callers must do their own UpdateMetadata and RefreshVideo.
		/// </summary>
		void MaskingReset()
		{
			// Raised while the controls change, for handlers that test updateInhibit.
			// MaskingComboBox_SelectionChanged doesn't test it, so the index change still triggers
			// an update and refresh.
			this.updateInhibit++;

			if (this.currentMetadata != null)
			{
				this.currentMetadata.naturalFraming = 0.0;
				this.currentMetadata.imageFramingSample = 0.0;
				this.currentMetadata.imageFramingSampleX = this.currentMetadata.imageFramingSampleY = 0.0;
			}

			this.MaskingComboBox.SelectedIndex = 0;
			this.MaskingNumerator.Visibility = System.Windows.Visibility.Hidden;
			this.MaskingDenominator.Visibility = System.Windows.Visibility.Hidden;
			this.ColonLabel.Visibility = System.Windows.Visibility.Hidden;

			this.updateInhibit--;
		}

		private void MaskingLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			MaskingReset();
			// Passes true to UpdateMetadata, unlike the other masking handlers, after the reset.
			this.UpdateMetadata(true);
			this.RefreshVideo();
		}

		private void MaskingComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Null while the XAML is still loading, when the first selection change can fire
			// before the text boxes exist.
			if (this.MaskingNumerator == null)
				return;

			// Index 6 is the only entry that shows the numerator and denominator boxes, both
			// seeded with 1.0.
			if (this.MaskingComboBox.SelectedIndex == 6)
			{
				this.MaskingDenominator.Text = String.Format(TextBoxFormatString3, 1.0);
				this.MaskingNumerator.Text = String.Format(TextBoxFormatString3, 1.0);
				this.MaskingNumerator.Visibility = System.Windows.Visibility.Visible;
				this.MaskingDenominator.Visibility = System.Windows.Visibility.Visible;
				this.ColonLabel.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				this.MaskingNumerator.Visibility = System.Windows.Visibility.Hidden;
				this.MaskingDenominator.Visibility = System.Windows.Visibility.Hidden;
				this.ColonLabel.Visibility = System.Windows.Visibility.Hidden;
			}
		
			this.UpdateMetadata();
			this.RefreshVideo();
		}

		private void MaskingNumTextKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Ignore during program load
			if (this.MaskingNumerator == null)
				return;

			// Only Return commits, and not while another update is in progress.
			if ( e.Key.Equals(System.Windows.Input.Key.Return) && this.updateInhibit == 0)
			{
				// Held up while Text is rewritten, so the lost-focus handler, which tests the same
				// counter, does nothing in between.
				this.updateInhibit++;
				double val;
				try
				{
					// Parsed with the current culture; any unparsable text, including an empty
					// box, becomes 0.0 and is written back formatted.
					val = Double.Parse(this.MaskingNumerator.Text);
				}
				catch (Exception)
				{
					val = 0.0;
				}
				this.MaskingNumerator.Text = String.Format(TextBoxFormatString3, val);
				this.updateInhibit--;
				this.UpdateMetadata();
				RefreshVideo();
			}
		}

		private void MaskingNumTextLostFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			// Ignore during program load
			if (this.MaskingNumerator == null)
				return;

			if (this.updateInhibit == 0)
			{
				this.updateInhibit++;
				double val;
				try
				{
					val = Double.Parse(this.MaskingNumerator.Text);
				}
				catch (Exception)
				{
					val = 0.0;
				}
				this.MaskingNumerator.Text = String.Format(TextBoxFormatString3, val);
				this.updateInhibit--;
				this.UpdateMetadata();
				this.RefreshVideo();
			}
		}

		private void MaskingNumText_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
		}

		private void MaskingDenText_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
		}

		/// <summary>
		/// Same parse-and-reformat commit as the numerator handlers, on the denominator box and
		/// triggered by focus loss.
		/// </summary>
		private void MaskingDenLostFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			if (this.MaskingDenominator != null && this.updateInhibit == 0)
			{
				this.updateInhibit++;
				double val;
				try
				{
					val = Double.Parse(this.MaskingDenominator.Text);
				}
				catch (Exception)
				{
					val = 0.0;
				}
				this.MaskingDenominator.Text = String.Format(TextBoxFormatString3, val);
				this.updateInhibit--;
				this.UpdateMetadata();
				this.RefreshVideo();
			}
		}

		private void MaskingDenKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Ignore during program load
			if (this.MaskingDenominator is null)
				return;

			if (e.Key.Equals(System.Windows.Input.Key.Return) && this.updateInhibit == 0)
			{
				this.updateInhibit++;
				double val;
				try
				{
					val = Double.Parse(this.MaskingDenominator.Text);
				}
				catch (Exception)
				{
					val = 0.0;
				}
				this.MaskingDenominator.Text = String.Format(TextBoxFormatString3, val);
				this.updateInhibit--;
				this.UpdateMetadata();
				this.RefreshVideo();
			}
		}

		/// <summary>
		/// Swaps the database buttons for the name-entry panel. Tag "NEW" tells SaveDB_Click to
		/// create an empty database rather than copy the active one.
		/// </summary>
		private void NewDBButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DBButtonStackPanel.Visibility = System.Windows.Visibility.Hidden;
			this.DatabaseComboBox.Visibility = System.Windows.Visibility.Hidden;
			this.NewBranchPanel.Visibility = System.Windows.Visibility.Visible;
			this.DBImportExportStack.Visibility = System.Windows.Visibility.Hidden;
			this.NewDBText.Text = "";
			this.NewDBText.Tag = "NEW";
			this.NewDBText.Focus();
		}

		/// <summary>
		/// Pre-fills the active database name. SaveDB_Click rejects that exact name
		/// (case-insensitive), so the user must change it. Tag "BRANCH" makes SaveDB copy the
		/// active database's files.
		/// </summary>
		private void BranchDBButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DBButtonStackPanel.Visibility = System.Windows.Visibility.Hidden;
			this.DatabaseComboBox.Visibility = System.Windows.Visibility.Hidden;
			this.NewBranchPanel.Visibility = System.Windows.Visibility.Visible;
			this.DBImportExportStack.Visibility = System.Windows.Visibility.Hidden;
			this.NewDBText.Text = activeDB;
			this.NewDBText.Tag = "BRANCH";
			this.NewDBText.Focus();
		}

		/* File Database Format:
		 *		42 Bytes: File Name
		 *		1  Byte: unused
		 *		2  Byte: unused
		 *		4  Byte: File Length
		 *		12 Byte: File Write Time
		 *			SW Year
		 *			SW Month
		 *			SW Day
		 *			SW Hour
		 *			SW Minute
		 *			SW Second
		 *		File Length: File Data
		 */
		private void ImportDBButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// yes means merge into the existing directory; false means write into a fresh or
			// renamed directory.
			bool yes = false;
			bool cancel = false;

			// configure open file dialog box
			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Import Database";
			dlg.Multiselect = false;
			dlg.Filter = "RalneRio Metadata Database (*.cdb)|*.cdb"; // Filter files by .cdb extension
			dlg.InitialDirectory = "My Documents";

			// show open file dialog box and select file
			Nullable<bool> result = dlg.ShowDialog();
			if (result == false || result == null)
				return;

			// Build the new database directory
            string name = System.IO.Path.GetFileNameWithoutExtension(dlg.SafeFileName);
			// Example: importing looks.cdb targets LUTsPath\looks.
			string newPath = LUTsPath + "\\" + name;

			if (System.IO.Directory.Exists(newPath))
			{
                DatabaseMerge merge = new DatabaseMerge();
                merge.ShowDialog();
                DatabaseMerge.Selection select = merge.GetSelection();
                switch(select)
                {
                    case DatabaseMerge.Selection.Merge:
                        yes = true; // use yes branch to merge files
                        break;
                    case DatabaseMerge.Selection.Rename:
                        name = merge.GetName();
                        newPath = LUTsPath + "\\" + name;
                        yes = false;
                        break;
                    case DatabaseMerge.Selection.Cancel:
                        yes = false;
                        cancel = true;
                        break;
                    // Any other result falls through with yes false. CreateDirectory below leaves
                    // an existing directory as is, and records overwrite files without the date
                    // check.
                    default:
                        yes = false;
                        break;
                }
                if (cancel)
                    return;
			}


			// If branched, all files are imported to new branch
			if (!yes)
			{
				System.IO.Directory.CreateDirectory(newPath);
			}

			// Open the file
			System.IO.FileStream file = new System.IO.FileStream(dlg.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			System.IO.BinaryReader reader = new System.IO.BinaryReader(file);

			try
			{
				// A trailing backslash ensures the prefix test below cannot match a sibling
				// directory; for example, base ...\looks\ does not prefix ...\looks2\x.
				string baseFullPath = System.IO.Path.GetFullPath(newPath).TrimEnd('\\') + "\\";
				// No exit condition: at end of stream ReadChars returns short and the next
				// ReadInt16 throws. The outer catch then ends the import, as it also does for an
				// invalid date or an I/O error. Files written before that point remain.
				while (true)
				{
					// get the file name
					char[] readName = reader.ReadChars(42);
					string fileName = new string(readName);
					fileName = fileName.TrimEnd( "\0".ToCharArray() );
					string filePath = newPath + "\\" + fileName;

					// Read top level
					reader.ReadInt16();

					// Read length
					int length = reader.ReadInt32();

					// Read date
					Int16 year = reader.ReadInt16();
					Int16 month = reader.ReadInt16();
					Int16 day = reader.ReadInt16();
					Int16 hour = reader.ReadInt16();
					Int16 minute = reader.ReadInt16();
					Int16 second = reader.ReadInt16();
					DateTime importWriteTime = new DateTime(year, month, day, hour, minute, second);

					// Only entries that resolve to a file inside the database directory are imported
					string fullFilePath = System.IO.Path.GetFullPath(filePath);
					// Also rejects an empty name, which resolves to the directory itself and has
					// the same length as the base. Skipped records still consume their data, so
					// the stream stays aligned on the next header.
					if (fullFilePath.Length <= baseFullPath.Length || !fullFilePath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
					{
						reader.ReadBytes(length);
						continue;
					}
					
					// Check if  current file is more recent
					if (yes && System.IO.File.Exists(filePath))
					{
						System.IO.FileInfo info = new System.IO.FileInfo(filePath);
						// A negative comparison means the imported copy is older; equal or newer
						// times overwrite.
						if (importWriteTime.CompareTo(info.LastWriteTime) < 0)
						{
							// don't import
							reader.ReadBytes(length);
							continue;
						}
					}

					// FileMode.Create truncates any existing file before the record's bytes are
					// written.
					System.IO.FileStream outFile = new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
					System.IO.BinaryWriter writer = new System.IO.BinaryWriter(outFile);

					writer.Write(reader.ReadBytes(length));

					// flush and close the file
					writer.Close();
					outFile.Close();

					// set times
                    try
                    {
                        // Failures to set the times are ignored; the data has already been
                        // written.
                        System.IO.File.SetCreationTime(filePath, importWriteTime);
                        System.IO.File.SetLastWriteTime(filePath, importWriteTime);
                    }
                    catch { }



				}
			}
			catch (Exception)
			{
			}

			reader.Close();
			file.Close();

			// Switches to the imported database even after a merge, then rescans the database list
			// so the combo shows it.
			activeDB = name;
			FindCFMetadataDBs();
			UpdateEditUI(true);
			this.RefreshVideo();
		}

		/// <summary>
		/// Writes a &lt;clip file&gt;.fdb sidecar next to the clip, holding only the active
		/// database's files whose names start with the clip's GUID in upper case. It uses the same
		/// record layout as the .cdb export. The sidecar is created even when no file matches, but
		/// the success message appears only if at least one record was written.
		/// </summary>
		private void SidecarDBButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (this.currentMetadata is null)
				return;

			int count = 0;
			int top = 1;

			System.IO.FileStream file = new System.IO.FileStream(this.currentEditItem.fileName + ".fdb", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(file);

			// Get all color LUTS in this directory
			foreach (string LUTPath in System.IO.Directory.GetFiles(LUTsPath + "\\" + activeDB, this.currentMetadata.fileGUID.ToString().ToUpper() + ".col*"))
			{
				System.IO.FileInfo info = new System.IO.FileInfo(LUTPath);
				// Only 41-character names are packed; with the version byte they fill the 42-byte
				// name field the importer reads.
				if (info.Name.Length != 41)
					continue;
				// Write file name
				writer.Write(info.Name.ToCharArray());

				// Write last modified date
				System.DateTime dateTime = info.LastWriteTime;
				writer.Write((byte)0);					// version
				writer.Write((Int16)top);				// level of hierarchy     
				writer.Write((Int32)info.Length);		// data length   10
				writer.Write((Int16)dateTime.Year);
				writer.Write((Int16)dateTime.Month);
				writer.Write((Int16)dateTime.Day);
				writer.Write((Int16)dateTime.Hour);
				writer.Write((Int16)dateTime.Minute);
				writer.Write((Int16)dateTime.Second);

				// Write file
				System.IO.FileStream metadataFile = new System.IO.FileStream(LUTPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				System.IO.BinaryReader reader = new System.IO.BinaryReader(metadataFile);
				Byte[] data = new Byte[metadataFile.Length];
				reader.Read(data, 0, (Int32)metadataFile.Length);
				writer.Write(data, 0, (Int32)metadataFile.Length);
				reader.Close();
				metadataFile.Close();

				// Used as a flag, not a tally: any written record enables the success message.
				count = 1;
			}

			writer.Close();
			file.Close();

			if (count > 0)
			{
				System.Windows.MessageBox.Show("file database (.fdb) sidecar created: " + this.currentEditItem.fileName + ".fdb", "Export Success", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
			}
		}


		/// <summary>
		/// Packs every file matching *.col* in the active database directory into one .cdb file,
		/// using the 60-byte header described above the import handler. Files whose names aren't
		/// exactly 41 characters are left out.
		/// </summary>
		private void ExportDBButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// configure save file dialog box
			Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Export Database";
			dlg.AddExtension = true;
			dlg.DefaultExt = ".cdb";
			dlg.Filter = "RalneRio Metadata Database (*.cdb)|*.cdb"; // Filter files by extension
			dlg.InitialDirectory = "My Documents";

			// show save file dialog box and select file
			Nullable<bool> result = dlg.ShowDialog();
			if (result == false || result == null)
				return;

			int top = 1;

			System.IO.FileStream file = new System.IO.FileStream(dlg.FileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(file);

			// Get all LUTS in this directory
			foreach (string LUTPath in System.IO.Directory.GetFiles(LUTsPath + "\\" + activeDB, "*.col*"))
			{
				System.IO.FileInfo info = new System.IO.FileInfo(LUTPath);
				if (info.Name.Length != 41)
					continue;

				// Write file name
				writer.Write(info.Name.ToCharArray());

				// Write last modified date
				System.DateTime dateTime = info.LastWriteTime;
                writer.Write((byte)0);					// version
				// Written as 1 for every record; the importer reads and discards it.
				writer.Write((Int16)top);				// level of hierarchy     
				writer.Write((Int32)info.Length);		// data length   10
				writer.Write((Int16)dateTime.Year);
				writer.Write((Int16)dateTime.Month);
				writer.Write((Int16)dateTime.Day );
				writer.Write((Int16)dateTime.Hour );
				writer.Write((Int16)dateTime.Minute);
				writer.Write((Int16)dateTime.Second);

				// Write file
				System.IO.FileStream metadataFile = new System.IO.FileStream(LUTPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				System.IO.BinaryReader reader = new System.IO.BinaryReader(metadataFile);
				Byte[] data = new Byte[metadataFile.Length];
				reader.Read(data, 0, (Int32)metadataFile.Length);
				writer.Write(data, 0, (Int32)metadataFile.Length);
				reader.Close();
				metadataFile.Close();
			}

			writer.Close();
			file.Close();
		}



		/// <summary>
		/// Commits the name panel: creates the database directory, copies the active database's
		/// files into it for a branch, and makes it active. It then stores the name under DBPath in
		/// the user's registry, rescans and restores the normal panel. Any failure before the
		/// registry step shows a message and keeps the name panel open.
		/// </summary>
		private void SaveDB_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				if (String.IsNullOrWhiteSpace(this.NewDBText.Text) || (((string)this.NewDBText.Tag).Equals("BRANCH") && String.Equals(this.NewDBText.Text, activeDB, StringComparison.OrdinalIgnoreCase)))
				{
					System.Windows.MessageBox.Show("Please enter a new database name.");
					return;
				}

				// check that the database doesn't exist
				string newPath = LUTsPath + "\\" + this.NewDBText.Text;
				if (System.IO.Directory.Exists(newPath))
				{
					System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show("A database already exists by that name. Do you wish to overwrite it?",
																							 "Confirm Overwire", System.Windows.MessageBoxButton.YesNo);
					if (result == System.Windows.MessageBoxResult.Yes)
					{
						// Yes deletes the old directory and its contents, and CreateDirectory
						// below recreates it empty. With No, the existing directory is reused as
						// it is.
						this.DeleteDB(this.NewDBText.Text);
					}
				}


				System.IO.Directory.CreateDirectory(newPath);

				// make a copy of the previous database to branch from
				if (((string)this.NewDBText.Tag).Equals("BRANCH"))
				{
					foreach (string file in System.IO.Directory.GetFiles(LUTsPath + "\\" + activeDB))
					{
						string fileName = file.Substring(file.LastIndexOf('\\')+1);
						// File.Copy without overwrite throws if the target already has a file of
						// that name; that lands in the catch below.
						System.IO.File.Copy(file, newPath + "\\" + fileName);
					}
				}

				activeDB = this.NewDBText.Text;
			}
			catch (Exception)
			{
				System.Windows.MessageBox.Show("Unable to save the database.");
				return;
			}


			// save it as the default database
			Microsoft.Win32.RegistryKey key;
			try
			{
				key = Microsoft.Win32.Registry.CurrentUser;
				// OpenSubKey returns null when the key doesn't exist. SetValue then throws, the
				// catch swallows it, and the default simply isn't saved.
				key = key.OpenSubKey("SOFTWARE\\RalneRio\\ColorProcessing", true);
				key.SetValue("DBPath", activeDB);
				key.Close();
			}
			catch (Exception)
			{

			}

			FindCFMetadataDBs();
			UpdateEditUI(true);

			this.DBButtonStackPanel.Visibility = System.Windows.Visibility.Visible;
			this.DatabaseComboBox.Visibility = System.Windows.Visibility.Visible;
			this.NewBranchPanel.Visibility = System.Windows.Visibility.Hidden;
			this.DBImportExportStack.Visibility = System.Windows.Visibility.Visible;
			this.DatabaseComboBox.Focus();

			UpdateMetadata();
			RefreshVideo();
		}



		private void CancelDB_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DBButtonStackPanel.Visibility = System.Windows.Visibility.Visible;
			this.DatabaseComboBox.Visibility = System.Windows.Visibility.Visible;
			this.NewBranchPanel.Visibility = System.Windows.Visibility.Hidden;
			this.DBImportExportStack.Visibility = System.Windows.Visibility.Visible;
			this.NewDBText.Text = "";
			this.DatabaseComboBox.Focus();
		}

		/// <summary>
		/// Makes the chosen database active, stores it as the registry default, and reloads the
		/// current clip's metadata from it. Skipped while updateInhibit is raised, so programmatic
		/// repopulation of the combo doesn't switch databases.
		/// </summary>
		private void DatabaseComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (this.DatabaseComboBox.Items.Count <= 0)
				return;

			if (updateInhibit > 0)
				return;

			// Get array of strings from list with string data type
			System.Array arrCollection;
			arrCollection = FoundDBNames.ToArray();

			// Combo entries are assumed to follow FoundDBNames order, so the selected index picks
			// the name directly.
			activeDB = (string)arrCollection.GetValue( this.DatabaseComboBox.SelectedIndex );

			Microsoft.Win32.RegistryKey key;
			key = Microsoft.Win32.Registry.CurrentUser;
			try
			{
				key = key.OpenSubKey("SOFTWARE\\RalneRio\\ColorProcessing", true);
				key.SetValue("DBPath", activeDB);
			}
			catch (Exception)
			{
			}
			key?.Close();


			// now update the current metadata
			if (this.currentEditItem is null)
				return;

			// A fresh ClipMetadata is built for the same clip file, so its values come from the
			// newly selected database.
			this.currentMetadata = new ClipMetadata(this.currentEditItem.fileName);

			UpdateEditUI(true);
			RefreshVideo();
		}

		/// <summary>
		/// Truncates the name at the first occurrence of each character that can't appear in a
		/// directory name, since String.Remove(int) drops everything from that index. Example:
		/// "day/night" becomes "day". Setting Text re-enters this handler, which then finds nothing
		/// more to cut.
		/// </summary>
		private void NewDBText_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			try
			{
				if (this.NewDBText.Text.Contains('\\'))
					this.NewDBText.Text = this.NewDBText.Text.Remove(this.NewDBText.Text.IndexOf('\\'));
				if (this.NewDBText.Text.Contains('/'))
					this.NewDBText.Text = this.NewDBText.Text.Remove(this.NewDBText.Text.IndexOf('/'));
				if (this.NewDBText.Text.Contains('?'))
					this.NewDBText.Text = this.NewDBText.Text.Remove(this.NewDBText.Text.IndexOf('?'));
				if (this.NewDBText.Text.Contains('*'))
					this.NewDBText.Text = this.NewDBText.Text.Remove(this.NewDBText.Text.IndexOf('*'));
				if (this.NewDBText.Text.Contains('<'))
					this.NewDBText.Text = this.NewDBText.Text.Remove(this.NewDBText.Text.IndexOf('<'));
				if (this.NewDBText.Text.Contains('>'))
					this.NewDBText.Text = this.NewDBText.Text.Remove(this.NewDBText.Text.IndexOf('>'));
				if (this.NewDBText.Text.Contains('\"'))
					this.NewDBText.Text = this.NewDBText.Text.Remove(this.NewDBText.Text.IndexOf('\"'));
				if (this.NewDBText.Text.Contains(':'))
					this.NewDBText.Text = this.NewDBText.Text.Remove(this.NewDBText.Text.IndexOf(':'));
			}
			catch (Exception)
			{
			}
		}

		private void DeleteDBButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// An empty name would make DeleteDB target LUTsPath itself.
			if (activeDB == "")
				return;  // no database selected, ignore

			if (activeDB == "db")
			{
				System.Windows.MessageBox.Show("You cannot delete the default database 'db'. If you wish to work with a different database, click \"New\"", "Cannot Delete", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
				return;
			}

			System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure you want to delete the selected database? All associated color and look information will be deleted and cannot be undone.",
																					 "Confirm Delete", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
			if (result != System.Windows.MessageBoxResult.Yes)
				return;

			// The directory is removed recursively, the list is rescanned and selection moves to
			// the first entry. That selection change switches activeDB through
			// DatabaseComboBox_SelectionChanged.
			this.DeleteDB(activeDB);
			FindCFMetadataDBs();
			UpdateEditUI(true);
			this.DatabaseComboBox.SelectedIndex = 0;
			RefreshVideo();
		}

		void DeleteDB(string db)
		{
			string directory = LUTsPath + "\\" + db;
			try
			{
				System.IO.Directory.Delete(directory, true );
			}
			catch (Exception)
			{
				System.Windows.MessageBox.Show("Could not delete database. Please try again");
			}
		}

		private void VideoBackground_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}

		private void VideoBackground_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}

		/// <summary>
		/// Wheel over the video adjusts framing. Ctrl+wheel steps FrameOffsetRSlider by 2×
		/// FRAMING_INCREMENT_SMALL, or by FRAMING_INCREMENT_LARGE with Shift. A plain wheel steps
		/// FrameOffsetZSlider by 4× or 20× FRAMING_INCREMENT_LARGE. Upward wheel motion (positive
		/// Delta) increases the value.
		/// </summary>
		private unsafe void VideoBackground_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			if (e.Delta == 0)
				return;

			if (this.appSettings.UILevel == 0)
				return;


			// Dimensions stay 0 when no playlist applies, which makes the whole handler a no-op
			// below.
			uint width = 0, height = 0;
			double pixelRatio;
			// The program playlist is queried when the monitor shows program output; otherwise the
			// asset-editing playlist is used. The unsafe block is needed because these calls fill
			// in values through pointers.
			if (this.playList != null && this.monitorState == VelsaDex.MonitorState.Program)
			{
				((VelsaDex.CFMediaPlayerPlayListManaged)this.playList).GetFrameDimensions(&width, &height);
				((VelsaDex.CFMediaPlayerPlayListManaged)this.playList).GetPixelAspectRatio(&pixelRatio);
			}
			else if (this.playListAssetEditing != null)
			{
				((VelsaDex.CFMediaPlayerPlayListManaged)this.playListAssetEditing).GetFrameDimensions(&width, &height);
				((VelsaDex.CFMediaPlayerPlayListManaged)this.playListAssetEditing).GetPixelAspectRatio(&pixelRatio);
			}			


			if (width > 0 && height > 0)
			{
				// Turn off position and framing if either active
				this.isPointingImage = false;
				this.isZoomingImage = false;
				this.isRotatingImage = false;

				// First check if Ctrl is pressed to indicate zooming		
				if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
				{
					if (e.Delta > 0)
					{
						if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
						{
							this.FrameOffsetRSlider.Value += FRAMING_INCREMENT_LARGE;
						}
						else
						{
							this.FrameOffsetRSlider.Value += FRAMING_INCREMENT_SMALL * 2.0;
						}
					}
					else
					{
						if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
						{
							this.FrameOffsetRSlider.Value -= FRAMING_INCREMENT_LARGE;
						}
						else
						{
							this.FrameOffsetRSlider.Value -= FRAMING_INCREMENT_SMALL * 2.0;
						}
					}
				}
				else
				{
					// If not, it may be Field-Zoom
					if (e.Delta > 0)
					{
						if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
						{
							this.FrameOffsetZSlider.Value += FRAMING_INCREMENT_LARGE * 20.0;
						}
						else
						{
							this.FrameOffsetZSlider.Value += FRAMING_INCREMENT_LARGE * 4.0;
						}
					}
					else
					{
						if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
						{
							this.FrameOffsetZSlider.Value -= FRAMING_INCREMENT_LARGE * 20.0;
						}
						else
						{
							this.FrameOffsetZSlider.Value -= FRAMING_INCREMENT_LARGE * 4.0;
						}
					}
				}
				
				
			}
		}



	}
}
