using System;

using PelmeNo;

namespace GarmeNia
{
    /// <summary>
    /// Every Send method is a silent no-op until Init has created the Manager, so events raised
    /// before Init are dropped, not queued. After Shutdown they are dropped again. Each event
    /// sent is also shown in the debug window when that is open.
    /// </summary>
    public class AnalyticsManager
    {
        #region Private Vars

        Manager _googleAnalyticsManager = null;

        DebugMessageController _debugMessageController;

        // The flux flag of the export last started, so its cancel or complete event gets the
        // same label.
        bool _exportFluxOn = false;

        #endregion

        public AnalyticsManager(DebugMessageController debugMessageController)
        {
            _debugMessageController = debugMessageController;
        }

        #region Public Methods

        public void Init()
        {
            // Init runs at most once per instance; a second call keeps the existing Manager and
            // does not retry.
            if (_googleAnalyticsManager != null)
            {
                return;
            }

            int nInit = 0;


            _googleAnalyticsManager = new Manager();

            string cwd = System.Environment.CurrentDirectory;
            Console.WriteLine(String.Format("cwd = {0}", cwd));

            // The CA bundle path is built from the current working directory, not the executable's
            // folder, so launching from another directory points it at a different file.
            nInit = _googleAnalyticsManager.init("test.db", "Windows", "garmenia", "2.5.1", String.Format("{0}\\curl-ca-bundle.crt", cwd));

            Console.WriteLine(String.Format("init() returned {0}", nInit));
            // A nonzero result is only logged, and the Manager stays assigned, so the Send methods
            // still forward events after a failed init.
            if (nInit != 0)
            {
                Console.WriteLine("Error!");
            }
        }

        /// <summary>
        /// Drops the Manager; later events are not sent.
        /// </summary>
        public void Shutdown()
        {
            _googleAnalyticsManager = null;
        }

        public void SendAppStartEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_APP_START, "");
        }

        /// <summary>
        /// PelmeNo has no event for the end of a run, so this only shows in the debug window.
        /// </summary>
        public void SendAppFinishedEvent()
        {
            if (_debugMessageController != null)
            {
                _debugMessageController.AddDebugMessage(AnalyticsEventType.AppFinished.ToString());
            }
        }

        public void SendInstallEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_INSTALL, "");
        }

        // The install event with the kind of install as its label.
        public void SendNewInstallEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_INSTALL, "NewInstall");
        }

        public void SendReinstallEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_INSTALL, "Reinstall");
        }

        public void SendUploadEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_UPLOAD, "");
        }

        /// <summary>
        /// Sends the export start with the flux label, then the number of clips, the template and,
        /// when the export has audio, the audio event. Size, bitrate and preset have no event of
        /// their own and show only in the debug window.
        /// </summary>
        public void SendExportStartEvent(string templateName, int numClips, bool audio, bool fluxOn, string size, string bitrate, string preset)
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            _exportFluxOn = fluxOn;
            if (_debugMessageController != null)
            {
                _debugMessageController.AddDebugMessage(String.Format("{0} {1} {2} {3}", AnalyticsEventType.ExportStart, size, bitrate, preset));
            }

            // The stabilization flag is carried only in the label text, so "FLUX ON" and "FLUX
            // OFF" must match across start, cancel and complete for reports to line up.
            string label = "FLUX OFF";
            if (fluxOn)
            {
                label = "FLUX ON";
            }
            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_EXPORT_START, label);

            SendStudioExportSizeEvent(numClips);
            SendStudioExportTemplateEvent(templateName);
            if (audio)
            {
                SendStudioExportAudioEvent();
            }
        }

        public void SendExportCancelEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            string label = "FLUX OFF";
            if (_exportFluxOn)
            {
                label = "FLUX ON";
            }
            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_EXPORT_CANCEL, label);
        }

        public void SendExportCompleteEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            string label = "FLUX OFF";
            if (_exportFluxOn)
            {
                label = "FLUX ON";
            }
            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_EXPORT_COMPLETE, label);
        }

        /// <summary>
        /// Sent with the lens correction check box state either way; the label is "ON" or "OFF".
        /// </summary>
        public void SendStudioFishEyeOptInEvent(bool optIn)
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_STUDIO_FISHEYE_OPTIN, optIn ? "ON" : "OFF");
        }

        public void SendStudioImportConversionClickEvent(int total, int trim, int fisheye, int trimWithHilight, int trimWithoutHilight)
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            // Counts go into one label string; for example 5,2,1,1,1 becomes "total:5 trim:2
            // fisheye:1 trim_with_hilight:1 trim_without_hilight:1".
            string label = String.Format("total:{0} trim:{1} fisheye:{2} trim_with_hilight:{3} trim_without_hilight:{4}", 
                                            total, trim, fisheye, trimWithHilight, trimWithoutHilight);

            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_STUDIO_IMPORT_CONVERSION_CLICK, label);
        }

        /// <summary>
        /// The conversion queue's counts; every custom trim is a trim with or without HiLight tags,
        /// so their sum is the trim count.
        /// </summary>
        public void SendStudioImportConversionEvent(int total, int fisheye, int trimWithHilight, int trimWithoutHilight)
        {
            SendStudioImportConversionClickEvent(total, trimWithHilight + trimWithoutHilight, fisheye, trimWithHilight, trimWithoutHilight);
        }

        public void SendStudioExportSizeEvent(int numClips)
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            string label = numClips.ToString();

            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_STUDIO_EXPORT_SIZE, label);
        }
    
        public void SendStudioExportTemplateEvent(string templateName)
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            // The template name is passed through unchanged, including null or empty.
            string label = templateName;

            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_STUDIO_EXPORT_TEMPLATE, label);
        }

        public void SendStudioExportAudioEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            ReportEvent(Event.SELREREN_ANALYTICS_EVENT_STUDIO_EXPORT_AUDIO, "");
        }
        #endregion

        private void ReportEvent(Event analyticsEvent, string label)
        {
            if (_debugMessageController != null)
            {
                _debugMessageController.AddDebugMessage(String.Format("{0} {1}", analyticsEvent, label));
            }

            _googleAnalyticsManager.reportEvent(analyticsEvent, label);
        }
    }
}
