namespace WellaRen
{
    /// <summary>
    /// What kind of device an event or a Device is; Unknown devices are ignored.
    /// </summary>
    public enum DeviceType
    {
        Unknown,
        MtpCamera,
        MscCamera,
        MscCard,
        CameraNoMemoryCard,
        JalteTorClass
    }
}
