/*
 * A window that shows the fields of a License in text boxes, plus a status line for expired or
 * free licenses. Only the constructor that takes a license fills the fields, by calling UpdateUI.
 * The default constructor creates an empty License but leaves the controls as the XAML defines
 * them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace GarmeNia
{
    public partial class ActivationWindow : Window
    {
        private License myLicense;

        public ActivationWindow()
        {
            InitializeComponent();
            myLicense = new License();
        }

        public ActivationWindow(License license)
        {
            InitializeComponent();
            myLicense = license;
            UpdateUI();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Copies each license field into its box, so it must run after InitializeComponent has
        /// created the controls.
        /// </summary>
        private void UpdateUI()
        {
            // A null license passed to the second constructor is replaced by an empty one, so the
            // field reads below have an object to work on.
            if (null == myLicense)
            {
                myLicense = new License(); // empty license
            }

            SerialNumberTextBox.Text = myLicense.SerialNumber;
            EmailTextBox.Text = myLicense.userInfo.emailAddress;
            UserNameTextBox.Text = myLicense.UserName;
            SystemCodeText.Text = myLicense.SystemCode;
            ActivationKeyTextBox.Text = myLicense.ActivationKey;

            // Only the Expired and Free license types set a status message. Any other type leaves
            // StatusTextBlock with whatever text it already had.
            switch (myLicense.GetLicenseType())
            {
                case LicenseType.Expired:
                    StatusTextBlock.Text = "Trial Expired! Please activate your software now.";
                    break;
                case LicenseType.Free:
                    StatusTextBlock.Text = "Free version of JalteTor Studio";
                    break;
                default:
                    break;
            }
        }
    }
}
