namespace WellaRen
{
	/// <summary>
	/// Interaction logic for UserControlImporting.xaml
	/// </summary>
	public partial class UserControlImporting
	{
		private Device _device;

		public UserControlImporting()
		{
			this.InitializeComponent();
		}

		public void UpdateControls(Device device)
		{
			if (device == null)
			{
				return;
			}

			_device                      = device;
			this.LabelCameraName.Content = _device.CameraName;
			this.ProgressBarStatus.Value = 0;
		}

		private void ButtonImportCancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Setting the state is what stops the copy; the device then reports the copy canceled.
			_device.State = DeviceState.CopyingCanceled;
		}
	}
}
