/*
 * Base type for a connected media source. It finds the source's .mp4 and .jpg files, plans a
 * target path for each, copies them with progress and cancellation, and deletes them afterwards. A
 * search fills the shared ImportDataInfo with a target-to-source map, byte totals and picture and
 * video lists, then moves burst photos into numbered folders. The copy walks that map, and its
 * progress callback updates byte counters that CalculateImportProgress turns into a percentage.
 * Setting State drives cancellation by refreshing the flag that the copy routine and its callback
 * read. Progress reaches WPF controls through their Dispatcher and reaches listeners through
 * string events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using RenleZa;
using Newtonsoft.Json;

namespace WellaRen
{
    public abstract class Device
    {
        #region Progress notification delegates
        /// <summary>
        /// Public field that is also exposed through FirmwareUpdateProgressCallback; both read and
        /// write the same delegate.
        /// </summary>
        public LorveVio.ProgressCallback _firmwareUpdateProgressCallback;
        #endregion
        /// <summary>
        /// Set by DirectoryCopyWithProgress from its argument, so it holds the file-system helper
        /// of the most recent copy and stays null until a copy starts.
        /// </summary>
        protected FileSystemIO myFsio;

        #region Event handlers
        /// <summary>
        /// The payload of the three copy events is the target file path, read from
        /// ImportDataInfo.CurrentFileName by CopyProgressCallback.
        /// </summary>
        public delegate void StringHandler(string message);
        public event StringHandler ImportProgressFileCopyProgress;
        public void FireImportProgressFileCopyProgress(string fileName)
        {
            // The event is copied to a local first, so a handler removed on another thread between
            // the null check and the call cannot leave a null delegate to invoke.
            StringHandler temp = ImportProgressFileCopyProgress;
            if (temp != null)
            {
                temp(fileName);
            }
        }

        public event StringHandler ImportProgressFileCopyStarted;
        public void FireImportProgressFileCopyStarted(string fileName)
        {
            StringHandler temp = ImportProgressFileCopyStarted;
            if (temp != null)
            {
                temp(fileName);
            }
        }

        public event StringHandler ImportProgressFileCopyCompleted;
        public void FireImportProgressFileCopyCompleted(string fileName)
        {

            StringHandler temp = ImportProgressFileCopyCompleted;
            if (temp != null)
            {
                temp(fileName);
            }
        }
        #endregion
        /// <summary>
        /// Serialized to JSON by GetImportedFilesJSONFilePath; nothing in this class adds to it.
        /// </summary>
        protected List<string> importedFiles = new List<string>();

        /// <summary>
        /// Each Device builds its own set of WPF controls when constructed. The setters let a
        /// caller swap in other instances, and the progress methods update whichever instance the
        /// field holds at call time.
        /// </summary>
        private UserControlImporting _userControlImporting = new UserControlImporting();
        private UserControlSearching _userControlImportingSearching = new UserControlSearching();  
        private UserControlDeleting _userControlDeleting = new UserControlDeleting();  
        private UserControlChooseDeleteOrKeep _userControlChooseDeleteOrKeep = new UserControlChooseDeleteOrKeep();  
        private UserControlDoneImporting _userControlDoneImporting = new UserControlDoneImporting();
        private UserControlDeleteHero3Plus _userControlDeleteHero3Plus = new UserControlDeleteHero3Plus();

        #region Camera and Import Properties

        /// <summary>
        /// These start empty. GetDestinationPath tests CameraFolderName only for null, so an empty
        /// folder name still takes the camera-name path.
        /// </summary>
        private string _cameraName = string.Empty;
        private string _cameraFolderName = string.Empty;
        private string _firmwareVersion = string.Empty;
        private string _cameraCode = string.Empty;
        private string _hardwareId = string.Empty;
        private string _serialNumber = "<serial number>";

        public UserControlImporting UserControlImporting
        {
            get 
            { 
                return _userControlImporting; 
            }
            set
            {
                _userControlImporting = value;
            }
        }

        public UserControlSearching UserControlSearching
        {
            get 
            { 
                return _userControlImportingSearching; 
            }
            set
            {
                _userControlImportingSearching = value;
            }
        }

        public UserControlDeleting UserControlDeleting
        {
            get
            {
                return _userControlDeleting;
            }
            set
            {
                _userControlDeleting = value;
            }
        }

        public UserControlChooseDeleteOrKeep UserControlChooseDeleteOrKeep
        {
            get
            {
                return _userControlChooseDeleteOrKeep;
            }
            set
            {
                _userControlChooseDeleteOrKeep = value;
            }
        }

        public UserControlDoneImporting UserControlDoneImporting
        {
            get 
            { 
                return _userControlDoneImporting; 
            }
            set
            {
                _userControlDoneImporting = value;
            }
        }

        public UserControlDeleteHero3Plus UserControlDeleteHero3Plus
        {
            get
            {
                return _userControlDeleteHero3Plus;
            }
            set
            {
                _userControlDeleteHero3Plus = value;
            }
        }

        public string CameraName
        {
            get
            {
                return _cameraName;
            }
            set
            {
                _cameraName = value;
            }
        }

        public string CameraFolderName
        {
            get
            {
                return _cameraFolderName;
            }
            set
            {
                _cameraFolderName = value;
            }
        }

        public string FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            set
            {
                _firmwareVersion = value;
            }
        }

        public string CameraCode
        {
            get
            {
                return _cameraCode;
            }
            set
            {
                _cameraCode = value;
            }
        }

        public string HardwareId
        {
            get
            {
                return _hardwareId;
            }
            set
            {
                _hardwareId = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
            }
        }
        #endregion
        #region Private Variables

        private string _drivePath;
        private string _deviceId;
        /// <summary>
        /// Every assignment through State also reruns CopyCancel, so the cancel flag follows the
        /// state.
        /// </summary>
        private DeviceState _state = DeviceState.Disconnected;
        /// <summary>
        /// Nonzero asks the copy to stop. It is an int so it can go by ref into Utils.CopyFileEx
        /// and also be read by CopyProgressCallback.
        /// </summary>
        private int _cancelCopy;
        #endregion

        #region Inherited and Overriden Methods

        /// <summary>
        /// Each concrete device supplies its own listing, copy, delete, firmware and analytics
        /// access; GetFileNames is what feeds CalculateImportDataInfo.
        /// </summary>
        public abstract string GetFirmwareVersion();
        public abstract bool UpdateFirmware(string pathToUpdatePackage);
        public abstract bool GetFreeSpaceInBytes(ref Int64 availableSpace);
        public abstract List<string> GetFileNames();
        public abstract void CopyAllFilesToDesktop(FileSystemIO fsio);
        public abstract void DeleteAllFiles();
        public abstract bool GetAnalytics(ref byte[] data);
        public abstract bool ClearAnalytics();
        public abstract List<string> GetImportedFiles();


        /// <summary>
        /// The counts come from _importDataInfo, so they mean something only after a search has
        /// filled it.
        /// </summary>
        public virtual UInt32 GetFileCount()
        {
            return (UInt32)_importDataInfo.FilesTotal;
        }

        public virtual UInt32 GetVideoFileCount()
        {
            return (UInt32)_importDataInfo.FilesTotalVideos.Count;
        }
        public virtual UInt32 GetPictureFileCount()
        {
            return (UInt32)_importDataInfo.FilesTotalPictures.Count;
        }

        /// <summary>
        /// Integer division by 2^20 truncates: 1,572,864 bytes gives 1, and anything under
        /// 1,048,576 gives 0.
        /// </summary>
        public virtual Int64 GetTotalFileSizeMB()
        {
            return _importDataInfo.BytesTotal / 1048576;
        }

        /// <summary>
        /// Divides by 2^30 and truncates, so 1.5 GiB reports 1 and anything under 1 GiB reports 0.
        /// </summary>
        public virtual Int64 GetTotalFileSizeGB()
        {
            return _importDataInfo.BytesTotal / 1073741824;
        }

        /// <summary>
        /// Used by HasSameSizeAndDate to compare a source file with an existing target.
        /// </summary>
        public virtual DateTime GetFileCreationDate(string sourceFile)
        {
            FileInfo fi = new FileInfo(sourceFile);
            return fi.CreationTime;
        }
        public virtual Int64 GetFileSizeBytes(string sourceFile)
        {
            FileInfo fi = new FileInfo(sourceFile);
            return fi.Length;
        }

        /// <summary>
        /// Runs the search and then fires one ImportController event. It fires canceled if State
        /// became SearchingCanceled during the walk and done otherwise; any exception fires
        /// interrupted and is logged. Burst regrouping still runs on a partly filled result after a
        /// cancel.
        /// </summary>
        public virtual void SearchAllFiles(FileSystemIO fsio)
        {
            try
            {
                CalculateImportDataInfo(_mediaFilePath, _importDataInfo, fsio);
                FixBurstDirectories();
                if (State == DeviceState.SearchingCanceled)
                {
                    Builder.ImportController.FireSearchCanceled(this);
                }
                else
                {
                    Builder.ImportController.FireSearchDone(this);
                }
            }
            catch (Exception e)
            {
                Builder.ImportController.FireSearchInterrupted(this);
                Logger.LogMessage("Could not complete SearchAllFiles: {0}", e.Message, "SearchAllFiles");
            }
        }

        /// <summary>
        /// Finds burst shots among the planned picture targets and rekeys their entries in
        /// _importDataInfo.Files, so each burst lands in its own "Burst Sequence N" folder.
        /// </summary>
        private void FixBurstDirectories()
        {
            // Sorting first keeps each group's members in path order.
            _importDataInfo.FilesTotalPictures.Sort();
            Dictionary<string, List<string>> photoSequenceGroups = new Dictionary<string, List<string>>();
            string GOPR = "GOPR";
            for (int i = 0; i < _importDataInfo.FilesTotalPictures.Count; i++)
            {
                FileInfo burstImageFileInfo = new FileInfo(_importDataInfo.FilesTotalPictures[i]);
                // Names starting with "GOPR" are never grouped. Every other picture is keyed by
                // the three characters after its first, so "G0021234.JPG" goes under "002".
                if (!burstImageFileInfo.Name.StartsWith(GOPR))
                {
                    string key = burstImageFileInfo.Name.Substring(1, 3);
                    if (photoSequenceGroups.ContainsKey(key))
                    {
                        photoSequenceGroups[key].Add(burstImageFileInfo.FullName);
                    }
                    else
                    {
                        photoSequenceGroups.Add(key, new List<string> { burstImageFileInfo.FullName });
                    }
                }
            }

            // Burst numbers count up within one directory and restart at 1 when a burst's first
            // file sits in a different directory from the previous burst's.
            int burstNumber = 1;
            DirectoryInfo directoryFileInfo = null;
            foreach (KeyValuePair<string, List<string>> kv in photoSequenceGroups)
            {
                // Groups of any size other than 3, 5, 10 or 30 keep their original targets.
                if (IsPhotoBurst(kv.Value))
                {
                    if (directoryFileInfo == null)
                    {
                        directoryFileInfo = new FileInfo(kv.Value[0]).Directory;
                    }
                    DirectoryInfo currentFileDirectory = new FileInfo(kv.Value[0]).Directory;
                    if (currentFileDirectory.FullName != directoryFileInfo.FullName)
                    {
                        burstNumber = 1;
                    }

                    for (int i = 0; i < kv.Value.Count; i++)
                    {
                        string burstImage = kv.Value[i];
                        FileInfo burstImageFileInfo = new FileInfo(burstImage);
                        // Replace swaps every occurrence of the parent folder's name in the full
                        // path, not just the last segment. For example, "C:\Imp\100X\G0021234.JPG"
                        // in the second burst becomes "C:\Imp\Burst Sequence 2\G0021234.JPG".
                        string newTargetFileInfoFullName = burstImage.Replace(burstImageFileInfo.Directory.Name, string.Format("Burst Sequence {0}", burstNumber));
                        // Files is keyed by target path, so the old target looks up the source
                        // file that is carried over to the new key.
                        string sourceFileFullName = _importDataInfo.Files[burstImage];
                        DestinationPathUpdate(burstImage, newTargetFileInfoFullName, sourceFileFullName);
                    }
                    burstNumber++;
                    directoryFileInfo = currentFileDirectory;
                }
            }
        }

        /// <summary>
        /// Adds the new key before removing the old one. Only Files changes, so FilesTotalPictures
        /// still lists the pre-burst paths.
        /// </summary>
        protected virtual void DestinationPathUpdate(string burstImageFullName, string newTargetFileInfoFullName, string sourceFileFullName)
        {
            _importDataInfo.Files.Add(newTargetFileInfoFullName, sourceFileFullName);
            _importDataInfo.Files.Remove(burstImageFullName);
        }

        /// <summary>
        /// Called from the State setter. CopyingCanceled sets the flag to 1, Copying clears it to
        /// 0, and any other state leaves it as it was, so a cancel stays set until the next Copying
        /// state.
        /// </summary>
        public virtual void CopyCancel()
        {   
            if (State == DeviceState.CopyingCanceled)
            {
                _cancelCopy = Convert.ToInt32(true);
            }
            else if (State == DeviceState.Copying)
            {
                _cancelCopy = 0;
            }
        }
        #endregion

        #region Public Properties
        public LorveVio.ProgressCallback FirmwareUpdateProgressCallback
        {
            get { return _firmwareUpdateProgressCallback; }
            set { _firmwareUpdateProgressCallback = value; }
        }

        public string DrivePath
        {
            get
            {
                return _drivePath;
            }
            set
            {
                _drivePath = value;
                // The DCIM path is built by plain appending, so the drive path needs its trailing
                // separator: "E:\" gives "E:\DCIM\", while "E:" would give "E:DCIM\".
                _mediaFilePath = string.Format("{0}DCIM\\", DrivePath);
            }
        }

        public string DeviceId
        {
            get
            {
                return _deviceId;
            }
            set
            {
                _deviceId = value;
            }
        }

        public DeviceState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                // Keeps _cancelCopy in step with the new state; see CopyCancel.
                CopyCancel();
            }
        }

        public DeviceType DeviceType
        {
            get
            {
                return _deviceType;
            }
            set
            {
                _deviceType = value;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Dispatcher.Invoke runs the update on the control's UI thread and waits for it, so the
        /// copy thread can call this directly. This overload takes the total and both type counts
        /// from _importDataInfo.
        /// </summary>
        public void ImportProgressUpdate(int percentDone, int currentFile)
        {
            _userControlImporting.Dispatcher.Invoke(new Action(() =>
            {
                _userControlImporting.LabelCameraName.Content = _cameraName;
                _userControlImporting.ProgressBarStatus.Value = percentDone;
                _userControlImporting.LabelFileProgress.Content = string.Format("{0} of {1} file(s)", currentFile, _importDataInfo.FilesTotal);
                _userControlImporting.LabelVideoCount.Content = _importDataInfo.FilesTotalVideos.Count.ToString();
                _userControlImporting.LabelPictureCount.Content = _importDataInfo.FilesTotalPictures.Count.ToString();
            }));
        }

        /// <summary>
        /// Same as the overload above, but the caller passes the total, and the type counts come
        /// through the overridable GetVideoFileCount and GetPictureFileCount.
        /// </summary>
        public void ImportProgressUpdate(int percentDone, int currentFile, int totalFiles)
        {
            _userControlImporting.Dispatcher.Invoke(new Action(() =>
            {
                _userControlImporting.LabelCameraName.Content = _cameraName;
                _userControlImporting.ProgressBarStatus.Value = percentDone;
                _userControlImporting.LabelFileProgress.Content = string.Format("{0} of {1} file(s)", currentFile, totalFiles);
                _userControlImporting.LabelVideoCount.Content = GetVideoFileCount().ToString();
                _userControlImporting.LabelPictureCount.Content = GetPictureFileCount().ToString();
            }));
        }

        /// <summary>
        /// Updates the deleting control on its UI thread; the caller computes the percentage.
        /// </summary>
        public void DeleteProgress(int percentDone, int currentFile, int totalFiles)
        {
            _userControlDeleting.Dispatcher.Invoke(new Action(() =>
            {
                _userControlDeleting.LabelCameraName.Content = _cameraName;
                _userControlDeleting.ProgressBarStatus.Value = percentDone;
                _userControlDeleting.LabelFileProgress.Content = string.Format("{0} of {1} file(s)", currentFile, totalFiles);
            }));
        }

        /// <summary>
        /// Shows file 1 at 0% before starting. A Win32Exception raised while the cancel flag is set
        /// ends the copy without reaching the caller; other exception types pass straight through.
        /// </summary>
        protected void DirectoryCopyWithProgress(string sourceDirName, FileSystemIO fsio)
        {
            myFsio = fsio;
            ImportProgressUpdate(0,1);
            try
            {
                DoDirectoryCopyWithProgress(sourceDirName, fsio);
            }
            catch(Win32Exception e)
            {
                Console.WriteLine(e.Message);
                // A copy that failed without a cancel, such as on a full disk, is not done.
                if (!Convert.ToBoolean(_cancelCopy))
                    throw;
            }
        }

        /// <summary>
        /// The source directory is only checked for existence. What gets copied is every
        /// target-to-source pair in _importDataInfo.Files, so the search must run first.
        /// </summary>
        private void DoDirectoryCopyWithProgress(string sourceDirName, FileSystemIO fsio)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            foreach (KeyValuePair<string, string> importData in _importDataInfo.Files)
            {
                FileInfo sourceFile = new FileInfo(importData.Value);
                FileInfo targetFile = new FileInfo(importData.Key);
                // Existing targets are skipped. CalculateImportDataInfo keeps the original name
                // only when the existing file matches the source's size and creation time.
                if (targetFile.Exists)
                {
                    continue;
                }

                if (!targetFile.Directory.Exists)
                {
                    targetFile.Directory.Create();
                }
                // Read by CopyProgressCallback to name the file in the progress events.
                _importDataInfo.CurrentFileName = targetFile.FullName;
                // Returns false on failure or cancel; both are raised as a Win32Exception built
                // from the last error, which DirectoryCopyWithProgress writes to the console and
                // passes on unless the copy was cancelled.
                if (Utils.CopyFileEx(importData.Value, targetFile.FullName, CopyProgressCallback, IntPtr.Zero, ref _cancelCopy, 0))
                {
                    // A fresh FileInfo sees the newly written file. The source creation time is
                    // then set on it, so a later search finds the pair equal through
                    // HasSameSizeAndDate.
                    targetFile = new FileInfo(targetFile.FullName);
                    targetFile.CreationTime = sourceFile.CreationTime;
                }
                else
                {
                    throw new Win32Exception();
                }
            }
        }

        /// <summary>
        /// Keeps the text before the first dot plus the last extension, and counts from 1 until the
        /// name is free. "clip.mp4" becomes "clip (1).mp4", or "clip (2).mp4" if that exists too;
        /// "a.b.mp4" becomes "a (1).mp4".
        /// </summary>
        public string GetUniqueFileName(FileInfo targetFile)
        {
            string fileName = targetFile.Name.Split('.')[0];
            string targetFileName = string.Empty;
            int counter = 1;
            do
            {
                targetFileName = string.Format("{0}\\{1} ({2}){3}", targetFile.DirectoryName, fileName, counter, targetFile.Extension);
                counter++;
            } while (File.Exists(targetFileName));

            return targetFileName;
        }
        /// <summary>
        /// Both the creation time and the length must match exactly; the creation time is compared
        /// first.
        /// </summary>
        public bool HasSameSizeAndDate(string sourceFile, FileInfo targetFile)
        {
            if (GetFileCreationDate(sourceFile) != targetFile.CreationTime)
            {
                return false;
            }
            if (GetFileSizeBytes(sourceFile) != targetFile.Length)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Case-insensitive match on ".mp4" and ".jpg" only. The extension must include its dot, as
        /// Path.GetExtension and FileInfo.Extension return it.
        /// </summary>
        private bool IsSupportedFileType(string extension)
        {
            if(extension.ToLower() == ".mp4")
            {
                return true;
            }
            if(extension.ToLower() == ".jpg")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The file list comes from GetFileNames, not from sourceDirectoryPath. For each .jpg or
        /// .mp4, the planned target goes into Files (target to source) and into the picture or
        /// video list, and its size is added to BytesTotal. A cancel seen between files returns
        /// with only the files handled so far.
        /// </summary>
        protected void CalculateImportDataInfo(string sourceDirectoryPath, ImportDataInfo importDataInfo, FileSystemIO fsio)
        {
            List<string> allDeviceFiles = GetFileNames();

            foreach (string sourceFile in allDeviceFiles)
            {
                if (State == DeviceState.SearchingCanceled)
                {
                    return;
                }

                string sourceFileName = Path.GetFileName(sourceFile);
                string sourceFileExtension = Path.GetExtension(sourceFileName).ToLower();
              
                if(IsSupportedFileType(sourceFileExtension))
                {
                    string destinationPath = GetDestinationPath(fsio, sourceFile);
                    string targetFileName = Path.Combine(destinationPath, sourceFileName);

                    var targetFileInfo = new FileInfo(targetFileName);
                    // An existing target with the same size and creation date keeps its name, and
                    // the copy later skips it. A different file already at that path makes this
                    // one take a numbered name instead.
                    if (targetFileInfo.Exists && !HasSameSizeAndDate(sourceFile, targetFileInfo))
                    {
                        targetFileName = GetUniqueFileName(targetFileInfo);
                    }

                    // Sort media files into categories
                    if (sourceFileExtension.ToLower() == ".jpg")
                    {
                        importDataInfo.FilesTotalPictures.Add(targetFileName);
                    }
                    else if (sourceFileExtension.ToLower() == ".mp4")
                    {
                        importDataInfo.FilesTotalVideos.Add(targetFileName);
                    }
                    importDataInfo.Files.Add(targetFileName, sourceFile);
                    importDataInfo.BytesTotal += GetFileSizeBytes(sourceFile);
                }
            }
        }

        /// <summary>
        /// Any non-null CameraFolderName, including the empty default, uses the camera-name variant
        /// of the helper; only an explicit null falls back to the plain one.
        /// </summary>
        public virtual string GetDestinationPath(FileSystemIO fsio, string sourceFile)
        {
            string targetFileDirectoryPath;
            if (CameraFolderName != null)
            {
                targetFileDirectoryPath = fsio.GetDirectoryNameForFileWithCameraName(sourceFile, CameraFolderName);
            }
            else
            {
                targetFileDirectoryPath = fsio.GetDirectoryNameForFile(sourceFile);
            }
            return targetFileDirectoryPath;
        }

        private bool IsPhotoBurst(List<string> photoSequenceGroup)
        {
            if (photoSequenceGroup.Count == 3)
            {
                return true;
            }
            if (photoSequenceGroup.Count == 5)
            {
                return true;
            }
            if (photoSequenceGroup.Count == 10)
            {
                return true;
            }
            if (photoSequenceGroup.Count == 30)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Progress routine handed to Utils.CopyFileEx; it returns cancel whenever the flag is set
        /// and continue otherwise. A stream switch starts a file: the per-file counter resets and
        /// the started event fires. A finished chunk either completes the file, moving its full
        /// size into BytesTotalProgress, or records the bytes so far and fires the progress event.
        /// </summary>
        public Utils.CopyProgressResult CopyProgressCallback(long TotalFileSize, long TotalBytesTransferred, long StreamSize, long StreamBytesTransferred, uint dwStreamNumber, Utils.CopyProgressCallbackReason dwCallbackReason, IntPtr hSourceFile, IntPtr hDestinationFile, IntPtr lpData)
        {
            if (Convert.ToBoolean(_cancelCopy))
            {
                return Utils.CopyProgressResult.PROGRESS_CANCEL;
            }

            string currentFilePath = _importDataInfo.CurrentFileName;

           
            if (dwCallbackReason == Utils.CopyProgressCallbackReason.CALLBACK_STREAM_SWITCH)
            {
                _importDataInfo.CurrentFileBytesProgress = 0;
                FireImportProgressFileCopyStarted(currentFilePath);
            }
            else if (dwCallbackReason == Utils.CopyProgressCallbackReason.CALLBACK_CHUNK_FINISHED)
            {
                // Equal totals mark the file's last chunk; for example, a 10 MB file reporting 10
                // MB transferred.
                if (TotalFileSize == TotalBytesTransferred)
                {
                    _importDataInfo.BytesTotalProgress += TotalFileSize;
                    _importDataInfo.CurrentFileBytesProgress = 0;
                    FireImportProgressFileCopyCompleted(currentFilePath);
                }
                else
                {
                    _importDataInfo.CurrentFileBytesProgress = TotalBytesTransferred;
                    FireImportProgressFileCopyProgress(currentFilePath);
                }
            }
            return Utils.CopyProgressResult.PROGRESS_CONTINUE;
        }

        /// <summary>
        /// Percent of all planned bytes, counting finished files plus the current file's partial
        /// bytes, truncated: 300 done plus 50 in progress out of 1000 gives 35. A BytesTotal of
        /// zero makes the ratio non-finite.
        /// </summary>
        protected int CalculateImportProgress()
        {
            double progressRatio = Convert.ToDouble(_importDataInfo.BytesTotalProgress + _importDataInfo.CurrentFileBytesProgress) / Convert.ToDouble(_importDataInfo.BytesTotal);
            return (int)(progressRatio * 100);
        }

        /// <summary>
        /// Deletes supported files in sourceDirName, then in each direct subfolder, then removes
        /// each subfolder with everything left in it. Subfolder paths are built by plain
        /// concatenation, so sourceDirName must end with a separator, as _mediaFilePath does.
        /// </summary>
        protected void DirectoryDelete(string sourceDirName, int currentFile)
        {
            DeleteDirectoryFiles(sourceDirName, ref currentFile);
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            foreach (DirectoryInfo subdir in dir.GetDirectories())
            {
                DeleteDirectoryFiles(sourceDirName + subdir.Name, ref currentFile);
                subdir.Delete(true);
            }
        }

        /// <summary>
        /// currentFile is passed by ref, so numbering carries across folders. The percentage is
        /// taken before the increment: with 10 files, the first deletion reports 0% and the tenth
        /// 90%. Only .mp4 and .jpg files are removed and counted.
        /// </summary>
        private void DeleteDirectoryFiles(string sourceDirName, ref int currentFile)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            int totalFiles = (int)GetFileCount();
            foreach (FileInfo file in dir.GetFiles())
            {
                if(IsSupportedFileType(file.Extension))
                {
                    file.Delete();
                    int percentDone = (int)((double)currentFile / (double)totalFiles * 100);
                    DeleteProgress(percentDone, currentFile, totalFiles);
                    currentFile++;
                }
            }
        }

        /// <summary>
        /// Writes importedFiles as indented JSON into a new temp file marked Temporary. It uses
        /// UTF-16 (Encoding.Unicode) and appends to the empty file that GetTempFileName created.
        /// Any exception is swallowed, so the result can be null or the path of a partly written
        /// file.
        /// </summary>
        public string GetImportedFilesJSONFilePath()
        {
            string importedFilesJSONFilePath = null;
            try
            {
                importedFilesJSONFilePath = Path.GetTempFileName();
                FileInfo tempFileInfo = new FileInfo(importedFilesJSONFilePath);
                tempFileInfo.Attributes = FileAttributes.Temporary;
                StreamWriter tempFile = new StreamWriter(importedFilesJSONFilePath, true, System.Text.Encoding.Unicode);
                tempFile.Write(JsonConvert.SerializeObject(importedFiles, Newtonsoft.Json.Formatting.Indented));
                tempFile.Flush();
                tempFile.Close();
            }
            catch (Exception)
            {
            }
            return importedFilesJSONFilePath;
        }

        public bool IsHero3PlusMscCamera()
        {
            if (DeviceType != DeviceType.MscCamera)
            {
                return false;
            }

            if (CameraName.Contains("HERO3+") && !string.IsNullOrEmpty(FirmwareVersion))
            {
                double firmwareVersion = Convert.ToDouble(FirmwareVersion, CultureInfo.InvariantCulture);
                if (firmwareVersion <= 2.00)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        private DeviceType _deviceType;
        protected string _mediaFilePath;
        /// <summary>
        /// Nothing in this class assigns it, yet searching, counting, copying and progress
        /// reporting all read it, so a subclass must set it first.
        /// </summary>
        protected ImportDataInfo _importDataInfo;

        /// <summary>
        /// Defaults for subclasses: reports false, updates nothing, and reports clock sync as
        /// succeeded without doing anything.
        /// </summary>
        public virtual bool GetIsImporterDefaultAutoPlayAction()
        {
            return false;
        }

        public virtual void UpdateDevice(string id)
        {
        }

        public virtual bool SynchronizeCameraClock()
        {
            return true;
        }

    }
}
