/*
 * Represents a camera mounted as a mass-storage drive. Its media is found by scanning a folder for
 * MP4 and JPG files and is copied through the inherited progress-reporting copy routine.
 * UpdateDevice fills in the name, code and firmware version from a JSON info file, or falls back
 * to a name check. It then wires two handlers that turn per-file copy events into overall import
 * progress. Firmware, free-space and analytics calls return empty or false, and
 * CopyAllFilesToDesktop tells the import controller whether the copy finished, was canceled or was
 * interrupted.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows;
using System.IO;
using Newtonsoft.Json.Linq;
using RenleZa;

namespace WellaRen
{
    public class MscCamera : Device
    {
        /// <summary>
        /// Each instance gets its own import info, whose FilesTotal the progress handlers report as
        /// the total.
        /// </summary>
        public MscCamera()
        {
            DeviceType = DeviceType.MscCamera;

            _importDataInfo = new ImportDataInfo();
        }

        public override string GetFirmwareVersion()
        {
            return "";
        }

        public override bool UpdateFirmware(string pathToUpdatePackage)
        {
            return false;
        }

        public override bool GetFreeSpaceInBytes(ref long availableSpace)
        {
            availableSpace = 0;
            return false;
        }

        /// <summary>
        /// Searches the media folder and every subfolder, listing all MP4 paths before any JPG
        /// path; a null, empty or missing folder yields an empty list instead of an exception.
        /// </summary>
        public override List<string> GetFileNames()
        {
            var fileNames = new List<string>();

            if (string.IsNullOrEmpty(_mediaFilePath)) { return fileNames; }
            if (!Directory.Exists(_mediaFilePath)) { return fileNames; }

            var mp4 = Directory.GetFiles(_mediaFilePath, "*.mp4", SearchOption.AllDirectories);
            fileNames.AddRange(mp4);
            var jpeg = Directory.GetFiles(_mediaFilePath, "*.jpg", SearchOption.AllDirectories);
            fileNames.AddRange(jpeg);

            return fileNames;
        }

        public override List<string> GetImportedFiles()
        {
            return importedFiles;
        }

        public override void CopyAllFilesToDesktop(FileSystemIO fsio)
        {
            try
            {
                DirectoryCopyWithProgress(_mediaFilePath, fsio);
                // A canceled copy still returns normally, so the device state decides whether the
                // controller hears canceled or done.
                if (State == DeviceState.CopyingCanceled)
                {
                    Builder.ImportController.FireCopyCanceled(this);
                }
                else
                {
                    Builder.ImportController.FireCopyDone(this);
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file is reported as interrupted without being logged.
                Builder.ImportController.FireCopyInterrupted(this);
            }
            catch (Exception e)
            {
                // Other errors are logged and also reported as an interrupted import.
                Logger.LogError(e.Message);
                Builder.ImportController.FireCopyInterrupted(this);
            }
        }

        public override void DeleteAllFiles()
        {
            try
            {
                var basePath = 1;
                DirectoryDelete(_mediaFilePath, basePath);
            }
            catch (Exception e)
            {
                // Failures are shown to the user in an error dialog and not rethrown.
                MessageBox.Show(string.Format("Error: {0}", e.Message), "JalteTor Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public override bool GetAnalytics(ref byte[] data)
        {
            // not used with MSC
            return false; 
        }

        public override bool ClearAnalytics()
        {
            // not used with MSC
            return false; 
        }

        public override void UpdateDevice(string id)
        {
            #region MSC CAMERA

            // id is treated as the path of the camera's info file; when that file exists, its JSON
            // supplies identity and version.
            if (File.Exists(id))
            {
                string fileContent = File.ReadAllText(id);

                // Every space is stripped before parsing, including spaces inside values, so a
                // type "HERO 5" becomes "HERO5".
                fileContent = fileContent.Replace(" ", string.Empty);

                dynamic data = JToken.Parse(fileContent);

                /// DETERMINE FIRMWARE VERSION
                string infoVersion = data.infoversion;
                string firmwareVersion = data.firmwareversion;
                string wifiVersion = data.wifiversion;
                string wifiBootLoaderVersion = data.wifibootloaderversion;
                string wifiMac = data.wifimac;
                string cameraTypeString = data.cameratype;

                // The MAC is appended to the current DeviceId, so each call that reaches here
                // appends it again.
                DeviceId += wifiMac;
              
                /// SET CAMERA NAME
                CameraName = cameraTypeString;

                string[] tokens = firmwareVersion.Split(new char[] { '.' });

                // Fewer than four parts returns early, which also skips the handler subscriptions
                // at the end of the method.
                if (tokens.Length < 4)
                {
                    return;
                }
                
                CameraCode = tokens[0] + '.' + tokens[1];
                FirmwareVersion = tokens[tokens.Length - 2] + '.' +
                                  tokens[tokens.Length - 1];
            }

            #endregion


            #region MSC HERO HD2

            else if (Utils.IsHeroOrHero2(DeviceId, DrivePath))
            { 
              // With no info file, the name is set only when the utility check matches; otherwise
              // CameraName keeps its earlier value.
              CameraName = "HD2";
            }

            #endregion Hero HD2


            // Both branches reach this wiring; each call that gets here subscribes the handlers.
            ImportProgressFileCopyProgress += MscCamera_ImportProgressFileCopyProgress;
            ImportProgressFileCopyCompleted += MscCamera_ImportProgressFileCopyCompleted;
        }

        private void MscCamera_ImportProgressFileCopyProgress(string fileName)
        {
            // Count plus one is the position of the file being copied: with two files done and a
            // third in progress it reports 3 of FilesTotal.
            ImportProgressUpdate(CalculateImportProgress(), importedFiles.Count + 1, _importDataInfo.FilesTotal);
        }

        private void MscCamera_ImportProgressFileCopyCompleted(string fileName)
        {
            ImportProgressUpdate(CalculateImportProgress(), importedFiles.Count + 1, _importDataInfo.FilesTotal);
            // Adding after the update keeps the completion report at the same position as that
            // file's progress reports; the next file then counts one higher.
            importedFiles.Add(fileName);
        }
    }
}
