using System.Windows;
using System.Windows.Input;

namespace WellaRen
{
    /// <summary>
    /// Interaction logic for SignOnWindow.xaml: shown by App.SignOn when UserAccountInfo finds no
    /// signed-in account; App asks UserAccountInfo again once it is closed.
    /// </summary>
    public partial class SignOnWindow : Window
    {
        public SignOnWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hidden rather than closed, so the same window can be shown again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }
    }
}
