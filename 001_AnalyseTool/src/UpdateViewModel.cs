using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AnalyseTool.Services;
using AnalyseTool.Workers;
using SessionManager;

namespace AnalyseTool
{
    public class UpdateViewModel : INotifyPropertyChanged
    {
        private double _progressPercent;
        private bool _isIndeterminate;
        private string _phaseTitle = "Készülés…";
        private string _progressDetail;
        private string _extraInfo;
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public double ProgressPercent
        {
            get => _progressPercent;
            set
            {
                _progressPercent = value;
                OnPropertyChanged();
            }
        }

        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set
            {
                _isIndeterminate = value;
                OnPropertyChanged();
            }
        }

        public string PhaseTitle
        {
            get => _phaseTitle;
            set
            {
                _phaseTitle = value;
                OnPropertyChanged();
            }
        }

        public string ProgressDetail
        {
            get => _progressDetail;
            set
            {
                _progressDetail = value;
                OnPropertyChanged();
            }
        }

        public string ExtraInfo
        {
            get => _extraInfo;
            set
            {
                _extraInfo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// One token source per view model is never reset: once cancelled, a later RunAsync on the
        /// same instance would cancel immediately.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        public bool IsRunning { get; private set; }
        public ICommand CancelCommand { get; }

        public UpdateViewModel()
        {
            // Cancel can be executed only while IsRunning is true.
            CancelCommand = new RelayCommand(_ => _cts.Cancel(), _ => IsRunning);
            // The bound Cancel button re-reads CanExecute whenever IsRunning changes.
            PropertyChanged += (_, e) => { if (e.PropertyName == nameof(IsRunning)) ((RelayCommand)CancelCommand).RaiseCanExecuteChanged(); };
        }

        /// <summary>
        /// Aszinkron művelet, amely letölt egy verziófájlt és kicsomagolja, miközben
        /// frissíti a <see cref="ProgressPercent"/>, <see cref="IsIndeterminate"/> és
        /// <see cref="PhaseTitle"/> tulajdonságokat.
        /// </summary>
        /// <param name="sess">A letöltéshez használt session.</param>
        /// <param name="versionId">A letöltendő verziófájl azonosítója.</param>
        /// <param name="saveZipPath">A letöltött ZIP fájl elérési útja.</param>
        /// <param name="extractDir">A ZIP kicsomagolásának célkönyvtára.</param>
        /// <returns>Az <see cref="UpdateResult"/> példány, amely tartalmazza a művelet sikerességi státuszát.</returns>
        public async Task<UpdateResult> RunAsync(Session sess, int versionId, string saveZipPath, string extractDir)
        {
            var result = new UpdateResult { ZipPath = saveZipPath, ExtractDir = extractDir };
            try
            {
                // IsRunning has no notifying setter, so the change is raised by hand. The Cancel
                // button's state depends on it.
                IsRunning = true;
                OnPropertyChanged(nameof(IsRunning));
                PhaseTitle = "Letöltés…";
                // A letöltés most már determinált
                IsIndeterminate = false;
                ProgressPercent = 0;
                ProgressDetail = "";
                ExtraInfo = "";

                // Letöltés
                var dlProgress = new Progress<DownloadProgressInfo>(p =>
                {
                    ProgressPercent = p.Percent;
                    // An unknown total is shown as "0 B".
                    ProgressDetail = $"{FormatBytes(p.BytesReceived)} / {FormatBytes(p.TotalBytes ?? 0)}";
                    // kiegészítő sor: csak a sebességet adjuk ki
                    ExtraInfo = p.RateBytesPerSec.HasValue ? FormatBytes((long)p.RateBytesPerSec.Value) + "/s" : "";
                });

                await sess.DownloadVersionFileAsync(versionId, saveZipPath, "", _cts.Token, dlProgress);

                // Kicsomagolás (Determinate, végig)
                PhaseTitle = "Kicsomagolás…";
                ProgressPercent = 0;
                ProgressDetail = "";
                ExtraInfo = "";

                await ZipExtractor.ExtractWithProgressAsync(
                    zipPath: saveZipPath,
                    targetDir: extractDir,
                    cancel: _cts.Token,
                    onProgress: (cur, total, entry) =>
                    {
                        // A zero total shows 0% instead of dividing by zero; 512 of 2048 bytes
                        // gives 25.
                        ProgressPercent = total > 0 ? (cur * 100.0 / total) : 0;
                        ProgressDetail = $"{FormatBytes(cur)} / {FormatBytes(total)}";
                        // kiírjuk az aktuális fájl nevét
                        ExtraInfo = entry;
                    }
                );

                PhaseTitle = "Kész!";
                ProgressDetail = "A letöltés és a kicsomagolás befejeződött.";
                ExtraInfo = "";
                result.Success = true;
                return result;
            }
            catch (OperationCanceledException)
            {
                // Canceled is set before the rethrow, so the finally block raises Completed with
                // it. The exception then reaches the caller. Other errors are returned in the
                // result instead.
                result.Canceled = true;
                PhaseTitle = "Megszakítva";
                throw;
            }
            catch (Exception ex)
            {
                // Failures other than cancellation are not thrown; the caller reads them from
                // Error.
                result.Error = ex;
                PhaseTitle = "Hiba";
                ProgressDetail = ex.Message;
                return result;
            }
            finally
            {
                IsRunning = false;
                OnPropertyChanged(nameof(IsRunning));
                // eseményben visszaadjuk
                try
                {
                    // Completed is raised on every path: success, error and cancellation.
                    Completed?.Invoke(this, result);
                }
                catch (Exception ex)
                {
                    // A failing handler, e.g. the updater not starting, is shown like any other error.
                    PhaseTitle = "Hiba";
                    ProgressDetail = ex.Message;
                }
            }
        }

        /// <summary>
        /// Divides by 1024 up to GB: 1536 gives "1.5 KB", and 5 TB gives "5120 GB". Negative values
        /// stay in B.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double size = bytes;
            int i = 0;
            while (size >= 1024 && i < units.Length - 1)
            {
                size /= 1024;
                i++;
            }

            return $"{size:0.##} {units[i]}";
        }

        /// <summary>
        /// Esemény, amely akkor kerül aktiválásra, ha a <see cref="RunAsync"/> aszinkron művelet befejeződik.
        /// A hívó oldal innen tudja lekérdezni a frissítés sikerességét és egyéb kimeneti adatokat.
        /// </summary>
        public event EventHandler<UpdateResult> Completed;
    }
}
