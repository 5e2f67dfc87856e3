/*
 * Keeps a per-model firmware cache current and walks a connected camera through an update. A
 * static background download reads the firmware catalog and, for each model, writes the unpacked
 * package, the license and release-note HTML and a Version.txt under the local application data
 * folder. For a camera, HandleUpdate sets Camera, NeedFirmwareUpdate compares the camera's version
 * with the cached Version.txt and records AvailableFirmwareVersion, and UpdateFirmware picks a
 * prompt path by device type and version before opening the release-notes window. Methods named
 * after each event then swap user controls inside that window, start the device update and show
 * the result. UpdateSkipped, MscCardUpdate and the in-progress status carry state between these
 * calls.
 */
using WellaRen;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace WellaRen
{
    /// <summary>
    /// Handles one camera at a time: HandleUpdate overwrites Camera, and the flags and status below
    /// belong to the controller, not to a camera, so the next camera replaces them.
    /// </summary>
    public class FirmwareUpdateController
    {
        /// <summary>
        /// Held as a struct field so the two wrapper properties below can assign its members in
        /// place; if this became a property, assigning a member through its getter would not
        /// compile.
        /// </summary>
        private FirmwareUpdateStatus _firmwareUpdateStatus = new FirmwareUpdateStatus();

        /// <summary>
        /// Set by HandleUpdate and read by NeedFirmwareUpdate, UpdateFirmware, the event methods
        /// and the progress callback.
        /// </summary>
        public Device Camera { get; set; }
        /// <summary>
        /// Set by UpdateFirmware to the model's UPDATE cache folder and passed to the device by the
        /// Go method, so Go only has a path once UpdateFirmware has reached that step.
        /// </summary>
        public string PathToFirmwarePackage { get; set; }
        public string CurrentFirmwareVersion { get; set; }
        /// <summary>
        /// Rebuilt by NeedFirmwareUpdate from the cached Version.txt and put into the release-notes
        /// title by UpdateFirmware.
        /// </summary>
        public string AvailableFirmwareVersion { get; set; }
        /// <summary>
        /// Cleared at the start of UpdateFirmware and set when a dialog is cancelled or the Skip
        /// method runs; UpdateFirmware returns its negation.
        /// </summary>
        public bool UpdateSkipped { get; set; }
        /// <summary>
        /// Together with SerialNumberInProgress, set by the Go method and cleared by the Success
        /// and Failure methods, so other code can tell which camera is being flashed.
        /// </summary>
        public bool UpdateInProgress
        {
            get { return _firmwareUpdateStatus.InProgress; }
            set { _firmwareUpdateStatus.InProgress = value; }
        }
        public string SerialNumberInProgress
        {
            get { return _firmwareUpdateStatus.SerialNumber; }
            set { _firmwareUpdateStatus.SerialNumber = value; }
        }

        public struct FirmwareUpdateStatus
        {
            public bool InProgress { get; set; }
            public string SerialNumber { get; set; }
        }

        #region -- Events --

        public delegate void FirmwareUpdateEulaHandler();
        public event FirmwareUpdateGoHandler FirmwareUpdateEula;
        /// <summary>
        /// Each Fire method calls its event only when a handler is attached; with none it does
        /// nothing.
        /// </summary>
        public void FireFirmwareUpdateEula() { if (FirmwareUpdateEula != null) FirmwareUpdateEula(); }

        public delegate void FirmwareUpdateGoHandler();
        public event FirmwareUpdateGoHandler FirmwareUpdateGo;
        public void FireFirmwareUpdateGo() { if (FirmwareUpdateGo != null) FirmwareUpdateGo(); }

        public delegate void FirmwareUpdateSkipHandler();
        public event FirmwareUpdateSkipHandler FirmwareUpdateSkip;
        public void FireFirmwareUpdateSkip() { if (FirmwareUpdateSkip != null) FirmwareUpdateSkip(); }

        public delegate void FirmwareUpdateSuccessHandler();
        public event FirmwareUpdateSuccessHandler FirmwareUpdateSuccess;
        public void FireFirmwareUpdateSuccess() { if (FirmwareUpdateSuccess != null) FirmwareUpdateSuccess(); }

        public delegate void FirmwareUpdateFailedHandler();
        public event FirmwareUpdateFailedHandler FirmwareUpdateFailure;
        public void FireFirmwareUpdateFailed() { if (FirmwareUpdateFailure != null) FirmwareUpdateFailure(); }

        public delegate void FirmwareUpdateCloseHandler();
        public event FirmwareUpdateCloseHandler FirmwareUpdateClose;
        public void FireFirmwareUpdateClose() { if (FirmwareUpdateClose != null) FirmwareUpdateClose(); }
        #endregion

        #region -- Firmware catalog --

        [DataContract]
        public class RedirectLocationsSerialized      // data from com.jaltetor.testlocations.json file
        {
            /// <summary>
            /// Only this URL is read; any user info in it is moved into a Basic authorization
            /// header by CatalogThread_DoWork.
            /// </summary>
            [DataMember(Name = "GPFWCatalogURL")]
            public string catalogUrl;
            [DataMember(Name = "GPCameraAnalyticsURL")]
            public string analyticsUrl;                 // unused in Importer
            [DataMember(Name = "Weblogin")]
            public string webLogin;                     // unused in Importer
            [DataMember(Name = "Webclientid")]
            public string webClientId;                  // unused in Importer
            [DataMember(Name = "Webclientsecret")]
            public string webClientSecret;              // unused in Importer
        };

        /// <summary>
        /// One catalog entry per model: model names the cache subfolder and must equal the
        /// CameraCode a camera reports, url points to a zip package, and the HTML and version
        /// fields are written to files next to it.
        /// </summary>
        [DataContract]
        public class CameraSerialized           // "cameras" array contained in "catalog" file
        {
            [DataMember(Name = "model")]
            public string model;
            [DataMember(Name = "name")]
            public string name;
            [DataMember(Name = "version")]          //1.0.0
            public string version;
            [DataMember(Name = "model_string")]     //hero3-black, hero4-session, hero5-black, hero5-session
            public string model_string;
            [DataMember(Name = "release_date")]
            public string release_date;
            [DataMember(Name = "url")]
            public string url;
            [DataMember(Name = "release_html")]
            public string release_html;
            [DataMember(Name = "license_html")]
            public string license_html;
        };

        /// <summary>
        /// Top-level catalog object; only the cameras list drives the download loop.
        /// </summary>
        [DataContract]
        public class CatalogSerialized          // "catalog" file format
        {
            [DataMember(Name = "version")]
            public string version;
            [DataMember(Name = "magic")]
            public string magic;
            [DataMember(Name = "cameras")]
            public System.Collections.Generic.List<CameraSerialized> cameras;
        };
        #endregion


        #region -- Firmware update controls --

        /// <summary>
        /// The four controls are created once and reused for every update, and the event methods
        /// move them in and out of the update window's stack panel.
        /// </summary>
        private UserControlFirmwareUpdateReleaseNotes _userControlFirmwareUpdateReleaseNotes = new UserControlFirmwareUpdateReleaseNotes();
        public UserControlFirmwareUpdateReleaseNotes UserControlFirmwareUpdateReleaseNotes 
        { 
            get { return _userControlFirmwareUpdateReleaseNotes; } 
            set { _userControlFirmwareUpdateReleaseNotes = value; }
        }

        private UserControlFirmwareUpdateEula _userControlFirmwareUpdateEula = new UserControlFirmwareUpdateEula();
        public UserControlFirmwareUpdateEula UserControlFirmwareUpdateEula
        {
            get { return _userControlFirmwareUpdateEula; }
            set { _userControlFirmwareUpdateEula = value; }
        }

        private UserControlFirmwareUpdateProgress _userControlFirmwareUpdateProgress = new UserControlFirmwareUpdateProgress();
        public UserControlFirmwareUpdateProgress UserControlFirmwareUpdateProgress
        {
            get { return _userControlFirmwareUpdateProgress; }
            set { _userControlFirmwareUpdateProgress = value; }
        }

        private UserControlFirmwareUpdateSuccess _userControlFirmwareUpdateSuccess = new UserControlFirmwareUpdateSuccess();
        public UserControlFirmwareUpdateSuccess UserControlFirmwareUpdateSuccess
        {
            get { return _userControlFirmwareUpdateSuccess; }
            set { _userControlFirmwareUpdateSuccess = value; }
        }
        #endregion

        #region -- Constructors --
        /// <summary>
        /// Starts with no camera, nothing skipped and no update in progress.
        /// </summary>
        public FirmwareUpdateController()
        {
            Camera = null;
            UpdateSkipped = false;
            _firmwareUpdateStatus = new FirmwareUpdateStatus();
            _firmwareUpdateStatus.InProgress = false;
        }

        #endregion

        #region -- Firmware update methods --

        /*
         * Firmware update
         */

        public bool HandleUpdate(Device device)
        {
            // Returns false with no prompt when the cache holds no newer version; otherwise the
            // result of UpdateFirmware, which is false when the user cancels or skips or a check
            // fails.
            Camera = device;
            if (!NeedFirmwareUpdate()) return false;
            return UpdateFirmware();
        }

        /// <summary>
        /// Reports whether the last completed catalog download is less than a day old; e.g. a check
        /// 30 hours ago gives TotalDays 1.25, which is over 1.0, so false and the catalog should be
        /// downloaded again. LastFirmwareCheck is written only at the end of a completed
        /// CatalogThread_DoWork.
        /// </summary>
        public static bool CurrentCatalogDownloaded()       // check if we need to download catalog again
        {
            if ((DateTime.Now - WellaRen.Properties.Settings.Default.LastFirmwareCheck).TotalDays > 1.0)
                return false;          
            return true;
        }

        /// <summary>
        /// Returns right after queuing the work, so true only means the worker started; no
        /// completion handler is attached, and failures are only logged inside the worker.
        /// </summary>
        public static bool DownloadCatalog()
        {
            var _threadCatalog = new BackgroundWorker();
            _threadCatalog.DoWork += new DoWorkEventHandler(FirmwareUpdateController.CatalogThread_DoWork);
            _threadCatalog.RunWorkerAsync();
            return true;
        }

        public static void CatalogThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // A thread's name can be set only once, so a thread that already has one keeps it.
            if (System.Threading.Thread.CurrentThread.Name == null)
                System.Threading.Thread.CurrentThread.Name = "CatalogDownloadThread";

            string catalogURL = null;
            WebClient catalogWebClient = new WebClient();

            // Check for a local file that redirects the catalog location
            string testPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalteTor\\com.jaltetor.testlocations.json";

            // A local redirect file, when present, supplies the catalog URL; if it cannot be read,
            // catalogURL stays null and the check below stops the download.
            if (System.IO.File.Exists(testPath))
            {
                try
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(testPath, System.IO.FileMode.Open))
                    {
                        DataContractJsonSerializer catalogJsonSerializer = new DataContractJsonSerializer(typeof(RedirectLocationsSerialized));
                        RedirectLocationsSerialized catalog = (RedirectLocationsSerialized)catalogJsonSerializer.ReadObject(fs);
                        Uri uri = new Uri(catalog.catalogUrl);
                        // Puts the user-info part of the redirect URL, the text before the at
                        // sign, into a Basic authorization header as Base64 of its ASCII bytes.
                        catalogWebClient.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(uri.UserInfo));
                        // Rebuilds the URL from scheme, authority (host plus any non-default
                        // port), path and query, so the user info travels only in the header.
                        catalogURL = uri.Scheme + "://" + uri.Authority + uri.PathAndQuery;     // without the user info, sent above
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogError(String.Format("Unable to acquire firmware catalog URL: {0}", exception.Message));
                }
            }
            else
            {
                catalogURL = "https://firmware-catalog.example/v2/firmware/catalog";
            }

            // Fetch the catalog
            if (!Uri.IsWellFormedUriString(catalogURL, UriKind.Absolute))
            {
                Logger.LogError(String.Format("Unable to parse firmware catalog URL: {0}", catalogURL));
                return;
            }

            byte[] catalogData;
            try
            {
                // Loads the whole catalog into memory; the same WebClient is reused below for
                // every package download.
                catalogData = catalogWebClient.DownloadData(catalogURL);
            }
            catch (Exception exception)
            {
                Logger.LogError(String.Format("Unable to download firmware catalog: {0}", exception.Message));
                return;
            }

            // download each update package and extract
            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream(catalogData);
                DataContractJsonSerializer catalogJsonSerializer = new DataContractJsonSerializer(typeof(CatalogSerialized));
                CatalogSerialized catalog = (CatalogSerialized)catalogJsonSerializer.ReadObject(ms);
                // An exception anywhere in this loop, including a catalog with no cameras array,
                // jumps to the outer catch, stops the remaining models and leaves
                // LastFirmwareCheck unchanged.
                foreach (CameraSerialized camera in catalog.cameras)
                {
                    // Create the camera specific path in the LocalApplicationData area
                    Uri fileUrl = new Uri(camera.url);
                    string[] s = fileUrl.Segments;
                    // The package file name is the last URL segment, e.g. a URL ending in
                    // /fw/update.zip gives "update.zip".
                    string filename = s[s.Length - 1];
                    // GetFullPath keeps the trailing separator, so the prefix test below compares
                    // against the folder boundary.
                    string cacheRoot = System.IO.Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalteTor\\FirmwareCache\\");
                    // Cached under the model, which is the CameraCode a camera reports (e.g. HD4.01 of HD4.01.02.00.00)
                    string cameraSpecificPath = System.IO.Path.GetFullPath(cacheRoot + camera.model);
                    // Rejects a model that is empty, resolves outside the cache root or resolves
                    // to the root itself; e.g. a model of "..\Other" normalizes to a sibling
                    // folder and fails StartsWith. This keeps the deletes and writes that follow
                    // inside the cache.
                    if (String.IsNullOrEmpty(camera.model)
                        || !cameraSpecificPath.StartsWith(cacheRoot, StringComparison.OrdinalIgnoreCase)
                        || cameraSpecificPath.Length <= cacheRoot.Length)
                    {
                        Logger.LogError(String.Format("Invalid camera model in firmware catalog: {0}", camera.model));
                        continue;
                    }
                    // Does nothing when the folder already exists.
                    System.IO.Directory.CreateDirectory(cameraSpecificPath);

                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(cameraSpecificPath);
                    // Wipes the model folder before downloading so files from an older package do
                    // not remain; if the download then fails, the folder stays empty and
                    // NeedFirmwareUpdate finds no Version.txt and returns false.
                    foreach (System.IO.FileInfo file in di.GetFiles())  // delete existing files
                    {
                        file.Delete();
                    }
                    foreach (System.IO.DirectoryInfo subDir in di.GetDirectories())  // delete existing folders
                    {
                        subDir.Delete(true);
                    }

                    // Download the firmware from the server to local camera-specific path & extract all files
                    string localFilename = System.IO.Path.Combine(cameraSpecificPath, filename);
                    try
                    {
                        // A failed package download skips only this model and is not logged.
                        catalogWebClient.DownloadFile(camera.url, localFilename);
                    }
                    catch (Exception) // skip to next one
                    {
                        continue;
                    }
                    // Unpacks into UPDATE, the folder UpdateFirmware later hands to the device; it
                    // was just emptied, so extraction does not meet existing files.
                    System.IO.Compression.ZipFile.ExtractToDirectory(localFilename, cameraSpecificPath + "\\UPDATE");
                    System.IO.File.Delete(localFilename); // remove unextracted file

                    // Create the license & release notes files
                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(cameraSpecificPath + "\\License.html"))
                    {
                        outputFile.Write(camera.license_html);
                    }
                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(cameraSpecificPath + "\\ReleaseNotes.html"))
                    {
                        outputFile.Write(camera.release_html);
                    }

                    // Generate a (current) version file
                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(cameraSpecificPath + "\\Version.txt"))
                    {
                        // Written as "Key = value" lines, which NeedFirmwareUpdate splits on '='
                        // and trims.
                        outputFile.WriteLine("Model String = " + camera.model_string);
                        outputFile.WriteLine("Version = " + camera.version);
                        outputFile.WriteLine("Date = " + camera.release_date);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(String.Format("Catalog error: {0}", exception.Message));
                return;
            }
            // Saved only after the full loop completes, so any early return keeps
            // CurrentCatalogDownloaded reporting false.
            WellaRen.Properties.Settings.Default.LastFirmwareCheck = DateTime.Now;
            WellaRen.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Returns true only when the cached version is numerically higher than the camera's in the
        /// first part that differs; a missing cache, missing version, part-count mismatch, parse
        /// error or equal versions all give false.
        /// </summary>
        private bool NeedFirmwareUpdate()       // device has already been checked for support
        {
            if (Camera == null)
            {
                Logger.LogError(String.Format("Camera reference not set (1)."));
                return false;
            }

            try
            {
                /*
                 * At this point we have maintained the catalog. The most recent version of the camera in question is supplied in the folder in:
                 * Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalteTor\\FirmwareCache\\[model]\\Version.txt"
                 * where the catalog's model is the camera's CameraCode
                
                    Here's an example Version.txt file:
                
                    Model String = hero3-silver
                    Version = 3.1.2
                    Date=2016-09-01
                */

                string fwLocation = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalteTor\\FirmwareCache";
                string cameraPath = null;
                // Finds the cache subfolder whose last path segment equals CameraCode exactly
                // (case-sensitive); if the cache folder does not exist, EnumerateDirectories
                // throws and the catch returns false.
                foreach (string dir in System.IO.Directory.EnumerateDirectories(fwLocation))
                {
                    string[] subSplit = dir.Split(System.IO.Path.DirectorySeparatorChar);
                    if (subSplit.Length > 0)
                    {
                        if (subSplit[subSplit.Length - 1] == Camera.CameraCode)
                        {
                            cameraPath = dir;
                            break;
                        }
                    }
                }
                if (cameraPath == null)
                {
                    Logger.LogError(String.Format("No firmware update path."));
                    return false;
                }
                System.IO.StreamReader file = new System.IO.StreamReader(cameraPath + "\\Version.txt");
                string line = null;
                string version = null;
                // Reads every line; when Version appears more than once, the last one wins, and
                // lines without '=' are ignored.
                while ((line = file.ReadLine()) != null)
                {
                    // trim whitespace to split, look at model string & version
                    string[] output = line.Split('=');
                    if (output.Length >= 2)
                    {
                        string keyword = output[0].Trim();
                        if (keyword == "Version")
                        {
                            version = output[1].Trim();
                            continue;
                        }
                        if (keyword == "Model String")
                        {
                            string modelString = output[1].Trim();
                            continue;
                        }
                    }
                }
                file.Close();

                if (version == null)
                {
                    Logger.LogError(String.Format("No available fw version."));
                    return false;
                }

                // Both versions need at least two dot-separated parts before any comparison.
                string[] availableVersion = version.Split('.');
                if (availableVersion.Length < 2)
                {
                    Logger.LogError(String.Format("Available firmware version string has less than 4 parts."));
                    return false;
                }

                string[] currentVersion = Camera.FirmwareVersion.Split('.');
                if (currentVersion.Length < 2)
                {
                    Logger.LogError(String.Format("Current firmware version has less than 2 parts."));
                    return false;
                }

                // Rejoins the parts with dots, giving the trimmed version again, e.g. "3.1.2";
                // this runs before the mismatch check, so the value is recorded even when that
                // check returns false.
                this.AvailableFirmwareVersion = string.Empty;
                for (int i = 0; i < availableVersion.Length; i++)
                {
                    if (this.AvailableFirmwareVersion != string.Empty)
                        this.AvailableFirmwareVersion += ".";
                    this.AvailableFirmwareVersion += availableVersion[i];
                }

                // Part counts must match, e.g. current "3.1" against available "3.1.2" returns
                // false.
                if (currentVersion.Length != availableVersion.Length)
                {
                    Logger.LogError(String.Format("Firmware version type mismatch."));
                    return false;
                }

                // the first differing part decides whether an upgrade is needed
                for (int i = 0; i < currentVersion.Length; i++)
                {
                    // Parts compare as 16-bit integers: current 3.1.2 against available 3.2.0 ties
                    // on 3, then 2 > 1 returns true. A non-numeric part throws FormatException, a
                    // part above 32767 throws OverflowException, and both end in the catch
                    // returning false.
                    if (Convert.ToInt16(availableVersion[i]) > Convert.ToInt16(currentVersion[i]))
                        return true;
                    if (Convert.ToInt16(availableVersion[i]) < Convert.ToInt16(currentVersion[i]))
                        return false;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(String.Format("Exception: {0}.", e.Message));
                return false;
            }
            return false;
        }

        /// <summary>
        /// Carries state between calls of UpdateFirmware: set by the MscCard branch and cleared by
        /// the later branches.
        /// </summary>
        public bool MscCardUpdate { get; set; }

        public bool UpdateFirmware()
        {
            // Reset on every attempt so a cancel from an earlier camera does not carry over.
            this.UpdateSkipped = false; // maintains existing Hero3 processing, done new on each update attempt (first change to false only)

            if (Camera == null)
            {
                Logger.LogError(String.Format("Camera reference not set (2)."));
                return false;
            }

            // is it an mtp camera (MscCard=true) like a Hero4?
            if (Camera.DeviceType == DeviceType.MscCard)  
            {
                // Card-type devices get two dialogs in turn; cancelling either marks the update
                // skipped and returns false, and accepting both sets MscCardUpdate and returns
                // true without opening the release-notes window.
                Builder.CameraSoftwareUpdateWindow.UpdateControls(Camera);
                Builder.CameraSoftwareUpdateWindow.ShowDialog();
                if (Builder.CameraSoftwareUpdateWindow.Cancelled)
                {
                    this.UpdateSkipped = true;
                    return !UpdateSkipped;    // cancelled set false so to not to import
                }

                Builder.MscCardUpdateWindow.UpdateControls(Camera);
                Builder.MscCardUpdateWindow.ShowDialog();
                if (Builder.MscCardUpdateWindow.Cancelled)
                {
                    this.UpdateSkipped = true;
                    return !UpdateSkipped;    // cancelled set false so to not to import
                }

                MscCardUpdate = true;
                return true;
            }

            // Hero3+ before version 3.00 check
            if (IsHero3PlusMscCamera()) // Hero3+, update via MSC
            {
                // When MscCardUpdate is already set, this call clears it and returns true without
                // prompting; otherwise one dialog is shown and the result is false only if it was
                // cancelled.
                if (MscCardUpdate) // second user prompt after user opts for update; this method gets called more than once for these cameras......
                {
                    UpdateSkipped = false;  // process update in import controller handling
                    MscCardUpdate = false;
                    return !UpdateSkipped;    // going to SRW import if false
                }

                Builder.CameraSoftwareUpdateWindow.UpdateControls(Camera);
                Builder.CameraSoftwareUpdateWindow.ShowDialog();
                if (Builder.CameraSoftwareUpdateWindow.Cancelled)
                    this.UpdateSkipped = true;
                return !UpdateSkipped;
            }

            // Hero 3 & 3+ update via iOS (non-MSC)
            if (!MscCardUpdate) // second user prompt after user opts for update; this method gets called more than once for these cameras......
            {
                // Shows the software-update dialog only when MscCardUpdate is clear; when set, the
                // prompt is skipped and the flag is cleared just below.
                MscCardUpdate = false;
                Builder.CameraSoftwareUpdateWindow.UpdateControls(Camera);
                Builder.CameraSoftwareUpdateWindow.ShowDialog();
                if (Builder.CameraSoftwareUpdateWindow.Cancelled)
                {
                    this.UpdateSkipped = true;
                    return !UpdateSkipped;    // going to regular (non-SRW) import if false
                }
            }

            MscCardUpdate = false;
            // Built from CameraCode, so it must match the model folder CatalogThread_DoWork wrote.
            PathToFirmwarePackage = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\JalteTor\\FirmwareCache\\" + Camera.CameraCode + "\\UPDATE";
            if (!System.IO.Directory.Exists(PathToFirmwarePackage))
            {
                Logger.LogError(String.Format("No firmware update directory."));
                return false;
            }

            // Calculate size of update package
            Int64 totalSize = 0;
            // EnumerateFiles without a search option covers only the top level of UPDATE, so files
            // in its subfolders are not counted.
            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(this.PathToFirmwarePackage);
            var fileEnumerator = dirInfo.EnumerateFiles();
            foreach (var fileInfo in fileEnumerator)
            {
                totalSize += fileInfo.Length;
            }

            Int64 freeSpace = 0;
            // The space check runs only when the camera reports free space; if GetFreeSpaceInBytes
            // returns false, the update goes ahead unchecked.
            if (Camera.GetFreeSpaceInBytes(ref freeSpace) == true)
            {
                if (freeSpace < totalSize)
                {
                    Builder.InsufficientSpaceOnCardWindow.ShowDialog();
                    return false;
                }
            }

            // Update the user interface to show the release notes for this update
            String title = UserControlFirmwareUpdateReleaseNotes.LabelTitle.Content as String;
            // Puts the version recorded by NeedFirmwareUpdate in place of the "(Version)"
            // placeholder in the title label's text.
            UserControlFirmwareUpdateReleaseNotes.LabelTitle.Content = title.Replace("(Version)", this.AvailableFirmwareVersion);

            // Release notes need to be added to the local application data
            String releaseNotesPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalteTor\\FirmwareCache\\" + Camera.CameraCode + "\\ReleaseNotes.html";
            try
            {
                // A local path becomes a file URI for the notes view; a failure is only logged and
                // the window still opens.
                UserControlFirmwareUpdateReleaseNotes.ReleaseNotes.Source = new Uri(releaseNotesPath);
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message);
            }

            System.Windows.Threading.Dispatcher dispatcher = Builder.FirmwareUpdateWindow.Dispatcher;
            // Invoke runs on the window's thread and waits, and ShowDialog blocks until the window
            // closes, so the return below reflects UpdateSkipped as the event methods left it,
            // e.g. true after Skip.
            dispatcher.Invoke(() =>
                {
                    Builder.FirmwareUpdateWindow.Reset();
                    Builder.FirmwareUpdateWindow.StackPanelFirmwareUpdate.Children.Clear();
                    Builder.FirmwareUpdateWindow.StackPanelFirmwareUpdate.Children.Add(UserControlFirmwareUpdateReleaseNotes);
                    Builder.FirmwareUpdateWindow.ShowDialog();
                }

             );


            return !UpdateSkipped;
        }

        #endregion


        #region -- FirmwareUpdateController events --

        /// <summary>
        /// Loads License.html into the EULA view, then replaces the release-notes control with the
        /// EULA control; a load failure is ignored and the control is shown anyway.
        /// </summary>
        public void FirmwareUpdateController_FirmwareUpdateEula()
        {
            // License needs to be added to the local application data
            String eulaPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalteTor\\FirmwareCache\\" + Camera.CameraCode + "\\License.html";
            try
            {
                UserControlFirmwareUpdateEula.Eula.Source = new Uri(eulaPath);
            }
            catch (Exception)
            {
            }

            Builder.FirmwareUpdateWindow.Dispatcher.Invoke(new System.Action(() =>
            {
                Builder.FirmwareUpdateWindow.StackPanelFirmwareUpdate.Children.Remove(this.UserControlFirmwareUpdateReleaseNotes);
                this.UserControlFirmwareUpdateEula.Reset();
                Builder.FirmwareUpdateWindow.StackPanelFirmwareUpdate.Children.Add(this.UserControlFirmwareUpdateEula);
            })
            );
        }

        public void FirmwareUpdateController_FirmwareUpdateGo()  // firmware update Go button
        {
            // Replaces the EULA control with a reset progress control, shrinks the window and
            // reopens it with Show, which does not block.
            Builder.FirmwareUpdateWindow.Dispatcher.Invoke(new System.Action(() =>
                {
                    Builder.FirmwareUpdateWindow.StackPanelFirmwareUpdate.Children.Remove(this.UserControlFirmwareUpdateEula);
                    Builder.FirmwareUpdateWindow.StackPanelFirmwareUpdate.Children.Add(this.UserControlFirmwareUpdateProgress);
                    this.UserControlFirmwareUpdateProgress.Reset();
                    Builder.FirmwareUpdateWindow.Shrink();
                    Builder.FirmwareUpdateWindow.Hide();
                    Builder.FirmwareUpdateWindow.Show();
                }
            ));

            // Records the in-progress status and attaches the progress callback before calling the
            // device, so progress reports arriving during the update are handled; the device call
            // runs on the calling thread, outside the dispatcher.
            this.UpdateInProgress = true;
            this.SerialNumberInProgress = this.Camera.SerialNumber;
            this.Camera.FirmwareUpdateProgressCallback = new LorveVio.ProgressCallback(FirmwareUpdateProgressImpl); // set up the progress callback
            this.Camera.UpdateFirmware(PathToFirmwarePackage);
        }

        public void FirmwareUpdateController_FirmwareUpdateSkip()
        {
            // Sets UpdateSkipped before hiding the window, because UpdateFirmware reads it once
            // its ShowDialog returns.
            this.UpdateSkipped = true;
            Builder.FirmwareUpdateWindow.Dispatcher.Invoke(new System.Action(() =>
            {
                Builder.FirmwareUpdateWindow.StackPanelFirmwareUpdate.Children.Clear();
                Builder.FirmwareUpdateWindow.Hide();
            })
            );
        }

        public void FirmwareUpdateController_FirmwareUpdateSuccess()
        {
            // Clears the in-progress status, then shows the shared result control with a success
            // message in a modal window.
            this.UpdateInProgress = false;
            this.SerialNumberInProgress = null;
            Builder.FirmwareUpdateWindow.Dispatcher.Invoke(new System.Action(() =>
            {
                this.UserControlFirmwareUpdateSuccess.Message = "Success! Your camera software is updated";
                Builder.FirmwareUpdateWindow.StackPanelFirmwareUpdate.Children.Clear();
                Builder.FirmwareUpdateWindow.StackPanelFirmwareUpdate.Children.Add(this.UserControlFirmwareUpdateSuccess);
                Builder.FirmwareUpdateWindow.Hide();
                Builder.FirmwareUpdateWindow.ShowDialog();
            })
            );
        }

        public void FirmwareUpdateController_FirmwareUpdateFailure()  // FirmwareUpdateFailure event handler
        {
            // Clears the in-progress status, reports the failure to analytics and shows the same
            // result control with a failure message; ImportStart runs only after the user closes
            // that modal window, inside the same dispatcher call.
            this.UpdateInProgress = false;
            this.SerialNumberInProgress = null;
            Builder.FirmwareUpdateWindow.Dispatcher.Invoke(new System.Action(() =>
            {
                Builder.GoogleAnalyticsManager.SendImporterFirmwareUpdateFailed();

                this.UserControlFirmwareUpdateSuccess.Message = "Failed! Unable to update camera software.";
                Builder.FirmwareUpdateWindow.StackPanelFirmwareUpdate.Children.Clear();
                Builder.FirmwareUpdateWindow.StackPanelFirmwareUpdate.Children.Add(this.UserControlFirmwareUpdateSuccess);
                Builder.FirmwareUpdateWindow.Hide();
                Builder.FirmwareUpdateWindow.ShowDialog();

                // Continue With Import Process
                Builder.ImportController.ImportStart(Camera);
            })
            );
        }

        public void FirmwareUpdateController_FirmwareUpdateClose()
        {
            // Empties and hides the window without changing UpdateSkipped.
            Builder.FirmwareUpdateWindow.Dispatcher.Invoke(new System.Action(() =>
            {
                Builder.FirmwareUpdateWindow.StackPanelFirmwareUpdate.Children.Clear();
                Builder.FirmwareUpdateWindow.Hide();
            })
            );
        }
        #endregion


        /// <summary>
        /// True when the camera name contains the marker tested below and its version parses as a
        /// number no greater than 2.00; e.g. "1.50" gives 1.5, true, and "2.10" gives false. A
        /// version with two dots such as "2.00.01" throws, is logged and returns false.
        /// </summary>
        private bool IsHero3PlusMscCamera()
        {
            try
            {
                if (Camera == null)
                {
                    Logger.LogError(String.Format("Camera reference not set (1)."));
                    return false;
                }
                //Hero3+ FW ver should be compared by float value <= 2.00
                if (Camera.CameraName.Contains("HERO3+") && !String.IsNullOrEmpty(Camera.FirmwareVersion))
                {
                    // Invariant culture makes '.' the decimal separator whatever the user's
                    // locale.
                    double firmwareVer = Convert.ToDouble(Camera.FirmwareVersion, System.Globalization.CultureInfo.InvariantCulture);
                    if (firmwareVer <= 2.00)
                        return true;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(String.Format("Unable to parse Hero 3+ version string: {0}", e.Message));
                return false;
            }
            return false;
        }

        // update firmware progress callback (0% to 100%)
        public void FirmwareUpdateProgressImpl(int percentDone)
        {
            // Invoke waits for each block, so CameraCode is filled in on the window's thread
            // before the second block reads it; the code is taken from the controller Builder
            // holds, not from this instance.
            string CameraCode = string.Empty;

            // Pre result to get cameracode
            Builder.FirmwareUpdateWindow.Dispatcher.Invoke(new System.Action(() =>
            {
                CameraCode = Builder.FirmwareUpdateController.Camera.CameraCode.ToUpper();
            })
            );

            // Final result of importer firmware update progress
            this.UserControlFirmwareUpdateProgress.Dispatcher.Invoke(new System.Action(() =>
            {
                // For camera codes containing this marker the bar value is never set and the
                // control switches to installing mode on the first report; for others the bar
                // follows percentDone, e.g. 40 shows 40, and only exactly 100 switches mode.
                if (CameraCode.Contains("HD3"))
                {
                    this.UserControlFirmwareUpdateProgress.SwitchToInstallingMode();
                }
                else
                {
                    this.UserControlFirmwareUpdateProgress.ProgressCopy.Value = (double)percentDone;
                    if (percentDone == 100)
                    {
                        this.UserControlFirmwareUpdateProgress.SwitchToInstallingMode();
                    }
                }
            })
            );

        }


    }
}
