/*
 * Holds the program's shared controllers, windows, device list and camera-file store in static
 * fields and creates them all in one Build call, so other code reaches each object through these
 * fields. Every field stays null until Build runs, and calling Build again replaces each object
 * with a new instance.
 */
using System.Collections.Generic;
using System.Management;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace WellaRen
{
    public static class Builder
    {
        /// <summary>
        /// Shared device list; Build sets it to a new empty list, which drops any entries from an
        /// earlier build.
        /// </summary>
        public static List<Device> DeviceList;
        public static ImportController ImportController;
        public static UpdateSoftwareController UpdateSoftwareController;
        public static RalneRioSyncController RalneRioSyncController;

        public static WelcomeWindow WelcomeWindow;
        public static CameraFolderWindow CameraFolderWindow;
        public static SaveLocationWindow SaveLocationWindow;
        public static ImportingWindow ImportingWindow;
        public static SignOnWindow SignOnWindow;
        public static UserAccountInfo UserAccountInfo;
        public static AboutWindow AboutWindow;
        public static UpgradeWindow UpgradeWindow;
        public static PreferencesWindow PreferencesWindow;
        public static FirmwareUpdateController FirmwareUpdateController;
        public static FirmwareUpdateWindow FirmwareUpdateWindow;
        public static CameraSoftwareUpdateWindow CameraSoftwareUpdateWindow;
        public static MscCardUpdateWindow MscCardUpdateWindow;
        public static NoFilesWindow NoFilesWindow;
        public static InsufficientDiskSpaceWindow InsufficientDiskSpaceWindow;
        public static InsufficientSpaceOnCardWindow InsufficientSpaceOnCardWindow;
        public static CameraDisconnectedWindow CameraDisconnectedWindow;

        /// <summary>
        /// Single shared store of previously connected cameras; Build only constructs it, so its
        /// camera list stays empty until LoadPreviouslyConnectedCameras is called on it.
        /// </summary>
        public static ConnectedCamerasFile ConnectedCamerasFile;

        public static GoogleAnalyticsManager GoogleAnalyticsManager;

        public static void Build()
        {
			// Fields are assigned one by one in this order, so a constructor that reads another
			// Builder field sees only the fields assigned above it and null for the rest.
			DeviceList = new List<Device>();
            ImportController = new ImportController();
            UpdateSoftwareController = new UpdateSoftwareController();
            RalneRioSyncController = new RalneRioSyncController();

            WelcomeWindow = new WelcomeWindow();
            CameraFolderWindow = new CameraFolderWindow();
            SaveLocationWindow = new SaveLocationWindow();
            ImportingWindow = new ImportingWindow();
            SignOnWindow = new SignOnWindow();
            UserAccountInfo = new UserAccountInfo();
            AboutWindow = new AboutWindow();
            UpgradeWindow = new UpgradeWindow();
            PreferencesWindow = new PreferencesWindow();
            FirmwareUpdateController = new FirmwareUpdateController();
            FirmwareUpdateWindow = new FirmwareUpdateWindow();
            CameraSoftwareUpdateWindow = new CameraSoftwareUpdateWindow();
            MscCardUpdateWindow = new MscCardUpdateWindow();
            NoFilesWindow = new NoFilesWindow();
            InsufficientDiskSpaceWindow = new InsufficientDiskSpaceWindow();
            InsufficientSpaceOnCardWindow = new InsufficientSpaceOnCardWindow();
            CameraDisconnectedWindow = new CameraDisconnectedWindow();

            ConnectedCamerasFile = new ConnectedCamerasFile();

            // Init is called right after construction and is the last step of Build, so it runs
            // once every other field here is already assigned.
            GoogleAnalyticsManager = new GoogleAnalyticsManager();
            GoogleAnalyticsManager.Init();
        }
    }
}
