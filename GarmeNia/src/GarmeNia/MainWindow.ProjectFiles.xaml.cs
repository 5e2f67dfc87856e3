/*
 * Saves, loads and autosaves the window's project as an indented JSON Project document, and keeps
 * the recent-projects menu in step. A save gathers state through CompileCurrentProject; an
 * autosave writes to a .tmp file, checks it with VerifySave against the in-memory lists and
 * playlist, and only then moves it over the autosave file. A load reads the JSON, relocates
 * missing media through FindMissingFile and the fileNameQueryMappedDirectories map, and rebuilds
 * the import, conversion and edit lists and the playlist. It then restores selections, the recent
 * list and a fresh autosave copy. currentProjectName, currentProjectNameAutoSave, recentProjects,
 * autoSaveTimer and the updateInhibit and autosaveInhibit counters are shared by all of these and
 * may be touched from several threads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Microsoft.Win32;



using FirmwareUpdaterLib;

using VelsaDex;

using Ionic.Zip;


using Newtonsoft.Json;
using System.Xml;

namespace GarmeNia
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
        /// <summary>
        /// Removes '_AutoSave(x)' from the project name.
        /// </summary>
        /// <param name="projectName"></param>
        /// <returns></returns>
        string StripAutoSaveFromProjectName(string projectName)
        {
            // Example: "D:\clips\Trip_AutoSave.gcs" loses everything from the last "_AutoSave" in
            // the file name, giving "D:\clips\Trip.gcs"; a name without the suffix is returned
            // unchanged.
            if (!projectName.Contains("_AutoSave"))
                return projectName;

            string projectNamePath = Path.GetDirectoryName(projectName);
            string projectNameNoExt = Path.GetFileNameWithoutExtension(projectName);
            int pos = projectNameNoExt.LastIndexOf("_AutoSave");
            // The extension is always replaced with ".gcs", whatever the autosave file's extension
            // was.
            projectNameNoExt = projectNameNoExt.Remove(pos) + ".gcs";
            return Path.Combine(projectNamePath, projectNameNoExt);
        }

        #region Autosave related functions
        /// <summary>
        /// Resets the autoSaveName based on a few different options.
        /// 
        /// **THIS HAS TO BE CALLED AFTER THE currentProjectName VALUE HAS BEEN CHANGED**
        /// </summary>
        private void ResetAutoSave()
        {
            // The timer is stopped so no autosave can fire while currentProjectNameAutoSave is
            // being replaced; it is restarted once the new name is in place.
            if (autoSaveTimer != null)
                autoSaveTimer.Stop();

            // delete the old autosave file.
            if (File.Exists(currentProjectNameAutoSave))
                File.Delete(currentProjectNameAutoSave);

            // Update the autosave name for a new project.
            if (currentProjectName != null && currentProjectName != "" && File.Exists(currentProjectName))
            {
                string path = Path.GetDirectoryName(currentProjectName);
                // Example: "D:\clips\Trip.gcs" gives "D:\clips\Trip_AutoSave.gcs"; only a project
                // file that exists on disk gets an autosave beside it.
                string fileName = Path.GetFileNameWithoutExtension(currentProjectName) + "_AutoSave" + ".gcs";

                // If the project's directory is gone, the previous autosave name is left as it
                // was.
                if (Directory.Exists(path))
                    currentProjectNameAutoSave = Path.Combine(path, fileName);
            }
            else
            {
                // An unnamed or unsaved project autosaves to "untitled_AutoSave.gcs" in the user's
                // Personal (Documents) folder.
                currentProjectNameAutoSave = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "untitled" + "_AutoSave" + ".gcs");
            }

            if (autoSaveTimer != null)
                autoSaveTimer.Start();
        }

        /// <summary>
        /// Checks all possible autosaves for the current project.
        /// 
        /// **THIS FUNCTION MAY BE CALLED ON NON-UI THREAD(S)**
        /// </summary>
        private void CheckForExistingAutoSaveFile()
		{
			// Stays null unless an autosave is found; the untitled autosave is checked first, then
			// each recent project in list order.
			string autoSavePath = null;

			// This will catch the nameless instance.
			string projectNameNoProject = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "untitled" + "_AutoSave" + ".gcs");

			if (File.Exists(projectNameNoProject))
			{
				autoSavePath = projectNameNoProject;
			}
			else
			{
				// check the recent projects to see if any autosave files exist.
				foreach (string projectPath in recentProjects)
				{
					// The first recent project that has an autosave on disk wins, so later entries
					// are not offered even if they also have one.
					string projectNameAuto = GetAutoSaveNameFromProjectName(projectPath);

					if (File.Exists(projectNameAuto))
					{
						autoSavePath = projectNameAuto;
						break;
					}
				}
			}
			
			if (autoSavePath == null)
				return;

			string projectNameWithoutPath = Path.GetFileNameWithoutExtension(autoSavePath);

            // Invoke blocks until the prompt and any load finish on the UI thread, which is
            // required because MessageBox and the load touch WPF controls.
            this.Dispatcher.Invoke(new Action(() =>
            {
                MessageBoxResult res = MessageBox.Show("An AutoSave file for project \"" + projectNameWithoutPath + "\" has been found. Would you like to load that now?", "AutoSave project found", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (res == MessageBoxResult.Yes)
                {
                    LoadingProgressWindow loader = new LoadingProgressWindow("Loading Project...");
					
					loader.Show();
					
					// Loading the autosave path makes LoadProjectFilesJSON strip the suffix, so
					// the project name becomes the original file rather than the autosave.
					LoadProjectFilesJSON(autoSavePath);
					
					loader.Close();
                }
            }));
        }
        #endregion

        #region Project File I/O methods
        /// <summary>
        /// Marked unsafe because the playlist track counts are returned through pointer
        /// out-parameters.
        /// </summary>
        private unsafe bool VerifySave(string name)
        {
        	// retVal means "the check failed"; it is inverted on return, so true is returned only
        	// when the saved file reads back and its counts agree.
        	bool retVal = false;
        	
        	try
        	{
				Stream input = new FileStream(name, FileMode.Open, FileAccess.Read);
				StreamReader reader = new StreamReader(input);
				// Any read or parse error lands in the catch below and reports the save as bad.
				Project projectFile = (JsonConvert.DeserializeObject<Project>(reader.ReadToEnd()));
				reader.Close();
				input.Close();

				if (projectFile != null)
				{
					if (projectFile.ImportBin != null && projectFile.ConversionBin != null && projectFile.EditBin != null)
					{
						int importCount = projectFile.ImportBin.Count();
						int exportCount = projectFile.ConversionBin.Count();
						int editCount = projectFile.EditBin.Count();

						// The file must hold exactly as many import, conversion and edit entries
						// as the live clipList, conversionQueue and editList.
						if (importCount == clipList.Count && exportCount == conversionQueue.Count && editCount == editList.Count)
						{
							if (playList != null)
							{
								if (projectFile.PlayListObjectArray != null)
								{
									int playListJsonCount = projectFile.PlayListObjectArray.Count();

									int playListActualCount = 0;

									uint playListEntryCountV0 = 0, playListEntryCountA0 = 0, playListEntryCountA1 = 0, playListEntryCountA2 = 0;

									// Only the first visual track and audible tracks 0, 1 and 2
									// are counted; their sum is compared with the serialized
									// playlist length.
									playList.GetNumberOfEntriesInPlayListTrackVisual(0, &playListEntryCountV0);
									playList.GetNumberOfEntriesInPlayListTrackAudible(0, &playListEntryCountA0);
									playList.GetNumberOfEntriesInPlayListTrackAudible(1, &playListEntryCountA1);
									playList.GetNumberOfEntriesInPlayListTrackAudible(2, &playListEntryCountA2);

									playListActualCount = (int)(playListEntryCountV0 + playListEntryCountA0 + playListEntryCountA1 + playListEntryCountA2);

									// Counts are not compared exactly here: the check fails only
									// when one side is empty and the other is not, e.g. 12
									// serialized entries against 0 live entries.
									if ((playListJsonCount > 0 && playListActualCount == 0) || (playListJsonCount == 0 && playListActualCount > 0))
									{
										retVal = true;
									}
									else
									{
										retVal = false;
									}
								}
								else
								{
									retVal = true;
								}
							}
							else
							{
								// With no playlist in memory the file passes regardless of its
								// playlist contents.
								retVal = false;
							}
						}
						else
						{
							retVal = true;
						}
					}
					else
					{
						retVal = true;
					}
				}
				else
				{
					retVal = true;
				}
			}
			catch
			{
				retVal = true;
			}

			return !retVal;
		}

		/// <summary>
		/// Saves the current project to the autosave file.
		/// The autosave file is only replaced once the written file verifies.
		/// </summary>
		private void SaveProjectAuto()
		{
			bool saved = false;
			int saveAttempts = 0;

			// The while acts as a single test: if another autosave has set autosaveInhibit, this
			// call returns at once instead of queuing.
			while (autosaveInhibit > 0)
				return;

			// Waits in 100 ms steps for any load or update holding updateInhibit, such as
			// LoadProjectFilesJSON, before taking the counter itself.
			while (updateInhibit > 0)
				Thread.Sleep(100);		// Keep in mind that this function may be call from many thread contexts.

			// Both counters are held until the end of the method so loads, updates and other
			// autosaves stay out while the file is written.
			updateInhibit++;
			autosaveInhibit = 1;

			// The status text belongs to the UI thread, so it is set directly there and marshalled
			// through its Dispatcher from any other thread.
			if (UpperRightStatusText != null)
			{
				if (UpperRightStatusText.Dispatcher.CheckAccess())
				{
					UpperRightStatusText.Text = "Auto-saving...";
					UpperRightStatusText.Visibility = Visibility.Visible;
				}
				else
				{
					UpperRightStatusText.Dispatcher.Invoke(new Action(() =>
					{
						UpperRightStatusText.Text = "Auto-saving...";
						UpperRightStatusText.Visibility = Visibility.Visible;
					}));
				}
			}


			// Writing to a side file means the last good autosave stays intact until the new one
			// has passed VerifySave.
			string tempProjectNameAutoSave = currentProjectNameAutoSave + ".tmp";

			for (; ; )
			{
				if (File.Exists(tempProjectNameAutoSave))
					File.Delete(tempProjectNameAutoSave);

				// Write errors are swallowed; VerifySave on the written file decides whether the
				// attempt counts.
				try
				{
					SaveProjectFilesJSON(tempProjectNameAutoSave, true);
				}
				catch
				{
				}

				saved = VerifySave(tempProjectNameAutoSave);

				if (saved)
					break;

				if (File.Exists(tempProjectNameAutoSave))
					File.Delete(tempProjectNameAutoSave);

				// saveAttempts starts at zero, so this test is true after the first failed attempt
				// and the loop never reaches the Sleep.
				if (++saveAttempts >= 1)
				{
					break;
				}

				Thread.Sleep(200);
			}

			if (saved)
			{
				// File.Move does not overwrite, so the old autosave is deleted before the verified
				// temp file takes its name.
				if (File.Exists(currentProjectNameAutoSave))
					File.Delete(currentProjectNameAutoSave);

				File.Move(tempProjectNameAutoSave, currentProjectNameAutoSave);
			}
			else
			{
				// On a failed save the project file is moved to a backup name and the last
				// autosave is moved into the project's place before the process ends itself.
				string bakProjectName = GetBakSaveNameFromProjectName(currentProjectNameAutoSave);

				if (File.Exists(bakProjectName))
					File.Delete(bakProjectName);

				// This is a serious failure to save!
				File.Move(currentProjectName, bakProjectName);
				File.Move(currentProjectNameAutoSave, currentProjectName);
				
				Thread.Sleep(100);
				
				// Kill us so we don't screw anything else up if this fails.
				Process.GetCurrentProcess().Kill();
			}
			
			// Reached only after a successful save, since the failure path kills the process.
			if (UpperRightStatusText != null)
			{
				if (UpperRightStatusText.Dispatcher.CheckAccess())
				{
					UpperRightStatusText.Text = "";
					UpperRightStatusText.Visibility = Visibility.Collapsed;
				}
				else
				{
					UpperRightStatusText.Dispatcher.Invoke(new Action(() =>
					{
						UpperRightStatusText.Text = "";
						UpperRightStatusText.Visibility = Visibility.Collapsed;
					}));
				}
			}

			// autosaveInhibit is cleared outright while updateInhibit is decremented, matching how
			// each was taken above.
			autosaveInhibit = 0;
			updateInhibit--;
		}
		/// <summary>
		/// Uses the Windows Forms save dialog; cancelling leaves currentProjectName untouched.
		/// </summary>
		void SaveProjectAs()
		{
			System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog();
			saveDialog.DefaultExt = ".gcs";
			saveDialog.Filter = "JalteTor RalneRio Studio Project Files (*.gcs)|*.gcs";

			if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The name is assigned before saving, so a failed save still leaves the window
				// pointing at the new file name.
				currentProjectName = saveDialog.FileName;
			}
			else
				return;

			if (currentProjectName == null || currentProjectName.Equals(""))
				return;

			try
			{
				// Any exception from the write is reported once and stops the method before the
				// autosave is reset.
				SaveProjectFilesJSON(currentProjectName);
			}
			catch (Exception)
			{
				MessageBox.Show("The project could not be saved.", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			try
			{
				// ResetAutoSave derives the new "_AutoSave" name from the new project path, so the
				// copy below lands beside the new file; copy errors are ignored.
				ResetAutoSave();

				// create a local copy of the project.
				System.IO.File.Copy(currentProjectName, currentProjectNameAutoSave);
			}
			catch (Exception)
			{
			}
		}
		#endregion


		void SaveProjectFilesJSON(string fileLocation)
		{
			// Manual saves show the progress window and update the recent list; autosaves pass
			// true to skip both.
			SaveProjectFilesJSON(fileLocation, false);
		}
		void SaveProjectFilesJSON(string fileLocation, bool autosave)
		{
			LoadingProgressWindow loader = null;

			// The current modal window is remembered so it can be restored after the progress
			// window closes.
			Window prevModalWindow = modalWindow;

			if (!autosave)
			{
				loader = new LoadingProgressWindow("Saving...");
				modalWindow = loader;
				loader.Show();
			}

			// FileMode.Create truncates an existing file, so a failure part way through leaves a
			// partial file at fileLocation.
			Stream output = new FileStream(fileLocation, FileMode.Create, FileAccess.ReadWrite);
			StreamWriter writer = new StreamWriter(output);
			
			// The target path is passed in, so the compiled project can record where it was saved;
			// the load later compares this against where it is opened.
			Project projectFile = CompileCurrentProject(fileLocation);

			writer.Write(JsonConvert.SerializeObject(projectFile, Newtonsoft.Json.Formatting.Indented));
			writer.Close();
			output.Close();

			if (!autosave)
			{
				// Now update the recentProjects list.
				if (recentProjects.Contains(fileLocation))
				{
					// An existing entry is removed and re-added at the end, so index 0 is always
					// the oldest and the last entry the most recent.
					recentProjects.Remove(fileLocation);
				}
				else if (recentProjects.Count > MAX_RECENT_PROJECTS)
				{
					// Only new paths trim the oldest entry, and only when the list is already
					// above MAX_RECENT_PROJECTS.
					recentProjects.RemoveAt(0);
				}

				recentProjects.Add(fileLocation);

				// Update the recent list.
				UpdateRecentProjectsMenuItem();

				// Save the applicationSettings file.
				SaveApplicationSettings();
			}

			if (loader != null)
			{
				loader.Close();
				modalWindow = prevModalWindow;
			}
		}

		void LoadProject()
		{
			// Anything in the lists or a non-empty playlist counts as unsaved work worth prompting
			// about.
			if (clipList.Count > 0 || editList.Count > 0 || conversionQueue.Count > 0 ||
				(playList != null && !playList.IsEmpty()))
			{
				MessageBoxResult result = MessageBox.Show("Do you wish to save your existing project first?", "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if (result == MessageBoxResult.Cancel)
				{
					return;
				}
				else if (result == MessageBoxResult.Yes)
				{
					// A save that reports failure cancels the open so the current work is not
					// cleared.
					if (!SaveProject())
						return;
				}
			}
			System.Windows.Forms.OpenFileDialog loadDialog = new System.Windows.Forms.OpenFileDialog();
			loadDialog.AutoUpgradeEnabled = true;
			loadDialog.DereferenceLinks = true;
			loadDialog.Filter = "JalteTor Studio Project Files (*.gcs)|*.gcs";


			if (loadDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				this.Cursor = System.Windows.Input.Cursors.Wait;
				// A fresh map per open, since LoadProjectFilesJSON adds directory mappings with
				// Hashtable.Add, which throws on a duplicate key.
				fileNameQueryMappedDirectories = new Hashtable();

				LoadingProgressWindow loader = new LoadingProgressWindow("Loading...");
				loader.Show();

				// The lists are cleared before the load so its items are not appended to the old
				// project's.
				clipList.Clear();
				editList.Clear();
				conversionQueue.Clear();

				currentProjectName = loadDialog.FileName;
				try
				{
					// A load error still leaves whatever was loaded before the failure in the
					// lists.
					LoadProjectFilesJSON(currentProjectName);
					
					ExportMenuItem.IsEnabled = true;
				}
				catch
				{
					this.Cursor = System.Windows.Input.Cursors.Arrow;
					System.Windows.MessageBox.Show("Error while loading project. Some or all of the project may not have loaded.", "Loading Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}

				this.Cursor = System.Windows.Input.Cursors.Arrow;
				
				UpdateUI();

				loader.Close();

				// Force the pointing finger to the first item.
				if (currentState == WorkflowState.S_EDIT && EditListBox.SelectedItems.Count > 0)
				{
					EditListBox.Focus();

					// ContainerFromIndex returns null when the item's container has not been
					// generated yet; a layout pass is forced then, and focus goes to the item only
					// when a container was found.
					ListBoxItem selectedItem = (ListBoxItem)EditListBox.ItemContainerGenerator.ContainerFromIndex(EditListBox.SelectedIndex);

					if (selectedItem == null && EditListBox.Items.Count > 0)
						EditListBox.UpdateLayout();

					if (selectedItem != null)
						selectedItem.Focus();
				}
				else if (currentState == WorkflowState.S_IMPORT && ImportListBox.SelectedItems.Count > 0)
				{
					ImportListBox.Focus();

					ListBoxItem selectedItem = (ListBoxItem)ImportListBox.ItemContainerGenerator.ContainerFromIndex(ImportListBox.SelectedIndex);

					if (selectedItem == null && ImportListBox.Items.Count > 0)
						ImportListBox.UpdateLayout();

					if (selectedItem != null)
						selectedItem.Focus();
				}
			}
			// Runs whether or not a file was chosen, bringing the main window back to the front
			// after the dialog.
			Activate();
		}

		/// <summary>
		/// Stops autosaving, picks the project or its autosave, and rebuilds every list and the
		/// playlist from the JSON; updateInhibit is held and isLoading set during the rebuild so
		/// autosaves and selection handlers wait.
		/// </summary>
		void LoadProjectFilesJSON(string fileLocation)
		{
			if (autoSaveTimer != null)
				autoSaveTimer.Stop();

            // Whether given the project or its autosave, currentProjectName ends up as the real
            // project path.
            currentProjectName = StripAutoSaveFromProjectName(fileLocation);
			
			// Check for the existence of an autosave before we load the actual project. We don't want to wipe out the autosave.
			string projectNameAutoSave = GetAutoSaveNameFromProjectName(currentProjectName);

			// The prompt is skipped when the caller already asked for the autosave itself.
			if (projectNameAutoSave != fileLocation && File.Exists(projectNameAutoSave))
			{
                if (this.Dispatcher.CheckAccess())
                {
					MessageBoxResult res = MessageBox.Show("An AutoSave version of this project was found, suggesting Studio did not shut down properly.\nWould you like to load the last AutoSave version?", "AutoSave found", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			
					if (res == MessageBoxResult.Yes)
					{
						fileLocation = projectNameAutoSave;
					}
					else if (res == MessageBoxResult.Cancel)
					{
						// Cancel aborts the load; with the name cleared, ResetAutoSave moves
						// autosaving to the untitled file and restarts the timer.
						currentProjectName = null;
						ResetAutoSave();
						return;
					}
                }
                else
                {
                    // Off the UI thread only Yes changes the file; No and Cancel both load the
                    // requested file.
                    this.Dispatcher.Invoke(new Action(() =>
					{
						MessageBoxResult res = MessageBox.Show("An AutoSave version of this project was found, suggesting Studio did not shut down properly.\nWould you like to load the last AutoSave version?", "AutoSave found", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			
						if (res == MessageBoxResult.Yes)
						{
							fileLocation = projectNameAutoSave;
						}
                    }));
                }
			}
			Stream input = new FileStream(fileLocation, FileMode.Open, FileAccess.Read);
			StreamReader reader = new StreamReader(input);
			Project projectFile = (JsonConvert.DeserializeObject<Project>(reader.ReadToEnd()));
			reader.Close();
			input.Close();
			// From here until the selections are restored, autosaves wait on updateInhibit and
			// isLoading marks the rebuild.
			isLoading = true;
			updateInhibit++;

			List<SerialImportItem> missingList = new List<SerialImportItem>();
			List<SerialConversionItem> missingConvList1 = new List<SerialConversionItem>();
			List<SerialConversionItem> missingConvList2 = new List<SerialConversionItem>();
			List<SerialEditItem> missingEditList = new List<SerialEditItem>();
			bool bProxyGoneTransient = false;


			// Example: a project saved as "E:\old\p.gcs" and opened as "F:\new\p.gcs" maps
			// "E:\old" to "F:\new", letting FindMissingFile look for moved media beside the
			// project.
			if (projectFile.savedpath.Length > 0 && Path.GetDirectoryName(fileLocation) != Path.GetDirectoryName(projectFile.savedpath))
			{
				fileNameQueryMappedDirectories.Add(Path.GetDirectoryName(projectFile.savedpath), Path.GetDirectoryName(fileLocation));
			}

			if (projectFile.ImportBin != null)
			{
				foreach (object obj in projectFile.ImportBin)
				{
					SerialImportItem importItem = JsonConvert.DeserializeObject<SerialImportItem>(obj.ToString());
					// Built only to give FindMissingFile the item it is resolving; the item added
					// to clipList is rebuilt below from the updated paths.
					ImportItem clip = new ImportItem(importItem);
					bool bFoundValidPath = false;

					string srcPath = "";
					// Every path must exist or be relocated; the first one that cannot is recorded
					// in missingList and the whole item is dropped. An item with no paths is
					// dropped without being recorded.
					for (int i = 0; i < importItem.Path.Length; i++)
					{
						srcPath = importItem.Path[i];
						// File doesn't currently exist, try to find it.
						if (!File.Exists(srcPath))
						{
							// bProxyGoneTransient is passed by reference and decides later whether
							// the playlist is deserialized with the file-name delegate.
							string newPath = FindMissingFile(srcPath, fileNameQueryMappedDirectories, clip, ref bProxyGoneTransient);

							if (newPath == null || File.Exists(newPath) == false)
							{
								missingList.Add(importItem);
								bFoundValidPath = false;
								break;
							}
							else
							{
								// The found path is written back into the serial item so the
								// rebuilt ImportItem uses it.
								srcPath = importItem.Path[i] = newPath;
								bFoundValidPath = true;
							}
						}
						else
						{
							bFoundValidPath = true;
						}
					}

					if (bFoundValidPath)
					{
						ImportItem possibleClip = new ImportItem(importItem);
						clipList.Add(possibleClip);
					}
				}
			}

			if (projectFile.ConversionBin != null)
			{
				foreach (object obj in projectFile.ConversionBin)
				{
					SerialConversionItem cItem = JsonConvert.DeserializeObject<SerialConversionItem>(obj.ToString());
					ConversionItem clip = new ConversionItem(cItem);
					bool bFoundValidPath = false;

					string srcPath = "";
					for (int i = 0; i < cItem.source.Path.Length; i++)
					{
						srcPath = cItem.source.Path[i];
						if (!File.Exists(srcPath))
						{
							// Conversion items are resolved like import items, but against the
							// source item inside the ConversionItem.
							string newPath = FindMissingFile(srcPath, fileNameQueryMappedDirectories, clip.sourceItem, ref bProxyGoneTransient);

							if (newPath == null || File.Exists(newPath) == false)
							{
								missingConvList1.Add(cItem);
								bFoundValidPath = false;
								break;
							}
							else
							{
								cItem.source.Path[i] = newPath;
								bFoundValidPath = true;
							}
						}
						else
						{
							bFoundValidPath = true;
						}
					}

					// Locate missing Destination directory (not files)!
					if (bFoundValidPath && !Directory.Exists(Path.GetDirectoryName(cItem.destinationpath)))
					{
						string newPath = FindMissingDestination(cItem.destinationpath, fileNameQueryMappedDirectories);

						if (newPath == null)
						{
							missingConvList2.Add(cItem);
							bFoundValidPath = false;
						}
						else
						{
							cItem.destinationpath = newPath;
							bFoundValidPath = true;
						}
					}

					if (bFoundValidPath)
					{
						// Rebuilt from cItem so the relocated source and destination paths are
						// used.
						ConversionItem possibleClip = new ConversionItem(cItem);
						conversionQueue.Add(possibleClip);
					}
				}
			}

			try
			{
				if (projectFile.EditBin != null)
				{
					foreach (object obj in projectFile.EditBin)
					{
						bool bFoundValidPath = false;

						SerialEditItem eItem = JsonConvert.DeserializeObject<SerialEditItem>(obj.ToString());

						// Title items have no media file, so they are added without path checks
						// and without an icon.
						if (eItem.itemType == EditItemType.Title)
						{
							EditItem clip = new EditItem(eItem, fileNameQueryDelegate, fontPropertiesQueryDelegate);
							clip.icon = null;
							editList.Add(clip);
							continue;
						}

						if (File.Exists(eItem.moviepath))
						{
							bFoundValidPath = true;
						}
						else
						{
							// Built with a null file-name delegate only so FindMissingFile has an
							// item to work on.
							EditItem clip1 = new EditItem(eItem, null, fontPropertiesQueryDelegate);
							string newPath = FindMissingFile(eItem.moviepath, fileNameQueryMappedDirectories, clip1, ref bProxyGoneTransient);

							// Unlike the import and conversion loops, a non-null path is accepted
							// here without checking that the file exists.
							if (newPath == null)
							{
								// That's ok, move on already!  :)
								missingEditList.Add(eItem);
								bFoundValidPath = false;
							}
							else
							{
								eItem.moviepath = newPath;
								bFoundValidPath = true;
							}
						}


						if (bFoundValidPath)
						{
							EditItem clip = new EditItem(eItem, fileNameQueryDelegate, fontPropertiesQueryDelegate);
							editList.Add(clip);
						}
					}
				}
			}
			catch (Exception e)
			{
			}


			try
			{
				if (projectFile.bEditingTemplate)
				{
					bIsEditingTemplate = true;

					currentTemplateFile = projectFile.currentTemplateFile;

					if (!File.Exists(currentTemplateFile))
					{
						// Only templates under a "\AppData\Roaming\JalteTor\Templates" path are
						// relocated; a missing template elsewhere is kept as is.
						if (currentTemplateFile.ToUpper().Contains(("\\AppData\\Roaming\\JalteTor\\Templates".ToUpper())))
						{
							// Example: "C:\Users\X\AppData\Roaming\JalteTor\Templates\Pack\t.xml"
							// gives the folder "...\Templates\Pack", whose parent "...\Templates"
							// becomes junkPath.
							DirectoryInfo foundDirectory = Directory.GetParent(currentTemplateFile);

							string junkPath = foundDirectory.Parent.FullName;
							string properPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"JalteTor\Templates");

							// The old Templates prefix is swapped for the current user's
							// AppData\Roaming\JalteTor\Templates, assuming the file sits one
							// folder below Templates.
							string newPath = currentTemplateFile.Replace(junkPath, properPath);

							if (File.Exists(newPath))
							{
								fileNameQueryMappedDirectories.Add(Path.GetDirectoryName(currentTemplateFile), Path.GetDirectoryName(newPath));
								currentTemplateFile = newPath;
							}
							else
							{
								MessageBox.Show("The template used in creating this project cannot be found." +
											"\nPlease download and install the template '" + projectFile.currentTemplateName + "' before loading this project.");
								// Leaving here releases the load state but skips the playlist,
								// selections, recent list and autosave steps below.
								isLoading = false;
								updateInhibit--;
								return;
							}
						}
					}


					TemplateInfoStack.Visibility = Visibility.Visible;
					TemplateNameText.Text = projectFile.currentTemplateName;
					TemplateMusicText.Text = projectFile.currentTemplateMusic;
					TemplateGenreText.Text = projectFile.currentTemplateGenre;
				}
				else
				{
					bIsEditingTemplate = false;

					TemplateInfoStack.Visibility = Visibility.Collapsed;
					currentTemplateFile = null;
					TemplateNameText.Text = "";
					TemplateMusicText.Text = "";
					TemplateGenreText.Text = "";
				}


				// Once the template browser has been shown in either the app or the project it
				// stays marked; a tutorial stays hidden once either side has turned it off.
				bHasShownTemplateBrowser = (bHasShownTemplateBrowser || projectFile.bHasShownTemplateBrowser);
				bShowImportTutorial = (bShowImportTutorial && projectFile.bShowImportTutorial);
				bShowTemplateTutorial = (bShowTemplateTutorial && projectFile.bShowTemplateTutorial);
				
				ArrayList serialPlayList = new ArrayList();

				// The JSON object array is preferred; the binary array is only read when no JSON
				// playlist is present.
				if (projectFile.PlayListObjectArray != null && projectFile.PlayListObjectArray.Length > 0)
				{
					serialPlayList = Utils.DeserializeJArrayToArrayList(projectFile.PlayListObjectArray);
				}
				else if (projectFile.PlayListByteArray != null && projectFile.PlayListByteArray.Length > 0)
				{
					BinaryFormatter binaryFormatter = new BinaryFormatter();
					binaryFormatter.Binder = new PlayListSerializationBinder();

					using (MemoryStream stream = new MemoryStream(projectFile.PlayListByteArray))
					{
						serialPlayList = (ArrayList)binaryFormatter.Deserialize(stream);
					}
				}

				CFMediaPlayerSerializationObjectManaged iPLSO = new CFMediaPlayerSerializationObjectManaged();

				// The playlist is replaced only when the serialized data initializes (returns 0)
				// and describes a storyboard playlist; otherwise the current one is kept.
				if (iPLSO.InitManaged(serialPlayList) == 0 && iPLSO.GetSerializedType() == typeof(CFMediaPlayerPlayListStoryboardManaged))
				{
					// The asset-editing playlist is released through the old playlist before that
					// playlist is dropped, and detached from the temporal control first.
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
						// The player and playlist control let go of the old playlist before the
						// new one is built.
						mediaPlayer.SetPlayList(null);
						playListUIControl.SetPlayList(null);
						
						playList = null;
					}
					
					CFMediaPlayerPlayListDeserializerManaged iPLDSM = new CFMediaPlayerPlayListDeserializerManaged();

					// When proxy media was found to be gone, the playlist is built without the
					// file-name delegate.
					if (bProxyGoneTransient)
					{
						playList = iPLDSM.DeserializePlayList(iPLSO, null, fontPropertiesQueryDelegate) as CFMediaPlayerPlayListStoryboardManaged;
					}
					else
					{
						playList = iPLDSM.DeserializePlayList(iPLSO, fileNameQueryDelegate, fontPropertiesQueryDelegate) as CFMediaPlayerPlayListStoryboardManaged;
					}
					
					if (playList == null)
					{
						MessageBox.Show("Error parsing playlist.", "Error Parsing PlayList", MessageBoxButton.OK, MessageBoxImage.Error);
					}
					else
					{
						if (mediaPlayer != null)
						{
							mediaPlayer.SetPlayList(playList);
							mediaPlayer.SetNormalizedPlayHeadLocation(0);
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

						// The undo history starts over with the loaded playlist as its first
						// state.
						undoStack.Clear();
						PushUndoState(true);

						playList.AddPlayListPropertiesChangedNotificationRequest(playListPropertiesChangedDelegate);
					}
				}
			}
			catch (Exception e)
			{
			}

			// Selections are restored while isLoading is still set; selectionChanged is checked so
			// the edit selection handling runs once here.
			ImportListBox.SelectedIndex = projectFile.selectedimportclip;
			EditListBox.SelectedIndex = projectFile.selectededitclip;
			if (selectionChanged)
			{
				handleEditBoxSelectionChange();
			}
			ConversionListBox.SelectedIndex = projectFile.selectedexportclip;
			isLoading = false;
			updateInhibit--;

			// activepage is cast straight to WorkflowState; values outside S_IMPORT, S_EDIT and
			// S_EXPORT fall through the switch with no change.
			currentState = (WorkflowState)projectFile.activepage;

			switch (currentState)
			{
				case WorkflowState.S_IMPORT:
					// The import room selects, in order: the saved import clip, the saved export
					// clip, the first import clip, the first conversion clip.
					if (ImportListBox.SelectedIndex >= 0)
					{
						ImportListBox.SelectedIndex = projectFile.selectedimportclip;
					}
					else if (ConversionListBox.SelectedIndex >= 0)
					{
						ConversionListBox.SelectedIndex = projectFile.selectedexportclip;
					}
					else if (ImportListBox.Items.Count > 0)
					{
						ImportListBox.SelectedIndex = 0;
					}
					else if (ConversionListBox.Items.Count > 0)
					{
						ConversionListBox.SelectedIndex = 0;
					}
					break;

				case WorkflowState.S_EDIT:
					// Reapplied after isLoading is cleared so the edit room's selection handling
					// runs for the saved clip.
					EditListBox.SelectedIndex = projectFile.selectededitclip;
					if (selectionChanged)
					{
						handleEditBoxSelectionChange();
					}
					break;

				case WorkflowState.S_EXPORT:
					break;
			}

			// A full list drops its oldest entry; otherwise an existing copy of the path is
			// removed, and the path is then appended as most recent.
			if (recentProjects.Count >= MAX_RECENT_PROJECTS)
			{
				recentProjects.RemoveAt(0);
			}
			else if (recentProjects.Contains(currentProjectName))
			{
				recentProjects.Remove(currentProjectName);
			}
			recentProjects.Add(currentProjectName);

			UpdateRecentProjectsMenuItem();

			// Restarts autosaving under a name derived from the loaded project and deletes the
			// previous autosave file.
			ResetAutoSave();

			// ResetAutoSave leaves the name unchanged when the project file or its directory is
			// missing, so it is derived again here.
			if (currentProjectNameAutoSave == null || currentProjectNameAutoSave == "")
			{
				// Old dated projects might need to derive the autosave file name.
				currentProjectNameAutoSave = GetAutoSaveNameFromProjectName(currentProjectName);
			}

			try
			{
				// Seeds the autosave with the project as loaded; errors, such as an existing
				// autosave file, are ignored.
				System.IO.File.Copy(currentProjectName, currentProjectNameAutoSave);
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Loads the JSON file created by the promo browser import plugin
		/// </summary>
		/// <param name="filePath"></param>
		void LoadImporterJSONFile(string filePath)
		{
			if (!File.Exists(filePath))
				return;

			StreamReader streamReader = null;
			List<String> importedFiles = null;

			try
			{
				// The file is read as UTF-16 (Encoding.Unicode) and must hold a JSON array of file
				// paths.
				streamReader = new StreamReader(filePath, Encoding.Unicode);
				// A null or unparsable result ends up in the catch and the method returns without
				// importing.
				importedFiles = JsonConvert.DeserializeObject<List<String>>(streamReader.ReadToEnd());

				// if none of the files are valid, do not continue
				if (importedFiles.Count == 0)
					return;
			}
			catch
			{
				return;
			}

			// With existing work, Yes starts a new project, No adds the files to the current one
			// and Cancel leaves everything as is.
			if (clipList.Count > 0 || editList.Count > 0 || conversionQueue.Count > 0 ||
				(playList != null && !playList.IsEmpty()))
			{
				MessageBoxResult result = MessageBox.Show("Do you wish to create a new project for the imported files?\n'No' will add them to your existing project.", "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if (result == MessageBoxResult.Cancel)
				{
					return;
				}
				else if (result == MessageBoxResult.Yes)
				{
					NewProject();
				}
			}

			// On the UI thread the files are added to the import room and that room is shown; from
			// another thread the files are added through the dispatcher without switching rooms.
			if (this.Dispatcher.CheckAccess())
			{
				LoadingProgressWindow loader = new LoadingProgressWindow();
				loader.Show();

				AddFiles(importedFiles.ToArray(), WorkflowState.S_IMPORT);

				loader.Close();

				LoadImportRoom();
			}
			else
			{
				this.Dispatcher.Invoke(new Action(() =>
					{
						LoadingProgressWindow loader = new LoadingProgressWindow();
						loader.Show();

						AddFiles(importedFiles.ToArray());

						loader.Close();
					}));
			}

			try
			{
				// The reader still holds the file open, so it is closed before the import file is
				// deleted; errors here are ignored.
				streamReader.Close();

				File.Delete(filePath);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Rebuilds the Recent Projects submenu from recentProjects, disabling it when the list is
		/// empty.
		/// </summary>
		void UpdateRecentProjectsMenuItem()
		{
			RecentProjectsMenuItem.Items.Clear();

			if (recentProjects.Count == 0)
			{
				RecentProjectsMenuItem.IsEnabled = false;
				return;
			}

			RecentProjectsMenuItem.IsEnabled = true;

			// The list is stored oldest first, so it is walked in reverse to show the newest
			// project at the top.
			foreach (String projectPath in Enumerable.Reverse(recentProjects))
			{
				// Paths whose files no longer exist are hidden from the menu but kept in
				// recentProjects.
				if (!System.IO.File.Exists(projectPath))
					continue;

				MenuItem item = new MenuItem();
				item.Header = System.IO.Path.GetFileNameWithoutExtension(projectPath);
				item.Tag = projectPath;
				item.Click += RecentProjectsMenuItemClick;
				RecentProjectsMenuItem.Items.Add(item);
			}

			// The separator and "Clear Menu" are added whenever the list is non-empty, even if
			// every entry was hidden.
			RecentProjectsMenuItem.Items.Add(new Separator());

			MenuItem itemClear = new MenuItem();
			itemClear.Header = "Clear Menu";
			itemClear.Tag = "clear";
			itemClear.Click += ClearProjectMenuItemClick;
			RecentProjectsMenuItem.Items.Add(itemClear);
		}

		void ClearProjectMenuItemClick(object sender, RoutedEventArgs e)
		{
			// Rebuilding the menu with an empty list disables the submenu.
			recentProjects.Clear();
			UpdateRecentProjectsMenuItem();
		}
	}
}
