// JalteTorFirmwareUpdaterNamespace.JalteTorFirmwareUpdater: the parts of the camera updater library
// that the editor calls. UnmanagedWin32 is a replacement that calls user32 for real; the WiFi BacPac
// is a device, so JalteTorWiFiBacPac is a plain stand-in that keeps the SSID, password and mode it
// is given and talks to no device.
using System.Runtime.InteropServices;

namespace JalteTorFirmwareUpdaterNamespace
{
    public class JalteTorFirmwareUpdater
    {
        public static class UnmanagedWin32
        {
            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int RegisterWindowMessage(string lpString);
        }

        public class JalteTorWiFiBacPac
        {
            public string serialNumber = "";

            private string ssid = "";
            private string password = "";
            private int mode;

            public string GetBacPacSSID()
            {
                return ssid;
            }

            public string GetBacPacPassword()
            {
                return password;
            }

            public int GetBacPacMode()
            {
                return mode;
            }

            public void UpdateSSIDandPassword(string newSSID, string newPassword, int newMode)
            {
                ssid = newSSID;
                password = newPassword;
                mode = newMode;
            }
        }
    }
}
