/*
 * Runs the importer as a single-instance WPF application that is also a COM AutoPlay handler and
 * drop target; the only action of those COM methods is to start another copy of the program.
 * Startup starts the logger thread, builds the shared objects in Builder, wires events through
 * Binder, shows the tray icon and starts a background USB listener whose arrival and removal
 * events are marshaled onto the UI thread. Each arriving device goes through ImportStart, which
 * settles firmware updates, syncs the camera clock, posts analytics and hands the device to the
 * import controller. A command-line argument can start an import directly, and a timer checks for
 * software updates every six hours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Management;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using H.NotifyIcon;
using System.Timers;
using Microsoft.Shell;
using System.Runtime.ExceptionServices;

namespace WellaRen
{
    [ComVisible(true), Guid("89E92879-6C0B-4E78-B559-63A5AE777656")]
    [ProgId("WellaRen.AutoPlayHandler")]

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IHWEventHandler, IDropTarget, ISingleInstanceApp
    {
        /// <summary>
        /// Key for the single-instance check in Main.
        /// </summary>
        private const string Unique = "WellaRen";
        /// <summary>
        /// The COM HRESULT E_NOTIMPL; 0x80004001 is above int.MaxValue, so the cast needs unchecked
        /// and gives a negative int, which HandleEventWithContent turns back into the same bits as
        /// a uint.
        /// </summary>
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        public static string AutoPlayHandlerCOMGuid = "E53E60AA-A9E9-48D3-969F-851A8B045BCC";
        public static string AutoPlayHandlerCOMProgId = "WellaRen.AutoPlayHandler";
        /// <summary>
        /// Empty means the analytics endpoint has not been resolved yet; SendAnalyticsData fills it
        /// on first use and reuses it afterwards, so once it is set, later edits to the settings
        /// file are not read again in this process.
        /// </summary>
        private string _analyticsUrl = string.Empty;

        /// <summary>
        /// Written only through CmdLineArg by Main before Run, and parsed at the end of
        /// Application_Startup; null when no argument was given.
        /// </summary>
        private string _cmdLineArg;

        private TaskbarIcon _taskbarIcon;
        /// <summary>
        /// Runs listenerThread_DoWork on a pool thread, so USB listening does not occupy the UI
        /// thread.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _listenerThread;
        private UsbListener _listener;
        /// <summary>
        /// Holds the callback given to UsbListener; each call marshals the event onto the UI
        /// dispatcher.
        /// </summary>
        private DeviceEventDelegate _deviceEventHandler;
        private System.Threading.Thread _loggerThread;
        /// <summary>
        /// Triggers CheckSoftwareUpdate every six hours; created and started in
        /// Application_Startup.
        /// </summary>
        private System.Timers.Timer _autoCheckTimer;

        #region Auto Run

        /// <summary>
        /// Starts a new process from this assembly's file with no arguments; Main in that process
        /// carries on only if it is the first instance.
        /// </summary>
        private void LaunchImporter()
        {
            System.Diagnostics.Process.Start(typeof(App).Assembly.Location);
        }

        #region IHWEventHandler Methods

        /// <summary>
        /// Nothing is read from the parameters; 0 reports success.
        /// </summary>
        uint IHWEventHandler.Initialize(String parameters)
        {
            return 0;
        }

        /// <summary>
        /// The device ID, alternate ID and event type are ignored: any event launches the importer
        /// and reports success.
        /// </summary>
        uint IHWEventHandler.HandleEvent(String deviceID, String altDeviceID, String eventType)
        {
            LaunchImporter();

            return 0;
        }

        /// <summary>
        /// Content-based events are declined with E_NOTIMPL, reinterpreted as uint to fit the
        /// interface's return type.
        /// </summary>
        uint IHWEventHandler.HandleEventWithContent(String deviceID, String altDeviceID, String eventType, String contentTypeHandler, IntPtr dataObject)
        {
            return unchecked((uint)E_NOTIMPL);
        }
        #endregion

        #region IDropTarget Methods
        /// <summary>
        /// Drag feedback is not supported; of the four drop-target methods only Drop has an effect.
        /// </summary>
        int IDropTarget.DragEnter(IntPtr pDataObj, UInt64 grfKeyState, POINTL pt, ref UInt64 pdwEffect)
        {
            return E_NOTIMPL;
        }

        int IDropTarget.DragOver(UInt64 grfKeyState, POINTL pt, ref UInt64 pdwEffect)
        {
            return E_NOTIMPL;
        }

        int IDropTarget.DragLeave()
        {
            return E_NOTIMPL;
        }

        /// <summary>
        /// The dropped data, key state and point are not read, and the effect value is left
        /// unchanged.
        /// </summary>
        int IDropTarget.Drop(IntPtr pDataObj, UInt64 grfKeyState, POINTL pt, ref UInt64 pdwEffect)
        {
            LaunchImporter();

            return 0;
        }

        #endregion
        #endregion Auto Run

        /// <summary>
        /// Write-only: there is no getter, so the value is read only through the _cmdLineArg field.
        /// </summary>
        public string CmdLineArg
        {
            set
            {
                this._cmdLineArg = value;
            }
        }
        

        #region Device Disconnect Event
        public delegate void DeviceDisconnectedHandler(Device device);
        public event DeviceDisconnectedHandler DeviceDisconnected;

        /// <summary>
        /// Raises DeviceDisconnected to every subscriber, or does nothing without one; an exception
        /// from a handler is rethrown wrapped, with the original as InnerException.
        /// </summary>
        public void FireDeviceDisconnected(Device device)
        {
            try
            {
                if (DeviceDisconnected == null)
                {
                    return;
                }

                DeviceDisconnected(device);
            }
            catch (Exception ex)
            {
                throw new Exception("Exception:", ex);
            }
        }
        #endregion

        #region Device No Memory Card Event
        public delegate void DeviceHandler(Device device);
        public event DeviceHandler DeviceWithNoMemoryCardConnected;

        /// <summary>
        /// Raises DeviceWithNoMemoryCardConnected, skipping the call when nothing is subscribed.
        /// </summary>
        public void FireDeviceWithNoMemoryCardConnected(Device device)
        {
            if (DeviceWithNoMemoryCardConnected == null)
            {
                return;
            }
            DeviceWithNoMemoryCardConnected(device);
        }
        #endregion

        #region Application Entry Point and Event Handlers:
            /// <summary>
            /// Only the first instance builds and runs the App; for a later launch the check fails
            /// and Main ends at once.
            /// </summary>
            [STAThread]
            public static void Main(string[] args)
            {
                if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
                {
                    var application = new App();

                    if (args.Length > 0)
                    {
                        // Only the first argument is kept, and it is stored before Run so it is in
                        // place when startup handling parses it.
                        application.CmdLineArg = args[0];
                    }

                    // Must run before Run starts the dispatcher loop.
                    application.InitializeComponent();
                    application.Run();

                    // Allow single instance code to perform cleanup operations.
                    SingleInstance<App>.Cleanup();
                }
            }

            private void Application_Startup(object sender, StartupEventArgs e)
            {
                // Logging runs on its own named thread, started first so it is running before any
                // later step logs; Application_Exit stops it through Logger.Stop.
                this._loggerThread = new System.Threading.Thread(new System.Threading.ThreadStart(Logger.DoWork));
                this._loggerThread.Name = "LoggerThread";
                this._loggerThread.Start();

                if (!FirmwareUpdateController.CurrentCatalogDownloaded())
                {
                    FirmwareUpdateController.DownloadCatalog();
                }

                // Build must come first: the welcome window, the connected-camera list, Binder and
                // the event wiring below all read objects from Builder.
                Builder.Build();
                Builder.WelcomeWindow.Show();

                Builder.ConnectedCamerasFile.LoadPreviouslyConnectedCameras();

                this._autoCheckTimer = new System.Timers.Timer();
                // 6 h × 60 min × 60 s × 1000 ms = 21,600,000 ms.
                this._autoCheckTimer.Interval = 6 * 60 * 60 * 1000;

                // One check runs now, then one per timer tick; Elapsed fires on a thread-pool
                // thread, and each check starts its own BackgroundWorker anyway.
                CheckSoftwareUpdate();
                this._autoCheckTimer.Elapsed += new ElapsedEventHandler(CheckSoftwareUpdate);
                this._autoCheckTimer.Start();

                // Binder needs Build done and is called only here.
                Binder.Bind();
           
                // App-level device events are forwarded to the import controller; these
                // subscriptions are made before the listener starts below, so the events it raises
                // already have a handler.
                DeviceDisconnected += new DeviceDisconnectedHandler(Builder.ImportController.ImportController_DeviceDisconnected);
                DeviceWithNoMemoryCardConnected += new DeviceHandler(Builder.ImportController.ImportController_NoFilesFoundOnDevice);

                InitTaskbarIcon();

                // Started only after all the wiring above, because its events go straight into
                // ImportStart and ImportStop.
                this._listenerThread = new System.ComponentModel.BackgroundWorker();
                this._listenerThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.listenerThread_DoWork);
                this._listenerThread.RunWorkerAsync();

                // The argument is a three-letter type, a colon, then the rest: for MSC:E:\ the
                // type is MSC, drivePath is E:\ and the version file checked is
                // E:\MISC\version.txt.
                if (this._cmdLineArg != null)
                {
                    // Fewer than five characters cannot hold the type, the colon and at least one
                    // character after it; the rest of startup is already done, so returning only
                    // skips the import.
                    if (this._cmdLineArg.Length < 5)
                    {
                        Logger.LogMessage("Command line argument too short.");
                        return;
                    }

                    if (this._cmdLineArg[3] != ':')
                    {
                        Logger.LogMessage("Unable to parse command line argument.");
                        return;
                    }

                    string type = this._cmdLineArg.Substring(0, 3);
                    // id keeps the colon (MTP:xyz gives :xyz); GetUsbDeviceId tests whether id
                    // contains a PnP device ID, so the prefix does not block a match.
                    string id = this._cmdLineArg.Substring(3);

                    // Whatever a branch does not set stays empty: MTP devices get no drive path or
                    // version file, MSC devices no device ID.
                    DeviceType deviceType = DeviceType.MtpCamera;
                    string drivePath = string.Empty;
                    string deviceId = string.Empty;
                    string versionFile = string.Empty;

                    if ("MTP" == type)
                    {
                        deviceType = DeviceType.MtpCamera;
                        if (!GetUsbDeviceId(id, ref deviceId))
                        {
                            return;
                        }
                    }
                    else if ("MSC" == type)
                    {
                        drivePath = this._cmdLineArg.Substring(4);
                        versionFile = string.Format("{0}MISC\\version.txt", drivePath);
                        // A MISC\version.txt on the volume selects MscCamera; without it the
                        // volume is treated as MscCard.
                        if (File.Exists(versionFile))
                        {
                            deviceType = DeviceType.MscCamera;
                        }
                        else
                        {
                            deviceType = DeviceType.MscCard;
                        }
                    }
                    else
                    {
                        Logger.LogMessage("Unable to parse command line argument: unknown type.");
                        return;
                    }

                    // A device built from the argument goes through the same ImportStart path as a
                    // USB arrival.
                    Device device = DeviceFactory.CreateDevice(deviceType, deviceId, drivePath, versionFile);

                    ImportStart(device);
                }
            }

            /// <summary>
            /// Disposes the tray icon and stops the logger thread started in Application_Startup.
            /// </summary>
            private void Application_Exit(object sender, ExitEventArgs e)
            {
                _taskbarIcon.Dispose();
                Logger.Stop();

                return;
            }

        #endregion

        #region Taskbar Icon Methods

        /// <summary>
        /// Looks up the TaskbarIcon resource by key (FindResource throws if it is missing) and
        /// hands its context menu to the view model set as its DataContext; the cast fails if the
        /// DataContext is of another type.
        /// </summary>
        public void InitTaskbarIcon()
        {
            _taskbarIcon = (TaskbarIcon)FindResource("TaskbarIcon");
            // An icon kept in resources is not in a window, so it is created here; false keeps the
            // process out of Efficiency Mode.
            _taskbarIcon.ForceCreate(false);
            TaskbarIconViewModel taskbarIconViewModel = (TaskbarIconViewModel)_taskbarIcon.DataContext;
            taskbarIconViewModel.Init(_taskbarIcon.ContextMenu);
        }

        #endregion

        #region USB Listener Event Handling

        /// <summary>
        /// This is the BackgroundWorker listenerThread_DoWork routine that will run in the context of a separate
        /// thread which will be responsible for listening for USB device events indicating that a USB device of
        /// interest has been connected or disconnected.  Note that we cannot directly update the UI in this
        /// routine because it is a separate thread, so a relevant event handler is registered here, and in
        /// that event handler we use the application dispatcher to run the required methods in the context of
        /// the UI thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listenerThread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Pool threads are reused and a thread's Name can be set only once, so it is assigned
            // only while still unset.
            if (System.Threading.Thread.CurrentThread.Name == null)
            {
                System.Threading.Thread.CurrentThread.Name = "UsbEventListenerThread";
            }

            // Runs on whatever thread the listener raises events on; Dispatcher.Invoke blocks that
            // thread until the UI thread has handled the event.
            this._deviceEventHandler = (DeviceEventDescriptor deviceEvent) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (deviceEvent.EventType == DeviceEventType.DeviceArrival)
                    {
                        Device device = DeviceCreate(deviceEvent);
                        ImportStart(device);
                    }
                    else
                    {
                        // Removal events carry only an ID; a device not found in
                        // Builder.DeviceList is ignored.
                        Device device = DeviceGet(deviceEvent.DeviceId);
                        if (device == null)
                        {
                            return;
                        }

                        ImportStop(device);
                    }
                }));
            };

            this._listener = new UsbListener(this._deviceEventHandler);
            this._listener.DeviceWithNoMemoryCardConnected += new UsbListener.DeviceHandler(this.UsbListener_DeviceWithNoMemoryCardConnected);
            this._listener.Listen();
        }

        /// <summary>
        /// Forwards the listener's event to App's own event without a dispatcher hop, so
        /// subscribers run on the thread that raised it.
        /// </summary>
        private void UsbListener_DeviceWithNoMemoryCardConnected(Device device)
        {
            DeviceWithNoMemoryCardConnected(device);
        }

        private void ImportStop(Device device)
        {
            FireDeviceDisconnected(device);
        }

        /// <summary>
        /// Reconnection of the camera whose firmware is being updated counts as a successful
        /// update, and the import goes on; otherwise, when HandleUpdate takes the device for an
        /// update, no import starts. Clock sync and analytics come before the import controller
        /// gets the device.
        /// </summary>
        private void ImportStart(Device device)
        {
            string currentSerialNumber = device.SerialNumber;

            if (Builder.FirmwareUpdateController.UpdateInProgress
                && Builder.FirmwareUpdateController.SerialNumberInProgress == device.SerialNumber)
            {
                Builder.FirmwareUpdateController.FireFirmwareUpdateSuccess();
            }
            else if (FirmwareUpdateCheck(device))
            {
                return;
            }

            device.SynchronizeCameraClock();

            SendAnalyticsData(device);

            Builder.ImportController.ImportStart(device);
        }

        /// <summary>
        /// Creates the concrete device object from the device event info.
        /// </summary>
        /// <param name="deviceEvent"></param>
        /// <returns></returns>
        private Device DeviceCreate(DeviceEventDescriptor deviceEvent)
        {
            // The version file is null when the event has no drive path; otherwise the drive path
            // is prefixed directly, so E:\ gives E:\MISC\version.txt while E: would give
            // E:MISC\version.txt.
            string versionFile = null;
            if(!string.IsNullOrEmpty(deviceEvent.DrivePath))
            {
                versionFile = string.Format("{0}MISC\\version.txt", deviceEvent.DrivePath);
            }
            return DeviceFactory.CreateDevice(deviceEvent.DeviceType, 
                deviceEvent.DeviceId, deviceEvent.DrivePath, versionFile);
        }

        /// <summary>
        /// Gets a device from the build list based on a device ID.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        private static Device DeviceGet(string deviceId)
        {
            // Substring match: the first listed device whose ID contains the given one is
            // returned, so list order decides between overlapping IDs.
            foreach (Device device in Builder.DeviceList)
            {
                if (device.DeviceId.Contains(deviceId))
                {
                    return device;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// True means HandleUpdate took over the device and ImportStart must stop.
        /// </summary>
        private static bool FirmwareUpdateCheck(Device device)
        {
            if (!(Builder.FirmwareUpdateController.HandleUpdate(device)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// When not logged in, shows the sign-on dialog synchronously on that window's dispatcher
        /// and checks the login state again once the dialog closes.
        /// </summary>
        private static bool SignOn(Device device)
        {
            if (Builder.UserAccountInfo.IsLoggedIn())
            {
                return true;
            }

            Builder.SignOnWindow.Dispatcher.Invoke(new Action(() =>
            {
                Builder.SignOnWindow.ShowDialog();
            }));

            if (!Builder.UserAccountInfo.IsLoggedIn())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false only when the URL cannot be read or an exception is thrown before the post
        /// starts; true means the post was started or the device had nothing to send, not that the
        /// upload succeeded.
        /// </summary>
        private bool SendAnalyticsData(Device device)
        {
            try
            {
                if (string.Empty == this._analyticsUrl)
                {
                    // A local settings file can override the analytics endpoint; without that file
                    // the built-in URL below is used.
                    string filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalteTor\\com.jaltetor.testlocations.json";

                    if (System.IO.File.Exists(filePath))
                    {
                        try
                        {
                            string text = System.IO.File.ReadAllText(filePath);

                            // kill spaces

                            text = text.Replace(" ", string.Empty);

                            // Because spaces were removed from the whole text, they are also gone
                            // from values inside the JSON, not only from between tokens.
                            dynamic JalteTorTestLocations = Newtonsoft.Json.Linq.JToken.Parse(text);
                            this._analyticsUrl = JalteTorTestLocations.GPCameraAnalyticsURL;
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(String.Format("Unable to acquire analytics URL: {0}", ex.Message));
                            return false;
                        }
                    }
                    else
                    {
                        this._analyticsUrl = "https://api.device-telemetry.example/v1/device_manager/device_analytics";
                    }
                }

                Byte[] byteArray = null;

                // GetAnalytics fills byteArray and reports whether there is data to send.
                if (device.GetAnalytics(ref byteArray))
                {
                    var httpClient = new HttpClient();
                    ByteArrayContent content = new ByteArrayContent(byteArray);
                    Uri endpointUri = new Uri(this._analyticsUrl);
                    // The post is not awaited; the continuation runs later on a pool thread and
                    // clears the device's stored analytics only on a success status, so data from
                    // a failed upload is not cleared.
                    var response = httpClient.PostAsync(endpointUri, content);
                    response.ContinueWith((completion) =>
                    {
                        HttpResponseMessage result = completion.Result;

                        
                        if (result.IsSuccessStatusCode)
                        {
                            device.ClearAnalytics();
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Logger.LogError(String.Format("Error sending analytics data: {0}", e.Message));
                return false;
            }

            return true;
        }
        /// <summary>
        /// Shape of the optional upgrade settings file: one JSON key, UpgradeUri.
        /// </summary>
        [DataContract]
        public class TestUpgradeJson
        {
            [DataMember(Name = "UpgradeUri")]
            public string UpgradeUri;
        }

        /// <summary>
        /// Scans every Win32_PnPEntity through WMI. The argument is upper-cased and each '#'
        /// becomes '\', so usb#abc#123 becomes USB\ABC\123 and matches any entity whose upper-cased
        /// PNPDeviceID is contained in it.
        /// </summary>
        private bool GetUsbDeviceId(string pnpId, ref string deviceId)
        {
            ManagementObjectCollection objectCollection;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_PnPEntity"))
            {
                objectCollection = searcher.Get();
            }

            pnpId = pnpId.ToUpper();
            pnpId = pnpId.Replace('#', '\\');

            foreach (ManagementBaseObject managementObject in objectCollection)
            {
                string str = (string)managementObject.GetPropertyValue("PNPDeviceID");
                str = str.ToUpper();
                // The first entity that matches decides the result: a manufacturer or caption
                // without the required text returns false without looking at later entities.
                if (pnpId.Contains(str))
                {
                    if (!((string)managementObject.GetPropertyValue("Manufacturer")).Contains("JalteTor"))
                    {
                        return false;
                    }
                    string caption = (string)managementObject.GetPropertyValue("Caption");
                    if (!caption.Contains("HERO"))
                    {
                        return false;
                    }
                    // deviceId is written only on success; on false it keeps the caller's value.
                    deviceId = (string)managementObject.GetPropertyValue("DeviceID");
                    return true;
                }
            }
            objectCollection.Dispose();

            return false;
        }

        public void CheckSoftwareUpdate(System.Object source, ElapsedEventArgs e)
        {
            this.CheckSoftwareUpdate();
        }

        /// <summary>
        /// Each check gets a fresh BackgroundWorker, so neither the timer thread nor the UI thread
        /// waits on the network lookups.
        /// </summary>
        public void CheckSoftwareUpdate()
        {
            System.ComponentModel.BackgroundWorker checkUpdateThread = new System.ComponentModel.BackgroundWorker();
            checkUpdateThread.DoWork += CheckUpdateThread_DoWork;
            checkUpdateThread.RunWorkerAsync();
        }

        /// <summary>
        /// Reads the optional upgrade settings file, compares the installed and available versions,
        /// and shows the upgrade window only when the installed one is older.
        /// </summary>
        private void CheckUpdateThread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // now, FINALLY, set the thread name!

            if (System.Threading.Thread.CurrentThread.Name == null)
            {
                System.Threading.Thread.CurrentThread.Name = "CheckUpdateThread";
            }

            try
            {
                // Load the upload Uri from com.jaltetor.testupgrade.json, if it exists.
                string filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\JalteTor\\com.jaltetor.testupgrade.json";
                // With the settings file present, GetAvailableVersion receives its UpgradeUri;
                // otherwise the parameterless overload is used. Errors in this branch are logged
                // by the inner catch and all others by the outer one, and in either case the
                // window stays hidden.
                if (File.Exists(filePath))
                {
                    try
                    {
                        FileStream ms = new FileStream(filePath, FileMode.Open);
                        DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(TestUpgradeJson));
                        TestUpgradeJson jobj = (TestUpgradeJson)deserializer.ReadObject(ms);
                        string uri = jobj.UpgradeUri;
                        ms.Close();
                        // The version lookups run on this worker; the window placement runs on
                        // the upgrade window's thread because it touches WPF objects.
                        string installedVersion = Builder.UpdateSoftwareController.GetInstalledVersion();
                        string availableVersion = Builder.UpdateSoftwareController.GetAvailableVersion(uri);
                        Builder.UpgradeWindow.Dispatcher.Invoke(new Action(() =>
                        {
                            // A negative CompareVersions result means the installed version is
                            // older. The window is docked to the bottom-right of the work area:
                            // with a right edge of 1920 and a width of 400, Left is 1520.
                            if (Builder.UpdateSoftwareController.CompareVersions(installedVersion, availableVersion) < 0)
                            {
                                Rect workArea = SystemParameters.WorkArea;
                                Builder.UpgradeWindow.Left = workArea.Right - Builder.UpgradeWindow.Width;
                                Builder.UpgradeWindow.Top = workArea.Bottom - Builder.UpgradeWindow.Height;
                                Builder.UpgradeWindow.Show();
                            }
                        }));
                    }
                    catch (Exception e2)
                    {
                        Logger.LogError(String.Format("Unable to acquire S3 Upgrade Test File {0}", e2.Message));
                    }
                }
                else
                {
                    string installed = Builder.UpdateSoftwareController.GetInstalledVersion();
                    string available = Builder.UpdateSoftwareController.GetAvailableVersion();
                    Builder.UpgradeWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        if (Builder.UpdateSoftwareController.CompareVersions(installed, available) < 0)
                        {
                            Rect area = SystemParameters.WorkArea;
                            Builder.UpgradeWindow.Left = area.Right - Builder.UpgradeWindow.Width;
                            Builder.UpgradeWindow.Top = area.Bottom - Builder.UpgradeWindow.Height;
                            Builder.UpgradeWindow.Show();
                        }
                    }));
                }
            }
            catch (Exception e1)
            {
                Logger.LogError(e1.Message);
            }
        }

        #region ISingleInstanceApp
        /// <summary>
        /// Ignores the given arguments and always returns true.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            return true;
        }
        #endregion

    }
}
