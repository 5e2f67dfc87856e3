using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace WellaRen
{
    /// <summary>
    /// Interaction logic for FirmwareUpdateWindow.xaml. FirmwareUpdateController fills
    /// StackPanelFirmwareUpdate with the step to show: release notes, licence, progress, result.
    /// </summary>
    public partial class FirmwareUpdateWindow : Window
    {
        private double _fullWidth;
        private double _fullHeight;

        public FirmwareUpdateWindow()
        {
            InitializeComponent();

            _fullWidth = Width;
            _fullHeight = Height;
        }

        /// <summary>
        /// Back to the full size that the release notes and licence need.
        /// </summary>
        public void Reset()
        {
            SizeToContent = SizeToContent.Manual;
            Width = _fullWidth;
            Height = _fullHeight;
        }

        /// <summary>
        /// The progress step is small, so the window fits itself around it.
        /// </summary>
        public void Shrink()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        #region Window events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            Utils.SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Hidden rather than closed, so the controller can show the same window again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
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
