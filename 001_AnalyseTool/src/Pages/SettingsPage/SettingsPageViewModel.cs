/*
 * Backs a settings screen: it offers theme, language and serial-port choices, checks three backend
 * connections, looks for newer application versions and keeps a user-edited list of code schemas.
 * The constructor loads current values from Settings, wires every command and starts the three
 * connection checks at once. Language and schema edits are written back through Settings.SetPath.
 * Each schema command reads the stored list again, changes it, saves it and applies the same
 * change to Schemas, so the two lists keep the same order. Version lookups run on a worker task
 * and report through HasNewVersion, NewVersion and VersionPreviews, with busy flags raised around
 * the work.
 */
using AnalyseTool.Controls;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataObjects;
using AnalyseTool.DebugTooling;
using AnalyseTool.Languages;
using AnalyseTool.Logging;
using AnalyseTool.Pages.SettingsPage.PopUp;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using AnalyseTool.Workers;
using Xamarin.Forms.Internals;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;
using SessionManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.IO.Ports;

namespace AnalyseTool.Pages.SettingsPage
{
    public sealed class SettingsPageViewModel : ViewModelBase
    {
        /// <summary>
        /// The list is static, so assigning Themes on one instance replaces the list that every
        /// instance returns; it starts with the two entries below.
        /// </summary>
        private static List<ThemeItemViewModel> _themes = new List<ThemeItemViewModel> {      
            new ThemeItemViewModel("Light"),
            new ThemeItemViewModel("Dark") };
        public List<ThemeItemViewModel> Themes
        {
            get => _themes;
            set
            {
                _themes = value;
                OnPropertyChanged();
            }
        }
        private LangPackage[] _languages;
        public LangPackage[] Languages
        {
            get => _languages;
            set
            {
                _languages = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Recomputed on every read by matching each package's LanguageId against the stored
        /// Application.Language value. A missing Application section or Language key gives a null
        /// id through the null-conditional reads. Languages must already be set, which is why the
        /// constructor fills _languages before reading this.
        /// </summary>
        public int? LanguageIndex => Languages.IndexOf(x => x.Meta.LanguageId == Settings.Get["Application"]?["Language"]?.ToObject<string>());
        private bool _searchUpdateLoading;
        /// <summary>
        /// True only while the SearchUpdates command is running; the command's finally block clears
        /// it even when the lookup throws.
        /// </summary>
        public bool SearchUpdateLoading
        {
            get => _searchUpdateLoading;
            set
            {
                _searchUpdateLoading = value;
                OnPropertyChanged();
            }
        }
        private bool _hasNewVersion;
        /// <summary>
        /// Only SearchUpdates sets this, after comparing the latest published version with the
        /// running one.
        /// </summary>
        public bool HasNewVersion
        {
            get => _hasNewVersion;
            private set
            {
                _hasNewVersion = value;
                OnPropertyChanged();
            }
        }
        private VersionInfo _newVersion;
        /// <summary>
        /// Starts as a fresh VersionInfo rather than null and is replaced only when a newer version
        /// is found; UpdateApplication passes its Id to the update window.
        /// </summary>
        public VersionInfo NewVersion
        {
            get => _newVersion;
            set
            {
                _newVersion = value;
                OnPropertyChanged();
            }
        }


        private List<int> _baudRates;
        /// <summary>
        /// A fixed list of selectable serial speeds, from 300 up to 921600.
        /// </summary>
        public List<int> BaudRates
        {
            get => _baudRates;
            set
            {
                _baudRates = value;
                OnPropertyChanged();
            }
        }

        private List<string> _portNames;
        /// <summary>
        /// A snapshot of the serial port names taken once in the constructor; ports added later do
        /// not appear unless the list is assigned again.
        /// </summary>
        public List<string> PortNames
        {
            get => _portNames;
            set
            {
                _portNames = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built once in the constructor. Its order must match the stored
        /// Application.CodeSchemaCollection list, because editing and moving address both lists by
        /// the same index.
        /// </summary>
        public ObservableCollection<CodeSchemaItemViewModel> Schemas { get; }

        private DataBaseConnectionArgs _mesDbArgs;
        /// <summary>
        /// Filled by the "MES" branch of CheckConnection. The private setter means only this class
        /// can swap the object, and the checks change its fields in place.
        /// </summary>
        public DataBaseConnectionArgs MesDbArgs
        {
            get => _mesDbArgs;
            private set
            {
                _mesDbArgs = value;
                OnPropertyChanged();
            }
        }
        private DataBaseConnectionArgs _paDbArgs;
        /// <summary>
        /// Filled by the "PA" branch of CheckConnection from a SqlConnection.
        /// </summary>
        public DataBaseConnectionArgs PaDbArgs
        {
            get => _paDbArgs;
            private set
            {
                _paDbArgs = value;
                OnPropertyChanged();
            }
        }
        private DataBaseConnectionArgs _appDbArgs;
        /// <summary>
        /// Filled by the "APP" branch of CheckConnection from a session token test rather than from
        /// a database connection.
        /// </summary>
        public DataBaseConnectionArgs AppDbArgs
        {
            get => _appDbArgs;
            private set
            {
                _appDbArgs = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read from DebugOptions on every access; no change notification is raised for it.
        /// </summary>
        public bool UseDebugTool => DebugOptions.DebugToolInitialized;

        private int? _selectedLanguageIndex;
        public int? SelectedLanguageIndex
        {
            get => _selectedLanguageIndex;
            set
            {
                // A null or out-of-range value is still stored for the binding, but it leaves the
                // saved language unchanged.
                _selectedLanguageIndex = value;
                // Writes Application.Language, which MainWindowViewModel hands to LangService.
                if (value is int i && i >= 0 && i < Languages.Length)
                    Settings.SetPath("Application.Language", Languages[i].Meta.LanguageId);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Starts at zero, so CheckConnection's CanExecute is true before the first check begins.
        /// </summary>
        private int _dbArgsChecking = default;
        public ICommand SearchUpdates { get; }
        public ICommand OpenUpdateHistory { get; }
        public ICommand UpdateApplication { get; }
        public ICommand CheckConnection { get; }
        public ICommand AddSchema { get; }
        public ICommand RemoveSchema { get; }
        public ICommand EditSchema { get; }
        public ICommand OrderUpSchema { get; }
        public ICommand OrderDownSchema { get; }
        public SettingsPageViewModel()
        {
            _languages = LangService.Packages.Values.ToArray();
            _selectedLanguageIndex = LanguageIndex;
            _newVersion = new VersionInfo();

            _baudRates = new List<int> { 300,600,1200,2400,4800,9600,19200,38400,57600,115200,230400,460800,921600};
            _portNames = SerialPort.GetPortNames().ToList();
            
            _mesDbArgs = new DataBaseConnectionArgs();
            _paDbArgs = new DataBaseConnectionArgs();
            _appDbArgs = new DataBaseConnectionArgs();

            // The fetch runs on a thread-pool task, so the property setters inside it are called
            // from that task and not from the thread that started the command.
            SearchUpdates = new RelayCommand(async _ =>
            {
                SearchUpdateLoading = true;
                try
                {
                    await Task.Run(async () =>
                    {
                        LogManager.For("App").Info("Session", $"Get Versions...");
                        await Task.Delay(200);
                        var vers = await SessionHelper.GetSession.GetVersionsAsync();
                        if (vers is not null)
                        {
                            LogManager.For("App").Info("Session", $"Versions count : {vers.Versions?.Count}");
                            if (vers.Versions?.Count > 0)
                            {
                                // Picks the entry whose Id equals LatestId, not the largest
                                // version number in the list; if no entry matches, nothing
                                // changes.
                                var vi = vers.Versions.FirstOrDefault(x => x.Id == vers.LatestId);
                                if (vi is not null)
                                {
                                    await Task.Delay(500);
                                    // Version.Parse compares numerically, component by component.
                                    // For example, 1.10.0 is greater than 1.9.2 because 10 > 9,
                                    // where a plain string comparison would order them the other
                                    // way. A malformed version string throws, and that exception
                                    // is logged at the catch below.
                                    if (Version.Parse(vi.Version) > Version.Parse(ApplicationHelper.Version))
                                    {
                                        LogManager.For("App").Info("Session", $"New Version : {vi.Version}");
                                        HasNewVersion = true;
                                        NewVersion = vi;
                                        LogManager.For("App").Info("Session", $"Available version : {vi.Id} | {vi.Version} | {vi.ReleasedDate}");
                                    }
                                    else
                                    {
                                        // NewVersion keeps whatever value it had before; only the
                                        // flag is cleared.
                                        HasNewVersion = false;
                                    }
                                }
                            }
                        }
                    });

                }
                catch (Exception ex)
                {
                    // Only the message is logged here, while the connection checks also pass the
                    // exception object.
                    LogManager.For("App").Error("Session", ex.Message);
                }
                finally
                {
                    SearchUpdateLoading = false;
                }
            });
            OpenUpdateHistory = new RelayCommand(_ =>
            {
                // The page is opened with a theme query value that matches the current base theme,
                // either "dark" or "light".
                string theme = ThemeManager.CurrentBaseTheme == BaseTheme.Dark ? "dark" : "light";
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo($"https://updates.example/AnalyseTool/?theme={theme}") { UseShellExecute = true });
            }, _ => true);
            UpdateApplication = new RelayCommand(_ =>
            {
                if (NewVersion is null) return;
                UpdateWindow uw = new UpdateWindow(NewVersion.Id);
                // ShowDialog blocks until the update window closes, so the main window stays
                // hidden for exactly that time.
                ApplicationHelper.HideMainWindow();
                _ = uw.ShowDialog();
                ApplicationHelper.ShowMainWindow();
            });
            // The argument picks which connection to test: "MES", "PA" or "APP". Any other value
            // falls through without changing a result. While any check runs, _dbArgsChecking counts
            // it and CanExecute reports false.
            CheckConnection = new RelayCommand(async arg =>
            {
                // A non-string argument returns before the counter is touched, so it does not
                // block other checks.
                if (arg is not string db
                ) return;
                // Incremented before any await, and CanExecute is re-evaluated, so the check
                // buttons disable while this check runs.
                _dbArgsChecking++;
                ((RelayCommand)CheckConnection).RaiseCanExecuteChanged();
                switch (db)
                {
                    case "MES":
                        try
                        {
                            if (MesDbArgs is null)
                                return;
                            // Clear resets the previous result before IsBusy is shown, so a stale
                            // success does not remain visible during a new check.
                            MesDbArgs.Clear();
                            MesDbArgs.IsBusy = true;
                            await Task.Delay(500);
                            // A null connection or an exception is shown as a failure with a red
                            // close icon; the exception is also logged.
                            var conn = await MesDataBaseClient.GetConnection(true);
                            if (conn is not null)
                            {
                                MesDbArgs.DataBase = conn.DatabaseName;
                                MesDbArgs.ConnectionId = "ID : " + conn.ConnectionId;
                                MesDbArgs.ServerVersion = conn.ServerVersion;
                                // The data source is shown with the host name in brackets first,
                                // e.g. "[host] source".
                                MesDbArgs.DataSource = "[" + conn.HostName + "] " + conn.DataSource;
                                MesDbArgs.Foreground = new SolidColorBrush(Colors.LimeGreen);
                                MesDbArgs.Icon = PackIconKind.CheckboxMarkedCircle;
                            }
                            else
                            {
                                MesDbArgs.Foreground = new SolidColorBrush(Colors.Red);
                                MesDbArgs.Icon = PackIconKind.CloseCircle;
                            }
                            MesDbArgs.IsBusy = false;
                        }
                        catch (Exception ex)
                        {
                            LogManager.For("App").Error("Mes", ex.Message, ex);
                            MesDbArgs.Foreground = new SolidColorBrush(Colors.Red);
                            MesDbArgs.Icon = PackIconKind.CloseCircle;
                            MesDbArgs.IsBusy = false;
                        }
                        break;
                    case "PA":
                        try
                        {
                            if (PaDbArgs is null)
                                return;
                            PaDbArgs.Clear();
                            PaDbArgs.IsBusy = true;
                            await Task.Delay(500);
                            // The PA check uses a SqlConnection. Its ClientConnectionId is a Guid,
                            // turned into text for display.
                            SqlConnection SQLConn = await ProductAnalyseDataBaseClient.GetConnection(true);
                            if (SQLConn is not null)
                            {
                                PaDbArgs.DataBase = SQLConn.Database;
                                PaDbArgs.ConnectionId = "ID : " + SQLConn.ClientConnectionId.ToString();
                                PaDbArgs.ServerVersion = SQLConn.ServerVersion;
                                PaDbArgs.DataSource = SQLConn.DataSource;
                                // Only the PA result carries a workstation id; the other two
                                // checks leave WorkStation as Clear left it.
                                PaDbArgs.WorkStation = SQLConn.WorkstationId;
                                PaDbArgs.Foreground = new SolidColorBrush(Colors.LimeGreen);
                                PaDbArgs.Icon = PackIconKind.CheckboxMarkedCircle;
                            }
                            else
                            {
                                PaDbArgs.Foreground = new SolidColorBrush(Colors.Red);
                                PaDbArgs.Icon = PackIconKind.CloseCircle;
                            }
                            PaDbArgs.IsBusy = false;
                        }
                        catch (Exception ex)
                        {
                            LogManager.For("App").Error("ProductAnalyse", ex.Message, ex);
                            PaDbArgs.Foreground = new SolidColorBrush(Colors.Red);
                            PaDbArgs.Icon = PackIconKind.CloseCircle;
                            PaDbArgs.IsBusy = false;
                        }
                        break;
                    case "APP":
                        try
                        {
                            if (AppDbArgs is null)
                                return;
                            AppDbArgs.Clear();
                            AppDbArgs.IsBusy = true;

                            try
                            {
                                await Task.Delay(500);

                                var response = await SessionHelper.GetSession.TestTokenAsync();
                                // Success requires both a response and a non-null Token; anything
                                // else is shown as a failure without being logged.
                                if (response is not null && response.Token is not null)
                                {
                                    AppDbArgs.DataBase = "SESSIONSRV";
                                    AppDbArgs.ConnectionId = "ID : " + response.Token;
                                    // The displayed source joins the session id and the
                                    // application id from the response.
                                    AppDbArgs.DataSource = "[sessions.example]Session" + response.SessonId + "//" + response.ApplicationId;
                                    AppDbArgs.Foreground = new SolidColorBrush(Colors.LimeGreen);
                                    AppDbArgs.Icon = PackIconKind.CheckboxMarkedCircle;

                                }
                                else
                                {
                                    AppDbArgs.Foreground = new SolidColorBrush(Colors.Red);
                                    AppDbArgs.Icon = PackIconKind.CloseCircle;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.For("App").Error("Session", ex.Message, ex);
                                AppDbArgs.Foreground = new SolidColorBrush(Colors.Red);
                                AppDbArgs.Icon = PackIconKind.CloseCircle;
                            }
                            AppDbArgs.IsBusy = false;
                        }
                        catch (Exception ex)
                        {
                            LogManager.For("App").Error("Session", ex.Message, ex);
                        }
                        break;
                    default:
                        break;
                }
                _dbArgsChecking--;
                ((RelayCommand)CheckConnection).RaiseCanExecuteChanged();
            }, _ => _dbArgsChecking == 0);
            // All three connections are checked as soon as the page is built; the check buttons
            // are enabled again once the last of them has finished.
            CheckConnection.Execute("MES");
            CheckConnection.Execute("PA");
            CheckConnection.Execute("APP");


            // The list is null when the Application section or the CodeSchemaCollection key is
            // missing, and the next line turns that into an empty list.
            List<CodeSchemaItemViewModel> codeSchemas = Settings.Get["Application"]?["CodeSchemaCollection"]?.ToObject<List<CodeSchema>>()?.Select(x => new CodeSchemaItemViewModel(x))?.ToList();

            codeSchemas ??= new List<CodeSchemaItemViewModel>();

            // The initial collection wraps each stored schema in a view model; later commands keep
            // it in step with the stored list.
            Schemas = new ObservableCollection<CodeSchemaItemViewModel>(codeSchemas);
            AddSchema = new RelayCommand(_ =>
            {
                // The editor starts from a blank item, and the callback runs only when the editor
                // reports a result. The new schema is appended at the end of both lists, which
                // keeps their indexes aligned.
                CodeSchemaEditor cse = new CodeSchemaEditor(new CodeSchemaItemViewModel(), res =>
                {
                    Schemas.Add(res);
                    // The stored list is read again from Settings rather than rebuilt from
                    // Schemas, so fields outside the view model are kept as stored.
                    List<CodeSchema> tempList = Settings.Get["Application"]?["CodeSchemaCollection"]?.ToObject<List<CodeSchema>>() ?? new List<CodeSchema>();
                    tempList.Add(res.ToCodeSchema());
                    Settings.SetPath("Application.CodeSchemaCollection", tempList);
                    OnPropertyChanged(nameof(Schemas));
                    PopUpHelper.ClosePopUp();
                });
                PopUpHelper.ShowPopUp(new InternalPopUpArgs() { BackDropEnabled = true, CustomContent = cse, VerticalContentAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center });
            });
            RemoveSchema = new RelayCommand(arg =>
            {
                if (arg is not CodeSchemaItemViewModel csi) return;
                // Anything but a confirmed Yes, including closing the box, leaves both lists
                // untouched.
                if (new MsgBox(new MsgBoxArgs() { Buttons = MsgBoxButtons.YesNo, Type = MsgBoxType.Warning, Message = $"Biztos törölni szeretnéd ezt a sémát?{Environment.NewLine}{csi.Name}" }).ShowDialog() != true) return;
                List<CodeSchema> tempList = Settings.Get["Application"]?["CodeSchemaCollection"]?.ToObject<List<CodeSchema>>() ?? new List<CodeSchema>();
                // The stored entry is matched by Name and Pattern, and only the first match is
                // removed. If nothing matches, Find returns null and List.Remove(null) returns
                // false, leaving the stored list unchanged while the view item is still removed.
                tempList.Remove(tempList.Find(x => x.Name == csi.Name && x.Pattern == csi.Pattern));
                Settings.SetPath("Application.CodeSchemaCollection", tempList);
                Schemas.Remove(csi);
                OnPropertyChanged(nameof(Schemas));
            });
            EditSchema = new RelayCommand(arg =>
            {
                if (arg is not CodeSchemaItemViewModel csi) return;
                // The index is taken when the editor opens and reused in the callback for both the
                // stored list and Schemas.
                int idx = Schemas.IndexOf(csi);
                CodeSchemaEditor cse = new CodeSchemaEditor(csi, res =>
                {
                    List<CodeSchema> tempList = Settings.Get["Application"]?["CodeSchemaCollection"]?.ToObject<List<CodeSchema>>() ?? new List<CodeSchema>();
                    // The whole entry at the same position is replaced with the edited schema, and
                    // the view item is then swapped for the returned one.
                    tempList[idx] = res.ToCodeSchema();
                    Settings.SetPath("Application.CodeSchemaCollection", tempList);
                    Schemas[idx] = res;
                    OnPropertyChanged(nameof(Schemas));
                    PopUpHelper.ClosePopUp();
                });
                PopUpHelper.ShowPopUp(new InternalPopUpArgs() { BackDropEnabled = true, CustomContent = cse, VerticalContentAlignment = System.Windows.VerticalAlignment.Center, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center });
            });
            // Moves a schema one place up or down, in the stored list and on screen alike.
            OrderUpSchema = new RelayCommand(arg => MoveSchema(arg, -1));
            OrderDownSchema = new RelayCommand(arg => MoveSchema(arg, 1));


            // Raised before any previews are loaded, so the view can show its empty state at once.
            OnPropertyChanged(nameof(VersionPreviewsIsEmpty));
            // Uses the same version fetch as SearchUpdates, but lists every entry instead of
            // comparing against the running version.
            GetVersionsPreviewCommand = new RelayCommand(async _ =>
            {
                VersionPreviewsIsBusy = true;
                try
                {
                    await Task.Run(async () =>
                    {
                        LogManager.For("App").Info("Session", $"Get Versions...");
                        await Task.Delay(200);
                        var vers = await SessionHelper.GetSession.GetVersionsAsync();
                        if (vers is not null)
                        {
                            LogManager.For("App").Info("Session", $"Versions count : {vers.Versions?.Count}");
                            if (vers.Versions?.Count > 0)
                            {
                                // Keeps entries flagged as released or snapshot and orders them
                                // newest first by ReleasedDate. Assigning VersionPreviews also
                                // refreshes VersionPreviewsIsEmpty.
                                VersionPreviews = vers.Versions.FindAll(x => x.Released == 1 || x.Snapshot == 1).Select(x => new VersionPreviewInfoViewModel(x)).OrderByDescending(x => x.ReleasedDate).ToArray();
                            }
                            else
                            {
                                // An empty or missing list leaves VersionPreviews as it was; only
                                // the empty flag is raised again.
                                OnPropertyChanged(nameof(VersionPreviewsIsEmpty));
                            }
                        }
                    });

                }
                catch (Exception ex)
                {
                    LogManager.For("App").Error("Session", ex.Message);
                }
                finally
                {
                    VersionPreviewsIsBusy = false;
                }
            });
        }

        /// <summary>
        /// Swaps a schema with its neighbour in the stored list, saves it, then moves the view item
        /// the same way. For example, with three schemas, moving index 1 up swaps stored entries 0
        /// and 1 and calls Schemas.Move(1, 0). Moving index 2 down stops because 3 is not below the
        /// count of 3.
        /// </summary>
        private void MoveSchema(object arg, int step)
        {
            if (arg is not CodeSchemaItemViewModel csi) return;
            int idx = Schemas.IndexOf(csi);
            List<CodeSchema> tempList = Settings.Get["Application"]?["CodeSchemaCollection"]?.ToObject<List<CodeSchema>>() ?? new List<CodeSchema>();
            // The bounds are checked against the stored list's count, and an item missing from
            // Schemas (index -1) is ignored.
            if (idx < 0 || idx + step < 0 || idx + step >= tempList.Count) return;
            (tempList[idx], tempList[idx + step]) = (tempList[idx + step], tempList[idx]);
            Settings.SetPath("Application.CodeSchemaCollection", tempList);
            // ObservableCollection.Move raises a single move notification instead of a remove
            // followed by an add.
            Schemas.Move(idx, idx + step);
            OnPropertyChanged(nameof(Schemas));
        }

        private bool _versionPreviewsIsBusy;
        /// <summary>
        /// True only while GetVersionsPreviewCommand is running; its finally block clears it on
        /// every outcome.
        /// </summary>
        public bool VersionPreviewsIsBusy
        {
            get => _versionPreviewsIsBusy;
            set
            {
                _versionPreviewsIsBusy = value;
                OnPropertyChanged(nameof(VersionPreviewsIsBusy));
            }
        }
        /// <summary>
        /// True both when no previews have been loaded (null) and when a zero-length array was
        /// assigned.
        /// </summary>
        public bool VersionPreviewsIsEmpty => VersionPreviews == null || VersionPreviews?.Length == 0;
        private VersionPreviewInfoViewModel[] _versionPreviews;
        public VersionPreviewInfoViewModel[] VersionPreviews
        {
            get => _versionPreviews;
            // Also raises VersionPreviewsIsEmpty, because that property is computed from this one
            // and has no setter of its own.
            private set
            {
                _versionPreviews = value;
                OnPropertyChanged(nameof(VersionPreviews));
                OnPropertyChanged(nameof(VersionPreviewsIsEmpty));
            }
        }
        public ICommand GetVersionsPreviewCommand { get; }
    }
}
