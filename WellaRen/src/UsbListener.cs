/*
 * Watches WMI for plug-and-play entities being created or deleted and turns each event into a
 * DeviceEventDescriptor for the delegate passed to the constructor. WmiEventHandler tells arrival
 * from departure by comparing the firing watcher's query text with the two constant queries. It
 * then reads Manufacturer, Caption, DeviceID and HardwareID from the target instance and
 * classifies the device with GetDeviceType. On arrival, classification probes the file system at
 * the caption path; on departure, it matches the id against Builder.DeviceList. Events with a
 * missing property or an Unknown type are dropped without notice.
 */
using System;
using System.IO;
using System.Management;

namespace WellaRen
{
    /// <summary>
    /// One device event as passed to the external handler. DrivePath is set only for drive-backed
    /// types and HardwareId only for the others.
    /// </summary>
    struct DeviceEventDescriptor
    {
        public DeviceEventType EventType { get; set; }
        public string DeviceId { get; set; }
        public string HardwareId { get; set; }
        public DeviceType DeviceType { get; set; }
        public string DrivePath { get; set; }
    }

    class UsbListener
    {
        protected ManagementEventWatcher m_ArrivalWatcher;
        protected ManagementEventWatcher m_DepartureWatcher;
        protected DeviceEventDelegate m_ExternalHandler;

        public delegate void DeviceHandler(Device device);
        /// <summary>
        /// WmiEventHandler raises this with a null device when a camera without a usable memory
        /// card arrives.
        /// </summary>
        public event DeviceHandler DeviceWithNoMemoryCardConnected;

        public void FireDeviceWithNoMemoryCardConnected(Device device)
        {
            if (DeviceWithNoMemoryCardConnected == null)
                return;

            DeviceWithNoMemoryCardConnected(device);
        }

        public UsbListener(DeviceEventDelegate handler)
        {
            m_ExternalHandler = handler;
        }

        /// <summary>
        /// WITHIN 2 makes WMI poll every 2 seconds, so events can arrive up to that late.
        /// WmiEventHandler also relies on this exact text to tell which watcher fired.
        /// </summary>
        protected static readonly string WmiArrivalQuery
            = @"SELECT * FROM __InstanceCreationEvent WITHIN 2 "
            + @"WHERE TargetInstance ISA 'Win32_PnPEntity'";

        protected static readonly string WmiDepartureQuery
            = @"SELECT * FROM __InstanceDeletionEvent WITHIN 2 "
            + @"WHERE TargetInstance ISA 'Win32_PnPEntity'";

