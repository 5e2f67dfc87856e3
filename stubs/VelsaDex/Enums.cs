// Stands in for the video engine (VelsaDex CFMediaPlayer): its enums and type codes, only those the editor uses.
// The playlist type codes agree with the literals the editor switches on (10 video, 11 title, 12 title on
// the storyboard track, 13 solid colour, 14 still, 15 audio, 16 silence, 17 transition).
namespace VelsaDex
{
    /// <summary>Type codes returned by the playlists' GetType(); constants so they work as case labels.</summary>
    public static class CFMediaPlayerPlayListPrimitiveTypeDefinitions
    {
        public const int StoryboardSourceVisualFixedLengthProperVideoPrimitive = 10;
        public const int StoryboardSourceVisualVariableLengthTitleProperVideoPrimitive = 11;
        public const int StoryboardSourceVisualVariableLengthTitleOnStoryboardTrackPrimitive = 12;
        public const int StoryboardSourceVisualVariableLengthSolidColorPrimitive = 13;
        public const int StoryboardSourceVisualVariableLengthStillPrimitive = 14;
        public const int StoryboardSourceAudibleFixedLengthProperAudioPrimitive = 15;
        public const int StoryboardSourceAudibleVariableLengthSilencePrimitive = 16;
        public const int StoryboardTransitionVisualVariableLengthMixCrossfadePrimitive = 17;
        public const int StoryboardTransitionVisualFixedLengthMixCrossfadePrimitive = 18;
        public const int StoryboardSourceVisualsModulatorWithNativeGeometriesUserUpdateablePrimitive = 19;
        public const int Storyboard = 1;
    }

    /// <summary>Layer codes, the same numbers as the type codes above.</summary>
    public static class CFMediaPlayerPlayListLayerType
    {
        public const int T_STORYBOARD_SOURCE_VISUAL_VIDEO = CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualFixedLengthProperVideoPrimitive;
        public const int T_STORYBOARD_SOURCE_AUDIBLE_AUDIO = CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceAudibleFixedLengthProperAudioPrimitive;
    }

    public enum CFMediaPlayerPlayListAssetEditingType
    {
        Text = 2,
        StoryboardSourceVisualTitle = CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleProperVideoPrimitive,
        StoryboardSourceVisualTitleOnStoryboardTrack = CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualVariableLengthTitleOnStoryboardTrackPrimitive
    }

    /// <summary>Playlist kinds as the undo states record them; the editor casts GetType() codes to it.</summary>
    public enum PlayListType
    {
        None = 0,
        AssetEditingStoryboardSourceVideo = CFMediaPlayerPlayListPrimitiveTypeDefinitions.StoryboardSourceVisualFixedLengthProperVideoPrimitive
    }

    public enum CFMediaPlayerPlayListManagedErrorCode
    {
        NoError = 0,
        Failure = 1
    }

    public enum CFMediaPlayerRenderRequirements
    {
        UserDefined = 0,
        ExplicitCodecSettingLeftEye,
        ExplicitCodecSettingSideBySide,
        ExplicitCodecSettingOverUnder,
        ExplicitCodecSettingAnaglyphRedCyan,
        DualFrame3D
    }

    public enum RenderResolution
    {
        FullRes = 0
    }

    public enum RenderQuality
    {
        Nearest = 0,
        Bilinear = 1
    }

    public enum ColorSpace
    {
        BGRA = 0
    }

    public enum PixelFormat
    {
        GreyScale = 0
    }

    public enum Endian
    {
        Little = 0
    }

    /// <summary>Display types; the secondary-screen combo box index is cast to the gpVisualizer* members.</summary>
    public enum OpenGLPlayerTypes
    {
        None = 0,
        gpVisualizerTypeNone = 0,
        gpVisualizerTypeRaw,
        gpVisualizerTypeRawLetterbox,
        gpVisualizerTypeRawLetterboxZoom,
        gpVisualizerTypeStereoSeparate,
        gpVisualizerTypeStereoInterleaved,
        gpVisualizerTypeStereoSideBySide,
        Standard2D,
        PassiveInterlacedHorizontal3D,
        ActivePageFlip3D
    }

    public enum CFMediaPlayerVisualizerOpenGLWindowPlacementOptions
    {
        PrimaryFullscreen = 0,
        SecondaryFullscreen = 1
    }

    /// <summary>Playback resolution passed to CFMediaPlayerManaged.SetResolution as a number.</summary>
    public enum PBQuality
    {
        Full = 1,
        Half = 2,
        Third = 3,
        Preview = 4
    }

    public enum ChannelActive
    {
        CF_CHANNEL_LEFT = 1,
        CF_CHANNEL_RIGHT = 2,
        CF_CHANNEL_STEREO = 3
    }

    public enum LUI_RESULT_TYPE
    {
        LUI_RESULT_TYPE_OK = 0
    }

    public enum CBTimePointFormat
    {
        EG_TIME_POINT_FORMAT_TIMECODE = 2
    }

    public static class CFMediaPlayerConstantsManaged
    {
        public const uint CFMEDIAPLAYER_CONSTANTS_IMAGE_FORMAT_ID_8_BIT_BGRA_INTERLEAVED = 1;
        public const uint CFMEDIAPLAYER_CONSTANTS_IMAGE_FLAG_GLOBAL_PLAYER_SHARED_BUFFER = 1;
    }
}
