/*
 * Checks whether the WebView2 runtime can be found and, if not, downloads the bootstrapper into a
 * caller-given folder, runs it silently, waits for it to exit and checks again. Download and
 * installer failures are caught and returned as a WebView2InstallResult with Success false and a
 * message, while both success outcomes carry no message.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace AnalyseTool.Services
{
    public static class WebView2RuntimeInstaller
    {
        private const string BOOTSTRAPPER_DOWNLOAD_URL = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";

        /// <summary>
        /// Any non-blank version string counts as available, and any exception from the lookup maps
        /// to false.
        /// </summary>
        public static bool IsRuntimeAvailable()
        {
            try
            {
                return !string.IsNullOrWhiteSpace(
                    CoreWebView2Environment.GetAvailableBrowserVersionString(null));
            }
            catch
            {
                return false;
            }
        }

        public static async Task<WebView2InstallResult> EnsureRuntimeInstalledAsync(string workFolder)
        {
            // Returning here before the folder is touched means an existing runtime needs no write
            // access to workFolder.
            if (IsRuntimeAvailable())
                return WebView2InstallResult.AlreadyInstalled;

            // Sits outside the try blocks, so an invalid or unwritable path throws to the caller
            // instead of becoming a failed result.
            Directory.CreateDirectory(workFolder);
            // The fixed file name means each call overwrites any installer left in that folder by
            // an earlier call.
            var installerPath = Path.Combine(workFolder, "MicrosoftEdgeWebView2Setup.exe");

            try
            {
                using var wc = new WebClient();
                await wc.DownloadFileTaskAsync(new Uri(BOOTSTRAPPER_DOWNLOAD_URL), installerPath);
            }
            catch (Exception ex)
            {
                return new WebView2InstallResult(false,
                    "A bootstrapper letöltése nem sikerült: " + ex.Message);
            }

            try
            {
                // No shell and no window, with the arguments asking the bootstrapper for a silent
                // install.
                var psi = new ProcessStartInfo
                {
                    FileName = installerPath,
                    Arguments = "/silent /install",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = workFolder
                };

                using var process = Process.Start(psi);
                if (process is null)
                    return new WebView2InstallResult(false, "A telepítő folyamat nem indult el.");

                // WaitForExit blocks, so it runs on a pool thread to keep the caller's thread
                // free; the exit code is not read, and success is judged only by the recheck
                // below.
                await Task.Run(() => process.WaitForExit());
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                return new WebView2InstallResult(false,
                    "A telepítő indítása sikertelen: " + ex.Message);
            }
            catch (Exception ex)
            {
                return new WebView2InstallResult(false, "Telepítési hiba: " + ex.Message);
            }

            // Rechecking catches an installer that exits without error yet leaves no runtime
            // available.
            if (IsRuntimeAvailable())
                return WebView2InstallResult.Installed;

            return new WebView2InstallResult(false,
                "A telepítő lefutott, de a WebView2 Runtime továbbra sem érhető el ezen a gépen.");
        }
    }

    public sealed class WebView2InstallResult
    {
        public bool Success { get; }
        public string? ErrorMessage { get; }

        /// <summary>
        /// Each read builds a new instance; both properties give Success true with no message, so
        /// the result alone does not show which path was taken.
        /// </summary>
        public static WebView2InstallResult AlreadyInstalled => new WebView2InstallResult(true, null);
        public static WebView2InstallResult Installed => new WebView2InstallResult(true, null);

        public WebView2InstallResult(bool success, string? errorMessage)
        {
            Success = success;
            ErrorMessage = errorMessage;
        }
    }
}
