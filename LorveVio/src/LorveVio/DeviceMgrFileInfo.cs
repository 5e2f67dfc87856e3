/*
 * Plain data holder pairing a source and destination name with a creation time and size.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace LorveVio
{
    public class DeviceMgrFileInfo
    {
        public string SourceName;
        public string DestinationName;
        public DateTime CreationTime;
        /// <summary>
        /// Stored as an int, so it cannot hold sizes above 2,147,483,647 bytes.
        /// </summary>
        public int SizeBytes;
    }

}
