using System.IO;

namespace AnalyseTool.Workers
{
    public class DirectoryManager
    {
        /// <summary>Creates the application's folders when they are missing.</summary>
        public void StartUpDirectory()
        {
            Directory.CreateDirectory(ApplicationDirectories.AppDataFolder);
            Directory.CreateDirectory(ApplicationDirectories.NativeResourcesDirectory);
        }

        /// <summary>
        /// False when the application's data folder is missing. The location tells whether the
        /// program runs straight from the root of a drive or share, where it may not run.
        /// </summary>
        public bool CheckDirectoryLocation(out DirectoryLocation location)
        {
            var appDir = ApplicationDirectories.CurrentAppPath;
            location = new DirectoryLocation { IsHostedRoot = Path.TrimEndingDirectorySeparator(Path.GetPathRoot(appDir) ?? "") == appDir };
            return Directory.Exists(ApplicationDirectories.AppDataFolder);
        }
    }

    public class DirectoryLocation
    {
        public bool IsHostedRoot { get; set; }
    }
}
