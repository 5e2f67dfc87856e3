using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace WellaRen
{
    /// <summary>
    /// Interaction logic for CameraSoftwareUpdateWindow.xaml: asks whether to update the camera
    /// software before importing. Cancelled tells FirmwareUpdateController the answer.
    /// </summary>
    public partial class CameraSoftwareUpdateWindow : Window
    {
        private bool _cancelled = false;

        public bool Cancelled
        {
            get
            {
                return _cancelled;
            }
            set
            {
                _cancelled = value;
            }
        }

        public CameraSoftwareUpdateWindow()
        {
            InitializeComponent();
        }

        public void UpdateControls(Device device)
        {
            // Closing the window without an answer counts as cancelled.
            Cancelled = true;
            if (device == null)
            {
                return;
            }

            LabelCameraName.Content = device.CameraName;
            LabelVersion.Content = string.Format("Version {0} is available (installed: {1})",
                Builder.FirmwareUpdateController.AvailableFirmwareVersion, device.FirmwareVersion);
        }

        #region Window events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            Utils.SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Hidden rather than closed, so the same window can be asked again for the next camera.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = true;
            Hide();
        }

        private void ButtonContinue_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = false;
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
