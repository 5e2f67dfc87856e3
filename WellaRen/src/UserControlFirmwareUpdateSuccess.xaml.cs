/*
 * Success screen of the firmware update. The caller sets its title through Message, and Done
 * closes the update flow and then sends the succeeded analytics event.
 */
using System;
using System.Windows;

namespace WellaRen
{
	/// <summary>
	/// Interaction logic for UserControlFirmwareUpdateSuccess.xaml
	/// </summary>
	public partial class UserControlFirmwareUpdateSuccess
	{
		public String Message
		{
			set
			{
				LabelTitle.Content = value;
			}
		}

		public UserControlFirmwareUpdateSuccess()
		{
			this.InitializeComponent();
		}

		private void ButtonDone_Click(object sender, RoutedEventArgs e)
		{
			Builder.FirmwareUpdateController.FireFirmwareUpdateClose();
			Builder.GoogleAnalyticsManager.SendImporterFirmwareUpdateSucceeded();
		}
	}
}
