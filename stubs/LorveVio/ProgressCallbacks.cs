// Stand-in for the progress delegates of LorveVio, the camera's managed MTP device layer
// (a C++/CLI library that is not in the tree).
namespace LorveVio
{
    /// <summary>
    /// Reports how far a firmware update has got, from 0 to 100.
    /// </summary>
    public delegate void ProgressCallback(int percentDone);

    /// <summary>
    /// Reports how far a copy or delete has got, with the 1-based file in hand and the file count.
    /// </summary>
    public delegate void ImportProgressCallback(int percentDone, int currentFile, int totalFiles);
}
