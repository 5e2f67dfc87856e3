using System.Windows;

namespace GarmeNia
{
    /// <summary>
    /// MainWindow only holds this window in a field and closes it (CloseLaunchWindow); nothing
    /// opens it.
    /// </summary>
    public partial class LaunchWindow : Window
    {
        public LaunchWindow()
        {
            InitializeComponent();
        }
    }
}
