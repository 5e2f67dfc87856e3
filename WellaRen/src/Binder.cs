/*
 * Connects events of the shared controllers in Builder to their handlers, so Builder.Build must
 * have run first; App calls it once during startup. Most import-controller events go back to the
 * import controller's own handlers, the device added and removed events go to the preferences
 * window, and every firmware-update event goes to the firmware update controller's own handler.
 */
namespace WellaRen
{
    public static class Binder
    {
        /// <summary>
        /// Each += adds a new subscription, so a second call would make every handler run twice per
        /// event.
        /// </summary>
        public static void Bind()
        {
            // Import controller events
            Builder.ImportController.CopyCanceled += Builder.ImportController.ImportController_CopyCancelled;
            Builder.ImportController.CopyDone += Builder.ImportController.ImportController_CopyDone;
            Builder.ImportController.CopyInterrupted += Builder.ImportController.ImportController_CopyInterrupted;
            Builder.ImportController.DeleteDone += Builder.ImportController.ImportController_DeleteDone;
            Builder.ImportController.DeleteOrKeepDone += Builder.ImportController.ImportController_DeleteOrKeepDone;
            // These two are the only events routed outside their own controller, to the
            // preferences window.
            Builder.ImportController.DeviceAdded += Builder.PreferencesWindow.Preferences_DeviceAdded;
            Builder.ImportController.DeviceRemoved += Builder.PreferencesWindow.Preferences_DeviceRemoved;
            // This is the controller's own event, separate from App's DeviceDisconnected, which
            // App also routes to ImportController_DeviceDisconnected.
            Builder.ImportController.DeviceDisconnected += Builder.ImportController.ImportController_DeviceDisconnected;
            Builder.ImportController.DeviceWithNoMemoryCardConnected += Builder.ImportController.ImportController_NoFilesFoundOnDevice;
            Builder.ImportController.ImportDone += Builder.ImportController.ImportController_ImportDone;
            Builder.ImportController.PreferencesChanged += Builder.ImportController.ImportController_PreferencesChanged;
            Builder.ImportController.SearchCanceled += Builder.ImportController.ImportController_SearchCanceled;
            Builder.ImportController.SearchDone += Builder.ImportController.ImportController_SearchDone;
            Builder.ImportController.SearchInterrupted += Builder.ImportController.ImportController_SearchInterrupted;

            // Firmware update controller events
            Builder.FirmwareUpdateController.FirmwareUpdateEula += Builder.FirmwareUpdateController.FirmwareUpdateController_FirmwareUpdateEula;
            Builder.FirmwareUpdateController.FirmwareUpdateGo += Builder.FirmwareUpdateController.FirmwareUpdateController_FirmwareUpdateGo;
            Builder.FirmwareUpdateController.FirmwareUpdateSkip += Builder.FirmwareUpdateController.FirmwareUpdateController_FirmwareUpdateSkip;
            Builder.FirmwareUpdateController.FirmwareUpdateSuccess += Builder.FirmwareUpdateController.FirmwareUpdateController_FirmwareUpdateSuccess;
            Builder.FirmwareUpdateController.FirmwareUpdateFailure += Builder.FirmwareUpdateController.FirmwareUpdateController_FirmwareUpdateFailure;
            Builder.FirmwareUpdateController.FirmwareUpdateClose += Builder.FirmwareUpdateController.FirmwareUpdateController_FirmwareUpdateClose;
        }
    }
}
