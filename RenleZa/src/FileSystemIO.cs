/*
 * Works out where imported media files should be stored under a destination folder, and checks
 * whether they will fit on the target volume. Folder paths start from a date, which is either the
 * file's creation time, the current time or a given time. The date becomes one "yyyy-MM-dd" folder
 * or nested year, month and day folders, optionally followed by a camera name and then a
 * media-type subfolder. Time-lapse and burst files are grouped into numbered folders that are
 * found by scanning the disk. The space checks compare summed file sizes with free drive space, or
 * with a per-volume running balance that the reservation methods lower as copies are planned. The
 * destination path and its free-space text raise PropertyChanged so that bound views can refresh.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace RenleZa
{
    public class FileSystemIO : INotifyPropertyChanged
    {
        private const string IMAGE_SEQUENCE_NAME = "Photo Sequence";
        /// <summary>
        /// Folder names appended by GetSubFolderForFile. The time-lapse and burst names also serve
        /// as the search prefix for existing numbered sequence folders.
        /// </summary>
        private const string VIDEO_FOLDER_NAME = "Videos";
        private const string PHOTO_FOLDER_NAME = "Pictures";
        private const string TIMELAPSE_FOLDER_NAME = "Time Lapse";
        private const string BURST_FOLDER_NAME = "Burst Sequence";
        /// <summary>
        /// Base of every path built below: a "JalteTor" folder inside the current user's Pictures
        /// folder until it is changed.
        /// </summary>
        string destinationDirectory = (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "JalteTor"));

        public enum DirectoryStructureType { Shallow = 0, Deep = 1 };
        /// <summary>
        /// Chooses between one "yyyy-MM-dd" folder and nested year, month and day folders. It also
        /// decides whether plain video and photo files get a media-type subfolder.
        /// </summary>
        DirectoryStructureType dirStructure = DirectoryStructureType.Shallow;


        public void SetDirectoryStructureType(DirectoryStructureType dst)
        {
            dirStructure = dst;
        }

        public DirectoryStructureType GetDirectoryStructureType()
        {
            return dirStructure;
        }

        public string DestinationDirectory
        {
            get
            {
                return destinationDirectory;
            }

            set
            {
                // Both notifications are raised because the free-space text is derived from this
                // path and changes with it.
                destinationDirectory = value;
                OnPropertyChanged("DestinationDirectory");
                OnPropertyChanged("DestinationDirectorySizeAvailableString");
            }
        }

        public string DestinationDirectorySizeAvailableString
        {
            get
            {
                // GetAvailableSizeInBytes creates the directory if it does not exist, so just
                // reading this property can create folders on disk.
                long destbytes = GetAvailableSizeInBytes(DestinationDirectory);
                return BytesToString(destbytes);
            }
        }

        /// <summary>
        /// Uses binary units and strict greater-than thresholds. For example, 1610612736 bytes is
        /// above 1024^3, so the result is 1610612736 / 1073741824 = "1.50 GB". Exactly 1073741824
        /// bytes is not above the GB threshold and shows as "1024.00 MB".
        /// </summary>
        public string BytesToString(long totalBytes)
        {
            string returnString = "";
            long TBbytes = 1024L * 1024L * 1024L * 1024L;
            long GBbytes = 1024L * 1024L * 1024L;
            long MBbytes = 1024L * 1024L;
            long KBbytes = 1024L;

            if (totalBytes > TBbytes)
            {
                double tb = (double)totalBytes / (double)TBbytes;
                returnString = (tb.ToString("0.00") + " TB");
            }
            else if (totalBytes > GBbytes)
            {
                double gb = (double)totalBytes / (double)GBbytes;
                returnString = (gb.ToString("0.00") + " GB");
            }
            else if (totalBytes > MBbytes)
            {
                double mb = (double)totalBytes / (double)MBbytes;
                returnString = (mb.ToString("0.00") + " MB");
            }
            else if (totalBytes > KBbytes)
            {
                double kb = (double)totalBytes / (double)KBbytes;
                returnString = (kb.ToString("0.00") + " KB");
            }
            else
            {
                // Any value of 1024 bytes or less falls through to here, including the 0 that the
                // free-space methods return on any failure. The result is then a fixed message
                // rather than a size.
                returnString = string.Format("Your disk is completely full. What's wrong with you?");
            }
            return returnString;
        }

        public void BrowseForNewDestinationDirectory()
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            // The dialog opens at the current destination. Only an OK result goes through the
            // property setter, which raises the change notifications.
            dlg.SelectedPath = DestinationDirectory;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                DestinationDirectory = dlg.SelectedPath;
            }
            OnPropertyChanged(DestinationDirectory);
            OnPropertyChanged(DestinationDirectorySizeAvailableString);
        }

        /// <summary>
        /// Writes the field directly, so unlike the DestinationDirectory setter it raises no
        /// PropertyChanged for bound views.
        /// </summary>
        public void SetDestinationDirectory(string newDirectory)
        {
            destinationDirectory = newDirectory;
        }

        public string GetDestinationDirectory()
        {
            return destinationDirectory;
        }

        /// <summary>
        /// A file that does not exist, or whose length cannot be read, counts as 0 bytes, so
        /// callers summing sizes never see an error.
        /// </summary>
        public long GetFileSizeInBytes(string filePath)
        {
            if (!File.Exists(filePath)) {
                return 0;
            }

            long returnSizeInBytes = 0;
            try
            {
                FileInfo myFileInfo = new FileInfo(filePath);
                returnSizeInBytes = myFileInfo.Length;
            }
            catch (Exception)
            {

            }

            return returnSizeInBytes;
        }

        /// <summary>
        /// Adds each path's size through GetFileSizeInBytes, so missing or unreadable files add 0
        /// instead of failing the total.
        /// </summary>
        public long GetTotalFileSizeInBytes(string[] filePaths)
        {
            long returnSizeInBytes = 0;
            foreach (string s in filePaths) {
                returnSizeInBytes += GetFileSizeInBytes(s);
            }

            return returnSizeInBytes;
        }

        /// <summary>
        /// Creates the directory if it is missing, then reads free space from the drive that holds
        /// it. A drive that is not ready, or any exception, yields 0 rather than an error.
        /// </summary>
        public long GetAvailableSizeInBytes(string destinationDirectoryPath)
        {
            long returnSizeInBytes = 0;
            try
            {
                if (!Directory.Exists(destinationDirectoryPath))
                {
                    Directory.CreateDirectory(destinationDirectoryPath);
                }

                // DriveInfo is built from the root, such as "C:\", because free space is a
                // property of the volume and not of the folder.
                string directoryRootPath = Path.GetPathRoot(destinationDirectoryPath);
                DriveInfo myDriveInfo = new DriveInfo(directoryRootPath);

                // If invalid drive or drive not ready (e.g. unformatted), just return 0 bytes available
                if (!myDriveInfo.IsReady) {
                    return 0;
                }

                returnSizeInBytes = myDriveInfo.AvailableFreeSpace;

                // If the drive is formatted FAT32, the max value it should return is 4GiB minus 1 byte
                //   The hardware does not return that, so we must limit it to this value for the FAT32.
                if (myDriveInfo.DriveFormat.Equals("FAT32",StringComparison.OrdinalIgnoreCase)) {
                    returnSizeInBytes = Math.Min(myDriveInfo.AvailableFreeSpace, 0xFFFFFFFF);
                }
            }
            catch (Exception)
            {
                // nothing wrong with this value, but we need it to be available for SD Cards with no value set.
                return 0;
            }

            return returnSizeInBytes;
        }

        /// <summary>
        /// Prefers the running balance kept by ReserveSpaceInBytes for this path's volume root.
        /// Without one, it falls back to the drive's real free space, and any exception gives 0.
        /// </summary>
        public long GetAvailableSizeInBytesReserved(string destinationDirectoryPath) {
            long returnSizeInBytes = 0;
            try {
                if (!Directory.Exists(destinationDirectoryPath)) {
                    Directory.CreateDirectory(destinationDirectoryPath);
                }

                string directoryRootPath = Path.GetPathRoot(destinationDirectoryPath);

                // Use our bytes available including operation costs if it exists
                if (spaceAvailableConsideringReservedPerVolume.TryGetValue(directoryRootPath, out returnSizeInBytes)) {
                    return returnSizeInBytes;
                }

                // otherwise, just return the free space
                return GetAvailableSizeInBytes(destinationDirectoryPath);
            }
            catch (Exception) {
                return 0;
            }
        }

        /// <summary>
        /// Uses a strict comparison, so a file exactly as large as the free space does not fit.
        /// Because a missing source counts as 0 bytes, it fits whenever any space is free.
        /// </summary>
        public bool WillItFit(string sourceFilePath, string destinationDirectoryPath)
        {
            bool returnResult = false;
            long sourceBytes = 0;
            long destBytes = 0;
            try
            {
                sourceBytes = GetFileSizeInBytes(sourceFilePath);
                destBytes = GetAvailableSizeInBytes(destinationDirectoryPath);
                returnResult = destBytes > sourceBytes;
            }
            catch (Exception)
            {
            }
            return returnResult;
        }

        /// <summary>
        /// Same test as the single-file overload, applied to the summed size of all given files.
        /// </summary>
        public bool WillItFit(string[] sourceFilePaths, string destinationPath)
        {
            bool returnResult = false;
            long sourceBytes = 0;
            long destBytes = 0;
            try
            {
                sourceBytes = GetTotalFileSizeInBytes(sourceFilePaths);
                destBytes = GetAvailableSizeInBytes(destinationPath);
                returnResult = destBytes > sourceBytes;
            }
            catch (Exception)
            {
            }
            return returnResult;
        }

        /// <summary>
        /// Checks against the volume's reserved balance when one exists, so files already planned
        /// for copying count as used.
        /// </summary>
        public bool WillItFitInReservedSpace(string sourceFilePath, string destinationPath)
        {
            bool returnResult = false;
            long sourceBytes = 0;
            long destBytes = 0;
            try
            {
                sourceBytes = GetFileSizeInBytes(sourceFilePath);
                // use reserved space if it exists otherwise, just  GetAvailableSizeInBytes
                if (spaceAvailableConsideringReservedPerVolume.TryGetValue(Path.GetPathRoot(destinationPath), out destBytes)) {
                    returnResult = destBytes > sourceBytes;
                }
                else {
                    returnResult = GetAvailableSizeInBytes(destinationPath) > sourceBytes;
                }
            }
            catch (Exception)
            {
            }
            return returnResult;
        }

        /// <summary>
        /// Array form of the reserved-space test, comparing the total size of all files with the
        /// volume's balance or its free space.
        /// </summary>
        public bool WillItFitInReservedSpace(string[] sourceFilePaths, string destinationPath)
        {
            bool returnResult = false;
            long sourceBytes = 0;
            long destBytes = 0;
            try
            {
                sourceBytes = GetTotalFileSizeInBytes(sourceFilePaths);
                // use reserved space if it exists otherwise, just  GetAvailableSizeInBytes
                if (spaceAvailableConsideringReservedPerVolume.TryGetValue(Path.GetPathRoot(destinationPath), out destBytes)) {
                    returnResult = destBytes > sourceBytes;
                }
                else {
                    returnResult = GetAvailableSizeInBytes(destinationPath) > sourceBytes;
                }
            }
            catch (Exception)
            {
            }
            return returnResult;
        }

        /// <summary>
        /// Lowers the volume's running balance by the given size. The first reservation on a volume
        /// seeds the balance from current free space: with 10 GB free, reserving 3 GB stores 7 GB,
        /// and then reserving 2 GB stores 5 GB. The balance can go below zero, after which every
        /// reserved-space check on that volume returns false.
        /// </summary>
        public void ReserveSpaceInBytes(string destPath, long bytes) {

            string volumeRootPath = Path.GetPathRoot(destPath);
            long destBytes = 0;
            try {
                if (spaceAvailableConsideringReservedPerVolume.TryGetValue(volumeRootPath, out destBytes)) {
                    destBytes -= bytes;
                    spaceAvailableConsideringReservedPerVolume[volumeRootPath] = destBytes;
                }
                else {
                    // GetAvailableSizeInBytes returns 0 on failure, in which case the seeded
                    // balance becomes simply minus the requested bytes.
                    destBytes = GetAvailableSizeInBytes(destPath) - bytes;
                    spaceAvailableConsideringReservedPerVolume.Add(volumeRootPath, destBytes);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reserves the combined size of the files on the volume of destPath.
        /// </summary>
        public void ReserveSpaceForFiles(string destPath, string[] files) {
            long bytes = GetTotalFileSizeInBytes(files);
            ReserveSpaceInBytes(destPath, bytes);
        }

        public void ResetAllReservedSpace() {
            // Drops every volume's balance, so later checks fall back to real free space until
            // something is reserved again.
            spaceAvailableConsideringReservedPerVolume = new Dictionary<string, long>();
        }

        /// <summary>
        /// Re-seeds one volume's balance with its current free space, discarding every reservation
        /// made on it so far.
        /// </summary>
        public void ResetReservedSpaceForVolume(string path) {
            string volumeRootPath = Path.GetPathRoot(path);
            if (spaceAvailableConsideringReservedPerVolume.ContainsKey(volumeRootPath)) {
                spaceAvailableConsideringReservedPerVolume[volumeRootPath] = GetAvailableSizeInBytes(path);
            }
            else {
                spaceAvailableConsideringReservedPerVolume.Add(volumeRootPath, GetAvailableSizeInBytes(path));
            }
        }

        /// <summary>
        /// Builds the date folder from the file's creation time on disk, then appends a media-type
        /// subfolder. If an exception occurs, the destination root or the part already built is
        /// returned.
        /// </summary>
        public string GetDirectoryNameForFile(string filePath)
        {
            //Example DIR_STRUCTURE_TYPE_SHALLOW: C:\Users\user\Pictures\JalteTor\2014-09-14
            //Example DIR_STRUCTURE_TYPE_DEEP   : C:\Users\user\Pictures\JalteTor\2014\09\14

            string returnString = destinationDirectory;
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                DateTime mediaDate = fileInfo.CreationTime;
                String destinationYearDirectory, destinationMonthDirectory, destinationDayDirectory;

                destinationYearDirectory = mediaDate.Year.ToString("0000");
                destinationMonthDirectory = mediaDate.Month.ToString("00");
                destinationDayDirectory = mediaDate.Day.ToString("00");

                switch (dirStructure)
                {
                    case DirectoryStructureType.Shallow:
                        returnString = Path.Combine(returnString, destinationYearDirectory + "-" + destinationMonthDirectory + "-" + destinationDayDirectory);
                        break;
                    case DirectoryStructureType.Deep:
                        returnString = Path.Combine(returnString, destinationYearDirectory, destinationMonthDirectory, destinationDayDirectory);
                        break;
                }

                // Path.Combine with an empty subfolder leaves the path unchanged. In Deep mode a
                // video from that date ends in "...\2014\09\14\Videos", while a time-lapse photo
                // ends in a folder such as "...\2014-09-14\Time Lapse 2".
                returnString = Path.Combine(returnString, GetSubFolderForFile(returnString, filePath));
            }
            catch (Exception)
            {
            }
            return returnString;
        }


        /// <summary>
        /// folderPath is the date folder (or camera folder) that will hold the file. Sequence
        /// numbering scans it for existing numbered folders.
        /// </summary>
        private string GetSubFolderForFile(string folderPath, string filePath)
        {
            string subFolder = "";
            switch (SourceMediaHelper.GetCameraMediaType(filePath))
            {
                case SourceMediaType.Video:         // regular video
                case SourceMediaType.LiveStream:    // dynamic content - live video stream (should not show this up, but just in case
                case SourceMediaType.VideoStType1:   // stereo video
                    // Plain videos and photos only get a media-type folder in Deep mode. In
                    // Shallow mode they sit directly in the date folder.
                    subFolder = (dirStructure == DirectoryStructureType.Deep) ? VIDEO_FOLDER_NAME : "";
                    break;
                case SourceMediaType.Photo:     // regular photo
                case SourceMediaType.CzPhoto:   // composite zoom photo
                case SourceMediaType.GphSt1Left:  // stereo photo (left)
                    subFolder = (dirStructure == DirectoryStructureType.Deep) ? PHOTO_FOLDER_NAME : "";
                    break;
                case SourceMediaType.PhotoSeq: // regular time lapse photo
                case SourceMediaType.CzPhotoSeq:   // composite zoom time lapse photo
                    {
                        // Time-lapse and burst files get a numbered folder in both layouts, so
                        // each sequence stays together.
                        int seqNum = GetSequenceNumber(folderPath, filePath, TIMELAPSE_FOLDER_NAME);
                        subFolder = TIMELAPSE_FOLDER_NAME + " " + seqNum;
                    }
                    break;
                case SourceMediaType.Burst:  // burst mode
                    {
                        int seqNum = GetSequenceNumber(folderPath, filePath, BURST_FOLDER_NAME);
                        subFolder = BURST_FOLDER_NAME + " " + seqNum;
                    }
                    break;
                default:        // not found/other
                    subFolder = "";
                    break;
            }
            return subFolder;
        }

        /// <summary>
        /// Finds the number of the existing sequence folder that the file belongs to, or the next
        /// unused number. With "Time Lapse 1" and "Time Lapse 2" present and no match, the loop
        /// ends at 3. A missing parent folder gives 1.
        /// </summary>
        private int GetSequenceNumber(string folderPath, string filePath, string folderName)
        {
            string FilePathName = Path.GetFileNameWithoutExtension(filePath);
            int seqNum = 1;
            try {
                if (!Directory.Exists(folderPath)) {
                    return 1;
                }

                // Folders are visited in numeric order of their suffix. Index seqNum - 1
                // maps each number back to its folder.
                string[] sequences = Directory.GetDirectories(folderPath, folderName + "*")
                    .OrderBy(d => d.Length).ThenBy(d => d, StringComparer.OrdinalIgnoreCase).ToArray();
                seqNum = 1;
                while (seqNum <= sequences.Count()) {
                    string[] seqFiles = Directory.GetFiles(sequences[seqNum - 1]);
                    // A folder matches when its first file's name starts with the first four
                    // characters of this file's name. If a folder is empty or the name is shorter
                    // than four characters, the exception is caught and the current number is
                    // returned.
                    if (Path.GetFileNameWithoutExtension(seqFiles[0]).StartsWith(FilePathName.Substring(0, 4))) {
                        return seqNum;
                    }
                    seqNum++;
                }
            }
            catch (Exception) {
            }
            return seqNum;
        }

        public string GetDirectoryNameForCurrentDateTime()
        {
            // Uses local time, so imports without a file date land in today's folder.
            return (GetDirectoryNameForGivenDateTime(DateTime.Now));
        }

        /// <summary>
        /// Produces only the date part under the destination folder, with no camera or media-type
        /// subfolder. For example, 5 March 2021 gives "...\2021-03-05" in Shallow mode or
        /// "...\2021\03\05" in Deep mode.
        /// </summary>
        public string GetDirectoryNameForGivenDateTime(DateTime dt)
        {
            string returnString = destinationDirectory;
            try {
                String destinationYearDirectory, destinationMonthDirectory, destinationDayDirectory;

                destinationYearDirectory = dt.Year.ToString("0000");
                destinationMonthDirectory = dt.Month.ToString("00");
                destinationDayDirectory = dt.Day.ToString("00");

                switch (dirStructure) {
                    case DirectoryStructureType.Shallow:
                        returnString = Path.Combine(returnString, destinationYearDirectory + "-" + destinationMonthDirectory + "-" + destinationDayDirectory);
                        break;
                    case DirectoryStructureType.Deep:
                        returnString = Path.Combine(returnString, destinationYearDirectory, destinationMonthDirectory, destinationDayDirectory);
                        break;
                }
            }
            catch (Exception) {
            }
            return returnString;

        }

        /// <summary>
        /// Takes the date from the file's creation time and delegates to the overload that accepts
        /// an explicit time.
        /// </summary>
        public string GetDirectoryNameForFileWithCameraName(string filePath, string cameraName)
        {
            string returnString = destinationDirectory;
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                returnString = GetDirectoryNameForFileWithCameraName(filePath, cameraName, fileInfo.CreationTime);
            }
            catch (Exception)
            {
            }
            return returnString;
        }

        /// <summary>
        /// Path order is destination, then date folder(s), then cameraName, then the media-type
        /// subfolder. Sequence numbering therefore scans inside the camera folder, so different
        /// cameras number their sequences separately.
        /// </summary>
        public string GetDirectoryNameForFileWithCameraName(string filePath, string cameraName, DateTime fileCreationTime)
        {
            string returnString = destinationDirectory;
            try
            {
                String destinationYearDirectory, destinationMonthDirectory, destinationDayDirectory;

                destinationYearDirectory = fileCreationTime.Year.ToString("0000");
                destinationMonthDirectory = fileCreationTime.Month.ToString("00");
                destinationDayDirectory = fileCreationTime.Day.ToString("00");

                switch (dirStructure)
                {
                    case DirectoryStructureType.Shallow:
                        returnString = Path.Combine(returnString, destinationYearDirectory + "-" + destinationMonthDirectory + "-" + destinationDayDirectory);
                        break;
                    case DirectoryStructureType.Deep:
                        returnString = Path.Combine(returnString, destinationYearDirectory, destinationMonthDirectory, destinationDayDirectory);
                        break;
                }

                returnString = Path.Combine(returnString, cameraName);

                returnString = Path.Combine(returnString, GetSubFolderForFile(returnString, filePath));

            }
            catch (Exception)
            {
            }
            return returnString;
        }

        /// <summary>
        /// Uses the given time instead of the file's creation time. If an exception escapes, this
        /// method returns filePath itself, not the destination folder.
        /// </summary>
        public string GetDirectoryNameForFileWithDateTime(string filePath, DateTime datetime)
        {
            string returnString = filePath;
            try {
                FileInfo fileInfo = new FileInfo(filePath);
                returnString = GetDirectoryNameForGivenDateTime(datetime);
                returnString = Path.Combine(returnString, GetSubFolderForFile(returnString, filePath));
            }
            catch (Exception) {
            }
            return returnString;
        }

        /// <summary>
        /// Like GetDirectoryNameForFileWithCameraName, but the date comes from the given time. On
        /// an exception it also returns filePath.
        /// </summary>
        public string GetDirectoryNameForFileWithCameraNameAndDateTime(string filePath, string cameraName, DateTime datetime)
        {
            string returnString = filePath;
            try {
                FileInfo fileInfo = new FileInfo(filePath);
                returnString = GetDirectoryNameForGivenDateTime(datetime);
                returnString = Path.Combine(returnString, cameraName);
                returnString = Path.Combine(returnString, GetSubFolderForFile(returnString, filePath));
            }
            catch (Exception) {
            }
            return returnString;
        }

        /// <summary>
        /// Per-volume free space minus reserved bytes, keyed by Path.GetPathRoot. It is written by
        /// the reserve and reset methods and read by the reserved-space checks.
        /// </summary>
        private Dictionary<string, long> spaceAvailableConsideringReservedPerVolume = new Dictionary<string, long>();

        #region <PROPERTY_CHANGED_NOTIFIER>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion </PROPERTY_CHANGED_NOTIFIER>
    }
}
