/*
 * Lets the user view and change a WiFi accessory's SSID and password, and shows its serial number
 * and mode. The constructor copies the device's values into the controls and records the SSID and
 * password as defaults. Every text edit re-runs UpdateUI, which sets the warning texts and the OK
 * button from the validation properties. OK sends new credentials only when either field differs
 * from its default, then waits before closing.
 */
using JalteTorFirmwareUpdaterNamespace;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace GarmeNia
{
    /// <summary>
    /// Interaction logic for WiFiBacPacConfigurationWindow.xaml
    /// </summary>
    public partial class WiFiBacPacConfigurationWindow : Window
    {
        /// <summary>
        /// Null when the parameterless constructor is used; PopulateUI then leaves the controls
        /// untouched.
        /// </summary>
        JalteTorFirmwareUpdater.JalteTorWiFiBacPac thisBacPac;
        /// <summary>
        /// Set by OK when the SSID or password differs from the loaded values. It is public, so it
        /// can be read after the window closes.
        /// </summary>
        public bool changed;

        public WiFiBacPacConfigurationWindow()
        {
            InitializeComponent();
        }

        public WiFiBacPacConfigurationWindow(JalteTorFirmwareUpdater.JalteTorWiFiBacPac wfbp)
        {
            InitializeComponent();
            thisBacPac = wfbp;
            changed = false;
            PopulateUI();
        }

        public void PopulateUI()
        {
            if (thisBacPac == null)
            {
                return;
            }

            SerialNumberText.Text = thisBacPac.serialNumber;
            SSIDTextBox.Text = thisBacPac.GetBacPacSSID();
            PasswordTextBox.Text = thisBacPac.GetBacPacPassword();
            // Defaults are captured only while nothing has changed, so a later PopulateUI call
            // keeps the first loaded values for comparison.
            if (!changed)
            {
                SSIDdefault = SSIDTextBox.Text;
                PASSdefault = PasswordTextBox.Text;
            }
            // The device's mode value is used directly as the combo box index.
            WiFiModeComboBox.SelectedIndex = thisBacPac.GetBacPacMode();

            UpdateUI();
        }
        public String SSIDdefault = "";
        public String PASSdefault = "";

        /// <summary>
        /// Window variable binding properties
        /// </summary>
        #region Bindings
        public Visibility defaultWarningTextVisibility
        {
            get
            {
                if (this.PasswordTextBox == null) { return Visibility.Collapsed; }
                // Compares against one fixed default password with case-sensitive equality, so a
                // differently cased form does not show this warning.
                return this.PasswordTextBox.Text.Equals("goprohero") ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public Visibility passwordWarningTextVisibility
        {
            get
            {
                // The controls are null until InitializeComponent creates them; the warning is
                // collapsed until then.
                if (this.PasswordTextBox == null) { return Visibility.Collapsed; }
                // Valid passwords are 8 to 32 characters. Lengths of 7 or 33 show the warning,
                // while 8 and 32 hide it.
                return (this.PasswordTextBox.Text.Length < 8 || this.PasswordTextBox.Text.Length > 32) ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public Visibility ssidWarningTextVisibility
        {
            get
            {
                if (this.SSIDTextBox == null) { return Visibility.Collapsed; }
                // The SSID must be 1 to 32 characters, so an empty box shows the warning.
                return (this.SSIDTextBox.Text.Length < 1 || this.SSIDTextBox.Text.Length > 32) ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public bool isOKButtonEnabled
        {
            get
            {
                if (this.SSIDTextBox == null || this.PasswordTextBox == null) { return false; }
                // Combines all three rules. For example, a 10-character password with a
                // 5-character SSID enables OK, unless the password is the fixed default.
                return (this.PasswordTextBox.Text.Length >= 8 && this.PasswordTextBox.Text.Length <= 32 && !this.PasswordTextBox.Text.Equals("goprohero")
                    && (this.SSIDTextBox.Text.Length >= 1 && this.SSIDTextBox.Text.Length <= 32));
            }
        }
        #endregion

        /// <summary>
        /// Update the UI with the current rules
        /// </summary>
        public void UpdateUI()
        {
            if (this.SSIDWarningText != null)
                this.SSIDWarningText.Visibility = ssidWarningTextVisibility;

            if (this.PasswordWarningText != null)
                this.PasswordWarningText.Visibility = passwordWarningTextVisibility;

            if (this.DefaultWarningText != null)
                this.DefaultWarningText.Visibility = defaultWarningTextVisibility;

            if (this.OKButton != null)
                this.OKButton.IsEnabled = isOKButtonEnabled;
        }


        /// <summary>
        /// Ok button clicked, save changes and close
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            // CompareTo returns 0 only for equal strings, so any difference in either field marks
            // the settings as changed.
            if (SSIDdefault.CompareTo(SSIDTextBox.Text) != 0 || PASSdefault.CompareTo(PasswordTextBox.Text) != 0)
            {
                changed = true;
            }
            if (changed)
            {
                // Sends the edited SSID and password. OK is only enabled when both meet the length
                // rules and the password is not the fixed default.
                thisBacPac.UpdateSSIDandPassword(SSIDTextBox.Text, PasswordTextBox.Text, 4);
                // Thread.Sleep runs on the UI thread, so the window does not respond for these 2.5
                // seconds.
                Thread.Sleep(2500); // time for BacPac to reboot.
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            this.Close();
        }
        /// <summary>
        /// Cancel button clicked, close
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Event handlers to reupdate UI when user chances inputs
        /// </summary>
        private void PasswordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Revalidates on every edit, so the warnings and the OK button track the current text.
            UpdateUI();
        }
        private void SSIDTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateUI();
        }
    }
}
