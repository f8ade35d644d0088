/*
 * Looks up one manufactured unit and shows what is known about it: EVA test runs with a count of
 * each failure, built-in parts, and production analysis rows. Every way of starting a search goes
 * through SearchUnit: typed text, the before and after neighbours, refresh, the history popup, the
 * carrier popup and build rows. SearchUnit clears the page, sets IsBusy, runs the database calls
 * on a background task, and lets only the newest search pass its result to InitModel on the UI
 * thread. A change of IsBusy re-evaluates the enablement of most commands and sets the host page's
 * working flag. The other commands open popups about the unit that is currently shown. A history
 * of the last ten searched units is kept in memory and shared with the history popup.
 */
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Logging;
using AnalyseTool.PopUps;
using AnalyseTool.Pages.UnitSearchPage.PopUp;
using AnalyseTool.Services;
using AnalyseTool.DataObjects;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;
using CodingSeb.Localization;
using AnalyseTool.ViewModels;

namespace AnalyseTool.Pages.UnitSearchPage
{
    public class UnitSearchPageViewModel : ViewModelBase
    {
        private UnitSearchModel _model;
        private List<EvaInfoViewModel> _evaInfos;
        private List<EvaTestInfoViewModel> _lastFailRun;
        private List<EvaTestInfoViewModel> _selectedFailRun;
        private List<EvaInfoStatViewModel> _allFailRuns;
        private List<BuildInfoViewModel> _buildInfos;
        private List<ProdAnaInfoViewModel> _paInfos;
        private bool _aiSearchIsBusy;
        private bool _aiFieldEnabled;
        private string _aiFieldText;
        private bool _aiHasSource;
        private PackIconKind _aiSourceIcon;
        private string _aiSourceText;
        /// <summary>
        /// Token source of the newest search. SearchUnit creates it and CancelSearch sets it to
        /// null. A background task compares the source it captured with this field by reference to
        /// decide whether it may still write to the page.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Replaced on each SearchUnit call by a Query built on the new token, and set to null by
        /// CancelSearch.
        /// </summary>
        private Query _query;
        /// <summary>
        /// Searched units, newest first, at most ten, with no two entries for the same UnitId.
        /// InitModel maintains it, and the history popup receives this same list instance rather
        /// than a snapshot.
        /// </summary>
        private List<UnitSearchHistoryItem> _srcHistory = new List<UnitSearchHistoryItem>();

        /// <summary>
        /// Set only by InitModel and ClearModel. Most commands read UnitInfo through it in their
        /// CanExecute, and null means that no unit is shown.
        /// </summary>
        public UnitSearchModel Model
        {
            get { return _model; }
            private set
            {
                _model = value;
                OnPropertyChanged(nameof(Model));
            }
        }
        public List<EvaInfoViewModel> EvaInfos
        {
            get { return _evaInfos; }
            set
            {
                _evaInfos = value;
                OnPropertyChanged(nameof(EvaInfos));
            }
        }
        public List<EvaTestInfoViewModel> LastFailRun
        {
            get { return _lastFailRun; }
            set
            {
                _lastFailRun = value;
                OnPropertyChanged(nameof(LastFailRun));
            }
        }
        public List<EvaTestInfoViewModel> SelectedFailRun
        {
            get { return _selectedFailRun; }
            set
            {
                _selectedFailRun = value;
                OnPropertyChanged(nameof(SelectedFailRun));
            }
        }
        public List<EvaInfoStatViewModel> AllFailRuns
        {
            get { return _allFailRuns; }
            set
            {
                _allFailRuns = value;
                OnPropertyChanged(nameof(AllFailRuns));
            }
        }
        public List<BuildInfoViewModel> BuildInfos
        {
            get { return _buildInfos; }
            set
            {
                _buildInfos = value;
                OnPropertyChanged(nameof(BuildInfos));
            }
        }
        public List<ProdAnaInfoViewModel> PaInfos
        {
            get { return _paInfos; }
            set
            {
                _paInfos = value;
                OnPropertyChanged(nameof(PaInfos));
            }
        }
        /// <summary>
        /// At the start of every search, SearchUnit resets AiSearchIsBusy, AiFieldEnabled,
        /// AiFieldText and AiHasSource to not busy, disabled, empty and no source. AiSourceIcon and
        /// AiSourceText are left as they are.
        /// </summary>
        public bool AiSearchIsBusy
        {
            get { return _aiSearchIsBusy; }
            set
            {
                _aiSearchIsBusy = value;
                OnPropertyChanged(nameof(AiSearchIsBusy));
            }
        }
        public bool AiFieldEnabled
        {
            get { return _aiFieldEnabled; }
            set
            {
                _aiFieldEnabled = value;
                OnPropertyChanged(nameof(AiFieldEnabled));
            }
        }
        public string AiFieldText
        {
            get { return _aiFieldText; }
            set
            {
                _aiFieldText = value;
                OnPropertyChanged(nameof(AiFieldText));
            }
        }
        public bool AiHasSource
        {
            get { return _aiHasSource; }
            set
            {
                _aiHasSource = value;
                OnPropertyChanged(nameof(AiHasSource));
            }
        }
        public PackIconKind AiSourceIcon
        {
            get { return _aiSourceIcon; }
            set
            {
                _aiSourceIcon = value;
                OnPropertyChanged(nameof(AiSourceIcon));
            }
        }
        public string AiSourceText
        {
            get { return _aiSourceText; }
            set
            {
                _aiSourceText = value;
                OnPropertyChanged(nameof(AiSourceText));
            }
        }

