/*
 * Runs a WPF dialog that edits one private Settings copy for a conversion job. A constructor fills
 * that copy either with fixed defaults or from a caller's Settings. The settings constructor also
 * reads an AppSettings JSON file from the user's application-data folder. The caller can then
 * describe the source clip through SetSourceProperties, and UpdateUI pushes the copy into the
 * controls, showing or hiding rows by source size, rate, audio, RAW flag and UI level. While the
 * dialog is open, change handlers keep paired controls in step; OKButton_Click reads the controls
 * back into the copy, and GetSettings copies it out to the caller.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using Newtonsoft.Json;

namespace GarmeNia
{
	/// <summary>
	/// Interaction logic for SettingsWindow.xaml
	/// </summary>
	public partial class SettingsWindow : Window
	{
		/// <summary>
		/// Working copy that UpdateUI draws from and OKButton_Click writes into; the caller's
		/// Settings is touched only through GetSettings.
		/// </summary>
		Settings mySettings = new Settings();
		/// <summary>
		/// Set only by the settings constructor; it stays null when the file is missing or
		/// unreadable, until UpdateUI replaces it with a new AppSettings whose UILevel then
		/// applies.
		/// </summary>
		private AppSettings appSettings;
		/// <summary>
		/// Rates appended after the Source item of the rate box, in this order, so rateIndex counts
		/// Source as 0. Each item's Tag holds the value that OK parses back into newRate.
		/// </summary>
		double[] supportedOutputFrameRates = { 1.0/5.0, 0.5, 1, 2, 5, 10, 12, 15, 23.976, 24, 25, 29.97, 30, 47.952, 50, 59.94, 60 };
		/// <summary>
		/// Source description defaults until SetSourceProperties overwrites them; UpdateUI uses
		/// them for labels and to gate the scale, field, audio and RAW rows.
		/// </summary>
		int sourceWidth = 1920, sourceHeight = 1080;
		double sourceRate = 29.97;
		bool source3D = false;
		bool sourceProgressive = false;
		bool hasAudio = false;
		bool isVideo = true;
        bool isRAW = false;
		bool isJalteTor = false;

        private AnalyticsManager googleAnalyticsManager;

		public SettingsWindow()
		{
			InitializeComponent();
			// quality doubles as the quality combo box index in UpdateUI and OKButton_Click.
			mySettings.quality = 2;
			mySettings.bLeftEyeAudio = true;
			mySettings.bOverrideRate = false;
			mySettings.bScale = false;
			mySettings.bMake16x9 = false;
			mySettings.newRate = 29.97f;
			mySettings.rateIndex = 0;
			mySettings.newScaleIndex = 1;
			mySettings.newWidth = 1920;
			mySettings.newHeight = 1080;
			mySettings.bMaintainPitch = false;
			mySettings.format = FileFormat.F_AVI;
			mySettings.bRememberSettings = false;
			mySettings.bOverwriteExisting = true;
			mySettings.bDeinterlace = false;
			mySettings.bRemovePulldown = false;
			mySettings.bProgressive = true;
			mySettings.bVideoToTimelapse = false;
			mySettings.dropFrames = 1;
			mySettings.bFrameBlend = true;
			mySettings.bDeflicker = true;
			mySettings.bAutoDevelop = true;
			mySettings.bBlackLevel = false;
			mySettings.bDenoiseLevel = false;
			mySettings.lensCorrectMode = LensCorrection.LENSCORRECT_OFF;
			mySettings.lensCorrectFOV = 0;
			mySettings.bCrop = false;
			mySettings.blackLevel = 0;
			mySettings.denoiseLevel = 0;
			mySettings.x = 0;
			mySettings.y = 0;
			mySettings.w = 1920;
			mySettings.h = 1080;
			mySettings.encodingCurve = 113.0;
			mySettings.decodingCurve = 113.0;
            // Rate items must exist before UpdateUI selects rateIndex in the rate box.
            PopulateFrameRateOptions();
            UpdateUI();
        }

        public SettingsWindow(Settings set, AnalyticsManager gaManager)
        {
            // Only this constructor sets the analytics manager that OKButton_Click reports the
            // lens correction choice to.
            googleAnalyticsManager = gaManager;
            InitializeComponent();
            mySettings.bFlipImage = set.bFlipImage;
            mySettings.bMake16x9 = set.bMake16x9;
            // A quality of 0 is replaced by 2, so the quality box opens on index 2; any higher
            // value is kept.
            mySettings.quality = set.quality > 0 ? set.quality : 2;
            mySettings.bLeftEyeAudio = set.bLeftEyeAudio;
            mySettings.bOverrideRate = set.bOverrideRate;
            mySettings.bScale = set.bScale;
            mySettings.newRate = set.newRate;
            mySettings.newScaleIndex = set.newScaleIndex;
            mySettings.newWidth = set.newWidth;
            mySettings.newHeight = set.newHeight;
            mySettings.rateIndex = set.rateIndex;
            mySettings.bMaintainPitch = set.bMaintainPitch;
            mySettings.format = set.format;
            mySettings.bRememberSettings = set.bRememberSettings;
            mySettings.bOverwriteExisting = set.bOverwriteExisting;
            mySettings.newDimensionsString = set.newDimensionsString;
            mySettings.bProgressive = set.bProgressive;
            mySettings.bDeinterlace = set.bDeinterlace;
            mySettings.bRemovePulldown = set.bRemovePulldown;
            mySettings.bVideoToTimelapse = set.bVideoToTimelapse;
            mySettings.dropFrames = set.dropFrames;
			mySettings.bFrameBlend = set.bFrameBlend;
			mySettings.bDeflicker = set.bDeflicker;
			mySettings.bAutoDevelop = set.bAutoDevelop;
			mySettings.bBlackLevel = set.bBlackLevel;
			mySettings.bDenoiseLevel = set.bDenoiseLevel;
			mySettings.lensCorrectMode = set.lensCorrectMode;
			mySettings.lensCorrectFOV = set.lensCorrectFOV;
			mySettings.bCrop = set.bCrop;
			mySettings.blackLevel = set.blackLevel;
			mySettings.denoiseLevel = set.denoiseLevel;
			mySettings.encodingCurve = set.encodingCurve;
			mySettings.decodingCurve = set.decodingCurve;
			mySettings.x = set.x;
			mySettings.y = set.y;
			mySettings.w = set.w;
			mySettings.h = set.h;

			// Any failure opening or reading the file is swallowed and leaves appSettings null,
			// which UpdateUI later turns into a new AppSettings.
			try
			{
				string settingsFilename;
				settingsFilename = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\JalteTor\\appsettings";
				if (File.Exists(settingsFilename))
				{
					FileStream f = new FileStream(settingsFilename, FileMode.Open, FileAccess.Read);
					if (f != null)
					{
						StreamReader r = new StreamReader(f);
						if(r != null)
						{
							try
							{
								// The inner catch keeps malformed JSON from skipping the two Close
								// calls below.
								appSettings = JsonConvert.DeserializeObject<AppSettings>(r.ReadToEnd());
							}
							catch
							{
							}
							r.Close();
						}
						f.Close();
					}
				}
			}
			catch (Exception)
			{
			}

			// Rate items are added before UpdateUI so that selecting rateIndex lands on a real
			// item; each further call of PopulateFrameRateOptions would append a second set.
			PopulateFrameRateOptions();
			UpdateUI();

		}

		/// <summary>
		/// Appends one item per entry of supportedOutputFrameRates. Rates below 1 are labelled as
		/// seconds per frame, e.g. 0.2 gives 5 sec/frame and 0.5 gives 2 sec/frame. The two film
		/// rates keep three decimals, and the others get two, e.g. 5 shows as 5.00 fps.
		/// </summary>
		public void PopulateFrameRateOptions()
		{
			foreach (double d in supportedOutputFrameRates)
			{
				double rate = d;
				System.Windows.Controls.ComboBoxItem newRateItem = new System.Windows.Controls.ComboBoxItem();
				if (rate < 1)
				{
					newRateItem.Content = (1 / rate).ToString() + " sec/frame";
				}
				else if ((rate == 23.976) || (rate == 47.952))
				{
					// Exact equality holds here because rate comes straight from the same literals
					// in the array.
					newRateItem.Content = rate.ToString("0.000 fps");
				}
				else
				{
					newRateItem.Content = rate.ToString("0.00 fps");
				}

				// OKButton_Click turns this Tag back into newRate through ToString and
				// float.Parse.
				newRateItem.Tag = rate;
				RateComboBox.Items.Add(newRateItem);
			}
		}

		/// <summary>
		/// Enables the MOV choice only when qtp is true; on false it also moves the selection to
		/// AVI so the disabled item is not left selected.
		/// </summary>
		public void SetQuickTimePresent(bool qtp)
		{
			FormatMOVItem.IsEnabled = qtp;
			if (!qtp)
			{
				FormatAVIItem.IsSelected = true;
			}
		}

		/// <summary>
		/// Stores what the caller knows about the input and redraws the controls. It also
		/// overwrites mySettings.bProgressive, so the source's scan type replaces a saved field
		/// choice.
		/// </summary>
		public void SetSourceProperties(int width, int height, double rate, bool is3d, bool isProgressive, bool audio, bool video, bool raw, bool isJalteTorSource)
		{
			sourceWidth = width;
			sourceHeight = height;

			// Any height other than 1080 is taken as progressive, e.g. a 720-line source reports
			// progressive whatever isProgressive was.
			if (height != 1080)
				isProgressive = true;

			sourceRate = rate;
			source3D = is3d;
			hasAudio = audio;
			isVideo = video;
			isRAW = raw;
			isJalteTor = isJalteTorSource;
			mySettings.bProgressive = sourceProgressive = isProgressive;
			UpdateUI();
		}

		/// <summary>
		/// Pushes mySettings into the controls and sets visibility from the source fields and
		/// appSettings.UILevel. The steps run in order because later checks read selections made
		/// earlier, such as the scale and rate indices.
		/// </summary>
		private void UpdateUI()
		{
			if (appSettings == null)
			{
				appSettings = new AppSettings();
			}

			// UILevel 0 hides and disables ItemFS1 and ItemFS2; any other value shows them.
			if (appSettings.UILevel == 0)
			{
				ItemFS1.Visibility = ItemFS2.Visibility = Visibility.Hidden;
				ItemFS1.IsEnabled = ItemFS2.IsEnabled = false;
			}
			else
			{
				ItemFS1.Visibility = ItemFS2.Visibility = Visibility.Visible;
				ItemFS1.IsEnabled = ItemFS2.IsEnabled = true;
			}

			ComboBoxItem ScaleSourceItem = this.ScaleSourceItem;
			ScaleSourceItem.Content = "Source (" + sourceWidth + "x" + sourceHeight + ")";
			ComboBoxItem RateSourceItem = this.RateSourceItem;
			RateSourceItem.Content = "Source (" + sourceRate.ToString() + "fps)";

			QualityComboBox.SelectedIndex = (int)mySettings.quality;

			// Index 0 is the Source item, used whenever scaling is off.
			if(!mySettings.bScale)
			{
				ScaleComboBox.SelectedIndex = 0;
			}
			else
			{
				ScaleComboBox.SelectedIndex = (int)mySettings.newScaleIndex;
			}

			// The 1440p item is offered only for sources at least 1440 lines tall.
			if(sourceHeight < 1440)
			{
				Item1440p.IsEnabled = false;
				Item1440p.Visibility = Visibility.Hidden;
			}
			else
			{
				Item1440p.IsEnabled = true;
				Item1440p.Visibility = Visibility.Visible;
			}

			// A width-to-height ratio above 1.4 hides 960p: 1920x1080 gives 1.78 and hides it,
			// while 1440x1080 gives 1.33 and shows it.
			if((Convert.ToDouble(sourceWidth) / Convert.ToDouble(sourceHeight)) > 1.4)
			{
				Item960p.IsEnabled = false;
				Item960p.Visibility = Visibility.Hidden;
			}
			else
			{
				Item960p.IsEnabled = true;
				Item960p.Visibility = Visibility.Visible;
			}

			Force16x9Grid.Visibility = Visibility.Hidden;
			// This cross-multiplied 16:9 test avoids rounding. For 1920x1080 both sides are 17280,
			// so the row stays hidden. For 1440x1080 it is 17280 against 12960, so the row shows
			// when a fixed-height item is selected.
			if ((sourceHeight * 16) != (sourceWidth * 9))
			{
				if (Item1440p.IsSelected || Item1080p.IsSelected || Item720p.IsSelected || Item576p.IsSelected || Item480p.IsSelected)
				{
					Force16x9Grid.Visibility = Visibility.Visible;
				}
			}

			// A saved scale index that now points at a disabled item, e.g. 1440p on a 1080 source,
			// falls back to Source.
			if (!((ComboBoxItem)ScaleComboBox.SelectedItem).IsEnabled)
			{
				ScaleComboBox.SelectedIndex = 0;
			}

			RateComboBox.SelectedIndex = mySettings.rateIndex;

            if (isVideo)
            {
                DeflickerGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                // Stills show the deflicker row, except RAW stills, where it is collapsed.
                DeflickerGrid.Visibility = isRAW ? Visibility.Collapsed : Visibility.Visible;
                FieldsGrid.Visibility = Visibility.Hidden;
            }

            if (!((ComboBoxItem)RateComboBox.SelectedItem).IsEnabled)
			{
				RateComboBox.SelectedIndex = 0;
			}

            if (isVideo)
            {
                // The left/right eye audio choice only shows for 3D sources that have audio.
                AudioSourceGrid.Visibility = (source3D && hasAudio) ? Visibility.Visible : Visibility.Collapsed;

                // Pitch control applies only when the rate is overridden (index above 0) and the
                // source has audio.
                if (RateComboBox.SelectedIndex != 0 && hasAudio)
                {
                    MaintainPitchCheckBox.IsEnabled = true;
                    AudioPitchGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    MaintainPitchCheckBox.IsEnabled = false;
                    AudioPitchGrid.Visibility = Visibility.Hidden;
                }
                if (appSettings.UILevel == 0)
                {
                    AutoDevelopGrid.Visibility = Visibility.Hidden;
                }
                else
                {
                    AutoDevelopGrid.Visibility = Visibility.Visible;
                }
            }
            else
            {
                MaintainPitchCheckBox.IsEnabled = false;
                AudioPitchGrid.Visibility = Visibility.Hidden;
                AutoDevelopGrid.Visibility = Visibility.Hidden;
            }

			MaintainPitchCheckBox.Foreground = MaintainPitchCheckBox.IsEnabled ? Brushes.White : Brushes.Gray;
			MaintainPitchCheckBox.IsChecked = mySettings.bMaintainPitch;
			// Re-applies the saved scale index only when the Source fallback above kept a scale item.
			if (ScaleComboBox.SelectedIndex != 0)
				ScaleComboBox.SelectedIndex = (int)mySettings.newScaleIndex;

			if (mySettings.bLeftEyeAudio)
				LeftEyeAudioItem.IsSelected = true;
			else
				RightEyeAudioItem.IsSelected = true;

			if (mySettings.format == FileFormat.F_AVI)
			{
				FormatAVIItem.IsSelected = true;
			}
			else
			{
				FormatMOVItem.IsSelected = true;
			}

			// The lens correction row appears only for JalteTor sources. Its box is checked for
			// any mode above 0, and the FOV row stays hidden either way.
			if (isJalteTor)
			{
                LensCorrectGrid.Visibility = Visibility.Visible;

				if (mySettings.lensCorrectMode > 0)
				{
					LensCorrectCheckbox.IsChecked = true;
				}
				else
				{
                    LensCorrectCheckbox.IsChecked = false;
                }
                LensCorrectFOVGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                LensCorrectGrid.Visibility = Visibility.Hidden;
                LensCorrectFOVGrid.Visibility = Visibility.Hidden;
            }

			// Field rows need UILevel above 0 and a source rate that rounds to 25.00 or 29.97.
			// Otherwise they hide, and the controls reset to progressive with no deinterlace or
			// pulldown removal.
			if( appSettings.UILevel == 0 )
			{
				FieldsGrid.Visibility = DeinterlaceGrid.Visibility = RemovePulldownGrid.Visibility = Visibility.Hidden;
				FieldsGrid.IsEnabled = DeinterlaceGrid.IsEnabled = RemovePulldownGrid.IsEnabled = false;
				FieldsComboBox.SelectedItem = ItemProgressive;
				DeinterlaceCheckBox.IsChecked = false;
				RemovePulldownCheckbox.IsChecked = false;
			}
			else if( (Math.Round(sourceRate, 2) == 25.0) || (Math.Round(sourceRate, 2) == 29.97) )
			{
				FieldsComboBox.SelectedItem = mySettings.bProgressive ? ItemProgressive : ItemInterlaced;
				DeinterlaceCheckBox.IsChecked = mySettings.bDeinterlace;
				RemovePulldownCheckbox.IsChecked = mySettings.bRemovePulldown;
				if (mySettings.bProgressive == true)
				{
					DeinterlaceGrid.Visibility = RemovePulldownGrid.Visibility = Visibility.Hidden;
					DeinterlaceGrid.IsEnabled = RemovePulldownGrid.IsEnabled = false;
				}
				else
				{
					DeinterlaceGrid.Visibility = Visibility.Visible;
					DeinterlaceGrid.IsEnabled = true;
					RemovePulldownGrid.Visibility = Visibility.Hidden;
					RemovePulldownGrid.IsEnabled = false;
					// Pulldown removal is offered only for interlaced sources whose rate rounds to
					// 29.97, e.g. 29.97003.
					if (Math.Round(sourceRate, 2) == 29.97)
					{
						RemovePulldownGrid.Visibility = Visibility.Visible;
						RemovePulldownGrid.IsEnabled = true;
					}
				}
			}
			else
			{
				FieldsGrid.Visibility = DeinterlaceGrid.Visibility = RemovePulldownGrid.Visibility = Visibility.Hidden;
				FieldsGrid.IsEnabled = DeinterlaceGrid.IsEnabled = RemovePulldownGrid.IsEnabled = false;
				FieldsComboBox.SelectedItem = ItemProgressive;
				DeinterlaceCheckBox.IsChecked = false;
				RemovePulldownCheckbox.IsChecked = false;
			}

			// RAW sources show the RAW rows and hide the frame size, 16:9, timelapse, drop-frame
			// and blend rows; each RAW sub-row opens only when its checkbox is set.
			if(isRAW)
			{
				BlackSubtrackGrid.Visibility = Visibility.Visible;
				CropWindowGrid.Visibility = Visibility.Visible;
				DenoiseRAWGrid.Visibility = Visibility.Visible;
				EncodeCurveGrid.Visibility = Visibility.Visible;
				DecodeCurveGrid.Visibility = Visibility.Visible;
				
				FrameSizeGrid.Visibility = Visibility.Hidden;
				Force16x9Grid.Visibility = Visibility.Hidden;
				Video2TimelapseGrid.Visibility = Visibility.Hidden;
				DropFramesGrid.Visibility = Visibility.Hidden;
				FrameBlendGrid.Visibility = Visibility.Hidden;

				BlackSubtractCheckbox.IsChecked = mySettings.bBlackLevel;
				DenoiseRAWCheckbox.IsChecked = mySettings.bDenoiseLevel;
				CropWindowCheckbox.IsChecked = mySettings.bCrop;
				CropRegionGrid.Visibility = CropWindowCheckbox.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
				DenoiseLevelGrid.Visibility = DenoiseRAWCheckbox.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
				BlackLevelGrid.Visibility = BlackSubtractCheckbox.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
				
				BlackLevelSlider.Value = mySettings.blackLevel;
				DenoiseLevelSlider.Value = mySettings.denoiseLevel;
				// Adding 0.5 and truncating rounds the stored curve to an integer before matching:
				// 2.2 becomes 2 and selects index 6, while 113 matches no case and gets index 0.
				// The indices mirror the switch in OKButton_Click.
				switch((int)(mySettings.encodingCurve+0.5))
				{
					case 30:
						EncodeComboBox.SelectedIndex = 1;
						break;
					case 70:
						EncodeComboBox.SelectedIndex = 2;
						break;
					case 170:
						EncodeComboBox.SelectedIndex = 3;
						break;
					case 400:
						EncodeComboBox.SelectedIndex = 4;
						break;
					case 900:
						EncodeComboBox.SelectedIndex = 5;
						break;
					case 2:
						EncodeComboBox.SelectedIndex = 6;
						break;
					default:
						EncodeComboBox.SelectedIndex = 0;
						break;
				}

				// Index 0 means the decode curve follows the encode curve, and this test comes
				// first, so 113 with 113 gives index 0 rather than 1. Any unlisted decode value is
				// reset to match encoding.
				if( mySettings.decodingCurve == mySettings.encodingCurve )
				{
					DecodeComboBox.SelectedIndex = 0;
				}
				else if(mySettings.decodingCurve == 113)
				{
					DecodeComboBox.SelectedIndex = 1;	
				}
				else if(mySettings.decodingCurve == 2.2)
				{
					DecodeComboBox.SelectedIndex = 2;	
				}
				else
				{
					DecodeComboBox.SelectedIndex = 0;
					mySettings.decodingCurve = mySettings.encodingCurve;
				}
				
				CropXTextbox.Text = mySettings.x.ToString();
				CropYTextbox.Text = mySettings.y.ToString();
				CropWTextbox.Text = mySettings.w.ToString();
				CropHTextbox.Text = mySettings.h.ToString();
			}
			else
			{
				DenoiseRAWGrid.Visibility = Visibility.Hidden;
				DenoiseLevelGrid.Visibility = Visibility.Hidden;
				BlackSubtrackGrid.Visibility = Visibility.Hidden;
				BlackLevelGrid.Visibility = Visibility.Hidden;
				CropWindowGrid.Visibility = Visibility.Hidden;
				CropRegionGrid.Visibility = Visibility.Hidden;
				EncodeCurveGrid.Visibility = Visibility.Hidden;
				DecodeCurveGrid.Visibility = Visibility.Hidden;
			}

			// The drop count is clamped to 1..999, and the slider holds its base-10 log, e.g. 100
			// sets the slider to 2.
			int v = mySettings.dropFrames;
			if (v < 1)
				v = 1; 
			if (v > 999)
				v = 999;
			SkipFramesTextbox.Text = v.ToString();
			double y = Math.Log10(v);
			if(y != SkipFramesSlider.Value)
				SkipFramesSlider.Value = y;

			VideoToTimelapseCheckbox.IsChecked = mySettings.bVideoToTimelapse;
			FrameBlendCheckBox.IsChecked = mySettings.bFrameBlend;
			DeflickerCheckbox.IsChecked = mySettings.bDeflicker;
			AutoDevelopCheckbox.IsChecked = mySettings.bAutoDevelop;
			Force16x9Checkbox.IsChecked = mySettings.bMake16x9;

			// The drop-frame and blend rows follow the timelapse flag. This runs after the RAW
			// branch, so it can show them again for RAW sources.
			if(mySettings.bVideoToTimelapse)
			{
				FrameBlendCheckBox.IsChecked = mySettings.bFrameBlend;
				DropFramesGrid.Visibility = FrameBlendGrid.Visibility = Visibility.Visible;
			}
			else
			{
				DropFramesGrid.Visibility = FrameBlendGrid.Visibility = Visibility.Hidden;
			}

			RememberSettingsCheckBox.IsChecked = mySettings.bRememberSettings;
		}

		/// <summary>
		/// Copies the working copy into set field by field, the same fields the settings
		/// constructor copies in. Call it after OK, since only OKButton_Click reads the controls.
		/// bFlipImage passes through unchanged because no control edits it.
		/// </summary>
		public void GetSettings(ref Settings set)
		{
			set.quality = mySettings.quality;
			set.bMake16x9 = mySettings.bMake16x9;
			set.bFlipImage = mySettings.bFlipImage;
			set.bLeftEyeAudio = mySettings.bLeftEyeAudio;
			set.bOverrideRate = mySettings.bOverrideRate;
			set.bScale = mySettings.bScale;
			set.newRate = mySettings.newRate;
			set.newScaleIndex = mySettings.newScaleIndex;
			set.newHeight = mySettings.newHeight;
			set.newWidth = mySettings.newWidth;
			set.rateIndex = mySettings.rateIndex;
			set.bMaintainPitch = mySettings.bMaintainPitch;
			set.format = mySettings.format;
			set.newDimensionsString = mySettings.newDimensionsString;
			set.bRememberSettings = mySettings.bRememberSettings;
			set.bOverwriteExisting = mySettings.bOverwriteExisting;
			set.bRemovePulldown = mySettings.bRemovePulldown;
			set.bProgressive = mySettings.bProgressive;
			set.bDeinterlace = mySettings.bDeinterlace;
			set.bVideoToTimelapse = mySettings.bVideoToTimelapse;
			set.dropFrames = mySettings.dropFrames;
			set.bFrameBlend = mySettings.bFrameBlend;
			set.bDeflicker = mySettings.bDeflicker;
			set.bAutoDevelop = mySettings.bAutoDevelop;
			set.lensCorrectMode = mySettings.lensCorrectMode;
			set.lensCorrectFOV = mySettings.lensCorrectFOV;
			set.bBlackLevel = mySettings.bBlackLevel;
			set.bDenoiseLevel = mySettings.bDenoiseLevel;
			set.bCrop = mySettings.bCrop;
			set.blackLevel = mySettings.blackLevel;
			set.denoiseLevel = mySettings.denoiseLevel;
			set.encodingCurve = mySettings.encodingCurve;
			set.decodingCurve = mySettings.decodingCurve;
			set.x = mySettings.x;
			set.y = mySettings.y;
			set.w = mySettings.w;
			set.h = mySettings.h;
		}

		/// <summary>
		/// Reads the controls back into mySettings, converting indices and tags to values, then
		/// closes the dialog with DialogResult true.
		/// </summary>
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			mySettings.quality = (uint)QualityComboBox.SelectedIndex;
			mySettings.bScale = ScaleComboBox.SelectedIndex != 0;
			// Index 0 (Source) is stored too, alongside bScale false.
			mySettings.newScaleIndex = (uint)ScaleComboBox.SelectedIndex;
			mySettings.bMake16x9 = Force16x9Checkbox.IsChecked == true;

			if(mySettings.bScale)
			{
				// The selected scale item's Tag holds the target height, and the width is derived
				// from the source size and the 16:9 flag. If the tag is not an unsigned number,
				// TryParse sets newHeight to 0 and newWidth keeps its old value.
				if(uint.TryParse(((ComboBoxItem)ScaleComboBox.SelectedItem).Tag.ToString(), out mySettings.newHeight))
				{
					mySettings.newWidth = Utils.GetScaledWidthFromScaleHeight((uint)sourceWidth, (uint)sourceHeight, mySettings.newHeight, mySettings.bMake16x9);
				}
			}
			
			// Without scaling, this string uses the stored width and height, 1920x1080 by default.
			mySettings.newDimensionsString = mySettings.newWidth + "x" + mySettings.newHeight;

			mySettings.rateIndex = RateComboBox.SelectedIndex;
			// Index 0 copies sourceRate. Any other index uses its Tag, e.g. the 23.976 item gives
			// newRate 23.976 and the 0.2 item gives 0.2.
			mySettings.bOverrideRate = (RateComboBox.SelectedIndex != 0);
			if (mySettings.bOverrideRate)
			{
				mySettings.newRate = float.Parse(((ComboBoxItem)RateComboBox.SelectedItem).Tag.ToString());
			}
			else
			{
				mySettings.newRate = (float)sourceRate;
			}

			mySettings.bMaintainPitch = MaintainPitchCheckBox.IsChecked == true;
			mySettings.bLeftEyeAudio = LeftEyeAudioItem.IsSelected;
			mySettings.format = FormatAVIItem.IsSelected ? FileFormat.F_AVI : FileFormat.F_MOV;

            // Overwrite setting no longer used; true by default
            mySettings.bOverwriteExisting = true;

            mySettings.bRememberSettings = RememberSettingsCheckBox.IsChecked == true;

			mySettings.bProgressive = FieldsComboBox.SelectedItem == ItemProgressive;
			mySettings.bDeinterlace = DeinterlaceCheckBox.IsChecked == true;
			mySettings.bRemovePulldown = RemovePulldownCheckbox.IsChecked == true;

			mySettings.bVideoToTimelapse = VideoToTimelapseCheckbox.IsChecked == true;

			try
			{
				// Non-numeric text falls back to 10 drop frames; numeric text was already clamped
				// to 1..1000 by the text box handler.
				mySettings.dropFrames = Convert.ToInt32(SkipFramesTextbox.Text);
			}
			catch
			{
				mySettings.dropFrames = 10;
			}
			mySettings.bFrameBlend = FrameBlendCheckBox.IsChecked == true;
			mySettings.bDeflicker = DeflickerCheckbox.IsChecked == true;
			mySettings.bAutoDevelop = AutoDevelopCheckbox.IsChecked == true;

			// Each OK that reaches this point sends the checkbox state to the analytics manager. A
			// checked box stores mode 2, and an unchecked box stores the off value.
			if (LensCorrectCheckbox.IsChecked == true)
			{
                googleAnalyticsManager.SendStudioFishEyeOptInEvent(true);
                mySettings.lensCorrectMode = 2;
            }
            else
            {
                googleAnalyticsManager.SendStudioFishEyeOptInEvent(false);
				mySettings.lensCorrectMode = LensCorrection.LENSCORRECT_OFF;
			}
            if (LensCorrectFOVCheckbox.IsChecked == true)
            {
                mySettings.lensCorrectFOV = 2;
            }
            else
            {
                mySettings.lensCorrectFOV = 0;
            }

            mySettings.bBlackLevel = BlackSubtractCheckbox.IsChecked == true;
			mySettings.bDenoiseLevel = DenoiseRAWCheckbox.IsChecked == true;
			mySettings.bCrop = CropWindowCheckbox.IsChecked == true;
			mySettings.blackLevel = BlackLevelSlider.Value;
			mySettings.denoiseLevel = DenoiseLevelSlider.Value;

			// This table mirrors the switch in UpdateUI; index 0 and any unknown index give 113.
			switch(EncodeComboBox.SelectedIndex)
			{
				case 1:
					mySettings.encodingCurve = 30.0;
					break;
				case 2:
					mySettings.encodingCurve = 70.0;
					break;
				case 3:
					mySettings.encodingCurve = 170.0;
					break;
				case 4:
					mySettings.encodingCurve = 400.0;
					break;
				case 5:
					mySettings.encodingCurve = 900.0;
					break;
				case 6:
					mySettings.encodingCurve = 2.2;
					break;
				default:
					mySettings.encodingCurve = 113.0;
					break;
			}
			
			// Index 0 and unknown indices make decoding follow the encoding curve chosen above, so
			// this switch must run after that one.
			switch(DecodeComboBox.SelectedIndex)
			{
				case 1:
					mySettings.decodingCurve = 113.0;
					break;
				case 2:
					mySettings.decodingCurve = 2.2;
					break;
				default:
					mySettings.decodingCurve = mySettings.encodingCurve;
					break;
			}
			
			// Convert.ToInt32 throws on text that is not an integer, and nothing here catches it,
			// so the dialog closes with a result only when all four crop boxes hold integers.
			mySettings.x = Convert.ToInt32(CropXTextbox.Text);
			mySettings.y = Convert.ToInt32(CropYTextbox.Text);
			mySettings.w = Convert.ToInt32(CropWTextbox.Text);
			mySettings.h = Convert.ToInt32(CropHTextbox.Text);
			
			DialogResult = true;
			Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void RateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Returns early while the checkbox is still null, which can happen if the event fires
			// during InitializeComponent.
			if (MaintainPitchCheckBox == null)
				return;

			// Here pitch is disabled for the Source rate or for sources taller than 1440 lines;
			// audio presence only decides whether the row shows.
			if ((RateComboBox.SelectedIndex == 0) || ( sourceHeight > 1440) ) 
			{
				MaintainPitchCheckBox.IsEnabled = false;
				MaintainPitchCheckBox.Foreground = Brushes.Gray;
				AudioPitchGrid.Visibility = Visibility.Hidden;
			}
			else
			{
				MaintainPitchCheckBox.IsEnabled = true;
				MaintainPitchCheckBox.Foreground = Brushes.White;
				AudioPitchGrid.Visibility = hasAudio ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private void ScaleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Runs the same 16:9 test as UpdateUI on each scale change, and resets the checkbox to
			// the saved bMake16x9.
			if (Force16x9Grid == null)
				return;

			// Update visibility of pixel aspect ratio control
			Force16x9Grid.Visibility = Visibility.Hidden;
			Force16x9Checkbox.IsChecked = mySettings.bMake16x9;

			if ((sourceHeight * 16) != (sourceWidth * 9))
			{
				if (Item1440p.IsSelected || Item1080p.IsSelected || Item720p.IsSelected || Item576p.IsSelected || Item480p.IsSelected)
				{
					Force16x9Grid.Visibility = Visibility.Visible;
				}
			}
		}

		private void FieldsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Checks the combo box's own Visibility property, which hiding FieldsGrid does not
			// change.
			if ((FieldsComboBox.Visibility != Visibility.Visible) || (DeinterlaceGrid == null) || (RemovePulldownGrid == null))
				return;

			if (FieldsComboBox.SelectedItem == ItemProgressive)
			{
				DeinterlaceGrid.Visibility = RemovePulldownGrid.Visibility = Visibility.Hidden;
				DeinterlaceGrid.IsEnabled = RemovePulldownGrid.IsEnabled = false;
			}
			else
			{
				DeinterlaceGrid.Visibility = Visibility.Visible;
				DeinterlaceGrid.IsEnabled = true;

				// As in UpdateUI, pulldown removal is offered only for interlaced sources at
				// 29.97.
				if (Math.Round(sourceRate, 2) == 29.97)
				{
					RemovePulldownGrid.Visibility = Visibility.Visible;
					RemovePulldownGrid.IsEnabled = true;
				}
				else
				{
					RemovePulldownGrid.Visibility = Visibility.Hidden;
					RemovePulldownGrid.IsEnabled = false;
				}
			}
		}

		private void VideoToTimelapseClick(object sender, RoutedEventArgs e)
		{
			if (VideoToTimelapseCheckbox.IsChecked == true)
            {
                DropFramesGrid.Visibility = FrameBlendGrid.Visibility = Visibility.Visible;
            }
            else
            {
                DropFramesGrid.Visibility = FrameBlendGrid.Visibility = Visibility.Hidden;
            }
		}

		/// <summary>
		/// Clamps typed counts to 1..1000 and rewrites the text only when clamping changed it.
		/// Non-numbers count as 10 for the slider but stay as typed. Typing 50 sets the slider to
		/// 1.69897; its handler rounds back to 50, which equals the text, so the update stops
		/// there.
		/// </summary>
		private void SkipFramesTextbox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if ((SkipFramesTextbox != null) && (SkipFramesSlider != null))
			{
				int v, w;
				try
				{
					w = Convert.ToInt32(SkipFramesTextbox.Text);
				}
				catch
				{
					w = 10;
				}

				v = w;

				// validate range
				if (v < 1)
					v = 1;
				if (v > 1000)
					v = 1000;

				// correct the string and slider if it was out of range
				if (v != w)
					SkipFramesTextbox.Text = v.ToString();

				// set the slider value as needed
				double y = Math.Log10(v);
				if (y != SkipFramesSlider.Value)
					SkipFramesSlider.Value = y;
			}
		}

		/// <summary>
		/// Maps the log slider back to a count, e.g. 1.5 gives (int)(31.62 + 0.5) = 32. The count
		/// is written to the text only if it differs, and the text handler then snaps the slider to
		/// log10(32), which maps back to 32 and ends the exchange.
		/// </summary>
		private void SkipFramesSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if ((SkipFramesTextbox != null) && (SkipFramesSlider != null))
			{
				double slideVal = SkipFramesSlider.Value;
				int val, t;
				val = (int)(Math.Pow(10, slideVal) + 0.5);


				// validate
				if (val < 1)
					val = 1;
				if (val > 1000)
					val = 1000;

				// set the text box value as needed
				try
				{
					t = Convert.ToInt32(SkipFramesTextbox.Text);

				}
				catch
				{
					t = 10;
				}

				if (val != t)
					SkipFramesTextbox.Text = val.ToString();
			}
		}

		private void DeflickerTimelapseClick(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Uses Hidden, which keeps the row's layout space, while UpdateUI collapses the same row
		/// when the box is unchecked.
		/// </summary>
		private void BlackSubtractClick(object sender, RoutedEventArgs e)
		{
			if (BlackSubtractCheckbox.IsChecked == true)
            {
                BlackLevelGrid.Visibility = Visibility.Visible;
            }
            else
            {
                BlackLevelGrid.Visibility = Visibility.Hidden;
            }
		}

		private void DenoiseRAWClick(object sender, RoutedEventArgs e)
		{
			if (DenoiseRAWCheckbox.IsChecked == true)
            {
                DenoiseLevelGrid.Visibility = Visibility.Visible;
            }
            else
            {
                DenoiseLevelGrid.Visibility = Visibility.Hidden;
            }
		}

		private void CropWindowClick(object sender, RoutedEventArgs e)
		{
			if (CropWindowCheckbox.IsChecked == true)
            {
                CropRegionGrid.Visibility = Visibility.Visible;
            }
            else
            {
                CropRegionGrid.Visibility = Visibility.Hidden;
            }
		}

		/// <summary>
		/// Writes the slider value truncated to three decimals, e.g. 0.12345 becomes 0.123. The
		/// text handler then moves the slider to 0.123, and this handler fires again, finds both
		/// equal and stops.
		/// </summary>
		private void BlackLevelSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if ((BlackLevelTextbox != null) && (BlackLevelSlider != null))
			{
				double blackSliderValue = BlackLevelSlider.Value;
				double blackLevel = 0;
				
				try
				{
					blackLevel = Convert.ToDouble(BlackLevelTextbox.Text);
				}
				catch
				{
					blackLevel = 0.0;
				}

				if(blackSliderValue != blackLevel)
				{
					blackSliderValue = (int)(blackSliderValue * 1000) / 1000.0;
					BlackLevelTextbox.Text = blackSliderValue.ToString();
				}
				
			}
		}

		/// <summary>
		/// Unparseable text counts as 0 and moves the slider to 0 while leaving the text as typed.
		/// </summary>
		private void BlackLevelTextbox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if ((BlackLevelTextbox != null) && (BlackLevelSlider != null))
			{
				double blackSliderValue = BlackLevelSlider.Value;
				double blackLevel = 0;
				
				try
				{
					blackLevel = Convert.ToDouble(BlackLevelTextbox.Text);
				}
				catch
				{
					blackLevel = 0.0;
				}

				if(blackSliderValue != blackLevel)
				{
					BlackLevelSlider.Value = blackLevel;
				}
				
			}
		}

		/// <summary>
		/// Same three-decimal round trip as the black level pair, e.g. 0.4567 is written as 0.456
		/// and the slider then snaps to it.
		/// </summary>
		private void DenoiseLevelSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			
			if ((DenoiseLevelTextbox != null) && (DenoiseLevelSlider != null))
			{
				double denoiseSliderValue = DenoiseLevelSlider.Value;
				double denoiseLevel = 0;
				
				try
				{
					denoiseLevel = Convert.ToDouble(DenoiseLevelTextbox.Text);
				}
				catch
				{
					denoiseLevel = 0.0;
				}

				if(denoiseSliderValue != denoiseLevel)
				{
					denoiseSliderValue = (int)(denoiseSliderValue * 1000) / 1000.0;
					DenoiseLevelTextbox.Text = denoiseSliderValue.ToString();
				}
				
			}
		}

		private void DenoiseLevelTextbox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if ((DenoiseLevelTextbox != null) && (DenoiseLevelSlider != null))
			{
				double denoiseSliderValue = DenoiseLevelSlider.Value;
				double denoiseLevel = 0;
				
				try
				{
					denoiseLevel = Convert.ToDouble(DenoiseLevelTextbox.Text);
				}
				catch
				{
					denoiseLevel = 0.0;
				}

				if(denoiseSliderValue != denoiseLevel)
				{
					DenoiseLevelSlider.Value = denoiseLevel;
				}
				
			}
		}

		private void CropXTextbox_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void CropYTextbox_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void CropWTextbox_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void CropHTextbox_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void EncodeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		private void DecodeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		private void LensCorrectClick(object sender, RoutedEventArgs e)
		{
		
		}

		private void AutoDevelopClick(object sender, RoutedEventArgs e)
		{

		}
	}
}
