/*
 * Shows a caption with the total size and file count of the files being deleted from the device.
 * The cancel button ends the delete step for the stored device through the import controller.
 */
using System.Linq;

namespace WellaRen
{
	/// <summary>
	/// Interaction logic for UserControlDeleting.xaml
	/// </summary>
	public partial class UserControlDeleting
	{
		private Device _device;

		/*
		==========================================
		constructor
		==========================================
		*/

		public UserControlDeleting()
		{
			this.InitializeComponent();
		}

		/*
		==========================================
		public methods
		==========================================
		*/

		public void UpdateControls(Device device)
		{
			if (device == null)
			{
				return;
			}

			_device = device;
			var  fileSizeStr = string.Empty;
			long fileSize    = 0;
			var  fileSizeMb  = device.GetTotalFileSizeMB();
			var  fileSizeGb  = device.GetTotalFileSizeGB();

			// The test is strictly greater than 1, so a total the device reports as exactly 1 GB
			// is shown in MB. For example, 3 GB gives "3 GB", while 1 GB falls through to the MB
			// value.
			if (fileSizeGb > 1)
			{
				fileSize    = fileSizeGb;
				fileSizeStr = "GB";
			}
			else
			{
				fileSize    = fileSizeMb;
				fileSizeStr = "MB";
			}

			this.Caption = string.Format("Deleting from camera {0} {1}, {2} files", fileSize, fileSizeStr, device.GetFileCount());
		}

		/*
		==========================================
		accessors / mutators
		==========================================
		*/

		public string Caption
		{
			set
			{
				this.LabelDeleting.Content = value;
			}
		}

		private void ButtonImportCancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Builder.ImportController.FireDeleteDone(_device);
		}
	}
}
