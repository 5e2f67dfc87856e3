/*
 * Snapshots the export dialog's choices into plain fields: the checked preset radio button, each
 * combo box's selected index, the bitrate slider value and the optical-flow checkbox. The window
 * constructor fills them at once. The empty constructor leaves the defaults, including a 10.0
 * bitrate, until UpdateSettings is called.
 */
using System;

namespace GarmeNia
{
    public class ExportVideoSettings
    {
        public double bitrate = 10.0;

        public ExportVideoPreset selectedPreset;
        public int selectedFormatIndex;
        public int selectedScaleIndex;
        public int selectedRateIndex;
        public int selectedQualityIndex;
        public int selected3DIndex;

        public string exportVideoDirectory;
        public Boolean enableOpticalFlow; 


        // - - - - - - Construction/Destruction - - - - - - 

        public ExportVideoSettings()
        {
        }

        public ExportVideoSettings(ExportWindow window)
        {
            UpdateSettings(window);
        }

        public void UpdateSettings(ExportWindow window)
        {
            // IsChecked is a nullable bool, so comparing with true treats null as unchecked; if no
            // radio button is checked, selectedPreset keeps its previous value.
            if (window.PresetRadio_YouTube.IsChecked == true)
            {
                selectedPreset = ExportVideoPreset.YouTube;
            }
            else if (window.PresetRadio_Vimeo.IsChecked == true)
            {
                selectedPreset = ExportVideoPreset.Vimeo;
            }
            else if (window.PresetRadio_Mobile.IsChecked == true)
            {
                selectedPreset = ExportVideoPreset.MobileDevice;
            }
            else if (window.PresetRadio_HD720p.IsChecked == true)
            {
                selectedPreset = ExportVideoPreset.HD720p;
            }
            else if (window.PresetRadio_1080p.IsChecked == true)
            {
                selectedPreset = ExportVideoPreset.HD1080p;
            }
            else if (window.PresetRadio_UHD4K.IsChecked == true)
            {
                selectedPreset = ExportVideoPreset.UHD4K;
            }
            else if (window.PresetRadio_Archive.IsChecked == true)
            {
                selectedPreset = ExportVideoPreset.Archive;
            }
            else if (window.PresetRadio_Custom.IsChecked == true)
            {
                selectedPreset = ExportVideoPreset.Custom;
            }

            // SelectedIndex is −1 when a combo box has no selection, and that value is stored as
            // is.
            selectedFormatIndex = window.FileFormatComboBox.SelectedIndex;
            selectedScaleIndex = window.ScaleComboBox.SelectedIndex;
            selectedRateIndex = window.RateComboBox.SelectedIndex;
            selectedQualityIndex = window.QualityComboBox.SelectedIndex;
            selected3DIndex = window.Format3DComboBox.SelectedIndex;
            bitrate = window.BitrateSlider.Value;
            // IsChecked.Value throws InvalidOperationException if the checkbox is in its
            // indeterminate (null) state.
            enableOpticalFlow = window.OpticalFlowCheckBox.IsChecked.Value;
        }


    }
}
