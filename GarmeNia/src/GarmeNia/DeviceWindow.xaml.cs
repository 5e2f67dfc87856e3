using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace GarmeNia
{
    /// <summary>
    /// Lists the connected cameras: removable drives that hold a DCIM folder.
    /// </summary>
    public partial class DeviceWindow : Window
    {
        private Window parentWindow;

        public DeviceWindow()
        {
            InitializeComponent();
            RefreshDeviceList();
        }

        public DeviceWindow(Window parent)
            : this()
        {
            SetParentWindow(parent);
        }

        /// <summary>
        /// The parent becomes the Owner when this window is first shown, because a window can only
        /// own others once it has been shown itself.
        /// </summary>
        public void SetParentWindow(Window parent)
        {
            parentWindow = parent;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (parentWindow != null && parentWindow.IsLoaded)
            {
                Owner = parentWindow;
            }
        }

        public void RefreshDeviceList()
        {
            DeviceListBox.Items.Clear();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                try
                {
                    if (drive.DriveType == DriveType.Removable && drive.IsReady &&
                        Directory.Exists(Path.Combine(drive.RootDirectory.FullName, "DCIM")))
                    {
                        DeviceListBox.Items.Add(drive.Name + " " + drive.VolumeLabel);
                    }
                }
                catch (Exception)
                {
                    // A card pulled out or unreadable while the list is built is left out.
                }
            }
        }

        /// <summary>
        /// Closing only hides the window, so the same instance can be shown again.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
