/*
 * Presents a preferences window for the save location, four import options and the connected
 * cameras, and maps them to and from Settings.Default. LoadSettings fills the controls from stored
 * values and rebuilds the camera panel from Builder.DeviceList. SaveSettings writes the values
 * back, updates each device's entry in Builder.ConnectedCamerasFile and points a shortcut in the
 * user's Links folder at the save location. Closing the window just hides it, so one instance is
 * reused and callers refresh it through UpdateControls or the device added and removed handlers.
 * The OK button notifies the camera controls through PreferenceChangesAccepted, saves, reports
 * analytics and then raises the import controller's preferences-changed notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Convert = System.Convert;
using RenleZa;
using WellaRen.Properties;
using IWshRuntimeLibrary;

namespace WellaRen
{
    public partial class PreferencesWindow
    {
        /// <summary>
        /// The signature takes no arguments, so subscribers read whatever state they need
        /// themselves.
        /// </summary>
        public delegate void PreferencesHandler();

        /// <summary>
        /// Each UserControlConnectedCamera built in LoadConnectedCameras subscribes here, so OK
        /// reaches every camera control added to the panel.
        /// </summary>
        public event PreferencesHandler PreferenceChangesAccepted;

        /// <summary>
        /// Tab icons that TabControlPreferences_SelectionChanged swaps; they are created once in
        /// LoadImages.
        /// </summary>
        private BitmapImage _settingsActive;
        private BitmapImage _settingsSelected;
        private BitmapImage _cameraActive;
        private BitmapImage _cameraSelected;

        public void FirePreferenceChangesAccepted()
        {
            // With no subscribers the event is null, and invoking it would throw a
            // NullReferenceException.
            if (PreferenceChangesAccepted == null) return;
            PreferenceChangesAccepted();
        }

        public PreferencesWindow()
        {
            InitializeComponent();

            // Matches the state for tab 0, so the right path shows before any selection change.
            PathGeneral.Visibility = Visibility.Visible;
            PathCamera.Visibility = Visibility.Collapsed;
            
            LoadImages();
            LoadSettings();
        }

        public void Preferences_DeviceAdded()
        {
            // Rebuilds the whole camera panel from the current Builder.DeviceList rather than
            // adding or removing a single control.
            LoadConnectedCameras();
        }

        public void Preferences_DeviceRemoved()
        {
            LoadConnectedCameras();
        }

        public void UpdateControls()
        {
            // The window is hidden rather than closed, so this re-reads Settings.Default and
            // clears edits that were discarded with Cancel before the window is shown again.
            LoadSettings();
        }

        #region Window Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists only once the window has been created, which is why this
            // runs on Loaded instead of in the constructor.
            var hWnd = new WindowInteropHelper(this).Handle;
            Utils.SetForegroundWindow(hWnd);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps the instance, its event subscriptions and its
            // camera controls for the next Show.
            e.Cancel = true;
            Hide();
        }

        private void TabControlPreferences_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (TabControlPreferences.SelectedIndex)
            {
                // Index 0 is the general tab: its icon shows the active image and only the general
                // path is visible. Index 1 reverses this, and any other index leaves the images
                // and paths unchanged.
                case 0:
                    {
                        ImageGeneralSettings.Source = _settingsActive;
                        ImageCameraTab.Source = _cameraSelected;

                        PathGeneral.Visibility = Visibility.Visible;
                        PathCamera.Visibility = Visibility.Collapsed;
                        break;
                    }
                case 1:
                    {
                        ImageGeneralSettings.Source = _settingsSelected;
                        ImageCameraTab.Source = _cameraActive;

                        PathGeneral.Visibility = Visibility.Collapsed;
                        PathCamera.Visibility = Visibility.Visible;                        
                        break;
                    }
            }
        }

        private void ButtonChangeLocation_Click(object sender, RoutedEventArgs e)
        {
            // A new FileSystemIO is created on each click. The label shows its
            // DestinationDirectory, and SaveSettings later stores that label text as SaveLocation.
            var fileIO = new FileSystemIO();
            fileIO.BrowseForNewDestinationDirectory();
            LabelFileLocation.Content = fileIO.DestinationDirectory;
        }

        #endregion Window Events

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Subscribers run before the new values are written to Settings.Default and before the
            // camera file is updated.
            FirePreferenceChangesAccepted();
            SaveSettings();
            SendAnalytics();
            
            Hide();

            // Raised after the window is hidden and the settings are saved, so handlers see the
            // saved values.
            Builder.ImportController.FirePreferencesChanged();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved, and the edited control values stay until UpdateControls reloads
            // them.
            Hide();
        }

        private void LoadImages()
        {
            _settingsActive = new BitmapImage(new Uri(@"..\Images\General_Settings_Active.png", UriKind.Relative));
            _settingsSelected = new BitmapImage(new Uri(@"..\Images\General_Settings_Selected.png", UriKind.Relative));
            _cameraActive = new BitmapImage(new Uri(@"..\Images\HeroCamera_Active.png", UriKind.Relative));
            _cameraSelected = new BitmapImage(new Uri(@"..\Images\HeroCamera.png", UriKind.Relative));
        }

        private void LoadSettings()
        {
            LabelFileLocation.Content = Settings.Default.SaveLocation.ToString();
            // Convert.ToBoolean turns the stored setting into a bool that is assigned to the
            // nullable IsChecked.
            CheckBoxUseWellaRen.IsChecked = Convert.ToBoolean(Settings.Default.UseWellaRen);
            CheckBoxShowImportInStudio.IsChecked = Convert.ToBoolean(Settings.Default.ShowMediaInStudio);
            CheckBoxAutoSyncTime.IsChecked = Convert.ToBoolean(Settings.Default.AutoSyncTime);
            CheckBoxAlwaysDeleteMedia.IsChecked = Convert.ToBoolean(Settings.Default.DeleteCameraFiles);
            // The panel is rebuilt here as well, so UpdateControls also refreshes the camera list.
            LoadConnectedCameras();
        }

        private void SaveSettings()
        {
            Settings.Default.SaveLocation = LabelFileLocation.Content.ToString();
            // IsChecked is a nullable bool, and Convert.ToBoolean returns false for a null box, so
            // an indeterminate box is stored as false.
            Settings.Default.UseWellaRen = Convert.ToBoolean(CheckBoxUseWellaRen.IsChecked);
            Settings.Default.ShowMediaInStudio = Convert.ToBoolean(CheckBoxShowImportInStudio.IsChecked);
            Settings.Default.AutoSyncTime = Convert.ToBoolean(CheckBoxAutoSyncTime.IsChecked);
            Settings.Default.DeleteCameraFiles = Convert.ToBoolean(CheckBoxAlwaysDeleteMedia.IsChecked);
            // Settings are persisted before the camera file and the shortcut are written, so an
            // exception in those later steps does not lose them.
            Settings.Default.Save();
            SaveSettingsCameraFolderNames();            
            AddToFavorites();
        }

        private void SaveSettingsCameraFolderNames()
        {
            // An empty list returns early; the loop would do nothing in that case anyway.
            if (Builder.DeviceList.Count == 0) { return; }

            foreach (Device device in Builder.DeviceList)
            {
                // Every device in the current list gets its entry written, and devices no longer
                // in the list are not touched here.
                Builder.ConnectedCamerasFile.UpdateCamerasFile(device);
            }
        }

        private void LoadConnectedCameras()
        {
            // Previous controls are cleared before the rebuild so that no camera is listed twice.
            StackPanelCamerasConnected.Children.Clear();

            if (Builder.DeviceList.Count == 0) // no cameras connected
            {
                // A placeholder control is shown instead of an empty panel.
                StackPanelCamerasConnected.Children.Add(new UserControlNoCamerasConnected());
                return;
            }

            foreach (Device device in Builder.DeviceList)
            {
                UserControlConnectedCamera uc = new UserControlConnectedCamera(device);
                // A camera control that reports errors disables OK until a later report clears
                // them.
                uc.ErrorsChanged += userControlConnectedCamera_ErrorsChanged;
                this.PreferenceChangesAccepted += uc.PreferencesWindow_PreferenceChangesAccepted;
                StackPanelCamerasConnected.Children.Add(uc);
            }
        }

        private void userControlConnectedCamera_ErrorsChanged(bool hasErrors)
        {
            // The last value reported by any camera control wins.
            ButtonOK.IsEnabled = !hasErrors;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing anywhere on it that does not handle the
            // click itself.
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void AddToFavorites()
        {
            // Builds the path UserProfile\Links\JalteTor.lnk; Explorer lists the Links folder as
            // Favorites.
            var profileLocation = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var shortcutLocation = profileLocation + "\\Links\\JalteTor.lnk";

            var shell = new WshShell();

            // CreateShortcut opens the .lnk at that path or starts a new one, and Save writes it,
            // so each save repoints the same shortcut at the current SaveLocation.
            var shortcut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);
            shortcut.TargetPath = Settings.Default.SaveLocation;
            shortcut.Save();
        }

        private void SendAnalytics()
        {
            // An event is sent only for an option that is switched on, and turning an option off
            // sends nothing.
            if (Convert.ToBoolean(CheckBoxShowImportInStudio.IsChecked))
            {
                WellaRen.Builder.GoogleAnalyticsManager.SendImporterOptInAutoLaunchStudioAfterImportEvent();
            }
            if (Convert.ToBoolean(CheckBoxAlwaysDeleteMedia.IsChecked))
            {
                WellaRen.Builder.GoogleAnalyticsManager.SendImporterOptInAutoDeleteAfterImportEvent();
            }
        }

    }
}
