namespace GarmeNia
{
    /// <summary>
    /// Settings that apply to every clip, kept in override.colr (UpdateOverrideMetadata and
    /// LoadOverrideMetadata): eye and mix selection, colour space, split point, ghost busting,
    /// and the overlay tools (0 waveform, 1 histogram, 2 vectorscope, 3 grid).
    /// </summary>
    public class GlobalMetadata
    {
        public int channelActive = 0;
        public int channelMix = (int)ChannelMix.CF_CHANNEL_MIX_COLOR;
        public int channelMixVal = 0;
        public int decoderFilters = 0;
        public int colorSpace = 0;
        public float splitPoint = 0.0f;

        public bool tools = false;
        public bool overlay = false;

        // Ghost busting: percentages, and the same scaled to 0-65535 as written to the file.
        public double LeftBustValue = 0.0;
        public double RightBustValue = 0.0;
        public int channelGhostBustLeftVal = 0;
        public int channelGhostBustRightVal = 0;

        // Safe area ratios times 200, as loaded from DISPLAY_OVERLAY_SAFE.
        public uint overlaySafeXValue = 1;
        public uint overlaySafeYValue = 1;

        // Tool placement is a sum of one vertical and one horizontal flag.
        public uint PLACE_LEFT = 0x01;
        public uint PLACE_RIGHT = 0x02;
        public uint PLACE_TOP = 0x10;
        public uint PLACE_BOTTOM = 0x20;

        public int max_tools = 4;
        public bool[] toolActive;
        public int[] toolAlpha;
        public int[] toolSize;
        public uint[] toolPlacement;

        public GlobalMetadata()
        {
            toolActive = new bool[max_tools];
            toolAlpha = new int[max_tools];
            toolSize = new int[max_tools];
            toolPlacement = new uint[max_tools];
            for (int i = 0; i < max_tools; i++)
            {
                toolAlpha[i] = 80;
                toolSize[i] = 50;
                toolPlacement[i] = PLACE_BOTTOM | PLACE_LEFT;
            }
        }
    }

    /// <summary>
    /// Values of the clip properties ClipMetadata.clipChannels, sourceType and preformat3D.
    /// </summary>
    public static class GlobalMeta
    {
        public static class GlobalMetaPropertiesInputFrameFormat
        {
            public const int GM_STEREO_SBS = 2;
        }

        public static class GlobalMetaPropertiesSourceType
        {
            public const int GM_RAW = 2;
        }

        /// <summary>
        /// UpdateMetadata stores 0, 2 and 1 for preformat combo entries 0, 1 and 2, and
        /// UpdateEditUI maps NO_PREFORMAT, OU_HALF and SBS_HALF back to entries 0, 1 and 2.
        /// </summary>
        public static class GlobalMetaConstants
        {
            public const int NO_PREFORMAT = 0;
            public const int SBS_HALF = 1;
            public const int OU_HALF = 2;
        }
    }
}