        public ICommand SearchCommand { get; }
        public ICommand SearchAfterCommand { get; }
        public ICommand SearchBeforeCommand { get; }
        public ICommand RefreshSearchCommand { get; }
        public ICommand CancelSearchCommand { get; }
        public ICommand OpenSearchHistoryCommand { get; }
        public ICommand EvaRowDoubleClickCommand { get; }
        public ICommand BuildInRowDoubleClickCommand { get; }
        public ICommand SearchOrderCommand { get; }
        public ICommand CarrierInfoCommand { get; }
        public ICommand SelectedEvaRunChangedCommand { get; }
        public ICommand PaDoubleClickedCommand { get; }
        public ICommand WipHistoryInfoCommand { get; }
        public ICommand UnitIdHistoryInfoCommand { get; }
        public ICommand MaterialInfoCommand { get; }

        /// <summary>
        /// True from the start of a search until its task ends or the search is cancelled. The
        /// PropertyChanged handler in the constructor ties command enablement to this flag.
        /// </summary>
        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// A value of 2 survives both a run selection and a new unit. Any other value becomes 1
        /// when an EVA run is selected and 0 when a unit is loaded.
        /// </summary>
        private int _selectedEvaRunMode;
        public int SelectedEvaRunMode
        {
            get { return _selectedEvaRunMode; }
            set
            {
                _selectedEvaRunMode = value;
                OnPropertyChanged(nameof(SelectedEvaRunMode));
            }
        }

        private bool _requestSearchBoxFocus;

        /// <summary>
        /// Works as a pulse. Setting it to true raises a notification with true, then resets it to
        /// false and raises again, so the next true is again a real change for a binding. Setting
        /// it to false raises just once.
        /// </summary>
        public bool RequestSearchBoxFocus
        {
            get { return _requestSearchBoxFocus; }
            set
            {
                _requestSearchBoxFocus = value;
                OnPropertyChanged(nameof(RequestSearchBoxFocus));
                if (_requestSearchBoxFocus)
                {
                    _requestSearchBoxFocus = false;
                    OnPropertyChanged(nameof(RequestSearchBoxFocus));
                }
            }
        }

