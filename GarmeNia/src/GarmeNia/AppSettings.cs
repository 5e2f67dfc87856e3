using System.Windows;

namespace GarmeNia
{
    /// <summary>
    /// The editor's settings, kept as JSON in %APPDATA%\JalteTor\appsettings. MainWindow writes
    /// and reads the whole object (SaveApplicationSettings, LoadApplicationSettings); ExportWindow,
    /// ExportStillWindow, SettingsWindow and PreferencesWindow read or edit it. The initial values
    /// are the ones a first start, with no file yet, runs with.
    /// </summary>
    public class AppSettings
    {
        // Preferences: 0 is Basic and 1 Advanced. UILevelLast is the level the GUI was last built for.
        public int UILevel = 0;
        public int UILevelLast = 0;
        /// <summary>
        /// Auto-save interval in milliseconds; 0 turns auto-save off.
        /// </summary>
        public int autoSaveTimerInterval = 0;

        public string[] recentProjects = new string[0];

        public double windowWidth;
        public double windowHeight;
        public double windowLeft;
        public double windowTop;
        public WindowState windowState = WindowState.Normal;
        public double rightColumnWidth = 380.0;
        public double globalControlsHeight;
        public double presetsHeight;

        public string importInputDirectory;
        public string editInputDirectory;
        public string exportOutputDirectory;
        public string outputDirectory;

        public int qualityIndex;
        public bool confirmReset = true;
        public Settings muxSettings = new Settings();
        public ExportVideoSettings exportVideoSettings = new ExportVideoSettings();
        public ExportStillSettings exportStillSettings = new ExportStillSettings();

        public bool expandVF;
        public bool expandAF;
        public bool expandWS;
        public bool expandWB;
        public bool expandPR;
        public bool expandFR;
        public bool expand3D;
        public bool expandLK;
        public double volume;

        public bool launchWindow;
        public bool templateBrowser = true;
        public bool templateTutorial = true;
        public bool importTutorial = true;
        public bool gdaPrompt = true;
        public bool SwapEyesInteral;
        public bool SwapEyesExternal;
    }
}
