/*
 * Drives the main window's three rooms (import, edit, export) and the import room's output-path,
 * drag-drop and settings controls. Choosing an output folder or base name rewrites the selected
 * conversion item's output path. Dropped files and folders are fed to AddFiles. The settings
 * dialog copies its result into muxSettings. Each EnableStepN method first calls the Disable
 * methods of the other two rooms and then shows its own controls. Shared state ties the handlers
 * together: updateInhibit makes change handlers return early while code updates controls,
 * currentState records the active room, and ConvertButton.Tag equal to "CONVERT" means the import
 * list, not the conversion queue, is being worked on.
 */
using VelsaDex;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Sets the conversion output directory in one of two ways. With Ctrl held it takes the
        /// folder of the selected clip and shows no dialog. Otherwise it asks the user with a
        /// folder dialog. The selected conversion item's output file is then moved into the chosen
        /// directory.
        /// </summary>
        private void OutputDirectoryBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg;

            // Either Ctrl key counts. The key state is read when the click is handled, not when
            // the button was pressed.
            if ( Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // An import-list selection wins over a conversion-queue selection. With neither
                // selected, the directory stays as it was and only the display below is refreshed.
                if (ImportListBox.SelectedItem != null)
                {
                    this.conversionOutputDirectory = System.IO.Path.GetDirectoryName((ImportListBox.SelectedItem as ImportItem).fileNameL);
                }
                else if (ConversionListBox.SelectedItem != null)
                {
                    this.conversionOutputDirectory = System.IO.Path.GetDirectoryName((ConversionListBox.SelectedItem as ConversionItem).fileNameL);
                }
                // Paths of up to 35 characters are shown whole; longer ones become "..." plus
                // their last 30 characters. For example, a 50-character path is shown as "..."
                // followed by characters 20 to 49, and the tooltip keeps the full path.
                if (this.conversionOutputDirectory.Length <= 35)
                {
                    OutputDirectoryTextBox.Text = this.conversionOutputDirectory;
                }
                else
                {
                    OutputDirectoryTextBox.Text = "..." + this.conversionOutputDirectory.Substring(this.conversionOutputDirectory.Length - 30);
                }
                OutputDirectoryTextBox.ToolTip = this.conversionOutputDirectory;
            }
            else
            {
                folderDlg = new System.Windows.Forms.FolderBrowserDialog();
                folderDlg.ShowNewFolderButton = true;
                // Opens the dialog at the current output directory so the user starts from the
                // last choice.
                folderDlg.SelectedPath = this.conversionOutputDirectory;
                if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Only an OK result changes the directory; Cancel leaves the directory and its
                    // display as they were.
                    this.conversionOutputDirectory = folderDlg.SelectedPath;
                    if (this.conversionOutputDirectory.Length <= 35)
                    {
                        OutputDirectoryTextBox.Text = this.conversionOutputDirectory;
                    }
                    else
                    {
                        OutputDirectoryTextBox.Text = "..." + this.conversionOutputDirectory.Substring(this.conversionOutputDirectory.Length - 30);
                    }
                    OutputDirectoryTextBox.ToolTip = this.conversionOutputDirectory;
                }
            }

            // Runs after both branches, even after Cancel, when the directory is unchanged. Only
            // the folder part changes: "C:\old\clip.avi" with directory "D:\out" becomes
            // "D:\out\clip.avi".
            if (ConversionListBox.SelectedItem != null)
            {
                ConversionItem item = (ConversionItem)ConversionListBox.SelectedItem;
                string fileName = Path.GetFileName(item.fileNameOut);

                item.fileNameOut = Path.Combine(this.conversionOutputDirectory, fileName);
            }
        }


        /// <summary>
        /// Walks a folder tree depth-first. Each directory's own files go to AddFiles as one batch
        /// before its subdirectories are visited, so a parent's files are added ahead of its
        /// children's. A directory with no files still produces one AddFiles call, with an empty
        /// array.
        /// </summary>
        private void ImportDirectoryToImportList(string path)
        {
            List<string> filesInDirectory = new List<string>();

            // convert all files within this directory into 
            // import list items...
            string[] files = Directory.GetFiles(path);

            foreach (string s in files)
            {
                // Directory.GetFiles lists files only; File.Exists is false for an entry that no
                // longer exists when it is checked, so such an entry is not added.
                if (File.Exists(s))
                {
                    filesInDirectory.Add(s);
                }
            }

            // Files of this directory are added before recursion, so their order in the list
            // follows the order of the walk.
            AddFiles(filesInDirectory.ToArray());

            // descend into subdirectories...
            string[] directories = Directory.GetDirectories(path);

            foreach (string s in directories)
            {
                ImportDirectoryToImportList(s);
            }
        }

        /// <summary>
        /// Accepts files and folders dropped on the import list. Dropped folders are imported at
        /// once, recursively, inside the loop. Loose dropped files are gathered and added in a
        /// single call afterwards, so folder contents end up ahead of loose files dropped with
        /// them.
        /// </summary>
        private void ImportListBox_Drop(object sender, DragEventArgs e)
        {
            // Copy is reported whatever the dropped data is; data without a file drop list is then
            // ignored.
            e.Effects = DragDropEffects.Copy;

            if ((e.Data is DataObject) && ((DataObject)e.Data).ContainsFileDropList())
            {
                // The progress window stays open for the whole import, including the recursive
                // walks.
                LoadingProgressWindow progressWindow = new LoadingProgressWindow();

                progressWindow.Show();

                // The finally block closes the progress window even if a file or directory access
                // throws. The exception still leaves this handler, and the selection below is then
                // skipped.
                try
                {
                List<string> dropFiles = new List<string>();

                // convert any directories into file lists...
                foreach (string s in ((DataObject)e.Data).GetFileDropList())
                {
                    // A path that is neither an existing file nor an existing directory is skipped
                    // without notice.
                    if (File.Exists(s))
                    {
                        dropFiles.Add(s);
                    }
                    else if (Directory.Exists(s))
                    {
                        ImportDirectoryToImportList(s);
                    }
                }

                AddFiles(dropFiles.ToArray());
                }
                finally
                {
                    progressWindow.Close();
                }
                // Selects the newest entry. If the list is empty, Count - 1 is -1, which clears
                // the selection.
                ImportListBox.SelectedIndex = ImportListBox.Items.Count - 1;
            }
        }


        /// <summary>
        /// Keeps the output base name usable as a file name and applies it to the selected
        /// conversion item.
        /// </summary>
        private void OutputBaseNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Prevent infinite loop on init while default fields are being set in either of this routines that modify the output base name.
            if(this.updateInhibit > 0)
            {
                return;

            }

            // An empty base name switches back to source-name mode; any text switches to
            // custom-name mode.
            if (OutputBaseNameTextBox.Text == null || OutputBaseNameTextBox.Text == "")
            {
                SourceNameRadio.IsChecked = true;
            }
            else
            {
                CustomNameButton.IsChecked = true;
            }

            // strip invalid filename characters
            string outputBaseName = OutputBaseNameTextBox.Text;

            // Each invalid character is replaced with '_'. For example, a base name "a:b" becomes
            // "a_b".
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

            foreach (char c in invalidFileNameChars)
            {
                if (outputBaseName.Contains(c))
                {
                    outputBaseName = outputBaseName.Replace(c, '_');
                }
            }

            // When a character was replaced, this assignment changes the text and re-enters this
            // handler. On that pass nothing is left to replace, so the recursion stops after one
            // level.
            OutputBaseNameTextBox.Text = outputBaseName;

            this.conversionOutputBaseName = OutputBaseNameTextBox.Text;

            // The path is only rewritten in the import room while working on the conversion queue
            // (Tag is not "CONVERT") with a queue item selected. In every other case only the
            // stored base name is updated.
            if (this.currentState == WorkflowState.S_IMPORT && (String)ConvertButton.Tag != "CONVERT" && ConversionListBox.SelectedItem != null)
            {
                ConversionItem item = (ConversionItem)ConversionListBox.SelectedItem;

                // The base name is joined to the current output directory. Any directory the
                // item's output path had before is dropped.
                item.fileNameOut = Path.Combine(this.conversionOutputDirectory, OutputBaseNameTextBox.Text);

                // append an extension if there isn't one in this output base name already...
                if (!(Path.GetExtension(item.fileNameOut).Equals(".avi", StringComparison.OrdinalIgnoreCase)) && !(Path.GetExtension(item.fileNameOut).Equals(".mov", StringComparison.OrdinalIgnoreCase)))
                {
                    // An extension is added only for AVI or MOV formats; other formats keep the
                    // name as typed. ChangeExtension replaces an existing extension, so "take 1"
                    // becomes "take 1.avi" and "shot.v2" becomes "shot.avi".
                    if (item.mySettings.format == FileFormat.F_AVI)
                    {
                        item.fileNameOut = Path.ChangeExtension(item.fileNameOut, ".avi");
                    }
                    else if (item.mySettings.format == FileFormat.F_MOV)
                    {
                        item.fileNameOut = Path.ChangeExtension(item.fileNameOut, ".mov");
                    }
                }
            }
        }

        /// <summary>
        /// Seeks the player to the in point. Playback is stopped first and restarted afterwards
        /// when it was running, so the jump happens while paused.
        /// </summary>
        void GoToInPoint()
        {
            bool shouldPlay = false;

            // turn off playing (if playing)
            if (this.Playing)
            {
                shouldPlay = true;

                StopPlay();
            }

            // The seek only happens in the import room; in other rooms the stop and restart still
            // happen. inPoint is in milliseconds and is converted to a slider frame index at the
            // current frame rate.
            if (this.currentState == WorkflowState.S_IMPORT)
            {
                MediaSlider.Value = Utils.MillisecondsToFrames(inPoint, this.currentFrameRate);
            }

            if (shouldPlay)
            {
                StartPlay();
            }
        }

        /// <summary>
        /// Mirrors GoToInPoint for the out point: it pauses while seeking, seeks only in the import
        /// room, and resumes if it was playing.
        /// </summary>
        void GoToOutPoint()
        {
            bool shouldPlay = false;

            // turn off playing (if playing)
            if (this.Playing)
            {
                shouldPlay = true;

                StopPlay();
            }

            if (this.currentState == WorkflowState.S_IMPORT)
            {
                MediaSlider.Value = Utils.MillisecondsToFrames(outPoint, this.currentFrameRate);
            }

            if (shouldPlay)
            {
                StartPlay();
            }
        }

        private void InText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click seeks; a single click on the in-time text does nothing here.
            if (e.ClickCount == 2)
            {
                GoToInPoint();
            }
        }

        private void OutText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click jumps to the out point.
            if (e.ClickCount == 2)
            {
                GoToOutPoint();
            }
        }

        /// <summary>
        /// Opens the settings dialog prefilled from a given conversion item. On OK, the result is
        /// copied into muxSettings, pushed to the current queue item and saved.
        /// </summary>
        private void OpenAdvancedSettings(ConversionItem ei)
        {
            SettingsWindow settingsWindow = new SettingsWindow(this.muxSettings, this.analyticsManager);

            settingsWindow.SetQuickTimePresent(this.bQuickTimePresent);

            if (ei != null)
            {
                // The sixth argument is always true here. The video, RAW-sequence and bIsJalteTor
                // flags come from the item's source import item, so sourceItem must be set.
                settingsWindow.SetSourceProperties(ei.videoWidth, ei.videoHeight, ei.videoFrameRate, ei.is3D, ei.progressive, true, ei.sourceItem.type == ImportItemType.Video, ei.sourceItem.type == ImportItemType.RAWSequence, ei.sourceItem.bIsJalteTor);
            }


            // modalWindow refers to the dialog only while it is open; it is cleared after
            // ShowDialog returns.
            this.modalWindow = settingsWindow;
            if (settingsWindow.ShowDialog() == true)
            {
                settingsWindow.GetSettings(ref this.muxSettings);

                UpdateCurrentQueueItem();


                SaveApplicationSettings();

            }
            this.modalWindow = null;
            // This runs for OK and Cancel alike, so on OK the settings are saved twice.
            SaveApplicationSettings();
        }

        /// <summary>
        /// Opens the settings dialog for whatever is selected. Which list it reads depends on
        /// ConvertButton.Tag. Settings are saved before the dialog opens, and this overload does
        /// not save after it.
        /// </summary>
        private void OpenAdvancedSettings()
        {

            SaveApplicationSettings();

            SettingsWindow settingsWindow = new SettingsWindow(this.muxSettings, this.analyticsManager);
            this.modalWindow = settingsWindow;
            settingsWindow.SetQuickTimePresent(this.bQuickTimePresent);
            // In "CONVERT" mode the import list selection feeds the dialog. On OK only muxSettings
            // changes and no queue item is touched.
            if ((String)ConvertButton.Tag == "CONVERT")
            {
                ImportItem selected = (ImportItem)ImportListBox.SelectedItem;

                if (selected != null)
                {
                    bool bIsVideo = true;
                    // Still-image detection checks only the clip name, and only two spellings:
                    // "CLIP.JPG" and "clip.jpg" count as stills, while "clip.Jpg" is treated as
                    // video.
                    if (selected.clipNameL.Contains(".JPG") || selected.clipNameL.Contains(".jpg"))
                    {
                        bIsVideo = false;
                    }

                    // This changes the import item itself. Any clip flagged bIsJalteTor, or whose
                    // height is not 1080, is marked progressive before its properties reach the
                    // dialog.
                    if (selected.bIsJalteTor || selected.videoHeight != 1080)
                    {
                        selected.progressive = true;
                    }

                    settingsWindow.SetSourceProperties(selected.videoWidth, selected.videoHeight, selected.videoFrameRate, selected.is3D, selected.progressive, bIsVideo, selected.type == ImportItemType.Video, selected.type == ImportItemType.RAWSequence, selected.bIsJalteTor);
                }


                // The dialog opens even when nothing is selected; it then starts from muxSettings
                // alone.
                if (settingsWindow.ShowDialog() == true)
                {
                    settingsWindow.GetSettings(ref this.muxSettings);
                }
            }
            else
            {
                // Outside "CONVERT" mode the selected conversion queue item feeds the dialog.
                ConversionItem selectedItem = (ConversionItem)ConversionListBox.SelectedItem;

                if (selectedItem != null)
                {
                    settingsWindow.SetSourceProperties(selectedItem.videoWidth, selectedItem.videoHeight, selectedItem.videoFrameRate, selectedItem.is3D, selectedItem.progressive, true, selectedItem.sourceItem.type == ImportItemType.Video, selectedItem.sourceItem.type == ImportItemType.RAWSequence, selectedItem.sourceItem.bIsJalteTor);
                }



                if (settingsWindow.ShowDialog() == true)
                {
                    settingsWindow.GetSettings(ref this.muxSettings);
                    // Raising updateInhibit makes change handlers that check it, such as
                    // OutputBaseNameTextBox_TextChanged and ConversionListBox_SelectionChanged,
                    // return early while the queue item is rewritten.
                    this.updateInhibit++;
                    UpdateCurrentQueueItem();
                    this.updateInhibit--;
                }
            }

            this.modalWindow = null;
            settingsWindow = null;
        }

        /// <summary>
        /// After the dialog closes in "CONVERT" mode, the selected import item's conversion details
        /// are shown again so that settings changed in the dialog appear in the panel.
        /// </summary>
        private void AdvancedSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            this.OpenAdvancedSettings();

            if ((String)ConvertButton.Tag == "CONVERT")
            {
                if (ImportListBox.SelectedItem != null)
                {
                    this.UpdateConversionDetails((ImportItem)ImportListBox.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Toggles image flipping. The checkbox, the displayed image and, in queue mode, the
        /// selected conversion item all take the same value.
        /// </summary>
        private void FlipImageButton_Click(object sender, RoutedEventArgs e)
        {
            bFlipImage = !bFlipImage;

            FlipCheckbox.IsChecked = bFlipImage;

            // Flip image
            this.Flip(this.bFlipImage);

            // Flip queue item too
            if ((String)ConvertButton.Tag != "CONVERT")
            {
                // not new, load existing
                ConversionItem selected = (ConversionItem)ConversionListBox.SelectedItem;
                if (selected == null)
                {
                    return;
                }

                selected.flipped = this.bFlipImage;
            }
        }

        /// <summary>
        /// Loads the newly selected conversion item into the player and details panel, skipping
        /// this while loading or while updates are inhibited.
        /// </summary>
        private void ConversionListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.isLoading || this.updateInhibit > 0 )
            {
                return;
            }

            // A cleared selection (null) leaves the player and settings as they were.
            if((ConversionItem)this.ConversionListBox.SelectedItem == null)
            {
                return;
            }

            // Inhibits updates so that handlers fired by LoadFile and UpdateConversionDetails
            // return early and do not write control values back into the item.
            this.updateInhibit++;

            // muxSettings is taken from the item before loading, so the steps below see that
            // item's settings.
            this.muxSettings = ((ConversionItem)this.ConversionListBox.SelectedItem).mySettings;
            LoadFile((ConversionItem)ConversionListBox.SelectedItem);

            UpdateConversionDetails((ConversionItem)ConversionListBox.SelectedItem);

            this.updateInhibit--;
        }

        private void ImportListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // SelectedItem is null when the double click lands on no item; that null is passed to
            // LoadFile as is.
            LoadFile((ImportItem)ImportListBox.SelectedItem);
        }

        private void ConversionListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LoadFile((ConversionItem)ConversionListBox.SelectedItem);
        }

        /// <summary>
        /// Asks for a repaint of the current video. While updateInhibit is above zero nothing is
        /// redrawn.
        /// </summary>
        private void RefreshVideo()
        {
            if (this.updateInhibit > 0)
            {
                return; // no refresh!
            }

            // The playlist overlay is redrawn only when an asset being edited exists and it does
            // not stand for a source-bin asset.
            if (this.playListAssetEditing != null && this.playListAssetEditing.RepresentsSourceBinAsset() == false)
            {
                if (this.playListUIControl != null) {
                    this.playListUIControl.RefreshBackPlate();

                    this.playListUIControl.Visualize();
                }
                else
                {
                    // should not happen
                    System.Console.WriteLine("Playlist UI control not initialized.");
                }
            }

            // Always refresh base video if there is one
            if (this.refreshVideoThreadRunning)
            {
                // Wakes the refresh thread through an AutoResetEvent. Several Set calls before the
                // thread waits again count as one wake-up.
                refreshVideoThreadAutoResetEvent.Set();
            }
        }

        private void EnableFullScreenOpacityMask()
        {
            // Shows the full-screen mask over the window.
            FullScreenOpacityMask.Visibility = Visibility.Visible;
        }

        private void DisableFullScreenOpacityMask()
        {
            // Hidden, not Collapsed, so the mask keeps its place in the layout.
            FullScreenOpacityMask.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Only records the room; the import UI itself is switched elsewhere.
        /// </summary>
        private void LoadImportRoom()
        {
            this.currentState = WorkflowState.S_IMPORT;
        }

        /// <summary>
        /// Prepares edit state before switching rooms. currentState becomes S_EDIT only after
        /// UpdateEditUI, so UpdateEditUI still sees the previous room.
        /// </summary>
        private void LoadEditRoom()
        {
            InitializeVariables();
            this.currentFrameRate = GetCurrentFrameRate();
            FindCFMetadataDBs();

            UpdateEditUI(true);
            this.currentState = WorkflowState.S_EDIT;
            UpdateTimecode();
            // The template browser opens only if it is enabled and has not been shown yet.
            if (this.bShowTemplateBrowser && !this.bHasShownTemplateBrowser)
            {
                LoadTemplate();
            }
        }

        private void LoadExportRoom()
        {
            this.currentState = WorkflowState.S_EXPORT;
        }

        private void Step1Button_Click(object sender, RoutedEventArgs e)
        {
            LoadImportRoom();
        }

        private void Step2Button_Click(object sender, RoutedEventArgs e)
        {
            LoadEditRoom();
        }

        private void Step3Button_Click(object sender, RoutedEventArgs e)
        {
            // The export step button does nothing outside the edit room.
            if (this.currentState == WorkflowState.S_EDIT)
            {
                OpenExportWindow();
            }
        }

        /// <summary>
        /// Shows the import room: it hides the other rooms, greys out the export step, resets the
        /// player and loads the selected clip or queue item.
        /// </summary>
        private void EnableStep1UI()
        {
            // The other rooms are torn down before import controls are shown. DisableStep2UI stops
            // playback and stores the edit column width while the state is still S_EDIT.
            DisableStep2UI();

            DisableStep3UI();

            DisableStep3Button();

            ResetPlayerUI();

            Window.Title = "JalteTor Studio";

            // Grids
            RightGridSplitter.IsEnabled = false;
            // Caps the right column at 280 + 12.8 = 292.8 device-independent pixels; the splitter
            // is disabled, so the user cannot widen it.
            RightColumn.MaxWidth = 280.0 + 12.8;

            ImportGrid.Visibility = Visibility.Visible;

            PlayerGrid.Visibility = Visibility.Visible;
            CurrentTimeLabel.Visibility = Visibility.Visible;
            MediaSliderGrid.Visibility = Visibility.Visible;
            MediaSliderGrid.IsEnabled = true;

            // Buttons
            this.Step1Button.IsHitTestVisible = false;
            this.Step1ArrowActive.Visibility = Visibility.Visible;

            MediaRewind.Visibility = MediaFastFwd.Visibility = Visibility.Collapsed;   // not used in conversion player
            LoopToggleButton.Visibility = Visibility.Collapsed; // no need for looping here since we are "cutting"
            InOutSplitStack.Visibility = Visibility.Visible;    // here only for indication
            InOutSplitStack.IsEnabled = false;   // here only for indication
            EditControlsStack.Visibility = Visibility.Visible;    // required for timeline split and jump by edit funcs
            EditSplitButton.IsEnabled = false;  // not valid since we are not using the playlist
            EditNextButton.ToolTip = "Seek to OUT point (Page Down)";
            EditPrevButton.ToolTip = "Seek to IN point (Page Up)";
            // The edit-point buttons are hidden in this room, but their tooltips are set so they
            // describe the in/out seeking used here.
            EditSplitButton.Visibility = EditNextButton.Visibility = EditPrevButton.Visibility = Visibility.Collapsed;

            // Menu
            ClearPlaylistMenuItem.IsEnabled = false;

            // Player bindings
            PlayerGrid.SetBinding(Grid.WidthProperty, PlayerGridWidthImport);

            // menu item only appears here
            this.LaunchImportTutorialMenuItem.Visibility = Visibility.Visible;
            
            // Text
            Step1Text.Foreground = UIBrushes.ActiveModeText;
            this.Step1Button.Background = UIBrushes.ActiveModeBrush;

            ImportConvertText.Foreground = UIBrushes.ActiveText;

            // Load first clip in import bin, or first conversion, otherwise set player to black.
            if (clipList.Count > 0 && ImportListBox.SelectedItem != null)
            {
                LoadFile((ImportItem)ImportListBox.SelectedItem);

                this.importMediaPlayerBorder.Visibility = Visibility.Visible;
                this.importMediaPlayerBorder.IsEnabled = true;

            }
            else if (conversionQueue.Count > 0 && ConversionListBox.SelectedItem != null)
            {
                LoadFile((ConversionItem)ConversionListBox.SelectedItem);

                this.importMediaPlayerBorder.Visibility = Visibility.Visible;
                this.importMediaPlayerBorder.IsEnabled = true;
            }
            else
            {
                MediaSlider.Maximum = 1.0;

                this.importMediaPlayerBorder.Visibility = Visibility.Hidden;
                this.importMediaPlayerBorder.IsEnabled = false;
                VideoBackground.Visibility = Visibility.Visible;
            }

            // The player grid leaves 94 units at the bottom for controls, and the player border
            // leaves 169 units for the controls plus the in/out times. Any exception while
            // changing margins is caught and ignored, leaving the old margins.
            try
            {
                Thickness playerControlMargin = this.PlayerGrid.Margin;

                playerControlMargin.Bottom = 94.0;

                this.PlayerGrid.Margin = playerControlMargin;

                Thickness playerMargin = this.importMediaPlayerBorder.Margin;

                playerMargin.Bottom = 169.0; // Reserve UI height for in/out times

                this.importMediaPlayerBorder.Margin = playerMargin;
            }
            catch(Exception e)
            {

            }
        }

        /// <summary>
        /// Leaves the import room: it pauses the import player if it is playing, resets the
        /// play/pause buttons, hides the import controls and closes the import player's file.
        /// </summary>
        private void DisableStep1UI()
        {
            if (this.Playing)
            {
                this.Playing = false;
                
                if(this.importPlayer != null)
                {
                    // The import player is paused directly rather than through StopPlay, and only
                    // when one exists.
                    this.importPlayer.Pause();
                }

                MediaPlayPause.Content = "Play";
                MediaPauseButton.Visibility = Visibility.Hidden;
                MediaPauseButton.IsEnabled = false;
                MediaPlayPause.Visibility = Visibility.Visible;
                MediaPlayPause.IsEnabled = true;
            }

            VideoBackground.Visibility = Visibility.Visible;

            LaunchImportTutorialMenuItem.Visibility = Visibility.Collapsed;
            
            // Grids
            this.ImportGrid.Visibility = Visibility.Collapsed;
            InOutStackRectangle.IsHitTestVisible = false;
            MediaSliderGrid.Visibility = Visibility.Hidden;
            MediaSliderGrid.IsEnabled = false;

            importMediaPlayerBorder.Visibility = Visibility.Hidden;

            
            importMediaPlayerBorder.IsEnabled = false;

            // Buttons
            this.Step1Button.IsHitTestVisible = true;
            this.Step1ArrowActive.Visibility = Visibility.Hidden;

            // Text
            ImportConvertText.Foreground = UIBrushes.InactiveModeText;
            Step1Text.Foreground = UIBrushes.InactiveModeText;
            this.Step1Button.Background = UIBrushes.InactiveModeBrush;

            // Since we switched file contexts, unload the player.
            this.CloseImportPlayerFile();
        }

        /// <summary>
        /// Shows the edit room: it hides the other rooms, enables the export step and restores the
        /// edit layout and controls.
        /// </summary>
        private void EnableStep2UI()
        {
            DisableStep3UI();

            DisableStep1UI();

            EnableStep3Button();

            // UI Flow Adjustment - Decide width of right column and set width constraint
            this.RightGridSplitter.IsEnabled = true;
            // Restores the right column width saved by DisableStep2UI when the edit room was last
            // left; the cap here is 480.
            RightColumn.Width = new GridLength(this.editRightColumnWidth);
            RightColumn.MaxWidth = 480.0f;

            ResetPlayerUI();

            InitializeVariables();
            FindCFMetadataDBs();

            // Loaded edit clips take priority. handleEditBoxSelectionChange runs before the
            // selected clip is loaded. A non-empty playlist alone shows the player without loading
            // a file, and with neither the background shows.
            if (editList.Count > 0)
            { //if any clips are loaded...
                if (EditListBox.SelectedItem != null)
                {
                    this.handleEditBoxSelectionChange();
                    LoadFile((EditItem)EditListBox.SelectedItem);
                }

                mediaPlayerBorder.Visibility = Visibility.Visible;


            }
            else if (this.playList != null && !this.playList.IsEmpty())
            {
                this.mediaPlayerBorder.Visibility = Visibility.Visible;
            }
            else
            {
                VideoBackground.Visibility = Visibility.Visible;
            }

            // Menu
            CopyMenuItem.IsEnabled = true;
            PasteMenuItem.IsEnabled = true;
            SelectAllMenuItem.IsEnabled = true;
            ExportMenuItem.Visibility = Visibility.Visible;
            
            this.LaunchEditTutorialMenuItem.Visibility = Visibility.Visible;

            this.sourceTemporalControl.IsEnabled = true;
            this.sourceTemporalControl.Visibility = Visibility.Visible;
            this.PlaylistUIControlGrid.IsEnabled = true;
            this.PlaylistUIControlGrid.Visibility = Visibility.Visible;
            
            if (bIsEditingTemplate)
            {
                TemplateInfoStack.Visibility = Visibility.Visible;
            }
            else
            {
                TemplateInfoStack.Visibility = Visibility.Collapsed;
            }
            CustomPasteMenuItem.IsEnabled = true;

            Window.Title = "JalteTor Studio";

            PlayerGrid.Visibility = Visibility.Visible;
            EditGrid.Visibility = Visibility.Visible;

            MediaRewind.Visibility = MediaFastFwd.Visibility = Visibility.Visible;
            LoopToggleButton.Visibility = Visibility.Visible;

            InOutSplitStack.Visibility = Visibility.Visible;
            
            PlayerGrid.SetBinding(Grid.WidthProperty, PlayerGridWidthEdit);

            // Bottom margins follow the playlist grid and controls heights. For example, a
            // playlist height of 200 and a controls height of 60 give a player grid margin of 200
            // and a player border margin of 260.
            Thickness playerControlMargin = this.PlayerGrid.Margin;

            playerControlMargin.Bottom = this.PlaylistUIControlGrid.Height;

            this.PlayerGrid.Margin = playerControlMargin;

            Thickness playerMargin = this.mediaPlayerBorder.Margin;

            playerMargin.Bottom = this.PlaylistUIControlGrid.Height + this.ControlsCanvas.Height; // Reserve UI height for in/out times

            this.mediaPlayerBorder.Margin = playerMargin;



            // Buttons
            this.Step2Button.IsHitTestVisible = false;
            this.Step2ArrowActive.Visibility = Visibility.Visible;

            // Text
            Step2Text.Foreground = UIBrushes.ActiveModeText;
            Edit3DText.Foreground = UIBrushes.ActiveText;

            this.Step2Button.Background = UIBrushes.ActiveModeBrush;

            // The combo box index is cast straight to OpenGLPlayerTypes, so the item order in the
            // combo box must match the enum order.
            this.OpenGLFullScreenSecondary(true, (OpenGLPlayerTypes)this.SecondaryOpenGLComboBox.SelectedIndex);

            this.InOutSplitStack.Visibility = Visibility.Visible;
            this.EditSplitButton.Visibility = this.EditNextButton.Visibility = this.EditPrevButton.Visibility = Visibility.Visible;

            ClearPlaylistMenuItem.IsEnabled = true;

            // Playback, in/out and export controls are enabled only when an edit clip is selected
            // or a playlist asset is being edited. EditControlsStack is enabled in both branches.
            if (this.EditListBox.SelectedItem != null || this.playListAssetEditing != null)
            {
                this.MediaButtonsGrid.IsEnabled = true;
                this.MediaPlayPause.IsEnabled = true;
                this.InOutSplitStack.IsEnabled = true;
                this.EditControlsStack.IsEnabled = true;
                this.EditSplitButton.IsEnabled = true;
                this.ExportMenuItem.IsEnabled = true;
                this.UpdateInOut();
            }
            else
            {
                this.MediaButtonsGrid.IsEnabled = false;
                this.MediaPlayPause.IsEnabled = false;
                this.InOutSplitStack.IsEnabled = false;
                this.EditControlsStack.IsEnabled = true;
                this.ExportMenuItem.IsEnabled = false;
            }

            EditNextButton.ToolTip = "Seek to next edit point (Page Down)";
            EditPrevButton.ToolTip = "Seek to previous edit point (Page Up)";

            // Called last so the source properties are applied after all controls are visible and
            // enabled.
            this.SourceTemporalControlSourcePropertiesUpdatedHandler();
        }

        /// <summary>
        /// Leaves the edit room: it stops playback, stores the right column width, disables editing
        /// menus and controls and turns off the secondary full-screen view.
        /// </summary>
        private void DisableStep2UI()
        {

            if (this.Playing)
            {
                this.Playing = false;
                StopPlay();
                MediaPlayPause.Content = "Play";
                MediaPauseButton.Visibility = Visibility.Hidden;
                MediaPauseButton.IsEnabled = false;
                MediaPlayPause.Visibility = Visibility.Visible;
                MediaPlayPause.IsEnabled = true;
            }
            // The width is stored only when leaving the edit room itself, so a column width set by
            // another room is never saved as the edit width.
            if (this.currentState == WorkflowState.S_EDIT)
            {
                this.editRightColumnWidth = RightColumn.Width.Value;
            }
            // Menu
            CopyMenuItem.IsEnabled = false;

            PasteMenuItem.IsEnabled = false;
            SelectAllMenuItem.IsEnabled = false;
            ExportMenuItem.IsEnabled = false;
            
            this.LaunchEditTutorialMenuItem.Visibility = Visibility.Collapsed;
            
            this.sourceTemporalControl.IsEnabled = false;
            this.sourceTemporalControl.Visibility = Visibility.Hidden;
            this.PlaylistUIControlGrid.IsEnabled = false;
            this.PlaylistUIControlGrid.Visibility = Visibility.Hidden;
            CustomPasteMenuItem.IsEnabled = false;
            
            // Any white-balance picking in progress is cancelled and the cursor is reset, so the
            // mode does not carry over into another room.
            this.isPickingWB = false;
            this.VideoBackground.Cursor = Cursors.Arrow;
            this.VideoBackground.Visibility = Visibility.Visible;

            mediaPlayerBorder.Visibility = Visibility.Hidden;

            EditGrid.Visibility = Visibility.Hidden;

            // Buttons
            this.Step2Button.IsHitTestVisible = true;
            this.Step2ArrowActive.Visibility = Visibility.Hidden;

            // Text
            Step2Text.Foreground = UIBrushes.InactiveModeText;
            Edit3DText.Foreground = UIBrushes.InactiveModeText;

            this.Step2Button.Background = UIBrushes.InactiveModeBrush;

            this.OpenGLFullScreenSecondary(false, OpenGLPlayerTypes.None);
        }

        /// <summary>
        /// Shows the export room: the import and edit rooms are torn down, the player is collapsed
        /// and the export step is marked active.
        /// </summary>
        private void EnableStep3UI()
        {

            DisableStep1UI();

            DisableStep2UI();

            // Grids
            Window.Title = "JalteTor Studio";

            Step3Button.IsHitTestVisible = false;
            PlayerGrid.Visibility = Visibility.Collapsed;


            // Buttons
            this.Step3ArrowActive.Visibility = Visibility.Visible;

            // Text
            Step3Text.Foreground = UIBrushes.ActiveModeText;

            this.ExportText.Foreground = UIBrushes.ActiveText;

            this.Step3Button.Background = UIBrushes.ActiveModeBrush;
        }

        private void DisableStep3UI()
        {
            // Only acts while the state is S_EXPORT; in other rooms the export button is left as
            // the other methods set it.
            if (this.currentState != WorkflowState.S_EXPORT)
            {
                return;
            }

            // Restores clickability and inactive text colours but not the background brush, which
            // EnableStep3Button and DisableStep3Button set.
            this.Step3Button.IsHitTestVisible = true;
            this.Step3ArrowActive.Visibility = Visibility.Hidden;

            // Text
            Step3Text.Foreground = UIBrushes.InactiveModeText;
            this.ExportText.Foreground = UIBrushes.InactiveModeText;
        }

        /// <summary>
        /// Greys out the export step: it becomes non-clickable at 25% opacity with a tooltip saying
        /// why.
        /// </summary>
        private void DisableStep3Button()
        {
            this.Step3Button.IsHitTestVisible = false;

            Step3Text.Foreground = UIBrushes.InactiveModeText;
            this.ExportText.Foreground = UIBrushes.InactiveModeText;


            this.Step3Button.Background = UIBrushes.GreyHoverBrush;

            this.Step3Button.Opacity = 0.25;
            this.Step3Button.ToolTip = "Export is only available from the Edit Room";
        }

        /// <summary>
        /// Makes the export step clickable again at full opacity, in inactive colours, and clears
        /// the tooltip set by DisableStep3Button.
        /// </summary>
        private void EnableStep3Button()
        {
            //Enable Export button
            this.Step3Button.IsHitTestVisible = true;
            this.Step3ArrowActive.Visibility = Visibility.Hidden;

            // Text
            Step3Text.Foreground = UIBrushes.InactiveModeText;
            this.ExportText.Foreground = UIBrushes.InactiveModeText;
            this.Step3Button.Background = UIBrushes.InactiveModeBrush;
            this.Step3Button.Opacity = 1.0;
            this.Step3Button.ToolTip = null;
        }


        // Step 1 Button event handlers
        private void Step1Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A step button that is not hit-testable marks the current room and keeps active
            // colours; otherwise hovering turns its text black.
            if (!this.Step1Button.IsHitTestVisible)
            {
                Step1Text.Foreground = UIBrushes.ActiveModeText;

                ImportConvertText.Foreground = UIBrushes.ActiveText;
            }
            else
            {
                ImportConvertText.Foreground = UIBrushes.BlackText;
                Step1Text.Foreground = UIBrushes.BlackText;
            }
        }

        private void Step1Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // When the pointer leaves, the active room keeps its colours and any other room
            // returns to inactive text.
            if (!this.Step1Button.IsHitTestVisible)
            {
                Step1Text.Foreground = UIBrushes.ActiveModeText;

                ImportConvertText.Foreground = UIBrushes.ActiveText;
            }
            else
            {
                ImportConvertText.Foreground = UIBrushes.InactiveModeText;
                Step1Text.Foreground = UIBrushes.InactiveModeText;
            }
        }

        // Step 2 Button event handlers
        private void Step2Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Same hover rule as step 1: the active room keeps its colours and the others go black
            // on hover.
            if (!this.Step2Button.IsHitTestVisible)
            {
                Step2Text.Foreground = UIBrushes.ActiveModeText;

                Edit3DText.Foreground = UIBrushes.ActiveText;
            }
            else
            {
                Step2Text.Foreground = UIBrushes.BlackText;
                Edit3DText.Foreground = UIBrushes.BlackText;
            }
        }

        private void Step2Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Same leave rule as step 1: the active room keeps its colours and the others revert
            // to inactive text.
            if (!this.Step2Button.IsHitTestVisible)
            {
                Step2Text.Foreground = UIBrushes.ActiveModeText;

                Edit3DText.Foreground = UIBrushes.ActiveText;
            }

            else
            {
                Step2Text.Foreground = UIBrushes.InactiveModeText;
                Edit3DText.Foreground = UIBrushes.InactiveModeText;
            }
        }

        // Step 3 Button event handlers
        private void Step3Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Same hover rule as the other steps. DisableStep3Button also makes this button
            // non-hit-testable, so the disabled export step is handled by this same check.
            if (!this.Step3Button.IsHitTestVisible)
            {
                Step3Text.Foreground = UIBrushes.ActiveModeText;

                this.ExportText.Foreground = UIBrushes.ActiveText;
            }
            else
            {
                Step3Text.Foreground = UIBrushes.BlackText;
                this.ExportText.Foreground = UIBrushes.BlackText;
            }
        }
    }
}