        /// <summary>
        /// Builds every command, ties their enablement to IsBusy and registers the F5 and Ctrl+H
        /// key bindings. The lambdas capture this instance, so each one reads the current Model
        /// when it runs, not the Model from when it was created.
        /// </summary>
        public UnitSearchPageViewModel()
        {
            SearchCommand = new RelayCommand((srcTag) =>
            {
                // The command parameter must be a string or null; any other type throws an
                // InvalidCastException. The typed or scanned text passes the code schemas first;
                // a failed parse shows the parser's message and searches nothing.
                var parsed = UnitSearchPageHelper.ParseSearchText((string)srcTag);
                if (!parsed.Success)
                {
                    SnackBarHelper.ShowSnackBar(this, parsed.ErrorMessage, SnackBarMessageType.Info, 3);
                    return;
                }
                SearchUnit(parsed.ExtractedValue);
            },
            (_) =>
            {
                return !IsBusy;
            });

            // CanExecute already requires a neighbour ID, but Execute checks it again because
            // Execute can be called directly without asking CanExecute. The After command below
            // works the same way.
            SearchBeforeCommand = new RelayCommand((_) =>
            {
                if (!string.IsNullOrWhiteSpace(Model?.UnitInfo?.BeforeUnitId))
                    SearchUnit(Model?.UnitInfo?.BeforeUnitId);
            },
            (_) =>
            {
                return !IsBusy && !string.IsNullOrWhiteSpace(Model?.UnitInfo?.BeforeUnitId);
            });

            SearchAfterCommand = new RelayCommand((_) =>
            {
                if (!string.IsNullOrWhiteSpace(Model?.UnitInfo?.AfterUnitId))
                    SearchUnit(Model?.UnitInfo?.AfterUnitId);
            },
            (_) =>
            {
                return !IsBusy && !string.IsNullOrWhiteSpace(Model?.UnitInfo?.AfterUnitId);
            });

            // Has no CanExecute, so it stays enabled while busy. That is the case it is needed
            // for.
            CancelSearchCommand = new RelayCommand((_) =>
            {
                CancelSearch();
            });

            // Acts as a toggle, which F5 also reaches. While a search runs, it cancels it.
            // Otherwise it searches the shown UnitId again. Because SearchUnit clears Model at its
            // start, a refresh during a search finds no UnitId and could only cancel anyway.
            RefreshSearchCommand = new RelayCommand((_) =>
            {
                if (IsBusy)
                    CancelSearchCommand.Execute(null);
                else if (!string.IsNullOrWhiteSpace(Model?.UnitInfo?.UnitId))
                    SearchUnit(Model?.UnitInfo?.UnitId);
            });

            // A new popup view model is made on each opening, but it always gets the same
            // _srcHistory list. No ContentFactory is given and external mode is off, so this popup
            // stays inside the main window.
            OpenSearchHistoryCommand = new RelayCommand((_) =>
            {
                var vm = new UnitSearchHistoryPopUpViewModel { SrcUnits = _srcHistory };
                // The popup is closed before the search starts, so the page is visible while the
                // search runs.
                vm.OnUnitSelected += (o, args) =>
                {
                    PopUpHelper.ClosePopUp();
                    SearchUnit(args.UnitId);
                };
                PopUpHelper.ShowPopUp(new InternalPopUpArgs
                {
                    CustomContent = new UnitSearchHistoryPopUp { DataContext = vm },
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    ExternalModeEnabled = false
                });
            });

            // Any parameter that is not an EvaInfoViewModel is ignored.
            EvaRowDoubleClickCommand = new RelayCommand((parm) =>
            {
                if (parm is EvaInfoViewModel evaViewModel)
                {
                    LogManager.For("App").Info("General", "EVA testrun info open");
                    var evaRunVm = new EvaRunPopUpViewModel(evaViewModel.EvaInfo);
                    // The first view and any view built later by the factory share the one
                    // evaRunVm, so they all show the same run's state.
                    PopUpHelper.ShowPopUp(new InternalPopUpArgs
                    {
                        Content = new EvaRunPopUp { DataContext = evaRunVm },
                        ContentFactory = () => new EvaRunPopUp { DataContext = evaRunVm },
                        Title = Loc.Tr("Pages.UnitSearch.PopUps.EvaRunsPopUp.Title", "EVA tesztfutás"),
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                        MinHeight = 620,
                        MinWidth = 800,
                        ExternalWindowHeight = 700,
                        ExternalWindowWidth = 1100,
                    });
                }
            });

            // Enablement depends on UnitInfo.Order, but the action needs UnitId. With an Order and
            // no UnitId, the button is enabled and clicking it does nothing.
            SearchOrderCommand = new RelayCommand((_) =>
            {
                var unitId = Model?.UnitInfo?.UnitId;
                if (unitId != null && !string.IsNullOrWhiteSpace(unitId))
                {
                    LogManager.For("App").Info("General", "Unit order history open");
                    PopUpHelper.ShowPopUp(new InternalPopUpArgs
                    {
                        Content = new OrderHistoryPopUp(unitId),
                        ContentFactory = () => new OrderHistoryPopUp(unitId),
                        Title = "Egység rendelés előzmények",
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                        MinHeight = 620,
                        MinWidth = 800,
                        ExternalWindowHeight = 700,
                        ExternalWindowWidth = 1100,
                    });
                }
            },
            (_) =>
            {
                return !IsBusy && !string.IsNullOrWhiteSpace(Model?.UnitInfo?.Order);
            });

            // The popup is opened for the shown UnitId. Choosing a unit inside it closes the popup
            // and searches that unit.
            CarrierInfoCommand = new RelayCommand((_) =>
            {
                var unitId = Model?.UnitInfo?.UnitId;
                if (unitId != null && !string.IsNullOrWhiteSpace(unitId))
                {
                    var cvm = new CarrierPopUpViewModel();
                    // A null selection is ignored, and the popup stays open.
                    cvm.SelectedUnitAction = ((string selectedUnitId) =>
                    {
                        if (selectedUnitId != null)
                        {
                            PopUpHelper.ClosePopUp();
                            SearchUnit(selectedUnitId);
                        }
                    });
                    PopUpHelper.ShowPopUp(new InternalPopUpArgs
                    {
                        Content = new CarrierPopUp { DataContext = cvm },
                        ContentFactory = () => new CarrierPopUp { DataContext = cvm },
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                        MinWidth = 1000,
                        MinHeight = 500,
                        ExternalWindowHeight = 700,
                        ExternalWindowWidth = 1100,
                        Title = Loc.Tr("Pages.UnitSearch.PopUps.CarrierPopUp.Title", "Hordozó infók") + " [ " + unitId + " ]"
                    });
                    // Content is loaded only after the popup is shown, so the popup appears first
                    // and fills in as InitContent proceeds.
                    cvm.InitContent(unitId);
                }
            },
            (_) =>
            {
                return !IsBusy && !string.IsNullOrWhiteSpace(Model?.UnitInfo?.UnitId);
            });

            // Searches the unit in the double-clicked build row. A self-build row holds the
            // searched unit itself, so clicking it searches the same unit again.
            BuildInRowDoubleClickCommand = new RelayCommand((parm) =>
            {
                if (parm is BuildInfoViewModel build)
                    SearchUnit(build.UnitId);
            });

            // Only the first item of the selection list is used, and it is cast directly. An item
            // of any other type than EvaInfoViewModel throws InvalidCastException, and an empty or
            // non-list selection does nothing.
            SelectedEvaRunChangedCommand = new RelayCommand((sel) =>
            {
                if ((sel is System.Collections.IList slist) && slist.Count > 0)
                {
                    SelectedEvaRunMode = SelectedEvaRunMode != 2 ? 1 : 2;
                    // Assigning null first raises a notification with no list before the new run's
                    // failures arrive. Bindings therefore see a change even when the same list is
                    // selected twice.
                    SelectedFailRun = null;
                    SelectedFailRun = ((EvaInfoViewModel)slist[0]).FailRuns;
                }
            });

            PaDoubleClickedCommand = new RelayCommand((sel) =>
            {
                if (sel is ProdAnaInfoViewModel paView)
                {
                    // The row's position in PaInfos is passed to the popup together with the unit
                    // ID, so the popup can start at the clicked analysis record.
                    var selIdx = PaInfos.IndexOf(paView);
                    var unitId = Model?.UnitInfo?.UnitId;
                    if (unitId == null) return;

                    PopUpHelper.ShowPopUp(new InternalPopUpArgs
                    {
                        Content = new ProdAnaPopUp(unitId, selIdx),
                        ContentFactory = () => new ProdAnaPopUp(unitId, selIdx),
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                        MinWidth = 810, MinHeight = 370, ExternalWindowHeight = 380, ExternalWindowWidth = 820,
                        Title = Loc.Tr("Pages.UnitSearch.PopUps.PaDataPopUp.Title", "ProductionAnalyze adatok"),
                    });
                }
            });

            WipHistoryInfoCommand = new RelayCommand((_) =>
            {
                var unitId = Model?.UnitInfo?.UnitId;
                if (unitId != null && !string.IsNullOrWhiteSpace(unitId))
                {
                    PopUpHelper.ShowPopUp(new InternalPopUpArgs
                    {
                        Content = new WipHistoryPopUp(unitId),
                        ContentFactory = () => new WipHistoryPopUp(unitId),
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                        MinWidth = 1000,
                        MinHeight = 500,
                        ExternalWindowHeight = 700,
                        ExternalWindowWidth = 1100,
                        Title = Loc.Tr("Pages.UnitSearch.PopUps.WipHistoryPopUp.Title", "WIP előzmények"),
                    });
                }
            },
            (_) =>
            {
                return !IsBusy && !string.IsNullOrWhiteSpace(Model?.UnitInfo?.UnitId);
            });

            // Enabled only when the shown unit has a before or an after ID, although the popup
            // itself is opened with the unit's own ID.
            UnitIdHistoryInfoCommand = new RelayCommand((_) =>
            {
                var unitId = Model?.UnitInfo?.UnitId;
                if (unitId != null && !string.IsNullOrWhiteSpace(unitId))
                {
                    PopUpHelper.ShowPopUp(new InternalPopUpArgs
                    {
                        Content = new UnitIdHistoryPopUp(unitId),
                        ContentFactory = () => new UnitIdHistoryPopUp(unitId),
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                        MinWidth = 1000,
                        MinHeight = 500,
                        ExternalWindowHeight = 700,
                        ExternalWindowWidth = 1100,
                        Title = Loc.Tr("Pages.UnitSearch.PopUps.UnitIdHistoryPopUp.Title", "Egység azonosító előzmények"),
                    });
                }
            },
            (_) =>
            {
                return !IsBusy && (!string.IsNullOrWhiteSpace(Model?.UnitInfo?.BeforeUnitId) || !string.IsNullOrWhiteSpace(Model?.UnitInfo?.AfterUnitId));
            });

            // CanExecute requires both Material and Order, while Execute checks only Order. The
            // factory reads Model again each time it runs, unlike the other popups, which capture
            // unitId once.
            MaterialInfoCommand = new RelayCommand((_) =>
            {
                if (!string.IsNullOrWhiteSpace(Model?.UnitInfo?.Order))
                {
                    PopUpHelper.ShowPopUp(new InternalPopUpArgs
                    {
                        Content = new MaterialInfoPopUp(Model?.UnitInfo?.Order),
                        ContentFactory = () => new MaterialInfoPopUp(Model?.UnitInfo?.Order),
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                        MinWidth = 1000,
                        MinHeight = 500,
                        ExternalWindowHeight = 700,
                        ExternalWindowWidth = 1100,
                        Title = Loc.Tr("Pages.UnitSearch.PopUps.MaterialInfoPopUp.Title", "Anyagszám információk"),
                    });
                }
            },
            (_) =>
            {
                return !IsBusy && !string.IsNullOrWhiteSpace(Model?.UnitInfo?.Material) &&
                    !string.IsNullOrWhiteSpace(Model?.UnitInfo?.Order);
            });

            // Only a change of IsBusy re-evaluates CanExecute, and only for the eight commands
            // listed. A change of Model alone does not refresh the buttons, which is why the
            // search's finally block clears IsBusy after InitModel.
            PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(IsBusy))
                {
                    ((RelayCommand)SearchCommand).RaiseCanExecuteChanged();
                    ((RelayCommand)SearchAfterCommand).RaiseCanExecuteChanged();
                    ((RelayCommand)SearchBeforeCommand).RaiseCanExecuteChanged();
                    ((RelayCommand)SearchOrderCommand).RaiseCanExecuteChanged();
                    ((RelayCommand)CarrierInfoCommand).RaiseCanExecuteChanged();
                    ((RelayCommand)WipHistoryInfoCommand).RaiseCanExecuteChanged();
                    ((RelayCommand)UnitIdHistoryInfoCommand).RaiseCanExecuteChanged();
                    ((RelayCommand)MaterialInfoCommand).RaiseCanExecuteChanged();
                    // Mirrors the busy state onto the first entry of PagesHost.InternalPages.
                    PagesHost.InternalPages[0].IsWorkingOn = IsBusy;
                }
            };

