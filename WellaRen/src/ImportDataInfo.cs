using System.Collections.Generic;

namespace WellaRen
{
    /// <summary>
    /// What a device's search found and how far its copy has got.
    /// </summary>
    public class ImportDataInfo
    {
        public ImportDataInfo()
        {
            FilesTotalVideos = new List<string>();
            FilesTotalPictures = new List<string>();
            Files = new Dictionary<string, string>();
        }

        /// <summary>
        /// Every file to import, so the count follows the map as the search fills it.
        /// </summary>
        public int FilesTotal
        {
            get { return Files.Count; }
        }

        public List<string> FilesTotalVideos { get; set; }
        public List<string> FilesTotalPictures { get; set; }

        /// <summary>
        /// Target path to source path.
        /// </summary>
        public Dictionary<string, string> Files { get; set; }

        public long BytesTotal { get; set; }
        public long BytesTotalProgress { get; set; }
        public long CurrentFileBytesProgress { get; set; }
        public string CurrentFileName { get; set; }
    }
}
