/*
 * Progress screen for a firmware update with two phases. Reset shows the download bar and
 * SetProgress moves it. SwitchToInstallingMode then swaps to the install bar, changes the title
 * and sends the start analytics event.
 */
using System.Windows;

namespace WellaRen
{
	/// <summary>
	/// Interaction logic for UserControlFirmwareUpdateProgress.xaml
	/// </summary>
	public partial class UserControlFirmwareUpdateProgress
	{
		public UserControlFirmwareUpdateProgress()
		{
			this.InitializeComponent();
		}

		public void Reset()
		{
			ProgressCopy.Visibility    = Visibility.Visible;
			ProgressInstall.Visibility = Visibility.Hidden;
			Title.Text                  = "Downloading camera software. Please don't disconnect your camera.";
		}

		public void SwitchToInstallingMode()
		{
			Title.Text                  = "Installing camera software. This may take a few minutes.";
			ProgressCopy.Visibility    = Visibility.Hidden;
			ProgressInstall.Visibility = Visibility.Visible;

			Builder.GoogleAnalyticsManager.SendImporterFirmwareUpdateStart();
		}

		public void SetProgress(int percentDone)
		{
			// Only the download bar is updated here, so calls made after SwitchToInstallingMode
			// change a hidden bar.
			ProgressCopy.Value = percentDone;
		}

		private void ButtonClose_Click(object sender, RoutedEventArgs e)
		{
			Builder.FirmwareUpdateController.FireFirmwareUpdateClose();
			// Closing from this screen is reported to analytics as a cancel.
			Builder.GoogleAnalyticsManager.SendImporterFirmwareUpdateCancel();
		}
	}
}
