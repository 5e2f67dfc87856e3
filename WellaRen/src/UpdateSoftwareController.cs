using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace WellaRen
{
    /// <summary>
    /// Checks for and starts an update of the importer itself. The upgrade URI names a small JSON
    /// file with the available version and the installer's URL; like App's check, a local
    /// com.jaltetor.testupgrade.json redirects it.
    /// </summary>
    public class UpdateSoftwareController
    {
        private const string DefaultUpgradeUri = "https://software-update.example/importer/windows/upgrade.json";

        [DataContract]
        public class UpgradeSerialized          // file the upgrade URI points at
        {
            [DataMember(Name = "version")]          //1.2.0
            public string version;
            [DataMember(Name = "url")]              // installer
            public string url;
        };

        public string GetInstalledVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public string GetAvailableVersion()
        {
            return GetAvailableVersion(GetUpgradeUri());
        }

        /// <summary>
        /// An empty string when the upgrade file can't be read, which CompareVersions treats as
        /// no update.
        /// </summary>
        public string GetAvailableVersion(string uri)
        {
            UpgradeSerialized upgrade = DownloadUpgrade(uri);
            if (upgrade == null || upgrade.version == null)
                return string.Empty;
            return upgrade.version;
        }

        /// <summary>
        /// Negative when the installed version is older than the available one, positive when
        /// newer, 0 when equal or either can't be read. Missing parts count as 0.
        /// </summary>
        public int CompareVersions(string installedVersion, string availableVersion)
        {
            try
            {
                string[] installed = installedVersion.Split('.');
                string[] available = availableVersion.Split('.');
                for (int i = 0; i < Math.Max(installed.Length, available.Length); i++)
                {
                    int installedPart = i < installed.Length ? Convert.ToInt32(installed[i]) : 0;
                    int availablePart = i < available.Length ? Convert.ToInt32(available[i]) : 0;
                    if (installedPart != availablePart)
                        return installedPart < availablePart ? -1 : 1;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(String.Format("Unable to compare versions {0} and {1}: {2}", installedVersion, availableVersion, e.Message));
            }
            return 0;
        }

        /// <summary>
        /// Downloads the installer named by the upgrade file into the temp folder and starts it.
        /// </summary>
        public void UpdateSoftware()
        {
            UpgradeSerialized upgrade = DownloadUpgrade(GetUpgradeUri());
            if (upgrade == null || String.IsNullOrEmpty(upgrade.url))
            {
                Logger.LogError("No installer to update the importer with.");
                return;
            }

            try
            {
                Uri installerUri = new Uri(upgrade.url);
                string installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(installerUri.LocalPath));
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(installerUri, installerPath);
                }
                Process.Start(installerPath);
            }
            catch (Exception e)
            {
                Logger.LogError(String.Format("Unable to update the importer: {0}", e.Message));
            }
        }

        private static string GetUpgradeUri()
        {
            // Same local file App reads before its check
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalteTor\\com.jaltetor.testupgrade.json";
            if (!File.Exists(filePath))
                return DefaultUpgradeUri;

            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                {
                    DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(App.TestUpgradeJson));
                    return ((App.TestUpgradeJson)deserializer.ReadObject(fs)).UpgradeUri;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(String.Format("Unable to acquire S3 Upgrade Test File {0}", e.Message));
                return null;
            }
        }

        private static UpgradeSerialized DownloadUpgrade(string uri)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    byte[] data = webClient.DownloadData(uri);
                    DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(UpgradeSerialized));
                    return (UpgradeSerialized)deserializer.ReadObject(new MemoryStream(data));
                }
            }
            catch (Exception e)
            {
                Logger.LogError(String.Format("Unable to download upgrade file {0}: {1}", uri, e.Message));
                return null;
            }
        }
    }
}
