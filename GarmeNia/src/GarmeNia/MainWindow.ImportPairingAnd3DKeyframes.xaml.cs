/*
 * Turns pairs of separately recorded left-eye and right-eye files into stereo import items by
 * matching names in their folders, and handles the import, edit and conversion list buttons, the
 * adjustment sliders, 3D keyframe navigation, playback quality and slider keys. AutoMuxImport is
 * reached from ManualImport and MatchPair, and passes each matched pair to OpenFile. The 3D
 * keyframe methods share currentMetadata, channel and clipFrameIndex. They treat keyframes3D as
 * sorted by position: the add path inserts in order, and the previous and next searches depend on
 * that order. clipList, editList and conversionQueue hold the list contents that the buttons
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using Microsoft.Win32;
using System.Windows.Threading;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// The MainWindow layout is found in MainWindow.xaml.
    /// </summary>



    public partial class MainWindow : Window
    {

        // Automated mux import - pairs left and right files that were recorded as individual files.
        //
        // 1. .mxf  - files whose names differ only in the leading digit.
        // 2. .m2ts - names ending in L / R, or starting with L / R.
        // 3. .mts  - numbered sequences sharing a common prefix.
        // 4. Other - names ending in L / R, starting with L / R or 3D_L / 3D_R, or matched by FileMatcher.
        private void AutoMuxImport(string leftName, string rightName)
        {
            // The progress window is shown for the whole pairing pass and closed at the end, or
            // before an early return in the .mxf or .mts branches.
            LoadingProgressWindow loadingWindow = new LoadingProgressWindow();
            loadingWindow.Show();
            string leftDirectory = Path.GetDirectoryName(leftName);
            string rightDirectory = Path.GetDirectoryName(rightName);

            string leftFileNameShort = Path.GetFileNameWithoutExtension(leftName);
            string rightFileNameShort = Path.GetFileNameWithoutExtension(rightName);

            string leftExtension = Path.GetExtension(leftName);
            string rightExtension = Path.GetExtension(rightName);

            //
            // Case 1.
            //
            if (leftExtension.Equals(".mxf", StringComparison.OrdinalIgnoreCase))
            {
                // Only the first character of each base name is used here. For example, picking
                // "1A001.mxf" and "2A001.mxf" makes every "1*.mxf" in the left folder a candidate,
                // with 2 as the right-hand digit.
                int rightIndexStart = 3;
                char leftLastPartChar = leftFileNameShort.ToCharArray()[0];
                char rightLastPartChar = rightFileNameShort.ToCharArray()[0];

                // Both names must start with a digit. Otherwise nothing is paired, and the
                // progress window is closed before returning.
                if (!Char.IsDigit(leftLastPartChar) || !Char.IsDigit(rightLastPartChar))
                {
                    loadingWindow.Close();
                    return;
                }

                double leftIndex = Char.GetNumericValue(leftLastPartChar);
                rightIndexStart = (int)Char.GetNumericValue(rightLastPartChar);

                // The search pattern keeps the leading digit, so only files that share the picked
                // left file's first digit are tried.
                string[] leftFiles = Directory.GetFiles(leftDirectory, leftLastPartChar + "*" + leftExtension);

                foreach (string lfile in leftFiles)
                {
                    //
                    // Find matching file.
                    string matchingFile = Path.GetFileNameWithoutExtension(lfile).Remove(0, 1);
                    // The candidate's leading digit is swapped for the right file's digit, and the
                    // result is looked up in the right folder with the right extension. For
                    // example, "1A017" becomes "A017" and then "2A017.mxf".
                    matchingFile = matchingFile.Insert(0, rightIndexStart.ToString());
                    matchingFile = Path.Combine(rightDirectory, matchingFile + rightExtension);

                    if (File.Exists(matchingFile))
                    {
                        // A match! Open.
                        OpenFile(lfile, matchingFile);
                    }
                }
            }

            ////
            //// Case 2.
            ////
            else if (leftExtension.Equals(".m2ts", StringComparison.OrdinalIgnoreCase))
            {
                // The suffix rule is tested before the prefix rule. A pair that both starts with
                // L/R and ends with L/R is therefore matched by suffix.
                if (leftFileNameShort.EndsWith("L", StringComparison.OrdinalIgnoreCase) && rightFileNameShort.EndsWith("R", StringComparison.OrdinalIgnoreCase))
                {
                    string[] leftFiles = Directory.GetFiles(leftDirectory, "*L.m2ts");
                    string[] rightFiles = Directory.GetFiles(rightDirectory, "*R.m2ts");

                    foreach (string lfile in leftFiles)
                    {
                        //
                        // Find a matching file.
                        //
                        string lFileShort = Path.GetFileNameWithoutExtension(lfile);
                        // The last character is dropped, and the right file's own last character
                        // is appended as it was typed. For example, left "clip07L" with right
                        // "clip01R" gives "clip07R.m2ts".
                        string sharedPart = lFileShort.Substring(0, lFileShort.Length - 1);
                        string matchingFileShort = sharedPart + rightFileNameShort.ToCharArray()[rightFileNameShort.Length - 1];

                        string matchingFile = Path.Combine(rightDirectory, matchingFileShort + ".m2ts");

                        if (File.Exists(matchingFile))
                        {
                            // A match! Open.
                            OpenFile(lfile, matchingFile);
                        }
                    }
                }

                else if (leftFileNameShort.StartsWith("L", StringComparison.OrdinalIgnoreCase) && rightFileNameShort.StartsWith("R", StringComparison.OrdinalIgnoreCase))
                {
                    string[] leftFiles = Directory.GetFiles(leftDirectory, "L*.m2ts");
                    string[] rightFiles = Directory.GetFiles(rightDirectory, "R*.m2ts");
                    foreach (string lFile in leftFiles)
                    {
                        string shortFileName = Path.GetFileNameWithoutExtension(lFile);
                        // The leading character is replaced with "R". For example, "L0005" becomes
                        // "R0005.m2ts" in the right folder.
                        string matchingshortFileName = shortFileName.Substring(1);
                        matchingshortFileName = "R" + matchingshortFileName;

                        string matchingFileFull = Path.Combine(rightDirectory, matchingshortFileName + ".m2ts");
                        if (File.Exists(matchingFileFull))
                        {
                            OpenFile(lFile, matchingFileFull);
                        }

                    }
                }

            }

            ////
            //// Case 3
            ////
            else if (leftExtension.Equals(".mts", StringComparison.OrdinalIgnoreCase))
            {
                // Each name is split into a non-digit prefix and a numeric part. Both numbers are
                // then stepped together, and the file names are rebuilt at the original digit
                // width.
                int leftFrameNumber = 0;
                int rightFrameNumber = 0;
                int maxFiles = 0;
                bool findmore = false;

                string leftCHAR = "";
                string rightCHAR = "";
                string tmpLeftNumberStr = "";
                string tmpRightNumberStr = "";

                int leftLength = 0;
                int rightLength = 0;
                int i;

                // Read the name prefix before the number
                char[] leftFileCharArray = leftFileNameShort.ToCharArray();
                // The prefix is every character before the first digit. For "CAM0012" that is
                // "CAM", which leaves "0012" with width 4.
                for (i = 0; i < leftFileNameShort.Length; i++)
                {
                    if (Char.IsDigit(leftFileCharArray[i]))
                        break;
                    else
                        leftCHAR += leftFileCharArray[i];
                }


                // The number string is everything after the prefix, not just the leading digits. A
                // name like "A12B" leaves "12B", which fails to parse, so the method returns
                // early.
                tmpLeftNumberStr = leftFileNameShort.Substring(leftCHAR.Length);
                leftLength = tmpLeftNumberStr.Length;

                // Read the name prefix before the number
                char[] rightFileCharArray = rightFileNameShort.ToCharArray();
                for (i = 0; i < rightFileNameShort.Length; i++)
                {
                    if (Char.IsDigit(rightFileCharArray[i]))
                        break;
                    else
                        rightCHAR += rightFileCharArray[i];
                }

                tmpRightNumberStr = rightFileNameShort.Substring(rightCHAR.Length);
                rightLength = tmpRightNumberStr.Length;

                // Both numeric parts must parse as Int32. Otherwise the window is closed and
                // nothing is opened.
                bool success = Int32.TryParse(tmpLeftNumberStr, out leftFrameNumber) && Int32.TryParse(tmpRightNumberStr, out rightFrameNumber);
                if (!success)
                {
                    loadingWindow.Close();
                    return;
                }

                // These listings are only used for their lengths, which bound how far the search
                // below keeps going.
                string[] leftFiles = Directory.GetFiles(leftDirectory, leftCHAR + "*" + leftExtension);
                string[] rightFiles = Directory.GetFiles(rightDirectory, rightCHAR + "*" + rightExtension);


                int order = 0;
                int next = 0;
                // The first pass tests the two names that were passed in, because leftName and
                // rightName are reassigned only after that test. order counts opened pairs, and
                // next counts consecutive numbers where at least one of the two files was missing.
                do
                {
                    if (File.Exists(leftName) && File.Exists(rightName))
                    {
                        // A match! Open.
                        OpenFile(leftName, rightName);
                        order++;
                        next = 0;
                    }
                    else
                    {
                        next++;
                    }
                    leftFrameNumber += 1;
                    rightFrameNumber += 1;
                    maxFiles += 1;


                    tmpLeftNumberStr = "";
                    tmpRightNumberStr = "";
                    // Zeros are added in front to reach the original width. With width 4, frame 13
                    // gives "0013". Once the number has more digits than the width, no padding is
                    // added.
                    for (i = 0; i < leftLength - leftFrameNumber.ToString().Length; i++)
                        tmpLeftNumberStr += '0';
                    tmpLeftNumberStr += leftFrameNumber.ToString();
                    for (i = 0; i < rightLength - rightFrameNumber.ToString().Length; i++)
                        tmpRightNumberStr += '0';
                    tmpRightNumberStr += rightFrameNumber.ToString();
                    leftName = Path.Combine(leftDirectory, leftCHAR + tmpLeftNumberStr + leftExtension);
                    rightName = Path.Combine(rightDirectory, rightCHAR + tmpRightNumberStr + rightExtension);

                    // The search continues while the next pair exists on disk. It also continues
                    // across gaps while both listings hold at least order files and fewer than 100
                    // consecutive numbers have been missed.
                    findmore = (File.Exists(leftName) && File.Exists(rightName))
                        || (leftFiles.Length >= order && rightFiles.Length >= order && next < 100);


                } while (findmore);
            }

            ////
            //// Case 4.
            ////
            else
            {
                // StoredFiles records every path already opened, so the same file is not put into
                // a second pair.
                List<string> StoredFiles = new List<string>();

                // The trailing 'L' is trimmed and 'R' plus the left extension is appended. For
                // example, "takeL" becomes "takeR". The candidate must appear in the right
                // folder's listing, which is built with the same rightDirectory string as the
                // Path.Combine result.
                if (leftFileNameShort.EndsWith("L", StringComparison.OrdinalIgnoreCase) && rightFileNameShort.EndsWith("R"))
                {
                    string[] leftFiles = Directory.GetFiles(leftDirectory, "*L" + leftExtension);
                    string[] rightFiles = Directory.GetFiles(rightDirectory, "*R" + rightExtension);

                    foreach (string lFile in leftFiles)
                    {
                        //
                        // Find a matching file.
                        //

                        string matchingFileStr = Path.Combine(rightDirectory, Path.GetFileNameWithoutExtension(lFile).TrimEnd("L".ToCharArray()) + "R" + leftExtension);

                        if (rightFiles.Contains(matchingFileStr) && !StoredFiles.Contains(matchingFileStr))
                        {
                            OpenFile(lFile, matchingFileStr);
                            StoredFiles.Add(lFile);
                            StoredFiles.Add(matchingFileStr);
                        }
                    }
                }

                else if (leftFileNameShort.StartsWith("L", StringComparison.OrdinalIgnoreCase) && rightFileNameShort.StartsWith("R"))
                {
                    string[] leftFiles = Directory.GetFiles(leftDirectory, "L*" + leftExtension);
                    string[] rightFiles = Directory.GetFiles(rightDirectory, "R*" + rightExtension);
                    foreach (string lFile in leftFiles)
                    {
                        // The leading 'L' is trimmed and "R" is put in its place. For example,
                        // "L0001" becomes "R0001", keeping the left file's extension.
                        string matchingFile = Path.Combine(rightDirectory, Path.GetFileNameWithoutExtension(lFile).TrimStart("L".ToCharArray()).Insert(0, "R") + leftExtension);
                        if (File.Exists(matchingFile) && !StoredFiles.Contains(matchingFile))
                        {
                            OpenFile(lFile, matchingFile);
                            StoredFiles.Add(lFile);
                            StoredFiles.Add(matchingFile);
                        }
                    }
                }


            //3D_L-- 3D_R--
                else if (leftFileNameShort.StartsWith("3D_L", StringComparison.OrdinalIgnoreCase) && rightFileNameShort.StartsWith("3D_R"))
                {
                    string[] leftFiles = Directory.GetFiles(leftDirectory, "3D_L*" + leftExtension);
                    string[] rightFiles = Directory.GetFiles(rightDirectory, "3D_R*" + rightExtension);
                    foreach (string lFile in leftFiles)
                    {
                        // The leading characters are trimmed and the prefix "3D_R" is inserted.
                        // For example, "3D_Lshot" becomes "3D_Rshot" in the right folder.
                        string matchingFile = Path.Combine(rightDirectory, Path.GetFileNameWithoutExtension(lFile).TrimStart("3D_L".ToCharArray()).Insert(0, "3D_R") + leftExtension);
                        if (File.Exists(matchingFile) && !StoredFiles.Contains(matchingFile))
                        {
                            OpenFile(lFile, matchingFile);
                            StoredFiles.Add(lFile);
                            StoredFiles.Add(matchingFile);
                        }
                    }
                }
                else
                {
                    // When no naming rule fits, each file in the left folder is given to
                    // FileMatcher. A pair is opened only when PatternMatch returns true and
                    // neither the file nor the RightFile it reports has been used already.
                    string[] leftFiles = Directory.GetFiles(leftDirectory, "*" + leftExtension);
                    string[] rightFiles = Directory.GetFiles(rightDirectory, "*" + rightExtension);

                    foreach (string lFile in leftFiles)
                    {
                        FileMatcher m = new FileMatcher(lFile);
                        if (m.PatternMatch() && !StoredFiles.Contains(lFile) && !StoredFiles.Contains(m.RightFile))
                        {
                            OpenFile(lFile, m.RightFile);
                            StoredFiles.Add(lFile);
                            StoredFiles.Add(m.RightFile);
                        }
                    }
                }
            }
            // This is reached after any of the four cases that did not return early, so the
            // progress window closes once the pairing pass ends.
            loadingWindow.Close();
        }

        private void Split3DPair_Click(object sender, RoutedEventArgs e)
        {
            // This compares the exact runtime type, so the context menu's item is split only when
            // its DataContext is an ImportItem itself. Each half keeps the pair's in point, out
            // point and flip setting.
            if (((System.Windows.Controls.MenuItem)(e.Source)).DataContext.GetType() == typeof(ImportItem))
            {
                ImportItem selecteditem = ((System.Windows.Controls.MenuItem)(e.Source)).DataContext as ImportItem;
                ImportItem left = new ImportItem(selecteditem.fileNameL);
                ImportItem right = new ImportItem(selecteditem.fileNameR);
                left.inPoint = right.inPoint = selecteditem.inPoint;
                left.outPoint = right.outPoint = selecteditem.outPoint;
                left.bFlip = right.bFlip = selecteditem.bFlip;
                clipList.Add(left);
                clipList.Add(right);
                clipList.Remove(selecteditem);
            }

            // The 3D items among the selection are copied into a separate list first. This way
            // clipList is not changed while SelectedItems is still being enumerated.
            List<ImportItem> items = new List<ImportItem>();
            foreach (ImportItem item in ImportListBox.SelectedItems)
            {
                if (item.is3D)
                    items.Add(item);
            }

            foreach (ImportItem item in items)
            {
                ImportItem left = new ImportItem(item.fileNameL);
                ImportItem right = new ImportItem(item.fileNameR);
                left.inPoint = right.inPoint = item.inPoint;
                left.outPoint = right.outPoint = item.outPoint;
                left.bFlip = right.bFlip = item.bFlip;
                clipList.Add(left);
                clipList.Add(right);
                clipList.Remove(item);
            }
        }

        #region Import_Handling

        //*
        // AutoImport()
        //*
        private void AutoImport()
        {			
            // The dialog has three fixed filters, then a .mov filter, then, when
            // SupportedExtensions is not empty, an "All Supported Sources" filter.
            System.Windows.Forms.OpenFileDialog openDialog = new System.Windows.Forms.OpenFileDialog();
            openDialog.Title = "Open File";
            openDialog.Multiselect = true;
            // FilterIndex is 1-based. It starts at the three fixed entries and is raised once for
            // each appended filter, so the dialog opens on the last filter that was added.
            int filterIndex = 3;


            openDialog.Filter = "All JalteTor Files (*.mp4, *.jpg)|*.mp4;*.jpg|JalteTor Video Files (*.mp4)|*.mp4|JalteTor Image Files (*.JPG)|*.JPG";
            /////////////////////////////////////////////////////////////
            // Support other QuickTime source files
            openDialog.Filter = openDialog.Filter + "|Other QuickTime Sources (*.mov)|*.mov";

            filterIndex++;
            /////////////////////////////////////////////////////////////

            string filter = "|All Supported Sources (";
            string left = "";
            string right = "";
            // Two lists are built from the same extensions, one for display and one for the
            // pattern. With ".mxf" and ".mts", the display text is "*.mxf, *.mts" once the
            // trailing separator is removed.
            foreach (string ext in SupportedExtensions)
            {
                left = left + "*" + ext + ", ";
                right = right + "*" + ext + ";";
            }

            if (left.Length > 2)
                left = left.Substring(0, left.Length - 2);
            if (right.Length > 1)
                right.TrimEnd(';');

            if (left.Length > 0 && right.Length > 0)
            {
                filter = filter + left + ")|" + right;
                openDialog.Filter = openDialog.Filter + filter;
                filterIndex++;
            }
            openDialog.InitialDirectory = importInputDirectory;
            openDialog.FilterIndex = filterIndex;
            if (openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {				
				// The parent folder of the first chosen file becomes the starting folder next
				// time.
				importInputDirectory = System.IO.Directory.GetParent(openDialog.FileName).FullName;
                AddFiles(openDialog.FileNames);
            }
            // The last list entry is selected whether or not the dialog was confirmed. On an empty
            // list this gives -1.
            ImportListBox.SelectedIndex = ImportListBox.Items.Count - 1;
        }

        //*
        // ManualImport()
        //*
        private void ManualImport()
        {
            // The pair dialog opens without a preset file. While it is shown, modalWindow refers
            // to it and is set back to null afterwards.
            Match3DWindow m3DWindow = new Match3DWindow("");
            modalWindow = m3DWindow;
            
            if (m3DWindow.ShowDialog() == true)
            {
                
                // The given left and right get taken out of the clip list, regardless of if they were already in.
                List<ImportItem> items = new List<ImportItem>();
                // Any clip whose left path matches the chosen left file, or whose right path
                // matches the chosen right file, is removed. The comparison ignores case. Clips
                // with a null side are skipped for that side.
                foreach (ImportItem item in clipList)
                {
                    if ((item.fileNameL != null && item.fileNameL.Equals(m3DWindow.leftItem.fileNameL, StringComparison.OrdinalIgnoreCase)) ||
                        (item.fileNameR != null && item.fileNameR.Equals(m3DWindow.rightItem.fileNameR, StringComparison.OrdinalIgnoreCase)))
                        items.Add(item);
                }
                foreach (ImportItem item in items)
                    clipList.Remove(item);
                

                // With auto-pairing, the chosen files only act as a sample for AutoMuxImport,
                // which opens every pair it can find. Without it, only this one stereo item is
                // added and selected.
                if (m3DWindow.bAutoPair)
                {
                    AutoMuxImport(m3DWindow.leftItem.fileNameL, m3DWindow.rightItem.fileNameR);
                }
                else
                {
                    ImportItem newItem = new ImportItem(m3DWindow.leftItem.fileNameL, m3DWindow.rightItem.fileNameR);
                    clipList.Add(newItem);
                    ImportListBox.SelectedItem = newItem;
                }
                // The next manual import starts in the right file's folder.
                importInputDirectory = System.IO.Directory.GetParent(m3DWindow.rightItem.fileNameR).FullName;
            }
            modalWindow = null;
        }

        //*
        // MatchPair()
        //*
        private void MatchPair()
        {
            // Exactly two items must be selected, neither may already be 3D, and both must pass
            // IsJalteTorSource. Any other selection returns silently.
            if (ImportListBox.SelectedItems.Count != 2)
                return;

            // The first selected item is treated as left and the second as right. Both are passed
            // to the dialog in that order.
            ImportItem left = (ImportItem)ImportListBox.SelectedItems[0], right = (ImportItem)ImportListBox.SelectedItems[1];
            if (left.is3D || right.is3D || !left.IsJalteTorSource() || !right.IsJalteTorSource())
                return;

            Match3DWindow m3DWindow = new Match3DWindow(left, right);
            modalWindow = m3DWindow;

            if (m3DWindow.ShowDialog() == true)
            {
                // The two single items are removed only after the dialog is confirmed. Cancelling
                // leaves the list unchanged.
                clipList.Remove(left);
                clipList.Remove(right);

                if (m3DWindow.bAutoPair)
                {
                    AutoMuxImport(m3DWindow.leftItem.fileNameL, m3DWindow.rightItem.fileNameR);
                }
                else
                {
                    ImportItem newItem = new ImportItem(m3DWindow.leftItem.fileNameL, m3DWindow.rightItem.fileNameR);
                    clipList.Add(newItem);
                    ImportListBox.SelectedItem = newItem;
                }
            }
            modalWindow = null;
        }
        #endregion

        #region EditRoom_Handling

        private void RemoveEditItem(EditItem item)
        {
            RemoveEditItem(item, true);
        }
        /// <summary>
        /// After removal, the selection moves to the same index, clamped to the new last item. For
        /// example, removing index 2 of three items selects index 1, and removing index 0 selects
        /// the old second item. An empty list resets the player UI unless resetUI is false, in
        /// which case the index becomes -1.
        /// </summary>
        private void RemoveEditItem(EditItem item, bool resetUI)
        {
            if (item == null) return;
            int selIndex = editList.IndexOf(item);
            RemoveEditClipFromPlaylist(item);
            editList.Remove(item);
            if (editList.Count == 0 && resetUI != false)
            {
                ResetPlayerUI();
            }
            else if (selIndex >= editList.Count)
            {
                EditListBox.SelectedIndex = editList.Count - 1;
            }
            else
            {
                EditListBox.SelectedIndex = selIndex;
            }

            // When selectionChanged is set, the edit box selection handler is called directly
            // after the index has been adjusted.
            if (selectionChanged)
            {
                handleEditBoxSelectionChange();
            }
        }
        private void RemoveEditItem_Click(object sender, RoutedEventArgs e)
        {   
            // The item comes from the DataContext of the menu item that raised the click.
            EditItem hold = (EditItem)((System.Windows.Controls.MenuItem)(e.Source)).DataContext;
            RemoveEditItem(hold);
        }
        private void RemoveEditClipFromPlaylist(EditItem item)
        {
            if (mediaPlayer == null || playList == null || item == null) return;
            try
            {
                uint itemCount = 0, i = 0;
                for (; i < itemCount; i++)
                {
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Import_UserInterface

        private void DeleteImportClipButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedImportClips();
        }
        private void RemoveSelectedImportClips()
        {
            // The selected items are copied before any removal, and the selection is cleared
            // before clipList changes.
            int selIndex = ImportListBox.SelectedIndex;
            List<ImportItem> removeItems = new List<ImportItem>();
            foreach (ImportItem item in ImportListBox.SelectedItems)
            {
                removeItems.Add(item);
            }
            ImportListBox.SelectedItem = null;
            foreach (ImportItem item in removeItems)
            {
                 clipList.Remove(item);
            }
            // The import player's file is closed before the selection is restored. Restoring the
            // selection may load another clip.
            CloseImportPlayerFile();

            // The old first selected index is kept if it is still valid. Otherwise the selection
            // falls back to the last item. For example, removing index 4 of five clips selects
            // index 3. An empty list gives -1.
            if (selIndex <= clipList.Count - 1)
                ImportListBox.SelectedIndex = selIndex;
            else
                ImportListBox.SelectedIndex = clipList.Count - 1;

            if (clipList.Count == 0)
            {
                // Set the default player view
                importMediaPlayerBorder.Visibility = Visibility.Hidden;
            }
        }

        private void DeleteImportClipButton_MouseEnter(object sender, MouseEventArgs e)
        {
            
        }

        private void DeleteImportClipButton_MouseLeave(object sender, MouseEventArgs e)
        {
            
        }

        private void ImportClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Playback is stopped and the player file is closed before the clip list is emptied.
            StopPlay();
            CloseImportPlayerFile();
            clipList.Clear();
            ImportListBox.SelectedIndex = -1;

            // Set the default player view
            importMediaPlayerBorder.Visibility = Visibility.Hidden;

            ResetPlayerUI();
        }

        private void ImportClearAllButton_MouseEnter(object sender, MouseEventArgs e)
        {
            
        }

        private void ImportClearAllButton_MouseLeave(object sender, MouseEventArgs e)
        {
            
        }

        private void OutputDirectoryBrowseButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // The button text turns black while hovered. On leave it returns to the inactive
            // brush.
            OutputDirectoryBrowseButton.Foreground = UIBrushes.BlackText;
        }

        private void OutputDirectoryBrowseButton_MouseLeave(object sender, MouseEventArgs e)
        {
            OutputDirectoryBrowseButton.Foreground = UIBrushes.InactiveText;
        }
        #endregion

        #region Edit_UserInterface
        private void EditClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            // The loop only detaches the player. editList is cleared once, after every item has
            // been checked.
            StopPlay();
            // If any clip is the playlist being edited, the player detaches and goes back to the
            // source bin before the list is cleared.
            foreach (EditItem selItem in editList)
            {
                // An item counts as being edited when the source temporal control reports that its
                // playlist is the one under edit. The player is then returned to the source bin
                // and its video is cleared.
                if (sourceTemporalControl.IsEditingPlayList(selItem.assetEditingPlaylist))
                {
                    sourceTemporalControl.PlayListAssetEditing = null;
                    sourceTemporalControl.VisualizeCurrentState();
                    playListAssetEditing = null;
                    monitorState = VelsaDex.MonitorState.SourceBin;
                    mediaPlayer.SetPlayList(null);
                    mediaPlayer.ClearVideo();
                }
            }
            editList.Clear();
            // The presets view is turned off once the edit list is empty.
            EnablePresetsView = false;
        }

        private void EditClearAllButton_MouseEnter(object sender, MouseEventArgs e)
        {
            
        }

        private void EditClearAllButton_MouseLeave(object sender, MouseEventArgs e)
        {
            
        }

        private void DeleteEditClipButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedEditClip();
        }

        private void DeleteEditClipButton_MouseEnter(object sender, MouseEventArgs e)
        {
            
        }

        private void DeleteEditClipButton_MouseLeave(object sender, MouseEventArgs e)
        {
            
        }

        #endregion

        #region Conversion_UserInterface

        private void ConversionClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            // After the queue is cleared, the selected import clip is loaded again. If clips exist
            // but none is selected, the first one is selected. If there are no clips, the player
            // border is hidden.
            conversionQueue.Clear();
            // Set the default player view
            if (clipList.Count > 0)
            {
                if (ImportListBox.SelectedItem == null)
                    ImportListBox.SelectedIndex = 0;
                LoadFile((ImportItem)ImportListBox.SelectedItem);
            }
            else
            {
                importMediaPlayerBorder.Visibility = Visibility.Hidden;
            }
        }

        private void DeleteConversionClipButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the queue is empty or no entry is selected.
            if (conversionQueue.Count == 0 || ConversionListBox.SelectedItem == null)
                return;

            RemoveSelectedFromConversionQueue();
        }

        #endregion

        #region Workflow_Buttons

        private void ImportOpenFileButton_MouseEnter(object sender, MouseEventArgs e)
        {
            ImportOpenFileButton.Foreground = UIBrushes.BlackText;
        }

        private void ImportOpenFileButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // On leave this button returns to the active brush, while the output browse button
            // returns to the inactive one.
            ImportOpenFileButton.Foreground = UIBrushes.ActiveText;

        }

        // Button Handler for Pause/Play
        private void MediaPauseButton_Click(object sender, RoutedEventArgs e)
        {
            StopPlay();
        }

        private void ProceedToStep2Button_Click(object sender, RoutedEventArgs e)
        {
            // The edit room is loaded before its UI is updated.
            LoadEditRoom();

            UpdateEditUI(true);
        }
        #endregion

        #region Adjustment_Handling
        private void HorizontalConvergenceSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Each slider writes the metadata first and then refreshes the video. The same pair of
            // calls runs again on mouse-up, so the value at release is applied once more.
            UpdateMetadata();
            RefreshVideo();
        }

        private void VerticalConvergenceSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void ExposureSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void ContrastSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }
        private void SaturationSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void VerticalConvergenceSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void HorizontalConvergenceSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }


        private void ExposureSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void ContrastSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }

        private void SaturationSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateMetadata();
            RefreshVideo();
        }


        // Button Handler for 3D Keyframe manipulation
        //  Decrement - Moves to last 3D keyframe
        //  Keyframed - Toggles the add/remove of the current slider values as a keyframe
        //  Increment - Moves to next 3D keyframe
        private void Previous3DKeyframe_Click(object sender, RoutedEventArgs e)
        {
            // Jumping to a keyframe needs the edit state, a player, loaded metadata and stopped
            // playback (speed 0). In any other case the button does nothing.
            if (currentState == WorkflowState.S_EDIT)
            {
                if (mediaPlayer == null)
                    return;
                if (currentMetadata == null)
                    return;
                if (GetCFMediaPlayerSpeed() == 0)
                {
                    long curFrame = clipFrameIndex;
                    long status = -1;
                    double[] paramStorage = new double[(long)KeyFrame.MAX_KEYFRAMED_PARAMS];

                    if (currentMetadata.keyframes3D.Count > 0)
                    {
                        // Every keyframe is scanned and the last one before the current frame is
                        // kept. Because the list is sorted by position, that is the nearest
                        // earlier key. For example, keys at 10, 40 and 90 with the playhead at 60
                        // give 40. If there is no earlier key, status stays -1.
                        foreach (KeyFrame checkKey in currentMetadata.keyframes3D)
                        {
                            if (checkKey.position < curFrame)
                            {
                                status = checkKey.position;
                                for (int j = 0; j < (long)KeyFrame.MAX_KEYFRAMED_PARAMS; j++)
                                {
                                    paramStorage[j] = checkKey.parameters[j];
                                }
                            }
                        }
                       
                        if (status >= 0)
                        {
                            // Parameter slots 0 to 5 go to the current channel's vertical,
                            // horizontal, skew, dzoom, keystone and depth tilt values. Slots 6 and
                            // 7 are the left and right masks, which are shared by both channels.
                            currentMetadata.vertical[channel] = paramStorage[0];
                            currentMetadata.horizontal[channel] = paramStorage[1];
                            currentMetadata.skew[channel] = paramStorage[2];
                            currentMetadata.dzoom[channel] = paramStorage[3];
                            currentMetadata.keystone[channel] = paramStorage[4];
                            currentMetadata.depthtilt[channel] = paramStorage[5];
                            currentMetadata.maskl = paramStorage[6];
                            currentMetadata.maskr = paramStorage[7];

                            // The sliders are set and the playhead is moved while updateInhibit is
                            // raised. Code that checks the counter sees it as non-zero during
                            // these writes.
                            updateInhibit++;
                            VerticalConvergenceSlider.Value = paramStorage[0];
                            HorizontalConvergenceSlider.Value = paramStorage[1];
                            SkewSlider.Value = paramStorage[2];
                            DZoomSlider.Value = paramStorage[3];
                            KeystoneSlider.Value = paramStorage[4];
                            DepthTiltSlider.Value = paramStorage[5];
                            MaskLSlider.Value = paramStorage[6];
                            MaskRSlider.Value = paramStorage[7];
                            clipFrameIndex = (uint)status;
                            UpdatePlayHeadPosition();
                            updateInhibit--;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// With removeIfPresent, a key at the current frame is deleted. Otherwise the current
        /// values are stored as a key, either overwriting one at this frame or inserted in position
        /// order.
        /// </summary>
        private void AddRemove3DKeyFrame(bool removeIfPresent)
        {
            if (currentState == WorkflowState.S_EDIT)
            {
                if (currentMetadata == null)
                    return;
                if (mediaPlayer == null)
                    return;
                long curFrame = clipFrameIndex;


                // Iterate through any key frames we may have
                if (currentMetadata.keyframes3D.Count > 0)
                {
                    foreach (KeyFrame checkKey in currentMetadata.keyframes3D)
                    {
                        // Check to see if this key frame is at the current frame
                        if (checkKey.position == curFrame)
                        {
                            // The method returns right after Remove, so the foreach never
                            // continues over the changed list. inhibitAddingKeyframes is raised
                            // while the UI and metadata are refreshed.
                            if (removeIfPresent)
                            {
                                // If found, remove it
                                currentMetadata.keyframes3D.Remove(checkKey);
                                inhibitAddingKeyframes++;
                                UpdateEditUI(true);
                                UpdateMetadata();
                                RefreshVideo();
                                inhibitAddingKeyframes--;
                                return;
                            }
                        }
                    }
                }

                // Make a new key frame if we are not updating and we are not full. Also add it in the right spot.
                if (currentMetadata.keyframes3D.Count < currentMetadata.KF_LIMIT)
                {
                    // Nothing is added once the list holds KF_LIMIT keys. The UI and metadata are
                    // still updated at the end.
                    KeyFrame newKeyFrame = new KeyFrame();
                    newKeyFrame.position = curFrame;
                    newKeyFrame.parameters[0] = currentMetadata.vertical[channel];
                    newKeyFrame.parameters[1] = currentMetadata.horizontal[channel];
                    newKeyFrame.parameters[2] = currentMetadata.skew[channel];
                    newKeyFrame.parameters[3] = currentMetadata.dzoom[channel];
                    newKeyFrame.parameters[4] = currentMetadata.keystone[channel];
                    newKeyFrame.parameters[5] = currentMetadata.depthtilt[channel];
                    newKeyFrame.parameters[6] = currentMetadata.maskl;
                    newKeyFrame.parameters[7] = currentMetadata.maskr;
                    // index counts the keys before the current frame, so the new key goes in
                    // before the first later key. For example, keys at 10 and 40 with the frame at
                    // 25 give an insert at 1. At frame 50 the loop ends with index 2, and the key
                    // is appended.
                    int index = 0;
                    foreach (KeyFrame checkKey in currentMetadata.keyframes3D)
                    {
                        // This branch only runs without removeIfPresent. An existing key at this
                        // frame is overwritten in place and the method returns without refreshing
                        // the UI.
                        if (checkKey.position == curFrame && !removeIfPresent)
                        {
                            checkKey.parameters[0] = currentMetadata.vertical[channel];
                            checkKey.parameters[1] = currentMetadata.horizontal[channel];
                            checkKey.parameters[2] = currentMetadata.skew[channel];
                            checkKey.parameters[3] = currentMetadata.dzoom[channel];
                            checkKey.parameters[4] = currentMetadata.keystone[channel];
                            checkKey.parameters[5] = currentMetadata.depthtilt[channel];
                            checkKey.parameters[6] = currentMetadata.maskl;
                            checkKey.parameters[7] = currentMetadata.maskr;
                            return;
                        }
                        else if (checkKey.position > curFrame)
                        {
                            // The method returns straight after Insert, so the enumeration does
                            // not continue over the changed list.
                            currentMetadata.keyframes3D.Insert(index, newKeyFrame);
                            UpdateEditUI(true);
                            UpdateMetadata();
                            return;
                        }
                        else
                        {
                            index++;
                        }
                    }
                    currentMetadata.keyframes3D.Insert(index, newKeyFrame);
                }
                UpdateEditUI(true);
                UpdateMetadata();
            }
        }

        private void AddRemove3DKeyFrame_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles: it removes a key at the playhead, or adds one there.
            AddRemove3DKeyFrame(true);
        }
        
        private void Next3DKeyframe_Click(object sender, RoutedEventArgs e)
        {
            if (currentState == WorkflowState.S_EDIT)
            {
                if (mediaPlayer == null)
                    return;
                if (currentMetadata == null)
                    return;
                // Like the previous-key button, this works only in the edit state while playback
                // is stopped.
                if (GetCFMediaPlayerSpeed() == 0)
                {
                    long curFrame = clipFrameIndex;
                    if (currentMetadata.keyframes3D.Count > 0)
                    {
                        // The first key after the current frame is taken. With the list sorted,
                        // that is the nearest later key. For example, keys at 10, 40 and 90 with
                        // the playhead at 60 give 90.
                        foreach (KeyFrame checkKey in currentMetadata.keyframes3D)
                        {
                            if (checkKey.position > curFrame)
                            {
                                currentMetadata.vertical[channel] = checkKey.parameters[0];
                                currentMetadata.horizontal[channel] = checkKey.parameters[1];
                                currentMetadata.skew[channel] = checkKey.parameters[2];
                                currentMetadata.dzoom[channel] = checkKey.parameters[3];
                                currentMetadata.keystone[channel] = checkKey.parameters[4];
                                currentMetadata.depthtilt[channel] = checkKey.parameters[5];
                                currentMetadata.maskl = checkKey.parameters[6];
                                currentMetadata.maskr = checkKey.parameters[7];
                                updateInhibit++;
                                VerticalConvergenceSlider.Value = checkKey.parameters[0];
                                HorizontalConvergenceSlider.Value = checkKey.parameters[1];
                                SkewSlider.Value = checkKey.parameters[2];
                                DZoomSlider.Value = checkKey.parameters[3];
                                KeystoneSlider.Value = checkKey.parameters[4];
                                DepthTiltSlider.Value = checkKey.parameters[5];
                                MaskLSlider.Value = checkKey.parameters[6];
                                MaskRSlider.Value = checkKey.parameters[7];
                                // The new position fits in uint because it comes from an existing
                                // key position that is greater than the current frame.
                                clipFrameIndex = (uint)checkKey.position;
                                UpdatePlayHeadPosition();
                                updateInhibit--;
                                return;
                            }
                        }
                    }
                }
            }
        }

        private void Reset3DKeyframe_Click(object sender, RoutedEventArgs e)
        {
            Reset3DKeyframes();
        }

        private void Reset3DKeyframes()
        {
            // Clearing and refreshing only happen when there is at least one key. An empty list
            // causes no UI update.
            if (currentMetadata == null)
                return;
            if (currentMetadata.keyframes3D.Count > 0)
            {
                currentMetadata.keyframes3D.Clear();
                UpdateEditUI(true);
                UpdateMetadata();
                RefreshVideo();
            }
        }
        #endregion
        #region UserInterface_Events
        private void MediaSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // When bRestartPlayback is set, releasing the slider starts playback again and clears
            // the flag.
            if (bRestartPlayback)
            {
                StartPlay();
                bRestartPlayback = false;
                return;
            }
            if (currentState == WorkflowState.S_IMPORT)
            {
                return;
            }
        }

        private void QualityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mediaPlayer == null) 
                return;
            // Items 1 to 3 map to the Full, Half and Third quality values, and index 0 sets
            // resolution 5. Any other index, including -1 when nothing is selected, falls back to
            // Preview. The video is refreshed after every change.
            switch (QualityComboBox.SelectedIndex)
            {
                case 0:
                    mediaPlayer.SetResolution((uint)5);
                    break;
                case 1:
                    mediaPlayer.SetResolution((uint)(VelsaDex.PBQuality.Full));
                    break;
                case 2:
                    mediaPlayer.SetResolution((uint)(VelsaDex.PBQuality.Half));
                    break;
                case 3:
                    mediaPlayer.SetResolution((uint)(VelsaDex.PBQuality.Third));
                    break;
                default:
                    mediaPlayer.SetResolution((uint)(VelsaDex.PBQuality.Preview));
                    break;
            }
            mediaPlayer.RefreshVideo();
        }


        #endregion
        #region Keyboard_Hooks

        // Captures presses while focused on media slider
        private void MediaSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enable increment by frame
            if (e.Key == Key.Right)
            {
                // Ctrl with Right jumps to the end, and plain Right steps forward one frame. Left
                // does the same toward the beginning.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    SeekToEnd();
                }
                else
                {
                    StepForward();
                }
                // The event is marked handled in the preview phase, so the slider does not also
                // move by its own arrow-key step.
                e.Handled = true;
            }
            // Enable decrement by frame
            else if (e.Key == Key.Left)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    SeekToBeginning();
                }
                else
                {
                    StepBack();
                }
                e.Handled = true;
            }
            else
            {
                // Every other key is passed on to the window's general key handler.
                HandleKeyDown(sender, e);
            }
        }

        #endregion
    }


}
