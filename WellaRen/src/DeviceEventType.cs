namespace WellaRen
{
    public enum DeviceEventType
    {
        DeviceArrival,
        DeviceDeparture
    }

    /// <summary>
    /// Receives each device event from UsbListener.
    /// </summary>
    internal delegate void DeviceEventDelegate(DeviceEventDescriptor deviceEvent);
}
