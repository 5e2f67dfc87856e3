namespace WellaRen
{
	/// <summary>
	/// Interaction logic for UserControlNoCamerasConnected.xaml: the Preferences' cameras tab
	/// when no camera is connected.
	/// </summary>
	public partial class UserControlNoCamerasConnected
	{
		public UserControlNoCamerasConnected()
		{
			this.InitializeComponent();
		}
	}
}
