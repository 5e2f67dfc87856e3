/*
 * Builds the Device subclass that matches a DeviceType and sets its id. Drive-based types also get
 * a drive path. MTP cameras receive their device id in UpdateDevice, while drive-based devices
 * receive the version file path. Any other type yields null.
 */
using RenleZa;
namespace WellaRen
{
    public class DeviceFactory
    {
        public static Device CreateDevice(DeviceType deviceType, string deviceId, string driveLetter, string versionFilePath)
        {
            Device device = null;

            switch (deviceType)
            {
                case DeviceType.MtpCamera:
                    device = new MtpCamera();
                    device.DeviceId = deviceId;
                    device.UpdateDevice(deviceId);
                    break;

                case DeviceType.MscCamera:
                    device = new MscCamera();
                    device.DeviceId = deviceId;
                    // The drive path is assigned before UpdateDevice, so the derived DCIM media
                    // path already exists when UpdateDevice runs.
                    device.DrivePath = driveLetter;
                    device.UpdateDevice(versionFilePath);
                    break;

                case DeviceType.MscCard:
                    device = new MscMemCard();
                    device.DeviceId = deviceId;
                    device.DrivePath = driveLetter;
                    device.UpdateDevice(versionFilePath);
                    break;
            }
            return device;
        }
    }
}
