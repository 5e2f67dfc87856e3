/*
 * Registers an AutoPlay handler in the Windows registry, makes it the handler for mass-storage
 * picture and video events and for single MTP devices, and can take those per-user choices back.
 * Machine-wide entries go under HKLM: the handler definition, its listing under event keys, and
 * per-device DeviceArrival event lists. The DeviceArrival lists are written first and then read
 * back, so the handler can be listed under each named event. Per-user entries go under HKCU: the
 * default selection, the user-chosen handler and the known-device record. The handler-name
 * constant ties all of them together, and the reset methods remove only keys whose default value
 * still holds it. Some methods catch registry errors, write them to the console and return false;
 * others let exceptions reach the caller.
 */
using System;
using System.Reflection;
using Microsoft.Win32;

namespace WellaRen
{
    public class AutoPlayHandlerHelper
    {
        /// <summary>
        /// Ties every entry together: it is the key name under Handlers, a value name under each
        /// event key, and the default value data under the per-user keys, so changing it makes the
        /// reset methods stop recognizing entries written with the old name.
        /// </summary>
        private const string AutoPlayHandlerName = "GarmeNiaAutoplay";
        /// <summary>
        /// Stored as the expandable-string Icon value of each newly created per-user known-device
        /// entry.
        /// </summary>
        private const string AutoPlayJalteTorIconLocation = @"c:\programdata\microsoft\windows\devicemetadatacache\dmrccache\en-us\b4910084-c197-4f3b-adca-42738eaa1732\DeviceInformation\en-US\device.ico";

        /// <summary>
        /// GetImporterInstallDirectory reads both paths; when both exist, the Wow6432Node one wins
        /// because it is read second.
        /// </summary>
        private const string ImporterInstallSpotsSubKeyPath32Bit = @"Software\JalteTor\InstallSpots";
        private const string ImporterInstallSpotsSubKeyPath64Bit = @"Software\Wow6432Node\JalteTor\InstallSpots";
        private const string UsbAutoPlayDeviceHandlersSubKeyPath = @"SYSTEM\CurrentControlSet\Enum\USB";

        /// <summary>
        /// DeviceHandlers holds per-device keys, for MTP devices named
        /// WpdDeviceHandler_USB#&lt;hardware id&gt;#&lt;serial&gt;; EventHandlers holds one key per
        /// event, listing handlers as value names; Handlers holds the handler's own definition.
        /// </summary>
        private const string AutoPlayDeviceHandlersSubKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\DeviceHandlers";
        private const string AutoPlayEventHandlersSubKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\EventHandlers";
        private const string AutoPlayHandlersSubKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\Handlers";

        /// <summary>
        /// Per-user keys, each keyed by event name or by the same WpdDeviceHandler_USB#&lt;hardware
        /// id&gt;#&lt;serial&gt; device name; the handler name is stored as the key's default
        /// (unnamed) value.
        /// </summary>
        private const string AutoPlayCurrentUserEventHandlersDefaultSelection = @"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\EventHandlersDefaultSelection";
        private const string AutoPlayCurrentUserKnowDevices = @"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\KnownDevices";
        private const string AutoPlayCurrentUserUserChosenExecuteHandlers = @"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\UserChosenExecuteHandlers";
 
        private const string WpdDeviceInterface = @"{6AC27878-A6FA-4155-BA85-F98F491D4F33}"; // WPD_DEVICE_OBJECT_EVENT_INTERFACE
        /// <summary>
        /// Event type GUIDs appended to the WPD\Function\ and WPD\Source\ value names that
        /// CreateMtpDeviceEvents writes.
        /// </summary>
        private const string WpdEventTypeGuidFunctionalCategoryAll = @"{2D8A6512-A74C-448E-BA8A-F4AC07C49399}";
        private const string WpdEventTypeGuidFunctionalCategoryStorage = @"{23F05BBC-15DE-4C2A-A55B-A9AF5CE412EF}"; 
        private const string WpdEventTypeGuidContentTypeFolder = @"{27E2E392-A111-48E0-AB0C-E17705A05F85}";
        private const string WpdEventTypeGuidContentTypeUnspecified = @"{28D8D31E-249C-454E-AABC-34883168E634}";
        private const string WpdEventTypeGuidContentTypeDocument = @"{680ADF52-950A-4041-9B41-65E393648155}";
        private const string WpdEventTypeGuidContentTypeAll = @"{80E170D2-1055-4A3E-B952-82CC4F8A8689}";
        private const string WpdEventTypeGuidContentTypeImage = @"{EF2107D5-A52A-4243-A26B-62D4176D7603}"; 
        private const string WpdEventTypeGuidContentTypeVideo = @"{9261B03C-3D78-4519-85E3-02C5E1F50BB9}";


