using System.IO;
using System.Windows;
using AnalyseTool.Services;
using AnalyseTool.Workers;

namespace AnalyseTool
{
    public partial class UpdateWindow : Window
    {
        /// <summary>
        /// Létrehoz egy új UpdateWindow példányt, és elindítja a megadott verziófájl frissítését.
        /// </summary>
        /// <param name="versionId">A letöltendő verziófájl azonosítója.</param>
        /// <remarks>
        /// A konstruktor inicializálja az ablakot és a <see cref="DownloadUpdate(int)"/> metódust,
        /// amely elkezdi a frissítés folyamatát. A DataContext-hez hozzárendel egy <see cref="UpdateViewModel"/> példányt,
        /// amely kezeli a letöltés és kicsomagolás allapotat.
        /// </remarks>
        public UpdateWindow(int versionId)
        {
            InitializeComponent();
            // The update starts inside the constructor, before the window is shown.
            DownloadUpdate(versionId);
        }

        /// <summary>
        /// Lefuttatja a frissítést: beállítja a DataContextet, majd lefuttatja <see cref="UpdateViewModel.RunAsync"/>-et,
        /// és sikeres befejezés után elindítja a kicsomagolt Updatert.
        /// </summary>
        /// <param name="id">A letöltendő verziófájl azonosítója.</param>
        private void DownloadUpdate(int id)
        {
            var vm = new UpdateViewModel();
            // Subscribed before RunAsync starts, so Completed is not raised before a handler
            // exists.
            vm.Completed += (_, r) =>
            {
                if (r.Success)
                {
                    // Keresd ki a frissítő exe-t és indítsd
                    var updaterPath = Path.Combine(r.ExtractDir, "Updater.exe");
                    if (File.Exists(updaterPath))
                    {
                        var psi = new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = updaterPath,
                            Arguments =
                                $"--target=\"{ApplicationDirectories.CurrentAppPath}\" --new=\"{r.ExtractDir}\" --cleanup=\"{r.ExtractDir}\" --launchArgs=\"--updated\"",
                            UseShellExecute = false,
                            CreateNoWindow = false
                        };
                        System.Diagnostics.Process.Start(psi);
                    }
                    else
                    {
                        MessageBox.Show("Updater.exe vagy új EXE nem található a kicsomagolt mappában.");
                    }
                }
                else if (!r.Canceled)
                {
                    MessageBox.Show("Hiba a frissítés során:\n" + r.Error);
                }
            };

            DataContext = vm;

            // The ZIP is saved inside the same folder it is extracted into.
            var zipPath = Path.Combine(ApplicationDirectories.AppDataFolder, ApplicationDirectories.AppUpdateDirectory,
                "update.zip");
            var extractDir = Path.Combine(ApplicationDirectories.AppDataFolder,
                ApplicationDirectories.AppUpdateDirectory);
            // The returned task is not awaited; the constructor returns while the download runs,
            // and results arrive through Completed.
            vm.RunAsync(SessionHelper.GetSession, id, zipPath, extractDir);
        }
    }
}
