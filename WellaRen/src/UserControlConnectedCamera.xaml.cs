using System.ComponentModel;

namespace WellaRen
{
	/// <summary>
	/// Interaction logic for UserControlConnectedCamera.xaml: one connected camera in the
	/// Preferences' cameras tab, whose folder name is edited through a CameraFolderViewModel.
	/// </summary>
	public partial class UserControlConnectedCamera
	{
		public delegate void ErrorsChangedHandler(bool hasErrors);
		public event ErrorsChangedHandler ErrorsChanged;

		private Device _device;
		private CameraFolderViewModel _cameraFolderViewModel;

		public UserControlConnectedCamera(Device device)
		{
			this.InitializeComponent();

			_device = device;
			LabelCameraName.Content = _device.CameraName;

			_cameraFolderViewModel = new CameraFolderViewModel(_device);
			_cameraFolderViewModel.ErrorsChanged += CameraFolderViewModel_ErrorsChanged;
			TextBoxCameraFolderName.DataContext = _cameraFolderViewModel;
		}

		private void CameraFolderViewModel_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
		{
			if (ErrorsChanged != null)
				ErrorsChanged(_cameraFolderViewModel.HasErrors);
		}

		/// <summary>
		/// OK in Preferences: the edited name goes to the camera, which PreferencesWindow then
		/// writes to the connected cameras file. OK is disabled while the name has errors.
		/// </summary>
		public void PreferencesWindow_PreferenceChangesAccepted()
		{
			_device.CameraFolderName = _cameraFolderViewModel.CameraFolderName;
		}
	}
}
