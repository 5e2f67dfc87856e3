using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace WellaRen
{
    /// <summary>
    /// Interaction logic for InsufficientSpaceOnCardWindow.xaml: the firmware update package is
    /// larger than the free space on the camera's card.
    /// </summary>
    public partial class InsufficientSpaceOnCardWindow : Window
    {
        public InsufficientSpaceOnCardWindow()
        {
            InitializeComponent();
        }

        #region Window events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            Utils.SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Hidden rather than closed, so the same window can be shown again.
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

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        #endregion Window events
    }
}
