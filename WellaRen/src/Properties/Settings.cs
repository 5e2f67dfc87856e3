using System;
using System.Configuration;

namespace WellaRen.Properties
{
    /// <summary>
    /// The importer's user settings, kept per user by the configuration system.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Empty until a save location is chosen; the import then asks for one.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string SaveLocation
        {
            get { return ((string)(this["SaveLocation"])); }
            set { this["SaveLocation"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool UseWellaRen
        {
            get { return ((bool)(this["UseWellaRen"])); }
            set { this["UseWellaRen"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool ShowMediaInStudio
        {
            get { return ((bool)(this["ShowMediaInStudio"])); }
            set { this["ShowMediaInStudio"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        public bool AutoSyncTime
        {
            get { return ((bool)(this["AutoSyncTime"])); }
            set { this["AutoSyncTime"] = value; }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool DeleteCameraFiles
        {
            get { return ((bool)(this["DeleteCameraFiles"])); }
            set { this["DeleteCameraFiles"] = value; }
        }

        /// <summary>
        /// Long past by default, so the first start downloads the firmware catalog.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("2000-01-01T00:00:00")]
        public DateTime LastFirmwareCheck
        {
            get { return ((DateTime)(this["LastFirmwareCheck"])); }
            set { this["LastFirmwareCheck"] = value; }
        }

        /// <summary>
        /// "Verbose" logs everything, "None" nothing, any other value warnings and errors.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("Normal")]
        public string LogLevel
        {
            get { return ((string)(this["LogLevel"])); }
            set { this["LogLevel"] = value; }
        }
    }
}
