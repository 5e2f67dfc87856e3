/*
 * Adapts a camera reached through a device-manager wrapper to the Device base class, covering file
 * listing, copying, deleting, analytics, clock setting and firmware updates. File metadata is
 * fetched once by GetFileNames and cached in _mtpFilesInfo under the source file name.
 * GetDestinationPath, DestinationPathUpdate, GetFileCreationDate and GetFileSizeBytes all index
 * into that cache, so GetFileNames must run before them or the lookups throw KeyNotFoundException.
 * Copy results are reported through Builder.ImportController events. Firmware updates run on a
 * BackgroundWorker and reach the UI through the firmware update window's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.ComponentModel;
using LorveVio;
using System.Windows;
using RenleZa;

namespace WellaRen
{
    public class MtpCamera: Device
    {
        #region delegates for MTP dll functions
        /// <summary>
        /// Created once in the constructor and reused for every copy and delete call. Holding them
        /// in fields keeps the delegate objects reachable for as long as this camera object is.
        /// </summary>
        private ImportProgressCallback _importProgressCallback = null;
        private ImportProgressCallback _deleteProgressCallback = null;
        #endregion

        /// <summary>
        /// Keyed by the source file name as the device manager reports it. It is filled lazily by
        /// GetFileNames and never cleared in this class, so later listings reuse the first result.
        /// </summary>
        protected Dictionary<string, DeviceMgrFileInfo> _mtpFilesInfo = null;
        private BackgroundWorker _firmwareUpdaterThread;
        private string _pathToUpdatePackage;
        /// <summary>
        /// Each camera owns its own manager instance, and UpdateDevice binds it to one hardware id.
        /// </summary>
        private DeviceMgrManaged _devManager = new DeviceMgrManaged();

        public MtpCamera()
        {
            DeviceType = DeviceType.MtpCamera;

            _importDataInfo = new ImportDataInfo();
            _mtpFilesInfo = new Dictionary<string, DeviceMgrFileInfo>();

            _importProgressCallback = new ImportProgressCallback(ImportProgressUpdate);
            _deleteProgressCallback = new ImportProgressCallback(DeleteProgress);
        }

        /// <summary>
        /// On the first call, while FirmwareVersion is empty, the device string is parsed into
        /// CameraCode and FirmwareVersion; for example "A.B.C.D" gives CameraCode "A.B" and
        /// FirmwareVersion "C.D". The value returned is the unparsed string fetched again from the
        /// device manager, not the FirmwareVersion field.
        /// </summary>
        public override string GetFirmwareVersion()
        {
            if (FirmwareVersion.Length == 0)
            {
                string deviceFirmwareVersion = _devManager.GetFirmwareVersion();

                string[] FirmwareTokens = deviceFirmwareVersion.Split('.');

                // A short string is only logged here. With fewer than two tokens, the indexing
                // below throws inside the try and that exception is logged too.
                if (FirmwareTokens.Length < 4)
                {
                    Logger.LogError(string.Format("Firmware version string too short: {0}", deviceFirmwareVersion), "c:\\Jenkins\\p\\sonoma\\Apps\\BixbyImporter\\WellaRen\\Devices\\MtpCamera.cs", "GetFirmwareVersion", 45);
                }

                try
                {
                    CameraCode = string.Format("{0}.{1}", FirmwareTokens[0], FirmwareTokens[1]);

                    FirmwareVersion = string.Empty;
                    // Joins the tokens from the third onward with dots, so "A.B.C.D.E" yields
                    // "C.D.E". With exactly two tokens FirmwareVersion stays empty, so the next
                    // call parses again.
                    for (int i = 2; i < FirmwareTokens.Length; ++i)
                    {
                        if (FirmwareVersion != string.Empty)
                            FirmwareVersion += ".";

                        FirmwareVersion += FirmwareTokens[i];
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.Message, "c:\\Jenkins\\p\\sonoma\\Apps\\BixbyImporter\\WellaRen\\Devices\\MtpCamera.cs", "GetFirmwareVersion", 64);
                }
            }

            return _devManager.GetFirmwareVersion();
        }

        /// <summary>
        /// Clears FirmwareVersion so that GetFirmwareVersion re-reads it from the device
        /// afterwards, and stores the package path for the worker. It returns true as soon as the
        /// worker starts, whatever the outcome; in this class only a failed update produces a later
        /// report.
        /// </summary>
        public override bool UpdateFirmware(string pathToUpdatePackage)
        {
            FirmwareVersion = string.Empty;
            _pathToUpdatePackage = pathToUpdatePackage;

            _firmwareUpdaterThread = new BackgroundWorker();
            _firmwareUpdaterThread.DoWork += firmwareUpdaterThread_DoWork;

            _firmwareUpdaterThread.RunWorkerAsync();

            return true;
        }

        /// <summary>
        /// Requires sourceFile to be a cache key. With a CameraFolderName set, the folder depends
        /// on that name and the file's creation time; without one, it depends on the file alone.
        /// The full destination is written back into the cache entry, and the whole cache is what
        /// CopyAllFilesToDesktop hands to the device manager.
        /// </summary>
        public override string GetDestinationPath(FileSystemIO fsio, string sourceFile)
        {
            string destinationDirectory;
            DateTime creationTime = _mtpFilesInfo[sourceFile].CreationTime;

            if (CameraFolderName != null)
                destinationDirectory = fsio.GetDirectoryNameForFileWithCameraName(sourceFile, CameraFolderName, creationTime);
            else
                destinationDirectory = fsio.GetDirectoryNameForFile(sourceFile);

            _mtpFilesInfo[sourceFile].DestinationName = Path.Combine(destinationDirectory, sourceFile);

            return destinationDirectory;
        }

        /// <summary>
        /// The base class may move the target to a new name. Overwriting the cached DestinationName
        /// keeps the cache in step with that new target.
        /// </summary>
        protected override void DestinationPathUpdate(string burstImageFullName, string newTargetFileInfoFullName, string sourceFileFullName)
        {
            base.DestinationPathUpdate(burstImageFullName, newTargetFileInfoFullName, sourceFileFullName);
            _mtpFilesInfo[sourceFileFullName].DestinationName = newTargetFileInfoFullName;
        }

        public override DateTime GetFileCreationDate(string sourceFile)
        {
            return _mtpFilesInfo[sourceFile].CreationTime;
        }

        public override long GetFileSizeBytes(string sourceFile)
        {
            return _mtpFilesInfo[sourceFile].SizeBytes;
        }

        public override bool GetFreeSpaceInBytes(ref long availableSpace)
        {
            return _devManager.GetFreeSpaceinBytes(ref availableSpace);
        }

        /// <summary>
        /// Queries the device only while the cache is empty, so a device that reports zero files is
        /// queried again on every call. A negative result raises the no-memory-card event and then
        /// throws. The caller receives a new list of the keys, not the cache itself.
        /// </summary>
        public override List<string> GetFileNames()
        {
            if (_mtpFilesInfo.Count == 0)
            {
                int retVal = _devManager.GetFilesInfo(_mtpFilesInfo);

                if (retVal < 0)
                {
                    Builder.ImportController.FireDeviceWithNoMemoryCardConnected(this);
                    throw new Exception("Could not complete file search");
                }
            }


            return new List<string>(_mtpFilesInfo.Keys);
        }

        public override List<string> GetImportedFiles()
        {
            return importedFiles;
        }

        /// <summary>
        /// State picks which operation to cancel: a canceled search stops the file-info query and a
        /// canceled copy stops the copy. Any other state does nothing.
        /// </summary>
        public override void CopyCancel()
        {
            if (State == DeviceState.SearchingCanceled)
                _devManager.SetFilesInfoCancel(true);

            if (State == DeviceState.CopyingCanceled)
                _devManager.CopyAllFilesToDesktopCancel();
        }

        /// <summary>
        /// Blocks until the device manager finishes and fills importedFiles, the same list
        /// GetImportedFiles returns. Cancellation is checked first, then the specific code
        /// 0x8007001F; each fires its own event and returns without FireCopyDone. Every other
        /// outcome, including negative codes and caught exceptions, is logged if it is an error and
        /// ends in FireCopyDone.
        /// </summary>
        public override void CopyAllFilesToDesktop(FileSystemIO fsio)
        {
            try
            {
                myFsio = fsio;
                // The result is held as uint so that it compares directly with the unsigned
                // constant below.
                uint retval = (uint)_devManager.CopyAllFilesToDesktop(importedFiles, _importProgressCallback, _mtpFilesInfo);

                if (State == DeviceState.CopyingCanceled)
                {
                    Builder.ImportController.FireCopyCanceled(this);
                    return;
                }

               if( 0x8007001Fu == retval)
                {
                    Builder.ImportController.FireCopyInterrupted(this);
                    return;
                }

                // The cast back to int makes any code at or above 0x80000000 negative, so those
                // are logged as errors while zero and positive codes pass silently.
                if ((int)retval < 0)
                {
                    Logger.LogError(string.Format("Error: {0}", new object[] { retval.ToString(), "JalteTor Error", MessageBoxButton.OK, MessageBoxImage.Error }), "c:\\Jenkins\\p\\sonoma\\Apps\\BixbyImporter\\WellaRen\\Devices\\MtpCamera.cs", "CopyAllFilesToDesktop", 163);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message, "c:\\Jenkins\\p\\sonoma\\Apps\\BixbyImporter\\WellaRen\\Devices\\MtpCamera.cs", "CopyAllFilesToDesktop", 170);
            }

            Builder.ImportController.FireCopyDone(this);
        }

        /// <summary>
        /// A false result becomes an exception that is caught at once, so a failed delete is only
        /// logged and the caller sees no error.
        /// </summary>
        public override void DeleteAllFiles()
        {
            try
            {
                if (!_devManager.DeleteAllFiles(_deleteProgressCallback))
                {
                    throw new Exception("Failed to delete Mtp Camera files");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message, "c:\\Jenkins\\p\\sonoma\\Apps\\BixbyImporter\\WellaRen\\Devices\\MtpCamera.cs", "DeleteAllFiles", 187);
            }
        }

        public override bool GetAnalytics(ref byte[] data)
        {
            return _devManager.GetAnalytics(ref data);
        }

        public override bool ClearAnalytics()
        {
            return _devManager.ClearAnalytics();
        }

        /// <summary>
        /// Binds _devManager to the device with this hardware id, then reads its name, serial
        /// number and firmware. HardwareId keeps the second backslash-separated part; for example
        /// "USB\VID_1&amp;PID_2\X" gives "VID_1&amp;PID_2". An id with no backslash throws
        /// IndexOutOfRangeException, which the catch below logs.
        /// </summary>
        public override void UpdateDevice(string id)
        {
            try
            {
                if (!_devManager.GetDeviceByHardwareId(id))
                {
                    throw new Exception("Failed to get device info");
                }

                CameraName = _devManager.GetCameraName();
                SerialNumber = _devManager.GetSerialNumber();
                HardwareId = id.Split('\\')[1];

                string firmwareVersionString = _devManager.GetFirmwareVersion();

                if (FirmwareVersion == null)
                {
                    FirmwareVersion = string.Empty;
                    CameraCode = string.Empty;
                    Logger.LogError("Firmware version string is empty.", "c:\\Jenkins\\p\\sonoma\\Apps\\BixbyImporter\\WellaRen\\Devices\\MtpCamera.cs", "UpdateDevice", 218);
                    return;
                }   

                string[] FirmwareTokens = firmwareVersionString.Split('.');

                if (FirmwareTokens.Length < 4)
                {
                 Logger.LogError(string.Format("Firmware version string too short: {0}", firmwareVersionString), "c:\\Jenkins\\p\\sonoma\\Apps\\BixbyImporter\\WellaRen\\Devices\\MtpCamera.cs", "UpdateDevice", 225);
                }

                // Unlike GetFirmwareVersion, a string with fewer than two tokens throws out to the
                // outer catch here. CameraCode and FirmwareVersion then keep their earlier values.
                CameraCode = string.Format("{0}.{1}", FirmwareTokens[0], FirmwareTokens[1]);

                FirmwareVersion = string.Empty;
                for (int i = 2; i < FirmwareTokens.Length; ++i)
                {
                    if (FirmwareVersion != string.Empty)
                        FirmwareVersion += ".";

                    FirmwareVersion += FirmwareTokens[i];
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Format("JalteTor Error: {0}", ex.Message), "c:\\Jenkins\\p\\sonoma\\Apps\\BixbyImporter\\WellaRen\\Devices\\MtpCamera.cs", "UpdateDevice", 242);
            }
        }

        /// <summary>
        /// Sets the device clock to local time. Names containing "HERO4" use the standard command
        /// and all others use the custom one. An empty name, or any exception, returns false.
        /// </summary>
        public override bool SynchronizeCameraClock()
        {
            try
            {
                String cameraName = _devManager.GetCameraName();

                if (cameraName.Length < 1)
                    return false;

                if (cameraName.Contains("HERO4"))
                {
                    _devManager.SetCameraDateAndTimeWithStandardCommand(DateTime.Now);
                }
                else
                {
                    _devManager.SetCameraDateAndTimeWithCustomCommand(DateTime.Now);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message, "c:\\Jenkins\\p\\sonoma\\Apps\\BixbyImporter\\WellaRen\\Devices\\MtpCamera.cs", "SynchronizeCameraClock", 270);
                return false;
            }

            // Reached only after the clock was set.
            return true;
        }

        public override bool GetIsImporterDefaultAutoPlayAction()
        {
            return AutoPlayHandlerHelper.GetImporterIsDefaultAutoPlayActionForMtpEvents(this);
        }

        /// <summary>
        /// Runs on the BackgroundWorker's thread. The camera code comes from the firmware update
        /// controller's camera, not from this instance, and a code containing "HD3" selects the
        /// UpdateFirmwareForBolinas path. A successful update raises no event here.
        /// </summary>
        private void firmwareUpdaterThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // this is running on a new thread let's name it
            Thread.CurrentThread.Name = "FirmwareUpdaterThread";

            string code = string.Empty;

            // Dispatcher.Invoke is synchronous, so code is already filled in when the next line
            // runs.
            Builder.FirmwareUpdateWindow.Dispatcher.Invoke(
                                (Action)delegate()
                                {
                                    // code that accesses WPF controls
                                    code = Builder.FirmwareUpdateController.Camera.CameraCode.ToUpper();
                                }
                            );

            bool retVal = true;

            if (code.Contains("HD3"))
            {
                retVal = _devManager.UpdateFirmwareForBolinas(_pathToUpdatePackage, FirmwareUpdateProgressCallback);
            }
            else
            {
                retVal = _devManager.UpdateFirmware(_pathToUpdatePackage, FirmwareUpdateProgressCallback);
            }
            
            // The failure event is raised on the UI thread because its handlers touch WPF
            // controls.
            if (!retVal)
            {
                Builder.FirmwareUpdateWindow.Dispatcher.Invoke(
                                (Action)delegate()
                                {
                                    // code that accesses WPF controls
                                    Builder.FirmwareUpdateController.FireFirmwareUpdateFailed();
                                });
            }
        }
    }
}
