/*
 * Shows an indeterminate progress bar while items on a device are prepared. Cancelling does not
 * call a controller; it sets the stored device's state to SearchingCanceled instead.
 */
using System;
using System.Linq;

namespace WellaRen
{
	/// <summary>
	/// Interaction logic for UserControlSearching.xaml
	/// </summary>
	public partial class UserControlSearching
	{
		private Device _device;

		public UserControlSearching()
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
			this.LabelCameraName.Content   = String.Format("Preparing items from {0}", _device.CameraName);
			this.ProgressBarStatus.IsIndeterminate = true;
		}

		private void ButtonSearchCancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			_device.State = DeviceState.SearchingCanceled;
		}
	}
}