        /// <summary>
        /// Only tests that the handler key exists under HKLM; its values are not checked, so a key
        /// with missing values still counts as registered.
        /// </summary>
        public static bool IsImporterRegisteredAutoPlayHandler()
        {
            string autoPlayHandlerKeyName = string.Format(@"{0}\{1}", AutoPlayHandlersSubKeyPath, AutoPlayHandlerName);
 
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(autoPlayHandlerKeyName);
            if (subKey != null)
            {
                return true;
            }

            return false;
        }

        public static bool RegisterImporterAsAutoPlayHandler()
        {
            try
            {
                string autoPlayHandlerKeyName = string.Format(@"{0}\{1}", AutoPlayHandlersSubKeyPath, AutoPlayHandlerName);
                RegistryKey subKey = Registry.LocalMachine.OpenSubKey(autoPlayHandlerKeyName);
                // An existing key counts as success and is left untouched, so its values are not
                // refreshed by calling this again.
                if (subKey != null)
                {
                    // the key is already there
                    return true;
                }

                // Creating a key under HKLM needs write access to that hive; a failure here or in
                // any SetValue lands in the catch below and yields false, possibly after some
                // values were already written.
                subKey = Registry.LocalMachine.CreateSubKey(autoPlayHandlerKeyName);
                subKey.SetValue(@"Action", @"Import pictures and videos");                
                // Points the icon at the running assembly's executable inside the install
                // directory; e.g. with an install root of D:\Tools and an assembly named Foo, this
                // stores D:\Tools\Importer\Foo.exe.
                subKey.SetValue(@"DefaultIcon", string.Format(@"{0}\{1}.exe", GetImporterInstallDirectory(), Assembly.GetExecutingAssembly().GetName().Name));
                // The COM ProgID and verb AutoPlay uses to launch the handler when it is picked;
                // the ProgID comes from App.
                subKey.SetValue(@"InvokeProgId", App.AutoPlayHandlerCOMProgId);
                subKey.SetValue(@"InvokeVerb", @"Import pictures and videos");
                subKey.SetValue(@"Provider", @"JalteTor Importer");
                subKey.Close();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(@"Error: {0}", e.Message);
            }

            return false;
        }

        public static bool AssignImporterHandlerToDevice(Device device)
        {
            // Path is DeviceHandlers\<hardware id>\<serial>\Device Parameters; the key is never
            // created here, so a device without it returns false, and write failures throw to the
            // caller because nothing is caught.
            string deviceKeyName = string.Format(@"{0}\{1}\{2}\Device Parameters", AutoPlayDeviceHandlersSubKeyPath, device.HardwareId, device.SerialNumber);
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(deviceKeyName, true);
            if (subKey == null)
            {
                return false;
            }

            subKey.SetValue(@"DeviceHandlers", AutoPlayHandlerName);
            subKey.Close();
            return true;
        }

        /// <summary>
        /// Both events are attempted in order; an event whose key is absent is skipped silently, so
        /// true only means neither write threw.
        /// </summary>
        public static bool SetAutoPlayHandlerAsListenerForMscEvents()
        {
            try
            {
                // subscribe to the "Take pictures" event
                SetAutoPlayHandlerAsListenerForMscEvent("ShowPicturesOnArrival");

                // subscribe to the "Play Videos" event
                SetAutoPlayHandlerAsListenerForMscEvent("PlayVideoFilesOnArrival");

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(@"Error: {0}", e.Message);
            }

            return false;
        }

        private static void SetAutoPlayHandlerAsListenerForMscEvent(string eventName)
        {
            string eventKeyName = string.Format(@"{0}\{1}", AutoPlayEventHandlersSubKeyPath, eventName);  
            // The event key must already exist; if it is absent nothing is created and no error is
            // raised.
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(eventKeyName, true);
            if (subKey == null)
            {
                return;
            }

            // The handler is listed by value name with empty data; repeating the call overwrites
            // the same value.
            subKey.SetValue(AutoPlayHandlerName, string.Empty);
            subKey.Close();
        }

