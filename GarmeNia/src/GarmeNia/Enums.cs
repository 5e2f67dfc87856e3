namespace GarmeNia
{
    /// <summary>
    /// What an edit bin item holds. EditItem writes the value as a number into the project file,
    /// so the order must stay.
    /// </summary>
    public enum EditItemType
    {
        Video,
        Audio,
        Title,
        TypeUnknown,
    };

    /// <summary>
    /// Container of a conversion. The numbers are stored (.AVI=0, .MOV=1).
    /// </summary>
    public enum FileFormat
    {
        F_AVI = 0,
        F_MOV = 1,
    };

    /// <summary>
    /// The export presets of ExportWindow. The names are sent to analytics as they are.
    /// </summary>
    public enum ExportVideoPreset
    {
        YouTube,
        Vimeo,
        MobileDevice,
        HD720p,
        HD1080p,
        UHD4K,
        Archive,
        Custom,
    };

    /// <summary>
    /// Still export sizes (480, 720, 1080 lines high, or the source size). ExportStillWindow
    /// compares against 0 for Small.
    /// </summary>
    public enum ExportStillPreset
    {
        Small = 0,
        Medium,
        Large,
        Actual,
    };

    /// <summary>
    /// Whether the player shows a clip from the source bin or the storyboard.
    /// </summary>
    public enum ActiveClipType
    {
        T_SOURCE_CLIP,
        T_STORYBOARD,
    };

    /// <summary>
    /// Kinds of asset being edited, compared against the type code the engine's GetType() returns:
    /// 10 fixed-length video, 11 title, 12 title on the storyboard track, 13 solid colour,
    /// 15 fixed-length audio, 16 variable-length audio (silence), 17 transition.
    /// </summary>
    public enum PlaylistType
    {
        NULL = 0,
        GOMF = 10,
        TITLE_ROLL = 11,
        TITLE_POSTROLL = 12,
        TITLE = 13,
        GARMENIA_LIGHTROOM = 15,
        GARMENIA_LIGHTROOM_LOOPING = 16,
        TRANSITION = 17,
    };

    /// <summary>
    /// Items of the edit room's template combo box, in their order; compared with SelectedIndex.
    /// </summary>
    public enum TemplateComboBoxIndeces
    {
        NoTemplate = 0,
        TitleTemplate,
    };

    /// <summary>
    /// The analytics events AnalyticsManager sends; AnalyticsEvent carries one with its parameters.
    /// </summary>
    public enum AnalyticsEventType
    {
        AppStart,
        AppFinished,
        NewInstall,
        Reinstall,
        ExportStart,
        ExportCancel,
        ExportComplete,
        StudioImportConversion,
        StudioFishEyeOptIn,
    };
}

namespace VelsaDex
{
    /// <summary>
    /// What the player and the source temporal control show: the storyboard (program), the asset
    /// being edited (source) or a source bin item. MainWindow hands the number to the engine.
    /// </summary>
    public enum MonitorState
    {
        Program = 0,
        Source = 1,
        SourceBin = 2,
    };

    /// <summary>
    /// Restriction of an entry taken from a locked template. The engine writes it as an int, and
    /// 0 means none. Only None and ReplacementOptional leave trimming free.
    /// </summary>
    public enum TemplateRestriction : int
    {
        None = 0,
        ReplacementOptional,
    };
}
