using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using RenleZa;
using WellaRen.Properties;

namespace WellaRen
{
    /// <summary>
    /// Takes each device from its arrival to the end of its import: save location and camera
    /// folder, search, copy, delete or keep, done, and the hand-off to the Studio. The steps that
    /// wait on the device or on a prompt run on background threads and reach the windows through
    /// their dispatchers; each handler goes on only from the state its step left the device in.
    /// </summary>
    public class ImportController
    {
        /// <summary>
        /// The Studio is started from the importer's own folder.
        /// </summary>
        private const string StudioFileName = "GarmeNia.exe";

        private FileSystemIO _fileSystemIO = new FileSystemIO();

        /// <summary>
        /// The save location and camera folder windows are shared, so devices are asked one at a
        /// time.
        /// </summary>
        private readonly object _promptLock = new object();

        #region -- Events --

        public delegate void DeviceHandler(Device device);
        public delegate void ImportHandler();

        public event DeviceHandler CopyCanceled;
        public void FireCopyCanceled(Device device) { if (CopyCanceled != null) CopyCanceled(device); }

        public event DeviceHandler CopyDone;
        public void FireCopyDone(Device device) { if (CopyDone != null) CopyDone(device); }

        public event DeviceHandler CopyInterrupted;
        public void FireCopyInterrupted(Device device) { if (CopyInterrupted != null) CopyInterrupted(device); }

        public event DeviceHandler DeleteDone;
        public void FireDeleteDone(Device device) { if (DeleteDone != null) DeleteDone(device); }

        public event DeviceHandler DeleteOrKeepDone;
        public void FireDeleteOrKeepDone(Device device) { if (DeleteOrKeepDone != null) DeleteOrKeepDone(device); }

        public event DeviceHandler DeviceDisconnected;
        public void FireDeviceDisconnected(Device device) { if (DeviceDisconnected != null) DeviceDisconnected(device); }

        public event DeviceHandler DeviceWithNoMemoryCardConnected;
        public void FireDeviceWithNoMemoryCardConnected(Device device) { if (DeviceWithNoMemoryCardConnected != null) DeviceWithNoMemoryCardConnected(device); }

        public event DeviceHandler ImportDone;
        public void FireImportDone(Device device) { if (ImportDone != null) ImportDone(device); }

        public event DeviceHandler SearchCanceled;
        public void FireSearchCanceled(Device device) { if (SearchCanceled != null) SearchCanceled(device); }

        public event DeviceHandler SearchDone;
        public void FireSearchDone(Device device) { if (SearchDone != null) SearchDone(device); }

        public event DeviceHandler SearchInterrupted;
        public void FireSearchInterrupted(Device device) { if (SearchInterrupted != null) SearchInterrupted(device); }

        public event ImportHandler DeviceAdded;
        public void FireDeviceAdded() { if (DeviceAdded != null) DeviceAdded(); }

        public event ImportHandler DeviceRemoved;
        public void FireDeviceRemoved() { if (DeviceRemoved != null) DeviceRemoved(); }

        public event ImportHandler PreferencesChanged;
        public void FirePreferencesChanged() { if (PreferencesChanged != null) PreferencesChanged(); }

        #endregion

        #region -- Import start --

        /// <summary>
        /// Lists the device and, with the importer turned on in Preferences, starts its import.
        /// Runs on the UI thread.
        /// </summary>
        public void ImportStart(Device device)
        {
            if (!Builder.DeviceList.Contains(device))
            {
                Builder.DeviceList.Add(device);
                FireDeviceAdded();
            }

            Builder.GoogleAnalyticsManager.SendImporterCameraConnectEvent(device.DeviceType != DeviceType.MscCard);

            device.State = DeviceState.Connected;
            if (!Settings.Default.UseWellaRen)
            {
                return;
            }

            RunInBackground(() => AskAndSearch(device));
        }

        private void AskAndSearch(Device device)
        {
            if (!AskSaveLocationAndCameraFolder(device))
            {
                return;
            }

            _fileSystemIO.DestinationDirectory = Settings.Default.SaveLocation;

            device.State = DeviceState.Searching;
            ShowStep(device, device.UserControlSearching, () => device.UserControlSearching.UpdateControls(device));
            // Raises SearchDone, SearchCanceled or SearchInterrupted on this thread.
            device.SearchAllFiles(_fileSystemIO);
        }

        /// <summary>
        /// The save location is asked until one has been chosen, starting from the default
        /// destination; a camera the connected-cameras file does not know is asked for its folder
        /// name and then remembered with it. False when a prompt is cancelled or the device left.
        /// </summary>
        private bool AskSaveLocationAndCameraFolder(Device device)
        {
            lock (_promptLock)
            {
                if (string.IsNullOrEmpty(Settings.Default.SaveLocation))
                {
                    bool cancelled = false;
                    Builder.SaveLocationWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        Settings.Default.SaveLocation = new FileSystemIO().GetDestinationDirectory();
                        Builder.SaveLocationWindow.ShowDialog();
                        cancelled = Builder.SaveLocationWindow.Cancelled;
                        if (cancelled)
                        {
                            // Drops the unsaved default, so the next import asks again.
                            Settings.Default.Reload();
                        }
                    }));
                    if (cancelled)
                    {
                        return false;
                    }
                }