        /// <summary>
        /// True only when the per-user default selection for this MTP device names the handler;
        /// false when that key does not exist.
        /// </summary>
        public static bool GetImporterIsDefaultAutoPlayActionForMtpEvents(Device device)
        {
            string eventKeyName = string.Format(@"{0}\WpdDeviceHandler_USB#{1}#{2}", AutoPlayCurrentUserEventHandlersDefaultSelection, device.HardwareId, device.SerialNumber);
            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(eventKeyName, true);
            if (subKey == null)
            {
                return false;
            }

            subKey.GetValueNames();
            // Reads the key's default (unnamed) value and compares its text exactly with the
            // handler name.
            bool result = subKey.GetValue(string.Empty).ToString() == AutoPlayHandlerName;
            subKey.Close(); 

            return result;
        }

        /// <summary>
        /// Three steps in order: make sure the device's DeviceArrival list exists, read its value
        /// names back, then list the handler under the HKLM event key for each name. Each value
        /// name is a relative path, e.g. WPD\Compat\WiaDeviceConnected becomes
        /// ...\EventHandlers\WPD\Compat\WiaDeviceConnected. Returns false if creation fails, the
        /// list can't be read or something throws; an empty list still returns true.
        /// </summary>
        public static bool SetAutoPlayHandlerAsListenerForMtpEvents(string hardwareId, string serialNumber)
        {
            try
            {
                if (!CreateMtpDeviceEvents(hardwareId, serialNumber))
                {
                    return false;
                }

                // get the subscribed events
                string[] descriptionStrings = GetMtpDeviceEvents(hardwareId, serialNumber);
                if (descriptionStrings == null)
                {
                    return false;
                }

                // subscribe to the device events
                foreach (string deviceEvent in descriptionStrings)
                {
                    // SubscribeToDeviceEvent does not create missing keys, so an event name with
                    // no matching key under EventHandlers is skipped.
                    SubscribeToDeviceEvent(string.Format(@"{0}\{1}", AutoPlayEventHandlersSubKeyPath, deviceEvent), AutoPlayHandlerName);
                }

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(@"Error: {0}", e.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns true at once if the device key exists, without checking its DeviceArrival
        /// values; otherwise builds DeviceHandlers\WpdDeviceHandler_USB#&lt;hardware
        /// id&gt;#&lt;serial&gt;\EventHandlers\DeviceArrival and fills it, logging any error and
        /// returning false.
        /// </summary>
        private static bool CreateMtpDeviceEvents(string hardwareId, string serialNumber)
        {
            try
            {
                string mtpDeviceKeyName = string.Format(@"{0}\WpdDeviceHandler_USB#{1}#{2}", AutoPlayDeviceHandlersSubKeyPath, hardwareId, serialNumber);
                RegistryKey subKey = Registry.LocalMachine.OpenSubKey(mtpDeviceKeyName);
                if (subKey != null)
                {
                    // the required key is already present
                    return true;
                }

                Registry.LocalMachine.CreateSubKey(mtpDeviceKeyName);
                Registry.LocalMachine.CreateSubKey(string.Format(@"{0}\{1}", mtpDeviceKeyName, @"EventHandlers"));
                RegistryKey deviceArrivalKeyName = Registry.LocalMachine.CreateSubKey(string.Format(@"{0}\{1}", mtpDeviceKeyName, @"EventHandlers\DeviceArrival"));

                // Eight values are written: one compat event, two functional categories and five
                // content types; each value name is the event and every value's data is the
                // device-object event interface GUID.
                deviceArrivalKeyName.SetValue(@"WPD\Compat\WiaDeviceConnected", WpdDeviceInterface);
                deviceArrivalKeyName.SetValue(string.Format(@"WPD\Function\{0}", WpdEventTypeGuidFunctionalCategoryAll), WpdDeviceInterface);
                deviceArrivalKeyName.SetValue(string.Format(@"WPD\Function\{0}", WpdEventTypeGuidFunctionalCategoryStorage), WpdDeviceInterface);
                deviceArrivalKeyName.SetValue(string.Format(@"WPD\Source\{0}", WpdEventTypeGuidContentTypeFolder), WpdDeviceInterface);
                deviceArrivalKeyName.SetValue(string.Format(@"WPD\Source\{0}", WpdEventTypeGuidContentTypeUnspecified), WpdDeviceInterface);
                deviceArrivalKeyName.SetValue(string.Format(@"WPD\Source\{0}", WpdEventTypeGuidContentTypeAll), WpdDeviceInterface);
                deviceArrivalKeyName.SetValue(string.Format(@"WPD\Source\{0}", WpdEventTypeGuidContentTypeDocument), WpdDeviceInterface);
                deviceArrivalKeyName.SetValue(string.Format(@"WPD\Source\{0}", WpdEventTypeGuidContentTypeVideo), WpdDeviceInterface);
                deviceArrivalKeyName.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(@"Writing to registry failed with error: {0}", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the DeviceArrival value names written by CreateMtpDeviceEvents; null when the
        /// key is missing or opening fails, and an empty array when the key has no values.
        /// </summary>
        private static string[] GetMtpDeviceEvents(string hardwareId, string serialNumber)
        {
            try
            {
                string eventKeyName = string.Format(@"{0}\WpdDeviceHandler_USB#{1}#{2}\EventHandlers\DeviceArrival", AutoPlayDeviceHandlersSubKeyPath, hardwareId, serialNumber);

                RegistryKey subKey = Registry.LocalMachine.OpenSubKey(eventKeyName, true);
                if (subKey == null)
                {
                    return null;
                }

                string[] valueNames = subKey.GetValueNames();
                subKey.Close();                
                return valueNames;                
            }
            catch (Exception e)
            {
                Console.WriteLine(@"Writing to registry failed with error: {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads the install root from the 32-bit key, then from the Wow6432Node key, which
        /// overrides the first when present, and appends \Importer. If neither key yields a string
        /// value, the root is empty and the result is just \Importer.
        /// </summary>
        public static string GetImporterInstallDirectory()
        {
            string importerInstallDirectory = string.Empty;

            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(ImporterInstallSpotsSubKeyPath32Bit);
            if (subKey != null)
            {
                importerInstallDirectory = subKey.GetValue(@"JalteTorTools") as string;
            }

            subKey = Registry.LocalMachine.OpenSubKey(ImporterInstallSpotsSubKeyPath64Bit);
            if (subKey != null)
            {
                importerInstallDirectory = subKey.GetValue(@"JalteTorTools") as string;
            }

            return string.Format(@"{0}\Importer",importerInstallDirectory);
        }

        /// <summary>
        /// Adds the handler as an empty-data value under an existing event key unless a value of
        /// that name is already there; a missing key is left alone.
        /// </summary>
        private static void SubscribeToDeviceEvent(string eventKeyName, string newValueName)
        {
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(eventKeyName, true);
            if (subKey == null)
            {
                return;
            }

            string[] valueNames = subKey.GetValueNames();

            if (IsAlreadySubscribedToDeviceEvent(valueNames, newValueName))
            {
                return;
            }

            subKey.SetValue(newValueName, string.Empty);
            subKey.Close(); 
        }

        /// <summary>
        /// Linear scan with ==, so names must match exactly, including case.
        /// </summary>
        private static bool IsAlreadySubscribedToDeviceEvent(string[] valueNames, string newValueName)
        {
            foreach (string valueName in valueNames)
            {
                if (valueName == newValueName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the default action in Windows Explorer for "Take pictures" 
        /// </summary>
        public static bool SetAutoPlayHandlerAsDefaultActionForPictures()
        {
            return SetAutoPlayHandlerAsDefaultActionForMscEvent("ShowPicturesOnArrival");
        }

        /// <summary>
        /// Gives the "Take Pictures" event AutoPlay handling back to the operating system
        /// </summary>
        public static void ResetAutoPlayHandlerAsDefaultActionForPictures()
        {
            ResetAutoPlayHandlerAsDefaultActionForMscEvent("ShowPicturesOnArrival");
        }

        /// <summary>
        /// Sets the default action in Windows Explorer for "Play Video" 
        /// </summary>
        public static bool SetAutoPlayHandlerAsDefaultActionForVideoFiles()
        {
            return SetAutoPlayHandlerAsDefaultActionForMscEvent("PlayVideoFilesOnArrival");
        }

        /// <summary>
        /// Gives the "Play Video" event AutoPlay handling back to the operating system
        /// </summary>
        public static void ResetAutoPlayHandlerAsDefaultActionForVideoFiles()
        {
            ResetAutoPlayHandlerAsDefaultActionForMscEvent("PlayVideoFilesOnArrival");
        }

        /// <summary>
        /// Stores the handler name as the default value of two HKCU keys for this event, first the
        /// default selection and then the user-chosen handler. Each key is opened writable and
        /// created only when missing. Returns true on every path that doesn't throw; errors reach
        /// the caller.
        /// </summary>
        private static bool SetAutoPlayHandlerAsDefaultActionForMscEvent(string eventName)
        {
            var autoPlayHandlerKeyName = $@"{AutoPlayCurrentUserEventHandlersDefaultSelection}\{eventName}";
            var subKey = Registry.CurrentUser.OpenSubKey(autoPlayHandlerKeyName, true);
            if (subKey == null)
            {
                subKey = Registry.CurrentUser.CreateSubKey(autoPlayHandlerKeyName);
            }
            subKey.SetValue(string.Empty, AutoPlayHandlerName);
            subKey.Close();

            var userChosenExecuteHandlerKeyName = $@"{AutoPlayCurrentUserUserChosenExecuteHandlers}\{eventName}";
            var subKeyTwo = Registry.CurrentUser.OpenSubKey(userChosenExecuteHandlerKeyName, true);
            if (subKeyTwo == null)
            {
                subKeyTwo = Registry.CurrentUser.CreateSubKey(userChosenExecuteHandlerKeyName);
            }
            subKeyTwo.SetValue(string.Empty, AutoPlayHandlerName);
            subKeyTwo.Close();

            return true;
        }

        /// <summary>
        /// Reverses the Set method in the opposite order. The user-chosen key is checked first and
        /// deleted only if its default value still names the handler; otherwise the method stops
        /// and the default selection stays too. Example: if the user switched ShowPicturesOnArrival
        /// to another handler, the first check fails and neither key changes.
        /// </summary>
        private static void ResetAutoPlayHandlerAsDefaultActionForMscEvent(string eventName)
        {
            RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(AutoPlayCurrentUserUserChosenExecuteHandlers, true);
            RegistryKey subKey = baseKey.OpenSubKey(eventName);
            if (subKey == null)
            {
                return;
            }

            string autoPlayHandlerForEventName = (string)subKey.GetValue(string.Empty);
            if (autoPlayHandlerForEventName != AutoPlayHandlerName)
            {
                return;
            }

            subKey.Close();
            baseKey.DeleteSubKey(eventName);
            baseKey.Close();

            // Reached only after the user-chosen entry was removed; the default selection is
            // likewise deleted only while it still names the handler.
            baseKey = Registry.CurrentUser.OpenSubKey(AutoPlayCurrentUserEventHandlersDefaultSelection, true);
            subKey = baseKey.OpenSubKey(eventName);
            if (subKey == null)
            {
                return;
            }

            autoPlayHandlerForEventName = (string)subKey.GetValue(string.Empty);
            if (autoPlayHandlerForEventName != AutoPlayHandlerName)
            {
                return;
            }

            subKey.Close();
            baseKey.DeleteSubKey(eventName);
            baseKey.Close();
        }

        /// <summary>
        /// Writes three per-user records for one MTP device: the known-device entry, the default
        /// selection, then the user-chosen handler, which is created if missing and set to the
        /// handler name. Both helpers return true on every path that doesn't throw, so their
        /// failure branches here are not taken; exceptions reach the caller.
        /// </summary>
        public static void SetAutoPlayHandlerAsDefaultActionForMtpDeviceArrival(string hardwareId, string serialNumber, string cameraName)
        {
            if (!CreateCurrentUserKnownDeviceKeys(hardwareId, serialNumber, cameraName))
            {
                return;
            }

            if (!CreateCurrentUserEventHandlersDefaultSelection(hardwareId, serialNumber))
            {
                return;
            }

            string userChosenExecuteKeyName = $@"{AutoPlayCurrentUserUserChosenExecuteHandlers}\WpdDeviceHandler_USB#{hardwareId}#{serialNumber}";
            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(userChosenExecuteKeyName, true);
            if (subKey == null)
            {
                subKey = Registry.CurrentUser.CreateSubKey(userChosenExecuteKeyName);
            }

            subKey.SetValue(@"", AutoPlayHandlerName);
            subKey.Close();
        }

        /// <summary>
        /// If the known-device key exists, nothing is updated, not even the label. Otherwise it is
        /// created with a fixed container id, the icon path as an expandable string and the camera
        /// name as label, then EventHandlers\DeviceArrival gets the handler name as its default
        /// value.
        /// </summary>
        public static bool CreateCurrentUserKnownDeviceKeys(string hardwareId, string serialNumber, string cameraName)
        {
            var eventKeyName = $@"{AutoPlayCurrentUserKnowDevices}\WpdDeviceHandler_USB#{hardwareId}#{serialNumber}";
            var subKey = Registry.CurrentUser.OpenSubKey(eventKeyName);
            if (subKey != null)
            {
                return true;
            }

            RegistryKey deviceArrivalKeyName = Registry.CurrentUser.CreateSubKey(eventKeyName);
            deviceArrivalKeyName.SetValue(@"ContainerID", @"{9239D686-E989-561F-ABA7-56E39331FA81}");
            deviceArrivalKeyName.SetValue(@"Icon", AutoPlayJalteTorIconLocation, RegistryValueKind.ExpandString);
            deviceArrivalKeyName.SetValue(@"Label", cameraName);

            Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1}", eventKeyName, @"EventHandlers"));
            RegistryKey deviceArrivalSubKeyName = Registry.CurrentUser.CreateSubKey(string.Format(@"{0}\{1}", eventKeyName, @"EventHandlers\DeviceArrival"));
            deviceArrivalSubKeyName.SetValue(string.Empty, AutoPlayHandlerName);
            return true;
        }

        /// <summary>
        /// An existing default selection for the device is kept as it is, even if it names another
        /// handler; only a newly created key gets the handler name.
        /// </summary>
        public static bool CreateCurrentUserEventHandlersDefaultSelection(string hardwareId, string serialNumber)
        {
            var eventKeyName = $@"{AutoPlayCurrentUserEventHandlersDefaultSelection}\WpdDeviceHandler_USB#{hardwareId}#{serialNumber}";
            var subKey = Registry.CurrentUser.OpenSubKey(eventKeyName);
            if (subKey != null)
            {
                return true;
            }

            RegistryKey deviceArrivalKeyName = Registry.CurrentUser.CreateSubKey(eventKeyName);
            deviceArrivalKeyName.SetValue(string.Empty, AutoPlayHandlerName);            
            return true;
        }

        /// <summary>
        /// Same guarded removal as ResetAutoPlayHandlerAsDefaultActionForMscEvent, for the device
        /// name WpdDeviceHandler_USB#&lt;hardware id&gt;#&lt;serial&gt;: the user-chosen key first,
        /// then the default selection, each deleted only while it still names the handler. The
        /// known-device entry and the HKLM event lists are not touched.
        /// </summary>
        public static void ResetSetAutoPlayHandlerAsDefaultActionForMtpDeviceArrival(string hardwareId, string serialNumber)
        {
            string mtpDeviceName = $@"WpdDeviceHandler_USB#{hardwareId}#{serialNumber}";

            RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(AutoPlayCurrentUserUserChosenExecuteHandlers, true);
            RegistryKey subKey = baseKey.OpenSubKey(mtpDeviceName);
            if (subKey == null)
            {
                return;
            }

            var autoPlayHandlerName = (string)subKey.GetValue(string.Empty);
            if (autoPlayHandlerName != AutoPlayHandlerName)
            {
                return;
            }

            subKey.Close();
            baseKey.DeleteSubKey(mtpDeviceName);
            baseKey.Close();

            baseKey = Registry.CurrentUser.OpenSubKey(AutoPlayCurrentUserEventHandlersDefaultSelection, true);
            subKey = baseKey.OpenSubKey(mtpDeviceName);
            if (subKey == null)
            {
                return;
            }

            autoPlayHandlerName = (string)subKey.GetValue(string.Empty);
            if (autoPlayHandlerName != AutoPlayHandlerName)
            {
                return;
            }

            subKey.Close();
            baseKey.DeleteSubKey(mtpDeviceName);
            baseKey.Close();
        }
    }
}
