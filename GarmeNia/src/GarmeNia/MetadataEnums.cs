namespace GarmeNia
{
    /// <summary>
    /// How the two eyes of a stereo clip are mixed for display (global.channelMix). The anaglyph
    /// mixes start at 16; UpdateOverrideMetadata gives the right eye its own ghost-bust value only
    /// for those.
    /// </summary>
    public enum ChannelMix
    {
        CF_CHANNEL_MIX_COLOR = 0,
        CF_CHANNEL_MIX_MONO = 1,
        CF_CHANNEL_MIX_SUB_ABSOLUTE_COLOR = 2,
        CF_CHANNEL_MIX_SUB_ABSOLUTE_MONO = 3,
        CF_CHANNEL_MIX_DIFFERENCE_RL = 4,
        CF_CHANNEL_MIX_DIFFERENCE_LR = 5,
        CF_CHANNEL_MIX_ONION_RL = 6,
        CF_CHANNEL_MIX_ONION_LR = 7,
        CF_CHANNEL_MIX_ANAGLYPH_RC = 16,
        CF_CHANNEL_MIX_ANAGLYPH_GREY = 17,
        CF_CHANNEL_ANAGLYPH_AMBER = 18,
        CF_CHANNEL_MIX_ANAGLYPH_ORANGEBLUE = 19,
        CF_CHANNEL_MIX_ANAGLYPH_GREEN = 20,
        CF_CHANNEL_MIX_ANAGLYPH_MONO_DUBOIS = 21,
        CF_CHANNEL_MIX_ANAGLYPH_MONO_TRIOPTICON = 22
    }

    /// <summary>
    /// Playlist type codes of the asset-editing entries, as the engine's GetType() returns them
    /// (10 video, 11 title, 12 title on the storyboard track, 13 solid colour, 14 image,
    /// 15 audio, 17 transition). Constants, so they can label a switch on that int.
    /// </summary>
    public static class EntryType
    {
        public const int VideoSourceFixedLength = 10;
        public const int VisualTextMarqueeSourceVariable = 11;
        public const int VisualPathMarqueeSourceVariable = 12;
        public const int VisualColorGeneratorVariable = 13;
        public const int VisualImageSourceVariable = 14;
        public const int AudioSource = 15;
        public const int Transition = 17;
    }

    /// <summary>
    /// Bits of ClipMetadata.flipMask. UpdateMetadata sets 0x10/0x20 for channel 0, 0x01/0x02 for
    /// channel 1 and 0x04/0x08 for channel 2, so H and V hold the horizontal and the vertical bit
    /// of every channel.
    /// </summary>
    public static class flipbits
    {
        public const int flipbitsNOWAY = 0;
        public const int H = 0x01 | 0x04 | 0x10;
        public const int V = 0x02 | 0x08 | 0x20;
    }

    /// <summary>
    /// Lens correction modes of Settings.lensCorrectMode (0 is off).
    /// </summary>
    public static class LensCorrection
    {
        public const int LENSCORRECT_OFF = 0;
    }

    /// <summary>
    /// Direction handed to the engine when stepping to the next or previous speed keyframe.
    /// </summary>
    public enum MoveKeyframeDirection
    {
        REVERSE = -1,
        FORWARD = 1
    }

    public enum RestoreType
    {
        Undo,
        Redo
    }
}
