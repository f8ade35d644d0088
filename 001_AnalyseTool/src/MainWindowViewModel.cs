/*
 * Backs the main window. The constructor wires settings changes to theme, language, lock-screen
 * and hardware helpers, then loads or creates the settings file, including migration from schema 5
 * and import from the old XML file. Init then runs the startup sequence behind a loading page:
 * directory check, two database connections, an application-server session and a version check
 * with optional auto-update. After that it swaps the loading layer for the main page, shows the
 * news popup on a version change and raises the update banner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AnalyseTool.CommonPopUps.NewsPopUp;
using AnalyseTool.DataBase;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Logging;
using AnalyseTool.DataObjects;
using AnalyseTool.Pages;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using AnalyseTool.Workers;
using CodingSeb.Localization;
using AnalyseTool.Languages;
using Newtonsoft.Json.Linq;
using SessionManager;
using FormsApplication = System.Windows.Forms.Application;
using Settings = AnalyseTool.Services.Settings;
using WfOpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace AnalyseTool
{
    class MainWindowViewModel : ViewModelBase
    {
        public MainWindowViewModel()
        {
            // Skips all setup when the main window is in design mode. If there is no main window
            // yet, the check is skipped and setup runs.
            if (System.Windows.Application.Current.MainWindow != null && DesignerProperties.GetIsInDesignMode(System.Windows.Application.Current.MainWindow))
                return;

            // Both handlers are attached before Initialize below, so they are in place when the
            // settings file loads. Keys other than the four listed are ignored here.
            Services.Settings.Changed += (_, args) =>
            {
                switch (args.Path)
                {
                    case "Application.Theme":
                        ThemeManager.SetTheme(args.NewValue.ToString());
                        break;
                    case "Application.Language":
                    {
                        LangService.Apply(args.NewValue.ToString());
                        break;
                    }
                    case "Application.LockScreenBlock":
                        // A missing value turns the lock-screen block off.
                        LockScreenHelper.ScreenTimeOutIgnore= args.NewValue?.ToObject<bool>() ?? false;
                        break;
                    case "Application.HardwareOnly":
                        // A null value enables hardware acceleration, although the default file
                        // stores HardwareOnly as false.
                        HardwareHelper.EnableHardwareAcceleration(args.NewValue?.ToObject<bool>() ?? true);
                        break;
                }
            };
            Services.Settings.Loaded += (_, _) =>
            {
                Services.Settings.ReplayAllChanged("Application");
            };
            // The settings schema version is 6. The arguments after the path are: a factory for a
            // fresh file, a migration step, the old XML settings path and a converter from that
            // XML.
            Services.Settings.Initialize(ApplicationDirectories.SettingsFilePath, 6, () =>
                {
                    return JObject.FromObject(new
                    {
                        Application = new
                        {
                            Theme = "Light",
                            PasswordStoringActived = false,
                            Language = "hu-HU@default",
                            ExtendWindow = false,
                            FirstRun = true,
                            AutoUpdate = true,
                            AppDesigner = "",
                            FirstStart = "1.0.0.0",
                            LastErrorPopUp = new {LogId = (string)null,LogDate = (string)null, ReportExist = false, IgnoreErrorPopUp = false},
                            CodeSchemaEnabled = false,
                            CodeSchemaCollection = new CodeSchema[]{},
                            LockScreenBlock = false,
                            HardwareOnly = false,
                        }
                    });
                }, (oldVersion, oldData) =>
                {
                    // Only version 5 is migrated; data from any other version is returned
                    // unchanged.
                    if (oldVersion == 5)
                    {
                        // If "Application" is missing, setting is null and every ?. call below
                        // does nothing. The older CodeShema keys are dropped, and the CodeSchema
                        // keys are added with false and an empty array only when absent, so
                        // existing values survive.
                        var setting = (JObject)oldData["Application"];
                        if (setting?["CodeShema"] is not null)
                            setting?.Remove("CodeShema");
                        if (setting?["CodeShemaCollection"] is not null)
                            setting?.Remove("CodeShemaCollection");
                        if (setting?["CodeSchemaEnabled"] is null)
                            setting?.Add("CodeSchemaEnabled",false);
                        if (setting?["CodeSchemaCollection"] is null)
                            setting?.Add("CodeSchemaCollection", JToken.FromObject(new CodeSchema[]{}));
                    }
                    return oldData;
                }, ApplicationDirectories.OldSettingsFilePath, oXmlDoc =>
                {
                    // Theme becomes "Dark" only when the old value is exactly "Application:Dark";
                    // anything else, including a missing element, gives "Light". ExtendWindow and
                    // LockScreenBlock are true only for the exact text "true", and LockScreenBlock
                    // is read from the Developer section rather than Application.
                    var theme = oXmlDoc.Descendants("Application")?.FirstOrDefault()?.Descendants("Theme")?.FirstOrDefault()?.Value == "Application:Dark" ? "Dark" : "Light";
                    var extendWindow = oXmlDoc.Descendants("Application")?.FirstOrDefault()?.Descendants("ExtendWindow")?.FirstOrDefault()?.Value == "true";
                    var lockScreen = oXmlDoc.Descendants("Developer")?.FirstOrDefault()?.Descendants("LockScreenBlock")?.FirstOrDefault()?.Value == "true";
                    return JObject.FromObject(new
                    {
                        Application = new
                        {
                            Theme = theme,
                            PasswordStoringActived = false,
                            Language = "hu-HU@default",
                            ExtendWindow = extendWindow,
                            FirstRun = true,
                            AutoUpdate = true,
                            AppDesigner = "",
                            FirstStart = "1.0.0.0",
                            LastErrorPopUp = new {LogId = (string)null, LogDate = (string)null, ReportExist= false, IgnoreErrorPopUp = false},
                            CodeSchemaEnabled = false,
                            CodeSchemaCollection = Array.Empty<object>(),
                            LockScreenBlock = lockScreen,
                            HardwareOnly = false,
                        }
                    });
                });

            // Set only here and only in December, so it reflects the month when the view model was
            // created.
            if (DateTime.Now.Month == 12)
                SpecialWinterMode = true;

            // Shows the same news popup that Init shows after a version change, inside the main
            // window with a backdrop.
            DebugButtonCommand = new RelayCommand(_ =>
            {
                var popUpArgs = new InternalPopUpArgs
                {
                    CustomContent = new NewsPopUp(),
                    ExternalModeEnabled = false,
                    BackDropEnabled = true,
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch
                };
                PopUpHelper.ShowPopUp(popUpArgs);
            });
            CancelUpdateButtonCommand = new RelayCommand(_ =>
            {
                UpdateAvailable = false;
            });
            UpdateButtonCommand = new RelayCommand(_ =>
            {
                // With no version recorded, the command only hides the update banner.
                if (NewVersion is not { } v)
                {
                    UpdateAvailable = false;
                    return;
                }
                // The main window is hidden while the update dialog runs modally and shown again
                // when it closes.
                var win = new UpdateWindow(v.Id);
                ApplicationHelper.HideMainWindow();
                win.ShowDialog();
                ApplicationHelper.ShowMainWindow();
            });
        }

        private string _loadingTextLocPath;

        public string LoadingTextLocPath
        {
            get => _loadingTextLocPath;
            set
            {
                _loadingTextLocPath = value;
                OnPropertyChanged("LoadingTextLocPath");
            }
        }

        private object _mainContent;

        public object MainContent
        {
            get => _mainContent;
            set
            {
                _mainContent = value;
                OnPropertyChanged("MainContent");
            }
        }

        private object _loadingContent;

        public object LoadingContent
        {
            get => _loadingContent;
            set
            {
                _loadingContent = value;
                OnPropertyChanged("LoadingContent");
            }
        }

        private bool _loadingLayerHitTestVisible;

        public bool LoadingLayerHitTestVisible
        {
            get => _loadingLayerHitTestVisible;
            set
            {
                _loadingLayerHitTestVisible = value;
                OnPropertyChanged("LoadingLayerHitTestVisible");
            }
        }

        private bool _mainContentLayerHitTestVisible;

        public bool MainContentLayerHitTestVisible
        {
            get => _mainContentLayerHitTestVisible;
            set
            {
                _mainContentLayerHitTestVisible = value;
                OnPropertyChanged("MainContentLayerHitTestVisible");
            }
        }


        private bool _specialWinterMode;

        public bool SpecialWinterMode
        {
            get => _specialWinterMode;
            set
            {
                _specialWinterMode = value;
                OnPropertyChanged("SpecialWinterMode");
            }
        }

        private bool _updateAvailable;

        public bool UpdateAvailable
        {
            get => _updateAvailable;
            set
            {
                _updateAvailable = value;
                OnPropertyChanged("UpdateAvailable");
            }
        }

        public VersionInfo NewVersion { get; set; }

        public ICommand DebugButtonCommand { get; }
        public ICommand UpdateButtonCommand { get; }
        public ICommand CancelUpdateButtonCommand { get; }

        /// <summary>
        /// async void, so callers cannot await it. Errors thrown inside the outer try are logged
        /// and startup continues to the main page, but the directory-check returns end Init with
        /// only the loading page visible.
        /// </summary>
        public async void Init()
        {
            "App".For().Info("UI", "MainWindow Loaded");
            LoadingContent = new LoadingPage();
            bool updateAvailable = false;

            // Yields to the UI thread after the loading page is assigned, before the first check
            // runs.
            await Task.Delay(50);

            try
            {
                ((LoadingPage)LoadingContent).SetString(Loc.Tr("App.OnLoadMsg.FileSystemCheck", "Fájl rendszer ellenőrzés") + "...");
                var dirManager = new DirectoryManager();
                // Fails in two ways, both showing the directory error and making the loading layer
                // clickable: the check itself returns false, or it succeeds but reports a
                // hosted-root location.
                if (dirManager.CheckDirectoryLocation(out var dirLocations))
                {
                    if (dirLocations.IsHostedRoot)
                    {
                        ((LoadingPage)LoadingContent).ShowDirectoryErrorMsg();
                        ((LoadingPage)LoadingContent).IsHitTestVisible = true;
                        LoadingLayerHitTestVisible = true;
                        return;
                    }
                }
                else
                {
                    ((LoadingPage)LoadingContent).ShowDirectoryErrorMsg();
                    ((LoadingPage)LoadingContent).IsHitTestVisible = true;
                    LoadingLayerHitTestVisible = true;
                    return;
                }

                // The two database connections run one after another, MES first, each on a pool
                // thread with auto-reconnect. A failure throws to the outer catch, which skips the
                // session, version check and old-file cleanup.
                await Task.Run(async () =>
                {
                    ((LoadingPage)LoadingContent).SetString(Loc.Tr("App.OnLoadMsg.MesServerConnecting", "MES szerver csatlakozás") + "...");
                    var queryTerminal = new QueryTerminal(new TerminalOptions { AutoReconnect = true});
                    await queryTerminal.Connect(ConnectionType.MesDataBase);
                });
                await Task.Run(async () =>
                {
                    ((LoadingPage)LoadingContent).SetString(Loc.Tr("App.OnLoadMsg.PaServerConnecting", "ProductAnalyze szerver csatlakozás") + "...");
                    var queryTerminal = new QueryTerminal(new TerminalOptions { AutoReconnect = true });
                    await queryTerminal.Connect(ConnectionType.ProductAnalyseDataBase);
                });
                // A session failure is only logged. SessionId then stays empty, so the version
                // check below is skipped.
                try
                {
                    ((LoadingPage)LoadingContent).SetString(Loc.Tr("App.OnLoadMsg.AppServerConnecting", "Alkalmazás szerver csatlakozás") + "...");
                    await SessionHelper.GetSession.OpenAsync();
                    "App".For().Debug("Session", $"Session Id : {SessionHelper.GetSession.SessionId}");
                }
                catch (Exception e)
                {
                    "App".For().Error("Session", e.Message);
                }

                try
                {
                    if (!string.IsNullOrWhiteSpace(SessionHelper.GetSession.SessionId))
                    {
                        var response = await SessionHelper.GetSession.GetVersionsAsync();
                        if (response is {} vi)
                        {
                            var latestVersion = (vi.Versions.FirstOrDefault(x => x.Id == vi.LatestId));
                            if (latestVersion is not null)
                            {
                                if (Version.Parse(latestVersion.Version) > Version.Parse(ApplicationHelper.Version))
                                {
                                    updateAvailable = true;
                                    NewVersion = latestVersion;

                                    // With AutoUpdate on, the update dialog opens during startup.
                                    // updateAvailable stays true, so the banner still appears
                                    // afterwards.
                                    if (Settings.Get["Application"]?["AutoUpdate"]?.ToObject<bool>() == true)
                                    {
                                        var win = new UpdateWindow(latestVersion.Id);
                                        ApplicationHelper.HideMainWindow();
                                        win.ShowDialog();
                                        ApplicationHelper.ShowMainWindow();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    "App".For().Error("Session", e.Message);
                }

                try
                {
                    // Removes the old XML settings file. A failure here is logged and does not
                    // stop startup.
                    if (File.Exists(ApplicationDirectories.OldSettingsFilePath))
                        File.Delete(ApplicationDirectories.OldSettingsFilePath);
                }
                catch (Exception e)
                {
                    "App".For().Error("ClearTemp", e.Message);
                }
            }
            catch (Exception e)
            {
                "App".For().Error("AppState", "Application start up error", e);
            }

            await Task.Delay(50);

            ((LoadingPage)LoadingContent).SetString(Loc.Tr("App.OnLoadMsg.LoadApplication", "Alkalmazás betöltése") + "...");
            // The main layer becomes clickable before the loading content is cleared, so input is
            // accepted as soon as the loading page goes away.
            MainContentLayerHitTestVisible = true;
            await Task.Delay(50);
            LoadingContent = null;
            // Plugin pages are loaded before MainPage is created.
            PluginLoader.LoadPages();
            MainContent = new MainPage();
            await Task.Delay(100);
            if (Version.Parse(ApplicationHelper.Version) != Settings.Get["Application"]?["FirstStart"]?.ToObject<Version>())
            {
                var popUpArgs = new InternalPopUpArgs
                {
                    CustomContent = new NewsPopUp(),
                    ExternalModeEnabled = false,
                    BackDropEnabled = true,
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch
                };
                PopUpHelper.ShowPopUp(popUpArgs);
            }
            Settings.SetPath("Application.FirstStart", ApplicationHelper.Version);
            if (updateAvailable)
            {
                // The banner appears a second after the main page. NewVersion is an auto-property
                // with no notification, so its change is raised here by hand.
                await Task.Delay(1000);
                UpdateAvailable = true;
                OnPropertyChanged("NewVersion");
            }
        }
    }
}
