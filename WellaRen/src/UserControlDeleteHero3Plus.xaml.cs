/*
 * Tells the user how to delete files on a specific camera type. UpdateControls keeps the device
 * for both buttons, and each button ends the delete step by passing that device to the import
 * controller.
 */
using System.Diagnostics;
using System.Linq;

namespace WellaRen
{
	/// <summary>
	/// Interaction logic for UserControlDeleteHero3Plus.xaml
	/// </summary>
	public partial class UserControlDeleteHero3Plus
	{
		private Device _device;

		public UserControlDeleteHero3Plus()
		{
			this.InitializeComponent();
		}

		public void UpdateControls(Device device)
		{
			if (device == null)
			{
				return;
			}

			_device                    = device;
			this.LabelCameraName.Content = device.CameraName;
		}

		private void ButtonContinue_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Builder.ImportController.FireDeleteDone(_device);
		}

		private void ButtonLearnMore_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			var learnMore = new Process();
			learnMore.StartInfo.FileName = "http://camera-support.example/support/articles/how-to-delete-files-from-microsd-cards-with-hero3plus?from=studio25";
			// Opens the help page, then still finishes the delete step so the flow moves on.
			learnMore.Start();
			Builder.ImportController.FireDeleteDone(_device);
		}
	}
}
