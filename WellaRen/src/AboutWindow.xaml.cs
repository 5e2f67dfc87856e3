/*
 * Shows the application's About dialog. On construction it blanks the version labels, hides the
 * update button and starts a background worker that fetches the installed and available versions,
 * then decides whether to show the update controls. Closing only hides the window, so the same
 * instance is shown again later. Ctrl+U toggles the update controls by hand, and the update button
 * passes control to the update controller.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using System.Threading;
using System.ComponentModel;

namespace WellaRen
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// Read only by Window_Loaded, where true shows the update controls on load; the worker's
        /// comparison can still hide them once it finishes.
        /// </summary>
        private bool _updateAvailable = false;
     
        public bool UpdateAvailable
        {
            get
            {
                return _updateAvailable;
            }
            set
            {
                _updateAvailable = value;
            }
        }

        public AboutWindow()
        {
            InitializeComponent();

            Assembly assembly = Assembly.GetExecutingAssembly();

            // The update label is blanked but left visible, while the button stays hidden until
            // the version comparison decides.
            LabelVersion.Content = string.Empty;
            LabelUpdateVersion.Content = string.Empty;
            ButtonUpdateNow.Visibility = Visibility.Hidden;

            // The worker starts in the constructor, so the lookup may finish before or after
            // Loaded. No completion handler is attached, so the outcome is applied only inside
            // DoWork.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += GetVersionThread_DoWork;
            worker.RunWorkerAsync();
        }

        #region Window Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists once the window has been created, which is why the
            // foreground call is made on Loaded rather than in the constructor.
            IntPtr window = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            Utils.SetForegroundWindow(window);

            if (UpdateAvailable)
            {
                LabelUpdateVersion.Visibility = Visibility.Visible;
                ButtonUpdateNow.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Each step is published as soon as it is known, so the installed version still appears if
        /// the available-version lookup fails. Any exception skips the remaining steps, and only
        /// its message is logged.
        /// </summary>
        public void GetVersionThread_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "GetVersionThread";

            try
            {
                // The version lookup runs on the background worker; each label and button update
                // is passed to the UI thread through Dispatcher.Invoke. This goes through
                // Builder.AboutWindow's dispatcher, not this instance's.
                string installedVersion = Builder.UpdateSoftwareController.GetInstalledVersion();
                Builder.AboutWindow.Dispatcher.Invoke(() =>
                {
                    LabelVersion.Content = string.Format("Version {0}", installedVersion);
                });

                string availableVersion = Builder.UpdateSoftwareController.GetAvailableVersion();
                Builder.AboutWindow.Dispatcher.Invoke(() =>
                {
                    LabelUpdateVersion.Content = string.Format("Version {0} available for update", availableVersion);
                });

                // Only a negative comparison result shows the update label and button; zero or
                // positive hides both.
                int result = Builder.UpdateSoftwareController.CompareVersions(installedVersion, availableVersion);
                Builder.AboutWindow.Dispatcher.Invoke(() =>
                {
                    // show update
                    if (result < 0)
                    {
                        LabelUpdateVersion.Visibility = Visibility.Visible;
                        ButtonUpdateNow.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        LabelUpdateVersion.Visibility = Visibility.Hidden;
                        ButtonUpdateNow.Visibility = Visibility.Hidden;
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Cancelling the close keeps this instance alive, so a later show reuses it with whatever
        /// the worker last set.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        private void ButtonUpdateNow_Click(object sender, RoutedEventArgs e)
        {
            Builder.UpdateSoftwareController.UpdateSoftware();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Begin dragging the window
            this.DragMove();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Both controls flip together, keyed on the button's visibility, so this can reveal
            // them even after the comparison hid them.
            if ((e.Key == Key.U) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                if (ButtonUpdateNow.Visibility == Visibility.Hidden)
                {
                    ButtonUpdateNow.Visibility = Visibility.Visible;
                    LabelUpdateVersion.Visibility = Visibility.Visible;
                }
                else
                {
                    ButtonUpdateNow.Visibility = Visibility.Hidden;
                    LabelUpdateVersion.Visibility = Visibility.Hidden;
                }
            }
        }
        #endregion
    }
}