            // Registered under the names "Refresh" and "UnitHistory" for the UnitSearchPage type.
            // F5 goes through RefreshSearchCommand, so it also cancels a running search.
            KeyBindingHelper.AddKeyBinding(new Services.KeyBinding("Refresh", "UnitSearchPage", typeof(UnitSearchPage), Key.F5, ModifierKeys.None, () =>
            {
                RefreshSearchCommand.Execute(null);
            }));

            KeyBindingHelper.AddKeyBinding(new Services.KeyBinding("UnitHistory", "UnitSearchPage", typeof(UnitSearchPage), Key.H, ModifierKeys.Control, () =>
            {
                OpenSearchHistoryCommand.Execute(null);
            }));
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher, and only for a unitInfo with a UnitId.
        /// ClearModel has run before, so any list this method leaves unset stays null.
        /// </summary>
        private void InitModel(UnitInfo unitInfo, CarrierSubUnitInfo extCarrierInfo = null)
        {
            // The external carrier is shown beside the unit's own carrier only when it exists, is
            // not deleted, has an ID and that ID differs from the own one. For example, own "C1"
            // and external "C2" give "C1 (C2)", while two equal IDs give just "C1".
            Model = new UnitSearchModel
            {
                UnitInfo = unitInfo,
                MrgCarrier = (extCarrierInfo != null && !extCarrierInfo.IsDeleted && !string.IsNullOrWhiteSpace(extCarrierInfo.CarrierId)
                        && unitInfo.CarrierUnitInfo.CarrierId != extCarrierInfo.CarrierId)
                    ? $"{unitInfo.CarrierUnitInfo.CarrierId} ({extCarrierInfo.CarrierId})"
                    : unitInfo.CarrierUnitInfo?.CarrierId
            };

            // Searching a unit that is already in the history moves it to the front with a new
            // date instead of adding a second entry. For example, a unit at index 4 moves to index
            // 0.
            var histItem = _srcHistory.FirstOrDefault(x => x.UnitId == unitInfo.UnitId);
            if (histItem != null)
                _srcHistory.Remove(histItem);
            _srcHistory.Insert(0, new UnitSearchHistoryItem { SrcDate = DateTime.Now, UnitId = unitInfo.UnitId, UnitIdType = unitInfo.UnitIdType });
            // After a new entry is inserted, the list can hold at most eleven items, so dropping
            // the last one keeps it at ten and discards the oldest search.
            if (_srcHistory.Count > 10)
                _srcHistory.RemoveAt(_srcHistory.Count - 1);

            // A null RunDate leaves Date null. The "G" format gives the enum member name of
            // Result, which is then shown in upper case.
            EvaInfos = unitInfo.EvaInfo.Select(eva => new EvaInfoViewModel
            {
                Date = eva.RunDate?.ToString("yyyy-MM-dd HH:mm:ss"),
                Type = eva.UnitIdType,
                Material = eva.Material,
                Result = eva.Result.ToString("G").ToUpper(),
                TestPlan = eva.TestPlan,
                TestPlanVersion = eva.TestPlanVersion,
                Station = eva.Station,
                Key = eva.RunKey,
                Seq = eva.RunSeq,
                EvaInfo = eva,
                FailRuns = eva.FailRuns?.Select(r => new EvaTestInfoViewModel(r)).ToList()
            }).ToList();
            // Takes the first EVA run whose FailRuns list is not null, even when that list is
            // empty, and shows a copy of it. Runs without failure data are skipped.
            LastFailRun = EvaInfos?.Where(e => e.FailRuns != null)?.Select(e => e.FailRuns)?.FirstOrDefault()?.ToList();

            // Only runs with at least one failure feed the statistics. If there are none,
            // AllFailRuns keeps the null that ClearModel set.
            var srcFailRuns = EvaInfos?.Where(e => e.FailRuns?.Count > 0)?.ToList();
            if (srcFailRuns?.Count > 0)
            {
                // Failures are counted per distinct test plan, test ID and description across all
                // runs. For example, two runs that both fail T1 under plan P, plus one run that
                // fails T2, give the rows P/T1 with "2" and P/T2 with "1".
                var evaStatGrouped = srcFailRuns
                    .SelectMany(fr => fr.FailRuns.Select(f => new { fr.TestPlan, f.TestId, f.Description }))
                    .GroupBy(x => new { x.TestPlan, x.TestId, x.Description }).ToList();

                AllFailRuns = evaStatGrouped.Select(g => new EvaInfoStatViewModel
                {
                    CountRate = $"{g.Count()}",
                    TestId = g.Key.TestId,
                    Testplan = g.Key.TestPlan,
                    TestDescription = g.Key.Description
                }).OrderByDescending(x => int.Parse(x.CountRate)).ToList();
            }

            // With no build infos, BuildInfos stays null from ClearModel.
            if (unitInfo.BuildInfos?.Count > 0)
            {
                var list = new List<BuildInfoViewModel>();
                foreach (var buildInfo in unitInfo.BuildInfos)
                {
                    var biVm = new BuildInfoViewModel
                    {
                        UnitId = buildInfo.UnitId,
                        UnitIdType = buildInfo.UnitIdType,
                        Created = buildInfo.Created?.ToString("yyyy-MM-dd HH:mm:ss"),
                        Removed = buildInfo.Removed?.ToString("yyyy-MM-dd HH:mm:ss"),
                        PartName = buildInfo.Description
                    };
                    // The icon depends on two things: whether the row has a removal time and
                    // whether it is a Part or another build type. This gives one of four fixed
                    // icon kinds.
                    biVm.PartIcon = (PackIconKind)(string.IsNullOrWhiteSpace(biVm.Removed) ? buildInfo.Type == BuildType.Part ? 6918 : 3964 : buildInfo.Type == BuildType.Part ? 6919 : 2729);

                    // A part unit that appears again is not listed a second time. Instead, the
                    // count of its first row goes up. For example, three rows for unit X give one
                    // row with its BuildCountInt raised twice. The icon and status computed for
                    // the repeat are discarded.
                    if (buildInfo.UnitId != unitInfo.UnitId)
                    {
                        var reInfo = list?.Find(bi => bi.UnitId == buildInfo.UnitId);
                        if (reInfo != null)
                        {
                            reInfo.BuildCountInt++;
                            continue;
                        }
                    }
                    // The status text is chosen by the same two conditions as the icon: removed or
                    // not, and Part or not.
                    string status = string.IsNullOrWhiteSpace(biVm.Removed)
                        ? buildInfo.Type == BuildType.Part ? Loc.Tr("Pages.UnitSearch.MaterialIntegrationGrid.NotRemovedPart", "Beépülő") : Loc.Tr("Pages.UnitSearch.MaterialIntegrationGrid.NotRemovedSemi", "Beépült")
                        : buildInfo.Type == BuildType.Part ? Loc.Tr("Pages.UnitSearch.MaterialIntegrationGrid.RemovedPart", "Kiépülő") : Loc.Tr("Pages.UnitSearch.MaterialIntegrationGrid.RemovedSemi", "Kiépült");

                    // A row that refers to the searched unit itself gets the self-build text and
                    // the Reload icon. Unlike other units, further self rows are simply dropped
                    // and not counted.
                    if (biVm.UnitId == unitInfo.UnitId)
                    {
                        status = Loc.Tr("Pages.UnitSearch.MaterialIntegrationGrid.SelfBuildIn", "Saját magába épült");
                        biVm.PartIcon = PackIconKind.Reload;
                        if (list?.Find(bis => bis.UnitId == biVm.UnitId) != null)
                            continue;
                    }
                    biVm.LongStatusText = status;
                    list.Add(biVm);
                }
                BuildInfos = list;
            }

            // The row colour starts from the record status and is then overridden by the analysis
            // status. An analysis status that matches none of the three cases keeps the colour
            // chosen from the record status.
            PaInfos = unitInfo?.ProductAnalyzeInfo?.Select(x =>
            {
                // ARGB 255, 255, 165, 0 is opaque orange.
                var color = x.RecordStatus == "Analízis" ? Color.FromArgb(255, 255, 165, 0) : Colors.Transparent;
                switch (x.AnalyzeStatus)
                {
                    case "Analízis":
                        color = Color.FromArgb(255, 255, 165, 0);
                        break;
                    case "Selejt":
                        color = Colors.Red;
                        break;
                    case "Vissza a gyártásba":
                        color = Colors.Transparent;
                        break;
                }

                return new ProdAnaInfoViewModel
                {
                    Detection = new ProdAnaRecordViewModel
                    {
                        UserFullName = x.RecordUser,
                        Date = x.RecordDate?.ToString("yyyy-MM-dd HH:mm:ss"),
                        Station = x.RecordStation,
                        Fault = x.RecordFault,
                        Status = x.RecordStatus,
                    },
                    Causer = new ProdAnaRecordViewModel
                    {
                        UserFullName = x.AnalyzeUser,
                        Date = x.AnalyzeDate?.ToString("yyyy-MM-dd HH:mm:ss"),
                        Station = x.AnalyzeStatus,
                        Status = x.AnalyzeStatus,
                        AnalyzeState = x.AnalyzeState,
                    },
                    Message = Services.CleanText.Clean(x.AnalyzeDescription),
                    RowColor = color,
                };
            })?.ToList();

            // Keeps mode 2 and otherwise goes back to 0 for the new unit.
            SelectedEvaRunMode = SelectedEvaRunMode == 2 ? 2 : 0;
        }

