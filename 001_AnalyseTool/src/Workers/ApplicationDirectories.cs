using System;
using System.IO;

namespace AnalyseTool.Workers
{
    /// <summary>
    /// The folders and files of the application. What it writes lives under the user's roaming
    /// AppData\AnalyseTool, the folder the debug tool's storage also uses.
    /// </summary>
    public static class ApplicationDirectories
    {
        public static string AppDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AnalyseTool");

        /// <summary>A sub-folder name; its users join it with AppDataFolder.</summary>
        public static string AppUpdateDirectory => "Update";

        /// <summary>The folder the running program was started from, without a trailing separator.</summary>
        public static string CurrentAppPath => Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

        public static string NativeResourcesDirectory => Path.Combine(AppDataFolder, "NativeResources");

        public static string SettingsFilePath => Path.Combine(AppDataFolder, "settings.json");

        /// <summary>The XML settings file of earlier versions, imported once and then deleted.</summary>
        public static string OldSettingsFilePath => Path.Combine(AppDataFolder, "Settings.xml");
    }
}
