namespace WellaRen
{
    /// <summary>
    /// Where a device is in the import; ImportController moves it from one state to the next.
    /// </summary>
    public enum DeviceState
    {
        Disconnected,
        Connected,
        Searching,
        SearchingCanceled,
        NoFiles,
        Copying,
        CopyingCanceled,
        Interrupted,
        DeleteOrKeep,
        Deleting,
        DoneImporting
    }
}
