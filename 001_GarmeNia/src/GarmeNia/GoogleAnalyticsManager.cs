using System;

using PelmeNo;

namespace GarmeNia
{
    /// <summary>
    /// Every Send method is a silent no-op until Init has created the Manager, so events raised
    /// before Init are dropped, not queued.
    /// </summary>
    public class GoogleAnalyticsManager
    {
        #region Private Vars

        Manager _googleAnalyticsManager = null;

        #endregion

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

        public void SendAppStartEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            _googleAnalyticsManager.reportEvent(Event.APP_START, "");
        }

        public void SendInstallEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            _googleAnalyticsManager.reportEvent(Event.INSTALL, "");
        }

        public void SendUploadEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            _googleAnalyticsManager.reportEvent(Event.UPLOAD, "");
        }

        public void SendExportStartEvent(bool fluxOn)
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            // The stabilization flag is carried only in the label text, so "FLUX ON" and "FLUX
            // OFF" must match across start, cancel and complete for reports to line up.
            string label = "FLUX OFF";
            if (fluxOn)
            {
                label = "FLUX ON";
            }
            _googleAnalyticsManager.reportEvent(Event.EXPORT_START, label);
        }

        public void SendExportCancelEvent(bool fluxOn)
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            string label = "FLUX OFF";
            if (fluxOn)
            {
                label = "FLUX ON";
            }
            _googleAnalyticsManager.reportEvent(Event.EXPORT_CANCEL, label);
        }

        public void SendExportCompleteEvent(bool fluxOn)
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            string label = "FLUX OFF";
            if (fluxOn)
            {
                label = "FLUX ON";
            }
            _googleAnalyticsManager.reportEvent(Event.EXPORT_COMPLETE, label);
        }

        public void SendStudioFishEyeOptInEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            _googleAnalyticsManager.reportEvent(Event.STUDIO_FISHEYE_OPTIN, "");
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

            _googleAnalyticsManager.reportEvent(Event.STUDIO_IMPORT_CONVERSION_CLICK, label);
        }

        public void SendStudioExportSizeEvent(int numClips)
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            string label = numClips.ToString();

            _googleAnalyticsManager.reportEvent(Event.STUDIO_EXPORT_CLIP_NUMBER, label);
        }
    
        public void SendStudioExportTemplateEvent(string templateName)
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            // The template name is passed through unchanged, including null or empty.
            string label = templateName;

            _googleAnalyticsManager.reportEvent(Event.STUDIO_EXPORT_TEMPLATE, label);
        }

        public void SendStudioExportAudioEvent()
        {
            if (_googleAnalyticsManager == null)
            {
                return;
            }

            _googleAnalyticsManager.reportEvent(Event.STUDIO_EXPORT_AUDIO, "");
        }
        #endregion
    }
}
