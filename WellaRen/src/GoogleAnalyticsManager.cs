/*
 * Sends fixed analytics events through a PelmeNo.Manager that Init creates once. Each Send method
 * returns without effect until Init has run, then reports one event; only the camera-connect event
 * carries a label, and the rest pass an empty string. Init also writes its working directory and
 * the init result to the console.
 */
using System;

namespace WellaRen
{
    public class GoogleAnalyticsManager
    {
        /// <summary>
        /// Null until Init runs; each Send method checks it first.
        /// </summary>
        private PelmeNo.Manager _googleAnalyticsManager;

        public void Init()
        {
            // Repeated calls keep the first manager and do not call init again.
            if (_googleAnalyticsManager != null)
            {
                return;
            }

            int ret = 0;

            // Assigned before init runs, so the Send methods report through it even when init
            // returned an error code.
            _googleAnalyticsManager = new PelmeNo.Manager();

            string currDir = System.Environment.CurrentDirectory;
            Console.WriteLine(String.Format("cwd = {0}", currDir));

            // The certificate bundle path is built from the current working directory, so C:\App
            // gives C:\App\curl-ca-bundle.crt and the result depends on where the process was
            // started.
            ret = _googleAnalyticsManager.init("test.db", "Windows", "garmenia", "2.5.1", String.Format("{0}\\curl-ca-bundle.crt", currDir));

            Console.WriteLine(String.Format("init() returned {0}", ret));

            // A nonzero result is only printed; nothing is thrown or returned to the caller.
            if (ret != 0)
            {
                Console.WriteLine("Error!");
            }
        }

        public void SendImporterOptInEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }
            _googleAnalyticsManager.reportEvent(PelmeNo.Event.SELREREN_ANALYTICS_EVENT_IMPORTER_OPTIN, String.Empty);
        }

        public void SendImporterOptInAutoLaunchStudioAfterImportEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }
            _googleAnalyticsManager.reportEvent(PelmeNo.Event.SELREREN_ANALYTICS_EVENT_IMPORTER_OPTIN_AUTO_LAUNCH_STUDIO_AFTER_IMPORT, String.Empty);
        }

        public void SendImporterOptInAutoDeleteAfterImportEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }
            _googleAnalyticsManager.reportEvent(PelmeNo.Event.SELREREN_ANALYTICS_EVENT_IMPORTER_OPTIN_AUTO_DELETE_AFTER_IMPORT, String.Empty);
        }

        public void SendImporterCameraConnectEvent(bool camera)
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }
            // The label is camera when the argument is true and card otherwise.
            string label = "card";
            if (camera == true)
                label = "camera";

            _googleAnalyticsManager.reportEvent(PelmeNo.Event.SELREREN_ANALYTICS_EVENT_IMPORTER_CAMERA_CONNECT, label);
        }

        public void SendImporterFirmwareUpdateAvailable()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }
            _googleAnalyticsManager.reportEvent(PelmeNo.Event.SELREREN_ANALYTICS_EVENT_IMPORTER_FIRMWARE_UPDATE_AVAILABLE, String.Empty);
        }

        public void SendImporterFirmwareUpdateStart()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }
            _googleAnalyticsManager.reportEvent(PelmeNo.Event.SELREREN_ANALYTICS_EVENT_IMPORTER_FIRMWARE_UPDATE_START, String.Empty);
        }

        public void SendImporterFirmwareUpdateCancel()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }
            _googleAnalyticsManager.reportEvent(PelmeNo.Event.SELREREN_ANALYTICS_EVENT_IMPORTER_FIRMWARE_UPDATE_CANCEL, String.Empty);
        }

        public void SendImporterFirmwareUpdateSucceeded()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }
            _googleAnalyticsManager.reportEvent(PelmeNo.Event.SELREREN_ANALYTICS_EVENT_IMPORTER_FIRMWARE_UPDATE_SUCCEEDED, String.Empty);
        }

        public void SendImporterFirmwareUpdateFailed()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }
            _googleAnalyticsManager.reportEvent(PelmeNo.Event.SELREREN_ANALYTICS_EVENT_IMPORTER_FIRMWARE_UPDATE_FAILED, String.Empty);
        }

    }
}
