/*
 * License step of the firmware update. Continue records consent in UpdateFw and tells the firmware
 * update controller to go ahead, while Cancel skips the update without touching UpdateFw.
 */
namespace WellaRen
{
	/// <summary>
	/// Interaction logic for UserControlFirmwareUpdateEula.xaml
	/// </summary>
	public partial class UserControlFirmwareUpdateEula
	{
		private bool _updateFw;

		/*
		==========================================
		accessors / mutators
		==========================================
		*/

		public bool UpdateFw
		{
			get
			{
				return _updateFw;
			}
		}

		/*
		==========================================
		constructor
		==========================================
		*/

		public UserControlFirmwareUpdateEula()
		{
			this.InitializeComponent();
		}

		public void Reset()
		{
			// Clears the acceptance checkbox so the control starts unchecked when it is shown
			// again.
			this.AcceptCheckBox.IsChecked = false;
		}

		/*
		==========================================
		event handlers
		==========================================
		*/

		private void ButtonContinue_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// This is set before firing, so handlers of the go event can already read UpdateFw as
			// true.
			_updateFw = true;
			Builder.FirmwareUpdateController.FireFirmwareUpdateGo();
		}

		private void ButtonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Builder.FirmwareUpdateController.FireFirmwareUpdateSkip();
		}
	}
}
