/*
 * Final import screen: UpdateControls keeps the device and shows its camera name, and the Done
 * button reports that device to the import controller.
 */
namespace WellaRen
{
	/// <summary>
	/// Interaction logic for UserControlDoneImporting.xaml
	/// </summary>
	public partial class UserControlDoneImporting
	{
		// store the device
		private Device _device;

		/*
		==========================================
		constructor
		==========================================
		*/

		public UserControlDoneImporting()
		{
			this.InitializeComponent();
		}

		public void UpdateControls(Device device)
		{
			if (device == null)
			{
				return;
			}

			_device = device;
			this.LabelCameraName.Content = _device.CameraName;
		}

		private void ButtonDone_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Skips the notification if UpdateControls never received a device.
			if (_device == null)
			{
				return;
			}

			Builder.ImportController.FireImportDone(_device);
		}
	}
}
