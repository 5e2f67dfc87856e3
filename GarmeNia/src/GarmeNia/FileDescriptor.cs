namespace GarmeNia
{
    /// <summary>
    /// One file FileMatcher has found: where it is, how deep below the search folder, what its
    /// MP4 header says (size, timestamp, duration), and the series and partner the matching links
    /// it to.
    /// </summary>
    public class FileDescriptor
    {
        public string sFileName;
        public string sDirectory;
        public int iLevel;
        public int iWidth;
        public int iHeight;
        public uint uiTimeStamp;
        /// <summary>
        /// Seconds.
        /// </summary>
        public float fDuration;
        /// <summary>
        /// Set when the folder follows the "100G3D_L"/"100G3D_R" naming.
        /// </summary>
        public bool bBawaNaming;
        public int iTimeGap;
        public uint uiSeries;
        public FileDescriptor Match;
        public int iMatchLevel;
    }
}
