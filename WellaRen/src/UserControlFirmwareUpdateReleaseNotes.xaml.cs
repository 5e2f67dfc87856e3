/*
 * Release notes step of the firmware update. Continue moves the flow on to the license step
 * through the firmware update controller. Cancel skips the update altogether, which is the same
 * call the license step's Cancel makes.
 */
namespace WellaRen
{
	/// <summary>
	/// Interaction logic for UserControlFirmwareUpdateReleaseNotes.xaml
	/// </summary>
	public partial class UserControlFirmwareUpdateReleaseNotes
	{
		public UserControlFirmwareUpdateReleaseNotes()
		{
			this.InitializeComponent();
		}

		/*
		==========================================
		event handlers
		==========================================
		*/

		private void ButtonContinue_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Builder.FirmwareUpdateController.FireFirmwareUpdateEula();
		}

		private void ButtonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Builder.FirmwareUpdateController.FireFirmwareUpdateSkip();
		}
	}
}
