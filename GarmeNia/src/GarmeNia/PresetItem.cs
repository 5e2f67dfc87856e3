using System.Windows.Media;

namespace GarmeNia
{
    /// <summary>
    /// An entry of the presets list: its name and its thumbnail. Properties, so the list's item
    /// template can bind to them.
    /// </summary>
    public class PresetItem
    {
        public string presetName { get; set; }
        public ImageSource thumbnailSource { get; set; }
    }
}
