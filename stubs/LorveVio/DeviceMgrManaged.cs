// Stand-in for LorveVio.DeviceMgrManaged, the managed face of the camera's MTP device layer (a
// C++/CLI library over Windows Portable Devices that is not in the tree). A camera is not rebuilt:
// a folder plays the camera's storage, laid out like its memory card, and its files are really
// listed, copied and deleted:
//   %LOCALAPPDATA%\LorveVio\Devices\<last part of the device id>\DCIM\...         the media
//   %LOCALAPPDATA%\LorveVio\Devices\<last part of the device id>\MISC\version.txt the identity,
//   in the card's own format, e.g. {"cameratype":"HERO4 Black","firmwareversion":"HD4.01.02.00.00"}
// A missing folder is a camera without a memory card. Identity, firmware and clock calls keep
// what they are given: the identity file, the update package (copied to UPDATE\) and the time set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace LorveVio
{
    public class DeviceMgrManaged
    {
        private const int S_OK = 0;
        // HRESULT_FROM_WIN32(ERROR_GEN_FAILURE): the device stopped answering, e.g. it was unplugged.
        private const int E_DEVICE_NOT_FUNCTIONING = unchecked((int)0x8007001F);

        private string _deviceId = string.Empty;
        private string _storagePath = string.Empty;
        private DateTime _cameraDateTime;
        private bool _filesInfoCancel;
        private bool _copyCancel;

        public bool GetDeviceByHardwareId(string hardwareId)
        {
            _deviceId = hardwareId;
            _storagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LorveVio", "Devices", GetSerialNumber());
            return Directory.Exists(_storagePath);
        }

        public string GetCameraName()
        {
            return ReadIdentity("cameratype");
        }

        /// <summary>
        /// A USB device's instance id, the last part of its device id, is its serial number.
        /// </summary>
        public string GetSerialNumber()
        {
            string[] idParts = _deviceId.Split('\\');
            return idParts[idParts.Length - 1];
        }

        public string GetFirmwareVersion()
        {
            return ReadIdentity("firmwareversion");
        }

        public bool GetFreeSpaceinBytes(ref long availableSpace)
        {
            if (!Directory.Exists(_storagePath))
            {
                return false;
            }
            availableSpace = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(_storagePath))).AvailableFreeSpace;
            return true;
        }

        /// <summary>
        /// Fills filesInfo with every file under DCIM, keyed by file name. Returns the file count,
        /// or -1 when there is no memory card.
        /// </summary>
        public int GetFilesInfo(Dictionary<string, DeviceMgrFileInfo> filesInfo)
        {
            if (!Directory.Exists(_storagePath))
            {
                return -1;
            }

            string mediaPath = Path.Combine(_storagePath, "DCIM");
            if (Directory.Exists(mediaPath))
            {
                foreach (string file in Directory.EnumerateFiles(mediaPath, "*", SearchOption.AllDirectories))
                {
                    if (_filesInfoCancel)
                    {
                        break;
                    }

                    string fileName = Path.GetFileName(file);
                    if (filesInfo.ContainsKey(fileName))
                    {
                        continue;
                    }

                    FileInfo fileInfo = new FileInfo(file);
                    DeviceMgrFileInfo deviceFileInfo = new DeviceMgrFileInfo();
                    deviceFileInfo.SourceName = file;
                    deviceFileInfo.CreationTime = fileInfo.CreationTime;
                    deviceFileInfo.SizeBytes = (int)fileInfo.Length;
                    filesInfo.Add(fileName, deviceFileInfo);
                }
            }

            _filesInfoCancel = false;
            return filesInfo.Count;
        }

        public void SetFilesInfoCancel(bool cancel)
        {
            _filesInfoCancel = cancel;
        }

        /// <summary>
        /// Copies each file that has a DestinationName and is not already there, adds the copies to
        /// importedFiles and reports after each file. Returns an HRESULT.
        /// </summary>
        public int CopyAllFilesToDesktop(List<string> importedFiles, ImportProgressCallback progressCallback, Dictionary<string, DeviceMgrFileInfo> filesInfo)
        {
            _copyCancel = false;

            List<DeviceMgrFileInfo> filesToCopy = new List<DeviceMgrFileInfo>();
            foreach (DeviceMgrFileInfo deviceFileInfo in filesInfo.Values)
            {
                if (!string.IsNullOrEmpty(deviceFileInfo.DestinationName))
                {
                    filesToCopy.Add(deviceFileInfo);
                }
            }

            try
            {
                for (int i = 0; i < filesToCopy.Count; i++)
                {
                    if (_copyCancel)
                    {
                        break;
                    }

                    DeviceMgrFileInfo deviceFileInfo = filesToCopy[i];
                    if (!File.Exists(deviceFileInfo.DestinationName))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(deviceFileInfo.DestinationName));
                        File.Copy(deviceFileInfo.SourceName, deviceFileInfo.DestinationName);
                        File.SetCreationTime(deviceFileInfo.DestinationName, deviceFileInfo.CreationTime);
                        importedFiles.Add(deviceFileInfo.DestinationName);
                    }

                    if (progressCallback != null)
                    {
                        progressCallback((i + 1) * 100 / filesToCopy.Count, i + 1, filesToCopy.Count);
                    }
                }
            }
            catch (IOException e)
            {
                // The storage gone mid-copy is the camera unplugged.
                return Directory.Exists(_storagePath) ? e.HResult : E_DEVICE_NOT_FUNCTIONING;
            }
            catch (Exception e)
            {
                return e.HResult;
            }

            return S_OK;
        }

        public void CopyAllFilesToDesktopCancel()
        {
            _copyCancel = true;
        }

        /// <summary>
        /// Deletes every file under DCIM and the folders below it, reporting after each file.
        /// </summary>
        public bool DeleteAllFiles(ImportProgressCallback progressCallback)
        {
            string mediaPath = Path.Combine(_storagePath, "DCIM");
            if (!Directory.Exists(mediaPath))
            {
                return Directory.Exists(_storagePath);
            }

            try
            {
                string[] files = Directory.GetFiles(mediaPath, "*", SearchOption.AllDirectories);
                for (int i = 0; i < files.Length; i++)
                {
                    File.Delete(files[i]);
                    if (progressCallback != null)
                    {
                        progressCallback((i + 1) * 100 / files.Length, i + 1, files.Length);
                    }
                }
                foreach (string directory in Directory.GetDirectories(mediaPath))
                {
                    Directory.Delete(directory, true);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The stand-in camera records no usage data, so there is nothing to read.
        /// </summary>
        public bool GetAnalytics(ref byte[] data)
        {
            return false;
        }

        public bool ClearAnalytics()
        {
            return Directory.Exists(_storagePath);
        }

        public void SetCameraDateAndTimeWithStandardCommand(DateTime dateTime)
        {
            _cameraDateTime = dateTime;
        }

        public void SetCameraDateAndTimeWithCustomCommand(DateTime dateTime)
        {
            _cameraDateTime = dateTime;
        }

        public bool UpdateFirmware(string pathToUpdatePackage, ProgressCallback progressCallback)
        {
            return CopyUpdatePackage(pathToUpdatePackage, progressCallback);
        }

        /// <summary>
        /// The HD3 cameras take the package the same way here.
        /// </summary>
        public bool UpdateFirmwareForBolinas(string pathToUpdatePackage, ProgressCallback progressCallback)
        {
            return CopyUpdatePackage(pathToUpdatePackage, progressCallback);
        }

        /// <summary>
        /// Sends the update package to the camera: its files are copied to UPDATE\ in the storage.
        /// </summary>
        private bool CopyUpdatePackage(string pathToUpdatePackage, ProgressCallback progressCallback)
        {
            if (!Directory.Exists(_storagePath) || !Directory.Exists(pathToUpdatePackage))
            {
                return false;
            }

            try
            {
                string updatePath = Path.Combine(_storagePath, "UPDATE");
                Directory.CreateDirectory(updatePath);
                string[] files = Directory.GetFiles(pathToUpdatePackage);
                for (int i = 0; i < files.Length; i++)
                {
                    File.Copy(files[i], Path.Combine(updatePath, Path.GetFileName(files[i])), true);
                    if (progressCallback != null)
                    {
                        progressCallback((i + 1) * 100 / files.Length);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads one value from MISC\version.txt; empty when the file or the value is missing.
        /// </summary>
        private string ReadIdentity(string key)
        {
            string versionFilePath = Path.Combine(_storagePath, "MISC", "version.txt");
            if (!File.Exists(versionFilePath))
            {
                return string.Empty;
            }

            Match match = Regex.Match(File.ReadAllText(versionFilePath), "\"" + key + "\"\\s*:\\s*\"([^\"]*)\"");
            return match.Success ? match.Groups[1].Value : string.Empty;
        }
    }
}
