/*
 * Shows the auto-save interval and the user-interface level in two combo boxes, and on OK writes
 * the choices back into the AppSettings instance the window holds. The constructor that takes
 * settings fills the controls from that instance. OK reads the controls back and then closes,
 * while Cancel only closes, so appSettings changes only through OK.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public partial class PreferencesWindow : Window
    {
        /// <summary>
        /// Settings edited by this window. The parameterless constructor creates fresh defaults and
        /// does not call UpdateUIFromSettings, so the controls keep their XAML selections.
        /// </summary>
        AppSettings appSettings;
        public PreferencesWindow()
        {
            InitializeComponent();
            appSettings = new AppSettings();
        }
        public PreferencesWindow(AppSettings _appSettings)
        {
            InitializeComponent();
            appSettings = _appSettings;
            UpdateUIFromSettings();
        }
        /// <summary>
        /// Intervals are in milliseconds: 300000 ms is 5 minutes and selects Interval_5minutes, and
        /// a value not listed here leaves the combo's selection unchanged. UILevel is used directly
        /// as an item index, so the combo's item order must match those numbers.
        /// </summary>
        private void UpdateUIFromSettings()
        {
            //Update AutoSave UI.
            switch (appSettings.autoSaveTimerInterval)
            {
                case 0:
                    AutoSaveComboBox.SelectedItem = Interval_OFF;
                    break;
                case 15000:
                    AutoSaveComboBox.SelectedItem = Interval_15seconds;
                    break;
                case 30000:
                    AutoSaveComboBox.SelectedItem = Interval_30seconds;
                    break;
                case 60000:
                    AutoSaveComboBox.SelectedItem = Interval_1minute;
                    break;
                case 300000:
                    AutoSaveComboBox.SelectedItem = Interval_5minutes;
                    break;
                case 900000:
                    AutoSaveComboBox.SelectedItem = Interval_15minutes;
                    break;
                case 1800000:
                    AutoSaveComboBox.SelectedItem = Interval_30minutes;
                    break;
                case 3600000:
                    AutoSaveComboBox.SelectedItem = Interval_60minutes;
                    break;
            }
            UserInterfaceLevelComboBox.SelectedIndex = appSettings.UILevel;
        }
        /// <summary>
        /// Inverse of UpdateUIFromSettings, so both mappings must list the same millisecond values.
        /// If no interval item is selected, autoSaveTimerInterval keeps its previous value.
        /// </summary>
        private void UpdateSettingsFromUI()
        {
            //Update Autosave Settings.
            if (AutoSaveComboBox.SelectedItem == Interval_OFF)
            {
                appSettings.autoSaveTimerInterval = 0;
            }
            else if (AutoSaveComboBox.SelectedItem == Interval_15seconds)
            {
                appSettings.autoSaveTimerInterval = 15000;
            }
            else if (AutoSaveComboBox.SelectedItem == Interval_30seconds)
            {
                appSettings.autoSaveTimerInterval = 30000;
            }
            else if (AutoSaveComboBox.SelectedItem == Interval_1minute)
            {
                appSettings.autoSaveTimerInterval = 60000;
            }
            else if (AutoSaveComboBox.SelectedItem == Interval_5minutes)
            {
                appSettings.autoSaveTimerInterval = 300000;
            }
            else if (AutoSaveComboBox.SelectedItem == Interval_15minutes)
            {
                appSettings.autoSaveTimerInterval = 900000;
            }
            else if (AutoSaveComboBox.SelectedItem == Interval_30minutes)
            {
                appSettings.autoSaveTimerInterval = 1800000;
            }
            else if (AutoSaveComboBox.SelectedItem == Interval_60minutes)
            {
                appSettings.autoSaveTimerInterval = 3600000;
            }
            appSettings.UILevel = UserInterfaceLevelComboBox.SelectedIndex;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Settings are written before Close, so the values are already in appSettings by the time
        /// the window closes.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateSettingsFromUI();
            this.Close();
        }
    }
}
