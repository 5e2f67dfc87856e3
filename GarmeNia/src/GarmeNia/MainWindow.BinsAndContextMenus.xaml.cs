/*
 * Manages the window's bin lists: removing clips from the edit bin, the import bin and the
 * conversion queue, mouse selection and drag-and-drop out of the edit bin, fullscreen switching of
 * the player, and context-menu actions on bin items. Edit-bin removal first unbinds a clip from
 * the trim control and player, then drops it from editList and restores a selection near the
 * removed position. Mouse handling is split across three handlers. The preview mouse-down records
 * dragStartPosition and marks the click handled, the mouse-up applies Ctrl, Shift or plain
 * selection to the items' isSelected flags, and MouseMove starts a drag once the pointer has moved
 * 15 units, building adorners that DragEnter adds to the adorner layer and DragOver moves. Context
 * menus choose their action from the type of the clicked MenuItem's DataContext.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Newtonsoft.Json;
using VelsaDex;

using Action = System.Action;
using Type = System.Type;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region EditBin Methods

        private void RemoveSelectedEditClip()
        {
            if (editList.Count == 0) return;

            // Playback is stopped before any clip is unbound or removed.
            if (Playing) StopPlay();

            List<EditItem> toRemove = new List<EditItem>();

            // With a single selection the index is kept so the next clip moves into its place;
            // e.g. removing index 2 of 5 clips leaves 4 and selects the new index 2, while
            // removing index 4 selects the new last, index 3.
            if (EditListBox.SelectedItems.Count == 1)
            {
                int idx = EditListBox.SelectedIndex;

                EditItem item = (EditItem)EditListBox.SelectedItem;

                // Per clip, the order is: unbind it from the trim control, take it out of the
                // player playlist, then remove it from editList.
                ReleaseClipFromTrimControl(item);

                RemoveEditClipFromPlaylist(item);
                editList.Remove(item);

                if (idx >= editList.Count)
                {
                    EditListBox.SelectedIndex = editList.Count - 1;
                }
                else
                {
                    EditListBox.SelectedIndex = idx;
                }
            }
            else
            {
                // Selected items are copied into toRemove and the selection is cleared before
                // removal, because removing from editList while enumerating SelectedItems would
                // change that collection inside the foreach.
                foreach (EditItem item in EditListBox.SelectedItems)
                {
                    toRemove.Add(item);
                }
                EditListBox.SelectedItem = null;

                foreach (EditItem item in toRemove)
                {
                    ReleaseClipFromTrimControl(item);
                    RemoveEditClipFromPlaylist(item);
                    editList.Remove(item);
                }

                if (editList.Count == 0)
                {
                    if (Playing) StopPlay();
                }
                else
                {
                    // After removing several clips, the selection returns to the first remaining
                    // clip rather than to a spot near the removed ones.
                    EditListBox.SelectedIndex = 0;
                }
            }

            // When the shared selectionChanged flag is set, the selection handler is called
            // directly so the views follow the new selection.
            if (selectionChanged)
            {
                this.handleEditBoxSelectionChange();
            }

            // With no clips left, the presets view is switched off.
            if (editList.Count == 0) EnablePresetsView = false;
        }

        /// <summary>
        /// If the clip is the one open in the trim control, the control, the player playlist and the
        /// monitor are reset to the source bin before its removal, so nothing stays bound to it.
        /// </summary>
        private void ReleaseClipFromTrimControl(EditItem item)
        {
            // The check compares against this clip's own assetEditingPlaylist, so only the clip
            // being trimmed triggers the reset; removing any other clip leaves the player
            // untouched.
            if (sourceTemporalControl.IsEditingPlayList(item.assetEditingPlaylist))
            {
                sourceTemporalControl.PlayListAssetEditing = null;
                sourceTemporalControl.VisualizeCurrentState();

                playListAssetEditing = null;
                monitorState = VelsaDex.MonitorState.SourceBin;

                // The cast picks the CFMediaPlayerPlayListManaged overload of SetPlayList for the
                // null argument.
                mediaPlayer.SetPlayList((CFMediaPlayerPlayListManaged)null);
                mediaPlayer.ClearVideo();
            }
        }

        private void EditListBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Up and Down are acted on: the selected item's container gets keyboard focus
                // so arrow navigation continues from it, and the key is then passed to
                // HandleKeyDown. When ContainerFromIndex finds no generated container, a layout
                // pass is forced. Exceptions are caught and ignored.
                if (Key.Up == e.Key || Key.Down == e.Key)
                {
                    if (EditListBox.SelectedIndex >= 0)
                    {
                        ListBoxItem container = (ListBoxItem)EditListBox.ItemContainerGenerator.ContainerFromIndex(EditListBox.SelectedIndex);
                        if (container == null)
                        {
                            EditListBox.UpdateLayout();
                        }
                        if (container != null)
                        {
                            container.Focus();
                        }
                    }
                    HandleKeyDown(sender, e);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void EditListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press position is taken in window coordinates, as MouseMove measures its 15-unit
            // drag threshold from it.
            dragStartPosition = e.GetPosition(null);

            Point p = e.GetPosition(sender as UIElement);

            HitTestResult result = VisualTreeHelper.HitTest(this.EditListBox, p);
            if (result == null)
            {
                return;
            }

            // The hit test finds the ListBoxItem under the cursor; a press on empty space returns
            // without marking the event handled.
            ListBoxItem item = Utils.FindAncestor<ListBoxItem>(result.VisualHit);
            if (item != null)
            {
                // A plain click with exactly one item selected clears the selection. Ctrl and
                // Shift clicks keep it, so mouse-up can extend it.
                if (!Keyboard.IsKeyDown(Key.LeftCtrl)
                        && !Keyboard.IsKeyDown(Key.RightCtrl)
                        && !Keyboard.IsKeyDown(Key.LeftShift)
                        && !Keyboard.IsKeyDown(Key.RightShift)
                        && EditListBox.SelectedItems.Count == 1)
                {
                    EditListBox.SelectedItems.Clear();
                }

                // Marking the press handled stops the ListBox from selecting on its own, which
                // leaves all selection changes to PreviewMouseLeftButtonUp.
                e.Handled = true;

            }
        }

        private void EditListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release that ends a scrollbar drag, flagged in MouseMove, only clears the flag, so
            // scrolling never changes the selection.
            if (editListBoxScrollInProgress)
            {
                editListBoxScrollInProgress = false;
                return;
            }

            Point p = e.GetPosition(sender as UIElement);
            HitTestResult result = VisualTreeHelper.HitTest(this.EditListBox, p);

            if (result == null)
            {
                return;
            }

            ListBoxItem item = Utils.FindAncestor<ListBoxItem>(result.VisualHit);
            if (item == null)
                return;

            EditItem ci = item.Content as EditItem;
            // updateInhibit is raised while the isSelected flags change and lowered again before
            // the single explicit handleEditBoxSelectionChange call for the whole batch.
            updateInhibit++;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Ctrl toggles only the clicked clip.
                ci.isSelected = !ci.isSelected;    
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // Shift selects the inclusive range between the current SelectedItem and the
                // clicked clip and clears all others; e.g. going from index 4 to index 1 selects 1
                // through 4, since Min and Max order the bounds.
                int from = editList.IndexOf((EditItem)EditListBox.SelectedItem);
                int to = editList.IndexOf(ci);

          

                for (int i = 0; i < EditListBox.Items.Count; i++)
                {
                    EditItem eic = EditListBox.Items[i] as EditItem;
                    if (i < Math.Min(from, to) || i > Math.Max(from, to))
                    {
                        eic.isSelected = false;
                    }
                    else
                    {
                        eic.isSelected = true;
                    }
                }
            }
            else
            {
                // A plain click leaves only the clicked clip selected.
                EditListBox.SelectedItems.Clear();
                ci.isSelected = true;
            }

            // Hack to update the visual of the list - http://stackoverflow.com/questions/667249/wpf-force-binding-to-refresh
            EditListBox.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate { }));
            updateInhibit--;

            handleEditBoxSelectionChange();

            if (item != null)
            {
                item.Focus();
            }
        }

        private void EditListBox_MouseMove(object sender, MouseEventArgs e)
        {
            // The ancestor walk below goes from the element under the pointer up to the root.
            // Reaching a ScrollBar sets editListBoxScrollInProgress, so the scroll gesture is
            // neither dragged nor treated as a click on release. Visual and Visual3D nodes step to
            // their visual parent; other nodes step to their logical parent.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            // If the mouse was pressed on a ScrollBar we don't drag.
            if (editListBoxScrollInProgress) return;

            Point p = e.GetPosition(sender as IInputElement);
            if (sender is Visual)
            {                
                HitTestResult result = VisualTreeHelper.HitTest(sender as Visual, p);
                if (result == null)
                {
                    return;
                }

                // Walk up the parents of the hit test result, looking for a ScrollBar.
                DependencyObject hit = result.VisualHit;
                while (hit != null)
                {
                    if (hit is ScrollBar)
                    {
                        this.editListBoxScrollInProgress = true;
                        return;
                    }

                    if (hit is Visual || hit is System.Windows.Media.Media3D.Visual3D)
                    {
                        hit = VisualTreeHelper.GetParent(hit);
                    }
                    else
                    {
                        hit = LogicalTreeHelper.GetParent(hit);
                    }
                }
            }

            Point mpos = e.GetPosition(null);
            Vector diff = this.dragStartPosition - mpos;

            // The drag begins only after the pointer moves at least 15 units from the press point;
            // e.g. a move of (9,12) has length 15 and starts it, while (9,11), about 14.2, does
            // not.
            if (diff.Length < 15)
                return;

            var lb = sender as ListBox;
            if (lb == null)
                return;

            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            // The item under the pointer is selected if it is not already. With no item under the
            // pointer, the selected item's container serves as the drag source; with no selection,
            // the drag is abandoned.
            ListBoxItem item = null;
            item = Utils.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
            if (item != null && !item.IsSelected)
            {
                item.IsSelected = true;
            }

            if (item == null)
            {
                if (EditListBox.SelectedIndex >= 0)
                {
                    item = (ListBoxItem)EditListBox.ItemContainerGenerator.ContainerFromIndex(EditListBox.SelectedIndex);
                    if (item == null)
                        return;
                }
                else
                    return;
            }


            // We no longer put the actual selection in because we may have selected items from both ImportItems and VisualEditItem...
            CFMediaPlayerClipboardArrayList clipboardArrayList = GetSelectedListBoxSourceItems();
            // A null result from GetSelectedListBoxSourceItems means there is nothing to drag.
            if (clipboardArrayList == null)
                return;

            // The DragData is stored in a DataObject keyed by its type, and that DataObject is
            // nested inside another under the custom format EditItemDragFormat. DragEnter and
            // DragOver test for that format, and DragEnter unwraps it in the same two steps.
            DragData dd = new DragData(clipboardArrayList, p);
            DataObject dataObject = new DataObject(dd.GetType(), dd);
            if (dataObject == null)
                return;

            DataObject testObject = new DataObject("EditItemDragFormat", dataObject);
            double offx = p.X - this.dragStartPosition.X;
            double offy = p.Y;



            VisualBrush dragBrush;
            DragAdorner dragAdorner;
            // One half-transparent adorner is built for each selected item, each 7 units further
            // right and down, to give a stacked preview; e.g. three items sit at (x,y), (x+7,y+7)
            // and (x+14,y+14). They are only collected here; DragEnter adds them to the layer.
            foreach (object obj in this.EditListBox.SelectedItems)
            {
                EditItem ict = (EditItem)obj;
                dragBrush = new VisualBrush(item as Visual);
                dragAdorner = new DragAdorner(this.EditListBox, item.RenderSize, dragBrush);

                dragAdorner.Opacity = 0.5;
                dragAdorner.SetOffsets(offx, offy);
                offx += 7;
                offy += 7;
                dragAdorners.Add(dragAdorner);
            }

            try
            {
                // DoDragDrop returns when the drop finishes or is cancelled, and any exception is
                // ignored. Afterwards the adorners are taken off the layer, and the list is
                // cleared for the next drag.
                DragDrop.DoDragDrop(item as DependencyObject, testObject, DragDropEffects.Copy);
            }
            catch (Exception)
            {
            }

            if (adornerLayer != null && dragAdorners.Count > 0)
            {
                foreach (DragAdorner dAdorner in dragAdorners)
                {
                    adornerLayer.Remove(dAdorner);
                }
                dragAdorners.Clear();
            }            
        }

        private void EditListBox_DragEnter(object sender, DragEventArgs e)
        {            
            e.Handled = true;

            // Reading the nested DragData checks that the payload can be unwrapped. If that
            // throws, the error goes to the console and the handler returns before showing
            // adorners or setting Effects.
            if (e.Data.GetDataPresent("EditItemDragFormat"))
            {
                try
                {
                    DataObject dataObject = e.Data.GetData("EditItemDragFormat") as DataObject;
                    DragData temp = ((DragData)dataObject.GetData(Type.GetType("GarmeNia.MainWindow+DragData")));
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.ToString());
                    return;
                }

                foreach (DragAdorner dAdorner in dragAdorners)
                {
                    // The layer is kept in adornerLayer so DragLeave and the end of the drag in
                    // MouseMove can remove the same adorners.
                    adornerLayer = AdornerLayer.GetAdornerLayer(this.EditListBox);
                    adornerLayer.Add(dAdorner);
                }

            }

            // Copy is allowed for internal clip drags and for file lists dropped from outside;
            // anything else is refused.
            if (e.Data.GetDataPresent("EditItemDragFormat") || ((DataObject)e.Data).ContainsFileDropList())
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void EditListBox_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;

            // Effects start at None and are raised only for file lists or the internal format.
            // File lists win and skip moving the adorners. An internal drag with no adorners
            // collected is refused.
            e.Effects = DragDropEffects.None;

            if (((DataObject)e.Data).ContainsFileDropList())
            {
                e.Effects = DragDropEffects.Copy;
                return;
            }

            if (dragAdorners.Count < 1)
                return;

            if (e.Data.GetDataPresent("EditItemDragFormat"))
            {
                ListBoxItem item = Utils.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);

                // The adorners follow the pointer with the same 7-unit stacking they were built
                // with.
                Point p = e.GetPosition(this.EditListBox as IInputElement);
                double offx = p.X - this.dragStartPosition.X;
                double offy = p.Y;

                foreach (DragAdorner dAdorner in dragAdorners)
                {
                    dAdorner.SetOffsets(offx, offy);
                    offx += 7;
                    offy += 7;
                }
                e.Effects = DragDropEffects.Copy;
            }
        }

        private void EditListBox_DragLeave(object sender, DragEventArgs e)
        {
            // The adorners are taken off the layer but stay in dragAdorners, so DragEnter adds
            // them again if the pointer comes back.
            if (adornerLayer != null && dragAdorners.Count > 0)
            {
                foreach (DragAdorner dAdorner in dragAdorners)
                {
                    adornerLayer.Remove(dAdorner);
                }
            }

            e.Effects = DragDropEffects.None;
        }



        #endregion

        #region ImportBin Methods

        private void ImportListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Nothing happens with an empty clip list or no selection. Back and Delete remove the
            // selected import clips; other keys stay unhandled so the ListBox keeps its own
            // navigation.
            if (clipList.Count == 0 || (ImportListBox.SelectedItem == null))
            {
                return;
            }

            List<ImportItem> toRemove = new List<ImportItem>(); // the selected items in the listbox are actually the "undeleted items" so we will need to remove them afterwards

            if (e.Key.Equals(Key.Back) || e.Key.Equals(Key.Delete))
            {
                RemoveSelectedImportClips();

                e.Handled = true;
                return;
            }

            e.Handled = false;
        }


        #endregion

        #region ConversionBin Methods

        private void ConversionListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Follows the same key rule as the import bin, applied to the conversion queue.
            if (conversionQueue.Count == 0 || (ConversionListBox.SelectedItem == null))
            {
                return;
            }

            if (e.Key.Equals(Key.Back) || e.Key.Equals(Key.Delete))
            {
                RemoveSelectedFromConversionQueue();

                e.Handled = true;
                return;
            }

            e.Handled = false;
        }

        private void RemoveSelectedFromConversionQueue()
        {
            // Items are copied out of SelectedItems and the selection is cleared first, so the
            // loop never enumerates a collection it changes.
            List<ConversionItem> toRemove = new List<ConversionItem>();

            foreach (ConversionItem item in ConversionListBox.SelectedItems)
            {
                toRemove.Add(item);
            }
            ConversionListBox.SelectedItem = null;

            foreach (ConversionItem item in toRemove)
            {
                // Items with Processing status are skipped and stay in the queue.
                if (item.status != ConversionItem.MuxStatus.Processing)
                {
                    conversionQueue.Remove(item);
                }
            }

            // Afterwards the selection moves to the first queued item. With an empty queue it
            // moves to the first import clip instead, and with both empty the player UI is reset.
            if (conversionQueue.Count == 0)
            {
                if (clipList.Count == 0)
                {
                    ResetPlayerUI();
                }
                else
                {
                    ImportListBox.SelectedIndex = 0;
                }
            }
            else
            {
                ConversionListBox.SelectedIndex = 0;
            }

        }

        #endregion

        #region Misc Event Handlers

        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag stops a second click from rerunning the fullscreen setup, which would
            // overwrite the saved window state and margin with fullscreen values.
            if (!fullscreenVideo)
            {
                fullscreenVideo = true;

                FullScreenVideo(true);
            }
        }

        private void FullScreenVideo(bool enable)
        {
            // Only the player border of the current workflow state, import or edit, is moved
            // between its normal grid cell and a full-window layout; in any other state nothing
            // changes. Entering saves lastWindowState and playerWindowMargin, which leaving
            // restores, so a call with true must come before a call with false.
            if (currentState == WorkflowState.S_IMPORT)
            {
                if (enable)
                {
                    // go full screen
                    this.FullScreenBackground.Visibility = Visibility.Visible;
                    this.lastWindowState = this.WindowState;
                    this.WindowStyle = System.Windows.WindowStyle.None;
                    this.WindowState = System.Windows.WindowState.Maximized;

                    this.LayoutRoot.Background = Brushes.Black;

                    playerWindowMargin = importMediaPlayerBorder.Margin;
                    importMediaPlayerBorder.Margin = this.Margin;

                    // move Media Player Grid onto RootCanvas
                    Grid.SetColumn(importMediaPlayerBorder, 0);
                    Grid.SetRow(importMediaPlayerBorder, 0);
                    Grid.SetRowSpan(importMediaPlayerBorder, 3);
                    Grid.SetColumnSpan(importMediaPlayerBorder, 3);
                    importMediaPlayerBorder.Width = this.LayoutRoot.Width;
                    importMediaPlayerBorder.Height = this.LayoutRoot.Height;

                    Canvas.SetTop(importMediaPlayerBorder, Canvas.GetTop(this.LayoutRoot));
                    Canvas.SetLeft(importMediaPlayerBorder, Canvas.GetLeft(this.LayoutRoot));

                }
                else
                {
                    this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                    this.WindowState = lastWindowState;
                    this.LayoutRoot.Background = backgroundbrush;

                    // Back to cell (1,1) with single spans, with the Canvas edges copied from
                    // VideoBackground.
                    Grid.SetColumn(importMediaPlayerBorder, 1);
                    Grid.SetRow(importMediaPlayerBorder, 1);
                    Grid.SetRowSpan(importMediaPlayerBorder, 1);
                    Grid.SetColumnSpan(importMediaPlayerBorder, 1);

                    // Autopopulate the Canvas with no way below and no way right
                    Canvas.SetTop(importMediaPlayerBorder, Canvas.GetTop(VideoBackground));
                    Canvas.SetBottom(importMediaPlayerBorder, Canvas.GetBottom(VideoBackground));
                    Canvas.SetLeft(importMediaPlayerBorder, Canvas.GetLeft(VideoBackground));
                    Canvas.SetRight(importMediaPlayerBorder, Canvas.GetRight(VideoBackground));

                    importMediaPlayerBorder.Margin = playerWindowMargin;
                    importMediaPlayerBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    importMediaPlayerBorder.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

                    PlayerGrid.Visibility = System.Windows.Visibility.Visible;

                    FullScreenBackground.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else if (currentState == WorkflowState.S_EDIT)
            {
                if (enable)
                {
                    // go full screen
                    this.FullScreenBackground.Visibility = Visibility.Visible;
                    this.lastWindowState = this.WindowState;
                    this.WindowStyle = System.Windows.WindowStyle.None;
                    this.WindowState = System.Windows.WindowState.Maximized;
                    this.LayoutRoot.Background = Brushes.Black;

                    playerWindowMargin = mediaPlayerBorder.Margin;
                    mediaPlayerBorder.Margin = this.Margin;

                    // move Media Player Grid onto RootCanvas
                    Grid.SetColumn(mediaPlayerBorder, 0);
                    Grid.SetRow(mediaPlayerBorder, 0);
                    Grid.SetRowSpan(mediaPlayerBorder, 3);
                    Grid.SetColumnSpan(mediaPlayerBorder, 3);
                    mediaPlayerBorder.Width = this.LayoutRoot.Width;
                    mediaPlayerBorder.Height = this.LayoutRoot.Height;

                    // In edit mode the playlist controls are also hidden while fullscreen and
                    // shown again on leaving.
                    PlaylistUIControlBorder.Visibility = System.Windows.Visibility.Collapsed;

                    Canvas.SetTop(mediaPlayerBorder, Canvas.GetTop(this.LayoutRoot));
                    Canvas.SetLeft(mediaPlayerBorder, Canvas.GetLeft(this.LayoutRoot));
                }
                else
                {
                    this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                    this.WindowState = lastWindowState;
                    this.LayoutRoot.Background = backgroundbrush;

                    Grid.SetColumn(mediaPlayerBorder, 1);
                    Grid.SetRow(mediaPlayerBorder, 1);
                    Grid.SetRowSpan(mediaPlayerBorder, 1);
                    Grid.SetColumnSpan(mediaPlayerBorder, 1);

                    // Autopopulate the Canvas with no way below and no way right
                    Canvas.SetTop(mediaPlayerBorder, Canvas.GetTop(VideoBackground));
                    Canvas.SetBottom(mediaPlayerBorder, Canvas.GetBottom(VideoBackground));
                    Canvas.SetLeft(mediaPlayerBorder, Canvas.GetLeft(VideoBackground));
                    Canvas.SetRight(mediaPlayerBorder, Canvas.GetRight(VideoBackground));

                    mediaPlayerBorder.Margin = playerWindowMargin;

                    FullScreenBackground.Visibility = System.Windows.Visibility.Collapsed;
                    PlayerGrid.Visibility = System.Windows.Visibility.Visible;
                    PlaylistUIControlBorder.Visibility = System.Windows.Visibility.Visible;

                    mediaPlayerBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    mediaPlayerBorder.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                }
            }
        }

        #endregion

        #region ContextMenu Methods
        private void RevealItemInExplorer_Click(object sender, RoutedEventArgs e)
        {
            // The type of the clicked item's DataContext decides which path is revealed: fileNameR
            // for an import clip, fileName for an edit clip, fileNameOut for a conversion item.
            // Any other type does nothing.
            if (((MenuItem)e.Source).DataContext.GetType() == typeof(ImportItem))
            {
                ImportItem item = (ImportItem)((MenuItem)e.Source).DataContext;
                this.RevealFileInExplorer(item.fileNameR);
            }
            else if (((MenuItem)e.Source).DataContext.GetType() == typeof(EditItem))
            {
                EditItem item = (EditItem)((MenuItem)e.Source).DataContext;
                this.RevealFileInExplorer(item.fileName);
            }
            else if (((MenuItem)e.Source).DataContext.GetType() == typeof(ConversionItem))
            {
                ConversionItem item = (ConversionItem)((MenuItem)e.Source).DataContext;
                this.RevealFileInExplorer(item.fileNameOut);
            }
        }

        private void RevealFileInExplorer(string filename)
        {
            System.Diagnostics.Process explorer = new System.Diagnostics.Process();
            explorer.StartInfo.FileName = "explorer.exe";
            // Explorer's /select switch opens the containing folder with the file highlighted; the
            // quotes keep a path with spaces as one argument.
            explorer.StartInfo.Arguments = "/select,\"" + filename + "\"";
            explorer.Start();
        }

        private void RemoveImportItem(ImportItem item)
        {
            // A null item is ignored.
            if (item == null)
            {
                return;
            }

            // The index is read before removal so the selection can stay at the same position;
            // e.g. removing index 3 of 4 clips leaves 3 and selects the new last, index 2.
            int index = clipList.IndexOf(item);

            clipList.Remove(item);

            // The import player file is closed whichever clip was removed. An empty list resets
            // the player UI and hides the player border.
            CloseImportPlayerFile();

            if (clipList.Count == 0)
            {
                ResetPlayerUI();
            }
            else
            {
                if (index >= clipList.Count)
                {
                    ImportListBox.SelectedIndex = clipList.Count - 1;
                }
                else
                {
                    ImportListBox.SelectedIndex = index;
                }
            }
            if(clipList.Count == 0)
                importMediaPlayerBorder.Visibility = Visibility.Collapsed;
        }

        private void RemoveImportItem_Click(object sender, RoutedEventArgs e)
        {
            // Import clips go to RemoveImportItem and edit clips to RemoveEditItem; other
            // DataContext types are ignored.
            if (((MenuItem)e.Source).DataContext.GetType() == typeof(ImportItem))
            {
                ImportItem item = (ImportItem)((MenuItem)e.Source).DataContext;
                this.RemoveImportItem(item);
            }
            else if (((MenuItem)e.Source).DataContext.GetType() == typeof(EditItem))
            {
                EditItem item = (EditItem)((MenuItem)e.Source).DataContext;
                this.RemoveEditItem(item);
            }
        }

        private void Match3DPair_Click(object sender, RoutedEventArgs e)
        {
            // Pairs import clips through Match3DWindow. With exactly two selected, both go to the
            // dialog; otherwise the clicked clip alone opens it. When the dialog returns true, the
            // old clips are removed and the pair is rebuilt from the dialog's leftItem.fileNameL
            // and rightItem.fileNameR.
            if (((MenuItem)e.Source).DataContext.GetType() == typeof(ImportItem))
            {
                if (this.ImportListBox.SelectedItems.Count == 2)
                {
                    ImportItem leftItem = (ImportItem)this.ImportListBox.SelectedItems[0];
                    ImportItem rightItem = (ImportItem)this.ImportListBox.SelectedItems[1];

                    Match3DWindow test = new Match3DWindow(leftItem, rightItem);
                    if (test.ShowDialog() == true)
                    {
                        clipList.Remove(leftItem);
                        clipList.Remove(rightItem);

                        //add them back as pairings
                        ImportItem item;
                        // With bAutoPair, both files are handed to AutoMuxImport instead of being
                        // added as a pair directly.
                        if (test.bAutoPair)
                        {
                            this.AutoMuxImport(test.leftItem.fileNameL, test.rightItem.fileNameR);
                        }
                        else
                        {
                            item = new ImportItem(test.leftItem.fileNameL, test.rightItem.fileNameR);
                            clipList.Add(item);
                            ImportListBox.SelectedItem = item;
                        }
                    }
                }
                else
                {
                    ImportItem item = (ImportItem)((MenuItem)e.Source).DataContext;
                    Match3DWindow popup = new Match3DWindow(item);
                    if (popup.ShowDialog() == true)
                    {
                        // A dialog that returns true without both sides chosen changes nothing.
                        if (popup.leftItem == null || popup.rightItem == null)
                        {
                            return;
                        }

                        List<ImportItem> toRemove = new List<ImportItem>();
                        // Every clip whose fileNameL matches the chosen left file, or whose
                        // fileNameR matches the chosen right file, ignoring case, is collected and
                        // then removed. Collecting first avoids changing clipList inside its own
                        // foreach, and neither file stays listed alone or in an older pairing.
                        foreach (ImportItem i in clipList)
                        {
                            if ((i.fileNameL != null && i.fileNameL.Equals(popup.leftItem.fileNameL, StringComparison.OrdinalIgnoreCase))
                               || (i.fileNameR != null && i.fileNameR.Equals(popup.rightItem.fileNameR, StringComparison.OrdinalIgnoreCase)))
                            {
                                toRemove.Add(i);
                            }
                        }

                        //remove the items
                        foreach (ImportItem i in toRemove)
                        {
                            clipList.Remove(i);
                        }

                        //add them back as pairings
                        if (popup.bAutoPair)
                        {
                            this.AutoMuxImport(popup.leftItem.fileNameL, popup.rightItem.fileNameR);
                        }
                        else
                        {
                            ImportItem newItem = new ImportItem(popup.leftItem.fileNameL, popup.rightItem.fileNameR);
                            clipList.Add(newItem);
                            ImportListBox.SelectedItem = newItem;
                        }
                    }
                }
            }
        }
        #endregion        
    }
}
