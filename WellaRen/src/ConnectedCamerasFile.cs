/*
 * Keeps an in-memory list of cameras, each with an ID, display name and folder name, that is read
 * from and written back to an XML file under the user's local application data folder.
 * LoadPreviouslyConnectedCameras fills the list from the file, the lookup methods answer questions
 * against that list, and UpdateCamerasFile adds or updates one device's entry and then rewrites
 * the whole file from the list. A camera is keyed by the device's DeviceId, or by its DrivePath
 * when DeviceId is null. Several lookups first check that the file exists through _filePath, which
 * only the load and update methods set, so they return their default until one of those has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;

namespace WellaRen
{
    public class ConnectedCamerasFile
    {
        /// <summary>
        /// Only grows: loading and GetCamera append entries, and nothing in this class removes any.
        /// </summary>
        private List<Camera> _cameraList = new List<Camera>();

        /// <summary>
        /// Null until LoadPreviouslyConnectedCameras or UpdateCamerasFile runs; File.Exists returns
        /// false for a null path, so the lookups return their defaults before then.
        /// </summary>
        private string _filePath;

        public void LoadPreviouslyConnectedCameras()
        {
            try
            {
                _filePath = GetCamerasFilePath();

                // If file does not exist, simply exit.
                if (!File.Exists(_filePath))
                    return;

                var reader = XmlReader.Create(_filePath);
                // Index of the most recently opened Camera element; each ID, CameraName and
                // CameraFolderName value that follows is stored on that entry.
                int cameraIndex = 0;

                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        switch (reader.Name)
                        {
                            case "ConnectedCameras":
                                break;

                            case "Camera":
                                {
                                    Camera camera = new Camera();
                                    _cameraList.Add(camera);
                                    cameraIndex = _cameraList.Count - 1;
                                }
                                break;

                            case "ID":
                                // Read moves from the start tag to the element's content node,
                                // whose Value holds the text that is stored trimmed.
                                if (reader.Read())
                                {
                                    _cameraList[cameraIndex].ID = reader.Value.Trim();
                                }
                                break;

                            case "CameraName":
                                if (reader.Read())
                                {
                                    _cameraList[cameraIndex].CameraName = reader.Value.Trim();
                                }
                                break;

                            case "CameraFolderName":
                                if (reader.Read())
                                {
                                    _cameraList[cameraIndex].CameraFolderName = reader.Value.Trim();
                                }
                                break;
                        }
                    }
                }

                reader.Close();
            }
            catch (Exception ex)
            {
                // A read or parse failure is logged, and any cameras added before it stay in the
                // list.
                Logger.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Merges the device into the list through AddCamera, then writes every listed camera to
        /// the file, so the file is rebuilt from the full list rather than appended to.
        /// </summary>
        public void UpdateCamerasFile(Device device)
        {
            try
            {
                _filePath = GetCamerasFilePath();

                AddCamera(device);

                var settings = new XmlWriterSettings();
                settings.Indent = true;
                // Creating the writer on a path replaces any existing file at that path.
                XmlWriter writer = XmlWriter.Create(_filePath, settings);

                writer.WriteStartDocument();
                writer.WriteStartElement("ConnectedCameras");
                
                foreach (Camera camera in _cameraList)
                {
                    writer.WriteStartElement("Camera");
                    writer.WriteElementString("ID", camera.ID);
                    writer.WriteElementString("CameraName", camera.CameraName);
                    writer.WriteElementString("CameraFolderName", camera.CameraFolderName);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Compares IDs, not folder names: true only when the device has a non-null DeviceId equal
        /// to a listed camera ID, so entries keyed by drive path never match here.
        /// </summary>
        public bool IsExistingFolderName(Device device)
        {
            // If file does not exist, simply return false.
            if (!File.Exists(_filePath))
                return false;

            if (device.DeviceId != null)
            {
                foreach (Camera camera in _cameraList)
                {
                    if (camera.ID == device.DeviceId)
                        return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Skips the device's own entry so keeping its current folder name counts as unique. With
        /// entries A:"Trip" and B:"Beach", ("A", "Trip") returns true and ("A", "Beach") returns
        /// false. There is no file check, so an empty list makes every name unique.
        /// </summary>
        public bool IsUniqueFolderName(string deviceId, string cameraFolderName)
        {
            foreach (Camera camera in _cameraList)
            {
                if (camera.ID == deviceId)
                    continue;

                if (camera.CameraFolderName == cameraFolderName)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up by the same key AddCamera stores: DeviceId, or DrivePath when DeviceId is null.
        /// The loop does not stop at a match, so the last matching entry wins, and no match returns
        /// an empty string.
        /// </summary>
        public string GetCameraFolderName(Device device)
        {
            string cameraFolderName = string.Empty;

            // If file does not exist, return empty string.
            if (!File.Exists(_filePath))
                return cameraFolderName;

            if (device.DeviceId != null)
            {
                foreach (Camera camera in _cameraList)
                {
                    if (camera.ID == device.DeviceId)
                        cameraFolderName = camera.CameraFolderName;
                }
            }
            else
            {
                foreach (Camera camera in _cameraList)
                {
                    if (camera.ID == device.DrivePath)
                        cameraFolderName = camera.CameraFolderName;
                }
            }

            return cameraFolderName;
        }

        /// <summary>
        /// Returns "HERO" when the file is missing or no ID matches; a matching entry replaces it
        /// even if that entry's name is empty.
        /// </summary>
        public string GetCameraName(string cameraId)
        {
            string cameraName = "HERO";

            // If file does not exist, return default camera name.
            if (!File.Exists(_filePath))
                return cameraName;

            foreach (Camera camera in _cameraList)
            {
                if (camera.ID == cameraId)
                    cameraName = camera.CameraName;
            }

            return cameraName;
        }

        /// <summary>
        /// Returns a new list in stored order; for devices without a DeviceId, the ID is the drive
        /// path.
        /// </summary>
        public List<string> GetPreviouslyConnectedCamerasIds()
        {
            List<string> cameraIds = new List<string>();

            foreach (Camera camera in _cameraList)
            {
                cameraIds.Add(camera.ID);
            }

            return cameraIds;
        }

        /// <summary>
        /// Sets the ID to the key GetCamera searched by, then copies the device's current name and
        /// folder name over the entry's values.
        /// </summary>
        private void AddCamera(Device device)
        {
            Camera camera = GetCamera(device);

            if (device.DeviceId != null)
                camera.ID = device.DeviceId;
            else
                camera.ID = device.DrivePath;

            camera.CameraName = device.CameraName;
            camera.CameraFolderName = device.CameraFolderName;
        }

        /// <summary>
        /// Returns the first entry whose ID equals the device's key. When none matches, a blank
        /// Camera is appended and returned for the caller to fill in, which is how a new device
        /// enters the list.
        /// </summary>
        private Camera GetCamera(Device device)
        {
            foreach (Camera camera in _cameraList)
            {
                if (device.DeviceId != null)
                {
                    if (camera.ID != device.DeviceId)
                        continue;

                    if (camera.CameraName == string.Empty)
                        camera.CameraName = device.CameraName;

                    return camera;
                }
                else
                {
                    if (camera.ID != device.DrivePath)
                        continue;

                    if (camera.CameraName == string.Empty)
                        camera.CameraName = device.CameraName;

                    return camera;
                }
            }

            Camera newCamera = new Camera();
            _cameraList.Add(newCamera);
            return newCamera;
        }

        private string GetCamerasFilePath()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\JalteTor\ConnectedCameras\";
            // CreateDirectory does nothing when the folder already exists, so this makes sure the
            // folder is there before each load or write.
            Directory.CreateDirectory(path);
            return path + "ConnectedCameras.xml";
        }

        private class Camera
        {
            public string ID;
            public string CameraName;
            public string CameraFolderName;
        }
    }
}
