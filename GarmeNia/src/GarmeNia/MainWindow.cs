/*
 * Loads media into the window's clip lists and players, and sets in and out points on them. Files
 * arrive through OpenFile, which sends each path to the import bin or the edit list depending on
 * currentState; a left/right pair becomes one 3D import item when it is recognized as such. The
 * three LoadFile overloads then put an import item, a queued conversion item or an edit item into
 * a player. They drop entries whose files have vanished and restore the saved position, in/out
 * points, flip and settings. The look and database scans fill combo boxes from LUTsPath while
 * updateInhibit is raised, and SetInPointToCurrent turns the playhead into an in point for either
 * workflow state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Globalization;

using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;

using VelsaDex;


namespace GarmeNia {
	public partial class MainWindow : Window
	{
		#region AddFile
		/// <summary>
		/// Adds a file to the edit list and returns whether it is now usable there. suppress hides
		/// the message boxes, so batch callers can add many files silently. Any exception,
		/// including one from constructing the EditItem, ends in false.
		/// </summary>
		private bool AddFileToEditList( string name, bool suppress = false )
		{
			try
			{
				if ( File.Exists( name ) )
				{
					// Duplicate paths are matched case-insensitively. A repeat is not added again:
					// the existing entry is selected and the call still counts as a success.
					foreach ( EditItem item in editList )
					{
						if ( item.fileName != null && item.fileName.Equals( name, StringComparison.OrdinalIgnoreCase ) )
						{
							EditListBox.SelectedItem = item;
							return true;
						}
					}

					EditItem eItem = new EditItem( name );
					if ( eItem.itemType == EditItemType.TypeUnknown )
						return false;

					// Audio and title items skip the video checks below and are accepted as soon
					// as their type is known.
					if ( eItem.itemType == EditItemType.Audio ||
					     eItem.itemType == EditItemType.Title )
					{
						editList.Add( eItem );
						return true;
					}

					// A video whose header reports zero height, width or frame count cannot be
					// shown or scrubbed, so it is rejected before the licence check.
					if ( eItem.videoHeight == 0 || eItem.videoWidth == 0 || eItem.videoFrames == 0 )
					{
						if ( !suppress )
							System.Windows.MessageBox.Show( "\"" + name + "\" is incomplete or corrupt.", "Unsupported File\n" );
						return false;
					}

					// Only a video that passes the dimension checks and reports isLicensed joins
					// the list; every other video falls through to false.
					if ( eItem.isLicensed )
					{
						editList.Add( eItem );
						return true;
					}
					else
					{
						if ( !suppress )
							System.Windows.MessageBox.Show( "\"" + name + "\" is not a valid JalteTor RalneRio clip", "Unsupported File\n" );
					}

					return false;
				}
			}
			catch ( Exception )
			{
			}

			return false;
		}

        /// <summary>
        /// True when any character is outside 7-bit ASCII, for example 'é' (code 233 &gt; 127).
        /// </summary>
        private bool PathHasNonAsciiChars(string path)
        {
            return path.Any(c => c > 127);
        }
 
		/// <summary>
		/// Non-ASCII paths are refused with an explanation before any file access. Once the path
		/// passes the existence check, the method returns true even when the item turns out invalid
		/// or of an unsupported source and is not added.
		/// </summary>
		private bool AddFileToImportBin( string name )
		{
            if (PathHasNonAsciiChars(name))
            {
                string hint = "JalteTor Studio currently cannot open files and folders with non-English characters. ";
                hint += "Copy your clips to a directory with only English characters in its path name and try to open from there.";
                System.Windows.MessageBox.Show(hint);
                return false;
            }

			if ( File.Exists( name ) == false )
			{
				return false;
			}

			ImportItem newItem = new ImportItem( name );
			if ( newItem == null )
			{
				return false;
			}

			// An item joins clipList only if it parsed as valid and is either this product's own
			// source type or another supported source.
			if ( newItem.isValid )
			{
				if ( newItem.IsJalteTorSource() || newItem.IsSupportedSource() )
				{
					clipList.Add( newItem );
				}
			}

			return true;
		}

		/// <summary>
		/// Routes a single path by workflow state: S_IMPORT goes to the import bin, while S_EDIT
		/// and any other state go to the edit list. The result of those calls is not passed on;
		/// false means only a null name or an exception.
		/// </summary>
		private bool OpenFile( string name )
		{
			if ( name == null )
			    return false;

			try
			{
				switch ( currentState )
				{
					case WorkflowState.S_IMPORT:
						AddFileToImportBin( name );
						break;
					case WorkflowState.S_EDIT:
					default:
						AddFileToEditList( name );
						break;
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Opens a left/right pair. If the pair forms one of this product's own sources, it is
		/// added as a single import item; otherwise each file goes through the single-path
		/// OpenFile, and so through the current state's routing.
		/// </summary>
		private bool OpenFile( string nameL, string nameR )
		{
			if ( clipList == null )
			    return false;

			if ( nameL == null || nameR == null )
			    return false;

			try
			{
				ImportItem newItem = new ImportItem( nameL, nameR );
				if ( newItem.IsJalteTorSource() == false )
				{
					OpenFile( nameL );
					OpenFile( nameR );
				}
				else
				{
					clipList.Add( newItem );
				}

				return true;
			}
			catch ( Exception )
			{
			}

			return false;
		}

		/// <summary>
		/// Loads an import-bin item into the import player and sets the import UI for a new
		/// conversion. The tag "CONVERT" marks that state, and SetInPointToCurrent_Import reads it.
		/// </summary>
		private bool LoadFile( ImportItem _item )
		{
			if ( Playing )
			{
				StopPlay();
			}

			if ( _item != null )
			{
				bool success = false;

                // Repeats until the item's files exist. Each missing item is removed from clipList
                // and replaced by whatever is then first in ImportListBox, so several stale
                // entries can be dropped in one call. If the list empties, SelectedItem is null
                // and the UI is reset.
                while( !success )
                {
                    if (_item == null)
                    {
                        ResetPlayerUI();
                        importMediaPlayerBorder.Visibility = Visibility.Hidden;
                        ConversionListBox.SelectedIndex = -1;
                        return false;
                    }

                    // A 3D item needs both eye files. A 2D item is checked only through fileNameR,
                    // which is also the file that gets played.
                    if (_item.is3D)
                        success = File.Exists(_item.fileNameL) && File.Exists(_item.fileNameR);
                    else
                        success = File.Exists(_item.fileNameR);
                 
                    if (!success)
                    {
                        System.Windows.MessageBox.Show("This file has been moved or deleted. Removing clip from list.");

                        int index = clipList.IndexOf(_item);
                        clipList.Remove(_item);
                        ImportListBox.SelectedIndex = 0;
                        _item = (ImportItem)ImportListBox.SelectedItem;
                    }
                }

				currentImportItem = _item;
				string fileLoad = _item.fileNameR;

				ConvertButton.Tag = "CONVERT";

				conversionOutputBaseName = Path.GetFileNameWithoutExtension( _item.fileNameR ); 
				OutputBaseNameTextBox.Text =  conversionOutputBaseName;

				Path.GetExtension(_item.fileNameR);

                // The saved frame position is captured now so it can be checked against the slider
                // range set just below.
                long resumePosition = (long)_item.lastPosition;
				if (importPlayer != null)
				{
					inPoint = _item.inPoint;
					outPoint = _item.outPoint;
					framesSinceMidnight = _item.framesSinceMidnight;

					currentFrameRate = _item.videoFrameRate;
					// The slider counts frames, so one small step is one second of video and a
					// large step is ten. At 24 fps those are 24 and 240 frames.
					MediaSlider.SmallChange = currentFrameRate;
					MediaSlider.LargeChange = currentFrameRate * 10;
					// Slider values run from 0 to frames-1; a 240-frame clip gives Maximum 239.
					MediaSlider.Maximum = (double)(_item.videoFrames - 1);

					importMediaPlayerBorder.Visibility = Visibility.Visible;
					importMediaPlayerBorder.IsEnabled = true;

					UpdateInOut();

					if (importPlayer.LoadFile(fileLoad) == false)
					{
						System.Windows.MessageBox.Show("Unable to play file. File may be corrupted or in an unsupported format.");
						importMediaPlayerBorder.Visibility = Visibility.Hidden;
						importMediaPlayerBorder.IsEnabled = false;
						return false;
					}
				}

				// Trimming controls are enabled only for this product's own sources and image
				// sequences. For other sources the in/out area is disabled, and
				// InOutStackRectangle is made hit-testable over it.
				if ( _item.IsJalteTorSource() || _item.type == ImportItemType.ImageSequence )
				{
					InOutSplitStack.IsEnabled = EditControlsStack.IsEnabled = true;
					SetInButton.IsEnabled = SetOutButton.IsEnabled = true;
					InOutStackRectangle.IsEnabled = InOutStackRectangle.IsHitTestVisible = false;
					EditSplitButton.IsEnabled = false;
				}
				else
                {
					InOutSplitStack.IsEnabled = EditControlsStack.IsEnabled = false;
					SetInButton.IsEnabled = SetOutButton.IsEnabled = false;
					InOutStackRectangle.IsEnabled = InOutStackRectangle.IsHitTestVisible = true;
					EditSplitButton.IsEnabled = false;
				}
				
				MediaSlider.IsEnabled = true;

				CurrentTimeLabel.Content = "00:00:00.00";
				TotalDurationLabel.Content = _item.durationString;

				MediaPlayPause.Content = "Play";
				MediaButtonsGrid.IsEnabled = true;
				MediaPlayPause.IsEnabled = true;

				DimensionsLabel.Content = _item.dimensionsString + " " + _item.videoDuration;

				ConvertButton.IsEnabled = true;

				UpdateClipText.Visibility = Visibility.Collapsed;
				AddMultipleText.Visibility = Visibility.Collapsed;
				SaveClipText.Visibility = Visibility.Visible;
				AddClipPlus.Visibility = Visibility.Visible;

                // Without bRememberSettings each load starts from fresh Settings. With it, the
                // remembered output height is kept and newWidth is recomputed from this clip's
                // width and height and the 16x9 option.
                if (muxSettings.bRememberSettings == false)
                    muxSettings = new Settings();
                else
                {
                    muxSettings.newWidth = Utils.GetScaledWidthFromScaleHeight((uint)_item.videoWidth, (uint)_item.videoHeight, muxSettings.newHeight, muxSettings.bMake16x9);
                }

                // See if we can resume for where we left off. Otherwise seek to start.
                if (resumePosition >= MediaSlider.Maximum)
                {
                    resumePosition = 0;
                    _item.lastPosition = 0;
                }

			    MediaSlider.Value = (double)resumePosition;
				// The seek is done in reference time, converted from the frame position at the
				// item's own frame rate.
				importPlayer.SeekToPosition(Utils.FramesToReferenceTime(resumePosition, _item.videoFrameRate), false);
				
				CurrentTimeLabel.Content = Utils.GetTimecodeFromFrames(Convert.ToInt64(MediaSlider.Value), _item.videoFrameRate);

				// The item's flip flag is applied to the checkbox, the player, the window field
				// and the mux settings, so all four agree.
				FlipCheckbox.IsChecked = _item.bFlip;
				importPlayer.FlipVideo(_item.bFlip);
				bFlipImage = _item.bFlip;
                muxSettings.bFlipImage = bFlipImage;
			}
			else
			{
				ResetPlayerUI();
				importMediaPlayerBorder.Visibility = Visibility.Hidden;
				ConversionListBox.SelectedIndex = -1;
				return false;
			}

			ConversionListBox.SelectedIndex = -1;
			return true;
		}

		/// <summary>
		/// Loads a queued conversion item for review or update. The tag "UPDATE" marks that state
		/// for the in/out handlers. currentImportItem points at the queue item's source item, not
		/// at the queue item itself.
		/// </summary>
		private bool LoadFile( ConversionItem _item )
		{
			if ( Playing )
			{
				StopPlay();
			}

			if ( _item != null )
			{
				bool success = false;

                // Same stale-file loop as the import overload, but it removes from conversionQueue
                // and falls back to the first ConversionListBox entry.
                while (!success)
                {
                    if (_item == null)
                    {
                        ResetPlayerUI();
                        importMediaPlayerBorder.Visibility = Visibility.Hidden;
                        ImportListBox.SelectedIndex = -1;
                        return false;
                    }

                    if (_item.is3D)
                        success = File.Exists(_item.fileNameL) && File.Exists(_item.fileNameR);
                    else
                        success = File.Exists(_item.fileNameR);
                         
                    if (!success)
                    {
                        System.Windows.MessageBox.Show("This file has been moved or deleted. Removing clip from list.");

                        int index = conversionQueue.IndexOf(_item);
                        conversionQueue.Remove(_item);
                        ConversionListBox.SelectedIndex = 0;
                        _item = (ConversionItem)ConversionListBox.SelectedItem;
                    }
                }

				currentImportItem = _item.sourceItem;
				ConvertButton.Tag = "UPDATE";

				string target = _item.fileNameR;

				if ( importPlayer != null )
				{
					importPlayer.LoadFile( target );

					importMediaPlayerBorder.Visibility = Visibility.Visible;
					importMediaPlayerBorder.IsEnabled = true;
					currentFrameRate = _item.videoFrameRate;

					MediaSlider.IsEnabled = true;

					// Here the slider range comes from the duration the player reports, converted
					// to frames at the item's rate, minus one. It does not come from a stored
					// frame count.
					MediaSlider.Maximum = Utils.ReferenceTimeToFrames( importPlayer.GetDuration(), _item.videoFrameRate ) - 1;
					// Queue items hold in and out points as TimeSpans, while the window keeps
					// milliseconds, so they are converted here.
					inPoint = (ulong)_item.inPoint.TotalMilliseconds;
					outPoint = (ulong)_item.outPoint.TotalMilliseconds;
					framesSinceMidnight = _item.framesSinceMidnight;

                    if (_item.lastPosition >= MediaSlider.Maximum)
                    {
                        _item.lastPosition = 0;
                    }

					MediaSlider.Value = (double)_item.lastPosition;
					importPlayer.SeekToPosition( Utils.FramesToReferenceTime( _item.lastPosition, _item.videoFrameRate ), false );
				}

				// Whether trimming is allowed is decided by the source item's type, as in the
				// import overload.
				if ( _item.sourceItem.IsJalteTorSource() || _item.sourceItem.type == ImportItemType.ImageSequence )
				{
					InOutSplitStack.IsEnabled = true;
					EditControlsStack.IsEnabled = true;
				}
				else
				{
					InOutSplitStack.IsEnabled = false;
					EditControlsStack.IsEnabled = false;
				}

				SetInButton.Tag = "SET";
				SetOutButton.Tag = "SET";

				SetInButton.SetResourceReference( System.Windows.Controls.Control.ForegroundProperty, "InOutBlueTextBrush" );
				SetOutButton.SetResourceReference( System.Windows.Controls.Control.ForegroundProperty, "InOutBlueTextBrush" );

				UpdateInOut();

				CurrentTimeLabel.Content = Utils.GetTimecodeFromFrames( Convert.ToInt64( MediaSlider.Value ), _item.videoFrameRate );
				TotalDurationLabel.Content = _item.sourceItem.durationString;

				MediaPlayPause.Content = "Play";
				MediaButtonsGrid.IsEnabled = true;
				MediaPlayPause.IsEnabled = true;

				conversionOutputDirectory = Path.GetDirectoryName( _item.fileNameOut );
				// Directories longer than 35 characters are shown as "..." plus the last 30
				// characters. A 50-character path shows characters 20 to 49, for 33 characters in
				// all; the full path stays in the tooltip.
				if ( conversionOutputDirectory.Length > 35 )
				{
					OutputDirectoryTextBox.Text = "..." + conversionOutputDirectory.Substring(conversionOutputDirectory.Length - 30);
				}
				else
				{
					OutputDirectoryTextBox.Text = conversionOutputDirectory;
				}

				OutputDirectoryTextBox.ToolTip = conversionOutputDirectory;

				OutputBaseNameTextBox.Text = Path.GetFileNameWithoutExtension( _item.fileNameOut );

				// Convert is disabled for a queued item; the UI switches to the update-clip text
				// and hides the add-clip plus.
				ConvertButton.IsEnabled = false;

				SaveClipText.Visibility = Visibility.Collapsed;
				AddMultipleText.Visibility = Visibility.Collapsed;
				UpdateClipText.Visibility = Visibility.Visible;
				AddClipPlus.Visibility = Visibility.Hidden;

				// The player and the window take their settings and flip state from the queued
				// item instead of from the remembered settings.
				muxSettings = _item.mySettings;
				FlipCheckbox.IsChecked = _item.mySettings.bFlipImage;
				importPlayer.FlipVideo(_item.mySettings.bFlipImage);
				bFlipImage = _item.mySettings.bFlipImage;
			}
			else
			{
				this.ResetPlayerUI();
			}

			ImportListBox.SelectedIndex = -1;
			return true;
		}

		/// <summary>
		/// Loads an edit-list item into the edit media player. A null item only resets the UI and
		/// returns false. Errors inside the try are swallowed, and the item still becomes
		/// currentEditItem.
		/// </summary>
		private bool LoadFile( EditItem _item )
		{
			if ( _item == null )
			{
				this.ResetPlayerUI();
				return false;
			}

			try
			{
				StopPlay();

				// All files are closed first so the player holds only the item being loaded.
				mediaPlayer.CloseAllFiles();

				MediaPlayPause.Content = "Play";
				MediaPlayPause.IsEnabled = true;
				MediaButtonsGrid.IsEnabled = true;
				if ( _item.itemType == EditItemType.Video )
				{
					// Sources under 720 lines offer only full resolution; the reduced options are
					// disabled, hidden and deselected.
					if ( _item.videoHeight < 720 )
					{
                        QuarterResComboBoxItem.IsEnabled = HalfResComboBoxItem.IsEnabled = false;
                        QuarterResComboBoxItem.Visibility = HalfResComboBoxItem.Visibility = Visibility.Collapsed;
						QualityComboBox.SelectedItem = FullResComboBoxItem;
					}
					else if (DisplayFormatComboBox.SelectedIndex == 9 || DisplayFormatComboBox.SelectedIndex == 12 || DisplayFormatComboBox.SelectedIndex == 13)
					{
						// These display formats force half resolution, so quarter resolution is not offered.
						QuarterResComboBoxItem.IsEnabled = false;
						QuarterResComboBoxItem.Visibility = Visibility.Collapsed;

						HalfResComboBoxItem.IsEnabled = true;
						HalfResComboBoxItem.Visibility = Visibility.Visible;
					}
					else
					{
						QuarterResComboBoxItem.IsEnabled = HalfResComboBoxItem.IsEnabled = true;
                        QuarterResComboBoxItem.Visibility = HalfResComboBoxItem.Visibility = Visibility.Visible;
					}

					mediaPlayerBorder.Visibility = Visibility.Visible;
					UpdatePresetsList( _item.fileName );
					currentFrameRate = _item.videoFrameRate;
				}

				CurrentTimeLabel.Content = "00:00:00.00";
				TotalDurationLabel.Content = _item.durationString;
			}
			catch ( Exception )
			{
			}

			currentEditItem = _item;
			if ( _item.itemType == EditItemType.Video )
			{
                // The window works on a clone of the item's metadata, not on the item's own
                // object, and marks the source clip as the active one.
                if (currentEditItem.metadata != null)
                {
                    currentMetadata = (ClipMetadata)currentEditItem.metadata.Clone();
                    activeClipType = ActiveClipType.T_SOURCE_CLIP;
                }

				// inhibitAddingKeyframes is raised only around the UI and metadata refresh, and it
				// is lowered again in the same order afterwards.
				++inhibitAddingKeyframes;
				UpdateEditUI( true );
				UpdateMetadata();
				--inhibitAddingKeyframes;
			}

			mediaPlayer.RefreshVideo();

			return true;
		}

		/// <summary>
		/// Creates a styled item with the combo box's foreground and returns the index that
		/// Items.Add assigned, so callers can select the entry they just added.
		/// </summary>
		public int AddComboItemWithColor( System.Windows.Controls.ComboBox comboBox, string itemstring )
		{
			ComboBoxItem item = new ComboBoxItem();
			item.Foreground = comboBox.Foreground;
			item.SetResourceReference( System.Windows.Controls.Control.StyleProperty, "CustomComboBoxItemStyle" );
			item.Content = itemstring;

			return comboBox.Items.Add(item);

		}

		/// <summary>
		/// Lists each subdirectory of LUTsPath as a database, using the text after the last
		/// backslash as its name, and selects the one equal to activeDB. updateInhibit brackets the
		/// changes, and the decrement sits after the catch so the count stays balanced when the
		/// directory scan throws.
		/// </summary>
		private void FindCFMetadataDBs()
		{
			++updateInhibit;
			try
		    {
				int index = 0;

				FoundDBNames.Clear();

				if ( DatabaseComboBox.Items.Count > 0 )
					DatabaseComboBox.Items.Clear();

				string path;
				foreach ( string subdir in Directory.GetDirectories( LUTsPath ) )
				{
					path = subdir.Substring( subdir.LastIndexOf( '\\' ) + 1 );
					FoundDBNames.Add(path);
					if ( activeDB.Equals( path ) )
						DatabaseComboBox.SelectedIndex = AddComboItemWithColor( DatabaseComboBox, path );
					else
						AddComboItemWithColor( DatabaseComboBox, path );

					index++;
				}
			}
		    catch (Exception fe)
		    {
		    }

			--updateInhibit;
		}

		/// <summary>
		/// Packs four characters into one value, with the first argument in the most significant
		/// byte.
		/// </summary>
		uint MAKEID( char a, char b, char c, char d )
		{
			return (uint)a << 24 | (uint)b << 16 |
						(uint)c <<  8 | (uint)d;
		}

		/// <summary>
		/// Takes its parameters in reverse order, so MAKEID_SWAP('C','F','L','K') equals
		/// MAKEID('K','L','F','C'): the byte-reversed form of the same tag.
		/// </summary>
		uint MAKEID_SWAP( char d, char c, char b, char a )
		{
			return (uint)a << 24 | (uint)b << 16 |
						(uint)c << 8 | (uint)d;
		}
		/// <summary>
		/// Reverses the byte order of a 32-bit value, so 0x11223344 becomes 0x44332211.
		/// </summary>
		public static uint swap( uint input )
		{
			return ((input & 0xff000000) >> 24) | ((input & 0x00ff0000) >> 8) | ((input & 0x0000ff00) << 8) | ((input & 0x000000ff) << 24);
		}

		/// <summary>
		/// Selects the look combo entry for currentMetadata. Entry 0 is "None", and it is chosen
		/// when there is no metadata, no look name, the name "None" or a CRC of 0. Exceptions leave
		/// the selection unchanged.
		/// </summary>
		private void UpdateLook()
		{
            try
            {
                if (currentMetadata == null || currentMetadata.lookName == null || currentMetadata.lookName.Equals("None") || currentMetadata.lookCRC == 0)
                {
                    LookComboBox.SelectedIndex = 0;
                    return;
                }

                // FoundLooks is searched by CRC. Because entry 0 is "None", the look at list
                // position k sits at combo index k+1.
                int index = FoundLooks.IndexOf(currentMetadata.lookCRC);
                if (index >= 0)
                {
                    LookComboBox.SelectedIndex = index + 1;
                }
                else
                {
                    // Set the item to the missing shells
                    index = MissingLooks.IndexOf(currentMetadata.lookName);
                    // The first time a look is found missing, it is recorded under its plain name
                    // in MissingLooks. A "(Missing)" entry with the same CRC is then appended to
                    // FoundLooks and the combo box and selected, so the clip keeps showing which
                    // look it refers to.
                    if (index < 0)
                    {
                        string missingName = currentMetadata.lookName + " (Missing)";

                        MissingLooks.Add(new CFLook(currentMetadata.lookName, currentMetadata.lookCRC));
                        FoundLooks.Add(new CFLook(missingName, currentMetadata.lookCRC));

                        LookComboBox.SelectedIndex = AddComboItemWithColor(LookComboBox, missingName);
                    }
                    else
                    {
                        LookComboBox.SelectedIndex = FoundLooks.Count + 1 + index;
                    }
                }
            }
            catch (Exception fe)
            {
            }
		}

		/// <summary>
		/// Rebuilds the look list from every *.cflook file in LUTsPath. It reads a fixed header,
		/// decides from the tag whether the file is recognized, derives each look's CRC from the
		/// file name and its display name from the header or the path, then sorts the looks and
		/// fills the combo box after a leading "None".
		/// </summary>
		private void FindCFLookFiles()
		{
			++updateInhibit;

			LookComboBox.Items.Clear();

			FoundLooks.Clear();
			FoundLookCRCs.Clear();
			FoundLookNames.Clear();

			string extension = "*.cflook";

			try
			{
				foreach (string path in Directory.GetFiles(LUTsPath, extension))
				{
					// Header layout as read: tag, version, four more 32-bit fields that are
					// skipped, then 40 characters of name.
					FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
					BinaryReader br = new BinaryReader(fs);

					uint tag = br.ReadUInt32();
					uint ver = br.ReadUInt32();
					br.ReadUInt32(); // flags
					br.ReadUInt32(); // blank1
					br.ReadUInt32(); // encodeWidth
					br.ReadUInt32(); // encodeHeight

					string LUTName = new string( br.ReadChars(40) );

					char[] TempLUTName = LUTName.ToCharArray();


					bool swprocessed = false;
					// BinaryReader reads little-endian, so a file whose first bytes are C,F,L,K
					// reads back as MAKEID_SWAP('C','F','L','K') and its version is used as is. A
					// file with the opposite byte order matches MAKEID instead, and its version is
					// byte-swapped. Files matching neither tag are skipped.
					if (MAKEID('C', 'F', 'L', 'K') == tag)
					{
						swprocessed = true;
						ver = swap(ver);	// flip the version and tag first
					}
					else if (MAKEID_SWAP('C', 'F', 'L', 'K') == tag)
					{
						swprocessed = true;
					}


					if (swprocessed)
					{
						uint crc = 0;
						try
						{
							// The CRC is the file name without folder or extension, read as hex:
							// "1a2b3c4d.cflook" gives 0x1A2B3C4D. If it does not parse, the CRC
							// stays 0.
							int startpos = path.LastIndexOf('\\') + 1;
							int endpos = path.LastIndexOf('.');
							string crcstring = path.Substring(startpos, endpos - startpos);
							crc = uint.Parse(crcstring, System.Globalization.NumberStyles.HexNumber);
						}
						catch (Exception fe)
						{
						}

                        // In version 2 of the LUT, CRC is not used in the filename and will always fail this test
						string nameid = crc.ToString("x8") + ".cflook";
						path.Equals(nameid, StringComparison.OrdinalIgnoreCase);

						string stringname;
						// Version 2 and later take the display name from the header characters;
						// older files use the full path.
						if (ver >= 2)
						{
							// if version is >= 2, a LUT name is in unicode a the front of the extra data
							stringname = new string(TempLUTName);
						}
						else
						{
							stringname = path;
						}


						// The name is cut at the first NUL, so a fixed 40-character field such as
						// "Warm\0\0..." becomes "Warm". A NUL at position 0 leaves the string
						// unchanged.
						int i = stringname.IndexOf('\0');
						if (i > 0)
						{
							stringname = stringname.Substring(0, i);
						}

						FoundLooks.Add(new CFLook(stringname, crc));
						FoundLookNames.Add(TempLUTName);
						FoundLookCRCs.Add(crc);
					}


					br.Close();
					fs.Close();
				}
			}
			catch (Exception fe)
			{
			}

			try
			{
				// "None" is added before sorting so it stays at combo index 0, and each sorted
				// look follows at its position plus one.
				AddComboItemWithColor( LookComboBox, "None" );
				FoundLooks.Sort( new CFLookComparer() );

				int index = 0;
				int selectedindex = 0;

				foreach ( CFLook look in FoundLooks )
				{
					index++;

					if ( currentMetadata != null )
					{
						// A look is selected if either its CRC or its name matches the clip's
						// metadata. When several match, the last one wins, and with no match the
						// selection stays on "None".
						if ( currentMetadata.lookCRC == look.crc || currentMetadata.lookName.Equals(look.name))
						{
							selectedindex = index;
						}
					}

					AddComboItemWithColor( LookComboBox, look.name );
				}

				LookComboBox.SelectedIndex = selectedindex;
			}
			catch (Exception fe)
			{
			}

			--updateInhibit;
		}

		#endregion

		/// <summary>
		/// Returns the player controls to their empty state: in/out and frame offset cleared to 0,
		/// labels blanked, playback buttons and trimming disabled, and the slider set to range 0..1
		/// at 0 and disabled. updateInhibit is raised for the whole reset.
		/// </summary>
		private void ResetPlayerUI()
		{
			++updateInhibit;

			inPoint = 0;
			outPoint = 0;
			framesSinceMidnight = 0;

			InText.Text = OutText.Text = SegmentDurationText.Text = "";
			SetInButton.SetResourceReference( System.Windows.Controls.Control.ForegroundProperty, "InOutGrayTextBrush" );
			SetOutButton.SetResourceReference( System.Windows.Controls.Control.ForegroundProperty, "InOutGrayTextBrush" );

			DimensionsLabel.Content = "";
			MediaPlayPause.Content = "Play";
			MediaPlayPause.IsEnabled = false;
			MediaPauseButton.Visibility = Visibility.Collapsed;
			MediaPauseButton.IsEnabled = false;
			MediaButtonsGrid.IsEnabled = false;

			CurrentTimeLabel.Content = "";
			TotalDurationLabel.Content = "";

			MediaSlider.Maximum = 1;
			MediaSlider.Value = 0;
			MediaSlider.IsEnabled = false;

			VideoBackground.Visibility = Visibility.Visible;

			InOutSplitStack.IsEnabled = false;
			EditControlsStack.IsEnabled = false;
			EditSplitButton.IsEnabled = false;

			--updateInhibit;
		}

		private void SetInButton_Click(object sender, RoutedEventArgs e)
		{
			SetInPointToCurrent();
		}

		/// <summary>
		/// Does nothing while SetInButton is disabled, which LoadFile uses to block trimming of
		/// unsupported sources. Otherwise it dispatches by workflow state; states other than import
		/// and edit are ignored.
		/// </summary>
		private void SetInPointToCurrent()
		{
			if (!SetInButton.IsEnabled)
				return;

			if ( currentState == WorkflowState.S_IMPORT )
			{
				SetInPointToCurrent_Import();				
			}
			else if ( currentState == WorkflowState.S_EDIT )
			{
				SetInPointToCurrent_Edit();
			}
		}

		/// <summary>
		/// Sets the in point of the playlist asset being edited to the playhead. The method is
		/// unsafe because the asset getters write through pointers to local doubles. Only
		/// storyboard source video and audio assets are handled; other types leave InText blank but
		/// still refresh the views.
		/// </summary>
		private unsafe void SetInPointToCurrent_Edit()
		{
			if (mediaPlayer == null || playListAssetEditing == null)
			{
				return;
			}

			if ( currentState != WorkflowState.S_EDIT )
			{
				return;
			}

			string pointInString = "";

			switch ( playListAssetEditing.GetType() )
			{
			    case CFMediaPlayerPlayListLayerType.T_STORYBOARD_SOURCE_VISUAL_VIDEO:
			        {
						CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged storyboardVisualVideo = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualVideoManaged;
						if ( storyboardVisualVideo != null )
						{
							// A template-locked entry keeps its length. Both terminal points are
							// shifted by playhead minus in point, and the playhead is then moved
							// to the new in point. With the in point at 0.2 and the playhead at
							// 0.5, both points move by 0.3.
							if ( storyboardVisualVideo.IsEditingEntryExtractedFromTemplateLockedPlayList() )
							{
								double normalizedPlayHeadLocation = 0.0;
								double normalizedPointIn = 0.0;

								storyboardVisualVideo.GetNormalizedPlayHeadLocation( &normalizedPlayHeadLocation );
								storyboardVisualVideo.GetNormalizedPointIn( &normalizedPointIn );

								storyboardVisualVideo.TransposeTemplateLockedNormalizedTerminalPoints( normalizedPlayHeadLocation - normalizedPointIn );

								storyboardVisualVideo.GetNormalizedPointIn( &normalizedPointIn );
								storyboardVisualVideo.SetNormalizedPlayHeadLocation( normalizedPointIn );

								if ( playListUIControl != null )
								{
									playListUIControl.PlayHeadToThresholdScrollConditional( 5 );
								}
							}
							else
							{
								double normalizedPointOut = 0.0;
								double normalizedPlayHeadLocation = 0.0;

								storyboardVisualVideo.GetNormalizedPointOut( &normalizedPointOut );
								storyboardVisualVideo.GetNormalizedPlayHeadLocation( &normalizedPlayHeadLocation );

								// If the playhead is at or past the out point, the out point is
								// first moved to the end (1.0), so the new in point does not land
								// on or after it.
								if ( normalizedPlayHeadLocation >= normalizedPointOut )
								{
									storyboardVisualVideo.SetNormalizedPointOut( 1.0 );
								}

								storyboardVisualVideo.SetPointInToCurrentPlayHeadLocation();
							}

							// The resulting in point is read back as a timecode string for InText.
							storyboardVisualVideo.GetPointIn( (int)CBTimePointFormat.EG_TIME_POINT_FORMAT_TIMECODE, ref pointInString );
						}

						break;
					}
			    case CFMediaPlayerPlayListLayerType.T_STORYBOARD_SOURCE_AUDIBLE_AUDIO:
			        {
						CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged storyboardAudibleAudio = playListAssetEditing as CFMediaPlayerPlayListAssetEditingStoryboardSourceAudibleAudioManaged;
						if ( storyboardAudibleAudio != null )
						{
							double normalizedPointOut = 0.0;
							double normalizedPlayHeadLocation = 0.0;

							storyboardAudibleAudio.GetNormalizedPointOut( &normalizedPointOut );
							storyboardAudibleAudio.GetNormalizedPlayHeadLocation( &normalizedPlayHeadLocation );

							if ( normalizedPlayHeadLocation >= normalizedPointOut )
							{
								storyboardAudibleAudio.SetNormalizedPointOut( 1.0 );
							}

							storyboardAudibleAudio.SetPointInToCurrentPlayHeadLocation();
							storyboardAudibleAudio.GetPointIn( (int)CBTimePointFormat.EG_TIME_POINT_FORMAT_TIMECODE, ref pointInString );
						}

						break;
					}
			}

			InText.Text = pointInString;

			if ( mediaPlayer != null )
			{
				mediaPlayer.RefreshVideo();
			}

			if ( playListUIControl != null )
			{
				playListUIControl.RefreshBackPlate();
				playListUIControl.Visualize();
			}

			sourceTemporalControl.VisualizeCurrentState();
			SourceTemporalControlSourcePropertiesUpdatedHandler();
		}

		/// <summary>
		/// Sets the import-side in point from the slider, in milliseconds. It applies only to .MP4,
		/// .MOV or .JPG selections, compared case-insensitively. With nothing selected in either
		/// list, the extension check is skipped.
		/// </summary>
		private void SetInPointToCurrent_Import()
		{
			if ( importPlayer == null )
			{
				return;
			}

			if ( currentState != WorkflowState.S_IMPORT )
			{
				return;
			}

			if ( ImportListBox.SelectedItem != null )
			{
				if ( !Path.GetExtension( ((ImportItem)ImportListBox.SelectedItem).fileNameR ).Equals( ".MP4", StringComparison.OrdinalIgnoreCase ) &&
					 !Path.GetExtension( ((ImportItem)ImportListBox.SelectedItem).fileNameR ).Equals( ".MOV", StringComparison.OrdinalIgnoreCase ) &&
				     !Path.GetExtension(((ImportItem)ImportListBox.SelectedItem).fileNameR).Equals( ".JPG", StringComparison.OrdinalIgnoreCase ) )
				{
					return;
				}
			}
			else if ( ConversionListBox.SelectedItem != null )
			{
				if ( !Path.GetExtension( ((ConversionItem)ConversionListBox.SelectedItem).fileNameR ).Equals( ".MP4", StringComparison.OrdinalIgnoreCase ) &&
					 !Path.GetExtension( ((ConversionItem)ConversionListBox.SelectedItem).fileNameR ).Equals( ".MOV", StringComparison.OrdinalIgnoreCase ) &&
				     !Path.GetExtension(((ConversionItem)ConversionListBox.SelectedItem).fileNameR).Equals( ".JPG", StringComparison.OrdinalIgnoreCase ) )
				{
					return;
				}
			}

			this.SetInButton.Tag = "SET";
			this.SetInButton.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "InOutBlueTextBrush");

			// The slider position, a frame number, is converted to milliseconds at the current
			// frame rate, and the displayed timecode includes the clip's frames-since-midnight
			// offset.
			inPoint = (ulong)Utils.FramesToMilliseconds(MediaSlider.Value, this.currentFrameRate );
			InText.Text = Utils.GetTimecodeFromMilliseconds( inPoint, currentFrameRate, framesSinceMidnight );
			
			// An in point at or past the out point pushes the out point to the last frame (the
			// slider maximum), which keeps the segment non-empty.
			if ( inPoint >= outPoint )
			{
				outPoint = (ulong)Utils.FramesToMilliseconds( MediaSlider.Maximum, currentFrameRate );
			}

			UpdateInOut();

			// The new points are written back to whichever selection the tag refers to. In
			// "CONVERT" mode they go to the import item as milliseconds; otherwise they go to the
			// queued conversion item as TimeSpans.
			if ( currentState == WorkflowState.S_IMPORT && (String)ConvertButton.Tag == "CONVERT" )
			{
				if ( ImportListBox.SelectedItem != null )
				{
					((ImportItem)ImportListBox.SelectedItem).inPoint = inPoint;
					((ImportItem)ImportListBox.SelectedItem).outPoint = outPoint;
				}
			}
			else if ( currentState == WorkflowState.S_IMPORT && ConversionListBox.SelectedItem != null )
			{
				((ConversionItem)ConversionListBox.SelectedItem).inPoint = TimeSpan.FromMilliseconds( inPoint );
				((ConversionItem)ConversionListBox.SelectedItem).outPoint = TimeSpan.FromMilliseconds( outPoint );
			}

			// In update mode the queue item is also refreshed, with updateInhibit raised around
			// that call only.
			if ( (String)ConvertButton.Tag == "CONVERT" )
			{
				UpdateConversionDetails( (ImportItem)ImportListBox.SelectedItem );
			}
			else
			{
				UpdateConversionDetails( (ConversionItem)ConversionListBox.SelectedItem );
				++updateInhibit;
				UpdateCurrentQueueItem();
				--updateInhibit;
			}

			// The duration label uses offset 0, since a segment length should not carry the
			// time-of-day offset that the in point display uses.
			SegmentDurationText.Text = Utils.GetTimecodeFromMilliseconds( outPoint - inPoint, currentFrameRate, 0 );
		}

		private void SetOutButton_Click(object sender, RoutedEventArgs e)
		{
			SetOutPointToCurrent();
		}

		/// <summary>
		/// The out-point counterpart of SetInPointToCurrent, with the same disabled-button guard
		/// and state dispatch.
		/// </summary>
		private void SetOutPointToCurrent()
		{
			if (!SetOutButton.IsEnabled)
				return;

			if ( currentState == WorkflowState.S_IMPORT )
			{
				SetOutPointToCurrent_Import();
			}
			else if ( currentState == WorkflowState.S_EDIT )
			{
				SetOutPointToCurrent_Edit();
			}
		}
	}
}