        /// <summary>
        /// Starts Listening to usb device events.
        /// </summary>
        public void Listen()
        {
            // Both watchers share one scope connected to the default namespace. Any exception is
            // swallowed, and no watcher is started after the step that failed.
            try
            {
                var scope = new ManagementScope(ManagementPath.DefaultPath);
                scope.Connect();

                // WMI query for arrival event.
                m_ArrivalWatcher = new ManagementEventWatcher(scope, new EventQuery(WmiArrivalQuery));
                m_ArrivalWatcher.EventArrived += WmiEventHandler;
                m_ArrivalWatcher.Start();

                // WMI query for removal event.
                m_DepartureWatcher = new ManagementEventWatcher(scope, new EventQuery(WmiDepartureQuery));
                m_DepartureWatcher.EventArrived += WmiEventHandler;
                m_DepartureWatcher.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Requires a successful Listen, because it uses both watchers without checking them.
        /// </summary>
        public void StopListening()
        {
            m_ArrivalWatcher.Stop();
            m_DepartureWatcher.Stop();
        }

        /// <summary>
        /// Every null check returns without calling the external handler. Any exception thrown
        /// later, including from the handler itself, is only logged.
        /// </summary>
        private void WmiEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                DeviceEventDescriptor ed = new DeviceEventDescriptor();
                ManagementEventWatcher w = (ManagementEventWatcher)sender;

                if (w == null)
                    return;

                if (w.Query == null)
                    return;

                if (w.Query.QueryString == null)
                    return;

                // String equality works because each watcher was built from one of the two
                // constant query strings.
                if (w.Query.QueryString == WmiDepartureQuery)
                {
                    ed.EventType = DeviceEventType.DeviceDeparture;
                }
                else if (w.Query.QueryString == WmiArrivalQuery)
                {
                    ed.EventType = DeviceEventType.DeviceArrival;
                }
                else
                {
                    return;
                }

                ManagementBaseObject instanceEvent = e.NewEvent;
                if (instanceEvent == null)
                    return;

                ManagementBaseObject o1 = (ManagementBaseObject)instanceEvent.GetPropertyValue("TargetInstance");
                if (o1 == null)
                    return;

                PropertyDataCollection properties = o1.Properties;

                if (properties["Manufacturer"] == null)
                    return;

                if (properties["Manufacturer"].Value == null)
                    return;

                string deviceManufacturer = properties["Manufacturer"].Value.ToString();
                // The manufacturer is trimmed, but the caption is left as is because it is
                // compared exactly with drive root names and used as a path prefix.
                deviceManufacturer = deviceManufacturer.Trim();

                if (properties["Caption"] == null)
                    return;

                if (properties["Caption"].Value == null)
                    return;

                string deviceCaption = properties["Caption"].Value.ToString();

                if (properties["DeviceID"] == null)
                    return;

                if (properties["DeviceID"].Value == null)
                    return;

                ed.DeviceId = properties["DeviceID"].Value.ToString();
                ed.DeviceType = GetDeviceType(ed.EventType, ed.DeviceId, deviceManufacturer, deviceCaption);

                // Invalid device.
                if (ed.DeviceType == DeviceType.Unknown)
                    return;

                // HasNoMemoryCard is only true on arrival, so this type is always paired with an
                // arrival here. The card-less camera is reported through the no-card event and
                // never reaches the external handler.
                if (ed.DeviceType == DeviceType.CameraNoMemoryCard && ed.EventType == DeviceEventType.DeviceArrival)
                {
                    FireDeviceWithNoMemoryCardConnected(null);
                    return;
                }

                // Drive path (JalteTorClass, MSC card...)
                if (ed.DeviceType == DeviceType.JalteTorClass || ed.DeviceType == DeviceType.MscCard)
                {
                    // For drive-backed devices the caption is passed on as the drive path.
                    ed.DrivePath = deviceCaption;
                }
                else
                {
                    // Takes the second HardwareID entry. An array with fewer than two entries
                    // throws, and the catch below logs it.
                    string[] hardwareIds = (string[])properties["HardwareID"].Value;
                    if (hardwareIds != null)
                    {
                        ed.HardwareId = hardwareIds[1];
                    }
                }

                // Trigger the delegate.
                m_ExternalHandler(ed);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(string.Format("Unhandled Exception in UsbListener: {0}", ex.Message), "c:\\Jenkins\\p\\sonoma\\Apps\\BixbyImporter\\WellaRen\\Devices\\UsbListener.cs", "WmiEventHandler", 133);
            }
        }

