/*
 * Reopens saved projects, loads edit templates into the storyboard, asks the user for media files
 * that can no longer be found, and builds the native video and audio output for the main and
 * import players. Loading a template starts in LoadTemplate, which shows the template browser and
 * an optional tutorial, offers to save the current project and then tears down the bound
 * playlists. If the template's media is already transcoded it calls LoadTemplateFile at once;
 * otherwise Template_TranscodeProgressHandler takes over, checks the transcoded files and either
 * retries through ReloadTemplate or loads the file. These steps share the window fields playList,
 * playListAssetEditing, tbw, templateTranscodingProgress and templateReloadIter. FindMissingFile
 * keeps a directory map in which a null value marks a folder the user chose to skip.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using System.Management;
using Microsoft.Win32;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ionic.Zip;

using VelsaDex;


namespace GarmeNia
{
    public partial class MainWindow : Window
    {

        #region Recent Projects

        /// <summary>
        /// Handles clicks on recent-project menu entries by passing the string stored in the item's
        /// Tag to the loader; a sender that is not a MenuItem is ignored.
        /// </summary>
        private void RecentProjectsMenuItemClick(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                LoadRecentProjectFile((string)((MenuItem)sender).Tag);
            }

        }


        /// <summary>
        /// Replaces the current session with a saved project. The wait cursor and a progress window
        /// cover the whole load, and both are undone on success and on failure.
        /// </summary>
        private void LoadRecentProjectFile(string recentProjectName)
        {
            this.Cursor = Cursors.Wait;
            // Create a hashtable for mapping image/video directories before loading files, this will allow us to 
            // remember whether a user has already ignored a set of files or entire directory
            fileNameQueryMappedDirectories = new Hashtable();



            LoadingProgressWindow lpw = new LoadingProgressWindow("Loading...");
            lpw.Show();

            // Clip, edit and conversion lists are emptied first so entries of the previous project
            // are not merged with the loaded ones.
            clipList.Clear();
            editList.Clear();
            conversionQueue.Clear();
            try
            {
                LoadProjectFilesJSON(recentProjectName);
                // Export is enabled only when the JSON load finished without an exception; on
                // failure the user is warned, but whatever did load stays in place and the UI is
                // still refreshed.
                ExportMenuItem.IsEnabled = true;
            }
            catch
            {
                this.Cursor = Cursors.Arrow;
                MessageBox.Show("Error while loading project. Some or all of the project may not have loaded.", "Loading Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            this.Cursor = Cursors.Arrow;

            UpdateUI();

            lpw.Close();
        }

        #endregion 

        #region Menu Actions



        #region Import Tutorial
        private void ShowImportTutorial()
        {
            // The main window is minimized while the tutorial is up, and this stored state is put
            // back afterwards.
            WindowState storedWindowState = WindowState;
            ImportTutorialWindow importTutorialWindow = new ImportTutorialWindow();
            modalWindow = importTutorialWindow;


            try
            {
                importTutorialWindow.Top = Top + 30;
                // Centers the tutorial horizontally over the main window; for example Left 100,
                // ActualWidth 1200 and a tutorial Width of 600 give 100 + 600 - 300 = 400.
                importTutorialWindow.Left = Left + this.ActualWidth / 2 - importTutorialWindow.Width / 2;
                importTutorialWindow.Owner = this;
                importTutorialWindow.WindowState = WindowState.Normal;
                this.WindowState = WindowState.Minimized;
                importTutorialWindow.Topmost = true;

                importTutorialWindow.ShowDialog();
            }
            catch (Exception)
            {

            }

            // Cleared even when showing the dialog threw, so the import tutorial is not offered
            // again.
            bShowImportTutorial = false;

            FullScreenOpacityMask.Visibility = Visibility.Collapsed;

            this.WindowState = storedWindowState;
        }
        #endregion Import Tutorial

        private void SelectAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            EditListBox.SelectAll();
        }




        private void LoadTemplateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            LoadTemplate();
        }


        /// <summary>
        /// Restarts preparation of the template still selected in the browser, counting attempts in
        /// templateReloadIter, which the progress handler compares with MaxNumTemplateReloadTries.
        /// It returns quietly when there is no browser template.
        /// </summary>
        private void ReloadTemplate()
        {
            templateReloadIter++;

            EditTemplate et = null;
            try
            {
                // Reading the browser can throw once tbw has been released, and that case is
                // treated the same as having no template.
                et = tbw.TemplateInstance;
            }
            catch (Exception) { }

            if (et == null)
            {
                return;
            }

            et.Activate();

            // Any open progress window is closed before a new one is shown, so only one stays on
            // screen.
            if (templateTranscodingProgress != null)
            {
                templateTranscodingProgress.Close();
                templateTranscodingProgress = null;
            }
            templateTranscodingProgress = new TranscodingProgressWindow();
            templateTranscodingProgress.Owner = this;
            templateTranscodingProgress.Show();

        }


        /*
         * This function allows a user to select a template to edit, then spawns off a transcode job to preprocess all of the videos in the playlist.
         * 
         * Currently, it checks to see if the user has an existing filed project.  If so, asks them to save it.
         * Will also clear out all playlists
         * 
         * It then either loads the template if it has been preprocessed, or it adds it to a list of files to be preprocessed.
         */

        private void LoadTemplate()
        {
            // Resetting the counter gives each newly chosen template the full number of reload
            // attempts.
            templateReloadIter = 0;

            // The workflow switches to editing before the browser opens, so it stays in the edit
            // state even if the user cancels.
            if (currentState != WorkflowState.S_EDIT)
            {
                currentState = WorkflowState.S_EDIT;
            }

            // A new browser is created on every call and kept in tbw, because ReloadTemplate and
            // the progress handler read its TemplateInstance later.
            tbw = new TemplateBrowserWindow(this);
            tbw.IsPartOfTutorial = bShowTemplateTutorial;
            tbw.currentTemplateFile = this.currentTemplateFile;

            try
            {
                tbw.Owner = this;
                bHasShownTemplateBrowser = true;

                Window storedModalWindow = modalWindow;
                modalWindow = tbw;

                bool? result = tbw.ShowDialog();
                
                // A dialog closed without confirming returns null or false, and returning here
                // leaves the current storyboard untouched.
                if (result == null || result == false)
                {
                    this.Activate();
                    return;
                }

                modalWindow = storedModalWindow;

            }
            catch (Exception) { return; }

            // The template tutorial is shown only after a confirmed choice. Its flag is cleared
            // only when the dialog returns without an exception, so a failed attempt offers it
            // again next time.
            if (bShowTemplateTutorial == true)
            {
                WindowState storedWindowState = WindowState;
                try
                {
                    TemplateTutorialWindow templateTutorialWindow = new TemplateTutorialWindow();
                    templateTutorialWindow.Top = Top + 30;
                    templateTutorialWindow.Left = Left + this.ActualWidth / 2 - templateTutorialWindow.Width / 2;
                    templateTutorialWindow.Owner = this;
                    this.WindowState = WindowState.Minimized;

                    templateTutorialWindow.ShowDialog();

                    bShowTemplateTutorial = false;

                    FullScreenOpacityMask.Visibility = Visibility.Collapsed;
                }
                catch (Exception)
                {

                }

                this.WindowState = storedWindowState;
            }



            this.Activate();

            // User has an existing project loaded, so we'll ask them if they want to save it.
            if (playList != null)
            {
                // Only the first visual and the first audible track are counted. When both are
                // empty there is nothing to save and no prompt appears; Cancel aborts, Yes aborts
                // if saving fails, and No discards the project.
                uint pNumEntries = 0;
                uint pNumEntriesAssetEditing = 0;
                playList.GetNumberOfEntriesInPlayListTrackVisual(0, out pNumEntries);
                playList.GetNumberOfEntriesInPlayListTrackAudible(0, out pNumEntriesAssetEditing);

                if (pNumEntries > 0 || pNumEntriesAssetEditing > 0)
                {
                    MessageBoxResult result = MessageBox.Show("Do you wish to save your existing project first? Your current storyboard will be replaced with the template you selected.", "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    if (result == MessageBoxResult.Yes)
                    {
                        if (!SaveProject())
                        {
                            return;
                        }
                    }
                }
            }


            // A browser that ends without a template instance turns off template editing: the
            // template info is hidden, the storyboard is emptied and the remembered template file
            // and directory are forgotten.
            EditTemplate et = tbw.TemplateInstance;

            if (et == null)
            {
                bIsEditingTemplate = false;
                TemplateInfoStack.Visibility = Visibility.Collapsed;
                ClearStoryboard();
                currentTemplateFile = null;
                currentTemplateDirectory = null;
                return;
            }



            // Before the new template arrives, the asset-editing playlist is detached from the
            // source control and released through the main playlist. Then the main playlist is
            // unbound from the player and the timeline control, so nothing refers to the old
            // storyboard.
            ClearStoryboard();
            if (playListAssetEditing != null && sourceTemporalControl != null)
            {
                sourceTemporalControl.PlayListAssetEditing = null;
                if (playList != null)
                {
                    playList.ReleaseAssetEditingPlayList(playListAssetEditing);
                }
                playListAssetEditing = null;
            }
            if (playList != null)
            {
                if (mediaPlayer != null)
                {
                    mediaPlayer.SetPlayList(null);
                }
                if (playListUIControl != null)
                {
                    playListUIControl.SetPlayList(null);
                }
                playList = null;
            }


            et.Activate();
            // When the template's media is already transcoded it loads immediately. Otherwise the
            // handler is subscribed and a progress window is shown, and loading continues from the
            // handler.
            if (TranscodingStatus.Complete == et.TemplateTranscodingStatus)
            {
                LoadTemplateFile(et.FullPath);
                return;
            }

            if (et != null)
            {
                et.UpdateLoadProgress += Template_TranscodeProgressHandler;
            }
            else
            {
                return;
            }

            templateTranscodingProgress = new TranscodingProgressWindow();
            templateTranscodingProgress.Owner = this;
            templateTranscodingProgress.Show();
        }

        // This handler is called as a template is preprocessed.  When it is finished, it will load the file, normalized for editing.
        // avi versions of the template videos are generated and swapped in for proper editing, performance, and audio sync.
        private void Template_TranscodeProgressHandler(object sender, EventArgs e)
        {
            // The event's sender is the template whose preparation is reporting progress.
            EditTemplate et = (EditTemplate)sender;
            if (et == null)
            {
                return;
            }

            // Update the progress bar
            if (templateTranscodingProgress != null)
            {
                templateTranscodingProgress.Progress = et.TranscodeProgress;
            }

            // On completion the bar is set to 100 and the thread pauses one second. The window is
            // then closed through its dispatcher, which runs the close on the thread that owns the
            // window, whichever thread raised the event.
            if (TranscodingStatus.Complete == et.TemplateTranscodingStatus && templateTranscodingProgress != null)
            {
                templateTranscodingProgress.Progress = 100;
                System.Threading.Thread.Sleep(1000);
                templateTranscodingProgress.Dispatcher.Invoke((Action)(() =>
                {
                    templateTranscodingProgress.Close();
                }));



                // Set when an mp4 in the template's Media folder has a sibling avi whose frame
                // count differs and that avi was deleted.
                bool needRetranscode = false;
                try
                {
                    // The transcoded avi may not match its mp4 source, so we need to test that the frames actually match.
                    // If not, we need to delete the avi and retranscode.
                    string mediaFolder = System.IO.Path.Combine(et.TemplatePath, "Media");
                    // The extension test is case-insensitive through ToLower. For example,
                    // intro.mp4 reporting 300 frames beside an intro.avi reporting 298 gets its
                    // avi deleted. An mp4 without an avi, or one whose info fails to open, is
                    // skipped.
                    var files =
                    (from file in Directory.GetFiles(mediaFolder, "*.*", SearchOption.TopDirectoryOnly)
                     where file.ToLower().EndsWith(".mp4")
                     select file).ToList();

                    foreach (string inputFileName in files)
                    {
                        if (File.Exists(inputFileName) && File.Exists(System.IO.Path.ChangeExtension(inputFileName, ".avi")))
                        {
                            CFMediaPlayerFileInfoManaged mp4Info = new CFMediaPlayerFileInfoManaged();
                            CFMediaPlayerFileInfoManaged aviInfo = new CFMediaPlayerFileInfoManaged();
                            if ((0 == mp4Info.InitManaged(inputFileName)) && (0 == aviInfo.InitManaged(System.IO.Path.ChangeExtension(inputFileName, ".avi"))))
                            {
                                uint mp4Frames = 0;
                                uint aviFrames = 1;
                                if ((0 == mp4Info.GetVideoNumberOfFrames(out mp4Frames)) && (0 == aviInfo.GetVideoNumberOfFrames(out aviFrames)))
                                {
                                    // The avi is corrupt as it doesn't have the same number of frames as the mp4.
                                    if (mp4Frames != aviFrames)
                                    {
                                        try
                                        {
                                            mp4Info.Close();
                                            aviInfo.Close();
                                            File.Delete(System.IO.Path.ChangeExtension(inputFileName, ".avi"));
                                            needRetranscode = true;
                                        }
                                        catch (Exception) { needRetranscode = false; }

                                    }
                                }
                            }
                            mp4Info.Close();
                            aviInfo.Close();
                        }
                    }


                }
                catch (Exception) { }


                // Reloads are retried while templateReloadIter is below MaxNumTemplateReloadTries.
                // If that limit were 3, three mismatches would trigger reloads raising the counter
                // to 3, and a fourth mismatch would show the error instead.
                if (needRetranscode)
                {

                    if (templateReloadIter < MaxNumTemplateReloadTries)
                    {
                        // try retranscoding from scratch
                        ReloadTemplate();
                    }
                    else
                    {
                        templateTranscodingProgress.Dispatcher.Invoke((Action)(() =>
                        {
                            MessageBox.Show("Error while loading template.", "Template Loading Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                            templateTranscodingProgress.Close();
                        }));
                    }
                }
                else
                {
                    // No mismatch was found, so the checked files are loaded as the template's
                    // storyboard.
                    UpdateUI();
                    LoadTemplateFile(et.FullPath);
                }

                // The browser reference is dropped once completion has been handled, so a later
                // ReloadTemplate finds no template and returns.
                tbw = null;

            }

            // A transcoding error is reported only while a progress window exists; the message and
            // the close both run on the window's dispatcher.
            if (TranscodingStatus.Error == et.TemplateTranscodingStatus && templateTranscodingProgress != null)
            {
                templateTranscodingProgress.Dispatcher.Invoke((Action)(() =>
                {
                    MessageBox.Show("Error while loading template.", "Template Loading Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    templateTranscodingProgress.Close();

                }));
                tbw = null;

            }
        }

        // This function loads a template file and its storyboard.
        private void LoadTemplateFile(string fileName)
        {
            // Can run on the UI thread (direct load) or on whatever thread raised the progress
            // event. Every UI step therefore either runs directly when CheckAccess is true or is
            // marshalled through Dispatcher.Invoke, starting with this progress window.
            LoadingProgressWindow lpw = null;
            if (this.Dispatcher.CheckAccess())
            {
                lpw = new LoadingProgressWindow("Loading...");
                lpw.Show();
            }
            else
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    lpw = new LoadingProgressWindow("Loading...");
                    lpw.Show();
                }));
            }

            // A fresh directory map means skip-folder choices made for an earlier project or
            // template do not apply to this one.
            fileNameQueryMappedDirectories = new Hashtable();

            // Recorded before parsing, so it stays set even if building the playlist fails.
            currentTemplateDirectory = System.IO.Path.GetDirectoryName(fileName);
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs);
            // The template JSON is parsed once; only building the playlist from it is retried
            // below.
            EditTemplate template = JsonConvert.DeserializeObject<EditTemplate>(sr.ReadToEnd());
            // Makes up to five attempts, one second apart, to turn the template's Playlist into a
            // storyboard. Exceptions inside an attempt are swallowed, and the loop stops at the
            // first non-null playList, which LoadTemplate has cleared beforehand. For example, two
            // failed attempts and a third that succeeds cost about two seconds.
            for (UInt32 tryIter = 0; tryIter < 5; tryIter++)
            {
                try
                {
                    ArrayList deserializedPlayList = new ArrayList();
                    // A missing or empty Playlist leaves an empty ArrayList, which is still passed
                    // on to the serialization object.
                    if (template.Playlist != null && template.Playlist.Length > 0)
                    {
                        deserializedPlayList = Utils.DeserializeJArrayToArrayList(template.Playlist);
                    }


                    CFMediaPlayerSerializationObjectManaged deserializationObject = new CFMediaPlayerSerializationObjectManaged();

                    // Zero counts as success, as with the other native calls in this file; a
                    // serialized object that is not a storyboard assigns nothing, and the attempt
                    // is repeated.
                    if (0 == deserializationObject.InitManaged(deserializedPlayList))
                    {
                        if (deserializationObject.GetSerializedType() == typeof(CFMediaPlayerPlayListStoryboardManaged))
                        {
                            // Repeats the teardown done in LoadTemplate, for the case where
                            // playlists are still bound when this point is reached.
                            if (playListAssetEditing != null)
                            {
                                sourceTemporalControl.PlayListAssetEditing = null;
                                if (playList != null)
                                {
                                    playList.ReleaseAssetEditingPlayList(playListAssetEditing);
                                }
                                playListAssetEditing = null;
                            }
                            if (playList != null)
                            {
                                mediaPlayer.SetPlayList(null);
                                playListUIControl.SetPlayList(null);
                                playList = null;
                            }


                            // The serialization object is held through a GCHandle for the duration
                            // of deserialization, and the handle is freed even when the
                            // deserializer throws. The two delegates are passed so the
                            // deserializer can resolve template paths and font properties.
                            GCHandle gch = GCHandle.Alloc(deserializationObject);
                            try
                            {
                                CFMediaPlayerPlayListDeserializerManaged deserializer = new CFMediaPlayerPlayListDeserializerManaged();
                                playList = deserializer.DeserializePlayList(gch.Target as CFMediaPlayerSerializationObjectManaged, templatePathQueryDelegate, fontPropertiesQueryDelegate) as CFMediaPlayerPlayListStoryboardManaged;
                            }
                            catch { }
                            gch.Free();
                        }
                    }
                }
                catch (Exception) { }
                if (playList != null)
                {
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }

            // Even after this message the steps below still run, closing the file and showing the
            // template's name, song and genre.
            if (playList == null)
            {
                MessageBox.Show("Error loading template. Please try again", "Error Loading Template", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // Both branches do the same work, in order: bind and rewind the player, bind and
            // redraw the timeline, set the aspect, update both scrollbars, reset undo, and
            // register for property changes.
            if (this.Dispatcher.CheckAccess())
            {
                if (playList != null)
                {
                    if (mediaPlayer != null)
                    {
                        mediaPlayer.SetPlayList(playList);
                        mediaPlayer.SetNormalizedPlayHeadLocation(0.0);
                        mediaPlayer.RefreshVideo();
                    }

                    if (playListUIControl != null)
                    {
                        playListUIControl.SetPlayList(playList);
                        playListUIControl.Visualize();

                        setAspectControl();

                        UpdatePlayListUIControlScrollBarMinMaxAndThumb();
                        UpdatePlayListUIControlScrollBarVerticalMinMaxAndThumb();
                    }


                    // Undo history is emptied and a first state is pushed, so undo starts from the
                    // freshly loaded template rather than the previous storyboard.
                    undoStack.Clear();
                    PushUndoState(true);
                    playList.AddPlayListPropertiesChangedNotificationRequest(playListPropertiesChangedDelegate);
                }
                sr.Close();
                fs.Close();

                // The stream and the loading window are closed only here, after the UI has been
                // bound.
                lpw.Close();

                bIsEditingTemplate = true;
                currentTemplateFile = fileName;

                TemplateInfoStack.Visibility = Visibility.Visible;

                TemplateNameText.Text = template.TemplateName.ToUpper();
                // Produces lines such as SONG BY BAND from a song title of Song and an artist name
                // of Band.
                TemplateMusicText.Text = template.SongTitle.ToUpper() + " BY " + template.ArtistName.ToUpper();
                TemplateGenreText.Text = template.Genre.ToUpper();

                ExportMenuItem.IsEnabled = true;
            }
            else
            {
                // Runs the same steps as the branch above, on the window's thread, when the load
                // was started from the transcoding progress event.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    if (playList != null)
                    {
                        if (mediaPlayer != null)
                        {
                            mediaPlayer.SetPlayList(playList);
                            mediaPlayer.SetNormalizedPlayHeadLocation(0.0);
                            mediaPlayer.RefreshVideo();
                        }

                        if (playListUIControl != null)
                        {
                            playListUIControl.SetPlayList(playList);
                            playListUIControl.Visualize();

                            setAspectControl();

                            UpdatePlayListUIControlScrollBarMinMaxAndThumb();
                            UpdatePlayListUIControlScrollBarVerticalMinMaxAndThumb();
                        }
                        undoStack.Clear();
                        PushUndoState(true);
                        playList.AddPlayListPropertiesChangedNotificationRequest(playListPropertiesChangedDelegate);
                    }
                    sr.Close();
                    fs.Close();

                    lpw.Close();

                    bIsEditingTemplate = true;
                    currentTemplateFile = fileName;

                    TemplateInfoStack.Visibility = Visibility.Visible;

                    TemplateNameText.Text = template.TemplateName.ToUpper();
                    TemplateMusicText.Text = template.SongTitle.ToUpper() + " BY " + template.ArtistName.ToUpper();
                    TemplateGenreText.Text = template.Genre.ToUpper();

                    ExportMenuItem.IsEnabled = true;
                }));

            }
        }    
        private void InstallTemplates()
        {
        }

        private void InstallTemplatePackage(string fileName)
        {
        }

        #endregion


        #region Missing File / Directory Replacement Code

        /// <summary>
        /// Finds a replacement for a missing file. First it looks up the file's original directory
        /// in the map: a null entry means the folder was skipped and returns null, and a mapped
        /// folder that contains the same file name returns that path. Otherwise, unless skipAll is
        /// set, it asks the user through MissingFileWindow. For example, once a file from folder
        /// old is found under new, a later old\b.mp4 resolves to new\b.mp4 without a prompt,
        /// provided that file exists.
        /// </summary>
        public static string FindMissingFile(string fullpath, Hashtable fileNameQueryMappedDirectories, object item, ref bool skipAll)
        {
            string fileName = System.IO.Path.GetFileName(fullpath);
            string directory = System.IO.Path.GetDirectoryName(fullpath);
            string extension = System.IO.Path.GetExtension(fullpath);

            string newdir = "";
            if (fileNameQueryMappedDirectories.Contains(directory))
            {
                newdir = fileNameQueryMappedDirectories[directory] as string;
                if (newdir == null)
                {
                    // The user chose to skip this folder
                    return null;
                }
                string newPath = System.IO.Path.Combine(newdir, fileName);

                if (File.Exists(newPath))
                {
                    return newPath;
                }
            }

            // Once skipAll has been set through the ref argument, every later call returns null
            // without showing any window.
            if (!skipAll)
            {
                MissingFileWindow mfw = new MissingFileWindow();
                mfw.Topmost = true;
                if (!mfw.SetClipInfo(fullpath, item))
                {
                    return null;     // new file didn't make the aspect cut, we should return null here
                }
                mfw.ShowDialog();
                if (mfw.result == MissingFileReturnResult.SkipFile)
                {
                    return null;
                }
                else if (mfw.result == MissingFileReturnResult.SkipFolder)
                {
                    // A directory that is already mapped holds a non-null value here, so the
                    // indexer replaces it with the skip marker instead of adding a new key.
                    fileNameQueryMappedDirectories[directory] = null;
                    return null;
                }
                else if (mfw.result == MissingFileReturnResult.SkipAll)
                {
                    // The caller's flag is set so the remaining missing files are skipped without
                    // prompts.
                    skipAll = true;
                    return null;
                }
                else if (mfw.result == MissingFileReturnResult.FindFile)
                {
                    System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                    // The filter is built from the missing file's extension; for .mp4 it reads
                    // ".mp4 files (.mp4)|*.mp4".
                    ofd.Filter = extension + " files (" + extension + ")|*" + extension;


                    if (Directory.Exists(directory))
                    {
                        ofd.InitialDirectory = directory;
                    }
                    ofd.Multiselect = false;
                    ofd.FileName = fileName;
                    ofd.Title = "Find file " + fileName;
                    if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        newdir = System.IO.Path.GetDirectoryName(ofd.FileName);

                        // An existing mapping for this directory is left unchanged; the chosen
                        // file is still returned.
                        if (!fileNameQueryMappedDirectories.Contains(directory))
                        {
                            fileNameQueryMappedDirectories.Add(directory, newdir);
                        }
                        return ofd.FileName;
                    }
                    return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Chooses an output path for a converted file. If replacements maps the file's directory
        /// to a folder that exists, the file name is placed there. An unmapped directory leaves an
        /// empty string, which Directory.Exists rejects, so the file falls back to
        /// conversionOutputDirectory.
        /// </summary>
        public string FindMissingDestination(string fullpath, Hashtable replacements)
        {
            string fileName = System.IO.Path.GetFileName(fullpath);
            string directory = System.IO.Path.GetDirectoryName(fullpath);
            string extension = System.IO.Path.GetExtension(fullpath);

            string newdir = "";
            if (replacements.Contains(directory))
            {
                newdir = replacements[directory] as string;
            }
            if (Directory.Exists(newdir))
            {
                return System.IO.Path.Combine(newdir, fileName);
            }

            return System.IO.Path.Combine(conversionOutputDirectory, fileName);
        }
        #endregion


        #region Intel MediaPlayer Handling
        /// <summary>
        /// Converts the border size from device-independent units to device pixels using the main
        /// window's device transform, since the hosted native window is sized in pixels. For
        /// example, 800 by 450 at a factor of 1.5 gives 1200 by 675, with any fraction dropped by
        /// the int cast.
        /// </summary>
        private void mediaPlayerBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.mediaPlayerWindowHost != null)
            {
                Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                double dpiFactorX = m.M11;
                double dpiFactorY = m.M22;
                int BorderWidth = (int)(mediaPlayerBorder.ActualWidth * dpiFactorX);
                int BorderHeight = (int)(mediaPlayerBorder.ActualHeight * dpiFactorY);
                this.mediaPlayerWindowHost.SetWindowSize(BorderWidth, BorderHeight);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Any resize of the hosted window redraws the current frame.
        /// </summary>
        private void mediaPlayerWindowHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.mediaPlayer != null)
            {
                this.mediaPlayer.RefreshVideo();
            }
            e.Handled = true;
        }		
        /// <summary>
        /// Passed to WindowHost as its redraw callback; it does nothing while no player exists.
        /// </summary>
        private void mediaPlayerRefreshVideo()
        {
            if (this.mediaPlayer != null)
            {
                this.mediaPlayer.RefreshVideo();
            }
        }
        /// <summary>
        /// Rebuilds the native video output for the given display type: the old host is disposed, a
        /// new host sized in device pixels is placed in the border, and a visualizer is created on
        /// the host's picture control handle. OpenGL is tried first, with a fallback to the default
        /// Windows visualizer. The mediaPlayer field is used without a null check inside the try,
        /// so if it is missing the exception is swallowed and no visualizer is attached.
        /// </summary>
        private void SetupInternalPlayerWindow(OpenGLPlayerTypes displayType)
        {
            currentOpenGLType = displayType;

            if (mediaPlayerWindowHost != null)
            {
                // We need to clean up existing resources so they are freed up for the new ones
                mediaPlayerWindowHost.Dispose();
                mediaPlayerWindowHost = null;
            }


            Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            double dpiFactorX = m.M11;
            double dpiFactorY = m.M22;

            mediaPlayerWindowHost = new WindowHost(mediaPlayerBorder.ActualWidth * dpiFactorX, mediaPlayerBorder.ActualHeight * dpiFactorY, mediaPlayerRefreshVideo);
            mediaPlayerBorder.Child = mediaPlayerWindowHost;
            mediaPlayerWindowHost.SizeChanged += mediaPlayerWindowHost_SizeChanged;


            //Create OpenGLPlayer and visualizer

            CFMediaPlayerManagedOpenGLSuppliedWindowInitArg openGLArgs = new CFMediaPlayerManagedOpenGLSuppliedWindowInitArg(
                    Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]),
                    mediaPlayerWindowHost.hwndPictureControl
                    );
            try
            {


                // The previous visualizer is removed from the player and disposed before the new
                // one is created.
                if (visualizer != null)
                {
                    mediaPlayer.RemoveMediaPlayerVisualizer(visualizer);
                    visualizer.Dispose();
                    visualizer = null;
                }

                visualizer = new CFMediaPlayerVisualizerManaged();

                // A nonzero result means OpenGL setup failed; the same visualizer object is then
                // initialized as the default Windows visualizer.
                if (visualizer.InitManagedToOpenGLPlayer((int)displayType, openGLArgs) != 0)
                {
                    System.Console.WriteLine("OpenGLPlayer Visualizer failed to Initialize - Attempting to create a default Windows Visualizer");

                    // Let's create a default object by obtaining the init structure from the C-model static function and calling it
                    CFMediaPlayerVisualizerWindowsDefaultInitArgsManaged windowsArgs = new CFMediaPlayerVisualizerWindowsDefaultInitArgsManaged(
                        Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]),
                        mediaPlayerWindowHost.hwndPictureControl
                        );

                    if (visualizer.InitManagedToWindowsDefault(windowsArgs) != 0)
                    {
                        System.Console.WriteLine("Default Windows Visualizer failed to initialize");
                    }
                    else
                    {
                        System.Console.WriteLine("Default Windows Visualizer initialized");
                    }
                }
                else
                {
                    // Apply the onscreen display swap channels setting
                    bool bSwapLeftRight = this.InternalSwapChannelsMenuItem.IsChecked;
                    // The channel swap is applied only when the OpenGL visualizer initialized.
                    this.visualizer.SwapEyes(bSwapLeftRight);
                }

                // MediaPlayer now takes ownership of the visualizer object so it can be disposed by MediaPlayer
                if (visualizer != null && mediaPlayer.AddMediaPlayerVisualizer(visualizer) != 0)
                {
                    System.Console.WriteLine("OpenGL Visualizer failed to be set into the MediaPlayer");
                }
            }
            catch (Exception)
            {
            }
        }


        #endregion



        #region Configuration
        /// <summary>
        /// When the player border loads, the display type is chosen from the combo box: interlaced
        /// gives passive interlaced 3D, page flip gives active page-flip 3D, and anything else, or
        /// no combo box, gives 2D. Audio playback through OpenAL is set up next, and then the
        /// resolution is taken from the quality combo box.
        /// </summary>
        private void mediaPlayerBorder_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // Apply the onscreen display 3D setting

                currentOpenGLType = OpenGLPlayerTypes.Standard2D;
                if (DisplayFormatComboBox != null)
                {
                    if (DisplayFormatComboBox.SelectedItem == ViewMode_Interlaced)
                    {
                        currentOpenGLType = OpenGLPlayerTypes.PassiveInterlacedHorizontal3D;
                    }
                    else if (DisplayFormatComboBox.SelectedItem == ViewMode_PageFlip)
                    {
                        currentOpenGLType = OpenGLPlayerTypes.ActivePageFlip3D;
                    }
                    else
                    {
                        currentOpenGLType = OpenGLPlayerTypes.Standard2D;
                    }
                }
                SetupInternalPlayerWindow(currentOpenGLType);

            }
            catch (Exception) { }

            //Setup the audible playback engine

            try
            {
                audiblizer = new VelsaDex.CFMediaPlayerAudiblizerManaged();
                if (audiblizer.InitManagedToOpenAL() != 0)
                {
                    System.Console.WriteLine("OpenAL failed to Initialize");
                }
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("OpenAL Exception: " + exc.ToString());
            }

            // The audiblizer is handed to the player even when OpenAL initialization reported
            // failure.
            if (mediaPlayer.SetMediaPlayerAudiblizer(audiblizer) != 0)
            {
                System.Console.WriteLine("OpenAL failed to be set into MediaPlayer");
            }

            // Maps combo box index to the player's resolution code: 0 to 5, 1 to 1, 2 to 2, 3 to
            // 3, and anything else to 0. With no combo box, the resolution is left unchanged.
            if (QualityComboBox != null)
            {
                switch (QualityComboBox.SelectedIndex)
                {
                    case 0:
                        mediaPlayer.SetResolution(5);       // Auto
                        break;
                    case 1:
                        mediaPlayer.SetResolution(1);       // Full Res
                        break;
                    case 2:
                        mediaPlayer.SetResolution(2);       // 1/2
                        break;
                    case 3:
                        mediaPlayer.SetResolution(3);       // 1/4
                        break;
                    default:
                        mediaPlayer.SetResolution(0);       // Full Res
                        break;
                }
            }

            mediaPlayer.RefreshVideo();
        }

        #endregion





        #region Import Player Code
        //Resize code
        private void importMediaPlayerWindowHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (importPlayer != null)
            {
                importPlayer.RefreshVideo();
            }
            e.Handled = true;
        }
        /// <summary>
        /// Uses the same device-pixel conversion as the main player border, then also redraws the
        /// import player.
        /// </summary>
        private void importMediaPlayerBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (importMediaPlayerWindowHost != null)
            {
                Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                double dpiFactorX = m.M11;
                double dpiFactorY = m.M22;
                int BorderWidth = (int)(importMediaPlayerBorder.ActualWidth * dpiFactorX);
                int BorderHeight = (int)(importMediaPlayerBorder.ActualHeight * dpiFactorY);
                importMediaPlayerWindowHost.SetWindowSize(BorderWidth, BorderHeight);
            }
            if (importPlayer != null)
            {
                importPlayer.RefreshVideo();
            }

            e.Handled = true;
        }
        private void importMediaPlayerBorder_Loaded(object sender, RoutedEventArgs e)
        {
            CreateNewImportMediaPlayer();
        }

        /// <summary>
        /// The host window is created once and reused, while the import player is replaced on every
        /// call, closing the old one first. The volume is passed as a fraction of the slider range,
        /// so a value of 40 with a maximum of 100 gives 0.4.
        /// </summary>
        private void CreateNewImportMediaPlayer()
        {
            if (importMediaPlayerWindowHost == null)
            {
                Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                double dpiFactorX = m.M11;
                double dpiFactorY = m.M22;
                importMediaPlayerWindowHost = new WindowHost(importMediaPlayerBorder.ActualWidth * dpiFactorX, importMediaPlayerBorder.ActualHeight * dpiFactorY, importMediaPlayerRefreshVideo);
                importMediaPlayerBorder.Child = importMediaPlayerWindowHost;
                importMediaPlayerWindowHost.SizeChanged += importMediaPlayerWindowHost_SizeChanged;
            }
            if (importPlayer != null)
            {
                importPlayer.Close();
                importPlayer = null;
            }
            importPlayer = new IntelPlayer(importMediaPlayerWindowHost.hwndPictureControl);

            importPlayer.SetVolume(VolumeSlider.Value / VolumeSlider.Maximum);
            importPlayer.RefreshVideo();
        }

        private void importMediaPlayerRefreshVideo()
        {
            if (importPlayer != null)
            {
                importPlayer.RefreshVideo();
            }
        }

        /// <summary>
        /// Closes only the open file, keeping the player and its host window for reuse.
        /// </summary>
        private void CloseImportPlayerFile()
        {
            if (importPlayer != null)
            {
                importPlayer.CloseFile();
            }
        }
        #endregion Import Player Code

    }
}
