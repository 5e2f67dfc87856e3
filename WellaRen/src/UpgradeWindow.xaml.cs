using System.Windows;
using System.Windows.Input;

namespace WellaRen
{
    /// <summary>
    /// Interaction logic for UpgradeWindow.xaml: the notice App places at the bottom right of the
    /// screen when UpdateSoftwareController finds a newer importer.
    /// </summary>
    public partial class UpgradeWindow : Window
    {
        public UpgradeWindow()
        {
            InitializeComponent();
        }

        #region Window events

        /// <summary>
        /// Hidden rather than closed, so the next check can show the same window again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        private void ButtonUpdateNow_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            Builder.UpdateSoftwareController.UpdateSoftware();
        }

        private void ButtonLater_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        #endregion Window events
    }
}
