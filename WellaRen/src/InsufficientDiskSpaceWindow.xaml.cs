using System.Windows;

namespace WellaRen
{
    public partial class InsufficientDiskSpaceWindow
    {
        public InsufficientDiskSpaceWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The window is only hidden, so the one instance in Builder can be shown again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