        /// <summary>
        /// Empties everything InitModel fills. SelectedFailRun and the AI properties are not
        /// touched here.
        /// </summary>
        private void ClearModel()
        {
            Model = null;
            EvaInfos = null;
            AllFailRuns = null;
            LastFailRun = null;
            PaInfos = null;
            BuildInfos = null;
        }

        /// <summary>
        /// As an async void method, its exceptions cannot reach the caller. All failures are caught
        /// and logged inside the task instead.
        /// </summary>
        internal async void SearchUnit(string unitId)
        {
            // Cancelling the previous source stops its running query. Replacing _cts also means
            // that search's task no longer matches and cannot overwrite the page.
            _cts?.Cancel();
            // The int constructor takes milliseconds, so the token cancels itself after 300000 ms.
            // A slow query then ends in the OperationCanceledException branch.
            _cts = new CancellationTokenSource(300 * 1000); // 5perc timeout
            // The task works on its own token and Query, which a later search or a cancel replaces.
            var cts = _cts;
            ClearModel();
            IsBusy = true;
            // A fresh Query bound to this search's token, held in a local so a later search cannot
            // swap it under the running task.
            var query = _query = new Query(_cts.Token);
            AiSearchIsBusy = false;
            AiFieldEnabled = false;
            AiFieldText = "";
            AiHasSource = false;
            // The database calls run on a thread-pool thread. Every write to bound properties goes
            // back through Application.Current.Dispatcher.Invoke.
            await Task.Run(async () =>
            {
                LogManager.For("App").Info("SearchUnit", $"> ID : {unitId}");
                try
                {
                    var unitInfo = await query.GetUnitInfo(unitId);
                    // A cancel or timeout during GetUnitInfo stops here, before the carrier lookup
                    // is started.
                    cts.Token.ThrowIfCancellationRequested();

                    CarrierSubUnitInfo extCar = null;
                    // The carrier detail is fetched only when the unit has a carrier ID. InitModel
                    // compares it with the unit's own carrier.
                    if (unitInfo?.CarrierUnitInfo != null && !string.IsNullOrWhiteSpace(unitInfo.CarrierUnitInfo.CarrierId))
                    {
                        extCar = await query.GetCarrierSubUnitInfo(unitInfo.CarrierUnitInfo.CarrierId);
                    }

                    // Only the newest search shows its result: a later search or a cancel replaces _cts.
                    if (unitInfo != null && unitInfo.UnitId != null)
                        Application.Current.Dispatcher.Invoke(() => { if (cts == _cts) InitModel(unitInfo, extCar); });
                }
                catch (OperationCanceledException)
                {
                    // Cancel and timeout are logged the same way, and the page stays as ClearModel
                    // left it.
                    LogManager.For("App").Error("SearchUnit", "Search operation cancelled");
                }
                catch (Exception ex)
                {
                    // A failed query leaves the page empty and only writes a log entry. The user
                    // sees no message from this path.
                    LogManager.For("App").Error("SearchUnit", ex.Message, ex);
                }
                finally
                {
                    // IsBusy is cleared only after InitModel has run, and only by the newest search;
                    // a cancel has cleared it already. Its change notification re-evaluates every
                    // command's CanExecute, so the buttons see the new Model and not the cleared one.
                    Application.Current.Dispatcher.Invoke(() => { if (cts == _cts) IsBusy = false; });
                }
            });
            // Runs after the task has finished in every case, including failure, cancel and an
            // older superseded search, and moves focus back to the search box.
            RequestSearchBoxFocus = true;
        }

        /// <summary>
        /// This also clears the page and the busy flag at once, without waiting for the background
        /// task. That task's finally block then leaves IsBusy alone, as the search is no longer the
        /// newest.
        /// </summary>
        public void CancelSearch()
        {
            // Cancels the running search's token so its query stops, before the references to it
            // are dropped.
            _cts?.Cancel();
            // With _cts null, the old task's cts == _cts checks fail, so neither its result nor
            // its IsBusy reset is applied.
            _cts = null;
            _query = null;
            MesDataBaseClient.SelfDestruct();
            IsBusy = false;
            ClearModel();
        }
    }
}
