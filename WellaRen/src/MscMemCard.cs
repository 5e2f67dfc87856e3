/*
 * Represents a memory card mounted as a mass-storage drive, with the same file listing, copy and
 * progress logic as the camera class but its own failure handling. UpdateDevice needs an existing
 * JSON info file whose firmware version has at least four dot-separated parts; only then are the
 * progress handlers attached. Copy failures of any kind are reported as interrupted, and delete
 * failures are logged without telling the user. Firmware, free-space and analytics calls return
 * empty or false.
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
    public class MscMemCard : Device
    {
        public MscMemCard()
        {
            DeviceType = DeviceType.MscCard;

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

        /// <summary>
        /// Sets availableSpace to 0 and returns false, so callers get no usable free-space figure.
        /// </summary>
        public override bool GetFreeSpaceInBytes(ref long availableSpace)
        {
            availableSpace = 0;
            return false;
        }

        /// <summary>
        /// Recursive listing with MP4 paths first, then JPG; it returns an empty list when the
        /// media folder is unset or missing.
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
                if (State == DeviceState.CopyingCanceled)
                {
                    Builder.ImportController.FireCopyCanceled(this);
                }
                else
                {
                    Builder.ImportController.FireCopyDone(this);
                }
            }
            catch (Exception)
            {
                // Every exception, missing files included, is reported as interrupted and is not
                // logged.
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
                // Delete errors are only logged, so the caller gets no sign that the delete
                // failed.
                Logger.LogError(e.Message);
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
            // Without an info file the method returns before wiring the progress handlers, so no
            // progress reports follow.
            if (!File.Exists(id))
            {
                return;
            }

            string fileContent = File.ReadAllText(id);

            // Spaces are removed everywhere in the text, values included, before the JSON is
            // parsed.
            fileContent = fileContent.Replace(" ", string.Empty);

            dynamic data = JToken.Parse(fileContent);

            /// DETERMINE FIRMWARE VERSION
            string infoVersion = data.infoversion;
            string firmwareVersion = data.firmwareversion;
            string wifiVersion = data.wifiversion;
            string wifiBootLoaderVersion = data.wifibootloader;
            string wifiMac = data.wifimac;
            string cameraTypeString = data.cameratype;

            // The MAC is appended to DeviceId, so a repeated call appends it again.
            DeviceId += wifiMac;
          
            /// SET CAMERA NAME
            CameraName = cameraTypeString;

            string[] tokens = firmwareVersion.Split(new char[] { '.' });

            // Versions with fewer than four parts stop here and leave CameraCode, FirmwareVersion
            // and the handlers unset.
            if (tokens.Length < 4)
            {
                return;
            }
            
            CameraCode = tokens[0] + '.' + tokens[1];
            FirmwareVersion = tokens[tokens.Length - 2] + '.' +
                              tokens[tokens.Length - 1];

            ImportProgressFileCopyProgress += MscCamera_ImportProgressFileCopyProgress;
            ImportProgressFileCopyCompleted += MscCamera_ImportProgressFileCopyCompleted;
        }

        private void MscCamera_ImportProgressFileCopyProgress(string fileName)
        {
            // Reports the file in progress as the next position after those already imported, out
            // of FilesTotal.
            ImportProgressUpdate(CalculateImportProgress(), importedFiles.Count + 1, _importDataInfo.FilesTotal);
        }

        private void MscCamera_ImportProgressFileCopyCompleted(string fileName)
        {
            ImportProgressUpdate(CalculateImportProgress(), importedFiles.Count + 1, _importDataInfo.FilesTotal);
            // The file is recorded only after its completion update, so GetImportedFiles lists it
            // from then on.
            importedFiles.Add(fileName);
        }
    }
}
