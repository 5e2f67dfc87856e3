/*
 * Lets the user pick a camera folder name for one device and reports the outcome to another thread
 * through an AutoResetEvent. UpdateViewModel must run first: it binds a fresh validating view
 * model for the device and resets the event. Continue copies the name to the device and clears
 * Cancelled, while Cancel or closing the window sets it. Each path then signals the event and
 * hides the window, which is reused rather than closed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Resources;
using System.Threading;

namespace WellaRen
{
    /// <summary>
    /// Interaction logic for CameraFolderWindow.xaml
    /// </summary>
    public partial class CameraFolderWindow : Window
    {
        /// <summary>
        /// As an AutoResetEvent, each Set releases one waiter and then resets itself.
        /// </summary>
        private AutoResetEvent _doneEvent = new AutoResetEvent(false);
        private bool _cancelled = false;

        private Device _device;
        private CameraFolderViewModel _cameraFolderViewModel;

        public AutoResetEvent DoneEvent
        {
            get
            {
                return _doneEvent;
            }
            set
            {
                _doneEvent = value;
            }
        }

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
       
        public CameraFolderWindow()
        {
            InitializeComponent();
        }

        #region eventHandlers

        private void CameraFolderViewModel_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            // Keeps Continue enabled only while the view model reports no validation errors.
            ButtonContinue.IsEnabled = !_cameraFolderViewModel.HasErrors;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr window = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            Utils.SetForegroundWindow(window);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelled is written before the event is set, so a thread woken by the event reads
            // the final outcome.
            Cancelled = true;
            DoneEvent.Set();
            e.Cancel = true;

            Hide();
        }

        /// <summary>
        /// Re-checks errors on every key release as well as on ErrorsChanged.
        /// </summary>
        private void TextBoxCameraFolderName_KeyUp(object sender, KeyEventArgs e)
        {
            if (_cameraFolderViewModel.HasErrors)
            {
                ButtonContinue.IsEnabled = false;
            }
            else
            {
                ButtonContinue.IsEnabled = true;
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = true;
            DoneEvent.Set();
            Hide();
        }

        private void ButtonContinue_Click(object sender, RoutedEventArgs e)
        {
            // This is the only place the device is changed; cancelling leaves its CameraFolderName
            // as it was.
            _device.CameraFolderName = _cameraFolderViewModel.CameraFolderName;

            Cancelled = false;
            DoneEvent.Set();
            Hide();
        }
        #endregion

        public void UpdateViewModel(Device device)
        {
            // A null device leaves the previous device, view model and event state in place,
            // including any earlier signal.
            if (device == null)
            {
                return;
            }
            _device = device;
            _cameraFolderViewModel = new CameraFolderViewModel(_device);
            _cameraFolderViewModel.ErrorsChanged += CameraFolderViewModel_ErrorsChanged;

            // Clearing DataContext before assigning forces the text box to rebind to the new view
            // model.
            TextBoxCameraFolderName.DataContext = null;
            TextBoxCameraFolderName.DataContext = _cameraFolderViewModel;

            DoneEvent.Reset();
        }

        
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Begin dragging the window
            this.DragMove();
        }
    }
}
