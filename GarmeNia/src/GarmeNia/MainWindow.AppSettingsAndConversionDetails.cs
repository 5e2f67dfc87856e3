/*
 * Saves and restores the main window's layout, folders, mux settings and panel states as JSON in a
 * JalteTor folder under the roaming application-data folder. If the JSON cannot be read or
 * applied, an older line-per-value text layout is parsed instead. Window moves are checked against
 * the primary monitor, and crossing on or off it makes ScreenChanged rebuild the secondary OpenGL
 * output or reload the import player. Activation flips a registry DWORD. The conversion details
 * panel is filled from a ConversionItem's own settings or from an ImportItem plus the window-wide
 * muxSettings. Undo and redo act only in edit state.
 */
using VelsaDex;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace GarmeNia
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		#region Load Save
		/// <summary>
		/// Writes the current window and UI state as indented JSON to "appsettings" under
		/// %APPDATA%\JalteTor, replacing any earlier file. Every failure is swallowed, so a settings
		/// write never interrupts the caller.
		/// </summary>
		private void SaveApplicationSettings()
		{
			try
			{
				// Does the JalteTor folder exist in appdata
				string jalteTorFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + "JalteTor";
				// The folder is created only when it is missing, so the first save on a new
				// profile makes it before the file is opened.
				if (!Directory.Exists(jalteTorFolder))
				{
					Directory.CreateDirectory(jalteTorFolder);
				}

				// Create a new stream for the appsettings file
				FileStream Filestream = new FileStream(jalteTorFolder + "\\" + "appsettings", FileMode.Create, FileAccess.ReadWrite);
				StreamWriter Writer = new StreamWriter(Filestream);

				// ToArray copies the list into a new array, so later changes to recentProjects do
				// not change the object being serialized.
				appSettings.recentProjects = recentProjects.ToArray();
				appSettings.windowHeight = this.Height;
				appSettings.windowWidth = this.Width;
				appSettings.windowLeft = this.Left;
				appSettings.windowTop = this.Top;
				appSettings.windowState = this.WindowState;
				// In edit state the live RightColumn width is saved. Otherwise the cached
				// editRightColumnWidth is saved. LoadApplicationSettings restores only into that
				// cache and never into the column, so the value passes through the field both
				// ways.
				if (currentState == WorkflowState.S_EDIT)
				{
					appSettings.rightColumnWidth = RightColumn.Width.Value;
				}
				else
				{
					appSettings.rightColumnWidth = editRightColumnWidth;
				}
				// Only the numeric Value of each GridLength is kept, not its unit type. On load,
				// each row is rebuilt with the one-argument GridLength constructor, which gives a
				// pixel length.
				appSettings.globalControlsHeight = AMGlobalRow.Height.Value;
				appSettings.presetsHeight = AMPresetsRow.Height.Value;
				appSettings.importInputDirectory = importInputDirectory;
				appSettings.editInputDirectory = editInputDirectory;
				appSettings.exportOutputDirectory = exportOutputDirectory;
				appSettings.outputDirectory = conversionOutputDirectory;
				appSettings.qualityIndex = QualityComboBox.SelectedIndex;
				appSettings.confirmReset = bConfirm;
				// This stores the same muxSettings object the window uses, so the serialized mux
				// settings are its current values at save time.
				appSettings.muxSettings = muxSettings;
				appSettings.expandVF = ExpandVF.IsExpanded;
				appSettings.expandAF = ExpandAF.IsExpanded;
				appSettings.expandWS = ExpandWS.IsExpanded;
				appSettings.expandWB = ExpandWB.IsExpanded;
				appSettings.expandPR = ExpandPR.IsExpanded;
				appSettings.expandFR = ExpandFR.IsExpanded;
				appSettings.expand3D = Expand3D.IsExpanded;
				appSettings.expandLK = ExpandLK.IsExpanded;
				appSettings.volume = VolumeSlider.Value;
				// launchWindow is always written as false. The loader does not read it back and
				// also forces bLaunchWindow to false.
				appSettings.launchWindow = false;
				appSettings.templateBrowser = bShowTemplateBrowser;
				appSettings.templateTutorial = bShowTemplateTutorial;
				appSettings.importTutorial = bShowImportTutorial;
				appSettings.gdaPrompt = bShowGdaPrompt;
				// The internal swap value is read only from SwapChannels_Interlaced_Internal. On
				// load it is written to that control and to InternalSwapChannelsMenuItem.
				appSettings.SwapEyesInteral = SwapChannels_Interlaced_Internal.IsChecked;
				appSettings.SwapEyesExternal = SecondarySwapChannelsMenuItem.IsChecked;

				// The whole appSettings object is serialized, nested muxSettings and export
				// settings included, as indented JSON.
				string settings = JsonConvert.SerializeObject(appSettings, Formatting.Indented);
				Writer.Write(settings);

				// Closing the StreamWriter flushes its buffer and also closes the FileStream
				// beneath it, so the later FileStream.Close has nothing left to do.
				Writer.Close();

				Filestream.Close();
			}

			catch (Exception)
			{
			}

		}

		/// <summary>
		/// Reads the file that SaveApplicationSettings writes and pushes each value into fields and
		/// controls. JSON is tried first, and the legacy text parser below runs only if that block
		/// throws. Every exception is swallowed. The recent-projects menu is rebuilt at the end on
		/// every path except the early returns.
		/// </summary>
		void LoadApplicationSettings()
		{
			try
			{
				string jalteTorFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + "JalteTor";
				string sSettingsFile = jalteTorFolder + "\\" + "appsettings";
				// When no settings file exists the method returns here, so all current values stay
				// as they are and the recent-projects menu refresh at the end is skipped too.
				if (!File.Exists(sSettingsFile))
				{
					return;
				}

				FileStream Filestream = new FileStream(sSettingsFile, FileMode.Open, FileAccess.Read);
				if (Filestream == null)
				{
					return;
				}

				StreamReader Reader = new StreamReader(Filestream);
				if (Reader == null)
				{
					return;
				}

				// Any exception from here to the end of this block, including one thrown while
				// applying values after a good parse, sends control to the legacy reader. Values
				// applied before the throw stay applied.
				try
				{
					string settings = Reader.ReadToEnd();
					// appSettings is replaced wholesale, so fields missing from an older JSON file
					// take the defaults of a freshly built AppSettings.
					appSettings = JsonConvert.DeserializeObject<AppSettings>(settings);

					// After this, muxSettings and appSettings.muxSettings are the same object, so
					// edits made through muxSettings are what the next save writes.
					muxSettings = appSettings.muxSettings;

					// Copy over down from an old config file
					if (appSettings.exportVideoSettings == null)
					{
						appSettings.exportVideoSettings = new ExportVideoSettings();
						// An older file without export video settings gets one seeded with the
						// general export folder, so the video export folder starts where exports
						// last went.
						appSettings.exportVideoSettings.exportVideoDirectory = appSettings.exportOutputDirectory;
					}
					if (appSettings.exportStillSettings == null)
					{
						appSettings.exportStillSettings = new ExportStillSettings();
						appSettings.exportStillSettings.exportStillDirectory = appSettings.exportOutputDirectory;
					}

					// If the file has no recentProjects array, the List constructor gets null and
					// throws ArgumentNullException, which diverts to the legacy reader.
					recentProjects = new List<string>(appSettings.recentProjects.AsEnumerable<string>());

					WindowState = appSettings.windowState;
					Width = appSettings.windowWidth;
					Height = appSettings.windowHeight;
					Left = appSettings.windowLeft;
					Top = appSettings.windowTop;

					// Only the cached edit width is set here. RightColumn itself is left alone.
					editRightColumnWidth = appSettings.rightColumnWidth;
					AMGlobalRow.Height = new GridLength(appSettings.globalControlsHeight);
					AMPresetsRow.Height = new GridLength(appSettings.presetsHeight);

					importInputDirectory = appSettings.importInputDirectory;
					editInputDirectory = appSettings.editInputDirectory;
					exportOutputDirectory = appSettings.exportOutputDirectory;
					conversionOutputDirectory = appSettings.outputDirectory;
					// Each control is null-checked before use, so this JSON path does not throw
					// when one of these controls is null.
					if (QualityComboBox != null)
					{
						QualityComboBox.SelectedIndex = appSettings.qualityIndex;
					}
					// Hack around for a bug where the settings from 
					// last time and VMX initial start were 
					// incompatbile
					if (AspectComboBox != null)
					{
						AspectComboBox.SelectedIndex = 4;
					}
					bConfirm = appSettings.confirmReset;					
					// This is forced to false whatever the file holds, matching the constant the
					// save writes.
					bLaunchWindow = false;
					bShowTemplateBrowser = appSettings.templateBrowser;
					bShowTemplateTutorial = appSettings.templateTutorial;
					bShowImportTutorial = appSettings.importTutorial;
					bShowGdaPrompt = appSettings.gdaPrompt;

					// In a chained assignment the same saved value lands first on
					// SwapChannels_Interlaced_Internal and then on InternalSwapChannelsMenuItem,
					// so both show the same state.
					InternalSwapChannelsMenuItem.IsChecked = SwapChannels_Interlaced_Internal.IsChecked = appSettings.SwapEyesInteral;
					SecondarySwapChannelsMenuItem.IsChecked = appSettings.SwapEyesExternal;

					// Update the visualizers with the saved values
					if (visualizer != null)
					{
						visualizer.SwapEyes(InternalSwapChannelsMenuItem.IsChecked);
					}
					if (visualizerSecondaryFullscreen != null)
					{
						visualizerSecondaryFullscreen.SwapEyes(SecondarySwapChannelsMenuItem.IsChecked);
					}

					// Each expander is restored separately. A null expander is skipped, and the
					// others are still restored.
					if (ExpandVF != null)
					{
						ExpandVF.IsExpanded = appSettings.expandVF;
					}
					if (ExpandAF != null)
					{
						ExpandAF.IsExpanded = appSettings.expandAF;
					}
					if (ExpandWS != null)
					{
						ExpandWS.IsExpanded = appSettings.expandWS;
					}
					if (ExpandWB != null)
					{
						ExpandWB.IsExpanded = appSettings.expandWB;
					}
					if (ExpandPR != null)
					{
						ExpandPR.IsExpanded = appSettings.expandPR;
					}
					if (ExpandFR != null)
					{
						ExpandFR.IsExpanded = appSettings.expandFR;
					}
					if (ExpandLK != null)
					{
						ExpandLK.IsExpanded = appSettings.expandLK;
					}
					if (Expand3D != null)
					{
						Expand3D.IsExpanded = appSettings.expand3D;
					}
					if (VolumeSlider != null)
					{
						VolumeSlider.Value = appSettings.volume;
					}
				}
				catch
				{
					// Line-per-value layout: width, height, left, top, state, four directories,
					// quality index, confirm flag, then mux settings only when the remember flag
					// is true, then the expander block. The stream is rewound after ReadToEnd so
					// these ReadLine calls start from the first line of the file.
					try
					{
						Filestream.Seek(0, SeekOrigin.Begin);
						// ReadToEnd left text in the reader's internal buffer. Without discarding
						// it, ReadLine would keep returning buffered data instead of reading again
						// from the rewound stream.
						Reader.DiscardBufferedData();
						// Convert.ToInt32 turns a null line, which means end of file, into 0. A
						// non-numeric line throws FormatException, which the catch below swallows,
						// so parsing stops there with earlier values already applied.
						Width = Convert.ToInt32(Reader.ReadLine());
						Height = Convert.ToInt32(Reader.ReadLine());
						Left = Convert.ToInt32(Reader.ReadLine());
						Top = Convert.ToInt32(Reader.ReadLine());

						string szMaximized = Reader.ReadLine();
						// A file shorter than five lines gives null here, and Equals then throws
						// into the silent catch. Any text other than "Maximized", in any letter
						// case, restores a Normal window.
						if (szMaximized.Equals("Maximized", StringComparison.OrdinalIgnoreCase))
						{
							WindowState = System.Windows.WindowState.Maximized;
						}
						else
						{
							WindowState = System.Windows.WindowState.Normal;
						}

						importInputDirectory = Reader.ReadLine();
						editInputDirectory = Reader.ReadLine();
						exportOutputDirectory = Reader.ReadLine();
						conversionOutputDirectory = Reader.ReadLine();

						QualityComboBox.SelectedIndex = Convert.ToInt32(Reader.ReadLine());
						bConfirm = Convert.ToBoolean(Reader.ReadLine());

						// This flag decides whether twelve more mux lines follow: five booleans,
						// the format name, the size string, the rate, the scale index, the height,
						// the rate index and the quality. When it is false they are absent and the
						// expander count comes next. Values go into the existing muxSettings
						// object.
						muxSettings.bRememberSettings = Convert.ToBoolean(Reader.ReadLine());
						if (muxSettings.bRememberSettings)
						{
							muxSettings.bLeftEyeAudio = Convert.ToBoolean(Reader.ReadLine());
							muxSettings.bMaintainPitch = Convert.ToBoolean(Reader.ReadLine());
							muxSettings.bOverrideRate = Convert.ToBoolean(Reader.ReadLine());
							muxSettings.bOverwriteExisting = Convert.ToBoolean(Reader.ReadLine());
							muxSettings.bScale = Convert.ToBoolean(Reader.ReadLine());
							String szFormat = Reader.ReadLine();
							// A format name other than F_AVI or F_MOV leaves muxSettings.format as
							// it was.
							if (szFormat.Equals("F_AVI", StringComparison.OrdinalIgnoreCase))
							{
								muxSettings.format = FileFormat.F_AVI;
							}
							else if (szFormat.Equals("F_MOV", StringComparison.OrdinalIgnoreCase))
							{
								muxSettings.format = FileFormat.F_MOV;
							}
							muxSettings.newDimensionsString = Reader.ReadLine();
							muxSettings.newRate = Convert.ToSingle(Reader.ReadLine());
							muxSettings.newScaleIndex = Convert.ToUInt32(Reader.ReadLine());
							muxSettings.newHeight = Convert.ToUInt32(Reader.ReadLine());
							muxSettings.rateIndex = Convert.ToInt32(Reader.ReadLine());
							muxSettings.quality = Convert.ToUInt32(Reader.ReadLine());
						}

						// The expander block is applied only when its count line is exactly 6. Six
						// lines follow, in the order WS, 3D, WB, PR, FR, LK, where 0 collapses and
						// any other number expands. Any other count skips them. VF and AF are not
						// restored on this path.
						int iIndex = Convert.ToInt32(Reader.ReadLine());
						if (iIndex == 6)
						{
							if (Convert.ToInt32(Reader.ReadLine()) == 0)
							{
								ExpandWS.IsExpanded = false;
							}
							else
							{
								ExpandWS.IsExpanded = true;
							}
							if (Convert.ToInt32(Reader.ReadLine()) == 0)
							{
								Expand3D.IsExpanded = false;
							}
							else
							{
								Expand3D.IsExpanded = true;
							}
							if (Convert.ToInt32(Reader.ReadLine()) == 0)
							{
								ExpandWB.IsExpanded = false;
							}
							else
							{
								ExpandWB.IsExpanded = true;
							}
							if (Convert.ToInt32(Reader.ReadLine()) == 0)
							{
								ExpandPR.IsExpanded = false;
							}
							else
							{
								ExpandPR.IsExpanded = true;
							}
							if (Convert.ToInt32(Reader.ReadLine()) == 0)
							{
								ExpandFR.IsExpanded = false;
							}
							else
							{
								ExpandFR.IsExpanded = true;
							}
							if (Convert.ToInt32(Reader.ReadLine()) == 0)
							{
								ExpandLK.IsExpanded = false;
							}
							else
							{
								ExpandLK.IsExpanded = true;
							}
						}

						// Copy over down from an old config file
						if (appSettings.exportVideoSettings == null)
						{
							// appSettings here is the object held before this load, unless
							// deserialization succeeded and a later step threw. The seed folder is
							// the exportOutputDirectory just read from the text file.
							appSettings.exportVideoSettings = new ExportVideoSettings();
							appSettings.exportVideoSettings.exportVideoDirectory = exportOutputDirectory;
						}
						if (appSettings.exportStillSettings == null)
						{
							appSettings.exportStillSettings = new ExportStillSettings();
							appSettings.exportStillSettings.exportStillDirectory = exportOutputDirectory;
						}
					}
					catch (Exception)
					{
					}
				}
				
				// Closing the reader closes the FileStream too. On an exception in the outer try
				// both closes are skipped.
				Reader.Close();

				Filestream.Close();
			}

			catch (Exception)
			{
			}
			// The menu is rebuilt from whatever recentProjects now holds. If every read failed,
			// that is the list already in memory.
			UpdateRecentProjectsMenuItem();
		}
		#endregion //Load Save

		#region Secondary Display GL Mode
		private void SecondaryOpenGLComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The counter stays raised for the whole OpenGLFullScreenSecondary call. Because it is
			// a counter rather than a flag, it stays nonzero while any enclosing caller has also
			// raised it.
			updateInhibit++;
			if (SecondaryOpenGLComboBox.SelectedIndex == 0)
			{
				OpenGLFullScreenSecondary(false,OpenGLPlayerTypes.None);
			}
			else
			{
				// Index 0 turns the secondary output off. Any other index is cast straight to
				// OpenGLPlayerTypes, so the combo box order must match the enum values: index 2
				// gives (OpenGLPlayerTypes)2.
				OpenGLFullScreenSecondary(true, (OpenGLPlayerTypes)SecondaryOpenGLComboBox.SelectedIndex);
			}

			updateInhibit--;
		}
		#endregion //Secondary Display GL Mode

		#region Import workflow
		private void ManualImportMenuItem_Click(object sender, RoutedEventArgs e)
		{
			ManualImport();
		}
		#endregion //Import workflow

		#region Support for full screen
		/// <summary>
		/// bIsOnPrimaryScreen records which side of the primary monitor the playback surface was
		/// last on, so ScreenChanged runs only when that side changes, not on every pixel of a
		/// drag. If both hosts exist, the second block sees the flag already updated by the first.
		/// So a move that takes both across the boundary calls ScreenChanged once.
		/// </summary>
		private void Window_LocationChanged(object sender, EventArgs e)
		{
			System.Drawing.Rectangle bounds;
			System.Windows.Forms.Screen currentScreen; 
			System.Windows.Forms.Screen primaryScreen;

			primaryScreen = System.Windows.Forms.Screen.PrimaryScreen;
			bounds = primaryScreen.Bounds;

			if (mediaPlayerWindowHost != null) 
			{
				IntPtr windowPointer = mediaPlayerWindowHost.hwndPictureControl;
				currentScreen = System.Windows.Forms.Screen.FromHandle(windowPointer);

				// A move from the primary to a secondary monitor makes IntersectsWith false while
				// the flag is still true. ScreenChanged fires once, and the flag becomes false, so
				// later moves on the secondary monitor do nothing.
				if (bounds.IntersectsWith(currentScreen.Bounds))
				{
					if (!bIsOnPrimaryScreen)
					{
						ScreenChanged();
					}
					bIsOnPrimaryScreen = true;
				}
				else
				{
					if (bIsOnPrimaryScreen)
					{
						ScreenChanged();
					}
					bIsOnPrimaryScreen = false;
				}
			}

			// The import player is checked only in import state, using its own window handle
			// rather than the picture control's.
			if (importPlayer != null && currentState == WorkflowState.S_IMPORT)
			{
				primaryScreen = System.Windows.Forms.Screen.PrimaryScreen;
				bounds = primaryScreen.Bounds;

				currentScreen = System.Windows.Forms.Screen.FromHandle(importPlayer.windowPointer);

				if (bounds.IntersectsWith(currentScreen.Bounds))
				{
					if (!bIsOnPrimaryScreen)
					{
						ScreenChanged();
					}
					bIsOnPrimaryScreen = true;
				}
				else
				{
					if (bIsOnPrimaryScreen)
					{
						ScreenChanged();
					}
					bIsOnPrimaryScreen = false;
				}
			}
		}

		private void Window_StateChanged(object sender, EventArgs e)
		{
		}

		private void Window_Deactivated(object sender, EventArgs e)
		{
			string valueName;

			try
			{
				// Disable the premiere combobox - it's cheesy
				valueName = "PremCS5FLFocused";

				RegistryKey key = Registry.CurrentUser;
				// The key is opened writable under HKEY_CURRENT_USER. If REG_STUDIO_PATH does not
				// exist, nothing is created and nothing is written.
				key = key.OpenSubKey(REG_STUDIO_PATH, true);

				if (key != null)
				{
					key.SetValue(valueName, 0, RegistryValueKind.DWord);
					key.Close();
				}
			}
			catch (Exception ev)
			{
				// Registry errors are only printed to the console, so deactivation always
				// finishes.
				Console.WriteLine(ev.ToString());
			}
		}

		private void Window_Activated(object sender, EventArgs e)
		{
			string valueName;

			// Reactivating the main window brings an open modal window back to the front, unless
			// that window is already active or is closing.
			if (modalWindow != null && !modalWindow.IsActive && !modalWindowClosing)
			{
				modalWindow.Activate();
			}

			// Enable the premiere combobox - it's cheesy
			valueName = "PremCS5FLFocused";
			// The mirror of the deactivation write: while this window is active the same value
			// holds 1, and after deactivation it holds 0.
			RegistryKey key = Registry.CurrentUser;
			key = key.OpenSubKey(REG_STUDIO_PATH, true);

			if (key != null)
			{
				key.SetValue(valueName, 1, RegistryValueKind.DWord);
				key.Close();
			}

			// Load a File 
			LoadPremiereFile();
		}

		private void Window_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		private void Window_GotFocus(object sender, RoutedEventArgs e)
		{
		}
		
		/// <summary>
		/// Called after the playback surface crosses to or from the primary monitor. States other
		/// than edit and import do nothing here.
		/// </summary>
		private void ScreenChanged()
		{
			if (currentState == WorkflowState.S_EDIT)
			{
				// The secondary output is rebuilt only when the combo box exists, is enabled and
				// selects a mode other than 0. Then the current mode is reapplied for the new
				// monitor.
				if (SecondaryOpenGLComboBox == null || !SecondaryOpenGLComboBox.IsEnabled || SecondaryOpenGLComboBox.SelectedIndex == 0)
				{
					return;
				}
				OpenGLFullScreenSecondary(true, (OpenGLPlayerTypes)SecondaryOpenGLComboBox.SelectedIndex);
			}
			else if (currentState == WorkflowState.S_IMPORT)
			{
				double lastPosition;

				// MediaSlider holds the position in frames. The value is kept so the reloaded file
				// resumes at the same frame, converted back with currentFrameRate.
				lastPosition = MediaSlider.Value;
				if (Playing)
				{
					// Playback stops before the reload, and bRestartPlayback remembers to start it
					// again once the seek is done.
					StopPlay(false, true);
					bRestartPlayback = true;
				}

				// An import list selection takes priority over a conversion list selection. With
				// neither selected, nothing is reloaded, but the seek below still runs on
				// importPlayer.
				if (ImportListBox.SelectedItem != null)
				{	
					LoadFile((ImportItem)ImportListBox.SelectedItem);
				}
				else if (ConversionListBox.SelectedItem != null)
				{
					LoadFile((ConversionItem)ConversionListBox.SelectedItem);
				}

				importPlayer.SeekToPosition(Utils.FramesToReferenceTime(lastPosition, currentFrameRate), false);
				MediaSlider.Value = lastPosition;
				if (bRestartPlayback)
				{
					bRestartPlayback = false;
					StartPlay();
				}
			}
		}
		#endregion //Support for full screen

		#region Conversion Details support
		private void ConversionDetailsExpander_Expanded(object sender, RoutedEventArgs e)
		{
			// Thickness is a struct, so the margin is copied, changed and assigned back; changing
			// ConversionListBox.Margin.Bottom directly would not compile.
			Thickness bottomMargin = ConversionListBox.Margin;

			// The 115 added here must equal the 115 taken away on collapse. Otherwise each expand
			// and collapse cycle shifts the list box margin.
			bottomMargin.Bottom = bottomMargin.Bottom + 115.0;
			ConversionListBox.Margin = bottomMargin;
		}

		private void ConversionDetailsExpander_Collapsed(object sender, RoutedEventArgs e)
		{
			Thickness bottomMargin = ConversionListBox.Margin;

			bottomMargin.Bottom = bottomMargin.Bottom - 115.0;
			ConversionListBox.Margin = bottomMargin;
		}

		private void ResetConversionDetails()
		{
			// This clears the same fields as the null branches of both UpdateConversionDetails
			// overloads. DetailsQualityText and DetailsAudioLabel's visibility keep their last
			// values.
			DetailsInPointText.Text = DetailsOutPointText.Text = DetailsOutPointText.Text = DetailsInRightText.Text = DetailsOutNameText.Text = "";
			DetailsInLeftText.ToolTip = DetailsInRightText.ToolTip = DetailsOutNameText.ToolTip = null;
			DetailsInRightText.Visibility = Visibility.Hidden;
			DetailsInLeftText.Text = "";
			DetailsSrcFrameRateText.Text = DetailsSrcFrameSizeText.Text = DetailsDstFrameRateText.Text = DetailsDstFrameSizeText.Text = "";
			DetailsDstAudioText.Text = DetailsFlippedText.Text = "";
		}

		/// <summary>
		/// Fills the details panel from the item's own mySettings rather than the window-wide
		/// muxSettings. A null item clears the panel.
		/// </summary>
		private void UpdateConversionDetails(ConversionItem item)
		{
			if (item != null)
			{
				uint leftRemainder, rightRemainder;
				TimeSpan tRemainder = item.inPoint;
				// Only the milliseconds part of the time is turned into frames, and the cast
				// truncates. At 24 fps an in point of 10.500 s gives 0.5 × 24 = 12 frames. At
				// 29.97 fps, 999 ms gives 29.94, which becomes 29.
				leftRemainder = (uint)((tRemainder.Milliseconds / 1000.0) * item.videoFrameRate);
				rightRemainder = (uint)((item.outPoint.Milliseconds / 1000.0) * item.videoFrameRate);
				DetailsInPointText.Text = Utils.GetFormattedTimeCodeFromTimeSpanAndRemainderFrames(item.inPoint, leftRemainder);
				DetailsOutPointText.Text = Utils.GetFormattedTimeCodeFromTimeSpanAndRemainderFrames(item.outPoint, rightRemainder);

				DetailsInLeftText.Text = Path.GetFileName(item.fileNameL);
				DetailsInLeftText.ToolTip = item.fileNameL;
				DetailsInRightText.Text = Path.GetFileName(item.fileNameR);
				DetailsInRightText.ToolTip = item.fileNameR;
				DetailsOutNameText.Text = Path.GetFileName(item.fileNameOut);
				DetailsOutNameText.ToolTip = item.fileNameOut;
				// The right-hand name is hidden when both eyes come from the same file, compared
				// without regard to letter case.
				if (item.fileNameL.Equals(item.fileNameR, StringComparison.OrdinalIgnoreCase))
				{
					DetailsInRightText.Visibility = Visibility.Hidden;
				}
				else
				{
					DetailsInRightText.Visibility = Visibility.Visible;
				}
				// Quality codes 1 to 5 map to labels. Code 0 and any other value both show
				// UNKNOWN.
				switch (item.mySettings.quality)
				{
					case 0:
						{
							DetailsQualityText.Text = "UNKNOWN";
							break;
						}
					case 1:
						{
							DetailsQualityText.Text = "LOW";
							break;
						}
					case 2:
						{
							DetailsQualityText.Text = "MEDIUM";

							break;
						}
					case 3:
						{
							DetailsQualityText.Text = "HIGH";

							break;
						}
					case 4:
						{
							DetailsQualityText.Text = "FILM SCAN 1";

							break;
						}
					case 5:
						{
							DetailsQualityText.Text = "FILM SCAN 2";

							break;
						}
					default:
						{
							DetailsQualityText.Text = "UNKNOWN";

							break;
						}
				}
				DetailsSrcFrameRateText.Text = item.videoFrameRate.ToString();
				DetailsSrcFrameSizeText.Text = item.videoWidth.ToString() + " x " + item.videoHeight.ToString();
				if (item.mySettings.bOverrideRate)
				{
					DetailsDstFrameRateText.Text = item.mySettings.newRate.ToString();
				}
				else
				{
					DetailsDstFrameRateText.Text = item.videoFrameRate.ToString();
				}
				// With scaling on, the target size comes from the settings. Otherwise the source
				// size text is reused as is.
				if (item.mySettings.bScale)
				{
					DetailsDstFrameSizeText.Text = item.mySettings.newWidth.ToString() + " x " + item.mySettings.newHeight.ToString();
				}
				else
				{
					DetailsDstFrameSizeText.Text = DetailsSrcFrameSizeText.Text;
				}
				if (item.mySettings.bLeftEyeAudio)
				{
					DetailsDstAudioText.Text = "LEFT";
				}
				else
				{
					DetailsDstAudioText.Text = "RIGHT";
				}
				// The audio-eye line only means something for 3D material, so its label and value
				// are hidden for other items.
				if (item.is3D)
				{
					DetailsAudioLabel.Visibility = DetailsDstAudioText.Visibility = Visibility.Visible;
				}
				else
				{
					DetailsAudioLabel.Visibility = DetailsDstAudioText.Visibility = Visibility.Hidden;
				}
				if (item.mySettings.bFlipImage)
				{
					DetailsFlippedText.Text = "YES";

				}
				else
				{
					DetailsFlippedText.Text = "NO";
				}
			}
			else
			{
				DetailsInPointText.Text = DetailsOutPointText.Text = DetailsOutPointText.Text = DetailsInRightText.Text = DetailsOutNameText.Text = "";
				DetailsInLeftText.ToolTip = DetailsInRightText.ToolTip = DetailsOutNameText.ToolTip = null;
				DetailsInRightText.Visibility = Visibility.Hidden;
				DetailsInLeftText.Text = "";
				DetailsSrcFrameRateText.Text = DetailsSrcFrameSizeText.Text = DetailsDstFrameRateText.Text = DetailsDstFrameSizeText.Text = "";
				DetailsDstAudioText.Text = DetailsFlippedText.Text = "";
			}
		}

		/// <summary>
		/// The ImportItem version takes its in and out points as millisecond counts. It reads
		/// output format, quality, rate, scale, audio eye and flip from the window-wide muxSettings
		/// and bFlipImage, not from the item.
		/// </summary>
		private void UpdateConversionDetails(ImportItem item)
		{
			if (item != null)
			{

				TimeSpan inPoint = TimeSpan.FromMilliseconds((double)item.inPoint);
				TimeSpan outPoint = TimeSpan.FromMilliseconds((double)item.outPoint);

				uint leftRemainder, rightRemainder;
				leftRemainder = (uint)((inPoint.Milliseconds / 1000.0) * item.videoFrameRate);
				rightRemainder = (uint)((outPoint.Milliseconds / 1000.0) * item.videoFrameRate);

				// This builds an "HH : MM : SS : FF" string with the same remainder rule as above.
				// At 24 fps, 62,500 ms gives 00 : 01 : 02 : 12.
				DetailsInPointText.Text = (inPoint.Hours.ToString("00") + " : " + inPoint.Minutes.ToString("00") + " : " + inPoint.Seconds.ToString("00") + " : " + leftRemainder.ToString("00"));
				DetailsOutPointText.Text = (outPoint.Hours.ToString("00") + " : " + outPoint.Minutes.ToString("00") + " : " + outPoint.Seconds.ToString("00") + " : " + rightRemainder.ToString("00"));

				DetailsInLeftText.Text = Path.GetFileName(item.fileNameL);
				DetailsInLeftText.ToolTip = item.fileNameL;
				DetailsInRightText.Text = Path.GetFileName(item.fileNameR);
				DetailsInRightText.ToolTip = item.fileNameR;
				// The extension is .avi only for F_AVI, and every other format shows .mov. The
				// tooltip shows the output folder and base name without an extension.
				DetailsOutNameText.Text = conversionOutputBaseName + ((muxSettings.format == FileFormat.F_AVI) ? ".avi" : ".mov");
				DetailsOutNameText.ToolTip = conversionOutputDirectory + "\\" + conversionOutputBaseName;
				if (item.fileNameL.Equals(item.fileNameR, StringComparison.OrdinalIgnoreCase))
				{
					DetailsInRightText.Visibility = Visibility.Hidden;
				}
				else
				{
					DetailsInRightText.Visibility = Visibility.Visible;
				}
				// This switch has no default, so a quality outside 0 to 5 leaves the previous
				// label on screen.
				switch (muxSettings.quality)
				{
					case 0:
						{
							DetailsQualityText.Text = "UNKNOWN";
							break;
						}
					case 1:
						{
							DetailsQualityText.Text = "LOW";
							break;
						}
					case 2:
						{
							DetailsQualityText.Text = "MEDIUM";

							break;
						}
					case 3:
						{
							DetailsQualityText.Text = "HIGH";

							break;
						}
					case 4:
						{
							DetailsQualityText.Text = "FILM SCAN 1";

							break;
						}
					case 5:
						{
							DetailsQualityText.Text = "FILM SCAN 2";

							break;
						}
				}
				DetailsSrcFrameRateText.Text = item.videoFrameRate.ToString();
				DetailsSrcFrameSizeText.Text = item.videoWidth.ToString() + " x " + item.videoHeight.ToString();
				if (muxSettings.bOverrideRate)
				{
					DetailsDstFrameRateText.Text = muxSettings.newRate.ToString();
				}
				else
				{
					DetailsDstFrameRateText.Text = item.videoFrameRate.ToString();
				}
				if (muxSettings.bScale)
				{
					DetailsDstFrameSizeText.Text = muxSettings.newWidth.ToString() + " x " + muxSettings.newHeight.ToString();
				}
				else
				{
					DetailsDstFrameSizeText.Text = DetailsSrcFrameSizeText.Text;
				}
				if (muxSettings.bLeftEyeAudio)
				{
					DetailsDstAudioText.Text = "LEFT";
				}
				else
				{
					DetailsDstAudioText.Text = "RIGHT";
				}
				if (item.is3D)
				{
					DetailsAudioLabel.Visibility = DetailsDstAudioText.Visibility = Visibility.Visible;
				}
				else
				{
					DetailsAudioLabel.Visibility = DetailsDstAudioText.Visibility = Visibility.Hidden;
				}
				if (bFlipImage)
				{
					DetailsFlippedText.Text = "YES";

				}
				else
				{
					DetailsFlippedText.Text = "NO";
				}
			}
			else
			{
				DetailsInPointText.Text = DetailsOutPointText.Text = DetailsOutPointText.Text = DetailsInRightText.Text = DetailsOutNameText.Text = "";
				DetailsInLeftText.ToolTip = DetailsInRightText.ToolTip = DetailsOutNameText.ToolTip = null;
				DetailsInRightText.Visibility = Visibility.Hidden;
				DetailsInLeftText.Text = "";
				DetailsSrcFrameRateText.Text = DetailsSrcFrameSizeText.Text = DetailsDstFrameRateText.Text = DetailsDstFrameSizeText.Text = "";
				DetailsDstAudioText.Text = DetailsFlippedText.Text = "";
			}
		}

		private void ConversionDetailsExpander_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			//double click anywhere will open or close the details
			if (ConversionDetailsExpander.IsExpanded)
			{
				ConversionDetailsExpander.IsExpanded = false;
			}
			else
			{
				ConversionDetailsExpander.IsExpanded = true;
			}
		}
		#endregion //Conversion Details support

		#region Workflow Hilight support
		private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			//Nothing
			e.Handled = true;
		}

		private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			//Nothing
			e.Handled = true;
		}
		#endregion //Workflow Hilight support

		#region Button Mouse Enter and Leave Events
		// Help Button lights up help from within the window
		private void HelpButton_MouseEnter(object sender, MouseEventArgs e)
		{
			HelpButton.Foreground = Brushes.LightGray;
		}
		private void HelpButton_MouseLeave(object sender, MouseEventArgs e)
		{
			// On leave the brush is always the active-mode brush, whatever colour the button had
			// before the hover.
			HelpButton.Foreground = UIBrushes.ActiveModeText;
		}

		private void SetInButton_MouseEnter(object sender, MouseEventArgs e)
		{
			// custom xaml, not as elegant as I'd hoped, but it works.
			if (((String)SetInButton.Tag == "SET"))
			{
				SetInButton.SetResourceReference(Control.ForegroundProperty, "InOutBlueHoverBrush");
			}
			else
			{
				SetInButton.SetResourceReference(Control.ForegroundProperty, "InOutGrayHoverBrush");
			}
			
		}
		private void SetInButton_MouseLeave(object sender, MouseEventArgs e)
		{
			if (((String)SetInButton.Tag == "SET"))
			{
				SetInButton.SetResourceReference(Control.ForegroundProperty, "InOutBlueTextBrush");
			}
			else
			{
				SetInButton.SetResourceReference(Control.ForegroundProperty, "InOutGrayTextBrush");
			}
		}
		private void SetOutButton_MouseEnter(object sender, MouseEventArgs e)
		{
			if (((String)SetOutButton.Tag == "SET"))
			{
				SetOutButton.SetResourceReference(Control.ForegroundProperty, "InOutBlueHoverBrush");
			}
			else
			{
				SetOutButton.SetResourceReference(Control.ForegroundProperty, "InOutGrayHoverBrush");
			}
		}
		private void SetOutButton_MouseLeave(object sender, MouseEventArgs e)
		{
			if (((String)SetOutButton.Tag == "SET"))
			{
				SetOutButton.SetResourceReference(Control.ForegroundProperty, "InOutBlueTextBrush");
			}
			else
			{
				SetOutButton.SetResourceReference(Control.ForegroundProperty, "InOutGrayTextBrush");
			}
		}

		// Prevent the listbox from getting a right mouse click
		private void ConversionListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Handling the right button in the tunneling phase keeps the ListBox and its items
			// from seeing the press at all.
			e.Handled = true;
		}
		#endregion //Button Mouse Enter and Leave events

		#region Undo Redo Support

		// Undo
		private void Undo()
		{
			// Undo and Redo do nothing outside edit state.
			if ((currentState == WorkflowState.S_EDIT))
			{
				RetrieveUndoState();
			}

		} //Undo

		// Redo
		private void Redo()
		{
			if ((currentState == WorkflowState.S_EDIT))
			{
				RetrieveRedoState();
			}
		} //Redo

		#endregion //Undo Redo Support

	} //MainWindow
} //Namespace
