using System.Windows.Media.Imaging;

namespace GarmeNia
{
    /// <summary>
    /// A metadata preset (*.gpcfsp, the JSON of SerialMetadataPresetItem) in the presets list,
    /// with a thumbnail of the current clip frame graded by the preset. PresetsUpdater builds
    /// these on its worker thread.
    /// </summary>
    public class MetadataPresetItem : PresetItem
    {
        public string presetPath;
        private SerialMetadataPresetItem serialized;

        public MetadataPresetItem(string presetFile)
        {
            presetPath = presetFile;
            serialized = new SerialMetadataPresetItem(presetFile);
            presetName = serialized.presetName;
        }

        public SerialMetadataPresetItem Serialized()
        {
            return serialized;
        }

        /// <summary>
        /// Thumbnail of the frame with the preset applied over the default grade.
        /// </summary>
        public void SetVideoFile(string path, uint frame)
        {
            SetVideoFile(path, frame, new ClipMetadata());
        }

        /// <summary>
        /// Thumbnail of the frame with the preset applied over a copy of the given grade; the
        /// grade itself is left as it is.
        /// </summary>
        public void SetVideoFile(string path, uint frame, ClipMetadata metadata)
        {
            if (path == null)
                return;

            ClipMetadata graded = (ClipMetadata)metadata.Clone();
            graded.ApplyPreset(serialized);
            byte[] data = graded.ToByteArray();

            BitmapSource thumbnail = Utils.Get8BitBGRAThumbnail(path, frame, 240, 135, ref data);
            // Made on the presets thread and shown by the list on the UI thread.
            if (thumbnail != null && thumbnail.CanFreeze)
                thumbnail.Freeze();
            thumbnailSource = thumbnail;
        }
    }
}