        /// <summary>
        /// Order decides ties. A manufacturer containing "JalteTor" is checked first, and within it
        /// a "HERO" caption wins over the file probes. IsMscCamera and IsMscCard apply the same
        /// test, so a JalteTor device with a version file becomes MscCamera and any other such
        /// device becomes MscCard. For other manufacturers MscCard is also tried before
        /// IsHeroOrHero2.
        /// </summary>
        DeviceType GetDeviceType(DeviceEventType eventType, string deviceId, string manufacturer, string caption)
        {
            DeviceType myDeviceType = DeviceType.Unknown;

            if (manufacturer.Contains("JalteTor"))
            {
                // MTP.
                if (caption.Contains("HERO"))
                {
                    myDeviceType = DeviceType.MtpCamera;
                }
                else if (IsMscCamera(eventType, deviceId, caption))
                {
                    myDeviceType = DeviceType.MscCamera;
                }
                else if (HasNoMemoryCard(eventType, deviceId, caption))
                {
                    myDeviceType = DeviceType.CameraNoMemoryCard;
                }
                else
                {
                    myDeviceType = DeviceType.Unknown;
                }
            }
            // MscCard.
            else if (IsMscCard(eventType, deviceId, caption))
            {
                myDeviceType = DeviceType.MscCard;
            }
            // Old cameras (HERO and HERO2)
            else if (IsHeroOrHero2(eventType, deviceId, caption))
            {
                myDeviceType = DeviceType.MscCamera;
            }
            else
            {
                myDeviceType = DeviceType.Unknown;
            }

            return myDeviceType;
        }

        /// <summary>
        /// On arrival, finds the drive whose root equals the caption, for example caption "E:\"
        /// matching root "E:\". A matching drive that is not ready counts as having no card. With
        /// no match, or on departure, the result is false.
        /// </summary>
        private bool HasNoMemoryCard(DeviceEventType eventType, string deviceId, string caption)
        {
            if (eventType == DeviceEventType.DeviceArrival)
            {
                // get the system info
                DriveInfo[] dinfo = DriveInfo.GetDrives();

                foreach (DriveInfo di in dinfo)
                {
                    if (di.RootDirectory.ToString() == caption)
                    {
                        if (!di.IsReady)
                            return true;
                        else
                            return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// On arrival, the result is true when the caption drive holds MISC\version.txt. On
        /// departure, it is true when any listed device id contains the departing id as a
        /// substring.
        /// </summary>
        private bool IsMscCamera(DeviceEventType eventType, string deviceId, string caption)
        {
            if (eventType == DeviceEventType.DeviceArrival)
            {
                if (VersionFileExists(caption))
                    return true;
            }
            else if (eventType == DeviceEventType.DeviceDeparture)
            {
                foreach (Device device in Builder.DeviceList)
                {
                    if (device.DeviceId.Contains(deviceId))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Its body matches IsMscCamera exactly; only the caller's order separates the two types.
        /// </summary>
        private bool IsMscCard(DeviceEventType eventType, string deviceId, string caption)
        {
            if (eventType == DeviceEventType.DeviceArrival)
            {
                if (VersionFileExists(caption))
                    return true;
            }
            else if (eventType == DeviceEventType.DeviceDeparture)
            {
                foreach (Device device in Builder.DeviceList)
                {
                    if (device.DeviceId.Contains(deviceId))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The caption is joined directly with no separator added, so "E:\" gives
        /// "E:\MISC\version.txt".
        /// </summary>
        bool VersionFileExists(string caption)
        {
            string versionFilePath = string.Format(@"{0}MISC\version.txt", caption);
            if (File.Exists(versionFilePath))
                return true;

            return false;
        }

        /// <summary>
        /// On departure it requires an exact id match, unlike the substring test in IsMscCamera and
        /// IsMscCard.
        /// </summary>
        public static bool IsHeroOrHero2(DeviceEventType eventType, string deviceId, string caption)
        {
            if (eventType == DeviceEventType.DeviceArrival)
            {
                if (Utils.IsHeroOrHero2(deviceId, caption))
                    return true;
            }
            else if (eventType == DeviceEventType.DeviceDeparture)
            {
                foreach (Device device in Builder.DeviceList)
                {
                    if (device.DeviceId == deviceId)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes each property's name and value to the console, one line per property.
        /// </summary>
        void DebugDisplayDeviceProperties(PropertyDataCollection properties)
        {
            foreach (PropertyData p in properties)
            {
                Console.WriteLine(string.Format("Name={0} Value={1}", p.Name, p.Value));
            }
        }
    };
}
