/*
 * Handles the edit bin of the main window. It fills the edit list from dropped or chosen files and
 * folders, reorders it by drag, and creates title items. When the selection changes, it loads the
 * chosen item and switches the panels below the monitor to the controls that item's playlist type
 * needs. Panels work in Enable/Disable pairs, and each Enable method first hides the competing
 * panels, so only one of the title, metadata and audio panels is shown at a time. Selection
 * handling goes through handleEditBoxSelectionChange, which checks the shared isLoading flag, the
 * updateInhibit counter and the workflow state so that list changes made by code do not reload
 * items. The display-format combo box and the global channel settings are kept in step by a pair
 * of methods that map between the combo index and the channel mode and mix.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


using VelsaDex;

using System.ComponentModel;
using System.Windows.Interop;
using System.Data;

using System.Xml.Serialization;

using System.Collections.Generic;

using Microsoft.Win32;

using System.Windows.Threading;

using Ionic.Zip;


namespace GarmeNia
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// A button that is not hit-test visible is treated as the current step, so leaving it
		/// restores the active-mode colours; otherwise both texts go back to black.
		/// </summary>
		private void Step3Button_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Step3Button.IsHitTestVisible == false)
			{
				Step3Text.Foreground = UIBrushes.ActiveModeText;
				ExportText.Foreground = UIBrushes.ActiveText;
				return;
			}

			ExportText.Foreground = Step3Text.Foreground = UIBrushes.BlackText;
		}

		private void EnableTransitionUI()
		{
		}

		/// <summary>
		/// Turns on all property expanders and the title header area together.
		/// DisablePropertyEditingControls is its exact mirror, so a control added to one should be
		/// added to the other.
		/// </summary>
		private void EnablePropertyEditingControls()
		{
			ExpandVF.IsEnabled = true;
			ExpandAF.IsEnabled = true;
			ExpandWS.IsEnabled = true;
			Expand3D.IsEnabled = true;
			ExpandWB.IsEnabled = true;
			ExpandPR.IsEnabled = true;
			ExpandFR.IsEnabled = true;
			ExpandLK.IsEnabled = true;
			TitleHeader.IsEnabled = true;
			titleScrollerStack.IsEnabled = true;
		}

		private void DisablePropertyEditingControls()
		{
			ExpandVF.IsEnabled = false;
			ExpandAF.IsEnabled = false;
			ExpandWS.IsEnabled = false;
			Expand3D.IsEnabled = false;
			ExpandWB.IsEnabled = false;
			ExpandPR.IsEnabled = false;
			ExpandFR.IsEnabled = false;
			ExpandLK.IsEnabled = false;
			TitleHeader.IsEnabled = false;
			titleScrollerStack.IsEnabled = false;
		}

		/// <summary>
		/// Shows and enables both the new-look stack and the presets scroller. The mirror method
		/// uses Visibility.Hidden, so their layout space stays reserved while hidden.
		/// </summary>
		private void EnablePresetsUI()
		{
			NewLookStack.IsEnabled = true;
			NewLookStack.Visibility = Visibility.Visible;
			
			PresetsScroller.IsEnabled = true;
			PresetsScroller.Visibility = Visibility.Visible;
		}

		private void DisablePresetsUI()
		{
			NewLookStack.IsEnabled = false;
			NewLookStack.Visibility = Visibility.Hidden;

			PresetsScroller.IsEnabled = false;
			PresetsScroller.Visibility = Visibility.Hidden;
			}

		
		/// <summary>
		/// Makes the audio grid the only lower panel. The title, metadata and presets panels are
		/// hidden, and so is the lower grid splitter.
		/// </summary>
		private void EnableAudioControlUI()
		{
			DisableTitleUI();
			DisableActiveMetadataUI();
			DisablePresetsUI();

			PresetsScroller.Visibility = Visibility.Hidden;
			PresetsScroller.IsEnabled = false;
			
			gridSplitterLower.Visibility = Visibility.Hidden;
			gridSplitterLower.IsEnabled = false;
			
			AudioGrid.Visibility = Visibility.Visible;
			AudioGrid.IsEnabled = true;
			
		}

		private void DisableAudioControlUI()
		{
			AudioGrid.Visibility = Visibility.Hidden;
			AudioGrid.IsEnabled = false;
		}

		/// <summary>
		/// Shows the title panel with the shared presets list bound to titlePresetList. The
		/// ItemsSource is swapped before the presets UI is shown, and UpdateTitlePresetsList runs
		/// last.
		/// </summary>
		private void EnableTitleUI()
		{
  			DisableActiveMetadataUI();
			DisableAudioControlUI();
			
			TitleControlsGrid.Visibility = Visibility.Visible;
			TitleControlsGrid.IsEnabled = true;

			PresetsScroller.Visibility = Visibility.Visible;
			PresetsScroller.IsEnabled = true;
	
			gridSplitterLower.Visibility = Visibility.Visible;
			gridSplitterLower.IsEnabled = true;
			
			PresetsListBox.ItemsSource = titlePresetList;
			EnablePresetsUI();
			
			UpdateTitlePresetsList();
		}

		private void DisableTitleUI()
		{
			TitleControlsGrid.Visibility = Visibility.Hidden;
			TitleControlsGrid.IsEnabled = false;
			}

		private void EnableSolidColorUI()
		{
			}

		/// <summary>
		/// Shows the metadata panel and reuses the shared PresetsListBox, bound to
		/// metadataPresetList instead of the title list.
		/// </summary>
		private void EnableActiveMetadataUI()
		{

		    DisableTitleUI();
			DisableAudioControlUI();
			
			AMScrollerGrid.Visibility = Visibility.Visible;
			AMScrollerGrid.IsEnabled = true;

			PresetsScroller.Visibility = Visibility.Visible;
			PresetsScroller.IsEnabled = true;
				
			gridSplitterLower.Visibility = Visibility.Visible;
			gridSplitterLower.IsEnabled = true;

			EnablePresetsUI();

			PresetsListBox.ItemsSource = metadataPresetList;
			
			// Thickness is a struct, so the margin is copied, edited and assigned back. Only the
			// top changes, to 24; the other three sides keep their values.
			Thickness margin = PresetsScroller.Margin;
			margin.Top = 24;
			PresetsScroller.Margin = margin;
		}

		private void DisableActiveMetadataUI()
		{
			AMScrollerGrid.Visibility = Visibility.Hidden;
			AMScrollerGrid.IsEnabled = false;
		}

		/// <summary>
		/// Walks a folder depth first: the folder's own files are added before any subfolder is
		/// entered, and each subfolder is handled the same way. For example, with a/x.mov and
		/// a/b/y.mov, x.mov is added first. Exceptions from the file system calls are not caught
		/// here.
		/// </summary>
		private void ImportDirectoryToEditList(string path)
		{
			foreach ( string fileString in Directory.GetFiles(path) )
			{
				AddFileToEditList(fileString, true);
			}


			foreach ( string dirString in Directory.GetDirectories(path) )
			{
				ImportDirectoryToEditList( dirString );
			}
			
		}
		
		/// <summary>
		/// Handles two kinds of drop. Files and folders from outside the list are appended, and
		/// items dragged within the list under the EditItemDragFormat format are moved. Any other
		/// data returns at once.
		/// </summary>
		private void EditListBox_Drop( object sender, DragEventArgs e )
		{
			if ((!e.Data.GetDataPresent("EditItemDragFormat")) && (!(e.Data as DataObject).ContainsFileDropList()))
				return;

			if (e.Data is DataObject && (e.Data as DataObject).ContainsFileDropList())
			{
				// The progress window is closed in the finally block, so it goes away even if
				// adding a file throws.
				LoadingProgressWindow progress = new LoadingProgressWindow();
				progress.Show();

				try
				{
				// Entries that are neither an existing file nor an existing folder are skipped.
				foreach (string s in ((DataObject)e.Data).GetFileDropList())
				{
					if (File.Exists(s) == true)
					{
						AddFileToEditList(s, true);
					}
					else if (Directory.Exists(s) == true)
					{
						ImportDirectoryToEditList(s);
					}
				}
				}
				finally
				{
					progress.Close();
				}

				// Selects the last item, which is the most recently added one, and loads it
				// through the shared selection handler.
				EditListBox.SelectedIndex = EditListBox.Items.Count - 1;

				handleEditBoxSelectionChange();

			}
			else if (e.Data.GetDataPresent("EditItemDragFormat"))
			{
				// Reordering needs at least two items in the list and at least one selected item.
				if (EditListBox.Items.Count < 2)
					return;

				var items = EditListBox.SelectedItems;
				if (items.Count == 0)
					return;
				
				// The selected items are copied and sorted with CompareEditItems, so they are
				// moved in that order rather than in the order they were selected.
				List<EditItem> orderedList = new List<EditItem>(items.Cast<EditItem>());
				orderedList.Sort(CompareEditItems);

				// The drag data is a DataObject nested inside the drop data. Its DragData carries
				// origin, the point where the drag began.
				DataObject dataObject = e.Data.GetData("EditItemDragFormat") as DataObject; 
				DragData dragData = (DragData) dataObject.GetData(typeof(DragData));

				Point dropPoint = e.GetPosition(this);
				// dragVector.Y is positive when the drop point lies above dragStartPosition, that
				// is, when dragging upward.
				Vector dragVector = dragStartPosition - dropPoint;
				
				int idx = 0;
				var targetItem = Utils.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
				if (targetItem == null)
				{
					// If the drop lands outside any list item, an upward drag goes to index 0 and
					// any other drag goes to the last index.
					idx = dragVector.Y > 0 ? 0 : editList.Count - 1;
				}
				else
				{
					Point clickPosition = e.GetPosition(targetItem);
					// A container the list box does not recognise yields -1 and cancels the drop.
					int offsetIdx = EditListBox.ItemContainerGenerator.IndexFromContainer(targetItem);
					if (-1 == offsetIdx)
						return;

					// The target item is split at half its height. The upper half aims at or
					// before the target, and the lower half aims at or after it.
					if (clickPosition.Y < targetItem.ActualHeight/2)
					{
						if (dragVector.Y > 0 && dragData.origin.Y < dropPoint.Y)
						{
							// Moving up, dragged past the center of the item
							idx = Math.Max(offsetIdx - 1, 0);
						}
						else
						{
							// Moving up, not past the center of the item
							idx = offsetIdx;
						}
					}
					else
					{
						if (dragVector.Y < 0 && dragData.origin.Y < dropPoint.Y)
						{
							// Moving down, past the center of the item
							idx = offsetIdx;
						}
						else
						{
							// Moving down, before the center of the item
							idx = offsetIdx + 1;
						}
					}
				}

				// Execute the drag/drops
				foreach (EditItem item in orderedList)
				{
	 				// Each item is removed and placed at idx. When dropping upward, idx rises
	 				// after each move so the next item lands behind the one just placed. When
	 				// dropping downward, idx stays put, because removing an earlier item shifts
	 				// the rest left. Downward example: A B C D E with A and B dropped on the lower
	 				// half of D gives idx 3, then B C D A E, then C D A B E. Upward example: D and
	 				// E dropped on the upper half of B gives idx 1, then A D B C E, then A D E B
	 				// C.
	 				int sourceIdx = editList.IndexOf(item);
					editList.Move(sourceIdx, idx);
					
					// Need to account for the item moving earlier in the list and everything following it shifts over one
					if (dragData.origin.Y > dropPoint.Y)
						idx++;
				}
				
				// Reloads the selected item after the move.
				handleEditBoxSelectionChange();
			}
		}

		/// <summary>
		/// Reloads the selected item on double click, as long as the list holds at least one item.
		/// </summary>
		private void EditListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (editList.Count != 0)
				LoadFile((EditItem)EditListBox.SelectedItem);
		}

		private void EditListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// While the left button is held over the list, the reload is put off and only
			// selectionChanged is set. handleEditBoxSelectionChange clears that flag when it
			// finally runs.
			if (Mouse.LeftButton == MouseButtonState.Pressed && EditListBox.IsMouseOver)
			{
				selectionChanged = true;
				return;
			}

			handleEditBoxSelectionChange();
		}

		/// <summary>
		/// Keeps the selected item in view after the list is resized.
		/// </summary>
		private void EditListBox_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (EditListBox.SelectedItem != null)
				EditListBox.ScrollIntoView(EditListBox.SelectedItem);
		}

		private void EnableStillExport()
		{
			ExportStillImageMenuItem.IsEnabled = true;
		}

		private void DisableStillExport()
		{
			ExportStillImageMenuItem.IsEnabled = false;
		}

		/// <summary>
		/// Loads the selected edit item into the source monitor and sets up the controls for the
		/// type of its asset-editing playlist. It returns without work while a file is loading,
		/// while updateInhibit is above zero, outside the S_EDIT state, or when nothing is
		/// selected.
		/// </summary>
		private void handleEditBoxSelectionChange()
		{
			selectionChanged = false;
			if (isLoading || updateInhibit > 0 || currentState != WorkflowState.S_EDIT)
				return;

			if (EditListBox.SelectedItem == null)
				return;

			// Playback is stopped before a different item is loaded.
			if (Playing)
				StopPlay();

			if (editList.Count == 0)
			{
				// nothing in the list, show the program out
				UpdateMonitorState(MonitorState.Program);
				return;
			}


			activeClipType = ActiveClipType.T_SOURCE_CLIP;

			// updateInhibit is raised around LoadFile, so any selection change LoadFile causes
			// re-enters this method and returns at the guard above instead of loading again.
			updateInhibit++;
			LoadFile((EditItem)EditListBox.SelectedItem);
			updateInhibit--;

			StopPlay();

			var items = EditListBox.SelectedItems;
			if (items.Count == 0)
				return;

			mediaPlayerBorder.Visibility = Visibility.Visible;

			EditItem item = items[0] as EditItem;
				
			if (item != null && item.assetEditingPlaylist != null)
			{
				// The playlist shown before is detached from the temporal control and handed back
				// to playList before the new item's playlist replaces it.
				if (playListAssetEditing != null)
				{
					sourceTemporalControl.PlayListAssetEditing = null;
					if (playList != null)
						playList.ReleaseAssetEditingPlayList(playListAssetEditing);

					playListAssetEditing = null;
				}

				playListAssetEditing = item.assetEditingPlaylist as CFMediaPlayerPlayListAssetEditingStoryboardManaged;

				sourceTemporalControl.PlayListAssetEditing = playListAssetEditing;

				UpdateMonitorState(MonitorState.SourceBin);

				EditSplitButton.IsEnabled = false;
			
			    EditControlsStack.IsEnabled = InOutSplitStack.IsEnabled = true;

				EnablePropertyEditingControls();

				// The value returned by the playlist's GetType member is compared with
				// PlaylistType codes. NULL and unknown codes return before the export menu item
				// and the in/out points are updated.
				switch (playListAssetEditing.GetType())
				{
					// Clips of this type get still export, both in and out buttons, the metadata
					// panel and a video UI refresh.
					case (int)PlaylistType.GOMF:
						{
							EnableStillExport();

							SetInButton.IsEnabled = SetOutButton.IsEnabled = true;

							EnableActiveMetadataUI();

							UpdateVideoUI();

							break;
						}

					// Plain titles only get still export here; the in/out buttons and lower panels
					// keep their previous state.
					case (int)PlaylistType.TITLE: 
						{
							EnableStillExport();
							EnableSolidColorUI();
							break;
						}

					// Post-roll titles take only an out point, so the in button is disabled while
					// the out button is enabled.
					case (int)PlaylistType.TITLE_POSTROLL:
					{
						EnableStillExport();

						modifyingTitleEditItem = true;

						SetInButton.IsEnabled = false;
						SetOutButton.IsEnabled = true;
						
						EnableTitleUI();
						UpdateTitleUI();

						break;
					}

					case (int)PlaylistType.TITLE_ROLL:
					{
						EnableStillExport();

						modifyingTitleEditItem = true;

						SetInButton.IsEnabled = SetOutButton.IsEnabled = true;

						EnableTitleUI();
						UpdateTitleUI();

						break;
					}


					// Lightroom items cannot export stills but get both in and out buttons along
					// with the audio panel.
					case (int)PlaylistType.GARMENIA_LIGHTROOM:
					{

						DisableStillExport();

						SetInButton.IsEnabled = SetOutButton.IsEnabled = true;
				
						EnableAudioControlUI();
						UpdateAudioUI();
						break;
					}
					
					
					// Looping items leave the in and out buttons in whatever state earlier code
					// set.
					case (int)PlaylistType.GARMENIA_LIGHTROOM_LOOPING:
					{
						DisableStillExport();
			
						EnableAudioControlUI();
						UpdateAudioUI();
						break;
					}

					case (int)PlaylistType.TRANSITION: 
						{
							// Transition items only call EnableTransitionUI, which has no body, so
							// the panels shown for the previous item stay as they were.
							EnableTransitionUI();
							break;
						}

					case (int)PlaylistType.NULL:

						return;

					default:
						return;
				}

		        // Reached only for the handled types; it turns on export and keeps the selection
		        // in view before the in/out display is refreshed.
		        if (EditListBox.SelectedItem != null)
				{
					ExportMenuItem.IsEnabled = true;
					EditListBox.ScrollIntoView(EditListBox.SelectedItem);
				}

				UpdateInOut();
			}
		}

		/// <summary>
		/// Opens a clip whose path was left in the current user's registry under REG_STUDIO_PATH.
		/// It restores the clip's last playhead position when the stored GUID matches, selects it,
		/// and then clears the registry value so the clip is not opened again. Any exception is
		/// written to the console and the remaining steps are skipped.
		/// </summary>
		private void LoadPremiereFile()
		{
			try
			{
				string encebCS5String = "PremCS5Clip";

	 			RegistryKey key = Registry.CurrentUser;
	            // The key is opened writable because the value is cleared at the end.
	            key = key.OpenSubKey(REG_STUDIO_PATH, true);
                if ( key != null )
                {
					string encBString = (string)key.GetValue(encebCS5String, "");
	                if (encBString != "" && encBString.Length > 0)
	                {
		                // Everything before the first ASCII letter is dropped, so a value such as
		                // 01C:\clip.mov yields C:\clip.mov.
		                Regex rx = new Regex(@"[a-zA-Z]");
		                Match match = rx.Match(encBString);
		                string filename = encBString.Substring(match.Index);
	                    if (File.Exists(filename) == true)
	                    {
							// The workflow state is set to edit first. isLoading is held true
							// during OpenFile so that selection changes it triggers are ignored by
							// handleEditBoxSelectionChange.
							currentState = WorkflowState.S_EDIT;
							bHasShownTemplateBrowser = true;
							isLoading = true;
							OpenFile(filename);
							isLoading = false;
							EditListBox.SelectedItems.Clear();

							for (int listItemIndex = 0; listItemIndex < EditListBox.Items.Count; ++listItemIndex)
							{
								EditItem item = (EditItem)EditListBox.Items[listItemIndex];
								// Every list item whose file name matches, ignoring case, gets the
								// restore and selection steps below.
								if (item.fileName.Equals(filename, System.StringComparison.OrdinalIgnoreCase))
								{
									RegistryKey lastKey = Registry.CurrentUser;
									lastKey = lastKey.OpenSubKey(REG_STUDIO_PATH);

									string lastGuidString = (string)lastKey.GetValue("LastGuid", "");
									// The position is restored only when LastGuid equals the
									// item's metadata GUID, compared as strings ignoring case.
									if (lastGuidString.Equals(item.metadata.fileGUID.ToString(), StringComparison.OrdinalIgnoreCase))
									{
										int lastClipFrameCount = (int)lastKey.GetValue("LastFrameCount", -1);
										
										// A LastFrameCount of -1, which is also the default when
										// the value is missing, falls back to LastTimecode. Any
										// other value moves the playlist play head directly and
										// redraws the temporal control.
										if (lastClipFrameCount == -1)
										{
											try
											{
												// Catch potential parsing errors in timecode string
												string lastTimecodeString = (string)lastKey.GetValue("LastTimecode", "00:00:00.00");
												// The timecode must split on colons into four
												// integer fields hh:mm:ss:ff; for example,
												// 00:01:02:03 becomes the frame count for 1 minute,
												// 2 seconds and 3 frames at the item's frame rate. A
												// string that does not split this way throws, and
												// the empty catch leaves lastPosition unchanged.
												string[] pieces = lastTimecodeString.Split(new Char[] { ':' });

												int hh = int.Parse(pieces[0]);
												int mm = int.Parse(pieces[1]);
												int ss = int.Parse(pieces[2]);
												int ff = int.Parse(pieces[3]);

												item.lastPosition = (ulong)Utils.GetFramesFromTimecode(hh, mm, ss, ff, item.videoFrameRate);
											}
											catch (Exception)
											{
											}
											
										}
										else
										{
											if (item.assetEditingPlaylist != null)
											{
												item.assetEditingPlaylist.SetFrameIndexPlayHeadLocation((uint)lastClipFrameCount);
												sourceTemporalControl.VisualizeCurrentState();
											}
										}
									}

									// isSelected is set, and dispatcher work at Render priority or
									// higher is given a chance to run before the selection handler
									// loads the item.
									item.isSelected = true;

									EditListBox.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
									
									handleEditBoxSelectionChange();
									
									
									// Selection and keyboard focus then move to the restored item.
									// If no container has been generated yet, a layout pass is
									// forced, and focus is given only to a container that already
									// existed.
									EditListBox.SelectedIndex = listItemIndex;
									
									ListBoxItem listBoxItem = (ListBoxItem)EditListBox.ItemContainerGenerator.ContainerFromIndex(EditListBox.SelectedIndex);
								
									if(listBoxItem == null)
										EditListBox.UpdateLayout();
								
									if(listBoxItem != null)
										listBoxItem.Focus();
								}
							}
	                    }

						// The value is emptied whenever it was non-empty, even if the file did not
						// exist, so a stale entry is read only once.
						key.SetValue(encebCS5String, string.Empty, RegistryValueKind.String);
		            }
	                key.Close();
	            }
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e.ToString());
			}
		}

		/// <summary>
		/// Lets the user pick several media files, opens each with OpenFile behind a progress
		/// window, and remembers the folder of the first chosen file as the next starting folder.
		/// The last list item is selected and loaded whether or not the dialog was confirmed.
		/// </summary>
		private void EditImportFile( )
		{
	        System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
			dlg.Title = "Open File";
			dlg.Multiselect = true;
			// Three filter entries: all supported types, the two video types, and the five audio
			// types.
			dlg.Filter = "All Supported Files (*.avi, *.mov;*.mp3;*.wav;*.aiff;*.m4a;*.caf;)|*.avi;*.mov;*.mp3;*.wav;*.aiff;*.m4a;*.caf;|RalneRio Files (*.avi, *.mov)|*.avi;*.mov;|Supported Audio Files (*.mp3, *.wav, *.aiff, *.m4a, *.caf)|*.mp3;*.wav;*.aiff;*.m4a;*.caf;";
			dlg.InitialDirectory = editInputDirectory;
	        
	        if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
	        {
				editInputDirectory = Directory.GetParent(dlg.FileName).FullName;
				LoadingProgressWindow progress = new LoadingProgressWindow();
				progress.Show();
	            foreach (string name in dlg.FileNames)
	            {
	                OpenFile(name);
	            }

				progress.Close();
	        }

			EditListBox.SelectedIndex = EditListBox.Items.Count - 1;
			handleEditBoxSelectionChange();
		}

		private void EditOpenFileButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Exceptions from importing are written to the console instead of reaching the
				// event system.
				EditImportFile();			
			}
			catch (System.Exception ee)
			{
				System.Console.WriteLine(ee.ToString());	
			}
		}

		private void AddTitleMenuItem_Click(object sender, RoutedEventArgs e)
		{
			NewTitle();
		}

		/// <summary>
		/// The shorter overloads pass index -1, which appends, and origin 0,0, which leaves the
		/// storyboard's origin unset.
		/// </summary>
		private void NewTitle()
		{
			NewTitle("Title", -1, 0, 0);
		}
		private void NewTitle(string titleString)
		{
			NewTitle(titleString, -1, 0, 0);
		}
		
		/// <summary>
		/// Builds a title item on a 1920x1080 storyboard from the current title panel settings. It
		/// inserts the item at index, or appends it when index is negative.
		/// </summary>
		private void NewTitle(string titleString, int index, double originX, double originY)
		{
			try
			{
				CFMediaPlayerStringAttributeManaged attr = new CFMediaPlayerStringAttributeManaged();

				// The buffer holds 260 characters, the Windows MAX_PATH limit, for
				// SHGetSpecialFolderPath to write the folder selected by CSIDL_FONTS into.
				StringBuilder szPath = new StringBuilder(260);
								
				SHGetSpecialFolderPath(IntPtr.Zero, szPath, CSIDL_FONTS, false);

				string sWinDir = szPath.ToString();

	            // Set default title string attributes
	            string defaultFontPath = sWinDir + "\\ariblk.ttf";

				attr.InitManaged(defaultFontPath, 0.0f, 0.0f, 0.0f, 1.0f, 300.0f, 1.0f, 1.0f, 1.0f, 1.0f, 10.0f);

	            CFMediaPlayerPlayListEntryVisualTitleManaged titleEntry = new CFMediaPlayerPlayListEntryVisualTitleManaged();

				titleEntry.InitManaged(titleString, attr);

				// An invalid entry or an invalid storyboard ends the method quietly, with no item
				// added.
				if (titleEntry.IsValid())
				{
					CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged storyboard = new CFMediaPlayerPlayListAssetEditingStoryboardSourceVisualTitleManaged();

					storyboard.InitManagedWithSourceBinAsset(titleEntry, 1920, 1080);

					if (!storyboard.IsValid())
						return;

					EditItem item = new EditItem();
					item.titleString = titleString;
					item.itemType = EditItemType.Title;
					item.assetEditingPlaylist = storyboard;

					string fontFileName = "";
					double sizeScale = 1.0;

					// Without a selected font, the file name stays empty and sizeScale stays 1.0.
					// Otherwise the size is scaled by the typeface's Height.
					if (TitleFontComboBox != null)
					{								
						if (TitleFontComboBox.SelectedItem != null)
						{
							System.Windows.Media.GlyphTypeface glyphTypeface = ((ComboBoxItem)TitleFontComboBox.SelectedItem).Tag as System.Windows.Media.GlyphTypeface;


							fontFileName = glyphTypeface.FontUri.AbsolutePath;
							sizeScale = glyphTypeface.Height;
						}
					}
						
					CFMediaPlayerStringAttributeManaged titleAttributes = new CFMediaPlayerStringAttributeManaged();
					// Font size is TitleSizeSlider times sizeScale, for example 100 x 1.2 = 120.
					// Stroke width is the slider size divided by 72 times the stroke slider, so
					// size 72 with stroke 2 gives 2.0 and size 144 gives 4.0.
					titleAttributes.InitManaged(fontFileName, titleFillColor.ScR, titleFillColor.ScG, titleFillColor.ScB, titleFillColor.ScA, (float)(TitleSizeSlider.Value * sizeScale), titleStrokeColor.ScR, titleStrokeColor.ScG, titleStrokeColor.ScB, titleStrokeColor.ScA, (float)(TitleSizeSlider.Value/72.0*TitleStrokeWidthSlider.Value));

					titleAttributes.SetBaselineOffset((float)TitleBaselineSlider.Value);
					titleAttributes.SetKerning((float)TitleKerningSlider.Value);
						
						string fontNameBuffer = "";
					titleAttributes.GetFontName(ref fontNameBuffer);

					storyboard.SetStringAttribute(titleAttributes);

					storyboard.SetOpacityFadeDuration(TitleFadeInSlider.Value, TitleFadeOutSlider.Value);
					// The opacity slider runs in percent and is divided by 100, so 75 becomes
					// 0.75.
					storyboard.SetOpacity(TitleOpacitySlider.Value/100);

					// The origin is set only when both coordinates are positive, so the 0,0 passed
					// by the shorter overloads skips it.
					if ( originX > 0 && originY > 0 )
						storyboard.SetOrigin(originX, originY);

					storyboard.SetParallax( TitleParallaxSlider.Value );

					storyboard.SetBackgroundColor(titleBackgroundColor.ScR, titleBackgroundColor.ScG, titleBackgroundColor.ScB, titleBackgroundColor.ScA);

					// Crossplatform setup
					storyboard.SetExplicitColorBackplateColor(titleBackgroundColor.ScR, titleBackgroundColor.ScG, titleBackgroundColor.ScB, 0.0);
					storyboard.RenderExplicitColorBackplate(true);

					item.thumbnail = new System.Windows.Controls.Image();
					// The thumbnail is 160x90, the same 16:9 shape as the 1920x1080 storyboard.
					item.thumbnail.Source = VelsaDex.CFMediaPlayerThumbnailUtilities.Get8BitBGRATitleThumbnail(storyboard, 160, 90);

					// Inserting raises updateInhibit, so selecting the new item does not run the
					// selection handler. Appending leaves the handler free to run.
					if (index >= 0)
					{
						updateInhibit++;
						editList.Insert(index, item);
						EditListBox.SelectedItem = item;
						updateInhibit--;
					}
					else
					{
						editList.Add(item);
						EditListBox.SelectedItem = item;
					}
					
					activeClipType = ActiveClipType.T_SOURCE_CLIP;

					// Only a default "Title" that was appended gets focus in the text box, with
					// its text selected.
					if ((titleString.CompareTo("Title") == 0) && (index < 0))
					{
						TitleTextBox.Focus();
						TitleTextBox.Select(0, 255);
					}
				}
			}
			catch (System.Exception e)
			{
				// Any exception from the steps above ends here in a message box. One thrown before
				// the insert or add leaves the list unchanged.
				string message = "Unable to create a title. It is possible that a default system font is missing. \r\n";
				     message += "Please take a note of the error description below and contact the Customer Support.\r\n\r\n";
				     message += e.Message;
				
				MessageBox.Show(message, "Error creating title");

			}
		}

		private void ResetAdjustmentsButton_MouseEnter(object sender, MouseEventArgs e)
		{
		}

		private void ResetAdjustmentsButton_MouseLeave(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Moves the display-format combo box to the index that matches the global channel mode and
		/// mix, the inverse of the mapping in DisplayFormatComboBox_SelectionChanged. Each branch
		/// assigns only when the index differs, so an already matching box raises no selection
		/// change. A combination with no branch leaves the box as it is. A change here fires the
		/// selection handler, which writes the same values back and refreshes the player.
		/// </summary>
		private void UpdateDisplayFormatComboBox()
		{
			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_LEFT && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_COLOR && DisplayFormatComboBox.SelectedIndex != 0)
			{
				DisplayFormatComboBox.SelectedIndex = 0;
				return;
			}

			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_RIGHT && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_COLOR && DisplayFormatComboBox.SelectedIndex != 1)
			{
				DisplayFormatComboBox.SelectedIndex = 1;
				return;
			}

			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_ANAGLYPH_RC && DisplayFormatComboBox.SelectedIndex != 2)
			{
				DisplayFormatComboBox.SelectedIndex = 2;
				return;
			}

			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_ANAGLYPH_AMBER && DisplayFormatComboBox.SelectedIndex != 3)
			{
				DisplayFormatComboBox.SelectedIndex = 3;
				return;
			}
		
			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_ANAGLYPH_MONO_DUBOIS && DisplayFormatComboBox.SelectedIndex != 4)
			{
				DisplayFormatComboBox.SelectedIndex = 4;
				return;
			}

			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_ANAGLYPH_GREY && DisplayFormatComboBox.SelectedIndex != 5)
			{
				DisplayFormatComboBox.SelectedIndex = 5;
				return;
			}

			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_ANAGLYPH_GREEN && DisplayFormatComboBox.SelectedIndex != 6)
			{
				DisplayFormatComboBox.SelectedIndex = 6;
				return;
			}

			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_ANAGLYPH_ORANGEBLUE && DisplayFormatComboBox.SelectedIndex != 7)
			{
				DisplayFormatComboBox.SelectedIndex = 7;
				return;
			}
			
			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_ANAGLYPH_MONO_TRIOPTICON && DisplayFormatComboBox.SelectedIndex != 8)
			{
				DisplayFormatComboBox.SelectedIndex = 8;
				return;
			}

			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_MONO && DisplayFormatComboBox.SelectedIndex != 9)
			{
				DisplayFormatComboBox.SelectedIndex = 9;
				return;
			}

			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_SUB_ABSOLUTE_COLOR && DisplayFormatComboBox.SelectedIndex != 10)
			{
				DisplayFormatComboBox.SelectedIndex = 10;
				return;
			}

			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_SUB_ABSOLUTE_MONO && DisplayFormatComboBox.SelectedIndex != 11)
			{
				DisplayFormatComboBox.SelectedIndex = 11;
				return;
			}

			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_DIFFERENCE_RL && DisplayFormatComboBox.SelectedIndex != 12)
			{
				DisplayFormatComboBox.SelectedIndex = 12;
				return;
			}

			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_DIFFERENCE_LR && DisplayFormatComboBox.SelectedIndex != 13)
			{
				DisplayFormatComboBox.SelectedIndex = 13;
				return;
			}
			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_ONION_RL && DisplayFormatComboBox.SelectedIndex != 14)
			{
				DisplayFormatComboBox.SelectedIndex = 14;
				return;
			}
			if (@global.channelActive == (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO && @global.channelMix == (int)ChannelMix.CF_CHANNEL_MIX_ONION_LR && DisplayFormatComboBox.SelectedIndex != 15)
			{
				DisplayFormatComboBox.SelectedIndex = 15;
				return;
			}
		}
		
		private void DisplayFormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			switch (DisplayFormatComboBox.SelectedIndex)
			{
				case 0: // Single View - Left
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_LEFT;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_COLOR;
					break;

				case 1: // Single View - Right
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_RIGHT;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_COLOR;
					break;

				case 2: // Single View - Red/Cyan
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_ANAGLYPH_RC;
					break;

				case 3: // Single View - Amber/Blue
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_ANAGLYPH_AMBER;
					break;

				case 4: // Single View - Anaglyph Dubois
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_ANAGLYPH_MONO_DUBOIS;
					break;
					
				case 5: // Single View - Anaglyph Grey
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_ANAGLYPH_GREY;
					break;

				case 6: 
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_ANAGLYPH_GREEN;
					break;
					
				case 7: 
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_ANAGLYPH_ORANGEBLUE;
					break;

				case 8: // Single View - Anaglyph Triopticon
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_ANAGLYPH_MONO_TRIOPTICON;
					break;

				case 9:  // Difference - Mono
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_MONO;
					break;

				case 10: // Difference - Absolute Color
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_SUB_ABSOLUTE_COLOR;
					break;	

				case 11: // Difference - Absolute Mono
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_SUB_ABSOLUTE_MONO;
					break;	

				case 12: // Difference - RL
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_DIFFERENCE_RL;
					break;

				case 13: // Difference - LR
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_DIFFERENCE_LR;
					break;

				case 14: // Onion - R atop L
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_ONION_RL;
					break;

				case 15: // Onion - L atop R
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_STEREO;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_ONION_LR;
					break;

				case 16:
					break;
					
				default:
					@global.channelActive = (int)VelsaDex.ChannelActive.CF_CHANNEL_LEFT;
					@global.channelMix = (int)ChannelMix.CF_CHANNEL_MIX_COLOR;
					break;
			}

			UpdateOverrideMetadata();

			// Indices 9, 12 and 13 are the view modes that remove the quarter-resolution choice.
			if (DisplayFormatComboBox.SelectedIndex == 9 || DisplayFormatComboBox.SelectedIndex == 12 || DisplayFormatComboBox.SelectedIndex == 13)
			{
				// Quarter resolution is currently unsupported for the Difference view modes
				QuarterResComboBoxItem.IsEnabled = false;
				QuarterResComboBoxItem.Visibility = Visibility.Hidden;

				// Only change if it is not already selected
				if (QualityComboBox.SelectedItem == QuarterResComboBoxItem || QualityComboBox.SelectedItem == null)
					QualityComboBox.SelectedItem = HalfResComboBoxItem;
			}
			else
			{
				// Make quarter resolution a valid option
				QuarterResComboBoxItem.IsEnabled = true;
				QuarterResComboBoxItem.Visibility = Visibility.Visible;
			}

			// Without a media player, only the channel state and quality options change; the steps
			// below need a player window.
			if (mediaPlayer == null)
				return;

			// The combo box's context menu is collapsed first and shown again only in the two
			// branches that switch into a 3D player type.
			DisplayFormatComboBox.ContextMenu.Visibility = Visibility.Collapsed;
			
			// 3D Interlaced
			if (DisplayFormatComboBox.SelectedItem == ViewMode_Interlaced && currentOpenGLType != VelsaDex.OpenGLPlayerTypes.PassiveInterlacedHorizontal3D)
			{
				DisplayFormatComboBox.ContextMenu.Visibility = Visibility.Visible;

				try
				{
					// The player window is rebuilt only when the required OpenGL type differs from
					// currentOpenGLType, so picking another 2D mode while already in Standard2D
					// does not rebuild it.
					currentOpenGLType = VelsaDex.OpenGLPlayerTypes.PassiveInterlacedHorizontal3D;
					SetupInternalPlayerWindow(currentOpenGLType);
				}
				catch (Exception)
				{
					System.Console.WriteLine("OpenGL Exception");
				}
			}
			// 3D Active
			else  if (DisplayFormatComboBox.SelectedItem == ViewMode_PageFlip && currentOpenGLType != VelsaDex.OpenGLPlayerTypes.ActivePageFlip3D)
			{
				DisplayFormatComboBox.ContextMenu.Visibility = Visibility.Visible;

				try
				{
					currentOpenGLType = VelsaDex.OpenGLPlayerTypes.ActivePageFlip3D;
					SetupInternalPlayerWindow(currentOpenGLType);
				}
				catch (Exception)
				{
					System.Console.WriteLine("OpenGL Exception");
				}
			}
			// All other modes
			else if (currentOpenGLType != VelsaDex.OpenGLPlayerTypes.Standard2D)
			{
				try
				{
					currentOpenGLType = VelsaDex.OpenGLPlayerTypes.Standard2D;
					SetupInternalPlayerWindow(currentOpenGLType);
				}
				catch
				{
					System.Console.WriteLine("OpenGL Exception");
				}
			}

			// The edit UI and video are refreshed for every change that reaches this point,
			// including those that did not switch the player type.
			UpdateEditUI(true);

			RefreshVideo();
		}
}
}
