/*
 * Sets up the application's directories when the App object is built, tunes rendering, process
 * priority and garbage collection at startup, then starts the main window, either directly or
 * through the debug tool host when the command line asks for it. StartUiSafe moves UI creation
 * onto the dispatcher thread, so callers on any thread can use it. On exit the logs are flushed.
 * ConfigureWebView2Loader writes the embedded WebView2Loader.dll for the current architecture to
 * disk and points WebView2 at that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Windows;
using System.Windows.Media;
using AnalyseTool.DebugTooling;
using AnalyseTool.Languages;
using AnalyseTool.Logging;
using AnalyseTool.Workers;
using CodingSeb.Localization;
using Microsoft.Web.WebView2.Core;

namespace AnalyseTool
{
    public partial class App : Application
    {
        /// <summary>
        /// Static, so it is created with the App type, before the constructor calls it.
        /// </summary>
        private static readonly DirectoryManager DirectoryManager = new DirectoryManager();

        /// <summary>Inicializálja az App példányt, és beállítja a könyvtárstruktúrát.</summary>
        public App()
        {
            // Runs in the constructor, so the directories exist before OnStartup and App_Startup
            // run.
            DirectoryManager.StartUpDirectory();
        }


        /// <summary>Az alkalmazás indulásakor végrehajtja a beállításokat.</summary>
        /// <param name="e">Az indulási esemény argumentumai.</param>
        /// <remarks>
        /// A metódus beállítja a grafikai renderelést, a folyamat prioritását és a GC beállításokat.
        /// </remarks>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.Default; // teljesítmény
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Normal;
            GCSettings.LatencyMode = GCLatencyMode.Interactive;
            // CompactOnce compacts the large object heap at the next blocking full collection,
            // after which the setting goes back to its default.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
        }

        /// <summary>Az alkalmazás indítása után futtatandó logika.</summary>
        /// <remarks>
        /// A metódus alkalmazza a parancssori debug beállításokat és a naplózást, majd szükség esetén
        /// a debug eszközön keresztül, egyébként közvetlenül elindítja a felületet.
        /// </remarks>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // A null argument array becomes empty, so Apply and ShouldRun never receive null.
            var args = e.Args ?? Array.Empty<string>();
            DebugOptionsArgs.Apply(args);
            LogBootstrap.Apply();
            if (DebugToolHost.ShouldRun(args))
            {
                DebugOptions.DebugToolInitialized = true;
                // The debug tool gets StartUiSafe as a callback and may call it from a non-UI
                // thread.
                DebugToolHost.Run(args, StartUiSafe);
                // "exit" or the end of input leaves the console without a window: end the process.
                if (MainWindow == null)
                    Shutdown();
                // Returning here stops StartUiSafe from running a second time after the debug tool
                // path.
                return;
            }

            StartUiSafe();
        }

        private void StartUi()
        {
            // The missing-translation warnings are opt-in and stay off unless the "Log.MisLoc"
            // debug option is true.
            if (DebugOptions.GetBool("Log.MisLoc", false))
            {
                Loc.Instance.LogOutMissingTranslations = true;
                Loc.Instance.MissingTranslationFound += (_, args) =>
                {
                    AnalyseTool.Logging.LogManager.For("App").Warn("Localization", $"Missing translation: {args.TextId} ({args.LanguageId})");
                };
            }

            LangService.Init();
            var mainWindow = new AnalyseTool.MainWindow();
            // Setting MainWindow here is what makes the null check in App_Startup skip Shutdown.
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        private void StartUiSafe()
        {
            // On the UI thread StartUi runs directly; otherwise Invoke blocks the caller until
            // StartUi has finished on the dispatcher thread.
            if (Dispatcher.CheckAccess())
            {
                StartUi();
                return;
            }

            Dispatcher.Invoke(StartUi);
        }

        /// <summary>
        /// Parsing ignores case, and null or unknown names fall back to Info; a numeric string such
        /// as "42" parses even when no member has that value.
        /// </summary>
        private static LogLevel ParseLevel(string s) =>
            Enum.TryParse<LogLevel>(s, true, out var lvl) ? lvl : LogLevel.Info;

        /// <inheritdoc/>
        protected override void OnExit(ExitEventArgs e)
        {
            LogManager.FlushAndShutdown();
            base.OnExit(e);
        }

        private static void ConfigureWebView2Loader()
        {
            // The same arch value chooses both the target folder and the embedded resource name.
            string arch = Environment.Is64BitProcess ? "x64" : "x86";
            string targetDir = Path.Combine(ApplicationDirectories.NativeResourcesDirectory, "WebView2Loader", arch);
            Directory.CreateDirectory(targetDir);

            string targetDll = Path.Combine(targetDir, "WebView2Loader.dll");
            // An existing DLL is reused as it is and is not compared with the embedded copy.
            if (!File.Exists(targetDll))
            {
                string resourceName = arch == "x64"
                    ? "AnalyseTool.NativeResources.win_x64.WebView2Loader.dll"
                    : "AnalyseTool.NativeResources.win_x86.WebView2Loader.dll";

                var asm = Assembly.GetExecutingAssembly();
                using var resourceStream = asm.GetManifestResourceStream(resourceName)
                    ?? throw new FileNotFoundException($"Nem található a beágyazott WebView2Loader resource: {resourceName}");

                using var fileStream = File.Create(targetDll);
                resourceStream.CopyTo(fileStream);
            }

            // WebView2 requires this call before any CoreWebView2Environment is created.
            CoreWebView2Environment.SetLoaderDllFolderPath(targetDir);
        }
    }
}
