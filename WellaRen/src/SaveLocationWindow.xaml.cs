/*
 * Confirmation dialog for the save location and two import options, launching the studio and
 * deleting camera media, backed by Settings.Default. Continue writes and saves these values and
 * clears Cancelled. Cancel, or closing the window, sets Cancelled and hides it, so the caller
 * reads Cancelled after the window is dismissed to decide whether to go on.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using RenleZa;
using WellaRen.Properties;

namespace WellaRen
{
    public partial class SaveLocationWindow
    {
        /// <summary>
        /// Set to true on Cancel or close and to false on Continue. The instance survives Hide, so
        /// a previous result stays until one of those runs again.
        /// </summary>
        private bool _cancelled;

        public bool Cancelled
        {
            get { return _cancelled; }
            set { _cancelled = value; }
        }

        /// <summary>
        /// One FileSystemIO is kept for the window's lifetime and reused on every Change click.
        /// </summary>
        FileSystemIO _fsIO = new FileSystemIO();

        #region Constructors

        public SaveLocationWindow()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Window events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The controls start from the stored settings, and nothing is written back until
            // Continue.
            LabelFileLocation.Content = Settings.Default.SaveLocation.ToString();
            CheckBoxLaunchStudio.IsChecked = Settings.Default.ShowMediaInStudio;
            CheckBoxAlwaysDeleteMedia.IsChecked = Settings.Default.DeleteCameraFiles;

            var hWnd = new WindowInteropHelper(this).Handle;
            Utils.SetForegroundWindow(hWnd);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Cancelled = true;
            // The close is turned into a hide and counted as a cancel, so the window can be shown
            // again.
            e.Cancel = true;
            Hide();
        }

        private void ButtonChangeLocation_Click(object sender, RoutedEventArgs e)
        {
            _fsIO.BrowseForNewDestinationDirectory();
            LabelFileLocation.Content = _fsIO.DestinationDirectory;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = true;
            Hide();
        }

        private void ButtonContinue_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.ShowMediaInStudio = Convert.ToBoolean(CheckBoxLaunchStudio.IsChecked);
            Settings.Default.DeleteCameraFiles = Convert.ToBoolean(CheckBoxAlwaysDeleteMedia.IsChecked);
            // The label text, which comes from the settings or the last browse, becomes the new
            // SaveLocation.
            Settings.Default.SaveLocation = LabelFileLocation.Content.ToString();
            Settings.Default.Save();
            // Reset explicitly because an earlier cancel on the same instance would leave it true.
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