                device.CameraFolderName = Builder.ConnectedCamerasFile.GetCameraFolderName(device);
                if (!Builder.ConnectedCamerasFile.IsExistingFolderName(device))
                {
                    Builder.CameraFolderWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        // Resets DoneEvent, so the wait below is for this device's answer.
                        Builder.CameraFolderWindow.UpdateViewModel(device);
                        Builder.CameraFolderWindow.Show();
                    }));
                    Builder.CameraFolderWindow.DoneEvent.WaitOne();
                    if (Builder.CameraFolderWindow.Cancelled)
                    {
                        return false;
                    }
                    Builder.ConnectedCamerasFile.UpdateCamerasFile(device);
                }
            }

            return device.State != DeviceState.Disconnected;
        }

        #endregion

        #region -- ImportController events --

        public void ImportController_SearchDone(Device device)
        {
            if (device.State != DeviceState.Searching)
            {
                return;
            }

            if (device.GetFileCount() == 0)
            {
                ImportController_NoFilesFoundOnDevice(device);
                return;
            }

            if (!HasDiskSpace(device))
            {
                device.State = DeviceState.Connected;
                EndImport(device);
                ShowWindow(Builder.InsufficientDiskSpaceWindow);
                return;
            }

            device.State = DeviceState.Copying;
            ShowStep(device, device.UserControlImporting, () => device.UserControlImporting.UpdateControls(device));
            // Raises CopyDone, CopyCanceled or CopyInterrupted on that thread.
            RunInBackground(() => device.CopyAllFilesToDesktop(_fileSystemIO));
        }

        public void ImportController_SearchCanceled(Device device)
        {
            if (device.State != DeviceState.SearchingCanceled)
            {
                return;
            }

            device.State = DeviceState.Connected;
            EndImport(device);
        }

        /// <summary>
        /// A camera reported without a card has already been shown as having no files.
        /// </summary>
        public void ImportController_SearchInterrupted(Device device)
        {
            if (device.State != DeviceState.Searching)
            {
                return;
            }

            Interrupt(device);
        }

        public void ImportController_CopyDone(Device device)
        {
            if (device.State != DeviceState.Copying)
            {
                return;
            }

            if (Settings.Default.DeleteCameraFiles)
            {
                DeleteFiles(device);
                return;
            }

            device.State = DeviceState.DeleteOrKeep;
            ShowStep(device, device.UserControlChooseDeleteOrKeep, () => device.UserControlChooseDeleteOrKeep.UpdateControls(device));
        }

        public void ImportController_CopyCancelled(Device device)
        {
            if (device.State != DeviceState.CopyingCanceled)
            {
                return;
            }

            device.State = DeviceState.Connected;
            EndImport(device);
        }

        public void ImportController_CopyInterrupted(Device device)
        {
            if (device.State != DeviceState.Copying)
            {
                return;
            }

            Interrupt(device);
        }

        public void ImportController_DeleteOrKeepDone(Device device)
        {
            if (device.State != DeviceState.DeleteOrKeep)
            {
                return;
            }

            if (device.UserControlChooseDeleteOrKeep.Delete)
            {
                DeleteFiles(device);
            }
            else
            {
                ShowDone(device);
            }
        }

        /// <summary>
        /// Raised when the delete ends and also by the Cancel button, so only the first one counts.
        /// </summary>
        public void ImportController_DeleteDone(Device device)
        {
            if (device.State != DeviceState.Deleting)
            {
                return;
            }

            ShowDone(device);
        }

        /// <summary>
        /// With ShowMediaInStudio the Studio opens the imported files from the list handed to it.
        /// </summary>
        public void ImportController_ImportDone(Device device)
        {
            EndImport(device);
            if (device.State != DeviceState.Disconnected)
            {
                device.State = DeviceState.Connected;
            }

            if (Settings.Default.ShowMediaInStudio && device.GetImportedFiles().Count > 0)
            {
                StartStudio(device.GetImportedFilesJSONFilePath());
            }
        }

        /// <summary>
        /// Mid-way through an import the user is told and a running search or copy is stopped; the
        /// device then leaves the list. A finished import keeps its Done step.
        /// </summary>
        public void ImportController_DeviceDisconnected(Device device)
        {
            bool importing = device.State == DeviceState.Searching
                || device.State == DeviceState.Copying
                || device.State == DeviceState.DeleteOrKeep
                || device.State == DeviceState.Deleting;

            if (device.State == DeviceState.Searching)
            {
                device.State = DeviceState.SearchingCanceled;
            }
            if (device.State == DeviceState.Copying)
            {
                device.State = DeviceState.CopyingCanceled;
            }
            device.State = DeviceState.Disconnected;

            if (importing)
            {
                EndImport(device);
                ShowWindow(Builder.CameraDisconnectedWindow);
            }

            Builder.DeviceList.Remove(device);
            FireDeviceRemoved();
        }

        /// <summary>
        /// A camera without a memory card arrives with no device.
        /// </summary>
        public void ImportController_NoFilesFoundOnDevice(Device device)
        {
            if (device != null)
            {
                device.State = DeviceState.NoFiles;
                EndImport(device);
            }

            ShowWindow(Builder.NoFilesWindow);
        }

        public void ImportController_PreferencesChanged()
        {
            _fileSystemIO.DestinationDirectory = Settings.Default.SaveLocation;
        }

        #endregion

        #region -- Import steps --

        /// <summary>
        /// The files found, rounded up to whole megabytes, must fit in the free space at the save
        /// location.
        /// </summary>
        private bool HasDiskSpace(Device device)
        {
            long bytesNeeded = (device.GetTotalFileSizeMB() + 1) * 1048576;
            return _fileSystemIO.GetAvailableSizeInBytes(_fileSystemIO.DestinationDirectory) > bytesNeeded;
        }

        /// <summary>
        /// A HERO3+ on mass storage with firmware 2.00 or older cannot delete its files, so the
        /// user is told how to instead.
        /// </summary>
        private void DeleteFiles(Device device)
        {
            device.State = DeviceState.Deleting;

            if (device.IsHero3PlusMscCamera())
            {
                ShowStep(device, device.UserControlDeleteHero3Plus, () => device.UserControlDeleteHero3Plus.UpdateControls(device));
                return;
            }

            ShowStep(device, device.UserControlDeleting, () => device.UserControlDeleting.UpdateControls(device));
            RunInBackground(() =>
            {
                device.DeleteAllFiles();
                FireDeleteDone(device);
            });
        }

        private void ShowDone(Device device)
        {
            device.State = DeviceState.DoneImporting;
            ShowStep(device, device.UserControlDoneImporting, () => device.UserControlDoneImporting.UpdateControls(device));
        }

        private void Interrupt(Device device)
        {
            device.State = DeviceState.Interrupted;
            EndImport(device);
            ShowWindow(Builder.CameraDisconnectedWindow);
        }

        private void StartStudio(string importedFilesJSONFilePath)
        {
            try
            {
                string studioPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StudioFileName);
                Process.Start(studioPath, string.Format("\"{0}\"", importedFilesJSONFilePath));
            }
            catch (Exception e)
            {
                Logger.LogError(string.Format("Unable to start the Studio: {0}", e.Message));
            }
        }

        /// <summary>
        /// Runs one step on a background thread; an error there is logged.
        /// </summary>
        private void RunInBackground(Action step)
        {
            BackgroundWorker importThread = new BackgroundWorker();
            importThread.DoWork += (sender, e) =>
            {
                try
                {
                    step();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.Message);
                }
            };
            importThread.RunWorkerAsync();
        }

        #endregion

        #region -- Importing window --

        /// <summary>
        /// Puts the device's control for its current step in the importing window, in place of
        /// its previous one.
        /// </summary>
        private void ShowStep(Device device, UserControl step, Action updateControls)
        {
            Builder.ImportingWindow.Dispatcher.Invoke(new Action(() =>
            {
                updateControls();
                RemoveSteps(device);
                Builder.ImportingWindow.StackPanelImporting.Children.Add(step);
                Builder.ImportingWindow.Show();
                Builder.ImportingWindow.Activate();
            }));
        }

        /// <summary>
        /// Takes the device's control out of the importing window, which hides once it is empty.
        /// </summary>
        private void EndImport(Device device)
        {
            Builder.ImportingWindow.Dispatcher.Invoke(new Action(() =>
            {
                RemoveSteps(device);
                if (Builder.ImportingWindow.StackPanelImporting.Children.Count == 0)
                {
                    Builder.ImportingWindow.Hide();
                }
            }));
        }

        private void RemoveSteps(Device device)
        {
            UIElementCollection steps = Builder.ImportingWindow.StackPanelImporting.Children;
            steps.Remove(device.UserControlSearching);
            steps.Remove(device.UserControlImporting);
            steps.Remove(device.UserControlChooseDeleteOrKeep);
            steps.Remove(device.UserControlDeleting);
            steps.Remove(device.UserControlDeleteHero3Plus);
            steps.Remove(device.UserControlDoneImporting);
        }

        private void ShowWindow(Window window)
        {
            window.Dispatcher.Invoke(new Action(() =>
            {
                window.Show();
                window.Activate();
            }));
        }

        #endregion
    }
}
