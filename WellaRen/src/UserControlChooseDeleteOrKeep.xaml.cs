/*
 * Shows the delete-or-keep prompt after an import. UpdateControls stores the device and fills both
 * labels. Either button then records the choice in the field behind Delete and reports the same
 * device back through the import controller.
 */
using System;
using System.Linq;

namespace WellaRen
{
	/// <summary>
	/// Interaction logic for UserControlChooseDeleteOrKeep.xaml
	/// </summary>
	public partial class UserControlChooseDeleteOrKeep
	{
		private bool _delete;
		private Device _device;

		/*
		==========================================
		accessors / mutators
		==========================================
		*/

		public bool Delete
		{
			get
			{
				return _delete;
			}
		}

		public Device Device
		{
			get { return _device; }
			set { _device = value; }
		}

		/*
		==========================================
		constructor
		==========================================
		*/

		public UserControlChooseDeleteOrKeep()
		{
			this.InitializeComponent();
		}

		/*
		
		========================================== 
		event handlers
		========================================== 
		
		*/

		private void ButtonDelete_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// This is set before firing the event, so any listener that reads Delete during the
			// notification sees this choice.
			_delete = true;
			Builder.ImportController.FireDeleteOrKeepDone(_device);
		}

		private void ButtonKeepFiles_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			_delete = false;
			Builder.ImportController.FireDeleteOrKeepDone(_device);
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

			// The device is stored so the button handlers can pass it to the controller. A null
			// device returns early, which leaves the earlier device and labels in place.
			_device                      = device;
			this.LabelDeleteAllFiles.Content = String.Format("Delete all files from {0}?", _device.CameraName);
			this.LabelImportSuccess.Content  = String.Format("{0} files were successfully imported", _device.GetFileCount());
		}
	}
}
