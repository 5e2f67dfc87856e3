namespace Microsoft.Shell
{
    /// <summary>
    /// Window messages handled by the programs.
    /// </summary>
    internal enum WM
    {
        /// <summary>
        /// A device was added or removed, or the hardware configuration changed.
        /// </summary>
        DEVICECHANGE = 0x0219,
    }
}
